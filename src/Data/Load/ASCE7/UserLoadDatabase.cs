using IXRARIX.Core;
using IXRARIX.Core.Utility;
using System.Collections.Generic;
using System.ComponentModel;   // for DisplayName
using System.Linq;

#nullable enable

namespace IXRARIX.Data.Load.ASCE7
{
    /// <summary>
    /// Defines a database of user defined loads.
    /// </summary>
    public class UserLoadDatabase : BaseDatabase
    {
        /// <summary>
        /// Throws no exception of its own when unloaded; the assert reports it, so callers must run
        /// LoadDatabase first or the getter returns null.
        /// </summary>
        public static UserLoadDatabase DB
        {
            get
            {
                Debugging.AssertObject(mDB, "Must load User Load database before using them.");
                return mDB;
            }
        }

        ////////////////////////////////////////////////////////////////////////////////

        private UserLoadDatabase()
            : base("User Loads")
        {
            mLoads = new List<UserLoad>();
            mDataPath = null;
        }

        ////////////////////////////////////////////////////////////////////////////////

        /// <summary>
        /// Loads the user databases for currently selected type.
        /// </summary>
        public static IReadOnlyList<BaseDataError> LoadDatabase()
        {
            // A second call would replace the singleton and orphan any loads already read, so
            // loading is allowed once per session.
            Debugging.AssertCondition(mDB == null, "User Loads have already been loaded.");
            mDB = new UserLoadDatabase();
            return mDB.ReadDatabase();
        }

        /// <summary>
        /// Flags the database to force close and reload.
        /// </summary>
        /// <param name="errors"></param>
        protected override void SetNeedToClose(IEnumerable<BaseDataError> errors)
        {
        }

        /// <summary>
        /// Parses user defined loads from the given element.
        /// </summary>
        protected override void SetData(bool user, System.Xml.Linq.XElement xdata, System.IO.FileInfo fileInfo)
        {
            // Only the user file feeds this list; master data passes through without adding loads
            // or setting the save path.
            if (!user)
                return; // nothing to do

            // Recorded before parsing so SaveChanges writes back to the same file that was read.
            mDataPath = fileInfo;
            // Format is decided once per file, so every UserLoad element in it is parsed the same
            // way.
            bool isLegacyFormat = UserLoad.IsLegacyFormat(xdata);

            // Distinct relies on UserLoad equality, so identical entries in the file collapse to
            // one, but two loads that differ only in definition under the same name both survive.
            mLoads.AddRange(
                xdata.Elements("UserLoad").Select(l => new UserLoad(l, isLegacyFormat)).Distinct()
            );
        }

        /// <summary>
        /// Reads all user loads exactly once.
        /// </summary>
        protected override List<BaseDataError> ReadDatabase(bool user)
        {
            // An empty list rather than null, so callers can always enumerate the errors.
            if (!user)
                return new List<BaseDataError>();

            // SetData runs during this base read and may set mDataPath, which is why the fallback
            // below comes after it.
            List<BaseDataError> readErrors = base.ReadDatabase(user);

            // ensure mDataPath doesn't get modified based on ReadDatabase (e.g. if data
            // comes from master, or there's no file information)
            if (mDataPath == null)
                mDataPath = new System.IO.FileInfo(this.GetDirectory(user).FullName + @"//UserLoads.xml");

            return readErrors;
        }

        public override int ItemCount
        {
            get
            {
                return mLoads.Count;
            }
        }

        /// <summary>
        /// All loads, from all sources.
        /// </summary>
        public IReadOnlyList<UserLoad> AllLoads => mLoads;

        /// <summary>
        /// All dead loads.
        /// </summary>
        public IReadOnlyList<UserLoad> DeadLoads => mLoads.Where(l => l.Source == LoadSource.Dead_Loads).Execute();

        /// <summary>
        /// All live loads.
        /// </summary>
        public IReadOnlyList<UserLoad> LiveLoads => mLoads.Where(l => l.Source == LoadSource.Live_Loads).Execute();

        /// <summary>
        /// Return all loads from the given LoadSource (DL or LL).
        /// </summary>
        public IReadOnlyList<UserLoad> LoadsBySource(LoadSource ls)
        {
            return mLoads.Where(l => l.Source == ls).Execute();
        }

        /// <summary>
        /// Find a user load by name and source from our set of defined user load, or null if none can be found.
        /// </summary>
        public UserLoad? FindLoadByName(UserLoad load)
        {
            return FindLoadByName(load.Source, load.Name);
        }

        /// <summary>
        /// Find a user load by name from our set of defined user load, or null if none can be found.
        /// </summary>
        public UserLoad? FindLoadByName(LoadSource loadSource, string loadName)
        {
            // Names match ignoring case under the current culture, so "Slab" and "SLAB" count as
            // the same load within one source; the same name under dead and live loads does not
            // clash.
            return mLoads.FirstOrDefault(l => (l.Source == loadSource && string.Equals(l.Name, loadName, System.StringComparison.CurrentCultureIgnoreCase)));
        }

