using System;
using System.Collections.Generic;
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;

namespace IXRARIX.Core.Mesher
{
    public interface IMeshArea
    {
        IPolygon3D Boundary { get; }
        int OwnerID { get; }
        string Name { get; }
        IMeshMaterial Material { get; }
        MesherOptions Options { get; }
        double Thickness { get; }
        double MeshElementMaximumArea { get; }
        IReadOnlyList<IPolygon3D> Holes { get; }
        IReadOnlyList<ISubMeshArea> EmbeddedAreas { get; }
        IEnumerable<IPoint3D> ConstraintPoints { get; }

        /// <summary>
        /// Tolerance null uses the default; checkCancel is called during work so a long clean can
        /// stop.
        /// </summary>
        IMeshArea CloneAndClean(double? closeTolerance, Action checkCancel);
        IMeshArea Clone();
        IMeshArea CopyAndMove(double dx, double dy);
        /// <summary>
        /// Copy without embedded areas, for meshing the outer area alone.
        /// </summary>
        IMeshArea WithoutEmbeds();
        /// <summary>
        /// Includes boundary, hole and constraint points used as mesher input.
        /// </summary>
        IEnumerable<IPoint3D> AllPoints { get; }

        //Sometimes it is the responsibility of an object to report the
        //tolerances it uses to create objects. This could be done with
        //flags in the Spring Model which could be queried, but this is
        //an easy shortcut until flags are implemented.
        double Tolerance { get; }
    }
}
