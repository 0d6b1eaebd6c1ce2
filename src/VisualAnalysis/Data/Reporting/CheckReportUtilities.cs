using System.Linq;
using System.Text;
using IXRARIX.Core.Pipeline;
using IXRARIX.VisualAnalysis.Data.Structure;

namespace IXRARIX.VisualAnalysis.Data.Reporting
{
    /// <summary>
    /// General utilities that wrap common functions intended for simplifying the check reports.
    /// </summary>
    class CheckReportUtilities
    {
        /// <summary>
        /// Returns the error section of a task report as text.
        /// </summary>
        /// <param name="info">Information about task completion status, failure, and results.</param>
        /// <param name="taskTitle">The title of the task.</param>
        /// <returns>Text that can be printed to summarize the error reason if a task failure was detected.</returns>
        private static string TaskError(TaskInfo info, string taskTitle)
        {
            // A null info and an info with no error both count as success, so callers only see
            // text for a real failure.
            if (info?.Error != null)
            {
                var text = new StringBuilder();
                text.AppendLine(taskTitle + " failed to complete.");
                text.AppendLine(info.Error.Heading);
                // Details are written one per line after the heading, so an empty Details list
                // still yields the title and heading lines.
                foreach (string detail in info.Error.Details)
                    text.AppendLine(detail);

                return text.ToString();
            }

            // Null rather than an empty string marks success, which is what PriorError filters on.
            return null;
        }

        /// <summary>
        /// A task whose title and completion information are used to report errors.
        /// </summary>
        public class Task
        {
            private readonly string title;
            private readonly TaskInfo info;

            /// <summary>
            /// The title of the task as provided on task creation. Mainly used to describe the task for use in error messages.
            /// </summary>
            public string Title => title;

            /// <summary>
            /// Information about task completion status, failure, and results.
            /// </summary>
            public TaskInfo Info => info;

            /// <summary>
            /// Creates a new <see cref="Task"/>.
            /// </summary>
            /// <param name="info">Information about task completion status, failure, and results.</param>
            /// <param name="title">The title of the task as provided on task creation. Mainly used to describe the task for use in error messages.</param>
            public Task(TaskInfo info, string title)
            {
                this.title = title;
                this.info = info;
            }
        }

        /// <summary>
        /// Returns the error section of the first task that failed.
        /// </summary>
        /// <param name="tasks">All the tasks indicated by the <see cref="IVATextReport"/>.</param>
        public static string PriorError(params Task[] tasks)
            => tasks.Select(task => TaskError(task.Info, task.Title)).FirstOrDefault(error => error != null);

        /// <summary>
        /// Returns the given messages as lines of text.
        /// </summary>
        /// <param name="messages">A collection of strings intended to be presented as lines of text.</param>
        public static string CheckText(System.Collections.Generic.IEnumerable<string> messages)
        {
            // Null or empty input gives null instead of an empty string, so callers can treat "no
            // messages" like "no error".
            if (messages != null && messages.Any())
            {
                var text = new StringBuilder();
                // Each message becomes its own line, for example two messages give two lines each
                // ending in a newline.
                foreach (string message in messages)
                    text.AppendLine(message);

                return text.ToString();
            }
            return null;
        }
    }
}
