/*
 * Shows a caller-supplied Inspector in a window owned by another window, with the window itself as
 * data context. OK and Cancel set DialogResult to true or false and close, so a ShowDialog caller
 * can read which button was used.
 */
using System.Windows;
using System.Windows.Controls;
using IXRARIX.UI.Inspector;

namespace IXRARIX.ConcreteBending.Dialogs
{
    /// <summary>
    /// Interaction logic for InspectorDialog.xaml
    /// </summary>
    public partial class InspectorDialog : Window
    {
        public InspectorDialog(Window owner, string title, Inspector inspector)
        {
            InitializeComponent();

            Owner = owner;
            DataContext = this;
            Title = title;

            mInspector.Inspector = inspector;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
