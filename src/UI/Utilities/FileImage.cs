using System;
using System.IO;
using System.Text;
using System.Windows.Media.Imaging;
using IXRARIX.Data.UI;

namespace IXRARIX.UI.Utilities
{
	/// <summary>
	/// The preview picture of a project file. The program writes it at the end of the file:
	/// the PNG bytes, their count (Int32) and the image key; older files hold it at the start
	/// (see FileImageSupport).
	/// </summary>
	public static class FileImage
	{
		private static readonly byte[] Key = Encoding.ASCII.GetBytes(FileImageSupport.imageFileKey);

		/// <summary>
		/// Writes the picture as PNG at the current (final) position of the stream.
		/// </summary>
		public static void WriteImageUI(BinaryWriter stream, BitmapSource image)
		{
			var encoder = new PngBitmapEncoder();
			encoder.Frames.Add(BitmapFrame.Create(image));
			using (var png = new MemoryStream())
			{
				encoder.Save(png);
				byte[] bytes = png.ToArray();
				stream.Write(bytes);
				stream.Write(bytes.Length);
				stream.Write(Key);
			}
		}

		/// <summary>
		/// The preview picture of a project file, or null when it holds none or cannot be read.
		/// </summary>
		public static System.Drawing.Image GetFileImage(string filePath)
		{
			try
			{
				using (var reader = new BinaryReader(File.OpenRead(filePath)))
				{
					byte[] png = ReadTrailingImage(reader);
					if (png == null && !FileImageSupport.GetImageInformation(reader, out _, out png))
						png = null;
					if (png == null)
						return null;
					using (var ms = new MemoryStream(png))
						return new System.Drawing.Bitmap(System.Drawing.Image.FromStream(ms));
				}
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Moves the reader past a picture at the start of an older file, so that the project
		/// data is read from where it begins.
		/// </summary>
		public static void ScrapeOffLegacyFileImage(BinaryReader reader)
		{
			long start = reader.BaseStream.Position;
			if (!FileImageSupport.GetImageInformation(reader, out _, out _))
				reader.BaseStream.Position = start;
		}

		private static byte[] ReadTrailingImage(BinaryReader reader)
		{
			Stream s = reader.BaseStream;
			long tail = Key.Length + sizeof(int);
			if (s.Length < tail)
				return null;

			s.Position = s.Length - Key.Length;
			byte[] key = reader.ReadBytes(Key.Length);
			for (int i = 0; i < Key.Length; i++)
				if (key[i] != Key[i])
					return null;

			s.Position = s.Length - tail;
			int count = reader.ReadInt32();
			if (count <= 0 || count > s.Length - tail)
				return null;

			s.Position = s.Length - tail - count;
			return reader.ReadBytes(count);
		}
	}
}
