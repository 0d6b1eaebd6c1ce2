using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using static IXRARIX.ConcreteBending.Management.CB;

namespace IXRARIX.ConcreteBending.Controls
{
    /// <summary>
    /// Shown in place of the dock site while no project is open: new, open, open example, and the
    /// recent projects, each opened by double click or Enter.
    /// </summary>
    public partial class StartupScreen : UserControl
    {
        public StartupScreen()
        {
            InitializeComponent();
        }

        public void UpdateRecentFileList()
        {
            mRecentFiles.ItemsSource = Controller.RecentFiles?.GetRecentFiles();
        }

        /// <summary>
        /// New on the startup screen creates the project at once; the New command returns to this
        /// screen while it is turned on.
        /// </summary>
        private void OnNewProject(object sender, RoutedEventArgs e)
        {
            Controller.NewProject();
        }

        private void OnOpenRecent(object sender, MouseButtonEventArgs e)
        {
            OpenSelected();
        }

        private void OnRecentKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
                OpenSelected();
        }

        private void OpenSelected()
        {
            if (mRecentFiles.SelectedItem is string path)
                CBCommands.OpenRecent.Execute(path, this);
        }
    }
}
