using System;
using System.Collections.Generic;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility.Reflection;
using IXRARIXIndex = System.UInt16;

namespace IXRARIX.Data.Grids
{
    /// <summary>
    /// A polar grid of points on concentric rings and radial sectors, optionally repeated along the axis normal to the polar plane.
    /// </summary>
    public sealed class PolarGrid : BaseGrid
    {

        private readonly double _spacingR;
        private readonly double _spacingZ;
        private readonly int _pointsR;
        private readonly int _sectors;
        private readonly int _pointsZ;

        private readonly IReadOnlyList<IPoint3D> _gridPoints;
        private readonly IReadOnlyList<GridLine> _gridLines;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="isVisible">Whether this grid is shown in the view.</param>
        /// <param name="name">Name of the grid.</param>
        /// <param name="center">Position of the grid's local coordinate origin.</param>
        /// <param name="orientation">Rotation of the grid</param>
        /// <param name="spacingR">The spacing in the radial direction.</param>
        /// <param name="spacingZ">The spacing in the direction normal to the polar plane.</param> 
        /// <param name="pointsR">The points in the radial direction.</param>
        /// <param name="sectors">The number of points at angle theta.</param>
        /// <param name="pointsZ">The number of points in the z-direction.</param> 
        public PolarGrid(
            bool isVisible,
            string name,
            IPoint3D center,
            IPoint3D orientation,
            double spacingR,
            double spacingZ,
            int pointsR,
            int sectors,
            int pointsZ)
            : base(isVisible, name, center, orientation)
        {

            _spacingR = spacingR;
            _spacingZ = spacingZ;
            _pointsR = pointsR;
            _sectors = sectors;
            _pointsZ = pointsZ;

            (_gridPoints, _gridLines) = Generate();
        }

        /// <inheritdoc />
        public override GridBuilder ToBuilder() => new PolarGridBuilder(this);

        /// <summary>
        /// Gets the radial spacing.
        /// </summary>
        public double SpacingR => _spacingR;

        /// <summary>
        /// Gets the Z-point spacing.
        /// </summary>
        public double SpacingZ => _spacingZ;

        /// <summary>
        /// Gets the number of radial points.
        /// </summary>
        public int PointsR => _pointsR;

        /// <summary>
        /// Gets the number of sectors.
        /// </summary>
        public int Sectors => _sectors;

        /// <summary>
        /// Gets the number of points in the z-direction.
        /// </summary>
        public int PointsZ => _pointsZ;

        /// <inheritdoc/>
        public override IReadOnlyList<IPoint3D> GridPoints => _gridPoints;

        /// <inheritdoc/>
        public override IReadOnlyList<GridLine> GridLines => _gridLines;


        /// <inheritdoc/>
        public override string IsValid()
        {
            // The base grid settings are checked first, so its message takes precedence over the
            // polar-specific checks.
            var baseResult = base.IsValid();
            if (baseResult != null) return baseResult;

            if (SpacingR <= 0) return "R-Spacing must be positive.";
            // Z spacing may be zero; Generate then produces a single planar layer.
            if (SpacingZ < 0) return "Z-Spacing cannot be negative.";
            if (PointsZ < 0) return "Z-Points cannot be negative.";
            if (PointsR <= 0) return "R-Points must be positive.";
            if (Sectors <= 0) return "Sectors must be positive.";

            return null;
        }


