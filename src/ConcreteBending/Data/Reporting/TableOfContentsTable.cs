/*
 * Builds a one-column table, without headers, that lists the titles of the other tables included
 * in the report, each on its own indented line. The whole list goes into a single cell of a single
 * row, and reads "None" when no other table is included.
 */
namespace IXRARIX.ConcreteBending.Data.Reporting
{
  using IXRARIX.Data.Report;
  using System;
  using System.Text;
  using System.Windows.Controls;
  using System.Windows;
  using Core.Utility;
  using Data.Structure;
  using Data.Results;
  
  public class TableOfContentsTable : BaseReportTable
  {
    public TableOfContentsTable() : base("Table of Contents", TableGroup.Project, false)
    {
      AddTableColumn("Table of Contents", true, false);

      ResetTableDefaults();
      ShowColumnHeaders = false;
    }

    public override string Description => "Provides a list of the tables currently in the report."; 

    public override ReportTable CloneDefault()
    {
      return new TableOfContentsTable();
    }

    public override Type DataType => typeof(string);
    
    protected override bool GenerateTable(IProgramTextReport report, bool testOnly)
    {
      // A test run adds no rows and reports success whatever the report holds.
      if (testOnly)
        return true;

      StringBuilder sb = new StringBuilder();

      foreach(IReportTable table in report.IncludedTables)
      {
        // A reference check skips only this instance. For example, tables "Beams", this one and
        // "Loads" give two lines, each led by five spaces.
        if (table != this)
          sb.AppendLine("     " + table.Title);
      }

      if (sb.Length == 0)
        sb.AppendLine("     None");

      AddRow().AddCell(0, sb.ToString());

      return true;
    }

    public override bool IsAvailableForProject(IReadOnlyProject project)
    {
      return true;
    }
  }
}
