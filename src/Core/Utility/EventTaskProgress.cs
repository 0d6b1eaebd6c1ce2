namespace IXRARIX.Core.Utility
{
    using System;

    /// <summary>
    /// Uses events to call delegate on progress messages (progress fraction and log)
    /// </summary>
    public class EventTaskProgress : TaskProgress, IEventTaskProgress
    {
        /// <summary>
        /// Raised when a task is started
        /// </summary>
        public event EventHandler StartEvent;

        /// <summary>
        /// Called when a task is started
        /// </summary>
        protected override void OnStart()
        {
            if (null != StartEvent)
            {
                StartEvent(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Called when a task is completed
        /// </summary>
        public event EventHandler CloseEvent;

        /// <summary>
        /// Called by base task progress to trigger event
        /// </summary>
        protected override void OnClose()
        {
            if (null != CloseEvent)
            {
                CloseEvent(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// Called each time there are progress
        /// </summary>
        public event EventHandler<ProgressEventArgs> ProgressEvent;

        /// <summary>
        /// Called by base task progress to trigger event
        /// </summary>
        protected override void OnProgress()
        {
            // Copies the handler first so an unsubscribe on another thread between check and call
            // cannot cause a null call.
            var progressEvent = ProgressEvent;
            if (null != progressEvent)
            {
                // Arguments are a snapshot of the current percent, message and cycle state.
                var eventArgs = new ProgressEventArgs(ProgressPercent, ProgressMessage, Cycle);
                progressEvent(this, eventArgs);
            }
        }

        /// <summary>
        /// Called each time progress message
        /// </summary>
        public event EventHandler<string> LogMessageEvent;

        /// <summary>
        /// Called by base task progress to trigger event
        /// </summary>
        protected override void OnLogMessage()
        {
            if (null != LogMessageEvent)
            {
                LogMessageEvent(this, LogMessage);
            }
        }
    }
}
