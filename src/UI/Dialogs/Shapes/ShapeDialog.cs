/*
 * Modal picker that lets the user choose one shape from the shape database, either by browsing a
 * category tree or by text search. The static Show overloads build the dialog with filters for
 * which databases and categories appear, run it modally and return the chosen shape, or null on
 * cancel or error. Choosing a category in the tree rebuilds a sorted ShapeList, and choosing a
 * shape in that list rebuilds ShapeProperties; each rebuild raises PropertyChanged so the bindings
 * refresh. mInSearch decides whether the result is read from the search list or from the shape
 * list.
 */
using System.Linq;
using System.Windows;
using IXRARIX.Data.Preferences;
using IXRARIX.Data.Shapes.Database;
using IXRARIX.Data.UI;
using IXRARIX.Core.Units;
using IXRARIX.Core.Units.Support;
using IXRARIX.Core.Utility;
using IXRARIX.UI.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace IXRARIX.UI.Dialogs.Shapes
{
    public partial class ShapeDialog : Window, INotifyPropertyChanged
    {
        private ShapeList mShapeList;
        private ShapeProperties mShapeProperties;

        /// <summary>
        /// Shows every database and every category, with initiallySelected preselected when the
        /// tree contains it.
        /// </summary>
        public static IXRARIX.Data.Shapes.Database.DB_Base Show(IXRARIX.Data.Shapes.Database.DB_Base initiallySelected)
        {
            return Show(initiallySelected, s => true);
        }

        public static IXRARIX.Data.Shapes.Database.DB_Base Show(IXRARIX.Data.Shapes.Database.DB_Base initial, Func<SubShapeDatabase, bool> putDatabaseInTree)
        {
            return Show(initial, putDatabaseInTree, s => true);
        }

        /// <summary>
        /// An exception from construction or from the modal loop is reported in a message box and
        /// yields null, so callers cannot tell a failure from a cancel.
        /// </summary>
        public static IXRARIX.Data.Shapes.Database.DB_Base Show(IXRARIX.Data.Shapes.Database.DB_Base initial, Func<SubShapeDatabase, bool> putDatabaseInTree, Func<ShapeCategory, bool> putCategoryInTree)
        {
            try
            {
                var sd = new ShapeDialog(initial, putDatabaseInTree, putCategoryInTree);
                var ret = sd.ShowDialog();
                // GetResult runs after the window has closed and reads the selection the user left
                // in the search list or the shape list.
                return ret == true ? sd.GetResult() : null;
            }
            catch (Exception e)
            {
                MessageBox.Show("Shape Dialog Failed: " + e.Message);
            }

            return null;
        }

        /// <summary>
        /// Keeps databases whose primary material is TMaterial and categories whose contained shape
        /// type equals one of shapeTypes; with no shapeTypes passed, Any is false for every
        /// category, so no category passes.
        /// </summary>
        public static IXRARIX.Data.Shapes.Database.DB_Base Show<TMaterial>(IXRARIX.Data.Shapes.Database.DB_Base initial, params Type[] shapeTypes)
        {
            return Show(initial, HasPrimaryMaterial<TMaterial>,
                category => shapeTypes.Any(t => HasShapeType<TMaterial>(category, t)));
        }

        internal static bool HasPrimaryMaterial<TMaterial>(SubShapeDatabase subDatabase)
        {
            // A null database or a null primary material gives false instead of throwing.
            return subDatabase?.PrimaryMaterial?.Equals(typeof(TMaterial)) ?? false;
        }

        internal static bool HasShapeType<TMaterial>(ShapeCategory category, Type t)
        {
            return category?.ContainedShapeType?.Equals(t) ?? false;
        }

        public ShapeList ShapeList
        {
            get { return mShapeList; }
            private set
            {
                mShapeList = value;
            }
        }

        public ShapeProperties ShapeProperties
        {
            get { return mShapeProperties; }
            private set { mShapeProperties = value; }
        }

        public List<string> UnitStyles { get { return Unit.UnitStyleNames.ToList(); } }

        public string ShapeListGBHeader
        {
            get
            {
                // The prompt is shown when no category is selected or the selected one has no
                // items, such as a database-level node.
                bool haveSelection = mShapeTree.SelectedCategory?.HasItems == true;
                
                if (!haveSelection)
                {
                    return "Select a category...";
                }

                return mShapeTree.SelectedDatabase;
            }
        }

        private ShapeDialog(IXRARIX.Data.Shapes.Database.DB_Base initial, Func<SubShapeDatabase, bool> putDatabaseInTree, Func<ShapeCategory, bool> putShapeCategoryInTree)
        {
            DataContext = this;
            // Parents the dialog to the main window's owner when it has one, otherwise to the main
            // window itself.
            Owner = Application.Current?.MainWindow?.Owner ?? Application.Current?.MainWindow;
            // SortStyles and DataContext are set before InitializeComponent so the bindings
            // created there find them.
            SortStyles = new System.Collections.ObjectModel.ObservableCollection<string>(UIEnums.ShapeDialogSortDisplay);
            InitializeComponent();
            mShapeSortType.SelectedItem = UserPreferences.ShapeDialogSorting.CurrentText;
            mShapeTree.FilterTree(putDatabaseInTree, putShapeCategoryInTree);
            // Registered before SetSelectedShape, which ends by calling the tree's
            // category-changed delegate and so builds ShapeList.
            mShapeTree.SetChangeDelegate(OnCategoryChanged);
            mShapeTree.SetSelectedShape(initial);
            // Runs after the tree has built ShapeList, so initial is also selected in the list
            // when the chosen category contains it.
            ShapeList?.SetSelectedShape(initial);
            mUnitComboBox.SelectedItem = Unit.UnitStyle;
            mInSearch = false;
            FadeInWindow();
        }

        private void FadeInWindow()
        {
            // Input stays disabled until the half-second fade finishes, so nothing can be clicked
            // while the window is still fading in.
            IsEnabled = false;
            Loaded += (o, e) =>
            {
                DoubleAnimation fadeInAnimation = new DoubleAnimation(0, 1, TimeSpan.FromSeconds(.5));
                fadeInAnimation.Completed += (s, a) => IsEnabled = true;
                (Content as UIElement).BeginAnimation(OpacityProperty, fadeInAnimation);
            };
        }

        private IXRARIX.Data.Shapes.Database.DB_Base GetResult()
        {
            // mInSearch is true only while the search box holds at least two non-whitespace-only
            // characters; then the result is read from the search list.
            if (!mInSearch)
            {
                return ShapeList?.SelectedShape;
            }

            return mSearchResults.SelectedItem as IXRARIX.Data.Shapes.Database.DB_Base;
        }

        private void OnCategoryChanged(UICategory<IXRARIX.Data.Shapes.Database.DB_Base> selected)
        {
            // Old properties are dropped first so a stale shape is never shown while the new list
            // is built.
            ShapeProperties = null;

            // A null or empty category leaves ShapeList null, and the list group box then has
            // nothing to show.
            ShapeList = selected != null && selected.Items.Any() ? CreateList(Sort(selected.Items)) : null;
            ShapeList?.SetChangeDelegate(OnShapeChanged);

            if (ShapeList?.SelectedShape != null)
            {
                OnShapeChanged(ShapeList.SelectedShape);
            }

            OnPropertyChanged(nameof(ShapeList));
            OnPropertyChanged(nameof(ShapeListGBHeader));
            OnPropertyChanged(nameof(ShapeProperties));
            // Any change of category ends search mode and clears the search box.
            OnClearSearch(null, null);
        }

        private void OnShapeChanged(IXRARIX.Data.Shapes.Database.DB_Base selected)
        {
            ShapeProperties = ShapeList?.SelectedShape != null ? new ShapeProperties(selected) : null;
            OnPropertyChanged(nameof(ShapeProperties));
        }

        private ShapeList CreateList(IReadOnlyList<IXRARIX.Data.Shapes.Database.DB_Base> shapes)
        {
            var l = new ShapeList(shapes);
            l.MouseDoubleClick += Sl_MouseDoubleClick;
            return l;
        }

        void Sl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Only a double-click whose pointer is directly over a TextBlock counts as OK, so
            // double-clicks on empty space or a scrollbar do nothing.
            if (e.MouseDevice != null && e.MouseDevice.DirectlyOver is TextBlock)
                OnOkClick(sender, e);
        }

        public System.Collections.ObjectModel.ObservableCollection<string> SortStyles { get; }

        private void mShapeSortType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Rebuilding the list through OnCategoryChanged replaces the current selection, so the
            // shape chosen before the re-sort is stored here and selected again afterwards.
            var currentShape = ShapeList?.SelectedShape;
            OnCategoryChanged(mShapeTree.SelectedCategory);

            if (currentShape != null)
            {
                ShapeList.SetSelectedShape(currentShape);
            }
        }

        private IReadOnlyList<IXRARIX.Data.Shapes.Database.DB_Base> Sort(IEnumerable<IXRARIX.Data.Shapes.Database.DB_Base> selectedItems)
        {
            // The sort option is matched by its display text against the combo box item; unmatched
            // text yields the default value, which falls to database order.
            var t = UIEnums.ShapeDialogSortOptions.FirstOrDefault(i => String.Equals(i.DisplayName(), mShapeSortType.SelectedItem as string));
            switch (t)
            {
                case ShapeDialogSortType.DatabaseOrderReversed:
                    return selectedItems.Reverse().Execute();
                case ShapeDialogSortType.AreaAscending:
                    return mShapeTree.SelectedCategory.Items.OrderBy(i => i.Area).Execute();
                case ShapeDialogSortType.AreaDescending:
                    return mShapeTree.SelectedCategory.Items.OrderByDescending(i => i.Area).Execute();
                case ShapeDialogSortType.DatabaseOrder:
                default:
                    return selectedItems.Execute();
            }
        }

        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the window and makes ShowDialog return true; it is
            // refused when nothing is selected.
            if (GetResult() == null)
            {
                MessageBox.Show("Please select a Shape, or Cancel to exit.", Title, MessageBoxButton.OK,
                    MessageBoxImage.Asterisk);
                return;
            }

            DialogResult = true;
        }

        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void UnitStyleChanged(object sender, SelectionChangedEventArgs e)
        {
            var cb = sender as ComboBox;
            if (cb != null)
            {
                // Unit.UnitStyle is static state read elsewhere, so this changes how units are
                // displayed beyond this dialog; Refresh redraws the current property values in the
                // new style.
                Unit.UnitStyle = (string)cb.SelectedItem;
                
                ShapeProperties?.Refresh();
            }
        }

        public string PrecisionToolTip { get { return DisplayPrecision.PrecisionTooltip; } }

        private void AdjustPrecisionClick(object sender, RoutedEventArgs e)
        {
            // The change goes through UIUtilities and is not kept in this dialog; Refresh redraws
            // the current values with the new number of decimals.
            UIUtilities.IncrementDecimals();
            ShapeProperties?.Refresh();
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo("https://www.vendor.example/sb"));
        }

        private void OnClearSearch(object sender, RoutedEventArgs e)
        {
            mSearchResults.ItemsSource = null;
            mSearchBox.Text = null;
            mSearchResults.Visibility = Visibility.Collapsed;
            SetShapeListVis(Visibility.Visible);
            mInSearch = false;
        }

        private void OnSearchText(object sender, TextChangedEventArgs e)
        {
            if (sender != mSearchBox) return;
            
            string s = mSearchBox.Text;
            // Example: "a" or two spaces keep the tree view visible, while "ab" runs the search
            // and hides the property, shape list and sort boxes.
            if (!string.IsNullOrWhiteSpace(s) && s.Length >= 2)
            {
                mSearchResults.ItemsSource = ShapeDatabase.DB.ShapesFromSearchString(s);
                SetShapeListVis(Visibility.Collapsed);
                mSearchResults.Visibility = Visibility.Visible;
                mInSearch = true;
            }
            else
            {
                mSearchResults.Visibility = Visibility.Collapsed;
                SetShapeListVis(Visibility.Visible);
                mInSearch = false;
            }
        }

        private void SetShapeListVis(Visibility vis)
        {
            // The property, shape list and sort group boxes are shown and hidden together, so that
            // the tree view and the search results never appear at the same time.
            mPropertyGroupBox.Visibility = vis;
            mShapeGroupBox.Visibility = vis;
            mSortGroupBox.Visibility = vis;
        }

        private void OnSelectSearchShape(object sender, RoutedEventArgs e)
        {
            var shape = mSearchResults.SelectedItem as IXRARIX.Data.Shapes.Database.DB_Base;

            if (shape != null)
            {
                // The tree reports the new category, which rebuilds ShapeList; the list is then
                // pointed at the same shape, and leaving search afterwards makes GetResult read
                // from the list.
                mShapeTree.SetSelectedShape(shape);
                ShapeList?.SetSelectedShape(shape);
            }
            
            OnClearSearch(null, null);
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private bool mInSearch;

        private void OnPropertyChanged(string info)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
        }
    }
}
