/*
 * Groups wind results for the four cardinal directions and turns one chosen direction's results
 * into report tables. The constructor hands the results to the Directional base in north, south,
 * east, west order, and each table method looks up one direction and puts its name in the title.
 */
using System.ComponentModel;
using System.Linq;
using System.Data;

namespace IXRARIX.Data.Load.ASCE7.Wind
{
    [DisplayName("ASCE 7: Wind Calculations")]
    public class WindCalculations : Directional<WindCalc>
    {
        public WindCalculations(WindCalc n, WindCalc s, WindCalc e, WindCalc w)
            : base(new[] { n, s, e, w }) { }

        /// <summary>
        /// Yields the first non-null error in the order Directions.Values enumerates; null means no
        /// direction reported one, which is what HasError tests.
        /// </summary>
        public string Error => Directions.Values.Select(d => d.Error).FirstOrDefault(e => e != null);

        public bool HasError => Error != null;

        public DataTable GetPressureCoeffTable(CardinalDirection dir)
        {
            return Directions[dir].Cp.GetReportTable(Utilities.Name(dir) + " Pressure Coefficients");
        }

        public DataTable GetWindwardPressuresTable(CardinalDirection dir)
        {
            return Directions[dir].Pwindward.GetReportTable(Utilities.Name(dir) + " Windward Pressures");
        }

        public DataTable GetSurfacePressuresTable(CardinalDirection dir)
        {
            return Directions[dir].Psurface.GetReportTable(Utilities.Name(dir) + " Leeward Side and Roof Pressures");
        }

        public DataTable GetStoryEccentricityTable(CardinalDirection dir)
        {
            return Directions[dir].StoryForces.GetEccentricityTable(Utilities.Name(dir) + " Eccentricities");
        }

        public System.Collections.Generic.IEnumerable<DataTable> GetStoryForcesTables(CardinalDirection dir)
        {
            // Unlike the other titles, the direction name is passed alone as a prefix, and a null
            // name becomes an empty string.
            return Directions[dir].StoryForces.GetForceTables(Utilities.Name(dir) ?? "");
        }

        public DataTable GetBaseShearsTable(CardinalDirection dir)
        {
            return Directions[dir].BaseShears.GetReportTable(Utilities.Name(dir) + " Base Shear");
        }
    }
}
