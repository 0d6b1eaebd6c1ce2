/*
 * Chooses the rectangle a window opens at and stores it again when the program quits. The
 * constructor computes a default from the work area and task bar, then asks the nested Persistance
 * class for a saved rectangle kept in per-user preferences keyed by product, major version and
 * sub-program. A saved rectangle survives only if it fits the virtual screen and covers enough of
 * some monitor; otherwise the default replaces it. Callers adjust the rectangle through Left, Top,
 * Width and Height and call SaveLocation at exit, and the nested TaskBar class asks the shell
 * where the task bar sits.
 */
using IXRARIX.Core.Utility;
using IXRARIX.Data.Preferences;

using System;
using System.Windows;
using System.Windows.Forms;

namespace IXRARIX.UI.Utilities
{
    public class WinLocationManager
    {
        /// <summary>
        /// Any exception during setup falls back to a fixed 700 by 600 rectangle at the origin and
        /// drops persistence, so IsMaximized then reports false and SaveLocation writes nothing.
        /// </summary>
        public WinLocationManager(string productName, string productMajorVersion, string subProgram, bool ignoreSaved)
        {
            try
            {
                Rect defaultLocation = CalculateDefaultLocation();
                mPersistance = new Persistance(productName, productMajorVersion, subProgram);
                // The saved values are loaded even when ignoreSaved is true, so the preferences
                // object still exists and SaveLocation can write the final rectangle later.
                Rect window = mPersistance.Load();
                // Rect.Empty from Load means no complete record was stored; ignoreSaved forces the
                // default even when a usable record exists.
                if (window != Rect.Empty && !ignoreSaved)
                {
                    mWindow = window;
                    Log.Information("Loaded user window location = " + mWindow);

                    // Only a loaded rectangle is validated; the computed default is used as it
                    // stands.
                    CheckAndFixLocation(defaultLocation);
                }
                else
                {
                    mWindow = defaultLocation;
                    Log.Information("Loaded default window location = " + mWindow);
                }
            }
            catch (Exception e)
            {
                Debugging.CheckCondition(false);
                Log.Error("WinLocationManager: Failed to correctly initialize the window location. " + e?.Message);

                mWindow = new Rect(0, 0, 700, 600);
                mPersistance = null;
            }
        }

        public double Left
        {
            get { return mWindow.Left; }
            // Each setter replaces the whole rectangle with a new one that changes only this value
            // and keeps the other three.
            set { mWindow = new Rect(value, mWindow.Top, mWindow.Width, mWindow.Height); }
        }
        public double Top
        {
            get { return mWindow.Top; }
            set { mWindow = new Rect(mWindow.Left, value, mWindow.Width, mWindow.Height); }
        }
        public double Width
        {
            get { return mWindow.Width; }
            set { mWindow = new Rect(mWindow.Left, mWindow.Top, value, mWindow.Height); }
        }
        public double Height
        {
            get { return mWindow.Height; }
            set { mWindow = new Rect(mWindow.Left, mWindow.Top, mWindow.Width, value); }
        }
        public bool IsMaximized
        {
            // Reports the maximized flag as read from the preferences, which is false when no
            // value was stored or when setup failed and there is no persistence.
            get { return mPersistance?.IsMaximized ?? false; }
        }

        /// <summary>
        /// Use this when your program quits.
        /// </summary>
        public void SaveLocation(bool isMaximized)
        {
            // After a failed constructor there is no persistence object, so the condition is
            // reported and the save is skipped instead of throwing.
            Debugging.CheckCondition(mPersistance != null);
            if (mPersistance != null)
                mPersistance.Save(mWindow, isMaximized);
        }

        private Rect mWindow;
        private Persistance mPersistance;

