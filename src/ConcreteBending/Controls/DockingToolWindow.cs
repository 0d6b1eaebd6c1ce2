using System;
using System.Windows;
using ActiproSoftware.Windows.Controls.Docking;

namespace IXRARIX.ConcreteBending.Controls
{
    /// <summary>
    /// A docking tool window that tells when it is made visible, so its content can catch up on the
    /// changes it skipped while hidden.
    /// </summary>
    public class DockingToolWindow : ToolWindow
    {
        public event EventHandler MadeVisible;

        public DockingToolWindow()
        {
            IsVisibleChanged += (sender, e) =>
            {
                if ((bool)e.NewValue)
                    MadeVisible?.Invoke(this, EventArgs.Empty);
            };
        }
    }
}
