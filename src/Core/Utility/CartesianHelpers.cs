/*
 * Lists, parses and cycles the Cartesian axis values X, Y and Z.
 */
using IXRARIX.Core.Interfaces;
using System;
using System.Collections.Generic;

namespace IXRARIX.Core.Utility
{
    public static class CartesianHelpers
    {
        /// <summary>
        /// Through Lazy, the collection is built on the first read of Cartesians and reused
        /// afterward.
        /// </summary>
        private static readonly Lazy<IReadOnlyList<Cartesian>> mCartesians = EnumHelpers.BuildLazyCollection<Cartesian>();
        public static System.Collections.Generic.IEnumerable<Cartesian> Cartesians
        {
            get { return mCartesians.Value; }
        }

        public static string ToString(Cartesian c)
        {
            return c.ToString();
        }
        public static bool TryParse(string cartesian, out Cartesian dir)
        {
            // dir is X even when parsing fails, so callers must check the return value. Spaces are
            // removed and case is ignored, so " y " yields Y.
            dir = Cartesian.X;  // default 
            if (!string.IsNullOrWhiteSpace(cartesian))
            {
                switch (cartesian.Replace(" ", "").ToUpper())
                {
                    case "X":
                        dir = Cartesian.X;
                        return true;
                    case "Y":
                        dir = Cartesian.Y;
                        return true;
                    case "Z":
                        dir = Cartesian.Z;
                        return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Cycles X to Y, Y to Z and Z back to X; any other value throws NotImplementedException.
        /// </summary>
        public static Cartesian Next(this Cartesian cart)
        {
            switch (cart)
            {
                case Cartesian.X:
                    return Cartesian.Y;
                case Cartesian.Y:
                    return Cartesian.Z;
                case Cartesian.Z:
                    return Cartesian.X;
                default:
                    throw new NotImplementedException("Add a new Cartesian?");
            }
        }
    }
}
