/*
 * Converts live load reduction fractions to and from percent text in the current culture, with a
 * null fraction standing for NONE. Name writes a whole percent, and Parse reverses it by removing
 * the culture's percent symbol, parsing the number and dividing by 100.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Globalization;
using IXRARIX.Core.Utility;

namespace IXRARIX.Data.Load
{
    //For ACI-318-14 and ACI-318-11
    public static class LiveLoadReduction
    {
        public const string NONE = "None"; //need a special option for turning off LL reduction during input so a null value always stands for NONE

        /// <summary>
        /// Fixed choices offered to the user, 5% to 60% in steps of 5%, stored as fractions.
        /// </summary>
        private static readonly IReadOnlyList<double> mUserOptions = ImmutableList<double>.Empty
            .Add(.05)
            .Add(.1)
            .Add(.15)
            .Add(.2)
            .Add(.25)
            .Add(.3)
            .Add(.35)
            .Add(.4)
            .Add(.45)
            .Add(.5)
            .Add(.55)
            .Add(.6);

        public static string Name(double? f)
        {
            // P0 multiplies by 100 and rounds to a whole percent, so 0.25 becomes 25 with the
            // culture's percent symbol; null yields NONE.
            return f?.ToString("P0") ?? NONE;
        }

        public static double? Parse(string name)
        {
            var value = UnFormat(name).TryParse();
            // Turns the parsed percent back into a fraction, e.g. 25% parses to 25 and returns
            // 0.25.
            return value/100;
        }

        private static string UnFormat(string name)
        {
            return name?.Replace(PercentSymbol, "");
        }

        private static string PercentSymbol
        {
            get { return CultureInfo.CurrentCulture.NumberFormat.PercentSymbol; }
        }

        public static IReadOnlyList<double> UserOptions
        {
            get { return mUserOptions; }
        }
    }
}
