/*
 * Produces a results report table with one row per point support result per result case: vertical
 * force, two moments, and the DZ, RX and RY displacements. GenerateTable walks the report's result
 * cases and keeps each result whose support name matches a point support selected in the report;
 * GenerateRow then writes the cells in the constructor's column order. In test-only mode it
 * returns true at the first match without adding rows.
 */
using IXRARIX.ConcreteBending.Data.Results;
using IXRARIX.ConcreteBending.Data.Structure;
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Units;
using IXRARIX.Data;
using IXRARIX.Data.Report;
using System.Linq;

namespace IXRARIX.ConcreteBending.Data.Reporting.ResultTables
{
  class PointSupportResultTable : BaseReportTable
  {
    /// <summary>
    /// String title used for convenience.
    /// </summary>
    public const string TitleString = "Point Support Results";

    /// <summary>
    /// Constructor for <see cref="PointSupportResultTable"/>.
    /// </summary>
    public PointSupportResultTable() : base("Point Support Results", TableGroup.Results, true)
    {
      AddTableColumn("Point Support", true, false);
      AddTableColumn("Result Case", true, false);
      AddTableColumn("Force Z", ETUnit.FORCE_UNIT, true, true);
      AddTableColumn("Moment X", ETUnit.MOMENT_UNIT, true, true);
      AddTableColumn("Moment Y", ETUnit.MOMENT_UNIT, true, true);
      AddTableColumn("DZ", ETUnit.LENGTH_SMALL_UNIT, false, true);
      AddTableColumn("RX", ETUnit.ANGLE_UNIT, false, true);
      AddTableColumn("RY", ETUnit.ANGLE_UNIT, false, true);
      ResetTableDefaults();
    }

    public override string Description => "Displays one row per point support per result case.";

    /// <inheritdoc />
    public override bool IsAvailableForProject(IReadOnlyProject project) => project.Results.Any(rc => rc.PointSupportResults.Any());

    public override ReportTable CloneDefault() => new PointSupportResultTable();

    public override System.Type DataType => typeof(PointSupportResult);

    protected override bool GenerateTable(IProgramTextReport report, bool testOnly)
    {
      var hasData = false;
      var ps = report.PointSupports;
      foreach (var rc in report.ResultCases)
      {
        //We now enumerate the results within the result case analysis to get all results that are in that result case.
        foreach (var result in rc.PointSupportResults)
        {
          // Matching is by name, with a linear scan of the selected supports; results whose name
          // matches none of them are skipped.
          var p = ps.Where(x => x.Name == result.PointSupportName).FirstOrDefault();
          if (p != null)
          {
            if (testOnly)
              return true;
            
            GenerateRow(rc.FullName, result, p);
            hasData = true;
          }
        }
      }
      return hasData;
    }
    private void GenerateRow(string rcName, PointSupportResult result, PointSupport p)
    {
      // The row is linked to the result's model object, while the label cell uses the result's
      // support name.
      var row = AddRow(result.ModelObject);
      int i = 0;
      row.AddCell(i++, result.PointSupportName, "");
      row.AddCell(i++, rcName, "");
      row.AddCell(i++, result.ForceZ, "");
      row.AddCell(i++, result.MomentX, "");
      row.AddCell(i++, result.MomentY, "");

      // The three displacement cells read the result by global degree of freedom, in the same DZ,
      // RX, RY order as the last three columns.
      row.AddCell(i++, result.Displacement(GlobalDOF.DZ), "");
      row.AddCell(i++, result.Displacement(GlobalDOF.RX), "");
      row.AddCell(i++, result.Displacement(GlobalDOF.RY), "");
    }
  }
}
