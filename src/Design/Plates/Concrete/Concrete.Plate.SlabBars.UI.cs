/*
 * Exposes a slab's rebar layout as property-grid rows: a size row and a spacing row for each
 * location, covering a single mat plus a top and bottom mat in X and Y. Each row is a nested
 * property object that keeps a pointer back to this editor. When set, it rebuilds the affected
 * SlabRebarSet and swaps a new SlabBars into Bars, since SlabBars changes only by copying.
 * UseOneLayer decides whether the single-mat rows or the top and bottom rows are visible, and
 * UseMetric picks the size list the dropdowns offer. ReportSlabBars turns the report's mat
 * categories into one line per mat.
 */
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Data;
using IXRARIX.Core.Utility.Reporting;
using System;
using System.Collections.Generic;
using System.Linq;
using RebarSize = IXRARIX.Design.Members.Concrete.RebarSize;
using IXRARIX.Design.Members.Concrete;

namespace IXRARIX.Design.Plates.Concrete
{
    /// <summary>
    /// Common UIObject for the steel layouts
    /// </summary>
    public class UISlabBars : UIObject
    {
        /// <summary>
        /// The size property
        /// </summary>
        private class SizeProp : EnumProp<RebarSize>
        {
            // Constructor
            public SizeProp(UISlabBars parent, Location location)
                : base(parent.Size(location), location + "Size", parent.SizeName(location), parent.SizeDescription(location), Category(location), null)
            {
                // The base call already took the starting size, a property name such as
                // "TopXSize", the display name, the description and the category from the parent.
                // These fields let later edits reach back to it.
                mParent = parent;
                mLocation = location;
            }

            // Lock in Value. Pass SetValue out
            public override void SetValue(Object value)
            {
                base.SetValue(value);
                // Value is read after base.SetValue, so the parent receives the value the base
                // property stored. The parent keeps the current spacing and replaces only the
                // size.
                mParent.SetSize(Value, mLocation);
            }

            // Only visibile if layers match
            public override bool IsVisible => mParent.Visible(mLocation);

            // Which list?
            public override IReadOnlyDictionary<string, Enum> DropDownOptions =>
                mParent.UseMetric is bool b
                ? b
                    ? Rebar.MetricSizeMap
                    : Rebar.ImperialSizeMap
                : Rebar.SizeMap;

            // A pointer back to the parent
            private readonly UISlabBars mParent;

            // Where I write
            private readonly Location mLocation;
        }

        /// <summary>
        /// The spacing property
        /// </summary>
        private class SpacingProp : DoubleProp
        {
            // Constructor
            public SpacingProp(UISlabBars parent, Location location) 
                : base(new UnitsAttribute(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.POSITIVE_VALUE), parent.Spacing(location), location + "Spacing",
                       parent.SpacingName(location), parent.SpacingDescription(location), Category(location))
            { 
                // The base call set up a small-length, positive-only number row named like
                // "BottomYSpacing", starting at the parent's current spacing for this location.
                mParent = parent;
                mLocation = location; 
            }

            // Lock in Value. Pass SetValue out
            public override void SetValue(Object value)
            {
                base.SetValue(value);
                // Pushes the stored value into the parent, which keeps the current size and
                // replaces only the spacing.
                mParent.SetSpacing(Value, mLocation);
            }

            // Only visibile if layers match
            public override bool IsVisible => mParent.Visible(mLocation);

            // A pointer back to the parent
            private readonly UISlabBars mParent;

            // Where I write
            private readonly Location mLocation;
        }
        
