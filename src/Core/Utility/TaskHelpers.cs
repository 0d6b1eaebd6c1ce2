namespace IXRARIX.Core.Utility
{
    using System;
    using System.Threading.Tasks;

    /// <summary>
    /// Helper methods for working with Tasks.
    /// </summary>
    public static class TaskHelpers
    {
        /// <summary>
        /// Awaits a task and catches cancellation.
        /// </summary>
        /// <param name="task">The task.</param>
        /// <returns></returns>
        public static async Task AwaitCatchCancel(this Task task)
        {
            // Only cancellation is swallowed; other exceptions from the task still reach the
            // caller, and a null task completes at once.
            try
            {
                if (null != task)
                {
                    await task;
                }
            }
            catch (OperationCanceledException)
            {
            }
        }
    }
}
