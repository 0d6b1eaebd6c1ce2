/*
 * Holds a factored case name that is set at construction and exposed unchanged as the effective
 * equation name.
 */
namespace IXRARIX.ConcreteBending.Data.Stability
{
    public class StabilityCheck
    {
        private readonly string mEffectiveEquationName;

        public string EffectiveEquationName
        {
            get
            {
                return mEffectiveEquationName;
            }
        }

        public StabilityCheck(string factoredCaseName)
        {
            mEffectiveEquationName = factoredCaseName;
        }
    }
}
