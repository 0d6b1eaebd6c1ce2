using System;
using System.Collections.Generic;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;

namespace IXRARIX.Data.Grids
{
    /// <summary>
    /// An immutable class containing data accessible by classes to create spherical grid.
    /// </summary>
    public sealed class SphericalGrid : BaseGrid
    {
        private readonly double _spacingR;
        private readonly double _spacingTheta;
        private readonly double _spacingPhi;
        private readonly int _pointsR;
        private readonly int _pointsTheta;
        private readonly int _pointsPhi;
        private readonly IReadOnlyList<IPoint3D> _gridPoints;
        private readonly IReadOnlyList<GridLine> _gridLines;

        /// <summary>
        /// Constructor for spherical grid.
        /// </summary>
        /// <param name="isVisible">Should the line group be visible</param>
        /// <param name="name">Name of the grid</param>
        /// <param name="center">Center coordinate of grid</param>
        /// <param name="orientation">Orientation of the grid in 3D space</param>
        /// <param name="spacingR">spacing between lines/points along the R axis</param>
        /// <param name="spacingTheta">spacing between lines/points along the theta axis</param>
        /// <param name="spacingPhi">spacing between lines/points along the phi axis</param>
        /// <param name="pointsR">number of lines along radial axis</param>
        /// <param name="pointsTheta">number of lines along theta axis</param>
        /// <param name="pointsPhi">number of lines along phi axis</param>
        public SphericalGrid(bool isVisible, string name, IPoint3D center, IPoint3D orientation, double spacingR,
            double spacingTheta, double spacingPhi, int pointsR, int pointsTheta, int pointsPhi) :
            base(isVisible, name, center, orientation)
        {
            _spacingR = spacingR;
            _spacingTheta = spacingTheta;
            _spacingPhi = spacingPhi;
            _pointsR = pointsR;
            _pointsTheta = pointsTheta;
            _pointsPhi = pointsPhi;

            //Generate the grid points and grid line data and store
            (IReadOnlyList<IPoint3D> points, IReadOnlyList<GridLine> lines) = Generate();

            _gridPoints = points;
            _gridLines = lines;
        }

        /// <summary>
        /// Returns a mutable GridBuilder object that can be used to modify the properties
        /// of an immutable SphericalGrid.
        /// </summary>
        /// <returns>Mutable GridBuilder object</returns>
        public override GridBuilder ToBuilder()
        {
            return new SphericalGridBuilder(this);
        }
        /// <summary>
        /// Gets the spacing in R direction
        /// </summary>
        public double SpacingR => _spacingR;

        /// <summary>
        /// Gets spacing of theta divisions
        /// </summary>
        public double SpacingTheta => _spacingTheta;

        /// <summary>
        /// Gets spacing in the phi direction
        /// </summary>
        public double SpacingPhi => _spacingPhi;

        /// <summary>
        /// Get the number of points to sample along the R axis.
        /// </summary>
        public int PointsR => _pointsR;

        /// <summary>
        /// Get the number of lines to generate along the theta parametric direction.
        /// </summary>
        public int PointsTheta => _pointsTheta;

        /// <summary>
        /// Gets number of points in phi direction
        /// </summary>
        public int PointsPhi => _pointsPhi;

        /// <summary>
        /// Gets the grid points
        /// </summary>
        public override IReadOnlyList<IPoint3D> GridPoints => _gridPoints;

        /// <summary>
        /// Gets the grid lines
        /// </summary>
        public override IReadOnlyList<GridLine> GridLines => _gridLines;


        /// <summary>
        /// Ensures the state in the Spherical Grid is valid.
        /// </summary>
        /// <returns>Null if there are no issues or some string to describe the error.</returns>
        public override string IsValid()
        {
            string baseReason = base.IsValid();
            if (baseReason != null)
                return baseReason;
            if (SpacingR <= 0.0)
            {
                return "R-Spacing must be positive.";
            }
            if (SpacingTheta <= 0.0)
            {
                return "Theta-Spacing must be positive.";
            }
            if (SpacingPhi <= 0.0)
            {
                return "Phi-Spacing must be positive.";
            }
            if (PointsR <= 0)
            {
                return "R-Points must be positive.";
            }
            if (PointsTheta <= 0)
            {
                return "Theta-Points must be positive.";
            }
            if (PointsPhi <= 0)
            {
                return "Phi-Points must be positive.";
            }

            return null;
        }

