using IXRARIX.Core.Utility;
using IXRARIX.UI.Controls;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace IXRARIX.ConcreteBending.Dialogs
{
    /// <summary>
    /// A class to manage a ProgressDialog in its own thread so it can run during
    /// a blocked main thread.
    /// 
    /// The interface to this class consists of:
    /// 1. Start --> begin showing the dialog for the given progress object
    /// 2. Stop --> signal to close the dialog
    /// 
    /// To use me, I must be constructed in the calling (main) thread.  When the
    /// user requests progress, I must be started in the main thread with my
    /// Start method. Starting again cancels any dialog that is still running.
    /// </summary>
    public class ThreadedProgressDialog
    {
        /// <summary>
        /// The current task so we can determine if we are too busy.
        /// </summary>
        Task mTask;

        /// <summary>
        /// This is how we wait for the user to ask us to cancel.
        /// </summary>
        CancellationTokenSource mCancelSource;

        /// <summary>
        /// This is the main window to be our owner. This gets passed to the
        /// progress dialog via our thread.
        /// </summary>
        readonly Window mOwner;

        public ThreadedProgressDialog(Window owner)
        {
            Debugging.AssertObject(owner, "window owner sent to ThreadedProgressDialog");
            mOwner = owner;
        }

        /// <summary>
        /// Start the asynchronous dialog box with the given progress object.
        /// </summary>
        public async void Start(CancelTaskProgress progress)
        {
            // Make sure any previous dialog has been cancelled.
            var c = mCancelSource;
            // The new source is stored before awaiting the old task, so a Stop during that wait
            // cancels the new dialog rather than the old one.
            mCancelSource = new CancellationTokenSource();
            CancellationToken cancel = mCancelSource.Token;
            if (c != null)
            {
                c.Cancel();
                // Waits for the previous dialog's task to complete before starting another, so two
                // progress windows do not overlap.
                await TaskHelpers.AwaitCatchCancel(mTask);
            }

            // Create the new task.
            Rect ownerBounds =  new Rect(mOwner.Left, mOwner.Top, mOwner.Width, mOwner.Height);
            mTask = ThreadedProgressDialog.Run(ownerBounds, progress, cancel);
            await mTask;
        }

        /// <summary>
        /// Stop an existing dialog.
        /// </summary>
        public void Stop()
        {
            if(mCancelSource != null)
                mCancelSource.Cancel();
        }
                        
        /// <summary>
        /// The task completes with 0 when the dialog closes, or at once if no dialog is shown.
        /// </summary>
        private static Task<int> Run(Rect ownerBounds, CancelTaskProgress progress, CancellationToken cancel)
        {
            // Make up the task completion source.
            TaskCompletionSource<int> tcs = new TaskCompletionSource<int>();

            // check for no dialog situation.
            if(cancel.IsCancellationRequested || progress == null)
            {
                tcs.SetResult(0);
                return tcs.Task;
            }

            // Start a new thread to show the dialog.
            Thread t = new Thread(() =>
            {
                // Start a new thread.
                if(ThreadedProgressDialog.BlockCheckCancel(cancel, 2000))
                {
                    // It came too early, no dialog!
                    tcs.SetResult(0);
                    return;
                }
                ProgressDialog pW = new ProgressDialog(progress, ownerBounds, progress.CanCancel, false);
                // The timer is created on this thread, so its ticks run on the dialog's
                // dispatcher, where pW can be closed.
                ThreadedProgressDialog.AsyncCheckCancel(cancel, () =>
                {
                    pW.Close(); tcs.SetResult(0);
                });
                // ShowDialog runs this thread's message loop, and the thread ends once the dialog
                // closes.
                pW.ShowDialog();
            });
            // WPF windows must be created on an STA thread.
            t.SetApartmentState(ApartmentState.STA);
            t.Start();

            // All done, return the awaitable Task.
            return tcs.Task;
        }


        /// <summary>
        /// Block for up to the given time in milliseconds, returning true as soon as cancellation is requested.
        /// </summary>
        static bool BlockCheckCancel(CancellationToken cancel, int waitTime)
        {
            // Polls in 100 ms steps. For example, 2000 ms gives at most 20 checks, and
            // cancellation is noticed within about 100 ms.
            for(int i = 0; i < waitTime; i += 100)
            {
                if(cancel.IsCancellationRequested)
                    return true;
                Task.Delay(100).Wait();
            }
            return cancel.IsCancellationRequested;
        }

        /// <summary>
        /// Poll for cancellation with a timer and run the action once it is requested. This method returns immediately.
        /// </summary>
        static void AsyncCheckCancel(CancellationToken cancel, Action action)
        {
            DispatcherTimer timer = new DispatcherTimer();
            timer.Interval = new TimeSpan(0, 0, 0, 0, 100);
            timer.Tick += (o, e) => 
            {
                if(cancel.IsCancellationRequested)
                {
                    // cancel the dialog.
                    action();
                    // Stopping after the first run keeps the action from being invoked twice.
                    timer.Stop();
                }
            };
            timer.Start();
        }
    }
}
