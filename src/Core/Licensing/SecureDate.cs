using System;
using System.Globalization;
using System.IO;

namespace IXRARIX.Core.Licensing
{
    /// <summary>
    /// Today's date for licence checks. The latest date seen is kept, so setting the clock back
    /// does not move the date back.
    /// </summary>
    public static class SecureDate
    {
        private static string StampFile => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "IXRARIX", "License", "date.stamp");

        public static DateTime Today
        {
            get
            {
                DateTime today = DateTime.Today;
                try
                {
                    if (File.Exists(StampFile) &&
                        DateTime.TryParseExact(File.ReadAllText(StampFile).Trim(), "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime seen) &&
                        seen > today)
                        return seen;

                    Directory.CreateDirectory(Path.GetDirectoryName(StampFile));
                    File.WriteAllText(StampFile, today.ToString("yyyyMMdd", CultureInfo.InvariantCulture));
                }
                catch
                {
                }
                return today;
            }
        }
    }
}
