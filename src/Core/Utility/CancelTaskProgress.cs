namespace IXRARIX.Core.Utility
{
    using System;

    /// <summary>
    /// Extension to progress reporting that allows for cancelling.
    /// </summary>
    public class CancelTaskProgress : EventTaskProgress
    {
        /// <summary>
        /// Builds the progress reporting mechanism for the specified task.
        /// </summary>
        /// <param name="tasktitle">The tasktitle.</param>
        /// <param name="initialMessage">The initial message.</param>
        /// <returns></returns>
        public static CancelTaskProgress Build(string tasktitle, string initialMessage)
        {
            var task = new CancelTaskProgress();
            // Set before StartNew so listeners are told about the cancel state before the start
            // event, and a task built this way starts non-cancellable.
            task.CanCancel = false;
            task.StartNew(tasktitle);
            // Cycle is set after StartNew because StartNew resets it to false.
            task.Cycle = true;
            task.ProgressMessage = initialMessage;

            return task;
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="CancelTaskProgress"/> class.
        /// </summary>
        public CancelTaskProgress()
        {
            IsCancelRequested = false;
            // Defaults to cancellable; only Build turns it off.
            mCanCancel = true;
        }

        private bool mCanCancel;

        /// <summary>
        /// Gets or sets a value indicating whether a cancel of the subject operation has been requested.
        /// </summary>
        /// <value><c>true</c> if a cancel has been requested; otherwise, <c>false</c>.</value>
        public bool IsCancelRequested { get; set; }

        /// <summary>
        /// Throws if a cancel has been requested.
        /// </summary>
        public void ThrowIfCanceled()
        {
            // Cancellation is cooperative; work must call this to stop, and
            // TaskHelpers.AwaitCatchCancel swallows the resulting exception.
            if (IsCancelRequested)
            {
                throw new System.OperationCanceledException();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance can cancel the subject task.
        /// </summary>
        /// <value><c>true</c> if this instance can cancel; otherwise, <c>false</c>.</value>
        public bool CanCancel
        {
            get
            {
                return mCanCancel;
            }
            set
            {
                if (mCanCancel != value)
                {
                    mCanCancel = value;
                    OnCanCancelChanged();
                }
            }
        }

        /// <summary>
        /// Called when [can cancel changed].
        /// </summary>
        private void OnCanCancelChanged()
        {
            if (null != CanCancelEvent)
            {
                CanCancelEvent(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Event raised when the ability to cancel changes.
        /// </summary>
        public EventHandler CanCancelEvent;
    }
}
