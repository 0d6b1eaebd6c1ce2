using System;
using System.Linq;
using System.Globalization;
using System.Collections.Generic;

using IXRARIX.Core.Utility;
using IXRARIX.Data.Annotations;
using System.Collections;


namespace IXRARIX.Data.Preferences
{
    /// <summary>
    /// Preference that holds an action; its text value is its name.
    /// </summary>
    public class DialogPreference : IDialogPreference
    {
        private System.Action m_dialogValue;         // the current dialog action
        private System.Action m_defaultValue;        // the default dialog action

        // Constructor
        // @param name
        // The name assigned to this dialog preference.
        // @param dialog
        // The dialog action.
        public DialogPreference(string name, System.Action dialog)
        {
            Debugging.AssertString(name, "name is required");

            Name = name;
            DialogValue = DefaultValue = dialog;
        }

        public Action DialogValue
        {
            get { return m_dialogValue; }
            set { m_dialogValue = value; }
        }

        public Action DefaultValue
        {
            get { return m_defaultValue; }
            set { m_defaultValue = value; }
        }


        // The name for this dialog preference.
        private string m_name;

        public string Name
        {
            get { return m_name; }
            private set { m_name = value; }
        }


        public void ResetDefault()
        {
            DialogValue = DefaultValue;
        }

        public string ValueText
        {
            get { return Name; }
        }

        /// <summary>
        /// Text sets the name, not the action; only null is rejected.
        /// </summary>
        public bool SetValue(string text)
        {
            Debugging.AssertString(text, "text is null?");
            if (text != null)
            {
                Name = text;
                return true;
            }
            return false;
        }

        // Return the tooltip for this item if any.
        public string ToolTip
        {
            get { return m_toolTip; }
            set { m_toolTip = value; }
        }

        private string m_toolTip;
    }



    public class BoolPreference : IBoolPreference
    {

        /// <summary>
        /// Picks the word pair used by ValueText; SetValue accepts all three pairs whatever the
        /// display type.
        /// </summary>
        public enum Display { YesNo, OnOff, TrueFalse };


        private bool m_boolValue;
        private bool m_defaultValue;        // the default bool value
        private Display m_displayType;      // how the bool is displayed
        private string m_name;         // the name of the bool
        private string m_toolTip;

        // Constructor
        // @param name
        // The name assigned to this bool preference.
        // @param defaultValue
        // The default bool value.
        // @param string toolTip
        // Text for tooltip. If empty, no tooltip is shown.
        public BoolPreference(string name, bool defaultValue, Display display, string toolTip = null)
        {
            Debugging.AssertString(name, "name is required");

            Name = name;
            DisplayType = display;
            DefaultValue = BoolValue = defaultValue;
            ToolTip = toolTip;
        }


        // The current bool value for this item.
        public bool BoolValue
        {
            get { return m_boolValue; }
            set { m_boolValue = value; }
        }

        // The default bool value for this item.
        public bool DefaultValue
        {
            get { return m_defaultValue; }
            private set { m_defaultValue = value; }
        }

        // How this bool should be displayed. e.g. On/Off, Yes/No
        public Display DisplayType
        {
            get { return m_displayType; }
            private set { m_displayType = value; }
        }

        // The name for this bool. e.g. "Compliance"
        public string Name
        {
            get { return m_name; }
            private set { m_name = value; }
        }


        public void ResetDefault()
        {
            BoolValue = DefaultValue;
        }

        public string ValueText
        {
            get
            {
                switch (DisplayType)
                {
                    case Display.YesNo:
                        if (!BoolValue) return "No"; else return "Yes";

                    case Display.OnOff:
                        if (!BoolValue) return "Off"; else return "On";

                    case Display.TrueFalse:
                        if (!BoolValue) return "False"; else return "True";
                }

                // default case, show the value as on/off.
                if (BoolValue)
                    return "On";
                else
                    return "Off";
            }
        }


        public bool SetValue(string text)
        {
            Debugging.AssertString(text, "text is null?");

            // Case-insensitive; any word outside the six known ones leaves the value unchanged and
            // returns false. ToLower uses the current culture.
            switch (text.ToLower())
            {
                case "yes":
                case "on":
                case "true":
                    BoolValue = true;
                    return true;

                case "no":
                case "off":
                case "false":
                    BoolValue = false;
                    return true;

                default:
                    Debugging.CheckCondition(false);
                    return false;
            }
        }



        // Return the tooltip for this item if any.
        public string ToolTip
        {
            get { return m_toolTip; }
            set { m_toolTip = value; }
        }
    }



    public class ColorPreference : IColorPreference
    {
        private IXRARIXColor m_ColorValue;         // the current color value
        private IXRARIXColor m_DefaultColor;        // the default color value
        private string m_Name;         // the name of the color
        private string m_toolTip;

        private static string ColorToString(IXRARIXColor color)
        {
            Debugging.AssertObject(color, "color is null");
            return String.Format("({0}, {1}, {2})", color.R, color.G, color.B);
        }


