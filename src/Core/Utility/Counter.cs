namespace IXRARIX.Core.Utility
{
    using System;

    /// <summary>
    /// Utility to aid in counting and reporting the count to progress reporting.
    /// </summary>
    public class Counter
    {
        private readonly TaskProgress mProgress;
        private readonly Action mCancel;
        private string mHeading;
        private int mTotal;

        /// <summary>
        /// Initializes a new instance of the <see cref="Counter" /> class.
        /// </summary>
        /// <param name="progress">The progress reporting mechanism to use.</param>
        /// <param name="cancel">The cancel check routine.</param>
        /// <param name="heading">The heading.</param>
        /// <param name="total">The total items to count.</param>
        public Counter(TaskProgress progress, Action cancel, string heading, int total)
        {
            mProgress = progress;
            mCancel = cancel;
            Reset(heading, total);
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="Counter" /> class.
        /// </summary>
        /// <param name="progress">The progress reporting mechanism to use.</param>
        /// <param name="cancel">The cancel check routine.</param>
        public Counter(TaskProgress progress, Action cancel)
            : this(progress, cancel, "Working on", 0)
        {
        }

        /// <summary>
        /// Counts for a cancelable task: each check-in also checks for a cancel.
        /// </summary>
        public Counter(CancelTaskProgress progress, string heading, int total)
            : this(progress, progress.ThrowIfCanceled, heading, total)
        {
        }

        public Counter(CancelTaskProgress progress)
            : this(progress, progress.ThrowIfCanceled)
        {
        }

        /// <summary>
        /// Resets the specified heading.
        /// </summary>
        /// <param name="heading">The heading.</param>
        /// <param name="total">The total.</param>
        public void Reset(string heading, int total)
        {
            mHeading = heading;
            mTotal = total;
            // Resetting the counter clears the shared progress fraction, which also turns cycling
            // off and raises a progress update.
            mProgress.ProgressFraction = 0;
        }

        /// <summary>
        /// Checks in another item is processed and reports progress as such.
        /// </summary>
        public void CheckIn()
        {
            // The cancel check runs for every item, even when no total is known.
            mCancel();
            // With no total the count is not reported, which avoids dividing by zero in
            // IncrementProgress.
            if (mTotal > 0)
            {
                mProgress.IncrementProgress(mTotal);
                mProgress.ProgressMessage = string.Format("{0} {1} of {2}", mHeading, Current(), mTotal);
            }
        }

        /// <summary>
        /// Gets the current count.
        /// </summary>
        /// <returns></returns>
        private int Current()
        {
            // The count is recovered from the fraction, e.g. 0.75 of 4 gives 3; rounding error in
            // the fraction can truncate it one short.
            return (int)(mProgress.ProgressFraction * mTotal);
        }
    }
}
