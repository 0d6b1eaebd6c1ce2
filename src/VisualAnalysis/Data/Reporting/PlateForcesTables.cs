/*
 * Builds report tables that list plate results for each result case with real results, plus a
 * one-row table of result-check text. The four detailed plate tables set up their columns in the
 * constructor. Their GenerateTable walks report.ResultCasesWithRealResults and each case's
 * PlateResults, matches each result to a plate in report.AllPlates by name, and passes it to
 * GenerateRow. GenerateRow adds one row per result location, writing cells in the same order the
 * columns were declared. When testOnly is set, GenerateTable returns true at the first matched
 * plate without adding rows, so the same method also serves as a cheap check for whether the table
 * would have content.
 */
using IXRARIX.Core.Engineering.Plate;
using IXRARIX.Core.Engineering.Results;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Report;
using IXRARIX.VisualAnalysis.Data.Results;
using IXRARIX.VisualAnalysis.Data.Structure;
using System;
using System.Linq;

namespace IXRARIX.VisualAnalysis.Data.Reporting {
    #region Detailed Forces Tables: 4

    /// <summary>
    /// Lists, for each plate, result case and result location, the two bending moments, the
    /// twisting moment and the two shears in local axes.
    /// </summary>
    internal class PlateLocalForcesTable : VAReportTable {
        public PlateLocalForcesTable() : base("Plate Local Forces, Detailed", TableGroup.Results, false) {
            AddTableColumn("Plate", true, false);
            AddTableColumn("Result Case", true, false);
            AddTableColumn("Location", true, false);
            // Cells in GenerateRow are written by a running column index, so this order (three
            // text columns, then Mx, My, Mxy, Vx, Vy) must match the AddCell order there.
            AddTableColumn("Mx", ETUnit.LINEAR_MOMENT_UNIT, true, true);
            AddTableColumn("My", ETUnit.LINEAR_MOMENT_UNIT, true, true);
            AddTableColumn("Mxy", ETUnit.LINEAR_MOMENT_UNIT, true, true);
            AddTableColumn("Vx", ETUnit.LINEAR_FORCE_UNIT, true, true);
            AddTableColumn("Vy", ETUnit.LINEAR_FORCE_UNIT, true, true);

            ResetTableDefaults();
        }
        public override string Description { get { return "Displays multiple rows per plate per result case showing the local forces at plate corners and centroid."; } }
        public override ReportTable CloneDefault() { return new PlateLocalForcesTable(); }
        public override Type DataType { get { return typeof(Plate); } }
        /// <summary>
        /// Returns true once rows for at least one plate have been added, and false when there are
        /// no result cases or no result matches a plate in the report.
        /// </summary>
        protected override bool GenerateTable(IVATextReport report, bool testOnly) {
            bool generated = false;
            // AllPlates is copied to a list once, so the name lookup below does not enumerate the
            // source again for every result.
            var allPlates = report.AllPlates.ToList();

            foreach (var rc in report.ResultCasesWithRealResults) {
                foreach (var result in rc.PlateResults) {
                    // Lookup is a linear search by name, so with R results and P plates it costs
                    // up to R×P comparisons, and with duplicate names the first plate in AllPlates
                    // is used.
                    var plate = allPlates.Where(x => x.Name == result.ModelObject.Name).FirstOrDefault();
                    // A result whose model object has no same-named plate in report.AllPlates is
                    // skipped and produces no rows.
                    if (plate == null) continue;

                    // In test mode the first matched plate is enough to prove the table has
                    // content, so no rows are built.
                    if (testOnly) return true;
                    GenerateRow(plate, rc.FullName, result);
                    generated = true;
                }
            }

            return generated;
        }
        private void GenerateRow(Plate plate, string rcname, PlateResult result) {
            // One row per location. For example, if ResultLocations yields three corners and the
            // centroid, this plate and case add four rows.
            foreach (var loc in plate.ResultLocations()) {
                var row = AddRow(plate);
                int col = 0;
                row.AddCell(col++, plate.Name);
                row.AddCell(col++, rcname);
                // A corner location is shown by the name of the node that its NodeIndex selects
                // from the plate's referenced nodes; the centroid has no node, so it gets a fixed
                // label.
                row.AddCell(col++, loc == PlanarLocation.Centroid ? "Centroid" :  plate.ReferencedNode(loc.NodeIndex()).Name);

                // The first index selects the location's result and the second selects the force
                // component.
                row.AddCell(col++, result[loc][PlateLocalForce.MomentX]);
                row.AddCell(col++, result[loc][PlateLocalForce.MomentY]);
                row.AddCell(col++, result[loc][PlateLocalForce.MomentXY]);
                row.AddCell(col++, result[loc][PlateLocalForce.ShearX]);
                row.AddCell(col++, result[loc][PlateLocalForce.ShearY]);
            }
        }