        /// <summary>
        /// Generate the grid points and grid lines.
        /// </summary>
        /// <returns>The grid line data.</returns>
        private (List<IPoint3D> points, List<GridLine> lines) Generate()
        {
            // work out how many lines can go around the sphere for Theta and Phi before looping over themselves
            int maxPointsPhi = Convert.ToInt32(Math.Floor(Math.Min(Math.PI / SpacingPhi, int.MaxValue)));
            // Angles are taken as radians here, since they are compared against pi and two pi. For
            // example, with a spacing of pi/6 this gives floor(2pi / (pi/6)) = 12 divisions around
            // the sphere.
            int maxPointsTheta = Convert.ToInt32(Math.Floor(Math.Min((Math.PI * 2) / SpacingTheta, int.MaxValue)));
            // The loops below run from index 0 to the limit inclusive, so they make limit + 1
            // theta divisions. Capping at max - 1 keeps the count at most max, so no division
            // lands on top of theta zero.
            int limitThetaPoints = Math.Min(_pointsTheta, maxPointsTheta - 1);
            // Phi runs from 1 to the limit, which keeps both poles out of the loop. Capping at max
            // - 1 stops the last ring from reaching phi = pi, where the negative axis cap point
            // goes.
            int limitPhiPoints = Math.Min(_pointsPhi, maxPointsPhi - 1);

            // The points must be generated first, because the line builder works out its indices
            // from the point count and the layout per sphere.
            List<IPoint3D> gridPoints = CreateGridPoints(limitThetaPoints, limitPhiPoints, maxPointsPhi, maxPointsTheta);
            List<GridLine> lines = CreateGridLines(gridPoints, limitThetaPoints, limitPhiPoints, maxPointsPhi, maxPointsTheta);

            return (gridPoints, lines);
        }

        /// <summary>
        /// Determine if this SphericalGrid object is equal to a given object.
        /// </summary>
        /// <param name="obj">The object to compare this object with.</param>
        /// <returns>True if both objects are equal. False if not.</returns>
        public override bool Equals(object obj)
        {
            return this.Equals(obj as SphericalGrid);
        }

        /// <summary>
        /// Determine if this SphericalGrid object is equal to a given SphericalGrid.
        /// </summary>
        /// <param name="other">The SphericalGrid object to compare this object with.</param>
        /// <returns>True if both objects are equal. False if not.</returns>
        public bool Equals(SphericalGrid other)
        {
            //Does the base equate
            return base.Equals(other) &&
                   //Are the spacings equal
                   BaseGrid.EquD(this.SpacingR, other.SpacingR) &&
                   BaseGrid.EquD(this.SpacingTheta, other.SpacingTheta) &&
                   BaseGrid.EquD(this.SpacingPhi, other.SpacingPhi) &&
                   //Are the num points equal
                   this.PointsR == other.PointsR &&
                   this.PointsTheta == other.PointsTheta && 
                   this.PointsPhi == other.PointsPhi;
        }

        /// <summary>
        /// Gets the hash code of the object.
        /// </summary>
        /// <returns>The hash code.</returns>
        public override int GetHashCode()
        {
            // This hash uses only PointsR, a field that Equals also compares. Equal grids
            // therefore always hash alike, at the cost of many collisions.
            return this.PointsR;
        }

        /// <summary>
        /// Creates the grid points in the grid. 
        /// </summary>
        /// <returns>The list of points generated.</returns>
        private List<IPoint3D> CreateGridPoints(int limitThetaPoints, int limitPhiPoints, int maxPointsPhi, int maxPointsTheta)
        {
            List<IPoint3D> gridPoints = new List<IPoint3D>();

            // The radius starts at one spacing, not at zero, so no sphere collapses onto the
            // centre point. The outermost sphere sits at PointsR * SpacingR.
            for (int radialIndex = 1; radialIndex <= PointsR; radialIndex++)
            {
                var radialDistance = radialIndex * SpacingR;
                var positiveAxisPoint = new Point3D(0.0, 0.0, radialDistance);
                // The positive axis point comes first in each sphere's block. The line code relies
                // on this, treating offset 0 as the pole and offsets 1.. as the phi rings.
                gridPoints.Add(Transform(positiveAxisPoint));
                // go around circumference of sphere
                for (int thetaIndex = 0; thetaIndex <= limitThetaPoints; thetaIndex++)
                {
                    // Each theta division adds a contiguous run of limitPhiPoints points. That
                    // makes a point's offset within the sphere 1 + thetaIndex * limitPhiPoints +
                    // (phiIndex - 1).
                    double theta = thetaIndex * SpacingTheta;
                    //from positive phi at top to negative to phi at bottom 
                    for (int phiIndex = 1; phiIndex <= limitPhiPoints; phiIndex++)
                    {
                        double phi = phiIndex * SpacingPhi;
                        var point = radialDistance.SetSpherical(theta, phi);
                        gridPoints.Add(Transform(point));
                    }
                }
                // if the phi points reach the maximum required add end cap
                if (this.PointsPhi >= maxPointsPhi)
                {
                    //negative axis points of sphere
                    var negativeAxisPoint = new Point3D(0.0, 0.0, -radialDistance);
                    // When present, the negative cap is the last point in the sphere's block. The
                    // line code reaches it at offset pointsInOneSphere - 1.
                    gridPoints.Add(Transform(negativeAxisPoint));
                }
            }

            return gridPoints;
        }

