/*
 * Material picker window: a tree filtered by a caller-supplied predicate decides which category's
 * materials fill a MaterialTable, and that table is rebuilt on every category change. A search box
 * of two or more characters hides the table and shows a flat list of matches instead. The
 * mInSearch flag tells GetResult which of the two views to read, so the OK button, a double-click
 * and the static Show wrapper all return whatever is selected in the view that is showing.
 * Context-menu actions for cloning, editing and deleting go through CustomMaterialDialog, then
 * call Refresh to rebuild the tree and reselect a material. Property change notifications tell
 * bindings when the table or header has been replaced.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Collections.Generic;
using System.ComponentModel;

using IXRARIX.Core.Utility;
using IXRARIX.Core.Units;
using IXRARIX.Core.Units.Support;

using IXRARIX.Data.Materials;

using IXRARIX.UI.Utilities;

namespace IXRARIX.UI.Dialogs.Materials
{
   /// <summary>
   /// Material selection dialog that shows a material tree with category searches and filtering
   /// plus a search box at the top. Custom materials can be created, deleted, and edited.The dialog
   /// allows for the ultimate in flexibility.
   /// </summary>
   public partial class MaterialDialog : Window, INotifyPropertyChanged
   {
      // PROPERTIES

      /// <summary>
      /// Shows the dialog and returns either nothing or the selected <c>Material</c>; in showing the
      /// dialog the user will be able to select all the available <c>Universal Materials</c> however
      /// if <c>putMaterialInTree</c> is provided then only the <c>Material</c>'s identified by the
      /// function will be available to the user.
      /// </summary>
      /// <param name="initial">The <c>Material</c> to select by default at dialog startup.</param>
      /// <returns>The selected <c>Material</c> or nothing if no <c>Material</c> was selected.</returns>
      public static Material Show(Material initial) => Show(initial, m => true);
      /// <summary>
      /// The predicate narrows the tree to one kind of material; ShowSteel, for example, keeps only
      /// materials that are Steel instances.
      /// </summary>
      public static Material ShowConcrete(Material initial) => Show(initial, m => m is Concrete);
      public static Material ShowSteel(Material initial) => Show(initial, m => m is Steel);
      /// <summary>
      /// Any exception while building or showing the dialog is reported in a message box and
      /// returns null, just like a cancel.
      /// </summary>
      public static Material Show(Material initial, Func<Material, bool> putMaterialInTree)
      {
         try
         {
            MaterialDialog dialog = new MaterialDialog(initial, putMaterialInTree);
            return dialog.ShowDialog() == true ? dialog.GetResult() : null;
         }
         catch (Exception e)
         {
            // ERROR: do not translate - generic
            MessageBox.Show("Material Dialog Failed: " + e.Message);
         }
         return null;
      }

      /// <summary>
      /// Stays null until a category holding at least one material is selected, and is replaced
      /// rather than updated on each change, which is why callers use ?. on it.
      /// </summary>
      public MaterialTable MaterialTable { get; private set; } = null;
      /// <summary>
      /// Builds the header from the class name of the first material and the category name; a
      /// category "X" whose first item is a Steel gives "Steel: X".
      /// </summary>
      public string GroupBoxHeader => mMaterialTree.SelectedCategory is UICategory<UIMaterial> cat && cat.Items.Any()
                                      ? $"{cat.Items.First().Material.GetType().Name}: {cat.Name}"
                                      : "Select a category...";
      public string PrecisionToolTip => DisplayPrecision.PrecisionTooltip;
      public List<string> UnitStyles => Unit.UnitStyleNames.ToList();

      // CODE ... 

      private MaterialDialog(Material initial, Func<Material, bool> putMaterialInTree)
      {
         DataContext = this;
         Owner = Application.Current?.MainWindow?.Owner ?? Application.Current?.MainWindow;
         InitializeComponent();
         mMaterialTree.FilterTree(putMaterialInTree);
         mMaterialTree.SetChangeDelegate(OnCategoryChanged);
         mMaterialTree.SetSelectedMaterial(initial);
         // MaterialTable is still null unless the tree's selection has already built one through
         // the change delegate, so this line may do nothing.
         MaterialTable?.SetSelectedMaterial(initial);
         // Shows the global unit style; UnitStyleChanged writes any new choice back to that same
         // global.
         mUnitComboBox.SelectedItem = Unit.UnitStyle;
         mInSearch = false;
         FadeInWindow();
      }

      /// <summary>
      /// The window stays disabled until a half-second opacity fade from 0 to 1, started on Loaded,
      /// completes, so input during the fade is ignored.
      /// </summary>
      private void FadeInWindow()
      {
         IsEnabled = false;
         Loaded += (o, e) =>
         {
            DoubleAnimation fadingIn = new DoubleAnimation(0, 1, TimeSpan.FromSeconds(0.5));
            fadingIn.Completed += (s, a) => IsEnabled = true;
            (Content as UIElement).BeginAnimation(OpacityProperty, fadingIn);
         };
      }

      /// <summary>
      /// Reads the search list's selection while searching and the table's selected row otherwise;
      /// the result is null if the active view has no selection.
      /// </summary>
      private Material GetResult() => mInSearch ? mSearchResults.SelectedItem as Material : MaterialTable?.SelectedUIMaterial?.Material;

      /// <summary>
      /// Called by the tree when its category changes. A null or empty category leaves no table.
      /// Clearing the search afterwards makes the new table visible and resets mInSearch.
      /// </summary>
      private void OnCategoryChanged(UICategory<UIMaterial> selected)
      {
         MaterialTable = selected != null && selected.Items.Any()
                         ? CreateTable(selected.Items)
                         : null;
         OnPropertyChanged(nameof(MaterialTable));
         OnPropertyChanged(nameof(GroupBoxHeader));
         OnClearSearch(null, null);
      }

      /// <summary>
      /// Each new table is wired so a double-click accepts the selection, and it gets a context
      /// menu chosen from its materials.
      /// </summary>
      private MaterialTable CreateTable(IEnumerable<UIMaterial> materials)
      {
         MaterialTable mt = new MaterialTable(materials);
         mt.MouseDoubleClick += Mt_MouseDoubleClick;
         mt.ContextMenu = SetModifyMenu(materials);
         return mt;
      }

      private void Mt_MouseDoubleClick(object sender, MouseButtonEventArgs e)
      {
         // Only a double-click directly on a TextBlock acts as OK; double-clicks elsewhere in the
         // table are ignored.
         if (e.MouseDevice is MouseDevice md && md.DirectlyOver is System.Windows.Controls.TextBlock)
            OnOkClick(sender, e);
      }

      private ContextMenu SetModifyMenu(IEnumerable<UIMaterial> materials)
      {
         // Edit and delete are offered only when every material in the table is custom; a mixed or
         // built-in table allows cloning only.
         if (materials.All(m => m.Material.IsCustom))
         {
            MenuItem AddCustomMenuItem = new MenuItem { Header = "Clone as Custom Material" };
            AddCustomMenuItem.Click += OnAddMaterialClick;
            MenuItem EditCustomMenuItem = new MenuItem { Header = "Edit Material" };
            EditCustomMenuItem.Click += OnEditCustomClick;
            MenuItem DeleteCustomMenuItem = new MenuItem { Header = "Delete Material" };
            DeleteCustomMenuItem.Click += OnDeleteCustomClick;
            return new ContextMenu { Items = { AddCustomMenuItem, EditCustomMenuItem, DeleteCustomMenuItem } };
         }
         else
         {
            MenuItem AddCustomMenuItem = new MenuItem { Header = "Clone as Custom Material" };
            AddCustomMenuItem.Click += OnAddMaterialClick;
            return new ContextMenu { Items = { AddCustomMenuItem } };
         }
      }

      /// <summary>
      /// The dialog closes only when the active view has a selection; otherwise it shows a prompt
      /// and stays open.
      /// </summary>
      private void OnOkClick(object sender, RoutedEventArgs e)
      {
         if (GetResult() is null)
            MessageBox.Show("Please select a Material, or Cancel to exit.", Title, MessageBoxButton.OK, MessageBoxImage.Information);
         else
            DialogResult = true;
      }

      private void OnCancelClick(object sender, RoutedEventArgs e)
      {
         DialogResult = false;
      }

      private void UnitStyleChanged(object sender, SelectionChangedEventArgs e)
      {
         if (sender is ComboBox cb)
         {
            // Unit.UnitStyle is static, so this change reaches every reader of it beyond this
            // dialog.
            Unit.UnitStyle = (string)cb.SelectedItem;
            MaterialTable?.RefreshTable();
            OnPropertyChanged(nameof(MaterialTable));
         }
      }

      private void AdjustPrecisionClick(object sender, RoutedEventArgs e)
      {
         // Raises the shared display precision, then re-renders the rows so the new precision
         // shows.
         UIUtilities.IncrementDecimals();
         MaterialTable?.Items.Refresh();
      }

      /// <summary>
      /// Outside a menu item the seed is null, so CustomMaterialDialog starts from its program
      /// default.
      /// </summary>
      private void OnAddMaterialClick(object sender, RoutedEventArgs e)
      {
         // Get the selected UIMaterial when invoked from the context menu (nothing otherwise, so the default is used).
         UIMaterial selected = sender is MenuItem ? MaterialTable?.SelectedItem as UIMaterial : null;
         // Send UIMaterial's Material to Add routine, and get back it's value (which might be null indicating the operation was cancelled).
         Material cust = CustomMaterialDialog.Add(selected?.Material);
         if (cust == null) return; // cancelled
         // Rebuilds the tree and selects the new material.
         cust.Tee(Refresh);
      }

      private void OnEditCustomClick(object sender, RoutedEventArgs e)
      {
         // Does nothing unless a row is selected; a cancelled edit leaves the tree untouched.
         if (MaterialTable?.SelectedItem is UIMaterial ui)
         {
            Material editMe = CustomMaterialDialog.Edit(ui.Material);
            if (editMe == null) return; // cancelled
            editMe.Tee(mat => Refresh(mat));
         }
      }

      private void OnDeleteCustomClick(object sender, RoutedEventArgs e)
      {
         UIMaterial removeMe = MaterialTable?.SelectedItem as UIMaterial;
         // Remove returns false for a null material, so with no selection nothing is refreshed.
         bool deleted = CustomMaterialDialog.Remove(removeMe?.Material);
         if (deleted)
         {
            // Move selection to another material in this table
            UIMaterial next = MaterialTable.Materials.FirstOrDefault(m => m != removeMe);
            // Selects the first other material left in this table; if none remains, next is null
            // and nothing is selected.
            Refresh(next?.Material);
         }
      }

      /// <summary>
      /// Rebuilds the tree first so the selection refers to the current database contents.
      /// </summary>
      private void Refresh(Material selectMe)
      {
         mMaterialTree.RefreshTree();
         mMaterialTree.SetSelectedMaterial(selectMe);
         MaterialTable?.SetSelectedMaterial(selectMe);
      }

      private void OnClearSearch(object sender, RoutedEventArgs e)
      {
         mSearchResults.ItemsSource = null;
         mSearchBox.Text = null;
         mSearchResults.Visibility = Visibility.Collapsed;
         SetTableVis(Visibility.Visible);
         mInSearch = false;
      }

      /// <summary>
      /// Text is lowercased, and searching starts at two characters: "s" keeps the table, while
      /// "st" queries the database limited to the tree's current filter. Shorter or blank text
      /// brings the table back but keeps the old ItemsSource.
      /// </summary>
      private void OnSearchText(object sender, TextChangedEventArgs e)
      {
         if (sender == mSearchBox)
         {
            string text = mSearchBox.Text.ToLower();
            if (!string.IsNullOrWhiteSpace(text) && text.Length >= 2)
            {
               mSearchResults.ItemsSource = MaterialDatabase.DB.MaterialsFromSearchString(text, mMaterialTree.CurrentFilter);
               SetTableVis(Visibility.Collapsed);
               mSearchResults.Visibility = Visibility.Visible;
               mInSearch = true;
            }
            else
            {
               mInSearch = false;
               mSearchResults.Visibility = Visibility.Collapsed;
               SetTableVis(Visibility.Visible);
            }
         }
      }

      /// <summary>
      /// Does nothing when there is no table.
      /// </summary>
      private void SetTableVis(Visibility vis)
      {
         if (MaterialTable != null)
            MaterialTable.Visibility = vis;
      }

      /// <summary>
      /// Moves the tree and table to the chosen result, then clears the search; this resets
      /// mInSearch, so GetResult reads the table afterwards.
      /// </summary>
      private void OnSelectSearchMaterial(object sender, RoutedEventArgs e)
      {
         if (mSearchResults.SelectedItem is Material mat)
         {
            mMaterialTree.SetSelectedMaterial(mat);
            MaterialTable?.SetSelectedMaterial(mat);
         }
         OnClearSearch(null, null);
      }

      // PropertyChanged Support

      public event PropertyChangedEventHandler PropertyChanged;
      /// <summary>
      /// Raised for MaterialTable and GroupBoxHeader, which change without a setter of their own
      /// notifying bindings.
      /// </summary>
      private void OnPropertyChanged(string info)
      {
         PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
      }

      // MEMBERS

      private bool mInSearch;
   }
}
