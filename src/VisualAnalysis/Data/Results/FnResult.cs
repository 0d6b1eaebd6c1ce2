using IXRARIX.Core.Engineering.Results;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Shapes;
using IXRARIX.VisualAnalysis.Data.Structure;

namespace IXRARIX.VisualAnalysis.Data.Results
{
    /// <summary>
    /// Data for normal stress results
    /// </summary>
    public class FnResult
    {
        private readonly double mFn;
        /// <summary>
        /// Gets the normal stress Fn
        /// </summary>
        public double Fn
        {
            get { return mFn; }
        }

        private readonly double mRatio;
        /// <summary>
        /// Gets the ratio along the member at which the normal stress is measured
        /// </summary>
        public double Ratio
        {
            get { return mRatio; }
        }

        private readonly double mX;
        /// <summary>
        /// Gets the x local coordinate of the position where Fn was calculated
        /// </summary>
        public double X
        {
            get { return mX; }
        }

        private readonly double mY;
        /// <summary>
        /// Gets the y local coordinate of the position where Fn was calculated
        /// </summary>
        public double Y
        {
            get { return mY; }
        }

        /// <summary>
        /// Values are stored as given; x and y are the corner coordinates before the principal-axis
        /// rotation.
        /// </summary>
        public FnResult( double fn, double ratio, double x, double y )
        {
            mFn = fn;
            mRatio = ratio;
            mX = x;
            mY = y;
        }
    }
}
