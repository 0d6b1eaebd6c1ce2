/*
 * Holds wind eccentricities for each story of a building and formats them for reports. Each
 * LevelEccentricity pairs a story with one primary and two secondary directions and an
 * eccentricity for each. Its DisplayName and DisplayValue overrides label and format those three
 * values. StoryEccentricities keeps the entries in a fixed read-only array, highest level first.
 * GetReportTable builds five columns, then MakeRow fills one row per entry in that same column
 * order.
 */
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Data.Report;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using ETUnit = IXRARIX.Core.Units.ETUnit;

namespace IXRARIX.Data.Load.ASCE7.Wind
{
	public class StoryEccentricities : IReadOnlyList<StoryEccentricities.LevelEccentricity>
	{
		public class LevelEccentricity : UIObject
		{
			private readonly BuildingParameters.SingleStory mStory;
			/// <summary>
			/// These directions only label the eccentricity columns, through the DisplayName
			/// override.
			/// </summary>
			private readonly CardinalDirection mPriDirection, mSecDir1, mSecDir2;
			/// <summary>
			/// The eccentricities are stored exactly as passed; nothing checks their sign or range.
			/// </summary>
			private readonly double mPriEcc, mSecEcc1, mSecEcc2;

			public LevelEccentricity(BuildingParameters.SingleStory level, CardinalDirection primaryDirection, double primaryEcc, CardinalDirection secondaryDir1, double secondaryEcc1, CardinalDirection secondaryDir2, double secondaryEcc2)
			{
				mStory = level;
				mPriDirection = primaryDirection;
				mSecDir1 = secondaryDir1;
				mSecDir2 = secondaryDir2;
				mPriEcc = primaryEcc;
				mSecEcc1 = secondaryEcc1;
				mSecEcc2 = secondaryEcc2;
			}

			/// <summary>
			/// Browsable(false) keeps the raw story and direction objects out of property listings;
			/// the story is shown instead through LevelName and LevelHeight.
			/// </summary>
			[Browsable(false)]
			public BuildingParameters.SingleStory Level => mStory;

			[Browsable(false)]
			public CardinalDirection PrimaryDirection => mPriDirection;

			[Browsable(false)]
			public CardinalDirection SecondaryDirection1 => mSecDir1;

			[Browsable(false)]
			public CardinalDirection SecondaryDirection2 => mSecDir2;

			/// <summary>
			/// LevelName and LevelHeight are read through the stored story on every access rather
			/// than copied at construction.
			/// </summary>
			[DisplayName("Building Level"), Description("The level within the building.")]
			public string LevelName => Level.Name;

			[DisplayName("Level Height"), Description("The height from the ground to the story level."), Units(ETUnit.LENGTH_LARGE_UNIT)]
			public double LevelHeight => Level.LevelHeight;

			/// <summary>
			/// All three eccentricities share the display name "Ecc."; the DisplayName override
			/// tells them apart by direction.
			/// </summary>
			[DisplayName("Ecc."), Description("The eccentricity of the primary force when the design wind load case consists of wind acting in two directions."), Units(ETUnit.LENGTH_LARGE_UNIT)]
			public double PrimaryEcc => mPriEcc;

			[DisplayName("Ecc."), Description("The eccentricity of the force in the secondary direction when the design wind load case consists of wind acting in two directions."), Units(ETUnit.LENGTH_LARGE_UNIT)]
			public double SecondaryEcc1 => mSecEcc1;

			[DisplayName("Ecc."), Description("The eccentricity of the force in the secondary direction when the design wind load case consists of wind acting in two directions."), Units(ETUnit.LENGTH_LARGE_UNIT)]
			public double SecondaryEcc2 => mSecEcc2;

