using System;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace IXRARIX.UI.Utilities
{
	/// <summary>
	/// A routed command with what a ribbon button shows for it: the label (with its shortcut),
	/// the tooltip and the large and small images.
	/// </summary>
	public class FullCommand : RoutedUICommand
	{
		private readonly string mLargeImageFile;
		private readonly string mSmallImageFile;
		private ImageSource mLargeImage;
		private ImageSource mSmallImage;

		public FullCommand(string text, string name, Type ownerType, InputGestureCollection inputGestures,
			string label, string toolTipDescription, string largeImageFile, string smallImageFile)
			: base(text, name, ownerType, inputGestures)
		{
			Label = label;
			ToolTipTitle = text;
			ToolTipDescription = toolTipDescription;
			mLargeImageFile = largeImageFile;
			mSmallImageFile = smallImageFile;
		}

		/// <summary>
		/// The text with the shortcut in brackets, e.g. "Copy [Ctrl+C]".
		/// </summary>
		public string Label { get; }
		public string ToolTipTitle { get; }
		public string ToolTipDescription { get; }

		public ImageSource LargeImageSource => mLargeImage ?? (mLargeImage = LoadImage(mLargeImageFile));
		public ImageSource SmallImageSource => mSmallImage ?? (mSmallImage = LoadImage(mSmallImageFile));

		/// <summary>
		/// The image at a pack URI, or null when the program holds none there.
		/// </summary>
		private static ImageSource LoadImage(string uri)
		{
			if (string.IsNullOrEmpty(uri))
				return null;
			try
			{
				return new BitmapImage(new Uri(uri, UriKind.Absolute));
			}
			catch
			{
				return null;
			}
		}
	}
}
