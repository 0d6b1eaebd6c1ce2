/*
 * Turns the model's auto-mesh areas into meshed nodes and plates. RunMesher runs its checks in
 * order: that some area is marked for auto-meshing, the licence level, area validation, and that
 * no manual plate lies inside an area. It then converts the areas, collects existing plate corners
 * and runs Mesher3D. BuildDataObjects maps each mesh node to an existing model node or a new
 * MeshedNode, then creates plates area by area. Each plate takes its area's mesh settings, unless
 * a sub-region's settings override them. Failures come back as a MeshingResult carrying a message.
 */
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Licensing;
using IXRARIX.Core.Mesher;
using IXRARIX.Core.Pipeline;
using IXRARIX.Core.Utility;
using IXRARIX.VisualAnalysis.Data.Meshing;
using IXRARIX.VisualAnalysis.Data.Structure;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IXRARIX.VisualAnalysis.Data
{
	public static class MeshController
	{
		public static MeshingResult RunMesher(MeshingInput input, EventTaskProgress progress, System.Action checkCancel)
		{
			// This check comes before the licence check, so a model with nothing to mesh needs no
			// advanced licence.
			IReadonlyModel model = input.Model;
			// Check that we can run the meshing before doing any work
			if (!model.Areas.Any(a => a.AutoMeshPlates))
			{
				// There are no areas so we can just keep going with what we have.
				return new MeshingResult();
			}

			if (!LicenseeInformation.VAHasAdvanced)
			{
				return new MeshingResult("Meshing requires the advanced license level.");
			}

			// Null means the areas are valid. Any other string ends the run.
			string errors = input.Model.ValidateAreas();
			if (errors != null)
			{
				return new MeshingResult(errors);
			}

			// Get the list of areas that we are auto meshing
			List<MeshArea> areasToMesh = new List<MeshArea>();
			// The first area that fails the check stops the whole run, so no area is meshed
			// partway.
			foreach (var area in model.Areas.Where(a => a.AutoMeshPlates))
			{
				// Allow the mesh because there are no manual plates
				if(CanAutoMesh(input.Model, area, input.NodalTolerance))
				{
					MeshArea meshArea = area.ToMeshArea(input.MaximumElementArea);
					areasToMesh.Add(meshArea);
				}
				else
				{
					return new MeshingResult("Cannot mesh area " + area.Name + " because there are manual plates within the area.");
				}
			}


			Point3D modelSize = model.Size;
			// The largest of the model's three extents.
			double span = DoubleUtility.Max(modelSize.X, modelSize.Y, modelSize.Z);

			List<IPoint3D> existingPoints = new List<IPoint3D>();
			foreach (var plate in model.Plates)
			{
				foreach (var point in plate.CornerPoints)
				{
					existingPoints.Add(point);
				}
			}

			Mesher3D tester = new(
				areasToMesh,
				model.Nodes,
				existingPoints,
				model.Members,
				input.NodalTolerance,
				input.VerticalDirection,
				span,
				false,
				true)
			{ ProgressReporter = progress };

			if (tester.MeshIt(checkCancel, out Mesh mesh))
			{
				mesh.Freeze();

				// Build the objects based on the mesh output.  Nodes and plates
				BuildDataObjects(model, progress, checkCancel, mesh, out var datNodes, out var dataPlates);

				return new MeshingResult(new MeshData(
					mesh,
					datNodes,
					dataPlates));
			}

			return new MeshingResult("Meshing Failed");
		}

		private static bool CanAutoMesh(IReadonlyModel model, Area area, double tol)
		{
			var bounds = area?.OutsideBoundary?.CornerPoints?.Bounds();

			// Blocks meshing when a plate near the area's bounds overlaps its outside boundary,
			// unless all of that plate's nodes lie inside one hole. An area with no boundary
			// corner points is also refused.
			return bounds != null && !model.Plates.Any(plate => bounds.Intersects(plate.Bounds, tol) &&
					plate.Overlaps(area.OutsideBoundary, 0.001) &&
					!area.Holes.Any(h => plate.ReferencedNodes.All(n => h.IsPointContained(n, true))));
		}

		private static void BuildDataObjects(IReadonlyModel model, EventTaskProgress progress, System.Action checkCancel,
			Mesh mesh, out List<MeshedNode> datNodes, out List<MeshedPlate> dataPlates)
		{
			#region Create Nodes and Plates
			// These locals are shared by the helper functions. Holding total at 1 or more prevents
			// division by zero when a stage has no items.
			int count = 0;
			int total = 1;
			string task = null;
			void SetNewToAdd(string x, int y)
			{
				count = 0;
				task = x;
				total = Math.Max(y, 1);
			}
			void IncrementTask()
			{
				checkCancel();
				progress.ProgressFraction = Math.Min((double)++count / total, 1.0);
				progress.ProgressMessage = $"Building model objects from mesh: adding {task} {count} of {total}";
			}

			Dictionary<MeshNode, Node> nodeMap = new Dictionary<MeshNode, Node>();
			var newNodes = new List<MeshedNode>();
			var newPlates = new List<MeshedPlate>();

			// New names continue from the highest existing index. If that index is 7, the first
			// new node is MeshedNode8.
			int maxNumber = model.MaxNameIndex(typeof(MeshedNode), "MeshedNode");
			void ReadMeshNode(MeshNode n)
			{
				// Reuses the first model node within the model's own nodal tolerance.
				// Dictionary.Add throws if the same mesh node comes up twice.
				var node = model.Nodes.FirstOrDefault(node => node.IsClose(n, model.NodalTolerance));
				if (node == null)
				{
					// need a new node
					var newNode = new MeshedNode(n, $"MeshedNode{++maxNumber}");
					newNodes.Add(newNode);
					node = newNode;
				}
				nodeMap.Add(n, node);
			}

			SetNewToAdd("Mesh Node", mesh.Nodes.Count());
			foreach (var n in mesh.Nodes)
			{
				IncrementTask();
				ReadMeshNode(n);
			}

			SetNewToAdd("Mesh Plate", mesh.Elements.Count());
			// Single throws unless each element's OwnerID matches exactly one area.
			var areaGroupedEles = mesh.Elements.GroupBy(ele => model.Areas.Single(a => a.ID == ele.OwnerID));

			foreach (var eleAndArea in areaGroupedEles)
			{
				var area = eleAndArea.Key;

				var platebase = area.Name + "_MeshedPlate";
				// Each area numbers its plates on from its own highest existing "<area
				// name>_MeshedPlate" index.
				int eleNameIndex = model.MaxNameIndex(typeof(MeshedPlate), platebase);
				foreach (MeshElement ele in eleAndArea)
				{
					// Elements with zero or negative area produce no plate and use no name index.
					if (ele.Area <= 0)
					{
						continue;
					}

					int nodeCount = ele.NodeCount;
					Node[] borrowedNodes = new Node[nodeCount];

					// Read each node of the element into the array
					for (int k = 0; k < nodeCount; k++)
					{
						MeshNode n = ele.Node(k);
						// Throws if an element refers to a node that is missing from mesh.Nodes.
						borrowedNodes[k] = nodeMap[n];
					}

					var pl = MeshedPlate(platebase + (++eleNameIndex), borrowedNodes, area);

					IncrementTask();
					newPlates.Add(pl);
				}
			}
			#endregion
			datNodes = newNodes;
			dataPlates = newPlates;
		}

		private static MeshedPlate MeshedPlate(string name, IEnumerable<Node> nodes, Area area)
		{
			var newMeshedPlate = new MeshedPlate(name, nodes, area.Mesh.Thickness, area.Mesh.MembraneOnly,
												area.Mesh.Material, area.Mesh.StiffnessFactor, area.ID);

			// The override replaces thickness, material, membrane flag and stiffness factor
			// together.
			MeshSettings meshOverride = FindEmbed(newMeshedPlate.Centroid, area)?.Mesh;
			if (meshOverride != null)
			{
				newMeshedPlate.Thickness = meshOverride.Thickness;
				newMeshedPlate.Material = meshOverride.Material;
				newMeshedPlate.MembraneOnly = meshOverride.MembraneOnly;
				newMeshedPlate.StiffnessFactor = meshOverride.StiffnessFactor;
			}
			return newMeshedPlate;
		}
		private static AreaEmbed FindEmbed(IPoint3D centroid, Area area)
		{
			// When sub-regions overlap, the first one in SubRegions order that contains the
			// centroid wins.
			return area.SubRegions
					.Where(r => r.HasMeshProperties)
					.FirstOrDefault(r => r.IsPointContained(centroid, false));
		}
	}
}
