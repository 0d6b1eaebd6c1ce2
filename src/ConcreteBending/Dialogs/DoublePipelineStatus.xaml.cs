using IXRARIX.ConcreteBending.Controls;
using IXRARIX.ConcreteBending.Data.Pipeline.DoublePipeline;
using static IXRARIX.ConcreteBending.Management.CB;
using IXRARIX.ConcreteBending.Management;
using IXRARIX.Core.Utility;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using IXRARIX.ConcreteBending.Data;
using System.Windows.Controls;
using IXRARIX.Data.Management;
using Change = IXRARIX.ConcreteBending.Data.Change;

namespace IXRARIX.ConcreteBending.Dialogs
{
    /// <summary>
    /// Interaction logic for DoublePipelineStatus.xaml
    /// </summary>
    public partial class DoublePipelineStatus : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// The progress object attached to this pipeline and the
        /// view model for the detailed progress in the window.
        /// </summary>
        IDoublePipelineProgress mProgress;
        ProgressVM mAnalysisDetailVM;

        /// <summary>
        /// This flag is cleared when the window is closed to stop the
        /// progress update loop.
        /// </summary>
        bool mKeepRunning;

        /// <summary>
        /// Construct the window.
        /// </summary>
        public DoublePipelineStatus(Window owner)
        {
            DataContext = this;
            // Closing the window ends the update loop at its next pass. The loop holds no other
            // exit.
            Closed += (s, e) => { mKeepRunning = false; };

            Owner = owner;
            mKeepRunning = true;
            mAnalysisDetailVM = new ProgressVM();
            InitializeComponent();
            // The detail bar binds to its own view model. Everything else binds to this window.
            mAnalysisDetail.DataContext = mAnalysisDetailVM;

            // Get the current progress.
            GetProgress();

            // Start the progress update loop.
            StartProgressUpdate();
        }

        /// <summary>
        /// An event to look for a new project.
        /// </summary>
        public void OnChange(Change change)
        {
            // A new project (New, Open, undo or redo) carries its own progress object and comes as
            // a project change, so the window reconnects to it.
            if(change.Type == ChangeType.Project)
                GetProgress();
        }

        /// <summary>
        /// Get our progress from the current project.
        /// </summary>
        private void GetProgress()
        {
            mProgress = null;
            mAnalysisDetailVM.SetTask(null);
            if(CB.Controller.IsProjectOpen)
            {
                // The project's progress must implement IDoublePipelineProgress. Otherwise
                // mProgress stays null and the bars and status stop updating.
                mProgress = CB.Controller.Project.Progress as IDoublePipelineProgress;
                Debugging.CheckCondition(mProgress != null);
                if(mProgress != null)
                    mAnalysisDetailVM.SetTask(mProgress.AnalysisProgress);
            }
        }

        /// <summary>
        /// This runs as an async "fire-and-forget" task to update the level bars.
        /// </summary>
        async void StartProgressUpdate()
        {
            // Update the level bars to mirror the actual progress.
            var analysisBars = new ProgressBar[]{mAnalysisProgress1, mAnalysisProgress2, mAnalysisProgress3, mAnalysisProgress4,
                mAnalysisProgress5, mAnalysisProgress6};
            
            // Update until the window is closed.
            while(mKeepRunning)
            {
                // update 20 times a second - while at the same time not freezing the UI.
                await Task.Delay(50);
                // The loop was started on the UI thread and resumes there after each delay, so the
                // bars can be set directly.
                if(mProgress != null)
                {
                    SetProgress(analysisBars, mProgress.AnalysisLevel);
                    OnPropertyChanged("AnalysisStatus");
                    OnPropertyChanged("CheckStatus");
                }
            }
        }

        /// <summary>
        /// Update the progress bars.
        /// </summary>
        void SetProgress(ProgressBar[] analysisBars, double progress)
        {
            // Bars fill in array order from mAnalysisProgress1, which sits at the bottom of the
            // window. For example, a level of 2.4 gives bars 1–2 full, bar 3 indeterminate and
            // bars 4–6 empty. A level of 3.0 gives three full bars with no indeterminate bar, and
            // levels of 6 or more fill all six.
            int fullCount = (int)Math.Floor(progress);
            int count = analysisBars.Length;
            for (int i = 0; i < count; i++)
            {
                if(i < fullCount)
                {
                    analysisBars[i].IsIndeterminate = false;
                    analysisBars[i].Value = 100;
                }                
                else if(i == fullCount && progress - fullCount > 0.0)
                {
                    analysisBars[i].IsIndeterminate = true;
                }
                else
                {
                    analysisBars[i].IsIndeterminate = false;
                    analysisBars[i].Value = 0.0;
                }                    
            }
        }

        /// <summary>
        /// The analysis status.
        /// </summary>
        public string AnalysisStatus
        {
            // Returns null when there is no progress, so the status line shows nothing.
            get { return mProgress == null ? null : "Status: " + mProgress.AnalysisStatus; }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        void OnPropertyChanged(string propName)
        {
            var change = PropertyChanged;
            if(change != null)
                change(this, new PropertyChangedEventArgs(propName));
        }
    }
}
