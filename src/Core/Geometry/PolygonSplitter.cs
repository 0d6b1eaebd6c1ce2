/*
 * Splits a polygon along a line by building two mask polygons, one for each side of the line, and
 * subtracting each from the polygon with the default clipper. The constructor derives a padding
 * tolerance and a padded box, which every mask builder reads through MinX, MaxX, MinY and MaxY.
 * Lines with zero X or zero Y get rectangle masks. Other lines are first lengthened until they
 * clear the box, then closed into a quadrilateral on one side.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;

namespace IXRARIX.Core.Geometry
{
    public class PolygonSplitter
    {
        private readonly IPolygon3D mOriginal;
        private readonly ILine3D mLine;
        private readonly Double mTolerance;
        private readonly IBox3D mBounds;

        public static IEnumerable<IPolygon3D> Split(IPolygon3D polygon, ILine3D line) => new PolygonSplitter(polygon, line).Work();

        private PolygonSplitter(IPolygon3D polygon, ILine3D line)
        {
            mOriginal = polygon;
            mLine = line;
            var bounds = mOriginal.GetBounds();
            // Padding is an eighth of width plus depth: a 6 by 2 polygon gives 1, so the box grows
            // by 1 on each side in X and Y.
            mTolerance = (bounds.Width() + bounds.Depth()) / 8f;
            mBounds = new Box3D(bounds.MaximumPoint.WithAdd(mTolerance, mTolerance), bounds.MinimumPoint.WithAdd(-mTolerance, -mTolerance));
        }

        private IEnumerable<IPolygon3D> Work()
        {
            // The mask covers the MaxX side of the line, so subtracting it keeps the MinX-side
            // piece; the reverse mask yields the other piece.
            var mask = MakeMask();
            if (Polygon3DClipper.Default.Subtract(mOriginal, mask, out var part1))
            {
                var reverseMask = ReverseMask();
                if (Polygon3DClipper.Default.Subtract(mOriginal, reverseMask, out var part2))
                {
                    return part1.Concat(part2).ToList();
                }
            }
            // If either subtraction reports failure, the polygon is returned unsplit.
            return mOriginal.SequenceOne();
        }

        private IPolygon3D MakeMask()
        {
            if (mLine.X.IsZero())
                return VerticalMask(false);
            if (mLine.Y.IsZero())
                return HorizontalMask(false);

            var first = ExpandBeyondBounds();
            // Corners run from the line's start, across to tolerance past MaxX at the same Y, up
            // to the end's Y, then back to the line's end, covering the box right of the line.
            var ptB = new Point3D(Math.Max(MaxX, first.StartPoint.X) + mTolerance, first.StartPoint.Y);
            var ptC = new Point3D(Math.Max(MaxX, first.EndPoint.X) + mTolerance, first.EndPoint.Y);

            return Poly(first, ptB, ptC);
        }

        private IPolygon3D ReverseMask()
        {
            if (mLine.X.IsZero())
                return VerticalMask(true);
            if (mLine.Y.IsZero())
                return HorizontalMask(true);

            var first = ExpandBeyondBounds();
            // Mirror of MakeMask, pushing the corners tolerance past MinX instead.
            var ptB = new Point3D(Math.Min(MinX, first.StartPoint.X) - mTolerance, first.StartPoint.Y);
            var ptC = new Point3D(Math.Min(MinX, first.EndPoint.X) - mTolerance, first.EndPoint.Y);

            return Poly(first, ptB, ptC);
        }

        private IPolygon3D VerticalMask(Boolean reverse)
            => Polygon3D.TryConstructRectangle(mLine.StartPoint.X, reverse ? MinX : MaxX, MaxY, MinY);

        private IPolygon3D HorizontalMask(Boolean reverse)
            => Polygon3D.TryConstructRectangle(MinX, MaxX, mLine.StartPoint.Y, reverse ? MaxY : MinY);

        private static IPolygon3D Poly(ILine3D firstLine, IPoint3D ptB, IPoint3D ptC)
            => new Polygon3D(firstLine.StartPoint, ptB, ptC, firstLine.EndPoint);

        /// <summary>
        /// Tries length factors 1.1, 11.1, 21.1 and so on, taking the first lengthened line whose
        /// endpoints clear the padded box and whose X span covers it.
        /// </summary>
        private ILine3D ExpandBeyondBounds() => MoreLinq.InclusiveRange_Step(1.1, Double.MaxValue, 10f)
            .Select(WithExpand)
            .FirstOrDefault(line => Beyond(line) && Crosses(line));

        private ILine3D WithExpand(double factor) => mLine.WithExpand(mLine.Length * factor);

        private Boolean Crosses(ILine3D line) => Math.Min(line.StartPoint.X, line.EndPoint.X) < MinX && Math.Max(line.StartPoint.X, line.EndPoint.X) > MaxX;

        /// <summary>
        /// Each endpoint must lie outside the box's X range and also outside its Y range, not
        /// merely one of them.
        /// </summary>
        private Boolean Beyond(ILine3D line) => !InBoundsX(line.StartPoint) && !InBoundsY(line.StartPoint) && !InBoundsX(line.EndPoint) && !InBoundsY(line.EndPoint);

        private Boolean InBoundsX(IPoint3D p) => p.X > MinX && p.X < MaxX;

        private Boolean InBoundsY(IPoint3D p) => p.Y > MinY && p.Y < MaxY;

        private Double MaxX => mBounds.MaximumPoint.X;
        private Double MinX => mBounds.MinimumPoint.X;
        private Double MaxY => mBounds.MaximumPoint.Y;
        private Double MinY => mBounds.MinimumPoint.Y;
    }
}
