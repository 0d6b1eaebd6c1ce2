using Ab3d.Common;
using Ab3d.Common.Cameras;
using Ab3d.Meshes;
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace IXRARIX.UI.Graphics
{
    /// <summary>
    /// Represents a 3D object that is defined as a sphere.
    /// </summary>
    public class IXRARIXSphereMesh3D
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private Point3D _centerPosition;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private double _radius;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private int _segments;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private MeshGeometry3D _geometry;

        /// <summary>
        /// Gets the mesh geometry of the sphere.
        /// </summary>
        public MeshGeometry3D Geometry
        {
            // The geometry is built lazily on first access. The fields never change after
            // construction, so the result is cached.
            get
            {
                if (_geometry == null)
                    CreateSphereGeometryWithoutTextureCoordinates();

                return _geometry;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IXRARIXSphereMesh3D"/> class with the specified center position, radius, and segments.
        /// </summary>
        /// <param name="centerPosition">The center position of the sphere.</param>
        /// <param name="radius">The radius of the sphere.</param>
        /// <param name="segments">The segments of the sphere.</param>
        /// <exception cref="ArgumentException">
        /// Thrown when the segments value is less than 3 or the radius is less than or equal to 0.
        /// </exception>
        public IXRARIXSphereMesh3D(Point3D centerPosition, double radius, int segments)
        {
            // The Visual3D validator enforces the same minimum for Segments.
            if (segments < 3)
                throw new ArgumentException("Cannot create SphereMesh3D with less than 3 segments!", nameof(segments));

            if (radius <= 0)
                throw new ArgumentException("Cannot create SphereMesh3D with radius less or equal than 0!", nameof(radius));

            _centerPosition = centerPosition;
            _radius = radius;
            _segments = segments;
        }

        private void CreateSphereGeometryWithoutTextureCoordinates()
        {
            // 1 point for north pole
            // 1 point for south pole
            // segments - 1 * segments points (on each segments "height" level there are a segments points); segments - 1 because "north and south caps" are segments points
            int pointsCount = _segments * (_segments - 1) + 2;
            Int32Collection triangleIndices;

            var positions = new Point3DCollection(pointsCount);
            var normals = new Vector3DCollection(pointsCount);
            // This collection is assigned to the geometry but left empty.
            var textureCoordinates = new PointCollection(pointsCount);

            // For each pair of neighbouring height levels, 6 triangle indices are created per width segment.
            //   => Height levels - 2 because first and last segmentHeight are north and south pole, which have equal point for each texture segment(width segment).
            // Additional 6 triangle indices per width segment are for top and bottom pole (2 * 3).
            // Triangle indices are in counter clockwise order to enable back-face culling.
            triangleIndices = new Int32Collection((_segments - 2) * _segments * 6 + 2 * 3 * _segments);

            double segmentWidthAngle = 2 * Math.PI / _segments;
            // The height step is PI / segments, so rings 1..segments-1 lie strictly between the
            // poles. Example: segments = 4 gives rings at 45°, 90° and 135°.
            double segmentHeightAngle = Math.PI / (_segments); // angle for each segmentHeight

            // NOTE:
            //   widthAngleRadians represents the angle of the current point for the current widthSegment

            // North pole
            Vector3D normalizedPos;
            Point3D posFromZeroPoint;
            double distanceToCenterPos;
            double yPos;

            double widthAngleRadians = 0;
            double heightAngleRadians = segmentHeightAngle;

            positions.Add(new Point3D(_centerPosition.X, _centerPosition.Y + _radius, _centerPosition.Z)); // north pole
            normals.Add(Constants.UpVector);

            // Create all but first and last segmentHeight
            for (int segmentHeightLevel = 1; segmentHeightLevel < _segments; segmentHeightLevel++) // we start at 1 because we start one segmentHeight heigher
            {
                // Ring radius and height are for a unit sphere. They are scaled by _radius and
                // shifted to the centre below, and the unit vector doubles as the normal.
                distanceToCenterPos = Math.Sin(heightAngleRadians);
                yPos = Math.Cos(heightAngleRadians);

                // Width points
                widthAngleRadians = 0;
                for (int widthSegment = 0; widthSegment < _segments; widthSegment++)
                {
                    normalizedPos = new Vector3D(Math.Sin(widthAngleRadians) * distanceToCenterPos,
                                                 yPos,
                                                 Math.Cos(widthAngleRadians) * distanceToCenterPos);

                    posFromZeroPoint = new Point3D(_centerPosition.X + normalizedPos.X * _radius,
                                                   _centerPosition.Y + normalizedPos.Y * _radius,
                                                   _centerPosition.Z + normalizedPos.Z * _radius);

                    positions.Add(posFromZeroPoint);

                    normals.Add(normalizedPos);

                    // The reset only affects the next ring's start, which is set to 0 again
                    // anyway, so every ring starts at angle 0.
                    if (widthSegment == _segments - 1)
                        widthAngleRadians = 0; // set angle to 0 to ensure perfect 360 degree circle (and because of floating point inaccuracies, the last point may not be exaclty at the same width as the first)
                    else
                        widthAngleRadians += segmentWidthAngle;
                }

                heightAngleRadians += segmentHeightAngle;
            }

            // Last point for south pole
            positions.Add(new Point3D(_centerPosition.X, _centerPosition.Y - _radius, _centerPosition.Z));
            normals.Add(Constants.DownVector);

            // Fill triangle indices

            // Add triangle indices for cap at top
            for (int widthSegment = 1; widthSegment < _segments; widthSegment++)
            {
                // Fan from the north pole (index 0) over ring 1, which holds indices 1..segments.
                triangleIndices.Add(0); // center
                triangleIndices.Add(widthSegment);
                triangleIndices.Add(widthSegment + 1);
            }

            // Last triangle
            triangleIndices.Add(0);
            triangleIndices.Add(_segments);
            triangleIndices.Add(1);

            // Add normal triangle indices
            for (int heightSegment = 0; heightSegment < _segments - 2; heightSegment++)
            {
                for (int widthSegment = 0; widthSegment < _segments - 1; widthSegment++)
                {
                    int index0 = widthSegment;
                    int index1 = widthSegment + 1;

                    // We need to add 1 because the first point in the pointsCollection is reserved/lonely north pole
                    int index2 = heightSegment * _segments + 1;

                    // We need to add 1 because the first point in the pointsCollection is reserved/lonely north pole
                    int index3 = (heightSegment + 1) * _segments + 1;

                    triangleIndices.Add(index0 + index2);
                    triangleIndices.Add(index0 + index3);
                    triangleIndices.Add(index1 + index2);

                    triangleIndices.Add(index1 + index2);
                    triangleIndices.Add(index0 + index3);
                    triangleIndices.Add(index1 + index3);
                }

                int lastIndex0 = _segments - 1;
                int lastIndex1 = 0;

                // We need to add 1 because the first point in the pointsCollection is reserved/lonely north pole
                int lastIndex2 = heightSegment * _segments + 1;

                // We need to add 1 because the first point in the pointsCollection is reserved/lonely north pole
                int lastIndex3 = (heightSegment + 1) * _segments + 1;

                triangleIndices.Add(lastIndex0 + lastIndex2);
                triangleIndices.Add(lastIndex0 + lastIndex3);
                triangleIndices.Add(lastIndex1 + lastIndex2);

                triangleIndices.Add(lastIndex1 + lastIndex2);
                triangleIndices.Add(lastIndex0 + lastIndex3);
                triangleIndices.Add(lastIndex1 + lastIndex3);
            }

            // The south pole is the last position. Its ring starts segments points before it.
            int lastCenterPointIndex = positions.Count - 1;
            int lastFirstIndex = lastCenterPointIndex - _segments;

            // Add triangle indices for cap at bottom
            for (int widthSegment = 0; widthSegment < _segments - 1; widthSegment++)
            {
                triangleIndices.Add(lastCenterPointIndex); // center
                triangleIndices.Add(lastFirstIndex + widthSegment + 1);
                // The order is reversed compared with the top cap so the bottom triangles also
                // face outward.
                triangleIndices.Add(lastFirstIndex + widthSegment);
            }

            // last triangle
            triangleIndices.Add(lastCenterPointIndex);
            triangleIndices.Add(lastFirstIndex);
            // lastCenterPointIndex - 1 is the last point of the bottom ring, closing the fan.
            triangleIndices.Add(lastCenterPointIndex - 1);

            _geometry = new MeshGeometry3D();
            _geometry.Positions = positions;
            _geometry.TriangleIndices = triangleIndices;
            _geometry.Normals = normals;
            _geometry.TextureCoordinates = textureCoordinates;
        }

    }
}