        /// <summary>
        /// Create the grid lines for the spherical grid.
        /// </summary>
        /// <param name="gridPoints">The grid points of the sphere.</param>
        /// <returns>The list of grid lines.</returns>
        private List<GridLine> CreateGridLines(List<IPoint3D> gridPoints, int limitThetaPoints, int limitPhiPoints, int maxPointsPhi, int maxPointsTheta)
        {
            var lines = new List<GridLine>();
            // This assumes every sphere has the same number of points. That holds because the cap
            // condition and the limits do not depend on the radius.
            int pointsInOneSphere = PointsR != 0 ? gridPoints.Count / PointsR : 0;
            for (int i = 0; i < this.PointsR; i++)
            {
                // make lines from the positive axis point to the first phi point of each theta division
                for (int radialIndex = 0; radialIndex <= limitThetaPoints; radialIndex++)
                {
                    int originalStartPointIndex = i * pointsInOneSphere;
                    // The offset radialIndex * limitPhiPoints + 1 is the first phi point of that
                    // theta division. For example, with limitPhiPoints = 5, division 2 starts at
                    // offset 11.
                    int endPointIndex = originalStartPointIndex + radialIndex * limitPhiPoints + 1;
                    lines.Add(new GridLine(originalStartPointIndex, endPointIndex));
                }

                // connect neighbouring phi points along each theta division
                int numberOfInnerSpheres = limitThetaPoints;
                // Passing limitPhiPoints as the stride walks one division at a time. Passing 1 as
                // the step joins each phi point to the next one in the same division, which gives
                // limitPhiPoints - 1 lines per division.
                MakeLinesInsideSphere(i, numberOfInnerSpheres, limitPhiPoints - 1, limitPhiPoints, 1, pointsInOneSphere, ref lines);

                // make end side caps on outside of sphere if they are needed
                if (this.PointsPhi >= maxPointsPhi)
                {
                    // This runs 1 to limitThetaPoints + 1 because the last phi point of division k
                    // is at offset (k + 1) * limitPhiPoints.
                    for (int radialIndex = 1; radialIndex <= limitThetaPoints + 1; radialIndex++)
                    {
                        // for every theta division create a line from its last phi point to the negative endcap
                        int startPointIndex = i * pointsInOneSphere + radialIndex * limitPhiPoints;
                        int endPointIndex = (i + 1) * pointsInOneSphere - 1;
                        lines.Add(new GridLine(startPointIndex, endPointIndex));
                    }
                }

                //run same function to connect neighbouring theta divisions at each phi point
                MakeLinesInsideSphere(i, limitThetaPoints - 1, limitPhiPoints, limitPhiPoints, limitPhiPoints, pointsInOneSphere, ref lines);

                //create lines that go around circumference if needed
                if (this.PointsTheta >= maxPointsTheta)
                {

                    // create lines that go around the circumference
                    for (int phiIndex = 1; phiIndex <= limitPhiPoints; phiIndex++)
                    {
                        int startPointIndex = i * pointsInOneSphere + phiIndex;
                        // This joins the last theta division back to division 0 at the same phi
                        // index, closing the ring.
                        int endPointIndex = startPointIndex + (limitPhiPoints) * limitThetaPoints;
                        lines.Add(new GridLine(startPointIndex, endPointIndex));
                    }
                }
            }

            return lines;
        }
        /// <summary>
        /// fills in the grid lines on the sphere between neighbouring grid points
        /// </summary>
        /// <param name="index">index of sphere from r center</param>
        /// <param name="limitTheta">number of points around circumference</param>
        /// <param name="limitPhi">number of points in phi from negative to positive phi </param>
        /// <param name="start">start of the line to connect (next to the second point)</param>
        /// <param name="end">end of the line to connect </param>
        /// <param name="pointsInOneSphere">number of grid points in one sphere</param>
        /// <param name="lines">reference to the lines list </param>
        private static void MakeLinesInsideSphere(int index, int limitTheta, int limitPhi, int start, int end, int pointsInOneSphere, ref List<GridLine> lines)
        {

            for (int thetaPointsIndex = 0; thetaPointsIndex <= limitTheta; thetaPointsIndex++)
            {
                for (int phiPointsIndex = 1; phiPointsIndex <= limitPhi; phiPointsIndex++)
                {
                    // The offset formula is sphere base + phi offset + division stride. It must
                    // match the point order in CreateGridPoints, or lines will join the wrong
                    // points.
                    int startPointIndex = index * pointsInOneSphere + phiPointsIndex + thetaPointsIndex * start;
                    int endPointIndex = startPointIndex + end;
                    lines.Add(new GridLine(startPointIndex, endPointIndex));
                }
            }
        }
    }
}
