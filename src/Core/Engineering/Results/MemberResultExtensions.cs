/*
 * Extension helpers over member analysis results. They expose lazily built lists of the
 * displacement, force and stress enum values, and give display names and units for those values.
 * They also derive quantities from the stored results: end-to-end drift, displacement relative to
 * the chord between the member ends, and shears and moments rotated by a principal angle. Range
 * lookups pick a unit by result kind and default the id to the member name. MaximumStress and
 * HasNanOrInfinity walk the shared lists, so a new enum value changes what they scan, while
 * ToggleSignConvention changes the stored result in place.
 */
using IXRARIX.Core.Engineering.Results;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IXRARIX.Core.Engineering.Results
{
    public static class MemberResultExtensions
    {
        /// <summary>
        /// The Lazy defers building the list until Displacements is first read, after which the
        /// same list serves every caller, HasNanOrInfinity included.
        /// </summary>
        private static readonly Lazy<IReadOnlyList<MemberDisplacement>> mDisplacements = EnumHelpers.BuildLazyCollection<MemberDisplacement>();

        public static IEnumerable<MemberDisplacement> Displacements => mDisplacements.Value;

        /// <summary>
        /// Only the three global displacement values get hand-written names with a space; every
        /// other value falls back to EnumHelpers.GetNiceName.
        /// </summary>
        public static string Name(this MemberDisplacement displacement)
        {
            switch (displacement)
            {
                case MemberDisplacement.GlobalDX:
                    return "Global DX";

                case MemberDisplacement.GlobalDY:
                    return "Global DY";

                case MemberDisplacement.GlobalDZ:
                    return "Global DZ";

                default:
                    return EnumHelpers.GetNiceName(displacement);
            }
        }

        private static readonly Lazy<IReadOnlyList<MemberForce>> mForces = EnumHelpers.BuildLazyCollection<MemberForce>();

        public static IEnumerable<MemberForce> Forces => mForces.Value;

        private static readonly Lazy<IReadOnlyList<MemberStress>> mStresses = EnumHelpers.BuildLazyCollection<MemberStress>();

        public static IEnumerable<MemberStress> Stresses => mStresses.Value;

        /// <summary>
        /// Only Mx, My and Mz count as moments; every other value, Vy and Vz included, is treated
        /// as a force.
        /// </summary>
        public static Boolean IsMoment(this MemberForce type)
        {
            if (type == MemberForce.Mx || type == MemberForce.My || type == MemberForce.Mz)
                return true;

            return false;
        }

        /// <summary>
        /// The unit choice rests on IsMoment, so a new moment value must be added there to get
        /// MOMENT_UNIT here and in GetRange.
        /// </summary>
        public static ETUnit Unit(this MemberForce type)
        {
            return IsMoment(type) ? ETUnit.MOMENT_UNIT : ETUnit.FORCE_UNIT;
        }

        /// <summary>
        /// Drift is the absolute difference between the last and first Dy values, so interior
        /// values and sign don't matter; first 0.2 and last -0.5 give 0.7. An empty list makes Last
        /// throw InvalidOperationException.
        /// </summary>
        public static Double DriftDy(this IMemberResult result)
        {
            Debugging.AssertObject(result, "result in MemberResultExtensions.DriftDy");
            IReadOnlyList<Double> dy = result.Values(MemberDisplacement.Dy);
            Double i = dy.Last();
            Double j = dy.First();
            return Math.Abs(i - j);
        }

        /// <summary>
        /// Same rule as DriftDy, applied to the Dz values.
        /// </summary>
        public static Double DriftDz(this IMemberResult result)
        {
            Debugging.AssertObject(result, "result in MemberResultExtensions.DriftDz");
            IReadOnlyList<Double> dz = result.Values(MemberDisplacement.Dz);
            Double i = dz.Last();
            Double j = dz.First();
            return Math.Abs(i - j);
        }

        /// <summary>
        /// Turns the location index into an offset with Offset, then defers to
        /// RelativeDisplacementAtOffset.
        /// </summary>
        public static Double RelativeDisplacement(this IMemberResult result, MemberDisplacement direction, Int32 location)
        {
            Debugging.AssertObject(result, "result in MemberResultExtensions.RelativeDisplacement");
            Double offset = result.Offset(location);
            return result.RelativeDisplacementAtOffset(direction, offset);
        }

        /// <summary>
        /// Offset if from 0
        /// </summary>
        public static Double RelativeDisplacementAtOffset(this IMemberResult result, MemberDisplacement direction, Double offset)
        {
            Debugging.AssertObject(result, "result in MemberResultExtensions.RelativeDisplacementAtOffset");
            // The lambda samples the chosen direction at any offset, so one lookup serves the
            // point of interest and both member ends.
            Func<Double, Double> func = o => result.ValueAtOffset(direction, o);
            // Subtracts from the value at offset the result of LinearInterpolateY3 through the end
            // points (0, value at 0) and (Length, value at Length), evaluated at offset, which
            // removes the part of the displacement carried by the member ends.
            return func(offset) - DoubleUtility.LinearInterpolateY3(0.0, func(0.0), result.Length, func(result.Length), offset);
        }

        /// <summary>
        /// The id passed on is idOverride when given, else MemberName; displacement ranges always
        /// use LENGTH_SMALL_UNIT.
        /// </summary>
        public static ResultRange GetRange(this IMemberResult result, MemberDisplacement disp, String idOverride = default)
        {
            Debugging.AssertObject(result, "result in MemberResultExtensions.GetRange");
            return result.GetRange(disp, ETUnit.LENGTH_SMALL_UNIT, idOverride ?? result.MemberName);
        }

        /// <summary>
        /// Moments get MOMENT_UNIT and every other force FORCE_UNIT, the same choice Unit makes.
        /// </summary>
        public static ResultRange GetRange(this IMemberResult result, MemberForce force, String idOverride = default)
        {
            Debugging.AssertObject(result, "result in MemberResultExtensions.GetRange");
            ETUnit unit = ETUnit.FORCE_UNIT;
            if (IsMoment(force))
                unit = ETUnit.MOMENT_UNIT;
            return result.GetRange(force, unit, idOverride ?? result.MemberName);
        }

        /// <summary>
        /// Stress ranges always use STRESS_UNIT, with the same id fallback as the other overloads.
        /// </summary>
        public static ResultRange GetRange(this IMemberResult result, MemberStress stress, String idOverride = default)
        {
            Debugging.AssertObject(result, "result in MemberResultExtensions.GetRange");
            return result.GetRange(stress, ETUnit.STRESS_UNIT, idOverride ?? result.MemberName);
        }

        /// <summary>
        /// Reads Vy and Vz at the same offset and hands them to the Double overload; each Geometric
        /// pair below works the same way.
        /// </summary>
        public static Double GeometricVx(this IMemberResult result, Double offset, Double principalAngle)
        {
            Double vy = result.ValueAtOffset(MemberForce.Vy, offset);
            Double vz = result.ValueAtOffset(MemberForce.Vz, offset);
            return GeometricVx(vy, vz, principalAngle);
        }

        public static Double GeometricVx(this Double vy, Double vz, Double principalAngle)
        {
            // Math.Sin and Math.Cos take radians, so an angle of 0 returns vz and π/2 returns vy.
            return Math.Sin(principalAngle) * vy + Math.Cos(principalAngle) * vz;
        }

        public static Double GeometricVy(this IMemberResult result, Double offset, Double principalAngle)
        {
            Double vy = result.ValueAtOffset(MemberForce.Vy, offset);
            Double vz = result.ValueAtOffset(MemberForce.Vz, offset);
            return GeometricVy(vy, vz, principalAngle);
        }

        public static Double GeometricVy(this Double vy, Double vz, Double principalAngle)
        {
            // An angle of 0 returns -vy and π/2 returns vz.
            return -Math.Cos(principalAngle) * vy + Math.Sin(principalAngle) * vz;
        }

        public static Double GeometricMx(this IMemberResult result, Double offset, Double principalAngle)
        {
            Double my = result.ValueAtOffset(MemberForce.My, offset);
            Double mz = result.ValueAtOffset(MemberForce.Mz, offset);
            return GeometricMx(my, mz, principalAngle);
        }

        public static Double GeometricMx(this Double my, Double mz, Double principalAngle)
        {
            // An angle of 0 returns -mz and π/2 returns my.
            return Math.Sin(principalAngle) * my - Math.Cos(principalAngle) * mz;
        }

        public static Double GeometricMy(this IMemberResult result, Double offset, Double principalAngle)
        {
            Double my = result.ValueAtOffset(MemberForce.My, offset);
            Double mz = result.ValueAtOffset(MemberForce.Mz, offset);
            return GeometricMy(my, mz, principalAngle);
        }

        public static Double GeometricMy(this Double my, Double mz, Double principalAngle)
        {
            // An angle of 0 returns my and π/2 returns mz.
            return Math.Cos(principalAngle) * my + Math.Sin(principalAngle) * mz;
        }

        public static Double MaximumStress(this IMemberResult result)
        {
            Debugging.AssertObject(result, "result in MemberResultExtensions.MaximumStress");
            // Takes the range of each stress value, envelopes them pairwise into one range and
            // returns its MostExtreme; Aggregate without a seed throws InvalidOperationException
            // if Stresses is empty.
            return Stresses.Select(ms => result.GetRange(ms)).Aggregate((r1, r2) => r1.Envelope(r2)).MostExtreme;
        }

        public static Boolean HasNanOrInfinity(this IMemberResult result)
        {
            Debugging.AssertObject(result, "result sent to MemberResultExtensions.HasNanOrInfinity");
            // Checks displacements, then forces, then stresses, and stops at the first group that
            // reports a bad value.
            return result.HasNanOrInfinity(Displacements) || result.HasNanOrInfinity(Forces) || result.HasNanOrInfinity(Stresses);
        }

        public static void ToggleSignConvention(this IMutableMemberResult result)
        {
            // Negates My, Vy and Vz at every location, so a second call restores the original
            // values.
            for (int i = 0; i < result.Locations; i++)
            {
                result[MemberForce.My, i] *= -1.0;
                result[MemberForce.Vy, i] *= -1.0;
                result[MemberForce.Vz, i] *= -1.0;
            }
        }
    }
}
