/*
 * Holds one shared set of settings for plate result graphs: where the result slice lies (a
 * direction plus a coordinate), how many plots to draw, and which force or displacement each plot
 * shows. The constructor seeds the plot list from stored preferences, keeping only as many as the
 * count preference allows, and sets a starting location from a freshly constructed Line3D. Editing
 * the count or an individual plot type writes the choices back through UpdatePlotUserSettings so
 * they persist. The overrides near the end supply, per property name, the grid labels, dropdown
 * choices, enum map and keyed writes for these properties.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Data;
using IXRARIX.Data.Preferences;

namespace IXRARIX.UI.Graphics.Plotting
{
    public class PlateResultGraphFilter : UIObject
    {
        /// <summary>
        /// Created on the first read of Filter and reused on every later read.
        /// </summary>
        private static PlateResultGraphFilter mInstance;

        [Browsable(false)]
        public static PlateResultGraphFilter Filter => mInstance ?? (mInstance = new PlateResultGraphFilter());

        private int mNumberOfPlots;

        private readonly List<DisplayForce> mPlotTypes;

        #region Static Preferences

        public static readonly IntPreference NPlots = new IntPreference("Number of Plots", 3, 1, 7);

        /// <summary>
        /// Each default is a DisplayForce stored as an int, and the constructor casts CurrentOption
        /// straight back to DisplayForce, so these settings rely on each option's index matching
        /// the enum value.
        /// </summary>
        public static readonly OptionPreference Plot1 = new OptionPreference("Plot 1", (int) DisplayForce.LocalZDisplacement, Utility.ForceTypes.Select(Utility.DisplayName));
        public static readonly OptionPreference Plot2 = new OptionPreference("Plot 2", (int) DisplayForce.ShearX, Utility.ForceTypes.Select(Utility.DisplayName));
        public static readonly OptionPreference Plot3 = new OptionPreference("Plot 3", (int) DisplayForce.ShearY, Utility.ForceTypes.Select(Utility.DisplayName));
        public static readonly OptionPreference Plot4 = new OptionPreference("Plot 4", (int) DisplayForce.MomentX, Utility.ForceTypes.Select(Utility.DisplayName));
        public static readonly OptionPreference Plot5 = new OptionPreference("Plot 5", (int) DisplayForce.MomentY, Utility.ForceTypes.Select(Utility.DisplayName));
        public static readonly OptionPreference Plot6 = new OptionPreference("Plot 6", (int) DisplayForce.MomentXY, Utility.ForceTypes.Select(Utility.DisplayName));
        public static readonly OptionPreference Plot7 = new OptionPreference("Plot 7", (int) DisplayForce.Bearing, Utility.ForceTypes.Select(Utility.DisplayName));

        #endregion

        #region Static Options

        private static readonly Lazy<IReadOnlyList<string>> SliceOptions =
            new Lazy<IReadOnlyList<string>>(() => new[] { "Global X", "Global Y" });

        private static readonly Lazy<IReadOnlyDictionary<string, Enum>> mForceMap =
            MakeLazyMap<DisplayForce>(Utility.ForceTypes, Utility.DisplayName);

        #endregion

        private PlateResultGraphFilter()
        {
            // With NPlots at 3 and untouched preferences this yields LocalZDisplacement, ShearX,
            // ShearY; the count is then taken from the list itself rather than from NPlots.
            mPlotTypes = CurrentPlotPreferences()
                         .Select(f => (DisplayForce) f.CurrentOption)
                         .Take(NPlots.IntValue)
                         .ToList();

            mNumberOfPlots = mPlotTypes.Count;
            SetLocation(new Line3D());
        }

        private void UpdatePlotUserSettings()
        {
            // Only the first mNumberOfPlots preferences are overwritten; later slots keep their
            // earlier values, which the N setter reuses as defaults when the count grows again.
            NPlots.SetValue($"{mNumberOfPlots}");
            foreach ((var pref, int index) in CurrentPlotPreferences().Select((o, i) => (o, i)))
                if (index < mNumberOfPlots)
                    pref.SetValue(Utility.DisplayName(mPlotTypes[index]));
        }

        private static IReadOnlyList<DisplayForce> CurrentPreferenceOptions() =>
            CurrentPlotPreferences()
                .Select(f => (DisplayForce) f.CurrentOption)
                .ToArray();

        private static IReadOnlyList<OptionPreference> CurrentPlotPreferences() => new[] { Plot1, Plot2, Plot3, Plot4, Plot5, Plot6, Plot7 }.Enumerate().ToArray();

        public void SetLocation(ILine3D l)
        {
            // A line with equal Y at both ends is a Global X slice located at that Y; any other
            // line is a Global Y slice at its start X. For example, (0,5)-(10,5) gives Global X at
            // 5.
            bool singleX = DoubleUtility.Equals(l.StartPoint.Y, l.EndPoint.Y);
            IsXDirectionDropdown = singleX ? "Global X" : "Global Y";
            Location = singleX ? l.StartPoint.Y : l.StartPoint.X;
        }

        /// <summary>
        /// Compares against the same literal that SetLocation assigns and that SliceOptions offers.
        /// </summary>
        public bool XDirectionSlice() => IsXDirectionDropdown == "Global X";

        #region Group1 Properties (ungrouped)

        private string mSliceDirection;

        [Category("Result Location")]
        [DisplayName("Slice Direction")]
        [Description("The direction of the result display.")]
        [StringComboBox]
        public string IsXDirectionDropdown
        {
            get => mSliceDirection;
            set => mSliceDirection = value;
        }


        private double mLocation;

        [Category("Result Location")]
        [Units(IXRARIX.Core.Units.ETUnit.LENGTH_LARGE_UNIT)]
        [Description("The location of the result display.")]
        public double Location
        {
            get => mLocation;
            set => mLocation = value;
        }

        #endregion

        #region Group2 Properties (grouped=Graph Setup)

        [DisplayName("Count")]
        [Category("Plots")]
        [IntValueRange(7, 1)]
        public int N
        {
            get => mNumberOfPlots;
            set
            {
                if (mNumberOfPlots != value)
                {
                    // Shrinking from 5 to 2 removes the three entries at indices 2 through 4.
                    if (value < mNumberOfPlots)
                    {
                        mPlotTypes.RemoveRange(value, mNumberOfPlots - value);
                    }
                    else
                    {
                        // Growing from 2 to 4 appends defaults[2] and defaults[3], the last saved
                        // choices for those slots; value must not exceed the number of plot
                        // preferences for these indices to exist.
                        var defaults = CurrentPreferenceOptions();
						for (int i = mNumberOfPlots; i < value; i++) mPlotTypes.Add(defaults[i]);
                    }
                    // The count is updated before preferences are saved, because
                    // UpdatePlotUserSettings reads it to decide how many slots to write.
                    mNumberOfPlots = value;
                    UpdatePlotUserSettings();
                    InvalidateCategories();
                }
            }
        }

        /// <summary>
        /// Keys are "Plot 1" to "Plot N" by 1-based position; SetDynamicValue parses that number
        /// back to locate the entry.
        /// </summary>
        [Category("Plots")]
        public Dictionary<string, DisplayForce> PlotTypes =>
            mPlotTypes.Select((x, i) => ($"Plot {i+1}", x))
                      .ToDictionary(p => p.Item1, p => p.x);

        #endregion

        public override string DisplayName(string propertyName)
        {
            if (propertyName == nameof(Location))
            {
                // Location holds the coordinate across the slice, so a Global X slice labels it as
                // a Y coordinate.
                return XDirectionSlice() ? "Y Coordinate" : "X Coordinate";
            }

            return base.DisplayName(propertyName);
        }

        public override IReadOnlyList<string> StringDropDownOptions(string propertyName)
        {
            if (propertyName == nameof(IsXDirectionDropdown))
            {
                return SliceOptions.Value;
            }

            return base.StringDropDownOptions(propertyName);
        }

        public override IReadOnlyDictionary<string, Enum> EnumConverter(string propertyName)
        {
            if (propertyName == nameof(PlotTypes))
            {
                // Maps each plot type's display name to its DisplayForce value for editing the
                // entries of PlotTypes.
                return mForceMap.Value;
            }

            return base.EnumConverter(propertyName);
        }

        public override void SetDynamicValue(string propertyName, string key, object value)
        {
            // A key such as "Plot 3" overwrites mPlotTypes[2]; the preferences are then saved, and
            // the base handler still runs for every property.
            if (propertyName == nameof(PlotTypes))
            {
                setDynamicValue(mPlotTypes);
                UpdatePlotUserSettings();
            }
            base.SetDynamicValue(propertyName, key, value);

            // Local helpers
            void setDynamicValue<T>(List<T> collection)
            {
                // A suffix that is not a number leaves the list unchanged, while a key with no
                // space makes the [1] index throw.
                if (int.TryParse(key.Split(' ')[1], out int i))
                    collection[i - 1] = (T) value;
            }
        }

        /// <summary>
        /// The order of these members fixes the integer values stored in the plot preferences.
        /// </summary>
        public enum DisplayForce
        {
            MomentX,
            MomentY,
            MomentXY,
            ShearX,
            ShearY,
            Bearing,
            LocalZDisplacement
        }

        private static class Utility
        {
            private static readonly Lazy<IReadOnlyList<DisplayForce>> mForces = EnumHelpers.BuildLazyCollection<DisplayForce>();

            public static IReadOnlyList<DisplayForce> ForceTypes => mForces.Value;

            /// <summary>
            /// Produces the strings used both as preference option names and as the values written
            /// back by UpdatePlotUserSettings; any value outside the enum's members throws.
            /// </summary>
            public static string DisplayName(DisplayForce f)
            {
                switch (f)
                {
                    case DisplayForce.MomentX:
                        return "MX (global)";
                    case DisplayForce.MomentY:
                        return "MY (global)";
                    case DisplayForce.ShearX:
                        return "VX (global)";
                    case DisplayForce.ShearY:
                        return "VY (global)";
                    case DisplayForce.Bearing:
                        return "Bearing";
                    case DisplayForce.MomentXY:
                        return "MXY (global)";
                    case DisplayForce.LocalZDisplacement:
                        return "dz (local)";
                    default:
                        throw new ArgumentOutOfRangeException(nameof(f), f, null);
                }
            }
        }
    }
}
