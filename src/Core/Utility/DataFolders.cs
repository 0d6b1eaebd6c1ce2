using System;
using System.IO;
using System.Reflection;
using System.Linq;

namespace IXRARIX.Core.Utility
{
	public static class DataFolders
	{
		public static DirectoryInfo ExecutingDirectory()
		{
			// GetEntryAssembly can be null, for example when called from unmanaged code; the
			// calling assembly is used instead.
			Assembly assembly = Assembly.GetEntryAssembly();
			if (assembly == null)
			{
				assembly = Assembly.GetCallingAssembly();
			}
			FileInfo fileInfo = new FileInfo(assembly.Location);
			return fileInfo.Directory;
		}

		#region Data directories
		// These should point to any READONLY file we want to open.
		// Writing anything to these files could corrupt data for all users

		static readonly string AllUserIXRARIXPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "IXRARIX", "Internal");
		static readonly string AllUserCustomerPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "IXRARIX", "Customer");

		// These should point to any file we want to open for BOTH reading and writing.
		// The file given to the user will be writable.
		static readonly string LocalCustomerPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "IXRARIX", "Customer");

		public static DirectoryInfo GetIXRARIXFolder(string folder)
		{
			Debugging.AssertString(folder, "folder must be provided");
			var installed = new DirectoryInfo(Path.Combine(AllUserIXRARIXPath, folder));
			// Without an installed copy, the databases shipped beside the program (Core's Internal
			// folder) are read.
			return installed.Exists ? installed : new DirectoryInfo(Path.Combine(AppContext.BaseDirectory, "Internal", folder));
		}

		/// <summary>
		/// A null subfolder means the root of the local customer folder. When the folder is
		/// missing, the installed copy is copied in first.
		/// </summary>
		public static DirectoryInfo GetUserFolder(string subFolder = null)
		{
			if (subFolder == null)
			{
				subFolder = "";
			}
			string filePath = Path.Combine(LocalCustomerPath, subFolder);
			if (!Directory.Exists(filePath))
			{
				CopyInstalledDirectoryToLocal(subFolder);
			}
			return new DirectoryInfo(filePath);
		}

		#endregion

		public static string GetIXRARIXFilePath(string fileName)
		{
			Debugging.AssertString(fileName, "fileName must be provided");
			var path = Path.Combine(AllUserIXRARIXPath, fileName);
			// Without an installed copy, the file shipped beside the program (Core's Internal
			// folder) is read.
			return File.Exists(path) ? path : Path.Combine(AppContext.BaseDirectory, "Internal", fileName);
		}

		public static string GetCustomerFilePath(string fileName)
		{
			Debugging.AssertString(fileName, "fileName must be provided");
			string customerPath = Path.Combine(LocalCustomerPath, fileName);
			// A missing or zero-length local file is replaced by the installed default, when one
			// exists.
			if (FileIsMissingOrEmpty(customerPath))
			{
				CopyInstalledFileToLocal(fileName, customerPath);
			}
			return customerPath;
		}

		public static DirectoryInfo GetIXRARIXProgramFilesFolder()
		{
			// On 64-bit Windows this uses the x86 Program Files folder.
			return new DirectoryInfo(Environment.GetFolderPath(Environment.Is64BitOperatingSystem ? Environment.SpecialFolder.ProgramFilesX86 : Environment.SpecialFolder.ProgramFiles) + @"\ixrarix");
		}

		/// <summary>
		/// By default this does nothing; SetTempFileTracker must install a real tracker.
		/// </summary>
		static Action<string, bool> TrackTempFile = (filename, keepFile) => Debugging.CheckCondition(false);

		public static void SetTempFileTracker(Action<string, bool> tracker)
		{
			Debugging.AssertObject(tracker, "tracker sent to SetTempFileTracker");
			DataFolders.TrackTempFile = tracker;
		}

		public static void AddTempFile(string fileName)
		{
			try
			{
				TrackTempFile(fileName, false);
			}
			catch (Exception e)
			{
				var msg = "Failed to add temp file";
				if (e != null)
				{
					msg += ": " + e.Message;
				}
				Log.Information(msg);
				// Tracker errors are logged and not rethrown, so a temp path is still returned.
				Debugging.CheckCondition(false);
			}
		}

		/// <summary>
		/// Returns a path to a temporary file.
		/// </summary>
		/// <param name="extension">If non-empty, the temp file will be renamed with the specified extension. E.g. "txt" or ".txt".</param>
		public static string GetTempFile(string extension = null)
		{
			string filePath = Path.GetTempFileName();

			AddTempFile(filePath);

			if (!String.IsNullOrWhiteSpace(extension))
			{
				if (extension.First() != '.')
				{
					extension = "." + extension;
				}

				// With an extension, both the original .tmp file and the renamed path are tracked,
				// and the new file is created empty.
				filePath = filePath.Replace(".tmp", extension);

				AddTempFile(filePath);

				File.Create(filePath).Close(); // The first file must close here to be used
			}

			return filePath;
		}
			
		#region LegacyDBTests
		public static bool IsLegacyDBInstalled
		{
			get
			{
				try
				{
					Log.Information("looking for legacy databases");
					var dir = new DirectoryInfo(Path.Combine(
					Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData, Environment.SpecialFolderOption.DoNotVerify),
					"ixrarix", "data"));
					// Reports true only when both .dbm and .dbs files exist somewhere under the
					// folder.
					return dir.Exists
						   && dir.GetFiles("*.dbm", SearchOption.AllDirectories).Any()
						   && dir.GetFiles("*.dbs", SearchOption.AllDirectories).Any();
				}
				catch
				{
					Debugging.CheckCondition(false);
					Log.Error("Exception thrown while trying to find legacy databases");
					return false; // things have gone wrong
				}
			}
		}
		#endregion

		static void CopyInstalledFileToLocal(string fileName, string customerPath)
		{
			string mainFilePath = Path.Combine(AllUserCustomerPath, fileName);
			if (!File.Exists(mainFilePath))
			{
				// Without an installed copy, the default shipped beside the program (Core's
				// Customer folder) is copied.
				mainFilePath = Path.Combine(AppContext.BaseDirectory, "Customer", fileName);
			}
			if (File.Exists(mainFilePath))
			{
				Directory.CreateDirectory(LocalCustomerPath);
				// A zero-length local file already present is overwritten.
				File.Copy(mainFilePath, customerPath, true);
			}
		}

		static void CopyInstalledDirectoryToLocal(string directory)
		{
			string path = Path.Combine(AllUserCustomerPath, directory);
			if (Directory.Exists(path))
			{
				string localPath = Path.Combine(LocalCustomerPath, directory);
				Directory.CreateDirectory(localPath);
				foreach (string sub in Directory.GetDirectories(path, "*", SearchOption.AllDirectories))
				{
					// Paths are rebased by string replace from the installed root to the local
					// root; folders are made before the files are copied.
					Directory.CreateDirectory(sub.Replace(path, localPath));
				}
				foreach (string file in Directory.GetFiles(path, "*.*", SearchOption.AllDirectories))
				{
					File.Copy(file, file.Replace(path, localPath));
				}
			}

		}

		static bool FileIsMissingOrEmpty(string filePath)
		{
			var fileIsMissingOrEmpty = true;
			if (File.Exists(filePath))
			{
				var fileInfo = new FileInfo(filePath);
				// An existing file of zero length counts as missing.
				fileIsMissingOrEmpty = fileInfo.Length == 0;
			}
			return fileIsMissingOrEmpty;
		}
	}
}
