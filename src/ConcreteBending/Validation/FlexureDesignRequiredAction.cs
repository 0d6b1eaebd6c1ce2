/*
 * Compares required flexural steel area with an expected value. The value is either the max or min
 * over every design plate, or the largest area among results near a given point. The first
 * argument picks the mode: max or min, or otherwise it is parsed as a point. Face, direction and
 * expected value are parsed first, so their errors are reported before the mode is resolved. Both
 * modes draw from one flattened list of point and area pairs.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.ConcreteBending.Management;
using IXRARIX.ConcreteBending.Data.Design.Plates;

namespace IXRARIX.ConcreteBending.Validation
{
    public class FlexureDesignRequiredAction : BaseDesignAction
    {
        public FlexureDesignRequiredAction() : base("FlexureDesignRequired")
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

            // Null here is not an error; it means tokens[1] was neither max nor min and should be
            // read as a point.
            var wantMax = CheckTrueFalseInput(tokens[1], "max", "min");

            double? actual = null;

            if (wantMax == null)
            {
                var point = GetPoint(tokens[1], out error);

                if (!string.IsNullOrEmpty(error))
                {
                    return error;
                }

                actual = GetAsRequired(point, wantTop.Value, wantX.Value);

                if (!actual.HasValue)
                {
                    error = Fail("No plate design checks exist close to the input point of " + point.PrintXY() + $".  Try a different point or increase the NodalTolerance");
                }
            }
            else
            {
                actual = GetAsRequired(wantMax.Value, wantTop.Value, wantX.Value);

                if (!actual.HasValue)
                {
                    error = Fail($"Unable to locate a plate design check that meets the input criteria ({tokens[1]}, {tokens[2]}, {tokens[3]}).");
                }
            }

            // Both branches store failures in error instead of returning, so this single check
            // covers a lookup failure in either mode.
            if (!string.IsNullOrEmpty(error))
            {
                return error;
            }
            return ValidateValue(expected.Value, actual.Value);
        }

        private static double? GetAsRequired(bool wantMax, bool wantTop, bool wantX)
        {
            var areasOfSteel = GetFlexureResults(wantTop, wantX).Select(pair => pair.Item2);
            return areasOfSteel.Map(a => Extreme(a, wantMax));
        }

        private static double? GetAsRequired(IPoint3D point, bool wantTop, bool wantX)
        {
            // Only results whose point lies within PointTolerance of the input are kept, and the
            // largest is taken by passing true, the same flag the max keyword sets.
            var areasOfSteel = GetFlexureResults(wantTop, wantX).Where(check => check.Item1.IsClose(point, PointTolerance)).Select(check => check.Item2);
            return areasOfSteel.Map(a => Extreme(a, true));
        }

        /// <summary>
        /// Each design plate's check contributes its own pairs of point and required area for the
        /// chosen face and direction, giving one flat sequence across all plates.
        /// </summary>
        private static IEnumerable<Tuple<IPoint3D, double>> GetFlexureResults(bool wantTop, bool wantX)
        {
            return CB.Controller.Project.Design.DesignPlates.Select(plate => plate.Check).SelectMany(check => check.AsRequired(wantTop, wantX));
        }
    }
}
