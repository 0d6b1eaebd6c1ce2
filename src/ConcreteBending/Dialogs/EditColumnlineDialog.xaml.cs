/*
 * Lets the user edit a column line in a property inspector: the line is wrapped in a UIGridline,
 * shown by a SingleInspector once the window loads, checked by IsValid on OK, and read back
 * through Data.
 */
using IXRARIX.ConcreteBending.Data;
using IXRARIX.ConcreteBending.Management.ViewModels.Model;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Management;
using IXRARIX.Data.UI;
using IXRARIX.UI.Inspector;
using System.Windows;
using Change = IXRARIX.ConcreteBending.Data.Change;

namespace IXRARIX.ConcreteBending.Dialogs
{
    /// <summary>
    /// Interaction logic for EditColumnlineDialog.xaml
    /// </summary>
    public partial class EditColumnlineDialog : Window
    {
        ColumnLineXY mGridline;
        UIGridline mUI;

        public EditColumnlineDialog(Window owner, ColumnLineXY gridline)
        {
            Debugging.AssertObject(gridline, "Null gridline");

            DataContext = this;
            Owner = owner;
            mGridline = gridline;
            mUI = new UIGridline(mGridline);

            InitializeComponent();
        }

        /// <summary>
        /// Get the wrapped gridline.
        /// </summary>
        public ColumnLineXY Data
        {
            // Returns the UIGridline's ModifiedGridline rather than mGridline, so callers read the
            // edited line here after the dialog returns true.
            get{ return mUI.ModifiedGridline; }
        }

        void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Attached in OnLoaded, after InitializeComponent has created mInspector.
            mInspector.Inspector = new SingleInspector(mUI);
        }

        void OnOK(object sender, RoutedEventArgs e)
        {
            // A null result means the edit is accepted; any other string is shown as a warning and
            // the dialog stays open.
            string err = mUI.IsValid();
            if(err != null)
            {
                MessageBox.Show(err, Controller<Project, Change>.ProductName, MessageBoxButton.OK,MessageBoxImage.Warning);
                return;
            }
            DialogResult = true;
            Close();
        }

        void OnCancel(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
