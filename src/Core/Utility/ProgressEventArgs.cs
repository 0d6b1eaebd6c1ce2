namespace IXRARIX.Core.Utility
{
    using System;

    /// <summary>
    /// Used to pass arguments as a single objects
    /// </summary>
    public class ProgressEventArgs : EventArgs
    {
        private int mPercent;
        /// <summary>
        /// Gets the percent complete.
        /// </summary>
        /// <value>The percent.</value>
        public int Percent
        {
            get { return mPercent; }
            private set { mPercent = value; }
        }

        private string mMessage;
        /// <summary>
        /// Gets the progress message.
        /// </summary>
        /// <value>The message.</value>
        public string Message
        {
            get { return mMessage; }
            private set { mMessage = value; }
        }

        private bool mCycle;
        /// <summary>
        /// Gets a value indicating whether this  progress is to cycle.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if cycle; otherwise, <c>false</c>.
        /// </value>
        public bool Cycle
        {
            get { return mCycle; }
            private set { mCycle = value; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProgressEventArgs"/> class.
        /// </summary>
        /// <param name="percent">The percent.</param>
        /// <param name="message">The message.</param>
        /// <param name="cycle">if set to <c>true</c> [cycle].</param>
        public ProgressEventArgs(int percent, string message, bool cycle)
        {
            Percent = percent;
            Message = message;
            Cycle = cycle;
        }
    }
}
