using System;
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Mesher;

namespace IXRARIX.Core.Mason
{
	/// <summary>
	/// Binds overlapping and touching area outlines into mesh areas: the outlines of equal
	/// thickness and material are joined into single outlines, and the holes are cut out of them.
	/// Each mesh area takes its owner, name, thickness and material from the first outline in it.
	/// </summary>
	public class AreaBinder
	{
		private readonly bool mIgnoreProperties;

		/// <param name="ignoreProperties">true joins all outlines whatever their thickness and material</param>
		public AreaBinder(bool ignoreProperties)
		{
			mIgnoreProperties = ignoreProperties;
		}

		/// <summary>
		/// The shapes are (outline, owner ID, name, thickness, material). False when there is
		/// nothing left to mesh or the outlines are not in one plane.
		/// </summary>
		public bool Bind(IEnumerable<Tuple<IPolygon3D, int, string, double, IMeshMaterial>> shapes, IEnumerable<IPolygon3D> holes, out List<MeshArea> meshAreas)
		{
			meshAreas = new List<MeshArea>();
			var holeList = holes.ToList();
			var groups = mIgnoreProperties
				? new[] { shapes.ToList() }
				: shapes.GroupBy(s => Tuple.Create(s.Item4, s.Item5)).Select(g => g.ToList()).ToArray();

			foreach (var group in groups.Where(g => g.Any()))
			{
				var pieces = Polygon3DClipper.Default.Subtract(group.Select(s => s.Item1), holeList);
				if (pieces == null)
					return false;
				foreach (var piece in pieces)
				{
					var owner = group.FirstOrDefault(s => Polygon3DClipper.Default.HaveIntersection(s.Item1, piece.Item1)) ?? group[0];
					var area = new MeshArea(owner.Item2, owner.Item3, piece.Item1, owner.Item5, owner.Item4);
					foreach (var hole in piece.Item2)
						area.AddHole(hole);
					meshAreas.Add(area);
				}
			}
			return meshAreas.Any();
		}
	}
}
