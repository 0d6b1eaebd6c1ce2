using IXRARIX.ConcreteBending.Data.Results;
using IXRARIX.ConcreteBending.Data.Structure;

namespace IXRARIX.ConcreteBending.Validation
{
    /// <summary>
    /// The Line Support action process the given user input into matching result value
    /// </summary>
    public class LineSupportAction : BaseSupportAction<Member, LineSupportResult>
    {
        /// <summary>
        /// Creates a Line support action from the given name
        /// </summary>
        public LineSupportAction() : base("LineSupport") { }

        /// <summary>
        /// Converts the given user input for line support reaction to matching result value.
        /// </summary>
        /// <param name="sKey"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        protected override double? ParseResultValue(string sKey, LineSupportResult result)
        {
            // The null-conditional lowers to null for a null key, which lands in default and
            // returns null.
            switch (sKey?.ToLower())
            {
                // Axial is read from ForceZ, so "axial" here is the vertical line support
                // reaction.
                case "axial":
                    return result.ForceZ;
                case "moment":
                    return result.Moment;
                default: return null;
            }
        }
    }
}
