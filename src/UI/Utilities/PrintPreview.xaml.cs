using IXRARIX.Core.Licensing;
using IXRARIX.Core.Utility;
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Printing;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DragEventArgs = System.Windows.DragEventArgs;
using Image = System.Windows.Controls.Image;

namespace IXRARIX.UI.Utilities
{
	/// <summary>
	/// Interaction logic for PrintPreview.xaml
	/// </summary>
	public partial class PrintPreview
	{
		Image mImage = null;
		BitmapImage mBitmapImage = null;
		IReadOnlyList<RenderTargetBitmap> mPages = null;
		bool mFillPage = false;

		public PrintPreview()
		{
			InitializeComponent();
		}

		/// <summary>
		/// WHEN IN DOUBT -- JUST PRINT THE DAMN THING.  Some printers lie about whether they can print or not.
		/// This is a risk, if you don't print there is a conflict user.
		/// </summary>
		/// <param name="bmp"></param>
		public void ShowPreview(RenderTargetBitmap bmp, bool justPrint)
		{
			ShowPreview(bmp == null ? null : new[] { bmp }, justPrint);
		}

		/// <summary>
		/// The same for pictures that are printed one to a page, in order.
		/// </summary>
		public void ShowPreview(IReadOnlyList<RenderTargetBitmap> pages, bool justPrint)
		{
			try
			{
				if (PrinterSettings.InstalledPrinters == null || PrinterSettings.InstalledPrinters.Count < 1)
				{
					MessageBox.Show("There do not appear to be any printers installed.  This program will have limited reporting capability.", Product.Information.Name, MessageBoxButton.OK, MessageBoxImage.Exclamation);
					return;
				}

				// Null pages keep the pictures from an earlier call, so the preview is rebuilt from
				// those.
				if (pages != null)
					mPages = pages;

				CreateImage();

				if (justPrint)
					OnPrint(this, null);
				else
					Visibility = Visibility.Visible;
			}
			catch ( Exception ex )
			{
				string msg = "Print Preview Error: " + ex.Message;
				Log.Error(msg);
				MessageBox.Show( msg, Product.Information.Name, MessageBoxButton.OK, MessageBoxImage.Exclamation);
				return;
			}
		}

		/// <summary>
		/// Rebuilds the preview, a page for each of mPages, with the current printer settings and
		/// mFillPage, and every toolbar toggle calls it again. It does nothing when no bitmap has
		/// been set.
		/// </summary>
		void CreateImage()
		{
			if (mPages == null)
				return;

			Cursor = Cursors.Wait;
			var doc = new FixedDocument();
			foreach (var image in mPages)
				AddPage(doc, image);

			//Set the image to the "Visual" that I create  
			_viewer.Document = doc;
			Cursor = Cursors.Arrow;
		}

