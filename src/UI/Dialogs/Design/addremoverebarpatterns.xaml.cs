/*
 * A modal dialog for choosing which slab rebar sets a design search may use. The static Show
 * stores a width formatter, builds the dialog from the sets already chosen, and returns an
 * OptimizationSets of the checked rows only when OK is accepted. Grid rows are built from the
 * pattern database joined with the initial sets. Adding, removing and changing the unit style all
 * write their change first, then rebuild every row while keeping the current checked choices. Rows
 * must be built only after the static formatter has been set.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using IXRARIX.Core.Licensing;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.Design.Members.Concrete;
using IXRARIX.Design.Plates.Concrete;
using IXRARIX.Design.Plates.Concrete.Database;

namespace IXRARIX.UI.Dialogs.Design
{
	/// <summary>
	/// Interaction logic for AddRemoveRebarPatterns.xaml
	/// </summary>
	public partial class AddRemoveRebarPatterns
	{
        #region Public Static Interface

        public static OptimizationSets Show(IEnumerable<SlabRebarSet> selectedSets, Func<double, string> showValuePerUnitWidth)
        {
            // The formatter is set before construction because BuildPatterns hands it to every
            // row. Being static, it is replaced by the next Show call.
            _showPerUnitWidth = showValuePerUnitWidth;
            var dlg = new AddRemoveRebarPatterns(selectedSets);

            // Cancel or closing the window leaves ShowDialog not true, so only OK produces a
            // non-null result.
            return dlg.ShowDialog() != true ? null : new OptimizationSets(dlg.PatternsForDesign);
        }

        #endregion

        #region Construction

        private AddRemoveRebarPatterns(IEnumerable<SlabRebarSet> selectedSets)
        {
	        DataContext = this;
            Owner = Application.Current?.MainWindow;
            mInitialSets = selectedSets.ToList();

			// The get-only collection is created once. Later refreshes clear and refill this same
			// instance, so the grid's binding keeps pointing at it.
			RebarPatterns = new ObservableCollection<RebarSearchPattern>(BuildPatterns(mInitialSets));

			InitializeComponent();

            mUnitStyleCB.SelectedItem = Unit.UnitStyle;
            // Starting with no selection means the first Add opens the new-pattern dialog.
            mDataGrid.UnselectAll();
			InitialDatagridSort();
        }

		#endregion

		#region Public Properties

		public ObservableCollection<RebarSearchPattern>	RebarPatterns { get; }
		public List<string>								UnitStyles => Unit.UnitStyleNames.ToList();

		#endregion

        #region Private Properties

        private List<SlabRebarSet>                      PatternsForDesign   => RebarPatterns.Where(i => i.UseMe).Select(i => i.Set).ToList();
        private IReadOnlyList<SlabRebarSet>             SelectedPatterns    => mDataGrid.SelectedItems.OfType<RebarSearchPattern>().Select(i => i.Set).ToList();

        #endregion

        #region Event Handling

        private void AddPattern_Click(object sender, RoutedEventArgs e)
        {
            var selected = mDataGrid.SelectedItems.OfType<RebarSearchPattern>().ToList();

            // If every selected row is a non-database pattern, such as an initial set, the rows
            // are copied into the database. If nothing is selected, or any selected row already
            // exists there, a new pattern is asked for, starting from FourAtTwelve.
            if (selected.Any() && selected.All(i => !i.IsDatabase))
            {
                AddPatterns(selected);
                return;
            }

            var addMe = AddRebarPatternDialog.ShowDlg(this, SlabRebarSet.FourAtTwelve);
            // A null result means the dialog was cancelled.
            if (addMe == null)
                return;

            AddPattern(addMe);
        }

        private void RemovePattern_Click(object sender, RoutedEventArgs e)
        {
            // If no pattern is selected, then display a warning and do nothing
            if (!SelectedPatterns.Any())
            {
                ShowWarning("Please select at least one rebar pattern to remove from the design list.");
                return;
            }

            // Remove the selected patterns from the database
            foreach (var p in SelectedPatterns)
                SlabRebarPatterns.DB.RemovePattern(p);

            // Refresh the rebar patterns control
            RefreshRebarPatternCollection();
        }


        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            CheckBoxChanged(true);
            // Marking the event handled stops it bubbling further. The new state is applied to
            // every selected row, so ticking one box in a multi-row selection ticks them all.
            e.Handled = true;
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            CheckBoxChanged(false);
            e.Handled = true;
        }


        /// <summary>
        /// Matching is by Set, which is unique per row because BuildPatterns applies Distinct.
        /// </summary>
        private bool IsUsed(RebarSearchPattern p) => SelectedPatterns.Contains(p.Set);    


        #endregion

        #region Private Methods

        private void UnitStyleCB_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is ComboBox cb)
            {
                // Set the application-wide formatting units
                Unit.UnitStyle = (string)cb.SelectedItem;
                // A rebuild is needed because each row formats AreaDisplay only once, in its
                // constructor.
                RefreshRebarPatternCollection();
            }
        }
        

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            if (!PatternsForDesign.Any())
            {
                // The dialog stays open until at least one row is checked.
                ShowWarning("Please select at least one rebar pattern to use for the design search.");
                return;
            }

            DialogResult = true;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private IEnumerable<RebarSearchPattern> BuildPatterns(IReadOnlyList<SlabRebarSet> inUse)
        {
            // Distinct relies on SlabRebarSet equality. For example, a database holding A and B
            // with initial sets B and C gives three rows: A unchecked and in the database, B
            // checked and in the database, and C checked and not in the database.
            return SlabRebarPatterns.DB.Patterns
                .Concat(mInitialSets)
                .Distinct()
                .Select(p => new RebarSearchPattern(p, inUse.Contains(p), SlabRebarPatterns.DB.PatternExists(p), _showPerUnitWidth));
        }

        /// <summary>
        /// The initial sort will be the initial plate bar so it should be at the top of the list
        /// </summary>
        private void InitialDatagridSort()
        {
	        var view = System.Windows.Data.CollectionViewSource.GetDefaultView(mDataGrid.ItemsSource);
	        if (view != null && view.CanSort)
	        {
		        view.SortDescriptions.Clear();								// Start out by clearing the sorts
		        // Sorting uses the raw numbers, not the display strings. Checked rows come first,
		        // then smaller diameter, wider spacing and larger area.
		        view.SortDescriptions.Add(new SortDescription(nameof(RebarSearchPattern.UseMe  ), ListSortDirection.Descending));
		        view.SortDescriptions.Add(new SortDescription(nameof(RebarSearchPattern.Diameter), ListSortDirection.Ascending));
		        view.SortDescriptions.Add(new SortDescription(nameof(RebarSearchPattern.Spacing ), ListSortDirection.Descending));
		        view.SortDescriptions.Add(new SortDescription(nameof(RebarSearchPattern.Area    ), ListSortDirection.Descending));
	        }
        }

		private void RefreshRebarPatternCollection()
		{
			// Remember the items before clearing
			var samples = BuildPatterns(PatternsForDesign);

			// The checked list was passed to BuildPatterns as a finished list before Clear, so
			// those choices survive. The query itself runs lazily in the loop below.
			RebarPatterns.Clear();
			foreach (var sample in samples)
			    RebarPatterns.Add(sample);
		}

		private void CheckBoxChanged(bool useMe)
		{
			foreach (var p in RebarPatterns.Where(IsUsed))
				p.UseMe = useMe;
		}

        private static void ShowWarning(string message)
        {
            MessageBoxLink.ShowWarning(message, Product.Information.Name);
        }

        private void AddPatterns(IEnumerable<RebarSearchPattern> add)
        {
            foreach (var p in add)
            {
                // Adding stops at the first failure, and patterns added before it stay in the
                // database.
                if (!AddPattern(p.Set))
                    return;
            }
        }

        private bool    AddPattern(SlabRebarSet add)
        {
            // A null message means the add succeeded. Otherwise the database is unchanged and the
            // message is shown.
            var errorMsg = SlabRebarPatterns.DB.AddPattern(add);    // Add the pattern to the database.

            // If there is an error, the string will have a value and the add was not done
            if (errorMsg != null)
            {
                ShowWarning(errorMsg);
                return false;
            }

            RefreshRebarPatternCollection();
            return true;
        }
        #endregion

        #region Private Data

        private static Func<double, string>         _showPerUnitWidth;
        private readonly List<SlabRebarSet>         mInitialSets;

        #endregion
	}
}
