using System;
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Shapes;

namespace IXRARIX.Design.Members.Concrete.Column
{
	/// <summary>
	/// A rectangular or round concrete column section with its longitudinal bars and ties. Depth
	/// runs along local y (strong-axis bending, Mz) and width along local z (weak-axis bending,
	/// My); a round section has its diameter for both.
	/// </summary>
	public sealed class ConcreteColumnShape
	{
		/// <summary>
		/// Returns null when the section can be designed as a concrete column, otherwise the reason
		/// it cannot.
		/// </summary>
		public static string ValidateShape(ISection section)
			=> section is IRectangle || section is ICircle ? null : "Invalid cross-section for concrete column design.";

		/// <summary>
		/// Throws IXRARIXException when the section, the reinforcement or the cover cannot be used.
		/// </summary>
		public ConcreteColumnShape(ISection section, IXRARIX.Data.Materials.Concrete concrete, IColumnReinforcement reinforcement, double cover)
		{
			Debugging.AssertObject(concrete, "concrete sent to ConcreteColumnShape");
			Debugging.AssertObject(reinforcement, "reinforcement sent to ConcreteColumnShape");

			var error = ValidateShape(section) ?? reinforcement.Error() ?? reinforcement.ShapePatternError(section);
			if (error != null)
				throw new IXRARIXException(error);
			if (cover <= 0)
				throw new IXRARIXException("Column cover must be positive.");

			var properties = (ICrossSectionProperties)section;
			Concrete = concrete;
			Reinforcement = reinforcement;
			Cover = cover;
			IsRectangleShape = section is IRectangle;
			Depth = properties.Depth;
			Width = properties.Width;
			Area = section.Area;
			Rz = properties.Rx;
			Ry = properties.Ry;

			if (2*BarInset >= Math.Min(Depth, Width))
				throw new IXRARIXException("Rebar does not fit in the column section with the specified cover.");
			BarLocations = IsRectangleShape ? RectangularBars() : RoundBars();
		}

		public IXRARIX.Data.Materials.Concrete Concrete { get; }
		public IColumnReinforcement Reinforcement { get; }
		public double Cover { get; }
		public bool IsRectangleShape { get; }
		public double Depth { get; }
		public double Width { get; }

		/// <summary>
		/// The gross area of the concrete section.
		/// </summary>
		public double Area { get; }

		/// <summary>
		/// Radius of gyration for strong-axis bending.
		/// </summary>
		public double Rz { get; }

		/// <summary>
		/// Radius of gyration for weak-axis bending.
		/// </summary>
		public double Ry { get; }

		public double Fc => Concrete.Fc;

		/// <summary>
		/// Yield strength of the longitudinal bars.
		/// </summary>
		public double Fy => Reinforcement.MainFy;

		/// <summary>
		/// Centers of the longitudinal bars from the section centroid: y along the depth and z
		/// along the width.
		/// </summary>
		public IReadOnlyList<(double y, double z)> BarLocations { get; }

		/// <summary>
		/// Distance from the concrete face to the center of a longitudinal bar.
		/// </summary>
		public double BarInset => Cover + Rebar.RebarDiameter(Reinforcement.ConfinementSize) + 0.5*Rebar.RebarDiameter(Reinforcement.BarSize);

		/// <summary>
		/// The section dimension perpendicular to the bending axis.
		/// </summary>
		public double BendingDepth(bool isWeak) => isWeak ? Width : Depth;

		/// <summary>
		/// Bar coordinates along the bending depth, measured from the centroid toward the
		/// compression face.
		/// </summary>
		public IEnumerable<double> BarPositions(bool isWeak) => BarLocations.Select(b => isWeak ? b.z : b.y);

		private IReadOnlyList<(double y, double z)> RectangularBars()
		{
			var pattern = (RectangularPattern)Reinforcement;
			double y = 0.5*Depth - BarInset;
			double z = 0.5*Width - BarInset;
			var bars = new List<(double y, double z)> { (y, z), (y, -z), (-y, z), (-y, -z) };
			// intermediate bars on the z faces run along the depth, those on the y faces along the width
			for (int i = 1; i <= pattern.ZIntermediateCount; i++)
			{
				double yi = -y + 2*y*i/(pattern.ZIntermediateCount + 1);
				bars.Add((yi, z));
				bars.Add((yi, -z));
			}
			for (int i = 1; i <= pattern.YIntermediateCount; i++)
			{
				double zi = -z + 2*z*i/(pattern.YIntermediateCount + 1);
				bars.Add((y, zi));
				bars.Add((-y, zi));
			}
			return bars;
		}

		private IReadOnlyList<(double y, double z)> RoundBars()
		{
			double radius = 0.5*Depth - BarInset;
			int count = Reinforcement.TotalBarCount;
			return Enumerable.Range(0, count)
			                 .Select(i => 2*Math.PI*i/count)
			                 .Select(angle => (radius*Math.Cos(angle), radius*Math.Sin(angle)))
			                 .ToList();
		}
	}
}
