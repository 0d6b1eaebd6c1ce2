/*
 * Gives the user-facing labels for brace locations and brace types, lists every value of each
 * enum, and picks the lateral brace location for a bending sign. The value lists are built on
 * first use and then shared.
 */
using IXRARIX.Core.Utility;
using System;
using System.Collections.Generic;

namespace IXRARIX.Design.Members.Model
{
    public static class BraceEnums
    {
        public static string DisplayName(this BraceLocation location)
        {
            switch (location)
            {
                case BraceLocation.TopLateral:
                    return "Lateral Top";
                case BraceLocation.BottomLateral:
                    return "Lateral Bottom";
                case BraceLocation.Strong:
                    return "Strong";
                default:
                    // Any location without a case here throws, so a new enum value fails until a
                    // label is added.
                    throw new IXRARIXException("add a new BraceLocation?");
            }
        }

        public static string DisplayName(this BraceType type)
        {
            switch (type)
            {
                case BraceType.Unbraced:
                    return "Unbraced";
                case BraceType.Specified:
                    return "Set Lu";
                case BraceType.Fraction:
                    return "By Fractions";
                case BraceType.Continuous:
                    return "Continuous";
                case BraceType.MidPoint:
                    return "Midpoint";
                case BraceType.ThirdPoint:
                    return "Third Points";
                case BraceType.QuarterPoint:
                    return "Quarter Points";
                case BraceType.InteriorNode:
                    // Label for bracing taken from the member's interior nodes.
                    return "at Interior Crossings";
                default:
                    throw new IXRARIXException("add a new BraceType?");
            }
        }

        public static IEnumerable<BraceLocation> Locations
        {
            get { return mLocations.Value; }
        }

        public static BraceLocation BendingLocation(bool isPositiveMz)
        {
            // Positive Mz picks the top lateral brace; zero or negative picks the bottom one.
            if (isPositiveMz)
                return BraceLocation.TopLateral;
            else
                return BraceLocation.BottomLateral;
        }

        public static IEnumerable<BraceType> Types
        {
            get { return mTypes.Value; }
        }

        /// <summary>
        /// Built on first access and reused; BracingParameters iterates it to fill and serialize
        /// every location, so its order is the order written to streams.
        /// </summary>
        private static readonly Lazy<IReadOnlyList<BraceLocation>> mLocations = EnumHelpers.BuildLazyCollection<BraceLocation>();

        private static readonly Lazy<IReadOnlyList<BraceType>> mTypes = EnumHelpers.BuildLazyCollection<BraceType>();
    }
}
