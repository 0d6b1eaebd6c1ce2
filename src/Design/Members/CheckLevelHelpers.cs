/*
 * Maps the CheckLevel enumeration to display names and back, to its integer value and back, and to
 * and from a binary stream. Levels is built once on first access, and name parsing, LevelNames and
 * LevelCount all depend on it. Write and Read must stay in step, because Read expects the marker,
 * value, marker layout that Write produces.
 */
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace IXRARIX.Design.Members
{
    /// <summary>
    /// Helper functions for CheckLevel.
    /// </summary>
    public static class CheckLevelHelpers
    {
        /// <summary>
        /// Built on first use of Levels and reused after that.
        /// </summary>
        private static readonly Lazy<IReadOnlyList<CheckLevel>> mLazyLevels = EnumHelpers.BuildLazyCollection<CheckLevel>();

        public static IReadOnlyList<CheckLevel> Levels => mLazyLevels.Value;
        /// <summary>
        /// Creates a new list on every access, in the same order as Levels.
        /// </summary>
        public static IReadOnlyList<string> LevelNames => Levels.Select(l => l.DisplayName()).ToList();

        public static string DisplayName(this CheckLevel level)
        {
            switch (level)
            {
                case CheckLevel.ToFailure:
                    return "To Failure";
                case CheckLevel.EachLimitState:
                    return "Each Limit State";
                case CheckLevel.All:
                    return "All";
                default:
                    // Any value without a case here throws, so TryParse and LevelNames also throw
                    // when they reach such a level.
                    throw new IXRARIXException("Add a new CheckLevel?");
            }
        }

        /// <summary>
        /// Compares exactly and case-sensitively against DisplayName, so "to failure" gives null,
        /// as does any unmatched input.
        /// </summary>
        public static CheckLevel? TryParse(string levelName)
        {
            foreach (var level in Levels)
                if (level.DisplayName() == levelName) return level;

            return null;
        }

        public static CheckLevel Parse(string levelName)
        {
            var level = TryParse(levelName);
            if (level is null)
                throw new IXRARIXException($"Unable to convert '{levelName}' to a {nameof(CheckLevel)}.");
            return level ?? CheckLevel.All;
        }

        public static int LevelCount => Levels.Count;

        public static int ToInt(this CheckLevel level) => (Int32)level;

        /// <returns>The check level corresponding to a number in the order the enumeration was created.</returns>
        public static CheckLevel FromInt(int iLevel)
        {
            // Assumes the enumeration values run from 0 to LevelCount-1; with three levels, 3 or
            // -1 fails the check.
            Debugging.AssertCondition(iLevel >= 0 && iLevel < LevelCount, "iLevel out of range in " + nameof(CheckLevelHelpers));
            return (CheckLevel)iLevel;
        }

        /// <summary>
        /// Writes the level to a binary stream.
        /// </summary>
        public static void Write(this CheckLevel level, BinaryWriter stream)
        {
            stream.Write(20160815);
            stream.Write(level.ToInt());
            stream.Write(20160815);
        }

        /// <summary>
        /// Reads a level from a binary stream.
        /// </summary>
        public static CheckLevel Read(BinaryReader stream)
        {
            // Reads in the order Write wrote: the marker, the level as an Int32, then the marker
            // again, checked against the returned version.
            int version = ReadFile.CheckVersion(stream, nameof(CheckLevel), 20160815);

            var level = FromInt(stream.ReadInt32());

            ReadFile.DoubleCheckVersion(stream, version);

            return level;
        }
    }
}
