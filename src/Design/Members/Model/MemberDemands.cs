/*
 * Wraps one member's analysis result (an IMemberResult) for design. It tags the result with
 * envelope, DAM and geometric-stiffness flags, a parent and a member ID, and exposes forces and
 * displacements by location index or by offset. Dz and Dy displacements are multiplied by
 * per-direction scale factors, so one analysis can estimate deflections for a different section.
 * WithDeflectionScales builds those scaled copies around the same core. Equals, the == operator
 * and the shared Comparer treat two instances as equal when they wrap the same core with matching
 * flags, parent, ID and scales.
 */
using IXRARIX.Core.Engineering.Results;
using IXRARIX.Core.Utility;
using System;
using System.Collections.Generic;

using Res = IXRARIX.Design.Members.Results;
using Core = IXRARIX.Core.Engineering.Results;
using IXRARIX.Design.Model;

namespace IXRARIX.Design.Members.Model
{
#pragma warning disable CS1591
    public sealed class MemberDemands
    {
        private readonly IMemberResult mCore;
        /// <summary>
        /// Computed on the first read of ExtremeMx and then cached for the lifetime of this
        /// instance.
        /// </summary>
        private readonly Lazy<double> mExtremeMx;

        /// <summary>
        /// Both scales default to 1, which leaves displacements unchanged.
        /// </summary>
        public MemberDemands(bool isEnvelope, bool isDAM, bool hasGeoK, DemandParent parent, IMemberResult core, int memberID, double dzScale = 1, double dyScale = 1) {
            Debugging.AssertObject(parent, "parent sent to MemberDemands");
            Debugging.AssertObject(core, "core sent to MemberDemands");
            this.mCore = core;
            this.IsEnvelope = isEnvelope;
            this.IsDAM = isDAM;
            this.HasGeoK = hasGeoK;
            this.Parent = parent;
            this.MemberID = memberID;
            this.DzScale = dzScale;
            this.DyScale = dyScale;

            this.mExtremeMx = new Lazy<double>(() => mCore.GetRange(MemberForce.Mx).MostExtreme);
        }

        public bool IsEnvelope { get; }
        public bool IsDAM { get; }
        public bool HasGeoK { get; }

        public DemandParent Parent { get; }
        public int MemberID { get; }
        public double DzScale { get; }
        public double DyScale { get; }

        public int Locations => mCore.Locations;
        public double MemberLength => mCore.Length;

        public double Offset(int location) => mCore.Offset(location);
        public IEnumerable<double> Inflections(MemberForce force, double? zeroOverride) => mCore.Inflections(force, zeroOverride);
        public double ExtremeMx => mExtremeMx.Value;

        public double Force(int location, MemberForce force) => mCore[force, location];
        public IReadOnlyList<double> Forces(MemberForce force) => mCore.Values(force); 
        public double InterpolatedForce(double offset, MemberForce force) => mCore.ValueAtOffset(force, offset);

        /// <summary>
        /// A location that carries an Index reads the stored station directly; otherwise the value
        /// is interpolated at its Offset. Either way the direction's scale is applied last, so
        /// relative displacements are scaled too.
        /// </summary>
        public double Displacement(Res.DemandLocation location, MemberDisplacement direction, bool wantTotal) {
            if (location.Index.HasValue)
                return Scale(direction) * Displacement(location.Index.Value, direction, wantTotal);

            return Scale(direction) * InterpolatedDisplacement(location.Offset, direction, wantTotal);
        }

        /// <summary>
        /// Only Dz and Dy have scale factors. Every other direction returns 1 and is never
        /// rescaled.
        /// </summary>
        private double Scale(MemberDisplacement direction) {
            if (direction == MemberDisplacement.Dz) return DzScale;
            if (direction == MemberDisplacement.Dy) return DyScale;

            return 1;
        }

