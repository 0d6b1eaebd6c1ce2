/*
 * Builds the member design results report as a set of subtables for each design group.
 * GenerateTable makes every group's subtables, runs Generate on each and keeps only those that
 * produced rows. It then hands them to UpdateSubTables, which matches them to existing subtables
 * by group and title. Each group yields a parameters table first, then an errors table if any
 * member has an error or warning, then tables chosen by the conciseness level.
 */
using IXRARIX.Core.Utility;
using IXRARIX.Data.Report;
using IXRARIX.Design.Members.Concrete.Column;
using IXRARIX.Design.Members.Results;
using IXRARIX.Design.Results;
using IXRARIX.VisualAnalysis.Data.Design;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IXRARIX.VisualAnalysis.Data.Reporting
{
    // MoreLinq's MaxBy, MinBy and DistinctBy rather than System.Linq's
    using IXRARIX.Core.Utility;
    /// <summary>
    /// Table showing detailed results for all design group checks
    /// </summary>
    internal class DesignGroupResultsTable : VAReportTable
    {
        public const string TITLE = "Member Design Results";

        public DesignGroupResultsTable()
            : base(TITLE, IXRARIX.Data.Report.TableGroup.Design, false)
        {
            AddTableColumn("Member");
            AddTableColumn("Section");
            AddTableColumn("Offset");
            AddTableColumn("Result Case");
            AddTableColumn("Demand");
            AddTableColumn("Capacity");
            AddTableColumn("Code Reference");
            AddTableColumn("Unity Check");
            AddTableColumn("Details");
            ResetTableDefaults();
            // These assignments follow ResetTableDefaults, so they take effect after whatever that
            // call sets.
            ShowColumnHeaders = false;
            ExtremeFilter = IXRARIX.Data.Report.ExtremeFilter.UnityDefault;
        }

        protected override bool NeedsDesign => true;

        public override string Description =>
            "Displays unity checks for member design groups";

        public override bool CouldShowExtremesOnly => true;

        public override IXRARIX.Data.Report.ReportTable CloneDefault() =>
            new DesignGroupResultsTable();

        public override Type DataType => typeof(Design.DesignGroup);

        protected override bool GenerateTable(IVATextReport report, bool testOnly)
        {
            // Each subtable is generated as it passes through, before the HaveGeneratedRows filter
            // reads the outcome, so groups without results add no empty tables.
            IEnumerable<ReportTable> tables = report.DesignGroups
                .SelectMany(g => GetTables(g))
                .TeeSequence(t => t.Generate(report))
                .Where(t => t.HaveGeneratedRows);
            // Two DGSubTables count as the same table when both title and design group match; any
            // other tables match only by reference.
            return UpdateSubTables(report, testOnly, tables,
                (_a, _b) => _a is DGSubTable a && _b is DGSubTable b ? a.Title == b.Title && a.DesignGroup == b.DesignGroup : ReferenceEquals(_a, _b));
        }

        /// <summary>
        /// The order of the yields sets the report order: parameters, optional errors, then the
        /// level tables.
        /// </summary>
        private IEnumerable<ReportTable> GetTables(DesignGroup group)
        {
            yield return new DGParameters(this, group);
            if (HasErrorsOrWarnings(group)) yield return new DGErrors(this, group);
            foreach (var table in LevelTables(group)) yield return table;
        }

        private IEnumerable<ReportTable> LevelTables(DesignGroup group)
        {
            switch(ConcisenessLevel)
            {
                case Conciseness.Brief:
                    // Brief gives one summary table per group instead of one table per check.
                    return new DGUnitySummary(this, group).SequenceOne();
                default:
                    return UnityTables(group).Concat(ConcreteColumnTables(group));
            }
        }

        /// <summary>
        /// Members with no check are skipped, and checks are deduplicated by CheckTitle with the
        /// first one kept; two members that each have "Shear" and "Flexure" checks give two tables.
        /// </summary>
        private IEnumerable<ReportTable> UnityTables(DesignGroup group)
            => group.Where(dm => dm?.Check != null)
            .SelectMany(dm => dm.Check.Checks)
            .DistinctBy(check => check.CheckTitle)
            .Select(template => new DGUnityCheck(this, group, template));

        IEnumerable<ReportTable> ConcreteColumnTables(DesignGroup group)
        {
            // The group gets at most one interaction table, however many concrete column checks it
            // has.
            if (group.Any(dm => dm.Check is ConcreteColumnCheck))
                yield return new ConcreteColumnInteraction(this, group);
        }

        bool HasErrorsOrWarnings(DesignGroup group) => group.Any(d => d.Check.HasErrorOrWarning());

        /// <summary>
        /// Tests whether this report is supported by the given IXRARIX project
        /// </summary>
        public override bool IsAvailableForProject(IReadOnlyVAProject project)
        {
            // The report is offered once at least one design member has a check.
            return project.Design.DesignMembers.Any(m => m.Check != null);
        }
    }
}
