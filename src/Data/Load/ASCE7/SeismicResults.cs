/*
 * Holds the read-only results of a seismic analysis as UIObject subclasses, with each property
 * tagged with description, category, display name and unit attributes for display. DesignCategory
 * keeps the site coefficients, spectral accelerations, risk category and seismic design
 * categories. It hides the category enums and shows their nice-name strings in their place.
 * DistributionOfForces stores the period, exponent, base shear and per-level forces, and builds a
 * DataTable from those forces with the highest level first. Period keeps the name of the
 * calculation mode and the approximate period.
 */
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Data.Report;
using System.Collections.Generic;
using System.ComponentModel;   // for DisplayName
using System.Linq;

namespace IXRARIX.Data.Load.ASCE7
{
    /// <summary>
    /// Results from a IBC analysis of seismic forces.
    /// </summary>
    [DisplayName("Seismic Design Category")]
    public class DesignCategory : UIObject
    {
        /// <summary>
        /// Each argument is stored unchanged and nothing is validated or derived here. The three
        /// design categories are taken as given by the caller rather than worked out from sds or
        /// sd1.
        /// </summary>
        public DesignCategory(double fa, double fv, string fvFootnote, double sms, double sm1, double sds, double sd1, string risk,
            SeismicDesignCategory sdc, SeismicDesignCategory sdcShort, SeismicDesignCategory sdcLong)
        {
            // The footnote has no public property. Its only effect is on how Fv is shown through
            // DisplayValue.
            mFvFootnote = fvFootnote;

            Fa = fa;
            Fv = fv;
            SMS = sms;
            SM1 = sm1;
            SDS = sds;
            SD1 = sd1;
            RiskCategory = risk;
            SDC = sdc;
            SDC_Short = sdcShort;
            SDC_Long = sdcLong;
        }
        #region UIObject

        /// <summary>
        /// Display value with additional info as appropriate.
        /// </summary>
        public override string DisplayValue(string propertyName, bool showUnit)
        {
            string baseValue = base.DisplayValue(propertyName, showUnit);

            // The footnote is appended only for Fv and only when it has non-whitespace text. For
            // example, a base value "1.5" with footnote "a" becomes "1.5 (a)". A null or blank
            // footnote leaves the base value as it is.
            if (propertyName == nameof(Fv) && !string.IsNullOrWhiteSpace(mFvFootnote))
                return baseValue + " (" + mFvFootnote + ")";

            return baseValue;
        }
        #endregion
        #region Fields and Properties

        [Description("The short-period site coefficient."),
            Category("Maximum Considered Earthquake"),
            DisplayName("Fa"),
            Units(Core.Units.ETUnit.UNITLESS_UNIT)]
        public double Fa { get; }

        [Description("The long-period site coefficient."),
            Category("Maximum Considered Earthquake"),
            DisplayName("Fv"),
            Units(Core.Units.ETUnit.UNITLESS_UNIT)]
        public double Fv { get; }

        [Description("The site modified maximum considered earthquake spectral response acceleration at short periods, 5% damped."),
            Category("Maximum Considered Earthquake"),
            DisplayName("SMs, g"),
            Units(Core.Units.ETUnit.UNITLESS_UNIT)]
        public double SMS { get; }

        [Description("The site modified maximum considered earthquake spectral response acceleration at a 1-second period, 5% damped."),
            Category("Maximum Considered Earthquake"),
            DisplayName("SM1, g"),
            Units(Core.Units.ETUnit.UNITLESS_UNIT)]
        public double SM1 { get; }

        [Description("The design spectral response acceleration at short periods, 5% damped."),
            Category("Design Spectral Response"),
            DisplayName("SDs, g"),
            Units(Core.Units.ETUnit.UNITLESS_UNIT)]
        public double SDS { get; }

        [Description("The design spectral response acceleration at a 1-second period, 5% damped."),
            Category("Design Spectral Response"),
            DisplayName("SD1, g"),
            Units(Core.Units.ETUnit.UNITLESS_UNIT)]
        public double SD1 { get; }

