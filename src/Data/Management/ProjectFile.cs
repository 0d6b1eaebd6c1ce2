using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IXRARIX.Core.Licensing;
using IXRARIX.Core.Utility;
namespace IXRARIX.Data.Management
{
    /// <summary> 
    /// Base Class for project specific controllers.
    /// The controller creates and manages all the data associated with a particular
    /// instance of the application.  Most importantly, it provides the data that
    /// a view object will use to create a visual representation of the part of the project
    /// that it represents.  The controller is also responsible for translating user events
    /// or interpreted user gestures into commands or updates to the 
    /// state of the model, which results in updates to any views
    /// </summary>
    public abstract class Controller
    {
        protected Controller()
        {
        }        
        /// <summary>
        /// Can the computer see printers.  In some environments, e.g. citrix,
        /// this is an error and should be handled that way
        /// </summary>
        static public Func<bool> HavePrinters = () => false;
    }
    /// <summary>
    /// This class consolidates a bunch of independent process flows into one,
    /// with some error handling thrown in as well.
    /// Specifically: The user must be able to perform the following tasks :
    ///     Create a new project.
    ///     Control-N via the ribbon bar, or clicking new.
    ///     
    ///     Save the project
    ///     Control-S or by clicking on save button.
    ///     
    ///     Save the project as
    ///     Control-S, clicking save as button, or given a pre-made file (e.g by command line app)
    ///     
    ///     
    ///     Open a proejct File
    ///     tracked by
    ///     Control-O, open button, or recent file button.
    ///     
    ///     Remove a project from recent files
    ///     context menu item, item menu item, and internally when files do not exist.
    ///     
    ///     Do all these jobs safely in light of versioning, file corrupted, and file
    ///     not properly formatted
    /// </summary>
    public class ProjectFile : IReadonlyProjectFile
    {
        #region Data
        readonly string mProgramTitle;
        readonly string mFileExtension;
        readonly string mFileDescription;
        bool mNeedsCloseWarning;
        string mDefaultPath;
        string mCurrentName;
        string mLastError;
        readonly Action<BinaryWriter, int> mWrite;
        readonly Func<BinaryReader, string> mRead;
        readonly RecentFileList mRecentFileList;
        #endregion
        #region Public Interface
        /// <summary>
        /// AskToSave may refuse to close. The other two options always close.
        /// </summary>
        public enum CloseOption
        {
            AskToSave,
            AskToSaveMustClose,
            SilentForceClose,
        }
        public ProjectFile(Action<BinaryWriter, int> write, Func<BinaryReader, string> read,
            string fileExtension, string fileDescription, string programTitle,
            string majorVersion, string subProgram)
        {
            Debugging.AssertObject(write, "write delegate sent to project file was null.");
            Debugging.AssertObject(read, "read delegate sent to project file was null.");
            Debugging.AssertCondition(!string.IsNullOrWhiteSpace(fileExtension), "fileExtension parameter is not valid");
            // Indexing is safe here only because the previous check has already rejected empty
            // input.
            Debugging.AssertCondition(fileExtension[0] == '.', "fileExtension must start with a dot, like '.vap'");
            Debugging.AssertString(programTitle, "program title in ProjectFile constructor cannot be null or empty.");
            mWrite = write;
            mRead = read;
            mFileExtension = fileExtension;
            mFileDescription = fileDescription;
            mProgramTitle = programTitle;
            // Until a file is opened or saved, dialogs and paths start from My Documents.
            mDefaultPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            mCurrentName = null;
            mNeedsCloseWarning = false;
            mLastError = null;
            mRecentFileList = new RecentFileList(programTitle, majorVersion, subProgram);
        }
        public string FileExtension { get { return mFileExtension; } }
        public string FileDescription { get { return mFileDescription; } }
        public string DefaultPath         // e.g. 'c:\myDocuments\myDir'
        {
            get { return mDefaultPath; }
            set { mDefaultPath = value; }
        }
        /// <summary>
        /// The extension is stripped, so FullFileName has to add it back.
        /// </summary>
        public string CurrentName { get { return mCurrentName; } }    // e.g. 'foo' - no extension
        public string LastError { get { return mLastError; } }
        public string FullFileName          // e.g. 'foo.vap'
        {
            get
            {
                // Both a null and an empty CurrentName show 'Unsaved'.
                return CurrentName != null && CurrentName.Length > 0 ?
                    CurrentName + FileExtension
                    : "Unsaved";
            }
        }
        public string FullFileNameAndPath   // e.g.  'c:\myDocuments\myDir\foo.vap'
        {
            get
            {
                // Null only when no name is set. An empty name still yields a path ending in
                // 'Unsaved'.
                return CurrentName != null ? Path.Combine(DefaultPath, FullFileName) : null;
            }
        }
        public RecentFileList RecentFiles { get { return mRecentFileList; } }
        public void SetModificationWarning()
        {
            mNeedsCloseWarning = true;
        }
        /// <summary>
        /// Save the data of the current project
        /// </summary>
        /// <returns>true if the current project is saved (changes can be lost)</returns>
        public bool Save()
        {
            var success = true;
            // With no name yet, the empty path makes SaveAs show the dialog, so both the location
            // and the filter come from the user.
            if (string.IsNullOrWhiteSpace(CurrentName))
            {
                var fileNameAndPath = "";// empty string - let the user decide all aspects of save
                success = SaveAs(ref fileNameAndPath, Enumerable.Empty<string>());
            }
            else
            {
                // Filter 0 is always used when re-saving under the current name.
                success = WriteProjectData(0);
                if (success)
                {
                    mNeedsCloseWarning = false;
                    mRecentFileList.InsertFile(FullFileNameAndPath);
                }
            }
            return success;
        }
        /// <summary>
        /// Save the content of the current project to a file
        /// </summary>
        /// <param name="fileNameAndPath">file to write to</param>
        /// <param name="filter">selected file type.</param>        
        /// <returns>true on success, false if something went wrong</returns>
        public bool SaveAs(ref string fileNameAndPath, int filter)
        {
            Debugging.AssertString(fileNameAndPath, "specify file path");

            var success = false;
            try
            {
                // For example, 'c:\dir\foo.vap' gives DefaultPath 'c:\dir' and CurrentName 'foo'.
                FileInfo fileInfo = new FileInfo(fileNameAndPath);
                mDefaultPath = fileInfo.DirectoryName;
                mCurrentName = Path.GetFileNameWithoutExtension(fileInfo.Name);
                // The name and path are taken from the new file before writing. If the write
                // fails, the project still points at the new file and the close warning stays set.
                if (WriteProjectData(filter))
                {
                    success = true;
                    mNeedsCloseWarning = false;
                    mRecentFileList.InsertFile(FullFileNameAndPath);
                }
            }
            catch (Exception e) // creating new file stream
            {
                if ( e is FileNotFoundException)
                {
                    mLastError = "Invalid file path.";
                }
                else
                {
                    mLastError = "File has been corrupted: " + e.Message;
                }
            }

            return success;
        }
        public bool SaveAs(ref string fileNameAndPath, IEnumerable<string> filters)
        {
            var filter = 0;
            // Only a null or empty path opens the dialog. A null return means the user cancelled,
            // which gives false with nothing written. The chosen path is passed back through the
            // ref parameter.
            if (string.IsNullOrEmpty(fileNameAndPath))
            {
                fileNameAndPath = ProjectFile.ShowSaveAsFileDialog(this, filters, out filter);
            }
            return fileNameAndPath != null && SaveAs(ref fileNameAndPath, filter);
        }
        public delegate string OpenDelegate(IReadonlyProjectFile file, string directoryPath);
        public delegate string SaveAsDelegate(IReadonlyProjectFile file, IEnumerable<string> extraFilters, out int filterIndex);
        /// <summary>
        /// These defaults fail a debug check and return null, which reads as a cancelled dialog.
        /// The hosting UI must assign real implementations before Open or SaveAs shows a dialog.
        /// </summary>
        public static OpenDelegate ShowOpenFileDialog = InitialOpen;
        public static SaveAsDelegate ShowSaveAsFileDialog = InitialSave;
        public static Action<BinaryReader> ScrapeOffLegacyFileImage = InitialScrapeOffFileImage;

