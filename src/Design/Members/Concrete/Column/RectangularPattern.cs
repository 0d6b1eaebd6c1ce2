/*
 * Describes the bars of a tied rectangular column as an immutable value: corner bars, intermediate
 * bar counts for each face, strengths and the confinement ties. The constructor accepts any
 * values. Error and ShapePatternError report what cannot be used, and ConcreteColumnShape throws
 * on either before it lays the bars out from these counts. Each With and unit method returns a new
 * pattern. Write and the stream constructor round-trip the seven values in one fixed order, and
 * equality compares the strengths and spacing within DoubleUtility's tolerance.
 */
using System;
using System.IO;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Shapes;

namespace IXRARIX.Design.Members.Concrete.Column
{
	/// <summary>
	/// Tied bars around a rectangular column: one bar in each corner plus the intermediate bars of
	/// each face. The z faces are the two faces at the ends of the width (normal to local z), and
	/// their intermediate bars run along the depth; the y faces are the two faces at the ends of
	/// the depth, and their intermediate bars run along the width.
	/// </summary>
	public sealed class RectangularPattern : IColumnReinforcement
	{
		/// <summary>
		/// Four corner bars and no intermediate bars, so TotalBarCount is 4.
		/// </summary>
		public static readonly RectangularPattern FourNumberSixes = new RectangularPattern(RebarSize.REBAR_6, 0, 0, 60, RebarSize.REBAR_3, 12, 60);

		public RectangularPattern(RebarSize barSize, int zIntermediateCount, int yIntermediateCount, double mainFy,
		                          RebarSize confinementSize, double confinementSpacing, double confinementFy)
		{
			BarSize = barSize;
			ZIntermediateCount = zIntermediateCount;
			YIntermediateCount = yIntermediateCount;
			MainFy = mainFy;
			ConfinementSize = confinementSize;
			ConfinementSpacing = confinementSpacing;
			ConfinementFy = confinementFy;
		}

		/// <summary>
		/// C# evaluates the arguments left to right, so the reads follow Write's order: bar size,
		/// the z and y counts, main Fy, confinement size, spacing, then confinement Fy. Changing
		/// either order alone breaks reading saved patterns.
		/// </summary>
		public RectangularPattern(BinaryReader stream)
			: this((RebarSize)stream.ReadInt32(), stream.ReadInt32(), stream.ReadInt32(), stream.ReadDouble(),
			       (RebarSize)stream.ReadInt32(), stream.ReadDouble(), stream.ReadDouble())
		{
		}

		public RebarSize BarSize { get; }
		public int ZIntermediateCount { get; }
		public int YIntermediateCount { get; }
		public double MainFy { get; }
		public RebarSize ConfinementSize { get; }
		public double ConfinementSpacing { get; }
		public double ConfinementFy { get; }

		/// <summary>
		/// Rectangular columns are always tied.
		/// </summary>
		public bool IsConfinementSpiral => false;

		/// <summary>
		/// Matches the bars ConcreteColumnShape lays out: four corners plus a pair per intermediate
		/// bar, e.g. ZIntermediateCount 2 and YIntermediateCount 1 give 4 + 4 + 2 = 10.
		/// </summary>
		public int TotalBarCount => 4 + 2*ZIntermediateCount + 2*YIntermediateCount;

		/// <summary>
		/// These two return the concrete type, unlike the interface-typed With methods below, so
		/// count edits can be chained.
		/// </summary>
		public RectangularPattern WithZCount(int count) => new RectangularPattern(BarSize, count, YIntermediateCount, MainFy, ConfinementSize, ConfinementSpacing, ConfinementFy);
		public RectangularPattern WithYCount(int count) => new RectangularPattern(BarSize, ZIntermediateCount, count, MainFy, ConfinementSize, ConfinementSpacing, ConfinementFy);

		public IColumnReinforcement WithBarSize(RebarSize barSize) => new RectangularPattern(barSize, ZIntermediateCount, YIntermediateCount, MainFy, ConfinementSize, ConfinementSpacing, ConfinementFy);
		public IColumnReinforcement WithMainFy(double Fy) => new RectangularPattern(BarSize, ZIntermediateCount, YIntermediateCount, Fy, ConfinementSize, ConfinementSpacing, ConfinementFy);
		public IColumnReinforcement WithConfinementSize(RebarSize barSize) => new RectangularPattern(BarSize, ZIntermediateCount, YIntermediateCount, MainFy, barSize, ConfinementSpacing, ConfinementFy);
		public IColumnReinforcement WithConfinementSpacing(double spacing) => new RectangularPattern(BarSize, ZIntermediateCount, YIntermediateCount, MainFy, ConfinementSize, spacing, ConfinementFy);
		public IColumnReinforcement WithConfinementFy(double Fy) => new RectangularPattern(BarSize, ZIntermediateCount, YIntermediateCount, MainFy, ConfinementSize, ConfinementSpacing, Fy);

		/// <summary>
		/// Only the two bar sizes are swapped for the nearest size of the other system; the
		/// strengths and spacing pass through unchanged.
		/// </summary>
		public IColumnReinforcement ToMetric() => new RectangularPattern(Rebar.ClosestMetricRebar(BarSize), ZIntermediateCount, YIntermediateCount, MainFy, Rebar.ClosestMetricRebar(ConfinementSize), ConfinementSpacing, ConfinementFy);
		public IColumnReinforcement ToImperial() => new RectangularPattern(Rebar.ClosestUSRebar(BarSize), ZIntermediateCount, YIntermediateCount, MainFy, Rebar.ClosestUSRebar(ConfinementSize), ConfinementSpacing, ConfinementFy);

		/// <summary>
		/// Returns the first failing check in this order, or null. Zero intermediate counts are
		/// valid, and the bar sizes are not checked here.
		/// </summary>
		public string Error()
		{
			if (ZIntermediateCount < 0 || YIntermediateCount < 0)
				return "The intermediate bar counts cannot be negative.";
			if (MainFy <= 0)
				return "The yield strength of the longitudinal bars must be positive.";
			if (ConfinementFy <= 0)
				return "The yield strength of the confinement bars must be positive.";
			if (ConfinementSpacing <= 0)
				return "The confinement spacing must be positive.";
			return null;
		}

		public string ShapePatternError(ISection section)
			=> section is IRectangle ? null : "A rectangular bar pattern needs a rectangular column section.";

		public void Write(BinaryWriter stream)
		{
			stream.Write((int)BarSize);
			stream.Write(ZIntermediateCount);
			stream.Write(YIntermediateCount);
			stream.Write(MainFy);
			stream.Write((int)ConfinementSize);
			stream.Write(ConfinementSpacing);
			stream.Write(ConfinementFy);
		}

		public bool Equals(IColumnReinforcement other)
			=> other is RectangularPattern r && r.BarSize == BarSize && r.ZIntermediateCount == ZIntermediateCount &&
			   r.YIntermediateCount == YIntermediateCount && DoubleUtility.Equals(r.MainFy, MainFy) &&
			   r.ConfinementSize == ConfinementSize && DoubleUtility.Equals(r.ConfinementSpacing, ConfinementSpacing) &&
			   DoubleUtility.Equals(r.ConfinementFy, ConfinementFy);

		public override bool Equals(object obj) => Equals(obj as IColumnReinforcement);

		/// <summary>
		/// Only the exactly compared fields are hashed, because the doubles are compared within a
		/// tolerance and hashing them could give different hashes to patterns that are Equal.
		/// </summary>
		public override int GetHashCode() => HashCode.Combine(BarSize, ZIntermediateCount, YIntermediateCount, ConfinementSize);
	}
}
