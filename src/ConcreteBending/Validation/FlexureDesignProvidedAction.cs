/*
 * Compares the provided flexural steel area per inch with an expected value, using the design
 * plate found at a given point and a chosen face and direction. The tokens are point, Top or
 * Bottom, X or Y, and expected value, and all of them are parsed before the plate is looked up, so
 * syntax errors come first.
 */
using System.Collections.Generic;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;

namespace IXRARIX.ConcreteBending.Validation
{
    public class FlexureDesignProvidedAction : BaseDesignAction
    {
        public FlexureDesignProvidedAction() : base("FlexureDesignProvided")
        { }

        protected override string Validate(IReadOnlyList<string> tokens)
        {
            var error = CheckNumberOfTokens(tokens, 5);

            if (!string.IsNullOrEmpty(error))
            {
                return error;
            }

            var point = GetPoint(tokens[1], out error);

            if (!string.IsNullOrEmpty(error))
            {
                return error;
            }

            // Top maps to true and bottom to false; the result is passed unchanged as the first
            // flag of MomentSteel.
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

            var actual = GetAsProvided(point, wantTop.Value, wantX.Value);

            if (!actual.HasValue)
            {
                return Fail("Unable to find a design plate at the location " + point.PrintXY() + $" that meets the input criteria ({tokens[2]}, {tokens[3]}).");
            }
            return ValidateValue(expected.Value, actual.Value);
        }

        private static double? GetAsProvided(IPoint3D point, bool wantTop, bool wantX)
        {
            var plate = GetPlateFromPoint(point);
            // A missing plate becomes null instead of being dereferenced, and Validate turns that
            // null into the no-plate failure message that names the point.
            return plate.Map(p => p == null ? null : (double?)p.Check.MomentSteel(wantTop, wantX).AreaPerInch);
        }
    }
}
