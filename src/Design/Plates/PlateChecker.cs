/*
 * Runs the concrete slab check for one plate. Any exception, of whatever type, becomes a
 * PlateCheck carrying the plate ID and the exception message instead of results.
 */
using System;
using System.Threading;
using IXRARIX.Design.Plates.Concrete;
using IXRARIX.Design.Plates.Model;
using IXRARIX.Design.Plates.Results;

namespace IXRARIX.Design.Plates;

public class PlateChecker
{
    public static PlateCheck Check(DesignPlate plate, ConcreteSlabParameters parameters, PlateDemandSet analysisDemands,
                                   CancellationToken cancel)
    {
        try
        {
            var workers = new ConcreteSlabCheckProcess(plate, parameters, analysisDemands, cancel);
            return workers.WithErrorIfNoDemands().CalculateUnityChecks();
        }
        catch (Exception x)
        {
            return new PlateCheck(plate.ID, x.Message);
        }
    }
}
