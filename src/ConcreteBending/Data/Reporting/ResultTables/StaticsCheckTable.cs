/*
 * Produces a statics check table with one row per project result case that carries a statics
 * check, comparing applied loads with support reactions for vertical force and the two moments.
 * GenerateTable writes the case name and a status text from Status, then four cells per degree of
 * freedom in dofsToCheck order. Status relies on GetMaxError, which picks the degree of freedom
 * with the largest percent error.
 */
using System;
using System.Collections.Generic;

using IXRARIX.ConcreteBending.Data.Structure;
using IXRARIX.Data.Report;
using IXRARIX.Core.Units;
using IXRARIX.FEA.Results;
using IXRARIX.Core.Engineering;

namespace IXRARIX.ConcreteBending.Data.Reporting.ResultTables
{
  public class StaticsCheckTable : BaseReportTable
  {
    public const string TitleString = "Statics Check Information";

    public StaticsCheckTable() : base("Statics Check Information", TableGroup.Results, false)
    {
      AddTableColumn("Result Case Name", true, false);
      AddTableColumn("Status", true, false);
      AddTableColumn("Applied FZ", ETUnit.FORCE_UNIT, true, false);
      AddTableColumn("Reaction FZ", ETUnit.FORCE_UNIT, true, false);
      AddTableColumn("Balance FZ", ETUnit.FORCE_UNIT, false, false);
      AddTableColumn("%Error FZ", ETUnit.UNITLESS_UNIT, true, false);
      AddTableColumn("Applied MX", ETUnit.MOMENT_UNIT, true, false);
      AddTableColumn("Reaction MX", ETUnit.MOMENT_UNIT, true, false);
      AddTableColumn("Balance MX", ETUnit.MOMENT_UNIT, true, false);
      AddTableColumn("%Error MX", ETUnit.UNITLESS_UNIT, false, false);
      AddTableColumn("Applied MY", ETUnit.MOMENT_UNIT, true, false);
      AddTableColumn("Reaction MY", ETUnit.MOMENT_UNIT, true, false);
      AddTableColumn("Balance MY", ETUnit.MOMENT_UNIT, true, false);
      AddTableColumn("%Error MY", ETUnit.UNITLESS_UNIT, false, false);

      ResetTableDefaults();
    }

    public override System.Type DataType => typeof(StaticsCheck);

    public override string Description => "Displays information about the applied forces and moments versus the support reactions.";

    public override ReportTable CloneDefault() => new StaticsCheckTable();

    public override bool IsAvailableForProject(IReadOnlyProject project) => project.Results != null;

    protected override bool GenerateTable(IProgramTextReport report, bool testOnly)
    {
      var hasData = false;
      // Unlike the other result tables, this reads every result case in the project, not only the
      // cases selected for the report.
      if (report.Project.Results != null)
      {
        foreach (var rca in report.Project.Results)
        {
          var sc = rca.StaticsCheck;
          if (sc != null)
          {
            if (testOnly)
              return true;

            var row = AddRow(null);
            int i = 0;
            row.AddCell(i++, rca.FullName, "");
            row.AddCell(i++, Status(sc), "");

            // Each pass adds applied, reaction, balance and percent error, so DZ, RX and RY fill
            // the FZ, MX and MY column groups in turn: 2 + 3 × 4 = 14 cells.
            foreach (var dof in dofsToCheck)
            {
              row.AddCell(i++, sc.Applied(dof), "");
              row.AddCell(i++, sc.Reaction(dof), "");
              row.AddCell(i++, sc.Balance(dof), "");
              row.AddCell(i++, sc.PercentError(dof), "");
            }
            hasData = true;
          }
        }
      }
      return hasData;
    }

    /// <summary>
    /// This order fixes both which column groups get filled and which degree of freedom wins a tie
    /// in GetMaxError.
    /// </summary>
    static readonly IEnumerable<GlobalDOF> dofsToCheck = new List<GlobalDOF>() { GlobalDOF.DZ, GlobalDOF.RX, GlobalDOF.RY };

    public static string Status(StaticsCheck sc)
    {
      var maxDOF = GlobalDOF.DZ;
      var val = GetMaxError(sc, out maxDOF);
      // Below 5.0 the case reads OK; e.g. errors of 1.2, 6.3 and 0.4 give an error text naming 6.3
      // and RX.
      return (val < 5.0)
        ? "OK"
        : $"Error: {Unit.show(ETUnit.UNITLESS_UNIT, val)}% ({maxDOF})";
    }

    public static double GetMaxError(StaticsCheck sc, out GlobalDOF maxDOF)
    {
      double val1 = 0.0; maxDOF = GlobalDOF.DZ;
      foreach (var dof in dofsToCheck)
      {
        var val2 = sc.PercentError(dof);
        // The strict greater-than keeps the earlier degree of freedom on ties; if no error exceeds
        // 0, the method returns 0 with DZ.
        if (val2 > val1) { val1 = val2; maxDOF = dof; }
      }
      return val1;
    }
  }
}
