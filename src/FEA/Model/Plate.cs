/*
 * Models a triangular or quadrilateral plate element of the analysis model. It ties an immutable
 * shape record to the model's node objects, a material, a membrane-only flag and one release set
 * per corner. SetupAreaSideInformation later links the plate to its owning model area and records
 * which of that area's sides its corner nodes lie on, and the engine attaches its own element
 * through SetEngineObject. Release queries read the per-corner flag sets, and the static IsStable
 * checks whether a proposed set of corner releases leaves the plate free to translate or spin as a
 * whole.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Engineering.Plate;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Utility;

namespace IXRARIX.FEA.Model
{
    public static class PlateReleaseExtensions
    {
        /// <summary>
        /// Maps a single global degree of freedom to the matching release flag; any other value
        /// maps to PlateReleases.None.
        /// </summary>
        public static PlateReleases ReleaseFromDOF(this GlobalDOF dof)
        {
            switch (dof)
            {
                case GlobalDOF.DX:
                    return PlateReleases.Dx;
                case GlobalDOF.DY:
                    return PlateReleases.Dy;
                case GlobalDOF.DZ:
                    return PlateReleases.Dz;
                case GlobalDOF.RX:
                    return PlateReleases.Rx;
                case GlobalDOF.RY:
                    return PlateReleases.Ry;
                case GlobalDOF.RZ:
                    return PlateReleases.Rz;
                default:
                    return PlateReleases.None;
            }
        }
    }

    /// <summary>
    /// Represents a finite element.
    /// Can be triangular of quadrilateral.
    /// </summary>
    public class Plate : FEAData, IPlate
    {
        private readonly ImmutablePlate mImmutablePlate;
        private readonly ImmutableArray<Node> mNodes;
        private readonly Material mMaterial;
        private readonly bool mIsMembraneOnly;
        private readonly ImmutableList<PlateReleases> mReleases;
        private readonly Lazy<ImmutableBox> mBounds;
        private ModelArea mAreaOwner;
        private AreaSide[] mAreaSides;

        /// <summary>
        /// A plate on the given nodes (a triangle leaves the fourth one out or null), with the
        /// shape and thickness of plate and the end releases of each node.
        /// </summary>
        public Plate(ImmutablePlate plate, Node[] nodes, Material material, bool isMembraneOnly, IEnumerable<PlateReleases> releases)
            : base(plate.Name)
        {
            Debugging.AssertObject(material, "material sent to Plate");
            mImmutablePlate = plate;
            // Null entries are dropped, so a triangle passed with a null fourth node stores three
            // nodes and NodeCount is 3.
            mNodes = nodes.Where(n => n != null).ToImmutableArray();
            mMaterial = material;
            mIsMembraneOnly = isMembraneOnly;
            // Releases are padded with the enum's default value up to four entries, so every
            // corner index below four has an entry even when fewer or no releases are given.
            var r = (releases ?? Enumerable.Empty<PlateReleases>()).ToList();
            while (r.Count < 4)
                r.Add(default(PlateReleases));
            mReleases = r.ToImmutableList();
            // The bounding box is built from the node positions on first use of Bounds and then
            // kept.
            mBounds = new Lazy<ImmutableBox>(() => new ImmutableBox(mNodes.Cast<IPoint3D>()));
            // Four slots, one per possible side found by SetupAreaSideInformation; unused slots
            // stay null.
            mAreaSides = new AreaSide[4];
        }


        public double Thickness
        {
            get { return mImmutablePlate.Thickness; }
        }

        public bool IsATriangle => mImmutablePlate.IsATriangle();


        public Material Material
        {
            get { return mMaterial; }
        }

        public double Area => mImmutablePlate.Area;

        public IVector3D Normal => mImmutablePlate.Normal;
        
        public double Volume => Area*Thickness;

        public double Weight => mMaterial.Gamma*Volume;

        public IPoint3D Centroid => mImmutablePlate.Centroid;

        public bool IsNonlinear => false;

        public int NodeCount => mNodes.Length;

        public bool IsMembraneOnly => mIsMembraneOnly;

        public IReadOnlyList<Node> Nodes => mNodes;

        IReadOnlyList<IPoint3D> IPoly.CornerPoints => Nodes;

        ///----------------------------------------------------------------------------
        public string Name => ProductID;

        ///----------------------------------------------------------------------------
        public bool IsAreaOwned => mAreaOwner != null;

        ///----------------------------------------------------------------------------
        public IBox3D Bounds => mBounds.Value;

        ///----------------------------------------------------------------------------
        public ModelArea AreaOwner
        {
            get { return mAreaOwner; }
            set { mAreaOwner = value; }
        }

        ///----------------------------------------------------------------------------
        public bool HaveAreaSides
        {
            get
            {
                // Only the first NodeCount slots are checked, so a triangle ignores the fourth
                // slot.
                for (int i = 0; i < NodeCount; i++)
                {
                    if (mAreaSides[i] != null)
                        return true;
                }
                return false;
            }
        }
        ///----------------------------------------------------------------------------
        public AreaSide[] AreaSides => mAreaSides;

        public Node Node(int zeroIndex)
        {
            // On a triangle the missing fourth corner reads as null; other indices past the stored
            // nodes go straight to the array.
            if (IsATriangle && zeroIndex == 3)
                return null;
            return mNodes[zeroIndex];
        }

        /// <summary>
        /// The analysis element made for this plate by the engine's element setup.
        /// </summary>
        public IXRARIX.FEA.Engine.EngineObject EngineObject { get; private set; }

        /// <summary>
        /// Called by the engine's element setup; outside the assembly EngineObject is read-only.
        /// </summary>
        internal void SetEngineObject(IXRARIX.FEA.Engine.EngineObject engineObject)
        {
            EngineObject = engineObject;
        }

        public ImmutablePlate ToImmutable()
        {
            return mImmutablePlate;
        }

        ///----------------------------------------------------------------------------
        public void SetupAreaSideInformation(ModelArea owner)
        {
            // Each call replaces the owner and rebuilds the side list from scratch.
            Debugging.AssertCondition(owner != null, "owner does not exist");
            mAreaOwner = owner;

            // Find all the area sides that contain this element
            for (int i = 0; i < 4; i++)
                mAreaSides[i] = null;

            // Starts at -1 because it is incremented before use, so the first side found goes into
            // slot 0.
            int sidesFound = -1;
            foreach (Node n in mNodes)
            {
                ETAdvancedAreaHit edge = ETAdvancedAreaHit.NOT_ON_PLANE;
                if (n != null)
                    edge = owner.Area.AdvancedHitTest(n);
                // Only nodes that lie on the outer boundary or a hole boundary, at a corner or
                // along an edge, can touch an area side; interior nodes are skipped.
                if (edge == ETAdvancedAreaHit.BOUNDARY_CORNER_HIT ||
                    edge == ETAdvancedAreaHit.HOLE_CORNER_HIT ||
                    edge == ETAdvancedAreaHit.ON_BOUNDARY_HIT ||
                    edge == ETAdvancedAreaHit.ON_HOLE_BOUNDARY_HIT)
                {
                    for (int k = 0; k < owner.AreaSides(); k++)
                    {
                        AreaSide side = owner.AreaSide(k);
                        if (side != null)
                        {
                            if (owner.SideContains(k, n))
                            {
                                // A side shared by several nodes of this plate is recorded once.
                                if (!mAreaSides.Contains(side))
                                {
                                    ++sidesFound;
                                    // At most four distinct sides are kept; any further ones still
                                    // raise the count but are not stored.
                                    if (sidesFound < mAreaSides.Length)
                                        mAreaSides[sidesFound] = side;
                                }
                            }
                        }
                    }
                }
            }
        }

        ///----------------------------------------------------------------------------
        public PlateReleases Releases(int nodeIndex)
        {
            // An index outside the stored nodes reads as no release.
            if (nodeIndex >= 0 && nodeIndex < NodeCount)
                return mReleases[nodeIndex];
            else
                return PlateReleases.None;
        }

        public bool IsReleased(int node, GlobalDOF d)
        {
            // An index outside the stored nodes is reported as not released.
            return node >= 0 && node < NodeCount && mReleases[node].HasFlag(PlateReleaseExtensions.ReleaseFromDOF(d));
        }


        /// <summary>
        /// Checks all n entries in list for stability; some nodes may have releases but this function checks for an overall set that
        /// indicates a stable release condition.
        /// </summary>
        public static bool IsStable(IEnumerable<IPoint3D> nodes, PlateReleases[] releases)
        {
            // With no releases, or a count that does not match the nodes, nothing can be checked
            // and the set is treated as stable.
            if (releases == null || releases.Length != nodes.Count())
                return true;

            // One fully fixed corner is enough to hold the plate.
            if (releases.Any(r => r == PlateReleases.None))
                return true;

            // If every corner frees the same translation, nothing resists movement in that
            // direction.
            if (releases.All(r => r.HasFlag(PlateReleases.Dx)))
                return false;

            if (releases.All(r => r.HasFlag(PlateReleases.Dy)))
                return false;

            if (releases.All(r => r.HasFlag(PlateReleases.Dz)))
                return false;

            // If every corner frees rotation about X, the plate can still be held by corners that
            // keep Dy and are spread in Z, or corners that keep Dz and are spread in Y. For
            // example, two corners keeping Dy at Z = 0 and Z = 2 give a spread of 2, which counts
            // as covered.
            if (releases.All(r => r.HasFlag(PlateReleases.Rx)))
            {
                bool covered = false;
                if (releaseBounds(nodes, releases, PlateReleases.Dy).Z > 0)
                    covered = true; // see if Dz and Dy counters are covered

                if (!covered && releaseBounds(nodes, releases, PlateReleases.Dz).Y > 0)
                    covered = true;
                if (!covered)
                    return false;
            }
            if (releases.All(r => r.HasFlag(PlateReleases.Ry)))
            {
                bool covered = false;
                if (releaseBounds(nodes, releases, PlateReleases.Dx).Z > 0)
                    covered = true; // see if Dx and Dz are covered

                if (!covered && releaseBounds(nodes, releases, PlateReleases.Dz).X > 0)
                    covered = true;
                if (!covered)
                    return false;
            }
            if (releases.All(r => r.HasFlag(PlateReleases.Rz)))
            {
                bool covered = false;
                if (releaseBounds(nodes, releases, PlateReleases.Dx).Y > 0)
                    covered = true; // see if Dx and Dy are covered

                if (!covered && releaseBounds(nodes, releases, PlateReleases.Dy).X > 0)
                    covered = true;
                if (!covered)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Returns, per axis, the spread (max minus min) of the nodes that do not carry the given
        /// release. If no node qualifies, the spreads stay at -1e10 - 1e10 = -2e10; a single node
        /// gives 0. Both fail the &gt; 0 tests in IsStable.
        /// </summary>
        private static IPoint3D releaseBounds(IEnumerable<IPoint3D> nodes, PlateReleases[] releases, PlateReleases release)
        {
            Debugging.AssertCondition(releases.Length == nodes.Count(), "bad releases");
            // A count mismatch yields zero spread, which IsStable treats as not covered.
            if (releases.Length != nodes.Count())
                return new Point3D(0, 0, 0);
            int i = 0;
            double xMax = -1.0e10;
            double yMax = xMax;
            double zMax = xMax;
            double xMin = 1.0e10;
            double yMin = xMin;
            double zMin = xMin;
            foreach (PlateReleases r in releases)
            {
                if (!r.HasFlag(release))
                {
                    xMax = Math.Max(xMax, nodes.ElementAt(i).X);
                    yMax = Math.Max(yMax, nodes.ElementAt(i).Y);
                    zMax = Math.Max(zMax, nodes.ElementAt(i).Z);
                    xMin = Math.Min(xMin, nodes.ElementAt(i).X);
                    yMin = Math.Min(yMin, nodes.ElementAt(i).Y);
                    zMin = Math.Min(zMin, nodes.ElementAt(i).Z);
                }
                i++;
            }
            return new Point3D(xMax - xMin, yMax - yMin, zMax - zMin);
        }
    }
}
