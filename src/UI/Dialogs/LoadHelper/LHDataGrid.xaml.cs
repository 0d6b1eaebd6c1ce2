/*
 * Shows a list of UIObject items as grid rows, with one column for each visible browsable property
 * of the first item. UpdateResults wraps each item in a UIDataGridRow and then builds
 * PropertyColumn columns from that first row. A row answers dynamic member access by asking its
 * wrapped object for a display value by name. The control is its own DataContext, so
 * UpdateBindings can refresh anything bound to DataGridItems by raising a change for that name.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Dynamic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using IXRARIX.UI.Dialogs.Materials;

namespace IXRARIX.UI.Dialogs.LoadHelper
{
  public partial class LHDataGrid : DataGrid, INotifyPropertyChanged
  {
        private readonly ObservableCollection<UIDataGridRow> _dataGridItems;

        public LHDataGrid()
        {
            DataContext = this;
            InitializeComponent();
            _dataGridItems = new ObservableCollection<UIDataGridRow>();
            Resources.Add(SystemColors.InactiveSelectionHighlightBrushKey, null); // hack to make search result text readable
        }

        public ObservableCollection<UIDataGridRow> DataGridItems
        {
            get { return _dataGridItems; }
        }

        public void UpdateBindings()
        {
            OnPropertyChanged("DataGridItems");
        }

        /// <summary>
        /// Wraps one UIObject so that any member name can be read dynamically. Properties turns
        /// each visible browsable property into a MaterialProperty and passes a unit label only
        /// when the property has units.
        /// </summary>
        public class UIDataGridRow : DynamicObject
        {
            private readonly IXRARIX.Data.UIObject mData;

            public UIDataGridRow(IXRARIX.Data.UIObject data)
            {
                mData = data;
            }

            public IEnumerable<MaterialProperty> Properties
            {
                get { return mData.BrowsableProperties().Where( p => p.IsVisible).Select(p => new MaterialProperty(p.DisplayName, p.HasUnits ? p.UnitLabel : null, p.Description, p.ID)); }
            }

            /// <summary>
            /// Returns true for every name, so a dynamic lookup on a row never fails. The value
            /// comes from DisplayValue with false as its second argument.
            /// </summary>
            public override bool TryGetMember(GetMemberBinder binder, out object result)
            {
                result = mData.DisplayValue(binder.Name, false);
                return true;
            }
        }

        public void ClearResults()
        {
            DataGridItems.Clear();
            mDataGrid.Columns.Clear();
        }
        public void UpdateResults(IEnumerable<IXRARIX.Data.UIObject> uiItems)
        {
            // Rows and columns are both rebuilt from scratch, so a call replaces the previous
            // results completely.
            DataGridItems.Clear();
            mDataGrid.Columns.Clear();

            foreach (var uiitem in uiItems)
            {
                DataGridItems.Add(new UIDataGridRow(uiitem));
            }

            // Columns come from the first row only, so properties that exist only on later rows
            // get no column. With no items, FirstOrDefault gives null and the ?? turns it into an
            // empty sequence, which leaves the grid with no columns.
            foreach (var property in DataGridItems.FirstOrDefault()?.Properties.Select(p => new PropertyColumn(p, TextAlignment.Center, HorizontalAlignment.Center)) ?? Enumerable.Empty<PropertyColumn>())
            {
                mDataGrid.Columns.Add(property);
            }
            // Every column gets an equal star share and a zero minimum width, so the columns split
            // the width evenly and can shrink fully.
            foreach (var column in mDataGrid.Columns)
            {
                column.Width = new DataGridLength(1, DataGridLengthUnitType.Star);
                column.MinWidth = 0;
            }
        }

        #region PropertyChanged Notify
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
  }
}