        public override bool IsAvailableForProject(IReadOnlyVAProject project) {
            // Availability depends only on whether any result set in the project holds a
            // PlateResult, not on which plates the report includes.
            return project.Results.Any(r => r.Results.Any(res => res is PlateResult));
        }
    }
    /// <summary>
    /// Lists global-axis normal and shear stresses per plate, result case, plane and location,
    /// limited to the planes that PlatePlaneFilter lets through.
    /// </summary>
    internal class PlateGlobalStressTable : VAReportTable {
        public PlateGlobalStressTable() : base("Plate Global Stresses, Detailed", TableGroup.Results, true) {
            AddTableColumn("Plate", true, false);
            AddTableColumn("Result Case", true, false);
            AddTableColumn("Location", true, false);
            AddTableColumn("Plane", true, false);
            AddTableColumn("Sigma X", ETUnit.STRESS_UNIT, true, true);
            AddTableColumn("Sigma Y", ETUnit.STRESS_UNIT, true, true);
            AddTableColumn("Sigma Z", ETUnit.STRESS_UNIT, true, true);
            AddTableColumn("Tau XY", ETUnit.STRESS_UNIT, true, true);
            AddTableColumn("Tau YZ", ETUnit.STRESS_UNIT, true, true);
            AddTableColumn("Tau ZX", ETUnit.STRESS_UNIT, true, true);
            ResetTableDefaults();
        }
        public override string Description { get { return "Displays many rows per plate: at each result case showing the global stresses at plate corners and centroid, for the planes you specify."; } }
        public override ReportTable CloneDefault() { return new PlateGlobalStressTable(); }
        public override Type DataType { get { return typeof(Plate); } }
        /// <summary>
        /// Turning this on makes the table carry a plane filter, which GenerateRow reads through
        /// PlatePlaneFilter.
        /// </summary>
        public override bool NeedsPlaneFilter { get { return true; } }
        protected override bool GenerateTable(IVATextReport report, bool testOnly) {
            bool generated = false;
            var allPlates = report.AllPlates.ToList();
            foreach (var rc in report.ResultCasesWithRealResults) {
                foreach (var result in rc.PlateResults) {
                    var plate = allPlates.Where(x => x.Name == result.ModelObject.Name).FirstOrDefault();
                    if (plate == null) continue;

                    if (testOnly) return true;
                    // For each plate the rows are grouped by plane in bottom, mid, top order, with
                    // all locations repeated in each group.
                    GenerateRow(plate, rc.FullName, PlatePlane.BottomPlane, result);
                    GenerateRow(plate, rc.FullName, PlatePlane.MidPlane, result);
                    GenerateRow(plate, rc.FullName, PlatePlane.TopPlane, result);
                    generated = true;
                }
            }

            return generated;
        }
        private void GenerateRow(Plate plate, string rcname, PlatePlane plane, PlateResult result) {
            // AllPlanes passes every plane. Otherwise the plane is cast to PlaneFilter and
            // compared, which relies on matching planes sharing the same underlying value in both
            // enums. For example, a filter equal to the TopPlane value makes the bottom and mid
            // calls return here, so only top rows are added.
            if (PlatePlaneFilter != PlaneFilter.AllPlanes && PlatePlaneFilter != (PlaneFilter)plane) return;

           
            foreach (var loc in plate.ResultLocations()) {
                var row = AddRow(plate);
                int col = 0;
                row.AddCell(col++, plate.Name);
                row.AddCell(col++, rcname);
                row.AddCell(col++, loc == PlanarLocation.Centroid ? "Centroid" : plate.ReferencedNode(loc.NodeIndex()).Name);
                // The Plane column shows the enum's display name rather than its raw identifier.
                row.AddCell(col++, EnumHelpers.GetNiceName(plane));
                
                // Stress lookups take both the component and the plane, so each plane reads its
                // own value at the same location.
                row.AddCell(col++, result[loc][PlateGlobalStress.SigmaX, plane]);
                row.AddCell(col++, result[loc][PlateGlobalStress.SigmaY, plane]);
                row.AddCell(col++, result[loc][PlateGlobalStress.SigmaZ, plane]);
                row.AddCell(col++, result[loc][PlateGlobalStress.TauXY, plane]);
                row.AddCell(col++, result[loc][PlateGlobalStress.TauYZ, plane]);
                row.AddCell(col++, result[loc][PlateGlobalStress.TauZX, plane]);
            }
        }
        public override bool IsAvailableForProject(IReadOnlyVAProject project) {
            return project.Results.Any(r => r.Results.Any(res => res is PlateResult));
        }
    }
    /// <summary>
    /// Same row layout as the global stress table, but with the three in-plane components in the
    /// plate's local axes, again filtered by plane.
    /// </summary>
    internal class PlateLocalStressTable : VAReportTable {
        public PlateLocalStressTable() : base("Plate Local Stresses, Detailed", TableGroup.Results, true) {
            AddTableColumn("Plate", true, false);
            AddTableColumn("Result Case", true, false);
            AddTableColumn("Location", true, false);
            AddTableColumn("Plane", true, false);
            AddTableColumn("Sigma x", ETUnit.STRESS_UNIT, true, true);
            AddTableColumn("Sigma y", ETUnit.STRESS_UNIT, true, true);
            AddTableColumn("Tau xy", ETUnit.STRESS_UNIT, true, true);
            ResetTableDefaults();
        }
        public override string Description { get { return "Displays many rows per plate: at each result case showing the local stresses; where locations are plate corners and centroid, and the planes you specify."; } }
        public override ReportTable CloneDefault() { return new PlateLocalStressTable(); }
        public override Type DataType { get { return typeof(Plate); } }
        public override bool NeedsPlaneFilter { get { return true; } }
        protected override bool GenerateTable(IVATextReport report, bool testOnly) {
            bool generated = false;
            var allPlates = report.AllPlates.ToList();

            foreach (var rc in report.ResultCasesWithRealResults) {
                foreach (var result in rc.PlateResults) {
                    var plate = allPlates.Where(x => x.Name == result.ModelObject.Name).FirstOrDefault();
                    if (plate == null) continue;

                    if (testOnly) return true;
                    GenerateRow(plate, rc.FullName, PlatePlane.BottomPlane, result);
                    GenerateRow(plate, rc.FullName, PlatePlane.MidPlane, result);
                    GenerateRow(plate, rc.FullName, PlatePlane.TopPlane, result);
                    generated = true;
                }
            }

            return generated;
        }
        private void GenerateRow(Plate plate, string rcname, PlatePlane plane, PlateResult result) {
            // Same plane filter rule as the global stress table: AllPlanes passes every plane, and
            // otherwise only the plane whose cast value equals the filter gets rows.
            if (PlatePlaneFilter != PlaneFilter.AllPlanes && PlatePlaneFilter != (PlaneFilter)plane) return;

            foreach (var loc in plate.ResultLocations()) {
                var row = AddRow(plate);
                int col = 0;
                row.AddCell(col++, plate.Name);
                row.AddCell(col++, rcname);
                row.AddCell(col++, loc == PlanarLocation.Centroid ? "Centroid" : plate.ReferencedNode(loc.NodeIndex()).Name);
                row.AddCell(col++, EnumHelpers.GetNiceName(plane));

                row.AddCell(col++, result[loc][PlateLocalStress.SigmaX, plane]);
                row.AddCell(col++, result[loc][PlateLocalStress.SigmaY, plane]);
                row.AddCell(col++, result[loc][PlateLocalStress.TauXY, plane]);
            }
        }
        public override bool IsAvailableForProject(IReadOnlyVAProject project) {
            return project.Results.Any(r => r.Results.Any(res => res is PlateResult));
        }
    }
    /// <summary>
    /// Lists the two principal stresses, the principal shear and the von Mises stress per plate,
    /// result case, plane and location. This table does not override NeedsPlaneFilter or read
    /// PlatePlaneFilter, so all three planes are always written.
    /// </summary>
    internal class PlatePrincipalStressTable : VAReportTable {
        public PlatePrincipalStressTable() : base("Plate Principal Stresses, Detailed", TableGroup.Results, true) {
            AddTableColumn("Plate", true, false);
            AddTableColumn("Result Case", true, false);
            AddTableColumn("Location", true, false);
            AddTableColumn("Plane", true, false);
            AddTableColumn("Max. Principal", ETUnit.STRESS_UNIT, true, true);
            AddTableColumn("Min. Principal", ETUnit.STRESS_UNIT, true, true);
            AddTableColumn("Tau Principal", ETUnit.STRESS_UNIT, true, true);
            AddTableColumn("Von Mises", ETUnit.STRESS_UNIT, true, true);
            ResetTableDefaults();
        }
        public override string Description { get { return "Displays many rows! One per plate, per location, per plane, per result case showing the principal stresses; where locations are plate corners and centroid."; } }
        public override ReportTable CloneDefault() { return new PlatePrincipalStressTable(); }
        public override Type DataType { get { return typeof(Plate); } }
        protected override bool GenerateTable(IVATextReport report, bool testOnly) {
            bool generated = false;
            var allPlates = report.AllPlates.ToList();

            foreach (var rc in report.ResultCasesWithRealResults) {
                foreach (var result in rc.PlateResults) {
                    var plate = allPlates.Where(x => x.Name == result.ModelObject.Name).FirstOrDefault();
                    if (plate == null) continue;

                    if (testOnly) return true;
                    // Planes are emitted in top, bottom, mid order here, unlike the bottom, mid,
                    // top order of the other two stress tables.
                    GenerateRow(plate, rc.FullName, PlatePlane.TopPlane, result);
                    GenerateRow(plate, rc.FullName, PlatePlane.BottomPlane, result);
                    GenerateRow(plate, rc.FullName, PlatePlane.MidPlane, result);
                    generated = true;
                }
            }

            return generated;
        }
        /// <summary>
        /// With no filter check, each call adds one row per result location for the given plane, so
        /// each plate and case yields three times the location count.
        /// </summary>
        private void GenerateRow(Plate plate, string rcname, PlatePlane plane, PlateResult result) {
            foreach (var loc in plate.ResultLocations()) {
                var row = AddRow(plate);
                int col = 0;
                row.AddCell(col++, plate.Name);
                row.AddCell(col++, rcname);
                row.AddCell(col++, loc == PlanarLocation.Centroid ? "Centroid" : plate.ReferencedNode(loc.NodeIndex()).Name);
                row.AddCell(col++, EnumHelpers.GetNiceName(plane));

                row.AddCell(col++, result[loc][PlatePrincipalStress.MaxPrincipal, plane]);
                row.AddCell(col++, result[loc][PlatePrincipalStress.MinPrincipal, plane]);
                row.AddCell(col++, result[loc][PlatePrincipalStress.TauPrincipal, plane]);
                row.AddCell(col++, result[loc][PlatePrincipalStress.VonMises, plane]);
            }
        }

