/*
 * Shows an image resource in a modeless tool window that sizes to its content, is not resizable
 * and is centred on the given owner or the main window. Launch creates the window only when none
 * is open, so repeated calls while it is shown do nothing. The Closed handler clears the
 * reference, letting the next Launch build a fresh window.
 */
namespace IXRARIX.UI.Dialogs
{
	using IXRARIX.Core.Utility;

	using System;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Media;

	public class PictureWindow
	{
		// Fields...
		private Window mWindow;
		private string mResourcePack;
		private Double? mImageWidth;
		private String mWindowTitle;
		private Window mOwner;

		public PictureWindow(string resourcePack, Double? imageWidth = null,
			String windowTitle = "", Window owner = null)
		{
			// The resource string is the only required input, because GetImage converts it into
			// the image source.
			Debugging.AssertCondition(!String.IsNullOrWhiteSpace(resourcePack),
				"Must provide image resource pack for Picture Window.");
			this.mWindow = null;
			this.mResourcePack = resourcePack;
			this.mImageWidth = imageWidth;
			this.mWindowTitle = windowTitle;
			this.mOwner = owner;
		}

		// Methods...
		public void Launch()
		{
			if (this.mWindow == null)
			{
				this.mWindow = this.GetWindow();
				// Without this handler, the stale reference would stay set and Launch could never
				// reopen the window.
				this.mWindow.Closed += this.OnWindowClosed;
				this.mWindow.Content = this.GetImage();
				this.mWindow.Show();
			}
		}

		private Window GetWindow()
		{
			return new Window
			{
				WindowStyle = WindowStyle.ToolWindow,
				Owner = this.mOwner ?? Application.Current.MainWindow,
				ResizeMode = ResizeMode.NoResize,
				WindowStartupLocation = WindowStartupLocation.CenterOwner,
				SizeToContent = SizeToContent.WidthAndHeight,
				Title = this.mWindowTitle
			};
		}

		private Image GetImage()
		{
			Image img = new Image();
			// ImageSourceConverter parses the string as an image location, and `as` yields null
			// when the result is not an ImageSource.
			img.Source = new ImageSourceConverter().ConvertFromString(this.mResourcePack) as ImageSource;
			img.Margin = new Thickness(5);
			// Without a width, the image keeps its natural size and the window sizes to it.
			if (this.mImageWidth.HasValue)
			{
				img.Width = this.mImageWidth.Value;
			}
			return img;
		}

		private void OnWindowClosed(object s, EventArgs exp)
		{
			this.mWindow = null;
		}
	}
}
