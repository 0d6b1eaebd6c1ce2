using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using Xunit;

namespace ConcreteBending.Tests.Core
{
	public class DXFFileSupportTests
	{
		[Fact]
		public void ExportedModelObjectsComeBackOnTheirLayersWhenImported()
		{
			// As Model.ExportDxf writes a slab and Model.ImportDxf reads it back: supports as points,
			// a beam as a line, the slab as a closed polyline, a round slab as a circle.
			var path = Path.Combine(Path.GetTempPath(), $"dxf-{Guid.NewGuid():N}.dxf");
			var dxf = new DXFFileSupport();
			try
			{
				var square = new Polygon3D(new IPoint3D[] { new Point3D(0, 0), new Point3D(20, 0), new Point3D(20, 20), new Point3D(0, 20) });
				dxf.WriteCADFile(path,
					new List<IPoint3D> { new Point3D(5, 5) }, "LP",
					new List<IPoint3D> { new Point3D(0, 0), new Point3D(20, 20) }, "PS",
					new List<IPoint3D>(), "V",
					new List<ILine3D> { new Line3D(new Point3D(0, 10), new Point3D(20, 10)) }, "B",
					new List<ILine3D>(), "LS",
					new List<IPolygon3D> { square }, "A",
					new List<Tuple<double, IPoint3D>> { Tuple.Create(4.0, (IPoint3D)new Point3D(20, 20)) });

				dxf.GetCadFileCounts(path, out var layers, out var min, out var max);
				Assert.Equal(2, layers.Single(l => l.LayerName == "PS").pointCount);
				Assert.Equal(1, layers.Single(l => l.LayerName == "A").closedPolyLineCount);
				Assert.Equal(24.0, max.X, 9);

				dxf.GetCadObjects(path, false, out var loadPoints, true, out var supports, false, out var vertices,
					false, out var walls, true, out var beams, false, out var arcWalls, false, out var arcBeams,
					true, out var circles, false, out var ellipses, true, out var polylines, false, out var solids,
					new List<string> { "PS", "B", "A" }, 24);

				Assert.Empty(loadPoints);
				Assert.Equal(new[] { (0.0, 0.0), (20.0, 20.0) }, supports.Select(p => (p.Item1.X, p.Item1.Y)));
				var beam = Assert.Single(beams).Item1;
				Assert.Equal(20.0, beam.Length, 9);
				Assert.Equal(400.0, Math.Abs(Assert.Single(polylines).Item1.Area), 9);
				var circle = Assert.Single(circles);
				Assert.Equal("A", circle.Item2);
				Assert.Equal(24, circle.Item1.CornerCount);
				Assert.All(circle.Item1.CornerPoints, p => Assert.Equal(4.0, p.DistanceTo(new Point3D(20, 20)), 9));
			}
			finally
			{
				File.Delete(path);
			}
		}
	}
}
