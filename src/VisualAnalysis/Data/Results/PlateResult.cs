/*
 * Binds a plate's immutable analysis result to a structural Plate in the store, answering
 * IPlateResult queries by returning the bound plate and forwarding location lookups to the core.
 * Visual creation goes through a static GraphicsFactory hook shared by all instances, and does
 * nothing if it is unset.
 */
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Engineering.Plate;
using IXRARIX.Core.Engineering.Results;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.VisualAnalysis.Data.Structure;
using System;

namespace IXRARIX.VisualAnalysis.Data.Results
{
    /// <summary>
    /// A result for FEA analysis of a plate
    /// </summary>
    public class PlateResult : Result<Plate>, IPlateResult
    {
        public static Action<PlateResult> GraphicsFactory;

        readonly ImmutablePlateResult core;

        public ImmutablePlateResult Core => core;

        public PlateResult(string name, IXRARIX.VisualAnalysis.Data.Structure.Plate plate, ImmutablePlateResult core)
            : base(name, plate)
        {
            Debugging.AssertObject(core, "core sent to PlateResult");
            this.core = core;
        }

        PlateResult(IReadReference reference, PlateResult toClone)
            : base(reference, toClone)
        {
            // The clone keeps the original's core; only the plate is re-resolved in the reference,
            // by the base constructor.
            core = toClone.Core;
        }

        public PlateResult DeepClone(IReadReference reference)
        {
            return new PlateResult(reference, this);
        }

        protected override void CreateVisual()
        {
            if (GraphicsFactory != null)
            {
                GraphicsFactory(this);
            }
        }

        IPlate IPlateResult.Plate => ModelObject;

        public IPlateResultLocation this[PlanarLocation location] => Core[location];
    }
}
