/*
 * Builds a finite-element mesh from a model's areas, nodes, load points, point supports and
 * members, then turns it into named node and plate objects. RunMesher checks the model, applies
 * the criteria's mesher options to each area and runs Mesher3D. On success it freezes the mesh and
 * hands it to BuildDataObjects. That method maps every mesh node first, then groups elements by
 * the areas under their centre, so each plate's corners can be looked up in the node map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXRARIX.ConcreteBending.Data.Structure.Model;
using IXRARIX.ConcreteBending.Data.Structure;
using static IXRARIX.ConcreteBending.Data.Structure.ModelBoundary;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Mesher;
using IXRARIX.Core.Pipeline;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Materials;
using IXRARIX.Data.Materials.Builders;
using IXRARIX.Data.TwoD;

namespace IXRARIX.ConcreteBending.Data.Meshing
{

	public static class MeshController {

		public static MeshingResult RunMesher(
			MeshingInput input,
			EventTaskProgress progress, 
			Action checkCancel
		){
			try {
				progress.StartNew("Meshing");

				var model = input.Model;

				// The area check runs before the boundary check, so a model with no areas reports
				// "No Boundary" whatever its boundary state.
				if (model.Areas.Count() <= 0)
					return new MeshingResult("No Boundary");

				if (model.Boundary == null || !model.Boundary.HasABoundary) {
					return new MeshingResult(
						new PipelineError(
							"Invalid Boundary",
							model.Problems()
						)
					);
				}

				// Load points and point supports are merged as IRefine items and passed together
				// through Refine.Work to give the mesher its point set.
				var _points = Refine.Work(model.LoadPoints.Concat<IRefine>(
					model.PointSupports
				)).ToArray();

				// Areas whose options already equal the criteria's options are reused; the others
				// are copied before the options are set, so the model's own areas are left
				// unchanged.
				List<MeshArea> _areas = 
					model.Boundary.MeshAreas.Select(b => WithMeshOptions(b, input.Criteria.MesherOptions))
					.ToList();

				// The last size argument is the largest model extent; a size of 10, 4, 0.3 passes
				// 10.
				var mesher = new Mesher3D(
					_areas,
					model.Nodes,
					_points,
					model.AllMembers,
					input.Criteria.NodalTolerance,
					input.Criteria.VerticalDirection,
					(new double[]{model.Size.X,model.Size.Y,model.Size.Z}).Max(),
					false
				) {
					ProgressReporter = progress
				};
				if (mesher.MeshIt(checkCancel, out var mesh)) {
					mesh.Freeze();
					BuildDataObjects(
						model,
						input.Criteria.OverlapThicknessType,
						progress,
						checkCancel,
						mesh,
						out var datNodes,
						out var dataPlates
					);

					// A mesh whose elements all fail to form a polygon yields no plates and is
					// still reported as a failure.
					return dataPlates.Any() ?
					 new MeshingResult(new MeshData(mesh, datNodes, dataPlates), mesher.Warnings)
					 : new MeshingResult("Meshing Failed");
				} else
					return new MeshingResult("Meshing Failed");
			}
			catch (IXRARIXException ex) {
				// Only IXRARIXException, such as varying self weight at an overlap, becomes an
				// error result; the finally block resets progress on every path.
				return new MeshingResult(ex.Message);
			}
			finally {
				progress.Reset();
			}
		}

		private static MeshArea WithMeshOptions(MeshArea area, MesherOptions options) =>
			area.Options == options
			  ? area
			  : new MeshArea(area).Tee(a => a.SetOptions(options));

		private static void BuildDataObjects(
			IReadonlyModel model,
			OverlapThickness overlapThickness,
			EventTaskProgress progress,
			Action checkCancel,
			Mesh mesh,
			out List<MeshedNode> datNodes,
			out List<MeshedPlate> dataPlates
		){
			var count = 0;
			string task = null;
			int total = 1;
            // Each phase resets the counter, and the total is clamped to at least 1 so an empty
            // mesh cannot divide by zero.
            Action<string, int> setTask = (x, y) => {
                count = 0;
                task = x;
                total = Math.Max(y, 1);
            };
			// Cancellation is checked before each step; for example, the third of four steps sets
			// the fraction to 0.75.
			Action stepForward = () => {
				checkCancel();
				progress.ProgressFraction = Math.Min((++count / (double)total), 1);
				progress.ProgressMessage = $"Building model objects from mesh: adding {task} {count} of {total}";
			};

			var nodeMap = new Dictionary<MeshNode, Node>();
			var newNodes = new List<MeshedNode>();
			var datPlates = new List<MeshedPlate>();

			// New node names continue after the model's highest index, so a maximum of 5 makes the
			// first new node MeshedNode6.
			var maxNumber = model.MaxNameIndex(typeof(MeshedNode), nameof(MeshedNode));

			// A model node at the same location is reused, so only newly created nodes end up in
			// datNodes; a mesh node seen twice would make nodeMap.Add throw.
			Action<MeshNode> addNode = n => {
				var node =
					model.Nodes.FirstOrDefault(
						existing => existing.IsSameLocation(n)
					);
				if (node == null) {
					var meshed = new MeshedNode(n, $"{nameof(MeshedNode)}{++maxNumber}");
					newNodes.Add(meshed);
					node = meshed;
				}
				nodeMap.Add(n, node);
			};
			Func<MeshNode, Node> lookupNode = n => nodeMap[n];

			setTask("Mesh Node", mesh.Nodes.Count());
			foreach (var n in mesh.Nodes) {
				stepForward();
				addNode(n);
			}

			setTask("Mesh Plate", mesh.Elements.Count());
			foreach (var group in GroupElementsByBoundary(mesh.Elements, model)) {
				var template = MakePlateTemplate(
					group.Key,
					model,
					overlapThickness
				);
				// Plate numbering continues from the model's highest index for this group's
				// prefix.
				var plateCount = model.MaxNameIndex(typeof (MeshedPlate), template.NamePrefix);
				foreach (var element in group) {
					// Elements whose corners give no polygon are skipped without a progress step,
					// so the count may stop short of the total.
					var boundary = Polygon3D.TryConstructPolygon3D(element.CornerPoints);
					if (boundary != null) {
						// Corner nodes are reversed when the polygon is clockwise, so every plate
						// is built with non-clockwise node order.
						var ns =
							 element
							 .CornerPoints.Select(lookupNode)
							 .Map(nodes =>
							   boundary.HasClockwiseOrdering
								 ? nodes.Reverse()
								 : nodes
							 ).ToList();
						var plate = MakePlate(
							template,
							++plateCount,
							ns
						);
						stepForward();
						datPlates.Add(plate);
					}
				}
			}

			datNodes = newNodes;
			dataPlates = datPlates;
		}

		/// <summary>
		/// The set comparer puts elements over the same areas into one group whatever the set
		/// order; overlap regions get keys with several areas.
		/// </summary>
		private static IEnumerable<IGrouping<HashSet<Area>, MeshElement>> GroupElementsByBoundary(
			IEnumerable<MeshElement> elements,
			IReadonlyModel model
		){
			HashSet<Area> Boundary(MeshElement element) =>
				model.AreasAt(AvgPoint(element)).ToHashSet();

			return elements.GroupBy(
				ele => Boundary(ele),
				HashSet<Area>.CreateSetComparer()
			);
		}

		private static PlateTemplate MakePlateTemplate(
			ISet<Area> areas,
			IReadonlyModel model,
			OverlapThickness overlapRule
		){
			Debugging.AssertObject(areas, "areas sent to MakePlateTemplate");
			Debugging.AssertCondition(areas.Any(), "empty areas sent to MakePlateTemplate");
			Debugging.AssertCondition(areas.All(a => a != null), "null area sent to MakePlateTemplate");
			Debugging.AssertCondition(areas.All(a => !a.IsHole), "hole sent to MakePlateTemplate");
			Debugging.AssertObject(model, "model sent to MakePlateTemplate");

			return new PlateTemplate(
					areaOwners: AreaOwners(areas),
					material: Material(areas, model),
					thickness: Thickness(areas, overlapRule),
					namePrefix: NamePrefix(areas)
			);
		}

		private class PlateTemplate {
			public ISet<int> AreaOwners { get; }
			public Concrete Material { get; }
			public double Thickness { get; }
			public string NamePrefix { get; }
			public PlateTemplate(
				ISet<int> areaOwners,
				Concrete material,
				double thickness,
				string namePrefix
			){
				AreaOwners = areaOwners;
				Material = material;
				Thickness = thickness;
				NamePrefix = namePrefix;
			} 
		}

		private static MeshedPlate MakePlate(
			PlateTemplate template,
			int plateCount,
			IEnumerable<Node> nodes
		) =>
			new MeshedPlate(
				name: $"{template.NamePrefix}{plateCount}",
				nodes: nodes,
				thickness: template.Thickness,
				membraneOnly: false,
				mat: template.Material,
				areaIDs: template.AreaOwners
			);

		private static ISet<int> AreaOwners(ISet<Area> areas) {
			Debugging.AssertCondition(areas.All(a => a.ID > -1), "area with bad ID in MeshController");
			return areas.Select(a => a.ID).ToHashSet();
		}

		private static Concrete Material(ISet<Area> areas, IReadonlyModel model) {
			// Mixed self-weight flags throw; if all exclude self weight, a custom copy of the
			// model concrete with zero Gamma is used.
			var boolSelfWeight = areas.Select(a => a.Mesh.IncludeSelfWeight);

			if (boolSelfWeight.Varies())
				throw new IXRARIXException("Self weight varies at overlap.");

			if (boolSelfWeight.First())
				return model.Concrete;

			var builder = model.Concrete.ToBuilder();
			builder.Gamma = 0.0;
			builder.IsCustom = true;
			return builder.ToMaterial() as Concrete;
		}

		/// <summary>
		/// For overlapping thicknesses of 200 and 150, the smallest rule gives 150, the largest 200
		/// and the sum 350.
		/// </summary>
		private static double Thickness(ISet<Area> areas, OverlapThickness overlapRule) {
			var doubles = areas.Select(a => a.Mesh.Thickness);
			Debugging.AssertCondition(doubles.All(t => t > 0), "bad thickness in MeshController");
			switch (overlapRule) {
			case OverlapThickness.UseSmallest:
				return doubles.Min();
			case OverlapThickness.UseLargest:
				return doubles.Max();
			case OverlapThickness.UseSum:
				return doubles.Sum();
			default:
				throw new IXRARIXException("Add a new OverlapThickness?");
			}
		}

		/// <summary>
		/// Areas named A1 and A2 give "A1|A2-P", with the order set by the set's enumeration.
		/// </summary>
		private static string NamePrefix(ISet<Area> areas) =>
			$"{String.Join("|", areas.Select(a => a.Name))}-P";

		/// <summary>
		/// The point lies in the XY plane at the corners' mean; corners (0,0), (2,0), (2,2), (0,2)
		/// give (1, 1, 0).
		/// </summary>
		private static IPoint3D AvgPoint(MeshElement element) =>
			new Point3D(
				element.CornerPoints.Average(p => p.X),
				element.CornerPoints.Average(p => p.Y),
				0.0
			);

	}
}
