/*
 * Records a switch of graphic mode as a window-type change entry, holding both the new mode and
 * the mode it replaced.
 */
using System.Diagnostics.CodeAnalysis;


using IXRARIX.UI.Graphics;
using IXRARIX.ConcreteBending.Data;
using IXRARIX.Data.Management;

namespace IXRARIX.ConcreteBending.Controls
{
    #region Change Log

    public class ViewTypeChange : IXRARIX.ConcreteBending.Data.Change
    {
        public readonly GraphicMode Mode;
        public readonly GraphicMode PreviousMode;

        /// <summary>
        /// Both modes are stored as given, and the base change is always tagged ChangeType.Window.
        /// </summary>
        public ViewTypeChange(GraphicMode mode, GraphicMode previous)
            : base(ChangeType.Window)
        {
            Mode = mode;
            PreviousMode = previous;
        }
    }

    #endregion

}
