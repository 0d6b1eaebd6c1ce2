/*
 * Holds the program's drawing and table colors as shared static color preferences, each with a
 * display label and a default color, plus a "Color Scheme" option that picks a theme.
 * UpdateProgramColors compares the chosen theme with the last one it applied and, only on a
 * change, resets the colors to their defaults or lightens or darkens them in place. The lightening
 * and darkening go through the ColorHelp extension methods, which convert each color to a
 * System.Drawing color, run it through the WinForms ControlPaint helpers and store the result
 * back.
 */
using IXRARIX.Core.Utility;
using IXRARIX.Data.Preferences;
using System.Windows.Forms;


namespace IXRARIX.ConcreteBending.Data {
    /// <summary>
    /// Every field here is a static, shared preference object, so a theme switch changes the colors
    /// seen by every reader of these fields at once.
    /// </summary>
    public class ProgramColors {

        public enum Theme {
            Default,
            Light,
            Dark,
            Custom
        }

        /// <summary>
        /// The theme methods below (ResetDefaults, SetupLightTheme, SetupDarkTheme) do not touch
        /// this preference, so switching themes leaves the window background at whatever value it
        /// holds.
        /// </summary>
        public static readonly ColorPreference WindowBackgroundPreference = new ColorPreference("Window Background", IXRARIXColor.White);

        /// <summary>
        /// The local axis colors here and the global axis colors below start from the same three
        /// defaults (dark red, dark green, dark blue) for X, Y and Z, so the two sets look alike
        /// until one of them is changed.
        /// </summary>
        public static readonly ColorPreference AxisXColorPreference = new ColorPreference("X Axis, Local ", IXRARIXColor.DarkRed);
        public static readonly ColorPreference AxisYColorPreference = new ColorPreference("Y Axis, Local", IXRARIXColor.DarkGreen);
        public static readonly ColorPreference AxisZColorPreference = new ColorPreference("Z Axis, Local ", IXRARIXColor.DarkBlue);
        public static readonly ColorPreference AdornerColorPreference = new ColorPreference("Adorner", IXRARIXColor.Black);
        public static readonly ColorPreference SelectedMaterialColorPreference = new ColorPreference("Selected Items", IXRARIXColor.MediumVioletRed);
        public static readonly ColorPreference HighlightedColorPreference = new ColorPreference("Highlight Color", IXRARIXColor.Teal);
        public static readonly ColorPreference GlobalXColorPreference = new ColorPreference("X Axis, Global", IXRARIXColor.DarkRed);
        public static readonly ColorPreference GlobalYColorPreference = new ColorPreference("Y Axis, Global ", IXRARIXColor.DarkGreen);
        public static readonly ColorPreference GlobalZColorPreference = new ColorPreference("Z Axis, Global ", IXRARIXColor.DarkBlue);
        public static readonly ColorPreference GridHighlightColorPreference = new ColorPreference("Grid Highlight", IXRARIXColor.LightGray);
        /// <summary>
        /// Its default comes from an HTML hex code rather than a named color; the slab hole default
        /// on the next line is built from explicit alpha, red, green and blue components, with
        /// alpha 255 (fully opaque).
        /// </summary>
        public static readonly ColorPreference GridLineColorPreference = new ColorPreference("Grid Line", IXRARIXColor.FromHTMLCode("#86D7DF"));
        public static readonly ColorPreference AreaHoleColorPreference = new ColorPreference("Slab Hole", IXRARIXColor.FromArgb(255, 240, 240, 240));
        public static readonly ColorPreference PointSupportColorPreference = new ColorPreference("Point Support", IXRARIXColor.DeepSkyBlue);
        public static readonly ColorPreference LoadPointColorPreference = new ColorPreference("Load Point", IXRARIXColor.Chartreuse);
        public static readonly ColorPreference ColumnLineColorPreference = new ColorPreference("Column Line", IXRARIXColor.Green);
        public static readonly ColorPreference ConcreteBoundaryColorPreference = new ColorPreference("Concrete Boundary", IXRARIXColor.Gray);
        public static readonly ColorPreference BeamColor = new ColorPreference("Beam", IXRARIXColor.Blue);
        public static readonly ColorPreference BeamWallIntersectionColor = new ColorPreference("Beam Intersection", IXRARIXColor.Gray);
        public static readonly ColorPreference MeshedPlateColorPreference = new ColorPreference("Meshed Plate", IXRARIXColor.Black);
        public static readonly ColorPreference MeshedSupportColorPreference = new ColorPreference("Meshed Support", IXRARIXColor.Black);

