/*
 * Base class for parametric cross-section shapes: it holds the outline, optional second outline
 * and optional hole as lists of arcs, and serves the section properties. Derived shapes supply
 * ValidateDimensions, SetupShapeOutline, CalculateProperties and Clone. SetupShape resets state
 * through InternalInitialize, validates, and builds the outline only when the dimensions pass.
 * Property calculation is lazy: every getter goes through Check, which computes the properties
 * under a lock on first use after a reset. CalculatePropertiesUsingShapeCalculator is a shared way
 * for derived shapes to fill the property fields from polygons, and it moves the geometry so the
 * centroid sits at the origin.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Mesher;
using IXRARIX.Core.Utility;

namespace IXRARIX.Data.Shapes.Parametric
{
    public abstract class BaseParametricShape : ISection, IAnalysisBlob, IShapeGeometry, IShapeArcs, IShapeOutline, IShapePolygons, ICrossSectionProperties
        , IParametricBase
    {
        #region ISection

        public abstract string DetailedName { get; }

        public abstract double Depth { get; set; }

        public abstract double Width { get; set; }

        public string Name => mName;

        public bool HasValidDimensions => mHasValidDimensions;

        public string SectionName => DetailedName;

        ShapeSource ISection.Source => ShapeSource.StandardParametric;

        ISection ISection.CloneIfMutable()
        {
            return Clone();
        }

        BaseParametricShape IParametricBase.CloneAsParametric()
        {
            return Clone();
        }

        /// <summary>
        /// Gives null instead of a shape when the new depth fails validation, so callers must test
        /// the result. The source shape itself must already be valid.
        /// </summary>
        public BaseParametricShape CloneWithNewDepth(double newDepth)
        {
            Debugging.AssertCondition(ValidateDimensions() == null, "shape should be valid before cloning with new depth.");
            var clone = Clone();
            clone.Depth = newDepth;
            if (clone.ValidateDimensions() != null)
                clone = null;
            return clone;
        }

        #endregion

        #region IShapeGeometry

        /// <summary>
        /// There is always a first outline; a non-null mOutline2 adds a second part.
        /// </summary>
        public int Outlines => mOutline2 == null ? 1 : 2;

        public IEnumerable<IArc2D> Outline(int partNumber)
        {
            // Check runs before the arcs are returned, so any property calculation that moves the
            // outline (as FixCentroidLocation does) has already happened.
            Debugging.CheckCondition(mHasValidDimensions);
            Check();
            Debugging.AssertRangeCondition(partNumber >= 0, partNumber <= 1, "bad part number");
            if (partNumber == 0)
                return mOutline;
            Debugging.AssertObject(mOutline2, "No 2nd part?");
            return mOutline2;
        }

        public int Holes => mHole == null ? 0 : 1;

        /// <summary>
        /// Unlike Outline, this does not assert valid dimensions first, though Check still asserts
        /// them. Any part number other than 0 gives null, and part 0 gives null when the shape has
        /// no hole.
        /// </summary>
        public IEnumerable<IArc2D> Hole(int partNumber)
        {
            Check();
            return partNumber == 0 ? mHole : null;
        }

        /// <summary>
        /// The polygons are only filled once CreatePolygons has run, which happens inside the
        /// property calculation started by Check.
        /// </summary>
        public virtual IPolygon3D OutlinePolygon(int partNumber)
        {
            Debugging.CheckCondition(mHasValidDimensions);
            Check();
            if (partNumber == 0)
                return mOutlinePolygon;
            Debugging.AssertObject(mOutline2, "No 2nd part?");
            return mOutline2Polygon;
        }

        public virtual IPolygon3D HolePolygon(int holeNumber)
        {
            Debugging.CheckCondition(mHasValidDimensions);
            Debugging.AssertObject(mHole, "No hole?");
            Debugging.AssertCondition(holeNumber == 0, "currently there is a maximum of 1 hole");
            Check();
            return mHolePolygon;
        }

        #endregion

        #region ICrossSectionProperties and IShapeGeometry parts for IShape

        public IShapeGeometry DrawingGeometry => this;

        public double Area
        {
            get
            {
                Check();
                return mArea;
            }
        }

        public double ShearArea1
        {
            get
            {
                Check();
                return mShearArea1;
            }
        }

        public double ShearArea2
        {
            get
            {
                Check();
                return mShearArea2;
            }
        }

        public double I1
        {
            get
            {
                Check();
                return mI1;
            }
        }

        public double I2
        {
            get
            {
                Check();
                return mI2;
            }
        }

        public double PrincipalAngle
        {
            get
            {
                Check();
                return mPrincipalAngle;
            }
        }

        public double Ixy
        {
            get
            {
                Check();
                return mIxy;
            }
        }

        public double Ix
        {
            get
            {
                Check();
                return mIx;
            }
        }

        public double Iy
        {
            get
            {
                Check();
                return mIy;
            }
        }

        /// <summary>
        /// Polar moment is the sum of the two axis moments, read through the getters so the lazy
        /// calculation runs first.
        /// </summary>
        public double Ip
        {
            get
            {
                Check();
                return Ix + Iy;
            }
        }

        public double CentroidX
        {
            get
            {
                Check();
                return mCentroidX;
            }
        }

        public double CentroidY
        {
            get
            {
                Check();
                return mCentroidY;
            }
        }

        public double SxPlus
        {
            get
            {
                Check();
                return mSxPlus;
            }
        }

        public double SxMinus
        {
            get
            {
                Check();
                return mSxMinus;
            }
        }

        public double SyPlus
        {
            get
            {
                Check();
                return mSyPlus;
            }
        }

        public double SyMinus
        {
            get
            {
                Check();
                return mSyMinus;
            }
        }

        public double S1Plus
        {
            get
            {
                Check();
                return mS1Plus;
            }
        }

        public double S1Minus
        {
            get
            {
                Check();
                return mS1Minus;
            }
        }

        public double S2Plus
        {
            get
            {
                Check();
                return mS2Plus;
            }
        }

        public double S2Minus
        {
            get
            {
                Check();
                return mS2Minus;
            }
        }

        /// <summary>
        /// Radius of gyration, sqrt(I / A); the same pattern is used for Ry, R1 and R2.
        /// </summary>
        public double Rx
        {
            get
            {
                Check();
                return Math.Sqrt(Ix / Area);
            }
        }

        public double Ry
        {
            get
            {
                Check();
                return Math.Sqrt(Iy / Area);
            }
        }

        public double R1
        {
            get
            {
                Check();
                return Math.Sqrt(I1 / Area);
            }
        }

        public double R2
        {
            get
            {
                Check();
                return Math.Sqrt(I2 / Area);
            }
        }

        /// <summary>
        /// A J set with SetUserJ always takes precedence over the calculated one, which may be
        /// null.
        /// </summary>
        public double? J
        {
            get
            {
                Check();
                return mUserJ ?? mCalculatedJ;
            }
        }

        public double? Cw
        {
            get
            {
                Check();
                return mCw;
            }
        }

        public double? ShearCenterX
        {
            get
            {
                Check();
                return mShearCenterX;
            }
        }

        public double? ShearCenterY
        {
            get
            {
                Check();
                return mShearCenterY;
            }
        }

        /// <summary>
        /// This has no Check call of its own, but reading ShearCenterX runs it. The shear-center
        /// point is rotated by minus the principal angle about the global Z axis; null is returned
        /// when either coordinate is unknown.
        /// </summary>
        public IPoint3D PrincipalShearCenter
        {
            get
            {
                if (ShearCenterX.HasValue && ShearCenterY.HasValue)
                {
                    var centers = new Point3D(ShearCenterX.Value, ShearCenterY.Value);
                    centers.RotateAbout(null, -PrincipalAngle, Vector3D.GlobalZ);
                    return centers;
                }
                return null;
            }
        }

        /// <summary>
        /// ro = sqrt(x0² + y0² + (Ix + Iy) / A). Example: x0 = 0, y0 = 2 and (Ix + Iy) / A = 12
        /// give ro = sqrt(16) = 4.
        /// </summary>
        public double? Ro
        {
            get
            {
                Check();
                if (ShearCenterX.HasValue && ShearCenterY.HasValue)
                    return Math.Sqrt(ShearCenterX.Value * ShearCenterX.Value
                        + ShearCenterY.Value * ShearCenterY.Value
                        + (Ix + Iy) / Area);
                return null;
            }
        }

        /// <summary>
        /// H = 1 − (x0² + y0²) / ro². With the Ro example (x0 = 0, y0 = 2, ro = 4) this gives 1 −
        /// 4/16 = 0.75. Null when the shear center is unknown.
        /// </summary>
        public double? H
        {
            get
            {
                Check();
                double? result = null;
                if (ShearCenterX.HasValue && ShearCenterY.HasValue && Ro.HasValue)
                {
                    double xSquared = ShearCenterX.Value * ShearCenterX.Value;
                    double ySquared = ShearCenterY.Value * ShearCenterY.Value;
                    double roSquared = Ro.Value * Ro.Value;
                    result = 1.0 - (xSquared + ySquared) / roSquared;
                }
                return result;
            }
        }

        public double Zx
        {
            get
            {
                Check();
                return mZx;
            }
        }

        public double Zy
        {
            get
            {
                Check();
                return mZy;
            }
        }

        #endregion

        #region API of base class

        /// <summary>
        /// User J starts unset, so J falls back to the calculated value.
        /// </summary>
        protected BaseParametricShape(string name)
        {
            Debugging.AssertString(name, "name must be defined");
            mName = name;
            mUserJ = null;
        }

        /// <summary>
        /// Copies only the name and the user J; the derived copy constructor has to rebuild the
        /// geometry and dimensions.
        /// </summary>
        protected BaseParametricShape(BaseParametricShape shape)
        {
            mName = shape.mName;
            mUserJ = shape.mUserJ;
        }

        /// <summary>
        /// Turns a IXRARIXException thrown by a constructor into a failed Return that carries the
        /// message. Any other exception still propagates.
        /// </summary>
        protected static Return<T> TryConstruct<T>(Func<T> ctor) where T : BaseParametricShape
        {
            try
            {
                // The Return<T> conversions turn the shape into a success and, in the catch, the
                // message into a failure.
                return (Return<T>)ctor();
            }
            catch (IXRARIXException ex)
            {
                return (Return<T>) ex.Message;
            }
        }

        /// <summary>
        /// Clears all geometry and marks the properties stale, so the next Check recalculates them.
        /// mHasValidDimensions is reset here and set again only by SetupShape after validation
        /// passes.
        /// </summary>
        protected virtual void InternalInitialize()
        {
            // by default assume these do not exist
            // so this does not have to be implemented in every shape
            mOutline = new List<Arc2D>();
            mOutline2 = null;
            mHole = null;
            mHasValidDimensions = false;
            mOutlinePolygon = null;
            mOutline2Polygon = null;
            mHolePolygon = null;

            mNeedsToCalcProperties = true;
        }

        /// <summary>
        /// ValidateDimensions returns null when valid and an error message otherwise. With
        /// requireValid false, an invalid shape is kept, but it has no outline and any property
        /// access fails its assertion. With requireValid true, the failure is thrown with the name
        /// prefixed, which TryConstruct turns back into a failed Return.
        /// </summary>
        protected void SetupShape(bool requireValid = false)
        {
            InternalInitialize();
            string error = ValidateDimensions();
            if (error == null)
            {
                mHasValidDimensions = true;
                SetupShapeOutline();
            }
            else if (requireValid)
                throw new IXRARIXException($"{Name}: {error}");
        }

        /// <summary>
        /// The lock serialises the one-time calculation across threads. The flag is cleared before
        /// CalculateProperties runs, so property getters used inside the calculation re-enter Check
        /// (C# locks are re-entrant) without starting it again.
        /// </summary>
        private void Check()
        {
            lock (mLock)
            {
                Debugging.AssertCondition(mHasValidDimensions, "must have valid dimensions before getting properties");
                if (mNeedsToCalcProperties)
                {
                    mNeedsToCalcProperties = false;
                    CalculateProperties();
                }
            }
        }

        /// <summary>
        /// There is no warning when the user supplied J. Otherwise a dimension error is reported
        /// before any shape-specific J warning.
        /// </summary>
        public string JCalculationWarning()
        {
            if (UserSetJ)
                return null;
            var dimensionError = ValidateDimensions();
            if (dimensionError != null)
                return dimensionError;
            return JWarning();
        }

        /// <summary>
        /// Derived shapes override this when their calculated J is approximate.
        /// </summary>
        protected virtual string JWarning()
        {
            return null;
        }

        /// <summary>
        /// Returns an error message for zero or negative values and null on success; a rejected
        /// value leaves the previous J in place.
        /// </summary>
        public string SetUserJ(double value)
        {
            if (value <= 0)
                return "J must be greater than 0.";
            mUserJ = value;
            return null;
        }

        private bool UserSetJ => mUserJ.HasValue;

        protected void SetCalculatedJ(double? value)
        {
            mCalculatedJ = value;
        }

        /// <summary>
        /// Works with angle = 2θ = atan2(−2Ixy, Ix − Iy). Since cos 2θ and sin 2θ are (Ix − Iy)/R
        /// and −2Ixy/R, with R = sqrt((Ix − Iy)² + 4Ixy²), I1 works out to (Ix + Iy)/2 + R/2, so I1
        /// ≥ I2 holds. Example: Ix = Iy = 5, Ixy = 3 gives angle −π/2, I1 = 8, I2 = 2 and a
        /// principal angle of −π/4.
        /// </summary>
        protected void CalculatePrincipal()
        {
            Debugging.AssertCondition(mIx > 0, "can't calculate principal properties if we don't have geometric properties (Ix)");
            Debugging.AssertCondition(mIy > 0, "can't calculate principal properties if we don't have geometric properties (Iy)");
            double a = (-2 * mIxy);
            double b = mIx - mIy;
            double angle = 0;
            // When Ix equals Iy and Ixy is zero, every axis is principal; the angle stays 0
            // instead of calling atan2(0, 0).
            if (DoubleUtility.NotZero(b) || DoubleUtility.NotZero(a))
                angle = Math.Atan2(a, b);
            mI1 = (mIx + mIy) * 0.5 + (mIx - mIy) * 0.5 * Math.Cos(angle) - mIxy * Math.Sin(angle);
            // I2 comes from the invariant I1 + I2 = Ix + Iy rather than a second trigonometric
            // formula.
            mI2 = mIx + mIy - mI1;
            mPrincipalAngle = 0.5 * angle;
            Debugging.AssertCondition(mI1 >= mI2, "major should have been greater than minor");
        }

        protected static void AddStraightEdge(double x1, double y1, double x2, double y2, List<Arc2D> outline, bool allowZeroLength = false)
        {
            var p0 = new Point3D(x1, y1);
            var p1 = new Point3D(x2, y2);
            AddStraightEdge(p0, p1, outline, allowZeroLength);
        }

        /// <summary>
        /// Segments whose ends are within 0.0001 are dropped. That is expected only when
        /// allowZeroLength is set; otherwise it trips the assertion.
        /// </summary>
        protected static void AddStraightEdge(IPoint3D p0, IPoint3D p1, List<Arc2D> outline, bool allowZeroLength = false)
        {
            if (!p0.IsClose(p1, 0.0001))
            {
                var line = new Arc2D(p0, p1);
                outline.Add(line);
            }
            else
            {
                Debugging.AssertCondition(allowZeroLength, "zero length segment that wasn't expected");
            }
        }

        /// <summary>
        /// A solid rectangle is traced bottom-left, bottom-right, top-right, top-left, which is
        /// counterclockwise. For a hole the two swapped corners reverse it to clockwise:
        /// bottom-left, top-left, top-right, bottom-right. The local names br and tl do not match
        /// their positions in the hole case.
        /// </summary>
        protected static void AddRectangle(double xLeft, double xRight, double yBottom, double yTop, bool isHole, List<Arc2D> outline)
        {
            var bl = new Point3D(xLeft, yBottom);
            Point3D br = null;
            var tr = new Point3D(xRight, yTop);
            Point3D tl = null;
            if (isHole)
            {
                tl = new Point3D(xRight, yBottom);
                br = new Point3D(xLeft, yTop);
            }
            else
            {
                br = new Point3D(xRight, yBottom);
                tl = new Point3D(xLeft, yTop);
            }
            var l1 = new Arc2D(bl, br);
            var l2 = new Arc2D(br, tr);
            var l3 = new Arc2D(tr, tl);
            var l4 = new Arc2D(tl, bl);
            outline.Add(l1);
            outline.Add(l2);
            outline.Add(l3);
            outline.Add(l4);
        }

        /// <summary>
        /// Unlike AddStraightEdge, a zero-length arc is skipped only when allowed; otherwise it is
        /// added without any assertion.
        /// </summary>
        protected static void AddCurvedEdge(IPoint3D p0, IPoint3D p1, IPoint3D center, Sweep sweep, List<Arc2D> outline, bool allowZeroLength = false)
        {
            if (allowZeroLength && p0.IsClose(p1, 0.0001))
                return;

            var arc = new Arc2D(p0, p1, center, sweep);
            outline.Add(arc);
        }

        /// <summary>
        /// The first mesh area is the main outline with its hole, and the optional second outline
        /// forms a separate area. The calculator uses the material of the first area for all of
        /// them. This path gives no torsion, warping or shear-center values, so those are cleared.
        /// </summary>
        protected void CalculatePropertiesUsingShapeCalculator()
        {
            CreatePolygons();
            var areas = new List<IMeshArea>();
            var area = new MeshArea(mOutlinePolygon);
            if (mHolePolygon != null)
                area.AddTrustWorthyHole(mHolePolygon);
            areas.Add(area);
            if (mOutline2Polygon != null)
                areas.Add(new MeshArea(mOutline2Polygon));
            var sp = IXRARIX.Core.ShapeCalculator.SimpleCalculator.Calculate(areas, areas[0].Material);
            mArea = sp.Area;
            mI1 = sp.I1;
            mI2 = sp.I2;
            mPrincipalAngle = sp.PrincipalAngle;
            mIxy = sp.Ixy;
            mIx = sp.Ix;
            mIy = sp.Iy;
            mZx = sp.Zx.Value;
            mZy = sp.Zy.Value;
            mS1Plus = sp.S1Plus;
            mS1Minus = sp.S1Minus;
            mS2Plus = sp.S2Plus;
            mS2Minus = sp.S2Minus;
            mSxPlus = sp.SxPlus;
            mSxMinus = sp.SxMinus;
            mSyPlus = sp.SyPlus;
            mSyMinus = sp.SyMinus;
            SetCalculatedJ(null);
            mCw = null;
            mShearCenterX = null;
            mShearCenterY = null;

            // The geometry is moved before the centroid offsets below are worked out.
            FixCentroidLocation(sp.CentroidX, sp.CentroidY);
            // The stored centroid is the calculator's centroid minus the smallest boundary corner
            // coordinate across all areas, that is, its distance from the leftmost or bottommost
            // corner. Example: corners spanning x from 0 to 10 with a centroid at 5 give
            // mCentroidX = 5.
            double xmin = areas.SelectMany(o => o.Boundary.CornerPoints).Min(p => p.X);
            mCentroidX = sp.CentroidX - xmin;
            double ymin = areas.SelectMany(o => o.Boundary.CornerPoints).Min(p => p.Y);
            mCentroidY = sp.CentroidY - ymin;
        }

        /// <summary>
        /// Each polygon is rebuilt from its arc list, and a missing list gives a null polygon. This
        /// must run before FixCentroidLocation, which moves the polygons.
        /// </summary>
        protected void CreatePolygons()
        {
            CreatePolygon(mOutline, ref mOutlinePolygon);
            CreatePolygon(mOutline2, ref mOutline2Polygon);
            CreatePolygon(mHole, ref mHolePolygon);
        }

        private void CreatePolygon(IEnumerable<Arc2D> outline, ref Polygon3D polygon)
        {
            polygon = null;
            if (outline != null)
                polygon = new Polygon3D(outline,
                    ignoreZeroLengthSegments: true);
        }

        /// <summary>
        /// Moves every arc and its polygon by minus the centroid, so the centroid ends up at the
        /// origin. Example: a centroid at (5, 3) moves everything by (−5, −3). Nothing moves when
        /// both coordinates are zero.
        /// </summary>
        private void FixCentroidLocation(double xcg, double ycg)
        {
            if (DoubleUtility.NotZero(xcg) || DoubleUtility.NotZero(ycg))
            {
                double xshift = -xcg, yshift = -ycg;
                foreach (var arc in mOutline)
                    arc.MoveBy(xshift, yshift);
                mOutlinePolygon.MoveBy(xshift, yshift, 0);
                if (mOutline2 != null)
                {
                    foreach (var arc in mOutline2)
                        arc.MoveBy(xshift, yshift);
                    mOutline2Polygon.MoveBy(xshift, yshift, 0);
                }
                if (mHole != null)
                {
                    foreach (var arc in mHole)
                        arc.MoveBy(xshift, yshift);
                    mHolePolygon.MoveBy(xshift, yshift, 0);
                }
            }
        }

        #endregion
        #region data

        /// <summary>
        /// Arcs of the main outline; InternalInitialize leaves it as an empty list, never null.
        /// </summary>
        protected List<Arc2D> mOutline;

        /// <summary>
        /// Null when the shape has no second part or no hole; Outlines and Holes count on that.
        /// </summary>
        protected List<Arc2D> mOutline2;
        protected List<Arc2D> mHole;

        private double[] mExtremeFiber = new double[4];
        protected const double minDimension = 0.004;
        /// <summary>
        /// A value set by the user overrides mCalculatedJ in J; it is saved and compared, while the
        /// calculated one is not.
        /// </summary>
        double? mUserJ;
        double? mCalculatedJ;
        #region values from calculateproperties
        protected double mArea, mShearArea1, mShearArea2, mI1, mI2, mPrincipalAngle, mIxy, mIx, mIy,
            mCentroidX, mCentroidY, mSxPlus, mSxMinus, mSyPlus, mSyMinus, mS1Plus, mS1Minus, mS2Plus, mS2Minus;
        protected double? mCw;
        protected double? mShearCenterX, mShearCenterY;
        protected double mZx, mZy;
        #endregion

        private string mName;
        bool mHasValidDimensions;

        private Polygon3D mOutlinePolygon;
        private Polygon3D mOutline2Polygon;
        private Polygon3D mHolePolygon;

        /// <summary>
        /// Starts true, and InternalInitialize sets it again, so the first Check after any reset
        /// recalculates.
        /// </summary>
        private bool mNeedsToCalcProperties = true;

        /// <summary>
        /// Guards the lazy calculation in Check.
        /// </summary>
        private object mLock = new object();
        #endregion

        #region required API
        public abstract string ValidateDimensions();
        protected abstract void SetupShapeOutline();
        protected abstract void CalculateProperties();
        public abstract BaseParametricShape Clone();
        #endregion

        #region reading & writing
        /// <summary>
        /// The same version marker is written before and after the fields. Read checks the first
        /// with CheckVersion and the second with DoubleCheckVersion to catch a stream that is out
        /// of step.
        /// </summary>
        public virtual void Write(System.IO.BinaryWriter stream)
        {
            stream.Write(20160930);
            stream.Write(Name);
            stream.Write(UserSetJ);
            if (UserSetJ)
                stream.Write(mUserJ.Value);
            stream.Write(20160930);
        }
        /// <summary>
        /// Streams with an older version carry an extra string, which is read and thrown away, and
        /// no user J. Reading ends with InternalInitialize, so the outline is empty and the shape
        /// is not valid until derived code sets it up again.
        /// </summary>
        public virtual void Read(System.IO.BinaryReader stream)
        {
            int version = ReadFile.CheckVersion(stream, "BaseParametricShape", 20160930);
            mName = stream.ReadString();
            if (version < 20160930)
            {
                stream.ReadString();
            }
            mUserJ = null;
            if (version >= 20160930)
            {
                if (stream.ReadBoolean())
                    mUserJ = stream.ReadDouble();
            }
            ReadFile.DoubleCheckVersion(stream, version);
            InternalInitialize();
        }
        #endregion
        /// <summary>
        /// Two shapes count as the same when both the name and the user J compare equal. Derived
        /// shapes may widen the comparison.
        /// </summary>
        public virtual bool IsSameShape(BaseParametricShape shape)
        {
            if (shape != null)
            {
                if (this.Name == shape.Name)
                {
                    if (DoubleUtility.Equals(mUserJ, shape.mUserJ))
                        return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Any section that is not a BaseParametricShape becomes null through the cast and
        /// therefore compares as different.
        /// </summary>
        public bool IsSameShape(ISection shape)
        {
            return IsSameShape(shape as BaseParametricShape);
        }
    }
}