        private (List<IPoint3D> _gridPoints, List<GridLine> _gridLines)
            Generate()
        {
            // A zero Z spacing forces a single planar layer whatever PointsZ says, which avoids
            // stacking identical layers on top of each other.
            var pointsZ = Zero(SpacingZ) ? 0 : PointsZ;
            return ( GenerateGridPoints(), GenerateGridLines() );

            // Each layer holds one centre point followed by Sectors blocks of PointsR ring points,
            // so a layer has Sectors * PointsR + 1 points; there are pointsZ + 1 layers.
            List<IPoint3D> GenerateGridPoints()
            {
                var pointsSubarray = new List<IPoint3D>();
                // Generate in local space.
                // GridPoints are all transformed coordinates.
                // GridLines are arrays of indices to GridPoints.
                for (int iPointZ = 0; iPointZ <= pointsZ; iPointZ++)
                {
                    // Centres the layers on z = 0, e.g. pointsZ 2 at spacing 5 gives z = -5, 0 and
                    // 5.
                    var z = -pointsZ / 2.0 * SpacingZ + iPointZ * SpacingZ;
                    var pt_o = new Point3D(0, 0, z);
                     pointsSubarray.Add(Transform( pt_o ));

                    for (int iSector = 0; iSector < Sectors; iSector++)
                    {
                        // Sectors are spaced evenly around the full circle, e.g. 24 sectors give a
                        // step of 15 degrees.
                        var theta = iSector * 2 * Math.PI / Sectors;
                        for (int iPointR = 1; iPointR <= PointsR; iPointR++)
                        {
                            // Rings start at iPointR 1 because radius zero is the shared centre
                            // point added above.
                            var r = iPointR * SpacingR;
                            pt_o = IPoint3DExtensions.SetCylindrical(Cartesian.Z, r, theta, z);
                             pointsSubarray.Add(Transform( pt_o ));
                        }
                    }
                }

                return pointsSubarray;
            }

            List<GridLine> GenerateGridLines()
            {
                var lines = new List<GridLine>();

                var nSectors = Sectors;
                var nPointsR = PointsR;

                // This count must match the layout produced by GenerateGridPoints, e.g. 24 sectors
                // with 2 rings give 49 points per layer.
                var pointsPerSubarray = nSectors * nPointsR + 1;

                for (int iPointZ = 0; iPointZ <= pointsZ; iPointZ++)
                {
                    // Radial spokes run from the layer centre to the outermost ring point of each
                    // sector, found at offset0 + iSector * nPointsR.
                    var offset0 = iPointZ * pointsPerSubarray;
                    for (int iSector = 1; iSector <= nSectors; iSector++)
                    {
                        var gr0 = new GridLine(offset0,
                            offset0 + iSector * nPointsR);
                        lines.Add(gr0);
                    }
                }

                // Vertical lines join each point of the bottom layer to the same point in the top
                // layer; when there is one planar layer, both ends are the same index.
                for (int iSector = 0; iSector < pointsPerSubarray; iSector++)
                {
                    var gr1 = new GridLine(iSector,
                        iSector + pointsPerSubarray * pointsZ);
                    lines.Add(gr1);
                }

                for (int iPointZ = 0; iPointZ <= pointsZ; iPointZ++)
                {
                    for (int iPointR = 1; iPointR <= nPointsR; iPointR++)
                    {
                        for (int iSector = 1; iSector <= nSectors; iSector++)
                        {
                            // Ring segments join a point to the same ring in the next sector, and
                            // the last sector wraps back to the first to close the ring.
                            var offset0 = iPointR + (iSector - 1) * nPointsR + iPointZ * pointsPerSubarray;
                            var offset1 = iSector != nSectors
                                ? iPointR + iSector * nPointsR + iPointZ * pointsPerSubarray
                                : iPointR + iPointZ * pointsPerSubarray;

                            var gr = new GridLine(offset0, offset1);
                            lines.Add(gr);
                        }
                    }
                }

                return lines;
            }
        }

        /// <inheritdoc/>
        public override bool Equals(object obj) => Equals(obj as PolarGrid);

        /// <inheritdoc/>
        public bool Equals(PolarGrid other) =>
            base.Equals(other) &&
            EquD(SpacingR, other.SpacingR) &&
            EquD(SpacingZ, other.SpacingZ) &&
            PointsR == other.PointsR &&
            Sectors == other.Sectors &&
            PointsZ == other.PointsZ;

        /// <summary>
        /// Hashes only the sector count, which is consistent with Equals because equal grids always
        /// have equal Sectors.
        /// </summary>
        public override int GetHashCode() => _sectors.GetHashCode();
    }
}
