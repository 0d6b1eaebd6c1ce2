/*
 * Models a pressure load spread over a plan area. The area is one of three things: a shape built
 * from a center point and dimensions (rectangle, circle, ring or rectangular tube), the outside
 * boundary of one Area element, or the first region returned by an injected geometry delegate. Two
 * lazily built caches drive the class. FullArea is the whole outline with any hole and yields the
 * area centroid and the three inertia values, while Geometry is the delegate's list of mesh areas,
 * each paired with an SCalculator. LoadFunction adds a uniform or linear pressure to a term from
 * Mx and My about that centroid, and the magnitude, resultant and IAreaLoad members all evaluate
 * it. Shape setters clear both caches, and Write and Read share one field order framed by a
 * version marker.
 */
using IXRARIX.ConcreteBending.Data.Structure;
using IXRARIX.Core;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Mesher;
using IXRARIX.Core.ShapeCalculator;
using IXRARIX.Core.Utility;
using IXRARIX.Data;
using IXRARIX.FEA.LoadGeneration;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace IXRARIX.ConcreteBending.Data.Loads
{
    /// <summary>
    /// The IAreaLoad members at the end forward to the private hit test, magnitude and resultant
    /// methods, negating values when the element's outside boundary is clockwise.
    /// </summary>
    public class AreaLoad : Load<Area>,IAreaLoad
    {
        public enum AreaLoadType { AreaSpecificLoad, Rectangle, Circle, Tube, Ring,AllBoundariesLoad }
        public enum PressureType { Uniform, LinearX, LinearY }

        /// <summary>
        /// Static hook shared by every instance; CreateVisual invokes it with the load, and nothing
        /// happens while it is unassigned.
        /// </summary>
        public static Action<AreaLoad> GraphicsFactory; // Allow me to create the graphics visuals outside of the class but before wpf as that will cause errors
        /// <summary>
        /// Display text per shape type, held per instance; every enum value has an entry.
        /// </summary>
        public Dictionary<AreaLoadType, string> AreaLoadTypeName = new Dictionary<AreaLoadType, string>()
        {
            {AreaLoadType.AreaSpecificLoad, "Single Boundary" },
            {AreaLoadType.Rectangle, "Rectanular" },
            {AreaLoadType.Circle, "Circular"},
            {AreaLoadType.Tube, "Rectangular Tube" },
            {AreaLoadType.Ring, "Ring" },
            {AreaLoadType.AllBoundariesLoad,"All Boundaries" },
        };

        private AreaLoadType mType;
        private IPoint3D mCenterPoint;
        private double mWidth;
        private double mHeight;
        private double mRadius;
        private double mThickness;
        /// <summary>
        /// Plate loads generated elsewhere are appended and cleared only through the PrivateProject
        /// methods and exposed through GeneratePlateLoads.
        /// </summary>
        private readonly List<GeneratedPlateLoad> mPlateLoads = new List<GeneratedPlateLoad>();

        private PressureType mPressureType;
        private double mStartPressure;
        private double mEndPressure;

        private double mMx;
        private double mMy;

        /// <summary>
        /// Supplies the mesh areas behind Geometry, and for AllBoundariesLoad also the full area;
        /// it receives this load so it can read the type and dimensions.
        /// </summary>
        private Func<AreaLoad, IEnumerable<IMeshArea>> GeometryCalculator;
        /// <summary>
        /// Null means not yet built; shape setters, Scale, Copy and Read reset it so the next
        /// Geometry read calls the delegate again.
        /// </summary>
        private IEnumerable<IMeshArea> mGeometry;
        /// <summary>
        /// Null means not yet built; FullArea rebuilds it from the type and dimensions and
        /// recomputes the centroid and inertias.
        /// </summary>
        private IMeshArea mFullGeometry;
        private Point3D mFullAreaCentroid;

        /// <summary>
        /// One calculator per entry of mGeometry, built in the same order, or null when the
        /// delegate returned nothing; CalculateResultant depends on it.
        /// </summary>
        private List<SCalculator> mCalculator;

        /// <summary>
        /// Cached results of CalculateInertiaX, Y and XY about the full-area centroid, read by
        /// LoadFunction instead of being recomputed per point.
        /// </summary>
        private double mIx, mIy, mIxy;

        /// <summary>
        /// Only filled when reading files older than the current marker, and used once in Read to
        /// re-express a linear pressure.
        /// </summary>
        private double mLegacyLoadStart;
        private double mLegacyLoadEnd;


        #region Constructors
        /// <summary>
        /// Parameterless form starts as a 24 by 24 rectangle with no center point and no geometry
        /// delegate, so a center must be set before FullArea can be built.
        /// </summary>
        public AreaLoad()
        {
            mType = AreaLoadType.Rectangle;
            mWidth = 24; mHeight = 24;
            mThickness = 6;
            mRadius = 24;

            mStartPressure = -0.0003472222;
            mEndPressure = -0.0003472222;
            mPressureType = PressureType.Uniform;

            GeometryCalculator = null;
            mGeometry = null;
            mFullGeometry = null;
        }
        /// <summary>
        /// Builds an AllBoundariesLoad. The delegate is called at once, so it must accept a load
        /// whose other fields are still defaults.
        /// </summary>
        public AreaLoad(double w, double mx, double my, Func<AreaLoad, IEnumerable<IMeshArea>> geometryGenerator)
        {
            mType = AreaLoadType.AllBoundariesLoad;
            mStartPressure = w;
            mEndPressure = w;
            mPressureType = PressureType.Uniform;
            mMx = mx;
            mMy = my;
            GeometryCalculator = geometryGenerator;
            mGeometry = null;
            mFullGeometry = null;

            // The first returned region becomes the full area. Its boundary centroid is stored
            // before the inertias because CalculateInertia places its origin at FullAreaCentroid;
            // the center point then moves to that centroid.
            var fullArea = GeometryCalculator(this);
            Debugging.AssertCondition(fullArea != null, "no flat area");
            if (fullArea != null && fullArea.Any())
            {
                mFullGeometry = fullArea.ElementAt(0);
                mFullAreaCentroid = new Point3D(mFullGeometry.Boundary.Centroid);
                mIx = CalculateInertiaX();
                mIy = CalculateInertiaY();
                mIxy = CalculateInertiaXY();

                mCenterPoint = mFullAreaCentroid;
            }
        }

        /// <summary>
        /// Ties the load to one Area element; the center is taken from the element's centroid, and
        /// FullArea later uses the element's outside boundary.
        /// </summary>
        public AreaLoad(Area area, Func<AreaLoad, IEnumerable<IMeshArea>> geometryGenerator) : base(area)
        {
            // Registers for change notifications from the element.
            Subscribe(area);// listen to the area for any changes

            mType = AreaLoadType.AreaSpecificLoad;
            mWidth = 24; mHeight = 24;
            mThickness = 6;
            mRadius = 24;

            mStartPressure = -0.0003472222;
            mEndPressure = -0.0003472222;

            mCenterPoint = area.Centroid;

            mPressureType = PressureType.Uniform;

            GeometryCalculator = geometryGenerator;
            mGeometry = null;
            mFullGeometry = null;
        }

        /// <summary>
        /// Circle form: only radius and center are set, and width, height and thickness stay at
        /// their numeric defaults.
        /// </summary>
        public AreaLoad(IPoint3D center, double radius, Func<AreaLoad, IEnumerable<IMeshArea>> geometryGenerator)
        {
            mType = AreaLoadType.Circle;
            mRadius = radius;
            mCenterPoint = new Point3D(center);

            mStartPressure = -0.0003472222;
            mEndPressure = -0.0003472222;
            mPressureType = PressureType.Uniform;

            GeometryCalculator = geometryGenerator;
            mGeometry = null;
            mFullGeometry = null;
        }

        /// <summary>
        /// Ring form: the tuple carries the outer radius first and the wall thickness second, so
        /// the hole radius is Item1 minus Item2.
        /// </summary>
        public AreaLoad(IPoint3D center, Tuple<double, double> tup, Func<AreaLoad, IEnumerable<IMeshArea>> geometryGenerator)
        {
            mType = AreaLoadType.Ring;
            mRadius = tup.Item1;
            mThickness = tup.Item2;

            mCenterPoint = new Point3D(center);

            mStartPressure = -0.0003472222;
            mEndPressure = -0.0003472222;
            mPressureType = PressureType.Uniform;

            GeometryCalculator = geometryGenerator;
            mGeometry = null;
            mFullGeometry = null;
        }
        /// <summary>
        /// Rectangle form, centered on the given point with the given full width and height.
        /// </summary>
        public AreaLoad(IPoint3D center, double width, double height, Func<AreaLoad, IEnumerable<IMeshArea>> geometryGenerator)
        {
            mType = AreaLoadType.Rectangle;
            mWidth = width;
            mHeight = height;
            mCenterPoint = new Point3D(center);

            mStartPressure = -0.0003472222;
            mEndPressure = -0.0003472222;
            mPressureType = PressureType.Uniform;

            GeometryCalculator = geometryGenerator;
            mGeometry = null;
            mFullGeometry = null;
        }

        /// <summary>
        /// Rectangular tube form: the outer rectangle is width by height and the wall is thickness
        /// thick on every side.
        /// </summary>
        public AreaLoad(IPoint3D center, double width, double height, double thickness, Func<AreaLoad, IEnumerable<IMeshArea>> geometryGenerator)
        {
            mType = AreaLoadType.Tube;
            mWidth = width;
            mHeight = height;
            mThickness = thickness;

            mCenterPoint = new Point3D(center);

            mStartPressure = -0.0003472222;
            mEndPressure = -0.0003472222;
            mPressureType = PressureType.Uniform;

            GeometryCalculator = geometryGenerator;
            mGeometry = null;
            mFullGeometry = null;
        }
        public AreaLoad(AreaLoad toCopy)
            : base(toCopy)
        {
            GeometryCalculator = toCopy.GeometryCalculator;
            Copy(toCopy);
        }

        /// <summary>
        /// Copy for a different element; the cached full area is cleared so the next FullArea read
        /// uses the new element's boundary.
        /// </summary>
        public AreaLoad(AreaLoad toCopy, Area newArea)
            : base(toCopy, newArea)
        {
            GeometryCalculator = toCopy.GeometryCalculator;
            Copy(toCopy);
            mFullGeometry = null;
        }
        #endregion
        #region Cloneable Implementation
        public override Load Clone()
        {
            return new AreaLoad(this);
        }
        #endregion

        #region Public Interface

        /// <summary>
        /// Clears both caches so the next Geometry and FullArea reads call the delegate and rebuild
        /// the outline.
        /// </summary>
        public void ResetGeometry()
        {
            mGeometry = null;
            mFullGeometry = null;
        }

        public void SetCalculatorDelegate(Func<AreaLoad, IEnumerable<IMeshArea>> geometryGenerator)
        {
            GeometryCalculator = geometryGenerator;
        }

        public Func<AreaLoad, IEnumerable<IMeshArea>> CalculatorDelegate
        {
            get { return GeometryCalculator; }
        }

        /// <summary>
        /// Built on first read and cached. Each mesh area gets an SCalculator using its material's
        /// E and a factor of 1.0. If the delegate returns null, the cache stays null and the
        /// delegate runs again on the next read.
        /// </summary>
        public IEnumerable<IMeshArea> Geometry
        {
            get
            {
                if (mGeometry == null)
                {
                    mGeometry = GeometryCalculator(this);

                    if (mGeometry != null && mGeometry.Any())
                    {
                        mCalculator = new List<SCalculator>();
                        foreach (var meshArea in mGeometry)
                        {
                            mCalculator.Add(new SCalculator(meshArea, meshArea.Material.E, 1.0));
                        }
                    }
                    else
                    {
                        // An empty or null result leaves no calculators, so CalculateResultant
                        // returns 0.
                        mCalculator = null;
                    }
                    
                }

                return mGeometry;
            }
        }

        /// <summary>
        /// Builds the outline on first use from the type. The centroid block below then runs on
        /// every read, so the centroid and inertias are recomputed each time. AreaSpecificLoad and
        /// AllBoundariesLoad return straight from the switch on the first build, skipping that
        /// block; later reads with the cache set pass through it.
        /// </summary>
        public IMeshArea FullArea
        {
            get
            {
                if (mFullGeometry == null)
                {
                    #region create full area based on type
                    switch (mType)
                    {
                        #region Rectangle
                        // Example: center (10,10), width 24 and height 12 give corners (-2,4),
                        // (22,4), (22,16) and (-2,16), counter-clockwise from the lower left.
                        case AreaLoadType.Rectangle:
                            {
                                var poly = new Polygon3D(new List<IPoint3D> {
                                new Point3D(mCenterPoint.X - mWidth/2,mCenterPoint.Y - mHeight/2),
                                new Point3D(mCenterPoint.X + mWidth/2,mCenterPoint.Y - mHeight/2),
                                new Point3D(mCenterPoint.X + mWidth/2,mCenterPoint.Y + mHeight/2),
                                new Point3D(mCenterPoint.X - mWidth/2,mCenterPoint.Y + mHeight/2),
                            });

                                mFullGeometry = new MeshArea(poly);
                            }
                            break;
                        #endregion
                        #region Circle
                        case AreaLoadType.Circle:
                            {
                                var pts = new List<Point3D>();

                                var loc = 0.0;
                                // The circle is a 15-sided polygon with 24-degree steps starting
                                // on the positive X side. A radius of 24 about (0,0) puts the
                                // first vertex at (24,0).
                                var step = 2 * Math.PI / 15;
                                for (var i = 0; i < 15; i++)
                                {
                                    pts.Add(new Point3D(
                                        mCenterPoint.X + mRadius * Math.Cos(loc),
                                        mCenterPoint.Y + mRadius * Math.Sin(loc),
                                        0));

                                    loc += step;
                                }

                                mFullGeometry = new MeshArea(new Polygon3D(pts));
                            }
                            break;
                        #endregion
                        #region Ring
                        // Same 15-point outer polygon as the circle, plus a concentric 15-point
                        // hole of radius mRadius minus mThickness.
                        case AreaLoadType.Ring:
                            {
                                var pts = new List<Point3D>();

                                var loc = 0.0;
                                var step = 2 * Math.PI / 15;
                                for (var i = 0; i < 15; i++)
                                {
                                    pts.Add(new Point3D(
                                        mCenterPoint.X + mRadius * Math.Cos(loc),
                                        mCenterPoint.Y + mRadius * Math.Sin(loc),
                                        0));

                                    loc += step;
                                }

                                mFullGeometry = new MeshArea(new Polygon3D(pts));

                                // The step is reused from the outer loop, so the hole vertices sit
                                // on the same angles as the outer ones.
                                var holepts = new List<Point3D>();
                                loc = 0.0;
                                for (var i = 0; i < 15; i++)
                                {
                                    holepts.Add(new Point3D(
                                      mCenterPoint.X + (mRadius - mThickness) * Math.Cos(loc),
                                      mCenterPoint.Y + (mRadius - mThickness) * Math.Sin(loc),
                                      0));

                                    loc += step;
                                }
                                ((MeshArea)mFullGeometry).AddHole(new Polygon3D(holepts));


                            }
                            break;
                        #endregion
                        #region Tube
                        case AreaLoadType.Tube:
                            {
                                var poly = new Polygon3D(new List<IPoint3D> {
                                new Point3D(mCenterPoint.X - mWidth/2,mCenterPoint.Y - mHeight/2),
                                new Point3D(mCenterPoint.X + mWidth/2,mCenterPoint.Y - mHeight/2),
                                new Point3D(mCenterPoint.X + mWidth/2,mCenterPoint.Y + mHeight/2),
                                new Point3D(mCenterPoint.X - mWidth/2,mCenterPoint.Y + mHeight/2),});

                                mFullGeometry = new MeshArea(poly);

                                // The hole is the outer rectangle inset by the thickness. A 24 by
                                // 24 tube of thickness 6 about (0,0) has an outer edge at ±12 and
                                // a hole edge at ±6.
                                var hole = new Polygon3D(new List<IPoint3D> {
                                new Point3D(mCenterPoint.X - mWidth/2+mThickness,mCenterPoint.Y - mHeight/2+mThickness),
                                new Point3D(mCenterPoint.X + mWidth/2-mThickness,mCenterPoint.Y - mHeight/2+mThickness),
                                new Point3D(mCenterPoint.X + mWidth/2-mThickness,mCenterPoint.Y + mHeight/2-mThickness),
                                new Point3D(mCenterPoint.X - mWidth/2+mThickness,mCenterPoint.Y + mHeight/2-mThickness),});
                                ((MeshArea)mFullGeometry).AddHole(hole);
                            }
                            break;
                        #endregion
                        #region full document boundary
                        // With no element, or an element marked as a hole, there is no outline and
                        // FullArea returns null.
                        case AreaLoadType.AreaSpecificLoad:
                            if (Area == null || Area.IsHole) { return null; }
                            mFullGeometry = new MeshArea(Area.OutsideBoundary);

                          
                            // The centroid comes straight from the outside boundary, and it is set
                            // before the inertias because they use it as their origin.
                            mFullAreaCentroid = new Point3D(Area.OutsideBoundary.Centroid);
                            mIx = CalculateInertiaX();
                            mIy = CalculateInertiaY();
                            mIxy = CalculateInertiaXY();

                            return mFullGeometry;
                        #endregion
                        // Each call goes through the delegate again; the center point is moved to
                        // the region's centroid so Center follows the generated outline.
                        case AreaLoadType.AllBoundariesLoad:
                            {
                                var bounds = GeometryCalculator(this);
                                mFullGeometry = null;
                                if (bounds != null && bounds.Count() > 0)
                                {
                                    mFullGeometry = bounds.ElementAt(0);
                                    mFullAreaCentroid = new Point3D(mFullGeometry.Boundary.Centroid);
                                    mIx = CalculateInertiaX();
                                    mIy = CalculateInertiaY();
                                    mIxy = CalculateInertiaXY();

                                    mCenterPoint = mFullAreaCentroid;
                                }

                                return mFullGeometry;
                            }
                    }
                    #endregion
                }

                #region full area (AreaCentroid)
                {
                    // The area-weighted centroid of outline minus holes. The boundary is copied so
                    // that reversing it never reorders the cached geometry.
                    var calcBound = new Polygon3D(mFullGeometry.Boundary);

                    // Reversing makes the signed area positive regardless of the vertex order, so
                    // the hole subtractions below reduce it.
                    if (calcBound.Area < 0)
                        calcBound.ReverseCorners();

                    var bnd = calcBound.Centroid;
                    var x = calcBound.Area * bnd.X;
                    var y = calcBound.Area * bnd.Y;
                    var area = calcBound.Area;
                    // Example: an outer 10 by 10 square centered at (5,5) gives area 100 and x
                    // moment 500. A hole of area 20 centered at (8,5) leaves 340 over 80, so the
                    // centroid X is 4.25.
                    foreach (var hole in mFullGeometry.Holes)
                    {
                        x -= Math.Abs(hole.Area) * hole.Centroid.X;
                        y -= Math.Abs(hole.Area) * hole.Centroid.Y;
                        area -= Math.Abs(hole.Area);
                    }


                    // Holes that cover the whole outline leave no positive area; the centroid then
                    // falls back to a default point and the assertion reports it.
                    if (area > 0)
                    {
                        mFullAreaCentroid = new Point3D(x / area, y / area, 0);
                    }
                    else
                    {
                        Debugging.AssertCondition(false, "bad centroid");
                        mFullAreaCentroid = new Point3D();
                    }
                    // Recomputed after the centroid because each inertia is taken about
                    // FullAreaCentroid.
                    mIx = CalculateInertiaX();
                    mIy = CalculateInertiaY();
                    mIxy = CalculateInertiaXY();
                }
                #endregion

                return mFullGeometry;
            }
        }

        public IEnumerable<GeneratedPlateLoad> GeneratePlateLoads => mPlateLoads;

        public void PrivateProjectAddLoad(GeneratedPlateLoad load)
        {
            mPlateLoads.Add(load);
        }
        public void PrivateProjectClearLoads()
        {
            mPlateLoads.Clear();
        }

        public AreaLoadType Type => mType;

        /// <summary>
        /// Only area-specific loads expose their element here; every other type reads null, and a
        /// set on those types only raises an assertion.
        /// </summary>
        public Area Area
        {
            get { return mType == AreaLoadType.AreaSpecificLoad ? Element : null; }
            set
            {
                if (mType == AreaLoadType.AreaSpecificLoad)
                    Element = value;
                else
                    Debugging.AssertCondition(false, "Area called for non full boundary load");
            }
        }

        /// <summary>
        /// For an area-specific load the element decides, and a missing element counts as a hole.
        /// Otherwise, for each mesh area the holes are tested before the boundary, so a point
        /// inside a hole reports HOLE_HIT even though it also lies inside the boundary.
        /// </summary>
        private ETAreaHit HitTest(IPoint3D global, double? toleranceOverride)
        {
            if (mType == AreaLoadType.AreaSpecificLoad)
            {
                if (Area != null)
                {
                    return Area.HitTest(global);
                }
                else
                {
                    return ETAreaHit.HOLE_HIT;
                }
            }
            else
            {
                if (Geometry != null)
                {
                    foreach (var ma in Geometry)
                    {
                        foreach (var hole in ma.Holes)
                        {
                            if (hole.IsPointContained(global, false, toleranceOverride))
                            {
                                return ETAreaHit.HOLE_HIT;
                            }
                        }

                        if (ma.Boundary.IsPointContained(global, true, toleranceOverride))
                        {
                            return ETAreaHit.AREA_HIT;
                        }
                    }
                }
            }

            return ETAreaHit.NO_HIT;
        }

        /// <summary>
        /// Hit-tests with no tolerance override, then evaluates at the point.
        /// </summary>
        public double MagnitudeAtPoint(IPoint3D global)
        {
            var hit = HitTest(global, null);
            return MagnitudeAtPoint(global, hit);
        }

        /// <summary>
        /// Returns LoadFunction at the point for the first mesh area whose own hit test reports
        /// AREA_HIT, and 0 when no area contains it or Geometry is null.
        /// </summary>
        public double MagnitudeAtPoint(IPoint3D global, ETAreaHit hitResult)
        {
            if (Geometry != null)
            {
                foreach (MeshArea ma in Geometry)
                {
                    if (ma.HitTest(global, null) == ETAreaHit.AREA_HIT)
                    {
                        return LoadFunction(global.X, global.Y);
                    }
                }
            }

            return 0;
        }

        public PressureType PressureLoadType
        {
            get { return mPressureType; }
            set { CheckID();  mPressureType = value; }
        }

        public double StartPressure
        {
            get { return mStartPressure; }
            set {  CheckID(); mStartPressure = value; }
        }
        public double EndPressure
        { get { return mEndPressure; }
            set { CheckID(); mEndPressure = value; }
        }

        /// <summary>
        /// The lower coordinate of the linear pressure, taken over every point of the full outline,
        /// holes included. For a uniform type it is the smallest X or Y of any point. Reading it
        /// builds FullArea if needed.
        /// </summary>
        public double Start
        {
            get
            {
                if (mPressureType == PressureType.LinearX)
                    return FullArea.AllPoints.Min(pt => pt.X);

                if (mPressureType == PressureType.LinearY)
                    return FullArea.AllPoints.Min(pt => pt.Y);

                // Example: points (2,5) and (8,1) give a Start of 1 here, since each point
                // contributes the smaller of its two coordinates.
                return FullArea.AllPoints.Min(pt => Math.Min(pt.X, pt.Y));
            }
        }

        public double End
        {
            get
            {
                if (mPressureType == PressureType.LinearX)
                    return FullArea.AllPoints.Max(pt => pt.X);

                if (mPressureType == PressureType.LinearY)
                    return FullArea.AllPoints.Max(pt => pt.Y);

                return FullArea.AllPoints.Max(pt => Math.Max(pt.X, pt.Y));
            }
        }

        public double Mx
        {
            get { return mMx; }
            set { CheckID(); mMx = value; }
        }

        public double My
        {
            get { return mMy; }
            set { CheckID(); mMy = value; }
        }

        public bool IsSpecificBoundaryLoad => (Element != null && mType == AreaLoadType.AreaSpecificLoad);


        public bool IsAllBoundariesLoad => (Element != null && mType == AreaLoadType.AllBoundariesLoad);


        /// <summary>
        /// Non-positive values are ignored without error. An accepted value clears both caches so
        /// the outline is rebuilt with the new size.
        /// </summary>
        public double Radius
        {
            get { return mRadius; }
            set
            {
                CheckID();
                if (value > 0)
                {
                    mRadius = value;

                    mFullGeometry = null;
                    mGeometry = null;
                }
            }
        }

        public double Thickness
        {
            get { return mThickness; }
            set
            {
                CheckID();

                // A thickness is kept only for a ring thinner than its radius or for a tube
                // thinner than its smaller side. Any other value, or any other type, leaves the
                // field and caches unchanged.
                if (value > 0)
                {
                    if ((mType == AreaLoadType.Ring && value < mRadius) ||
                    (mType == AreaLoadType.Tube && value < Math.Min(mWidth, mHeight)))
                    {
                        {
                            mThickness = value;

                            mFullGeometry = null;
                            mGeometry = null;
                        }
                    }
                }
            }
        }

        public double Width
        {
            get { return mWidth; }
            set
            {
                CheckID();
                if (value > 0)
                {
                    mWidth = value;

                    mFullGeometry = null;
                    mGeometry = null;
                }
            }
        }

        public double Height
        {
            get { return mHeight; }
            set
            {
                CheckID();
                if (value > 0)
                {
                    mHeight = value;

                    mFullGeometry = null;
                    mGeometry = null;
                }
            }
        }

        public IPoint3D Center
        {
            get
            {
                return mCenterPoint;
            }
            set
            {
                CheckID();
                mCenterPoint = new Point3D(value);

                mFullGeometry = null;
                mGeometry = null;
            }
        }
        #endregion

        #region Load Implementation

        /// <summary>
        /// Applies value times factor plus increment to both pressures and to Mx and My. For
        /// example, factor 2 and increment 0 doubles each. Clearing mGeometry also rebuilds the
        /// calculators on the next read.
        /// </summary>
        public override void Scale(double factor, double increment)
        {
            CheckID();
            mStartPressure = mStartPressure * factor + increment;
            mEndPressure = mEndPressure * factor + increment;

            mMx = mMx * factor + increment;
            mMy = mMy * factor + increment;

            mGeometry = null;
        }

        /// <summary>
        /// Returns the first failing rule's message, or null when the load is usable. The rules run
        /// in order: some nonzero magnitude, then distinct linear coordinates, then the per-shape
        /// dimensions.
        /// </summary>
        public override string IsValid()
        {
            if ((DoubleUtility.IsZero(mStartPressure) &&
              DoubleUtility.IsZero(mEndPressure) &&
              DoubleUtility.IsZero(mMx) &&
              DoubleUtility.IsZero(mMy)
              ))
            {
                return "Invalid load magnitude";
            }
            // A linear pressure needs a span. When Start equals End, LoadFunction would have no
            // slope and would return 0.
            if (mPressureType != PressureType.Uniform)
            {
                if (DoubleUtility.NotZero(mStartPressure) || DoubleUtility.NotZero(mEndPressure))
                {
                    if (FullArea != null && DoubleUtility.Equals(Start, End))
                    {
                        return "Invalid linear start and end coordinates";
                    }
                }
            }

            switch (mType)
            {
                case AreaLoadType.Circle:
                    if (mRadius <= 0)
                        return "Invalid circle radius";
                    break;
                case AreaLoadType.Ring:
                    if (mRadius <= 0)
                        return "Invalid ring radius";
                    if (mThickness <= 0)
                        return "Invalid ring thickness";
                    if (mThickness >= mRadius)
                        return "Invalid ring thickness";
                    break;
                case AreaLoadType.Rectangle:
                    if (mWidth <= 0)
                        return "Invalid rectangle width";
                    if (mHeight <= 0)
                        return "Invalid rectangle height";
                    break;
                case AreaLoadType.Tube:
                    if (mWidth <= 0)
                        return "Invalid tube width";
                    if (mHeight <= 0)
                        return "Invalid tube height";
                    // A tube wall must be under half of each side, or the inset hole would close
                    // or invert. Width 24 allows a thickness below 12.
                    if (mThickness >= mWidth / 2.0 || (mThickness >= mHeight / 2.0))
                        return "Invalid tube thickness";
                    if (mThickness <= 0)
                        return "Invalid tube thickness";
                    break;
                // Area-specific and all-boundary loads are valid only if an outline can be built.
                default:
                    if (FullArea == null)
                        return "Invalid polygon boundary";
                    break;
            }

            return null;
        }

        public override bool HasInvalidOverlap(Load other)
        {
            return false;
        }

        /// <summary>
        /// Takes over the other load's base data, delegate and fields; the argument is expected to
        /// be an AreaLoad.
        /// </summary>
        public override void PrivateProjectAssignment(IBaseData idata)
        {
            var area = idata as AreaLoad;
            base.PrivateProjectAssignment(area);

            GeometryCalculator = area.GeometryCalculator;
            Copy(area);
        }

        /// <summary>
        /// Shared by the copy constructors and PrivateProjectAssignment. The center is rebuilt as a
        /// new point, the full-area cache is taken from the source, and Geometry is cleared so this
        /// load builds its own calculators.
        /// </summary>
        private void Copy(AreaLoad toCopy)
        {
            mType = toCopy.mType;
            mCenterPoint = new Point3D(toCopy.mCenterPoint);

            mWidth = toCopy.mWidth;
            mHeight = toCopy.mHeight;
            mRadius = toCopy.mRadius;
            mThickness = toCopy.mThickness;


            mPressureType = toCopy.mPressureType;
            mStartPressure = toCopy.mStartPressure;
            mEndPressure = toCopy.mEndPressure;

            mMx = toCopy.mMx;
            mMy = toCopy.mMy;

            mFullGeometry = toCopy.mFullGeometry;
            mGeometry = null;
        }

     

        protected override void CreateVisual()
        {
            GraphicsFactory?.Invoke(this);
        }

        /// <summary>
        /// Reading FullArea here builds the outline and sets the centroid as a side effect. The
        /// origin is returned when the boundary's area is not positive or no centroid results.
        /// </summary>
        public IPoint3D FullAreaCentroid
        {
            get
            {
                if (mFullAreaCentroid == null)
                {
                    if ((FullArea.Boundary.Area <= 0 || mFullAreaCentroid == null))
                    {
                        return new Point3D();
                    }
                }
                return mFullAreaCentroid;
            }
        }

        #region Inertia
        private double CalculateInertiaX()
        {
            return CalculateInertia((c, b) => c.Ix());
        }
        private double CalculateInertiaY()
        {
            return CalculateInertia((c, b) => c.Iy());
        }
        private double CalculateInertiaXY()
        {
            return CalculateInertia((c, b) => c.Ixy());
        }

        /// <summary>
        /// Returns 0 until a full area exists. The lambdas ignore the boolean and pass false, and
        /// each call builds a fresh calculator from the outline's material E.
        /// </summary>
        private double CalculateInertia(Func<SCalculator, bool, double> func)
        {
            if (mFullGeometry == null)
                return 0;

            var calc = new SCalculator(mFullGeometry, mFullGeometry.Material.E, 1);
            // The origin is moved to the full-area centroid so the results are about that point
            // and not the global origin.
            calc.setNewOrigin(0, FullAreaCentroid.X, FullAreaCentroid.Y);

            return func(calc, false);
        }
        #endregion


        #region IObject File Implementation
        /// <summary>
        /// Field order must match Read exactly. The same marker is written before and after the
        /// body so Read can check both ends.
        /// </summary>
        public override void Write(BinaryWriter stream)
        {
            stream.Write(20170920);

            base.Write(stream);
            stream.Write((short)mType);
            stream.Write(mCenterPoint.X);
            stream.Write(mCenterPoint.Y);
            stream.Write(mCenterPoint.Z);
            stream.Write(mWidth);
            stream.Write(mHeight);
            stream.Write(mRadius);
            stream.Write(mThickness);
            stream.Write((short)mPressureType);
            stream.Write(mStartPressure);
            stream.Write(mEndPressure);
            stream.Write(mMx);
            stream.Write(mMy);

            stream.Write(20170920);
        }

        /// <summary>
        /// The leading marker gives the file version and selects which fields are present; the
        /// trailing one is checked after the body.
        /// </summary>
        public override void Read(BinaryReader stream, IReadReference project)
        {
            var version = ReadFile.CheckVersion(stream, "AreaLoad", 20170920);

            base.Read(stream, project);

            mType = (AreaLoadType)stream.ReadInt16();

            double x = stream.ReadDouble(), y = stream.ReadDouble(), z = stream.ReadDouble();
            mCenterPoint = new Point3D(x, y, z);
            mWidth = stream.ReadDouble();
            mHeight = stream.ReadDouble();
            mRadius = stream.ReadDouble();
            mThickness = stream.ReadDouble();
            mPressureType = (PressureType)stream.ReadInt16();
            mStartPressure = stream.ReadDouble();
            mEndPressure = stream.ReadDouble();

            // Older files hold two extra coordinates between the pressures and Mx.
            if (version < 20170920)
            {
                mLegacyLoadStart = stream.ReadDouble();
                mLegacyLoadEnd = stream.ReadDouble();
            }

            mMx = stream.ReadDouble();
            mMy = stream.ReadDouble();

            ReadFile.DoubleCheckVersion(stream, version);

            // The caches are cleared before the conversion below so Start and End are measured on
            // an outline built from the values just read.
            mFullGeometry = null;
            mGeometry = null;

            // Converts a linear pressure from files older than 20160920. The old pressure line
            // through the two legacy coordinates is evaluated at the current Start and End.
            // Example: legacy span 0 to 10 with pressures 1 to 3 gives slope 0.2, so an outline
            // from 2 to 8 stores 1.4 and 2.6.
            if (version < 20160920 &&
                mPressureType != PressureType.Uniform &&
                mLegacyLoadEnd != mLegacyLoadStart)
            {
                var slope = (mEndPressure - mStartPressure) / (mLegacyLoadEnd - mLegacyLoadStart);
                if (DoubleUtility.NotZero(slope))
                {
                    if (mType == AreaLoadType.AreaSpecificLoad || mType == AreaLoadType.AllBoundariesLoad)
                    {
                        // Boundary-based loads leave the values unconverted and return when no
                        // delegate is set.
                        if (GeometryCalculator == null)
                        {
                            Debugging.CheckCondition(false);
                            return;
                        }
                    }

                    double Func(double xx)
                    {
                        return mStartPressure + slope * (xx - mLegacyLoadStart);
                    }

                    // Both ends are evaluated before either field is assigned, because Func reads
                    // mStartPressure.
                    var startValue = Func(Start);
                    var endValue = Func(End);

                    mStartPressure = startValue;
                    mEndPressure = endValue;
                }
            }
        }
        #endregion



        /// <summary>
        /// The net loaded area: each mesh area's absolute boundary area minus its holes. A 24 by 24
        /// tube with a 12 by 12 hole gives 576 - 144 = 432.
        /// </summary>
        public double LoadArea
        {
            get
            {
                if (Geometry == null)
                    return 0;
                var tArea = 0.0;
                foreach (var oArea in Geometry)
                {
                    tArea += Math.Abs(oArea.Boundary.Area);
                    foreach (var hole in oArea.Holes)
                        tArea -= Math.Abs(hole.Area);
                }
                return tArea;
            }
        }

        /// <summary>
        /// Pressure at a plan point. A uniform type uses StartPressure. A linear type interpolates
        /// along X or Y between Start and End and gives 0 when they coincide. A term from Mx and My
        /// about the full-area centroid is then added.
        /// </summary>
        private double LoadFunction(double xPt, double yPt)
        {
            var pt = new Point3D(xPt, yPt, 0.0);

            double load = 0;

            if (PressureLoadType == PressureType.Uniform)
            {
                load = StartPressure;
            }
            else
            {
                double dist = 0;

                if (PressureLoadType == PressureType.LinearX)
                    dist = pt.X;
                else if (PressureLoadType == PressureType.LinearY)
                    dist = pt.Y;

                if (DoubleUtility.Equals(End, Start))
                {
                    load = 0;
                }
                else
                {
                    // Example: pressures 1 to 3 over Start 0 and End 10 give 1 + 0.2 × (5 - 0) = 2
                    // at coordinate 5.
                    load = mStartPressure + (mEndPressure - mStartPressure) / (End - Start) * (dist - Start);
                }

            }

            // With no Mx or My the full area is not needed, so the result does not depend on an
            // outline existing.
            if (DoubleUtility.IsZero(mMx) && DoubleUtility.IsZero(mMy))
            {
                return load;
            }

            // When Mx or My is set but no outline exists, the whole result is 0, including the
            // pressure part.
            if (FullArea == null)
            {
                return 0; // No polygon was selected
            }

            #region Moment component of load
            var ix = mIx; // moment of inertia about x
            var iy = mIy; // moment of inertia about y
            var ixy = mIxy;
            var idel = ix * iy - ixy * ixy;

            // A zero inertia or determinant would divide by zero; the pressure part alone is
            // returned.
            if (DoubleUtility.IsZero(ix) || DoubleUtility.IsZero(iy) || DoubleUtility.IsZero(idel))
                return load;

            var pnt = FullAreaCentroid;
            var yVal = pt.Y - pnt.Y; // Distance from y centroid
            var xVal = pt.X - pnt.X; // Distance from x centroid
            // Example: ix 100, iy 200, ixy 0 give idel 20000, and Mx 10, My 0 at 2 above the
            // centroid add 10 × 200 × 2 / 20000 = 0.2.
            var mmLoad = 1 / idel * (((mMx * iy + mMy * ixy) * yVal) - ((mMy * ix + mMx * ixy) * xVal));

            load = load + mmLoad;
            #endregion

            return load;
        }

        /// <summary>
        /// Reading Geometry first builds the calculators, so the null check on mCalculator comes
        /// after it. The result sums LoadFunction over every mesh area.
        /// </summary>
        public double CalculateResultant()
        {
            if (Geometry == null || mCalculator == null)
                return 0;

            // Each origin is reset to (0,0) so the calculators pass global coordinates, which
            // LoadFunction expects for the linear span and the centroid offsets.
            foreach (var calc in mCalculator)
                calc.setNewOrigin(0, 0, 0);


            return mCalculator.Sum(c => c.CustomFunction((x,y) => LoadFunction(x,y), false));
        }

        bool IAreaLoad.LoadPlates => true;

        bool IAreaLoad.IsTwoWaySpan => false;

        IVector3D IAreaLoad.OneWaySpanDirection => ImmutableVector.GlobalX;

        AreaLoadDirection IAreaLoad.Direction => AreaLoadDirection.PERPENDICULAR_TO_PLANE;

        string IAreaLoad.AreaName => Area?.Name ?? mType.ToString();

        string IAreaLoad.LoadCaseName => Parent.Name;

        /// <summary>
        /// Area-specific loads report the element's outside boundary directly; every other type
        /// reports the full area's boundary, which reading builds if needed.
        /// </summary>
        IPolygon3D IAreaLoad.Boundary
        {
            get
            {
                if (mType == AreaLoadType.AreaSpecificLoad)
                {
                    if (Area != null)
                    {
                        return Area.OutsideBoundary;
                    }
                }

                return FullArea.Boundary;
            }
        }

        ETAreaHit IAreaLoad.HitTest(IPoint3D global, double? tolerance)
        {
            return HitTest(global, tolerance);
        }

        double IAreaLoad.MagnitudeAtPoint(IPoint3D global, ILoadCriteria criteria)
        {
            return ReverseForGenerator(MagnitudeAtPoint(global));
        }

        double IAreaLoad.MagnitudeAtPoint(IPoint3D global, ETAreaHit hitResult, ILoadCriteria criteria)
        {
            return ReverseForGenerator(MagnitudeAtPoint(global, hitResult));
        }

        double IAreaLoad.CalculateResultant(ILoadCriteria criteria)
        {
            return ReverseForGenerator(CalculateResultant());
        }

        /// <summary>
        /// Only an area-specific load with a clockwise outside boundary is negated, because Area is
        /// null for every other type.
        /// </summary>
        private double ReverseForGenerator(double value)
        {
            return  (HasClockwiseBoundary) ? -1 * value : value;
        }

        private bool HasClockwiseBoundary => Area?.OutsideBoundary?.HasClockwiseOrdering == true;
        #endregion
    }
}