		void AddPage(FixedDocument doc, RenderTargetBitmap image)
		{
			double width, height;
			GetPrintSize(image.Width, image.Height, out width, out height);
			GetPrinterBorders(out double left, out double top, out double right, out double bottom);

			BitmapFrame resizedImage;
			if (!mFillPage)
				resizedImage = BitmapFrame.Create(image);
			else
			{
				double origWid = image.Width;
				double origHgt = image.Height;
				double xScale = 1;
				double yScale = 1;
				// The stretch cancels the squeeze that happens when this frame is later drawn into
				// the page-shaped box, so the middle keeps its proportions and the sides are
				// cropped. For example, a 400x200 image (ratio 2) on a 0.75 page gives xScale
				// 2.67, and about 150 of the 400 units of width stay visible.
				var origRatio = origWid / origHgt;
				var pageRatio = width / height;
				if (origRatio > pageRatio)
					xScale = origRatio / pageRatio;
				else
					yScale = pageRatio / origRatio;
				TransformGroup tranGroup = new TransformGroup();
				// Moving to the center and back makes the scale, and so the crop, even on both
				// sides.
				tranGroup.Children.Add(new TranslateTransform(-origWid / 2, -origHgt / 2));
				tranGroup.Children.Add(new ScaleTransform(xScale, yScale));
				tranGroup.Children.Add(new TranslateTransform(origWid / 2, origHgt / 2));

                resizedImage = CreateResizedImage(image, origWid, origHgt, 0, 0, 0, 0, 
													image.DpiX, image.DpiY, tranGroup);
			}
			PngBitmapEncoder enc = new PngBitmapEncoder();
            enc.Frames.Add(resizedImage);

			//I had a lot of trouble getting the image to encode properly to display.  This code fixed all I encountered.
			using (MemoryStream ms = new MemoryStream())
			{
				// The encoded frame is decoded again and drawn into a canvas that is the content
				// box plus the margins, rounded. Content of 500x700 with 10 on every side gives
				// 520x720, with the image at (10,10), and the margins are truncated to whole
				// units.
				enc.Save(ms);
				//sets bits of pixel.  if not then when saved, it comes out grayscale or black
				var testClip = CreateResizedImage( BitmapFrame.Create(ms, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad),
													(int)(width + left + right + 0.5), (int)(height + top + bottom + 0.5), 
													(int)left, (int)top, (int)right, (int)bottom, 
													image.DpiX, image.DpiY, null);
				testClip.Freeze();

				//This code doesn't work unless saved first
				string fn = DataFolders.GetTempFile().Replace(".tmp", ".png");
				using (FileStream fs = new FileStream(fn, FileMode.Create))
				{
					PngBitmapEncoder png = new PngBitmapEncoder();
					png.Frames.Add(BitmapFrame.Create(testClip));
					png.Save(fs);
				}

				mBitmapImage = new BitmapImage();
				mBitmapImage.BeginInit();
				mBitmapImage.UriSource = new Uri(fn);
				// OnLoad reads the whole file during EndInit, and that is what lets the file be
				// deleted below while the image stays usable.
				mBitmapImage.CacheOption = BitmapCacheOption.OnLoad;
				mBitmapImage.EndInit();

				mImage = new Image()
				{
					Source = mBitmapImage,
				};
				
				//OMG, MS spent a crap ton of time in acknowledging that they cannot print a UserControl properly
				//So, the solution is to write directly to the Image or better yet, DrawingVisual.
				FixedPage page = new FixedPage();
				// The page is the full paper size with orientation applied. The margins are
				// already a blank border inside the image, so the image sits at the page origin.
				GetPrinterPageSize(out double pageWid, out double pageHgt);
				doc.DocumentPaginator.PageSize = new Size(pageWid, pageHgt);
				page.Width = pageWid;
				page.Height = pageHgt;
				page.Children.Add(mImage);
				doc.Pages.Add(new PageContent() { Child = page });

				File.Delete(fn);
			}
		}

		private void _viewer_Loaded( object sender, RoutedEventArgs e )
		{
			_viewer.FitToHeight();
		}

		private void OnPrinterSettings( object sender, RoutedEventArgs e)
		{
			// Page setup can change paper, margins or orientation, so the preview is rebuilt only
			// when the dialog is accepted.
			var ret = Printers.ShowPageSetupDialog();
			if (ret == System.Windows.Forms.DialogResult.OK)
			{
				Printers.UpdatePrinterSettings();

				if (mPages != null)
					CreateImage();
			}
		}

		private void OnLandscape(object sender, RoutedEventArgs e)
		{
			var chkbox = sender as System.Windows.Controls.CheckBox;
			if (chkbox != null)
			{
				Printers.Landscape = chkbox.IsChecked == true;
				CreateImage();
			}
		}

		private void OnFillPage( object sender, RoutedEventArgs e )
		{
			var chkbox = sender as System.Windows.Controls.CheckBox;
			if (chkbox != null)
			{
				mFillPage = chkbox.IsChecked == true;
				CreateImage();
			}
		}

		/// <summary>
		/// ShowPreview also calls this with a null RoutedEventArgs, so e must not be used. Page
		/// choices are disabled, so every page prints, and UpdatePrinterSettings runs whether or not
		/// the dialog was accepted.
		/// </summary>
		public void OnPrint( object sender, RoutedEventArgs e)
		{
			try
			{
				if (Printers.PrintQueue == null)
					return;

				// PrintDialog
				var pdal = new System.Windows.Controls.PrintDialog();

				pdal.PrintQueue = Printers.PrintQueue;
				pdal.PrintTicket = Printers.PrintTicket;
				pdal.SelectedPagesEnabled = false;
				pdal.UserPageRangeEnabled = false;
				pdal.CurrentPageEnabled = false;

				if (pdal.ShowDialog().Value)
					pdal.PrintDocument(_viewer.Document.DocumentPaginator, System.Windows.Application.ResourceAssembly.GetName().Name);

				Printers.UpdatePrinterSettings();
			}
			catch (Exception ex)
			{
				string msg = "OnPrint Error: " + ex.Message;
				Log.Error(msg);
				MessageBox.Show(msg, Product.Information.Name, MessageBoxButton.OK, MessageBoxImage.Exclamation);
				return;
			}
		}

