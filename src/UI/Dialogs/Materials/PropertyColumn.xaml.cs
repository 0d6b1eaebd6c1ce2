/*
 * Builds one read-only DataGrid column for a material property. The header shows the property's
 * name, unit label and description, and cells bind one way to the property by name. Separate
 * styles align the header content and the cell text.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace IXRARIX.UI.Dialogs.Materials
{
    /// <summary>
    /// Interaction logic for PropertyColumn.xaml
    /// </summary>
    public partial class PropertyColumn : DataGridTextColumn
    {
        public PropertyColumn(MaterialProperty property, TextAlignment tAlignment, HorizontalAlignment hAlignment)
        {
            InitializeComponent();

            PropertyName.Text = property.DisplayName;
            // A blank SubHeader gives no label; otherwise it is wrapped in parentheses, so "in"
            // shows as "(in)".
            UnitLabel.Text = String.IsNullOrWhiteSpace(property.SubHeader) ? null : $"({property.SubHeader})";
            Description.Text = property.Description;

            // One way because the column only displays values; the path is the property's
            // PropertyName.
            Binding = new Binding(property.PropertyName) { Mode = BindingMode.OneWay };
            HeaderStyle = SetHeaderStyle(hAlignment);
            CellStyle = SetCellStyle(tAlignment);
        }

        /// <summary>
        /// Each call makes a new style whose single setter aligns the header content.
        /// </summary>
        private Style SetHeaderStyle(HorizontalAlignment alignment)
        {
            var setter = new Setter(Control.HorizontalContentAlignmentProperty, alignment);
            return new Style(typeof(DataGridColumnHeader))
            {
                Setters = { setter }
            };
        }
        /// <summary>
        /// The alignment is set on the whole cell so the text shown inside it takes that alignment.
        /// </summary>
        private Style SetCellStyle(TextAlignment alignment)
        {
            var setter = new Setter(TextBlock.TextAlignmentProperty, alignment);
            return new Style(typeof(DataGridCell))
            {
                Setters = { setter }
            };
        }
    }
}
