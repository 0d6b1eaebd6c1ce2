using System;
using System.Net.Http;
using IXRARIX.Core.Utility;

using System.Net;
using System.IO;

using System.Diagnostics;
using IXRARIX.Core.Licensing;
using Microsoft.Win32;
using System.Text.RegularExpressions;

using System.Windows;

namespace IXRARIX.Licensing
{
internal static class UpdateManager
{
    /// <summary>
    /// checks whether a newer build is published
    /// and offers to run the updater or leaves an update message for the user
    /// </summary>
    internal static void CheckForUpdates()
    {
        try {  //will not catch any exceptions that happen in a different thread
            if (LicenseeInformation.License == LicenseType.Educational) return;
            if (PushCommunications.HadRecentMessage()) return;  //don't check too often
            RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\IXRARIX\\Updates");
            string suppress = "";
            if (key != null)
                suppress = (string)key.GetValue("SuppressCheck");
            // Any non-empty value turns checks off, including "false". An absent value reads as
            // null and the check goes ahead. A non-string value, such as a DWORD, makes the cast
            // throw, and the catch below logs it.
            if (!String.IsNullOrEmpty(suppress))
                return;  //don't check, value false or some other string
            if (!GetVersionsFromString(Product.Information.BuildNumber, out int major, out int build))
                return;
            var responseContent = GetTextFile("https://www.softwarevendor.example/ftp/install/IXRARIXUpdater.txt");
            if (string.IsNullOrWhiteSpace(responseContent)) return;
            // This accepts Windows, old Mac or Unix line endings.
            string[] results = Regex.Split(responseContent, "\r\n|\r|\n");

            // The loop does not stop at the first match, so every line carrying this UpdateID is
            // handled.
            foreach (string line in results)
            {
                if (string.IsNullOrWhiteSpace(line)) continue;
                // Each line is expected as UpdateID, a tab, then the version. Any further columns
                // are ignored.
                string[] split = Regex.Split(line, "\t");
                if (split.Length >= 2)
                {
                    if (Product.Information.UpdateID == split[0])
                    {
                        if (GetVersionsFromString(split[1], out int newMajor, out int newBuild))
                        {
                            if (newMajor == major && build < newBuild)
                            {
                                //update is available
                                //ask update now and if not ask user to update at convenience
                                string captn = "IXRARIX " + Product.Information.Name;
                                string msgbx = "Please update " + captn + " to build number " + split[1] +
                                               " at your convenience. Do you wish to run the 'IXRARIX Updater' now?";
                                if(MessageBoxResult.Yes == MessageBox.Show(msgbx, captn, MessageBoxButton.YesNo, 
                                       MessageBoxImage.Asterisk)) {
                                    LaunchIXRARIXUpdater();
                                }
                                else
                                {
                                    PushCommunications.SetUpdateMessage(("Update build " + split[1] +
                                                                        " is now available. Please visit www.softwarevendor.example or run the 'IXRARIX Updater' to install this update."));
                                }
                            }
                        }
                    }
                }
            }

        }
        catch (Exception e)  //exceptions on background threads cause the application to exit unless we catch them
        {
            Log.Error("Exception thrown in CheckForUpdates: " + e.Message);
            return;
        }

    }
    
    /// <summary>
    /// launch the updater
    /// </summary>
    public static void LaunchIXRARIXUpdater()
    {
        string progPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), @"IXRARIX\IXRARIXUpdater.exe");
        // If the updater is not under the native Program Files folder, the 32-bit folder is tried
        // next.
        if (!File.Exists(progPath))
            progPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), @"IXRARIX\IXRARIXUpdater.exe");
        if (File.Exists(progPath))
        {
            try
            {
                Process process = new Process() { StartInfo = { FileName = progPath } };
                process.Start();
            }
            catch (Exception)
            {
                // If the updater exists but cannot be started, the user gets the download page
                // instead.
                LaunchNewUpdaterPage();
            }
        }
        else
        {
            LaunchNewUpdaterPage();
        }
    }


    private static void LaunchNewUpdaterPage()
    {
        // The URL is passed to Explorer so it opens in the default browser.
        Process process = new Process() { StartInfo = { FileName = "Explorer.exe", Arguments = "https://www.softwarevendor.example/downloads" } };
        process.Start();
    }

    /// <summary>
    /// Takes a BuildNumber as might be shown in the About dialog
    /// x.y.z.b and returns the major and build parts
    /// </summary>
    /// <param name="versionString"></param>
    /// <param name="major"></param>
    /// <param name="build"></param>
    /// <returns></returns>
    private static bool GetVersionsFromString(string versionString, out int major, out int build)
    {
        major = -1;
        build = -1;
        var n = new Version(versionString);
        major = n.Major;
        build = n.Build;        
        // Version leaves Build at -1 for a two-part string such as "5.2", so only versions with at
        // least three parts are accepted. Malformed or null text makes Version throw instead of
        // returning false.
        if (major < 0 || build < 0) return false;
        return true;
    }

    private static string GetTextFile(string httpPath)
    {
        string resultt = null;
        // A blank path returns null, which the caller treats as nothing published.
        if(!string.IsNullOrWhiteSpace(httpPath) )
        {
            WebClient mwc = new WebClient();
            resultt = new StreamReader(mwc.OpenRead(httpPath)).ReadToEnd();
        }
        return resultt;
    }

}
}