        /// <summary>
        /// Accepts "(r, g, b)" or "#rrggbb"; any other or unparsable text gives opaque black rather
        /// than failing, so SetValue never sees null from here.
        /// </summary>
        private static IXRARIXColor StringToColor(string text)
        {
            Debugging.AssertString(text, "text is required");

            IXRARIXColor color = IXRARIXColor.FromArgb(255, 0, 0, 0);

            try
            {
                if (text[0] == '(')
                {
                    // handle '(r, g, b)'
                    var colors = text.Replace('(', ' ').Split(',');

                    if (colors.Length == 3)
                    {
                        byte r = StringHelpers.byte_atoi(colors[0]);
                        byte g = StringHelpers.byte_atoi(colors[1]);
                        byte b = StringHelpers.byte_atoi(colors[2]);

                        // Always true for byte values; the range is already enforced by the type.
                        if (r >= 0.0 && r <= 255 && g >= 0 && g <= 255 && b >= 0 && b <= 255)
                        {
                            color = IXRARIXColor.FromArgb(255, r, g, b);
                        }
                    }
                }
                else if (text[0] == '#')
                {
                    // handle '#ffeedd'
                    byte r = byte.Parse(text.Substring(1, 2), System.Globalization.NumberStyles.HexNumber);
                    byte g = byte.Parse(text.Substring(3, 2), System.Globalization.NumberStyles.HexNumber);
                    byte b = byte.Parse(text.Substring(5, 2), System.Globalization.NumberStyles.HexNumber);

                    color = IXRARIXColor.FromArgb(255, r, g, b);
                }
            }
            // must not conflict with outside try/catch in caller
            catch (Exception)
            {
                Debugging.CheckCondition(false);
            }

            return color;
        }



        // Constructor
        // @param name
        // The name assigned to this color preference.
        // @param defaultColor
        // The default color value.
        public ColorPreference(string name, IXRARIXColor defaultColor)
        {
            Debugging.AssertString(name, "name is required");
            Debugging.AssertObject(defaultColor, "defaultColor is required");

            this.m_Name = name;
            this.m_ColorValue = defaultColor;
            this.m_DefaultColor = defaultColor;
        }


        // The current color value for this color.
        public IXRARIXColor ColorValue
        {
            get { return m_ColorValue; }
            set { m_ColorValue = value; }
        }

        // The default color value for this color.
        public IXRARIXColor DefaultColor
        {
            get { return m_DefaultColor; }
            private set { m_DefaultColor = value; }
        }

        // The name for this color. e.g. "AnalysisPoint"
        public string Name
        {
            get { return m_Name; }
            private set { m_Name = value; }
        }

        public void ResetDefault()
        {
            ColorValue = DefaultColor;
        }


        public string ValueText
        {
            get { return ColorToString(ColorValue); }
        }


        public bool SetValue(string text)
        {
            Debugging.AssertString(text, "text is required");

            IXRARIXColor c = StringToColor(text);

            if (c != null)
            {
                ColorValue = c;
                return true;
            }
            return false;
        }


        // Return the tooltip for this item if any.
        public string ToolTip
        {
            get { return m_toolTip; }
            set { m_toolTip = value; }
        }
    }




    // Class for Font Preferences; holds the currently selected font
    public class FontPreference : IFontPreference
    {
        private IXRARIXFont mFont;          // the current font
        private bool mFixedSize;        //scale or not?
        private IXRARIXFont mDefaultFont;   // the default font value
        private string mName;          // the name of the font
        private string m_toolTip;

        /// <summary>
        /// Produces "name, size, styles", e.g. "Arial, 10, B, I", or "Arial, 10, Normal" with no
        /// style; StringToFont reads this form back.
        /// </summary>
        public static string FontToString(IXRARIXFont font)
        {
            Debugging.AssertObject(font, "font is null");

            string s = "";
            string or = "";
            bool attribs = false;

            if (font.Bold)
            {
                s = "B";
                or = ", ";
                attribs = true;
            }

            if (font.Italic)
            {
                s += or + "I";
                attribs = true;
            }

            if (font.Underline)
            {
                s += or + "U";
                attribs = true;
            }

            if (!attribs)
            {
                s = "Normal";
            }

            return string.Format("{0}, {1}, {2}", font.Name, font.Size, s);
        }


        public static IXRARIXFont StringToFont(string text)
        {
            Debugging.AssertString(text, "text is required");

            var tokens = text.Split(',');

            IXRARIXFont fontValue = null;

            if (tokens.Length >= 2)
            {
                // Not trimmed, so leading spaces in the name are kept.
                string name = tokens[0];
                int size = StringHelpers.atoi(tokens[1]);

                if (!String.IsNullOrEmpty(name) && (size > 0) && (size < 200))
                {
                    IXRARIXFontStyle fs = IXRARIXFontStyle.Regular;

                    if (tokens.Length >= 3)
                    {
                        for (int i = 2; i < tokens.Length; i++)
                        {
                            if (tokens[i].Contains("B"))
                                fs |= IXRARIXFontStyle.Bold;

                            if (tokens[i].Contains("I"))
                                fs |= IXRARIXFontStyle.Italic;

                            if (tokens[i].Contains("U"))
                                fs |= IXRARIXFontStyle.Underline;
                        }
                    }


                    try
                    {
                        fontValue = new IXRARIXFont(name, size, fs);
                    }
                    catch (ArgumentException)
                    {
                        Debugging.CheckCondition(false);
                        fontValue = null;
                    }
                }
            }

            return fontValue;
        }


