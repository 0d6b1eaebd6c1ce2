/*
 * A dialog where the user adds prepopulated grids to the shared grid manager and removes grids
 * from it, with the list box mirroring the manager's grid names. Picking a combo entry adds the
 * grid with that name, and the remove button removes every selected name; both then rebuild the
 * list from the manager.
 */
using IXRARIX.Data.Grids;
using IXRARIX.UI.Utilities;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace IXRARIX.UI.Graphics.Grids
{
	public partial class AddRemoveGrids : Window
	{
		private bool mXYOnly;

		public AddRemoveGrids(bool xyOnly)
		{
			WindowOwner.TrySetOwner(this);
			this.mXYOnly = xyOnly;
			this.InitializeComponent();
		}

		private void CloseButton_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			UpdateMyGrids();

			// When xyOnly is true, only the XY subset is offered; otherwise every prepopulated
			// grid is offered.
			foreach (var grid in mXYOnly ? PrePopulatedGrids.XYGrids : PrePopulatedGrids.Grids)
			{
				AddComboBox.Items.Add(grid.Name);
			}

			AddComboBox.SelectedIndex = -1;
		}

		private void MyGridsListBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			RemoveGridButton.IsEnabled = MyGridsListBox.SelectedItems.Count > 0;
		}

		private void AddComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			// The combo box starts with no selection on load, so every entry, including the first,
			// can be picked to add a grid.
			if (AddComboBox.SelectedIndex >= 0)
			{
				string gridName = AddComboBox.SelectedItem.ToString();

				BaseGrid grid = PrePopulatedGrids.Grids.FirstOrDefault(g => g.Name == gridName);
				GridManager.Manager.Add(grid, true);
				UpdateMyGrids();
			}
		}

		private void RemoveGridButton_Click(object sender, RoutedEventArgs e)
		{
			foreach (var item in MyGridsListBox.SelectedItems)
			{
				string gridName = item as string;

				// Grids are matched by name, so each selected name removes the first manager grid
				// that has that name.
				BaseGrid grid = GridManager.Manager.Grids.FirstOrDefault(g => g.Name == gridName);
				GridManager.Manager.Remove(grid);
			}

			UpdateMyGrids();
		}

		private void UpdateMyGrids()
		{
			// Clearing first keeps the list an exact copy of the manager's grids instead of adding
			// duplicates on each refresh.
			MyGridsListBox.Items.Clear();

			foreach (var grid in GridManager.Manager.Grids)
			{
				MyGridsListBox.Items.Add(grid.Name);
			}
		}
	}
}
