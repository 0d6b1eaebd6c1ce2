/*
 * Builds report tables for design results and applied loads. Abstract sub-table bases bind a
 * design mesh or design group to a parent table and fill rows for that one object. The standalone
 * tables list member unity checks, area side loads and concentrated member loads. Every table
 * fills rows through GenerateTable, where testOnly asks only whether the table would have content.
 * The member and load tables answer that from the data, while every sub-table answers true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Utility.Reporting;
using IXRARIX.Data.Report;
using IXRARIX.Design;
using IXRARIX.Design.Members;
using IXRARIX.Design.Members.Results;
using IXRARIX.Design.Model;
using IXRARIX.Design.Plates.Results;
using IXRARIX.Design.Results;
using IXRARIX.VisualAnalysis.Data;
using IXRARIX.VisualAnalysis.Data.Design;
using IXRARIX.VisualAnalysis.Data.Loads;
using CheckResult = IXRARIX.Design.Members.Results.CheckResult;

namespace IXRARIX.VisualAnalysis.Data.Reporting
{
    ///////////////////////
    #region DMSubTable

    abstract class DMSubTable : VAReportTable
    {
        /// <summary>
        /// The plate design mesh whose plates this sub-table reports; it is set once in the
        /// constructor.
        /// </summary>
        readonly DesignMesh mDesignMesh;
        public DesignMesh DesignMesh => mDesignMesh;

        /// <summary>
        /// The parent table is stored so that derived tables can read its settings, such as
        /// EchoInput and ConcisenessLevel in the design-group variants.
        /// </summary>
        protected DMSubTable(IReportTable parent, DesignMesh mesh, string title) : base(title, TableGroup.Design, false)
        {
            mDesignMesh = mesh;
            ParentTable = parent;
        }

        protected override bool NeedsDesign => true;
        public override string Description => "";
        /// <summary>
        /// Sub-tables are built around a specific parent and mesh, so there is no default copy;
        /// CheckCondition(false) flags any call that reaches here.
        /// </summary>
        public override ReportTable CloneDefault()
        {
            Debugging.CheckCondition(false);
            return null;
        }

        /// <summary>
        /// Same as CloneDefault: reaching this getter is flagged, and typeof(object) is returned
        /// only so the getter has a value.
        /// </summary>
        public override Type DataType
        {
            get
            {
                Debugging.CheckCondition(false);
                return typeof(object);
            }
        }

        /// <summary>
        /// Always available, whatever the project.
        /// </summary>
        public override bool IsAvailableForProject(IReadOnlyVAProject project)
        {
            return true;
        }
    }

    #endregion

    /// <summary>
    /// Lists only the plates in the mesh whose design check has an error or a warning, one row per
    /// plate.
    /// </summary>
    class DMErrors : DMSubTable
    {
        protected override bool GenerateTable(IVATextReport report, bool testOnly)
        {
            // In test mode this returns true at once without scanning any plates, so a test never
            // reports this table as empty.
            if (testOnly)
                return true;

            // The report's plate filter limits the rows to plates the report includes.
            foreach (var plate in DesignMesh.Where(report.IncludePlateFunc()))
            {
                var check = plate.Check;
                if (!check.HasErrorOrWarning())
                    continue;

                var row = AddRow(DesignMesh);
                int i = 0;
                row.AddCell(i++, plate.Plate.Name, "");
                row.AddCell(i++, plate.Plate.Thickness, "");
                // Errors come before warnings in the cell, one message per line.
                var errors = new List<string>();
                errors.AddRange(check.Errors);
                errors.AddRange(check.Warnings);
                var es = String.Join("\n", errors);
                row.AddCell(i++, es, "");
            }
            // Returns true even when no plate added a row.
            return true;
        }
    }

    /// <summary>
    /// Lays out the group's design-parameter categories three to a row, or shows only the
    /// specification name when the parent table does not echo input.
    /// </summary>
    class DGParameters : DGSubTable
    {
        protected override bool GenerateTable(IVATextReport report, bool testOnly)
        {
            if (testOnly)
                return true;

            TableRow row = null;
            if (ParentTable.EchoInput)
            {
                ReportCategory paramsList = DesignGroup.Parameters.Report(report.Project.LoadManager.LiveLoadReductions);

                // Starting at 3 makes the first category's increment pass the "> 2" test, so a row
                // exists before any cell is added. Example with four categories: the first three
                // fill columns 0 to 2 of one row, and the fourth starts a new row at column 0.
                int count = 3;
                foreach (var category in paramsList.SubCategories)
                {
                    count++;
                    if (count > 2)
                    {
                        row = AddRow(DesignGroup);
                        count = 0;
                    }

                    var list = new List<string>();
                    list.Add(category.Heading);
                    // Only these material headings get an extra line naming the group's material.
                    if (category.Heading == "Concrete" || category.Heading == "Steel" || category.Heading == "Aluminum" || 
                        category.Heading == "Cold-Formed" || category.Heading == "Wood")
                    {
                        var material = DesignGroupTable.Material(DesignGroup);
                        list.Add("   Material: " + material);
                    }
                    foreach (var result in category.Results)
                    {
                        list.Add("   " + result.Name.Trim() + ": " + result.Value);
                    }
                    var str = String.Join(Environment.NewLine, list);
                    row.AddCell(count, str, "");
                }

                // Pads the rest of the last row with blank cells. With four categories count ends
                // at 0, so columns 1 and 2 are padded. With no categories count stays 3, this loop
                // never runs, and the null row is never touched.
                for (int i = count + 1; i < 3; ++i)
                    row.AddCell(i, "   ", "");
            }
            else
            {
                row = AddRow(DesignGroup);
                row.AddCell(0, DesignGroup.Parameters.SpecificationName, "");
                row.AddCell(1, "", "");
                row.AddCell(2, "", "");
            }

            return true;
        }
    }

    ///////////////////////
    #region DGSubTable

    abstract class DGSubTable : VAReportTable
    {
        /// <summary>
        /// The design group whose members or parameters this sub-table reports; it is set once in
        /// the constructor.
        /// </summary>
        readonly DesignGroup mDesignGroup;
        public DesignGroup DesignGroup => mDesignGroup;

        protected DGSubTable(IReportTable parent, DesignGroup group, string title) : base(title, TableGroup.Design, false)
        {
            mDesignGroup = group;
            ParentTable = parent;
        }

        protected override bool NeedsDesign => true;
        public override string Description => "";
        /// <summary>
        /// Like the mesh sub-table, a group sub-table has no default copy, and the call is flagged.
        /// </summary>
        public override ReportTable CloneDefault()
        {
            Debugging.CheckCondition(false);
            return null;
        }

        public override Type DataType
        {
            get
            {
                Debugging.CheckCondition(false);
                return typeof(object);
            }
        }

        public override bool IsAvailableForProject(IReadOnlyVAProject project)
        {
            return true;
        }
    }

    #endregion

    /// <summary>
    /// Writes one row per included member and result for the check title held in mCheckTitle.
    /// </summary>
    class DGUnityCheck : DGSubTable
    {
        readonly string mCheckTitle;

        protected override bool GenerateTable(IVATextReport report, bool testOnly)
        {
            if (testOnly)
                return true;

            // The design-case filter limits which demand cases count when the worst or the listed
            // checks are chosen.
            var designFilter = report.DesignCaseFilter();

            bool rowsAdded = false;
            foreach (var member in Members(report))
            {
                foreach (var c in Results(member.Check, designFilter))
                {
                    AddRow(member, c);
                    rowsAdded = true;
                }
            }

            // Returns false when no member gave a result, so the table counts as empty.
            return rowsAdded;
        }

        IEnumerable<DesignMember> Members(IVATextReport report)
        {
            // Members without a check object are skipped, so Results never receives a null check.
            return DesignGroup.Where(report.IncludeMemberFunc())
                .Where(m => m?.Check != null
                );
        }

        /// <summary>
        /// At Typical conciseness only the single worst result for the title is kept, wrapped as a
        /// sequence. Otherwise every matching result is returned. Null entries are dropped either
        /// way.
        /// </summary>
        IEnumerable<CheckResult> Results(MemberCheck check, Func<DemandParent, bool> filter)
        {
            var results = ParentTable.ConcisenessLevel == Conciseness.Typical ?
                check.WorstCheck(mCheckTitle, filter).SequenceOne() :
                check.Checks(mCheckTitle, filter);
            return results.Where(result => result != null);
        }

        void AddRow(DesignMember dm, CheckResult ck)
        {
            var row = AddRow(DesignGroup);
            int i = 0;
            row.AddCell(i++, dm.Name, "");
            row.AddCell(i++, dm.SectionName, "");
            // Without a governing point the offset is NaN and the result case reads "None", so a
            // row still forms.
            row.AddCell(i++, ck.Point?.Location?.Offset ?? Double.NaN, "");
            row.AddCell(i++, ck.Point?.Result.Parent.Name ?? "None", "");
            row.AddCell(i++, ck.Unity.Demand, "");
            row.AddCell(i++, ck.Unity.Capacity, "");
            row.AddCell(i++, ck.Unity.SpecReference, "");
            row.AddCell(i++, ck.Unity.Ratio, "");
            // Joins the unity's detail displays, then adds any error and any warning on their own
            // lines.
            var s = DisplayDetails.Display(ck.Unity.Details.Select(d => d.Display));
            if (!String.IsNullOrEmpty(ck.Unity.Error))
                s += "\nError = " + ck.Unity.Error;
            if (!String.IsNullOrEmpty(ck.Unity.Warning))
                s += "\nWarning = " + ck.Unity.Warning;
            row.AddCell(i++, s, "");
        }

        /// <summary>
        /// Each column of this sub-table maps to the parent column at the same position in the
        /// available-column list.
        /// </summary>
        protected override ITableColumn MapColumn(ITableColumn myColumn)
        {
            int index = AvailableColumnIndex(myColumn);
            return ParentTable.AvailableColumns.IndexOrNull(index);
        }
    }

    /// <summary>
    /// One row per included member whose check has errors or warnings, with the messages joined by
    /// newlines, errors first.
    /// </summary>
    class DGErrors : DGSubTable
    {
        protected override bool GenerateTable(IVATextReport report, bool testOnly)
        {
            if (testOnly)
                return true;

            foreach (var dm in DesignGroup.Where(report.IncludeMemberFunc()))
            {
                var check = dm.Check;
                if (!check.HasErrorOrWarning())
                    continue;

                var row = AddRow(DesignGroup);
                int i = 0;
                row.AddCell(i++, dm.Name, "");
                row.AddCell(i++, dm.SectionName, "");
                var errors = new List<string>(check.Errors);
                errors.AddRange(check.Warnings);
                var es = String.Join("\n", errors);
                row.AddCell(i++, es, "");
            }
            // Returns true whether or not any row was added.
            return true;
        }
    }

    /// <summary>
    /// One row per included member with its worst check under the design-case filter; members with
    /// no check or no result are skipped.
    /// </summary>
    class DGUnitySummary : DGSubTable
    {
        protected override bool GenerateTable(IVATextReport report, bool testOnly)
        {
            if (testOnly)
                return true;

            var designFilter = report.DesignCaseFilter();

            bool rowsAdded = false;
            foreach (var dm in DesignGroup.Where(report.IncludeMemberFunc()))
            {
                var maxResult = dm.Check?.WorstCheck(designFilter);
                if (maxResult != null)
                {
                    rowsAdded = true;
                    var row = AddRow(DesignGroup);
                    int i = 0;
                    row.AddCell(i++, dm.Name, "");
                    row.AddCell(i++, dm.SectionName, "");
                    row.AddCell(i++, maxResult.Point?.Result.Parent.Name ?? "None", "");
                    // Demand and capacity are formatted in the unity's own unit, so the cell shows
                    // text rather than a raw number.
                    row.AddCell(i++, Report(maxResult.Unity.Unit, maxResult.Unity.Demand), "");
                    row.AddCell(i++, Report(maxResult.Unity.Unit, maxResult.Unity.Capacity), "");
                    row.AddCell(i++, maxResult.Unity.SpecReference, "");
                    row.AddCell(i++, maxResult.CheckTitle, "");
                    row.AddCell(i++, maxResult.Unity.Ratio, "");
                }
            }
            return rowsAdded;
        }

        static string Report(ETUnit unit, double value)
        {
            return IXRARIX.Core.Units.Unit.report(unit, value);
        }

        protected override ITableColumn MapColumn(ITableColumn myColumn)
        {
            // The array maps this table's columns to parent columns by position. Parent column 2
            // has no match, and the check-title column at position 6 is given -1.
            return MapColumn(myColumn, new[] {0, 1, 3, 4, 5, 6, -1, 7});
        }
    }

    /// <summary>
    /// A top-level table of the controlling unity per selected member, with a pass/fail status and
    /// the group name.
    /// </summary>
    class MemberUnityCheckTable : VAReportTable
    {
        public MemberUnityCheckTable() : base("Member Unity Checks", TableGroup.Design, true)
        {
            AddTableColumn("Member", true, false);
            AddTableColumn("Section", true, false);
            AddTableColumn("Unity Check", ETUnit.UNITLESS_UNIT, true, false);
            AddTableColumn("Status", true, false);
            AddTableColumn("Result Case", true, false);
            AddTableColumn("Demand", false, false);
            AddTableColumn("Capacity", false, false);
            AddTableColumn("Code Reference", true, false);
            AddTableColumn("Type", true, false);
            AddTableColumn("Design Group", true, false);
            // The columns must stay in this order, because GenerateRow fills cells by a running
            // index.
            ResetTableDefaults();
        }

        protected override bool NeedsDesign => true;
        public override string Description => "Displays the controlling unity value for each member.";
        public override ReportTable CloneDefault()
        {
            return new MemberUnityCheckTable();
        }

        public override Type DataType => typeof(DesignMember);

        public override bool IsAvailableForProject(IReadOnlyVAProject project)
        {
            // Offered only when the project has at least one design member.
            return project.Design.DesignMembers.Any();
        }

        protected override bool GenerateTable(IVATextReport report, bool testOnly)
        {
            // Only design members whose analysis member is in the report's selection are kept. The
            // query is lazy and is read again by Any below.
            var members = report.Project.Design.DesignMembers.Where(m => report.Members.Contains(m.Member));
            if (!testOnly)
            {
                foreach (var member in members)
                {
                    GenerateRow(member, report.Project.Design.FindGroup(member));
                }
            }
            // In test mode no rows are made, but the result still shows whether any member
            // qualifies.
            return members.Any();
        }

        void GenerateRow(DesignMember dm, DesignGroup group)
        {
            var row = AddRow(dm);
            int i = 0;
            row.AddCell(i++, dm.Name, "");
            row.AddCell(i++, dm.SectionName, "");

            // A member with no check shows a unity of 0.0.
            double worst() => dm.Check?.WorstUnity ?? 0.0;

            // Order of status: an error wins, then a missing check, then the limit test. The
            // negated "<=" makes a NaN unity count as Fail. Example: with a limit of 1.0, a unity
            // of 1.02 gives Fail and 1.0 gives Pass.
            string status()
            {
                if (error() != null)
                    return "Error";

                var check = dm.Check;
                if (check == null)
                    return "Not Checked";

                if (!(worst() <= DesignParameters.GetPreferedSuccessLimit()))
                    return "Fail";

                return "Pass";
            }

            row.AddCell(i++, worst(), "");
            row.AddCell(i++, status(), "");

            // With no worst check, five cells are still written so the Design Group cell stays in
            // the last column. Any first error goes in the Code Reference position.
            var worstCheck = dm.Check?.WorstCheck();
            if (worstCheck != null)
            {
                row.AddCell(i++, worstCheck.Point?.Result.Parent.Name ?? "None", "");
                row.AddCell(i++, Unit.report(worstCheck.Unity.Unit, worstCheck.Unity.Demand), 
                    "");
                row.AddCell(i++, Unit.report(worstCheck.Unity.Unit, worstCheck.Unity.Capacity),
                    "");
                row.AddCell(i++, worstCheck.Unity.SpecReference ?? "None", "");
                row.AddCell(i++, worstCheck.CheckTitle, "");
            }
            else
            {
                row.AddCell(i++, "-NA-", "");
                row.AddCell(i++, "-NA-", "");
                row.AddCell(i++, "-NA-", "");
                row.AddCell(i++, error() ?? "-NA-", "");
                row.AddCell(i++, "-NA-", "");
            }
            row.AddCell(i++, group?.Name ?? "None", "");

            // A local function, usable above its declaration; it returns the first error, or null
            // when there is no check or no error.
            string error()
            {
                return dm.Check?.Errors.FirstOrDefault();
            }
        }
    }

    /// <summary>
    /// Lists each area side load in each loaded case the report covers, one row per load and case.
    /// </summary>
    class AreaSideLoadTable : VAReportTable
    {
        public AreaSideLoadTable() : base("Area Side Loads", TableGroup.Loads, true)
        {
            AddTableColumn("Area Side", true, false);
            AddTableColumn("Service Case", true, false);
            AddTableColumn("Type & Direction", true, false);
            AddTableColumn("Magnitude", true, false);
            AddTableColumn("Predefined Load", true, false);
            ResetTableDefaults();
        }

        public override string Description => "Displays one row per area side load in each reported load case, with input information.";
        public override ReportTable CloneDefault()
        {
            return new AreaSideLoadTable();
        }

        public override Type DataType => typeof(AreaSideLoad);

        protected override bool GenerateTable(IVATextReport report, bool testOnly)
        {
            bool rowsAdded = false;
            foreach (var lc in report.LoadedCases)
            {
                foreach (var load in report.AreaSideLoads(lc))
                {
                    rowsAdded = true;
                    // In test mode the first load found ends the scan with true.
                    if (testOnly)
                        return true;
                    var row = AddRow(load);
                    int i = 0;
                    row.AddCell(i++, load.SideName, "");
                    row.AddCell(i++, lc.Name, "");
                    // The enum name is split at its capital letters for display.
                    row.AddCell(i++, load.Type.ToString().SplitCamelCase(), "");
                    // The magnitude is reported in the unit that the load's type maps to.
                    row.AddCell(i++, Unit.report(AreaSideLoad.Unit(load.Type), load.Magnitude), "");
                    // User-defined loads show their predefined-load name; all others show "N.A.".
                    if (load.IsUserLoad)
                        row.AddCell(i++, load.UserLoadHelper.Name, "");
                    else
                        row.AddCell(i++, "N.A.", "");
                }
            }
            // Returns false when no reported case has area side loads.
            return rowsAdded;
        }

        public override bool IsAvailableForProject(IReadOnlyVAProject project)
        {
            return project.LoadManager.LoadedCases.SelectMany(lc => lc.AreaSideLoads).Any();
        }
    }

    /// <summary>
    /// Lists only single-point member loads in each loaded case the report covers.
    /// </summary>
    class MemberConcentratedLoadTable : VAReportTable
    {
        public MemberConcentratedLoadTable() : base("Member Loads, Concentrated", TableGroup.Loads, true)
        {
            AddTableColumn("Member", true, false);
            AddTableColumn("Service Case", true, false);
            AddTableColumn("Direction", true, false);
            AddTableColumn("Magnitude", true, false);
            AddTableColumn("Offset", ETUnit.LENGTH_LARGE_UNIT, true, false);
            ResetTableDefaults();
        }

        public override string Description => "Displays one row per member concentrated load in each reported load case, with input information.";
        public override ReportTable CloneDefault()
        {
            return new MemberConcentratedLoadTable();
        }

        public override Type DataType => typeof(MemberLoad);

        protected override bool GenerateTable(IVATextReport report, bool testOnly)
        {
            bool rowsAdded = false;
            foreach (var lc in report.LoadedCases)
            {
                // Other member load types are filtered out here and again in
                // IsAvailableForProject, so the two tests agree.
                var conLoads = report.MemberLoads(lc).Where(l => l.LoadType == MemberLoadType.SinglePoint);
                foreach (var load in conLoads)
                {
                    rowsAdded = true;
                    // In test mode the first single-point load ends the scan with true.
                    if (testOnly)
                        return true;
                    var row = AddRow(load);
                    int i = 0;
                    row.AddCell(i++, load.MemberName, "");
                    row.AddCell(i++, lc.Name, "");
                    row.AddCell(i++, load.Direction.Name(), "");
                    // A single-point load uses only its start magnitude and start offset.
                    row.AddCell(i++, Unit.report(load.Unit, load.StartMagnitude), "");
                    row.AddCell(i++, load.StartOffset, "");
                }
            }
            return rowsAdded;
        }

        public override bool IsAvailableForProject(IReadOnlyVAProject project)
        {
            // Offered only when some loaded case holds at least one single-point member load.
            return project.LoadManager.LoadedCases.SelectMany(lc => lc.MemberLoads)
                .Where(l => l.LoadType == MemberLoadType.SinglePoint).Any();
        }
    }
}
