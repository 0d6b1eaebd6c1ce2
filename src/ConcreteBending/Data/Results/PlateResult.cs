/*
 * Binds an ImmutablePlateResult core to a Plate in the model and answers location queries from
 * that core. Clones keep the same core and look up the plate in the target project.
 */
using IXRARIX.ConcreteBending.Data.Structure;
using IXRARIX.Core.Engineering.Plate;
using IXRARIX.Core.Engineering.Results;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using System;

namespace IXRARIX.ConcreteBending.Data.Results
{
    public class PlateResult : Result<Plate>, IPlateResult
    {
        /// <summary>
        /// Optional drawing hook; CreateVisual invokes it only when it is non-null.
        /// </summary>
        public static Action<PlateResult> GraphicsFactory;
        private readonly ImmutablePlateResult mCore;
        public ImmutablePlateResult Core { get { return mCore; } }

        public PlateResult(string name, Plate plate, ImmutablePlateResult core)
            : base(name, plate)
        {
            core.AssertObject("core sent to PlateResult");
            mCore = core;
        }

        private PlateResult(IReadReference reference, PlateResult toClone)
            : base(reference, toClone)
        {
            mCore = toClone.Core;
        }

        public PlateResult DeepClone(IReadReference reference)
        {
            return new PlateResult(reference, this);
        }

        protected override void CreateVisual()
        {
            GraphicsFactory?.Invoke(this);
        }

        /// <summary>
        /// The IPlateResult view of the plate is simply the bound model object.
        /// </summary>
        IPlate IPlateResult.Plate
        {
            get { return ModelObject; }
        }
        public IPlateResultLocation this[PlanarLocation location]
        {
            get { return Core[location]; }
        }
    }
}