        /// <summary>
        /// Open a new project.  Use specific files overrides start dir.
        /// </summary>
        /// <param name="fileNameAndPath">specific file overrides showFileDialog choice</param>
        /// <param name="directoryPath">default is MyDocuments</param>
        /// <returns>true if the project was successfully opened</returns>
        public bool Open(string fileNameAndPath, string directoryPath, bool asExample, bool addToRecentFiles)
        {
            // A caller gives either an explicit file or a start directory for the dialog, never
            // both.
            Debugging.AssertCondition(directoryPath == null || fileNameAndPath == null, "specify a file or a start directory, but not both");
            var success = false;
            if (fileNameAndPath == null)
            {
                if ( asExample )
                {
                    // Asking for an example replaces any given start directory with the Examples
                    // folder next to the executable.
                    directoryPath = Path.Combine(IXRARIX.Core.Utility.DataFolders.ExecutingDirectory().FullName, "Examples");
                }
                fileNameAndPath = ProjectFile.ShowOpenFileDialog(this, directoryPath);
            }
            if (fileNameAndPath != null)
            {
                try
                {
                    FileInfo fileInfo = new FileInfo(fileNameAndPath);
                    mDefaultPath = fileInfo.DirectoryName;
                    mCurrentName = Path.GetFileNameWithoutExtension(fileInfo.Name);
                    if ( ReadProjectData () )
                    {
                        mNeedsCloseWarning = false;
                        success = true;
                        // Examples are never added to the recent list, so they do not look like
                        // user projects.
                        if ( !asExample && addToRecentFiles )
                        {
                            mRecentFileList.InsertFile(FullFileNameAndPath);
                        }
                    }
                }
                catch
                {
                    mLastError = "Invalid file path.";
                }
            }
            return success;
        }
        public bool Close(CloseOption option)
        {
            var wasSaved = true;
            if (mNeedsCloseWarning && option != CloseOption.SilentForceClose)
            {
                // A null answer means Cancel. A No answer leaves wasSaved true, so unsaved changes
                // are discarded without saving.
                var answer = Core.Utility.MessageBoxLink.AskYesNoOrCancel.Invoke("Current project is not saved. Save before closing?", this.mProgramTitle);
                if (answer == null)
                {
                    wasSaved = false;
                }
                else if (answer.Value)
                {
                    wasSaved = Save();
                }
                
            }
            // AskToSave closes only if nothing is pending or the save succeeded.
            // AskToSaveMustClose closes even after Cancel or a failed save, and SilentForceClose
            // never asks.
            if (wasSaved || option != CloseOption.AskToSave)
            {
                mCurrentName = null;
                return true;
            }
            {
                return false;
            }
        }
        #endregion
        #region Private Interface
        static string InitialOpen(IReadonlyProjectFile file, string directoryPath)
        {
            Debugging.CheckCondition(false);
            return null;
        }
        static string InitialSave(IReadonlyProjectFile file, IEnumerable<string> extraFilters, out int filterIndex)
        {
            Debugging.CheckCondition(false);
            filterIndex = 0;
            return null;
        }
        static void InitialScrapeOffFileImage(BinaryReader reader)
        {
            Debugging.CheckCondition(false);
        }
        bool WriteProjectData(int filter)
        {
            return Work<BinaryWriter>(Nuke,
                FileMode.Create, FileAccess.Write, 
                s => new BinaryWriter(s),
                s => { mWrite(s, filter); return null;}, "Saving to {0} failed. Details {1}.");
        }
        bool ReadProjectData()
        {
            return Work<BinaryReader>( () => { },
                FileMode.Open, FileAccess.Read,
                s => new BinaryReader(s),
                ReadAndScrape, "Opening {0} failed. Details: {1}. Please verify that you have the latest build installed.");
        }
        /// <summary>
        /// The legacy image is consumed before mRead runs, so mRead always starts reading just past
        /// it.
        /// </summary>
        string ReadAndScrape(BinaryReader s)
        {
            ScrapeOffLegacyFileImage(s);
            return mRead(s);
        }
        /// <summary>
        /// Shared by read and write. A null result from work means success, and any other string is
        /// the error message. Both the text and exceptions end up in LastError and the log, so
        /// callers only need to check the returned flag.
        /// </summary>
        bool Work<T>(Action cleanup, FileMode mode, FileAccess access, Func<FileStream,T> wrap, Func<T, string> work, string errorFmt) where T : IDisposable
        {
            // Reset first so a stale message from an earlier call cannot turn this call into a
            // failure.
            mLastError = null;

            try
            {
                // Cleanup runs inside the try, so a failure while deleting the old file is
                // reported like any other write failure.
                cleanup();                                
                using (var stream = new FileStream(FullFileNameAndPath, mode, access))
                using (var writer = wrap(stream))
                mLastError = work(writer);
            }
            catch (Exception e)
            {
                mLastError = string.Format(errorFmt, FullFileNameAndPath, e.Message);
            }
            if (mLastError != null)
            {
                IXRARIX.Core.Utility.Log.Error(mLastError);
            }

            return mLastError == null;
        }
        void Nuke()
        {
            if (File.Exists(FullFileNameAndPath))
            {
                File.Delete(FullFileNameAndPath);
            }
        }
        static ProjectFile()
        {

        }
        #endregion
    }
}
