/*
 * Keeps dated copies of a project in a per-user History Projects folder, at most one per day for
 * each project name. UpdateHistoryFiles checks its inputs, returns at once when the
 * HistoryFileCount preference is 0, and asks GetNextHistoryFile for a target path. It then hands a
 * BinaryWriter on that file to the caller's write delegate. GetNextHistoryFile returns null when
 * today's copy already exists, and it deletes the oldest copy once the count reaches the
 * preference value. Any exception raised along the way is logged and not passed to the caller.
 */
using System;
using System.IO;
using System.Linq;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Preferences;

namespace IXRARIX.Data
{
    public class HistoryFiles
    {
        public static readonly IntPreference HistoryFileCount;
        public static void UpdateHistoryFiles(string projectFileName, Action<BinaryWriter> writeMethod)
        {
            try
            {
                Debugging.AssertString(projectFileName, "projectFileName");
                Debugging.AssertCondition(projectFileName.Contains('.'), "Use the full name with extension");
                Debugging.AssertObject(writeMethod, "writeMethod");
                if (HistoryFileCount.IntValue == 0)
                {
                    return;
                }
                // A null or empty result means today's copy already exists, so nothing is written.
                string nextHistoryFile = GetNextHistoryFile(projectFileName);
                if (!string.IsNullOrEmpty(nextHistoryFile))
                {
                    WriteHistoryFile(nextHistoryFile, writeMethod);
                }
            }
            catch (Exception ex)
            {
                Log.Error("UpdateHistoryFiles() exception: " + ex.Message);
            }
        }
        private static string GetNextHistoryFile(string projectName)
        {
            string userFolder = DataFolders.GetUserFolder("History Projects").FullName;
            Directory.CreateDirectory(userFolder);
            string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(projectName);
            string text = Path.GetExtension(projectName);
            if (string.IsNullOrEmpty(text))
            {
                text = ".*";
            }
            // For "Beam.rbm" the pattern is "Beam_*.rbm"; only names of exactly "Beam_" plus a
            // ten-character date are kept, so other projects whose names start with "Beam" are skipped.
            string searchPattern = $"{fileNameWithoutExtension}_*{text}";
            string[] array = Directory.GetFiles(userFolder, searchPattern)
                .Where((string f) => Path.GetFileNameWithoutExtension(f).Length == fileNameWithoutExtension.Length + 11)
                .ToArray();
            string todayString = DateTime.Today.ToString("yyyy-MM-dd");
            int num = array.Count();
            if (num > 0)
            {
                // The date is matched anywhere in the full path, which limits each project to one
                // copy per calendar day.
                if (array.Any((string f) => f.Contains(todayString)))
                {
                    return null;
                }
                // Only one file is deleted per call. Example: with a limit of 3 and three existing
                // copies, the oldest is deleted and today's copy makes three again. The yyyy-MM-dd
                // dates in the names make an ordinal sort put the oldest first.
                if (num >= HistoryFileCount.IntValue)
                {
                    Array.Sort(array);
                    File.Delete(array.First());
                }
            }
            return Path.Combine(userFolder, $"{fileNameWithoutExtension}_{todayString}{text}");
        }
        private static void WriteHistoryFile(string historyFileName, Action<BinaryWriter> write)
        {
            using (FileStream output = new FileStream(historyFileName, FileMode.OpenOrCreate, FileAccess.Write))
            {
                using (BinaryWriter obj = new BinaryWriter(output))
                {
                    // The caller's delegate writes the whole content; both writer and stream are
                    // disposed when it returns or throws.
                    write(obj);
                }
            }
        }
        static HistoryFiles()
        {
            // The label states that 0 means off, which UpdateHistoryFiles honours by returning
            // before touching any files.
            HistoryFileCount = new IntPreference("History files(days; 0 means off)", 3, 0, 10);
        }
    }
}
