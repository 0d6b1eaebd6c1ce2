using System;
using System.ComponentModel;
using IXRARIX.Data.Shapes.Database.Builders;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Shapes.Parametric;

namespace IXRARIX.Data.Shapes.Database
{
    /// <summary>
    /// Angle shape from the shape database
    /// </summary>
    [ShapeImage("RolledAngleShape.png", "RolledAngleShape.png")]
    [DisplayName("Angle")]
    public class DB_Angle : DB_BaseDesign, IRolledAngle
    {
        private readonly RolledAngleShape mParametricShape;

        private static readonly Lazy<DB_Angle> mDefault = new Lazy<DB_Angle>(() => new DB_AngleBuilder().ToAngle().Item);

        private readonly double mKdes;
        private readonly double mCentroidX;
        private readonly double mCentroidY;

        /// <summary>
        /// Default Angle. Calls to ctor are costly. Stored as static member to provide a single instance.
        /// </summary>
        public static DB_Angle Default { get { return mDefault.Value; } }

        /// <summary>
        /// Get this geometric shape.
        /// </summary>
        protected override BaseParametricShape BaseShape
        {
            get { return mParametricShape; }
        }

        /// <summary>
        /// Create a non-parameterized shape builder
        /// </summary>
        /// <returns></returns>
        /// <summary>
        /// A library angle: its published section properties and the dimensions of its outline.
        /// I1 follows from Ix + Iy = I1 + I2.
        /// </summary>
        public DB_Angle(string name, bool isCustom, string database, string dbCategory, string defaultMaterial, double a, double ix, double iy, double j, double sa1, double sa2, double i2,
            double width, double depth, double centroidX, double centroidY, double cw, double principalAngle, double zx, double zy, double thickness, double kdes, double centerFillet, double edgeFillet)
            : base(name, isCustom, database, dbCategory, defaultMaterial, a, ix + iy - i2, i2, j, principalAngle, cw, sa1, sa2, ix, iy, zx, zy)
        {
            mParametricShape = new RolledAngleShape(depth, width, thickness, centerFillet, edgeFillet);
            mCentroidX = centroidX;
            mCentroidY = centroidY;
            mKdes = kdes;

            string error = IsValid();
            if (error != null)
                throw new IXRARIXException(error);
        }

        public override DB_BaseBuilder ToBuilder()
        {
            return new DB_AngleBuilder(this);
        }

        #region IRolledAngle Members

        /// <summary>Gets Angle thickness</summary>
        public double Thickness
        {
            get { return mParametricShape.Thickness; }
        }

        /// <summary>
        /// Gets the distance between parallel lines when the section is connected back to back
        /// </summary>
        public double Kdes { get { return mKdes; } }

        /// <summary>
        /// The fillet radius at the intersection of centerlines of the flange and leads
        /// </summary>
        public double CenterFillet
        {
            get { return mParametricShape.CenterFillet; }
        }
        /// <summary>
        /// Radius at the toe of the Angle, which extends from the end of a leg to the angle vertex
        /// </summary>
        public double EdgeFillet
        {
            get { return mParametricShape.EdgeFillet; }
        }

        #endregion

        /// <summary>
        /// The area moment of inertia.
        /// </summary>
        public override double Ixy
        {
            get
            {
                var pa = PrincipalAngle;
                // Solves the rotated-axis inertia relation for Ixy, using I1 at the principal
                // angle. The division by sin(2 * angle) is why IsValid rejects a principal angle
                // near zero.
                return ((Ix + Iy) / 2 + (Ix - Iy) / 2 * Math.Cos(2 * pa) - I1)
                    / Math.Sin(2 * pa);
            }
        }

        /// <summary>
        /// Stores precalculated AISC based centroid
        /// Centroid.X is the distance between the centroid and the y-axis (that passes through the vertical leg of the angle)
        /// </summary>
        public override double CentroidX { get { return mCentroidX; } }

        /// <summary>
        /// Stores precalculated AISC based centroid
        /// Centroid.Y is the distance between the centroid and the x-axis (that passes through the horizontal leg of the angle)
        /// </summary>
        public override double CentroidY { get { return mCentroidY; } }

        /// <summary>
        /// Stores precalculated AISC based shear canter
        /// Shear center is the X distance between the center of the vertical leg and the shear center
        /// </summary>
        public override double? ShearCenterX { get { return -CentroidX + mParametricShape.Thickness / 2; } }

        /// <summary>
        /// Stores precalculated AISC based shear canter
        /// Shear center is the Y distance between the center of the horizontal leg and the shear center
        /// </summary>
        public override double? ShearCenterY { get { return -CentroidY + mParametricShape.Thickness / 2; } }

        /// <summary>
        /// Gets beta1 for flexural calculations assuming weak-axis bending
        /// </summary>
        public double Beta1
        {
            get { return this.CalcBeta1(); }
        }

        /// <summary>
        /// Determines if this is equal to another shape
        /// This version is necessary due to the base class having a heuristic IsSameShape method
        /// </summary>
        /// <param name="shape"></param>
        /// <returns></returns>
        public override bool IsSameShape(DB_Base shape)
        {
            // The base comparison runs first, and then the angle-specific values must also match:
            // type, Kdes within DoubleUtility tolerance, and the parametric dimensions.
            if (!base.IsSameShape(shape))
            {
                return false;
            }
            var s = shape as DB_Angle;
            if (s == null)
            {
                return false;
            }
            if (!DoubleUtility.Equals(Kdes, s.Kdes))
            {
                return false;
            }
            if (!mParametricShape.IsSameShape(s.mParametricShape))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Is this shape valid, otherwise the returned error message.
        /// </summary>
        /// <returns>Null if valid, or an error message otherwise</returns>
        public override string IsValid()
        {
            // Base checks come first, then dimensions. The Kdes and principal angle checks run
            // only when both of those pass, and only the first error is returned.
            var retString = base.IsValid();
            if (retString == null)
            {
                retString = mParametricShape.ValidateDimensions();
                if (retString == null)
                {
                    // Kdes equal to the thickness is accepted; only a smaller value is rejected.
                    if (Kdes < Thickness)
                        return "Kdes cannot be less than thickness";
                    // A principal angle within 0.01 of zero would make the division in Ixy blow up
                    // or lose precision.
                    if (PrincipalAngle.IsZeroWithTolerance(0.01))
                        return "Principal angle cannot be zero";
                }
            }
            return retString;
        }
    }
}
