namespace IXRARIX.Core.Utility
{
    using System.Text.RegularExpressions;
    using System.IO;
    using System.Xml.Linq;
    using IXRARIX.Core.Interfaces;

    /// <summary>
    /// Class that parses a name filter string.
    /// Describes the commands supported by name filters
    /// </summary>
    public class NameFilter
    {
        /// <summary>
        /// Written before and after the filter string so a reader can detect a format change or a
        /// misaligned stream.
        /// </summary>
        private const int NameFilterVersion = 20140515;

        private string mFilterString;
        private string mRegexPattern;

        /// <summary>
        /// Shared instance; it is mutable, so calling SetFilter on it changes it for every user.
        /// </summary>
        public static readonly NameFilter DefaultNameFilter = new NameFilter();

        public NameFilter()
        {
            ResetFilter();
        }

        public NameFilter(NameFilter nameFilter)
        {
            mFilterString = nameFilter.mFilterString;
            mRegexPattern = nameFilter.mRegexPattern;
        }

        /// <summary>
        /// Resets the component.
        /// </summary>
        public void ResetFilter()
        {
            mFilterString = "*";
            mRegexPattern = ".*";
        }

        /// <summary>
        /// Gets the filter original string
        /// </summary>
        /// <value>The filter string.</value>
        public string FilterString
        {
            get
            {
                return mFilterString;
            }
        }

        /// <summary>
        /// Sets the filter.
        /// </summary>
        /// <param name="filterString">The filter string to parse.</param>
        public void SetFilter(string filterString)
        {
            if (string.IsNullOrWhiteSpace(filterString) || "*" == filterString)
            {
                ResetFilter();
                return;
            }

            try
            {
                // All whitespace is removed, so "a, b" and "a,b" give the same filter.
                mFilterString = System.Text.RegularExpressions.Regex.Replace(filterString, @"\s+", "");

                // A filter written as "@pattern" is used as a raw regex; IsRegexCode stores the
                // pattern itself as a side effect.
                if (!IsRegexCode())
                {
                    if (IsSimpleNot())
                    {
                        // A leading "!" becomes a negative lookahead, e.g. "!ab,cd" gives
                        // "^(?!ab|cd)", matching names that start with neither.
                        mRegexPattern = "^(?!" + mFilterString.Substring(1) +")";
                    }
                    else
                    {
                        // Other filters match names starting with any listed prefix, e.g. "ab,cd"
                        // gives "^(ab|cd)"; entries are regex fragments, not wildcards.
                        mRegexPattern = "^(" + mFilterString + ")";
                    }
                    // Commas become alternation everywhere in the pattern, including inside any
                    // regex syntax the user typed.
                    mRegexPattern = mRegexPattern.Replace(',','|');
                }
            }
            catch
            {
                ResetFilter();
            }
        }

        /// <summary>
        /// Determines whether the specified string is a match.
        /// </summary>
        /// <param name="name">The string.</param>
        /// <returns>
        /// 	<c>true</c> if the specified string is a match; otherwise, <c>false</c>.
        /// </returns>
        public bool IsMatch(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return false;
            }
            // The "*" shortcut skips the regex engine; ResetFilter keeps this string and the ".*"
            // pattern in step.
            if ("*" == mFilterString)
            {
                return true;
            }

            try
            {
                // Malformed patterns are not checked in SetFilter; they fail here and count as no
                // match.
                return Regex.Match(name, mRegexPattern).Success;
            }
            catch
            {
                return false;
            }
        }

        private bool IsSimpleNot()
        {
            // A lone "!" is not treated as negation and becomes the pattern "^(!)".
            if (mFilterString.Length >= 2 && '!' == mFilterString[0])
            {
                return true;
            }
            return false;
        }

        private bool IsRegexCode()
        {
            Match regexMatch = Regex.Match(mFilterString, @"^@(.+)$");
            if (regexMatch.Success)
            {
                var group = regexMatch.Groups[1];
                // When "@" is followed only by whitespace, the stored pattern is whitespace and
                // false is returned, so the caller then builds a prefix pattern from the whole
                // string.
                if (group != null)
                {
                    mRegexPattern = group.Value;
                    return (false == string.IsNullOrWhiteSpace(mRegexPattern));
                }
            }
            return false;
        }

        /// <summary>
        /// Writes this instance.
        /// </summary>
        /// <param name="stream">The stream.</param>
        public void Write(BinaryWriter stream)
        {
            stream.Write(NameFilterVersion);
            stream.Write(mFilterString);
            stream.Write(NameFilterVersion);
        }

        /// <summary>
        /// Reads the specified stream.
        /// </summary>
        /// <param name="stream">The stream.</param>
        public void Read(BinaryReader stream)
        {
            // Reads must mirror Write: version, string, version.
            int version = ReadFile.CheckVersion(stream, "NameFilter", NameFilterVersion);
            mFilterString = stream.ReadString();
            ReadFile.DoubleCheckVersion(stream, version);
            // Only the string is stored, so the regex pattern is rebuilt from it on load.
            SetFilter(mFilterString);
        }

        /// <summary>
        /// Writes the filter to the specified XML element.
        /// </summary>
        /// <param name="xFilter">The x filter.</param>
        /// <returns></returns>
        public XElement WriteXML(XElement xFilter)
        {
            xFilter.Add(new XElement("CurrentVersion", NameFilterVersion));
            xFilter.Add(new XElement("FilterString", mFilterString));

            return xFilter;
        }

        /// <summary>
        /// Reads the filter from the specified XML element.
        /// </summary>
        /// <param name="xFilter">The x filter.</param>
        public void ReadXML(XElement xFilter)
        {
            XML.CheckVersion(xFilter, NameFilterVersion);
            mFilterString = XML.ParseString(xFilter, "FilterString", false);
            SetFilter(mFilterString);
        }
    }
}
