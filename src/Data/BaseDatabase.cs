/*
 * Loads a named data set from XML files in two passes, first from the product's own folder and
 * then from the user's folder, handing each file's root element to SetData in the derived class.
 * After both passes, FinishSafely runs for any post-processing, and failures along the way are
 * turned into BaseDataError entries rather than rethrown. SetNeedToClose then flags which errors
 * must close the program, and product-folder errors are returned only when flagged; ItemCount,
 * supplied by the subclass, decides whether the data set is empty.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using IXRARIX.Core.Utility;
using static IXRARIX.Core.Utility.Log;

namespace IXRARIX.Data
{
    public abstract class BaseDatabase
    {
        private string mDatabaseName;

        protected BaseDatabase(string databaseName)
        {
            mDatabaseName = databaseName;
        }


        protected IReadOnlyList<BaseDataError> ReadDatabase()
        {
            Stopwatch stopWatch = Stopwatch.StartNew();

            var errorsASS = ReadDatabase(false);
            var errorsUser = ReadDatabase(true);

            try
            {
                FinishSafely();
            }
            catch (Exception e)
            {
                // A FinishSafely failure has no file or origin, so unless it is a
                // DataFileException, the generic error is built with the user folder path, because
                // a null userFile does not equal false.
                var error = HandleReadException(e, null);
                if (error != null)
                {
                    errorsUser.Add(error);
                }
            }

            // Runs after FinishSafely so that IsEmpty reflects the final item count.
            SetNeedToClose(errorsASS);
            SetNeedToClose(errorsUser);

            // Product-folder errors are kept only when flagged; with the base SetNeedToClose, that
            // means only when the database ended up empty, while user errors are returned either
            // way.
            errorsASS = errorsASS.Where(e => e.ProgramNeedsToClose).ToList();

            stopWatch.Stop();
            Information("Loading the {0} database took {1} milliseconds", mDatabaseName, stopWatch.ElapsedMilliseconds);
            Information("At total of {0} items were read", ItemCount);

            return errorsASS.Concat(errorsUser).ToList();
        }

        protected virtual List<BaseDataError> ReadDatabase(bool user)
        {
            var errors = new List<BaseDataError>();

            try
            {
                foreach (FileInfo file in GetFiles(user))
                {
                    try
                    {
                        XElement xdata = LoadFile(file);

                        if (xdata != null)
                        {
                            SetData(user, xdata, file);
                        }
                    }
                    catch (Exception exception)
                    {
                        // A bad file is recorded and skipped so the remaining files still load.
                        errors.Add(HandleReadException(exception, user, file.FullName));
                    }

                    // Runs once for every file in the pass, not once per pass.
                    CopyExamples();
                }

                // An empty product database is fatal; this throw lands in the outer catch and
                // becomes a generic load error carrying the product folder path.
                if (!user && IsEmpty) throw new IXRARIXException($"Empty IXRARIX {mDatabaseName} Database");
            }
            catch (Exception e)
            {
                errors.Add(HandleReadException(e, user));
            }

            return errors;
        }

        protected IEnumerable<FileInfo> GetFiles(bool user)
        {
            IEnumerable<FileInfo> files = new List<FileInfo>();
            var folder = GetDirectory(user);

            if (folder.Exists)
            {
                files = folder.GetFiles("*.xml");

                // A missing or empty product folder throws, but a missing user folder just yields
                // no files.
                if (files.Count() == 0 && !user) throw new IXRARIXException("IXRARIX database folder was empty.");
            }
            else if (!user) throw new IXRARIXException("Failed to find database directory");

            return files;
        }

        protected DirectoryInfo GetDirectory(bool user)
        {
            if (!user)
            {
                return DataFolders.GetIXRARIXFolder(mDatabaseName);
            }
            else
            {
                return DataFolders.GetUserFolder(mDatabaseName);
            }
        }

        private static XElement LoadFile(FileInfo file)
        {
            XElement xdata;
            if (file != null)
            {
                try
                {
                    // that Options.SetLineInfo is important here for the tests
                    xdata = XDocument.Load(file.FullName, LoadOptions.SetLineInfo).Root;

                }
                catch (Exception e)
                {
                    throw new IXRARIXException("Unable to load xml file", e);
                }
            }
            else throw new IXRARIXException("Bad File");
            return xdata;
        }

        // Completes processing files after the XML loading
        protected virtual void FinishSafely() { /* does nothing by default...*/ }

        /// <summary>
        /// Picks the error from the most specific information available: a DataFileException
        /// carries its own error, a file path plus origin gives a DataFileError, and anything else
        /// gets a generic message pointing at the product or user folder.
        /// </summary>
        private BaseDataError HandleReadException(Exception e, bool? userFile, string filePath = null)
        {
            BaseDataError error = null;

            if (e is DataFileException dataError)
            {
                error = dataError.Error;
            }
            else if (filePath != null && userFile.HasValue)
            {
                error = new DataFileError(filePath, false, userFile.Value, e);
            }
            else
            {
                string path = (userFile == false ? DataFolders.GetIXRARIXFolder(mDatabaseName) : DataFolders.GetUserFolder(mDatabaseName)).FullName;
                error = new BaseDataError($"Failed to Load {mDatabaseName} Database"
                    , "Please make sure your IXRARIX product has installed correctly"
                    , path, null, false, e);
            }

            return error;
        }


        /// <summary>
        /// Deletes the user's Examples folder for this database, contents included, then asks
        /// DataFolders for it again; any failure is ignored.
        /// </summary>
        private void CopyExamples()
        {
            try
            {
                string examplesFolder = mDatabaseName + @"\Examples";
                var userExamples = DataFolders.GetUserFolder(examplesFolder);

                if (userExamples.Exists)
                {
                    Directory.Delete(userExamples.FullName, true);
                }

                DataFolders.GetUserFolder(examplesFolder);
            }
            catch
            {
                // it's only examples... 
            }
        }

        protected virtual void SetNeedToClose(IEnumerable<BaseDataError> errors)
        {
            Debugging.AssertObject(errors, "errors sent to DecideIfWeNeedToClose");

            // Clears the flag on every non-null error first, so the result depends only on the
            // current emptiness, then sets it on all of them when no items were loaded.
            foreach (var error in errors)
            {
                if (error != null)
                    error.ProgramNeedsToClose = false;
            }

            if (IsEmpty)
            {
                foreach (var error in errors)
                {
                    if (error != null)
                        error.ProgramNeedsToClose = true;
                }
            }
        }

        public bool IsEmpty => ItemCount == 0;
        public abstract int ItemCount { get; }

        protected abstract void SetData(bool user, XElement xdata, FileInfo fileInfo);
    }
}
