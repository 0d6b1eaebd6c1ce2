using IXRARIX.Core.Units;
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Data.Report;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;

namespace IXRARIX.Data.Load.ASCE7.Wind
{
    /// <summary>
    /// Represents the wind forces acting on all story levels of the <see cref="BuildingParameters"/>.
    /// </summary>
    public class StoryForces : IReadOnlyList<StoryForces.StoryLevelForce>
    {
        #region Fields

        private readonly StoryLevelForce[] mData;
        private readonly StoryEccentricities mEccentric;
        private readonly IReadOnlyList<StoryLevelForce> mC1;
        private readonly IReadOnlyList<StoryLevelForce> mC2;
        private readonly IReadOnlyList<StoryLevelForce> mC3;
        private readonly IReadOnlyList<StoryLevelForce> mC4;
        private readonly IReadOnlyList<StoryLevelForce> mMinL;
        private readonly int mCount;

        #endregion
        #region Constructors

        /// <summary>
        /// Creates the wind forces for all story levels of the <see cref="BuildingParameters"/>.
        /// </summary>
        /// <param name="forces">The forces on all levels.</param>
        /// <param name="ecc">The applicable eccentricities.</param>
        public StoryForces (IEnumerable<StoryLevelForce> forces, IEnumerable<StoryEccentricities.LevelEccentricity> ecc)
        {
            // Store the data.
            mData       = forces.OrderByDescending(i => i.SecondaryDirection).ThenByDescending(i => i.Story.Level).ToArray();
            // The order is secondary direction descending, then level descending. Null sorts below
            // any value, so one-way rows (no secondary direction) come after all two-way rows, and
            // each group runs from the top level down.
            mCount      = mData.Length;
            // Where keeps the sorted order, so each case list is also ordered by secondary
            // direction and then top level first. Each list is copied to an array once, so the
            // case properties never re-run the filter.
            mC1         = mData.Where(i => i.Case == DesignWindLC.Case1).ToArray();
            mC2         = mData.Where(i => i.Case == DesignWindLC.Case2).ToArray();
            mC3         = mData.Where(i => i.Case == DesignWindLC.Case3).ToArray();
            mC4         = mData.Where(i => i.Case == DesignWindLC.Case4).ToArray();
            // A force whose Case matches none of these five values still counts in Count and
            // enumeration, but it appears in no case list or report table.
            mMinL       = mData.Where(i => i.Case == DesignWindLC.MinimumWind).ToArray();
            // The eccentricities are held in their own wrapper and are independent of the forces,
            // so either sequence may be empty without affecting the other.
            mEccentric  = new StoryEccentricities(ecc);
        }

        #endregion
        #region Public Properties

        /// <summary>
        /// Gets the eccentricities between the story levels.
        /// </summary>
        public StoryEccentricities Eccentricities => mEccentric;

        /// <summary>
        /// Gets all forces for the first design wind load case.
        /// </summary>
        public IReadOnlyList<StoryLevelForce> Case1 => mC1;
        /// <summary>
        /// Gets all forces for the second design wind load case.
        /// </summary>
        public IReadOnlyList<StoryLevelForce> Case2 => mC2;
        /// <summary>
        /// Gets all forces for the third design wind load case.
        /// </summary>
        public IReadOnlyList<StoryLevelForce> Case3 => mC3;
        /// <summary>
        /// Gets all forces for the fourth design wind load case.
        /// </summary>
        public IReadOnlyList<StoryLevelForce> Case4 => mC4;
        /// <summary>
        /// Gets all forces for the minimum wind load case.
        /// </summary>
        public IReadOnlyList<StoryLevelForce> MinLoadCase => mMinL;

        #endregion
        #region Implementation of IReadOnlyList<StoryLevelForces>

        /// <inheritdoc />
        public IEnumerator<StoryLevelForce> GetEnumerator () => ((IEnumerable<StoryLevelForce>)mData).GetEnumerator();
        /// <summary>
        /// The non-generic enumerator forwards to the typed one so both walk the same sorted array.
        /// </summary>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator () => GetEnumerator();

        /// <inheritdoc />
        public int Count => mCount;
        /// <inheritdoc />
        public StoryLevelForce this [int index] => mData [index];

