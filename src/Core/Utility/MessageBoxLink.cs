/*
 * Carries one data error (summary, suggested fix, location, diagnostics, exception and whether the
 * program must close) and holds swappable static delegates for showing messages and asking
 * questions. Every default delegate calls Debugging.CheckCondition(false), and the ones that
 * return a value return true, so a host has to assign real handlers. ShowErrors sends each error
 * to ShowErrorMessage and asks through MessageBoxLink.AskYesOrNo whether to keep going.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace IXRARIX.Core.Utility
{
  public class BaseDataError
  {

    #region Members
    private readonly string mErrorSummary;
    private readonly string mErrorSolution;
    private readonly string mLocation;
    private readonly string mDiagnostics;
    private readonly Exception mException;
    private bool mNeedToClose;  // might need to close the program.  Not always, since some errors are temporary write errors and the program could potentially of been successful.
    /// <summary>
    /// Replace with a real display handler; the default only reaches
    /// Debugging.CheckCondition(false).
    /// </summary>
    public static Action<BaseDataError> ShowErrorMessage = error => Debugging.CheckCondition(false);
    #endregion

    #region Constructor
    public BaseDataError(string summary, string solution, string location, string diagnostics = null, bool needToClose = false, Exception e = null)
    {
      mErrorSummary = summary;
      mErrorSolution = solution;
      mLocation = location;
      mDiagnostics = diagnostics;
      mNeedToClose = needToClose;
      mException = e;
    }

    /// <summary>
    /// Leaves summary, solution, location and diagnostics null, so a subclass must override the
    /// virtual properties to supply them.
    /// </summary>
    protected BaseDataError(Exception e, bool needsToClose)
    {
      mException = e;
      mNeedToClose = needsToClose;
    }
    #endregion Constructor


    #region Properties

    public virtual string ErrorSummary
    {
      get { return mErrorSummary; }
    }

    public virtual string ErrorSolution
    {
      get { return mErrorSolution; }
    }

    public virtual string Location
    {
      get { return mLocation; }
    }

    public virtual string Diagnostics
    {
      get
      {
        var result = string.IsNullOrWhiteSpace(mDiagnostics) ? "There are no diagnostics available." : mDiagnostics;
        // When an exception is present, its message chain replaces any diagnostics text, outermost
        // message first and each inner exception on its own line.
        if (mException != null)
        {
          var ex = mException;
          var messages = new List<string>();
          while (ex != null)
          {
            messages.Add(ex.Message);
            ex = ex.InnerException;
          }
          result = string.Join(Environment.NewLine, messages);
        }
        return result;
      }
    }

    public bool ProgramNeedsToClose
    {
        get { return mNeedToClose; }
        // Writable so the close flag can still be changed after construction.
        set { mNeedToClose = value; }
    }

    // Return exists location or null.
    public System.IO.DirectoryInfo BrowseToLocation
    {
      get
      {
        System.IO.DirectoryInfo result = null;
        try
        {
          // Location is read as a file path and its parent folder is offered, but only if that
          // folder exists and its path does not contain "programdata" in any letter case.
          if (Location != null)
          {
            var fileInfo = new System.IO.FileInfo(Location);
            var directory = fileInfo.Directory;
            if (directory != null && directory.Exists && !directory.FullName.ToLowerInvariant().Contains("programdata"))
            {
              result = directory;
            }
          }
        }
        catch
        {
          result = null;
        }
        return result;
      }
    }

    /// <summary>
    /// Each read goes back through BrowseToLocation and checks the file system again.
    /// </summary>
    public bool CanBrowse { get { return BrowseToLocation != null; } }
    public bool CanNotBrowse { get { return BrowseToLocation == null; } }
    #endregion


    public static void ShowErrors(IEnumerable<BaseDataError> errors)
    {
      // Show the 3 initial error messages, and then give users the option to silence the errors.
      if (errors != null)
      {
        // Counts every entry, nulls included, and enumerates the sequence a second time before the
        // loop.
        var numberOfErrors = errors.Count();
        var howManyErrorsShown = 0;
        foreach (var error in errors)
        {
          if (error != null)
          {
            ShowErrorMessage(error);

            howManyErrorsShown = howManyErrorsShown + 1;
            // Compares against the total count: with five errors, the prompt comes after the third
            // (5 > 4), but with four it does not (4 > 4 is false) and all four are shown.
            if (howManyErrorsShown > 2 && numberOfErrors > howManyErrorsShown + 1)
            {
              if (!MessageBoxLink.AskYesOrNo("There are more error messages, would you like to see them?", "Data File Error"))
              {
                break;
              }
              // Answering yes resets the counter so another batch of three follows before this
              // check runs again.
              howManyErrorsShown = 0;
            }
          }
        }
      }
    }
  }


  public class MessageBoxLink
  {
    #region Members
    /// <summary>
    /// ShowInfo and ShowWarning pass on to whatever ShowError holds when they are called, until
    /// the host sets them on their own.
    /// </summary>
    public static Action<string, string> ShowInfo = (msg, caption) => ShowError(msg, caption);  // just alias error for info, see if we ever need to change back :)
    public static Action<string, string> ShowWarning = (msg, caption) => ShowError(msg, caption);
    public static Action<string, string> ShowError = (msg, caption) => Debugging.CheckCondition(false);
    /// <summary>
    /// Both WithCancel defaults return true.
    /// </summary>
    public static Func<string, string, bool> ShowErrorWithCancel = (msg, caption) => { Debugging.CheckCondition(false); return true; };
    public static Func<string, string, bool> ShowWarningWithCancel = (msg, caption) => { Debugging.CheckCondition(false); return true; };
    public static Func<string, string, bool> AskYesOrNo = (msg, caption) => { Debugging.CheckCondition(false); return true; };
    /// <summary>
    /// The default answer is true, never null.
    /// </summary>
    public static Func<string, string, bool?> AskYesNoOrCancel = (msg, caption) => { Debugging.CheckCondition(false); return true; };
    #endregion
  }
}