        /// <summary>
        /// wantTotal chooses between the core's total value and its RelativeDisplacement at the
        /// same station.
        /// </summary>
        private double Displacement(int location, MemberDisplacement direction, bool wantTotal) {
            if (!wantTotal) return mCore.RelativeDisplacement(direction, location);

            return mCore[direction, location];
        }

        private double InterpolatedDisplacement(double offset, MemberDisplacement direction, bool wantTotal) {
            if (!wantTotal) return mCore.RelativeDisplacementAtOffset(direction, offset);

            return mCore.ValueAtOffset(direction, offset);
        }

        /// <summary>
        /// Returns this same instance when both new scales are within 0.001 of the current ones;
        /// for example, 1.0004 against 1 keeps this. Otherwise the new instance shares mCore but
        /// computes its own lazy ExtremeMx.
        /// </summary>
        public MemberDemands WithDeflectionScales(double dzScale, double dyScale) {
            if (Equals(DzScale, dzScale) && Equals(DyScale, dyScale)) return this;

            return new MemberDemands(IsEnvelope, IsDAM, HasGeoK, Parent, mCore, MemberID, dzScale, dyScale);
        }

        private static bool Equals(double a, double b) {
            return DoubleUtility.EqualsWithTolerance(a, b, 0.001);
        }

        /// <summary>
        /// Dz uses the I2 ratio and Dy the I1 ratio. For example, a current I2 of 200 and a future
        /// I2 of 100 give a DzScale of 2, which doubles Dz deflections.
        /// </summary>
        public MemberDemands WithDeflectionScales(IXRARIX.Data.Shapes.ISection current, IXRARIX.Data.Shapes.ISection future) {
            //The caculation is (unchanged forces) * (current I divided by future I), because as I goes down, deflection goes up.
            return WithDeflectionScales(current.I2/future.I2, current.I1/future.I1);
        }

        public override bool Equals(object obj) => this.Equals(obj as MemberDemands);
        /// <summary>
        /// Cores are compared with == on an interface type, which is reference identity, so two
        /// separate cores holding equal values are unequal. Scales here use DoubleUtility.Equals,
        /// not the 0.001 tolerance used by WithDeflectionScales.
        /// </summary>
        public bool Equals(MemberDemands other) {
            return other != null &&
                (mCore == other.mCore) &&
                IsEnvelope == other.IsEnvelope &&
                IsDAM == other.IsDAM &&
                HasGeoK == other.HasGeoK &&
                Parent.Equals(other.Parent) &&
                MemberID == other.MemberID &&
                DoubleUtility.Equals(DzScale, other.DzScale) &&
                DoubleUtility.Equals(DyScale, other.DyScale);
        }

        /// <summary>
        /// Equal instances always share MemberID, so hashing on it alone stays consistent with
        /// Equals.
        /// </summary>
        public override int GetHashCode() => MemberID; //ID's should be unique throughout, at the very least unique within each list of results

        // ==, !=, Equals
        public static bool operator ==(MemberDemands a, MemberDemands b) {
            // Checking references first makes two nulls equal; a single null is unequal to
            // anything else.
            if (ReferenceEquals(a, b)) return true;
            if (a is null || b is null) return false;

            return a.Equals(b);
        }

        public static bool operator !=(MemberDemands a, MemberDemands b) => !(a == b);

        public static IEqualityComparer<MemberDemands> Comparer => EqualDemands.Comparer;
        /// <summary>
        /// A single shared comparer, used by DesignMember.CacheEquals for the demand lists. It
        /// defers to == and hashes null as 0.
        /// </summary>
        private class EqualDemands : IEqualityComparer<MemberDemands> {
            private static readonly EqualDemands _obj = new EqualDemands();
            public static EqualDemands Comparer => _obj;
            private EqualDemands() { }
            public bool Equals(MemberDemands x, MemberDemands y) => x == y;
            public int GetHashCode(MemberDemands obj) => obj?.GetHashCode() ?? 0;
            }
        }
#pragma warning disable CS1591
}