        #region Private Functions
        /// <summary>
        /// Starts 5 units in from the top-left corner and shifts right or down by the task bar's
        /// thickness only when the task bar's rectangle begins at the screen origin and its edge is
        /// left or top; a right or bottom task bar needs no shift, and a failed task bar query
        /// keeps the 5-unit offsets.
        /// </summary>
        private Rect CalculateDefaultLocation()
        {
            double left = 5;
            double top = 5;

            // If the task bar is docked to the left or top of the screen then tweak things
            // so that the window doesn't overlap the task bar.
            TaskBar taskBar = new TaskBar();
            Debugging.CheckCondition(!taskBar.HasError);
            if (!taskBar.HasError)
            {
                // A task bar docked left or top has its rectangle starting at (0, 0); the edge
                // then decides whether its width or its height is added.
                if (taskBar.Boundary.X == 0)
                {
                    if (taskBar.Boundary.Y == 0)
                    {
                        if (taskBar.Edge == TaskBar.WindowEdge.Left)
                            left += taskBar.Boundary.Width;

                        else if (taskBar.Edge == TaskBar.WindowEdge.Top)
                            top += taskBar.Boundary.Height;
                    }
                }
            }

            // If we make the window too big the user can't change its width or height.
            double width = 0.85 * (SystemParameters.WorkArea.Width - 5);

            // The height follows a 3:2 ratio and is capped to the work area. Example: a 1920 by
            // 1040 work area gives width 0.85 × 1915 = 1627.75 and height 1085.17, which is capped
            // to 1035.
            double height = width / 1.5;
            height = Math.Min(height, SystemParameters.WorkArea.Height - 5);

            Rect location = new Rect(left, top, width, height);
            return location;
        }

        /// <summary>
        /// All four values are reverted together, so a saved rectangle that is too large or too far
        /// off every monitor is replaced completely by the default rather than partly adjusted.
        /// </summary>
        private void CheckAndFixLocation(Rect defaultLocation)
        {
            // If we load a bad width or height then recenter the window.
            if (!CheckWindowSize() || !CheckWindowLocation())
            {
                Top = defaultLocation.Top;
                Left = defaultLocation.Left;
                Height = defaultLocation.Height;
                Width = defaultLocation.Width;

                Log.Information("Reverted user window location to = " + mWindow);
            }
        }

        /// <summary>
        /// Fails when the height exceeds the virtual screen height or the width exceeds the virtual
        /// screen width, measured across all monitors; position is checked separately by
        /// CheckWindowLocation.
        /// </summary>
        private bool CheckWindowSize()
        {
            bool okay = true;

            if (Height > SystemParameters.VirtualScreenHeight)
            {
                okay = false;
            }
            else if (Width > SystemParameters.VirtualScreenWidth)
            {
                okay = false;
            }

            return okay;
        }

        /// <summary>
        /// Accepts the rectangle once its overlap with any single monitor covers at least a tenth
        /// of that monitor's area. Example: on a 1920 by 1080 monitor the overlap must reach
        /// 207,360 square units, such as 480 by 432, so a window hanging mostly off every screen
        /// fails. It returns false when no monitor qualifies.
        /// </summary>
        private bool CheckWindowLocation()
        {
            bool okay = false;

            foreach (Screen screen in Screen.AllScreens)
            {
                Rect region = new Rect(screen.Bounds.X, screen.Bounds.Y, screen.Bounds.Width, screen.Bounds.Height);
                Rect intersection = Rect.Intersect(mWindow, region);

                if (!intersection.IsEmpty)
                {
                    double intersectArea = intersection.Height * intersection.Width;

                    double screenArea = region.Height * region.Width;

                    if (intersectArea >= screenArea / 10)
                    {
                        okay = true;
                        break;
                    }
                }
            }

            return okay;
        }

        /// <summary>
        /// Wraps a UserPreferences store named after the product and major version with a "Window"
        /// section, holding one category per sub-program, or "Location" when the sub-program is
        /// null. The constructor builds every preference object, so Load and Save can rely on them.
        /// </summary>
        private class Persistance
        {
            public Persistance(string productName, string productMajorVersion, string subProgram)
            {
                mProductName = productName;
                mProductMajorVersion = productMajorVersion;
                mSubProgram = subProgram;

                SetupPreferences();
            }

            public Rect Load()
            {
                Rect window = Rect.Empty;
                // Load yields a rectangle only when the preferences load and all four coordinates
                // hold stored values; otherwise Rect.Empty tells the caller to use the default.
                if (mPrefs.Load() && HasUserValues)
                {
                    window = new Rect(mLeft.DoubleValue, mTop.DoubleValue, mWidth.DoubleValue, mHeight.DoubleValue);
                }

                return window;
            }

