/*
 * Changes the decimal places shown for units, passing the current Shift and Ctrl state.
 */
using System.Windows.Input;
using IXRARIX.Core.Units;

namespace IXRARIX.UI.Utilities;

public static class UIUtilities
{
    public static void IncrementDecimals()
    {
        // Either left or right Shift counts as the first flag, and either Ctrl key as the second.
        Unit.IncrementDecimals(Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift), Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl));
    }
}
