/*
 * Static readers that take one named child of a parent element and convert its text: strict forms
 * reject a missing, blank or malformed value, and nullable forms return null for a missing or
 * blank one. Only the first child with the given name is read. CheckVersion builds on ParseInt,
 * and XMLExtensions forwards each reader as an extension method.
 */
using System;
using System.Globalization;
using System.Xml;
using System.Xml.Linq;

namespace IXRARIX.Core.Utility
{
    /// <summary>
    /// Reads typed child values from model XML. Failures throw IXRARIXException, giving the line
    /// number when the document was loaded with line info.
    /// </summary>
    public static class XML
    {
        // Throws an exception if the element is not found, or the element's value is missing or not numeric.
        public static double ParseDouble(XElement parent, string name)
        {
            var e = parent.Element(name);
            // ThrowMissing always throws, so e is non-null past this line even though the compiler
            // cannot tell.
            if (e == null) ThrowMissing(parent, name);

            var s = e.Value;
            if (string.IsNullOrWhiteSpace(s)) ThrowEmpty(name, e);

            var result = 0.0;
            // The invariant culture with NumberStyles.Any accepts '.' as decimal point, ',' as
            // thousands separator and exponents regardless of machine culture: "1,234.5" reads as
            // 1234.5.
            var style = NumberStyles.Any;
            var culture = CultureInfo.InvariantCulture;
            if (!double.TryParse(s, style, culture, out result)) ThrowNotNumeric(name, e, s);

            return result;
        }

        public static double? ParseNullDouble(XElement parent, string name)
        {
            var e = parent.Element(name);
            if (e == null) return null;

            var s = e.Value;
            if (string.IsNullOrWhiteSpace(s)) return null;
            // The literal text "null", in any case, counts as absent; other non-numeric text still
            // throws, using the same parse rules as ParseDouble.
            if (string.Equals(s, "null", StringComparison.InvariantCultureIgnoreCase)) return null;

            var result = 0.0;
            var style = NumberStyles.Any;
            var culture = CultureInfo.InvariantCulture;
            if (!double.TryParse(s, style, culture, out result)) ThrowNotNumeric(name, e, s);

            return result;
        }

        public static int ParseInt(XElement parent, string name)
        {
            var e = parent.Element(name);
            if (e == null) ThrowMissing(parent, name);

            var s = e.Value;
            if (string.IsNullOrWhiteSpace(s)) ThrowEmpty(name, e);

            int result;
            // Unlike the double readers this uses the current culture and integer style, so
            // "1,000" or "2.0" throws.
            if (!int.TryParse(s, out result))
            {
                var msg = string.Format(
                    "The element {0} did not contain an integer value (actual value = {1}?)", name, s);

                var lineNumber = GetLineNumber(e);
                // Builds an integer-specific message instead of calling ThrowNotNumeric, with the
                // same line note.
                if (lineNumber >= 0) msg += string.Format(" See line number {0}.", lineNumber);
                throw new IXRARIXException(msg);
            }

            return result;
        }

        public static int? ParseNullInt(XElement parent, string name)
        {
            var e = parent.Element(name);
            if (e == null) return null;

            var s = e.Value;
            if (string.IsNullOrWhiteSpace(s)) return null;
            if (string.Equals(s, "null", StringComparison.InvariantCultureIgnoreCase)) return null;

            int result;
            if (!int.TryParse(s, out result))
            {
                var msg = string.Format(
                    "The element {0} did not contain an integer value (actual value = {1}?)", name, s);

                var lineNumber = GetLineNumber(e);
                if (lineNumber >= 0) msg += string.Format(" See line number {0}.", lineNumber);
                throw new IXRARIXException(msg);
            }

            return result;
        }

        // Throws an exception if the element is not found, or the element's value is empty, unless the element is optional
        public static string ParseString(XElement parent, string name, bool optional = false)
        {
            var e = parent.Element(name);
            if (e == null)
            {
                if (optional) return null;
                ThrowMissing(parent, name);
            }

            // Whitespace-only counts as empty; a value that passes is returned untrimmed.
            var s = e.Value;
            if (string.IsNullOrWhiteSpace(s))
            {
                if (optional) return null;
                ThrowEmpty(name, e);
            }

            return s;
        }

        public static bool ParseBool(XElement parent, string name)
        {
            var e = parent.Element(name);
            if (e == null) ThrowMissing(parent, name);

            var s = e.Value;
            if (string.IsNullOrWhiteSpace(s)) ThrowEmpty(name, e);

            // Tried in order: true/false text in any case, then the integers 0 and 1, then yes/no
            // in any case; any other integer such as 2 fails without the yes/no check.
            bool result;
            if (bool.TryParse(s, out result))
            {
                return result;
            }

            int temp;
            if (int.TryParse(s, out temp))
            {
                if (temp == 0) return false;
                if (temp == 1) return true;
            }
            else
            {
                bool? temp2 = CheckYesNo(s);
                if (temp2 != null) return (bool)temp2;
            }

            var msg = string.Format(
                "The element {0} did not contain a recognized boolean value (actual value = {1}?)", name, s);

            var lineNumber = GetLineNumber(e);
            if (lineNumber >= 0) msg += string.Format(" See line number {0}.", lineNumber);
            throw new IXRARIXException(msg);
        }

