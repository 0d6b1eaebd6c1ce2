/*
 * Keeps one shared collection of load-combination equation sets that is filled from XML and saved
 * back as one XML file per custom set. LoadDatabase clears any earlier state and calls
 * ReadDatabase; SetData turns each EquationSet root it receives into a set, admitted only if its
 * name is unique and it is valid, and collects DisabledList names for later. FinishSafely then
 * disables the listed sets, makes sure an Allowable and a Strength set are enabled where any
 * exist, and throws if the whole collection is invalid. Add, copy, rename and delete change the
 * in-memory list, and removed or renamed custom sets are queued in mDeletedSets so WriteCustomData
 * can delete their old files before writing the custom sets and a list of disabled names. A static
 * delegate, replaced through SetDialogFunction, decides what ShowCombinationEditor runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;

namespace IXRARIX.Data.Load
{
    public class BuildingCodes : BaseDatabase
    {
        // *****************************************
        // Constructors, conversions, operators etc.
        // *****************************************
        // All constructors defined in alphabetical order, insert new ones appropriately.
        #region Constructors

        private BuildingCodes() : base("Load Combinations")
        {
            mEquationSets = new List<BuildingCodeEquationSet>();
            mDisabledList = new List<string>();
            mDeletedSets = new List<BuildingCodeEquationSet>();
        }

        #endregion
        #region Conversions

        public static BuildingCodes Combos
        {
            // The instance is created on first access, and every static member reaches the data
            // through this property.
            get { return mInstance ?? (mInstance = new BuildingCodes()); }
        }

        #endregion
        #region Operators

        // BuildingCodes implements the singleton design pattern:
        //   http://en.wikipedia.org/wiki/Singleton_pattern
        private static BuildingCodes mInstance = null;

        #endregion
        #region Delegates

        // if you change the signature also modify PowerToysLoadCombos.dll/CombinationEditorWebServer.cs
        public delegate bool ShowCombinationEditorDelegate();

        #endregion
        // *****************************
        // Methods, Properties & Indexers
        // *****************************
        // All methods & similiar grouped by functionality, alphabetical within group
        #region Public Methods

        public static IReadOnlyList<IXRARIX.Core.Utility.BaseDataError> LoadDatabase()
        {
            // IsEmpty comes from BaseDatabase; when it reports nothing loaded, clearing is skipped
            // and the read starts straight away.
            if (!Combos.IsEmpty)
            {
                // remove property changed handlers before clearing combinations
                foreach (var item in Combos.mEquationSets)
                {
                    // Unsubscribing first means sets still held elsewhere no longer run this
                    // instance's uniqueness check once they leave the list.
                    item.PropertyChanged -= Combos.OnSetPropertyChanged;
                }

                Combos.mEquationSets.Clear();
                Combos.mDisabledList.Clear();
                Combos.mDeletedSets.Clear();
            }

            // Returns whatever error list ReadDatabase produces.
            return Combos.ReadDatabase();
        }

        #endregion
        // *****************************
        // Methods from BaseDatabase
        // *****************************
        #region Methods from BaseDatabase

        protected override void SetData(bool user, XElement xComboData, FileInfo fileInfo)
        {
            IXRARIX.Core.Utility.Debugging.AssertObject(xComboData, "xml data sent to BuildingCodes.SetData");

            if (xComboData.Name == "EquationSet")
            {
                // The user flag and source file are passed on to the set, so each set keeps its
                // own origin.
                var newSet = new BuildingCodeEquationSet(xComboData, user, fileInfo);

                string addResult = AddEquationSet(newSet);

                // A duplicate or invalid set aborts loading with its message; for example, a
                // second file whose set name differs from an earlier one only in case or
                // surrounding spaces throws "Equation Set names must be unique."
                if (addResult != null)
                    throw new IXRARIX.Core.Utility.IXRARIXException(addResult);
            }
            else if (xComboData.Name == "DisabledList")
            {
                // Descendants matches EquationSetName elements at any depth, and repeated names
                // are simply added again.
                foreach (var item in xComboData.Descendants("EquationSetName"))
                {
                    mDisabledList.Add(item.Value);
                }
            }
            else
            {
                // Any other root name reaches only this assertion, and nothing from it is stored.
                IXRARIX.Core.Utility.Debugging.AssertCondition(false, "Root of xml sent to BuildingCodes.SetData should be an EquationSet or DisabledList");
            }
        }

        protected override void FinishSafely()
        {
            base.FinishSafely();

            foreach (var item in mDisabledList)
            {
                // This match is exact and case-sensitive, unlike the trimmed, case-insensitive
                // uniqueness check, and names with no matching set are ignored.
                var set = mEquationSets.FirstOrDefault(s => (s.Name == item));

                if (set != null)
                {
                    set.IsEnabled = false;
                }
            }
            // Emptied so the pending names are applied once and not carried into a later load.
            mDisabledList.Clear();

            // now make sure there's an enabled allowable set and a strength set
            if (!mEquationSets.Any(set => (set.CombinationType == CombinationType.Allowable) && set.IsEnabled))
            {
                // The first Allowable set in load order is re-enabled; for example, if the
                // disabled list turned off all three ASD sets, the earliest loaded one comes back
                // on.
                var enabled = mEquationSets.FirstOrDefault(s => (s.CombinationType == CombinationType.Allowable));
                if (enabled != null)
                {
                    enabled.IsEnabled = true;
                }
            }
            if (!mEquationSets.Any(set => (set.CombinationType == CombinationType.Strength) && set.IsEnabled))
            {
                // Same fallback for Strength sets; if no set of a type exists, nothing is enabled
                // and IsValid below reports it.
                var enabled = mEquationSets.FirstOrDefault(s => (s.CombinationType == CombinationType.Strength));
                if (enabled != null)
                {
                    enabled.IsEnabled = true;
                }
            }
            // After the fallbacks this fails only when the list is empty, a type has no sets at
            // all, or one set is invalid on its own.
            var isValid = IsValid();

            if (isValid != null)
            {
                throw new IXRARIX.Core.Utility.IXRARIXException(isValid);
            }
        }

        #endregion
        #region Properties

        // *****************************
        // Methods for external use
        // *****************************

        public string WriteCustomData()
        {
            // An invalid collection writes nothing at all and returns the validation message.
            var errorMessage = IsValid();

            if (errorMessage == null)
            {
                try
                {
                    IXRARIX.Core.Utility.Log.Information("Writing custom load combos");
                    var directory = GetDirectory(true);

                    // Only custom sets have files here, so deleted built-in sets are skipped.
                    foreach (var set in mDeletedSets)
                    {
                        // these we only care if they are custom
                        if (set.IsCustom)
                        {
                            String fileName = Path.Combine(directory.FullName, set.Name + ".xml");

                            if (File.Exists(fileName))
                            {
                                new FileInfo(fileName).Delete();

                                // File.Exists may still report a file that was just deleted,
                                // so wait (with a timeout) until the deletion is visible.
                                var timer = System.Diagnostics.Stopwatch.StartNew();
                                // Polls every 20 ms and gives up after about two seconds by
                                // throwing, which the catch below turns into an error message.
                                while (File.Exists(fileName))
                                {
                                    if (timer.ElapsedMilliseconds > 2000)
                                    {
                                        throw new IXRARIX.Core.Utility.IXRARIXException("Failed to delete file");
                                    }

                                    Thread.Sleep(20);
                                }
                            }
                        }
                    }
                    // Cleared only after every queued deletion succeeded; if one throws, the queue
                    // survives and the next save tries again.
                    mDeletedSets.Clear();

                    XElement disabledSetsXml = new XElement("DisabledList");

                    foreach (var set in mEquationSets)
                    {
                        // Only custom sets get a file, named after the set, which is why
                        // RenameEquationSet rejects characters that are invalid in file names.
                        if (set.IsCustom)
                        {
                            XElement xSetData = set.Write();
                            XDocument fileData = new XDocument(xSetData);
                            string path = Path.Combine(directory.FullName, set.Name + ".xml");
                            fileData.Save(path);
                        }

                        // if it's not enabled, add it to our disabled list
                        if (!set.IsEnabled)
                        {
                            disabledSetsXml.Add(new XElement("EquationSetName", set.Name));
                        }
                    }

                    XDocument disabledDoc = new XDocument(disabledSetsXml);
                    String disabledDocPath = Path.Combine(directory.FullName, "DisabledSets.xml");
                    // This file is rewritten on every successful pass, so a set enabled again
                    // simply drops out of it.
                    disabledDoc.Save(disabledDocPath);
                }
                catch (Exception ex)
                {
                    // Any exception becomes a message; files already deleted or saved before the
                    // failure stay as they are.
                    errorMessage = "Saving custom load combinations failed.";
                    if (ex != null)
                    {
                        errorMessage += "\n\n";
                        errorMessage += "Details: " + ex.Message;
                        IXRARIX.Core.Utility.Log.Error(errorMessage);
                        errorMessage += "\n\n";
                    }
                }
            }

            // Null means the data was valid and every write succeeded.
            return errorMessage;
        }

        /// <summary>
        /// Counts every set, including disabled and invalid ones.
        /// </summary>
        public override int ItemCount
        {
            // used by dataviewer to display size of database
            get { return mEquationSets.Count; }
        }

        public BuildingCodeEquationSet BuildingCode(string codeName)
        {
            // if the code name is valid, and enabled, it will match our set name
            var code = mEquationSets.FirstOrDefault(bc => (bc.IsValid() == null) && bc.IsEnabled && (bc.Name == codeName));
            return code;
        }

        public IEnumerable<string> BuildingCodeNames
        {
            // ToList takes a snapshot, so later edits to the collection do not change a list
            // already returned.
            get { return mEquationSets.Where(bc => (bc.IsValid() == null) && bc.IsEnabled).Select(bc => bc.Name).ToList(); }
        }
        #endregion
        #region Methods

        public IEnumerable<BuildingCodeEquationSet> AllEquationSets
        {
            // Exposes the live list, including disabled and invalid sets, so adds and deletes show
            // through it.
            get { return mEquationSets; }
        }

        // returns null if valid, error message if not
        public string IsValid()
        {
            String message = null;
            // The checks run in order and the first failure is the one returned.
            if (!mEquationSets.Any())
            {
                message = "The list of Equation Sets is empty.";
            }
            else
            {
                // Only enabled sets count; three disabled ASD sets still give this message.
                if (mEquationSets.Count(set => (set.CombinationType == CombinationType.Allowable) && set.IsEnabled) == 0)
                {
                    message = "At least one ASD Combination Set must be enabled.";
                }
                if (message == null)
                {
                    if (mEquationSets.Count(set => (set.CombinationType == CombinationType.Strength) && set.IsEnabled) == 0)
                    {
                        message = "At least one LRFD Combination Set must be enabled.";
                    }
                }

                if (message == null)
                {
                    // go looking for individual set errors
                    foreach (var combo in mEquationSets)
                    {
                        message = combo.IsValid();

                        if (message != null)
                        {
                            string name = combo.Name;
                            if (string.IsNullOrWhiteSpace(name))
                            {
                                // Unnamed sets are identified by their 1-based position, so an
                                // invalid third set with a blank name reports "Set #3: " followed
                                // by its own message.
                                int index = (mEquationSets.IndexOf(combo) + 1);
                                name = "Set #" + index;
                            }
                            message = name + ": " + message;
                            break;
                        }
                    }
                }
            }

            return message;
        }

        public BuildingCodeEquationSet AddEmptyEquationSet()
        {
            IXRARIX.Core.Utility.Log.Information("Adding new empty load combination equation set");
            // Goes through CreateUniqueName, so repeated calls never produce a name that clashes
            // with an existing one, and every new empty set starts as a Strength set.
            var set = new BuildingCodeEquationSet(CreateUniqueName("New Set"), CombinationType.Strength, true);
            set.PropertyChanged += OnSetPropertyChanged;
            mEquationSets.Add(set);

            return set;
        }

        public BuildingCodeEquationSet AddFromTemplate(BuildingCodeEquationSet template)
        {
            IXRARIX.Core.Utility.Debugging.AssertObject(template, "template sent to BuildingCodes.AddFromTemplate");

            IXRARIX.Core.Utility.Log.Information("Adding new load combination equation set from template");
            // Copies the template, then overrides name, custom flag and enabled state so the copy
            // is saved as a separate custom file.
            var set = new BuildingCodeEquationSet(template);
            set.Name = CreateUniqueName("Copy of " + template.Name);
            set.IsCustom = true;
            set.IsEnabled = true;    // sets are always enabled when created
            set.PropertyChanged += OnSetPropertyChanged;
            mEquationSets.Add(set);

            return set;
        }

        internal string AddEquationSet(BuildingCodeEquationSet newEquationSet)
        {
            IXRARIX.Core.Utility.Debugging.AssertObject(newEquationSet, "newEquation sent to AddEquationSet");
            String message = null;

            // Uniqueness is checked before validity, and on either failure the set is neither
            // subscribed nor added.
            if (IsUniqueSetName(newEquationSet.Name))
            {
                message = newEquationSet.IsValid();
                if (message == null)
                {
                    newEquationSet.PropertyChanged += OnSetPropertyChanged;
                    mEquationSets.Add(newEquationSet);
                }
            }
            else
            {
                message = "Equation Set names must be unique.";
            }

            return message;
        }

        public void DeleteEquationSet(BuildingCodeEquationSet toDelete)
        {
            IXRARIX.Core.Utility.Debugging.AssertObject(toDelete, "toDelete sent to BuildingCodes.DeleteEquationSet");
            IXRARIX.Core.Utility.Log.Information("Deleting load combination equation set: {0}", toDelete.Name);

            // Non-custom sets are left in place without any message.
            if (toDelete.IsCustom)
            {
                // only custom sets can be deleted
                toDelete.PropertyChanged -= OnSetPropertyChanged;
                mEquationSets.Remove(toDelete);
                // Queued so the next WriteCustomData deletes the set's file.
                mDeletedSets.Add(toDelete);
            }
        }

        internal string RenameEquationSet(BuildingCodeEquationSet toRename, string newName)
        {
            IXRARIX.Core.Utility.Debugging.AssertObject(toRename, "toRename sent to BuildingCodes.RenameEquationSet");
            IXRARIX.Core.Utility.Log.Information("Renaming load combination equation set.");
            String message = null;

            if (string.IsNullOrWhiteSpace(newName))
            {
                return "Equation Set names cannot be empty";
            }

            // The trimmed name is what gets checked and stored.
            newName = newName.Trim();

            if (newName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                return "Equation Set names must be valid file names (i.e. can't include / etc.)";
            }

            // The set being renamed is excluded, so keeping its own name or changing only its case
            // passes.
            if (!IsUniqueSetName(newName, toRename))
            {
                message = "Equation Set names must be unique.";
            }
            else
            {
                // Non-custom sets have no file, and an unchanged name keeps its file, so neither
                // needs a queued deletion.
                if (toRename.IsCustom && (toRename.Name != newName))
                {
                    // keep the old name so WriteCustomData removes its file
                    var oldSet = new BuildingCodeEquationSet(toRename);
                    oldSet.Name = toRename.Name;
                    oldSet.IsCustom = true;
                    mDeletedSets.Add(oldSet);
                }
                toRename.Name = newName;
            }

            return message;
        }

        private static bool InitialDialogFunction()
        {
            // Default handler: it flags through CheckCondition that ShowCombinationEditor ran
            // before SetDialogFunction installed a real one, and it reports false.
            IXRARIX.Core.Utility.Debugging.CheckCondition(false);
            return false;
        }

        public static void SetDialogFunction(ShowCombinationEditorDelegate dialogFunction)
        {
            IXRARIX.Core.Utility.Debugging.AssertObject(dialogFunction, "null function passed to SetDialogFunction?");
            DialogFunction = dialogFunction;
        }

        // SetDialogFunction defines which function is called when ShowCombinationEditor is.  If we are in
        // server mode, ShowCombinationEditor is CombinationEditorWebServer.ShowCombinationEditor.
        public static bool ShowCombinationEditor()
        {
            // Returns whatever the installed delegate returns.
            return DialogFunction();
        }

        private string CreateUniqueName(string baseName)
        {
            // The single-argument IsUniqueSetName is passed as the test that NameGenerator applies
            // to each candidate name.
            return NameGenerator.Generate(baseName, IsUniqueSetName, false);
        }

        private bool IsUniqueSetName(string newName)
        {
            return IsUniqueSetName(newName, mEquationSets.Select(s => s.Name));
        }

        private bool IsUniqueSetName(string newName, BuildingCodeEquationSet dontConsider)
        {
            // This allows us to check that all the other sets have unique names
            // so that we don't fail when renaming the existing set to it's current
            // name
            List<BuildingCodeEquationSet> others = mEquationSets.ToList();
            // Removing the set itself lets it keep its current name; if it is not in the list,
            // nothing is removed and every set is compared.
            others.Remove(dontConsider);

            return IsUniqueSetName(newName, others.Select(s => s.Name));
        }

        private static bool IsUniqueSetName(string newName, IEnumerable<string> existing)
        {
            // trim & case insensitive checks
            return (!existing.Any(existingName => string.Equals(existingName.Trim(), newName.Trim(), StringComparison.InvariantCultureIgnoreCase)));
        }

        // Handler for EquationSet.PropertyChanged events - currently flags a name error
        // when a set is renamed to a name another set already uses
        private void OnSetPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only Name changes are checked; other property changes are ignored.
            if (e.PropertyName == "Name")
            {
                BuildingCodeEquationSet set = sender as BuildingCodeEquationSet;
                // A set that already has a NameError keeps it, and this handler never clears one.
                if ((set != null) && (set.NameError == null))
                {
                    if (!IsUniqueSetName(set.Name, set))
                    {
                        set.NameError = "Equation Set names must be unique.";
                    }
                }
            }
        }

        #endregion
        #region Member Data

        /// <summary>
        /// Owns the loaded sets in load and insertion order, which the enable fallbacks and "Set
        /// #n" labels depend on.
        /// </summary>
        private readonly List<BuildingCodeEquationSet> mEquationSets;
        /// <summary>
        /// Holds disabled names only between SetData and FinishSafely.
        /// </summary>
        private readonly List<string> mDisabledList;
        /// <summary>
        /// Queue of custom sets whose files WriteCustomData must delete, filled by deletes and
        /// renames.
        /// </summary>
        private readonly List<BuildingCodeEquationSet> mDeletedSets;
        /// <summary>
        /// Static, so the installed editor function is shared across every load of the instance.
        /// </summary>
        private static ShowCombinationEditorDelegate DialogFunction = InitialDialogFunction;

        #endregion
    }
}