			/// <summary>
			/// Each eccentricity label gets its direction's Name() appended in parentheses, for
			/// example "Ecc. (" + name + ")". Other properties fall through to the base name
			/// unchanged.
			/// </summary>
			public override string DisplayName(string propertyName)
			{
				string displayName = base.DisplayName(propertyName);
				switch (propertyName)
				{
					case nameof(PrimaryEcc):
						return displayName + " (" + mPriDirection.Name() + ")";
					case nameof(SecondaryEcc1):
						return displayName + " (" + mSecDir1.Name() + ")";
					case nameof(SecondaryEcc2):
						return displayName + " (" + mSecDir2.Name() + ")";
					default:
						return base.DisplayName(propertyName);
				}
			}

			/// <summary>
			/// Only the three eccentricity properties get "+/- " in front of the base-formatted
			/// text, so a value shown as "2.5" becomes "+/- 2.5".
			/// </summary>
			public override string DisplayValue(string propertyName, bool showUnit)
			{
				string displayValue = base.DisplayValue(propertyName, showUnit);
				switch (propertyName)
				{
					case nameof(PrimaryEcc):
					case nameof(SecondaryEcc1):
					case nameof(SecondaryEcc2):
						return "+/- " + displayValue;
					default:
						return displayValue;
				}
			}
		}

		private readonly LevelEccentricity[] mData;
		/// <summary>
		/// The array never changes after construction, so its length is cached once.
		/// </summary>
		private readonly int mCount;

		public StoryEccentricities(IEnumerable<LevelEccentricity> eccs)
		{
			// SORT BY HEIGHT
			mData = eccs.OrderByDescending(i => i.LevelHeight).ToArray();
			// OrderByDescending is a stable sort, so stories of equal height keep their input
			// order. Index 0 is always the highest level.
			mCount = mData.Length;
		}

		public IEnumerator<LevelEccentricity> GetEnumerator()
		{
			return ((IEnumerable<LevelEccentricity>) mData).GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public int Count => mCount;
		/// <summary>
		/// An index outside 0 to Count - 1 throws from the array access.
		/// </summary>
		public LevelEccentricity this[int index] => mData[index];

		public DataTable GetReportTable(string title)
		{
			// Column headers come from the first entry only, so every entry is assumed to share
			// the same three directions; an empty collection falls back to the property names.
			TableColumn[] columns = {
				new TableColumn("Building Level"),
				new TableColumn("Level Height", ETUnit.LENGTH_LARGE_UNIT),
				new TableColumn(mCount > 0 ? mData[0].DisplayName(nameof(LevelEccentricity.PrimaryEcc)) : nameof(LevelEccentricity.PrimaryEcc), ETUnit.LENGTH_LARGE_UNIT.showUnit()),
				new TableColumn(mCount > 0 ? mData[0].DisplayName(nameof(LevelEccentricity.SecondaryEcc1)) : nameof(LevelEccentricity.SecondaryEcc1), ETUnit.LENGTH_LARGE_UNIT.showUnit()),
				new TableColumn(mCount > 0 ? mData[0].DisplayName(nameof(LevelEccentricity.SecondaryEcc2)) : nameof(LevelEccentricity.SecondaryEcc2), ETUnit.LENGTH_LARGE_UNIT.showUnit())
			};
			// Rows are produced through this collection's enumerator, so the table lists levels
			// from highest to lowest.
			return Utilities.GetDataTable(title, columns, this.Select(i => MakeRow(i, columns)));
		}

		/// <summary>
		/// The counter pairs each cell with the column at the same position. Cell order must
		/// therefore match the columns array in GetReportTable. The eccentricity cells are the "+/-
		/// " strings, built without unit text.
		/// </summary>
		private static TableCell[] MakeRow(LevelEccentricity d, IReadOnlyList<ITableColumn> columns)
		{
			int i = 0;
			return new TableCell[]
			{
				new TableCell(columns[i++], d.LevelName),
				new TableCell(columns[i++], d.LevelHeight),
				new TableCell(columns[i++], d.DisplayValue(nameof(LevelEccentricity.PrimaryEcc), false)),
				new TableCell(columns[i++], d.DisplayValue(nameof(LevelEccentricity.SecondaryEcc1), false)),
				new TableCell(columns[i++], d.DisplayValue(nameof(LevelEccentricity.SecondaryEcc2), false))
			};
		}
	}
}
