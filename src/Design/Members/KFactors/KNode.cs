using IXRARIX.Core.Engineering;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;

namespace IXRARIX.Design.Members.KFactors
{
    /// <summary>
    /// Represents the nodal point at the end of a member.
    /// These are used to determine if the member is pinned/fixed, braced/unbraced, etc.
    /// </summary>
    public class KNode : IPoint3D
    {
        private readonly int mId;
        private readonly double mX;
        private readonly double mY;
        private readonly double mZ;
        private readonly SupportDOFs mSupport;

        /// <summary>
        /// Initializes a new instance of the <see cref="KNode" /> class.
        /// </summary>
        /// <param name="id">Node ID number.</param>
        /// <param name="x">Global X coordinate.</param>
        /// <param name="y">Global Y coordinate.</param>
        /// <param name="z">Global Z coordinate.</param>
        /// <param name="dofs">All releases and completely solid DOFs.</param>
        public KNode(int id, double x, double y, double z, SupportDOFs dofs)
        {
            // The node keeps the values it was built with; all fields are readonly and no setters
            // exist.
            mId = id;
            mX = x;
            mY = y;
            mZ = z;
            // Support conditions are held as given and are what the node reports for its end of
            // the member.
            mSupport = dofs;
        }

        /// <summary>
        /// Node ID number.
        /// </summary>
        /// <value>The identifier.</value>
        public int ID => mId;

        /// <summary>
        /// Global X coordinate.
        /// </summary>
        /// <value>The x.</value>
        public double X => mX;

        /// <summary>
        /// Global Y coordinate.
        /// </summary>
        /// <value>The y.</value>
        public double Y => mY;

        /// <summary>
        /// Global Z coordinate..
        /// </summary>
        /// <value>The z.</value>
        public double Z => mZ;

        /// <summary>
        /// Gets the support conditions.
        /// </summary>
        /// <value>The support.</value>
        public SupportDOFs Support => mSupport;
    }
}