        #endregion
        #region Methods

        /// <summary>
        /// Gets the eccentricity information.
        /// </summary>
        /// <param name="title">The title for this table.</param>
        /// <returns>The eccentricity table.</returns>
        public DataTable GetEccentricityTable(string title)
        {
            // Delegates to the eccentricities so the table reflects the same data exposed by the
            // Eccentricities property.
            return Eccentricities.GetReportTable(title);
        }
        /// <summary>
        /// Gets all of the load case tables.
        /// </summary>
        /// <param name="titlePrefix">The prefix for the title of each table.</param>
        /// <returns>One table for each design wind load case and the minimum load case.</returns>
        public IEnumerable<DataTable> GetForceTables(string titlePrefix)
        {
            // The body is an iterator, so no table is built until the caller enumerates.
            // Enumerating twice builds a fresh set of five tables. A case with no forces still
            // yields a table with headers and no rows.
            yield return Utilities.GetDataTable(titlePrefix + " Design Case 1",   Columns, Case1.Select(MakeRow));
            yield return Utilities.GetDataTable(titlePrefix + " Design Case 2",   Columns, Case2.Select(MakeRow));
            yield return Utilities.GetDataTable(titlePrefix + " Design Case 3",   Columns, Case3.Select(MakeRow));
            yield return Utilities.GetDataTable(titlePrefix + " Design Case 4",   Columns, Case4.Select(MakeRow));
            yield return Utilities.GetDataTable(titlePrefix + " Minimum Load", Columns, MinLoadCase.Select(MakeRow));
        }
        private static IReadOnlyList<ITableColumn> Columns
        {
            get
            {
                // Each access returns a new array. The column order here must match the order of
                // the cells in MakeRow, because cells are matched to columns by position.
                return new[]
                {
                    new TableColumn("Building Level"),
                    new TableColumn("Secondary Direction"),
                    new TableColumn("Tributary Range"),
                    new TableColumn("Tributary Height", ETUnit.LENGTH_LARGE_UNIT),
                    new TableColumn("Primary Force", ETUnit.FORCE_UNIT),
                    new TableColumn("Secondary Force", ETUnit.FORCE_UNIT.showUnit()),
                    new TableColumn("Torsional Moment", ETUnit.MOMENT_UNIT.showUnit())
                };
            }
        }
        /// <summary>
        /// Builds one row from a single level force. Nullable values come back as "---" through
        /// DisplayValue, so a row is complete even for one-way wind.
        /// </summary>
        private static TableCell[] MakeRow(StoryLevelForce d)
        {
            // The counter steps through the columns in declaration order. Inserting or reordering
            // a cell without doing the same in Columns shifts every later cell under the wrong
            // header.
            var i  = 0;
            // Read once into a local so that all seven cells of the row index the same column
            // array instead of building a new one for each cell.
            var cc = Columns;
            return new[]
            {
                new TableCell(cc[i++], d.LevelName),
                new TableCell(cc[i++], d.SecondaryDisplay),
                new TableCell(cc[i++], d.HeightRange),
                new TableCell(cc[i++], d.TribHeight),
                new TableCell(cc[i++], d.PrimaryForce),
                new TableCell(cc[i++], d.DisplayValue(nameof(d.SecondaryForce), false)),
                new TableCell(cc[i++], d.DisplayValue(nameof(d.TorsionalMoment), false))
            };
        }

        #endregion
        /// <summary>
        /// Represents the forces acting on a single story level.
        /// </summary>
        public class StoryLevelForce : UIObject, IWindDLCForces
        {
            #region Constructors
            
            /// <summary>
            /// Creates the forces for a story level.
            /// </summary>
            public StoryLevelForce (DesignWindLC windCase, BuildingParameters.SingleStory story, CardinalDirection primaryDirection, double primaryForce, CardinalDirection? secondaryDirection = null, double? secondaryForce = null, double? moment = null)
            {
                // Store the data.
                Case                = windCase;
                // SecondaryDirection, SecondaryForce and moment are nullable. The shown code does
                // not check that they are null or non-null together; display handles each one
                // separately.
                PrimaryDirection    = primaryDirection;
                SecondaryDirection  = secondaryDirection ;
                // The display text is fixed here at construction, with "---" standing in for
                // one-way wind so the report cell is never blank.
                SecondaryDisplay    = secondaryDirection?.Name() ?? "---";
                Story               = story;
                PrimaryForce        = primaryForce;
                SecondaryForce      = secondaryForce;
                TorsionalMoment     = moment;
            }

