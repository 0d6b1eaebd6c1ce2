/*
 * Defines five report tables: member analysis properties, FEA model statistics, wind parameters of
 * service cases, column drift and member relative deflections. Every table follows the same
 * protocol. The constructor adds columns and calls ResetTableDefaults, CloneDefault returns a
 * fresh instance, DataType names the row object type, and IsAvailableForProject decides from the
 * project whether the table can be offered. GenerateTable returns whether anything qualifies; with
 * testOnly set it returns true at the first qualifying item without adding a row. Cells are
 * written by a running column index, so the cell order must match the order in which the columns
 * were added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Data;
using IXRARIX.Data.Load;
using IXRARIX.VisualAnalysis.Data.Results;
using IXRARIX.VisualAnalysis.Data.Structure;
using IXRARIX.VisualAnalysis.Data.Loads;
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Engineering.Results;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.VisualAnalysis.Data;
using System.Windows.Controls;
using System.Windows;
using IXRARIX.Data.Report;

namespace IXRARIX.VisualAnalysis.Data.Reporting
{
    /// <summary>
    /// Lists each member in the report as one row with end coordinates, material, section,
    /// releases, action and stiffness factors.
    /// </summary>
    class MemberAnalysisPropertiesTable : VAReportTable
    {

        public MemberAnalysisPropertiesTable()
            : base("Member Analysis Properties", TableGroup.Model)
        {
            // The four percentage columns at the end are filled from StiffnessFactor for strong
            // bending, weak bending, torsion and axial, in that order. Cells in GenerateTable must
            // follow this exact column order.
            AddTableColumn("Name", true, false);
            AddTableColumn("Member Section", true, false);
            AddTableColumn("X1", ETUnit.LENGTH_LARGE_UNIT, true, false);
            AddTableColumn("Y1", ETUnit.LENGTH_LARGE_UNIT, true, false);
            AddTableColumn("Z1", ETUnit.LENGTH_LARGE_UNIT, true, false);
            AddTableColumn("X2", ETUnit.LENGTH_LARGE_UNIT, true, false);
            AddTableColumn("Y2", ETUnit.LENGTH_LARGE_UNIT, true, false);
            AddTableColumn("Z2", ETUnit.LENGTH_LARGE_UNIT, true, false);
            AddTableColumn("Elasticity, E", ETUnit.STRESS_UNIT, true, false);
            AddTableColumn("Poisson, ν", ETUnit.UNITLESS_UNIT, false, false);
            AddTableColumn("Density, γ", ETUnit.DENSITY_UNIT, false, false);
            AddTableColumn("Thermal, α", ETUnit.THERMAL_COEFFICIENT_UNIT, false, false);
            AddTableColumn("A", ETUnit.AREA_SMALL_UNIT, true, false);
            AddTableColumn("Iz", ETUnit.INERTIA_UNIT, true, false);
            AddTableColumn("Iy", ETUnit.INERTIA_UNIT, true, false);
            AddTableColumn("J", ETUnit.INERTIA_UNIT, false, false);
            AddTableColumn("Releases", true, false);
            AddTableColumn("Action", true, false);
            AddTableColumn("%Iz", ETUnit.UNITLESS_UNIT, false, false);
            AddTableColumn("%Iy", ETUnit.UNITLESS_UNIT, false, false);
            AddTableColumn("%J", ETUnit.UNITLESS_UNIT, false, false);
            AddTableColumn("%A", ETUnit.UNITLESS_UNIT, false, false);
            ResetTableDefaults();
        }

        public override string Description
        {
            get { return "Displays one row per member element with low-level analysis properties for checking or export."; }
        }

        public override ReportTable CloneDefault()
        {
            return new MemberAnalysisPropertiesTable();
        }

        public override Type DataType
        {
            get { return typeof(IVAMember); }
        }

        protected override bool GenerateTable(IVATextReport report, bool testOnly)
        {
            // ret stays false when report.Members is empty, so an empty member list produces no
            // table.
            bool ret = false;
            foreach (var m in report.Members)
            {
                // In test mode the first member is enough to show the table has content, and no
                // row is built.
                if (testOnly)
                    return true;
                var row = AddRow(m);
                int iCol = 0;
                row.AddCell(iCol++, m.Name);
                row.AddCell(iCol++, m.Section.SectionName);
                row.AddCell(iCol++, m.Node1.X); row.AddCell(iCol++, m.Node1.Y); row.AddCell(iCol++, m.Node1.Z);
                row.AddCell(iCol++, m.Node2.X); row.AddCell(iCol++, m.Node2.Y); row.AddCell(iCol++, m.Node2.Z);
                row.AddCell(iCol++, m.Material.E);
                row.AddCell(iCol++, m.Material.Nu);
                row.AddCell(iCol++, m.Material.Gamma);
                row.AddCell(iCol++, m.Material.Alpha);
                row.AddCell(iCol++, m.Section.Area);
                row.AddCell(iCol++, m.Section.Iz);
                row.AddCell(iCol++, m.Section.Iy);
                // J is nullable on the section, and a missing value is written as the type's
                // default, zero, rather than left blank.
                row.AddCell(iCol++, m.Section.J.GetValueOrDefault());
                row.AddCell(iCol++, m.ReleasesText());
                row.AddCell(iCol++, m.Action.GetNiceName());
                row.AddCell(iCol++, m.StiffnessFactor(MemberStiffness.StrongBending));
                row.AddCell(iCol++, m.StiffnessFactor(MemberStiffness.WeakBending));
                row.AddCell(iCol++, m.StiffnessFactor(MemberStiffness.Torsion));
                row.AddCell(iCol++, m.StiffnessFactor(MemberStiffness.Axial));
                ret = true;
            }
            return ret;
        }

        public override bool IsAvailableForProject(IReadOnlyVAProject project)
        {
            // Availability is judged from the whole project model, while GenerateTable iterates
            // report.Members.
            return project.Model.Members.Any();
        }

    }

    /// <summary>
    /// Produces a single row with one multi-line text cell summarising the finite element model
    /// statistics, or no row when no FEA statistics exist.
    /// </summary>
    class AnalysisInformationTable : VAReportTable
    {

        public AnalysisInformationTable()
            : base("Analysis Information", TableGroup.Results)
        {
            AddTableColumn("Result Check", true);
            ResetTableDefaults();
            // The text block carries its own labels, and column headers are turned off.
            ShowColumnHeaders = false;
        }

        public override string Description
        {
            get { return "Displays information about finite element model that was analyzed."; }
        }

        public override ReportTable CloneDefault()
        {
            return new AnalysisInformationTable();
        }

        public override Type DataType
        {
            get { return typeof(string); }
        }

        protected override bool GenerateTable(IVATextReport report, bool testOnly)
        {
            bool ret = false;
            // The null-conditional means a missing AnalysisInfo and a missing FEAStats both give
            // null, and both give an empty table.
            var info = report.Project.AnalysisInfo?.FEAStats;
            if (info != null)
            {
                if (testOnly)
                    return true;

                var row = AddRow();
                string message = "FEA Model Node Count:" + info.NumberOfNodesInFEMModel.ToString() + "\n";
                // Member and plate counts appear only when they are positive. The node count,
                // degrees of freedom, stiffness terms and diagonal range are always written.
                if (info.NumberOfMembersInFEModel > 0)
                    message += "FEA Model Member Count:" + info.NumberOfMembersInFEModel.ToString() + " (" + info.NumberOfUniqueMembersInFEModel.ToString() + " unique)\n";
                if (info.NumberOfPlatesInFEModel > 0)
                    message += "FEA Model Plate Count:" + info.NumberOfPlatesInFEModel.ToString() + " (" + info.NumberOfUniquePlatesInFEModel.ToString() + " unique)\n";
                message += "FEA Model Degrees of Freedom: " + info.TotalDegreesOfFreedom.ToString() + "\n";
                message += "FEA Stiffness Matrix Terms: " + info.NumberOfTermsInStiffnessMatrix.ToString() + "\n";
                message += "FEA Stiffness Diagonal Maximum: " + info.MaximumStiffnessDiagonal.ToString() + ", Minimum: " + info.MinimumStiffnessDiagonal.ToString() + "\n";
                if (info.DOFSThatWereLocked > 0)
                    message += "Number of Zero Diagonals Locked Up: " + info.DOFSThatWereLocked.ToString() + "\n";
                // Each frequency is followed by ", " and the Remove call below drops the last two
                // characters: two values a and b give "a, b, ", which becomes "a, b". With an
                // empty frequency list, the two characters removed are the ": " ending the label.
                message += "Lowest Frequencies Calculated (Hz) : ";
                foreach (double value in info.LowestFrequencies)
                    message += Unit.show(ETUnit.UNITLESS_UNIT, value, ETUnitFormat.NICE_UNIT) + ", ";
                message = message.Remove(message.Length - 2);

                // The whole message goes into column 0, the table's only column.
                row.AddCell(0, message);
                ret = true;
            }
            return ret;
        }

        public override bool IsAvailableForProject(IReadOnlyVAProject project)
        {
            return project.AnalysisInfo?.FEAStats != null;
        }

    }


    /// <summary>
    /// Lists one row per service case that carries wind load parameters, showing the wind input
    /// values.
    /// </summary>
    public class ServiceCaseWindParametersTable : VAReportTable
    {

        public ServiceCaseWindParametersTable()
            : base("Service Case, Wind Parameters", TableGroup.Project, true)
        {
            AddTableColumn("Name", true, false);
            AddTableColumn("Source", true, false);
            AddTableColumn("Projected Width", ETUnit.LENGTH_LARGE_UNIT, true, false);
            AddTableColumn("Side Length", ETUnit.LENGTH_LARGE_UNIT, true, false);
            AddTableColumn("Kd", ETUnit.UNITLESS_UNIT, true, false);
            AddTableColumn("Exposure", true, false);
            AddTableColumn("Enclosure", true, false);
            AddTableColumn("Internal\nPressure", true, false);
            AddTableColumn("Kzt(z=0)", ETUnit.UNITLESS_UNIT, true, false);
            AddTableColumn("Roof Value", true, false);
            AddTableColumn("Large Volume", true, false);
            AddTableColumn("Topo Hill", true, false);
            // The Topo H, Lh and X cells are written for every row. When topographic effects are
            // off, only the Topo Hill cell switches to "-NA-".
            AddTableColumn("Topo H", ETUnit.LENGTH_LARGE_UNIT, false, false);
            AddTableColumn("Topo Lh", ETUnit.LENGTH_LARGE_UNIT, false, false);
            AddTableColumn("Topo X", ETUnit.LENGTH_LARGE_UNIT, false, false);
            ResetTableDefaults();
        }

        public override string Description
        {
            get { return "Displays one row per wind-sourced service case, with wind load input parameters."; }
        }

        public override ReportTable CloneDefault()
        {
            return new ServiceCaseWindParametersTable();
        }

        public override Type DataType
        {
            get { return typeof(ServiceCase); }
        }

        protected override bool GenerateTable(IVATextReport report, bool testOnly)
        {
            bool ret = false;
            // Rows are chosen by non-null WindLoadParameters, whereas IsAvailableForProject checks
            // whether the load source is wind.
            foreach (ServiceCase sc in report.ServiceCases.Where(x => x.WindLoadParameters != null))
            {
                if (testOnly)
                    return true;
                ret = true;
                var wp = sc.WindLoadParameters;
                var row = AddRow(sc);
                int iCol = 0;
                row.AddCell(iCol++, sc.Name);
                row.AddCell(iCol++, sc.LoadSource.GetNiceName());
                row.AddCell(iCol++, wp.ProjectedWidth);
                row.AddCell(iCol++, wp.SideLength);
                row.AddCell(iCol++, wp.Kd);
                row.AddCell(iCol++, wp.ExposureCategoryName);
                row.AddCell(iCol++, wp.EnclosureCategoryName);
                row.AddCell(iCol++, wp.InternalPressureName);
                // Kzt is evaluated at height z = 0 through DetermineKzt.
                row.AddCell(iCol++, wp.DetermineKzt(0));
                row.AddCell(iCol++, wp.RoofValueName);
                row.AddCell(iCol++, wp.LargeVolume ? "Yes" : "No");
                row.AddCell(iCol++, wp.TopoEffects ? wp.TopoHillShape.ToString() : "-NA-");
                row.AddCell(iCol++, wp.TopoH);
                row.AddCell(iCol++, wp.TopoLh);
                row.AddCell(iCol++, wp.TopoX);
            }
            return ret;
        }

        public override bool IsAvailableForProject(IReadOnlyVAProject project)
        {
            return project.LoadManager.ServiceCases.Any(sc => LoadUtilities.IsWind(sc.LoadSource));
        }
    }

    /// <summary>
    /// For each column member and each result case with real results, reports global X, Y and Z end
    /// displacement, drift and drift-to-length ratio.
    /// </summary>
    class ColumnDriftTable : VAReportTable
    {

        public ColumnDriftTable()
            : base("Column Global Drift", TableGroup.Results)
        {
            AddTableColumn("Member", true);
            AddTableColumn("Length", ETUnit.LENGTH_SMALL_UNIT);
            AddTableColumn("Result Case", true);
            // The option index maps 0, 1 and 2 to X, Y and Z. The flag passed for that axis's
            // three columns is false and the other two axes get true. For example, option 1 makes
            // bGlobalY false and bGlobalX and bGlobalZ true.
            int iAxis = VACriteria.DefaultVerticalAxis.CurrentOption;
            bool bGlobalX = (iAxis != 0); bool bGlobalY = (iAxis != 1); bool bGlobalZ = (iAxis != 2);
            AddTableColumn("Total DX", ETUnit.LENGTH_SMALL_UNIT, bGlobalX, true);
            AddTableColumn("Drift X", ETUnit.LENGTH_SMALL_UNIT, bGlobalX, true);
            AddTableColumn("(Drift X)/L", ETUnit.UNITLESS_UNIT, bGlobalX, true);
            AddTableColumn("Total DY", ETUnit.LENGTH_SMALL_UNIT, bGlobalY, true);
            AddTableColumn("Drift Y", ETUnit.LENGTH_SMALL_UNIT, bGlobalY, true);
            AddTableColumn("(Drift Y)/L", ETUnit.UNITLESS_UNIT, bGlobalY, true);
            AddTableColumn("Total DZ", ETUnit.LENGTH_SMALL_UNIT, bGlobalZ, true);
            AddTableColumn("Drift Z", ETUnit.LENGTH_SMALL_UNIT, bGlobalZ, true);
            AddTableColumn("(Drift Z)/L", ETUnit.UNITLESS_UNIT, bGlobalZ, true);
            ResetTableDefaults();
            ExtremeFilter = ExtremeFilter.ShowAllDefault;
        }

        public override string Description
        {
            get { return "Displays one row per 'beam' member per result case, with deflection results."; }
        }

        public override ReportTable CloneDefault()
        {
            return new ColumnDriftTable();
        }

        public override Type DataType
        {
            get { return typeof(IResultCaseResult); }
        }

        protected override bool GenerateTable(IVATextReport report, bool testOnly)
        {
            bool ret = false;
            // Only members whose FramingType is Column take part. The list is built once and
            // searched for each member result.
            var columns = report.Members.Where(m => m.FramingType == Framing.Column).ToList();
            foreach (var rc in report.ResultCasesWithRealResults)
                foreach (var result in rc.MemberResults)
                {
                    // Results are matched to columns by member name, and the first column with
                    // that name is used.
                    var column = columns.FirstOrDefault(x => x.Name == result.MemberName);
                    if (column != null)
                    {
                        ret = true;
                        // ret is set before the test-mode exit, so a test call reports true as
                        // soon as one matching result exists.
                        if (testOnly)
                            return true;
                        GenerateRow(rc, column, result);
                    }
                }
            return ret;
        }

        /// <summary>
        /// Builds one row: name, length and result case name, then three cells for each of X, Y and
        /// Z in the same order as the constructor's columns.
        /// </summary>
        private void GenerateRow(ResultCase rc, Member columnMember, MemberResult result)
        {
            double length = columnMember.Length;

            var node1Result = rc.NodeResults.Where(x => x.NodeName == columnMember.Node1.Name).FirstOrDefault();
            var node2Result = rc.NodeResults.Where(x => x.NodeName == columnMember.Node1.Name).FirstOrDefault();

            var row = AddRow(columnMember);
            int col = 0;
            row.AddCell(col++, columnMember.Name);
            row.AddCell(col++, length);
            row.AddCell(col++, rc.FullName);

            foreach (var axis in new[] { MemberDisplacement.GlobalDX, MemberDisplacement.GlobalDY, MemberDisplacement.GlobalDZ })
            {
                // d1 is taken at the first result location and d2 at the last, index Locations -
                // 1.
                double d1 = result[axis, 0];
                double d2 = result[axis, result.Locations - 1];
                // The total cell is DoubleUtility.ExtremeWithSign of the two end values. The drift
                // cell is their absolute difference.
                double rc_d = DoubleUtility.ExtremeWithSign(d1, d2);
                double d_rel = Math.Abs(d2 - d1);
                // Example: d1 = 0.2, d2 = -0.5 and length 120 give a drift of 0.7 and a ratio of
                // 0.7 / 120 ≈ 0.00583. When rc_d is zero, the ratio is written as 0.
                double rc_d_rel = rc_d.NotZero() ? (d_rel / length) : 0;

                row.AddCell(col++, rc_d);
                row.AddCell(col++, d_rel);
                row.AddCell(col++, rc_d_rel);
            }
        }

        public override bool IsAvailableForProject(IReadOnlyVAProject project)
        {
            return project.Model.Members.Any(m => m.FramingType == Framing.Column);
        }

    }

    /// <summary>
    /// For each member that is not a rigid link, in each result case with real results, reports the
    /// min and max relative deflection in Dy and Dz plus span-to-deflection ratios.
    /// </summary>
    class BeamDeflectionsTable : VAReportTable
    {

        public BeamDeflectionsTable()
            : base("Member Relative Deflections", TableGroup.Results)
        {
            AddTableColumn("Member", true);
            AddTableColumn("Length", ETUnit.LENGTH_SMALL_UNIT);
            AddTableColumn("Result Case", true);
            AddTableColumn("Min Dy", ETUnit.LENGTH_SMALL_UNIT, true);
            AddTableColumn("Max Dy", ETUnit.LENGTH_SMALL_UNIT, true);
            AddTableColumn("Min Dz", ETUnit.LENGTH_SMALL_UNIT);
            AddTableColumn("Max Dz", ETUnit.LENGTH_SMALL_UNIT);
            AddTableColumn("|L/Dy|", ETUnit.UNITLESS_UNIT, true);
            AddTableColumn("|L/Dz|", ETUnit.UNITLESS_UNIT);
            ResetTableDefaults();
        }

        public override string Description
        {
            get { return "Displays one row per member per result case, with the range of relative deflections; independent of nodal displacements."; }
        }

        public override ReportTable CloneDefault()
        {
            return new BeamDeflectionsTable();
        }

        public override Type DataType
        {
            get { return typeof(IResultCaseResult); }
        }

        protected override bool GenerateTable(IVATextReport report, bool testOnly)
        {
            bool ret = false;
            // Every report member is a candidate, and rigid links are filtered out in the loop
            // below.
            var beams = report.Members.ToList();
            foreach (var rc in report.ResultCasesWithRealResults)
                foreach (var result in rc.MemberResults)
                {
                    var beam = beams.FirstOrDefault(x => x.Name == result.MemberName);
                    // Results whose member name matches no report member, and results for rigid
                    // links, produce no row.
                    if (beam != null && !beam.IsARigidLink)
                    {
                        ret = true;
                        if (testOnly)
                            return true;
                        ResultRange dyRange = GetRange(result, MemberDisplacement.Dy);
                        ResultRange dzRange = GetRange(result, MemberDisplacement.Dz);
                        GenerateRow(rc.FullName, beam, dyRange, dzRange);
                    }
                }
            return ret;
        }

        /// <summary>
        /// Hands MemberResult.GetRange a per-location delegate returning RelativeDisplacement in
        /// the given direction, together with the small length unit and the member name, and
        /// returns the resulting range.
        /// </summary>
        private static ResultRange GetRange(MemberResult result, MemberDisplacement direction)
        {
            return result.GetRange(loc => result.RelativeDisplacement(direction, loc), ETUnit.LENGTH_SMALL_UNIT, result.MemberName);
        }

        private void GenerateRow(string rcName, Member beam, ResultRange dyRange, ResultRange dzRange)
        {
            var row = AddRow(beam);
            int iCell = 0;
            row.AddCell(iCell++, beam.Name);
            row.AddCell(iCell++, beam.Length);
            row.AddCell(iCell++, rcName);
            row.AddCell(iCell++, dyRange.Min);
            row.AddCell(iCell++, dyRange.Max);
            row.AddCell(iCell++, dzRange.Min);
            row.AddCell(iCell++, dzRange.Max);
            // The ratio cells pass each range's MostExtreme value and the member length to
            // VATextReport.DeflectionSpanRatio.
            row.AddCell(iCell++, VATextReport.DeflectionSpanRatio(dyRange.MostExtreme, beam.Length));
            row.AddCell(iCell++, VATextReport.DeflectionSpanRatio(dzRange.MostExtreme, beam.Length));
        }

        public override bool IsAvailableForProject(IReadOnlyVAProject project)
        {
            // The table is offered when any result set has a member result whose data object, cast
            // to Member, is not a rigid link.
            return project.Results.Any(r => r.MemberResults.Any(mr => !((Member)mr.DataObject).IsARigidLink));
        }




    }



}