        /// <summary>
        /// Whether a single mat is used
        /// </summary>
        private bool mUseOneLayer;
        /// <summary>
        /// Chooses which rows show: true shows the single-mat rows, false shows the top and bottom
        /// mat rows.
        /// </summary>
        public bool UseOneLayer
        {
            get
            {
                return mUseOneLayer;
            }
            set
            {
                mUseOneLayer = value;
            }
        }
        /// <summary>
        /// Current Sets
        /// </summary>
        private SlabBars mBars;
        /// <summary>
        /// Replaced with a new SlabBars on every edit that changes a set; callers read it back to
        /// get the edited layout.
        /// </summary>
        public SlabBars Bars
        {
            get
            {
                return mBars;
            }
            set
            {
                mBars = value;
            }
        }
        /// <summary>
        /// Whether metric sizes are offered; null offers all sizes
        /// </summary>
        private bool? mUseMetric;
        /// <summary>
        /// True offers Rebar.MetricSizeMap, false offers Rebar.ImperialSizeMap, and null offers
        /// Rebar.SizeMap.
        /// </summary>
        public bool? UseMetric
        {
            get
            {
                return mUseMetric;
            }
            set
            {
                mUseMetric = value;
            }
        }

        // Cached results
        private static readonly Lazy<IReadOnlyList<Location>> mLocations = EnumHelpers.BuildLazyCollection<Location>();

        /// <summary>
        ///  Constructor.
        /// </summary>
        public UISlabBars(bool useOneLayer, SlabBars sets, bool? useMetric)
        {
            // Only stores the settings; the rows are created later by BrowsableProperties.
            UseOneLayer = useOneLayer;
            Bars = sets;
            UseMetric = useMetric;
        }

        // Retreive size
        private RebarSize Size(Location location) => Current(location).Size;

        // Retrieve spacing
        private double Spacing(Location location) => Current(location).Spacing;

        // Set the size
        private void SetSize(RebarSize size, Location location) => Set(new SlabRebarSet(size, Spacing(location)), location);

        // Set the spacing
        private void SetSpacing(double spacing, Location location) => Set(new SlabRebarSet(Size(location), spacing), location);

        // Setting just the size and spacing is pretty convoluted
        private void Set(SlabRebarSet set, Location location)
        {
            // Skips the rebuild when the new set equals the current one, so Bars keeps the same
            // instance for an edit that changes nothing.
            if (set != Current(location))
            {
                // Each With method returns a copy of Bars with one slot replaced. For example, a
                // TopX size change through SetSize yields Bars.WithTX of a set with the new size
                // and the old TopX spacing.
                Bars = location switch
                {
                    Location.SingleX => Bars.WithSX(set),
                    Location.SingleY => Bars.WithSY(set),
                    Location.TopX => Bars.WithTX(set),
                    Location.TopY => Bars.WithTY(set),
                    Location.BottomX => Bars.WithBX(set),
                    Location.BottomY => Bars.WithBY(set),
                    _ => throw Bad(),
                };
            }
        }

        // Retrieve the current SetctionLayout
        private SlabRebarSet Current(Location location)
        {
            // Maps a location to its slot in Bars; any value outside the six named ones throws the
            // exception from Bad.
            return location switch
            {
                Location.SingleX => Bars.SingleX,
                Location.SingleY => Bars.SingleY,
                Location.TopX => Bars.TopX,
                Location.TopY => Bars.TopY,
                Location.BottomX => Bars.BottomX,
                Location.BottomY => Bars.BottomY,
                _ => throw Bad(),
            };
        }

        // Should the props be seen? Does it match?
        private bool Visible(Location location) => IsSingle(location) == UseOneLayer;

        // Get a prop category name
        private static string Category(Location location) => "Reinforcement (" + MatName(location) + ")";

        // Size name
        protected virtual string SizeName(Location location) => DirectionName(location) + " Size";

        // Size description
        protected virtual string SizeDescription(Location location) => "Rebar size for this mat and direction";

        // Spacing name 
        protected virtual string SpacingName(Location location) => DirectionName(location) + " Spacing";

        // Spacing description
        protected virtual string SpacingDescription(Location location) => "Rebar on center spacing for this mat and direction";

