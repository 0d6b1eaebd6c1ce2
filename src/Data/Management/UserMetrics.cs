using System;
using System.Diagnostics;
using IXRARIX.Core.Utility;

namespace IXRARIX.Data.Management
{
    /// <summary>
    /// Usage of one program session, reported to the log when the program closes.
    /// </summary>
    public class UserMetrics
    {
        private readonly DateTime mStarted;
        private readonly Stopwatch mRunning;

        public UserMetrics()
        {
            mStarted = DateTime.Now;
            mRunning = Stopwatch.StartNew();
        }

        public void SendReport()
        {
            Log.Information("Session started {0} ran for {1:0.0} minutes", mStarted, mRunning.Elapsed.TotalMinutes);
        }
    }
}
