using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using IXRARIX.Core.Utility;

namespace IXRARIX.UI.Controls
{
	/// <summary>
	/// Used to display a list of check boxes for a multi-select of the members on a design and returned selected members
	/// </summary>
	public partial class CheckedListBox
	{
		#region Construction
		public CheckedListBox()
		{
			InitializeComponent();

			// The ListBox binds to AllItems on this control.
			DataContext = this;

			AllItems = new ObservableCollection<CheckedListItem>();
		}
		
		/// <summary>
		/// Add all of the the list item that should be displayed and which ones are checked when displayed.
		/// </summary>
		/// <param name="allItems">The list of items to be displayed</param>
		/// <param name="selectedItems">The list of items that are checked (if not in the <paramref name="allItems"/> list they are not displayed)</param>
		public void Setup(IEnumerable<string> allItems, IEnumerable<string> selectedItems)
		{
			// Both sequences must be non-null.
			Debugging.AssertObject(allItems		, nameof(allItems));
			Debugging.AssertObject(selectedItems, nameof(selectedItems));

			// Items are appended, so a second Setup call duplicates rows. Duplicate texts give
			// duplicate rows.
			foreach (var item in allItems)
			{
				// Ordinal string match. Selected texts absent from allItems are dropped.
				var isSelected	= selectedItems.Contains(item);
				AllItems.Add(new CheckedListItem(item, isSelected));
			}
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Recounted on every read.
		/// </summary>
		public int SelectedCount => AllItems.Count(x => x.IsChecked);
		public bool HaveSelection => SelectedCount > 0;

		/// <summary>
		/// A new list in display order on each read.
		/// </summary>
		public IReadOnlyList<string> SelectedItems => AllItems.Where(x => x.IsChecked).Select(x => x.Text).ToList();

		public ObservableCollection<CheckedListItem> AllItems
		{
			get => mAllItems;
			set => mAllItems = value;
		}

        private ObservableCollection<CheckedListItem> mAllItems;

        #endregion
    }
}
