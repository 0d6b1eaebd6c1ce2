using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using IXRARIX.Data.Shapes;
using IXRARIX.Data.Shapes.Database;
using IXRARIX.Core.Licensing;
using IXRARIX.Core.Utility;

namespace IXRARIX.Data.Management
{
    public abstract class Controller<TProject, TChange>
        : Controller
        where TProject : class, IProject<TChange>
        where TChange : IChange
    {
        private UndoRedoManager<UndoRedoItem<TProject>> mUndoRedoManager;  

        #region Fields

        protected ProjectFile mProjectFile;
        protected readonly UserMetrics mUserMetrics;
        protected IMessageBroadcaster<TChange> mUI;

        /// <summary>
        /// Backing field for mCurrentProject. Other code should go through the property so that
        /// outgoing work is always blasted; only ReadProject touches it directly.
        /// </summary>
        private TProject mVeryPrivateProjectDontUse;
        protected TProject mCurrentProject
        {
            get => mVeryPrivateProjectDontUse;
            // The setter has side effects. It discards all work of the outgoing project and starts
            // analysis on an incoming one that is not null. Assigning null only tears down.
            // ReadProject writes the backing field directly to avoid these effects.
            set
            {
                mVeryPrivateProjectDontUse?.BlastAllWork();
                mVeryPrivateProjectDontUse = value;
                if (mVeryPrivateProjectDontUse != null)
                    RunAnalysis();
            }
        }

        private bool mDatabasesLoaded;
        private CancelTaskProgress mCurrentProgress;

        #endregion

        #region Constructor

        protected Controller(string fileExtension, string subProgram = null)
        {
            mUndoRedoManager = new UndoRedoManager<UndoRedoItem<TProject>>();
            mProjectFile = new ProjectFile(
                (path, filter) => this.Write(path, true, filter),
                this.Read,
                fileExtension,
                FileDescription,
                ProductName,
                MajorVersion,
                subProgram);
            mUserMetrics = new UserMetrics();
        }

        #endregion

        /// <summary>
        /// Clear the current project, the undo/redo history and any progress, and force the project file closed.
        /// </summary>
        protected virtual void ResetProjectData()
        {
            // Assigning null through the property blasts all work of the old project.
            mCurrentProject = default(TProject);
            mUndoRedoManager = new UndoRedoManager<UndoRedoItem<TProject>>();
            // Forced close without asking, so unsaved changes are dropped.
            mProjectFile.Close(ProjectFile.CloseOption.SilentForceClose);
            CurrentProgress = null;
        }

        /// <summary>
        /// Build a project change message that carries an error.
        /// </summary>
        /// <param name="error">Error message.</param>
        /// <returns></returns>
        private TChange ProjectError(string error)
        {
            TChange change = MakeProjectChange();
            change.ErrorMsg = error;
            return change;
        }

        #region Initial Startup Methods

        public LaunchAction Startup(string[] args)
        {
            if (this.InitializeData())
            {
                return this.ProcessCommandLine(args);
            }
            else
                return LaunchAction.Exit;
        }

        protected abstract TProject MakeProject();
        protected abstract TChange MakeProjectChange();
        protected abstract TChange MakeDataChange();
        protected abstract TChange MakeSaveChange();
        protected abstract bool InitializeData();
        protected abstract LaunchAction ProcessCommandLine(string[] args);
        protected abstract void LoadSettings();
        protected abstract void SaveSettings();
        protected abstract string GetLastOpenPath();
        protected abstract void SetLastOpenPath(string defaultPath);
        protected abstract void Write(BinaryWriter stream, bool writeLayout, int filter);
        protected abstract void Write(TProject proj, BinaryWriter stream, bool writeLayout);
        protected abstract string Read(BinaryReader stream);

        /// <summary>
        /// Check to see if the application crashed during use. If so then offer to open recovery project
        /// </summary>
        /// <returns></returns>
        protected LaunchAction? CheckCrashProtection()
        {
            string returnName = RecoveryFile.Instance.FindCrashProtectionProject(mProjectFile.FileExtension);
            if (!string.IsNullOrEmpty(returnName) && mUI.AskQuestion("We found a crash-recovery project. Would you like to open it?"))
            {
                // Opened without adding to recent files. If this fails, null is returned so the
                // caller can fall through to other launch checks.
                if (OpenProject(returnName, false, false, true))
                    return LaunchAction.Normal;
            }
            return null;
        }

        /// <summary>
        /// Check to see if there is only one command line argument and if so then try to open that file.
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        protected LaunchAction? CheckProjectOpen(string[] args)
        {
            // are we opening a project
            if (args != null && args.Length == 1)
            {
                string dropFile = args[0];
                // The extension check is a case-insensitive substring match, so a name that only
                // contains the extension somewhere also passes. Only a single argument is
                // considered.
                if (!string.IsNullOrEmpty(dropFile) && dropFile.ToLower().Contains(mProjectFile.FileExtension) && File.Exists(dropFile))
                {
                    if (OpenProject(dropFile, false, true, true))
                        return LaunchAction.Normal;
                }
            }
            return null;
        }

        /// <summary>
        /// Opens a new project; this should only be used for non-command line startups.
        /// </summary>
        /// <returns>Normal launch action.</returns>
        protected LaunchAction DefaultLaunch()
        {
            NewProject();
            return LaunchAction.Normal;
        }

        /// <summary>
        /// Start the load process for the shape databases and set up how to tell the UI that we have data
        /// </summary>
        protected void LoadShapesAsync()
        {
            // Captured on the calling thread, normally the UI thread, so the completion handler
            // below runs there.
            var homeThread = TaskScheduler.FromCurrentSynchronizationContext();
            ShapeDatabase.LoadDatabaseAsync(
                x =>
                {
                    // The load callback may run on a worker thread. The result is posted back to
                    // the home thread, so DatabasesLoaded and the UI message are updated there.
                    Task MySendMessage = new Task(() =>
                    {
                        DatabasesLoaded = CheckErrors(x);
                        mUI?.BroadcastChangeMessage(MakeDataChange());
                    });
                    MySendMessage.Start(homeThread);
                    Log.Information("ShapeDatabase Finished");
                },
                true);
        }

        /// <summary>
        /// True if databases are loaded. False if there are any errors with the databases.
        /// </summary>
        /// <remarks>
        /// Write protected for the UI.
        /// </remarks>
        public bool DatabasesLoaded
        {
            get => mDatabasesLoaded;
            private set => mDatabasesLoaded = value;
        }

        /// <summary>
        /// Check for installed printers and return an error if printing is not possible.
        /// </summary>
        /// <returns>A valid list for use in CheckErrors or similar.</returns>
        protected static IReadOnlyList<BaseDataError> InitPrinters()
        {
            // No printers counts as an error that requires closing, because the last constructor
            // argument is true.
            return HavePrinters() ? ImmutableList<BaseDataError>.Empty :
                new BaseDataError("No printers are currently installed", "Install at least one printer and make sure you have a default printer set up.", "Control Panel", "", true).SequenceOne().ToList();
        }

        /// <summary>
        /// Check to see if there are any errors reported.
        /// </summary>
        /// <param name="errors"> List of errors to check.</param>
        /// <returns>True if there are no errors</returns>
        protected static bool CheckErrors(IReadOnlyList<BaseDataError> errors)
        {
            BaseDataError.ShowErrors(errors);
            // Null entries are ignored. Only errors marked ProgramNeedsToClose make this false, so
            // warnings are shown but do not fail. An empty list gives true.
            return errors.All(e => e == null || !e.ProgramNeedsToClose);
        }

        /// <summary>
        /// Perfrom all initialization steps and abort if any errors.
        /// </summary>
        /// <param name="toInit">array of Initialization functions.</param>
        /// <returns></returns>
        protected static bool InitializeData(params Func<IReadOnlyList<BaseDataError>>[] toInit)
        {
            // Stops at the first initializer whose errors require closing, so later initializers
            // do not run. An empty array gives true.
            foreach (var item in toInit)
            {
                if (Initialize(item) == false)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Wrapper to show and check for errors for one function.
        /// </summary>
        /// <param name="init">function to check for errors.</param>
        /// <returns> True if no errors were reported.</returns>
        protected static bool Initialize(Func<IReadOnlyList<BaseDataError>> init)
        {
            return CheckErrors(init());
        }

        #endregion

        #region Base Controller Overrides

        /// <summary>
        /// Read only build number from product information.
        /// </summary>
        public static string BuildNumber => Product.Information.BuildNumber;

        /// <summary>
        /// Read only product name from product information.
        /// </summary>
        public static string ProductName => Product.Information.Name;

        /// <summary>
        /// Read only product version from product information.
        /// </summary>
        public static string MajorVersion => Product.Information.MajorVersion;

        /// <summary>
        /// Product's File Type Label
        /// </summary>
        protected virtual string FileDescription => ProductName + " project file";

        #endregion

        #region Project Manipulation

        /// <summary>
        /// File name without path information of the current open project, null if project is not open.
        /// </summary>
        public string CurrentFileName => IsProjectOpen ? mProjectFile.CurrentName : null;

        /// <summary>
        /// Full path and file information of the current project, null if project is not open.
        /// </summary>
        public string FullFileName => IsProjectOpen ? mProjectFile.FullFileName : null;

        /// <summary>
        /// Full path and file information of the current project, null if project is not open.
        /// </summary>
        public string FullFileNameAndPath => IsProjectOpen ? mProjectFile.FullFileNameAndPath : null;

        /// <summary>
        /// Controls the project's recent file list.
        /// </summary>
        public RecentFileList RecentFiles => mProjectFile?.RecentFiles;

        /// <summary>
        /// Set a message to warn the user before we lose their work.
        /// </summary>
        public void SetModificationWarning()
        {
            mProjectFile?.SetModificationWarning();
        }

        /// <summary>
        /// Create new project, clear data, close active projec.
        /// If the current project is currently been modified, give the user the option to save or cancel.
        /// </summary>
        /// <returns>true if project is ready to use.</returns>
        public bool NewProject()
        {
            Log.Information("NewProject called");
            var retflg = true;
            if (IsProjectOpen)
                retflg = CloseProject(ProjectFile.CloseOption.AskToSave);
            if (retflg)
            {
                // The undo history must already be empty here: either no project was open, or
                // CloseProject reset it through ResetProjectData.
                Debugging.AssertCondition(mUndoRedoManager != null && mUndoRedoManager.UndoCount == 0, "undo/redo manager must exist and undo count must be zero");
                // Assigning through the property starts analysis on the new project.
                mCurrentProject = MakeProject();
                this.LoadSettings();
                Log.Information("Started new project.");
                BroadcastProjectChange();
            }
            return retflg;
        }

        /// <summary>
        /// Open specified project or prompt user for which project to be open.
        /// </summary>
        /// <param name="filePathAndName">Optional file to be open. Null will cause the application to bring up the file dialog box.</param>

        public bool OpenProject(string filePathAndName = null, bool isExample = false, bool addToRecentFiles = true, bool runAnalysis = true)
        {
            Log.Information("OpenProject called");
            BroadcastBusy(true);

            var retflg = false;

            // Opening always first closes the current project through NewProject, which may ask to
            // save. If the user cancels that, nothing is opened and false is returned.
            if (NewProject())
            {
                string defaultPath = null;
                // The last-used folder is only offered when a dialog will be shown for a
                // non-example file. A blank stored path is treated as no default.
                if (!isExample && filePathAndName == null)
                {
                    defaultPath = GetLastOpenPath();
                    if (string.IsNullOrWhiteSpace(defaultPath))
                        defaultPath = null;
                }

                if (!mProjectFile.Open(filePathAndName, defaultPath, isExample, addToRecentFiles))
                {
                    // LastError is read before ResetProjectData, because the forced close there
                    // may change it. A null error means the user cancelled the dialog.
                    string err = mProjectFile.LastError;
                    ResetProjectData();
                    if (err != null)
                    {
                        Log.Error("Open project failed.");
                        BroadcastFailure(err);
                    }
                    else
                    {
                        Log.Information("Open project was canceled");
                        BroadcastProjectChange();
                    }
                }
                else
                {
                    // Non-short-circuit '&' on two bools. The result is the same as with '&&'.
                    if (!isExample & addToRecentFiles)
                        HistoryFiles.UpdateHistoryFiles(mProjectFile.FullFileName, stream => Write(stream, false, 0));
                    SetLastOpenPath(mProjectFile.DefaultPath);
                    Log.Information("Opened project: " + mProjectFile.FullFileNameAndPath);
                    retflg = true;
                    // Analysis is run again here even though NewProject's assignment to
                    // mCurrentProject already started it, presumably because the file contents are
                    // only loaded by Open.
                    if (runAnalysis)
                        RunAnalysis();
                    BroadcastProjectChange();
                }
            }
            // Always sent, pairing with the BroadcastBusy above, whether the open succeeded,
            // failed or was cancelled.
            BroadcastReady();
            return retflg;
        }

        /// <summary>
        /// Closes the project and optionally prompts the user.
        /// </summary>
        /// <param name="option">How to close file</param>
        public bool CloseProject(ProjectFile.CloseOption option)
        {
            Log.Information("CloseProject called");
            // Settings are saved even when the close is then cancelled or fails.
            SaveSettings();

            // A false result with a null LastError means the user cancelled. In that case the
            // project data is kept and no failure is broadcast.
            if (!mProjectFile.Close(option))
            {
                if (mProjectFile.LastError != null)
                {
                    Log.Error("close project failed");
                    BroadcastFailure(mProjectFile.LastError);
                }
                else
                {
                    Log.Information("close project was canceled");
                }

                return false;
            }
            Log.Information("closed project");
            ResetProjectData();
            BroadcastProjectChange();
            return true;
        }

        /// <summary>
        /// Save project with full path and file name, if none, ask for filename.
        /// </summary>
        /// <returns></returns>
        public bool SaveProject()
        {
            Log.Information("SaveProject");
            return OnSave(mProjectFile.Save());
        }

        /// <summary>
        /// Save project with full path and file name, if none and filename is null, ask for filename.
        /// </summary>
        /// <param name="filePathAndName">Optional full file name and path, suppresses dialog box.</param>
        /// <returns></returns>
        public bool SaveProjectAs(string filePathAndName = null)
        {
            Log.Information("SaveProjectAs");
            return OnSave(mProjectFile.SaveAs(ref filePathAndName, GetExtraFilters()));
        }

        private bool OnSave(bool status)
        {
            if (status)
            {
                // After a successful save the undo and redo history is discarded, so edits made
                // before the save cannot be undone.
                mUndoRedoManager.FlushAll();
                Log.Information("Saved project: " + mProjectFile.FullFileNameAndPath);
                BroadcastProjectSave();
                return true;
            }
            else
            {
                if (mProjectFile.LastError != null)
                {
                    Log.Error("Save failed");
                    BroadcastFailure(mProjectFile.LastError);
                }
                else
                {
                    Log.Information("Save was canceled");
                }
                return false;
            }
        }

        /// <summary>
        /// Go through the current project list and open the project specified by the direction.
        /// </summary>
        public void OpenNext()
        {
            FileCycler.Next(FullFileNameAndPath, p => OpenProject(p, false, false, true));
        }

        /// <summary>
        /// Single path and file name of first most recent file, null if the list is empty.
        /// </summary>
        /// <returns></returns>
        protected string MostRecentFile()
        {
            return RecentFiles.GetRecentFiles().FirstOrDefault();
        }

        protected virtual IEnumerable<string> GetExtraFilters() => Enumerable.Empty<string>();
        #endregion

        #region UI communication
        /// <summary>
        /// Check if there is an active project
        /// </summary>
        public bool IsProjectOpen => mCurrentProject != null;

        /// <summary>
        /// Set the ui broadcaster object that controller will communicate with.
        /// </summary>
        /// <param name="ui">Broadcaster object that receives commands from controller.</param>
        public void SetUI(IMessageBroadcaster<TChange> ui)
        {
            mUI = ui.TeeAssertObject("ui sent to SetUI");
        }

        /// <summary>
        /// Broadcast new dataset that represents all change messages to the broadcaster object.
        /// </summary>
        protected void BroadcastProjectChange()
        {
            BroadcastChangeMessage(this.MakeProjectChange());
        }

        protected void BroadcastProjectSave()
        {
            BroadcastChangeMessage(this.MakeSaveChange());
        }

        private void BroadcastSelectionChange(TChange change)
        {
            BroadcastChangeMessage(change);
        }

        /// <summary>
        /// Broadcast new dataset that represents all change messages to the broadcaster object.
        /// </summary>
        /// <param name="change"></param>
        protected void BroadcastChangeMessage(TChange change)
        {
            mUI?.BroadcastChangeMessage(change);
        }

        /// <summary>
        /// Broadcast new dataset to the broadcaster object that represents the error message of failed operation.
        /// </summary>
        /// <param name="error"></param>
        protected void BroadcastFailure(string error)
        {
            Debugging.AssertString(error, "should be an error");
            Log.Information("Command Failed: " + error);
            BroadcastChangeMessage(ProjectError(error));
            // Exact match with the marker Command uses for a cancelled operation. A cancel still
            // sends an error change message but shows no failure to the user.
            if (error != "**CANCEL**")
                mUI?.BroadcastFailure(error);
        }

        /// <summary>
        /// Broadcast a signal to the broadcaster object to report that the server is currently doing work
        /// </summary>
        protected void BroadcastBusy(bool expectLong)
        {
            mUI?.BroadcastBusy(expectLong);
        }

        /// <summary>
        /// Broadcast a signal to the broadcaster object to report that the server is no longer busy and ready for more work.
        /// </summary>
        protected void BroadcastReady()
        {
            mUI?.BroadcastReady();
        }

        /// <summary>
        /// Broadcast a message to the broadcaster object that will appear on the status bar
        /// </summary>
        /// <param name="msg"></param>
        protected void BroadcastMessage(string msg)
        {
            mUI?.BroadcastMessage(msg);
        }
        #endregion

        #region Work

        public CancelTaskProgress CurrentProgress
        {
            get => mCurrentProgress;
            private set => mCurrentProgress = value;
        }

        /// <summary>
        /// Start a progress meter for a particular operation
        /// </summary>
        /// <param name="description"></param>
        /// <param name="expectLong">The work to do is expected to be long.</param>
        protected void StartProgress(string description, bool expectLong)
        {
            CurrentProgress = CancelTaskProgress.Build(description, "Working");
            BroadcastBusy(expectLong);
        }

        /// <summary>
        /// End progress meter for operation
        /// </summary>
        protected void EndProgress()
        {
            CurrentProgress = null;
            BroadcastReady();
        }

        #endregion

        #region Undo/Redo
        /// <summary>
        /// start and undoable command, this will clone the project so it is ready for any changes we want to make
        /// </summary>
        /// <param name="level">undo/redo valve level</param>
        /// <param name="description">human readable desrciption of the action for use in the undo/redo list</param>
        /// <returns></returns>
        private UndoRedoItem<TProject> StartCmd(UndoRedoLevel level, string description, bool expectLong)
        {
            Log.Information("Start Command: " + description);
            Debugging.AssertObject(mCurrentProject, "The project is not open");
            UndoRedoItem<TProject> forUndo = CloneProject(level, description);
            StartProgress(description, expectLong);
            return forUndo;
        }

        /// <summary>
        /// end a command that is undoable, this will start any processing of change messages and put the old version of the project on the undo stack
        /// </summary>
        /// <param name="forUndo"></param>
        /// <param name="change"></param>
        /// <returns></returns>
        private bool FinishCmd(UndoRedoItem<TProject> forUndo, TChange change)
        {
            // From here on the command can no longer be cancelled, because its result is being
            // committed or rolled back.
            if (CurrentProgress != null)
                CurrentProgress.CanCancel = false;
            // A change with no error message counts as success. Success pushes the pre-command
            // snapshot onto the undo stack and marks the file as modified; failure restores that
            // snapshot, so a failed command leaves the project and the undo history unchanged.
            if (string.IsNullOrWhiteSpace(change.ErrorMsg))
            {
                // Command always supplies a snapshot. The null check on the next line guards
                // builds where this assertion does not stop execution.
                Debugging.CheckCondition(forUndo != null);
                if (forUndo != null) mUndoRedoManager.PushUndo(forUndo);
                if (change.Warning != null)
                {
                    mUI.BroadcastMessage(change.Warning);
                    Log.Warning("warning: " + change.Warning);
                }
                // Marks the file as modified so the user is warned before the work is lost.
                mProjectFile?.SetModificationWarning();
                BroadcastChangeMessage(change);
            }
            else
            {
                Log.Warning("Command failed to complete. " + change.ErrorMsg);
                Debugging.CheckCondition(forUndo != null);
                // Rolls back to the state captured by StartCmd before the operation ran. This also
                // runs on a cancel, which arrives here as the "**CANCEL**" error.
                ReadProject(forUndo);
                BroadcastFailure(change.ErrorMsg);
            }
            // Progress ends on both paths, so the busy state set by StartCmd is always cleared.
            EndProgress();
            return string.IsNullOrWhiteSpace(change.ErrorMsg);
        }

        /// <summary>
        /// Is there any data on the undo stack.
        /// </summary>
        public bool CanUndo => mUndoRedoManager.CanUndo;

        /// <summary>
        /// Get a list of all undo items.
        /// </summary>
        public IReadOnlyList<string> UndoItems => mUndoRedoManager.UndoItems.Select(i => i.Description).ToList();

        /// <summary>
        /// Restore the project to the last state.
        /// </summary>
        public void Undo()
        {
            if (CanUndo)
            {
                InternalUndo();
                Log.Information("Undo completed");
                BroadcastProjectChange();
            }
            else
                BroadcastMessage("Cannot undo, the undo stack is empty.");
        }

        /// <summary>
        /// Undo a number of operations.  Accepts the number of undo operation in the stack to be reset.
        /// </summary>
        /// <param name="operationCount"></param>
        public void Undo(int operationCount)
        {
            Debugging.AssertCondition(operationCount >= 0, "undo operation count must be positive");
            // A count of 1 goes through Undo so its empty-stack message is used. A count of 0
            // passes the bounds check and undoes nothing, but the project change is still
            // broadcast. Counts larger than the stack are refused as a whole, so there is no
            // partial undo.
            if (operationCount == 1)
            {
                Undo();
            }
            else if (mUndoRedoManager.UndoCount < operationCount)
            {
                BroadcastMessage($"Cannot undo {operationCount} times. There are not that many items on the undo stack.");
            }
            else
            {
                // Each step moves one entry from the undo stack to the redo stack. Broadcasting
                // once after the loop avoids sending a change message for every step.
                for (var i = 0; i < operationCount; i++)
                {
                    InternalUndo();
                }
                Log.Information($"{operationCount} operations undone");
                BroadcastProjectChange();
            }
        }

        private void InternalUndo()
        {
            Debugging.CheckCondition(CanUndo);
            // Guard kept in release builds, where the check on the line above may not stop
            // execution.
            if (!CanUndo)
                return;
            var item = mUndoRedoManager.GetUndo();
            // The current state becomes the redo entry and keeps the level and description of the
            // undone item, so redo restores it at the same level.
            var redo = new UndoRedoItem<TProject>(mCurrentProject, item.Level, item.Description);
            mUndoRedoManager.PushRedo(redo);
            ReadProject(item);
        }

        /// <summary>
        /// Is there any data on the redo stack.
        /// </summary>
        public bool CanRedo => mUndoRedoManager.CanRedo;

        /// <summary>
        /// Get a list of all redo items.
        /// </summary>
        public IEnumerable<string> RedoItems => mUndoRedoManager.RedoItems.Select(i => i.Description).ToList();

        /// <summary>
        /// Re-do the active project.
        /// </summary>
        public void Redo()
        {
            if (CanRedo)
            {
                InternalRedo();
                Log.Information("Redo completed");
                BroadcastProjectChange();
            }
            else
                BroadcastMessage("Cannot redo, the redo stack is empty.");
        }

        /// <summary>
        /// Redo a number of operations.  Accepts the number of redo operation in the stack to be carried out.
        /// </summary>
        /// <param name="operationCount"></param>
        public void Redo(int operationCount)
        {
            Debugging.AssertCondition(operationCount >= 0, "redo operation count must be positive");
            // Mirrors Undo(int). A count of 1 uses Redo, a count of 0 is a no-op that still
            // broadcasts, and an over-large count is refused as a whole.
            if (operationCount == 1)
            {
                Redo();
            }
            else if (mUndoRedoManager.RedoCount < operationCount)
            {
                BroadcastMessage($"Cannot redo {operationCount} times. There are not that many items on the redo stack.");
            }
            else
            {

                for (var i = 0; i < operationCount; i++)
                {
                    InternalRedo();
                }
                Log.Information($"{operationCount} operations redone");
                BroadcastProjectChange();
            }
        }

        private void InternalRedo()
        {
            Debugging.CheckCondition(CanRedo);
            if (CanRedo)
            {
                var item = mUndoRedoManager.GetRedo();
                // Redoing pushes the current state back as an undo entry without clearing redo.
                // Only CloneProject clears redo.
                var undo = new UndoRedoItem<TProject>(mCurrentProject, item.Level, item.Description);
                mUndoRedoManager.PushUndo(undo);
                ReadProject(item);
            }
        }

        /// <summary>
        /// clone the project for use in the undo/redo manager or to do some moderately complex analysis
        /// </summary>
        /// <param name="level">not really necessary here</param>
        /// <returns>the new cloned project or throws</returns>
        protected UndoRedoItem<TProject> CloneProject(UndoRedoLevel level, string description)
        {
            Debugging.AssertObject(mCurrentProject, "No current project to clone.");
            try
            {
                // Snapshots the project as it stands before the command runs. This item is pushed
                // for undo on success, or read back to roll back on failure.
                var newItem = new UndoRedoItem<TProject>(mCurrentProject, level, description);
                // Any new undoable command makes the redo history invalid, so redo is cleared
                // here. If the clone constructor throws, the catch is reached before this line and
                // the redo stack is kept.
                mUndoRedoManager.ClearRedo();
                return newItem;
            }
            catch (Exception e)
            {
                string s = "CloneProject has failed";
                Log.Error(s + e.Message);
                throw new IXRARIXException(s, e);
            }
        }

        /// <summary>
        /// Read the project from the undo stack.
        /// </summary>
        /// <param name="item">UndoRedo containing s saved project.</param>
        protected void ReadProject(UndoRedoItem<TProject> item)
        {
            // Work on the current project is stopped before the swap so nothing keeps writing into
            // the state that is about to be replaced or copied from.
            mCurrentProject.StopAllWork();
            TProject proj = item.MakeProject(MakeProject());
            var old = mVeryPrivateProjectDontUse;
            // Bypasses the mCurrentProject setter on purpose: the setter would call BlastAllWork
            // on the old project and RunAnalysis on the new one, but here the old project's work
            // is still needed so the new one can jump from it.
            mVeryPrivateProjectDontUse = proj;
            // A Reporting-level item reuses all of the old project's work and a Design-level item
            // reuses it up to design. Only after that reuse is the old work blasted, so this order
            // must stay.
            if (item.Level == UndoRedoLevel.Reporting)
            {
                proj.JumpAll(old);
                old.BlastAllWork();
            }
            else if (item.Level == UndoRedoLevel.Design)
            {
                proj.JumpToDesign(old);
                old.BlastAllWork();
            }
            else
            {
                // Any other level, for example Analysis, keeps none of the old results. The old
                // work is blasted and the restored project starts its work again from the
                // beginning.
                old.BlastAllWork();
                proj.RestartAllWork();
            }
        }

        /// <summary>
        /// Clear the active project's undo stack.
        /// </summary>
        protected void ClearUndo()
        {
            mUndoRedoManager.FlushAll();
        }
        #endregion Undo/Redo

        #region Error Handling

        /// <summary>
        /// Report any crash information.
        /// </summary>
        /// <param name="exception"></param>
        public void ReportCrash(Exception exception)
        {
            string saveProject = SaveCrashProject();
            RecoveryFile.Instance.SaveOnCrash(saveProject, mProjectFile.FileExtension);
            // Passes the first of the recovery file or the open project path that is not blank.
            // With neither available, null is passed.
            CrashHandler.HandleCrash(exception, new[] { saveProject, FullFileNameAndPath }.Enumerate().FirstOrDefault(s => !string.IsNullOrWhiteSpace(s)));
        }

        /// <summary>
        /// Write the last project state on the undo stack to a temporary file.
        /// </summary>
        /// <returns>Path of the written file, null if nothing was written.</returns>
        private string SaveCrashProject()
        {
            try
            {
                // Takes the most recent undo snapshot, which is the state before the last command,
                // not the live project. GetUndo removes it from the stack, which does not matter
                // after a crash. With an empty undo stack, nothing is written.
                var item = mUndoRedoManager.CanUndo ? mUndoRedoManager.GetUndo() : null;
                if (item == null)
                    return null;
                TProject proj = item.MakeProject(MakeProject());
                // Fixed name in the temp folder, so each crash overwrites the previous recovery
                // file.
                string path = Path.Combine(Path.GetTempPath(), "StackCrash.vap");
                using (var file = new FileStream(path, FileMode.Create))
                {
                    using (var writer = new BinaryWriter(file))
                    {
                        Write(proj, writer, false);
                    }
                }
                return path;
            }
            catch
            {
            }
            return null;
        }

        #endregion

        #region Selection

        /// <summary>
        /// Action to remove the selected state of all currently selected items in the project data
        /// </summary>
        public void UnselectAll()
        {
            // Skipped when nothing is selected, so no needless change message is broadcast.
            if (mCurrentProject.HaveSelection)
            {
                var change = mCurrentProject.UnselectAllData();
                BroadcastSelectionChange(change);
                Log.Information("Unselect All");
            }
        }

        /// <summary>
        /// Action to invert the selected state of all items in the project data
        /// </summary>
        public void InvertSelection()
        {
            var change = mCurrentProject.InvertSelection();
            BroadcastSelectionChange(change);
            Log.Information("Invert Selection");
        }

        /// <summary>
        /// Action to change the selected state of items in the project data
        /// </summary>
        /// <param name="item">Item to select or unselect</param>
        public void ChangeSelection(BaseData item)
        {
            // Ctrl and Shift state are read from the UI at the moment of the call.
            ChangeSelection(item, mUI.IsControlKeyDown, mUI.IsShiftKeyDown);
        }


        /// <summary>
        /// Action to change the selected state of items in the project data
        /// </summary>
        /// <param name="item">Item to select or unselect</param>
        public void ChangeSelection(BaseData item, bool isCtrlKeyDown, bool isShiftKeyDown)
        {
            var change = mCurrentProject.ChangeSelection(item, isCtrlKeyDown, isShiftKeyDown);
            Log.Information("ChangeSelection: " + item.Name + (item.IsSelected ? " On" : " Off"));
            BroadcastSelectionChange(change);
        }

        /// <summary>
        /// Action to change the selected state of items in the project data
        /// </summary>
        /// <param name="itemList">list of items to select or unselect</param>
        public void ChangeSelection(IReadOnlyList<BaseData> itemList)
        {
            // Holding Ctrl keeps the previous selection. ToggleSelection always keeps it.
            var dontClearPreviousSelection = mUI.IsControlKeyDown;
            var change = mCurrentProject.ChangeSelection(itemList, dontClearPreviousSelection);
            Log.Information($"ChangeSelection: list of {itemList.Count} items");
            BroadcastSelectionChange(change);
        }

        /// <summary>
        /// Action to change the selected state of items in the project data to their opposit of the current state.
        /// </summary>
        /// <param name="itemList">list of items to select or unselect</param>
        public void ToggleSelection(IReadOnlyList<BaseData> itemList)
        {
            var change = mCurrentProject.ChangeSelection(itemList, true);
            Log.Information($"ToggleSelection: list of {itemList.Count} items");
            BroadcastSelectionChange(change);
        }
        #endregion

        #region Analysis

        /// <summary>
        /// Act to start work for the project.
        /// </summary>
        public void RunAnalysis()
        {
            mCurrentProject.RestartAllWork();
        }

        /// <summary>
        /// Act to delete all analysis results.
        /// </summary>
        public void DeleteAllResults()
        {
            mCurrentProject.BlastAllWork();
        }
        #endregion

        #region Command Call Helpers
        /// <summary>
        /// Call a member function or expression that changes the current project with full error handling including undo/redo and change messages.
        /// </summary>
        /// $include Controller_Command.md
        /// <param name="level">The level at which the undo entry is placed.</param>
        /// <param name="title">Human readable title for the operation added to the undo stack.</param>
        /// <param name="operation">Member function or lambda expression to change the project.</param>
        /// <param name="expectLong">If the operation expected to take a long time, show wait cursor</param>
        /// <returns></returns>
        protected bool Command
            (
                UndoRedoLevel level,
                string title,
                Func<TChange> operation,
                bool expectLong
            )
        {
            // The snapshot is taken before the operation runs, so the undo entry holds the
            // pre-change state. StartCmd asserts that a project is open.
            var forUndo = StartCmd(level, title, expectLong);
            TChange m;
            try
            {
                m = operation();
            }
            catch (OperationCanceledException)
            {
                m = ProjectError("**CANCEL**");
            }
            catch (Exception e)
            {
                m = ProjectError(ExceptionError(title, e));
            }
            return FinishCmd(forUndo, m);
        }

        /// <summary>
        /// Call a member function or expression that changes the current project with full error handling including undo/redo and change messages.
        /// </summary>
        /// <typeparam name="T">Type of member function argument.</typeparam>
        /// $include Controller_Command.md
        /// <param name="level">The level at which the undo entry is placed.</param>
        /// <param name="title">Human readable title for the operation added to the undo stack.</param>
        /// <param name="operation">Member function or lambda expression to change the project.</param>
        /// <param name="input">Input to the member function </param>
        /// <param name="expectLong">If the operation expected to take a long time, show wait cursor</param>
        /// <returns></returns>
        protected bool Command<T>(
                UndoRedoLevel level,
                string title,
                Func<T, TChange> operation,
                T input,
                bool expectLong = false)
        {
            AssertObject(input, title);
            return Command(level, title, () => operation(input), expectLong);
        }

        /// <summary>
        /// Call a member function or expression that changes the current project with full error handling including undo/redo and change messages.
        /// </summary>
        /// <typeparam name="T1">Type of first argument to operation.</typeparam>
        /// <typeparam name="T2">Type of second argument to operation.</typeparam>
        /// $include Controller_Command.md
        /// <param name="level">The level at which the undo entry is placed.</param>
        /// <param name="title">Human readable title for the operation added to the undo stack.</param>
        /// <param name="operation">Member function or lambda expression to change the project.</param>
        /// <param name="input1">First input to the member function.</param>
        /// <param name="input2">Second input to the member function.</param>
        /// <param name="expectLong">If the operation expected to take a long time, show wait cursor</param>
        /// <returns></returns> 
        protected bool Command<T1, T2>(
        UndoRedoLevel level,
        string title,
        Func<T1, T2, TChange> operation,
        T1 input1,
        T2 input2,
        bool expectLong = false)
        {
            AssertObject(input1, "one", title);
            AssertObject(input2, "two", title);
            return Command(level, title, () => operation(input1, input2), expectLong);
        }

        /// <summary>
        /// Call a member function or expression that changes the current project with full error handling including undo/redo and change messages.
        /// </summary>
        /// <typeparam name="T1">Type of first argument to operation.</typeparam>
        /// <typeparam name="T2">Type of second argument to operation.</typeparam>
        /// <typeparam name="T3">Type of third argument to operation.</typeparam>
        /// $include Controller_Command.md
        /// <param name="level">The level at which the undo entry is placed.</param>
        /// <param name="title">Human readable title for the operation added to the undo stack.</param>
        /// <param name="operation">Member function or lambda expression to change the project.</param>
        /// <param name="i1">First input to the member function.</param>
        /// <param name="i2">Second input to the member function.</param>
        /// <param name="i3">Third input to the member function.</param>
        /// <param name="expectLong">If the operation expected to take a long time, show wait cursor</param>
        /// <returns></returns> 
        protected bool Command<T1, T2, T3>(
        UndoRedoLevel level,
        string title,
        Func<T1, T2, T3, TChange> operation,
        T1 i1,
        T2 i2,
        T3 i3,
        bool expectLong = false)
        {
            AssertObject(i1, "one", title);
            AssertObject(i2, "two", title);
            AssertObject(i3, "three", title);
            return Command(level, title, () => operation(i1, i2, i3), expectLong);
        }

        /// <summary>
        /// Call a member function or expression that changes the current project with full error handling including undo/redo and change messages.
        /// </summary>
        /// $include Controller_Command.md
        /// <param name="title">Human readable title for the operation added to the undo stack.</param>
        /// <param name="operation">Member function or lambda expression to change the project.</param>
        /// <returns></returns>
        protected bool Command(string title, Func<TChange> operation, bool expectLong = false)
        {
            // Overloads without a level default to the Analysis undo level.
            return Command(UndoRedoLevel.Analysis, title, operation, expectLong);
        }

        /// <summary>
        /// Call a member function or expression that changes the current project with full error handling including undo/redo and change messages.
        /// </summary>
        /// <typeparam name="T">Type of member function argument.</typeparam>
        /// $include Controller_Command.md
        /// <param name="title">Human readable title for the operation added to the undo stack.</param>
        /// <param name="operation">Member function or lambda expression to change the project.</param>
        /// <param name="input">Input to the member function.</param>
        /// <returns></returns>
        protected bool Command<T>(string title, Func<T, TChange> operation, T input, bool expectLong = false)
        {
            return Command<T>(UndoRedoLevel.Analysis, title, operation, input, expectLong);
        }

        /// <summary>
        /// Call a member function or expression that changes the current project with full error handling including undo/redo and change messages.
        /// </summary>
        /// <typeparam name="T1">Type of first argument to operation.</typeparam>
        /// <typeparam name="T2">Type of second argument to operation.</typeparam>
        /// $include Controller_Command.md
        /// <param name="title">Human readable title for the operation added to the undo stack.</param>
        /// <param name="operation">Member function or lambda expression to change the project.</param>
        /// <param name="input1">First input to the member function.</param>
        /// <param name="input2">Second input to the member function.</param>
        /// <returns></returns>
        protected bool Command<T1, T2>(string title, Func<T1, T2, TChange> operation, T1 input1, T2 input2, bool expectLong = false)
        {
            return Command<T1, T2>(UndoRedoLevel.Analysis, title, operation, input1, input2, expectLong);
        }

        /// <summary>
        /// The type parameter T is not used by this overload.
        /// </summary>
        protected bool CancelCommand<T>(string title, Func<CancelTaskProgress, TChange> operation, bool expectLong = false)
        {
            return Command(UndoRedoLevel.Analysis, title, () => CancelOperation(c => operation(c)), expectLong);
        }

        protected bool CancelCommand<T>(string title, Func<T, CancelTaskProgress, TChange> operation, T input, bool expectLong = false)
        {
            return Command<T>(UndoRedoLevel.Analysis, title, i => CancelOperation(c => operation(i, c)), input, expectLong);
        }

        protected bool CancelCommand<T1, T2>(string title, Func<T1, T2, CancelTaskProgress, TChange> operation, T1 input1, T2 input2, bool expectLong = false)
        {
            return Command<T1, T2>(UndoRedoLevel.Analysis, title, (a, b) => CancelOperation(c => operation(a, b, c)), input1, input2, expectLong);
        }

        /// <summary>
        /// CurrentProgress was set by StartCmd inside Command, so it is not null here. Cancel is
        /// enabled only while the operation itself runs. If the operation throws, CanCancel stays
        /// true until FinishCmd clears it.
        /// </summary>
        private TChange CancelOperation(Func<CancelTaskProgress, TChange> operation)
        {
            CurrentProgress.CanCancel = true;
            var retval = operation(CurrentProgress);
            CurrentProgress.CanCancel = false;
            return retval;
        }

        /// <summary>
        /// Call a member function or expression that will NOT change the current project with full error handling, no undo/redo and display error dialog.
        /// </summary>
        /// <typeparam name="T">Type of member function argument.</typeparam>
        /// $include Controller_Command.md
        /// <param name="title">Human readable title for the operation added to the undo stack.</param>
        /// <param name="operation">Member function or lambda expression to change the project.</param>
        /// <param name="input">Input to the member function.</param>
        /// <returns></returns>
        protected bool NoUndoCommand<T>(string title, Func<T, string> operation, T input)
        {
            AssertObject(input, title);
            Log.Information(title);
            string error;
            try
            {
                error = operation(input);
            }
            catch (Exception e)
            {
                error = ExceptionError(title, e);
            }
            // A result that is not blank, whether returned or built from an exception, is shown on
            // the status bar instead of in a failure dialog. Nothing is rolled back because the
            // project is not meant to change.
            if (!string.IsNullOrWhiteSpace(error))
            {
                mUI.BroadcastMessage(error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Create a standard exception error message.
        /// </summary>
        /// <param name="title">command title</param>
        /// <param name="e">exception</param>
        /// <returns></returns>
        protected static string ExceptionError(string title, Exception e)
        {
            return title + " failed unexpectedly. Details: " + e.Message + ".";
        }
        #endregion

        /// <summary>
        /// ensure that an input is defined for a command send to the project
        /// </summary>
        /// <param name="o"></param>
        /// <param name="title"></param>
        private static void AssertObject(object o, string title)
        {
            AssertObject(o, null, title);
        }

        private static void AssertObject(object o, string number, string title)
        {
            Debugging.AssertObject(o, "input " + number + " sent to the controller's " + title);
        }

        #region Utilities

        /// <summary>
        /// Open the data folder in explorer
        /// </summary>
        public void OpenCustomDataFolder()
        {
            Process.Start("explorer.exe", DataFolders.GetUserFolder().FullName);
        }
        #endregion
    }
}
