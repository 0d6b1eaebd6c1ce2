/*
 * Exposes the state of a single progress-reporting task as bindable properties for a status
 * display. SetTask detaches from any previous task and subscribes to the new task's start, close
 * and progress events. Each event then raises change notifications for every derived property, and
 * those properties read the task live instead of caching values. With no task, the properties
 * report idle defaults.
 */
using IXRARIX.Core.Utility;
using System.ComponentModel;

namespace IXRARIX.ConcreteBending.Controls
{
    public class ProgressVM : INotifyPropertyChanged
    {
        /// <summary>
        /// This is the only state; every public property is computed from it on each read.
        /// </summary>
        private IEventTaskProgress mCurrentTask = null;

        public void SetTask(IEventTaskProgress task)
        {
            // Detaching first stops events from a replaced task from refreshing this view. Passing
            // null leaves the view idle.
            ClearTask();
            mCurrentTask = task;
            if (mCurrentTask != null)
            {
                mCurrentTask.StartEvent += OnOpen;
                mCurrentTask.CloseEvent += OnClose;
                mCurrentTask.ProgressEvent += OnProgress;
            }
        }

        /// <summary>
        /// With no task, TasksAreRunning is false, ReadyVisible is true, LabelText is null,
        /// StatusValue is 0 and ShouldCycle is false.
        /// </summary>
        public bool TasksAreRunning => mCurrentTask != null && mCurrentTask.IsOpen;

        public bool ReadyVisible => !TasksAreRunning;

        public string LabelText => mCurrentTask == null ? null : mCurrentTask.ProgressMessage;

        public int StatusValue => mCurrentTask == null ? 0 : mCurrentTask.ProgressPercent;

        public bool ShouldCycle => mCurrentTask == null ? false : mCurrentTask.Cycle;

        public bool NotCycling => !ShouldCycle;

        private void OnProgress(object sender, ProgressEventArgs args)
        {
            // Every derived property is raised because none stores its own value, so bindings must
            // re-read all of them. The open and close handlers raise the same set.
            OnPropertyChanged("ReadyVisible");
            OnPropertyChanged("TasksAreRunning");
            OnPropertyChanged("LabelText");
            OnPropertyChanged("ShouldCycle");
            OnPropertyChanged("NotCycling");
            OnPropertyChanged("StatusValue");
        }

        private void OnOpen(object sender, System.EventArgs args)
        {
            OnPropertyChanged("ReadyVisible");
            OnPropertyChanged("TasksAreRunning");
            OnPropertyChanged("LabelText");
            OnPropertyChanged("StatusValue");
            OnPropertyChanged("ShouldCycle");
            OnPropertyChanged("NotCycling");
        }


        private void OnClose(object sender, System.EventArgs args)
        {
            OnPropertyChanged("ReadyVisible");
            OnPropertyChanged("TasksAreRunning");
            OnPropertyChanged("LabelText");
            OnPropertyChanged("StatusValue");
            OnPropertyChanged("ShouldCycle");
            OnPropertyChanged("NotCycling");
        }

        private void ClearTask()
        {
            if (mCurrentTask != null)
            {
                mCurrentTask.StartEvent -= OnOpen;
                mCurrentTask.CloseEvent -= OnClose;
                mCurrentTask.ProgressEvent -= OnProgress;
                mCurrentTask = null;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The null-conditional invoke means raising with no subscribers does nothing.
        /// </summary>
        private void OnPropertyChanged(string info)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
        }
    }
}
