/*
 * Holds the data for one crash report. Every property stays settable so that SilentCrashReport can
 * change the log and the display flag after Build creates the object.
 */
using System;

namespace IXRARIX.Core.Utility
{
    public class CrashInformation
    {
        public string ProductLog { get; set; }
        public string ProjectFilePath { get; set; }
        /// <summary>
        /// Holds the whole PrintException text (type, messages and stack trace), not only the stack
        /// trace.
        /// </summary>
        public string CallStack { get; set; }
        public bool DisplayMessage { get; set; }

        public DateTime StopReportingDate { get; set; }

        public CrashInformation(
            string productLog,
            string projectFilePath,
            string callStack,
            bool displayMessage,
            DateTime stopReportingDate)
        {
            ProductLog = productLog;
            ProjectFilePath = projectFilePath;
            CallStack = callStack;
            DisplayMessage = displayMessage;
            StopReportingDate = stopReportingDate;
        }
    }
}
