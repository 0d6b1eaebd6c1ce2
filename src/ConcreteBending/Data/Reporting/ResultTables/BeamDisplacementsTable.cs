/*
 * Produces a results report table with several rows per beam per result case, each row giving a
 * displacement at one evenly spaced point along the member. GenerateTable walks the report's
 * result cases and their member results, keeps only results whose object is among the report's
 * beams, and calls GenerateRow once per sampling point. In test-only mode it returns true at the
 * first row it would write and adds nothing, so the same pass answers whether the table has
 * content.
 */
using System;
using IXRARIX.ConcreteBending.Data.Results;

using IXRARIX.Data.Report;
using IXRARIX.Core.Units;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Engineering.Results;
using System.Linq;

namespace IXRARIX.ConcreteBending.Data.Reporting.ResultTables
{
  class BeamDisplacementsTable : BaseReportTable
  {
    /// <summary>
    /// String title used for convenience.
    /// </summary>
    public const string TitleString = "Beam Displacements";

    /// <summary>
    /// Constructor for <see cref="BeamDisplacementsTable"/>.
    /// </summary>
    public BeamDisplacementsTable() : base("Beam Displacements", TableGroup.Results, true)
    {
      AddTableColumn("Beam", true, false);
      AddTableColumn("Result Case", true, false);
      AddTableColumn("Offset", ETUnit.LENGTH_LARGE_UNIT, true, false);
      AddTableColumn("Displacement", ETUnit.LENGTH_SMALL_UNIT, true, true);
      ResetTableDefaults();
    }

    /// <inheritdoc />
    public override string Description => "Displays many rows per beam (at offsets along length), per result case with member local displacements.";

    public override ReportTable CloneDefault() => new BeamDisplacementsTable();

    /// <inheritdoc />
    public override Type DataType => typeof(MemberResult);

    /// <inheritdoc />
    public override bool UsesMemberResultLocations => true;

    public override bool IsAvailableForProject(IReadOnlyProject project) => project.Results.Any(rc => rc.MemberResults.Any());

    protected override bool GenerateTable(IProgramTextReport report, bool testOnly)
    {
      bool hasData = false;
      foreach (var rc in report.ResultCases)
      {
        foreach (var result in rc.MemberResults)
        {
          // Member results for objects outside the report's beam selection are skipped and produce
          // no row.
          if (report.Beams.Contains(result.DataObject))
          {
            for (int i = 0; i < MemberResultLocations; i++)
            {
              // The check sits inside the innermost loop, so a probe returns true only when at
              // least one row would really be written.
              if (testOnly)
                return true;

              // The ratio i/(n-1) runs from 0 to 1 inclusive; with 5 locations it gives 0, 0.25,
              // 0.5, 0.75 and 1.
              GenerateRow(rc.FullName, result, (double)i / (MemberResultLocations - 1));
              hasData = true;
            }
          }
        }
      }
      return hasData;
    }

    private void GenerateRow(string rcName, MemberResult result, double ratio)
    {
      var row = AddRow(result.ModelObject);
      int i = 0;
      row.AddCell(i++, result.MemberName, "");
      row.AddCell(i++, rcName, "");
      // The offset is the ratio scaled by the member length, e.g. ratio 0.25 on an 8 m beam gives
      // 2 m.
      row.AddCell(i++, ratio * result.ModelObject.Length, "");
      row.AddCell(i++, result.ValueAtRatio(MemberDisplacement.GlobalDZ, ratio), "");
    }
  }
}
