/*
 * Shows background pipeline progress and the mouse position, binding to itself and to a progress
 * view model. The view model and components are created only on load, so progress calls made
 * before then do nothing. Later project changes point progress at the open project's task. Window
 * changes re-raise the mouse position so that its visibility follows the active view.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using IXRARIX.ConcreteBending.Data;
using IXRARIX.ConcreteBending.Management;
using IXRARIX.UI.Graphics;
using IXRARIX.Data.Management;
using Change = IXRARIX.ConcreteBending.Data.Change;

namespace IXRARIX.ConcreteBending.Controls
{
    public partial class StatusBar : INotifyPropertyChanged
    {
        private ProgressVM mModel;
        private string mMouseLocation;

        public StatusBar()
        {
            mModel = null;
            mMouseLocation = null;
            Loaded += OnLoaded;
        }

        public void OnChange(Change change)
        {
            // Undo, redo, New, Open and a preferences change all come as a project change; the
            // project may be a new one with its own pipeline progress.
            if (change.Type == ChangeType.Project) { SetProgress(); }
            else if (change.Type == ChangeType.Window) { OnPropertyChanged(nameof(MouseLocation)); }
        }

        public void SetMouseLocation(string position)
        {
            mMouseLocation = position;
            OnPropertyChanged(nameof(MouseLocation));
        }

        /// <summary>
        /// Hides the stored position outside the model, results and design views without discarding
        /// it, so it reappears when one of those views is active again.
        /// </summary>
        public string MouseLocation => BaseGraphics.ActiveViewType == GraphicMode.Model || BaseGraphics.ActiveViewType == GraphicMode.Results ||
                                       BaseGraphics.ActiveViewType == GraphicMode.Design
            ? mMouseLocation : null;

        private void SetProgress()
        {
            // Progress is shown only while a project is open and the preference is on; otherwise
            // the task is cleared.
            if (CB.Controller.IsProjectOpen && Preferences.ShowBackgroundProgress.BoolValue) { mModel?.SetTask(CB.Controller.Project.Progress); }
            else { mModel?.SetTask(null); }
        }

        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // A double click opens the background progress display.
            if (e.ClickCount == 2) { UICommands.ShowBackgroundProgress.Execute(null, this); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        private void OnLoaded(object o, RoutedEventArgs s)
        {
            // Components are built here rather than in the constructor; the view model is then
            // bound and given the current task.
            InitializeComponent();
            mModel = new ProgressVM();
            ProgressGrid.DataContext = mModel;
            DataContext = this;
            SetProgress();
        }
    }
}
