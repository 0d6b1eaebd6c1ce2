/*
 * Holds the settings for mirroring across a plane. The plane is given either by a global axis as
 * its normal plus a point, or as a skewed plane through three points. The normal is stored as a
 * vector and shown as a name, and NormalDirection converts between the two through the two static
 * maps. The Visible override shows the three plane points only for Skewed and the axis point only
 * otherwise. IsValid and Plane both branch on that same name: IsValid reports why no plane can be
 * built, and Plane builds it or returns null.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility.Reflection;

namespace IXRARIX.VisualAnalysis.Data.Structure
{
    public class MirrorPattern : IXRARIX.Data.UIObject
    {
        #region Private Members
        private IXRARIX.Core.Geometry.Vector3D mNormal;
        private PointSelection mPoint1;
        private PointSelection mPoint2;
        private PointSelection mPoint3;
        private PointSelection mAxisPoint;
        #endregion
        #region Static Members
        /// <summary>
        /// A map between directions and their names for UI display.
        /// </summary>
        private static Dictionary<IXRARIX.Core.Interfaces.VectorDirection, string> mDirectionNames =
            new Dictionary<IXRARIX.Core.Interfaces.VectorDirection, string>
            {
                { IXRARIX.Core.Interfaces.VectorDirection.PlusX, "X-Axis" },
                { IXRARIX.Core.Interfaces.VectorDirection.MinusX, "X-Axis" },
                { IXRARIX.Core.Interfaces.VectorDirection.PlusY, "Y-Axis" },
                { IXRARIX.Core.Interfaces.VectorDirection.MinusY, "Y-Axis" },
                { IXRARIX.Core.Interfaces.VectorDirection.PlusZ, "Z-Axis" },
                { IXRARIX.Core.Interfaces.VectorDirection.MinusZ, "Z-Axis" },
                { IXRARIX.Core.Interfaces.VectorDirection.Skewed, "Skewed" }
            };
        /// <summary>
        /// A map between the name of an axis and its vector direction.
        /// </summary>
        private static Dictionary<string, IXRARIX.Core.Interfaces.VectorDirection> mAxisMap =
            new Dictionary<string, IXRARIX.Core.Interfaces.VectorDirection>
            {
                { "X-Axis", IXRARIX.Core.Interfaces.VectorDirection.PlusX },
                { "Y-Axis", IXRARIX.Core.Interfaces.VectorDirection.PlusY },
                { "Z-Axis", IXRARIX.Core.Interfaces.VectorDirection.PlusZ },
                { "Skewed", IXRARIX.Core.Interfaces.VectorDirection.Skewed },
            };
        #endregion
        #region Constructors
        /// <summary>
        /// The normal starts along global X, so NormalDirection reads "X-Axis" and AxisPoint is the
        /// visible point input. All four point inputs share the same node list.
        /// </summary>
        public MirrorPattern(IReadOnlyList<INamedPoint> nodes)
            : base()
        {
            mNormal = new IXRARIX.Core.Geometry.Vector3D(IXRARIX.Core.Geometry.Vector3D.GlobalX);
            mPoint1 = new PointSelection("Mirror Copy", "Pt. 1:", nodes);
            mPoint2 = new PointSelection("Mirror Copy", "Pt. 2:", nodes);
            mPoint3 = new PointSelection("Mirror Copy", "Pt. 3:", nodes);
            mAxisPoint = new PointSelection("Mirror Copy", "Axis Point: ", nodes);
        }
        #endregion
        #region Properties
        /// <summary>
        /// The getter folds the plus and minus directions into one name, so a normal along -X still
        /// reads "X-Axis". The setter looks the name up with the dictionary indexer, so a name
        /// outside mAxisMap throws KeyNotFoundException. The names offered by StringDropDownOptions
        /// are exactly that map's keys. Assigning the name already shown leaves mNormal untouched.
        /// </summary>
        [StringComboBox()]
        [DisplayName("Normal Direction")]
        [Category("Mirror Copy")]
        [Description("The direction of the normal vector of the plane you wish to mirror over.")]
        public string NormalDirection
        {
            get
            {
                return mDirectionNames[mNormal.Direction()];
            }
            set
            {
                if (this.NormalDirection != value)
                {
                    // Skewed gets a fixed starting vector in the XY plane, applied through MoveTo
                    // on the existing mNormal rather than by assigning a new object. A skewed
                    // mirror plane itself is built from the three points, not from this vector.
                    if (mAxisMap[value] == IXRARIX.Core.Interfaces.VectorDirection.Skewed)
                    {
                        mNormal.MoveTo(new IXRARIX.Core.Geometry.Vector3D(.5, .5, 0, true));
                    }
                    else
                    {
                        mNormal.MoveTo(new IXRARIX.Core.Geometry.Vector3D(mAxisMap[value]));
                    }
                }
            }
        }
        [Category("Mirror Copy")]
        [Description("A point that lies in the specified mirror plane.")]
        public PointSelection Point1
        {
            get
            {
                return mPoint1;
            }
        }
        [Category("Mirror Copy")]
        [Description("A point that lies in the specified mirror plane.  For skewed planes, the 3 points cannot be colinear.")]
        public PointSelection Point2
        {
            get
            {
                return mPoint2;
            }
        }
        [Category("Mirror Copy")]
        [Description("A point that lies in the specified mirror plane.  For skewed planes, the 3 points cannot be colinear.")]
        public PointSelection Point3
        {
            get
            {
                return mPoint3;
            }
        }
        [Category("Mirror Copy")]
        [Description("A point that lies on the axis of the mirror plane.")]
        public PointSelection AxisPoint
        {
            get
            {
                return mAxisPoint;
            }
        }
        #endregion
        #region Overrides
        /// <summary>
        /// Lists the four names in mAxisMap, the same set that the NormalDirection setter accepts.
        /// </summary>
        public override IReadOnlyList<string> StringDropDownOptions(string propertyName)
        {
            if (propertyName == "NormalDirection")
            {
                return mAxisMap.Keys.ToList();
            }
            return base.StringDropDownOptions(propertyName);
        }
        /// <summary>
        /// Switches the inputs with the mode: Point1 to Point3 appear only for Skewed, and
        /// AxisPoint only for an axis-aligned normal. Other properties defer to the base class.
        /// </summary>
        public override bool Visible(string propertyName, string categoryName)
        {
            if (propertyName == "Point1" || propertyName == "Point2" || propertyName == "Point3")
            {
                return this.NormalDirection == "Skewed";
            }
            if (propertyName == "AxisPoint")
            {
                return this.NormalDirection != "Skewed";
            }
            return base.Visible(propertyName, categoryName);
        }
        #endregion
        #region Public Members
        /// <summary>
        /// Returns a string explaining why pattern can not be executed.
        /// Returns null if pattern can be created.
        /// </summary>
        public string IsValid()
        {
            // In skewed mode the three points must define a plane, and a null result from
            // TryConstructPlane3D is reported as a failure. For the axis directions only mPoint1
            // is checked here.
            if (NormalDirection == "Skewed")
            {
                if (mPoint1 == null || mPoint2 == null || mPoint3 == null)
                {
                    return "Please specify skewed plane points.";
                }
                var plate = IXRARIX.Core.Geometry.Plane3D.TryConstructPlane3D(new IXRARIX.Core.Geometry.Point3D(mPoint1.X, mPoint1.Y, mPoint1.Z),
                                                                            new IXRARIX.Core.Geometry.Point3D(mPoint2.X, mPoint2.Y, mPoint2.Z),
                                                                            new IXRARIX.Core.Geometry.Point3D(mPoint3.X, mPoint3.Y, mPoint3.Z));
                if (plate == null)
                {
                    return "Please specify skewed plate points that are in a plane.";
                }
            }
            else if (mPoint1 == null)
            {
                return "Please specify a valid plane mirror point.";
            }
            return null;
        }
        [Browsable(false)]
        public IXRARIX.Core.Geometry.Plane3D Plane
        {
            get
            {
                // The skewed branch tests the same null points and the same TryConstructPlane3D
                // result as IsValid, so a null here lines up with an IsValid message.
                if (NormalDirection == "Skewed")
                {
                    if (mPoint1 == null || mPoint2 == null || mPoint3 == null)
                    {
                        return null;
                    }
                    return IXRARIX.Core.Geometry.Plane3D.TryConstructPlane3D(new IXRARIX.Core.Geometry.Point3D(mPoint1.X, mPoint1.Y, mPoint1.Z),
                                                                            new IXRARIX.Core.Geometry.Point3D(mPoint2.X, mPoint2.Y, mPoint2.Z),
                                                                            new IXRARIX.Core.Geometry.Point3D(mPoint3.X, mPoint3.Y, mPoint3.Z));
                }
                else
                {
                    if (mPoint1 == null)
                    {
                        return null;
                    }
                    // A second direction is passed along with the normal: (0,0,1), unless the
                    // normal has a nonzero Z, in which case it becomes (1,0,0). For a Z-axis
                    // normal (0,0,1) this gives (1,0,0), and for an X-axis or Y-axis normal it
                    // stays (0,0,1). So for the three axis choices the two vectors are never the
                    // same axis.
                    IXRARIX.Core.Geometry.Vector3D dir = new IXRARIX.Core.Geometry.Vector3D(0, 0, 1);
                    if (!IXRARIX.Core.Utility.DoubleUtility.IsZero(this.mNormal.Z))
                    {
                        dir = new IXRARIX.Core.Geometry.Vector3D(1, 0, 0);
                    }
                    // The plane passes through AxisPoint's point, which is the input visible in
                    // this mode.
                    return new IXRARIX.Core.Geometry.Plane3D(mNormal, dir, mAxisPoint.Point);
                }
            }
        }
        #endregion
    }
}
