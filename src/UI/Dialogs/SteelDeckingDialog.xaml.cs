/*
 * Shows a modal window where the user picks a steel deck from a `SteelDeckTable`. The private
 * constructor leaves `ShowDlg` as the only entry point, and it returns the selected deck on OK or
 * null otherwise. Changing the unit style rebuilds the table's columns, while the precision button
 * only re-reads cell values. The window fades in and stays disabled until the fade completes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media.Animation;

using IXRARIX.Core.Units;
using IXRARIX.Data.Shapes.Database;
using IXRARIX.UI.Utilities;

namespace IXRARIX.UI.Dialogs
{
    public partial class SteelDeckingDialog : Window, INotifyPropertyChanged
    {
        // --------------------------------------------------- Private methods -------------------------------------------------

        public static SteelDeck ShowDlg()
        {
            var dlg = new SteelDeckingDialog();

            // `ShowDialog` returns a nullable bool, so `is true` treats both false and null as a
            // cancel.
            return dlg.ShowDialog() is true ? dlg.GetResult() : null;
        }

        private SteelDeckingDialog()
        {
            DataContext = this;

            // Falls back to no owner when there is no current application.
            Owner = Application.Current?.MainWindow;

            InitializeComponent();

            SteelDeckTable = new SteelDeckTable();

            // Set after the table exists, so a selection-change handler run by this assignment
            // finds a table to refresh.
            mUnitComboBox.SelectedItem = Unit.UnitStyle;

            FadeInWindow();
        }

        private void FadeInWindow()
        {
            // Input stays blocked until the half-second fade ends, so clicks cannot land on a
            // partly visible window.
            IsEnabled = false;
            Loaded += (o, e) =>
            {
                var da = new DoubleAnimation(0, 1, TimeSpan.FromSeconds(0.5));
                da.Completed += (s, a) => { IsEnabled = true; };
                (Content as UIElement).BeginAnimation(OpacityProperty, da);
            };
        }

        private SteelDeck GetResult()
        {
            // Null when either the table or its selection is missing, which `OnOkClick` uses to
            // refuse OK.
            return SteelDeckTable?.Selected?.SteelDeck;
        }

        // --------------------------------------------------- Public properties ------------------------------------------------

        public SteelDeckTable SteelDeckTable { get; private set; }

        public List<string> UnitStyles => Unit.UnitStyleNames.ToList();

        public string PrecisionToolTip => IXRARIX.Core.Units.Support.DisplayPrecision.PrecisionTooltip;

        // --------------------------------------------------- UI Events -------------------------------------------------

        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            // Returns without setting `DialogResult`, so the window stays open.
            if (GetResult() is null)
            {
                MessageBox.Show("Please select a steel deck profile, or Cancel to exit.", Title, 
                                    MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }


            // Setting `DialogResult` closes the modal window and makes `ShowDialog` return true.
            DialogResult = true;
        }

        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void UnitStyleChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (sender is System.Windows.Controls.ComboBox comboBox)
            {
                Unit.UnitStyle = (string)comboBox.SelectedItem;

                // Columns are rebuilt because unit labels are read when columns are created.
                SteelDeckTable?.RefreshTable();
                OnPropertyChanged(nameof(SteelDeckTable));
            }
        }

        private void AdjustPrecisionClick(object sender, RoutedEventArgs e)
        {
            // A decimal change affects only the formatted values, so refreshing the items is
            // enough and the columns are kept.
            UIUtilities.IncrementDecimals();
            SteelDeckTable?.Items.Refresh();
        }

        // --------------------------------------------------- INPC ------------------------------------------------

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
