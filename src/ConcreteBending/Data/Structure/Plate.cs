/*
 * A structural plate element with three or four nodes, holding a thickness, a membrane-only flag,
 * a material and release flags for each node. The plate subscribes to each referenced node's
 * ChangeEvent. When a node moves, the plate drops its lazily built boundary polygon and
 * transformation. When a node is deleted, the plate shrinks and then either reports a modification
 * or asks for its own deletion. Most geometric queries forward to the cached Polygon3D boundary.
 * The plate saves and loads itself in a versioned binary layout and converts to an FEA plate with
 * a scaled elastic modulus.
 */
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Engineering.Plate;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Data;
using IXRARIX.Data.Materials;
using IXRARIX.FEA.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Material = IXRARIX.Data.Materials.Material;

namespace IXRARIX.ConcreteBending.Data.Structure
{
	public partial class Plate : StructureObject, IPlate, IPoly, IPolygon3D
	{
		// ensure graphics object is constructed
		public static Action<Plate> GraphicsFactory;

		/// <summary>
		/// Holds three or four nodes, and each non-null entry has OnReferenceNotification attached
		/// to its ChangeEvent, so any code that replaces an entry must detach the old handler and
		/// attach the new one.
		/// </summary>
		private Node[] mReferencedNodes;
		/// <summary>
		/// Release flags indexed by node position; there are always four slots even for a triangle,
		/// which Write and Read rely on, while Release, IsReleased and HasReleases look only at the
		/// first NodeCount slots.
		/// </summary>
		public PlateReleases[] mReleases = new PlateReleases[4];

		private double mThickness;
		private bool mMembraneOnly;
		private Material mMaterial;

		public Plate()
			: base("new plate")
		{
			// All three slots start null and are filled later through ReferencedNode(index, node).
			mReferencedNodes = new Node[3]; // we can add, change, and remove nodes once created
			mThickness = 3;
			mMembraneOnly = false;
			mMaterial = Concrete.Default;
			// Clears the cached boundary and transform so the first geometric query rebuilds them
			// from the nodes.
			ResetCachedData();
		}

		public Plate(string name, IEnumerable<Node> nodes, double thickness, bool membraneOnly, Material mat)
			: base(name)
		{
			Debugging.AssertObject(nodes, "nodes sent to Plate");
			// Null entries are skipped, so a sequence of five items with one null counts as four
			// nodes.
			int numNodes = nodes.Count(n => n != null);
			Debugging.AssertCondition(numNodes == 3 || numNodes == 4, "plates can only have 3 or 4 nodes");
			mReferencedNodes = new Node[numNodes];
			int index = 0;
			foreach (var node in nodes)
			{
				if (node != null)
				{
					mReferencedNodes[index++] = node;
					// Subscribing lets node moves and node deletion reach OnReferenceNotification.
					node.ChangeEvent += OnReferenceNotification;
				}
			}
			mThickness = thickness;
			mMembraneOnly = membraneOnly;
			mMaterial = mat;
			ResetCachedData();
		}

		// copy constructor
		public Plate(Plate p)
			: base(p)
		{
			int numNodes = p.mReferencedNodes.Length;
			// Copy walks this array to detach old handlers before it replaces the array, so the
			// array must exist; its null slots are skipped there.
			mReferencedNodes = new Node[numNodes];
			Copy(p);
		}

		IPolygon3D IPolygon3D.Clone()
		{
			return new Plate(this);
		}

		// reversible method to construct patterns
		public static Plate BuildFromTemplate(IEnumerable<Node> nodes, string name, Plate template)
		{
			Plate p;
			// With no nodes, the result is a default three-slot plate with empty slots, given only
			// the name and the template's properties.
			if (nodes != null)
			{
				p = new Plate(name, nodes, template.mThickness, template.mMembraneOnly, template.mMaterial);
			}
			else
			{
				p = new Plate();
				p.Name = name;
			}
			// A null template material leaves whatever material the constructor set, which is
			// Concrete.Default on the node-less path.
			if (template.mMaterial != null)
				p.mMaterial = template.mMaterial;
			p.mThickness = template.mThickness;
			p.mMembraneOnly = template.mMembraneOnly;
			// The release array is cloned from the template, so each plate can change releases
			// independently.
			p.mReleases = (PlateReleases[])template.mReleases.Clone();
			return p;
		}

		public IReadOnlyList<Node> ReferencedNodes
		{
			get
			{
				// Exposes the internal array as a read-only view; node replacement should go
				// through ReferencedNode(index, node) so subscriptions and caches stay in step.
				return mReferencedNodes;
			}
		}

