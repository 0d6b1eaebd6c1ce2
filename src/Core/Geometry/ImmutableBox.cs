using System.Collections.Generic;
using IXRARIX.Core.Interfaces;

namespace IXRARIX.Core.Geometry
{
	/// <summary>
	/// An axis aligned box that never changes after construction.
	/// </summary>
	public sealed class ImmutableBox : IBox3D
	{
		readonly ImmutablePoint3D mMinimum;
		readonly ImmutablePoint3D mMaximum;

		public ImmutableBox(IPoint3D minimum, IPoint3D maximum)
		{
			mMinimum = new ImmutablePoint3D(minimum);
			mMaximum = new ImmutablePoint3D(maximum);
		}

		public ImmutableBox(IBox3D box) : this(box.MinimumPoint, box.MaximumPoint)
		{
		}

		/// <summary>
		/// The smallest box holding every point; an empty set gives a box at the origin.
		/// </summary>
		public ImmutableBox(IEnumerable<IPoint3D> points)
		{
			var box = new Box3D();
			box.Reset();
			foreach (var p in points)
				box.ExpandToInclude(p);
			mMinimum = new ImmutablePoint3D(box.MinimumPoint);
			mMaximum = new ImmutablePoint3D(box.MaximumPoint);
		}

		public IPoint3D MinimumPoint => mMinimum;
		public IPoint3D MaximumPoint => mMaximum;
	}
}