		/// <summary>
		///  Call this to find out what the size of the bitmap will be.  Make a RenderTargetBitmap because it is 
		///  compatible with being saved to clipboard
		/// </summary>
		/// <param name="actualWidth"></param>
		/// <param name="actualHeight"></param>
		/// <param name="width"></param>
		/// <param name="height"></param>
		public void GetPrintSize( double actualWidth, double actualHeight, out double width, out double height, bool includeMargins= true)
		{
			if (PrinterSettings.InstalledPrinters == null || PrinterSettings.InstalledPrinters.Count < 1)
			{
				actualWidth = actualHeight = width = height = 1;
				return;
			}

			var settings = Printers.PrintTicket;
			double pageWid = Printers.PaperSize.Width;
			double pageHgt = Printers.PaperSize.Height;
			if (settings.PageMediaSize != null)
			{
				if (settings.PageMediaSize.Width.HasValue)
					pageWid = settings.PageMediaSize.Width.Value;
				if (settings.PageMediaSize.Height.HasValue)
					pageHgt = settings.PageMediaSize.Height.Value;
			}
			double left = 0;
			double top = 0;
			double right = 0;
			double bottom = 0;
			if (includeMargins)
			{
				GetPrinterBorders(out left, out top, out right, out bottom);
				pageWid -= left + right;
				pageHgt -= top + bottom;
			}
			if (settings.PageOrientation == System.Printing.PageOrientation.Landscape) //not terribly useful for C4D imgaes
			{
				(pageWid, pageHgt) = (pageHgt, pageWid);
			}

			double actRatio = actualWidth / actualHeight;
			double pageRatio = pageWid / pageHgt;

			width = pageWid;
			height = pageHgt;

			//Preserve origial apsect ratio -- this will be scale factor on X and Y 
			if(!mFillPage)
			{
				// Shrink one side so the box has the image's ratio and fits the page. With a
				// 600x800 page (0.75) and an image ratio of 2, height becomes 800*0.75/2 = 300,
				// giving 600x300.
				if (actRatio > pageRatio)
				{
					height = height * pageRatio / actRatio;
				}
				else
				{
					width = width * actRatio / pageRatio;
				}
			}
		}

		private void GetPrinterBorders( out double left, out double top, out double right, out double bottom )
		{
			left = Printers.Margins.Left;
			top = Printers.Margins.Top;
			right = Printers.Margins.Right;
			bottom = Printers.Margins.Bottom;
		}

		/// <summary>
		/// This is the full paper size without margins, used for the FixedPage. Here the landscape
		/// swap happens only when the ticket has a PageMediaSize.
		/// </summary>
		private void GetPrinterPageSize( out double x, out double y )
		{
			var settings = Printers.PrintTicket;
			x = Printers.PaperSize.Width;
			y = Printers.PaperSize.Height;
			if (settings.PageMediaSize != null)
			{
				if (settings.PageMediaSize.Width.HasValue)
					x = settings.PageMediaSize.Width.Value;
				if (settings.PageMediaSize.Height.HasValue)
					y = settings.PageMediaSize.Height.Value;

				if (settings.PageOrientation == System.Printing.PageOrientation.Landscape)
				{
					var tmp = x;
					x = y;
					y = tmp;
				}
			}
		}

		/// <summary>
		/// Draws source into the part of a width x height canvas inside the margins. Pixels are
		/// units times dpi/96, rounded, so 500 at 144 dpi gives 750. The transform moves the whole
		/// visual, and anything pushed off the canvas is clipped.
		/// </summary>
		private static BitmapFrame CreateResizedImage(ImageSource source, double width, double height, double marginLeft, double marginTop, double marginRight, double marginBottom,
										double dpix, double dpiy,Transform transform = null )
		{
			var rect = new Rect(marginLeft, marginTop, width - marginLeft - marginRight, height - marginTop - marginBottom);

			var group = new DrawingGroup();
			RenderOptions.SetBitmapScalingMode(group, BitmapScalingMode.HighQuality);

			group.Children.Add(new ImageDrawing(source, rect));

			var drawingVisual = new DrawingVisual();
			using (DrawingContext drawingContext = drawingVisual.RenderOpen())
				drawingContext.DrawDrawing(group);

			var resizedImage = new RenderTargetBitmap((int)(width * dpix / 96.0 +0.5), (int)(height * dpiy / 96.0 +0.5),  dpix, dpiy, PixelFormats.Default);
			if(transform !=null)
				drawingVisual.Transform = transform;
			resizedImage.Render(drawingVisual);
			return BitmapFrame.Create(resizedImage);
		}

		private void OnClose( object sender, RoutedEventArgs e)
		{
			Visibility = Visibility.Hidden;
		}
	}
}
