namespace IXRARIX.Core.Utility
{
    using System;
    using System.Linq;

    /// <summary>
    /// Base class to communicate progress of a task
    /// </summary>
    public class TaskProgress
    {
        private bool mIsOpen, mCycle;
        private string mProgressMessage, mLogMessage, mTaskName;
        private double mProgressFraction;

        public TaskProgress()
        {
            mIsOpen = false;
            mProgressMessage = "";
            mProgressFraction = 0;
            mCycle = false;
            mLogMessage = "";
            mTaskName = "";
        }

        /// <summary>
        /// Implemented in derived classes to provide specific progress reporting
        /// </summary>
        protected virtual void OnProgress() { }

        /// <summary>
        /// Implemented in derived classes to provide specific progress reporting
        /// </summary>
        protected virtual void OnLogMessage() { }

        /// <summary>
        /// Implemented in derived classes to provide specific progress starting
        /// </summary>
        protected virtual void OnStart() { }

        /// <summary>
        /// Implemented in derived classes to provide specific progress closing
        /// </summary>
        protected virtual void OnClose() { }

        /// <summary>
        /// Reports the progress, with the message and completed fraction.
        /// </summary>
        /// <param name="newMessage">The new message.</param>
        /// <param name="fraction">The fraction.</param>
        public void ReportProgress(string newMessage, double fraction)
        {
            mProgressMessage = newMessage;
            mProgressFraction = fraction;
            // Reporting a definite fraction turns cycling off unless the three-argument overload
            // asks for it.
            mCycle = false;
            OnProgress();
        }

        /// <summary>
        /// Reports the progress, with the message and completed fraction.
        /// </summary>
        /// <param name="newMessage">The new message.</param>
        /// <param name="fraction">The fraction.</param>
        public void ReportProgress(string newMessage, double fraction, bool shouldCycle)
        {
            mProgressMessage = newMessage;
            mProgressFraction = fraction;
            mCycle = shouldCycle;
            OnProgress();
        }

        /// <summary>
        /// Called to indicate that a new long operation task has started.
        /// </summary>
        /// <param name="taskName">Name of the task.</param>
        public void StartNew(string taskName)
        {
            // Reset runs first so a task that is still open is closed, with its event, before the
            // new one starts.
            Reset();
            mTaskName = taskName;
            mIsOpen = true;
            OnStart();
        }

        /// <summary>
        /// Resets this instance.
        /// </summary>
        public void Reset()
        {
            // OnClose fires only if a task was open, so resetting twice or before StartNew raises
            // no close.
            bool wasOpen = mIsOpen;
            mIsOpen = false;
            mProgressMessage = "";
            mProgressFraction = 0;
            mCycle = false;
            mLogMessage = "";
            if (wasOpen)
                OnClose();
        }

        /// <summary>
        /// Indicates whether a progress dialog is currently open.
        /// </summary>
        /// <value><c>true</c> if this instance is open; otherwise, <c>false</c>.</value>
        public bool IsOpen
        {
            get
            {
                return mIsOpen;
            }
        }

        /// <summary>
        /// For indeterminate progress 
        /// </summary>
        public bool Cycle
        {
            get
            {
                return mCycle;
            }
            set
            {
                // Only a real change raises OnProgress, which avoids repeated events when set to
                // the same value.
                if (mCycle != value)
                {
                    mCycle = value;
                    OnProgress();
                }
            }
        }

        /// <summary>
        /// Message to display for current progress
        /// </summary>
        public string ProgressMessage
        {
            get { return mProgressMessage; }
            set
            {
                mProgressMessage = value;
                OnProgress();
            }
        }

        /// <summary>
        /// Gets the name of the task.
        /// </summary>
        /// <value>The name of the task.</value>
        public string TaskName
        {
            get { return mTaskName; }
        }

        /// <summary>
        /// Gets the current task.
        /// </summary>
        /// <value>The current task.</value>
        public string CurrentTask
        {
            get
            {
                if (false == IsOpen || TaskName == null)
                {
                    return null;
                }
                return "Performing " + TaskName;
            }
        }

        /// <summary>
        /// Fraction from 0-1 of the amount of process that has completed
        /// </summary>
        public double ProgressFraction
        {
            get { return mProgressFraction; }
            set
            {
                // The range 0 to 1 is only asserted; a value outside it is still stored.
                Debugging.AssertCondition((value >= 0 && value <= 1), "fraction sent to ReportProgress");
                mProgressFraction = value;
                mCycle = false;
                OnProgress();
            }
        }

        /// <summary>
        /// Increments the progress.
        /// </summary>
        /// <param name="total">The total.</param>
        public void IncrementProgress(int total)
        {
            // Adds one item's share and caps at 1; e.g. with total 4 and fraction 0.5, (0.5*4+1)/4
            // gives 0.75. A total of 0 divides by zero in floating point and gives a non-finite
            // value.
            ProgressFraction = Math.Min((ProgressFraction * total + 1) / total, 1);
        }

        /// <summary>
        /// Gets or sets the progress percent.
        /// </summary>
        /// <value>The progress percent.</value>
        public int ProgressPercent
        {
            get
            {
                // Truncates rather than rounds, so 0.999 reports 99 percent.
                return (int)(ProgressFraction * 100);
            }
            set
            {
                ProgressFraction = value / 100.0;
                mCycle = false;
            }
        }

        /// <summary>
        /// Used to send log messages to whatever is interested.
        /// Do not use for normal progress messages, the ProgressMessage property is persistent and is what you want for that case.
        /// </summary>
        public string LogMessage
        {
            get
            {
                return mLogMessage;
            }
            set
            {
                // Blank messages are ignored and leave the previous log message and listeners
                // untouched.
                if (false == string.IsNullOrWhiteSpace(value))
                {
                    mLogMessage = value;
                    OnLogMessage();
                }
            }
        }
    }
}
