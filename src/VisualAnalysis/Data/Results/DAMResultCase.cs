using System.Linq;
using IXRARIX.FEA;
using IXRARIX.FEA.Load;
using IXRARIX.FEA.Results;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.VisualAnalysis.Data.Loads;

namespace IXRARIX.VisualAnalysis.Data.Results
{
    /// <summary>
    /// Represents a Notional Load analysis result case.
    /// </summary>
    public class DAMResultCase : NonLinearStaticResultCase
    {
        /// <summary>
        /// Selects the suffix added to the full name.
        /// </summary>
        private readonly ETNotionalLoad mNotionalType;

        /// <summary>
        /// Creates a new notional load case from the results of a calculation.
        /// </summary>
        public DAMResultCase(ResultSet results, StaticsCheck staticsCheck, IVector3D selfWeight, IPoint3D selfWeightLocation, FactoredCombination combo, FactoredLoads.Builder loads, double scale, 			ETNotionalLoad notional, bool hasNonlinearElements) : 
            base(results, staticsCheck, selfWeight, selfWeightLocation, combo, loads, hasNonlinearElements, true, scale)
        {
            mNotionalType = notional;
        }

        /// <summary>
        /// Copy constructor that creates a deep clone of a notional load case given the specified read reference.
        /// </summary>
        private DAMResultCase(DAMResultCase toClone, IReadReference reference) :
          base(toClone, reference)
        {
            // Copied by value; the enum needs no resolving against the reference.
            mNotionalType = toClone.NotionalType;
        }

        /// <summary>
        /// Return a deep clone of a notional load result case 
        /// by cloning all the sub-results it contains.
        /// </summary>
        /// <param name="reference">The read reference that the cloned result will be resolved to.</param>
        /// <returns>A cloned notional load result case.</returns>
        public override ResultCase DeepClone(IReadReference reference)
        {
            return new DAMResultCase(this, reference);
        }

        /// <summary>
        /// Returns the type of notional load (X, Y, or Z) for this result.
        /// </summary>
        public ETNotionalLoad NotionalType
        {
            get { return mNotionalType; }
        }

        public override string FullName
        {
            get
            {
                // Builds the name from the parent's name, the notional axis, the analysis tag and,
                // when the scale is not 1, the scale as a percentage; 0.5 shows as "Load Scale =
                // 50.0%".
                var name = Parent.Name;
                // Other notional types get no axis suffix.
                switch (NotionalType)
                {
                    case ETNotionalLoad.NX_NOTIONAL:
                        name += " nlX";
                        break;
                    case ETNotionalLoad.NY_NOTIONAL:
                        name += " nlY";
                        break;
                    case ETNotionalLoad.NZ_NOTIONAL:
                        name += " nlZ";
                        break;
                }
                name += " D.A.M.";

                // Compared with tolerance, so a scale that is almost 1 adds no suffix.
                if ( !DoubleUtility.Equals(1, Scale) )
                {
                    name += $" Load Scale = {Scale:p1}";
                }

                return name;
            }
        }
    }
}
