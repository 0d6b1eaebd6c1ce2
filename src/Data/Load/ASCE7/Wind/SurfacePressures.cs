/*
 * Holds an immutable list of design wind pressures by wall or roof surface, each entry a surface
 * name with one pressure for a positive internal pressure coefficient and one for a negative one.
 * The constructor copies the input sequence into an array once, and the read-only list members
 * index and enumerate that array. GetReportTable turns each entry into a three-cell row, with
 * MakeRow matching cells to the Columns definition by position.
 */
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using IXRARIX.Data.Report;
using System.Data;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility.Reflection;

namespace IXRARIX.Data.Load.ASCE7.Wind
{
    public class SurfacePressures
        : IReadOnlyList<SurfacePressures.RegionPressure>
    {
        /// <summary>
        /// One immutable row whose fields are set only in the constructor; the attributes on each
        /// property carry its display name, description and unit metadata.
        /// </summary>
        public class RegionPressure : UIObject
        {
            private readonly string mSurface;
            [Description("The wall or roof surface which the design wind pressure acts.")]
            [DisplayName("Surface")]
            public string Surface => mSurface;

            private readonly double mPPosInternal;
            [Description("The design wind pressure acting on the given surface when the internal pressure coefficient is positive.")]
            [DisplayName("p (+internal pressure)")]
            [Units(ETUnit.PRESSURE_UNIT)]
            public double pPositiveInternal => mPPosInternal;

            private readonly double mPNegInternal;
            [Description("The design wind pressure acting on the given surface when the internal pressure coefficient is negative.")]
            [DisplayName("p (-internal pressure)")]
            [Units(ETUnit.PRESSURE_UNIT)]
            public double pNegativeInternal => mPNegInternal;

            public RegionPressure(string surface, double pPosInternal, double pNegInternal)
            {
                mSurface = surface;
                mPPosInternal = pPosInternal;
                mPNegInternal = pNegInternal;
            }
        }

        /// <summary>
        /// mCount is taken from the array length at construction, and since mData is never
        /// reassigned the two always agree.
        /// </summary>
        private readonly RegionPressure[] mData;
        private readonly int mCount;

        public SurfacePressures(IEnumerable<RegionPressure> regionPressures)
        {
            // ToArray enumerates the source once into a new array, so later changes to a source
            // collection do not reach this list; an empty sequence gives Count 0 and a report with
            // no rows, and a null sequence throws ArgumentNullException.
            mData = regionPressures.ToArray();
            mCount = mData.Length;
        }

        public System.Collections.Generic.IEnumerator<RegionPressure> GetEnumerator()
            => ((IEnumerable<RegionPressure>)mData).GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() 
            => GetEnumerator();

        public int Count => mCount;

        /// <summary>
        /// An index outside 0 to Count-1 throws IndexOutOfRangeException from the array itself.
        /// </summary>
        public RegionPressure this[int index] => mData[index];

        public DataTable GetReportTable(string title)
            => Utilities.GetDataTable(title, Columns, this.Select(MakeRow));

        private static IReadOnlyList<ITableColumn> Columns
        {
            get => new TableColumn[]
            {
                new TableColumn("Surface"),
                new TableColumn("p (pos internal)", ETUnit.PRESSURE_UNIT),
                new TableColumn("p (neg internal)", ETUnit.PRESSURE_UNIT)
            };
        }

        private static TableCell[] MakeRow(RegionPressure d)
        {
            // ci steps through Columns in the same order the cells are listed, so each value lands
            // under its header; a new column needs a cell added at the matching position.
            int ci = 0;
            return new TableCell[]
            {
                new TableCell(Columns[ci++], d.Surface),
                new TableCell(Columns[ci++], d.pPositiveInternal),
                new TableCell(Columns[ci++], d.pNegativeInternal)
            };
        }
    }
}
