/*
 * Builds the plate design results section by turning each design mesh in the report into a group
 * of sub-tables: parameters, an errors table when any check has an error or warning, and either a
 * single unity summary or one unity-check table per distinct check title. Each sub-table is
 * generated against the report, only those that produced rows are kept, and the result is merged
 * into the existing sub-tables by matching title and mesh.
 */
using IXRARIX.Core.Utility;
using IXRARIX.Data.Report;
using IXRARIX.Design.Plates.Results;
using IXRARIX.Design.Results;
using IXRARIX.VisualAnalysis.Data.Design;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IXRARIX.VisualAnalysis.Data.Reporting
{
    // MoreLinq's MaxBy, MinBy and DistinctBy rather than System.Linq's
    using IXRARIX.Core.Utility;
    internal class DesignMeshResultsTable : VAReportTable
    {
        public const string TITLE = "Plate Design Results";

        protected override bool NeedsDesign => true;
        public override string Description => "Displays unity checks for plate design meshes";
        public override bool CouldShowExtremesOnly => true;

        public DesignMeshResultsTable()
            : base(TITLE, TableGroup.Design, advancedOptionsOnly: false)
        {

            #region Columns
            AddTableColumn("Plate", highlightIfEqual: true);
            AddTableColumn("Thickness", highlightIfEqual: true);
            AddTableColumn("Location", highlightIfEqual: true);
            AddTableColumn("Result Case", highlightIfEqual: true);
            AddTableColumn("Demand", highlightIfEqual: true);
            AddTableColumn("Capacity", highlightIfEqual: true);
            AddTableColumn("Code Reference", highlightIfEqual: true);
            AddTableColumn("Unity Check", highlightIfEqual: true);
            AddTableColumn("Details", highlightIfEqual: true);

            ResetTableDefaults();

            ShowColumnHeaders = false;
            ExtremeFilter = ExtremeFilter.UnityDefault;
            #endregion
        }

        public override ReportTable CloneDefault() => new DesignMeshResultsTable();

        public override Type DataType => typeof(DesignMesh);

        protected override bool GenerateTable(IVATextReport report, bool testOnly)
        {
            // Each sub-table is generated as it passes through the sequence, so the row check that
            // follows sees the generated result and drops empty tables.
            var newTables = report.DesignMeshes
                .SelectMany(m => GetTables(m))
                .TeeSequence(t => t.Generate(report))
                .Where(t => t.HaveGeneratedRows);

            //Comparer that checks if the tables are from the same DM and have the same title
            static bool Compare(ReportTable _a, ReportTable _b)
            {
                // Anything that is not a DMSubTable never matches, so two tables are treated as
                // the same only when both their title and their mesh agree.
                return _a is DMSubTable a
                    && _b is DMSubTable b
                    && a.Title == b.Title
                    && a.DesignMesh == b.DesignMesh;
            }
            return UpdateSubTables(report, testOnly, newTables, Compare);
        }

        private IEnumerable<ReportTable> GetTables(DesignMesh mesh)
        {
            yield return new DMParameters(this, mesh);
            if (HasErrorsOrWarnings(mesh))
                yield return new DMErrors(this, mesh);
            foreach (var t in LevelTables(mesh))
                yield return t;
        }

        private IEnumerable<ReportTable> LevelTables(DesignMesh mesh)
        {
            // Level 0 yields one summary table per mesh; any other level yields one table per
            // check title.
            if (ConcisenessLevel == 0)
                return MoreLinq.SequenceOne(new DMUnitySummary(this, mesh));
            else
                //Both conciseness levels 1 & 2 just include the Unity check tables
                return UnityTables(mesh);
        }


        private IEnumerable<ReportTable> UnityTables(DesignMesh mesh)
        {
            // Elements with a null Check are skipped. If one element has checks titled A and B and
            // another has A and C, three tables are built for A, B and C, each using the first
            // check seen with that title as its template.
            return mesh
                .Where(dm => dm?.Check is not null)
                .SelectMany(dm => dm.Check.Checks)
                .DistinctBy(check => check.CheckTitle)
                .Select(template => new DMUnityCheck(this, mesh, template));
        }


        /// <summary>
        /// Returns false for a mesh with no elements.
        /// </summary>
        private bool HasErrorsOrWarnings(DesignMesh mesh) => mesh.Any(d => d.Check.HasErrorOrWarning());

        /// <summary>
        /// The table is offered only when at least one design plate has a check.
        /// </summary>
        public override bool IsAvailableForProject(IReadOnlyVAProject project) => project.Design.DesignPlates.Any(p => p.Check is not null);
    }
}