            #endregion
            #region Properties

            /// <summary>
            /// Gets the wind design load case represented by these forces.
            /// </summary>
            [Browsable (false)]
            public DesignWindLC Case { get; }
            /// <summary>
            /// The compass direction that is receiving the positive external wind force.
            /// </summary>
            [Browsable (false)]
            public CardinalDirection PrimaryDirection { get; }
            /// <summary>
            /// The secondary compass direction, or <see langword="null"/> if this is a one-way wind.
            /// </summary>
            [Browsable (false)]
            public CardinalDirection? SecondaryDirection { get; }
            /// <summary>
            /// The story this summary level applies to.
            /// </summary>
            [Browsable (false)]
            public BuildingParameters.SingleStory Story { get; }

            /// <summary>
            /// Gets the name of this building level.
            /// </summary>
            [DisplayName ("Building Level"), Description ("The level within the building.")]
            public string LevelName => Story.Name;
            /// <summary>
            /// Gets the display text of the secondary direction.
            /// </summary>
            [DisplayName ("Secondary Direction"), Description ("The elevation of the secondary direction that receives positive external pressure\r\nwhen the design wind load case consists of wind acting in two directions.")]
            public string SecondaryDisplay { get; }
            /// <summary>
            /// Gets the range of the tributary levels.
            /// </summary>
            [DisplayName ("Tributary Range"), Description ("The range of height that is tributary to this level.")]
            public string HeightRange => Story.TributaryStart.ShowNoUnit (ETUnit.LENGTH_LARGE_UNIT) + " -> " + Story.TributaryEnd.ShowWithUnit (ETUnit.LENGTH_LARGE_UNIT);
            /// <summary>
            /// Gets the total height that is tributary to this level.
            /// </summary>
            [DisplayName ("Tributary Height"), Description ("The total height that is tributary to this level."), Units (ETUnit.LENGTH_LARGE_UNIT)]
            public double TribHeight => Story.TributaryEnd - Story.TributaryStart;
            /// <summary>
            /// Gets the force where the direction tributary to this level is receiving the positive wind pressure.
            /// </summary>
            [DisplayName ("Force (Primary)"), Description ("The resultant wind force in the primary direction that receives positive external pressure at the given building level."), Units (ETUnit.FORCE_UNIT)]
            public double PrimaryForce { get; }
            /// <summary>
            /// Gets the force in the secondary direction at this level, or <see langword="null"/> if it does not apply.
            /// </summary>
            [DisplayName ("Force (Secondary)"), Description ("The resultant wind force in the secondary direction that receives positive external pressure at the given building level."), Units (ETUnit.FORCE_UNIT)]
            public double? SecondaryForce { get; }
            /// <summary>
            /// Gets the torsional moment acting on this level, or <see langword="null"/> if it does not apply.
            /// </summary>
            [DisplayName ("Torsional Moment"), Description ("The Torsional Moment, MT, acting about the vertical axis of the building at the given building level."), Units (ETUnit.MOMENT_UNIT)]
            public double? TorsionalMoment { get; }
            #endregion
            #region Behavior

            /// <inheritdoc />
            public override string DisplayValue (string propertyName, bool showUnit)
            {
                // The base text is computed first for every property, even when the result is then
                // replaced below.
                var baseResult = base.DisplayValue (propertyName, showUnit);
                if (propertyName == nameof (TorsionalMoment))
                    return TorsionalMoment.HasValue ? "+/- " + baseResult : "---";
                // There is deliberately no else. A secondary force that has a value falls through
                // and returns the base text unchanged.
                if (propertyName == nameof (SecondaryForce))
                    if (!SecondaryForce.HasValue)
                        return "---";

                // All other properties, including PrimaryForce, use the base formatting with the
                // requested unit setting.
                return baseResult;
            }

            #endregion
        }
    }
}
