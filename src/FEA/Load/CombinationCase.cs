using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;

namespace IXRARIX.FEA.Load
{
    /// <summary>
    /// The contribution from each LoadCase is computed;  then they are added together using
    /// the specified factor for each case.
    /// 
    /// Load cases are defined in criteria (ApplicabilityEnvelopeVolume) or in the inputs (EA1)
    /// every frameline in a structure will contain every load case that could apply in any
    /// envelope.
    /// 
    /// Most of the time, the factors with the LoadCase will be applied such that the global
    /// load applied onto the structure appears to be a net ridiculous value.  But the
    /// combinations will sum to D+W, D+S, etc.
    /// 
    /// Only static LoadCases can be combined.
    /// </summary>
    public class CombinationCase
    {
        /// <summary>
        /// Unique name of this load combination for output only
        /// </summary>
        private readonly string mName;
        /// <summary>
        /// Unique name of this load combination for output only
        /// </summary>
        public string Name { get { return mName; } }
        /// <summary>
        /// Applied to each LoadCase's contribution before the contributions are added together.
        /// </summary>
        private readonly double mFactor;
        public double Factor { get { return mFactor; } }
        /// <summary>
        /// String used to pass along how this combination case was created
        /// </summary>
        private readonly string mSource;
        /// <summary>
        /// String used to pass along how this combination case was created
        /// </summary>
        public string Source { get { return mSource; } }

        /// <summary>
        /// The gravity used in creating this CombinationCase. It is stored immutable, so that parallel reads are OK.  If no gravity is given, a zero vector is stored
        /// </summary>
        private readonly IVector3D mGravity;
        /// <summary>
        /// Never null: a missing gravity is stored as the zero vector, so callers can read it
        /// without checking.
        /// </summary>
        public IVector3D Gravity { get { return mGravity; } }

        /// <summary>
        /// Create a CombinationCase
        /// </summary>
        /// <param name="name">Name of the combination case</param>
        /// <param name="factor">Factor used to modify individual LoadCases</param>
        /// <param name="source">Where did this combination case come from?</param>
        /// <param name="gravity">If this is a load combination, it will need to include the gravity</param>
        public CombinationCase(string name, double factor, string source, IVector3D gravity)
        {
            // Both name and source go through the assert before any field is set, so an object is
            // never built with a rejected string when asserts are active.
            Debugging.AssertString(name, "name sent to CombinationCase");
            Debugging.AssertString(source, "source sent to CombinationCase");
            mName = name;
            mFactor = factor;
            mSource = source;
            // The immutable copy lets parallel readers share this vector, and a null input falls
            // back to the zero vector.
            mGravity = gravity?.ToImmutable() ?? ImmutableVector.Zero;
        }
    }
}
