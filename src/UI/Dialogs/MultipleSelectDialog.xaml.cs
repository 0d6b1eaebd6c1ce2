/*
 * Offers a list for picking several strings. Entries from preSelectedList that also appear in
 * fullList start out selected. OK replaces the stored list with the current selection. A cancelled
 * dialog leaves the copy of the preselected list as the result.
 */
namespace IXRARIX.UI.Dialogs
{
	using IXRARIX.Core.Utility;

	using System.Collections.Generic;
	using System.Linq;
	using System.Windows;

	/// <summary>
	/// Interaction logic for MultipleSelectDialog.xaml
	/// </summary>
	public partial class MultipleSelectDialog
	{
		private System.Collections.Generic.List<string> mSelectedItems;

		public MultipleSelectDialog(Window parent, string title, IReadOnlyList<string> fullList,
			IReadOnlyList<string> preSelectedList)
		{
			Debugging.AssertString(title, "title");
			Debugging.AssertObject(fullList, "full list");
			Debugging.AssertObject(preSelectedList, "pre Selected List");
			InitializeComponent();
			Owner = parent;
			// The copy leaves the caller's list untouched. Until OK, it holds every preselected
			// entry, including ones absent from fullList.
			mSelectedItems = new System.Collections.Generic.List<string>(preSelectedList);
			foreach (var item in fullList)
			{
				mList.Items.Add(item);
			}
			foreach (var item in mSelectedItems)
			{
				// With preselected "A","Z" and full list "A","B", only A is highlighted, yet after
				// Cancel SelectedItems still holds A and Z.
				if (mList.Items.Contains(item))
				{
					mList.SelectedItems.Add(item);
				}
			}

			Title = title;
			mList.Focus();
		}

		private void OnCancel(object sender, RoutedEventArgs e)
		{
			this.DialogResult = false;
		}

		private void OnOK(object sender, RoutedEventArgs e)
		{
			// The list is rebuilt from the selection, and null or empty entries are skipped.
			mSelectedItems.Clear();
			foreach (var item in mList.SelectedItems)
			{
				var str = item as string;
				if (string.IsNullOrEmpty(str))
				{
					continue;
				}
				mSelectedItems.Add(str);
			}
			// Setting DialogResult on a modal window also closes it.
			this.DialogResult = true;
		}

		public int SelectedCount => mSelectedItems.Count;

		public bool HaveSelection => mSelectedItems.Any();

		public IReadOnlyList<string> SelectedItems => mSelectedItems;
	}
}
