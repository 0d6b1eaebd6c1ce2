using IXRARIX.Core.Utility;
using System;

namespace IXRARIX.Data.Annotations
{
    /// <summary>
    /// Class container for a font clients can render. (size, name, and weight) 
    /// </summary>
    public sealed class IXRARIXFont
    {
        private readonly string _name;
        private readonly float _size;
        private readonly IXRARIXFontStyle _style;

        /// <summary>
        /// Gets the name of the font face
        /// </summary>
        public string Name => _name;

        /// <summary>
        /// Gets the font size.
        /// </summary>
        public float Size => _size;
        
        /// <summary>
        /// Gets the font style (bold/italic and so forth)
        /// </summary>
        public IXRARIXFontStyle Style => _style;


        /// <summary>
        /// Create a font 
        /// </summary>
        /// <param name="name">Name of the font to display</param>
        /// <param name="size">Size in point space</param>
        /// <param name="style">Style of the font</param>
        public IXRARIXFont(string name, float size, IXRARIXFontStyle style = IXRARIXFontStyle.Regular)
        {
            // These checks run through Debugging assertions, so whether a bad name or size throws
            // depends on that helper.
            Debugging.AssertString(name, "name sent to IXRARIXFont");
            Debugging.AssertCondition(size > 0, "size sent to IXRARIXFont");

            _name = name;
            _size = size;
            _style = style;
        }
        /// <summary>
        /// Gets if the font face should be bold.
        /// </summary>
        public bool Bold => Style.HasFlag(IXRARIXFontStyle.Bold);

        /// <summary>
        /// Gets if the font face should be italic.
        /// </summary>
        public bool Italic => Style.HasFlag(IXRARIXFontStyle.Italic);

        /// <summary>
        /// Gets if the font face should be underlined.
        /// </summary>
        public bool Underline => Style.HasFlag(IXRARIXFontStyle.Underline);

        /// <summary>
        /// Gets the hash of the font
        /// </summary>
        /// <returns>The hash</returns>
        public override int GetHashCode()
        {
            // A constant hash keeps equal fonts hashing alike even though Size is compared with a
            // tolerance. The cost is that every font lands in the same hash bucket.
            return 0;
        }
        /// <summary>
        /// Does this font equal another object
        /// </summary>
        /// <param name="obj">The object in question</param>
        /// <returns>True if this font is equal to the one in question</returns>
        public override bool Equals(object obj)
        {
            return Equals(obj as IXRARIXFont);
        }
        /// <summary>
        /// Does this font equal another font
        /// </summary>
        /// <param name="font">The font in question</param>
        /// <returns>True if this font is equal to the one in question</returns>
        public bool Equals(IXRARIXFont font)
        {
            if (font is null)
                return false;
            // Size is compared with an absolute tolerance of 1e-10, so sizes such as 12.0f that
            // round-trip through double compare as equal. Name comparison is ordinal and
            // case-sensitive.
            return font.Name == Name && font.Style == Style && DoubleUtility.EqualsWithTolerance(font.Size, Size, 1e-10);
        }
        /// <summary>
        /// Compare if one font equals another font.
        /// </summary>
        /// <param name="a">Font in the left operand</param>
        /// <param name="b">Font in the right operand</param>
        /// <returns>True if all properties are equal</returns>
        public static bool operator == (IXRARIXFont a, IXRARIXFont b)
        {
            // The reference check first handles two nulls, which count as equal. After that, a
            // single null counts as unequal.
            if (ReferenceEquals(a, b))
                return true;
            if (a is null || b is null)
                return false;
            
            return a.Equals(b);
        }
        /// <summary>
        /// Compare if one font not equals another font.
        /// </summary>
        /// <param name="a">Font in the left operand</param>
        /// <param name="b">Font in the right operand</param>
        /// <returns>True if left operand is not equal to right operand</returns>
        public static bool operator != (IXRARIXFont a, IXRARIXFont b)
        {
            return !(a == b);
        }
    }
}
