/*
 * Defines three design-group report tables that share one pattern. The constructor adds columns
 * and resets defaults, and GenerateTable fills rows and returns whether the table has content. The
 * column-line flexure table assembles a FlexureByRegion input from named column-line boxes, the
 * design plate checks, the result case names and the one-layer setting, then writes one row per
 * generated result. The settings table lays out the concrete criteria report two subcategories per
 * row. The summary table writes a single text cell that compares the worst unities against the
 * preferred success limit. When testOnly is true, each table reports availability without adding
 * rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXRARIX.ConcreteBending.Data.Design;
using IXRARIX.ConcreteBending.Data.Design.Plates;
using IXRARIX.ConcreteBending.Data.Results;
using IXRARIX.ConcreteBending.Data.Structure;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Report;
using Units = IXRARIX.Core.Units;

namespace IXRARIX.ConcreteBending.Data.Reporting.DesignTables
{
  internal class ColumnLineFlexureDesignTable : BaseReportTable
  {
    public const string TitleString = "Flexure Design: by Column Line";

    public ColumnLineFlexureDesignTable() : base("Flexure Design: by Column Line", TableGroup.Design, false)
    {
      AddTableColumn("Boundary", true, false);
      AddTableColumn("Result Case", true, false);
      AddTableColumn("Location", true, false);
      AddTableColumn("Mu", Units.ETUnit.LINEAR_MOMENT_UNIT, true, false);
      AddTableColumn("ϕ", Units.ETUnit.UNITLESS_UNIT, false, false);
      AddTableColumn("d", Units.ETUnit.LENGTH_SMALL_UNIT, true, false);
      AddTableColumn("As Flexure", Units.ETUnit.AREA_SMALL_UNIT, false, false);
      AddTableColumn("As Min", Units.ETUnit.AREA_SMALL_UNIT, false, false);
      AddTableColumn("As Reqd", Units.ETUnit.AREA_SMALL_UNIT, true, true);
      AddTableColumn("As Provd", Units.ETUnit.AREA_SMALL_UNIT, false, false);
      AddTableColumn("Unity Check", Units.ETUnit.UNITLESS_UNIT, true, false);
      AddTableColumn("Reinforcement", true, false);
      ResetTableDefaults();
      // The filter starts from the unity default and turns off ShowAllExtremes. A builder is used
      // because the filter is immutable and is replaced through ToImmutable.
      var filterBuilder = ExtremeFilter.UnityDefault.ToBuilder();
      filterBuilder.ShowAllExtremes = false;
      ExtremeFilter = filterBuilder.ToImmutable();
    }

    public override string Description
    {
      get { return "Displays controlling slab flexure results for each column line region."; }
    }

    public override ReportTable CloneDefault()
    {
      return new ColumnLineFlexureDesignTable();
    }

    public override Type DataType
    {
      get { return typeof(DesignPlate); }
    }

    protected override bool GenerateTable(IProgramTextReport report, bool testOnly)
    {
      // Headers are updated before the reinforcement check, so they reflect the current project
      // width even when the table returns false.
      ModifyHeaders(report);

      // The table is not produced when the slab reinforcement of the non-hole areas varies.
      if (ReinforcementVaries(report.Project))
        return false;

      var input = Input(report);
      // In test mode no rows are added, but HasData still decides the result, so availability can
      // be probed without side effects.
      if (!testOnly)
      {
        var tableRows = FlexureByRegion.GenerateRows(input);
        foreach (var row in tableRows)
          AddRow(row, report);
      }
      return FlexureByRegion.HasData(input);
    }

    public override bool IsAvailableForProject(IReadOnlyProject project)
    {
      return project.Design.DesignPlates.Any() && !ReinforcementVaries(project);
    }

    public override bool IsAvailableDesignTable(DesignViewResult designType, ReinforcingPatternBoundary pattern)
    {
      // The table is offered only for column-line reinforcing patterns, and only with the
      // SentInput or SteelSuggested design views.
      return pattern == ReinforcingPatternBoundary.ByColumnLines && (designType == DesignViewResult.SentInput ||
        designType == DesignViewResult.SteelSuggested);
    }

    private void ModifyHeaders(IProgramTextReport report)
    {
      var projWidthText = report.ProjectWidthText();
      // The four area headers get the project width text appended. AddRow converts the matching
      // values with PerProjectWidth, so headers and cells use the same basis.
      ModifyTableColumnHeader("As Flexure", "As Flexure/" + projWidthText);
      ModifyTableColumnHeader("As Min", "As Min/" + projWidthText);
      ModifyTableColumnHeader("As Reqd", "As Reqd/" + projWidthText);
      ModifyTableColumnHeader("As Provd", "As Provd/" + projWidthText);
    }

    private void AddRow(FlexureByRegion.Row row, IProgramTextReport report)
    {
      var tableRow = AddRow(report.Project.ColumnLines);
      // Cells are placed by a running index. Their order must match the twelve columns added in
      // the constructor, or values land under the wrong headers.
      var column = 0;
      tableRow.AddCell(column++, row.Region, "");
      tableRow.AddCell(column++, row.Check.Combination);
      tableRow.AddCell(column++, row.Location, "");
      tableRow.AddCell(column++, row.Check.Mu);
      tableRow.AddCell(column++, row.Check.Phi);
      tableRow.AddCell(column++, row.Check.d);
      tableRow.AddCell(column++, report.PerProjectWidth(row.Check.AsFlexRequired));
      tableRow.AddCell(column++, report.PerProjectWidth(row.Check.AsMinRequired));
      tableRow.AddCell(column++, report.PerProjectWidth(row.Check.AsRequired));
      tableRow.AddCell(column++, report.PerProjectWidth(row.Check.AsProvided));
      tableRow.AddCell(column++, row.Check.Unity);
      tableRow.AddCell(column++, row.Info.RebarDisplay, "");
    }

    private static FlexureByRegion.Input Input(IProgramTextReport report)
    {
      // Boxes without a boundary are dropped before Select numbers them. For boxes A, null and C,
      // the indexes become 0 for A and 1 for C.
      return new FlexureByRegion.Input(
        report.Project.ColumnLines.NamedBoxes().Where(boundary => boundary.Item2 != null)
          .Select((box, i) => new FlexureByRegion.NamedBoundary(box.Item1, box.Item2, i)),
        from p in report.Project.Design.DesignPlates select p.Check,
        from rc in report.ResultCases select rc.FullName,
        report.Project.UseOneLayer);
    }

    private static IEnumerable<Area> Areas(IReadOnlyProject project)
    {
      // Holes are excluded, so their reinforcement does not count toward the variation check.
      return project.Areas.Where(area => !area.IsHole);
    }

    private static bool ReinforcementVaries(IReadOnlyProject project)
    {
      return Areas(project).Select(a => a.SlabReinforcement).Varies();
    }
  }

  internal class DesignSettingsTable : BaseReportTable
  {
    public const string TitleString = "Design Settings";

    public DesignSettingsTable() : base("Design Settings", TableGroup.Design, false)
    {
      ShowColumnHeaders = false;
      SortOrder = ColumnSortOrder.Ascending;
      AddTableColumn("Parameters", true, false);
      AddTableColumn("Parameters1", true, false);
      ResetTableDefaults();
    }

    public override string Description
    {
      get { return "Displays a list of information used for design."; }
    }

    public override ReportTable CloneDefault()
    {
      return new DesignSettingsTable();
    }

    public override Type DataType
    {
      get { return typeof(ResultCase); }
    }

    public override bool IsAvailableForProject(IReadOnlyProject project)
    {
      return true;
    }

    public override bool IsAvailableDesignTable(DesignViewResult designType, ReinforcingPatternBoundary pattern)
    {
      return false;
    }

    protected override bool GenerateTable(IProgramTextReport report, bool testOnly)
    {
      // Test mode returns true without reading any criteria, so this table always reports content.
      if (testOnly)
        return true;

      var inputs =
        report.Project.Criteria.ConcreteCriteria.Report(
          report.Project.Model.Concrete);

      var row = AddRow(null);
      // icy counts the cells in the current row. A new row starts once two cells are filled, so
      // five subcategories give rows of 2, 2 and 1 cells.
      var icy = 0;
      foreach (var item in inputs.SubCategories)
      {
        if (icy > 1)
        {
          row = AddRow(null);
          icy = 0;
        }

        var t = new List<string>();
        t.Add(item.Heading);
        foreach (var sub in item.Results)
          t.Add(sub.Name == "f'c"
            ? ("   Material: " + report.Project.Model.Concrete.ShortName)
            : ("   " + sub.Name.Trim() + ": " + sub.Value));
        
        var s = string.Join(Environment.NewLine, t);
        row.AddCell(icy++, s);
      }

      // The last row is padded with blank cells up to two columns. With no subcategories at all,
      // the single row gets two blank cells.
      for (int column = icy; column < 2; column++)
        row.AddCell(column, "   ");
      return true;
    }
  }

  internal class DesignSummaryTable : BaseReportTable
  {
    public const string TitleString = "Design Summary";

    public DesignSummaryTable() : base("Design Summary", TableGroup.Design, false)
    {
      AddTableColumn(TitleString, true, false);
      ResetTableDefaults();
      ShowColumnHeaders = false;
    }

    public override string Description
    {
      get { return "Displays a summary of the design model elements in the project."; }
    }

    public override ReportTable CloneDefault()
    {
      return new DesignSummaryTable();
    }

    public override Type DataType
    {
      get { return typeof(ResultCase); }
    }

    protected override bool GenerateTable(IProgramTextReport report, bool testOnly)
    {
      // The method returns false only when there is no project. Otherwise it returns true, in test
      // mode before any row is added.
      var args = false;

      if (report.Project != null)
      {
        var project = report.Project;

        if (testOnly)
          return true;

        var row = AddRow(null);
        var icx = 0;
        var summaryText = "";
        var unityLimit = IXRARIX.Design.Members.DesignParameters.GetPreferedSuccessLimit();

        if (project.Design.DesignPunchingGroups.Any())
        {
          // The Any guard comes first because Max throws on an empty sequence.
          double punchingDemand =
            project.Design.DesignPunchingGroups.Max(dp => dp.Check.WorstCaseUnity);

          // The check is reported OK when demand is at or below the limit. For example, a limit of
          // 1.0 and a demand of 0.97 give "Yes" with the unity shown to two decimals.
          summaryText += "     Punching OK? " + (punchingDemand <= unityLimit ? "Yes" : "No") + "  (unity = " +
                 Units.Unit.show(Units.ETUnit.UNITLESS_UNIT, punchingDemand, Units.ETUnitFormat.FIXED_UNIT, 2) + ")\n";
        }

        if (project.Design.DesignPlates.Any())
        {
          // Flexure and shear are checked with Any before SelectMany and Max. Plates may exist
          // with no checks of that kind, in which case a "No ... checks" line is written instead.
          if (project.Design.DesignPlates.Any(dp => dp.Check.FlexureChecks.Any()))
          {
            var flexDemand = project.Design.DesignPlates.SelectMany(dp => dp.Check.FlexureChecks).Max(fc => fc.Unity);
            summaryText += "     Slab Flexure OK? " + (flexDemand <= unityLimit ? "Yes" : "No") + "  (unity = " +
                   Units.Unit.show(Units.ETUnit.UNITLESS_UNIT, flexDemand, Units.ETUnitFormat.FIXED_UNIT, 2) + ")\n";
          }
          else
            summaryText += "     No slab flexure checks\n";
          if (project.Design.DesignPlates.Any(dp => dp.Check.ShearChecks.Any()))
          {
            var shearDemand = project.Design.DesignPlates.SelectMany(dp => dp.Check.ShearChecks).Max(fc => fc.Unity);
            summaryText += "     Slab Shear OK? " + (shearDemand <= unityLimit ? "Yes" : "No") + "  (unity = " +
                   Units.Unit.show(Units.ETUnit.UNITLESS_UNIT, shearDemand, Units.ETUnitFormat.FIXED_UNIT, 2) + ")\n";
          }
          else
            summaryText += "     No slab shear checks\n";
        }

        if (project.Design.HaveMemberChecks)
        {
          // Beam design shows no unity value. Members whose Check is null are skipped, so they
          // never make the answer "No".
          summaryText += "     Beam Design OK? " +
                 (project.Design.DesignMembers.Any(m => m.Check != null && m.Check.WorstUnity > unityLimit)
                    ? "No"
                    : "Yes") + "\n";
        }

        // The whole summary, one line per check, goes into the single column of one row.
        row.AddCell(icx++, summaryText);
        args = true;
      }
      return args;
    }

    public override bool IsAvailableForProject(IReadOnlyProject project)
    {
      // Availability depends only on whether the project has plate checks. Punching or beam
      // results alone do not make this table available.
      return project.Design.HavePlateChecks;
    }
  }
}
