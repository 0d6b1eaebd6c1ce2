/*
 * Holds design wind pressures by height, each with its velocity pressure inputs and one design
 * pressure each for positive and negative internal pressure. VelocityPressure carries the inputs
 * at one height, PressureAtHeight copies them and adds the two pressures, and the list sorts those
 * entries from top to bottom. GetReportTable writes one row per entry in that order, with eight
 * columns matched to cells by position.
 */
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Data.Report;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;

namespace IXRARIX.Data.Load.ASCE7.Wind
{
    public class WindwardPressures
        : IReadOnlyList<WindwardPressures.PressureAtHeight>
    {
        /// <summary>
        /// Immutable carrier for the values at one height z: the coefficients Kd, Ke, Kz and Kzt, a
        /// flag saying whether Kzt was calculated, and qz. Nothing here computes qz; it is stored
        /// as given.
        /// </summary>
        public class VelocityPressure
        {
            private readonly double mZ;
            public double z => mZ;

            private readonly double mKd;
            public double Kd => mKd;

            private readonly double mKe;
            public double Ke => mKe;

            private readonly double mKz;
            public double Kz => mKz;

            private readonly double mKzt;
            public double Kzt => mKzt;

            private readonly bool mCalcKzt;
            public bool CalcKzt => mCalcKzt;
            
            private readonly double mQz;
            public double qz => mQz;

            public VelocityPressure(
                double _z, double kd, double ke, double kz, double kzt, bool calcKzt, double _qz)
            {
                mZ = _z;
                mKd = kd;
                mKe = ke;
                mKz = kz;
                mKzt = kzt;
                mCalcKzt = calcKzt;
                mQz = _qz;
            }
        }

        /// <summary>
        /// Display row for one height; Kd, Ke and CalcKzt are hidden from browsing but Kd and Ke
        /// still reach the report table.
        /// </summary>
        public class PressureAtHeight : UIObject
        {
            private readonly double mZ;
            [DisplayName("Height above base")]
            [Units(ETUnit.LENGTH_LARGE_UNIT)]
            [Description("The height, z, above the ground elevation.")]
            public double z => mZ;

            private readonly double mKd;
            [Browsable(false)]
            public double Kd => mKd;

            private readonly double mKe;
            [Browsable(false)]
            public double Ke => mKe;

            private readonly double mKz;
            [Description("The velocity pressure coefficient evaluated at height z above the ground in the given direction.")]
            [Units(ETUnit.UNITLESS_UNIT)]
            public double Kz => mKz;

            private readonly double mKzt;
            [Units(ETUnit.UNITLESS_UNIT)]
            [Description("The topographic factor evaluated at height z above the ground in the given direction.")]
            public double Kzt => mKzt;

            private readonly bool mCalcKzt;
            [Browsable(false)]
            public bool CalcKzt => mCalcKzt;

            private readonly double mQz;
            [Units(ETUnit.PRESSURE_UNIT)]
            [Description("The velocity wind pressure evaluated at height z above the ground in the given direction.")]
            public double qz => mQz;

            private readonly double mPPosInternal;
            [Units(ETUnit.PRESSURE_UNIT)]
            [DisplayName("p (+internal pressure)")]
            [Description("The design wind pressure in the given direction when the internal pressure coefficient is positive.")]
            public double pPositiveInternal => mPPosInternal;

            private readonly double mPNegInternal;
            [Units(ETUnit.PRESSURE_UNIT)]
            [DisplayName("p (-internal pressure)")]
            [Description("The design wind pressure in the given direction when the internal pressure coefficient is negative.")]
            public double pNegativeInternal => mPNegInternal;

            /// <summary>
            /// Copies every value out of _qz, so the row keeps no reference to the
            /// VelocityPressure; a null _qz throws NullReferenceException on the first access.
            /// </summary>
            public PressureAtHeight(
                VelocityPressure _qz,
                double pPosInternal,
                double pNegInternal)
            {
                mZ = _qz.z;
                mKd = _qz.Kd;
                mKe = _qz.Ke;
                mKz = _qz.Kz;
                mKzt = _qz.Kzt;
                mCalcKzt = _qz.CalcKzt;
                mQz = _qz.qz;
                mPPosInternal = pPosInternal;
                mPNegInternal = pNegInternal;
            }

            /// <summary>
            /// Kzt is shown only when it was calculated; other properties use the base rule.
            /// </summary>
            public override bool Visible(string propertyName, string categoryName)
            {
                if (propertyName == "Kzt")
                    return CalcKzt;

                return base.Visible(propertyName, categoryName);
            }
        }

        private readonly PressureAtHeight[] mData;
        private readonly int mCount;

        public WindwardPressures(IEnumerable<PressureAtHeight> distribution)
        {
            // Sorted highest z first, so index 0 is the top of the profile: heights 10, 30, 20 are
            // stored as 30, 20, 10. OrderByDescending is stable, so equal heights keep their input
            // order.
            mData = distribution.OrderByDescending(i => i.z).ToArray();
            mCount = mData.Length;
        }

        public System.Collections.Generic.IEnumerator<PressureAtHeight> GetEnumerator()
            => ((IEnumerable<PressureAtHeight>)mData).GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() 
            => GetEnumerator();

        public int Count => mCount;

        public PressureAtHeight this[int index] => mData[index];

        public DataTable GetReportTable(string title)
            => Utilities.GetDataTable(title, Columns, this.Select(MakeRow));

        private static TableCell[] MakeRow(PressureAtHeight d)
        {
            // ci walks Columns in order, so the cell list must keep the column sequence, which
            // puts Kzt before Kd and Ke. The Kzt cell is written even when CalcKzt is false.
            int ci = 0;
            return new TableCell[]
            {
                new TableCell(Columns[ci++], d.z),
                new TableCell(Columns[ci++], d.Kz),
                new TableCell(Columns[ci++], d.Kzt),
                new TableCell(Columns[ci++], d.Kd),
                new TableCell(Columns[ci++], d.Ke),
                new TableCell(Columns[ci++], d.qz),
                new TableCell(Columns[ci++], d.pPositiveInternal),
                new TableCell(Columns[ci++], d.pNegativeInternal)
            };
        }

        private static IReadOnlyList<ITableColumn> Columns
        {
            get => new TableColumn[]
            {
                new TableColumn("Height above base", ETUnit.LENGTH_LARGE_UNIT),
                new TableColumn("Kz", ETUnit.UNITLESS_UNIT),
                new TableColumn("Kzt", ETUnit.UNITLESS_UNIT),
                new TableColumn("Kd", ETUnit.UNITLESS_UNIT),
                new TableColumn("Ke", ETUnit.UNITLESS_UNIT),
                new TableColumn("qz", ETUnit.PRESSURE_UNIT),
                new TableColumn("p (pos internal)", ETUnit.PRESSURE_UNIT),
                new TableColumn("p (neg internal)", ETUnit.PRESSURE_UNIT)
            };
        }
    }
}
