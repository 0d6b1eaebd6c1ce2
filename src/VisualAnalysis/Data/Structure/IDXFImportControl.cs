/*
 * Describes the DXF import dialog. SetInitialCounts passes a list of CAD file information together
 * with the drawing's minimum and maximum corners, and CollectInput returns a bool. The properties
 * then give the chosen settings: which entity kinds to import and whether circles, ellipses and
 * solids or faces become areas. They also give the layers to read, a segment count, a unit factor,
 * a Y/Z swap, per-kind template objects, and naming, axis and insertion-point options.
 */
using IXRARIX.Core.Interfaces;
using System.Collections.Generic;
using static IXRARIX.Core.Utility.DXFSupport;


namespace IXRARIX.VisualAnalysis.Data.Structure
{
    public interface IDXFImportControl
    {
        void SetInitialCounts(IReadOnlyList<CadFileInformation> information,
            IPoint3D min, IPoint3D max);
        bool CollectInput();
        bool ImportPoints { get; }
        bool ImportLines { get; }
        bool ImportPolyLines { get; }
        bool ImportCircles { get; }
        bool ImportCirclesAsAreas { get; }
        bool ImportEllipse { get; }
        bool ImportEllipseAsAreas { get; }
        bool ImportArcs { get; }
        bool ImportSolidsOrFacess { get; }
        bool ImportSolidsOrFacesAsAreas { get; }
        bool ImportClosedPolylines { get; }
        List<string> ImportLayers { get; }
        bool UserLayerNames { get; }
        int ArcCircleSegments { get; }
        double UnitFactor { get; }
        bool SwapYandZ { get; }

        // Templates
        Node PointNode { get; }
        /// <summary>
        /// There is one template per entity kind: a member each for lines, polylines, circles,
        /// ellipses and arcs, a plate for solids or faces, and an area.
        /// </summary>
        Member LinesMember { get; }
        Member PolyLinesMember { get; }
        Member CirclesMember { get; }
        Member EllipsesMember { get; }
        Member ArcsMember { get; }
        Plate SolidsOrFacesPlate { get; }
        Area Area { get; }

        // Options
        bool NameByOrientation { get; }
        bool AlignLocalX { get; }
        IPoint3D InsertionPoint { get; }
    }
}
