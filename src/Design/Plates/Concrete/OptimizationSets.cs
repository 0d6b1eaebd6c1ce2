/*
 * Holds the candidate slab rebar sets for six locations: single X and Y, and top and bottom X and
 * Y. Locations and Flat hand out either the two single lists or the four top/bottom lists,
 * depending on isSingle. Write and the BinaryReader constructor must process the six lists in the
 * same order, between a version marker written before and after them. Equality compares each list
 * element by element.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Collections.Immutable;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;

namespace IXRARIX.Design.Plates.Concrete
{
	public sealed class OptimizationSets
	{
		public IReadOnlyList<SlabRebarSet> SingleX { get; }
		public IReadOnlyList<SlabRebarSet> SingleY { get; }
		public IReadOnlyList<SlabRebarSet> TopX { get; }
		public IReadOnlyList<SlabRebarSet> TopY { get; }
		public IReadOnlyList<SlabRebarSet> BottomX { get; }
		public IReadOnlyList<SlabRebarSet> BottomY { get; }

		/// <summary>
		/// One list is shared by all six locations, and unlike the other constructor it keeps
		/// duplicates.
		/// </summary>
		public OptimizationSets(IEnumerable<SlabRebarSet> oneForAll)
		{
			SingleX = oneForAll.ToImmutableList();
			SingleY = SingleX;
			TopX = SingleX;
			TopY = SingleX;
			BottomX = SingleX;
			BottomY = SingleX;
		}
		public OptimizationSets(IEnumerable<SlabRebarSet> singleX,
			IEnumerable<SlabRebarSet> singleY,
			IEnumerable<SlabRebarSet> topX,
			IEnumerable<SlabRebarSet> topY,
			IEnumerable<SlabRebarSet> bottomX,
			IEnumerable<SlabRebarSet> bottomY)
		{
			SingleX = ToDistImmutableList(singleX);
			SingleY = ToDistImmutableList(singleY);
			TopX = ToDistImmutableList(topX);
			TopY = ToDistImmutableList(topY);
			BottomX = ToDistImmutableList(bottomX);
			BottomY = ToDistImmutableList(bottomY);
		}
		/// <summary>
		/// Distinct keeps the first occurrence of each set in source order, so the order of the
		/// candidates survives deduplication.
		/// </summary>
		internal static ImmutableList<SlabRebarSet> ToDistImmutableList(IEnumerable<SlabRebarSet> input)
		{
			return input.Distinct().ToImmutableList();
		}

		public IEnumerable<SlabRebarSet> Flat(bool isSingle)
		{
			// A set listed under several locations is yielded only once.
			return Locations(isSingle).SelectMany(loc => loc).Distinct();
		}
		public IEnumerable<IEnumerable<SlabRebarSet>> Locations(bool isSingle)
		{
			return isSingle
				? new[] { SingleX, SingleY }.Enumerate()
				: new[] { TopX, TopY, BottomX, BottomY }.Enumerate();
		}

		public void Write(BinaryWriter stream)
		{
			// The same marker closes the data, so the reader can detect a stream that was cut
			// short or misaligned.
			stream.Write(20180820);
			Write(SingleX);
			Write(SingleY);
			Write(TopX);
			Write(TopY);
			Write(BottomX);
			Write(BottomY);
			stream.Write(20180820);

			void Write(IReadOnlyList<SlabRebarSet> mat)
			{
				// Each list is written as a count followed by its items, which ReadSet consumes
				// with ReadInt32 and then that many SlabRebarSet reads.
				stream.Write(mat.Count);
				foreach (var item in mat)
					item.Write(stream);
			}
		}
		public OptimizationSets(BinaryReader stream)
		{
			var version = ReadFile.CheckVersion(stream, nameof(OptimizationSets), 20180820);
			SingleX = ReadSet();
			SingleY = ReadSet();
			TopX = ReadSet();
			TopY = ReadSet();
			BottomX = ReadSet();
			BottomY = ReadSet();
			ReadFile.DoubleCheckVersion(stream, version);

			ImmutableList<SlabRebarSet> ReadSet()
				=> Enumerable.Range(0, stream.ReadInt32()).Select(i => new SlabRebarSet(stream)).ToImmutableList();
		}
		public override bool Equals(object obj) => Equals(obj as OptimizationSets);
		/// <summary>
		/// SequenceEqual depends on order, so the same sets in a different order make the instances
		/// unequal.
		/// </summary>
		public bool Equals(OptimizationSets other)
			=> other != null &&
				SingleX.SequenceEqual(other.SingleX) &&
				SingleY.SequenceEqual(other.SingleY) &&
				TopX.SequenceEqual(other.TopX) &&
				TopY.SequenceEqual(other.TopY) &&
				BottomX.SequenceEqual(other.BottomX) &&
				BottomY.SequenceEqual(other.BottomY);
		public override int GetHashCode()
		{
			// Equal instances have equal SingleX lists and so equal counts, which keeps this hash
			// consistent with Equals.
			return SingleX.Count();
		}
		public static bool operator ==(OptimizationSets a, OptimizationSets b)
		{
			// The reference check also covers both operands being null, which then compare equal.
			if (ReferenceEquals(a, b)) return true;
			if (a is null || b is null) return false;
			return a.Equals(b);
		}
		public static bool operator !=(OptimizationSets a, OptimizationSets b) => !(a == b);
	}
}
