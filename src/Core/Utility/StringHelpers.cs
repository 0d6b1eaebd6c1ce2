/*
 * Static string helpers: leading-number parsers that return 0 instead of throwing, a natural-order
 * comparison for strings with embedded numbers, path shortening for display, word wrapping, and
 * small extensions for quoting, slicing, cleaning and summarizing text. The members are
 * independent except that NaturalSort calls atoi to read each embedded number, NaturalComparer
 * wraps NaturalSort, and WordWrap relies on BreakLine to choose break points.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Collections;
namespace IXRARIX.Core.Utility
{
    public static class StringHelpers
    {
        /// <summary>
        /// Lets NaturalSort be passed wherever an IComparer&lt;string&gt; is expected, such as
        /// List.Sort or OrderBy.
        /// </summary>
        public class NaturalComparer : IComparer<string>
        {
            public int Compare(string x, string y)
            {
                return NaturalSort(x, y);
            }
        }
        /// <summary>
        /// Reads an optional minus and digits after leading whitespace; no digits or a value
        /// outside int range yields 0. Example: "  -42kg" gives -42, "x5" gives 0.
        /// </summary>
        public static int atoi(string s)
        {
            Debugging.AssertString(s, "Null or empty string passed to atoi()");
            string numStr = Regex.Match(s, @"^\s*(\-?\d+)").Groups[1].Value;

            int retVal = 0;
            int temp = 0;
            if (int.TryParse(numStr, out temp))
            {
                retVal = temp;
            }
            return retVal;
        }
        /// <summary>
        /// Same leading-number match as atoi, but byte.TryParse rejects negatives and values above
        /// 255, so "-3" and "300" both give 0.
        /// </summary>
        public static byte byte_atoi(string s)
        {
            Debugging.AssertString(s, "Null or empty string passed to atoi()");
            string numStr = Regex.Match(s, @"^\s*(\-?\d+)").Groups[1].Value;

            byte retVal = 0;
            byte temp = 0;
            if (byte.TryParse(numStr, out temp))
            {
                retVal = temp;
            }
            return retVal;
        }
        /// <summary>
        /// The number the whole text gives in the current culture, or null when it is null or no
        /// number.
        /// </summary>
        public static double? TryParse(this string s)
        {
            return double.TryParse(s, out double value) ? value : null;
        }

        /// <summary>
        /// Takes the leading decimal number, allowing a sign, a missing integer part and an
        /// exponent: "  .5e2 m" gives 50. When nothing parses it writes a trace line and returns 0.
        /// </summary>
        public static double atof(string s)
        {
            Debugging.AssertString(s, "Null or empty string passed to atof()");
            string nums = Regex.Match(s, @"^\s*([-+]?[0-9]*\.?[0-9]+([eE][-+]?[0-9]+)?)").Groups[1].Value;

            double retVal = 0.0;
            double temp = 0.0;
            if (double.TryParse(nums, out temp))
            {
                retVal = temp;
            }
            else
            {
                Trace.WriteLine(string.Format("Failed to parse {0} into a double?!", nums));
            }

            return retVal;
        }

        /// <summary>
        /// Orders embedded numbers by value, so "a9" sorts before "a10". Null or empty strings sort
        /// first. When both strings start with '-', numeric results are inverted so "-10" precedes
        /// "-9", while plain characters still compare normally.
        /// </summary>
        public static int NaturalSort(string s1, string s2)
        {
            if (s1 == s2)
            {
                return 0;
            }

            if (string.IsNullOrEmpty(s1))
            {
                return -1;
            }

            if (string.IsNullOrEmpty(s2))
            {
                return 1;
            }

            int len1 = s1.Length;
            int len2 = s2.Length;
            int marker1 = 0;
            int marker2 = 0;
            int factor = 1;

            // Walk through two the strings with two markers.
            while (marker1 < len1 && marker2 < len2)
            {
                char ch1 = s1[marker1];
                char ch2 = s2[marker2];

                if (marker1 == 0 && ch1 == '-' && ch2 == '-')
                {
                    factor = -1;
                }
                else if (Char.IsDigit(ch1) && Char.IsDigit(ch2))
                {
                    // Both sides are at a digit, so their whole leading numbers are compared:
                    // "x123b" against "x45c" returns 1 at once, whatever follows.
                    int val1 = atoi(s1.Substring(marker1));
                    int val2 = atoi(s2.Substring(marker2));
                    if (val1 < val2)
                    {
                        return -1 * factor;
                    }

                    if (val1 > val2)
                    {
                        return 1 * factor;
                    }

                    // On equal numbers both markers skip ceil(log10(val1)) digits: 123 gives 3, so
                    // after the loop's increment both point past the number. For an exact power of
                    // ten such as 10 this gives 1, so the remaining digit is compared again on the
                    // next pass; 0 skips nothing beyond the increment.
                    int dif = 1;
                    if (val1 > 0)
                    {
                        dif = Convert.ToInt32(Math.Ceiling(Math.Log10(val1)));
                    }

                    if (val1 > 0 && dif > 0)
                    {
                        marker1 += (dif - 1); // -1 because at the end of the while loop, there is a marker1++.
                        marker2 += (dif - 1);
                    }
                }
                else
                {
                    // Non-digit characters compare by UTF-16 code, so the comparison is
                    // case-sensitive and uppercase sorts before lowercase.
                    if (ch1 < ch2)
                    {
                        return -1;
                    }

                    if (ch1 > ch2)
                    {
                        return 1;
                    }
                }

                marker1++;
                marker2++;
            }// end while

            // Reached when every compared position matched; the shorter string sorts first and
            // equal lengths count as equal.
            if (s1.Length == s2.Length)
            {
                return 0;
            }
            if (s1.Length < s2.Length)
            {
                return -1;
            }

            return 1;
        }

        /// <summary>
        /// Puts a space before every capital, trims the leading one, then turns underscores into
        /// spaces: "MaxLoad" becomes "Max Load", and "ABC" becomes "A B C".
        /// </summary>
        public static string SplitCamelCase(this string input)
        {
            return Regex.Replace(input, "([A-Z])", " $1", RegexOptions.Compiled).Trim().Replace('_', ' ');
        }
        /// <summary>
        /// Shrinks a path to fit maxLength by replacing directories with "...", keeping the root
        /// and the file name where it can; null gives "", and a path already short enough is
        /// returned as is. Example: "C:\Folder\file.txt" with maxLength 15 takes the two-name case
        /// and gives "C:\...\file.txt". The separators it inserts are backslashes.
        /// </summary>
        public static string ShortenPathname(this string pathname, int maxLength)
        {
            if (pathname == null)
            {
                return "";
            }
            if (pathname.Length <= maxLength)
            {
                return pathname;
            }
            {
                // Get the root directory, if any.
                string rootname = Path.GetPathRoot(pathname);
                // A root longer than three characters gets a trailing separator, so the substring
                // below starts after it.
                if (rootname.Length > 3)
                {
                    rootname = rootname + Path.DirectorySeparatorChar.ToString();
                }

                // Remove the root directory.
                string[] names = pathname.Substring(rootname.Length).Split(new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar });
                int num_names = names.GetLength(0);
                int max_index = num_names - 1;

                // Handle the special case where there are no path
                // separators in the path.
                if (System.Convert.ToInt32(names.GetLength(0)) == 1)
                {
                    // A single name over five characters is cut and "..." appended: to the root
                    // plus its first three characters when maxLength is at most six more than the
                    // root, otherwise to the first maxLength-3 characters of the whole path.
                    if (names[0].Length > 5)
                    {
                        if ((rootname.Length + 6) >= maxLength)
                        {
                            // This is a really small window.
                            return rootname + names[0].Substring(0, 3) + "...";
                        }
                        else
                        {
                            return pathname.Substring(0, maxLength - 3) + "...";
                        }
                    }
                    else
                    {
                        // We can't do any better than this.
                        return pathname;
                    }
                }

                // Special Case: The first name (besides the root)
                // is too long by itself. So must be shortened.
                if (rootname.Length + 4 + names[max_index].Length > maxLength)
                {
                    rootname += "...\\";
                    num_names = names[max_index].Length;
                    if (num_names < 6)
                    {
                        // No shortening possible
                        return rootname + names[max_index];
                    }

                    if ((rootname.Length + 6) >= maxLength)
                    {
                        // This is a really small window.
                        num_names = 3;
                    }
                    else
                    {
                        num_names = maxLength - rootname.Length - 3;
                    }

                    return rootname + names[max_index].Substring(0, num_names) + "...";
                }

                // Handle the special case where there is
                // only one path separator in the path.
                if (num_names == 2)
                {
                    return rootname + "...\\" + names[1];
                }

                // Find the longest directory name.
                int longest = 0;
                int longest_length = 0;
                for (int i = 0; i < max_index; i++)
                {
                    if (names[i].Length > longest_length)
                    {
                        longest = i;
                        longest_length = names[i].Length;
                    }
                }
                int chars_to_remove = pathname.Length - longest_length + 3;
                int start = longest + 1;
                int end = start;

                // While the estimate exceeds maxLength, the elided run grows one name to the left
                // (longest decreases) and then one to the right (end increases), stopping once it
                // fits or both the first directory and the file name are reached.
                while (chars_to_remove > maxLength)
                {
                    if (longest > 0)
                    {
                        chars_to_remove -= names[--longest].Length - 1;
                        if (chars_to_remove <= maxLength)
                        {
                            break;
                        }
                    }
                    if (end < max_index)
                    {
                        chars_to_remove -= names[++end].Length - 1;
                    }
                    if (longest == 0 && end == max_index)
                    {
                        break;
                    }
                }

                // Assemble the result string.
                for (int i = 0; i < longest; i++)
                {
                    rootname = rootname + names[i] + "\\";
                }

                rootname += "...\\";

                for (int i = end; i < max_index; i++)
                {
                    rootname = rootname + names[i] + "\\";
                }

                return rootname + names[max_index];
            }
        }

        #region New implementations
        /// <summary>
        /// Null and empty strings come back unchanged rather than as a pair of quotes.
        /// </summary>
        public static string Quote(this string s)
        {
            if (!string.IsNullOrEmpty(s))
            {
                const string QUOTE = "\"";
                return (QUOTE + s + QUOTE);
            }
            return s;
        }

        /// <summary>
        /// Copies through a StringBuilder since strings are immutable; a null input or an index
        /// outside 0..Length-1 throws.
        /// </summary>
        public static string ReplaceAt(this string input, int index, char newChar)
        {
            if (input == null)
            {
                throw new ArgumentNullException("input");
            }
            if (index < 0 || index >= input.Length)
            {
                throw new ArgumentOutOfRangeException("index");
            }
            StringBuilder builder = new StringBuilder(input);
            builder[index] = newChar;
            return builder.ToString();
        }

        /// <summary>
        /// Return the input string up to but not including the input character.
        /// </summary>
        public static string Before(this string input, char character)
        {
            if (input == null)
            {
                return string.Empty;
            }
            int index = input.IndexOf(character);
            return index == -1 ? input : input.Substring(0, index);
        }

        /// <summary>
        /// Return the input string from the text after the input character.
        /// </summary>
        public static string After(this string input, char character)
        {
            if (input == null)
            {
                return string.Empty;
            }
            // Splits at the last occurrence: "a.b.c".After('.') is "c". A missing character, or
            // one at the very end, gives an empty string.
            int index = input.LastIndexOf(character);
            if (index == -1 || index >= input.Length - 1)
            {
                return string.Empty;
            }
            return input.Substring(index + 1);
        }

        /// <summary>
        /// Returns the input string minus whitespace characters.
        /// Based on MSDN: https://msdn.microsoft.com/en-us/library/t36cectc(v=vs.110).aspx.
        /// </summary>
        public static string RemoveWhiteSpace(this string input)
        {
            // A null input throws here, unlike Before and After.
            return new string(input.ToCharArray().Where(c => !Char.IsWhiteSpace(c)).ToArray());
        }

        /// <summary>
        /// Returns string that represents a valid binding name.
        /// AcadSD will not allow for "/" or "\" or whitespace in a binding name.
        /// </summary>
        public static string BindingName(this string input)
        {
            Regex rgx = new Regex(@"[\s/\\]");
            return rgx.Replace(input, string.Empty);
        }

        public static string Truncate(this string s, int length)
        {
            if (s != null && s.Length > length)
            {
                return s.Substring(0, length);
            }

            return s;
        }

        /// <summary>
        /// Applies the removals in order, each to the previous result, so a removal can join text
        /// into a new match for a later one; an empty string in toRemove makes String.Replace
        /// throw.
        /// </summary>
        public static string Remove(this string s, IEnumerable<string> toRemove)
        {
            if (s != null)
            {
                return toRemove.Aggregate(s, (v, remove) => v.Replace(remove, ""));
            }

            return null;
        }

        /// <summary>
        /// Joins with a bare "\n" rather than Environment.NewLine.
        /// </summary>
        public static string PrependLine(this string s, string add)
        {
            return add + "\n" + s;
        }

        public static string YesNoText(this Boolean trueOrFalse)
        {
            return trueOrFalse ? "Yes" : "No";
        }

        public static string NullIfWhiteSpace(this string s)
        {
            return string.IsNullOrWhiteSpace(s) ? null : s;
        }

        /// <summary>
        /// Wraps each string separately and joins them with "\r\n", omitting it after any item
        /// equal to the last item.
        /// </summary>
        public static string WordWrap(IEnumerable<string> text, int width)
        {
            string str = "";
            foreach (string t in text)
            {
                str += WordWrap(t, width);
                if (t != text.Last()) str += "\r\n";
            }
            return str;
        }
        /// <summary>
        /// Splits text on Environment.NewLine, breaks each line into pieces of at most width
        /// characters at whitespace where possible, and ends each piece with a newline; the final
        /// "\r\n" is then dropped. A width below 1 returns the text unchanged. Example: "hello
        /// world" with width 8 gives "hello", a newline, then "world".
        /// </summary>
        public static string WordWrap(string text, int width)
        {
            int pos;
            int next;
            StringBuilder sb = new StringBuilder();

            // Lucidity check.
            if (width < 1)
                return text;

            // Parse each line of text.
            for (pos = 0; pos < text.Length; pos = next)
            {
                // Locate end of line.
                int eol = text.IndexOf(Environment.NewLine, pos);

                if (eol == -1)
                    next = eol = text.Length;
                else
                    next = eol + Environment.NewLine.Length;

                // Copy this line of text, breaking into smaller lines as needed.
                if (eol > pos)
                {
                    do
                    {
                        int len = eol - pos;

                        if (len > width)
                            len = BreakLine(text, pos, width);

                        sb.Append(text, pos, len);
                        sb.Append(Environment.NewLine);

                        // Trim whitespace following break.
                        for (pos += len; pos < eol && Char.IsWhiteSpace(text[pos]); pos++)
                            ;

                    } while (eol > pos);
                }
                else sb.Append(Environment.NewLine); // Empty line.
            }

            string wrap_text = sb.ToString();
            int len_text = wrap_text.Length;
            // Removes only a trailing "\r\n", so where Environment.NewLine is "\n" the last
            // newline stays.
            if (len_text >= 2 && wrap_text[len_text - 2] == '\r' && wrap_text[len_text - 1] == '\n')
                wrap_text = wrap_text.Substring(0, len_text - 2);
            return wrap_text;
        }

        /// <summary>
        /// Scans back from offset max, one past the allowed length, so a space right after a
        /// full-width word still breaks there; it then backs over the whitespace run and returns
        /// the length before it. For "hello world" with max 8 it stops at the space at 5 and
        /// returns 5; with no whitespace it returns max, splitting the word.
        /// </summary>
        private static int BreakLine(string text, int pos, int max)
        {
            // Find last whitespace in line.
            int i = max;
            while (i >= 0 && !Char.IsWhiteSpace(text[pos + i]))
                i--;

            // If no whitespace found, break at maximum length.
            if (i < 0)
                return max;

            // Find start of whitespace.
            while (i >= 0 && Char.IsWhiteSpace(text[pos + i]))
                i--;

            // Return length of text before whitespace.
            return i + 1;
        }

        /// <summary>
        /// Gives "Empty" when the list has no names, "Varies" when Varies reports true, otherwise
        /// the first name.
        /// </summary>
        public static string EmptyVariesFirst(this IEnumerable<string> text)
        {
            return text.ToList().Map(names =>
                !names.Any() ? "Empty" :
                names.Varies() ? "Varies" :
                names.First());
        }
        #endregion
    }
}
