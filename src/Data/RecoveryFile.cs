/*
 * Keeps one crash-recovery copy per extension under a fixed name in the system temp folder,
 * reached through the single Instance. SaveOnCrash copies the working file there, overwriting any
 * earlier copy. FindCrashProtectionProject later renames that copy to include today's date, so a
 * new save cannot overwrite it, and returns the new path. File errors are logged and swallowed, so
 * neither call throws for them.
 */
using System;
using System.IO;

using IXRARIX.Core.Utility;

namespace IXRARIX.Data
{
    // This is used to autosave one thing.
    public class RecoveryFile
    {
        private RecoveryFile()
        {
        }

        public string FindCrashProtectionProject(string extension)
        {
            try
            {
                string savePath = RecoveryPath(extension);

                if (File.Exists(savePath))
                {
                    string dateString = "Crash Recovery Project_" + DateTime.Today.ToString("yyy_MMM_dd");
                    string newFileName = savePath.Replace("Crash Recovery Project", dateString);
                    // File.Move refuses an existing destination, so an earlier same-day recovery
                    // file is removed first.
                    SafeDelete(newFileName);
                    File.Move(savePath, newFileName);
                    return newFileName;
                }
            }
            catch (Exception e)
            {
                LogException(nameof(FindCrashProtectionProject), e);
            }

            // null means no recovery file was found or the rename failed.
            return null;
        }

        public void SaveOnCrash(string filePath, string extension)
        {
            try
            {                
                if (File.Exists(filePath))
                {
                    string savePath = RecoveryPath(extension);
                    File.Copy(filePath, savePath, true);
                }
            }
            catch (Exception e)
            {
                LogException(nameof(SaveOnCrash), e);
            }
        }

        private static string RecoveryPath(string extension)
        {
            Debugging.AssertString(extension, nameof(extension));
            // The extension must include its leading dot; ".dat" yields "Crash Recovery
            // Project.dat" in the temp folder.
            Debugging.CheckCondition(extension[0] == '.');
            return Path.Combine(Path.GetTempPath(), "Crash Recovery Project" + extension);
        }

        private static void SafeDelete(string path)
        {
            try
            {
                File.Delete(path);
            }
            catch (Exception e)
            {
                LogException(nameof(SafeDelete), e);
            }
        }

        private static void LogException(string funcName, Exception e)
        {
            Log.Error("RecoveryFile." + funcName + " Exception: " + e?.Message);
        }

        public static RecoveryFile Instance { get; } = new RecoveryFile();
    }
}