		public Node ReferencedNode(int index)
		{
			// An index past the node count, such as 3 on a triangle, returns null instead of
			// throwing.
			if (index < mReferencedNodes.Length)
				return mReferencedNodes[index];
			return null;
		}

		public void ReferencedNode(int index, Node node)
		{
			CheckID();
			// An existing slot swaps its event subscription; index 3 with a non-null node turns a
			// triangle into a quad; any other index is ignored.
			if (index < mReferencedNodes.Length)
			{
				// remove old node
				if (mReferencedNodes[index] != null)
					mReferencedNodes[index].ChangeEvent -= OnReferenceNotification;

				// add node at index
				mReferencedNodes[index] = node;
				mReferencedNodes[index].ChangeEvent += OnReferenceNotification;
				ResetCachedData();
			}
			else if (index == 3 && mReferencedNodes.Count() == 3 && node != null)
			{
				// this is changing a triangle into a quad
				List<Node> quadNodes = mReferencedNodes.ToList();
				// Only the node array grows, and mReleases keeps its four slots, so the new fourth
				// node takes whatever flag was already in slot 3.
				mReferencedNodes = new Node[4];
				for (int i = 0; i < 3; i++)
					mReferencedNodes[i] = quadNodes[i];
				mReferencedNodes[3] = node;
				mReferencedNodes[3].ChangeEvent += OnReferenceNotification;
				ResetCachedData();
			}
		}

		public Material Material
		{
			get
			{
				return mMaterial;
			}
			set
			{
				CheckID();
				mMaterial = value;
			}
		}

		public double Thickness
		{
			get
			{
				return mThickness;
			}
			set
			{
				CheckID();
				mThickness = value;
			}
		}

		public bool MembraneOnly
		{
			get
			{
				return mMembraneOnly;
			}
			set
			{
				CheckID();
				mMembraneOnly = value;
			}
		}

		// ----------------------
		// Calculated Properties
		// ----------------------

		public bool IsATriangle
		{
			get { return mReferencedNodes.Length == 3; }
		}

		public int NodeCount
		{
			get { return mReferencedNodes.Length; }
		}

		public double SurfaceArea
		{
			get { return mBoundary.Area; }
		}

		public double Weight
		{
			// Unit weight times area times thickness; for example, Gamma 0.15, area 10 and
			// thickness 0.5 give 0.75 in the material's units.
			get { return mMaterial.Gamma * mBoundary.Area * mThickness; }
		}

		public IVector3D LocalX
		{
			get { return mTransformationMatrix.LocalX; }
		}

		public IVector3D LocalY
		{
			get { return mTransformationMatrix.LocalY; }
		}

		public IVector3D LocalZ
		{
			get { return mTransformationMatrix.LocalZ; }
		}

		private Polygon3D mBoundary
		{
			get
			{
				// Can stay null when the nodes cannot form a polygon; IsValid tests for that,
				// while the IPolygon3D members below dereference it directly.
				if (mCachedBoundary == null)
					mCachedBoundary = TryConstructPolygon3D();
				return mCachedBoundary;
			}
		}

		private Polygon3D TryConstructPolygon3D()
		{
			return Polygon3D.TryConstructPolygon3D(mReferencedNodes);
		}

		// ensure calculated properties are calculated. readonly. not saved
		private ImmutableTransformation mTransformationMatrix
		{
			get
			{
				// Built once from PlanarTransformationMatrix and reused until ResetCachedData
				// clears it.
				if (mCachedTransformMatrix == null)
				{
					mCachedTransformMatrix = this.PlanarTransformationMatrix();
				}
				return mCachedTransformMatrix;
			}
		}

		// -----------------
		// Get Methods
		// -----------------

		protected override void CreateVisual()
		{
			// The static hook must be assigned before visuals are created, because invoking a null
			// delegate throws.
			GraphicsFactory(this);
		}

		// method called after construction to validate the resulting object
		// returns null if valid, otherwise an explanation of what is invalid
		public override string IsValid()
		{
			// Checks run in order and the first failure is returned: boundary, thickness,
			// duplicate nodes, then stability.
			if (mBoundary == null)
				return "Invalid plate boundary";
			if (mThickness <= 0)
				return "Thickness must be positive";
			for (int i = 0; i < mReferencedNodes.Length; i++)
			{
				for (int j = i + 1; j < mReferencedNodes.Length; j++)
				{
					Node n1 = mReferencedNodes[i];
					Node n2 = mReferencedNodes[j];
					// Every pair is compared once; nodes A, B, A fail on the pair (0, 2).
					if (n1 == n2)
						return "Plate nodes must be unique";
				}
			}
			if (!IsStable())
				return "Releases make plate unstable";
			return null;
		}

