/*
 * Shows a progress window bound to itself that reflects a CancelTaskProgress object and lets the
 * user request cancellation. The progress object's events are turned into PropertyChanged
 * notifications for the bound properties, which read their values straight from it. OnClosed
 * removes those handlers. Cancellation is offered only when the caller allowed it, the progress
 * object allows it, and no request has been made yet.
 */
using System;
using System.Windows;
using System.ComponentModel;
using System.Windows.Controls;
using IXRARIX.Core.Utility;
using System.Windows.Input;

namespace IXRARIX.UI.Controls
{
    public partial class ProgressDialog : Window, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private readonly CancelTaskProgress mProgress;
        /// <summary>
        /// Latches true after the first cancel request so CanCancel stays false from then on and
        /// the button cannot ask twice.
        /// </summary>
        private bool mHaveAskedForCancel;
        private readonly bool mCancelAvailable;

        /// <summary>
        /// ProgressDialog constructor
        /// </summary>
        /// <param name="progress">CancelTaskProgress object.</param>
        /// <param name="parent">Parent window.</param>
        /// <param name="cancelAvailable">Indicates whether or not a cancel button is visible.</param>
        /// <param name="center">When true the window should be placed in this center of
        /// the parent window, if false the window should be placed at the bottom of the
        /// parent window.</param>
        public ProgressDialog(CancelTaskProgress progress, Rect parent, bool cancelAvailable, bool center)
        {
            Debugging.AssertObject(progress, "progress sent to ProgressDialog");

            mProgress = progress;
            // These subscriptions are removed in OnClosed, so the progress object stops calling
            // into a closed dialog.
            mProgress.ProgressEvent += OnProgress;
            mProgress.CanCancelEvent += OnCanCancel;
            mCancelAvailable = cancelAvailable;

            this.mHaveAskedForCancel = false;

            DataContext = this;
            InitializeComponent();

            // Default placement aligns the left edges and puts the top 100 units above the
            // parent's bottom edge.
            this.Left = parent.Left;
            this.Top = parent.Bottom - 100;

            // Centering overrides the default using this window's Width and Height as set by
            // InitializeComponent. For a parent at Left 100 with Width 800 and a dialog Width of
            // 400, Left becomes 100 + 0.5 * 400 = 300.
            if (center)
            {
                // Position the window in the center of the parent window.
                this.Left = parent.Left + 0.5 * (parent.Width - this.Width);
                this.Top = parent.Top + 0.5 * (parent.Height - this.Height);
            }

            this.MouseLeftButtonDown += new MouseButtonEventHandler(ProgressDialog_MouseLeftButtonDown);
        }

        private void OnProgress(object sender, ProgressEventArgs e)
        {
            // The event arguments are not read; each progress event refreshes all four bound
            // values from mProgress.
            OnPropertyChanged("TaskTitle");
            OnPropertyChanged("LabelText");
            OnPropertyChanged("ShouldCycle");
            OnPropertyChanged("StatusValue");
        }

        private void OnCanCancel(object sender, EventArgs e)
        {
            OnPropertyChanged("CanCancel");
        }

        private void OnStop(object sender, RoutedEventArgs e)
        {
            // The request is recorded only when the progress object allows cancelling, but
            // CanCancel is raised either way so the button state is re-read.
            if (mProgress.CanCancel)
            {
                mProgress.IsCancelRequested = true;
                this.mHaveAskedForCancel = true;
            }
            OnPropertyChanged("CanCancel");
        }

        private void OnClosed(object sender, EventArgs e)
        {
            mProgress.ProgressEvent -= OnProgress;
            mProgress.CanCancelEvent -= OnCanCancel;
        }

        public string TaskTitle
        {
            get
            {
                return mProgress.TaskName;
            }
        }

        public string LabelText
        {
            get
            {
                return mProgress.ProgressMessage;
            }
        }

        public int StatusValue
        {
            get
            {
                return mProgress.ProgressPercent;
            }
        }

        public bool ShouldCycle
        {
            get
            {
                return mProgress.Cycle;
            }
        }

        public bool CanCancel
        {
            get
            {
                return mCancelAvailable && mProgress.CanCancel && !mHaveAskedForCancel;
            }
        }

        public Visibility CancelVis
        {
            get
            {
                // No change notice is raised for this property because it depends only on the
                // readonly mCancelAvailable.
                if (!mCancelAvailable)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }

        private void OnPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        private void ProgressDialog_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Lets a left-button press on the window body drag the whole window.
            this.DragMove();
        }
    }
}
