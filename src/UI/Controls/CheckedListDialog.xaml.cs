using System.Collections.Generic;
using System.Windows;

namespace IXRARIX.UI.Controls
{
	/// <summary>
	/// Used display a list of check boxes for a multi-select of the members on a design and returned selected members
	/// </summary>
	public partial class CheckedListDialog
	{
		#region Construction

		public CheckedListDialog(Window owner, string title, IEnumerable<string> allItems, IEnumerable<string> selectedItems)
		{
			InitializeComponent();

			Owner = owner;
			// A null title falls back to the default prompt.
			Title = title??"Please Select:";
			
			// Must follow InitializeComponent, which creates mCheckedListBox.
			mCheckedListBox.Setup(allItems, selectedItems);
		}
		
		#endregion

		#region Public Properties

		public int SelectedCount     => mCheckedListBox.SelectedCount;
		public bool HaveSelection    => mCheckedListBox.HaveSelection;

        public IReadOnlyList<string> SelectedItems => mCheckedListBox.SelectedItems;

        #endregion

        #region Event Handling

        private void OnOK(object sender, RoutedEventArgs e)
		{
			// Valid only while shown with ShowDialog; setting DialogResult otherwise throws.
			DialogResult = true;
			Close();
		}

		private void OnCancel(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
			Close();
		}

		#endregion
	}	
}
