/*
 * Holds the text and images for a report header and footer, all fixed when the object is
 * constructed. The project name is the file name without its directory and extension, or "Unsaved
 * Project" when no path is given. The date is the local date when the object is constructed, and
 * ProjectTitle is set to an empty string in both cases.
 */
namespace IXRARIX.UI.Reporting
{
    using System;
    using System.Windows.Media.Imaging;

    using IXRARIX.Core.Utility;

    public class ReportHeaderFooter
    {
        // Header components
        public string ProjectTitle { get; private set; }
        public string ProjectFilePath { get; private set; }
        public string Date { get; private set; }

        // Footer component
        public string Footnote { get; private set; }

        // Other
        public BitmapImage IXRARIXLogo { get; private set; }
        public BitmapImage CustomerLogo { get; private set; }

        // Initialization

        public ReportHeaderFooter(string projectFilePath, BitmapImage ixrarixLogo, BitmapImage customerLogo = null, string footnote = null)
        {
            // A path that is empty or only whitespace is treated as an unsaved project.
            if (string.IsNullOrWhiteSpace(projectFilePath))
            {
                ProjectTitle = ""; ;
                ProjectFilePath = "Unsaved Project";
            }
            else
            {
                ProjectTitle = "";
                ProjectFilePath = System.IO.Path.GetFileNameWithoutExtension(projectFilePath);    // because project path is full path, we just want to capture filename without extension (.iesprj)
            }

            // This is captured once in the current culture's short date format and does not change
            // as the report ages.
            Date = DateTime.Now.ToShortDateString();

            IXRARIXLogo = ixrarixLogo;
            CustomerLogo = customerLogo;

            // A null footnote becomes an empty string, so readers never need a null check.
            Footnote = footnote ?? "";
        }
    }
}
