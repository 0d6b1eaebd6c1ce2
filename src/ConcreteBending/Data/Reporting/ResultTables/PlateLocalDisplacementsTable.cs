/*
 * Produces a results report table with one row per plate per result case, giving the least and
 * greatest local Z displacement over the plate. GenerateTable filters each case's plate results to
 * the report's plates, reduces the LocalZ displacement to a range with GetRange and passes that
 * range to GenerateRows. In test-only mode it returns true at the first match without adding rows.
 */
using IXRARIX.ConcreteBending.Data.Results;
using IXRARIX.ConcreteBending.Data.Structure;
using IXRARIX.Core.Engineering.Results;
using IXRARIX.Core.Units;
using IXRARIX.Data;
using IXRARIX.Data.Report;
using System.Linq;

namespace IXRARIX.ConcreteBending.Data.Reporting.ResultTables
{
  class PlateLocalDisplacementsTable : BaseReportTable
  {
    /// <summary>
    /// String title used for convenience.
    /// </summary>
    public const string TitleString = "Plate Displacements";

    /// <summary>
    /// Constructor for <see cref="PlateLocalDisplacementsTable"/>.
    /// </summary>
    public PlateLocalDisplacementsTable() : base("Plate Displacements", TableGroup.Results, true)
    {
      AddTableColumn("Plate", true, false);
      AddTableColumn("Result Case", true, false);
      AddTableColumn("dz Min", ETUnit.LENGTH_SMALL_UNIT, true, true);
      AddTableColumn("dz Max", ETUnit.LENGTH_SMALL_UNIT, true, true);
      ResetTableDefaults();
    }

    /// <inheritdoc />
    public override System.Type DataType => typeof(PlateResult);

    /// <inheritdoc />
    public override string Description => "Displays one row per plate, per result case showing the min and max local plate dz displacement.";

    public override ReportTable CloneDefault() => new PlateLocalDisplacementsTable();

    public override bool IsAvailableForProject(IReadOnlyProject project) => project.Results.Any(rc => rc.PlateResults.Any());


    protected override bool GenerateTable(IProgramTextReport report, bool testOnly)
    {
      var hasData = false;
      var plates = report.Plates;
      // The loop variable here is a result case, and its FullName labels the row.
      foreach (var result in report.ResultCases)
      {
        foreach (var plateResult in result.PlateResults)
        {
          if (plates.Contains(plateResult.ModelObject))
          {
            if (testOnly)
              return true;

            hasData = true;
            // Only the range is passed on, so the row holds the extremes but not where on the
            // plate they occur.
            GenerateRows(plateResult.ModelObject, result.FullName, plateResult.GetRange(PlateDisplacement.LocalZ));
          }
        }
      }
      return hasData;
    }

    private void GenerateRows(Plate plate, string rcname, ResultRange range)
    {
      // Despite the method's name, each call writes exactly one row.
      var row = AddRow(plate);
      int i = 0;
      row.AddCell(i++, plate.Name, "");
      row.AddCell(i++, rcname, "");
      row.AddCell(i++, range.Min, "");
      row.AddCell(i++, range.Max, "");
    }
  }
}
