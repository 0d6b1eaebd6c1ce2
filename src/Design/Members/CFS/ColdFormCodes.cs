using IXRARIX.Core.Utility;
using System;
using System.Collections.Generic;

namespace IXRARIX.Design.Members.CFS
{
    /// <summary>
    /// Should be used for all cold-formed steel design code methods.
    /// </summary>
    public static class ColdFormCodes
    {
        /// <summary>
        /// Ordered list of options to use in UI.
        /// </summary>
        public enum Specification
        {
            #region 2010

            /// <summary>
            /// AISI 2010, US Customary, ASD.
            /// </summary>
            AISI_2010_US_ASD,

            /// <summary>
            /// AISI 2010, US Customary, LRFD.
            /// </summary>
            AISI_2010_US_LRFD,

            /// <summary>
            /// AISI 2010, Mexico, ASD.
            /// </summary>
            AISI_2010_Mexico_ASD,

            /// <summary>
            /// AISI 2010, Mexico, LRFD.
            /// </summary>
            AISI_2010_Mexico_LRFD,

            /// <summary>
            /// AISI 2010, Canada, LSD.
            /// </summary>
            AISI_2010_Canada_LSD,

            #endregion

            #region 2012

            /// <summary>
            /// AISI 2012, US Customary, ASD.
            /// </summary>
            AISI_2012_US_ASD,

            /// <summary>
            /// AISI 2012, US Customary, LRFD.
            /// </summary>
            AISI_2012_US_LRFD,

            /// <summary>
            /// AISI 2012, Mexico, ASD.
            /// </summary>
            AISI_2012_Mexico_ASD,

            /// <summary>
            /// AISI 2012, Mexico, LRFD.
            /// </summary>
            AISI_2012_Mexico_LRFD,

            /// <summary>
            /// AISI 2012, Canada, LSD.
            /// </summary>
            AISI_2012_Canada_LSD,

            #endregion

            #region 2016

            /// <summary>
            /// AISI 2016, US Customary, ASD.
            /// </summary>
            AISI_2016_US_ASD,

            /// <summary>
            /// AISI 2016, US Customary, LRFD.
            /// </summary>
            AISI_2016_US_LRFD,

            /// <summary>
            /// AISI 2016, Mexico, ASD.
            /// </summary>
            AISI_2016_Mexico_ASD,

            /// <summary>
            /// AISI 2016, Mexico, LRFD.
            /// </summary>
            AISI_2016_Mexico_LRFD,

            /// <summary>
            /// AISI 2016, Canada, LSD.
            /// </summary>
            AISI_2016_Canada_LSD,

            #endregion

            #region 2018

            /// <summary>
            /// AISI 2018, US Customary, ASD.
            /// </summary>
            AISI_2018_US_ASD,

            /// <summary>
            /// AISI 2018, US Customary, LRFD.
            /// </summary>
            AISI_2018_US_LRFD,

            /// <summary>
            /// AISI 2018, Mexico, ASD.
            /// </summary>
            AISI_2018_Mexico_ASD,

            /// <summary>
            /// AISI 2018, Mexico, LRFD.
            /// </summary>
            AISI_2018_Mexico_LRFD,

            /// <summary>
            /// AISI 2018, Canada, LSD.
            /// </summary>
            AISI_2018_Canada_LSD,

            #endregion
        }

        /// <summary>
        /// Enumeration of braced-flange options.
        /// </summary>
        public enum BracedFlange
        {
            /// <summary>
            /// None of the top or bottom flanges are braced nor does this member say to consider F|L.
            /// </summary>
            None,

            /// <summary>
            /// The bottom flange is braced along the entire length.
            /// </summary>
            Bottom,

            /// <summary>
            /// The top flange is braced along the entire length.
            /// </summary>
            Top,

            /// <summary>
            /// The left flange of a hat section is braced along the entire length.
            /// </summary>
            Left,

            /// <summary>
            /// The right flange of a hat section is braced along the entire length.
            /// </summary>
            Right,
        }

        /// <summary>
        /// The list is built on first use from the Specification enum, so the order of the enum
        /// members is the order offered in the UI.
        /// </summary>
        private static readonly Lazy<IReadOnlyList<Specification>> mSpecifications = EnumHelpers.BuildLazyCollection<Specification>();
        /// <summary>
        /// Both defaults are the 2018 US editions. Changing either one also changes Default when it
        /// is left as LRFD.
        /// </summary>
        private static readonly Specification mDefaultLRFD = Specification.AISI_2018_US_LRFD;
        private static readonly Specification mDefaultASD = Specification.AISI_2018_US_ASD;
        /// <summary>
        /// The general default is the same value as the LRFD default.
        /// </summary>
        private static readonly Specification mDefault = mDefaultLRFD;

        /// <summary>
        /// Gets a collection of all enumerated specifications.
        /// </summary>
        /// <value>The specifications.</value>
        public static IReadOnlyList<Specification> Specifications => mSpecifications.Value;

