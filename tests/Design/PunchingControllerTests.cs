using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Mesher;
using IXRARIX.Design.Members.Concrete;
using IXRARIX.Design.Plates.Concrete;
using IXRARIX.Design.Plates.Concrete.SlabDesign.Punching;
using IXRARIX.Design.Results;
using Xunit;
using Concrete = IXRARIX.Data.Materials.Concrete;

namespace ConcreteBending.Tests.Design
{
    public class PunchingControllerTests
    {
        // The result case is the column reaction itself, which the whole perimeter carries.
        private class Controller : PunchingController<double>
        {
            public Controller(PunchModel m, PunchingCriteria c, IEnumerable<double> results)
                : base(m, c, results, CancellationToken.None) { }

            protected override PunchingDemand GetPunchingLoads(double rc, IPolygon3D punchBoundary)
                => new PunchingDemand(0, rc, 0, 0, null);
        }

        private const double Column = 40.0, D = 4.0, Phi = 0.75;
        private static readonly double SqrtFc = Math.Sqrt(4000.0)/1000.0;

        private static IPolygon3D Rect(double x0, double y0, double x1, double y1)
            => new Polygon3D(new List<IPoint3D> { new Point3D(x0, y0, 0), new Point3D(x1, y0, 0), new Point3D(x1, y1, 0), new Point3D(x0, y1, 0) });

        // A 240 in square slab 6 in thick (d = 4 in on both faces, 20 in mesh) on three 40 in square columns
        // below it, one interior, one at the x = 0 edge and one at the corner, as the program joins
        // point supports (their outlines are the barriers below the slab), with 4 ksi concrete to ACI 318-19.
        private static Dictionary<string, PunchingCheck> Work(double reaction, PunchingReinforcement reinf = null)
        {
            var columns = new[] { ("interior", 120.0, 120.0), ("edge", 20.0, 120.0), ("corner", 20.0, 20.0) }
                .Select((c, i) => new Puncher(c.Item1, i, new Point3D(c.Item2, c.Item3, 0), false, null, reinf,
                    Rect(c.Item2 - Column/2, c.Item3 - Column/2, c.Item2 + Column/2, c.Item3 + Column/2), null))
                .ToList();
            var mesh = Enumerable.Range(0, 144).Select(i => Rect(20*(i%12), 20*(i/12), 20*(i%12) + 20, 20*(i/12) + 20)).ToList();
            var model = new PunchModel(columns, new MeshArea(Rect(0, 0, 240, 240)), Enumerable.Empty<IPolygon3D>(), columns.Select(c => c.Outline),
                mesh, mesh.Select(e => 6.0), mesh.Select(e => D), mesh.Select(e => D));
            var criteria = new PunchingCriteria(ConcreteCodes.Specification.ACI2019, false, false,
                new Concrete(3605, 0.17, 5.5e-6, 8.68e-5, "4 ksi", 4.0, true), null, null);

            return new Controller(model, criteria, new[] { reaction }).Work().ToDictionary(pc => pc.GroupName);
        }

        private static Dictionary<string, PunchingCheck.CheckResult> Check(double reaction)
            => Work(reaction).ToDictionary(p => p.Key, p => p.Value.WorstCheck);

        private static double Detail(CheckUnity unity, string name)
            => unity.Details.OfType<PhysicalDetail>().Single(d => d.Name.StartsWith(name)).Value;

        [Fact]
        public void InteriorColumnPerimeterAtHalfDWithRoundedCorners()
        {
            var interior = Check(80.0)["interior"].Unity;

            // bo: the column's sides plus a 15-sided polygon of radius d/2 rounding the corners;
            // 2 + 40 d/bo < 4 governs (ACI 318-19 22.6.5.2c): φVc = 95.8 kips.
            double bo = 4*Column + 2*15*(D/2)*Math.Sin(Math.PI/15);
            Assert.Equal(bo, Detail(interior, "bo"), 4);
            Assert.Equal(40.0, Detail(interior, "αs"));
            Assert.Equal("22.6.5.2c", interior.SpecReference);
            Assert.Equal(Phi*(2 + 40*D/bo)*SqrtFc*bo*D, interior.Capacity, 4);
            Assert.True(interior.Ratio < 1.0);
            Assert.True(Check(120.0)["interior"].Unity.Ratio > 1.0);
        }

        [Theory]
        [InlineData("edge", 30.0, 1)]
        [InlineData("corner", 20.0, 2)]
        public void EdgeAndCornerColumnsDropTheSlabEdgeFromBo(string column, double alphaS, int freeEdges)
        {
            var checks = Check(100.0);
            var unity = checks[column].Unity;

            // The sides along the slab edges x = 0 and y = 0 are no part of bo.
            var sides = checks[column].Boundary.Sides;
            var onEdge = sides.Where(s => (s.StartPoint.X == 0 && s.EndPoint.X == 0) || (s.StartPoint.Y == 0 && s.EndPoint.Y == 0)).ToList();
            double bo = sides.Sum(s => s.Length) - onEdge.Sum(s => s.Length);
            Assert.Equal(freeEdges, onEdge.Count);
            Assert.Equal(bo, Detail(unity, "bo"), 6);
            Assert.Equal(alphaS, Detail(unity, "αs"));
            Assert.Equal(Phi*Math.Min(4, 2 + alphaS*D/bo)*SqrtFc*bo*D, unity.Capacity, 6);
            Assert.True(bo < Detail(checks["interior"].Unity, "bo"));
        }
    
        [Fact]
        public void StudsAddTheOuterPerimeterBeyondTheReinforcedZone()
        {
            // Headed studs in 12 in wide bands reaching 20 in past each column face: the outer
            // perimeter lies d/2 outside the hull of the two bands, an octagon with corners at
            // (±40, ±6) and (±6, ±40) from the column centre.
            ConcreteBending.Tests.Data.Databases.InitializeUnits(); // the check names its reinforcement in units
            var studs = new PunchingReinforcement(true, 51.0, 0.4, 3.0, 12.0, 12.0, 20.0);
            var checks = Work(80.0, studs)["interior"].Checks;

            Assert.Equal(2, checks.Count);
            var outer = checks[1].Unity;
            double bo = 4*12 + 4*34*Math.Sqrt(2) + 2*15*(D/2)*Math.Sin(Math.PI/15);
            Assert.Equal(bo, Detail(outer, "boOuter"), 4);
            Assert.Equal("22.6.6.1e", outer.SpecReference);
            Assert.Equal(Phi*2*SqrtFc*bo*D, outer.Capacity, 4);
        }
    }
}
