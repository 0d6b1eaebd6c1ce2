using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;

namespace IXRARIX.Core.Engineering.Results
{
    /// <summary>
    /// Read-only results along one side of an area: the unit results at points from the start of
    /// the side to its end. As a line the side runs from its first result point to its last.
    /// </summary>
    public abstract class ImmutableSideResult : ISideResult
    {
        protected ImmutableSideResult(string sideName, IEnumerable<ISideResultLocation> unitResults)
        {
            Debugging.AssertObject(unitResults, "unitResults sent to ImmutableSideResult");
            SideName = sideName;
            UnitResults = unitResults.ToImmutableList();
        }

        public string SideName { get; }

        public IReadOnlyList<ISideResultLocation> UnitResults { get; }

        public abstract double OverturningMoment { get; }

        public abstract double Resultant(SideUnitResult type);

        public abstract double Average(SideUnitResult type);

        public IPoint3D StartPoint => UnitResults[0];

        public IPoint3D EndPoint => UnitResults[UnitResults.Count - 1];

        public double X => EndPoint.X - StartPoint.X;

        public double Y => EndPoint.Y - StartPoint.Y;

        public double Z => EndPoint.Z - StartPoint.Z;

        /// <summary>
        /// The homogeneous weight of the side seen as a direction, which is 0.
        /// </summary>
        public double W => 0.0;

        public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);
    }

    /// <summary>
    /// A side result that keeps its resultants and averages as stored numbers, as the analysis
    /// gave them.
    /// </summary>
    public sealed class AllValuesImmutableSideResult : ImmutableSideResult
    {
        private AllValuesImmutableSideResult(Builder builder)
            : base(builder.SideName, builder.Locations)
        {
            OverturningMoment = builder.OverturningMoment;
            mResultants = builder.Resultants.ToImmutableDictionary();
            mAverages = builder.Averages.ToImmutableDictionary();
        }

        public override double OverturningMoment { get; }

        /// <summary>
        /// A type the builder never set reads as 0.
        /// </summary>
        public override double Resultant(SideUnitResult type)
        {
            double value;
            return mResultants.TryGetValue(type, out value) ? value : 0.0;
        }

        public override double Average(SideUnitResult type)
        {
            double value;
            return mAverages.TryGetValue(type, out value) ? value : 0.0;
        }

        private readonly ImmutableDictionary<SideUnitResult, double> mResultants;
        private readonly ImmutableDictionary<SideUnitResult, double> mAverages;

        public sealed class Builder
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

            public AllValuesImmutableSideResult ToImmutable()
            {
                return new AllValuesImmutableSideResult(this);
            }
        }
    }

    /// <summary>
    /// The unit results and the displacement at one point of a side.
    /// </summary>
    public sealed class SideResultLocation : ISideResultLocation
    {
        public SideResultLocation(IPoint3D point, IVector3D displacement, double inplaneShear, double axial, double flexuralShear, double flexuralMoment)
        {
            Debugging.AssertObject(point, "point sent to SideResultLocation");
            Debugging.AssertObject(displacement, "displacement sent to SideResultLocation");
            X = point.X;
            Y = point.Y;
            Z = point.Z;
            Displacement = displacement;
            mInplaneShear = inplaneShear;
            mAxial = axial;
            mFlexuralShear = flexuralShear;
            mFlexuralMoment = flexuralMoment;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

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
                    case SideUnitResult.FlexuralMoment: return mFlexuralMoment;
                    default: throw new ArgumentOutOfRangeException(nameof(type));
                }
            }
        }

        private readonly double mInplaneShear;
        private readonly double mAxial;
        private readonly double mFlexuralShear;
        private readonly double mFlexuralMoment;
    }
}
