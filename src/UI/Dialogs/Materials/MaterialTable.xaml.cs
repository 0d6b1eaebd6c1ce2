/*
 * Shows a fixed set of materials as grid rows, with one column per displayed property, and tracks
 * which material is selected. The constructor snapshots the input and binds it as the item source.
 * It then builds columns from the first material's properties, minus those MaterialTree says to
 * hide, and selects the first material. SetSelectedMaterial matches by IsSameMaterial, falls back
 * to the first row, and raises the class's only change notification.
 */
using IXRARIX.Data.Materials;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace IXRARIX.UI.Dialogs.Materials
{
    /// <summary>
    /// Interaction logic for MaterialTable.xaml
    /// </summary>
    public partial class MaterialTable : DataGrid, INotifyPropertyChanged
    {
        private ImmutableList<UIMaterial> mMaterials;
        private UIMaterial selectedMaterial;

        public MaterialTable(IEnumerable<UIMaterial> materials)
        {
            // Snapshot, so later changes to the caller's sequence don't reach the grid. An empty
            // sequence throws later at mMaterials[0] in SetColumns.
            mMaterials = materials.ToImmutableList();

            DataContext = this;
            InitializeComponent();

            ItemsSource = mMaterials;
            
            // Keeps the selected row light sky blue when the grid loses focus, instead of the
            // system's inactive highlight.
            Resources.Add(SystemColors.InactiveSelectionHighlightBrushKey, Brushes.LightSkyBlue);

            RefreshTable();
            SetSelectedMaterial(mMaterials.First().Material);
        }

        public UIMaterial SelectedUIMaterial
        {
            get => selectedMaterial;
            // The setter raises no PropertyChanged; only SetSelectedMaterial notifies.
            set { selectedMaterial = value; }
        }
        public IEnumerable<UIMaterial> Materials => mMaterials;

        public void SetSelectedMaterial(Material initialMaterial)
        {
            SelectedUIMaterial = mMaterials.FirstOrDefault(m => m.Material.IsSameMaterial(initialMaterial)) ?? mMaterials.First();
            ScrollIntoView(SelectedUIMaterial);
            OnPropertyChanged("SelectedUIMaterial");
        }

        /// <summary>
        /// Refreshes the columns and their widths, hiding irrelevant properties.
        /// </summary>
        public void RefreshTable()
        {
            SetColumns();
            SetColumnWidths();
        }

        private void SetColumns()
        {
            Columns.Clear();

            // Columns come from the first material only, so every row is shown under that
            // material's property set.
            IEnumerable<MaterialProperty> properties = PropertiesToDisplay(mMaterials[0]);

            Columns.Add(new PropertyColumn(properties.First(), TextAlignment.Left, HorizontalAlignment.Left));
            
            foreach (var column in properties.Skip(1))
            {
                Columns.Add(new PropertyColumn(column, TextAlignment.Center, HorizontalAlignment.Center));
            }
        }

        private void SetColumnWidths()
        {
            var firstColumn = Columns.First();
            // The first column takes all leftover width as one star share. With three displayed
            // properties, this gives one star column and two auto-sized ones.
            firstColumn.Width = new DataGridLength(1, DataGridLengthUnitType.Star);
            firstColumn.MinWidth = 200;

            foreach (var column in Columns.Skip(1))
            {
                column.Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
                column.MinWidth = 50;
                column.CanUserResize = true;
            }
        }

        private IEnumerable<MaterialProperty> PropertiesToDisplay(UIMaterial uiMaterial)
        {
            var propertiesToHide = MaterialTree.GetPropertiesToHide(uiMaterial.Material);

            // ToList evaluates the filter once, so First and Skip in SetColumns don't re-run it.
            return uiMaterial.Properties.Where(mp => !propertiesToHide.Contains(mp.PropertyName)).ToList();
        }

        #region Property Displaying
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string info) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
        #endregion
    }
}
