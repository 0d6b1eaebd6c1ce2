using ActiproSoftware.Windows.Controls.Docking;
using System.Windows;

namespace IXRARIX.UI.Inspector
{
    /// <summary>
    /// For specifying the current ET Docking progam color selection
    /// </summary>
    public enum ETColorTheme
    {
        /// <summary>
        /// The colour theme applied to the docking windows.
        /// </summary>
        VATheme,
        BlueTheme,
        GrayTheme
    }
}
