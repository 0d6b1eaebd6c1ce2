/*
 * Shows a modal dialog where the user lays out new column lines on an XY grid, either as evenly
 * spaced runs or as freely typed positions, and turns those entries into ColumnLineXY objects tied
 * to the given ColumnLines. The static entry point opens the dialog, and a property inspector
 * edits a UICustomColumnLines object. That object's Layout decides which nested settings object is
 * shown and, later, which generator runs. Pressing OK validates the entries and makes one trial
 * pass over the generated lines before closing; the caller then receives a fresh, lazily produced
 * sequence. Horizontal lines get letter names and vertical lines get number names, both derived
 * from the current line counts in ColumnLines.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.ComponentModel;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Data;
using IXRARIX.Data.UI;
using IXRARIX.UI.Inspector;

namespace IXRARIX.UI.Dialogs
{
    /// <summary>
    /// Interaction logic for CustomColumnLines.xaml
    /// </summary>
    public partial class CustomColumnLines : Window
    {
        private readonly ColumnLines mColumnLines;

        /// <summary>
        /// Returns an empty sequence when the dialog is cancelled or closed; otherwise it returns
        /// the lines from Result(). Because the generators use yield, the lines and their names are
        /// built only when the caller enumerates, and each enumeration creates new ColumnLineXY
        /// objects.
        /// </summary>
        public static IEnumerable<ColumnLineXY> GetLines(ColumnLines columnLines)
        {
            var dialog = new CustomColumnLines(columnLines);
            // ShowDialog returns a nullable bool, so comparing with true treats both false and
            // null as a cancel.
            if (dialog.ShowDialog() != true) return Enumerable.Empty<ColumnLineXY>();
            return dialog.Result();
        }

        private CustomColumnLines(ColumnLines columnLines)
        {
            Owner = Application.Current.MainWindow;
            mColumnLines = columnLines;
            // InitializeComponent creates the XAML-named elements, so it has to run before
            // mColumnLineInspector is used below.
            InitializeComponent();
            // The inspector holds the only instance of the dialog's settings; DialogInfo reads it
            // back from here rather than from a field.
            mColumnLineInspector.Inspector = new SingleInspector(new UICustomColumnLines());
            mColumnLineInspector.NameWidth = 150;
        }

        /// <summary>
        /// Any Layout other than Regular, which with this two-member enum means Irregular, goes to
        /// the irregular generator.
        /// </summary>
        private IEnumerable<ColumnLineXY> Result()
        {
            switch (DialogInfo.Layout)
            {
                case LayoutType.Regular:
                    return GetRegularLines();

                default:
                    return GetIrregularLines();
            }
        }

        private enum LayoutType
        {
            Regular,
            Irregular
        }

        /// <summary>
        /// Null when the inspector is not a SingleInspector or does not hold a UICustomColumnLines;
        /// RegularLines and IrregularLines pass that null through.
        /// </summary>
        private UICustomColumnLines DialogInfo => (mColumnLineInspector.Inspector as SingleInspector)?.Single as UICustomColumnLines;
        private UIRegularColumnLines RegularLines => DialogInfo?.RegularColumnLines;
        private UIIrregularColumnLines IrregularLines => DialogInfo?.IrregularColumnLines;

        /// <summary>
        /// Top-level object edited in the inspector: the layout choice plus one settings object per
        /// layout. Both are created up front, so switching layout keeps whatever was typed into the
        /// other one.
        /// </summary>
        private class UICustomColumnLines : UIObject
        {
            private LayoutType mLayout;
            private UIRegularColumnLines mRegularColumnLines;
            private UIIrregularColumnLines mIrregularColumnLines;
            /// <summary>
            /// Display-name-to-value map for the layout drop-down, built once on first use and
            /// shared by every instance.
            /// </summary>
            private static readonly Lazy<IReadOnlyDictionary<string, Enum>> mLayoutTypeMap = MakeLazyMap(EnumHelpers.EnumerateEnum<LayoutType>(), s => s.GetNiceName());

            public UICustomColumnLines()
            {
                RegularColumnLines = new UIRegularColumnLines();
                IrregularColumnLines = new UIIrregularColumnLines();
            }

            [Category("General")]
            [Description("The type of Custom Column Line layout to create.")]
            [DisplayName("Layout Type")]
            public LayoutType Layout
            {
                get => mLayout;
                set => mLayout = value;
            }

            public UIRegularColumnLines RegularColumnLines
            {
                get => mRegularColumnLines;
                set => mRegularColumnLines = value;
            }

            public UIIrregularColumnLines IrregularColumnLines
            {
                get => mIrregularColumnLines;
                set => mIrregularColumnLines = value;
            }

            /// <summary>
            /// Only the settings object matching the current Layout is shown; the hidden one keeps
            /// its values.
            /// </summary>
            public override bool Visible(string propertyName, string categoryName)
            {
                switch (propertyName)
                {
                    case nameof(RegularColumnLines):
                        return Layout == LayoutType.Regular;

                    case nameof(IrregularColumnLines):
                        return Layout == LayoutType.Irregular;

                    default:
                        return base.Visible(propertyName, categoryName);
                }
            }
            public override IReadOnlyDictionary<string, Enum> EnumConverter(string propertyName)
            {
                switch (propertyName)
                {
                    case nameof(Layout):
                        return mLayoutTypeMap.Value;

                    default:
                        return base.EnumConverter(propertyName);
                }
            }
        }

        /// <summary>
        /// Settings for evenly spaced lines: each direction has a count, a start coordinate and a
        /// spacing, and the end coordinate is derived from them.
        /// </summary>
        private class UIRegularColumnLines : UIObject
        {
            private int mHorizontalCount;
            private double mHorizontalStartY;
            private double mHorizontalSpacing;
            private int mVerticalCount;
            private double mVerticalStartX;
            private double mVerticalSpacing;

            [Category("Horizontal Lines")]
            [DisplayName("Count")]
            [IntValueRange(10, 0)]
            [Description("The total number of horizontal column lines to create.")]
            public int HorizontalCount
            {
                get => mHorizontalCount;
                set => mHorizontalCount = value;
            }

            [Category("Horizontal Lines")]
            [DisplayName("Start Y")]
            [Units(ETUnit.LENGTH_LARGE_UNIT)]
            [Description("The starting location for the group of column lines.")]
            public double HorizontalStartY
            {
                get => mHorizontalStartY;
                set => mHorizontalStartY = value;
            }

            [Category("Horizontal Lines")]
            [DisplayName("Spacing")]
            [Units(ETUnit.LENGTH_LARGE_UNIT, ETUnitRange.NOT_ZERO_VALUE)]
            [Description("The spacing between column lines.")]
            public double HorizontalSpacing
            {
                get => mHorizontalSpacing;
                set => mHorizontalSpacing = value;
            }

            /// <summary>
            /// Worked example: start 10, count 4 and spacing 5 give 10 + 3 * 5 = 25, the position
            /// of the last line. With count 1 it equals the start.
            /// </summary>
            [Category("Horizontal Lines")]
            [DisplayName("End Y")]
            [Units(ETUnit.LENGTH_LARGE_UNIT)]
            [Description("The ending location for the group of column lines.")]
            public double HorizontalEndY => HorizontalStartY + (HorizontalCount - 1) * HorizontalSpacing;

            [Category("Vertical Lines")]
            [DisplayName("Count")]
            [IntValueRange(10, 0)]
            [Description("The total number of vertical column lines to create.")]
            public int VerticalCount
            {
                get => mVerticalCount;
                set => mVerticalCount = value;
            }

            [Category("Vertical Lines")]
            [DisplayName("Start X")]
            [Units(ETUnit.LENGTH_LARGE_UNIT)]
            [Description("The starting location for the group of column lines.")]
            public double VerticalStartX
            {
                get => mVerticalStartX;
                set => mVerticalStartX = value;
            }

            [Category("Vertical Lines")]
            [DisplayName("Spacing")]
            [Units(ETUnit.LENGTH_LARGE_UNIT, ETUnitRange.NOT_ZERO_VALUE)]
            [Description("The spacing between column lines.")]
            public double VerticalSpacing
            {
                get => mVerticalSpacing;
                set => mVerticalSpacing = value;
            }

            [Category("Vertical Lines")]
            [DisplayName("End X")]
            [Units(ETUnit.LENGTH_LARGE_UNIT)]
            [Description("The ending location for the group of column lines.")]
            public double VerticalEndX => VerticalStartX + (VerticalCount - 1) * VerticalSpacing;

            /// <summary>
            /// Start and end are hidden when there are no lines, and spacing is hidden until there
            /// are at least two, since a single line does not use it.
            /// </summary>
            public override bool Visible(string propertyName, string categoryName)
            {
                switch (propertyName)
                {
                    case nameof(HorizontalStartY):
                        return HorizontalCount > 0;

                    case nameof(HorizontalSpacing):
                        return HorizontalCount > 1;

                    case nameof(HorizontalEndY):
                        return HorizontalCount > 0;

                    case nameof(VerticalStartX):
                        return VerticalCount > 0;

                    case nameof(VerticalSpacing):
                        return VerticalCount > 1;

                    case nameof(VerticalEndX):
                        return VerticalCount > 0;

                    default:
                        return base.Visible(propertyName, categoryName);
                }
            }
        }

        /// <summary>
        /// Settings for freely placed lines. The private lists hold one position per line and are
        /// kept at exactly the count's length by ModifyLocations, so the dictionary getters can
        /// index them from 0 to count - 1.
        /// </summary>
        private class UIIrregularColumnLines : UIObject
        {
            private int mHCount;
            private int mVCount;
            private List<double> mHLocations;
            private List<double> mVLocations;

            public UIIrregularColumnLines()
            {
                mHLocations = new List<double>();
                mVLocations = new List<double>();
            }

            [Category("Horizontal Lines")]
            [DisplayName("Count")]
            [Description("The total number of horizontal column lines to create.")]
            [IntValueRange(10, 0)]
            public int HorizontalCount
            {
                get => mHCount;
                // Resizing only when the count actually changes keeps the typed positions;
                // InvalidateCategories is still called on every assignment.
                set
                {
                    if (mHCount != value)
                    {
                        mHCount = value;
                        ModifyLocations(mHLocations, mHCount);
                    }
                    InvalidateCategories();
                }
            }

            [Category("Horizontal Lines")]
            [DisplayName(nameof(HorizontalLocations))]
            [Units(ETUnit.LENGTH_LARGE_UNIT)]
            [Description("The location of the horizontal column line.")]
            public Dictionary<string, double> HorizontalLocations
            {
                // Builds a new dictionary on each read, keyed "Y1 =", "Y2 =" and so on, from the
                // list. Changing the returned dictionary does not touch the stored positions;
                // edits arrive through SetDynamicValue instead.
                get
                {
                    var dict = new Dictionary<string, double>();
                    for (var i = 0; i < mHCount; i++) dict.Add(DisplayKey("Y", i), mHLocations[i]);
                    return dict;
                }
            }

            [Category("Vertical Lines")]
            [DisplayName("Count")]
            [Description("The total number of vertical column lines to create.")]
            [IntValueRange(10, 0)]
            public int VerticalCount
            {
                get => mVCount;
                set
                {
                    if (mVCount != value)
                    {
                        mVCount = value;
                        ModifyLocations(mVLocations, mVCount);
                    }
                    InvalidateCategories();
                }
            }

            [Category("Vertical Lines")]
            [DisplayName(nameof(VerticalLocations))]
            [Units(ETUnit.LENGTH_LARGE_UNIT)]
            [Description("The location of the vertical column line.")]
            public Dictionary<string, double> VerticalLocations
            {
                get
                {
                    var dict = new Dictionary<string, double>();
                    for (var i = 0; i < mVCount; i++) dict.Add(DisplayKey("X", i), mVLocations[i]);
                    return dict;
                }
            }

            /// <summary>
            /// Keys are 1-based: index 0 with label "X" gives "X1 =".
            /// </summary>
            private string DisplayKey(string label, int i) => label + $"{i + 1} =";
            /// <summary>
            /// Reverses DisplayKey by dropping the one-character label and the trailing " =". For
            /// "Y10 =" the length is 5, so Substring(1, 2) yields "10". Returns false when that
            /// text is not an integer.
            /// </summary>
            private bool ParseKey(string key, out int i)
            {
                var iLength = key.Length - 3;
                return int.TryParse(key.Substring(1, iLength), out i);
            }

            /// <summary>
            /// Writes an edited dictionary entry back into the matching list, subtracting one from
            /// the parsed 1-based number to get the list index. Other properties fall through to
            /// the base handling.
            /// </summary>
            public override void SetDynamicValue(string propertyName, string key, object value)
            {
                switch (propertyName)
                {
                    case nameof(HorizontalLocations):
                        if (ParseKey(key, out var hIndex)) mHLocations[hIndex - 1] = (double)value;
                        break;

                    case nameof(VerticalLocations):
                        if (ParseKey(key, out var vIndex)) mVLocations[vIndex - 1] = (double)value;
                        break;

                    default:
                        base.SetDynamicValue(propertyName, key, value);
                        break;
                }
            }

            /// <summary>
            /// Grows the list by appending zeros or trims it from the end, so positions already
            /// entered for the first lines are preserved. For example, [3, 7, 9] with newCount 2
            /// becomes [3, 7], and with newCount 5 it becomes [3, 7, 9, 0, 0].
            /// </summary>
            private static void ModifyLocations(List<double> toModify, int newCount)
            {
                if (newCount == 0)
                {
                    toModify.Clear();
                    return;
                }

                if (toModify.Count < newCount)
                {
                    for (var i = toModify.Count; i < newCount; i++) toModify.Add(0);
                }
                else
                {
                    for (var i = toModify.Count; i > newCount; i--) toModify.RemoveAt(i - 1);
                }
            }
        }

        /// <summary>
        /// Order matters here: field checks run first, then the DialogInfo null guard, then a trial
        /// generation. Only when all three pass is DialogResult set, which closes the dialog.
        /// </summary>
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            var errorMessage = CheckDataForErrors();
            if (errorMessage != null)
            {
                MessageBoxLink.ShowWarning.Invoke(errorMessage, Title);
                return;
            }

            if (DialogInfo == null) return;

            // These generated lines are a separate enumeration from the ones GetLines returns
            // later. At least one of them must get null from IsValid against the existing grid
            // lines; otherwise the warning shows and the dialog stays open.
            if (!Result().Any(cl => cl.IsValid(mColumnLines.GridLines) == null))
            {
                MessageBoxLink.ShowWarning.Invoke("No valid column lines were generated. Must have at least one unique position.", Title);
                return;
            }

            DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        /// <summary>
        /// Returns a message for the first problem found, or null when the entries are acceptable.
        /// </summary>
        private string CheckDataForErrors()
        {
            var layout = DialogInfo?.Layout;
            if (layout == null) return "Invalid dialog result.";

            switch (layout)
            {
                case LayoutType.Regular:
                    // Zero spacing matters only with two or more lines, since it would stack them
                    // on one position; one line or none passes whatever the spacing.
                    if ((RegularLines.HorizontalCount > 1 && RegularLines.HorizontalSpacing.IsZero())
                        || (RegularLines.VerticalCount > 1 && RegularLines.VerticalSpacing.IsZero()))
                        return "Spacing cannot be zero if the count is greater than one.";
                    break;

                case LayoutType.Irregular:
                    break;

                default:
                    // Reached only if LayoutType gains a member that is not handled here.
                    throw new IXRARIXException("Added a new LayoutType.");
            }

            return null;
        }

        /// <summary>
        /// Horizontal lines sit at a fixed Y with direction X, and vertical lines sit at a fixed X
        /// with direction Y. The j-th line is at start + j * spacing, so start 0 with spacing 6
        /// gives 0, 6, 12.
        /// </summary>
        private IEnumerable<ColumnLineXY> GetRegularLines()
        {
            for (var j = 0; j < RegularLines.HorizontalCount; j++)
            {
                // NextHorizontalName reads the count in mColumnLines each time a line is yielded,
                // so the name depends on that count at enumeration time.
                yield return new ColumnLineXY(new Point3D(0, RegularLines.HorizontalStartY + j * RegularLines.HorizontalSpacing), 
                    120, ColumnLineXY.ETGridLineXYDir.X, NextHorizontalName(), mColumnLines);
            }

            for (var j = 0; j < RegularLines.VerticalCount; j++)
            {
                yield return new ColumnLineXY(new Point3D(RegularLines.VerticalStartX + j * RegularLines.VerticalSpacing, 0), 
                    120, ColumnLineXY.ETGridLineXYDir.Y, NextVerticalName(), mColumnLines);
            }
        }
        /// <summary>
        /// Distinct collapses duplicate positions within one direction, so Y values 0, 5, 5 yield
        /// two lines. Entries added by raising the count stay at 0 until edited.
        /// </summary>
        private IEnumerable<ColumnLineXY> GetIrregularLines()
        {
            foreach (var location in IrregularLines.HorizontalLocations.Values.Distinct())
            {
                yield return new ColumnLineXY(new Point3D(0, location), 
                    120, ColumnLineXY.ETGridLineXYDir.X, NextHorizontalName(), mColumnLines);
            }

            foreach (var location in IrregularLines.VerticalLocations.Values.Distinct())
            {
                yield return new ColumnLineXY(new Point3D(location, 0), 
                    120, ColumnLineXY.ETGridLineXYDir.Y, NextVerticalName(), mColumnLines);
            }
        }

        /// <summary>
        /// Converts the next 1-based line number to a spreadsheet-style letter name: 1 is "A", 26
        /// is "Z", 27 is "AA" and 28 is "AB".
        /// </summary>
        private string NextHorizontalName()
        {
            var i = mColumnLines.HorizontalLineCount + 1;
            var columnName = "";

            var dividend = (decimal)i;
            while (dividend > 0)
            {
                // Subtracting one before the modulo makes the digits run from 1 to 26 instead of 0
                // to 25, and 65 is the character code of 'A'. Trace for 28: modulo 27 % 26 = 1
                // gives 'B', then the dividend becomes (28 - 2) / 26 = 1, and modulo 0 gives 'A',
                // producing "AB".
                var modulo = (dividend - 1) % 26;
                columnName = (char)(65 + modulo) + columnName;
                dividend = (dividend - (modulo + 1)) / 26;
            }
            return columnName;
        }

        /// <summary>
        /// Vertical lines are numbered one past the current vertical line count, read each time a
        /// line is yielded.
        /// </summary>
        private string NextVerticalName() => (mColumnLines.VerticalLineCount + 1).ToString();
    }
}
