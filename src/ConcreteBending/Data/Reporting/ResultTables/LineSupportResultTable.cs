/*
 * Produces a results report table with one row per line support result per result case, giving
 * vertical force and moment. GenerateTable walks the report's result cases and keeps each line
 * support result whose model object's name matches a support selected in the report. In test-only
 * mode it returns true at the first match without adding rows.
 */
using IXRARIX.ConcreteBending.Data.Results;
using IXRARIX.ConcreteBending.Data.Structure;
using IXRARIX.Core.Units;
using IXRARIX.Data;
using IXRARIX.Data.Report;
using System.Linq;

namespace IXRARIX.ConcreteBending.Data.Reporting.ResultTables
{
  class LineSupportResultTable : BaseReportTable
  {
    /// <summary>
    /// String title used for convenience.
    /// </summary>
    public const string TitleString = "Line Support Results";

    /// <summary>
    /// Constructor for <see cref="LineSupportResultTable"/>.
    /// </summary>
    public LineSupportResultTable() : base("Line Support Results", TableGroup.Results, true)
    {
      AddTableColumn("Support", true, false);
      AddTableColumn("Result Case", true, false);
      AddTableColumn("Force Z", ETUnit.FORCE_UNIT, true, true);
      AddTableColumn("Moment", ETUnit.MOMENT_UNIT, true, true);
      ResetTableDefaults();
    }

    public override string Description => "Displays one row per line support per result case.";

    /// <inheritdoc />
    public override bool IsAvailableForProject(IReadOnlyProject project) => project.Results.Any(rc => rc.LineSupportResults.Any());

    public override ReportTable CloneDefault() => new LineSupportResultTable();

    public override System.Type DataType => typeof(LineSupportResult);

    protected override bool GenerateTable(IProgramTextReport report, bool testOnly)
    {
      var hasData = false;
      var ss = report.LineSupports;
      foreach (var rc in report.ResultCases)
      {
        foreach (var result in rc.LineSupportResults)
        {
          // Matching is by name, not object identity, with a linear scan of the selected supports
          // for each result; if several supports share the name, only the existence of one
          // matters.
          var s = ss.Where(x => x.Name == result.ModelObject.Name).FirstOrDefault();
          if (s != null)
          {
            if (testOnly)
              return true;

            GenerateRow(rc.FullName, result);
            hasData = true;
          }
        }
      }
      return hasData;
    }

    private void GenerateRow(string rcName, LineSupportResult result)
    {
      var row = AddRow(result.ModelObject);
      // Cells are added by a running index, so their order must match the column order set up in
      // the constructor.
      int i = 0;
      row.AddCell(i++, result.ModelObject.Name, "");
      row.AddCell(i++, rcName, "");
      row.AddCell(i++, result.ForceZ, "");
      row.AddCell(i++, result.Moment, "");
    }
  }
}
