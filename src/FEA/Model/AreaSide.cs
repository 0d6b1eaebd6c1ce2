/*
 * Wraps a 3D line as a support side that carries support degrees of freedom, an integer ID and a
 * node-override flag. Point tests and the start point, end point and length all delegate to the
 * wrapped line, and the vector components come from that same line. The support can be replaced
 * after construction, but the ID and the line cannot.
 */
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Engineering;

namespace IXRARIX.FEA.Model
{
    /// <summary>
    /// Class acts as a support for an area on the side defined by the
    /// provided line
    /// </summary>
    public class AreaSide : ILine3D, IVector3D
    {
        private int mID;
        private Line3D mLine;
        private SupportDOFs mSupport;
        /// <summary>
        /// Always starts false in the constructor and changes only through the OverridesNodeSupport
        /// setter.
        /// </summary>
        private bool mOverrideNodeSupport;

        public AreaSide(
            Line3D sideLine, 
            SupportDOFs supports,
            int id)
        {
            mLine = sideLine;
            mSupport = supports;
            mID = id;
            mOverrideNodeSupport = false;
        }

        public SupportDOFs Support
        {
            get { return mSupport; }
            set { mSupport = value; }
        }

        public int ID { get { return mID; } }

        public bool OverridesNodeSupport
        {
            get { return mOverrideNodeSupport; }
            set { mOverrideNodeSupport = value; }
        }


        #region ILine3D Members

        public bool Hit(IPoint3D p)
        {
            return mLine.IsOnSegment(p);
        }

        /// <summary>
        /// Delegates to Hit, so both methods give the same answer for every point, using the line's
        /// IsOnSegment test.
        /// </summary>
        public bool Contains(IPoint3D p)
        {
            return Hit(p);
        }

        public IPoint3D StartPoint
        {
            get { return mLine.StartPoint; }
        }

        public IPoint3D EndPoint
        {
            get { return mLine.EndPoint; }
        }

        public double Length
        {
            get { return mLine.Length; }
        }

        #endregion

        #region IVector3D Members

        /// <summary>
        /// These members are implemented explicitly, so X, Y and Z can be read only through an
        /// IVector3D reference, and each returns the wrapped line's own component.
        /// </summary>
        double IVector3D.X
        {
            get { return mLine.X; }
        }

        double IVector3D.Y
        {
            get { return mLine.Y; }
        }

        double IVector3D.Z
        {
            get { return mLine.Z; }
        }

        #endregion
    }
}
