/*
 * Represents an immutable rectangular lattice of points centred on zero along each axis. The
 * constructor computes the point list and the connecting line list once, and the overridden
 * properties only read them afterwards. Generate lays points out with Z varying fastest, then Y,
 * then X, and the line formulas depend on that ordering to turn lattice coordinates into point
 * indices. Construction does no validation, so callers run IsValid afterwards, as
 * PrePopulatedGrids does, and ToBuilder yields an editable RectangularGridBuilder.
 */
using System;
using System.Collections.Generic;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Geometry;

namespace IXRARIX.Data.Grids
{
    public sealed class RectangularGrid : BaseGrid
    {
        private readonly double mSpacingX;
        private readonly double mSpacingY;
        private readonly double mSpacingZ;
        private readonly int mDivisionsX;
        private readonly int mDivisionsY;
        private readonly int mDivisionsZ;
        private readonly IReadOnlyList<IPoint3D> mGridPoints;
        private readonly IReadOnlyList<GridLine> mGridLines;

        public RectangularGrid(bool isVisible, string name, IPoint3D center, IPoint3D orientation, 
            double spacingX, double spacingY, double spacingZ, 
            int divisionsX, int divisionsY, int divisionsZ) : 
            base(isVisible, name, center, orientation)
        {
            mSpacingX = spacingX;
            mSpacingY = spacingY;
            mSpacingZ = spacingZ;
            mDivisionsX = divisionsX;
            mDivisionsY = divisionsY;
            mDivisionsZ = divisionsZ;
            var (p, l) = Generate();
            mGridPoints = p;
            mGridLines = l;
        }

        public override GridBuilder ToBuilder()
        {
            return new RectangularGridBuilder(this);
        }

        public double SpacingX => mSpacingX;
        public double SpacingY => mSpacingY;
        public double SpacingZ => mSpacingZ;
        public int DivisionsX => mDivisionsX;
        public int DivisionsY => mDivisionsY;
        public int DivisionsZ => mDivisionsZ;

        public override IReadOnlyList<IPoint3D> GridPoints => mGridPoints;
        public override IReadOnlyList<GridLine> GridLines => mGridLines;

        public override string IsValid()
        {
            string result = base.IsValid();
            if (result != null)
                return result;
            if (SpacingX < 0)
                return "X-Spacing cannot be negative.";
            if (SpacingY < 0)
                return "Y-Spacing cannot be negative.";
            if (SpacingZ < 0)
                return "Z-Spacing cannot be negative.";
            if (DivisionsX < 0)
                return "X-Divisions cannot be negative.";
            if (DivisionsY < 0)
                return "Y-Divisions cannot be negative.";
            if (DivisionsZ < 0)
                return "Z-Divisions cannot be negative.";
            return null;
        }

        private (List<IPoint3D> p, List<GridLine> l) Generate()
        {
            var p = new List<IPoint3D>();
            // An axis whose spacing Zero reports as zero is treated as having no divisions, so it
            // contributes a single coordinate and no lines; this is how a zero spacing yields a
            // planar grid.
            int divX = Zero(SpacingX) ? 0 : DivisionsX;
            int divY = Zero(SpacingY) ? 0 : DivisionsY;
            int divZ = Zero(SpacingZ) ? 0 : DivisionsZ;
            for (int i = 0; i <= divX; i++)
            {
                double x = GetAbsoluteLocation(divX, SpacingX, i);
                for (int j = 0; j <= divY; j++)
                {
                    double y = GetAbsoluteLocation(divY, SpacingY, j);
                    for (int k = 0; k <= divZ; k++)
                    {
                        double z = GetAbsoluteLocation(divZ, SpacingZ, k);
                        var v = new Point3D(x, y, z);
                        // The point for lattice coordinates (i, j, k) lands at index
                        // i*(divY+1)*(divZ+1) + j*(divZ+1) + k, which every GridLine below relies
                        // on.
                        p.Add(Transform(v));
                    }
                }
            }
            var l = new List<GridLine>();
            // Each count is the number of lines parallel to one axis, one for each lattice
            // position on the other two axes, or none when that axis has no divisions.
            int numberOfXStart = divX == 0 ? 0 : (divY + 1) * (divZ + 1);
            int numberOfYTop = divY == 0 ? 0 : (divX + 1) * (divZ + 1);
            int numberOfZBack = divZ == 0 ? 0 : (divX + 1) * (divY + 1);

            for (int i = 1; i <= numberOfXStart; i++)
            {
                GridLine line = new GridLine(i - 1, i + divX * (divY + 1) * (divZ + 1) - 1);
                l.Add(line);
            }
            for (int i = 1; i <= numberOfYTop; i++)
            {
                // planeIndex is the X index, start resolves to the point (planeIndex, 0, k), and
                // end adds divY*(divZ+1) to reach (planeIndex, divY, k); with divX=2, divY=1 and
                // divZ=0, i=2 gives planeIndex 1, start 2 and end 3.
                int planeIndex = Convert.ToInt32(Math.Floor((i - 1) / (divZ + 1.0)));
                int start = i + planeIndex * ((divY + 1) * (divZ + 1) - (divZ + 1)) - 1;
                int end = i + divY * (divZ + 1) + planeIndex * ((divY + 1) * (divZ + 1) - (divZ + 1)) - 1;
                GridLine line = new GridLine(start, end);
                l.Add(line);
            }
            for (int i = 1; i <= numberOfZBack; i++)
            {
                // Points that differ only in Z are contiguous, so each line spans one run of
                // divZ+1 indices; for example, divZ=2 gives 0 to 2, then 3 to 5.
                GridLine line = new GridLine((i-1) * (divZ + 1), i * (divZ + 1) - 1);
                l.Add(line);
            }
            return (p, l);
        }

        internal static double GetAbsoluteLocation(int divisions, double spacing, int counter)
        {
            // Centres the run on zero: divisions 4 and spacing 24 give -48, -24, 0, 24 and 48 for
            // counters 0 through 4, while an odd count lands on half-spacing offsets, so divisions
            // 1 gives -12 and 12.
            return -1 * divisions / 2.0 * spacing + counter * spacing;
        }

        public override bool Equals(object obj) => Equals(obj as RectangularGrid);
        public bool Equals(RectangularGrid other) 
            => base.Equals(other) && EquD(SpacingX, other.SpacingX) 
            && EquD(SpacingY, other.SpacingY) 
            && EquD(SpacingZ, other.SpacingZ) && DivisionsX == other.DivisionsX
            && DivisionsY == other.DivisionsY && DivisionsZ == other.DivisionsZ;
        /// <summary>
        /// Uses only DivisionsX, which stays consistent with Equals because grids that compare
        /// equal always share that value.
        /// </summary>
        public override int GetHashCode() => DivisionsX;
    }
}
