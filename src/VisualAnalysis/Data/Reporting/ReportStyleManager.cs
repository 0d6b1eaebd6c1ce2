using System.IO;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Windows;

using IXRARIX.VisualAnalysis.Data;
using IXRARIX.VisualAnalysis.Data.Reporting;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Report;
using IXRARIX.VisualAnalysis.Data.Structure;
using IXRARIX.Data.Materials;


namespace IXRARIX.VisualAnalysis.Data.Reporting
{
    /// <summary>
    /// Holds the built-in and customer report styles as two separate lists. Built-in names are
    /// reserved, so customer styles cannot take them over.
    /// </summary>
    public class ReportStyleManager : BaseReportStyleManager
    {
        /// <summary>
        /// Called once per style source. The user flag decides both where the file path is kept and
        /// which list each parsed style is added to.
        /// </summary>
        protected override void SetData(bool user, XElement parent, System.IO.FileInfo fileInfo)
        {
            // Only the user file's location is remembered, so saving writes to that file and never
            // over the built-in style file.
            if (user)
                mUserPath = fileInfo;

            foreach (XElement node in parent.Elements(ElementName))
            {
                // Each style is built with no project, so what it reads from XML does not depend
                // on the project that is open.
                BaseTextReport ts = new VATextReport(null, user ? ReportStatus.CustomerStyle : ReportStatus.IXRARIXStyle);
                ts.ReadStyle(node);
                if (user)
                    mCustomerReports.Add(ts);
                else
                    mIXRARIXReports.Add(ts);
            }
        }

        /// <summary>
        /// Returns null on success. Otherwise it returns a message for the user when the name
        /// belongs to a built-in style, or whatever ModifyStyle reports.
        /// </summary>
        public override string AddOrUpdateStyle(ITextReport style)
        {
            //it should be noted that "this" scope of VATextReport style being sent in is null, since
            //it does not need any project information to store all of its important data in a
            //serializeable format

            //this is because if the project was changed, it would reference another database containing different
            //materials/etc and the style will not render correctly.

            // Check for a duplicate name.

            BaseTextReport add = new VATextReport(null, ReportStatus.CustomerStyle, style);
            // The lookup covers both lists, so a clash with a built-in name is caught before
            // anything is added.
            BaseTextReport exist = FindStyleByName(style.Name);

            string rv = null;

            if (exist == null)
            {
                // No match was found.

                mCustomerReports.Add(add);
            }
            else if (exist.IsCustomerStyle)
            {
                // Replace the existing style.

                rv = ModifyStyle(exist, add);
            }
            else
            {
                // Built-in styles are never replaced. The new copy is dropped, but the dirty flag
                // below is still set.
                rv = "This name is already used for a built-in style, please use a different name.";
            }

            // Set on every path, including the rejected one, so a save may follow even when
            // nothing changed.
            mIsDirty = true;

            return rv;
        }


        #region singleton

        /// <summary>
        /// The single instance. It stays null until LoadDatabase runs, and Instance only asserts
        /// against that.
        /// </summary>
        private static ReportStyleManager mDB = null;

        public static IReadOnlyList<BaseDataError> LoadDatabase(string productName)
        {
            Debugging.AssertString(productName, "product name must be specified");
            // A second call would replace the instance and throw away any unsaved customer styles.
            Debugging.AssertCondition(mDB == null, "LoadDatabase should only be called once.");

            // The folder name is derived from the product name, e.g. "Acme" gives "Acme Reports".
            mDB = new ReportStyleManager(productName + " Reports");                
            return mDB.ReadDatabase();
        }

        public static ReportStyleManager Instance
        {
            get
            {
                // Callers must call LoadDatabase at startup, before they use the styles.
                Debugging.AssertObject(mDB, "Must load report styles before using them.");
                return mDB;
            }
        }
        #endregion

        /// <summary>
        /// Private, so LoadDatabase is the only way to create the instance.
        /// </summary>
        private ReportStyleManager(string databaseFolder) : base(databaseFolder) { }
    }
}
