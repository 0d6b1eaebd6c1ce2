/*
 * Builds a report table of each design beam's input parameters: yield stress, bar layouts,
 * stirrups, cover, check settings, framing widths, shear-at-d flags, code and seismic options. The
 * constructor declares fourteen columns in the same order GenerateTable fills them, so the two
 * must be changed together. GenerateTable walks report.DesignBeams and adds one row per beam, and
 * private helpers turn the reinforcement into multi-line text with the yield stress added below.
 * Unlike the check tables, it is offered whenever the project has any design members, whether or
 * not checks exist.
 */
using System;
using System.Linq;
using IXRARIX.ConcreteBending.Data.Design.Beams;
using IXRARIX.ConcreteBending.Data.Reporting;
using IXRARIX.ConcreteBending.Data.Reporting.DesignTables;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Report;
using IXRARIX.Design.Members;
using IXRARIX.Design.Members.Concrete;
using IXRARIX.Design.Results;
using IXRARIX.Core.Utility;

namespace IXRARIX.ConcreteBending.Data.Reporting.DesignTables
{
    public class BeamDesignParametersTable : BaseReportTable
    {
        public const string TitleString = "Beam Design Parameters";

        public BeamDesignParametersTable() : base(TitleString, TableGroup.Design)
        {
            AddTableColumn("Beam", true);
            AddTableColumn("Long. Fy", ETUnit.STRESS_UNIT, true);
            AddTableColumn("Top \nReinforcement", true);
            AddTableColumn("Bottom \nReinforcement", true);
            AddTableColumn("Side \nReinforcement", true);
            AddTableColumn("Shear \nReinforcement", true);
            AddTableColumn("Cover", true);
            AddTableColumn("Checks Disabled?");
            AddTableColumn("Check Level");
            AddTableColumn("Column Width \n(Start : End)");
            AddTableColumn("Shear \"@ d\" from \n(Start : End)");
            AddTableColumn("Specification");
            AddTableColumn("High Seismic?");
            AddTableColumn("Overstrength?");

            ResetTableDefaults();
            ExtremeFilter = ExtremeFilter.ShowAllDefault;
        }

        public override ReportTable CloneDefault()
        {
            return new BeamDesignParametersTable();
        }

        public override string Description
        {
            get { return "Displays the Design Parameters for the project's concrete beams.";}
        }

        public override Type DataType => typeof(DesignMember);

        public override bool IsAvailableForProject(IReadOnlyProject project)
        {
            return project.Design.DesignMembers.Any();
        }

        public override bool IsAvailableDesignTable(DesignViewResult designType, ReinforcingPatternBoundary pattern) => true;

        protected override bool GenerateTable(IProgramTextReport report, bool testOnly)
        {
            bool any = false;

            foreach (var beam in report.DesignBeams)
            {
                // In test mode the first beam is enough to answer true, and no row is added; with
                // no beams the loop never runs and false is returned.
                if (testOnly) return true;

                any = true;

                var row = AddRow(beam);
                var col = 0;
                row.AddCell(col++, beam.Name);
                // Fy goes in as a raw number; its unit comes from the STRESS_UNIT given to this
                // column in the constructor.
                row.AddCell(col++, beam.ConcreteBeamParams.Reinforcement.Fy);
                // The flag selects the face: false fills the Top column here and true fills the
                // Bottom column on the next line, matching the column order.
                row.AddCell(col++, MainBarText(beam.ConcreteBeamParams.Reinforcement, false));
                row.AddCell(col++, MainBarText(beam.ConcreteBeamParams.Reinforcement, true));
                row.AddCell(col++, SideBarText(beam.ConcreteBeamParams.Reinforcement));
                // Bar size and spacing are joined with a line break so both fit one narrow cell.
                row.AddCell(col++, beam.ConcreteBeamParams.Stirrups.SizeDisplay + " \n" + beam.ConcreteBeamParams.Stirrups.SpacingDisplayWithBreaks);
                // A null cover text becomes an empty cell.
                row.AddCell(col++, beam.ConcreteBeamParams.Cover.TextWithBreaks ?? "");
                row.AddCell(col++, YesNo(beam.DisableChecks));
                row.AddCell(col++, beam.ConcreteBeamParams.CheckLevel.DisplayName());
                // Both framing sizes are shown as bare numbers and the small-length unit label is
                // added once at the end, so sizes 12 and 14 read as "12 : 14" followed by one unit
                // label.
                row.AddCell(col++, Unit.show(ETUnit.LENGTH_SMALL_UNIT, beam.ConcreteBeamParams.FramingSizeAtStart, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.NO_UNIT) + " : " + Unit.show(ETUnit.LENGTH_SMALL_UNIT, beam.ConcreteBeamParams.FramingSizeAtEnd, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.NO_UNIT) + " " + Unit.showUnit(ETUnit.LENGTH_SMALL_UNIT));
                row.AddCell(col++, beam.ConcreteBeamParams.IgnoreShearFromStartToD.YesNoText() + " : " + beam.ConcreteBeamParams.IgnoreShearFromDToEnd.YesNoText());
                row.AddCell(col++, beam.ConcreteBeamParams.CodeType.Name());
                row.AddCell(col++, YesNo(beam.ConcreteBeamParams.HighSeismic));
                // The last cell uses col without incrementing, since no column follows.
                row.AddCell(col, YesNo(beam.ConcreteBeamParams.UseSeismicOverstrength));
            }

            return any;
        }

        private static string MainBarText(BeamReinforcement reinf, bool bottom)
        {
            // Map applies AddFy to the bar text for the chosen face, so the cell shows the bars
            // with the yield stress on the line below.
            return reinf.TextWithBreaks(bottom).Map(v => AddFy(v, reinf.Fy));
        }

        private static string SideBarText(BeamReinforcement reinf)
        {
            // MapIf adds the yield stress only when the side set holds at least one bar; with a
            // count of zero the plain text is kept.
            return reinf.BarSet(BeamBarLocation.Side).Map(sideBars => sideBars.Text(false).MapIf(sideBars.Count > 0, v => AddFy(v, reinf.Fy)));
        }

        private static string AddFy(string input, double fy)
        {
            // The stress is shown with its unit on its own line, unlike the Fy column, which holds
            // a bare number.
            return input + "\n" + Unit.ShowWithUnit(fy, ETUnit.STRESS_UNIT);
        }

        internal static string YesNo(bool b)
        {
            return b ? "Yes" : "No";
        }
    }
}
