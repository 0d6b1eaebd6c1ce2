using System;
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;

namespace IXRARIX.Core.Mesher
{
	/// <summary>
	/// A node of a finite element mesh: its place, its index in the mesh and the boundary mark the
	/// mesher gave it (-1 for an interior node it added).
	/// </summary>
	public class MeshNode : IPoint3D
	{
		public MeshNode(int index, int mark, double x, double y, double z)
		{
			Index = index;
			Mark = mark;
			mX = x;
			mY = y;
			mZ = z;
		}

		public int Index { get; internal set; }
		public int Mark { get; }
		public double X => mX;
		public double Y => mY;
		public double Z => mZ;

		internal void MoveTo(double x, double y, double z)
		{
			mX = x;
			mY = y;
			mZ = z;
		}

		public override string ToString()
		{
			return Index + " " + this.Print();
		}

		double mX;
		double mY;
		double mZ;
	}

	/// <summary>
	/// A triangle or quadrilateral of a mesh, its nodes in order, with the id of the area that owns
	/// it and the region mark the mesher gave it.
	/// </summary>
	public class MeshElement
	{
		public MeshElement(int ownerID, int mark, IEnumerable<MeshNode> nodes)
		{
			OwnerID = ownerID;
			Mark = mark;
			mNodes = nodes.ToList();
		}

		public int OwnerID { get; }
		public int Mark { get; }
		public int NodeCount => mNodes.Count;
		public bool IsATriangle => mNodes.Count == 3;
		public IReadOnlyList<MeshNode> CornerPoints => mNodes;

		public MeshNode Node(int index)
		{
			return mNodes[index];
		}

		public double Area => new Polygon3D(mNodes).Area;

		public IPoint3D Centroid => new Polygon3D(mNodes).Centroid;

		readonly List<MeshNode> mNodes;
	}

	/// <summary>
	/// A finite element mesh: nodes and the elements between them. It can be changed until it is
	/// frozen.
	/// </summary>
	public class Mesh
	{
		public Mesh()
		{
			mNodes = new List<MeshNode>();
			mElements = new List<MeshElement>();
		}

		public IReadOnlyList<MeshNode> Nodes => mNodes;
		public IReadOnlyList<MeshElement> Elements => mElements;
		public int NodeCount => mNodes.Count;
		public int ElementCount => mElements.Count;
		public bool IsFrozen => mIsFrozen;

		public MeshNode Node(int index)
		{
			return mNodes[index];
		}

		public MeshElement Element(int index)
		{
			return mElements[index];
		}

		public void Freeze()
		{
			mIsFrozen = true;
		}

		/// <summary>
		/// Adds a node and returns its index.
		/// </summary>
		public int AddVertex(int mark, double x, double y, double z)
		{
			CheckNotFrozen();
			var node = new MeshNode(mNodes.Count, mark, x, y, z);
			mNodes.Add(node);
			return node.Index;
		}

		public void AddTriangle(int ownerID, int mark, int n1, int n2, int n3)
		{
			CheckNotFrozen();
			mElements.Add(new MeshElement(ownerID, mark, new[] { mNodes[n1], mNodes[n2], mNodes[n3] }));
		}

		public void AddQuad(int ownerID, int mark, int n1, int n2, int n3, int n4)
		{
			CheckNotFrozen();
			mElements.Add(new MeshElement(ownerID, mark, new[] { mNodes[n1], mNodes[n2], mNodes[n3], mNodes[n4] }));
		}

		public void RemoveElementAt(int index)
		{
			CheckNotFrozen();
			mElements.RemoveAt(index);
		}

		/// <summary>
		/// Moves every node from the plane's local coordinates to global ones.
		/// </summary>
		public void TransformToGlobal(Plane3D plane)
		{
			CheckNotFrozen();
			foreach (var node in mNodes)
			{
				var global = plane.LocalToGlobal(node.X, node.Y);
				node.MoveTo(global.X, global.Y, global.Z);
			}
		}

		/// <summary>
		/// Adds the other mesh's elements. Its nodes within the tolerance of a node already here
		/// (squared distance within distanceSquaredTolerance) join that node; the others are added.
		/// </summary>
		public void MergeInMesh(Mesh other, double distanceSquaredTolerance, double tolerance, Action checkCancel)
		{
			Debugging.AssertObject(other, "mesh sent to Mesh.MergeInMesh");
			CheckNotFrozen();
			checkCancel = checkCancel ?? (() => { });

			// nodes sorted by x so that only a band of them is searched for each new node
			var sorted = mNodes.OrderBy(n => n.X).ToList();
			var keys = sorted.Select(n => n.X).ToList();
			var map = new int[other.NodeCount];
			foreach (var node in other.Nodes)
			{
				checkCancel();
				int found = -1;
				int start = LowerBound(keys, node.X - tolerance);
				for (int i = start; i < sorted.Count && sorted[i].X <= node.X + tolerance; i++)
				{
					if (sorted[i].DistanceSquaredTo(node) <= distanceSquaredTolerance)
					{
						found = sorted[i].Index;
						break;
					}
				}
				map[node.Index] = found >= 0 ? found : AddVertex(node.Mark, node.X, node.Y, node.Z);
			}

			foreach (var element in other.Elements)
			{
				checkCancel();
				mElements.Add(new MeshElement(element.OwnerID, element.Mark, element.CornerPoints.Select(n => mNodes[map[n.Index]])));
			}
		}

		static int LowerBound(List<double> keys, double value)
		{
			int lo = 0, hi = keys.Count;
			while (lo < hi)
			{
				int mid = (lo + hi) / 2;
				if (keys[mid] < value)
					lo = mid + 1;
				else
					hi = mid;
			}
			return lo;
		}

		void CheckNotFrozen()
		{
			if (mIsFrozen)
				throw new IXRARIXException("A frozen mesh can't be changed");
		}

		readonly List<MeshNode> mNodes;
		readonly List<MeshElement> mElements;
		bool mIsFrozen;
	}
}
