using System;
using System.Runtime.InteropServices;
using System.Windows.Media;
using System.Windows;

namespace IXRARIX.UI.Controls
{
    public class MouseUtilities
    {
        /// <summary>
        /// Gets the mouse position
        /// </summary>
        /// <param name="relativeTo">The control</param>
        /// <returns>Returns mouse position relative to the control</returns>
        public static Point GetMousePosition(Visual relativeTo)
        {
            Win32Point mouse;
            mouse = new Win32Point();
            // The return value is ignored. If the call fails, the point stays at (0,0).
            GetCursorPos(ref mouse);

            // PointFromScreen requires the visual to be connected to a presentation source.
            return relativeTo.PointFromScreen(new Point(mouse.X, mouse.Y));
        }

        //The GetCursorPos function retrieves the cursor's position, in screen coordinates.
        // See http://msdn.microsoft.com/en-us/library/ms648390.aspx 
        [DllImport("User32.dll")]
        private static extern bool GetCursorPos(ref Win32Point pt);

        //The ScreenToClient function converts the screen coordinates of a specified
        //point to client-area coordinates.
        [DllImport("User32.dll")]
        private static extern bool ScreenToClient(IntPtr hwnd, ref Win32Point pt);

        /// <summary>
        /// Sequential layout keeps X before Y as two 32-bit integers, matching the Win32 POINT
        /// structure.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct Win32Point
        {
            public Int32 X;
            public Int32 Y;
        };
    }
}
