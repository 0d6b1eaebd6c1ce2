/*
 * Describes the bars of a round column as an immutable value: a count of bars set evenly on a
 * circle, their strength, and confinement that is either ties or a spiral. It follows the same
 * scheme as RectangularPattern. The constructor takes any values, and Error and ShapePatternError
 * report unusable ones before ConcreteColumnShape spaces TotalBarCount bars around the ring. Write
 * and the stream constructor round-trip the fields in one order.
 */
using System;
using System.IO;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Shapes;

namespace IXRARIX.Design.Members.Concrete.Column
{
	/// <summary>
	/// Bars spaced evenly on a circle inside a round column, confined by ties or a spiral.
	/// </summary>
	public sealed class RoundPattern : IColumnReinforcement
	{
		/// <summary>
		/// Six bars confined by ties, since the last argument is false.
		/// </summary>
		public static readonly RoundPattern SixNumberFours = new RoundPattern(RebarSize.REBAR_4, 6, 60, RebarSize.REBAR_3, 12, 60, false);

		public RoundPattern(RebarSize barSize, int totalBarCount, double mainFy, RebarSize confinementSize,
		                    double confinementSpacing, double confinementFy, bool isConfinementSpiral)
		{
			BarSize = barSize;
			TotalBarCount = totalBarCount;
			MainFy = mainFy;
			ConfinementSize = confinementSize;
			ConfinementSpacing = confinementSpacing;
			ConfinementFy = confinementFy;
			IsConfinementSpiral = isConfinementSpiral;
		}

		/// <summary>
		/// Reads in Write's order, ending with the spiral flag as a Boolean, so the two must change
		/// together.
		/// </summary>
		public RoundPattern(BinaryReader stream)
			: this((RebarSize)stream.ReadInt32(), stream.ReadInt32(), stream.ReadDouble(), (RebarSize)stream.ReadInt32(),
			       stream.ReadDouble(), stream.ReadDouble(), stream.ReadBoolean())
		{
		}

		public RebarSize BarSize { get; }
		public int TotalBarCount { get; }
		public double MainFy { get; }
		public RebarSize ConfinementSize { get; }
		public double ConfinementSpacing { get; }
		public double ConfinementFy { get; }
		public bool IsConfinementSpiral { get; }

		public RoundPattern WithCount(int count) => new RoundPattern(BarSize, count, MainFy, ConfinementSize, ConfinementSpacing, ConfinementFy, IsConfinementSpiral);
		/// <summary>
		/// The spiral flag reaches StrainPoint in ConcreteColumnInteraction, which passes it to the
		/// resistance factor functions.
		/// </summary>
		public RoundPattern WithSpiralConfinement(bool isSpiral) => new RoundPattern(BarSize, TotalBarCount, MainFy, ConfinementSize, ConfinementSpacing, ConfinementFy, isSpiral);

		public IColumnReinforcement WithBarSize(RebarSize barSize) => new RoundPattern(barSize, TotalBarCount, MainFy, ConfinementSize, ConfinementSpacing, ConfinementFy, IsConfinementSpiral);
		public IColumnReinforcement WithMainFy(double Fy) => new RoundPattern(BarSize, TotalBarCount, Fy, ConfinementSize, ConfinementSpacing, ConfinementFy, IsConfinementSpiral);
		public IColumnReinforcement WithConfinementSize(RebarSize barSize) => new RoundPattern(BarSize, TotalBarCount, MainFy, barSize, ConfinementSpacing, ConfinementFy, IsConfinementSpiral);
		public IColumnReinforcement WithConfinementSpacing(double spacing) => new RoundPattern(BarSize, TotalBarCount, MainFy, ConfinementSize, spacing, ConfinementFy, IsConfinementSpiral);
		public IColumnReinforcement WithConfinementFy(double Fy) => new RoundPattern(BarSize, TotalBarCount, MainFy, ConfinementSize, ConfinementSpacing, Fy, IsConfinementSpiral);

		/// <summary>
		/// Only the bar sizes are mapped to the nearest size of the other system; the strengths,
		/// spacing and spiral flag carry over.
		/// </summary>
		public IColumnReinforcement ToMetric() => new RoundPattern(Rebar.ClosestMetricRebar(BarSize), TotalBarCount, MainFy, Rebar.ClosestMetricRebar(ConfinementSize), ConfinementSpacing, ConfinementFy, IsConfinementSpiral);
		public IColumnReinforcement ToImperial() => new RoundPattern(Rebar.ClosestUSRebar(BarSize), TotalBarCount, MainFy, Rebar.ClosestUSRebar(ConfinementSize), ConfinementSpacing, ConfinementFy, IsConfinementSpiral);

		/// <summary>
		/// Returns the first failing check or null. One bar passes; with fewer than two bars
		/// ConcreteColumnUtility finds no neighbour spacing, so both spacing checks pass.
		/// </summary>
		public string Error()
		{
			if (TotalBarCount < 1)
				return "A round bar pattern needs at least one bar.";
			if (MainFy <= 0)
				return "The yield strength of the longitudinal bars must be positive.";
			if (ConfinementFy <= 0)
				return "The yield strength of the confinement bars must be positive.";
			if (ConfinementSpacing <= 0)
				return "The confinement spacing must be positive.";
			return null;
		}

		/// <summary>
		/// A round pattern is refused on a rectangle here because ConcreteColumnShape takes the bar
		/// ring radius from Depth alone.
		/// </summary>
		public string ShapePatternError(ISection section)
			=> section is ICircle ? null : "A round bar pattern needs a round column section.";

		public void Write(BinaryWriter stream)
		{
			stream.Write((int)BarSize);
			stream.Write(TotalBarCount);
			stream.Write(MainFy);
			stream.Write((int)ConfinementSize);
			stream.Write(ConfinementSpacing);
			stream.Write(ConfinementFy);
			stream.Write(IsConfinementSpiral);
		}

		public bool Equals(IColumnReinforcement other)
			=> other is RoundPattern r && r.BarSize == BarSize && r.TotalBarCount == TotalBarCount &&
			   DoubleUtility.Equals(r.MainFy, MainFy) && r.ConfinementSize == ConfinementSize &&
			   DoubleUtility.Equals(r.ConfinementSpacing, ConfinementSpacing) &&
			   DoubleUtility.Equals(r.ConfinementFy, ConfinementFy) && r.IsConfinementSpiral == IsConfinementSpiral;

		public override bool Equals(object obj) => Equals(obj as IColumnReinforcement);

		/// <summary>
		/// Hashes only the fields that Equals compares exactly, so patterns equal within the double
		/// tolerance still share a hash.
		/// </summary>
		public override int GetHashCode() => HashCode.Combine(BarSize, TotalBarCount, ConfinementSize, IsConfinementSpiral);
	}
}
