/*
 * Dialog for editing the shared load combination equation sets, acting as its own binding source.
 * The add, copy and delete handlers change the static database, raise a change for CombinationSets
 * so the list re-reads it, then select the affected set through CurrentSet so the selection flags
 * update too. Save validates and writes custom data before closing. Cancel, window closing and a
 * declined validation prompt all go through HandleCancel, which reloads the database and closes
 * with a false result. ShowCombinationEditor opens the dialog modally and turns any exception into
 * a logged false result.
 */
using IXRARIX.UI.Utilities;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace IXRARIX.UI.Dialogs.Loads
{
    public partial class ComboEditor : Window, INotifyPropertyChanged
    {
        private Data.Load.BuildingCodeEquationSet mCurrentSet;
        // The shared combinations database that the handlers edit.
        private static Data.Load.BuildingCodes Combos => Data.Load.BuildingCodes.Combos;

        public ComboEditor()
        {
            WindowOwner.TrySetOwner(this);
            // Starts on the first set, or on null when the database has no sets.
            mCurrentSet = Combos.AllEquationSets.FirstOrDefault();
            // Set before InitializeComponent so bindings created by the XAML resolve against this
            // window.
            DataContext = this;
            InitializeComponent();
        }

        #region Events
        private void AddSet_Click(object sender, RoutedEventArgs e)
        {
            var newSet = Combos.AddEmptyEquationSet();
            OnPropertyChanged(nameof(CombinationSets));

            CurrentSet = newSet;
        }

        private void CopySet_Click(object sender, RoutedEventArgs e)
        {
            // The new set is built from the currently selected set and then becomes the selection.
            var newSet = Combos.AddFromTemplate(mCurrentSet);
            OnPropertyChanged(nameof(CombinationSets));

            CurrentSet = newSet;
        }

        private void DeleteSet_Click(object sender, RoutedEventArgs e)
        {
            // The snapshot is taken before deletion so the neighbour to select can be found by
            // position. For example, with sets A, B, C and B selected, index 1 becomes 0, and
            // after removal the list is A, C, so A is selected; deleting A at index 0 selects B.
            var setList = Combos.AllEquationSets.ToList();
            int index = setList.IndexOf(mCurrentSet);

            setList.Remove(mCurrentSet);
            index = index == 0 ? 0 : index - 1;

            Combos.DeleteEquationSet(mCurrentSet);
            OnPropertyChanged(nameof(CombinationSets));

            CurrentSet = setList.Count > 0 ? setList[index] : null;
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            var errors = Combos.IsValid();
            if (errors != null)
            {
                string message = "The following errors were found in the load combinations:\n\n";
                message += errors + "\n\n";
                message += "To return to the dialog and fix the errors click OK, to discard your changes click Cancel.";

                // A true result keeps the dialog open so the errors can be fixed; otherwise the
                // edits are discarded through HandleCancel.
                if (Core.Utility.MessageBoxLink.ShowErrorWithCancel(message, "Load Combination Editor"))
                    return;
                else
                {
                    HandleCancel();
                    return;
                }
            }

            // A null result means the write succeeded.
            var writeError = Combos.WriteCustomData();
            if (writeError == null)
            {
                // Setting DialogResult closes the window and raises Closing; unhooking first stops
                // OnClosing from running HandleCancel, which would reload the database after a
                // save.
                Closing -= OnClosing;
                DialogResult = true;
            }
            else
            {
                // A failed write still closes the dialog, but with a false result.
                Core.Utility.MessageBoxLink.ShowError(writeError, "Load Combination Editor");
                Closing -= OnClosing;
                DialogResult = false;
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            HandleCancel();
        }

        private void OnClosing(object sender, CancelEventArgs e)
        {
            HandleCancel();
        }

        private void HandleCancel()
        {
            // Reloads the combinations from storage, which the save prompt presents to the user as
            // discarding the changes.
            Data.Load.BuildingCodes.LoadDatabase();
            Closing -= OnClosing;
            DialogResult = false;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Builds a new list on each read, so a change notification hands bindings a fresh snapshot
        /// of the sets.
        /// </summary>
        public System.Collections.Generic.IEnumerable<Data.Load.BuildingCodeEquationSet> CombinationSets => Combos.AllEquationSets.ToList();
        public Data.Load.BuildingCodeEquationSet CurrentSet
        {
            get => mCurrentSet;
            set
            {
                mCurrentSet = value;
                OnPropertyChanged(nameof(CurrentSet));
                OnPropertyChanged(nameof(HaveSelectedSet));
                // Both flags derive from CurrentSet, so they are raised here because they have no
                // setters of their own.
                OnPropertyChanged(nameof(HaveCustomSetSelected));
            }
        }

        public bool HaveSelectedSet => CurrentSet != null;
        /// <summary>
        /// True only for a custom set, so bound controls can tell custom sets apart from the
        /// others.
        /// </summary>
        public bool HaveCustomSetSelected => CurrentSet != null && CurrentSet.IsCustom;
        #endregion

        public static bool ShowCombinationEditor()
        {
            var success = false;
            try
            {
                var dialog = new ComboEditor();
                // ShowDialog returns a nullable bool; only an explicit true counts as success.
                success = dialog.ShowDialog() == true;
            }
            catch (Exception ex)
            {
                string errorMessage = "Exception from CombinationEditor.";
                if (ex != null)
                    errorMessage += " " + ex.Message;
                Core.Utility.Log.Error(errorMessage);

                success = false;
            }
            return success;
        }

        #region Handle PropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string info)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
        }
        #endregion
    }
}
