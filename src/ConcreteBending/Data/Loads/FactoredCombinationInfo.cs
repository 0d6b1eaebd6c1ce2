using System.Runtime.CompilerServices;
using IXRARIX.Data.Load;

namespace IXRARIX.ConcreteBending.Data.Loads
{
    /// <summary>
    /// Represents a 'cleansed' factored load combination.
    /// </summary>
    /// <remarks>
    /// <see cref="LoadCombination" /> and <see cref="OutputLoadCombination" />
    /// are inconsistent, so this class provides a layer of abstraction that
    /// lets us treat them the same.
    /// </remarks>
    public class FactoredCombinationInfo
    {
        /// <summary>
        /// All fields are set once in the constructor, so an instance can be shared freely after it
        /// is built.
        /// </summary>
        private readonly CombinationType type;
        private readonly string combinationName;
        private readonly string effectiveEquation;
        private readonly int id;

        /// <summary>
        /// Nothing is checked here: null names or equations are stored as given and returned
        /// unchanged by the getters.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public FactoredCombinationInfo(
            CombinationType type,
            string combinationName,
            string effectiveEquation,
            int id
        )
        {
            this.type = type;
            this.combinationName = combinationName;
            this.effectiveEquation = effectiveEquation;
            this.id = id;
        }

        public CombinationType CombinationType
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.type; }
        }

        public string CombinationName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.combinationName; }
        }

        public string EffectiveEquation
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.effectiveEquation; }
        }

        /// <summary>
        /// ID is copied from whichever combination type was wrapped, so it is only comparable among
        /// infos of the same CombinationType.
        /// </summary>
        public int ID
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.id; }
        }
    }
}
