using System;
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.Units;
using IXRARIX.Design.Results;

namespace IXRARIX.Design.Members.Concrete.Column
{
	public static class ConcreteColumnUtility
	{
		/// <summary>
		/// Area of the spiral core of a round column, measured to the outside of the spiral.
		/// </summary>
		public static double AchSpiral(double diameter, double cover) => Math.PI*Math.Pow(diameter - 2*cover, 2)/4;

		/// <summary>
		/// Volume of steel in one turn of the spiral, taken along the spiral bar's centerline.
		/// </summary>
		public static double VolumeOfSpiralPerLoop(ConcreteColumnShape shape)
		{
			var spiral = shape.Reinforcement.ConfinementSize;
			return Rebar.RebarArea(spiral)*Math.PI*(shape.Depth - 2*shape.Cover - Rebar.RebarDiameter(spiral));
		}

		/// <summary>
		/// Area of the longitudinal bars that lie in the given fraction of the depth farthest from
		/// the compression face, limited to the given percentage of all longitudinal steel.
		/// </summary>
		public static double LongitudinalBarArea(ConcreteColumnShape shape, double depthFraction, bool isWeak, double percentLimit)
		{
			double h = shape.BendingDepth(isWeak);
			double limit = 0.5*h - (1 - depthFraction)*h;
			double barArea = Rebar.RebarArea(shape.Reinforcement.BarSize);
			double area = shape.BarPositions(isWeak).Count(u => u <= limit)*barArea;
			return Math.Min(area, percentLimit/100*shape.Reinforcement.LongitudinalAs());
		}

		/// <summary>
		/// Checks the clear spacing between neighbouring longitudinal bars against the minimum. A
		/// tangential lap splice puts two bars side by side along the face.
		/// </summary>
		public static CheckUnity MinLongitudinalBarsSpacing(ConcreteColumnShape shape, SpliceType spliceType, double minClearSpacing)
		{
			double db = Rebar.RebarDiameter(shape.Reinforcement.BarSize);
			double barWidth = spliceType == SpliceType.Tangential ? 2*db : db;
			double clear = NeighbourSpacings(shape).DefaultIfEmpty(double.PositiveInfinity).Min() - barWidth;
			return new CheckUnity(clear < minClearSpacing ? 10 : 0, "Minimum bar spacing")
			           .WithDetail("s,clear actual", clear, ETUnit.LENGTH_SMALL_UNIT)
			           .WithDetail("s,clear min", minClearSpacing, ETUnit.LENGTH_SMALL_UNIT);
		}

		/// <summary>
		/// Checks the center-to-center spacing between neighbouring longitudinal bars against the
		/// maximum.
		/// </summary>
		public static CheckUnity MaxLongitudinalBarsSpacing(ConcreteColumnShape shape, double maxSpacing)
		{
			double spacing = NeighbourSpacings(shape).DefaultIfEmpty(0).Max();
			return new CheckUnity(spacing > maxSpacing ? 10 : 0, "Maximum bar spacing")
			           .WithDetail("s,actual", spacing, ETUnit.LENGTH_SMALL_UNIT)
			           .WithDetail("s,max", maxSpacing, ETUnit.LENGTH_SMALL_UNIT);
		}

		/// <summary>
		/// Biaxial bending by the Parme load contour, (Muz/ϕMnz)^α + (Muy/ϕMny)^α with
		/// α = log 0.5/log β, for rectangular columns; a round column takes the resultant moment
		/// over its moment capacity. A capacity of zero gives a unity of 10.
		/// </summary>
		public static (double unity, string reference) ParmeContourUnity(ConcreteColumnShape shape, double muz, double muy, double phiMnz, double phiMny, double beta)
		{
			if (!shape.IsRectangleShape)
			{
				double mu = Math.Sqrt(muz*muz + muy*muy);
				return (phiMnz > 0 ? mu/phiMnz : 10, "Resultant moment");
			}
			if (phiMnz <= 0 || phiMny <= 0)
				return (10, "Parme load contour");
			double alpha = Math.Log(0.5)/Math.Log(beta);
			return (Math.Pow(muz/phiMnz, alpha) + Math.Pow(muy/phiMny, alpha), "Parme load contour");
		}

		/// <summary>
		/// Center-to-center distances between neighbouring bars around the perimeter.
		/// </summary>
		private static IEnumerable<double> NeighbourSpacings(ConcreteColumnShape shape)
		{
			var bars = shape.BarLocations;
			if (bars.Count < 2)
				return Enumerable.Empty<double>();
			// ordering the bars by angle around the centroid walks the perimeter
			var ordered = bars.OrderBy(b => Math.Atan2(b.z, b.y)).ToList();
			return ordered.Select((b, i) =>
			{
				var next = ordered[(i + 1)%ordered.Count];
				return Math.Sqrt(Math.Pow(next.y - b.y, 2) + Math.Pow(next.z - b.z, 2));
			});
		}
	}
}