        public override bool IsAvailableForProject(IReadOnlyVAProject project) {
            return project.Results.Any(r => r.Results.Any(res => res is PlateResult));
        }
    }

    #endregion



     /// <summary>Report table displaying results check</summary>
    public class ResultCheckTable : VAReportTable {
        /// <summary>
        /// The title is exposed as a public constant, and the same value is passed to the base
        /// constructor.
        /// </summary>
        public const string TITLE = "Result Check Information";
        /// <summary>
        /// The table has a single text column, and ShowColumnHeaders is turned off after
        /// ResetTableDefaults so only the message cell appears.
        /// </summary>
        public ResultCheckTable() : base(TITLE, TableGroup.Project, true) {
            AddTableColumn("Result Check", true, false);
            ResetTableDefaults();
            ShowColumnHeaders = false;
        }
        public override string Description { get { return "Displays information about sanity-checks performed on the analysis results."; } }
        public override ReportTable CloneDefault() { return new ResultCheckTable(); }
        /// <summary>
        /// The data type is ResultCheck rather than a model object, and rows are added with no
        /// owning object.
        /// </summary>
        public override Type DataType { get { return typeof(ResultCheck); } }
        public override bool IsAvailableForProject(IReadOnlyVAProject project) {
            // Offered for every project, since it also has text to show when checks or earlier
            // stages have not run.
            return true;
        }

