/*
 * Lists the supported wood design specifications and maps each one to its spec object, its
 * allowable-or-strength level and a display name. Every mapping switches over the two enum values
 * and throws IXRARIXException for any other value, such as an out-of-range cast.
 */
using IXRARIX.Core.Utility;
using System;
using System.Collections.Generic;

namespace IXRARIX.Design.Members.Wood
{
    public static class WoodCodes
    {
        public enum Specification
        {
            NDS2018_ASD,
            NDS2018_LRFD
        }

        /// <summary>
        /// Built on first access to Specifications rather than at type initialization.
        /// </summary>
        static readonly Lazy<IReadOnlyList<Specification>> mSpecifications = EnumHelpers.BuildLazyCollection<Specification>();
        public static IReadOnlyList<Specification> Specifications => mSpecifications.Value;
        public static Specification Default { get; } = Specification.NDS2018_ASD;

        public static bool IsASD(Specification type)
        {
            switch (type)
            {
                case Specification.NDS2018_ASD: return true;
                case Specification.NDS2018_LRFD: return false;
                default: throw new IXRARIXException("Bad wood code in IsASD");
            }
        }
        public static IWoodSpec GetSpecification(Specification type)
        {
            switch (type)
            {
                case Specification.NDS2018_ASD: return NDS2018Spec.ASD;
                case Specification.NDS2018_LRFD: return NDS2018Spec.LRFD;
                default: throw new IXRARIXException("Bad wood code in GetWoodSpecification");
            }
        }
        /// <summary>
        /// Derives the level from IsASD, so NDS2018_ASD gives Allowable and NDS2018_LRFD gives
        /// Strength; an unknown value throws from IsASD.
        /// </summary>
        public static SpecificationLevel Level(this Specification spec)
        {
            return IsASD(spec) ? SpecificationLevel.Allowable : SpecificationLevel.Strength;
        }
        public static string Name(this Specification specification)
        {
            switch (specification)
            {
                case Specification.NDS2018_ASD: return "NDS 2018 ASD";
                case Specification.NDS2018_LRFD: return "NDS 2018 LRFD";
                default: throw new IXRARIXException("Bad wood code in Name");
            }
        }
    }
}
