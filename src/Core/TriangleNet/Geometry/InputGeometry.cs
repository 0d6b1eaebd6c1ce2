using System.Collections.Generic;

namespace IXRARIX.Core.TriangleNet.Geometry
{
    /// <summary>
    /// The input of a triangulation: points, segments between them (by point index), hole points
    /// and region points.
    /// </summary>
    public class InputGeometry
    {
        internal readonly List<Point> points = new List<Point>();
        internal readonly List<InputSegment> segments = new List<InputSegment>();
        internal readonly List<Point> holes = new List<Point>();
        internal readonly List<RegionPointer> regions = new List<RegionPointer>();

        public IEnumerable<Point> Points
        {
            get { return points; }
        }

        public void AddPoint(double x, double y, int boundary)
        {
            points.Add(new Point(x, y, boundary));
        }

        public void AddSegment(int p0, int p1, int boundary)
        {
            segments.Add(new InputSegment(p0, p1, boundary));
        }

        /// <summary>
        /// Every triangle reachable from this point without crossing a segment is removed.
        /// </summary>
        public void AddHole(double x, double y)
        {
            holes.Add(new Point(x, y));
        }

        /// <summary>
        /// Every triangle reachable from this point without crossing a segment gets the region ID.
        /// </summary>
        public void AddRegion(double x, double y, int id)
        {
            regions.Add(new RegionPointer(new Point(x, y), id));
        }

        internal class InputSegment
        {
            internal readonly int p0;
            internal readonly int p1;
            internal readonly int mark;

            internal InputSegment(int p0, int p1, int mark)
            {
                this.p0 = p0;
                this.p1 = p1;
                this.mark = mark;
            }
        }

        internal class RegionPointer
        {
            internal readonly Point point;
            internal readonly int id;

            internal RegionPointer(Point point, int id)
            {
                this.point = point;
                this.id = id;
            }
        }
    }
}