        /// <summary>
        /// Always returns true, even in test mode, so the table always counts as having content.
        /// The row itself is only added when testOnly is false.
        /// </summary>
        protected override bool GenerateTable(IVATextReport report, bool testOnly) {
            if (!testOnly) {
                string info;
                // A non-null CheckResultsInfo means the result check has run. The text then comes
                // from the check messages, falling back to a no-errors line when CheckText returns
                // null. ResultCheck may be null, in which case null messages are passed on.
                if(report.Project.CheckResultsInfo != null) 
                    info = CheckReportUtilities.CheckText(report.Project.ResultCheck?.Messages) ?? "No errors were found in your results.";
                else {
                    // When the check has not run, the first reported problem from an earlier stage
                    // is shown, or a not-yet-available line if Error returns null.
                    info = Error(report.Project) ?? "Result check information is not available yet.";
                }

                // The row is not tied to a model object, unlike the plate rows, which pass their
                // plate to AddRow.
                var row = AddRow(null);
                // All text goes into column 0, the only column declared.
                row.AddCell(0, info);
            }
            return true;
        }
        /// <summary>
        /// Passes the processing stages to PriorError in pipeline order, from meshing through
        /// member discretization, load generation and model check to analysis, each paired with the
        /// label used in its message.
        /// </summary>
        private static string Error(IReadOnlyVAProject project) {
            return CheckReportUtilities.PriorError(
                new CheckReportUtilities.Task(project.MeshingInfo, "Meshing"),
                new CheckReportUtilities.Task(project.MemberMeshInfo, "Member Discretization"),
                new CheckReportUtilities.Task(project.LoadGenerationInfo, "Load Generation"),
                new CheckReportUtilities.Task(project.CheckModelInfo, "Model Check"),
                new CheckReportUtilities.Task(project.AnalysisInfo, "Finite Element Analysis"));
        }
    }
}
