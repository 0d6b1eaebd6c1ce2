using System.Windows;
using IXRARIX.Core.Interfaces;
using IXRARIX.UI.Inspector;

namespace IXRARIX.ConcreteBending.Dialogs
{
    /// <summary>
    /// Asks for a rotation of the model or of the selected items: the inspector shows a Rotator.
    /// </summary>
    public class RotateDialog : InspectorDialog
    {
        private readonly Rotator mRotator;

        public RotateDialog(Window owner)
            : this(owner, new Rotator())
        {
        }

        private RotateDialog(Window owner, Rotator rotator)
            : base(owner, "Rotate Model", new SingleInspector(rotator))
        {
            mRotator = rotator;
        }

        public IPoint3D AboutPoint => mRotator.CenterPoint;

        public double Angle => mRotator.RotationAngle;

        public bool OnlySelected => mRotator.Method == Rotator.RotationMethod.SelectedItems;
    }
}
