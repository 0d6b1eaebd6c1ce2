/*
 * Two small network helpers. GetTextFile returns a URL's text, or null when the path is blank or
 * the download fails. SafeWebSiteVisit hands a URL to the shell so the default browser opens it,
 * and shows a warning box if that launch fails.
 */
using System.IO;
using System.Diagnostics;
using System.Windows;
using IXRARIX.Core.Licensing;

namespace IXRARIX.Licensing
{
    internal static class Internet
    {
        internal static string GetTextFile(string httpPath)
        {
            string contents = null;

            if (!string.IsNullOrWhiteSpace(httpPath))
            {
                try
                {
                    System.Net.WebClient wc = new System.Net.WebClient();
                    contents = new StreamReader(wc.OpenRead(httpPath)).ReadToEnd();
                }
                catch
                {
                }
            }

            return contents;
        }

        internal static void SafeWebSiteVisit(string url)
        {
            try
            {
                // UseShellExecute lets the shell resolve a URL instead of running it as a program.
                Process.Start(new System.Diagnostics.ProcessStartInfo(url) { UseShellExecute = true });
            }
            catch
            {
                MessageBox.Show("Unable to launch your browser, please visit www.vendor-site.example", Product.Information.Name, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
	}
}
