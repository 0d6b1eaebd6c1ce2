/*
 * Turns file paths into display items holding the name, directory, last-write time text and a
 * half-size thumbnail of the file's image. TryConstruct turns any construction failure into null,
 * and both extension methods filter out nulls, so unreadable files are silently left out. Items
 * maps the paths of a RecentFileList. SetupExampleFiles recursively scans the Examples folder
 * under the application's startup path for the given extension. It returns an empty collection if
 * the scan fails.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Media.Imaging;
using IXRARIX.Core.Utility;
using IXRARIX.Data;
using IXRARIX.Data.Management;
using IXRARIX.UI.Utilities;
using Application = System.Windows.Forms.Application;
using ImageSource = System.Windows.Media.ImageSource;

namespace IXRARIX.UI.Controls
{
	public class RecentFileItem
	{
		private readonly string mFileName;
		private readonly string mFileNameWithoutExtension;
		private readonly string mFileDirectory;
		private readonly string mFilePath;
		private readonly string mLastWrite;
		private readonly ImageSource mImageSource;

		public string FileName { get { return mFileName; } }
		public string FileNameWithoutExtension { get { return mFileNameWithoutExtension; } }
		public string FileDirectory { get { return mFileDirectory; } }
		public string FilePath { get { return mFilePath; } }
		public string LastWrite { get { return mLastWrite; } }

		public ImageSource FileImageSource { get { return mImageSource; } }

		/// <summary>
		/// Any exception from the constructor is swallowed, including the empty-path assertion and
		/// failures of the path or file calls.
		/// </summary>
		public static RecentFileItem TryConstruct(string filePathAndName)
		{
			try
			{
				return new RecentFileItem(filePathAndName);
			}
			catch
			{
				return null;
			}
		}

		private RecentFileItem(string filePathAndName)
		{
			Debugging.AssertString(filePathAndName, "Recent File Path is null or empty");

			mFilePath = filePathAndName;
			mFileName = Path.GetFileName(filePathAndName);
			mFileNameWithoutExtension = Path.GetFileNameWithoutExtension(filePathAndName);
			mFileDirectory = Path.GetDirectoryName(filePathAndName);
			// Formatted with the current culture, so the text follows the user's locale.
			mLastWrite = File.GetLastWriteTime(filePathAndName).ToString(CultureInfo.CurrentCulture);
			mImageSource = GetImage(filePathAndName);
		}

		private static BitmapSource GetImage(string filePathAndName)
		{
			Image imageFromFile = FileImage.GetFileImage(filePathAndName);

			if (imageFromFile != null)
			{
				// Halves each dimension and truncates, so a 33×17 image gives a 16×8 thumbnail.
				Size requiredThumbnailSize = new Size((int)(imageFromFile.Size.Width * 0.5), (int)(imageFromFile.Size.Height * 0.5));

				Bitmap thumbnail = new Bitmap(imageFromFile, requiredThumbnailSize);
				// Locking exposes Scan0 and Stride. BitmapSource.Create reads the pixels before
				// UnlockBits releases them, so that order must be kept.
				System.Drawing.Imaging.BitmapData bitmapData = thumbnail.LockBits(new Rectangle(0, 0, thumbnail.Width, thumbnail.Height), System.Drawing.Imaging.ImageLockMode.ReadOnly, thumbnail.PixelFormat);
				// The buffer size is stride times height in bytes, at 96 DPI on both axes.
				var bitmapImage = BitmapSource.Create(bitmapData.Width, bitmapData.Height, 96, 96, System.Windows.Media.PixelFormats.Bgra32, null, bitmapData.Scan0, (bitmapData.Stride * bitmapData.Height), bitmapData.Stride);
				thumbnail.UnlockBits(bitmapData);

				return bitmapImage;
			}

			// With no file image, the item has a null thumbnail instead of failing.
			return null;
		}

	}

	public static class RecentFileExtensions
	{
		public static IEnumerable<RecentFileItem> Items(this RecentFileList list)
		{
			// The query is lazy, so the items are rebuilt on each enumeration of the result.
			return list.GetRecentFiles().Select(RecentFileItem.TryConstruct).Where(i => i != null);
		}

		public static ObservableCollection<RecentFileItem> SetupExampleFiles(string extension)
		{
			try
			{
				var files = Directory.GetFiles(Application.StartupPath + "\\Examples", "*" + extension, SearchOption.AllDirectories).Select(RecentFileItem.TryConstruct).Where(i => i != null);
				var items = new ObservableCollection<RecentFileItem>();

				// TryConstruct runs while this loop enumerates, inside the try. Failures of
				// GetFiles itself, such as a missing Examples folder, fall to the catch.
				foreach (var item in files)
				{
					items.Add(item);
				}

				return items;
			}
			catch
			{
				return new ObservableCollection<RecentFileItem>();
			}

		}
	}

}
