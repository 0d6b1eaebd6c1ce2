using System;
using System.Drawing.Printing;
using System.Linq;
using System.Printing;
using System.Windows;

namespace IXRARIX.UI.Utilities
{
	/// <summary>
	/// The printer and page settings of the program: the page setup (paper, margins,
	/// orientation) and the print queue and ticket that WPF prints with. Sizes are in device
	/// independent units (1/96 inch).
	/// </summary>
	public static class Printers
	{
		private static PageSettings mPageSettings;
		private static PrintQueue mPrintQueue;
		private static PrintTicket mPrintTicket;

		public static bool HavePrinters => PrinterSettings.InstalledPrinters != null && PrinterSettings.InstalledPrinters.Count > 0;

		private static PageSettings PageSettings => mPageSettings ?? (mPageSettings = new PageSettings());

		public static System.Windows.Forms.DialogResult ShowPageSetupDialog()
		{
			using (var dialog = new System.Windows.Forms.PageSetupDialog
			{
				PageSettings = PageSettings,
				PrinterSettings = PageSettings.PrinterSettings,
				EnableMetric = true
			})
			{
				return dialog.ShowDialog();
			}
		}

		public static bool Landscape
		{
			get => PageSettings.Landscape;
			set
			{
				PageSettings.Landscape = value;
				UpdatePrinterSettings();
			}
		}

		public static PrintQueue PrintQueue
		{
			get
			{
				if (mPrintQueue == null)
					UpdatePrinterSettings();
				return mPrintQueue;
			}
		}

		public static PrintTicket PrintTicket
		{
			get
			{
				if (mPrintTicket == null)
					UpdatePrinterSettings();
				return mPrintTicket;
			}
		}

		/// <summary>
		/// The paper as it lies in portrait.
		/// </summary>
		public static Size PaperSize => new Size(ToDip(PageSettings.PaperSize.Width), ToDip(PageSettings.PaperSize.Height));

		public static Thickness Margins
		{
			get
			{
				var m = PageSettings.Margins;
				return new Thickness(ToDip(m.Left), ToDip(m.Top), ToDip(m.Right), ToDip(m.Bottom));
			}
		}

		/// <summary>
		/// Takes the page setup over into the print queue and ticket.
		/// </summary>
		public static void UpdatePrinterSettings()
		{
			if (!HavePrinters)
			{
				mPrintQueue = null;
				mPrintTicket = null;
				return;
			}

			string name = PageSettings.PrinterSettings.PrinterName;
			try
			{
				var server = new LocalPrintServer();
				mPrintQueue = server.GetPrintQueues(new[] { EnumeratedPrintQueueTypes.Local, EnumeratedPrintQueueTypes.Connections })
					.FirstOrDefault(q => string.Equals(q.FullName, name, StringComparison.OrdinalIgnoreCase))
					?? LocalPrintServer.GetDefaultPrintQueue();
			}
			catch
			{
				mPrintQueue = null;
				mPrintTicket = null;
				return;
			}

			mPrintTicket = (mPrintQueue.UserPrintTicket ?? mPrintQueue.DefaultPrintTicket).Clone();
			mPrintTicket.PageOrientation = PageSettings.Landscape ? PageOrientation.Landscape : PageOrientation.Portrait;
			Size paper = PaperSize;
			mPrintTicket.PageMediaSize = new PageMediaSize(paper.Width, paper.Height);
		}

		/// <summary>
		/// Hundredths of an inch to 1/96 inch.
		/// </summary>
		private static double ToDip(int hundredths) => hundredths * 96.0 / 100.0;
	}
}
