/*
 * Keeps the process-wide list of grids, reached through the lazily created Manager instance, and
 * answers closest-point queries against the visible ones. Grids enter through Add, which renames
 * each one against the names already held and stores an immutable copy. Modify, Reset and Read
 * replace entries, and Reset puts back just the default grid. Write and Read serialise the list as
 * a version stamp, a count, a type tag plus builder payload for each grid, and a closing stamp.
 * Older files are consumed by the legacy readers and leave only the default grid.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Preferences;
using static IXRARIX.Data.Grids.PrePopulatedGrids;

namespace IXRARIX.Data.Grids
{
	public class GridManager
	{
		/// <summary>
		/// Within this class the preference is read only in Reset, so a change reaches the default
		/// grid's visibility after the next Reset or after an empty Read.
		/// </summary>
		public static readonly BoolPreference ShowDefaultGrid = new BoolPreference("Show Default Grid", true, BoolPreference.Display.YesNo, null);
		public static readonly ColorPreference GridHighlightColorPreference = new ColorPreference("Grid Highlight", IXRARIXColor.LightGray);
		public static readonly ColorPreference GridLineColorPreference = new ColorPreference("Grid Line", IXRARIXColor.Blue);
		public static readonly IntPreference GridLineThickness = new IntPreference("Grid Line Thickness", 1, 1, 10);
		public static readonly IntPreference GridHighlightSize = new IntPreference("Grid Highlight Size", 4, 1, 10);

		public IReadOnlyList<BaseGrid> Grids => mGrids;

		/// <summary>
		/// Asks each visible grid for its nearest point to (x, y, z), drops null answers and
		/// returns the nearest of those; with no visible grids or no answers it returns
		/// Point3D.Origin rather than null.
		/// </summary>
		public IPoint3D ClosestPoint(double x, double y, double z)
		{
			var pt = new Point3D(x, y, z);
			var points = mGrids.Where(g => g.IsVisible).Select(g => g.ClosestPoint(pt)).Where(p => p != null).ToArray();
			if (!points.Any())
				return Point3D.Origin;
			return points.Closest(pt);
		}

		public static GridManager Manager => mManager.Value;

		private GridManager()
		{
			// The list must exist before Reset, which clears it and adds the default grid.
			mGrids = new List<BaseGrid>();
			Reset();
		}

		public void Add(BaseGrid grid, bool isVisible)
		{
			if (grid == null)
				return;
			// The incoming grid is never stored itself: a builder copy gets a name derived by
			// NameGenerator from the grid's name and the current names, plus the visibility
			// argument, which overrides the grid's own flag.
			var name = NameGenerator.Generate(grid.Name, mGrids.Select(g => g.Name), false, false);
			var newGrid = grid.ToBuilder();
			newGrid.Name = name;
			newGrid.IsVisible = isVisible;
			mGrids.Add(newGrid.ToImmutableBase());
		}

		/// <summary>
		/// Modify a grid.
		/// </summary>
		/// <param name="original">The object you want to modify.</param>
		/// <param name="template">Template containing the data the original grid should have.</param>
		/// <returns>A string containing an error message or null - if no error occurred.</returns>
		public string Modify(BaseGrid original, BaseGrid template)
		{
			// A non-null IsValid result is the error text and stops before any change; a null
			// template, or an original not in the list, falls through to null, the success value,
			// with nothing changed.
			if (template?.IsValid() is string result)
				return result;
			// The replacement goes through Add, so it is renamed against the remaining grids and
			// appended at the end of the list instead of taking the original's position.
			if (template != null && mGrids.Remove(original))
				Add(template, template.IsVisible);
			return null;
		}

		/// <summary>
		/// Reset the grids to their defaults.
		/// </summary>
		public void Reset()
		{
			mGrids.Clear();
			Add(DefaultGrid, ShowDefaultGrid.BoolValue);
		}

		/// <summary>
		/// Removes the passed grid from the registry.
		/// </summary>
		/// <param name="grid">The grid you'd like to remove.</param>
        /// <returns>True if the grid was successfully removed; otherwise, false.</returns>
		public bool Remove(BaseGrid grid)
		{
			// Protection is by name: any grid whose name equals the default grid's name is
			// refused, and everything else is removed with List.Remove, which matches by Equals.
			if (grid?.Name == DefaultGrid.Name) //can't remove the first grid... default grid
				return false;
			return mGrids.Remove(grid);
		}
		#region To/From
		/// <summary>
		/// Written at the start and end of the stream; files carrying a smaller stamp are routed to
		/// the legacy readers.
		/// </summary>
		private const int CURRENT_VERSION = 20190603;

		/// <summary>
		/// These numbers are stored as type tags and must stay in step with EnumParse; renumbering
		/// either one would make saved files load as the wrong grid type.
		/// </summary>
		static int EnumType(BaseGrid grid)
		{
			if (grid is RectangularGrid)
				return 0;
			if (grid is IrregularGrid)
				return 1;
			if (grid is PolarGrid)
				return 2;
			if (grid is LineGrid)
				return 3;
			if (grid is SphericalGrid)
				return 4;
			throw new IXRARIXException("Add a new grid type?");
		}
		static GridBuilder EnumParse(int type)
		{
			switch (type)
			{
				case 0:
					return new RectangularGridBuilder();
				case 1:
					return new IrregularGridBuilder();
				case 2:
					return new PolarGridBuilder();
				case 3:
					return new LineGridBuilder();
				case 4:
					return new SphericalGridBuilder();
				default:
					throw new IXRARIXException("Add a new grid type?");
			}
		}
		public void Write(BinaryWriter stream)
		{
			stream.Write(CURRENT_VERSION);
			stream.Write(mGrids.Count);
			foreach (var grid in mGrids)
			{
				stream.Write(EnumType(grid));
				// The payload is whatever the builder's Write emits; Read must consume it with the
				// builder EnumParse picks for the same tag.
				grid.ToBuilder().Write(stream);
			}
			stream.Write(CURRENT_VERSION);
		}
		public void Read(BinaryReader stream)
		{
			// Clearing first means a read that throws midway leaves only the grids read before the
			// failure.
			mGrids.Clear();
			var v = ReadFile.CheckVersion(stream, "GridManager", CURRENT_VERSION);
			var size = stream.ReadInt32();
			for (var i = 0; i < size; ++i)
			{
				var itype = stream.ReadInt32();
				// Legacy records are only consumed to keep the stream aligned and no grid is added
				// for them, so an old file ends up with just the default grid through the Reset
				// below.
				if (v < CURRENT_VERSION)
					ReadLegacy(itype, stream);
				else
				{
					var builder = EnumParse(itype);
					builder.Read(stream);
					// Grids read here bypass Add, so their stored names and visibility are kept as
					// written.
					var grid = builder.ToImmutableBase();
					mGrids.Add(grid);
				}
			}
			ReadFile.DoubleCheckVersion(stream, v);
			// An empty result, from an old file or a stored count of zero, is replaced by the
			// default grid.
			if (!mGrids.Any())
				Reset();
		}
		#region Legacy Reading
		/// <summary>
		/// Tags 1 to 7, 12 and 13 use the single-record layout, and 8 to 11 wrap that record with
		/// extra sequences; tag 0 or any other value throws.
		/// </summary>
		static void ReadLegacy(int itype, BinaryReader stream)
		{
			if ((1 <= itype && itype <= 7) || itype == 12 || itype == 13)
			{
				ReadLegacy_Version1(stream);
			}
			else if (8 <= itype && itype <= 11)
			{
				ReadLegacy_Version2(stream);
			}
			else throw new IXRARIXException("unknown legacy grid type");
		}
		/// <summary>
		/// Layout: version int, one version-1 record, three count-prefixed runs of doubles and a
		/// closing int, all discarded.
		/// </summary>
		static void ReadLegacy_Version2(BinaryReader stream)
		{
			stream.ReadInt32(); //Version
			ReadLegacy_Version1(stream);
			{
				var count = stream.ReadInt32();
				for (var i = 0; i < count; ++i)
					stream.ReadDouble();
			}
			{
				var count = stream.ReadInt32();
				for (var i = 0; i < count; ++i)
					stream.ReadDouble();
			}
			{
				var count = stream.ReadInt32();
				for (var i = 0; i < count; ++i)
					stream.ReadDouble();
			}
			stream.ReadInt32(); //Version
		}
		/// <summary>
		/// Discards one older record: version, string, int, two bools, three groups of three
		/// doubles and a bool, three doubles, a 4-by-4 block of doubles, three more doubles only
		/// when the record version is at least 20151208, and a closing int.
		/// </summary>
		static void ReadLegacy_Version1(BinaryReader stream)
		{
			var ver = stream.ReadInt32();
			stream.ReadString();
			stream.ReadInt32();
			stream.ReadBoolean();
			stream.ReadBoolean();
			for (var i = 0; i < 3; ++i)
			{
				stream.ReadDouble();
				stream.ReadDouble();
				stream.ReadDouble();
				stream.ReadBoolean();
			}
			stream.ReadDouble();
			stream.ReadDouble();
			stream.ReadDouble();
			for (var i = 0; i < 4; ++i)
				for (var j = 0; j < 4; ++j)
					stream.ReadDouble();
			if (ver >= 20151208)
			{
				stream.ReadDouble();
				stream.ReadDouble();
				stream.ReadDouble();
			}
			stream.ReadInt32(); //Version
		}
		#endregion
		#endregion
		private readonly List<BaseGrid> mGrids;

		/// <summary>
		/// Construction is deferred to the first Manager access, and with Lazy's default mode it
		/// runs once even if several threads race.
		/// </summary>
		private static readonly Lazy<GridManager> mManager = new Lazy<GridManager>(() => new GridManager());
	}
}