        // Generate the SlabBar properties. A SizeProp and a SpacingProp per location
        public override IEnumerable<IXRARIXPropertyInfo> BrowsableProperties()
        {
            // Adds a size row then a spacing row for each entry of Locations. Rows for the mat not
            // in use are still created and are hidden through IsVisible.
            List<IXRARIXPropertyInfo> infos = new List<IXRARIXPropertyInfo>();
            foreach (var l in Locations)
            {
                infos.Add(new SizeProp(this, l));
                infos.Add(new SpacingProp(this, l));
            }
            return infos;
        }

        /// <summary>
        /// Formats the bars of each mat as report text
        /// </summary>
        public string ReportSlabBars()
        {
            // Joins one line per recognised mat category of the report, dropping the empty strings
            // FormatCategory returns for any other heading.
            return string.Join(Environment.NewLine,
                from c in BuildReport().SubCategories
                select FormatCategory(c) into v
                where !(string.IsNullOrWhiteSpace(v))
                select v);
        }
        private string FormatCategory(ReportCategory c)
        {
            // Category gives the same heading for both directions of a mat, so checking the X
            // location covers the whole mat, for example "Reinforcement (Top Mat)".
            if (c.Heading == Category(Location.TopX))
            {
                return FormatLayers(c, Location.TopX, Location.TopY);
            }
            else if (c.Heading == Category(Location.BottomX))
            {
                return FormatLayers(c, Location.BottomX, Location.BottomY);
            }
            else if (c.Heading == Category(Location.SingleX))
            {
                return FormatLayers(c, Location.SingleX, Location.SingleY);
            }
            return string.Empty;
        }
        private string FormatLayers(ReportCategory c, Location xLayer, Location yLayer)
        {
            // Gives for example "Reinforcement (Bottom Mat): X: " followed by the X set's
            // Text(false) and then the Y set's.
            return $"{c.Heading}: X: {Current(xLayer).Text(false)}, Y: {Current(yLayer).Text(false)}";
        }

        // The available directions while used
        protected enum Location
        {
            /// <summary>
            /// Each location matches one SlabRebarSet slot of SlabBars. The switches below throw
            /// through Bad for any value they do not list.
            /// </summary>
            SingleX,
            SingleY,
            TopX,
            TopY,
            BottomX,
            BottomY,
        }

        // Convenience
        protected static IReadOnlyList<Location> Locations => mLocations.Value;

        // Helper
        protected static bool IsSingle(Location location)
        {
            // The two single-mat locations give true; the four top and bottom locations give
            // false.
            return location switch
            {
                Location.SingleX or Location.SingleY => true,
                Location.TopX or Location.TopY or Location.BottomX or Location.BottomY => false,
                _ => throw Bad(),
            };
        }

        // Helper
        protected static string Name(Location location)
        {
            // Display label for a location, for example TopX gives "Top X".
            return location switch
            {
                Location.SingleX => "X",
                Location.SingleY => "Y",
                Location.TopX => "Top X",
                Location.TopY => "Top Y",
                Location.BottomX => "Bottom X",
                Location.BottomY => "Bottom Y",
                _ => throw Bad(),
            };
        }

        // Helper
        protected static string MatName(Location location)
        {
            // Mat label used inside Category; for example both TopX and TopY give "Top Mat".
            return location switch
            {
                Location.SingleX or Location.SingleY => "Single Mat",
                Location.TopX or Location.TopY => "Top Mat",
                Location.BottomX or Location.BottomY => "Bottom Mat",
                _ => throw Bad(),
            };
        }

        // Helper
        protected static string DirectionName(Location location)
        {
            // Gives the direction only, so SizeName for BottomY becomes "Y Size".
            return IsX(location) ? "X" : "Y";
        }

        // Helper
        protected static bool IsX(Location location)
        {
            return location switch
            {
                Location.SingleX or Location.TopX or Location.BottomX => true,
                Location.SingleY or Location.TopY or Location.BottomY => false,
                _ => throw Bad(),
            };
        }

        // Convenience
        private static IXRARIXException Bad() => new IXRARIXException("Add a new Location?");
    }
}
