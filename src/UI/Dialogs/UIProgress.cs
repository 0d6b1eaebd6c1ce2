/*
 * Shows a cancellable progress dialog on its own STA thread while the caller keeps working. The
 * caller pushes the fraction and message through the shared CancelTaskProgress, polls IsActive to
 * detect a user cancel, and calls Close to dismiss the dialog.
 */
using IXRARIX.Core.Utility;
using IXRARIX.UI.Controls;
using System;
using System.Threading;
using System.Windows;

namespace IXRARIX.UI.Dialogs
{
	public class UIProgress
	{
		private readonly CancelTaskProgress mProgress;
		private readonly CancellationTokenSource mCancel;

		public UIProgress(string taskTitle)
		{
			mProgress = new CancelTaskProgress();
			mProgress.StartNew(taskTitle);
			mCancel = new CancellationTokenSource();

			// Reads the main window's bounds, so construct this on the UI thread after a main
			// window exists.
			Window w = Application.Current.MainWindow;
			Run(new Rect(w.Left, w.Top, w.Width, w.Height), mProgress, mCancel.Token); 
		}

		public void Update(double fraction) => mProgress.ProgressFraction = fraction;
		public void Update(string msg) => mProgress.ProgressMessage = msg;
		public bool IsActive => !mProgress.IsCancelRequested;
		public void Close() => mCancel.Cancel();

		private static void Run(Rect ownerBounds, CancelTaskProgress progress, CancellationToken cancel)
		{
			if (cancel.IsCancellationRequested || progress == null)
				return;

			Thread dlgThread = new Thread(() =>
			{
				ProgressDialog pd = new ProgressDialog(progress, ownerBounds, true, false);
				AsyncCheckCancel(cancel, () => pd.Close());

				pd.ShowDialog();
			});

			dlgThread.SetApartmentState(ApartmentState.STA);
			dlgThread.Start();
		}

		private static void AsyncCheckCancel(CancellationToken cancel, Action action)
		{
			// The timer is created on the dialog thread, so its ticks run on that thread's
			// dispatcher, and the dialog closes within about 100 ms of Close.
			var timer = new System.Windows.Threading.DispatcherTimer
			{
				Interval = new TimeSpan(0, 0, 0, 0, 100)
			};

			timer.Tick += (o, e) =>
			{
				if (cancel.IsCancellationRequested)
				{
					action.Invoke();
					timer.Stop();
				}
			};

			timer.Start();
		}
	}
}
