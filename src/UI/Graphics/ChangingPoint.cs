/*
 * A Point3D that raises Changed when its coordinate system is assigned, when it moves to a
 * different location, or when it is blanked to NaN coordinates, and that formats itself as a
 * display string with units. SetLocation and Blank check the current state first, so repeating a
 * call with the same input raises no further event. The CoordinateSystem setter makes no such
 * check. NiceString passes the current CoordinateSystem to Display, and the output also depends on
 * whether the point was built to need Z.
 */
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Units;
using System;

namespace IXRARIX.UI.Graphics
{
    public class ChangingPoint : Point3D
    {
        public event EventHandler Changed;
        /// <summary>
        /// Set once by the constructor; decides whether the Cartesian and polar strings include
        /// their third value.
        /// </summary>
        private bool mNeedZ;
        private DefaultCoordinateSystem mCoordinateSystem;


        public DefaultCoordinateSystem CoordinateSystem
        {
            get { return mCoordinateSystem; }
            set
            {
                // Changed is raised on every assignment, even when the new value equals the old
                // one.
                mCoordinateSystem = value;
                OnChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// [Default is false]
        /// </summary>
        /// <param name="needZ">
        /// [Default is false]
        /// </param>
        public ChangingPoint(bool needZ = false)
        {
            mNeedZ = needZ;
            mCoordinateSystem = DefaultCoordinateSystem.Cartesian;
        }

        protected virtual void OnChanged(EventArgs e)
        {
            Changed?.Invoke(this, e);
        }

        public void SetLocation(System.Windows.Media.Media3D.Point3D? _pt)
        {
            // A null point clears the location through Blank instead of moving the point.
            if (!_pt.HasValue)
            {
                Blank();
                return;
            }

            var pt = _pt.Value;
            Point3D p = new Point3D(pt.X, pt.Y, pt.Z);

            // Returning here keeps an unchanged location from raising Changed.
            if (this.IsSameLocation(p))
            {
                return;
            }

            this.MoveTo(p);
            OnChanged(EventArgs.Empty);
        }

        public void Blank()
        {
            // An already blank point returns without raising Changed a second time.
            if (this.IsUndefined())
            {
                return;
            }
            this.X = double.NaN;
            this.Y = double.NaN;
            this.Z = double.NaN;
            OnChanged(EventArgs.Empty);
        }

        public string NiceString
        {
            get
            {
                // A blank point displays as an empty string rather than as NaN values.
                if (this.IsUndefined())
                {
                    return "";
                }
                return this.Display(CoordinateSystem, 2, ETShowUnit.SHOW_UNIT);
            }
        }

        /// <summary>
        /// The coordinates in the given system, lengths in the large length unit and angles in the
        /// angle unit. The polar systems are cylindrical about their axis, with the angle measured
        /// as SetCylindrical measures it; Z (or the axial part) shows only when the point needs Z.
        /// </summary>
        private string Display(DefaultCoordinateSystem system, int decimals, ETShowUnit showUnit)
        {
            string length(double v) => Unit.show(ETUnit.LENGTH_LARGE_UNIT, v, ETUnitFormat.NICE_UNIT, decimals, showUnit);
            string angle(double v) => Unit.show(ETUnit.ANGLE_UNIT, v, ETUnitFormat.NICE_UNIT, decimals, showUnit);
            string polar(double axial, double a, double b)
            {
                // Radius and angle come from the two non-axial values: for PolarZ with X=3 and Y=4
                // the radius is 5 and the angle is Atan2(4, 3).
                string s = "(" + length(Math.Sqrt(a * a + b * b)) + ", " + angle(Math.Atan2(b, a));
                return s + (mNeedZ ? ", " + length(axial) : "") + ")";
            }
            switch (system)
            {
                case DefaultCoordinateSystem.PolarX:
                    return polar(X, Y, Z);
                case DefaultCoordinateSystem.PolarY:
                    return polar(Y, Z, X);
                case DefaultCoordinateSystem.PolarZ:
                    return polar(Z, X, Y);
                case DefaultCoordinateSystem.Spherical:
                    // Spherical output always has three values, whatever mNeedZ is. The last value
                    // is the angle from the Z axis, taken as 0 when rho is 0 so that 0/0 is never
                    // evaluated.
                    double rho = this.SphericalRho();
                    return "(" + length(rho) + ", " + angle(this.SphericalTheta()) + ", " + angle(rho == 0 ? 0 : Math.Acos(Z / rho)) + ")";
                default:
                    return "(" + length(X) + ", " + length(Y) + (mNeedZ ? ", " + length(Z) : "") + ")";
            }
        }
    }
}