        [Description("The Risk Category assigned to the structure."),
            Category("Seismic Design Category"),
            DisplayName("Risk Category")]
        public string RiskCategory { get; }

        /// <summary>
        /// The enum properties below are hidden with Browsable(false), so these three string
        /// properties are what gets displayed. Each converts its enum through GetNiceName on every
        /// read.
        /// </summary>
        [Description("The seismic design category of the structure."),
            Category("Seismic Design Category"),
            DisplayName("SDC")]
        public string SDCDisplay => Core.Utility.EnumHelpers.GetNiceName(SDC);

        [Description("The seismic design category of the structure, based on SDs."),
            Category("Seismic Design Category"),
            DisplayName("SDC - Short Period")]
        public string SDCShortDisplay => Core.Utility.EnumHelpers.GetNiceName(SDC_Short);

        [Description("The seismic design category of the structure, based on SD1."),
            Category("Seismic Design Category"),
            DisplayName("SDC - 1-second Period")]
        public string SDCLongDisplay => Core.Utility.EnumHelpers.GetNiceName(SDC_Long);

        /// <summary>
        /// Hidden from display but kept as the enum, so code can compare categories without parsing
        /// the display strings.
        /// </summary>
        [Browsable(false)]
        public SeismicDesignCategory SDC { get; }

        [Browsable(false)]
        public SeismicDesignCategory SDC_Short { get; }

        [Browsable(false)]
        public SeismicDesignCategory SDC_Long { get; }
        #endregion
        #region Private

        private string mFvFootnote;
        #endregion
    }

    /// <summary>
    /// Results from a IBC analysis of the vertical distribution of forces.
    /// </summary>
    [DisplayName("Distribution of Forces")]
    public class DistributionOfForces : UIObject
    {
        /// <summary>
        /// SumWHk and the per-level values are stored as passed in. Nothing here recomputes them,
        /// so keeping them consistent with each other is up to the caller.
        /// </summary>
        public DistributionOfForces(double t, double k, double baseShear, double sum_whk, IReadOnlyList<ForceAtLevel> forces)
        {
            T = t;
            Kexponent = k;
            V = baseShear;
            SumWHk = sum_whk;

            // The forces are sorted by Level, highest first. OrderByDescending is deferred, so the
            // sort runs again on every enumeration of Forces and sees the list as it is at that
            // time. A null list throws at this line.
            Forces = forces.OrderByDescending(f => f.Level);
        }

        #region Forces

        public class ForceAtLevel : UIObject
        {
            public ForceAtLevel(int level, double w, double h, double whk, double cv, double f)
            {
                // Level is zero-based but the name is one-based. Level 0 is shown as "Level 1" and
                // level 3 as "Level 4".
                Name = $"Level {level + 1}";
                Level = level;
                W = w;
                H = h;
                WHk = whk;
                Cv = cv;
                F = f;
            }

            [Description("The level within the structure.")]
            public string Name { get; }

            /// <summary>
            /// Hidden from display. Its purpose is to order Forces, and Name carries the
            /// user-visible label.
            /// </summary>
            [Browsable(false)]
            public int Level { get; }

            [Description("The portion of the total effective seismic weight at each level."),
                DisplayName("wx"),
                Units(Core.Units.ETUnit.FORCE_UNIT)]
            public double W { get; }

            [Description("The height from the base to the indicated level."),
                DisplayName("hx"),
                Units(Core.Units.ETUnit.LENGTH_LARGE_UNIT)]
            public double H { get; }

            [Description("The numerator of the Cvx factor at the indicated level."),
                DisplayName("wx*hx^k"),
                Units(Core.Units.ETUnit.UNITLESS_UNIT)]
            public double WHk { get; }

            [Description("The vertical distribution factor, Cvx, at the indicated level."),
                DisplayName("Cvx"),
                Units(Core.Units.ETUnit.UNITLESS_UNIT)]
            public double Cv { get; }

            [Description("The laterial seismic force at the indicated level."),
                DisplayName("Fx"),
                Units(Core.Units.ETUnit.FORCE_UNIT),
                Format(Core.Units.ETUnitFormat.NICE_UNIT, -1)]
            public double F { get; }
        }