        /// <summary>
        /// Adds a new user load to our database if possible.
        /// </summary>
        /// <returns>null if the load was added, and an error message otherwise.</returns>
        public string? AddLoad(UserLoad load)
        {
            // replace first, if possible
            string? replace = ReplaceExisting(load);
            // The replace step runs first because it can remove the old entry; if the user
            // declines, its message ends the add.
            if (replace != null)
                return replace;

            // then check for duplicates
            string? dupe = CanAdd(load);
            // Even after a replace, a load with a different name but the same definition is still
            // refused.
            if (dupe != null)
                return dupe;

            // finally, add the load
            mLoads.Add(load);
            // Every successful add is written to disk at once, so the file never lags the list.
            SaveChanges();
            return null;
        }

        /// <summary>
        /// Returns whether or not deletion succeeded.
        /// </summary>
        public bool DeleteLoad(UserLoad load)
        {
            // Matches with ==, so what counts as the same load depends on UserLoad's operator; all
            // matches are removed and a single save follows.
            if (mLoads.RemoveAll(l => l == load) > 0)
            {
                SaveChanges();
                return true;
            }

            return false;
        }

        ////////////////////////////////////////////////////////////////////////////////
        #region Private

        private static UserLoadDatabase? mDB;
        private readonly List<UserLoad> mLoads;
        private System.IO.FileInfo? mDataPath;

        /// <summary>
        /// Tries to replace a load with the given load information, or returns null if there
        /// is nothing to replace or we aren't able to (e.g. user answers no).
        /// A return string indicates a failure (message w/ explanation), otherwise null is returned.
        /// </summary>
        private string? ReplaceExisting(UserLoad load)
        {
            // check for existing load by name
            UserLoad? existing = FindLoadByName(load);

            // neat
            if (existing == null)
                return null;

            // otherwise, ask user
            bool replace = MessageBoxLink.AskYesOrNo.Invoke("A load with this name already exists. Would you like to replace it?", Core.Licensing.Product.Information.Name);

            // if yes, delete and return null
            if (replace)
            {
                // DeleteLoad saves the file, so after a replace the file briefly holds neither
                // load until AddLoad saves again.
                if (DeleteLoad(existing))
                    return null;
                else
                    return "Failed to delete the current load.";
            }

            // Finally, otherwise return an error message.
            return "Please change the name or delete the corresponding load before adding a load with the same name.";
        }

        /// <returns>non-null if it cannot be added, where a non-null value is our error message.</returns>
        private string? CanAdd(UserLoad load)
        {
            // check for duplicates
            if (!mLoads.Any(l => l == load))
                return null;                    // all good to add

            // Reached only when an equal load is already in the list; the list is left unchanged.
            return "A load with the same definition already exists.";
        }

        /// <summary>
        /// Saves our load data to disk
        /// </summary>
        private void SaveChanges()
        {
            // With no known path the change stays in memory only and is lost on exit.
            if (mDataPath == null)
                return;

            System.Xml.Linq.XElement userLoads = new System.Xml.Linq.XElement("UserLoads");
            // Version tag written on every save; reading uses UserLoad.IsLegacyFormat to tell file
            // layouts apart.
            userLoads.Add(new System.Xml.Linq.XElement("Version", 20201105));
                
            foreach (UserLoad l in mLoads)
            {
                System.Xml.Linq.XElement xl = new System.Xml.Linq.XElement("UserLoad");
                System.Xml.Linq.XElement name = new System.Xml.Linq.XElement("Name", l.Name);
                System.Xml.Linq.XElement source = new System.Xml.Linq.XElement("Source", LoadUtilities.LoadHelperSourceName(l.Source));
                System.Xml.Linq.XElement mag = new System.Xml.Linq.XElement("TotalLoad", l.Magnitude);
                xl.Add(name);
                xl.Add(source);
                xl.Add(mag);

                // The lambda parameter and local reuse the outer names l and xl but refer to each
                // component and its element.
                IEnumerable<System.Xml.Linq.XElement> components = l.Components.Select(l =>
                {
                    System.Xml.Linq.XElement xl = new System.Xml.Linq.XElement("Load");
                    xl.Add(new System.Xml.Linq.XElement("Name", l.Name));
                    xl.Add(new System.Xml.Linq.XElement("Magnitude", l.Magnitude));
                    return xl;
                });
                System.Xml.Linq.XElement contribLoads = new System.Xml.Linq.XElement("ContributingLoads");
                // Adding the sequence enumerates it here, so each component element is built once.
                contribLoads.Add(components);
                xl.Add(contribLoads);

                userLoads.Add(xl);
            }

            System.Xml.Linq.XDocument doc = new System.Xml.Linq.XDocument(userLoads);
            // Overwrites the whole file with the current list; there is no merge with what is on
            // disk.
            doc.Save(mDataPath.FullName);
        }
        #endregion
    }
}
