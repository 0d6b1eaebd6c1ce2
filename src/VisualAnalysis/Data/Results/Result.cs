using IXRARIX.Core.Utility;
using IXRARIX.VisualAnalysis.Data.Structure;

namespace IXRARIX.VisualAnalysis.Data.Results
{
    /// <summary>
    /// A single result object
    /// This base class is used so that store containers can hold heterogeneous results
    /// </summary>
    public abstract class Result : IXRARIX.Data.BaseData
    {
        public Result(string name)
            : base(name)
        {
        }

        /// <summary>
        /// Results report no validation errors; a null string means valid.
        /// </summary>
        public override string IsValid()
        {
            return null;
        }

        /// <summary>
        /// The model object this result belongs to, so that containers of mixed results can reach
        /// it.
        /// </summary>
        public abstract IXRARIX.Data.BaseData DataObject { get; }
    }
}