            public void Save(Rect window, bool isMaximized)
            {
                try
                {
                    // Values are stored as strings from ToString; any failure is logged and
                    // swallowed, so a failed save does not throw to the caller.
                    mTop.SetValue(window.Top.ToString());
                    mLeft.SetValue(window.Left.ToString());
                    mHeight.SetValue(window.Height.ToString());
                    mWidth.SetValue(window.Width.ToString());
                    mIsMaximized.SetValue(isMaximized.ToString());

                    mPrefs.Save();
                }
                catch (Exception e)
                {
                    Debugging.CheckCondition(false);
                    Log.Error("WinLocationManager.Persistance: failed to save window location. " + e?.Message);
                }
            }

            public bool IsMaximized
            {
                get { return mIsMaximized.BoolValue; }
            }

            private UserPreferences mPrefs;
            private IPreferenceCategory mWindowCategory;

            private PhysicalPreference mLeft;
            private PhysicalPreference mTop;
            private PhysicalPreference mWidth;
            private PhysicalPreference mHeight;
            private BoolPreference mIsMaximized;

            private string mProductName;
            private string mProductMajorVersion;
            private string mSubProgram;

            private void SetupPreferences()
            {
                mPrefs = new UserPreferences(mProductName, mProductMajorVersion, "Window");

                if (mSubProgram != null)
                    mWindowCategory = mPrefs.AddCategory(mSubProgram);
                else
                    mWindowCategory = mPrefs.AddCategory("Location");

                // Each coordinate defaults to double.MinValue, a marker that HasUserValues treats
                // as never saved.
                mTop = new PhysicalPreference("Top", double.MinValue, Core.Units.ETUnit.UNITLESS_UNIT, Core.Units.ETUnitRange.POSITIVE_VALUE, -1);
                mLeft = new PhysicalPreference("Left", double.MinValue, Core.Units.ETUnit.UNITLESS_UNIT, Core.Units.ETUnitRange.POSITIVE_VALUE, -1);
                mHeight = new PhysicalPreference("Height", double.MinValue, Core.Units.ETUnit.UNITLESS_UNIT, Core.Units.ETUnitRange.POSITIVE_VALUE, -1);
                mWidth = new PhysicalPreference("Width", double.MinValue, Core.Units.ETUnit.UNITLESS_UNIT, Core.Units.ETUnitRange.POSITIVE_VALUE, -1);
                mIsMaximized = new BoolPreference("Maximized", false, BoolPreference.Display.YesNo);

                mWindowCategory.AddPreference(mTop);
                mWindowCategory.AddPreference(mLeft);
                mWindowCategory.AddPreference(mHeight);
                mWindowCategory.AddPreference(mWidth);
                mWindowCategory.AddPreference(mIsMaximized);
            }

            /// <summary>
            /// False when any of the four coordinates is still within DoubleUtility.Tolerance of
            /// double.MinValue, so a record with even one unwritten value is treated as absent and
            /// the default is used.
            /// </summary>
            private bool HasUserValues
            {
                get
                {
                    bool good = true;
                    foreach (PhysicalPreference value in new PhysicalPreference[] { mTop, mLeft, mHeight, mWidth })
                    {
                        if (value.DoubleValue <= double.MinValue + DoubleUtility.Tolerance)
                        {
                            good = false;
                            break;
                        }
                    }

                    return good;
                }
            }
        }

        private class TaskBar            // http://msdn.microsoft.com/en-gb/library/windows/desktop/bb762097(v=vs.85).aspx
        {
            /// <summary>
            /// Fills Boundary and Edge first, then the auto-hide and always-on-top flags. HasError
            /// becomes true if either query fails or throws, and the fields not yet reached keep
            /// their default values.
            /// </summary>
            public TaskBar()
            {
                try
                {
                    Rect rect;
                    WindowEdge edge;
                    HasError = !FindLocation(out rect, out edge);
                    if (!HasError)
                    {
                        Boundary = rect;
                        Edge = edge;

                        bool autoHide;
                        bool alwaysOnTop;
                        HasError = !FindState(out autoHide, out alwaysOnTop);
                        if (!HasError)
                        {
                            AutoHide = autoHide;
                            AlwaysOnTop = alwaysOnTop;
                        }
                    }
                }
                catch (Exception e)
                {
                    Debugging.CheckCondition(false);
                    HasError = true;
                    Log.Error("WinLocationManager.TaskBar: Failed to locate the task bar. " + e?.Message);
                }
            }

            [System.Runtime.InteropServices.DllImport("User32.dll", SetLastError = true)]
            private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

