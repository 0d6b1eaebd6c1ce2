/*
 * Describes a failure to load a data file as user-facing text. The text has a summary saying
 * whether the file is missing, corrupt or modified, and a list of suggested remedies. The state is
 * the resolved path plus two flags set once in the constructor. Missing versus corrupt is decided
 * afresh by File.Exists on every read, so the wording changes if the file appears or disappears. A
 * non-null warning message turns the error into a modification warning, which overrides both other
 * cases.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using IXRARIX.Core.Utility;


namespace IXRARIX.Core.Utility
{
	public class DataFileError : BaseDataError
	{
		private bool fileIsMissing
		{
			get
			{
				return  !File.Exists(Location);
			}
		}

		private string missingOrCorrupt
		{
			get
			{
				var missingOrCorrupt = "corrupt";
				if (fileIsMissing)
				{
					missingOrCorrupt = "missing";
				}
				return missingOrCorrupt;
			}
		}

		enum Solution
		{
			ModificationWarningMessage,
			ReInstall,
			FixUserError,
			ReturnFileToDefault,
			DeleteAndReInstall,
			ContactIXRARIXSupport
		}

		/// <summary>
		/// This is an instance field, so the warning text the constructor stores under
		/// ModificationWarningMessage affects only this error.
		/// </summary>
		Dictionary<Solution, string> Solutions = new Dictionary<Solution, string>()
		{
			{Solution.ModificationWarningMessage,  ""},
			{Solution.ReInstall, "Uninstalling and reinstalling the program may fix the problem."},
			{Solution.FixUserError, "This is a custom data file.  If you have recently modified it, please check your work for errors."},
			{Solution.ReturnFileToDefault, "Deleting the file and restarting the program will remove any changes and restore the default data."},
			{Solution.DeleteAndReInstall, "This is an internal file and should not be modified.  Manually deleting the file and reinstalling the program may fix the problem."},
			{Solution.ContactIXRARIXSupport, "For more assistance, please contact IXRARIX: 'support@vendor.example'"},

		};

		enum ErrorType
		{
			ModificationWarning,
			IsMissing,
			IsCorrupt
		}

		/// <summary>
		/// Priority is warning, then missing, then corrupt, so an existing file with no warning
		/// counts as corrupt.
		/// </summary>
		ErrorType fileErrorType
		{
			get
			{
				var errorType = ErrorType.IsCorrupt;
				if (mIsModificationWarning)
				{
					errorType = ErrorType.ModificationWarning;
				}
				else if (fileIsMissing)
				{
					errorType = ErrorType.IsMissing;
				}
				return errorType;
			}

		}

		/// <summary>
		/// For example, a corrupt user file gives FixUserError, ReturnFileToDefault and
		/// ContactIXRARIXSupport. A missing file gives ReInstall and ContactIXRARIXSupport, and a
		/// warning gives only its own message.
		/// </summary>
		List<Solution> errorSolutions
		{
			get
			{
				var solutions = new List<Solution>();

				if (fileErrorType == ErrorType.ModificationWarning)
				{
					solutions.Add(Solution.ModificationWarningMessage);
				}
				else
				{
					if (fileErrorType == ErrorType.IsMissing)
					{
						solutions.Add(Solution.ReInstall);
					}
					else if (fileErrorType == ErrorType.IsCorrupt && mIsUserFile)
					{
						solutions.Add(Solution.FixUserError);
						solutions.Add(Solution.ReturnFileToDefault);
					}
					else if (fileErrorType == ErrorType.IsCorrupt && !mIsUserFile)
					{
						solutions.Add(Solution.DeleteAndReInstall);
					}
					solutions.Add(Solution.ContactIXRARIXSupport);
				}
				return solutions;
			}
		}

		/// <summary>
		/// Empty for a warning; otherwise the text is chosen by the base class's
		/// ProgramNeedsToClose.
		/// </summary>
		public string needsToCloseMessage
		{
			get
			{
				string msg = "The program can continue, but the custom data will not be available.";
				if (mIsModificationWarning)
				{
					msg = "";
				}
				else if (ProgramNeedsToClose)
				{
					msg = "This information is required for the program to run.";
				}
				return msg;
			}
		}

		string mFileName;
		bool mIsUserFile;
		bool mIsModificationWarning;

		/// <summary>
		/// Throws through Debugging.AssertString when fileName is null or empty. When isJustName is
		/// true, the name is resolved under the customer folder for user files and under the
		/// product folder otherwise. The base constructor receives the negation of isUserFile.
		/// </summary>
		public DataFileError(string fileName, bool isJustName, bool isUserFile, Exception exception = null, string warningMessage = null) :
			base(exception, !isUserFile)
		{
			Debugging.AssertString(fileName, "The file name passed to the DataFileError constructor was null.");
			mFileName = fileName;
			if (isJustName)
			{
				mFileName = isUserFile ? DataFolders.GetCustomerFilePath(mFileName) : DataFolders.GetIXRARIXFilePath(mFileName);
			}
			 mIsUserFile = isUserFile;
			// Any non-null warning makes this a warning, and the assert below then throws if that
			// warning is empty.
			mIsModificationWarning = warningMessage != null;
			if (mIsModificationWarning)
			{
				Debugging.AssertCondition(!String.IsNullOrEmpty(warningMessage), "If DataFileError was set to warning, but the warning message was empty.");
				Solutions[Solution.ModificationWarningMessage] = warningMessage;
			}
		}

		public override string Location
		{
			get
			{
				return mFileName;
			}
		}

		/// <summary>
		/// Uses only the file-name part of the path; for example, it gives "The file settings.xml
		/// is missing." A warning replaces this with the modified wording whatever the file's
		/// state.
		/// </summary>
		public override string ErrorSummary
		{
			get
			{
				var fileName = System.IO.Path.GetFileName(mFileName);
				var summary = string.Format("The file {0} is {1}. ", fileName, missingOrCorrupt);
				if (mIsModificationWarning)
				{
					summary = string.Format("The file {0} has been modified. ", fileName);
				}

				return summary;
			}
		}

		public override string ErrorSolution
		{
			get
			{
				var solutions = new List<string>();
				this.errorSolutions.ForEach(s => solutions.Add(Solutions[s]));
				var solution = String.Join(" ", solutions);
				// Falls back to the support text when the joined remedies are blank, as happens
				// for a warning message made only of spaces.
				if (string.IsNullOrWhiteSpace(solution))
				{
					solution = Solutions[Solution.ContactIXRARIXSupport];
				}
				return solution;
			}
		}
	}
}
