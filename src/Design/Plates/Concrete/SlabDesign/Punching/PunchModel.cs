/*
 * Holds a meshed slab region for punching shear together with its punchers, hole and barrier
 * outlines, and per-element thickness and effective depths. The constructor copies every input
 * into immutable arrays or new geometry objects, so later changes to what the caller passed do not
 * reach the model. Element data sits in parallel arrays addressed by element index, and lookups
 * scan every element: Thickness takes the first element that contains a point, and D takes the
 * smallest top or bottom depth among elements near a puncher.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Engineering.MeshResults;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Mesher;
using IXRARIX.Core.Utility;

namespace IXRARIX.Design.Plates.Concrete.SlabDesign.Punching {
    public class PunchModel {
        //We have tried a jagged array before, and jagged arrays aren't good.
        private readonly ImmutableArray<IPoly>  mMesh;
        /// <summary>
        /// Parallel to mMesh: entry i holds the thickness, bottom-tension depth or top-tension
        /// depth of element i, so each array is read with the same element indices as the mesh.
        /// </summary>
        private readonly ImmutableArray<double> mThickness, mDBottom, mDTop;

        public PunchModel( IEnumerable<Puncher> punchers, MeshArea area, IEnumerable<IPolygon3D> barriersAbove, IEnumerable<IPolygon3D> barriersBelow,
                           IEnumerable<IPoly> mesh, IEnumerable<double> thickness, IEnumerable<double> dBottom, IEnumerable<double> dTop) {
            Debugging.AssertObject(punchers, "punchers sent to PunchModel");
            Debugging.AssertObject(area, "area sent to PunchModel");
            Debugging.AssertObject(barriersAbove, "barriers above sent to PunchModel");
            Debugging.AssertObject(barriersBelow, "barriers below sent to PunchModel");
            Debugging.AssertObject(mesh, "mesh sent to PunchModel");
            Debugging.AssertObject(thickness, "thickness sent to PunchModel");
            Debugging.AssertObject(dBottom, "dBottom sent to PunchModel");
            Debugging.AssertObject(dTop, "dTop sent to PunchModel");
            Punchers = punchers.ToImmutableArray();
            Area = new MeshArea( area );
            BarriersAbove = barriersAbove.Select( x => new Polygon3D( x ) ).ToImmutableArray();
            BarriersBelow = barriersBelow.Select( x => new Polygon3D( x ) ).ToImmutableArray();
            mMesh = mesh.ToImmutableArray();
            mThickness = thickness.ToImmutableArray();
            mDBottom = dBottom.ToImmutableArray();
            mDTop = dTop.ToImmutableArray();
        }
        public IReadOnlyList<Puncher> Punchers { get; }
        public MeshArea Area { get; }
        public IPolygon3D OutsideBoundary => Area.Boundary;
        public IReadOnlyList<IPolygon3D> Holes => Area.Holes;
        public IReadOnlyList<IPolygon3D> BarriersAbove { get; }
        public IReadOnlyList<IPolygon3D> BarriersBelow { get; }
        /// <summary>
        /// Location is where the face contains this point.
        /// </summary>
        public double Thickness(IPoint3D location) {
            // Where elements overlap, the lowest index wins; a point outside every element gives a
            // thickness of 0 rather than an error.
            int? index = Elements().FirstOrNull(i => Contained(location, i));
            return index == null ? 0 : mThickness[index.Value];
        }
        public double D(Puncher puncher, bool tensionBottom) {
            double thickness = Thickness(puncher.Location);
            ImmutableArray<double> face = tensionBottom ? mDBottom : mDTop;
            var location = puncher.Location;
            var outline = puncher.Outline;
            // The search radius is half the larger outline extent plus half the slab thickness;
            // for a 24 by 12 outline on a 10 thick slab this is 12 + 5 = 17.
            var dist = Math.Max( outline.MaximumLengthX, outline.MaximumLengthY) / 2.0 + thickness / 2.0;
            // The governing depth is the smallest among nearby elements; if no corner or centroid
            // lies within the radius, Min has nothing to compare and throws.
            return Elements().Where(i => Near(i, location, dist)).Min(i => face[i]);
        }
        /// <summary>
        /// Is the point located within this element? Each element is either a triangle or quadrilateral.
        /// </summary>
        private bool Contained(IPoint3D location, int index) {
            var poly = mMesh[index].CornerPoints;
            // Three corner points are treated as a triangle; any other count goes to the
            // quadrilateral test.
            return poly.Count == 3 ? TriangleInterpolation.IsContained(location, poly) : QuadInterpolation.IsContained(location, poly);
        }
        private IEnumerable<int> Elements() => Enumerable.Range(0, mMesh.Length);
        private IPoint3D Centroid( int index ) => mMesh[index].CornerPoints.Average();
        /// <summary>
        /// Checks if any corner points or centroid is close to the given location.
        /// </summary>
        private bool Near( int index, IPoint3D location, double distance ) =>
            mMesh[index].CornerPoints.Append( Centroid( index ) ).Any( p => p.IsClose( location, distance ) );
    }//End class PunchModel
}//End namespace IXRARIX.Design.Plates.Concrete.SlabDesign.Punching
