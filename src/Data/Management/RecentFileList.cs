/*
 * Keeps a most-recent-first list of file paths in an XML file in the user folder. Each call to
 * GetRecentFiles reloads and filters that file, and InsertFile and RemoveFile rewrite the whole
 * list through Save.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using IXRARIX.Core.Licensing;
namespace IXRARIX.Data.Management
{
    public class RecentFileList
    {
        private readonly string mFileName;
        public RecentFileList(string productName, string majorVersion, string subProgram = null)
        {
            Core.Utility.Debugging.AssertString(productName, "productName");
            Core.Utility.Debugging.AssertString(majorVersion, "majorVersion");
            // A null subProgram adds nothing, so "App" and "3" give "App3 Recent Files.xml".
            mFileName = Path.Combine(Core.Utility.DataFolders.GetUserFolder(null).FullName, productName + majorVersion + subProgram + " Recent Files.xml");
        }
        public List<string> GetRecentFiles()
        {
            try
            {
                // A missing or malformed file, or any other failure, gives an empty list.
                return Filter(XDocument.Load(mFileName).Root.Elements().Select(x => x.Value)).ToList();
            }
            catch
            {
                return new List<string>();
            }
        }
        public void RemoveFile(string filepath)
        {
            // Matching ignores case, so a path that differs only in case is removed.
            Save(GetRecentFiles().Where(f => !Compare.Equals(f, filepath)));
        }
        public void InsertFile(string filepath)
        {
            // Distinct keeps the first match, so a path already listed moves to the top.
            Save(GetRecentFiles().Prepend(filepath));
        }
        private void Save(IEnumerable<string> files)
        {
            try
            {
                // For this product value nothing is written, and any failure is silently ignored.
                if (Product.Information.P == IXRARIXProduct.RL) return;
                var x = new XElement("RecentFiles");
                foreach (var f in Filter(files))
                {
                    x.Add(new XElement("File", f));
                }
                var doc = new XDocument(x);
                doc.Save(mFileName);
            }
            catch
            {
            }
        }
        private static IEnumerable<string> Filter(IEnumerable<string> files)
        {
            // Take(10) runs before the existence check, so fewer than ten paths may remain.
            return files
                .Where(f => !string.IsNullOrWhiteSpace(f))
                .Distinct(Compare)
                .Take(10)
                .Where(File.Exists);
        }
        private static IEqualityComparer<string> Compare { get { return System.StringComparer.CurrentCultureIgnoreCase; } }
    }
}
