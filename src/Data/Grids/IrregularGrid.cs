/*
 * Immutable grid whose cells along each axis have their own sizes, given as lists of segment
 * lengths. The constructor copies the three lists, then precomputes every node as running sums of
 * those lengths passed through the base Transform, along with the lines joining the first and last
 * node along each axis. Validation, equality and hashing all work from the segment lists.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;

namespace IXRARIX.Data.Grids
{
	public sealed class IrregularGrid : BaseGrid
	{
		public IrregularGrid(bool isVisible, string name, IPoint3D center, IPoint3D orientation, IEnumerable<double> segmentsX, IEnumerable<double> segmentsY, IEnumerable<double> segmentsZ)
			: base(isVisible, name, center, orientation)
		{
			Debugging.AssertObject(segmentsX, "X segments sent to IrregularGrid");
			Debugging.AssertObject(segmentsY, "Y segments sent to IrregularGrid");
			Debugging.AssertObject(segmentsZ, "Z segments sent to IrregularGrid");
			// ToImmutableArray copies the sequences, so later changes to a caller's list, such as
			// a builder's, never reach this grid; points and lines are built once here, after the
			// base constructor has run.
			mXLines = ImmutableArray.ToImmutableArray(segmentsX);
			mYLines = ImmutableArray.ToImmutableArray(segmentsY);
			mZLines = ImmutableArray.ToImmutableArray(segmentsZ);
			mPoints = GenerateGridPoints();
			mLines = GenerateGridLines();
		}

		public override GridBuilder ToBuilder() => new IrregularGridBuilder(this);

		public IReadOnlyList<double> SegmentsX => mXLines;

		public IReadOnlyList<double> SegmentsY => mYLines;

		public IReadOnlyList<double> SegmentsZ => mZLines;

		public override IReadOnlyList<IPoint3D> GridPoints => mPoints;

		public override IReadOnlyList<GridLine> GridLines => mLines;

		public override string IsValid()
		{
			var result = base.IsValid();
			if (result != null)
				return result;
			if (SegmentsX.Count < 0)
				return "X-Segment Size cannot be negative.";
			if (SegmentsY.Count < 0)
				return "Y-Segment Size cannot be negative.";
			if (SegmentsZ.Count < 0)
				return "Z-Segment Size cannot be negative.";
			// Each length must be strictly positive; an empty list passes and gives a single plane
			// of nodes on that axis.
			if (SegmentsX.Any(s => s <= 0))
				return "X-Segment must be positive.";
			if (SegmentsY.Any(s => s <= 0))
				return "Y-Segment must be positive.";
			if (SegmentsZ.Any(s => s <= 0))
				return "Z-Segment must be positive.";
			return null;
		}

		/// <summary>
		/// Nodes are emitted with z innermost, so axis indices (i, j, k) sit at index
		/// i*(ny+1)*(nz+1) + j*(nz+1) + k, where each n is that axis's segment count; coordinates
		/// are running sums, so X segments [10, 20] give x = 0, 10, 30. GenerateGridLines depends
		/// on this order.
		/// </summary>
		private List<IPoint3D> GenerateGridPoints()
		{
			var pts = new List<IPoint3D>();
			double totalX = 0;
			for (var i = 0; i <= SegmentsX.Count; i++)
			{
				var x = (i == 0) ? 0 : SegmentsX[i - 1];
				totalX += x;
				double totalY = 0;
				for (var j = 0; j <= SegmentsY.Count; j++)
				{
					var y = (j == 0) ? 0 : SegmentsY[j - 1];
					totalY += y;
					double totalZ = 0;
					for (var k = 0; k <= SegmentsZ.Count; k++)
					{
						var z = (k == 0) ? 0 : SegmentsZ[k - 1];
						totalZ += z;
						var pt = new Point3D(totalX, totalY, totalZ);
						pts.Add(Transform(pt));
					}
				}
			}
			return pts;
		}

		private List<GridLine> GenerateGridLines()
		{
			var lines = new List<GridLine>();
			var numYZ = (SegmentsY.Count + 1) * (SegmentsZ.Count + 1);
			var numXZ = (SegmentsX.Count + 1) * (SegmentsZ.Count + 1);
			var numXY = (SegmentsX.Count + 1) * (SegmentsY.Count + 1);
			for (var i = 1; i <= numYZ; i++)
			{
				// Node i-1 on the x = 0 face is paired with the same (j, k) node on the last x
				// plane, nx*(ny+1)*(nz+1) indices further on.
				var line = new GridLine(i - 1, i + SegmentsX.Count * (SegmentsY.Count + 1) * (SegmentsZ.Count + 1) - 1);
				lines.Add(line);
			}
			for (var i = 1; i <= numXZ; i++)
			{
				// ind is the x index and (i-1) mod (nz+1) the z index; start is that node on the
				// first y row, and end adds ny*(nz+1) to reach the last y row.
				var ind = Convert.ToInt32(Math.Floor((i - 1) / (SegmentsZ.Count + 1.0)));
				var start = i + ind * ((SegmentsY.Count + 1) * (SegmentsZ.Count + 1) - (SegmentsZ.Count + 1)) - 1;
				var end = i + SegmentsY.Count * (SegmentsZ.Count + 1) + ind * ((SegmentsY.Count + 1) * (SegmentsZ.Count + 1) - (SegmentsZ.Count + 1)) - 1;
				var line = new GridLine(start, end);
				lines.Add(line);
			}
			for (var i = 1; i <= numXY; i++)
			{
				// Each run of nz+1 consecutive indices shares (i, j), so every Z line joins the
				// first and last node of one run.
				var line = new GridLine((i - 1) * (SegmentsZ.Count + 1), i * (SegmentsZ.Count + 1) - 1);
				lines.Add(line);
			}
			return lines;
		}

		public override bool Equals(object obj) => Equals(obj as IrregularGrid);
		public bool Equals(IrregularGrid other) => base.Equals(other)
			&& Equ(SegmentsX, other.SegmentsX)
			&& Equ(SegmentsY, other.SegmentsY)
			&& Equ(SegmentsZ, other.SegmentsZ);

		/// <summary>
		/// Compares element by element with DoubleUtility's comparer; lists of different length are
		/// unequal.
		/// </summary>
		private static bool Equ(IEnumerable<double> a, IEnumerable<double> b) => a.SequenceEqual(b, DoubleUtility.EqualityComparer);

		/// <summary>
		/// Built only from the counts, so grids that Equals treats as equal get the same hash,
		/// while many unequal grids collide.
		/// </summary>
		public override int GetHashCode() => SegmentsX.Count + SegmentsY.Count + SegmentsZ.Count;

		private readonly IReadOnlyList<double> mXLines;
		private readonly IReadOnlyList<double> mYLines;
		private readonly IReadOnlyList<double> mZLines;
		private readonly IReadOnlyList<IPoint3D> mPoints;
		private readonly IReadOnlyList<GridLine> mLines;
	}
}
