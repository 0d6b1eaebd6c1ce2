/*
 * Produces a results report table of plate forces: for each plate in the report and each result
 * case, one row per result location the plate reports, with moments MX, MY and MXY and shears VX
 * and VY. GenerateTable filters each case's plate results to the report's plates and hands the
 * plate, the case name and the result to GenerateRows. In test-only mode it returns true at the
 * first matching plate without adding rows.
 */
using System;
using System.Linq;
using IXRARIX.ConcreteBending.Data.Results;
using IXRARIX.ConcreteBending.Data.Structure;

using IXRARIX.Data.Report;
using IXRARIX.Core.Units;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Engineering.Results;
using IXRARIX.Core.Engineering.Plate;

namespace IXRARIX.ConcreteBending.Data.Reporting.ResultTables
{
  class PlateGlobalForcesTable : BaseReportTable
  {
    /// <summary>
    /// String title used for convenience.
    /// </summary>
    public const string TitleString = "Plate Forces";

    /// <summary>
    /// Constructor for <see cref="PlateGlobalForcesTable"/>.
    /// </summary>
    public PlateGlobalForcesTable() : base("Plate Forces", TableGroup.Results, true)
    {
      AddTableColumn("Plate", true, false);
      AddTableColumn("Result Case", true, false);
      AddTableColumn("Location", true, false);
      AddTableColumn("MX", ETUnit.LINEAR_MOMENT_UNIT, true, true);
      AddTableColumn("MY", ETUnit.LINEAR_MOMENT_UNIT, true, true);
      AddTableColumn("MXY", ETUnit.LINEAR_MOMENT_UNIT, false, true);
      AddTableColumn("VX", ETUnit.LINEAR_FORCE_UNIT, true, true);
      AddTableColumn("VY", ETUnit.LINEAR_FORCE_UNIT, true, true);
      ResetTableDefaults();
    }

    /// <inheritdoc />
    public override string Description => "Displays multiple rows per plate per result case showing the global forces at plate corners and centroid.";

    public override ReportTable CloneDefault() => new PlateGlobalForcesTable();

    /// <inheritdoc />
    public override Type DataType => typeof(PlateResult);

    public override bool IsAvailableForProject(IReadOnlyProject project) => project.Results.Any(rc => rc.PlateResults.Any());

    protected override bool GenerateTable(IProgramTextReport report, bool testOnly)
    {
      var hasData = false;
      var plates = report.Plates;
      foreach (var rc in report.ResultCases)
      {
        foreach (var result in rc.PlateResults)
        {
          if (plates.Contains(result.ModelObject))
          {
            if (testOnly)
              return true;

            // The flag is set before any rows are built, so it stays true even if a plate yields
            // no result locations.
            hasData = true;
            GenerateRows(result.ModelObject, rc.FullName, result);
          }
        }
      }
      return hasData;
    }

    private void GenerateRows(Plate plate, string rcname, PlateResult result)
    {
      // One row per corner and one for the centroid. The location cell prints the corner's node or
      // the centroid point.
      foreach (var location in plate.ResultLocations())
      {
        // Every row is linked to the same plate object, so a plate contributes as many rows as it
        // has result locations.
        var row = AddRow(plate);
        int i = 0;
        row.AddCell(i++, plate.Name, "");
        row.AddCell(i++, (rcname), "");
        row.AddCell(i++, ((location == PlanarLocation.Centroid) ? plate.Centroid : plate.ReferencedNode(location.NodeIndex())).Print(), "");
        // The result is indexed first by location, then by force component, so each row reads its
        // five values at that one location; the cell order must match the constructor's columns.
        row.AddCell(i++, result[location][PlateGlobalForce.MomentX], "");
        row.AddCell(i++, result[location][PlateGlobalForce.MomentY], "");
        row.AddCell(i++, result[location][PlateGlobalForce.MomentXY], "");
        row.AddCell(i++, result[location][PlateGlobalForce.ShearX], "");
        row.AddCell(i++, result[location][PlateGlobalForce.ShearY], "");
      }
    }
  }
}
