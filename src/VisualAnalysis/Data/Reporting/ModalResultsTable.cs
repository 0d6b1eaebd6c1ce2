/*
 * Builds the modal report table: one row per mode-shape result case, followed by one totals row
 * per structure. GenerateTable keeps only the ModeShape result cases and writes frequency, period,
 * X/Y/Z participation and X/Y/Z modal mass for each. It also adds those six values into a
 * per-structure array keyed by the parent's name. Once every mode row is written, it emits the
 * totals rows from that dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.Engineering.Results;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Units;
using IXRARIX.Data.Report;
using IXRARIX.FEA;
using IXRARIX.VisualAnalysis.Data.Results;
using IXRARIX.VisualAnalysis.Data.Structure;

namespace IXRARIX.VisualAnalysis.Data.Reporting
{
    internal class ModalResultsTable : VAReportTable
    {
        public ModalResultsTable()
            : base("Modal Results/Participation", TableGroup.Results, true)
        {
            // Columns are filled by position, so the order here must match the col++ sequence in
            // GenerateTable.
            AddTableColumn("Mode Shape Name", true, false);
            AddTableColumn( "frequency (Hz)", true, false);
            AddTableColumn("Period (Seconds)", true, false);
            AddTableColumn("X Part."               ,    ETUnit.UNITLESS_UNIT, true, false);
            AddTableColumn("Y Part."               ,    ETUnit.UNITLESS_UNIT, true, false);
            AddTableColumn("Z Part."               ,    ETUnit.UNITLESS_UNIT, true, false);
            AddTableColumn("X Mass"                ,    ETUnit.MASS_UNIT, true, false);
            AddTableColumn("Y Mass"                ,    ETUnit.MASS_UNIT, true, false);
            AddTableColumn("Z Mass"                ,    ETUnit.MASS_UNIT, true, false);

            this.ResetTableDefaults();
        }

        public override string Description => "Displays one row per mode shape calculated.";
        public override ReportTable CloneDefault()
        {
            return new ModalResultsTable();
        }

        public override Type DataType => typeof(HasResults);

        /// <summary>
        /// With testOnly set, returns true as soon as one mode shape exists and adds no rows.
        /// Otherwise returns true only if at least one mode row was written.
        /// </summary>
        protected override bool GenerateTable(IVATextReport report, bool testOnly)
        {
            var rowCreated = false;
            var structTotals = new Dictionary<string, double[]>();

            // The cast to ModeShapeResultCase relies on the Where filter passing only ModeShape
            // cases.
            foreach (ModeShapeResultCase rc in report.ResultCases.Where(rc => rc.ResultCaseType == ResultCaseType.ModeShape))
            {
                if (testOnly) return true;

                var row =  AddRow(null);
                var col = 0;

                // The label joins the parent's name and the mode, so mode 2 of a parent named
                // "Bldg" reads "Bldg Mode 2".
                row.AddCell(col++, rc.Parent.Name + " Mode " + rc.Mode, "");
                row.AddCell(col++, Unit.show(ETUnit.UNITLESS_UNIT, rc.Frequency, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.NO_UNIT), "");
                row.AddCell(col++, Unit.show(ETUnit.UNITLESS_UNIT, rc.Period, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.NO_UNIT), "");
                 
                row.AddCell(col++, rc.ParticipationFactor(Cartesian.X), "");
                row.AddCell(col++, rc.ParticipationFactor(Cartesian.Y), "");
                row.AddCell(col++, rc.ParticipationFactor(Cartesian.Z), "");
                row.AddCell(col++, rc.ModalMass(Cartesian.X), "");
                row.AddCell(col++, rc.ModalMass(Cartesian.Y), "");
                row.AddCell(col++, rc.ModalMass(Cartesian.Z), "");

                // Totals are keyed by parent name, so parents that share a name are summed into
                // one totals row.
                if (!structTotals.Keys.Contains(rc.Parent.Name))
                {
                    // Slots 0–2 hold X/Y/Z participation and slots 3–5 hold X/Y/Z modal mass,
                    // matching the last six columns.
                    structTotals.Add(rc.Parent.Name, new double[6]);
                }
                // Example: two modes of one structure with X participation 0.6 and 0.3 leave slot
                // 0 at 0.9.
                structTotals[rc.Parent.Name][0] += rc.ParticipationFactor(Cartesian.X);
                structTotals[rc.Parent.Name][1] += rc.ParticipationFactor(Cartesian.Y);
                structTotals[rc.Parent.Name][2] += rc.ParticipationFactor(Cartesian.Z);
                structTotals[rc.Parent.Name][3] += rc.ModalMass(Cartesian.X);
                structTotals[rc.Parent.Name][4] += rc.ModalMass(Cartesian.Y);
                structTotals[rc.Parent.Name][5] += rc.ModalMass(Cartesian.Z);
                rowCreated = true;
            }

            // Totals rows are added only after all mode rows, so they follow the modes in the
            // table.
            foreach (var s in structTotals.Keys)
            {
                var row = AddRow(null);
                var col = 0;

                row.AddCell(col++, s + " Totals", "");
                // Frequency and period have no total, so those two cells stay blank to keep the
                // six sums under their own columns.
                row.AddCell(col++, "", "");
                row.AddCell(col++, "", "");
                for (var i = 0; i < 6; i++) row.AddCell(col++, structTotals[s][i], "");
            }

            return rowCreated;

        }

        /// <summary>
        /// The table is offered whenever the load manager has any service cases.
        /// </summary>
        public override bool IsAvailableForProject( IReadOnlyVAProject project)
        {
            if (project.LoadManager.ServiceCases.Any())
            {
                return true;

            }

            return false;
        }
    }
}
