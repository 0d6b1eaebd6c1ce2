using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;

namespace IXRARIX.FEA.Model
{
    /// <summary>
    /// A rigid diaphragm modeling a floor.  NOTE: This currently does 
    /// NOTHING.  All it can do is store a story number, which is similar 
    /// to a SuperElement.
    /// </summary>
    public class RigidDiaphragm : FEAData
    {
        /// <summary>
        /// The "ID" of the rigid diaphragm is the story number!
        /// </summary>
        public RigidDiaphragm(string id)
          : base(id)
        {
        }
        /// <summary>
        /// The mass in the floor.  This has been disabled and currently 
        /// returns zero.
        /// </summary>
        public double Mass
        {
            get
            {
                // Whatever the stored data, the mass is always zero.
                return 0.0; // We currently do *NOTHING* with rigid diaphragms
            }
        }
        /// <summary>
        /// The center of rigidity where the mass is acting.
        /// </summary>
        public IXRARIX.Core.Interfaces.IPoint3D MassLocation
        {
            get
            {
                // The mass location is always the origin.
                return Point3D.Origin;
            }
        }
        /// <summary>
        /// The direction normal to the diaphragm (perpindicular to the diaphragm).
        /// </summary>
        public Cartesian NormalDirection
        {
            get
            {
                // The normal is always the X direction.
                return Cartesian.X;
            }
        }
        /// <summary>
        /// Returns true if the specified node is part of the diaphragm
        /// </summary>
        public bool IsNodeIncluded(Node n)
        {
            // No node is ever counted as part of the diaphragm.
            return false;
        }
    }
}
