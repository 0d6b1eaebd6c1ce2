/*
 * Builds a standard set of dimensions for a database shape, overall width and height plus four
 * dimensions splitting the bounding box at the centroid, and turns them into line, triangle and
 * text tuples for drawing. Construction gathers the corner points of well-defined outlines,
 * creates five targets with this object as their resolver, sizes arrows and offsets from the box,
 * and adds dimensions while dropping invalid or duplicate ones. GetTargetLocation computes target
 * positions from those boundary points.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Data.Annotations;
using IXRARIX.Data.Shapes.Database;

namespace IXRARIX.Data.Shapes
{
    public class DimensionGenerator : IDimensionTargetResolver
    {
        /// <summary>
        /// The five positions a dimension can attach to: the four corners of the outline bounding
        /// box and the centroid.
        /// </summary>
        private enum SpecialPoints
        {
            UpperLeft,
            UpperRight,
            LowerLeft,
            LowerRight,
            Centroid
        }

        private DB_Base mShape;
        private List<Dimension> mDimensions;
        private TargetDictionary<SpecialPoints> mTargetPoints;
        private List<IPoint3D> mBoundaryPoints;   //  list of points that define the shape's outline

        /// <summary>
        /// Incremented by NextID before each read, so the first target gets ID 1.
        /// </summary>
        private int mNextID = 0;
        /// <summary>
        /// Starting values only; GenerateDimensions replaces both from the shape's size.
        /// </summary>
        private double mArrowTipSize = 0.75;
        private double mTextOffset = 0.3333;

        /// <summary>
        /// create a dimension generator for the given shape
        /// </summary>
        public DimensionGenerator(DB_Base shape)
        {
            mShape = shape;
            GenerateDimensions();
        }

        private void GenerateDimensions()
        {
            mDimensions = new List<Dimension>();
            mTargetPoints = new TargetDictionary<SpecialPoints>();
            mBoundaryPoints = new List<IPoint3D>();
            // Corner points of outlines that are not well defined are left out, so the bounding
            // box covers only usable outlines; if none qualify the list stays empty.
            for (int i = 0; i < mShape.Outlines; ++i)   //  skip undefined outlines
            {
                IPolygon3D O = mShape.OutlinePolygon(i);
                if (O.IsWellDefined)
                {
                    mBoundaryPoints.AddRange(O.CornerPoints);
                }
            }
            SetupDimensionTargets();

            // SetupDimensionTargets registers exactly one target per special point, so each lookup
            // returns that target.
            DimensionTarget LL = mTargetPoints.FirstKeyForValue(SpecialPoints.LowerLeft);
            DimensionTarget LR = mTargetPoints.FirstKeyForValue(SpecialPoints.LowerRight);
            DimensionTarget UL = mTargetPoints.FirstKeyForValue(SpecialPoints.UpperLeft);
            DimensionTarget UR = mTargetPoints.FirstKeyForValue(SpecialPoints.UpperRight);

            double dx = LR.CurrentLocation.X - LL.CurrentLocation.X;
            double dy = UR.CurrentLocation.Y - LR.CurrentLocation.Y;
            double dMax = Math.Max(dx, dy);
            // Example: a 2 by 3 box gives dMax 3, a text shift of 0.225, a perpendicular offset of
            // 0.6, an arrow size of 0.15 and a text offset of 0.05.
            double dOffset = dMax * 0.075;

            if (Math.Max(dx, dy) < 4)
            {
                // DefaultPerpendicularOffset is set on the Dimension type rather than on one
                // instance, so the value is shared beyond this generator.
                Dimension.DefaultPerpendicularOffset = Math.Max(dx, dy) / 5;
            }
            else
            {
                Dimension.DefaultPerpendicularOffset = 1;
            }
            mArrowTipSize = Math.Max(dx, dy) / 20;
            mTextOffset = mArrowTipSize / 3;

            //  overall width and height
            Dimension dim1 = new Dimension(Dimension.Measure.X, LL, LR, null, true);
            dim1.MoveTextBy(0, -dOffset, 0);
            AddDimension(dim1);
            Dimension dim2 = new Dimension(Dimension.Measure.Y, LR, UR, null, true);
            dim2.MoveTextBy(dOffset, 0, 0);
            AddDimension(dim2);

            DimensionTarget C = mTargetPoints.FirstKeyForValue(SpecialPoints.Centroid);

            //  dims to break up the domain into quadrants
            Dimension dim3 = new Dimension(Dimension.Measure.X, LL, C, null, true);
            AddDimension(dim3);
            Dimension dim4 = new Dimension(Dimension.Measure.X, C, LR, null, true);
            AddDimension(dim4);
            Dimension dim6 = new Dimension(Dimension.Measure.Y, LR, C, null, true);
            AddDimension(dim6);
            Dimension dim7 = new Dimension(Dimension.Measure.Y, C, UR, null, true);
            AddDimension(dim7);
        }

        /// <summary>
        /// Flattens each valid dimension into two leader lines and the dimension line as (x1, y1,
        /// x2, y2), an arrow triangle at each end, and the text with its x, y and rotation in
        /// radians. The out lists are assigned first so they are set before the loop, then replaced
        /// by the filled lists.
        /// </summary>
        public void GetPrimitives(out IEnumerable<Tuple<double, double, double, double>> lines, out IEnumerable<IEnumerable<Tuple<double, double>>> polygons, out IEnumerable<Tuple<string, double, double, double>> text, double textSize, double scaleFactor)
        {
            lines = new List<Tuple<double, double, double, double>>();
            polygons = new List<List<Tuple<double, double>>>();
            text = new List<Tuple<string, double, double, double>>();

            List<Tuple<double, double, double, double>> lns = new List<Tuple<double, double, double, double>>();
            List<List<Tuple<double, double>>> plys = new List<List<Tuple<double, double>>>();
            List<Tuple<string, double, double, double>> txt = new List<Tuple<string, double, double, double>>();
            foreach (Dimension dim in mDimensions)
            {
                // Dimensions whose IsValid returns anything other than null are left out, the same
                // filter AddDimension applies.
                if (dim.IsValid() != null)
                {
                    continue;
                }

                lns.Add(new Tuple<double, double, double, double>(dim.StartLeaderLine.StartPoint.X, dim.StartLeaderLine.StartPoint.Y,
                                                    dim.StartLeaderLine.EndPoint.X, dim.StartLeaderLine.EndPoint.Y));
                lns.Add(new Tuple<double, double, double, double>(dim.EndLeaderLine.StartPoint.X, dim.EndLeaderLine.StartPoint.Y,
                                                    dim.EndLeaderLine.EndPoint.X, dim.EndLeaderLine.EndPoint.Y));
                lns.Add(new Tuple<double, double, double, double>(dim.OffsetStartPoint.X, dim.OffsetStartPoint.Y,
                                                      dim.OffsetEndPoint.X, dim.OffsetEndPoint.Y));
                // Each arrow has its apex on its own end of the dimension line, with the barbs
                // toward the other end.
                AddArrowTip(dim.OffsetStartPoint, dim.OffsetEndPoint, ref plys, scaleFactor);
                AddArrowTip(dim.OffsetEndPoint, dim.OffsetStartPoint, ref plys, scaleFactor);

                DimensionDirections(out Vector3D across, out Vector3D textUp, true, dim);
                //  angle is from the across vector
                double angle = Math.Atan2(across.Y, across.X);
                Point3D loc = (Point3D)dim.TextLocation;
                loc.X -= textUp.X * mTextOffset;
                loc.Y -= textUp.Y * mTextOffset;
                txt.Add(new Tuple<string, double, double, double>(dim.Text, loc.X, loc.Y, angle));
            }

            text = txt;
            lines = lns;
            polygons = plys;
        }

        /// <summary>
        /// Keeps mDimensions free of invalid dimensions and of any two whose end locations match,
        /// in the same or reversed order, compared when the dimension is added.
        /// </summary>
        void AddDimension(Dimension d)
        {
            if (d.IsValid() != null)
            {
                return;
            }
            //  is there already a dimension like this one?  if so dont add it 
            IPoint3D start = d.Start.CurrentLocation;
            IPoint3D end = d.End.CurrentLocation;
            if (mDimensions.Any((dim) => dim.Start.CurrentLocation.IsSameLocation(start) 
                                      && dim.End.CurrentLocation.IsSameLocation(end)))
            {
                return;
            }
            if (mDimensions.Any((dim) => dim.Start.CurrentLocation.IsSameLocation(end)
                                      && dim.End.CurrentLocation.IsSameLocation(start)))
            {
                return;
            }
            mDimensions.Add(d);
        }

        /// <summary>
        /// Adds a triangle with its apex at p1 and two barbs at plus and minus 30 degrees around
        /// the direction from p1 to p2. Example: p1 (0,0), p2 (10,0) and arrow size 1 give barbs
        /// near (0.866, 0.5) and (0.866, -0.5).
        /// </summary>
        void AddArrowTip(IPoint3D p1, IPoint3D p2, ref List<List<Tuple<double, double>>> polygons, double scale)
        {
            List<Tuple<double, double>> tip = new List<Tuple<double, double>>();
            // A larger scale factor shrinks the arrows by its square root, e.g. scale 4 halves
            // them.
            double arrowSize = mArrowTipSize / Math.Sqrt(scale);
            double a = Math.Atan2(p2.Y - p1.Y, p2.X - p1.X);
            //  ang is a 30 deg angle
            a += Math.PI / 6;
            double xO = arrowSize * Math.Cos(a);
            double yO = arrowSize * Math.Sin(a);
            tip.Add(new Tuple<double, double>(p1.X, p1.Y));
            tip.Add(new Tuple<double, double>(p1.X + xO, p1.Y + yO));
            a -= Math.PI / 3;
            xO = arrowSize * Math.Cos(a);
            yO = arrowSize * Math.Sin(a);
            tip.Add(new Tuple<double, double>(p1.X + xO, p1.Y + yO));
            polygons.Add(tip);
        }

        //  returns two unit vectors:  the first vector is the short cut across the space - this is the vector you would 
        //          take to perpendicularly cross the dimension lines
        //      the second is the NiceText-UP vector : 
        //          there are two natural ways to go:  from one depth to another, 
        //          the text-up vector is up-ish on as many letters as possible
        void DimensionDirections(out Vector3D acrossVector, out Vector3D textUpVector, bool  niceText, Dimension DimensionData)
        {
            double xO = DimensionData.OffsetStartPoint.X - DimensionData.OffsetEndPoint.X;
            double yO = DimensionData.OffsetStartPoint.Y - DimensionData.OffsetEndPoint.Y;
            //  if we wantNiceText on the up vector then always calculate it from the left to the right  
            double angH = Math.Atan2(yO, xO);
            if (niceText)
            {
                // Atan2 returns at most π, so this only turns a direction of exactly π, straight
                // left, into 0. Example: start (0,0) and end (10,0) give xO -10, yO 0, angle π,
                // reduced to 0, so across is (1,0) and text-up is (0,1).
                if (angH >= Math.PI)
                {
                    angH -= Math.PI;
                }
            }
            acrossVector = new Vector3D(Math.Cos(angH), Math.Sin(angH), 0);
            angH += Math.PI/2;
            textUpVector = new Vector3D(Math.Cos(angH), Math.Sin(angH), 0);
            //  if the across vector is pointing left, then make a negative vector so the across is always pointing to the right
            if (acrossVector.X < 0)
            {
                // Both vectors flip together, so text-up stays 90 degrees counter-clockwise from
                // across.
                acrossVector = acrossVector * -1;
                textUpVector = textUpVector * -1;
            }
        }


        /// <summary>
        /// Positions come from the bounding box of mBoundaryPoints, recomputed on every call, and
        /// targets not created by this generator get null. With an empty boundary list, LINQ Min
        /// throws InvalidOperationException.
        /// </summary>
        public IPoint3D GetTargetLocation(DimensionTarget target)
        {
            if (mTargetPoints.ContainsKey(target))
            {

                double lowerX = mBoundaryPoints.Min((bp) => bp.X);
                double upperX = mBoundaryPoints.Max((bp) => bp.X);
                double lowerY = mBoundaryPoints.Min((bp) => bp.Y);
                double upperY = mBoundaryPoints.Max((bp) => bp.Y);
                SpecialPoints whichPoint = mTargetPoints[target];
                switch (whichPoint)
                {
                    case SpecialPoints.UpperLeft:
                        return new Point3D(lowerX, upperY);
                    case SpecialPoints.UpperRight:
                        return new Point3D(upperX, upperY);
                    case SpecialPoints.LowerLeft:
                        return new Point3D(lowerX, lowerY);
                    case SpecialPoints.LowerRight:
                        return new Point3D(upperX, lowerY);
                    case SpecialPoints.Centroid:
                        // CentroidX and CentroidY are added to the lower-left corner of the box,
                        // so they are treated as offsets from it.
                        if (mShape is DB_BaseDesign sh)
                        {
                            return new Point3D(sh.CentroidX + lowerX, sh.CentroidY + lowerY);
                        }
                        // Otherwise I1 / S1Minus is used as the vertical distance above lowerY and
                        // I2 / S2Minus as the horizontal distance right of lowerX; despite its
                        // name lowerXCent holds the vertical one. Example: I1 12 and S1Minus 4 put
                        // the centroid 3 above lowerY.
                        double lowerXCent = mShape.I1 / mShape.S1Minus;
                        return new Point3D((mShape.I2 / mShape.S2Minus) + lowerX, lowerXCent + lowerY);
                }
            }
            return null;
        }

        public DimensionTarget CentroidTarget => mTargetPoints.FirstKeyForValue(SpecialPoints.Centroid);

        /// <summary>
        /// Each read increments the counter, so reading this property has a side effect and returns
        /// 1, 2, 3 and so on.
        /// </summary>
        public int NextID => ++mNextID;

        /// <summary>
        /// Clears the map and registers one new target per special point, each given the next ID;
        /// on the first call these are IDs 1 to 5 in the order upper-left, upper-right, lower-left,
        /// lower-right, centroid.
        /// </summary>
        void SetupDimensionTargets()
        {
            mTargetPoints.Clear();

            DimensionTarget UL = new DimensionTarget(this);
            UL.PrivateProjectSetID(NextID);
            mTargetPoints.Add(UL, SpecialPoints.UpperLeft);
            DimensionTarget UR = new DimensionTarget(this);
            UR.PrivateProjectSetID(NextID);
            mTargetPoints.Add(UR, SpecialPoints.UpperRight);
            DimensionTarget LL = new DimensionTarget(this);
            LL.PrivateProjectSetID(NextID);
            mTargetPoints.Add(LL, SpecialPoints.LowerLeft);
            DimensionTarget LR = new DimensionTarget(this);
            LR.PrivateProjectSetID(NextID);
            mTargetPoints.Add(LR, SpecialPoints.LowerRight);
            DimensionTarget CN = new DimensionTarget(this);
            CN.PrivateProjectSetID(NextID);
            mTargetPoints.Add(CN, SpecialPoints.Centroid);
        }
    }
}
