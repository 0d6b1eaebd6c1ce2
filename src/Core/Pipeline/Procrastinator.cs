using System;
using System.Threading;

namespace IXRARIX.Core.Pipeline
{
	/// <summary>
	/// Puts off an action until no new request has come for the given time, then runs it once
	/// with the latest value, on the thread (synchronization context) that created it.
	/// </summary>
	public class Procrastinator<T>
	{
		private readonly Action<T> mAction;
		private readonly int mDelay;
		private readonly SynchronizationContext mContext;
		private readonly Timer mTimer;
		private readonly object mLock = new object();
		private T mValue;

		/// <param name="delay">The waiting time in milliseconds.</param>
		public Procrastinator(Action<T> action, int delay)
		{
			mAction = action;
			mDelay = delay;
			mContext = SynchronizationContext.Current;
			mTimer = new Timer(OnTimer, null, Timeout.Infinite, Timeout.Infinite);
		}

		/// <summary>
		/// Requests the action with this value; an earlier request not yet run is dropped.
		/// </summary>
		public void Start(T value)
		{
			lock (mLock)
			{
				mValue = value;
				mTimer.Change(mDelay, Timeout.Infinite);
			}
		}

		private void OnTimer(object state)
		{
			T value;
			lock (mLock)
				value = mValue;

			if (mContext != null)
				mContext.Post(_ => mAction(value), null);
			else
				mAction(value);
		}
	}
}
