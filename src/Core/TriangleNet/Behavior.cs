namespace IXRARIX.Core.TriangleNet
{
    /// <summary>
    /// The options that Mesh.Refine works to; angles are in degrees.
    /// </summary>
    public class Behavior
    {
        public Behavior()
        {
            Algorithm = TriangulationAlgorithm.Dwyer;
            MinAngle = 20.0;
            MaxAngle = 0.0;
            MaxArea = -1.0;
        }

        /// <summary>
        /// Refine to the minimum (and maximum) angle; without it only areas are refined.
        /// </summary>
        public bool Quality { get; set; }

        public TriangulationAlgorithm Algorithm { get; set; }

        public double MinAngle { get; set; }

        /// <summary>
        /// 0 or less is no limit.
        /// </summary>
        public double MaxAngle { get; set; }

        /// <summary>
        /// Each triangle's own Area is its limit.
        /// </summary>
        public bool VarArea { get; set; }

        /// <summary>
        /// One limit for every triangle; 0 or less is no limit.
        /// </summary>
        public double MaxArea { get; set; }
    }
}
