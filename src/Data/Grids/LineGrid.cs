using System;
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility.Reflection;
using IXRARIXIndex = System.UInt16;

namespace IXRARIX.Data.Grids
{
    /// <summary>
    /// A single line of adjacent grid points in any direction and with uniform spacing.
    /// </summary>
    public sealed class LineGrid : BaseGrid
    {

        private readonly int _divisions;
        private readonly double _spacing;

        private readonly IReadOnlyList<IPoint3D> _gridPoints;
        private readonly IReadOnlyList<GridLine> _gridLines;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="isVisible">Whether this grid is shown in the view.</param>
        /// <param name="name">Name of the grid.</param>
        /// <param name="center">Position of the grid's local coordinate origin.</param>
        /// <param name="orientation">Rotation of the grid</param>
        /// <param name="divisions">Number of grid divisions</param>
        /// <param name="spacing">The point spacing.</param>
        public LineGrid(
            bool isVisible,
            string name,
            IPoint3D center,
            IPoint3D orientation,
            int divisions,
            double spacing)
            : base(isVisible, name, center, orientation)
        {

            _divisions = divisions;
            _spacing = spacing;

            (_gridPoints, _gridLines) = Generate();
        }

        /// <inheritdoc />
        public override GridBuilder ToBuilder() => new LineGridBuilder(this);

        /// <summary>
        /// Gets the number of grid divisions.
        /// </summary>
        public int Divisions => _divisions;

        /// <summary>
        /// Gets the spacing between grid points.
        /// </summary>
        public double Spacing => _spacing;

        /// <inheritdoc/>
        public override IReadOnlyList<IPoint3D> GridPoints => _gridPoints;

        /// <inheritdoc/>
        public override IReadOnlyList<GridLine> GridLines => _gridLines;

        /// <inheritdoc/>
        public override string IsValid()
        {
            var baseResult = base.IsValid();
            if (baseResult != null) return baseResult;

            // Zero divisions would produce no points or lines at all.
            if (Divisions < 1) return "Divisions must be greater than 0.";
            // Spacing must exceed the CLOSE tolerance; smaller values would collapse neighbouring
            // points within EquD and merge them in AddPoint.
            if (Spacing <= CLOSE) return "Spacing must be greater than 0.";

            return null;
        }


        private (IReadOnlyList<IPoint3D> _gridPoints, IReadOnlyList<GridLine> _gridLines) Generate()
        {
            // Generate in local space.
            var l = new List<Point3D>();
            // One GridLine per division; AddPoint merges shared end points, so Divisions segments
            // yield Divisions + 1 points and each line holds indices into the point list.
            var lines = Enumerable.Range(0, Divisions)
                .Select(iDivision =>
                {
                    var x0 = iDivision * Spacing;
                    var x1 = x0 + Spacing;
                    return new GridLine(AddPoint(x0), AddPoint(x1));
                })
                .ToArray();

            // Set ground-plane coordinate system origin to zero.
            var dx = -(Divisions * Spacing) / 2;
            // Points are stored transformed into model space, while the line indices still refer
            // to the same order as the local list.
            var pts = l.Select(pt => pt.WithAdd(dx, 0, 0)).Select(Transform).ToArray();

            return (pts, lines);


            // Returns the index of an existing point at x within EquD tolerance, or appends a new
            // one; this keeps one index per shared end point.
            int AddPoint(double x)
            {
                for (var i = 0; i < l.Count; i++)
                {
                    if (EquD(l[i].X, x)) return i;
                }
                l.Add(new Point3D(x, 0, 0));
                return l.Count - 1;
            }
        }

        /// <inheritdoc/>
        public override bool Equals(object obj) => Equals(obj as LineGrid);

        /// <inheritdoc/>
        public bool Equals(LineGrid other) =>
            base.Equals(other) &&
            Divisions == other.Divisions &&
            EquD(Spacing, other.Spacing);


        /// <summary>
        /// Hashes only the divisions count, so grids that are Equal always share a hash even though
        /// Spacing is compared with a tolerance.
        /// </summary>
        public override int GetHashCode() => _divisions.GetHashCode();

    }
}
