using System;
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;

namespace IXRARIX.Core.Engineering.Results
{
	/// <summary>
	/// One point along an area side: where it is, how it moved and the unit forces there.
	/// </summary>
	public class SideResultLocation : ISideResultLocation
	{
		readonly IPoint3D mLocation;
		readonly double mInplaneShear, mAxial, mFlexuralShear, mFlexuralMoment;

		public SideResultLocation(IPoint3D location, IVector3D displacement, double inplaneShear, double axial, double flexuralShear, double flexuralMoment)
		{
			Debugging.AssertObject(location, "location sent to SideResultLocation");
			mLocation = location;
			Displacement = displacement ?? ImmutableVector.Zero;
			mInplaneShear = inplaneShear;
			mAxial = axial;
			mFlexuralShear = flexuralShear;
			mFlexuralMoment = flexuralMoment;
		}

		public double X => mLocation.X;
		public double Y => mLocation.Y;
		public double Z => mLocation.Z;
		public IVector3D Displacement { get; }

		public double this[SideUnitResult type]
		{
			get
			{
				switch (type)
				{
				case SideUnitResult.InplaneShear: return mInplaneShear;
				case SideUnitResult.Axial: return mAxial;
				case SideUnitResult.FlexuralShear: return mFlexuralShear;
				default: return mFlexuralMoment;
				}
			}
		}
	}

	/// <summary>
	/// The results along one side of an area: the unit results at its points, in order from its
	/// start to its end, with the totals and averages over the side.
	/// </summary>
	public class ImmutableSideResult : ISideResult
	{
		readonly IReadOnlyList<ISideResultLocation> mLocations;
		readonly IReadOnlyDictionary<SideUnitResult, double> mResultants;
		readonly IReadOnlyDictionary<SideUnitResult, double> mAverages;

		protected ImmutableSideResult(string sideName, IEnumerable<ISideResultLocation> locations, double overturningMoment,
		                              IDictionary<SideUnitResult, double> resultants, IDictionary<SideUnitResult, double> averages)
		{
			mLocations = locations.ToList();
			Debugging.AssertCondition(mLocations.Count > 1, "a side result needs at least two points");
			SideName = sideName;
			OverturningMoment = overturningMoment;
			mResultants = new Dictionary<SideUnitResult, double>(resultants);
			mAverages = new Dictionary<SideUnitResult, double>(averages);
		}

		public string SideName { get; }
		public IReadOnlyList<ISideResultLocation> UnitResults => mLocations;
		public double OverturningMoment { get; }

		/// <summary>
		/// The total over the side; 0 for a result that was not given.
		/// </summary>
		public double Resultant(SideUnitResult type)
		{
			double value;
			return mResultants.TryGetValue(type, out value) ? value : 0.0;
		}

		public double Average(SideUnitResult type)
		{
			double value;
			return mAverages.TryGetValue(type, out value) ? value : 0.0;
		}

		public IPoint3D StartPoint => mLocations[0];
		public IPoint3D EndPoint => mLocations[mLocations.Count - 1];

		// As a line, the vector from the first point to the last (a direction: W = 0).
		public double X => EndPoint.X - StartPoint.X;
		public double Y => EndPoint.Y - StartPoint.Y;
		public double Z => EndPoint.Z - StartPoint.Z;
		public double W => 0.0;
		public double Length => StartPoint.DistanceTo(EndPoint);
	}

	/// <summary>
	/// A side result that holds every value the analysis gives for the side.
	/// </summary>
	public class AllValuesImmutableSideResult : ImmutableSideResult
	{
		AllValuesImmutableSideResult(Builder builder)
			: base(builder.SideName, builder.Locations, builder.OverturningMoment, builder.Resultants, builder.Averages)
		{
		}

		public class Builder
		{
			public Builder(string sideName)
			{
				SideName = sideName;
			}

			public string SideName { get; }
			public List<SideResultLocation> Locations { get; } = new List<SideResultLocation>();
			public double OverturningMoment { get; set; }
			public Dictionary<SideUnitResult, double> Resultants { get; } = new Dictionary<SideUnitResult, double>();
			public Dictionary<SideUnitResult, double> Averages { get; } = new Dictionary<SideUnitResult, double>();

			public ImmutableSideResult ToImmutable()
			{
				return new AllValuesImmutableSideResult(this);
			}
		}
	}
}
