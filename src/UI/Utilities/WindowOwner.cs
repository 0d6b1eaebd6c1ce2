/*
 * Makes a window owned by whichever window is currently active, so it stays above that window and
 * follows it when minimized. If the active window cannot be read, the error is logged. If the
 * handle is zero, the window is left without an owner.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using IXRARIX.Core.Utility;

namespace IXRARIX.UI.Utilities;

public static class WindowOwner
{
    [DllImport("User32.dll")]
    private static extern IntPtr GetActiveWindow();

    public static void TrySetOwner(Window window)
    {
        IntPtr mainWindowPtr = IntPtr.Zero;

        try
        {
            // GetActiveWindow returns the active window of the calling thread's message queue, or
            // zero when that thread has none.
            mainWindowPtr = GetActiveWindow();
        }
        catch (Exception exe)
        {
            mainWindowPtr = IntPtr.Zero;
            string m = "WindowOwner: Failed to set owner. ";
            if (exe != null)
            {
                m += exe.Message;
            }

            Debugging.CheckCondition(false);
            Log.Error(m);
        }

        // A zero handle means no active window, so the owner is not set.
        if (mainWindowPtr != IntPtr.Zero)
        {
            WindowInteropHelper helper = new(window);
            helper.Owner = mainWindowPtr;
        }
    }
}
