/*
 * Shows a progress dialog on a separate STA thread, but only if cancellation has not arrived
 * within about two seconds, so short operations never flash a window. Each `Start` cancels the
 * previous run and waits for it to finish before starting another. `Stop` cancels the current run.
 * Cancellation is polled every 100 ms, first by blocking before the dialog exists, then by a
 * dispatcher timer on the dialog's thread that closes it and completes the task.
 */
using IXRARIX.Core.Utility;
using IXRARIX.UI.Controls;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace IXRARIX.UI.Dialogs
{
    public class ThreadedProgress
    {
        public ThreadedProgress()
        {
        }

        public void Start(CancelTaskProgress progress, Window parent, bool center)
        {
            if (parent is null)
                return;

            // The window's bounds are passed on as a rectangle. A null parent means no dialog at
            // all.
            Start(progress, new Rect(parent.Left, parent.Top, parent.Width, parent.Height), center);
        }

        public async void Start(CancelTaskProgress progress, Rect parent, bool center)
        {
            // The new source is installed before awaiting the old run. A `Stop` arriving during
            // that wait therefore cancels the new run, which `Run` then completes at once.
            var old = mCancelSource;
            mCancelSource = new CancellationTokenSource();
            var cancel = mCancelSource.Token;

            if (old is not null)
            {
                old.Cancel();
                // Waiting here keeps two progress dialogs from being open at the same time.
                await TaskHelpers.AwaitCatchCancel(mTask);
            }

            mTask = Run(parent, center, progress, cancel);
            await mTask;
        }

        public void Stop()
        {
            mCancelSource?.Cancel();
        }

        private static Task<int> Run(Rect parent, bool center, CancelTaskProgress progress, CancellationToken cancel)
        {
            var tcs = new TaskCompletionSource<int>();

            // With no progress object or a token already cancelled, the task completes with 0 and
            // no thread is started.
            if (cancel.IsCancellationRequested || progress is null)
            {
                tcs.SetResult(0);
            }
            else
            {
                // A separate thread with its own dispatcher keeps the dialog responsive while the
                // caller's thread is busy. WPF windows require the STA apartment set below.
                var thread = new Thread(() =>
                {
                    if (BlockCheckCancel(cancel, 2000))
                    {
                        tcs.SetResult(0);
                        return;
                    }

                    var pW = new ProgressDialog(progress, parent, true, center);

                    // Registered before `ShowDialog` because that call blocks this thread. The
                    // timer's ticks run on this thread's dispatcher while the dialog is shown.
                    AsyncCheckCancel(cancel, () =>
                    {
                        pW.Close();
                        tcs.SetResult(0);
                    });

                    pW.ShowDialog();
                });

                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
            }

            return tcs.Task;
        }
        private static bool BlockCheckCancel(CancellationToken cancel, int waitTime)
        {
            // With `waitTime` 2000 the loop checks at i = 0, 100, …, 1900, which is 20 checks
            // about 100 ms apart, followed by one final check.
            for (int i = 0; i < waitTime; i += 100)
            {
                if (cancel.IsCancellationRequested)
                    return true;

                Task.Delay(100).Wait();
            }

            return cancel.IsCancellationRequested;
        }

        private static void AsyncCheckCancel(CancellationToken cancel, System.Action action)
        {
            var timer = new DispatcherTimer();
            timer.Interval = new System.TimeSpan(0, 0, 0, 0, 100);
            // The action runs once, then the timer stops so it never fires again.
            timer.Tick += (o, e) =>
            {
                if (cancel.IsCancellationRequested)
                {
                    action();
                    timer.Stop();
                }
            };

            timer.Start();
        }

        private Task mTask;
        private CancellationTokenSource mCancelSource;
    }
}
