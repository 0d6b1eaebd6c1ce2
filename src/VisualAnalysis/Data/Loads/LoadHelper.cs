/*
 * Holds one optional dialog action, installed through the write-only Dialog property, and decides
 * which load sources count as having a source.
 */
using System;
using System.Collections.Concurrent;
using VisualAnalysis = IXRARIX.VisualAnalysis.Data;
using System.Windows.Threading;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Load;

namespace IXRARIX.VisualAnalysis.Data.Loads
{
	public static class LoadHelper
	{
		private static Action mHelperDialog;

		public static bool IsInstalled => mHelperDialog != null;
		public static Action Dialog { set => mHelperDialog = value; }

		public static void ShowDialog()
		{
			// Does nothing when no dialog has been installed.
			mHelperDialog?.Invoke();
		}

		/// <summary>
		/// Only live and live assembly sources count as having a load source.
		/// </summary>
		public static bool HasLoadSource(LoadSource source)
		{
			switch (source)
			{
				case LoadSource.Live_Loads:
				case LoadSource.Live_Assembly_Loads:
					return true;
				default:
					return false;
			}
		}
	}
}
