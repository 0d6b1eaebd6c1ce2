using System;
using System.Collections.Generic;
using System.Linq;

namespace IXRARIX.Design.Plates.Concrete.SlabDesign {
    /// <summary>
    /// An overhaul for concrete slabs that is also meant to handle penetrations.
    /// </summary>
    public class SlabDesignUtilities {

        /// <param name="thickness">Current slab thickness</param>
        public static double MinD( double thickness, bool bottomTension, bool useOneLayer, double bottomCover, double twoMatTopCover,
                                   bool areSingleMatXBarsTopLayer, bool areBottomMatXBarsTopLayer, bool areTopMatXBarsTopLayer,
                                   OptimizationSets barPatterns, double minimumSteelDepth) {
            //If our d is larger than our minimum steel depth and corresponding faces are in tension
            //then we don't care. It is an upper limit, disregarding if top/bottom/kernel has compression faces.
            double minDistanceFor(
                IEnumerable<SlabRebarSet> xbars, IEnumerable<SlabRebarSet> ybars, ReinforcingMat initMat, Func<ReinforcingMat, ISlabReinforcement> set) =>
                Math.Max(xbars.SelectMany(xSet => ybars.Select(ySet => initMat.WithXBars(xSet).WithYBars(ySet)))
                                       .Select(set).Min(r => r.MinD(!bottomTension, thickness)), minimumSteelDepth);
            // A single mat uses only the bottom cover and the single-mat bar sets. The tension
            // face then only decides which face MinD measures from.
            if( useOneLayer) {
                // Each candidate is built from defaults plus the given bottom cover, so only cover
                // and bar pattern vary between candidates.
                SingleMatReinforcement initReinf = SingleMatReinforcement.Default.WithBottomCover( bottomCover );
                // Every X set is paired with every Y set. For example, 3 X patterns and 4 Y
                // patterns give 12 mats, and the smallest d among them is taken. An empty pattern
                // set makes Min throw.
                return minDistanceFor(barPatterns.SingleX, barPatterns.SingleY, ReinforcingMat.FoursAtTwelve.WithXOnTop( areSingleMatXBarsTopLayer ),
                                      mat => initReinf.WithMat( mat ));
            } else {
                // Two mats carry both covers, but only the mat on the tension face is varied. The
                // other mat stays at the default.
                TwoMatReinforcement initReinf = TwoMatReinforcement.Default.WithBottomCover(bottomCover).WithTopCover(twoMatTopCover);
                // Bottom tension varies the bottom mat, and otherwise the top mat. The result is
                // never below minimumSteelDepth.
                return bottomTension ?
                    minDistanceFor(barPatterns.BottomX, barPatterns.BottomY, ReinforcingMat.FoursAtTwelve.WithXOnTop(areBottomMatXBarsTopLayer),
                                   mat => initReinf.WithBottomMat(mat)) :
                    minDistanceFor(barPatterns.TopX, barPatterns.TopY, ReinforcingMat.FoursAtTwelve.WithXOnTop(areTopMatXBarsTopLayer),
                                   mat => initReinf.WithTopMat(mat));
            }
        }

    }//End class SlabDesignUtilities
}//End namespace IXRARIX.Design.Plates.Concrete.SlabDesign
