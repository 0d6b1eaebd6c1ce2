using System;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Linq;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Shapes.Database.Builders;
using IXRARIX.Data.Shapes.Parametric;

namespace IXRARIX.Data.Shapes.Database
{
    /// <summary>
    /// AnalysisBlob shape from the shape database
    /// </summary>
    [ShapeImage("BlobShape.png", "BlobShape.png")]
    [DisplayName("Analysis Blob")]
    public class DB_AnalysisBlob : DB_Base
    {
        private readonly ImmutableList<ImmutableList<Arc2D>> mOutlines;
        private readonly ImmutableList<ImmutableList<Arc2D>> mHoles;
        private readonly Lazy<ImmutableList<Polygon3D>> mPolygonOutlines;
        private readonly Lazy<ImmutableList<Polygon3D>> mPolygonHoles;

        /// <summary>
        /// Built on first use and shared afterwards, because building one is costly.
        /// </summary>
        private static readonly Lazy<DB_AnalysisBlob> mDefault = new Lazy<DB_AnalysisBlob>(() => new DB_AnalysisBlobBuilder().ToAnalysisBlob().Item);
        /// <summary>
        /// Default AnalysisBlob. Calls to ctor are costly. Stored as static member to provide a single instance.
        /// </summary>
        public static DB_AnalysisBlob Default { get { return mDefault.Value; } }

        /// <summary>
        /// Create a non-parameterized shape builder
        /// </summary>
        /// <returns></returns>
        public DB_AnalysisBlob(string name, bool isCustom, string database, string dbCategory, string defaultMaterial, double area, double i1, double i2, double j,
            double s1plus, double s1minus, double s2plus, double s2minus, double shearArea1, double shearArea2, double principalAngle,
            System.Collections.Generic.IEnumerable<System.Collections.Generic.IEnumerable<Arc2D>> outlines, System.Collections.Generic.IEnumerable<System.Collections.Generic.IEnumerable<Arc2D>> holes)
            : base(name, isCustom, database, dbCategory, defaultMaterial, area, i1, i2, j, principalAngle, null, s1plus, s1minus, s2plus, s2minus, shearArea1, shearArea2)
        {
            mOutlines = ImmutableList<ImmutableList<Arc2D>>.Empty;
            mHoles = ImmutableList<ImmutableList<Arc2D>>.Empty;
            foreach (var outline in outlines ?? Enumerable.Empty<System.Collections.Generic.IEnumerable<Arc2D>>())
                mOutlines = AddOutline(outline);
            foreach (var hole in holes ?? Enumerable.Empty<System.Collections.Generic.IEnumerable<Arc2D>>())
                mHoles = AddHole(hole);
            mPolygonOutlines = Lazy(MakeOutlinePolygons);
            mPolygonHoles = Lazy(MakeHolesPolygons);

            string error = IsValid();
            if (error != null)
                throw new IXRARIXException(error);
        }

        public override DB_BaseBuilder ToBuilder()
        {
            return new DB_AnalysisBlobBuilder(this);
        }

        /// <summary>
        /// Is this shape valid, otherwise the returned error message. 
        /// </summary>
        /// <returns>Null if valid, or an error message otherwise</returns>
        public override string IsValid()
        {
            // Checks run in order and the first failure is returned. Zero fails as well, and the
            // base checks run only once all four pass.
            if (S1Plus <= 0)
                return "S1Plus must be positive";
            if (S1Minus <= 0)
                return "S1Minus must be positive";
            if (S2Plus <= 0)
                return "S2Plus must be positive";
            if (S2Minus <= 0)
                return "S2Minus must be positive";
            return base.IsValid();
        }

        #region IAnalysisBlob

        /// <summary>
        /// Gets the number of outlines. More than one may be provided if there are holes.
        /// </summary>
        public override int Outlines { get { return mOutlines.Count; } }

        /// <summary>
        /// Gets outline number i.
        /// </summary>
        /// <param name="partNumber">Number of the outline, must be 0 .. Outlines - 1</param>
        /// <returns>Outline description</returns>
        public override System.Collections.Generic.IEnumerable<IArc2D> Outline(int partNumber)
        {
            // An index outside 0 .. Outlines - 1 returns null instead of throwing, so callers must
            // check for null.
            return IndexOrNull(mOutlines, partNumber);
        }