        /// <summary>
        /// Hidden so the collection is not shown as a single property. Its contents reach the user
        /// through GetForcesTable.
        /// </summary>
        [Browsable(false)]
        public IOrderedEnumerable<ForceAtLevel> Forces { get; }
        #endregion
        #region Data

        [Description("The approximate fundamental period of the structure."),
            DisplayName("Period, T"),
            Units(Core.Units.ETUnit.TIME_UNIT)]
        public double T { get; }

        [Description("The distribution exponent based on the structure's period."),
            DisplayName("k"),
            Units(Core.Units.ETUnit.UNITLESS_UNIT)]
        public double Kexponent { get; }

        [Description("The total design seismic shear force at the base of the structure."),
            DisplayName("Seismic Base Shear, V"),
            Units(Core.Units.ETUnit.FORCE_UNIT)]
        public double V { get; }

        [Description("The denominator of the Cvx factor."),
            DisplayName("Sum( wi*hi^k )"),
            Units(Core.Units.ETUnit.UNITLESS_UNIT)]
        public double SumWHk { get; }
        #endregion
        #region UIObject

        /// <summary>
        /// Returns the same category for every property, whatever the name. This groups all of this
        /// object's values under one heading.
        /// </summary>
        public override string Category(string propertyName)
        {
            return "Distribution of Forces";
        }
        #endregion
        #region Data Table

        public System.Data.DataTable GetForcesTable()
        {
            // Rows follow the order of Forces, so the table lists the highest level first and the
            // base level last.
            return Utilities.GetDataTable(
                "Vertical Distribution of Forces",
                TableColumns,
                Forces.Select(SingleRow));
        }

        /// <summary>
        /// Expression-bodied, so each access builds a new array of six columns. Position in this
        /// array defines the column order that SingleRow relies on.
        /// </summary>
        private static IReadOnlyList<ITableColumn> TableColumns =>
            new TableColumn[]
            {
                new TableColumn("Name"),
                new TableColumn("wx", Core.Units.ETUnit.FORCE_UNIT),
                new TableColumn("hx", Core.Units.ETUnit.LENGTH_LARGE_UNIT),
                new TableColumn("wx*hx^k", Core.Units.ETUnit.UNITLESS_UNIT),
                new TableColumn("Cv", Core.Units.ETUnit.UNITLESS_UNIT),
                new TableColumn("Force", Core.Units.ETUnit.FORCE_UNIT)
            };

        private static TableCell[] SingleRow(ForceAtLevel f)
        {
            // The counter runs from 0 to 5, pairing each cell with the column at the same
            // position. Adding, removing or reordering a column here means changing TableColumns
            // in the same way, or values will land under the wrong headers.
            int column = 0;
            return new TableCell[]
            {
                new TableCell(TableColumns[column++], f.Name, ""),
                new TableCell(TableColumns[column++], f.W, ""),
                new TableCell(TableColumns[column++], f.H, ""),
                new TableCell(TableColumns[column++], f.WHk, ""),
                new TableCell(TableColumns[column++], f.Cv, ""),
                new TableCell(TableColumns[column++], f.F, "")
            };
        }
        #endregion
    }

    /// <summary>
    /// Results from a IBC calculation of the period of the structure.
    /// </summary>
    [DisplayName("Building Period")]
    public class Period : UIObject
    {
        /// <summary>
        /// The mode is turned into its display name at construction and the enum itself is not
        /// kept, so later code sees only the name string.
        /// </summary>
        public Period(PeriodCalculation mode, double ta)
        {
            Mode = LoadUtilities.Name(mode);
            Ta = ta;
        }

        #region Data

        [Description("The method used to calculate the approximate fundamental period of the structure."),
            DisplayName("Calculation Mode"),
            Category("Building Period")]
        public string Mode { get; }

        [Description("The approximate fundamental period of the structure."),
            DisplayName("Period, Ta"),
            Category("Building Period"),
            Units(Core.Units.ETUnit.TIME_UNIT)]
        public double Ta { get; }
        #endregion
    }
}