        public static bool ParseNullBool(XElement parent, string name, bool defaultValue)
        {
            // Only a missing element yields defaultValue; an empty or unrecognized one still
            // throws through ParseBool.
            if (parent.Element(name) == null) return defaultValue;
            return ParseBool(parent, name);
        }
        
        
        public static void WriteEnum<T>(XElement parent, string elementName, T value) 
        {
                // Writes the numeric value; the unbox to int throws unless value boxes as an int
                // or an int-backed enum. ParseEnum can read it back because Enum.Parse accepts
                // numeric strings.
                var element = new XElement(elementName, (int)(object)value);
                parent.Add(element);
        }
        
        public static T ParseEnum<T>(XElement parent, string name, T failSafe, bool optional = true )
        {
            // A missing or blank element when optional, or text Enum.Parse rejects, gives
            // failSafe; with optional false a missing or blank element throws instead. Names match
            // case-sensitively, and numbers not defined in T still parse.
            var s = ParseString(parent, name, optional);
            if (!string.IsNullOrEmpty(s))
            {
                try
                {
                    return (T)Enum.Parse(typeof(T), s);
                }
                catch
                {
                    // nothing
                }
            }

            return failSafe;
        }
        private static bool? CheckYesNo(string value)
        {
            // Trims before comparing, so " Yes " counts.
            var t = value.Trim();
            if (string.Equals(t, "yes", StringComparison.InvariantCultureIgnoreCase)) return true;
            if (string.Equals(t, "no", StringComparison.InvariantCultureIgnoreCase)) return false;
            return null;
        }

        /// <summary>
        /// Line info exists only when the document was loaded or parsed with
        /// LoadOptions.SetLineInfo; otherwise, or for null, the result is -1, which callers use to
        /// leave the line note out.
        /// </summary>
        public static int GetLineNumber(XObject xObj)
        {
            int lineNumber = -1;
            if (xObj != null)
            {
                IXmlLineInfo lineInfo = xObj;
                if (lineInfo != null && lineInfo.HasLineInfo())
                {
                    lineNumber = lineInfo.LineNumber;
                }
            }

            return lineNumber;
        }

        private static void ThrowMissing(XElement parent, string name)
        {
            var msg = string.Format("The element {0} was not found.", name);
            // Reports the parent's line because the missing child has none.
            var lineNumber = GetLineNumber(parent);
            if (lineNumber >= 0) msg += string.Format(" The missing element's parent starts on line {0}.", lineNumber);
            throw new IXRARIXException(msg);
        }

        private static void ThrowEmpty(string name, XElement element)
        {
            var msg = string.Format("The element {0} was empty", name);
            var lineNumber = GetLineNumber(element);
            if (lineNumber >= 0) msg += string.Format(" The empty element is on line {0}.", lineNumber);
            throw new IXRARIXException(msg);
        }

        private static void ThrowNotNumeric(string name, XElement element, string value)
        {
            var msg = string.Format(
                "The element {0} did not contain a numeric value (actual value = {1}?)", name, value);

            var lineNumber = GetLineNumber(element);
            if (lineNumber >= 0) msg += string.Format(" See line number {0}.", lineNumber);
            throw new IXRARIXException(msg);
        }

        /// <summary>
        /// Checks that element named 'CurrentVersion'
        /// contains a value lower than or equal to [version].
        /// Throws an exception if the value is greater than [version].
        /// </summary>
        public static int CheckVersion(XElement parent, int currentVersion)
        {
            int version = XML.ParseInt(parent, "CurrentVersion");
            // Equal or older versions are returned: with currentVersion 3, a file at 2 returns 2
            // and one at 4 throws. The message names the parent element, not the CurrentVersion
            // child.
            if (version > currentVersion)
            {
                throw new IXRARIXException(string.Format("{0}.Read(): Bad file format? Version number read = {1}.", parent.Name, version));
            }
            return version;
        }
    }
}

namespace IXRARIX.Core.Utility
{
    /// <summary>
    /// The XML readers in the form element.ParseDouble("Name"); each hands over to XML.
    /// </summary>
    public static class XMLExtensions
    {
        public static double ParseDouble(this XElement parent, string name) => XML.ParseDouble(parent, name);
        public static double? ParseNullDouble(this XElement parent, string name) => XML.ParseNullDouble(parent, name);
        public static int ParseInt(this XElement parent, string name) => XML.ParseInt(parent, name);
        public static int? ParseNullInt(this XElement parent, string name) => XML.ParseNullInt(parent, name);
        public static string ParseString(this XElement parent, string name, bool optional = false) => XML.ParseString(parent, name, optional);
        public static bool ParseBool(this XElement parent, string name) => XML.ParseBool(parent, name);
        public static bool ParseNullBool(this XElement parent, string name, bool defaultValue) => XML.ParseNullBool(parent, name, defaultValue);
        public static void WriteEnum<T>(this XElement parent, string elementName, T value) => XML.WriteEnum(parent, elementName, value);
        public static T ParseEnum<T>(this XElement parent, string name, T failSafe, bool optional = true) => XML.ParseEnum(parent, name, failSafe, optional);
        public static int CheckVersion(this XElement parent, int currentVersion) => XML.CheckVersion(parent, currentVersion);
    }
}