        /// <summary>
        /// Gets the outline number i.
        /// </summary>
        /// <param name="partNumber">Number of the outline, must be 0 .. Outlines - 1</param>
        /// <returns>Outline description</returns>
        public override IPolygon3D OutlinePolygon(int partNumber)
        {
            // The polygons are built on first access. A failed conversion is held by the Lazy and
            // thrown again on every later access.
            return IndexOrNull(mPolygonOutlines.Value, partNumber);
        }
        
        /// <summary>
        /// Gets the number of holes. 
        /// </summary>
        public override int Holes { get { return mHoles.Count; } }

        /// <summary>
        /// Gets hole number i.
        /// </summary>
        /// <param name="partNumber">Number of the hole, must be 0 .. Holes - 1</param>
        /// <returns>Outline description</returns>
        public override System.Collections.Generic.IEnumerable<IArc2D> Hole(int partNumber)
        {
            return IndexOrNull(mHoles, partNumber);
        }

        /// <summary>
        /// Gets the hole number i.
        /// </summary>
        /// <param name="partNumber">Number of the hole, must be 0 .. Holes - 1</param>
        /// <returns>Hole description</returns>
        public override IPolygon3D HolePolygon(int partNumber)
        {
            return IndexOrNull(mPolygonHoles.Value, partNumber);
        }


        /// <summary>
        /// Null for an out-of-range index, including any index into an empty list. Valid indices
        /// return the stored element as is.
        /// </summary>
        private static T IndexOrNull<T>(System.Collections.Generic.IReadOnlyList<T> collection, int partNumber) where T : class
        {
            // surprising behavior, but this is what we had contract for
            if (partNumber < 0 || partNumber >= collection.Count)
                return null;
            return collection[partNumber];
        }
        #endregion

        /// <summary>
        /// Geometry used for the drawing of the blob. Checks to see if the outlines have been specified. If not, return
        /// a generated triangle.
        /// </summary>
        public override IShapeGeometry DrawingGeometry
        {
            get
            {
                // A blob without outlines still needs something to draw, so a triangle sized from
                // Area stands in for it.
                if (Outlines <= 0)
                    return BlobDrawingGeometry.Geometry(Area);
                return this;
            }
        }

        private static Lazy<ImmutableList<Polygon3D>> Lazy(Func<ImmutableList<Polygon3D>> build)
        {
            return new Lazy<ImmutableList<Polygon3D>>(build);
        }

        private static ImmutableList<Polygon3D> MakePolygons(System.Collections.Generic.IEnumerable<System.Collections.Generic.IEnumerable<Arc2D>> arcs)
        {
            return arcs.Select(o => ToPolygon(o)).ToImmutableList();
        }

        private static Polygon3D ToPolygon(System.Collections.Generic.IEnumerable<Arc2D> outline)
        {
            try
            {
                // Outlines are treated as closed, so the last arc connects back to the first.
                return new Polygon3D(outline, predictedSize: null, maximumError: null, isClosed: true);
            }
            catch (Exception e)
            {
                // Only the message of the inner exception is carried over; the inner exception
                // itself is not attached.
                throw new IXRARIXException("Failed to make AnalysisBlob outline: " + e.Message);
            }
        }

        private static bool IsClockwise(System.Collections.Generic.IEnumerable<IArc2D> outline)
        {
            // Sums (x2 - x1)(y2 + y1) over arc end points only, so arc bulge is ignored. Example:
            // the square (0,0),(1,0),(1,1),(0,1) gives 0 + 0 - 2 + 0 = -2, which is
            // counter-clockwise. A sum of zero, as for an empty or flat outline, counts as
            // clockwise.
            return outline.Sum(arc => (arc.EndPoint.X - arc.StartPoint.X) * (arc.EndPoint.Y + arc.StartPoint.Y)) >= 0;
        }

        /// <summary>
        /// This only makes a copy of stuff; we don't want the inlying segment to be
        /// affected by any changes to the argument after the inlying is done.  That
        /// would destroy a lot of our confidence that this was immutable, as per spec.
        /// When reading but not creating, will always be clockwise.
        /// When creating, we'll be forgiving of counter-clockwise as long as it's no holes
        /// </summary>
        private static System.Collections.Generic.IEnumerable<Arc2D> ReversedCopy(System.Collections.Generic.IEnumerable<Arc2D> outline)
        {
            // Both the order of the arcs and the direction of each arc must flip; doing only one
            // leaves arcs that no longer join end to start.
            return outline.Select(o => o.ReversedClone()).Reverse();
        }

