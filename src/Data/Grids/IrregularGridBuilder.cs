/*
 * Mutable, property-grid-editable form of IrregularGrid holding one list of segment lengths per
 * axis. Count properties grow or shrink those lists, while per-segment sizes are shown as
 * dictionaries keyed by 1-based position and written back through SetDynamicValue. ToImmutable
 * builds a grid from the current state. Write and Read store the base fields and the three lists
 * between matching version stamps and must stay mirrored.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Utility.Reflection;

namespace IXRARIX.Data.Grids
{
	public class IrregularGridBuilder : GridBuilder
	{
		public IrregularGridBuilder()
		{
			mSegmentsX = new List<double>();
			mSegmentsY = new List<double>();
			mSegmentsZ = new List<double>();
			// Setting counts on the empty lists fills each axis with three segments of SetCount's
			// fallback size of 120.
			NumberSegmentsY = NumberSegmentsZ = NumberSegmentsX = 3;
		}
		public IrregularGridBuilder(IrregularGrid g)
			: base(g)
		{
			Debugging.AssertObject(g, "grid sent to IrregularGridBuilder");
			// ToList copies, so editing the builder never changes the source grid.
			mSegmentsX = g.SegmentsX.ToList();
			mSegmentsY = g.SegmentsY.ToList();
			mSegmentsZ = g.SegmentsZ.ToList();
		}

		/// <summary>
		/// The lists are passed live, but IrregularGrid copies them, so later builder edits leave
		/// the result unchanged.
		/// </summary>
		public IrregularGrid ToImmutable() => new IrregularGrid(IsVisible, Name, GetCenter(), GetRotation(), mSegmentsX, mSegmentsY, mSegmentsZ);

		public override BaseGrid ToImmutableBase() => ToImmutable();

		[Category("Segments")]
		[DisplayName("# X-Segments")]
		[IntValueRange(50, 0)]
		[Description("Sets the number of segments in the X-direction. One of the three directions can be zero to create a planar grid.")]
		public int NumberSegmentsX
		{
			get => mSegmentsX.Count;
			set => SetCount(value, mSegmentsX);
		}

		[Category("Segments")]
		[DisplayName("# Y-Segments")]
		[IntValueRange(50, 0)]
		[Description("Sets the number of segments in the Y-direction. One of the three directions can be zero to create a planar grid.")]
		public int NumberSegmentsY
		{
			get => mSegmentsY.Count;
			set => SetCount(value, mSegmentsY);
		}

		[Category("Segments")]
		[DisplayName("# Z-Segments")]
		[IntValueRange(50, 0)]
		[Description("Sets the number of segments in the Z-direction. One of the three directions can be zero to create a planar grid.")]
		public int NumberSegmentsZ
		{
			get => mSegmentsZ.Count;
			set => SetCount(value, mSegmentsZ);
		}

		/// <summary>
		/// Shrinking cuts from the end, and growing repeats the last size, or 120 when LastOrNull
		/// gives null: [10, 20] set to 4 becomes [10, 20, 20, 20], and set to 1 becomes [10].
		/// Categories are invalidated only when the count really changes.
		/// </summary>
		private void SetCount(int value, List<double> segments)
		{
			var size = segments.Count;
			if (value == size)
				return;
			if (value < size)
				segments.RemoveRange(value, size - value);
			else
			{
				var lastSegment = segments.LastOrNull() ?? 120;
				segments.AddRange(Enumerable.Repeat(lastSegment, value - size));
			}
			InvalidateCategories();
		}

		[DisplayName("X Segment Sizes")]
		[Category("X Segment Sizes")]
		[Description("Specifies the size of each individual grid segment in the X-direction.")]
		[Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.POSITIVE_VALUE)]
		public Dictionary<string, double> SegmentsX => ToDictionary(mSegmentsX);

		[DisplayName("Y Segment Sizes")]
		[Category("Y Segment Sizes")]
		[Description("Specifies the size of each individual grid segment in the Y-direction.")]
		[Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.POSITIVE_VALUE)]
		public Dictionary<string, double> SegmentsY => ToDictionary(mSegmentsY);

		[DisplayName("Z Segment Sizes")]
		[Category("Z Segment Sizes")]
		[Description("Specifies the size of each individual grid segment in the Z-direction.")]
		[Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.POSITIVE_VALUE)]
		public Dictionary<string, double> SegmentsZ => ToDictionary(mSegmentsZ);

		/// <summary>
		/// Keys are 1-based position strings ("1", "2", …) in a fresh dictionary, so editing the
		/// returned object changes nothing; edits must come back through SetDynamicValue.
		/// </summary>
		private static Dictionary<string, double> ToDictionary(List<double> segments) => segments.Select((x, i) => (string.Format("{0}", i + 1), x)).ToDictionary(p => p.Item1, p => p.Item2);

		public override void SetDynamicValue(string propertyName, string key, object value)
		{
			// These names must match the dictionary properties exactly; any other name is ignored.
			if (propertyName == "SegmentsX")
				SetValue(mSegmentsX, key, value);
			if (propertyName == "SegmentsY")
				SetValue(mSegmentsY, key, value);
			if (propertyName == "SegmentsZ")
				SetValue(mSegmentsZ, key, value);
		}

		public override void Write(BinaryWriter stream)
		{
			// The stamp opens and closes the record and must equal the one Read checks, and the
			// order of base fields, X, Y and Z must match Read.
			stream.Write(20190528);
			base.Write(stream);
			ReadFile.WriteSeq(stream, mSegmentsX);
			ReadFile.WriteSeq(stream, mSegmentsY);
			ReadFile.WriteSeq(stream, mSegmentsZ);
			stream.Write(20190528);
		}

		public override void Read(BinaryReader stream)
		{
			var v = ReadFile.CheckVersion(stream, "IrregularGridBuilder", 20190528);
			base.Read(stream);
			ReadFile.ReadSeq(stream, mSegmentsX);
			ReadFile.ReadSeq(stream, mSegmentsY);
			ReadFile.ReadSeq(stream, mSegmentsZ);
			ReadFile.DoubleCheckVersion(stream, v);
		}

		public override bool Visible(string propertyName, string categoryName)
		{
			// Z count and sizes are only hidden when XYOnly holds; the Z list is kept, written and
			// passed to the grid.
			if (propertyName == "NumberSegmentsZ" || propertyName == "SegmentsZ")
				return !XYOnly;
			return base.Visible(propertyName, categoryName);
		}

		private static void SetValue(List<double> segments, string key, object value)
		{
			// The key is the 1-based position made by ToDictionary; a non-numeric key is ignored,
			// one outside 1 to count throws from the list indexer, and value must be a boxed
			// double or the cast throws.
			if (int.TryParse(key, out var i))
				segments[i - 1] = (double)value;
		}

		private readonly List<double> mSegmentsX;
		private readonly List<double> mSegmentsY;
		private readonly List<double> mSegmentsZ;
	}
}
