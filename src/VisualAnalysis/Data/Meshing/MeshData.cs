/*
 * Holds a frozen mesh together with immutable lists of its meshed nodes and plates. DeepClone
 * writes the nodes and plates to a memory stream and reads them back as new objects, registering
 * each with the project. The mesh object itself is handed to the clone as-is. Write and Read share
 * one layout: a node count, the nodes, a plate count, then the plates.
 */
using System;
using System.Collections.Immutable;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Mesher;
using IXRARIX.Core.Utility;
using IXRARIX.VisualAnalysis.Data.Structure;

namespace IXRARIX.VisualAnalysis.Data.Meshing
{
    public class MeshData
    {
		private readonly ImmutableList<MeshedNode> mNodes;
		private readonly ImmutableList<MeshedPlate> mPlates;
		private readonly Mesh mBasicMesh;

        public IEnumerable<Node> DataNodes
        {
            get { return mNodes; }
        }

        public IEnumerable<MeshedPlate> DataPlates
        {
            get { return mPlates; }
        }

        public Mesh BasicMesh
        {
            get { return mBasicMesh; }
        }

		public MeshData( Mesh mesh, IEnumerable<MeshedNode> nodes, IEnumerable<MeshedPlate> plates )
		{
			// DeepClone shares this mesh with the clone, so it is required to be frozen.
			Debugging.AssertCondition( mesh.IsFrozen, "mesh should be frozen in MeshData" );
			mBasicMesh = mesh;
			// The caller's sequences are copied into immutable lists, so later changes to them do
			// not reach this instance.
			mNodes = ImmutableList.CreateRange( nodes );
			mPlates = ImmutableList.CreateRange( plates );
		}

		public MeshData DeepClone(IReadReference project)
		{
			MeshData meshData = null;
			using (MemoryStream memoryStream = new MemoryStream())
			{
				BinaryWriter stream = new BinaryWriter(memoryStream);
				this.Write(stream);
				// Rewinds so the reader starts at the node count written first.
				memoryStream.Seek(0L, SeekOrigin.@Begin);
				BinaryReader stream2 = new BinaryReader(memoryStream);
				Debugging.AssertCondition(this.mBasicMesh.IsFrozen, "Mesh should be frozen in MeshData.DeepClone");
				List<MeshedNode> nodes;
				List<MeshedPlate> plates;
				MeshData.Read(stream2, project, out nodes, out plates);
				meshData = new MeshData(this.mBasicMesh, nodes, plates);
			}
			return meshData;
		}

		private void Write(BinaryWriter stream)
		{
			// Each count precedes its items so that Read knows how many to read back.
			stream.Write(this.mNodes.Count);
			foreach (MeshedNode current in this.mNodes)
			{
				current.Write(stream);
			}
			stream.Write(this.mPlates.Count);
			foreach (MeshedPlate current2 in this.mPlates)
			{
				current2.Write(stream);
			}
		}

		private static void Read(BinaryReader stream, IReadReference project, out List<MeshedNode> nodes, out List<MeshedPlate> plates)
		{
			nodes = new List<MeshedNode>();
			int num = stream.ReadInt32();
			for (int i = 0; i < num; i++)
			{
				MeshedNode meshedNode = new MeshedNode();
				meshedNode.Read(stream, project);
				nodes.Add(meshedNode);
				// Every node is read and registered with the project before the first plate is
				// read.
				project.SetObject(meshedNode);
			}
			plates = new List<MeshedPlate>();
			int num2 = stream.ReadInt32();
			for (int i = 0; i < num2; i++)
			{
				MeshedPlate meshedPlate = new MeshedPlate();
				meshedPlate.Read(stream, project);
				plates.Add(meshedPlate);
				project.SetObject(meshedPlate);
			}
		}
	}
}
