/*
 * Builds the drawing data for a member's cross-section adjusted to the model thickness at that
 * member. It collects each outline and each hole as 2D corner-point lists and measures the largest
 * bounding-box side of the outlines. It then extrudes one mesh with end caps and one without, both
 * the member's length. The positions and triangle indices of both meshes are frozen before the
 * data is returned.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Media3D;
using IXRARIX.ConcreteBending.Data.Structure;
using IXRARIX.ConcreteBending.Management;
using IXRARIX.Core.Interfaces;
using IXRARIX.Data.Shapes;
using IXRARIX.UI.Graphics;
using System;

namespace IXRARIX.ConcreteBending.Graphics
{
    public static class MemberShapeController
    {
        #region Helper Methods

        /// <summary>
        /// Value type holding the two extruded meshes, the 2D outline and hole point lists, and the
        /// section's largest bounding dimension.
        /// </summary>
        public struct ShapeOutlineData
        {
            public MeshGeometry3D MeshGeometryWithEnds;
            public MeshGeometry3D MeshGeometryWithoutEnds;
            public List<List<Point>> OutlinePoints;
            public List<List<Point>> HolePoints;
            public double maxMemberDimension;
        }

        public static ShapeOutlineData GetOutlineInformation(Member member)
        {
            // The model thickness at the member is passed to AdjustedShape, so the outline
            // reflects that depth.
            double h = CB.Controller.Project.Model.Thickness(member);
            return GetOutlineInformation(member.AdjustedShape(h), member.Length);
        }

        private static ShapeOutlineData GetOutlineInformation(ISection section, double length)
        {
            ShapeOutlineData data = new ShapeOutlineData();
            data.OutlinePoints = new List<List<Point>>();
            // The bounds start at opposite extremes, so the first corner point sets all four of
            // them.
            double maxX = double.MinValue;
            double minX = double.MaxValue;
            double maxY = double.MinValue;
            double minY = double.MaxValue;
            for (int i = 0; i < section.DrawingGeometry.Outlines; i++)
            {
                IPolygon3D poly = section.DrawingGeometry.OutlinePolygon(i);
                List<Point> lst = new List<Point>();
                foreach (IPoint3D p in poly.CornerPoints)
                {
                    lst.Add(new Point(p.X, p.Y));
                    if (p.X > maxX)
                        maxX = p.X;
                    if (p.X < minX)
                        minX = p.X;
                    if (p.Y > maxY)
                        maxY = p.Y;
                    if (p.Y < minY)
                        minY = p.Y;
                }
                data.OutlinePoints.Add(lst);
            }
            // Only outline points count; holes are left out. For example, X from -6 to 6 and Y
            // from 0 to 20 gives max(12, 20) = 20. With no outline points at all, MinValue minus
            // MaxValue overflows to negative infinity.
            data.maxMemberDimension = Math.Max(maxX - minX, maxY - minY);
            data.HolePoints = new List<List<Point>>();
            for (int i = 0; i < section.DrawingGeometry.Holes; i++)
            {
                IPolygon3D poly = section.DrawingGeometry.HolePolygon(i);
                List<Point> lst = new List<Point>();
                foreach (IPoint3D p in poly.CornerPoints)
                {
                    lst.Add(new Point(p.X, p.Y));
                }
                data.HolePoints.Add(lst);
            }

            // The two meshes differ only in this flag, which is true here and false for the second
            // mesh.
            data.MeshGeometryWithEnds = BaseVisual3D.CreateExtrudedMeshGeometry(data.OutlinePoints, data.HolePoints,
                true, // Updated to support shapes with holes.
                length, false, 0);
            // Only the positions and triangle indices are frozen, not the mesh objects themselves.
            data.MeshGeometryWithEnds.Positions.Freeze();
            data.MeshGeometryWithEnds.TriangleIndices.Freeze();

            data.MeshGeometryWithoutEnds = BaseVisual3D.CreateExtrudedMeshGeometry(data.OutlinePoints, data.HolePoints, false,
                length, false, 0);
            data.MeshGeometryWithoutEnds.Positions.Freeze();
            data.MeshGeometryWithoutEnds.TriangleIndices.Freeze();

            return data;
        }
        #endregion
    }
}
