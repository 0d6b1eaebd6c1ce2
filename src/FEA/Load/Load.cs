using IXRARIX.Core.Utility;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;

namespace IXRARIX.FEA.Load
{
    /// <summary>
    /// Loads:  Magnitude and Directions
    /// </summary>
    public abstract class Load : FEAData
    {
        /// <summary>
        /// Settable after construction, so the combination a load belongs to can be attached later.
        /// </summary>
        public CombinationCase CaseInfo { get; set; }

        /// <summary>
        /// Initializes a new instance of the Load class with a unique ID.
        /// 
        /// Loads can be on a node or on a element (engineering framing member).
        /// </summary>
        protected Load(string id) : base(id)
        {
            // Starts with no combination attached; readers must allow for null until one is set.
            CaseInfo = null;                              // no case information
        }

        /// <summary>
        /// A copy under the same name and combination.
        /// </summary>
        protected Load(Load other) : base(other.ProductID)
        {
            CaseInfo = other.CaseInfo;
        }
    }
}
