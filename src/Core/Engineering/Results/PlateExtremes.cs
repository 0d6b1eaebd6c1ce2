/*
 * Builds, once in the constructor, the extreme ranges of every plate result kind over one set of
 * plate results, so each readonly field is fixed after construction. The same results sequence is
 * handed to every summary and Select below; a lazy sequence is re-evaluated on each pass, so it is
 * cheapest as a materialized collection.
 */
using System.Linq;
using System.Collections.Generic;
using IXRARIX.Core.Units;

namespace IXRARIX.Core.Engineering.Results
{
    public class PlateExtremes
    {
        public readonly GlobalDisplacementSummary GlobalDisplacements;
        public readonly ResultRange LocalDisplacements;

        public readonly PlateLocalStressSummary TopLocal;
        public readonly PlateLocalStressSummary MiddleLocal;
        public readonly PlateLocalStressSummary BottomLocal;

        public readonly PlatePrincipalStressSummary TopPrincipal;
        public readonly PlatePrincipalStressSummary MiddlePrincipal;
        public readonly PlatePrincipalStressSummary BottomPrincipal;

        public readonly PlateGlobalStressSummary TopGlobal;
        public readonly PlateGlobalStressSummary MiddleGlobal;
        public readonly PlateGlobalStressSummary BottomGlobal;

        public readonly PlateLocalForceSummary LocalForces;
        public readonly PlateGlobalForceSummary GlobalForces;

        public readonly ResultRange BearingPressure;

        public PlateExtremes(IEnumerable<IPlateResult> results)
        {
            GlobalDisplacements = new GlobalDisplacementSummary(results);
            // Only the local Z component is enveloped, so this yields one ResultRange rather than
            // a summary object; Select is deferred and runs inside Envelope.
            var all_displacements = results.Select (s => s.GetRange (PlateDisplacement.LocalZ));
            LocalDisplacements = ResultRange.Envelope (all_displacements);

            // The plate's name is passed as the ID attached to each range, so an extreme can be
            // traced to its plate; the principal summaries below take no ID function.
            TopLocal = new PlateLocalStressSummary(results, PlatePlane.TopPlane, r => r.Plate.Name);
            MiddleLocal = new PlateLocalStressSummary(results, PlatePlane.MidPlane, r => r.Plate.Name);
            BottomLocal = new PlateLocalStressSummary(results, PlatePlane.BottomPlane, r => r.Plate.Name);

            TopPrincipal = new PlatePrincipalStressSummary(results, PlatePlane.TopPlane);
            MiddlePrincipal = new PlatePrincipalStressSummary(results, PlatePlane.MidPlane);
            BottomPrincipal = new PlatePrincipalStressSummary(results, PlatePlane.BottomPlane);

            TopGlobal = new PlateGlobalStressSummary(results, PlatePlane.TopPlane, r => r.Plate.Name);
            MiddleGlobal = new PlateGlobalStressSummary(results, PlatePlane.MidPlane, r => r.Plate.Name);
            BottomGlobal = new PlateGlobalStressSummary(results, PlatePlane.BottomPlane, r => r.Plate.Name);

            LocalForces = new PlateLocalForceSummary(results, r => r.Plate.Name);
            GlobalForces = new PlateGlobalForceSummary(results, r => r.Plate.Name);

            // Each plate contributes its own bearing pressure range, and Envelope merges them into
            // one.
            var bearings = results.Select(s => s.BearingPressureRange());
            BearingPressure = ResultRange.Envelope(bearings);
        }
    }
}