		public override void PrivateProjectAssignment(IBaseData idata)
		{
			Plate p = idata as Plate;
			base.PrivateProjectAssignment(p);
			Copy(p);
		}

		public override void PrivateProjectDelete()
		{
			base.PrivateProjectDelete();
			foreach (Node node in mReferencedNodes)
				node.ChangeEvent -= OnReferenceNotification;
		}

		protected override void OnReferenceNotification(object sender, DataChangeEventArgs args)
		{
			// Only plates with an ID above -1 react; all other notifications are ignored.
			if (ID > -1)
			{
				if (args.State == DataState.NeedsDelete)
				{
					Node n = sender as Node;
					if (n != null)
					{
						// remove the node, first copying the old nodes
						int originalSize = mReferencedNodes.Length;
						// Removing C from quad A, B, C, D with flags r0 to r3 gives nodes A, B, D
						// and flags r0, r1, r3, None, so each remaining node keeps its own
						// release.
						Node[] oldNodes = new Node[originalSize - 1];
						PlateReleases[] releases = new PlateReleases[4];
						int ctr = 0;
						int k = 0;
						foreach (Node node in mReferencedNodes)
						{
							if (node != n)
							{
								releases[ctr] = mReleases[k];
								oldNodes[ctr++] = node;
							}
							k++;
						}
						mReleases = releases;
						// re-copy new nodes without a node
						mReferencedNodes = new Node[originalSize-1];
						oldNodes.CopyTo(mReferencedNodes, 0);
						// The deleted node is no longer referenced, so its handler is detached.
						n.ChangeEvent -= OnReferenceNotification;
						ResetCachedData();
						// A plate that still passes IsValid, such as a quad reduced to a valid
						// triangle, reports a modification; otherwise it requests its own
						// deletion.
						if (IsValid() == null)
							NotifyModify(args);
						else
							NotifyDelete(args);
					}
				}
				else if (args.State == DataState.Modified)
				{
					// check if we really need to update boundary.  worried about performance here.
					bool haveToUpdate = HaveToUpdate();
					// HaveToUpdate skips cache resets and notifications when the node change left
					// the boundary in the same location.
					if (haveToUpdate)
					{
						ResetCachedData();
						// A moved node that makes the plate invalid marks the plate invalid rather
						// than deleting it.
						if (IsValid() == null)
							NotifyModify(args);
						else
							NotifyInvalid(args);
					}
				}
				else
				{
					// States other than deletion and modification fall through to the base
					// handling.
					base.OnReferenceNotification(sender, args);
				}
			}
		}

		// returns true if we can verify that we do need to update the cached values
		// returns false if we cannot construct the new polygon (will be a subsequent error anyhow)
		private bool HaveToUpdate()
		{
			// Without a cached boundary there is nothing to compare, so an update is assumed; a
			// new polygon that cannot be built also forces an update so that IsValid reports it.
			if (mCachedBoundary != null)
			{
				Polygon3D newPoly = TryConstructPolygon3D();
				// if we haven't created the new boundary, we'll have to know (IsValid) 
				return newPoly == null || !newPoly.IsSameLocation(mCachedBoundary);
			}
			return true;
		}

		// special copy for reversible operations (on nodes and plate copy constructors)
		private void Copy(Plate p)
		{
			// Detaching from the current nodes first means a node shared by both plates ends up
			// with exactly one subscription after the loop below.
			foreach (Node node in mReferencedNodes)
			{
				if (node != null)
					node.ChangeEvent -= OnReferenceNotification;
			}
			int count = p.mReferencedNodes.Length;
			mReferencedNodes = new Node[count];
			for (int i = 0; i < count; i++)
			{
				Node n = p.mReferencedNodes[i];
				mReferencedNodes[i] = n;
				if (n != null)
					n.ChangeEvent += OnReferenceNotification;
			}
			mThickness = p.mThickness;
			mMembraneOnly = p.mMembraneOnly;
			mMaterial = p.mMaterial;
			// Cloning the array means later Release calls on either plate leave the other plate
			// unchanged.
			mReleases = (PlateReleases[])p.mReleases.Clone();
			ResetCachedData();
		}

		// -----------------
		// External Files
		// -----------------