            [System.Runtime.InteropServices.DllImport("shell32.dll", SetLastError = true)]
            private static extern IntPtr SHAppBarMessage(uint dwMessage, [System.Runtime.InteropServices.In] ref AppBarData pData);

            private bool FindLocation(out Rect rect, out WindowEdge edge)
            {
                rect = new Rect();
                edge = WindowEdge.Bottom;

                bool found = false;

                try
                {
                    // Shell_TrayWnd is the window class of the taskbar; its handle is passed
                    // inside the AppBarData for the position query.
                    IntPtr hwnd = FindWindow("Shell_TrayWnd", null);
                    AppBarData data = new AppBarData();
                    // cbSize must hold the marshaled size of the struct for the shell to accept
                    // the message.
                    data.cbSize = (uint)System.Runtime.InteropServices.Marshal.SizeOf(typeof(AppBarData));
                    data.hWnd = hwnd;

                    // A nonzero return means the shell filled uEdge and rc; uEdge is cast directly
                    // to WindowEdge.
                    if (SHAppBarMessage((uint)AppBarMessages.GetTaskBarPos, ref data) != IntPtr.Zero)
                    {
                        edge = (WindowEdge)data.uEdge;

                        Point topLeft = new Point(data.rc.left, data.rc.top);
                        Point botRight = new Point(data.rc.right, data.rc.bottom);
                        // RECT gives edge coordinates rather than a size, so the Rect is built
                        // from its opposite corners.
                        rect = new Rect(topLeft, botRight);

                        found = true;
                    }
                }
                catch (Exception)
                {
                    Debugging.CheckCondition(false);
                }

                return found;
            }

            private bool FindState(out bool isAutoHidden, out bool isAlwaysOnTop)
            {
                isAutoHidden = false;
                isAlwaysOnTop = false;

                bool found = false;

                try         // http://msdn.microsoft.com/en-us/library/windows/desktop/bb762108(v=vs.85).aspx
                {
                    AppBarData data = new AppBarData();
                    data.cbSize = (uint)System.Runtime.InteropServices.Marshal.SizeOf(typeof(AppBarData));

                    // The state query returns its flags as the result rather than in data; each
                    // flag is then tested by masking its bit.
                    uint value = (uint)(int)SHAppBarMessage((uint)AppBarMessages.GetState, ref data);

                    isAutoHidden = (value & (uint)AppBarStates.AutoHide) == (uint)AppBarStates.AutoHide;
                    isAlwaysOnTop = (value & (uint)AppBarStates.AlwaysOnTop) == (uint)AppBarStates.AlwaysOnTop;
                    found = true;
                }
                catch (Exception)
                {
                    Debugging.CheckCondition(false);
                }

                return found;
            }

            /// <summary>
            /// Sequential layout keeps the field order the shell expects when the struct is passed
            /// by reference.
            /// </summary>
            [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential)]
            private struct AppBarData
            {
                public uint cbSize;
                public IntPtr hWnd;
                public uint uCallbackMessage;
                public uint uEdge;
                public RECT rc;
                public int lParam;
            }

            [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential)]
            private struct RECT
            {
                public int left;
                public int top;
                public int right;
                public int bottom;
            }

            // Structs used are based on here: https://www.pinvoke.net/default.aspx/user32.FindWindow

            // app bar messages
            private enum AppBarMessages : uint
            {
                /// <summary>
                /// These values are the shell's message codes for the state and position queries.
                /// </summary>
                GetState = 4,
                GetTaskBarPos = 5
            };

            // app bar states
            private enum AppBarStates : uint
            {
                /// <summary>
                /// Bit values tested against the state returned by the GetState message.
                /// </summary>
                AutoHide = 1,
                AlwaysOnTop = 2
            };

            // takbar edge
            public enum WindowEdge
            {
                /// <summary>
                /// Order matters: FindLocation casts the shell's edge number straight to this enum,
                /// so Left must stay 0 through Bottom at 3.
                /// </summary>
                Left, Top, Right, Bottom
            };

            public readonly Rect Boundary;
            public readonly WindowEdge Edge;

            public readonly bool AutoHide;
            public readonly bool AlwaysOnTop;

            /// <summary>
            /// Callers must check HasError before using Boundary and Edge, as
            /// CalculateDefaultLocation does.
            /// </summary>
            public readonly bool HasError;
        }
        #endregion
    }

}
