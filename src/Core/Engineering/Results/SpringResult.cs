using IXRARIX.Core.Interfaces;

namespace IXRARIX.Core.Engineering.Results
{
    public interface ISpringResult
    {
        ISpring Spring { get; }
        /// <summary>
        /// Single force along the spring axis; displacements are reported per global degree of
        /// freedom.
        /// </summary>
        double LocalForce { get; }
        double Displacement(GlobalDOF dof);
    }

    public interface ISpring
    {
        string Name { get; }
        IPoint3D Location { get; }
        IVector3D Direction { get; }
        DOFType SpringType { get; }
        double Stiffness { get; }
        /// <summary>
        /// When true, Stiffness is not used as a finite value.
        /// </summary>
        bool InfinitelyStiff { get; }
        OneWayAction Action { get; }
    }
}
