/*
 * Describes one report column: its header, whether its values are text, integers or unit-bearing
 * physical numbers, whether it is shown by default, and how it is justified. The first constructor
 * builds a unitless text or integer column. The second builds a physical column with a unit, an
 * optional tip and the option of extreme results. Cells and headers call SubHeader and
 * PhysicalText to format physical values through the unit library. Only IsDefaultColumn and
 * Justification are saved, in a versioned binary layout and in XML, and the binary reader can
 * still read older layouts.
 */
using System;
using System.Xml.Linq;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;

namespace IXRARIX.Data.Report
{
    /// <summary>
    /// Represents a column or field in a table.
    /// </summary>
    /// <seealso cref="IReportTable"/>
    public class TableColumn : ITableColumn
    {
        /// <summary>
        /// Initializes a new instance of the TableColumn class.
        /// </summary>
        /// <remarks>
        /// This should only be called when the ColumnType will be ColumnType.Text or ColumnType.Integer.
        /// </remarks>
        public TableColumn(String header, String subheader = null, Boolean isDefault = true, Boolean isIntegerColumn = false)
        {
            Debugging.AssertString(header, "Header is required.");
            mHeader = header;
            mSubheader = subheader;
            // Without isIntegerColumn the column is a text column; this constructor never makes a
            // physical column.
            mColumnType = isIntegerColumn ? ColumnType.Integer : ColumnType.Text;
            mUnitType = IXRARIX.Core.Units.ETUnit.UNITLESS_UNIT;
            IsDefaultColumn = isDefault;
            mTipText = null;
            mAllowsExtremes = false;
            // The starting justification is copied from the current text-column setting at
            // construction, so later changes to that setting leave existing columns unchanged.
            Justification = BaseTextReport.ColumnJustificationText.Current;
        }

        public TableColumn(String title, IXRARIX.Core.Units.ETUnit unitType, Boolean isDefault = true, Boolean extremeResults = false, String tip = null)
        {
            Debugging.AssertString(title, "Header is required.");
            mHeader = title;
            mSubheader = null;
            mColumnType = ColumnType.Physical;
            mUnitType = unitType;
            IsDefaultColumn = isDefault;
            mAllowsExtremes = extremeResults;
            mTipText = tip;
            // Physical columns take their starting justification from the separate physical-column
            // setting.
            Justification = BaseTextReport.ColumnJustificationPhysical.Current;
        }


        public ColumnType ColumnType
        {
            get { return mColumnType; }
        }

        public IXRARIX.Core.Units.ETUnit UnitType
        {
            get { return mUnitType; }
        }


        public Boolean AllowsExtremes
        {
            get { return mAllowsExtremes; }
        }

        public String Header
        {
            get { return mHeader; }
            set { Debugging.AssertString(value, "Header"); mHeader = value; }
        }

        public String TipText
        {
            get { return mTipText; }
        }

        public String SubHeader
        {
            get
            {
                // Physical columns ignore any stored subheader and show their unit name instead.
                // Other columns show their subheader, or an empty string when none was given.
                return ColumnType != ColumnType.Physical ? (mSubheader ?? String.Empty) : IXRARIX.Core.Units.Unit.showUnit(UnitType);
            }
        }

        public Boolean IsDefaultColumn
        {
            get { return mIsDefaultColumn; }
            private set { mIsDefaultColumn = value; }
        }

        /// <summary>
        /// Neither constructor sets this, so it stays 0 until a caller assigns it.
        /// </summary>
        public Double TableFractionWidth
        {
            get { return mTableFractionWidth; }
            set { mTableFractionWidth = value; }
        }

        public string PhysicalText(double value)
        {
            // Finite values are formatted without a unit suffix, because the unit appears in the
            // subheader; NaN and infinities become "-NA-".
            if (!DoubleUtility.IsNanOrInfinity(value))
                return IXRARIX.Core.Units.Unit.report(UnitType, value, 0, IXRARIX.Core.Units.ETUnitFormat.FIXED_UNIT, -1, IXRARIX.Core.Units.ETShowUnit.NO_UNIT);
            else
                return "-NA-";
        }

        public Justification Justification
        {
            get { return mJustification; }
            set { mJustification = value; }
        }

        public void Write(System.IO.BinaryWriter stream)
        {
            //Write an id to allow for easy location in the next version.
            stream.Write(20191007);
            // The binary layout is a version marker, IsDefaultColumn, Justification as an int, and
            // the marker again. Read consumes fields in this same order.
            stream.Write(IsDefaultColumn);
            //Added in 20191007
            stream.Write((int)Justification);
            stream.Write(20191007);
        }

        public void Read(System.IO.BinaryReader stream)
        {
            const string name = "TableColumn";
            //Try to read the version id of the following class.
            int vtc = ReadFile.CheckVersion(stream, name, 20191007);
            if (vtc < 20181102)
            {
                stream.ReadString();
            }
            if (vtc < 20190614)
            {
                //Deprecated order stored in the file.
                ReadFile.ReadNullInt32(stream);
            }
            IsDefaultColumn = stream.ReadBoolean();
            // Justification exists only in the newest layout; for older streams the constructor's
            // justification is kept.
            if (vtc >= 20191007)
            {
                Justification = (Justification)stream.ReadInt32();
            }
            // Checks the trailing marker so that a mismatch in the fields read above is caught
            // here.
            ReadFile.DoubleCheckVersion(stream, vtc);
        }


        public void Write(XElement xTC)
        {
            // The XML form stores the same two settings as the binary form, tagged with the
            // current version.
            xTC.Add(new XElement("CurrentVersion", 20191007));
            xTC.Add(new XElement("IsDefaultColumn", IsDefaultColumn));
            xTC.Add(new XElement("Justification", Justification));
        }

        public void Read(XElement xTC)
        {
            XML.CheckVersion(xTC, 20191007);
            IsDefaultColumn = XML.ParseNullBool(xTC, "IsDefaultColumn", true);
            Justification = XML.ParseEnum(xTC, "Justification", Justification.Left, true);
        }

        private string mHeader;

        private readonly string mSubheader;

        private readonly ColumnType mColumnType;

        private readonly IXRARIX.Core.Units.ETUnit mUnitType;

        private readonly Boolean mAllowsExtremes;

        private readonly String mTipText;

        private Boolean mIsDefaultColumn;

        private Double mTableFractionWidth;

        private Justification mJustification;
    }
}
