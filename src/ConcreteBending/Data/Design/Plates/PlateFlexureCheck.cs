/*
 * Stores the result of one flexure check at a point for one load combination and result case: the
 * moment demand and capacity, the steel required and provided, and the unity. The required steel
 * is worked out once as the larger of the flexural and minimum areas. Equality compares each
 * field, using DoubleUtility tolerance for the doubles. The hash code uses only the result case
 * tag, so checks that are equal always get the same hash.
 */
using System.Linq;
using IXRARIX.Core.Engineering.Plate;
using IXRARIX.Core.Utility;

namespace IXRARIX.ConcreteBending.Data.Design.Plates
{
    public sealed class PlateFlexureCheck
    {
        /// <summary>
        /// True for positive moment, false for negative moment
        /// 
        /// When the plate is a single mat slab, the moments are the same sign
        /// in some sense. the engine handles this check and returns false
        /// </summary>
        private readonly bool isPositiveMoment;
        public bool IsPositiveMoment { get { return isPositiveMoment; } }

        /// <summary>
        /// True for x direction, false for y direction
        /// </summary>
        private readonly bool isXDirection;
        public bool IsXDirection { get { return isXDirection; } }

        private readonly IXRARIX.Core.Interfaces.IPoint3D point;
        public IXRARIX.Core.Interfaces.IPoint3D Point { get { return point; } }

        private readonly PlanarLocation? planarLocation;
        public PlanarLocation? PlanarLocation { get { return planarLocation; } }


        private readonly string combination;
        public string Combination { get { return combination; } }

        private readonly int resultCaseTag;
        public int ResultCaseTag { get { return resultCaseTag; } }

        private readonly double mu;
        public double Mu { get { return mu; } }

        private readonly double phiMn;
        public double PhiMn { get { return phiMn; } }

        private readonly double phi;
        public double Phi { get { return phi; } }


        private readonly double effectiveDepth;
        /// <summary>
        /// Exposes the effective depth under the short name d.
        /// </summary>
        public double d { get { return effectiveDepth; } }

        /// <summary>
        /// Aggregated value ie. Max(as min, as flexural)
        /// </summary>
        private readonly double asRequired;
        public double AsRequired { get { return asRequired; } }

        /// <summary>
        /// flexural area of steel required before comparison to Asmin
        /// </summary>
        private readonly double asFlexRequired;
        public double AsFlexRequired { get { return asFlexRequired; } }

        /// <summary>
        /// minimum steel based on t and fy
        /// </summary>
        private readonly double asMinRequired;
        public double AsMinRequired { get { return asMinRequired; } }

        private readonly double asProvided;
        public double AsProvided { get { return asProvided; } }

        private readonly double unity;
        public double Unity { get { return unity; } }

        private readonly System.Collections.Generic.IReadOnlyList<IXRARIX.Design.Results.Detail> details;
        public System.Collections.Generic.IReadOnlyList<IXRARIX.Design.Results.Detail> Details { get { return details; } }

        /// <summary>
        /// Every value is fixed here; the only derived ones are AsRequired and the de-duplicated
        /// details.
        /// </summary>
        public PlateFlexureCheck(
            bool isPositiveMoment,
            bool isXDirection,
            IXRARIX.Core.Interfaces.IPoint3D point,
            PlanarLocation? planarLocation,
            string combination,
            int resultCaseTag,
            double mu, double phiMn, double phi, double d, double asFlexRequired,
            double asMinRequired, double asProvided, double unity,
            System.Collections.Generic.IEnumerable<IXRARIX.Design.Results.Detail> details)
        {
            this.isPositiveMoment = isPositiveMoment;
            this.isXDirection = isXDirection;
            this.point = point;
            this.planarLocation = planarLocation;
            this.combination = combination;
            this.resultCaseTag = resultCaseTag;
            this.mu = mu;
            this.phiMn = phiMn;
            this.phi = phi;
            this.effectiveDepth = d;
            this.asFlexRequired = asFlexRequired;
            this.asMinRequired = asMinRequired;
            // Takes the larger of the two areas; with a flexural need of 0.12 and a minimum of
            // 0.18, AsRequired is 0.18.
            this.asRequired = System.Math.Max(AsFlexRequired, AsMinRequired);
            this.asProvided = asProvided;
            this.unity = unity;

            // Distinct removes repeated details before they are stored as a read-only list, and a
            // null sequence throws.
            this.details = details.Distinct().ToImmutableArrayOrEmpty();
        }

        /// <summary>
        /// Returns false for null, and otherwise needs the sign and direction, the point
        /// coordinates, the location, the combination and the tag to match, along with the listed
        /// values within DoubleUtility tolerance.
        /// </summary>
        public bool Equals(PlateFlexureCheck other)
        {
            if ( other == null) {
                return false;
            }

            // Two checks are equal only if the tags match exactly, so hashing on ResultCaseTag
            // stays consistent with this method.
            return
                this.IsPositiveMoment == other.IsPositiveMoment
                && this.IsXDirection == other.IsXDirection
                && EquD(this.Point.X, other.Point.X)
                && EquD(this.Point.Y, other.Point.Y)
                && EquD(this.Point.Z, other.Point.Z)
                && this.PlanarLocation == other.PlanarLocation
                && this.Combination == other.Combination
                && this.ResultCaseTag == other.ResultCaseTag
                && EquD(this.Mu, other.Mu)
                && EquD(this.Phi, other.Phi)
                && EquD(this.d, other.d)
                && EquD(this.AsRequired, other.AsRequired)
                && EquD(this.AsFlexRequired, other.AsFlexRequired)
                && EquD(this.AsMinRequired, other.AsMinRequired)
                && EquD(this.AsProvided, other.AsProvided)
                && EquD(this.Unity, other.Unity);
        }
        private static bool EquD(double a, double b)
        {
            return DoubleUtility.Equals(a, b);
        }

        public override bool Equals(object obj)
        {
            // The as cast turns any other type into null, and that returns false.
            return this.Equals(obj as PlateFlexureCheck);
        }
        /// <summary>
        /// Many checks share a result case, so they land in the same hash bucket, and Equals then
        /// tells them apart.
        /// </summary>
        public override int GetHashCode()
        {
            return this.ResultCaseTag.GetHashCode();
        }
        public static bool operator ==(PlateFlexureCheck a, PlateFlexureCheck b)
        {
            // Two references to the same object, including two nulls, are equal without comparing
            // any fields.
            if (ReferenceEquals(a, b)) {
                return true;
            }
            // The object casts make these null tests use reference comparison and not call this
            // operator again, which would recurse.
            if ((object)a == null || (object)b == null) {
                return false;
            }
            return a.Equals(b);
        }
        public static bool operator !=(PlateFlexureCheck a, PlateFlexureCheck b)
        {
            return !(a == b);
        }
    }
}
