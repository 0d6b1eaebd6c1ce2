using static IXRARIX.ConcreteBending.Management.CB;
using IXRARIX.ConcreteBending.Data.Structure;
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.Engineering;
using IXRARIX.ConcreteBending.Data.Results;

namespace IXRARIX.ConcreteBending.Validation
{
    /// <summary>
    /// Validation action that process Point support.
    /// </summary>
    public class PointSupportAction : BaseSupportAction<PointSupport, PointSupportResult>
    {
        /// <summary>
        /// A map between user input and degree of freedoms
        /// </summary>
        private readonly IDictionary<string, GlobalDOF> mDOF;

        /// <summary>
        /// Creates a point support action from name
        /// </summary>
        public PointSupportAction() : base("PointSupport")
        {
            // Keys are lower case because the lookup lowers the user token first, so "DX" and "dx"
            // both map to GlobalDOF.DX.
            mDOF = new Dictionary<string, GlobalDOF>()
            {
                {"dx", GlobalDOF.DX },
                {"dy", GlobalDOF.DY },
                {"dz", GlobalDOF.DZ },
                {"rx", GlobalDOF.RX },
                {"ry", GlobalDOF.RY },
                {"rz", GlobalDOF.RZ }
            };
        }

        /// <summary>
        /// Parse the user input into displacement or support reaction
        /// </summary>
        /// <param name="sKey"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        protected override double? ParseResultValue(string sKey, PointSupportResult result)
        {
            // Blank keys return null before ToLower, which would otherwise throw on a null token.
            if (string.IsNullOrWhiteSpace(sKey)) return null;

            // Force keys are matched first; only keys that are not fz, mx or my fall through to
            // the displacement map.
            switch (sKey.ToLower())
            {
                // Support Forces
                case "fz":
                    return result.ForceZ;
                case "mx":
                    return result.MomentX;
                case "my":
                    return result.MomentY;


                default:
                    // A key that is neither a force nor a mapped degree of freedom breaks out and
                    // returns null, which the caller reports as an unknown key.
                    if (mDOF.ContainsKey(sKey.ToLower()))
                    {
                        return result.Displacement(mDOF[sKey.ToLower()]);
                    }
                    break;
            }
            return null;
        }
    }
}
