/*
 * Wraps an AreaPlateLoad together with the Plate it acts on, so the load can be reported as an
 * IResultant. Resultant and ResultantOverBoundary delegate to the wrapped core. The location and
 * the data element come from the plate.
 */
using IXRARIX.ConcreteBending.Data.Structure;
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Interfaces;
using IXRARIX.Data;
using IXRARIX.FEA.LoadGeneration;

namespace IXRARIX.ConcreteBending.Data.Loads
{
    public class GeneratedPlateLoad : IXRARIX.Data.Load.IResultant
    {
        private Plate mPlate;
        private readonly AreaPlateLoad mCore;

        public GeneratedPlateLoad(Plate plate, AreaPlateLoad core)
        {
            Plate = plate;
            mCore = core;
        }

        public Plate Plate
        {
            get => mPlate;
            set => mPlate = value;
        }

        public AreaPlateLoad Core => mCore;

		#region IResultant

        public double Resultant(GlobalDOF dof)
        {
            return Core.Resultant(dof);
        }

        public IPoint3D LoadLocation()
        {
            // The plate centroid stands for the load position, not any point of the core load.
            return Plate.Centroid;
        }

        public double ResultantOverBoundary(IPolygon3D boundary)
        {
            return Core.ResultantOverBoundary(boundary);
        }

        BaseData IXRARIX.Data.Load.IResultant.DataElement => Plate;
        #endregion
    }
}
