/*
 * Reports taper settings, with one row for each member whose IsTapered is true. Untapered members
 * are skipped both by IsAvailableForProject and by the filter in GenerateTable, so the two agree
 * on when the table has content. Each row holds the taper type and section name, then the depth
 * and offset values from the member's TaperData. It ends with strong and weak inertias taken from
 * shapes built at the start and end offsets. The four inertia columns start hidden.
 */
using System.Linq;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Report;
using IXRARIX.VisualAnalysis.Data.Structure;

namespace IXRARIX.VisualAnalysis.Data.Reporting
{
    // Displays info about a member's taper settings, if a member is tapered.
    class MemberTaperTable : VAReportTable
    {
        public MemberTaperTable()
            : base("Member Taper Settings", TableGroup.Model, onlyShowWhenThereIsData: true)
        {
            AddTableColumn("Name", ensurePresence: true);
            AddTableColumn("Taper Type", ensurePresence: true);
            AddTableColumn("Shape", ensurePresence: true);
            AddTableColumn("Starting Depth", ETUnit.LENGTH_SMALL_UNIT);
            AddTableColumn("Taper Depth", ETUnit.LENGTH_SMALL_UNIT);
            AddTableColumn("Start Offset", ETUnit.LENGTH_LARGE_UNIT);
            AddTableColumn("End Offset", ETUnit.LENGTH_LARGE_UNIT);
            AddTableColumn("Start Strong Inertia", ETUnit.INERTIA_UNIT, exposeByDefault: false);
            AddTableColumn("End Strong Inertia", ETUnit.INERTIA_UNIT, exposeByDefault: false);
            AddTableColumn("Start Weak Inertia", ETUnit.INERTIA_UNIT, exposeByDefault: false);
            AddTableColumn("End Weak Inertia", ETUnit.INERTIA_UNIT, exposeByDefault: false);
            ResetTableDefaults();
        }

        public override string Description => "Displays one row per tapered member element with taper information."; // summary that describes the report's usage/purpose

        public override ReportTable CloneDefault()
        {
            return new MemberTaperTable(); // return a newly-created object
        }

        public override System.Type DataType
        {
            get { return typeof(Member); } // return the data type of the items displayed in this table
        }

        public override bool IsAvailableForProject(IReadOnlyVAProject project)
        {
            return project.Model.Members.Any(m => m.IsTapered);
        }

        protected override bool GenerateTable(IVATextReport report, bool testOnly) // add required data to the table
        {
            bool tableHasData = false;
            // The Where filter limits rows to tapered members, so TaperData is read only for
            // members flagged as tapered. With none, the loop is empty and false is returned.
            foreach (Member m in report.Members.Where(x => x.IsTapered))
            {
                if (testOnly == true)
                    return true;

                var row = AddRow(m);
                int col = 0;
                row.AddCell(col++, m.Name);
                row.AddCell(col++, m.TaperData.DepthTaper.GetNiceName());
                row.AddCell(col++, m.Section.SectionName);
                row.AddCell(col++, m.TaperData.StartingDepth);
                row.AddCell(col++, m.TaperData.TaperDepth);
                row.AddCell(col++, m.TaperData.StartLength);
                row.AddCell(col++, m.TaperData.EndLength);
                // TaperedShape is called with each offset to get the section properties at that
                // point. I1 fills the strong-inertia columns and I2 the weak ones, written in
                // start, end, start, end order to match the constructor.
                var startCapacity = m.TaperData.TaperedShape(m.TaperData.StartLength);
                var endCapacity = m.TaperData.TaperedShape(m.TaperData.EndLength);
                row.AddCell(col++, startCapacity.I1);
                row.AddCell(col++, endCapacity.I1);
                row.AddCell(col++, startCapacity.I2);
                row.AddCell(col++, endCapacity.I2);
                tableHasData = true;
            }

            return tableHasData;
        }
    }
}