        public static readonly ColorPreference PunchingShearColorPreference = new ColorPreference("Punching Shear", IXRARIXColor.GreenYellow);
        public static readonly ColorPreference PunchingGroupShearColorPreference = new ColorPreference("Punching Shear Group", IXRARIXColor.Orange);
        public static readonly ColorPreference SkipPunchingShearColorPreference = new ColorPreference("Skip Punching Shear", IXRARIXColor.Aquamarine);
        public static readonly ColorPreference VertexColorPreference = new ColorPreference("Vertex", IXRARIXColor.Green);

        public static readonly ColorPreference LineSupport = new ColorPreference("Line Support", IXRARIXColor.Red);

        // loads
        public static readonly ColorPreference AreaLoadColorPreference = new ColorPreference("Boundary Load", IXRARIXColor.Green);
        /// <summary>
        /// This preference and SkipPunchingShearColorPreference are not in the lists that the theme
        /// methods walk, so a theme switch leaves them unchanged.
        /// </summary>
        public static readonly ColorPreference FullBoundaryLoadColorPreference = new ColorPreference("Full Boundary Load", IXRARIXColor.DarkGreen);
        public static readonly ColorPreference GeneratedLoadColorPreference = new ColorPreference("Generated Boundary Load", IXRARIXColor.Gray);

        public static readonly ColorPreference MemberLoadColorPreference = new ColorPreference("Member Load", IXRARIXColor.Green);
        public static readonly ColorPreference MemberLoadSelectionColorPreference = new ColorPreference("Member Load Selection", IXRARIXColor.Yellow);

        public static readonly ColorPreference LoadPointLoadColorPreference = new ColorPreference("Point Load", IXRARIXColor.Green);

        public static readonly ColorPreference NodalReactionColorPreference = new ColorPreference("Nodal Reaction", IXRARIXColor.Black);

        // table colors
        public static readonly ColorPreference TableHeaderBackgroundColorPreference = new ColorPreference("Table Header Background", IXRARIXColor.Silver);
        public static readonly ColorPreference ExtremeValueColorPreference = new ColorPreference("Table Extreme", IXRARIXColor.Black);
        /// <summary>
        /// Both table background defaults are given as HTML hex codes.
        /// </summary>
        public static readonly ColorPreference ColumnMaximumBackgroundColorPreference = new ColorPreference("Table Max Background", IXRARIXColor.FromHTMLCode("#ffe6e6"));
        public static readonly ColorPreference ColumnMinimumBackgroundColorPreference = new ColorPreference("Table Min Background", IXRARIXColor.FromHTMLCode("#e6f7ff"));

        
        /// <summary>
        /// The option list is the Theme enum's names in declaration order, and the stored option is
        /// an index into it. CurrentTheme casts that index straight back to Theme, so reordering or
        /// inserting enum members changes which theme a stored index means.
        /// </summary>
        public static readonly OptionPreference ThemePreference = new OptionPreference("Color Scheme", (int)Theme.Default, System.Enum.GetNames(typeof(Theme)));

        /// <summary>
        /// Last theme that UpdateProgramColors applied. It starts at Default, so a first call while
        /// the preference is still Default returns false and changes no colors.
        /// </summary>
        private static Theme mInternalTheme = Theme.Default;
        /// <summary>
        /// Reads the option index live from the preference on each access.
        /// </summary>
        public static Theme CurrentTheme => (Theme)ThemePreference.CurrentOption;