        /// <summary>
        /// Returns a unique string name for the given specification.
        /// </summary>
        /// <param name="spec">The specification.</param>
        /// <returns>The name of the specification.</returns>
        public static string Name(this Specification spec)
        {
            // Every Specification member needs its own case here. A value without one falls to the
            // default branch and throws, so a new enum member must be added both here and in
            // IsASD.
            switch (spec)
            {
                case Specification.AISI_2010_US_ASD:
                    return "AISI 2010, US ASD";
                case Specification.AISI_2010_US_LRFD:
                    return "AISI 2010, US LRFD";
                case Specification.AISI_2010_Mexico_ASD:
                    return "AISI 2010, Mexico ASD";
                case Specification.AISI_2010_Mexico_LRFD:
                    return "AISI 2010, Mexico LRFD";
                case Specification.AISI_2010_Canada_LSD:
                    return "AISI 2010, Canada LSD";
                case Specification.AISI_2012_US_ASD:
                    return "AISI 2012, US ASD";
                case Specification.AISI_2012_US_LRFD:
                    return "AISI 2012, US LRFD";
                case Specification.AISI_2012_Mexico_ASD:
                    return "AISI 2012, Mexico ASD";
                case Specification.AISI_2012_Mexico_LRFD:
                    return "AISI 2012, Mexico LRFD";
                case Specification.AISI_2012_Canada_LSD:
                    return "AISI 2012, Canada LSD";
                case Specification.AISI_2016_US_ASD:
                    return "AISI 2016, US ASD";
                case Specification.AISI_2016_US_LRFD:
                    return "AISI 2016, US LRFD";
                case Specification.AISI_2016_Mexico_ASD:
                    return "AISI 2016, Mexico ASD";
                case Specification.AISI_2016_Mexico_LRFD:
                    return "AISI 2016, Mexico LRFD";
                case Specification.AISI_2016_Canada_LSD:
                    return "AISI 2016, Canada LSD";
                case Specification.AISI_2018_US_ASD:
                    return "AISI 2018, US ASD";
                case Specification.AISI_2018_US_LRFD:
                    return "AISI 2018, US LRFD";
                case Specification.AISI_2018_Mexico_ASD:
                    return "AISI 2018, Mexico ASD";
                case Specification.AISI_2018_Mexico_LRFD:
                    return "AISI 2018, Mexico LRFD";
                // This name has no comma after the year, unlike the other names, so the text
                // differs in form from the rest.
                case Specification.AISI_2018_Canada_LSD:
                    return "AISI 2018 Canada LSD";
                default:
                    throw new IXRARIXException("Add a new CFS specification?");
            }
        }

        /// <summary>
        /// Gets the default specification to use for a normal, LRFD member.
        /// </summary>
        /// <value>The default LRFD.</value>
        public static Specification DefaultLRFD => mDefaultLRFD;

        /// <summary>
        /// Gets the default specification to use for a normal, ASD member.
        /// </summary>
        /// <value>The default ASD.</value>
        public static Specification DefaultASD => mDefaultASD;

        /// <summary>
        /// Gets the normal default specification.
        /// </summary>
        /// <value>The default.</value>
        public static Specification Default => mDefault;

        /// <summary>
        /// Returns <c>true</c> if the specification is in ASD.
        /// </summary>
        /// <param name="spec">The specification.</param>
        /// <returns><c>true</c> if the specified specification is asd; otherwise, <c>false</c>.</returns>
        public static bool IsASD(this Specification spec)
        {
            // Only the listed ASD members return true. LRFD and the Canada LSD members, and any
            // value added to the enum later, fall to false.
            switch (spec)
            {
                case Specification.AISI_2010_US_ASD:
                case Specification.AISI_2010_Mexico_ASD:
                case Specification.AISI_2012_US_ASD:
                case Specification.AISI_2012_Mexico_ASD:
                case Specification.AISI_2016_US_ASD:
                case Specification.AISI_2016_Mexico_ASD:
                case Specification.AISI_2018_US_ASD:
                case Specification.AISI_2018_Mexico_ASD:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Returns the design level for the specification.
        /// </summary>
        /// <param name="spec">The specification.</param>
        /// <returns>The <see cref="SpecificationLevel"/>.</returns>
        public static SpecificationLevel Level(this Specification spec)
        {
            // Any specification that is not ASD, including the Canada LSD ones, maps to Strength.
            return IsASD(spec) ? SpecificationLevel.Allowable : SpecificationLevel.Strength;
        }

        /// <summary>
        /// This list is built lazily from the BracedFlange enum in the same way as the
        /// specifications list, so it follows the declared order of the flange options.
        /// </summary>
        private static readonly Lazy<IReadOnlyList<BracedFlange>> mBracedFlangeOptions = EnumHelpers.BuildLazyCollection<BracedFlange>();

        /// <summary>
        /// Gets the list of braced flange options.
        /// </summary>
        /// <value>The braced flange options.</value>
        public static IReadOnlyList<BracedFlange> BracedFlangeOptions => mBracedFlangeOptions.Value;
    }
}
