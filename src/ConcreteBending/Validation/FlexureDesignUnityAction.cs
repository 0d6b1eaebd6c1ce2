/*
 * Compares flexural unity from plate design checks with an expected value for a chosen face and
 * direction. The first argument is either max or min, which takes the extreme over every design
 * plate, or a point, which takes the largest unity on the plate found there. Face, direction and
 * expected value are parsed before the mode is resolved, so their errors are reported first.
 */
using System.Linq;
using System.Collections.Generic;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.ConcreteBending.Management;
using IXRARIX.ConcreteBending.Data.Design.Plates;

namespace IXRARIX.ConcreteBending.Validation
{
    public class FlexureDesignUnityAction : BaseDesignAction
    {
        public FlexureDesignUnityAction() : base("FlexureDesignUnity")
        { }

        protected override string Validate(IReadOnlyList<string> tokens)
        {
            var error = CheckNumberOfTokens(tokens, 5);

            if (!string.IsNullOrEmpty(error))
            {
                return error;
            }

            var wantTop = CheckTrueFalseInput(tokens[2], "top", "bottom");

            if (wantTop == null)
            {
                return Fail($"Unknown parameter. Expecting Top or Bottom, but got {tokens[2]} instead.");
            }

            var wantX = CheckTrueFalseInput(tokens[3], "X", "Y");

            if (wantX == null)
            {
                return Fail($"Unknown parameter. Expecting X or Y, but got {tokens[3]} instead.");
            }

            var expected = DoubleUtility.TryParse(tokens[4]);

            if (!expected.HasValue)
            {
                return Fail($"Unable to parse the expected value ({tokens[4]}).");
            }

            var wantMax = CheckTrueFalseInput(tokens[1], "max", "min");

            double? actual = null;

            if (wantMax == null)
            {
                var point = GetPoint(tokens[1], out error);

                if (!string.IsNullOrEmpty(error))
                {
                    return error;
                }

                actual = GetUnity(point, wantTop.Value, wantX.Value);

                if (!actual.HasValue)
                {
                    // At a point with no checks, an expected value of zero still passes by being
                    // compared with 0, so a test can expect zero where no checks exist; any other
                    // expected value fails.
                    if (expected.Value.IsZero())
                    {
                        return ValidateValue(expected.Value, 0);
                    }
                    error = Fail("No plate design checks exist close to the input point of " + point.PrintXY() + $".  Try a different point or increase the NodalTolerance");
                }
            }
            else
            {
                actual = GetUnity(wantMax.Value, wantTop.Value, wantX.Value);

                if (!actual.HasValue)
                {
                    error = Fail($"Unable to locate a plate design check that meets the input criteria ({tokens[1]}, {tokens[2]}, {tokens[3]}).");
                }
            }

            // Both branches store failures in error instead of returning, so this one check
            // returns a lookup failure from either mode.
            if (!string.IsNullOrEmpty(error))
            {
                return error;
            }
            return ValidateValue(expected.Value, actual.Value);
        }

        private static double? GetUnity(IPoint3D point, bool wantTop, bool wantX)
        {
            var plate = GetPlateFromPoint(point);
            // Null entries among the plate's location checks are skipped before the largest unity
            // is taken, and a missing plate returns null instead of being dereferenced.
            return plate.Map(p => p == null ? null : p.Check.FlexureByLocation(wantTop, wantX).Where(c => c != null).Select(c => c.Unity).Map(u => Extreme(u, true)));
        }

        private static double? GetUnity(bool wantMax, bool wantTop, bool wantX)
        {
            // The flag parsed from max or min passes straight to Extreme over the unity of every
            // non-null check across all plates.
            return GetFlexureChecks(wantTop, wantX).Select(c => c.Unity).Map(u => Extreme(u, wantMax));
        }

        private static IEnumerable<PlateFlexureCheck> GetFlexureChecks(bool wantTop, bool wantX)
        {
            // FlexureByLocation may yield null entries; filtering them here means Unity is never
            // read from a null check.
            return CB.Controller.Project.Design.DesignPlates.SelectMany(plate => plate.Check.FlexureByLocation(wantTop, wantX)).Where(c => c != null);
        }
    }
}
