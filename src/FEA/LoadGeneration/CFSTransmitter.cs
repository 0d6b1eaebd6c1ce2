/*
 * Two immutable geometry wrappers that attach an integer ID. IDLine extends ImmutableLine with an
 * ID, a brace flag and a name. IDPlate keeps an immutable form of a plate and passes its geometric
 * properties straight through.
 */
using System.Collections.Generic;
using IXRARIX.Core.Engineering.Plate;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;

namespace IXRARIX.FEA.LoadGeneration
{
	public class IDLine : ImmutableLine, ILine3D, IVector3D, IID, IName
	{
		private readonly int id;
		private readonly bool isBrace;
		private readonly string productId;
		public IDLine(ILine3D line, int id, string name, bool isBrace)
			: base(line)
		{
			this.id = id;
			this.isBrace = isBrace;
			// The name passed in is stored here and returned by Name.
			productId = name;
		}
		public int ID { get { return id; } }
		public bool IsBrace { get { return this.isBrace; } }
		public string Name { get { return this.productId; } }
	}

	public class IDPlate : IPlate, IPoly, IID
	{
		private readonly ImmutablePlate mPlate;
		private readonly int mId;
		public IDPlate(IPlate plate, int id)
		{
			mPlate = plate.ToImmutable();
			mId = id;
		}
		public int ID { get { return mId; } }
		public double Area { get { return mPlate.Area; } }
		public IPoint3D Centroid { get { return mPlate.Centroid; } }
		/// <summary>
		/// The name comes from the wrapped plate, since the constructor takes no name.
		/// </summary>
		public string Name { get { return mPlate.Name; } }
		public IReadOnlyList<IPoint3D> CornerPoints { get { return mPlate.CornerPoints; } }
		public IVector3D Normal { get { return mPlate.Normal; } }
		public double Thickness { get { return mPlate.Thickness; } }
	}
}
