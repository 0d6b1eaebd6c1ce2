/*
 * Keeps report styles in two lists, built-in system styles and customer (user) styles, and handles
 * lookup, removal and saving of the user set. Lookups and the combined list put system styles
 * first, so a system style wins when both lists share a name. Removal and modification touch only
 * the customer list and set the dirty flag, and SaveUserChanges later writes that list out.
 * mUserPath starts null, and nothing is saved until it is set.
 */
using IXRARIX.Core.Utility;
using IXRARIX.Data.Report;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;

namespace IXRARIX.Data.Report
{
    public abstract class BaseReportStyleManager : BaseDatabase
    {
        protected const string ElementName = "ReportStyle";
        /// <summary>
        /// Built-in styles: nothing in this class adds to this list, and CanRemoveStyle refuses to
        /// remove names found here.
        /// </summary>
        protected readonly List<BaseTextReport> mIXRARIXReports;
        protected readonly List<BaseTextReport> mCustomerReports;
        protected FileInfo mUserPath;
        protected bool mIsDirty; //set to true if changes were made and we need to save

        public abstract string AddOrUpdateStyle(ITextReport style);

        protected BaseReportStyleManager(string databaseFolder) : base(databaseFolder)
        {
            mIXRARIXReports = new List<BaseTextReport>();
            mCustomerReports = new List<BaseTextReport>();
            mUserPath = null;
            mIsDirty = false;
        }

        /// <summary>
        /// Clears ProgramNeedsToClose on every non-null error, so errors passed through this
        /// manager never ask the program to close.
        /// </summary>
        protected override void SetNeedToClose(IEnumerable<BaseDataError> errors)
        {
            Debugging.AssertObject(errors, "errors sent to SetNeedToClose");
            foreach (var error in errors)
                if (error != null)
                    error.ProgramNeedsToClose = false;
        }

        public override int ItemCount => mIXRARIXReports.Count + mCustomerReports.Count;

        public IReadOnlyList<BaseTextReport> FullList
        {
            get
            {
                // Builds a fresh list on each call, system styles first, so changing the result
                // does not change the manager.
                var list = new List<BaseTextReport>();
                list.AddRange(mIXRARIXReports);
                list.AddRange(mCustomerReports);
                return list;
            }
        }

        public IReadOnlyList<BaseTextReport> IXRARIXList
        {
            get
            {
                // Returns the live list behind a read-only interface, so later changes to it show
                // through.
                return this.mIXRARIXReports;
            }
        }

        public IReadOnlyList<BaseTextReport> CustomerList
        {
            get
            {
                return this.mCustomerReports;
            }
        }

        public BaseTextReport FindStyleByName(string title)
        {
            // Searches system styles first, and returns null when neither list has the title.
            return mIXRARIXReports.FirstOrDefault(x => (x.Name == title)) ??
                mCustomerReports.FirstOrDefault(x => (x.Name == title));
        }

        public string RemoveStyle(ITextReport style)
        {
            string strError = CanRemoveStyle(style);
            if (strError == null)
            {
                mCustomerReports.RemoveAll(t => { return t.Name == style.Name; });
                mIsDirty = true;
            }
            return strError;
        }
        public void SaveUserChanges()
        {
            // Writes only customer styles, each as a ReportStyle element under a ReportStyles
            // root, and replaces the whole file.
            if (mIsDirty && mUserPath != null)
            {
                XElement xmlStyles = new XElement("ReportStyles");
                foreach (var report in mCustomerReports)
                {
                    xmlStyles.Add(report.WriteStyle(new XElement(ElementName)));
                }
                XDocument doc = new XDocument(xmlStyles);
                doc.Save(mUserPath.FullName);
            }
        }

        protected string ModifyStyle(ITextReport original, BaseTextReport template)
        {
            Debugging.AssertObject(original, "original sent to ModifyStyle");
            Debugging.AssertObject(template, "template sent to ModifyStyle");
            // Removes the original only when it is a customer style; for a system style the
            // template is still added, and the system style stays.
            if (CanRemoveStyle(original) == null)
                RemoveStyle(original);
            var valueRet = AddOrUpdateStyle(template);
            mIsDirty = true; //In case we had exact matches. IE: we removed it but we added it right back in
            return valueRet;
        }

        private string CanRemoveStyle(ITextReport style)
        {
            // The customer list is checked first, so a name present in both lists counts as
            // removable.
            if (mCustomerReports.Any(t => { return t.Name == style.Name; }))
                return null;
            if (mIXRARIXReports.Any(t => { return t.Name == style.Name; }))
                return style.Name + " is a system style, only custom (user) styles can be deleted";
            return "Could not remove " + style.Name + ", no styles with that name exist in the database.";
        }
    }
}
