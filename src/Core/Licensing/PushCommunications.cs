using System;
using System.Globalization;
using System.IO;
using IXRARIX.Core.Utility;

namespace IXRARIX.Core.Licensing
{
    /// <summary>
    /// Messages that the program passes on to the user, such as an available update. The time of
    /// the last message is kept so that the user is not told too often.
    /// </summary>
    public static class PushCommunications
    {
        private static readonly TimeSpan RecentPeriod = TimeSpan.FromDays(7);

        private static string MessageFile => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "IXRARIX", "License", "push.msg");

        /// <summary>
        /// The message waiting to be shown, or null.
        /// </summary>
        public static string PendingMessage { get; private set; }

        private static DateTime mLastMessage = DateTime.MinValue;

        public static void OnStartup()
        {
            try
            {
                if (File.Exists(MessageFile))
                {
                    string[] lines = File.ReadAllLines(MessageFile);
                    if (lines.Length > 0)
                        DateTime.TryParseExact(lines[0], "o", CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out mLastMessage);
                }
            }
            catch
            {
            }
        }

        public static bool HadRecentMessage()
        {
            return DateTime.Now - mLastMessage < RecentPeriod;
        }

        public static void SetUpdateMessage(string message)
        {
            PendingMessage = message;
            mLastMessage = DateTime.Now;
            Log.Information(message);
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(MessageFile));
                File.WriteAllLines(MessageFile, new[] { mLastMessage.ToString("o", CultureInfo.InvariantCulture), message });
            }
            catch
            {
            }
        }
    }
}
