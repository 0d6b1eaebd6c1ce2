using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.VisualAnalysis.Data;
using IXRARIX.VisualAnalysis.Data.Structure;
using Xunit;
using Change = IXRARIX.Data.Management.Change;
using ChangeType = IXRARIX.Data.Management.ChangeType;

namespace ConcreteBending.Tests.Program
{
	public class Issue34ETests
	{
		private static IPoint3D[] Rectangle(double x0, double y0, double x1, double y1) =>
			new IPoint3D[] { new Point3D(x0, y0, 0), new Point3D(x1, y0, 0), new Point3D(x1, y1, 0), new Point3D(x0, y1, 0) };

		/// <summary>
		/// A new area across a strip leaves a piece on each side, each around a small area: after
		/// the first piece is taken out of the list the second is still checked, so no area is
		/// added over the other small one.
		/// </summary>
		[Fact]
		public void EveryPieceLeftAfterClippingIsCheckedAgainstTheAreas()
		{
			using var ui = new UIThread();
			ProgramSetup.NewProject(new List<IXRARIX.ConcreteBending.Data.Change>());
			var va = new VAProject(c => { }, () => false);
			var change = new Change(ChangeType.Data);
			foreach (var area in new[] { Rectangle(4, 0, 6, 10), Rectangle(7, 2.5, 8, 3.5), Rectangle(2, 2.5, 3, 3.5) })
				((VAModel)va.Model).AddArea(area, (Area)null, change);
			Assert.Null(change.ErrorMsg);
			var small = va.Model.Areas.Skip(1).ToList();
			va.AddArea(Rectangle(0, 2, 10, 4), null);
			foreach (var s in small)
				Assert.Equal(new[] { s }, va.Model.Areas.Where(a => a.OutsideBoundary.IsPointContained(s.Centroid, false) && !a.Holes.Any(h => h.IsPointContained(s.Centroid, true))));
		}
	}
}
