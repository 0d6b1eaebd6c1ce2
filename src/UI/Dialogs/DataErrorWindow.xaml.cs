/*
 * Shows a BaseDataError in a modal window bound to the error itself, with an expander that reveals
 * a details panel and a link that opens the error's location in Explorer. SetUI installs
 * ShowErrorMessage as BaseDataError's static display hook, so errors reported through that hook
 * open this window modally.
 */
using IXRARIX.Core.Utility;
using System.Windows;
using System.Windows.Navigation;

namespace IXRARIX.UI.Dialogs
{
    /// <summary>
    /// Interaction logic for DataErrorWindow.xaml
    /// </summary>
    public partial class DataErrorWindow : Window
    {
        private BaseDataError mError;

        public DataErrorWindow(BaseDataError error)
        {
            Debugging.AssertObject(error, "error sent to DataErrorWindow");

            InitializeComponent();

            // Binding to the error lets the XAML read its properties directly, while mError keeps
            // a typed reference for OnBrowse.
            DataContext = error;
            mError = error;

            // Error Windows Should Be In Center
            // This Window May Be Used From Non WPF Source
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }

        private void expander1_Expanded(object sender, RoutedEventArgs e)
        {
            stacker.Visibility = Visibility.Visible;
            expander1.Header = "Hide Details";
        }

        private void expander1_Collapsed(object sender, RoutedEventArgs e)
        {
            stacker.Visibility = Visibility.Collapsed;
            expander1.Header = "Show Details";
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void OnBrowse(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                // Nothing is launched unless CanBrowse is true, and the path is wrapped in quotes
                // so a location containing spaces reaches explorer.exe as one argument.
                if (mError.CanBrowse)
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                        {FileName = "explorer.exe", Arguments = "\"" + mError.BrowseToLocation.FullName + "\""});
            }
            catch
            {
            }
        }

        public static void SetUI()
        {
            BaseDataError.ShowErrorMessage = ShowErrorMessage;
        }

        private static void ShowErrorMessage(BaseDataError error)
        {
            DataErrorWindow window = new DataErrorWindow(error);
            window.ShowDialog();
        }
    }
}
