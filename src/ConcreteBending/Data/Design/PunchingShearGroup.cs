/*
 * Groups structure objects that share one punching-shear check with the points of their boundary
 * and a separate polygon returned as ReinforcedBoundary. Name, PointSupports, LoadPoints and Walls
 * all scan the same stored object sequence by runtime type, and Name uses the three filtered
 * counts to choose a label. PunchingFullPerimeter and Centroid build a new polygon from the
 * boundary points on every call and return zero or the origin when that polygon cannot be formed.
 * Each filtering getter builds a new list on every call, so repeated reads repeat the scan.
 */
using IXRARIX.ConcreteBending.Data.Structure;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;

namespace IXRARIX.ConcreteBending.Data.Design
{
    public class PunchingShearGroup
    {
        /// <summary>
        /// Holds the list given to the constructor, so Count() and ElementAt() in Name run against
        /// that list.
        /// </summary>
        private IEnumerable<StructureObject> mObjects;
        private IEnumerable<IPoint3D> mBoundary;
        private IPolygon3D mOuterBoundary;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public PunchingShearGroup(IReadOnlyList<StructureObject> objects,
            IEnumerable<IPoint3D> boundary,
            IPolygon3D outBoundary)
        {
            // Only objects and boundary are asserted; outBoundary is stored without any check.
            IXRARIX.Core.Utility.Debugging.AssertObject(objects, "bad objects in punching shear group");
            IXRARIX.Core.Utility.Debugging.AssertObject(boundary, "bad boundary in punching shear group");
            mObjects = objects;
            mBoundary = boundary;
            mOuterBoundary = outBoundary;
        }

        public string Name {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get {
                // A group with exactly one object takes that object's name, whatever its type.
                if (mObjects.Count() == 1) {
                    return mObjects.ElementAt(0).Name;
                }

                int nPileSupports = PointSupports.Count();
                int nLoadPoints = LoadPoints.Count();
                int nWalls = Walls.Count();
                // Objects that are none of the three types add nothing to nTotal. For example, a
                // group of two objects of some other type returns "Empty group".
                int nTotal = nPileSupports + nLoadPoints + nWalls;
                if (nTotal == 0) {
                    return "Empty group";
                }

                // Unlike the Centroid property, this builds the polygon from Boundary without
                // first checking the point count or IsWellDefined.
                var poly = new Polygon3D(Boundary);
                // Example: two point supports and one load point give nTotal = 3, which matches
                // none of the single-kind counts, so the label is "Mixed Group @ " followed by the
                // centroid.
                if (nPileSupports == nTotal) {
                    return "Pile Group @ " + poly.Centroid.PrintXY();
                } else if (nLoadPoints == nTotal) {
                    return "Load Point Group @ " + poly.Centroid.PrintXY();
                } else if (nWalls == nTotal) {
                    return "Line Support Group @ " + poly.Centroid.PrintXY();
                } else {
                    return "Mixed Group @ " + poly.Centroid.PrintXY();
                }
            }
        }

        public IEnumerable<PointSupport> PointSupports {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get {
                // Items keep the order they have in the stored object sequence.
                var result = new List<PointSupport>();
                foreach (var structObj in mObjects) {
                    if (structObj is PointSupport pileSupport) {
                        result.Add(pileSupport);
                    }
                }
                return result;
            }
        }

        public IEnumerable<LoadPoint> LoadPoints {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get {
                var result = new List<LoadPoint>();
                foreach (var structObj in mObjects) {
                    if (structObj is LoadPoint loadPoint) {
                        result.Add(loadPoint);
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Every Member in the group is returned.
        /// </summary>
        public IEnumerable<Member> Walls {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get {
                var result = new List<Member>();
                foreach (var structObj in mObjects) {
                    if (structObj is Member lineSupport) {
                        result.Add(lineSupport);
                    }
                }
                return result;
            }
        }

        public IEnumerable<IPoint3D> Boundary {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get {
                return mBoundary;
            }
        }

        public IPolygon3D ReinforcedBoundary {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get {
                return mOuterBoundary;
            }
        }

        public IEnumerable<StructureObject> Objects {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get {
                return mObjects;
            }
        }

        public double PunchingFullPerimeter {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get {
                // Fewer than three points cannot enclose an area, so such boundaries return 0. An
                // ill-defined polygon also returns 0.
                if (mBoundary != null && mBoundary.Count() > 2) {
                    var polygon = new Polygon3D(mBoundary);
                    if (polygon.IsWellDefined) {
                        return polygon.Perimeter;
                    }
                }
                return 0;
            }
        }

        public IPoint3D Centroid {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get {
                if (mBoundary != null && mBoundary.Count() > 2) {
                    var polygon = new Polygon3D(mBoundary);
                    if (polygon.IsWellDefined) {
                        return polygon.Centroid;
                    }
                }

                // The fallback is the origin, so an empty or degenerate boundary looks the same as
                // a real centroid at (0, 0).
                return new Point3D(0, 0);
            }
        }
    }
}
