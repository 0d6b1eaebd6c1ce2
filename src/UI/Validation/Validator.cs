/*
 * Drives a batch validation run through one shared instance. WantValidationMode reads a
 * "-v<directory>" argument, and RunValidation registers the actions, records run settings and
 * shows a window that performs the validation. GetProjectFiles and RunValidationScript supply the
 * per-file work: each project is opened through the caller's function and checked by the script
 * beside it. Tolerances and variables are reset before each script, while statistics and messages
 * build up across the run. CreateReport writes these results, so it belongs after the run has
 * finished and the total run time is set.
 */
using IXRARIX.Core.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace IXRARIX.UI.Validation
{
    public class Validator
    {
        /// <summary>
        /// Created lazily by Process; with the constructor private, this class builds no other
        /// instance.
        /// </summary>
        private static Validator mProcess;
        private double mHardTolerance;
        private double mPercentTolerance;
        private string mDefaultReportLocation;

        private ActionManager mActionManager;
        private string mProductName;
        private string[] mExtensions;
        private System.IO.DirectoryInfo mTestDirectory;
        private DateTime mStartTime;
        private TimeSpan mTotalRunTime;
        private List<string> mMessages;
        private Statistics mStatistics;
        private Dictionary<string, double> mVariables;

        /// <summary>
        /// Restored into TolerancePercent and ToleranceHard by ResetForProject before every project
        /// script.
        /// </summary>
        public const double DefaultPercentTolerance = 0.01;
        public const double DefaultHardTolerance = 0.004;


        /// <summary>
        /// Takes a project's full path and returns null on success or an error text, which
        /// RunValidationScript records as the failure.
        /// </summary>
        private Func<string, string> mOpenFunction;

        /// <summary>
        /// Created on first read with no locking, so every caller shares one Validator and its
        /// accumulated state.
        /// </summary>
        public static Validator Process
        {
            get
            {
                if (mProcess == null)
                {
                    mProcess = new Validator();
                }

                return mProcess;
            }
        }

        /// <summary>
        /// Only the first argument is read: "-vC:\Tests" names C:\Tests, and true comes back only
        /// if that directory exists, which also sets the report path to Validation_&lt;today as
        /// yyyy-MM-dd&gt;.html inside it. Any exception is logged and gives false.
        /// </summary>
        public bool WantValidationMode (string[] args)
        {
            try
            {
                if (args != null && args.Length > 0)
                {
                    string arg = args[0];
                    if (arg.StartsWith("-v"))
                    {
                        mTestDirectory = new System.IO.DirectoryInfo(arg.Substring(2, arg.Length - 2));
                        if (mTestDirectory.Exists)
                        {
                            DefaultReportLocation = System.IO.Path.Combine(mTestDirectory.FullName,
                                string.Format("Validation_{0:yyyy-MM-dd}.html", DateTime.Today));
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("WantValidationMode failed: " + ex.Message);
            }

            return false;
        }

        /// <summary>
        /// Product-specific actions must be added here before RunValidation, which asserts that at
        /// least one exists.
        /// </summary>
        public void AddAction (ActionCommand action)
        {
            mActionManager.AddAction(action);
        }

        public async void RunValidation(string productName, Func<string, string> open, params string[] extensions)
        {
            Debugging.AssertString(productName, "productName");
            foreach (string ext in extensions)
            {
                Debugging.AssertString(ext, "extension");
                // For example ".prj" passes and "prj" fails; the leading dot matters because
                // GetProjectFiles compares these strings to FileInfo.Extension values.
                Debugging.AssertCondition('.' == ext[0], "Extension must start with '.'");
            }

            // Checked before AddDefaultActions runs, so the three built-in actions cannot satisfy
            // it.
            Debugging.AssertCondition(mActionManager.HasActions, "No product-specific action commands were added?");

            AddDefaultActions();

            mProductName = productName;
            mExtensions = extensions;
            mOpenFunction = open;
            mStartTime = DateTime.Now;
            // Messages start empty for each run, while mStatistics is created once in the
            // constructor and is not reset here.
            mMessages = new List<string>();
            ValidationWindow vw = new ValidationWindow(mProductName);
            vw.Show();
            try
            {
                await vw.ValidateAll();
            }
            catch (Exception ex)
            {
                mMessages.Add(" ");
                mMessages.Add("Exception!");
                mMessages.Add(ex.Message);
                mMessages.Add(ex.StackTrace);
            }
            mTotalRunTime = DateTime.Now - mStartTime;
            vw.SetFinalRunTime(mTotalRunTime);
        }

        /// <summary>
        /// Null, blank, or leading-dash names such as "-x" are rejected; StoreVariable throws on
        /// the same rule.
        /// </summary>
        public bool IsVariableNameInvalid (string name)
        {
            return string.IsNullOrWhiteSpace(name) || name.StartsWith("-");
        }

        public void StoreVariable(string name, double value)
        {
            if (IsVariableNameInvalid(name))
            {
                throw new IXRARIXException("Make sure to call IsVariableNameValid before storing variables");
            }

            // An existing name is overwritten, so the last stored value wins.
            if (mVariables.ContainsKey(name))
            {
                mVariables[name] = value;
            }
            else
            {
                mVariables.Add(name, value);
            }
        }

        /// <summary>
        /// Returns null for unknown names; stored values only last until the next project reset
        /// clears them.
        /// </summary>
        public double? RetrieveVariable(string name)
        {
            if (mVariables.ContainsKey(name))
            {
                return mVariables[name];
            }

            return null;
        }

        public double ToleranceHard
        {
            get
            {
                return this.mHardTolerance;
            }

            set
            {
                this.mHardTolerance = value;
            }
        }

        public double TolerancePercent
        {
            get
            {
                return this.mPercentTolerance;
            }

            set
            {
                this.mPercentTolerance = value;
            }
        }

        internal IReadOnlyList<System.IO.FileInfo> GetProjectFiles()
        {
            // Searches all subdirectories; Contains uses default ordinal string equality, so
            // ".PRJ" does not match ".prj".
            return mTestDirectory.EnumerateFiles("*", System.IO.SearchOption.AllDirectories)
                                 .Where(f => mExtensions.Contains(f.Extension)).ToList();

        }

        /// <summary>
        /// Returns null when the project passed, otherwise the error text. Exactly one of the
        /// failed-script, failed-to-read, or project counters is incremented, plus the error
        /// counter when a script reports errors.
        /// </summary>
        internal async Task<string> RunValidationScript(System.IO.FileInfo projectFilePath)
        {
            ResetForProject();

            string ex = null;
            string scriptFilePath = GetScriptFilePath(projectFilePath);
            if (string.IsNullOrEmpty(scriptFilePath))
            {
                mStatistics.IncrementFailedScripts();
                ex = string.Format("A script file for '{0}' was not found.", projectFilePath);
            }
            else
            {
                //Create/Open the project
                string openResult = mOpenFunction(projectFilePath.FullName);
                // A non-null result from the opener is taken as the failure text, and the script
                // is not run.
                if (openResult != null)
                {
                    mStatistics.IncrementProjectFailedToRead();
                    ex = openResult;
                }
                else
                {
                    mStatistics.IncrementProjects();

                    //Run single-project validation
                    IEnumerable<string> errorMessages = await mActionManager.ParseActionFile(scriptFilePath);
                    // A null list means the script passed; any non-null list, even an empty one,
                    // counts one error for the project.
                    if(errorMessages != null)
                    {
                        ex = string.Join("\n", errorMessages);
                        mStatistics.IncrementErrors();
                    }
                }
            }
            
            if (ex != null)
            {
                // Each failure adds three lines: full path, error text, and a single-space
                // separator.
                mMessages.Add(projectFilePath.FullName);
                mMessages.Add(ex);
                mMessages.Add(" ");
            }

            return ex;
        }

        internal string DefaultReportLocation
        {
            get
            {
                return this.mDefaultReportLocation;
            }

            private set
            {
                this.mDefaultReportLocation = value;
            }
        }

        /// <summary>
        /// Reads the run's start time, total run time, statistics and messages, so it should follow
        /// a completed RunValidation; the summary is written first, then the messages, then the
        /// close.
        /// </summary>
        internal void CreateReport(string reportFilePath)
        {
            ReportFile rf = new ReportFile(reportFilePath, mProductName, mStartTime);
            rf.WriteSummary(mStatistics, mTotalRunTime, mTestDirectory.FullName);
            rf.WriteMessages(mMessages);
            rf.CloseReport(mStatistics);
        }

        private Validator()
        {
            mActionManager = new ActionManager();
            mVariables = new Dictionary<string, double>();
            mStatistics = new Statistics();
        }

        private static string GetScriptFilePath (System.IO.FileInfo projectFilePath)
        {
            // The script shares the project's path with a .txt extension, so C:\Tests\a.prj pairs
            // with C:\Tests\a.txt.
            string test = System.IO.Path.ChangeExtension(projectFilePath.FullName, ".txt");
            if (System.IO.File.Exists(test) == false)
            {
                // Null tells RunValidationScript to count a failed script for this project.
                return null;
            }

            return test;
        }

        /// <summary>
        /// This brings back the default tolerance settings. It is done between each file to allow one to change
        /// the values and not cause subsequent files to possibly fail
        /// </summary>
        private void ResetForProject()
        {
            TolerancePercent = DefaultPercentTolerance;
            ToleranceHard = DefaultHardTolerance;
            // Variables are cleared too, so a name stored by one script reads as null in the next.
            mVariables.Clear();
        }

        /// <summary>
        /// Runs on every RunValidation call, after the product-specific actions have been added.
        /// </summary>
        private void AddDefaultActions ()
        {
            mActionManager.AddAction(new SetToleranceAction());
            mActionManager.AddAction(new CompareAction());
            mActionManager.AddAction(new SetAction());
        }
    }
}