        // Preference data for fonts. Font Family, Font Size, Font Style
        public FontPreference(string name, IXRARIXFont defaultFont, bool fixedSize = false)
        {
            Debugging.AssertObject(defaultFont, "defaultFont is required");

            this.mName = name;

            // Stores a copy so later changes to the caller's font object don't reach this
            // preference; the default shares the same copy.
            this.mFont = new IXRARIXFont(defaultFont.Name, defaultFont.Size, defaultFont.Style);
            this.mDefaultFont = mFont;
            this.mFixedSize = fixedSize;
        }

        // The current font value for this item.
        public IXRARIXFont FontValue
        {
            get { return mFont; }
            set
            {
                Debugging.AssertObject(value, "font is required");

                this.mFont = new IXRARIXFont(value.Name, value.Size, value.Style);
            }
        }

        // The default font value for this item.
        public IXRARIXFont DefaultFont
        {
            get { return mDefaultFont; }
            private set { mDefaultFont = value; }
        }

        public bool FixedSize
        {
            get { return mFixedSize; }
        }


        // The name of this preference item.
        public string Name
        {
            get { return mName; }
            private set { mName = value; }
        }

        public void ResetDefault()
        {
            // Restores the shared default instance, not a copy.
            mFont = DefaultFont;
        }


        // Update the value of this preference.
        public bool SetValue(string text)
        {
            IXRARIXFont f = StringToFont(text);

            if (f != null)
            {
                mFont = f;
                return true;
            }

            return false;
        }


        // Return the value of this item as a string.
        public string ValueText
        {
            get { return FontToString(mFont); }
        }


        // Return the tooltip for this item if any.
        public string ToolTip
        {
            get { return m_toolTip; }
            set { m_toolTip = value; }
        }
    }



    // Class for Integer Preferences. Each pref item has a value, a default value, and a name.
    // Also, has a list of valid min/max value pairs.
    public class IntPreference : IIntPreference
    {
        int mInt;                   // the current value
        int mDefaultInt;            // default value
        int mMinimum;               // min allowable value
        int mMaximum;               // max allowable value
        string mName;          // item pref name
        string m_toolTip;

        /// <summary>
        /// Requires minValue &lt; maxValue and default within the range; the range cannot change
        /// afterwards.
        /// </summary>
        public IntPreference(string name, int defaultValue, int minValue, int maxValue)
        {
            Debugging.AssertString(name, "name is required");
            Debugging.AssertCondition(minValue < maxValue, "minValue must be less than maxValue");
            Debugging.AssertRangeCondition(defaultValue >= minValue, defaultValue <= maxValue, "defaultValue is out of range");

            this.Name = name;

            this.DefaultValue = this.mInt = defaultValue;
            this.Minimum = minValue;
            this.Maximum = maxValue;
        }

        public int IntValue
        {
            get { return mInt; }
            // Out-of-range values are ignored silently, so the value always stays within
            // Minimum..Maximum.
            set
            {
                if (value >= Minimum && value <= Maximum)
                {
                    mInt = value;
                }
            }
        }

        // Return the default value.
        public int DefaultValue
        {
            get { return mDefaultInt; }
            private set { mDefaultInt = value; }
        }

        // Return the minimum allowable value.
        public int Minimum
        {
            get { return mMinimum; }
            private set { mMinimum = value; }
        }

        // Return the maximum allowable value.
        public int Maximum
        {
            get { return mMaximum; }
            private set { mMaximum = value; }
        }

        // Return the name of this pref item.
        public string Name
        {
            get { return mName; }
            private set { mName = value; }
        }

        public void ResetDefault()
        {
            mInt = DefaultValue;
        }

        // Return the integer preference value as a string. Used to update controls.
        public string ValueText
        {
            get
            {
                return mInt.ToString();
            }
        }

        // Set the preference value to the given number, if it is within allowable bounds.
        public bool SetValue(string text)
        {
            Debugging.AssertString(text, "text is null?");

            // Whatever atoi returns for non-numeric text is accepted if it falls in range.
            int i = StringHelpers.atoi(text);

            if (i >= Minimum && i <= Maximum)
            {
                mInt = i;
                return true;
            }

            return false;
        }


        // Return the tooltip for this item if any.
        public string ToolTip
        {
            get { return m_toolTip; }
            set { m_toolTip = value; }
        }
    }


    public class PreferenceComparer : Comparer<IPreferenceItem>
    {
        public override int Compare(IPreferenceItem x, IPreferenceItem y)
        {
            // Ordinal-by-culture, case-sensitive comparison of names; null names sort first.
            return string.Compare(x.Name, y.Name);
        }
    }
}
