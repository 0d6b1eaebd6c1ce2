/*
 * Writes a single cell holding a multi-line text summary of the project. It covers the boundary's
 * net area, a count for each kind of element present, the non-empty service cases by name, and
 * counts of area, point and member loads. The text is built as one string with "\n" breaks and a
 * five-space indent, then placed in the only column.
 */
using System;
using System.Linq;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Report;
using IXRARIX.Data.TwoD;
using IXRARIX.ConcreteBending.Data.Loads;
using IXRARIX.ConcreteBending.Data.Structure.Model;

namespace IXRARIX.ConcreteBending.Data.Reporting.ModelTables
{
    internal class ModelSummaryTable : BaseReportTable
    {
        public const string TitleString = "Model Summary";

        public ModelSummaryTable()
            : base(TitleString, TableGroup.Model, false)
        {
            AddTableColumn(TitleString, true);
            ResetTableDefaults();
            // The one column repeats the table title, so column headers are turned off.
            ShowColumnHeaders = false;
        }

        public override string Description
        {
            get { return "Displays a summary of the model elements in this model."; }
        }

        public override ReportTable CloneDefault()
        {
            return new ModelSummaryTable();
        }

        public override Type DataType
        {
            get { return typeof(Model); }
        }

        protected override bool GenerateTable(IProgramTextReport report, bool testOnly)
        {
            var retval = false;

            // With no project in the report, nothing is written and false is returned, even though
            // IsAvailableForProject always returns true.
            if (report.Project != null)
            {
                var project = report.Project;

                if (testOnly) return true;

                // The row is not tied to any model object, so null is passed.
                var tr = AddRow(null);
                int column = 0;

                string message = "Model Summary:\n";
                // The net area is formatted with its unit by Unit.show, in the large area unit.
                message += "     Concrete Boundary Net Area: " + Unit.show(ETUnit.AREA_LARGE_UNIT, project.Model.Boundary.NetArea, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT);

                // An element line appears only for kinds that exist; line supports are counted
                // under the label "Wall(s)".
                if (project.LoadPoints.Any())
                {
                    message += "\n     " + project.LoadPoints.Count().ToString() + " Load Point(s)";
                }
                if (project.PointSupports.Any())
                {
                    message += "\n     " + project.PointSupports.Count().ToString() + " Point Supports(s)";
                }
                if (project.LineSupports.Any())
                {
                    message += "\n     " + project.LineSupports.Count().ToString() + " Wall(s)";
                }
                if (project.Beams.Any())
                {
                    message += "\n     " + project.Beams.Count().ToString() + " Beam(s)";
                }
             
                // The service case line is always written, even when the count is 0. Names follow
                // a colon, separated by commas: with non-empty cases Dead and Live the line reads
                // "2 Service Case(s) With Loads: Dead, Live".
                message += "\n     " + project.ServiceCases.Count(sc => !sc.IsEmpty) + " Service Case(s) With Loads";
                var first = true;
                foreach (var sc in project.ServiceCases.Where(sc => !sc.IsEmpty))
                {
                    if (first) message += ": ";
                    else message += ", ";
                    first = false;
                    message += sc.Name;
                }

                // Loads are counted by runtime type, so a load whose class derives from one of
                // these types is counted under that type; member loads are labelled "Wall
                // Load(s)".
                if (project.Loads.Any(l => l is AreaLoad))
                {
                    message += "\n     " + project.Loads.Count(l => l is AreaLoad) + " Area Load(s)";
                }
                if (project.Loads.Any(l => l is PointLoad))
                {
                    message += "\n     " + project.Loads.Count(l => l is PointLoad) + " Point Load(s)";
                }
                if (project.Loads.Any(l => l is MemberLoad))
                {
                    message += "\n     " + project.Loads.Count(l => l is MemberLoad) + " Wall Load(s)";
                }
                tr.AddCell(column++, message);

                retval = true;
            }

            return retval;
        }

        public override bool IsAvailableForProject(IReadOnlyProject project)
        {
            return true;
        }
    }
}