		public override void Write(BinaryWriter stream)
		{
			// The same version stamp is written first and last; Read checks the first with
			// CheckVersion and the last with DoubleCheckVersion, which catches a misaligned
			// stream.
			int version = 20170622;
			stream.Write(version);
			base.Write(stream);
			stream.Write(mThickness);
			stream.Write(mMembraneOnly);
			// The count and the IDs both skip null slots, so only real nodes are stored; Read then
			// asserts there are three or four.
			stream.Write((Int16)mReferencedNodes.Count(n => n != null));
			foreach (Node node in mReferencedNodes)
			{
				if (node != null)
					stream.Write(node.ID);
			}
			MaterialFactory.Write(stream, mMaterial);
			// Four release values are written whatever the node count, matching the four that Read
			// expects.
			for (int i = 0; i < 4; i++)
				stream.Write((int)mReleases[i]);
			stream.Write(version);
		}

		public override void Read(BinaryReader stream, IReadReference project)
		{
			int version = ReadFile.CheckVersion(stream, "Plate", 20170622);
			base.Read(stream, project);
			mThickness = stream.ReadDouble();
			mMembraneOnly = stream.ReadBoolean();
			int numNodes = stream.ReadInt16();
			Debugging.AssertCondition(numNodes == 3 || numNodes == 4, "plates can only have three or four nodes");
			mReferencedNodes = new Node[numNodes];
			for (int i = 0; i < numNodes; i++)
			{
				int nodeID = stream.ReadInt32();
				// Each node ID must already be resolvable in the project when the plate is read.
				Node n = project.FindObjectByID<Node>(nodeID);
				n.ChangeEvent += OnReferenceNotification;
				mReferencedNodes[i] = n;
			}
			mMaterial = MaterialFactory.Read(stream);
			// Files with an older stamp have no release block, so they get four None flags.
			if (version >= 20151008)
			{
				for (int i = 0; i < 4; i++)
					mReleases[i] = (PlateReleases)stream.ReadInt32();
			}
			else
			{
				mReleases = new PlateReleases[4];
			}
			ReadFile.DoubleCheckVersion(stream, version);
			ResetCachedData();
		}

		// -----------------
		// FEA Items
		// -----------------

		public IXRARIX.FEA.Model.Plate ToFEA(IXRARIX.FEA.Model.Node[] nodes, double eFactor)
		{
			// The caller must pass as many non-null FEA nodes as this plate references.
			Debugging.AssertCondition(nodes.Count(n => n != null) == mReferencedNodes.Length,
				"wrong number of nodes sent to Plate.ToFEA");
			// A new FEA material scales only E; for example, E 3600 with eFactor 0.5 gives 1800,
			// while Nu, Alpha and Gamma pass through and this plate's material is left unchanged.
			var m = new IXRARIX.FEA.Model.Material(mMaterial.ShortName, mMaterial.E * eFactor, mMaterial.Nu, mMaterial.Alpha, mMaterial.Gamma);
			var ip = this.ToImmutable();
			return new IXRARIX.FEA.Model.Plate(ip, nodes, m, mMembraneOnly, mReleases);
		}

		// -----------------------
		// Geometry Calculations (methods)
		// -----------------------

		private void ResetCachedData()
		{
			// Called after every node or copy change; both caches are rebuilt lazily on their next
			// access.
			mCachedBoundary = null;
			mCachedTransformMatrix = null;
		}

		private Polygon3D mCachedBoundary;
		private ImmutableTransformation mCachedTransformMatrix;

		#region Implementation of IPolygon3D

		/// <summary>
		/// Each IPolygon3D member below forwards to the cached boundary, so it reflects the current
		/// node positions once the caches have been reset.
		/// </summary>
		public double Area
		{
			get { return mBoundary.Area; }
		}
		public bool IsWellDefined
		{
			get { return mBoundary.IsWellDefined; }
		}
		public bool HasClockwiseOrdering
		{
			get { return mBoundary.HasClockwiseOrdering; }
		}
		public int CornerCount
		{
			get { return mBoundary.CornerCount; }
		}
		public int SideCount
		{
			get { return mBoundary.SideCount; }
		}
		public double Perimeter
		{
			get { return mBoundary.Perimeter; }
		}
		public double MaximumLengthX
		{
			get { return mBoundary.MaximumLengthX; }
		}
		public double MaximumLengthY
		{
			get { return mBoundary.MaximumLengthY; }
		}
		public double MaximumLengthZ
		{
			get { return mBoundary.MaximumLengthZ; }
		}
		public Plane3D Plane
		{
			get { return mBoundary.Plane; }
		}
		public double ShortestSide
		{
			get { return mBoundary.ShortestSide; }
		}
		public double LongestSide
		{
			get { return mBoundary.LongestSide; }
		}
		public IPoint3D Centroid
		{
			get { return mBoundary.Centroid; }
		}
		public IReadOnlyList<IPoint3D> CornerPoints
		{
			get { return mBoundary.CornerPoints; }
		}
		public IVector3D Normal
		{
			get { return mBoundary.Normal; }
		}
		public double CloseTolerance
		{
			get { return mBoundary.CloseTolerance; }
		}
		public IPoint3D Corner(int index)
		{
			return mBoundary.Corner(index);
		}
		public ILine3D Side(int index)
		{
			return mBoundary.Side(index);
		}
		public IEnumerable<ILine3D> Sides
		{
			get { return mBoundary.Sides; }
		}

