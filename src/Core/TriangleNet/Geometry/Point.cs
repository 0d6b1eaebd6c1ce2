namespace IXRARIX.Core.TriangleNet.Geometry
{
    /// <summary>
    /// A 2D point with a boundary mark; 0 marks an interior point.
    /// </summary>
    public class Point
    {
        internal int id;
        internal double x;
        internal double y;
        internal int mark;

        public Point(double x, double y)
            : this(x, y, 0)
        {
        }

        public Point(double x, double y, int mark)
        {
            this.x = x;
            this.y = y;
            this.mark = mark;
        }

        public double X
        {
            get { return x; }
        }

        public double Y
        {
            get { return y; }
        }

        /// <summary>
        /// The boundary mark of the point.
        /// </summary>
        public int Boundary
        {
            get { return mark; }
        }
    }
}
