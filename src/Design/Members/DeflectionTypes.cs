using System;

using IXRARIX.Data.Load;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using IXRARIX.Core.Utility;

namespace IXRARIX.Design.Members
{
    /// <summary>
    /// Various helper methods for <see cref="DeflectionType"/>.
    /// </summary>
    public static class DeflectionTypes
    {
        /// <summary>
        /// Built on first use and cached for the life of the process.
        /// </summary>
        private static readonly Lazy<IReadOnlyList<DeflectionType>> mTypes = EnumHelpers.BuildLazyCollection<DeflectionType>();
        /// <summary>
        /// All the different deflection types that are usable.
        /// </summary>
        public static IReadOnlyList<DeflectionType> Types => mTypes.Value;

        private static readonly Lazy<IReadOnlyList<DeflectionCaseType>> mCaseTypes = EnumHelpers.BuildLazyCollection<DeflectionCaseType>();
        /// <summary>
        /// All the actual deflection cases in IXRARIX, describing the different combinations of live and dead load used for
        /// actual structural analysis. Does not include "other", because that is just the case when a load case has not been
        /// assigned to anything but occurs as misc. results.
        /// </summary>
        public static IReadOnlyList<DeflectionCaseType> CaseTypes => mCaseTypes.Value;

        public static bool IsRatioLimit(this DeflectionType type)
        {
            // A type is either a ratio limit or an absolute limit; the member and total variants
            // split the other way.
            return (type == DeflectionType.MemberSpanRatio || type == DeflectionType.TotalSpanRatio);
        }

        public static bool IsAbsoluteLimit(this DeflectionType type)
        {
            return (type == DeflectionType.MemberDeflection || type == DeflectionType.TotalDeflection);
        }

        public static bool IsMemberDeflection(this DeflectionType type)
        {
            return type == DeflectionType.MemberSpanRatio || type == DeflectionType.MemberDeflection;
        }

        public static string Name(this DeflectionType type) => StringHelpers.SplitCamelCase(type.ToString());

        public static DeflectionType ParseDeflectionType(string sType)
        {
            // Matching uses the camel-case-split name, ignoring case; Single throws when nothing
            // matches.
            return Types.Single(type => string.Equals(Name(type), sType, StringComparison.InvariantCultureIgnoreCase));
        }

        public static void Write(this DeflectionType type, BinaryWriter stream)
        {
            // The same number is written before and after the value so a reader can confirm the
            // record boundaries; it must stay matched with the read method below.
            stream.Write(20160829);
            // Stored as a 16-bit integer, so enum values must fit in Int16 and keep their numbers
            // for saved files to read back.
            stream.Write((Int16)type);
            stream.Write(20160829);
        }

        public static DeflectionType ReadDeflectionType(BinaryReader stream)
        {
            var version = IXRARIX.Core.Interfaces.ReadFile.CheckVersion(stream, nameof(DeflectionTypes), 20160829);

            var type = stream.ReadInt16();

            // Confirms the trailing marker after the value was read.
            IXRARIX.Core.Interfaces.ReadFile.DoubleCheckVersion(stream, version);

            // The cast is not checked, so an unknown number from a file becomes an undefined enum
            // value.
            return (DeflectionType)type;
        }

        public static void Write(this DeflectionCaseType caseType, BinaryWriter stream)
        {
            stream.Write(20160829);
            stream.Write((Int16)caseType);
            stream.Write(20160829);
        }

        public static DeflectionCaseType ReadCaseType(BinaryReader stream)
        {
            var version = IXRARIX.Core.Interfaces.ReadFile.CheckVersion(stream, nameof(DeflectionTypes), 20160829);

            var type = stream.ReadInt16();

            IXRARIX.Core.Interfaces.ReadFile.DoubleCheckVersion(stream, version);

            // Unchecked cast, as for DeflectionType.
            return (DeflectionCaseType)type;
        }
    }
}