		#endregion

		public bool IsPointOnBoundary(IPoint3D point, double? toleranceOverride = default(double?))
		{
			return mBoundary.IsPointOnBoundary(point, toleranceOverride);
		}

		public bool IsPointContained(IPoint3D pt, bool includeSides, double? toleranceOverride = null)
		{
			return mBoundary.IsPointContained(pt, includeSides, toleranceOverride);
		}

		public bool IsPointContained(IPoint3D point, bool includeSides, out bool wasSideHit, out bool wasCornerHit,
			out int hitIndex, double lineHitTolerance)
		{
			return mBoundary.IsPointContained(point, includeSides, out wasSideHit, out wasCornerHit, out hitIndex, lineHitTolerance);
		}

		public bool IsPolygonContained(IPolygon3D polygon, bool includeSides)
		{
			return mBoundary.IsPolygonContained(polygon, includeSides);
		}

		public Point3D SegmentIntersection(ILine3D line, bool includeSides, bool includeCorners)
		{
			return mBoundary.SegmentIntersection(line, includeSides, includeCorners);
		}

		public Point3D InfiniteIntersection(ILine3D line, bool includeSides)
		{
			return mBoundary.InfiniteIntersection(line, includeSides);
		}

		public List<double> GetAllBoundaryCrossings(ILine3D line, bool includeSides)
		{
			return mBoundary.GetAllBoundaryCrossings(line, includeSides);
		}

		public bool IsSameLocation(IPolygon3D polygon)
		{
			return mBoundary.IsSameLocation(polygon);
		}

		public bool Overlaps(IPolygon3D polygon)
		{
			return mBoundary.Overlaps(polygon);
		}

		public IPoint3D OutwardRayCrossing(IPoint3D insidePoint, double angleWFromXCCWPositive)
		{
			return mBoundary.OutwardRayCrossing(insidePoint, angleWFromXCCWPositive);
		}

		public double S(IPoint3D pointOnBoundary)
		{
			return mBoundary.S(pointOnBoundary);
		}

		// -----------------
		// Axial Releases
		// -----------------

		public PlateReleases Release(int iNode)
		{
			// An out-of-range index returns None, so index 3 on a triangle gives None even though
			// slot 3 exists.
			if (iNode >= 0 && iNode < NodeCount)
				return mReleases[iNode];
			return PlateReleases.None;
		}

		public bool IsReleased(int iNode, GlobalDOF dof)
		{
			// Short-circuiting ensures an out-of-range index never reads the array.
			return iNode >= 0 && iNode < NodeCount && mReleases[iNode].HasFlag(dof.ReleaseFromDOF());
		}

		/// <summary>
		/// The direction is released or fixed as asked; if the result is unstable the previous array
		/// is restored and false is returned.
		/// </summary>
		public bool Release(int iNode, GlobalDOF dir, bool release)
		{
			// A snapshot taken before the change is restored if the new flags are unstable.
			PlateReleases[] origRelease = (PlateReleases[])mReleases.Clone();
			if (iNode >= 0 && iNode < NodeCount)
			{
				// XOR runs only after the flag is confirmed set, so here it acts as a clear; a
				// request that matches the current state changes nothing but still returns the
				// stability result.
				if (release && !IsReleased(iNode, dir))
					mReleases[iNode] |= dir.ReleaseFromDOF();
				else if (!release && IsReleased(iNode, dir))
					mReleases[iNode] ^= dir.ReleaseFromDOF();
				if (!IsStable())
				{
					mReleases = origRelease;
					return false;
				}
				return true;
			}
			// An out-of-range index returns false and leaves the flags untouched.
			return false;
		}

		public bool HasReleases
		{
			get
			{
				for (int i = 0; i < NodeCount; i++)
				{
					if (mReleases[i] != PlateReleases.None)
						return true;
				}
				return false;
			}
		}

		public bool IsStable()
		{
			// With no flags set anywhere, the plate counts as stable without calling the FEA
			// check; otherwise all four flags go to that check.
			return mReleases.Any(r => r != PlateReleases.None) ? IXRARIX.FEA.Model.Plate.IsStable(ReferencedNodes, mReleases) : true;
		}
	}
}
