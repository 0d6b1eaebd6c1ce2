/*
 * Wraps the WPF save and open file dialogs so callers get back a chosen path, or null or false on
 * cancel, and never handle the dialog object. The project-file overloads take their title, filter,
 * default file name and starting folder from an IReadonlyProjectFile. SetUI stores those two
 * methods and FileImage.ScrapeOffLegacyFileImage as delegates on ProjectFile's static members.
 */
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;
using IXRARIX.Data.Management;
using IXRARIX.UI.Utilities;
using IXRARIX.Core.Utility;

namespace IXRARIX.UI.Dialogs
{
	public class FileDialogs
	{
		/// <summary>
		/// Single-type shortcut: fileType serves as both the title and the one filter label, so
		/// ("Report", ".csv") gives filter "Report|*.csv" and default name "untitled.csv".
		/// </summary>
		public static bool GetFilePathAndName(string fileType, string fileExtension, out string path)
		{
			return GetFilePathAndName(fileType, new[] { fileType }, new[] { fileExtension }, out path);
		}

		public static bool GetFilePathAndName(string title, string[] fileType, string[] fileExtensions, out string path)
		{
			// Both arrays must be non-empty and aligned by index, because fileExtensions[0] is
			// read below for the default extension and name.
			Debugging.CheckCondition(fileType.Length != 0);
			Debugging.CheckCondition(fileType.Length == fileExtensions.Length);

			var dlg = new SaveFileDialog();
			dlg.CheckPathExists = true;
			dlg.OverwritePrompt = true;
			dlg.Title = "Save a " + title + " file";
			dlg.Filter = "";
			string separator = "";

			// The Filter string alternates label and pattern, all joined by "|"; the separator is
			// empty only before the first pair, so two types give "A|*.x|B|*.y".
			for (int i = 0; i < fileType.Length; i++)
			{
				dlg.Filter += separator + fileType[i] + "|*" + fileExtensions[i];
				separator = "|";
			}

			dlg.DefaultExt = fileExtensions[0];
			dlg.FileName = "untitled" + fileExtensions[0];

			bool? result = dlg.ShowDialog();

			// ShowDialog returns a nullable bool and only true counts as accepted, so cancelling
			// or closing yields a null path and a false return.
			path = result == true ? dlg.FileName : null;

			return !string.IsNullOrWhiteSpace(path);
		}

		public static string ShowSaveAsFileDialog(IReadonlyProjectFile pf, IEnumerable<string> extraFilters, out int filterIndex)
		{
			var newFileDialog = new SaveFileDialog();
			newFileDialog.Title = "Save a " + pf.FileDescription;
			newFileDialog.Filter = string.Format("{0}, *{1}|*{1}", pf.FileDescription, pf.FileExtension);
			// Every extra filter reuses the project extension and differs only in its label, so
			// the selected filter index is what tells the caller which variant was picked.
			foreach (var filter in extraFilters)
			{
				newFileDialog.Filter += string.Format("|{0}, *{1}|*{1}", filter, pf.FileExtension);
			}
			newFileDialog.DefaultExt = pf.FileExtension;
			if (pf.CurrentName != null)
			{
				newFileDialog.FileName = pf.CurrentName;
			}
			else
			{
				newFileDialog.FileName = "untitled" + pf.FileExtension;
			}
			if (Directory.Exists(pf.DefaultPath))
			{
				newFileDialog.InitialDirectory = pf.DefaultPath;
			}
			var result = newFileDialog.ShowDialog();
			string ret = null;
			filterIndex = 0;
			if ((result.HasValue) && (result.HasValue) && (result.Value) )
			{
				ret = newFileDialog.FileName;
				// FilterIndex is one-based, so subtracting 1 makes 0 the project-file filter and 1
				// onward the extraFilters in order; on cancel filterIndex stays 0, so callers must
				// check for a null return first.
				filterIndex = newFileDialog.FilterIndex - 1;
			}
			return ret;
		}
		public static string ShowOpenFileDialog(IReadonlyProjectFile pf, string directoryPath = null)
		{
			var openFileDialog = new OpenFileDialog();
			openFileDialog.Title = "Open a " + pf.FileDescription;
			openFileDialog.CheckFileExists = true;
			openFileDialog.Filter = string.Format("{0}, *{1}|*{1}", pf.FileDescription, pf.FileExtension);
			openFileDialog.DefaultExt = pf.FileExtension;
			openFileDialog.FileName = pf.CurrentName;
			// An explicit directoryPath is used only if it exists; otherwise pf.DefaultPath is
			// used if it exists, and if neither exists the dialog picks its own folder.
			if (directoryPath != null && Directory.Exists(directoryPath))
			{
				openFileDialog.InitialDirectory = directoryPath;
			}
			else if (Directory.Exists(pf.DefaultPath))
			{
				openFileDialog.InitialDirectory = pf.DefaultPath;
			}
			var result = openFileDialog.ShowDialog() ;
			string ret = null;
			if ((result.HasValue) && (result.HasValue) && (result.Value) )
			{
				ret = openFileDialog.FileName;
			}
			return ret;
		}

		public static void SetUI()
		{
			ProjectFile.ShowOpenFileDialog = ShowOpenFileDialog;
			ProjectFile.ShowSaveAsFileDialog = ShowSaveAsFileDialog;
			ProjectFile.ScrapeOffLegacyFileImage = FileImage.ScrapeOffLegacyFileImage;
		}
	}
}