        private static System.Collections.Generic.IEnumerable<Arc2D> Copy(System.Collections.Generic.IEnumerable<Arc2D> outline)
        {
            // New Arc2D instances are made so later changes to the caller's arcs can't reach this
            // shape.
            return outline.Select(o => new Arc2D(o));
        }

        private System.Collections.Immutable.ImmutableList<Polygon3D> MakeOutlinePolygons()
        {
            return MakePolygons(mOutlines);
        }

        private System.Collections.Immutable.ImmutableList<Polygon3D> MakeHolesPolygons()
        {
            return MakePolygons(mHoles);
        }

        private ImmutableList<ImmutableList<Arc2D>> AddOutline(System.Collections.Generic.IEnumerable<Arc2D> outline)
        {
            // Outlines run opposite to holes, and Add reverses any input that runs the wrong way.
            const bool wantClockwise = false; // outlines are counter-clockwise
            return Add(mOutlines, outline, wantClockwise);
        }

        private ImmutableList<ImmutableList<Arc2D>> AddHole(System.Collections.Generic.IEnumerable<Arc2D> hole)
        {
            const bool wantClockwise = true; // holes are clockwise
            return Add(mHoles, hole, wantClockwise);
        }

        /// <summary>
        /// Returns a new list and leaves the passed-in list unchanged. The input is always copied,
        /// reversed or not.
        /// </summary>
        internal static ImmutableList<ImmutableList<Arc2D>> Add(ImmutableList<ImmutableList<Arc2D>> list, System.Collections.Generic.IEnumerable<Arc2D> outline, Boolean wantClockwise)
        {
            var adjustedOutline = IsClockwise(outline) != wantClockwise ? ReversedCopy(outline) : Copy(outline);
            return list.Add(adjustedOutline.ToImmutableList());

        }
    }

    internal class BlobDrawingGeometry : IShapeGeometry, IShapeArcs, IShapeOutline, IShapePolygons
    {
        private readonly IShapeGeometry mGeometry;

        private BlobDrawingGeometry(double area)
        {
            // The area is floored at 0.1 so that zero or negative areas still draw. Example: area
            // 4 gives length 1.5197 * 2 = 3.0394, while area 0 gives 1.5197 * sqrt(0.1) ≈ 0.4806.
            var length = 1.5197 * Math.Sqrt(Math.Max(area, 0.1));
            // The first argument is always 0.866 times the second, so the triangle keeps one shape
            // and only its scale follows the area.
            mGeometry = new IsoscelesTriangleShape(0.866 * length, length);
        }

        public static BlobDrawingGeometry Geometry(double area)
        {
            // Areas that DoubleUtility.EqualityComparer treats as equal share one cached instance,
            // and concurrent callers get a single entry per key.
            return mCache.GetOrAdd(area, a => new BlobDrawingGeometry(a));
        }

        private static readonly System.Collections.Concurrent.ConcurrentDictionary<double, BlobDrawingGeometry> mCache
            = new System.Collections.Concurrent.ConcurrentDictionary<double, BlobDrawingGeometry>(DoubleUtility.EqualityComparer);

        /// <summary>Number of outline parts</summary>
        public int Outlines { get { return mGeometry.Outlines; } }
        /// <summary>Outline i</summary>
        public System.Collections.Generic.IEnumerable<IArc2D> Outline(int i) { return mGeometry.Outline(i); }
        /// <summary>Outline i as a polygon</summary>
        public IPolygon3D OutlinePolygon(int i) { return mGeometry.OutlinePolygon(i); }
        /// <summary>Number of hole parts</summary>
        public int Holes { get { return mGeometry.Holes; } }
        /// <summary>Hole i</summary>
        public System.Collections.Generic.IEnumerable<IArc2D> Hole(int i) { return mGeometry.Hole(i); }
        /// <summary>Hole i as a polygon</summary>
        public IPolygon3D HolePolygon(int i) { return mGeometry.HolePolygon(i); }
    }
}
