/*
 * Code-behind for the unit-style editor window. ShowUnitsDialog copies the application's styles
 * from Unit into a UIStyleCollection and shows the window modally. Only on OK does it convert
 * every style back with ToStyle and pass the list, with the current style's name, to
 * Unit.ReplaceStyles; Cancel discards all edits. The list-box selection sets the current style,
 * which chooses one of two data grids and enables delete and rename only for custom styles. During
 * a rename, EditNameClick disables the controls and exposes a Renamer for binding, and
 * FinishNameChange applies its result and turns them back on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Immutable;
using System.ComponentModel;
using IXRARIX.Core.Units;
using IXRARIX.Core.Units.Support;
using IXRARIX.Core.Utility;
using IXRARIX.UI.Utilities;

namespace IXRARIX.UI.Dialogs
{
	/// <summary>
	/// Interaction logic for UnitsDialog.xaml
	/// </summary>
	public partial class UnitsDialog : Window, INotifyPropertyChanged
	{
		/// <summary>
		/// The same instance is the list box's DataContext, so changes made through it show up in
		/// the list.
		/// </summary>
		internal UIStyleCollection mStyles;

		public static void ShowUnitsDialog()
		{
            var uStyles = new UIStyleCollection(
				Unit.mAvailableUnitStyles,
				Unit.mUnitMap,
				Unit.UnitStyle);
			var dlog = new UnitsDialog(uStyles);
			var result = dlog.ShowDialog();
			if (result == true)
			{
				var unitStyles = new List<UnitStyle>();
				foreach (var st in uStyles)
				{
					// ToStyle throws IXRARIXException on a bad style, and then ReplaceStyles is
					// never reached, so the application keeps its old styles.
					unitStyles.Add(st.ToStyle(Unit.mUnitMap));
				}
                Unit.ReplaceStyles(unitStyles, uStyles.CurrentStyle.StyleName);
            }
		}

		/// <summary>
		/// Non-null only while a rename is in progress; each change is announced through
		/// PropertyChanged so bindings can react.
		/// </summary>
		private UnitStyleRenamer mRenamer;
		public UnitStyleRenamer Renamer
		{
			get { return mRenamer; }
			private set { mRenamer = value; }
		}

		#region Construction and Destruction

		internal UnitsDialog(UIStyleCollection styles)
		{
			Debugging.AssertObject(
				styles,
				"UIStyleCollection was null.");
			Debugging.AssertCondition(
				styles.Count > 0,
				"UIStyleCollection was empty.");

            // The window is its own DataContext so bindings to Renamer resolve, and
            // InitializeComponent must run before the named controls such as unitStyleListBox are
            // used.
            DataContext = this;
            WindowOwner.TrySetOwner(this);
            InitializeComponent();
			mStyles = styles;
            unitStyleListBox.DataContext = mStyles;
			SetListBoxItem();
        }

		#endregion

		#region Event Handling

		private void UnityStyleSelectionChange(
			object sender,
			SelectionChangedEventArgs e)
		{
			// When the selection is null, the first style in the collection's insertion order is
			// used, so CurrentStyle is never set to null here.
			var uStyle = (unitStyleListBox.SelectedItem as UIStyle) ??
				mStyles.FirstOrDefault();
			mStyles.SetCurrentStyle(uStyle);
			if (mStyles.CurrentStyle.IsCustomStyle)
			{
				UpdateDialogToCustomStyle();
			}
			else
			{
				UpdateDialogToIXRARIXStyle();
			}
		}

		private void AddStyleClick(
			object sender,
			RoutedEventArgs e)
		{
			Debugging.CheckCondition(unitStyleListBox.SelectedItem != null);
			var styleToAdd = unitStyleListBox.SelectedItem as UIStyle;
			if (styleToAdd != null)
			{
				// AddStyle makes the copy current, so SetListBoxItem selects it and the rename
				// flow then starts on the new style.
				mStyles.AddStyle(styleToAdd);
				SetListBoxItem();
				EditNameClick(
					sender,
					e);
			}
		}

        private void DeleteClick(
			object sender,
			RoutedEventArgs e)
		{
			Debugging.CheckCondition(unitStyleListBox.SelectedItem != null);
			var styleToDelete = unitStyleListBox.SelectedItem as UIStyle;
			if (styleToDelete != null)
			{
				mStyles.DeleteStyle(styleToDelete);
				// After a deletion, the first style in insertion order becomes selected, not the
				// neighbour of the deleted entry.
				unitStyleListBox.SelectedItem = mStyles.First();
			}
		}

		private void EditNameClick(
			object sender,
			RoutedEventArgs e)
		{
			SetDialogToDisabled();
			// The renamer gets every existing name, including the current one, as an immutable
			// snapshot taken at this moment.
			Renamer = new UnitStyleRenamer(
				mStyles.CurrentStyle.StyleName,
				mStyles.Select(s => s.StyleName).ToImmutableList());
			Renamer.Finished += FinishNameChange;
			OnPropertyChanged("Renamer");
		}

		void FinishNameChange(
			object sender,
			EventArgs e)
		{
			// A null FinalName leaves the style name unchanged; in both cases the renamer is
			// cleared and the controls are re-enabled.
			if (Renamer?.FinalName != null)
			{
				mStyles.RenameCurrentStyle(Renamer?.FinalName);
			}
			Renamer = null;
			OnPropertyChanged("Renamer");
			SetDialogToEnabled();
		}

		void OnOkayClick(
			object sender,
			RoutedEventArgs e)
		{
			DialogResult = true;
			Close();
		}

		void OnDialogCancelClick(
			object sender,
			RoutedEventArgs e)
		{
			DialogResult = false;
			Close();
		}

		#endregion

		#region Private Methods

		private void SetListBoxItem()
		{
			unitStyleListBox.SelectedItem = mStyles.CurrentStyle;
			unitStyleListBox.ScrollIntoView(mStyles.CurrentStyle);
		}

		private void UpdateDialogToIXRARIXStyle()
		{
			// StyleBuilders is a Skip(0) view, so the grid is given an enumerable rather than the
			// underlying List.
			ixrarixStyleDataGrid.ItemsSource = mStyles.CurrentStyle.StyleBuilders;
			ixrarixStyleDataGrid.Visibility = Visibility.Visible;
			customStyleDataGrid.Visibility = Visibility.Hidden;
			deleteStyleButton.IsEnabled = false;
			editNameButton.IsEnabled = false;
		}

		private void UpdateDialogToCustomStyle()
		{
			customStyleDataGrid.ItemsSource = mStyles.CurrentStyle.StyleBuilders;
			customStyleDataGrid.Visibility = Visibility.Visible;
			ixrarixStyleDataGrid.Visibility = Visibility.Hidden;
			deleteStyleButton.IsEnabled = true;
			editNameButton.IsEnabled = true;
		}

		private void SetDialogToDisabled()
		{
			unitStyleListBox.IsEnabled = false;
			addStyleButton.IsEnabled = false;
			deleteStyleButton.IsEnabled = false;
			editNameButton.IsEnabled = false;
			okButton.IsEnabled = false;
			// Disabling the custom grid stops unit choices from being edited while a name change
			// is pending.
			customStyleDataGrid.IsEnabled = false;
		}

		private void SetDialogToEnabled()
		{
			unitStyleListBox.IsEnabled = true;
			addStyleButton.IsEnabled = true;
			deleteStyleButton.IsEnabled = true;
			editNameButton.IsEnabled = true;
			okButton.IsEnabled = true;
			customStyleDataGrid.IsEnabled = true;
		}

		#endregion

		#region INotifyPropertyChanged Members

		public event PropertyChangedEventHandler PropertyChanged;

		private void OnPropertyChanged(
			string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		#endregion
	}
}
