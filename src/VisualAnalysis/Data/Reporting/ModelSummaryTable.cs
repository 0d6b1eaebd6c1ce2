using System;
using System.Linq;
using System.Text;

using IXRARIX.Data.Report;
using IXRARIX.VisualAnalysis.Data.Structure;

using IXRARIX.Core.Units;

namespace IXRARIX.VisualAnalysis.Data.Reporting
{
    /// <summary>
    /// A specialized <see cref="VAReportTable"/> that provides a summary of the model's size and composition.
    /// </summary>
    /// <remarks>
    /// Three main aspects make up this table:
    /// 
    ///     * Model Dimensions (X, Y, Z): The size of the model in each direction.
    ///     
    ///     * Object Counts: The total number of each kind of object in the model.
    ///     
    ///     * Nonlinear Features: The number of one-way spring supports and one-way members.
    /// </remarks>
    internal class ModelSummaryTable : VAReportTable
    {
        /// <summary>
        /// Creates a new <see cref="ModelSummaryTable"/>.
        /// </summary>
        public ModelSummaryTable() : base("Model Summary", TableGroup.Project, false)
        {
            AddTableColumn("Model Summary", true, false);
            ResetTableDefaults();
            ShowColumnHeaders = false;
        }

        /// <inheritdoc/>
        public override string Description 
        { 
            get { return "Provides information about the size, and counts of nodes and elements."; }
        }

        /// <inheritdoc/>
        public override ReportTable CloneDefault()
        {
            return new ModelSummaryTable();
        }

        /// <inheritdoc/>
        public override Type DataType
        {
            get { return typeof(string); }
        }

        /// <inheritdoc/>
        protected override bool GenerateTable(IVATextReport report, bool testOnly)
        {
            bool result = false;
            // Without a project model the table reports failure in both test and real runs, so it
            // is left out whenever no model is loaded.
            if (report.Project?.Model != null)
            {
                // Testing is checked only after the model check, so a test run reflects whether a
                // model exists.
                if (testOnly)
                    return true;
                result = true;

                IReadonlyModel model = report.Project.Model;
                var list = new StringBuilder();
                list.AppendLine("Model Dimensions:");
                // All three extents use the large length unit, so the sizes read in the same unit.
                list.AppendLine("\tX: " + Unit.ShowWithUnit(model.Size.X, ETUnit.LENGTH_LARGE_UNIT));
                list.AppendLine("\tY: " + Unit.ShowWithUnit(model.Size.Y, ETUnit.LENGTH_LARGE_UNIT));
                list.AppendLine("\tZ: " + Unit.ShowWithUnit(model.Size.Z, ETUnit.LENGTH_LARGE_UNIT));

                list.AppendLine("Object Counts:");
                list.AppendLine($"\tNodes: {model.Nodes.Count()}");
                list.AppendLine($"\tSpring Supports: {model.Springs.Count()}");
                list.AppendLine($"\tMembers: {model.Members.Count()}");
                list.AppendLine($"\tCables: {model.Cables.Count()}");
                list.AppendLine($"\tAreas: {model.Areas.Count()}");
                list.AppendLine($"\tPlates: {model.Plates.Count()}");
                // This counts areas flagged for auto-meshing, not the plates they produce.
                list.AppendLine($"\tAuto-Meshed Areas: {model.Areas.Count(x => x.AutoMeshPlates)}");
                // AllPlates includes meshed plates and Plates only the drawn ones, so the
                // difference is the generated plates; for example 120 in total and 20 drawn gives
                // 100.
                list.AppendLine($"\tAuto-Meshed Plates: {model.AllPlates.Count() - model.Plates.Count()}");
                list.AppendLine($"\tFoundations: {model.Foundations.Count()}");
                list.AppendLine("Nonlinear Features:");
                // Any action other than the linear one counts as one-way, so new nonlinear actions
                // are counted here without changes.
                list.AppendLine($"\tOne-Way Spring Supports: {model.Springs.Count(x => x.Action != SpringAction.LinearSpring)}");
                list.AppendLine($"\tOne-Way Members: {model.Members.Count(x => x.Action != MemberAction.LinearMember)}");
                // As in the table of contents, the whole summary sits in one cell of a single row.
                AddRow().AddCell(0, list.ToString());
            }
            return result;
        }

        /// <inheritdoc/>
        public override bool IsAvailableForProject(IReadOnlyVAProject project)
        {
            return true;
        }
    }
}
