/*
 * Lists the supported steel design specifications (AISC 360 editions in ASD and LRFD forms, and
 * CSA S16 editions in LRFD form only). It maps each one to its ISteelSpec object, display name,
 * ASD flag and specification level. The enum, the priority list and every switch must be kept in
 * step. A value left out of a switch makes that method throw IXRARIXException instead of returning
 * a result.
 */
using System;
using System.Collections.Generic;
using IXRARIX.Core.Utility;

namespace IXRARIX.Design.Members.Steel
{
    public static class SteelCodes
    {
        /// <summary>
        /// The CSA editions exist only as LRFD, so IsASD returns false for both of them.
        /// </summary>
        public enum Specification
        {
            CSA2014_LRFD, 
            AISC2005_ASD, AISC2005_LRFD, 
            AISC2010_ASD, AISC2010_LRFD,
            AISC2016_ASD, AISC2016_LRFD,
            CSA2019_LRFD,
            AISC2022_ASD, AISC2022_LRFD,
        }

        //Known specifications, which we might not have hooked up
        static readonly System.Lazy<IReadOnlyList<Specification>> mSpecifications = new System.Lazy<IReadOnlyList<Specification>>(() => new Specification[] {
            Specification.AISC2022_LRFD,
            Specification.AISC2022_ASD,
            Specification.AISC2016_LRFD,
            Specification.AISC2016_ASD,
            Specification.AISC2010_LRFD, 
            Specification.AISC2010_ASD,
            Specification.AISC2005_LRFD, 
            Specification.AISC2005_ASD, 
            Specification.CSA2019_LRFD, 
            Specification.CSA2014_LRFD,  });

        //Ordered by priority for load combos if the member doesn't specify one
        public static IReadOnlyList<Specification> Specifications => mSpecifications.Value;

        public static Specification DefaultLRFD => Specification.AISC2022_LRFD;

        public static Specification DefaultASD => Specification.AISC2022_ASD;

        /// <summary>
        /// Default is the same value as DefaultLRFD; changing one without the other makes them
        /// differ.
        /// </summary>
        public static Specification Default => Specification.AISC2022_LRFD;

        /// <summary>
        /// Returns the LRFD or ASD instance of the matching edition class. An integer cast to
        /// Specification that matches no member reaches the default branch and throws.
        /// </summary>
        public static ISteelSpec GetSpecification(Specification spec)
        {
            switch (spec) {
              case Specification.CSA2014_LRFD:  return CSA2014Spec.LRFD;
              case Specification.AISC2005_LRFD: return AISC2005Spec.LRFD;
              case Specification.AISC2005_ASD:  return AISC2005Spec.ASD;
              case Specification.AISC2010_LRFD: return AISC2010Spec.LRFD;
              case Specification.AISC2010_ASD:  return AISC2010Spec.ASD;
              case Specification.AISC2016_LRFD: return AISC2016Spec.LRFD;
              case Specification.AISC2016_ASD:  return AISC2016Spec.ASD;
              case Specification.CSA2019_LRFD:  return CSA2019Spec.LRFD;
              case Specification.AISC2022_LRFD: return AISC2022Spec.LRFD;
              case Specification.AISC2022_ASD:  return AISC2022Spec.ASD;
              default: throw new IXRARIXException("Bad steel code in GetSteelSpecification");
            }                
        }

        /// <summary>
        /// Gives the display string for a specification, e.g. AISC2016_ASD gives "AISC 360-16 ASD".
        /// The CSA editions use the S16 designation with no ASD/LRFD suffix.
        /// </summary>
        public static string Name(this Specification spec)
        {
            switch (spec)
            {
                case Specification.CSA2014_LRFD: return "CSA S16-14";
                case Specification.AISC2005_ASD: return "AISC 360-05 ASD";
                case Specification.AISC2005_LRFD: return "AISC 360-05 LRFD";
                case Specification.AISC2010_ASD: return "AISC 360-10 ASD";
                case Specification.AISC2010_LRFD: return "AISC 360-10 LRFD";
                case Specification.AISC2016_ASD: return "AISC 360-16 ASD";
                case Specification.AISC2016_LRFD: return "AISC 360-16 LRFD";
                case Specification.CSA2019_LRFD: return "CSA S16:19";
                case Specification.AISC2022_ASD: return "AISC 360-22 ASD";
                case Specification.AISC2022_LRFD: return "AISC 360-22 LRFD";
                default: throw new IXRARIXException("Add a new steel code?");
            }
        }

        /// <summary>
        /// Every member is listed explicitly rather than tested by name, so a newly added enum
        /// value throws here until it is placed in one of the two groups.
        /// </summary>
        public static bool IsASD(this Specification spec)
        {
            switch (spec)
            {
                case Specification.AISC2005_ASD:
                case Specification.AISC2010_ASD:
                case Specification.AISC2016_ASD:
                case Specification.AISC2022_ASD:
                    return true;
                case Specification.CSA2014_LRFD:
                case Specification.AISC2005_LRFD:
                case Specification.AISC2010_LRFD:
                case Specification.AISC2016_LRFD:
                case Specification.CSA2019_LRFD:
                case Specification.AISC2022_LRFD:
                    return false;
                default: throw new IXRARIXException("Add a new steel code?");
            }
        }

        /// <summary>
        /// ASD maps to Allowable and each LRFD member maps to Strength. Because this goes through
        /// IsASD, an unlisted value throws here too.
        /// </summary>
        public static SpecificationLevel Level(this Specification spec)
        {
            return spec.IsASD() ? SpecificationLevel.Allowable : SpecificationLevel.Strength;
        }

        /// <summary>
        /// Each IsAISC check is true for both the ASD and LRFD form of one edition, e.g. IsAISC2005
        /// is true for AISC2005_ASD and AISC2005_LRFD.
        /// </summary>
        public static bool IsAISC2005(this Specification spec) => spec == Specification.AISC2005_ASD || spec == Specification.AISC2005_LRFD; 

        public static bool IsAISC2010(this Specification spec) => spec == Specification.AISC2010_ASD || spec == Specification.AISC2010_LRFD; 

        public static bool IsAISC2016(this Specification spec) => spec == Specification.AISC2016_ASD || spec == Specification.AISC2016_LRFD; 

        public static bool IsAISC2022(this Specification spec) => spec == Specification.AISC2022_ASD || spec == Specification.AISC2022_LRFD; 
    }
}
