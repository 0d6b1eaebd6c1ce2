/*
 * Compares and collects item names as whole strings through one shared invariant-culture comparer,
 * which is case-sensitive, so "Layer" and "layer" differ. Names are trimmed of surrounding
 * whitespace unless a caller vouches that they are already trimmed. The static helpers build a
 * throwaway NameComparer set from the existing names and then query it, which is how the duplicate
 * checks work; an instance can also be kept and filled with Add. A second group of helpers splits
 * names made of letters then digits, such as "Layer 3", into prefix and number, so callers can
 * find the highest number in use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

using IXRARIX.Core.Utility;


namespace IXRARIX.Data
{
    public class NameComparer
    {
        private HashSet<string> mHash;

        private static readonly IEqualityComparer<string> COMPARER = StringComparer.InvariantCulture;

        /// <summary>
        /// Derives the regex case option from COMPARER so pattern matching agrees with name
        /// equality; with the case-sensitive invariant comparer "i" and "I" differ, so this is
        /// false and the patterns match case exactly.
        /// </summary>
        private static bool IgnoringCase { 
            get 
            {
                return COMPARER.Equals("i", "I"); 
            } 
        }

        
        public static bool AreEqual(BaseData data, string name, bool trustTrim)
        {
            Debugging.AssertObject(data, "data sent to NameComparer Equals");

            return AreEqual(data.Name, name, true, trustTrim);
        }

        /// <summary>
        /// Each side is trimmed only when its flag is false and it is not null; "  Cup " against
        /// "Cup" with iTrustTrim false gives true, but with iTrustTrim true the spaces remain and
        /// it gives false. Two nulls compare equal.
        /// </summary>
        public static bool AreEqual(string iName, string jName, bool iTrustTrim, bool jTrustTrim)
        {
            if (!iTrustTrim && iName != null)
            {
                iName = iName.Trim();
            }
            if (!jTrustTrim && jName != null)
            {
                jName = jName.Trim();
            }

            return COMPARER.Equals(iName, jName);
        }

        
        
        public static bool ContainsDuplicates(IEnumerable<BaseData> data)
        {
            Debugging.AssertObject(data, "data sent to NameComparer ContainsDuplicates");

            // Names go into the set untrimmed, and the set keeps one copy of each distinct name,
            // so any shortfall against the item count means a repeat: items named A, B, A give a
            // set of 2 against 3 items, so true.
            var nameHash = new NameComparer(data);

            return nameHash.Count != data.Count();
        }

        public static bool WouldDuplicate(IEnumerable<BaseData> currentData, BaseData newData)
        {
            Debugging.AssertObject(currentData, "currentData sent to NameComparer WouldDuplicate");
            Debugging.AssertObject(newData, "newData sent to NameComparer WouldDuplicate");

            return WouldDuplicate(currentData, newData.Name);
        }

        public static bool WouldDuplicate(IEnumerable<BaseData> currentData, string newName)
        {
            Debugging.AssertObject(currentData, "currentData sent to NameComparer WouldDuplicate");

            // Existing names are trusted as trimmed while the candidate is trimmed, so "Cup "
            // collides with an existing "Cup".
            return WouldDuplicate( currentData.Select( d => d.Name), newName, trustCurrentTrim: true, trustNewTrim: false);
        }

        public static bool WouldDuplicate(IEnumerable<string> currentData, string newName, bool trustCurrentTrim, bool trustNewTrim)
        {
            Debugging.AssertObject(currentData, "currentData sent to NameComparer WouldDuplicate");
            Debugging.AssertString(newName, "newName sent to NameComparer WouldDuplicate");

            var nameHash = new NameComparer(currentData, trustCurrentTrim);
            return nameHash.Contains(newName, trustNewTrim);
        }

        public static int MaxNameIndex(IEnumerable<string> names, string prefix)
        {
            Debugging.AssertObject(names, "names sent to MaxNameIndex");
            Debugging.AssertString(prefix, "prefix sent to MaxNameIndex");

            // prefix goes into the regex as raw pattern text, directly followed by the digits
            // group, so no space is allowed between them unless prefix itself matches one.
            Regex pattern = GetPattern(prefix);

            // -1 is the result when no name matches; a name that doesn't match gives int.MinValue,
            // which never wins Math.Max. Example: prefix "Part" over "Part3", "Part12" and "Other"
            // yields 12.
            int maxIndex = -1;
            foreach (string name in names)
            {
                var nameNumber = GetNumber(name, pattern);
                maxIndex = Math.Max(maxIndex, nameNumber ?? int.MinValue);
            }
            return maxIndex;
        }

        public static int? GetNumber(string name)
        {
            string prefix;
            if (!HasNamePrefix(name, out prefix))
            {
                return null;
            }

            // Reuses the letters found by HasNamePrefix and allows optional whitespace before the
            // digits, so both "Layer 7" and "Layer7" give 7.
            return GetNumber(name, GetPattern(prefix + "\\s*"));
        }

        private static int? GetNumber(string name, Regex pattern)
        {
            Match match = pattern.Match(name);
            int number;
            // Group 1 is the digit run; a run too large for int fails TryParse and yields null
            // rather than throwing.
            if (match.Success && int.TryParse(match.Groups[1].Value, out number))
            {
                return number;
            }
            return null;
        }

        private static Regex GetPattern(string prefix)
        {
            var option = IgnoringCase ? RegexOptions.IgnoreCase : RegexOptions.None;

            return new Regex("^" + prefix + "([0-9]+)$", option);
        }     

        public static bool HasSameNamePrefix(string name, string prefix)
        {
            string myPrefix;
            // The prefix argument is compared as given, untrimmed, against the letters split from
            // name, so "Layer" matches "Layer 2" but "Layer " does not.
            return !string.IsNullOrWhiteSpace(name) &&
                   !string.IsNullOrWhiteSpace(prefix) &&
                   HasNamePrefix(name, out myPrefix) &&
                   COMPARER.Equals(prefix, myPrefix);
        }

        public static bool HasNamePrefix(string name, out string prefix)
        {
            if (!string.IsNullOrWhiteSpace(name))
            {
                var option = IgnoringCase ? RegexOptions.IgnoreCase : RegexOptions.None;
                // Only ASCII letters may form the prefix, and the name must end in digits, so
                // leading whitespace, a space inside the prefix or a trailing letter makes the
                // match fail.
                var pattern = new Regex("^([a-zA-Z]+)\\s*[0-9]+$", option); /* whitespace is optional */
                Match match = pattern.Match(name);
                if (match.Success)
                {
                    Group g = match.Groups[1];
                    prefix = g.Value;
                    return true;
                }
            }
            prefix = null;
            return false;
        }

        public static string Prefix(string name)
        {
            string prefix;
            if (!HasNamePrefix(name, out prefix))
            {
                return null;
            }
            return prefix;
        }

        #region Constructors
        /// <remarks> Do not cause a crash by passing in null </remarks>
        public NameComparer(IEnumerable<BaseData> data)
        {
            // Unlike the string constructor, these names are not trimmed before going into the
            // set.
            var names = from d in data select d.Name;
            mHash = new HashSet<string>(names, COMPARER);
        }

        /// <summary>
        /// <para> Set trustTrim to true if you are confident that the hash won't have any whitespace in it </para>
        /// <para> Don't set trustTrim if you pass in a hash of unsanitized user input </para>
        /// </summary>
        /// <remarks> Do not cause a crash by passing in null </remarks>
        public NameComparer(IEnumerable<string> names, bool trustTrim = false)
        {
            // The ?. keeps a null name as null instead of throwing; null is itself a valid set
            // entry.
            var trimmedNames = trustTrim ? names : (from n in names select n?.Trim());
            mHash = new HashSet<string>(trimmedNames, COMPARER);
        }

        public NameComparer()
        {
            mHash = new HashSet<string>(COMPARER);
        }
        #endregion

        public bool Add(string name, bool trustTrim)
        {
            if (!trustTrim && name != null)
            {
                name = name.Trim();
            }
            return mHash.Add(name);
        }

        public bool Contains(string name, bool trustTrim)
        {
            if (!trustTrim && name != null)
            {
                name = name.Trim();
            }
            return mHash.Contains(name);
        }

        public int Count {
            get {
                return mHash.Count;
            }
        }
        
    }
}
