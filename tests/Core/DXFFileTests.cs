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
	public class DXFFileTests
	{
		// The slab export writes each kind of object on its layer; the import reads them back by kind and layer.
		[Fact]
		public void ExportedSlabObjectsImportOnTheirLayers()
		{
			DXFSupport dxf = new DXFFileSupport();
			string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".dxf");
			var slab = new Polygon3D(new Point3D(0, 0), new Point3D(10, 0), new Point3D(10, 8), new Point3D(0, 8));
			try
			{
				dxf.WriteCADFile(file,
					new List<IPoint3D> { new Point3D(2, 3) }, "LoadPoints",
					new List<IPoint3D> { new Point3D(5, 4), new Point3D(9, 1) }, "Supports",
					new List<IPoint3D>(), "Vertices",
					new List<ILine3D> { new Line3D(new Point3D(0, 4), new Point3D(10, 4)) }, "Beams",
					new List<ILine3D>(), "Walls",
					new List<IPolygon3D> { slab }, "Slab",
					new List<Tuple<double, IPoint3D>> { Tuple.Create(1.5, (IPoint3D)new Point3D(5, 5)) });

				dxf.GetCadFileCounts(file, out var layers, out Point3D min, out Point3D max);
				Assert.Equal(1, layers.Single(l => l.LayerName == "LoadPoints").pointCount);
				Assert.Equal(2, layers.Single(l => l.LayerName == "Supports").pointCount);

				dxf.GetCadObjects(file, true, out var loads, true, out var supports, true, out var vertices,
					true, out var walls, true, out var beams, true, out var arcWalls, true, out var arcBeams,
					true, out var circles, true, out var ellipses, true, out var polylines, true, out var solids,
					layers.Select(l => l.LayerName).ToList(), 24);

				// Points come back with their layer names, by which the import tells their roles apart.
				var load = loads.Single(l => l.Item2 == "LoadPoints");
				Assert.Equal(2.0, load.Item1.X, 9);
				Assert.Equal(3.0, load.Item1.Y, 9);
				Assert.Equal(2, supports.Count(s => s.Item2 == "Supports"));
				Assert.Equal(10.0, beams.Single(b => b.Item2 == "Beams").Item1.Length, 9);
				var outline = polylines.Single(p => p.Item2 == "Slab").Item1;
				Assert.Equal(80.0, outline.Area, 9);
				// A circle comes back as a polygon of the asked number of segments.
				var circle = circles.Single().Item1;
				Assert.Equal(24, circle.CornerPoints.Count());
				Assert.Equal(5.0, circle.Centroid.X, 6);
			}
			finally
			{
				File.Delete(file);
			}
		}
	}
}