        /// <summary>
        /// Applies the selected theme only when it differs from the cached one, and returns true
        /// only in that case so the caller can tell whether colors changed. For example, if the
        /// preference moves from Default to Dark, the cached Default differs from Dark, the cache
        /// becomes Dark, every color in the dark list is darkened and the method returns true; an
        /// immediate second call finds the cache equal and returns false.
        /// </summary>
        public static bool UpdateProgramColors() {
            if (mInternalTheme != CurrentTheme) {
                // The cache is updated before the theme is applied, so the same change is not
                // applied twice by repeated calls.
                mInternalTheme = CurrentTheme;

                switch (mInternalTheme) {
                    case Theme.Light:
                        SetupLightTheme();
                        break;
                    case Theme.Dark:
                        SetupDarkTheme();
                        break;
                    // Custom keeps the colors as they are, but the method still reports a change.
                    case Theme.Custom:
                        break;
                    // Default and any index outside the enum both restore the default colors.
                    case Theme.Default:
                    default:
                        ResetDefaults();
                        break;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Resets all program colors to default
        /// </summary>
        public static void ResetDefaults() {
            // Setting the option by its name moves the selection back to Default even when this
            // method is called directly. The cached theme is not updated here, so after a direct
            // call while Light or Dark was cached, the next UpdateProgramColors call sees a
            // mismatch and runs the reset once more.
            ThemePreference.SetValue("Default");

            // Each ResetDefault call puts back the default color given in that preference's
            // constructor.
            AxisXColorPreference.ResetDefault();
            AxisYColorPreference.ResetDefault();
            AxisZColorPreference.ResetDefault();
            AdornerColorPreference.ResetDefault();
            SelectedMaterialColorPreference.ResetDefault();
            HighlightedColorPreference.ResetDefault();
            GlobalXColorPreference.ResetDefault();
            GlobalYColorPreference.ResetDefault();
            GlobalZColorPreference.ResetDefault();
            GridHighlightColorPreference.ResetDefault();
            GridLineColorPreference.ResetDefault();
            AreaHoleColorPreference.ResetDefault();
            AreaLoadColorPreference.ResetDefault();
            PointSupportColorPreference.ResetDefault();
            LoadPointColorPreference.ResetDefault();
            ConcreteBoundaryColorPreference.ResetDefault();
            BeamColor.ResetDefault();
            BeamWallIntersectionColor.ResetDefault();
            MeshedPlateColorPreference.ResetDefault();
            MeshedSupportColorPreference.ResetDefault();
            LineSupport.ResetDefault();
            PunchingShearColorPreference.ResetDefault();
            PunchingGroupShearColorPreference.ResetDefault();
            VertexColorPreference.ResetDefault();
            PointSupportColorPreference.ResetDefault();
            LoadPointColorPreference.ResetDefault();
            ColumnLineColorPreference.ResetDefault();
            GeneratedLoadColorPreference.ResetDefault();
            MemberLoadColorPreference.ResetDefault();
            MemberLoadSelectionColorPreference.ResetDefault();
            LoadPointLoadColorPreference.ResetDefault();
            NodalReactionColorPreference.ResetDefault();
            TableHeaderBackgroundColorPreference.ResetDefault();
            ExtremeValueColorPreference.ResetDefault();
            ColumnMaximumBackgroundColorPreference.ResetDefault();
            ColumnMinimumBackgroundColorPreference.ResetDefault();
        }

        /// <summary>
        /// Lightens colors for light theme
        /// </summary>
        private static void SetupLightTheme() {

            #region Reset data
            // LightenColor works on each preference's current value, not on its default, so the
            // result depends on the colors in place before the switch. For example, going straight
            // from Dark to Light lightens the already darkened colors rather than the defaults.
            AxisXColorPreference.LightenColor();
            AxisYColorPreference.LightenColor();
            AxisZColorPreference.LightenColor();
            AdornerColorPreference.LightenColor();
            SelectedMaterialColorPreference.LightenColor();
            HighlightedColorPreference.LightenColor();
            GlobalXColorPreference.LightenColor();
            GlobalYColorPreference.LightenColor();
            GlobalZColorPreference.LightenColor();
            GridHighlightColorPreference.LightenColor();
            GridLineColorPreference.LightenColor();
            AreaHoleColorPreference.LightenColor();
            AreaLoadColorPreference.LightenColor();
            PointSupportColorPreference.LightenColor();
            LoadPointColorPreference.LightenColor();
            ConcreteBoundaryColorPreference.LightenColor();
            BeamColor.LightenColor();
            BeamWallIntersectionColor.LightenColor();
            MeshedPlateColorPreference.LightenColor();
            MeshedSupportColorPreference.LightenColor();
            LineSupport.LightenColor();
            PunchingShearColorPreference.LightenColor();
            PunchingGroupShearColorPreference.LightenColor();
            VertexColorPreference.LightenColor();
            PointSupportColorPreference.LightenColor();
            LoadPointColorPreference.LightenColor();
            ColumnLineColorPreference.LightenColor();
            GeneratedLoadColorPreference.LightenColor();
            MemberLoadColorPreference.LightenColor();
            MemberLoadSelectionColorPreference.LightenColor();
            LoadPointLoadColorPreference.LightenColor();
            NodalReactionColorPreference.LightenColor();
            TableHeaderBackgroundColorPreference.LightenColor();
            ExtremeValueColorPreference.LightenColor();
            ColumnMaximumBackgroundColorPreference.LightenColor();
            ColumnMinimumBackgroundColorPreference.LightenColor();

            return;
            #endregion

        }

        /// <summary>
        /// Darkens colors for dark theme
        /// </summary>
        private static void SetupDarkTheme() {

            #region Reset data
            // Like the light theme, DarkenColor starts from the current value, so switching from
            // Light to Dark darkens the lightened colors rather than the defaults.
            AxisXColorPreference.DarkenColor();
            AxisYColorPreference.DarkenColor();
            AxisZColorPreference.DarkenColor();
            AdornerColorPreference.DarkenColor();
            SelectedMaterialColorPreference.DarkenColor();
            HighlightedColorPreference.DarkenColor();
            GlobalXColorPreference.DarkenColor();
            GlobalYColorPreference.DarkenColor();
            GlobalZColorPreference.DarkenColor();
            GridHighlightColorPreference.DarkenColor();
            GridLineColorPreference.DarkenColor();
            AreaHoleColorPreference.DarkenColor();
            AreaLoadColorPreference.DarkenColor();
            PointSupportColorPreference.DarkenColor();
            LoadPointColorPreference.DarkenColor();
            BeamColor.DarkenColor();
            BeamWallIntersectionColor.DarkenColor();
            MeshedPlateColorPreference.DarkenColor();
            MeshedSupportColorPreference.DarkenColor();
            LineSupport.DarkenColor();
            PunchingShearColorPreference.DarkenColor();
            PunchingGroupShearColorPreference.DarkenColor();
            VertexColorPreference.DarkenColor();
            VertexColorPreference.LightenColor();
            PointSupportColorPreference.DarkenColor();
            LoadPointColorPreference.DarkenColor();
            ColumnLineColorPreference.DarkenColor();
            ConcreteBoundaryColorPreference.DarkenColor();
            GeneratedLoadColorPreference.DarkenColor();
            MemberLoadColorPreference.DarkenColor();
            MemberLoadSelectionColorPreference.DarkenColor();
            LoadPointLoadColorPreference.DarkenColor();
            NodalReactionColorPreference.DarkenColor();
            TableHeaderBackgroundColorPreference.DarkenColor();
            ExtremeValueColorPreference.DarkenColor();
            ColumnMaximumBackgroundColorPreference.DarkenColor();
            ColumnMinimumBackgroundColorPreference.DarkenColor();

            return;
            #endregion
        }

    }

    /// <summary>
    /// Extension methods that bridge IXRARIXColor and System.Drawing.Color through their packed
    /// ARGB integer. This lets the WinForms ControlPaint.Light and ControlPaint.Dark helpers adjust
    /// a preference, and the adjusted color then replaces the preference's value.
    /// </summary>
    static class ColorHelp {

        public static void LightenColor(this ColorPreference pref) {
            // The color goes out as a packed ARGB int, ControlPaint brightens it, and it comes
            // back the same way, so the two color types must agree on that integer layout.
            System.Drawing.Color c = ControlPaint.Light(System.Drawing.Color.FromArgb(pref.ColorValue.ToArgb()));
            pref.ColorValue = IXRARIXColor.FromArgb(c.ToArgb());
        }

        public static void DarkenColor(this ColorPreference pref) {
            // Same round trip as LightenColor, using ControlPaint.Dark to produce a darker shade.
            System.Drawing.Color c = ControlPaint.Dark(System.Drawing.Color.FromArgb(pref.ColorValue.ToArgb()));
            pref.ColorValue = IXRARIXColor.FromArgb(c.ToArgb());
        }

    }
}
