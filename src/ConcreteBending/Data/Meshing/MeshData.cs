/*
 * Holds the output of meshing: a frozen Mesh plus immutable arrays of meshed nodes and plates,
 * exposed read-only as base Node and Plate lists. DeepClone copies the nodes and plates by writing
 * them to an in-memory stream with Write and rebuilding them with Read, which registers each
 * rebuilt object with the project reference. The Mesh itself is passed to the clone as the same
 * instance, which is why it must already be frozen.
 */
using System.Collections.Generic;
using System.IO;
using IXRARIX.ConcreteBending.Data.Structure;
using IXRARIX.ConcreteBending.Data.Structure.Model;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Mesher;
using IXRARIX.Core.Utility;
using System.Collections.Immutable;

namespace IXRARIX.ConcreteBending.Data.Meshing
{
	public class MeshData
	{
		private readonly ImmutableArray<MeshedNode> mNodes;
		private readonly ImmutableArray<MeshedPlate> mPlates;
		private readonly Mesh mBasicMesh;

		public MeshData(Mesh mesh, IEnumerable<MeshedNode> nodes, IEnumerable<MeshedPlate> plates)
		{
			Debugging.AssertCondition(mesh.IsFrozen, "mesh should be frozen in MeshData");
			mBasicMesh = mesh;
			// ToImmutableArray takes a snapshot, so later changes to the caller's sequences do not
			// reach this instance.
			mNodes = ImmutableArray.ToImmutableArray(nodes);
			mPlates = ImmutableArray.ToImmutableArray(plates);
		}

		public IReadOnlyList<Node> DataNodes => mNodes;

		public IReadOnlyList<Plate> DataPlates => mPlates;

		public Mesh BasicMesh => mBasicMesh;

		public MeshData DeepClone(IReadReference project) 
		{
			MeshData clonedMesh = null;
			using (var stream = new MemoryStream()) {
				var writer = new BinaryWriter(stream);
				Write(writer);

				// Rewinds so that reading starts at the node count, the first value Write put out.
				stream.Seek(0, SeekOrigin.Begin);
				var reader = new BinaryReader(stream);
				Debugging.AssertCondition(mBasicMesh.IsFrozen, "Mesh should be frozen in MeshData.DeepClone");
				Read(reader, project, out var nodes, out var plates);

				// Only the nodes and plates are new objects; the clone shares this instance's
				// Mesh.
				clonedMesh = new MeshData(mBasicMesh, nodes, plates);
			}
			return clonedMesh;
		} 

		private void Write(BinaryWriter stream)
		{
			stream.Write(mNodes.Length);
			foreach (var node in mNodes)
				node.Write(stream);

			stream.Write(mPlates.Length);
			foreach (var plate in mPlates)
				plate.Write(stream);
		}

		/// <summary>
		/// Mirrors Write exactly: node count and nodes, then plate count and plates, so every node
		/// is read and registered with the project before any plate is read.
		/// </summary>
		private static void Read(BinaryReader stream, IReadReference project, out List<MeshedNode> nodes, out List<MeshedPlate> plates)
		{
			nodes = new List<MeshedNode>();
			int num = stream.ReadInt32();
			for (int i = 0; i < num; i++)
			{
				MeshedNode node = new MeshedNode();
				node.Read(stream, project);
				nodes.Add(node);
				project.SetObject(node);
			}

			plates = new List<MeshedPlate>();
			num = stream.ReadInt32();
			for (int i = 0; i < num; i++)
			{
				MeshedPlate plate = new MeshedPlate();
				plate.Read(stream, project);
				plates.Add(plate);
				project.SetObject(plate);
			}
		}
	}
}
