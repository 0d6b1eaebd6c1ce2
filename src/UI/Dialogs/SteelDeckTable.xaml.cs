/*
 * Lists every deck in the steel deck database in a grid, one row per deck. Each row is a dynamic
 * object that answers member lookups with display values from a private snapshot of that deck's
 * fields. Columns are built from the visible browsable properties of the first deck's snapshot.
 * RefreshTable rebuilds the columns and their widths and can be called again after construction.
 * The constructor relies on the database holding at least one deck, since `First()` and `[0]`
 * throw on an empty list.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.Immutable;
using System.Dynamic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using IXRARIX.Core.Units;
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Data;
using IXRARIX.Data.Shapes.Database;
using IXRARIX.UI.Dialogs.Materials;

namespace IXRARIX.UI.Dialogs
{
    public partial class SteelDeckTable : DataGrid, INotifyPropertyChanged
    {
        public SteelDeckTable()
        {
            // The deck list is read once here, so the rows stay fixed for the life of the table
            // and `mDecking` is what every later step reads.
            mDecking = SteelDecking.DB.FullList.Select(d => new UISteelDeck(d)).ToImmutableList();
            // Bindings without an explicit source resolve against this control, such as its own
            // `Selected` property.
            DataContext = this;
                InitializeComponent();
            ItemsSource = mDecking;

            // Keeps the selected row light sky blue after the grid loses keyboard focus, instead
            // of the system's inactive highlight.
            Resources.Add(SystemColors.InactiveSelectionHighlightBrushKey, Brushes.LightSkyBlue);

            RefreshTable();

            // Starts with the first deck selected so a result exists before the user clicks. The
            // auto-property does not notify by itself, so the change is raised explicitly.
            Selected = mDecking.First();
            OnPropertyChanged(nameof(Selected));
        }

        // -------------------------------------------  Public properties --------------------------------------------------

        public UISteelDeck Selected { get; set; } = null;

        // -------------------------------------------  Public methods --------------------------------------------------

        public void RefreshTable()
        {
            // Columns must exist before widths are set, because `SetColumnWidths` reads
            // `Columns.First()`.
            SetColumns();
            SetColumnWidths();
        }

        // -------------------------------------------  Private methods --------------------------------------------------

        private void SetColumns()
        {
            // Clearing first keeps repeated refreshes from stacking duplicate columns.
            Columns.Clear();

            // The column set comes from the first deck only and serves as the template for every
            // row.
            var props = PropertiesToDisplay(mDecking[0]);

            Columns.Add(new PropertyColumn(props.First(), TextAlignment.Left, HorizontalAlignment.Left));


            foreach (var prop in props.Skip(1))
                Columns.Add(new PropertyColumn(prop, TextAlignment.Center, HorizontalAlignment.Center));
        }

        private void SetColumnWidths()
        {
            // The first column takes all leftover width (star sizing) but never drops below 100.
            // The others size to their content with a floor of 50.
            Columns.First().Width = new DataGridLength(1, DataGridLengthUnitType.Star);
            Columns.First().MinWidth = 100;

            foreach (var column in Columns.Skip(1))
            {
                column.Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
                column.MinWidth = 50;
                column.CanUserResize = true;
            }
        }

        /// <summary>
        /// `ToList` materializes the query once, so the `First()` and `Skip(1)` calls in
        /// `SetColumns` share the same `MaterialProperty` objects instead of re-running the
        /// `Select`.
        /// </summary>
        private static IEnumerable<MaterialProperty> PropertiesToDisplay(UISteelDeck uiDeck)
        {
            return uiDeck.Properties.ToList();
        }

        // -------------------------------------------  Nested classes --------------------------------------------------

        public class UISteelDeck : DynamicObject
        {
            public SteelDeck SteelDeck { get; }

            /// <summary>
            /// Rebuilt on every access. A property without units gets a null unit label rather than
            /// an empty one.
            /// </summary>
            public IEnumerable<MaterialProperty> Properties => mDeckProfile.BrowsableProperties()
                                                                    .Where(p => p.IsVisible)
                                                                    .Select(p => new MaterialProperty(p.DisplayName,
                                                                                    p.HasUnits ? p.UnitLabel : null,
                                                                                    p.Description, 
                                                                                    p.ID));

            /// <summary>
            /// Always reports success, so whatever `DisplayValue` returns for the requested name
            /// becomes the member's value.
            /// </summary>
            public override bool TryGetMember(GetMemberBinder binder, out object result)
            {
                result = mDeckProfile.DisplayValue(binder.Name, false);
                return true;
            }

            /// <summary>
            /// The original deck is kept so it can be handed back as the dialog's result.
            /// </summary>
            public UISteelDeck(SteelDeck deck)
            {
                SteelDeck = deck;

                mDeckProfile = new UIDeckProfile(SteelDeck);
            }

            private readonly UIDeckProfile mDeckProfile;
        }

        private readonly ImmutableList<UISteelDeck> mDecking;

        /// <summary>
        /// Copies the deck's values once at construction, making each row a fixed read-only
        /// snapshot. Each property carries a display name, a description and, for measured values,
        /// a unit category.
        /// </summary>
        private class UIDeckProfile : UIObject
        {
            public UIDeckProfile(SteelDeck d)
            {
                mManufacturer = d.Manufacturer;
                mProfile = d.Profile;
                mGauge = d.Gauge;
                mWeight = d.Weight;
                mRibHeight = d.RibHeight;
                mRibWidth = d.RibWidth;
                mRibSpacing = d.RibSpacing;
            }

            [Description("Steel deck manufacturer"), DisplayName("Manufacturer")]
            public string Manufacturer => mManufacturer;

            [Description("Profile type"), DisplayName("Profile")]
            public string Profile => mProfile;

            [Description("Steel deck gauge"), DisplayName("Gauge")]
            public int Gauge => mGauge;

            [Units(ETUnit.LENGTH_SMALL_UNIT), DisplayName("Rib Height"), Description("The height of the deck ribs")]
            public double RibHeight => mRibHeight;

            [Units(ETUnit.LENGTH_SMALL_UNIT), DisplayName("Rib Width"), Description("The width of the deck ribs")]
            public double RibWidth => mRibWidth;

            [Units(ETUnit.LENGTH_SMALL_UNIT), DisplayName("Rib Spacing"), Description("The spacing of the deck ribs")]
            public double RibSpacing => mRibSpacing;

            /// <summary>
            /// Weight uses the pressure unit category, i.e. a force per area.
            /// </summary>
            [Units(ETUnit.PRESSURE_UNIT), Description("Steel deck weight"), DisplayName("Weight")]
            public double Weight => mWeight;

            private readonly string mManufacturer;
            private readonly string mProfile;
            private readonly int mGauge;
            private readonly double mRibHeight;
            private readonly double mRibWidth;
            private readonly double mRibSpacing;
            private readonly double mWeight;
        }

        // ---------------------------------------------  INPC --------------------------------------------------

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
