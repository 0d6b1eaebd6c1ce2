/*
 * Describes a spring and its analysis result, and adds one check on that result. The spring gives
 * its name, location, direction, degree-of-freedom type, stiffness and one-way action. The result
 * gives the local force and a displacement for each global degree of freedom. HasNanOrInfinity
 * asserts on the result, then tests the force and each DOF in DegreesOfFreedom.DOFs.
 */
using System.Linq;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;

namespace IXRARIX.Core.Engineering.Results
{
    public interface ISpringResult
    {
        ISpring Spring { get; }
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
        bool InfinitelyStiff { get; }
        OneWayAction Action { get; }
    }

    public static class SpringResultExtensions
    {
        /// <summary>
        /// True when the spring force or the displacement in any degree of freedom is NaN or
        /// infinite.
        /// </summary>
        public static bool HasNanOrInfinity(this ISpringResult result)
        {
            Debugging.AssertObject(result, "result sent to SpringResultExtensions.HasNanOrInfinity");
            // The force is tested first, so a bad force skips the DOF scan. Any then stops at the
            // first displacement that is NaN or infinite.
            return result.LocalForce.IsNanOrInfinity() || DegreesOfFreedom.DOFs.Any(d => result.Displacement(d).IsNanOrInfinity());
        }
    }
}
