using System.Collections.Generic;
using System.Linq;

namespace IXRARIX.FEA.Load
{
    /// <summary>
    /// _Element sets, and time-variant load cases and spectrum cases are still defined within
    /// ApplicabilityEnvelopeVolumes, and will inherit their combinations (factors) from the
    /// innermost (local) volume.
    /// 
    /// Applicability envelopes in Ipseity define specific load cases that always apply to all
    /// the _Frame's within (time-invariant; all unit kNm and kN).
    /// 
    /// Load combination factors are set globally.  Some load cases do not contribute to the envelope.
    /// 
    /// The scattering of gravity across all combination cases for which it contributes is
    /// performed within the Ipseity vector math library.  It is from that calculation that the
    /// results are summed together item-by-item.
    /// </summary>
    public class EnvelopeParent : LoadCase
    {
        /// <summary>
        /// A subset of all LoadCases in the system that make up the CombinationCase in which
        /// this class of LoadCases is applicable.
        /// </summary>
        private readonly List<LoadCase> mCases;

        /// <summary>
        /// Create an EnvelopeParent load case that contains other load cases that will be
        /// enveloped inside this LoadCase
        /// </summary>
        public EnvelopeParent(string name, IEnumerable<LoadCase> toEnvelope) : base(name)
        {
            // A null list means this envelope is not restricted and includes every case except
            // mode shapes.
            mCases = null;
            if (toEnvelope != null)
            {
                // The list is copied here, so later changes to the source enumeration do not
                // change which cases are enveloped.
                mCases = toEnvelope.ToList();
            }
        }
        internal bool Include(LoadCase loadCase)
        {
            // Mode shapes are left out even when the list explicitly names them, and even when the
            // list is null.
            if(loadCase is ModeShapeCase)
            {
                return false;
            }
            // Contains uses the LoadCase's equality, so a case counts only if it matches a listed
            // entry. An empty list includes nothing.
            return mCases == null || mCases.Contains(loadCase);
        }
    }
}
