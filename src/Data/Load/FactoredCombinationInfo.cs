namespace IXRARIX.Data.Load
{
    /// <summary>
    /// Provides accessors to some data needed for factored combination input.
    /// </summary>
    public class FactoredCombinationInfo
    {
        private readonly CombinationType mType;
        private readonly string mName;
        private readonly string mEquationOrID;
        private readonly int mID;

        public FactoredCombinationInfo(CombinationType type, string combinationName, string effectiveEquation, int id)
        {
            mType = type;
            mName = combinationName;
            // This one field backs EffectiveEquation; the name suggests it may hold an ID string
            // instead of an equation.
            mEquationOrID = effectiveEquation;
            mID = id;
        }

        public CombinationType CombinationType
        {
            get { return mType; }
        }

        public string CombinationName
        {
            get { return mName; }
        }

        public string EffectiveEquation
        {
            get { return mEquationOrID; }
        }

        /// <summary>
        /// ID of the curve that that contains the data for a plotted graph of the combination
        /// </summary>
        public int ID
        {
            get { return mID; }
        }
    }
}
