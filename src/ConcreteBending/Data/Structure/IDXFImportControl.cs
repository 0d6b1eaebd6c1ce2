using System.Collections.Generic;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using static IXRARIX.Core.Utility.DXFSupport;

namespace IXRARIX.ConcreteBending.Data.Structure
{
    /// <summary>
    /// The dialog side of a DXF import: it is shown the layers and extent of the file, asks the
    /// user which entities become which model objects, and gives the templates for them.
    /// </summary>
    public interface IDXFImportControl
    {
        void SetInitialCounts(IReadOnlyList<CadFileInformation> information, Point3D min, Point3D max);
        bool CollectInput();
        bool ImportLoadPoints { get; }
        bool ImportPointSupportsPoints { get; }
        bool ImportVertices { get; }
        bool ImporLineSupportLines { get; }
        bool ImportBeamLines { get; }
        bool ImporLineSupportArcs { get; }
        bool ImportBeamArcs { get; }
        bool ImportSlabCircles { get; }
        bool ImportSlabEllipse { get; }
        bool ImportSlabPolylines { get; }
        bool ImportSlabSolids { get; }
        List<string> ImportLayers { get; }
        bool UserLayerNames { get; }
        int ArcCircleSegments { get; }
        double UnitFactor { get; }
        bool SwapYandZ { get; }
        IPoint3D InsertionPoint { get; }

        // Templates
        Area Slab { get; }
        LoadPoint PointLoadPoint { get; }
        PointSupport PointSupport { get; }
        Member LineSupport { get; }
        Member Beam { get; }
    }
}
