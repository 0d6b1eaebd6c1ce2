/*
 * Builds the full system report for a project: the three summary tables come first, then an
 * optional project plot, then the tables of each requested group in a fixed order of project,
 * model, loads, results and design, whatever order the groups arrive in. Candidate tables come
 * from the shared table factory and are filtered by group, by the allowed type list and by each
 * table's own availability check. The images dictionary, keyed by table type, supplies both the
 * project plot and the graphics placed after design tables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Imaging;
using IXRARIX.ConcreteBending.Data.Reporting.DesignTables;
using IXRARIX.ConcreteBending.Data.Reporting.LoadTables;
using IXRARIX.ConcreteBending.Data.Reporting.ModelTables;
using IXRARIX.ConcreteBending.Data.Reporting.ResultTables;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Report;

namespace IXRARIX.ConcreteBending.Data.Reporting.ProjectTables
{
    public class FullReport : TextReport
    {
        /// <summary>
        /// Only table types in this list can enter the report, even when the factory offers more
        /// for a group. The summary and design settings tables are added on their own, so they are
        /// left out here.
        /// </summary>
        private static readonly Type[] mTables = ReportTypeDefinitions.TableTypes
			.Except(new[] { typeof(TableOfContentsTable), typeof(ClipboardGraphics), typeof(ProjectSettingsTable),
				typeof(ModelSummaryTable), typeof(DesignSummaryTable), typeof(DesignSettingsTable) }).ToArray();

        public FullReport(IReadOnlyProject project, IDictionary<Type, IEnumerable<BitmapSource>> images,
            IEnumerable<TableGroup> groups)
            : base(project, ReportStatus.SystemReport)
        {
            AddSummaryTables();
            // The plot is added only when the graphic group is requested and at least one image
            // list was supplied, and the GraphicTable key selects which list it comes from.
            if (images.Count > 0 && groups.Contains(TableGroup.Graphic))
                AddProjectImage(images);
            if (groups.Contains(TableGroup.Project))
                AddByGroup(project, t => t.Group == TableGroup.Project);
            if (groups.Contains(TableGroup.Model))
                AddByGroup(project, t => t.Group == TableGroup.Model);
            if (groups.Contains(TableGroup.Loads))
                AddByGroup(project, t => t.Group == TableGroup.Loads);
            if (groups.Contains(TableGroup.Results))
                AddByGroup(project, t => t.Group == TableGroup.Results);
            if (groups.Contains(TableGroup.Design))
                AddDesignTables(project, images);
        }

        private void AddSummaryTables()
        {
            var t1 = AddTable(new ProjectSettingsTable());
            // The three summary tables each take a third of the width and are added before any
            // group, so they open the report.
            t1.WidthType = TableWidthType.Third;
            var t2 = AddTable(new ModelSummaryTable());
            t2.WidthType = TableWidthType.Third;
            var t3 = AddTable(new DesignSummaryTable());
            t3.WidthType = TableWidthType.Third;
        }

        private void AddProjectImage(IDictionary<Type, IEnumerable<BitmapSource>> images)
        {
            var lImages = GetImages(images, typeof(GraphicTable));
            if (lImages != null)
            {
                // Only the first image in the GraphicTable list is used for the plot.
                var table = new GraphicTable("Entire Project Plot", lImages.First());
                AddTable(table);
            }
        }

        private void AddByGroup(IReadOnlyProject project, Func<IReportTable, bool> filter)
        {
            AddToReport(GetTables(project, filter));
        }

        private void AddDesignTables(IReadOnlyProject project, IDictionary<Type, IEnumerable<BitmapSource>> images)
        {
            var tables = GetTables(project, r => r.Group == TableGroup.Design);
            // A design table counts as an image table when the images dictionary has an entry for
            // its exact runtime type.
            var imageTables = tables.Where(t => images.ContainsKey(t.GetType()));
            var nonImageTables = tables.Except(imageTables);
            // The design settings table leads this batch, so it carries the page break that starts
            // the design section, and the design tables without images follow it.
            AddToReport(MoreLinq.SequenceOne(new DesignSettingsTable()).Concat(nonImageTables));
            // Image tables come last, each on its own page with its graphics after it.
            AddToReport(imageTables, images);
        }

        private void AddToReport(IEnumerable<BaseReportTable> toAdd)
        {
            var first = true;
            foreach (var t in toAdd)
            {
                // Only the first table of a batch gets a page break, so each call starts a new
                // page, and an empty sequence adds nothing.
                AddTable(t).PageBreakBefore = first;
                first = false;
            }
        }

        private void AddToReport(IEnumerable<BaseReportTable> toAdd, IDictionary<Type, IEnumerable<BitmapSource>> _images)
        {
            foreach (var t in toAdd)
            {
                // Wrapping each table in a one-item sequence makes it the first of its own batch,
                // so every image table starts a new page.
                AddToReport(MoreLinq.SequenceOne(t));
                foreach (var image in GetImages(_images, t.GetType()))
                {
                    // Each image for the table's type becomes its own graphic table, titled after
                    // the table it follows.
                    AddTable(new GraphicTable("Graphic: " + t.Title, image));
                }
            }
        }

        private static IEnumerable<BaseReportTable> GetTables(IReadOnlyProject project, Func<IReportTable, bool> filter)
        {
            // The query is lazy, so the factory is read and filtered again each time the result is
            // enumerated, as happens several times in AddDesignTables.
            var gTables = from t in TableFactory.Instance.Tables.Where(filter).OfType<BaseReportTable>()
                          where CanAddTable(project, t)
                          select t;
            return gTables;
        }
        
        private static bool CanAddTable(IReadOnlyProject project, BaseReportTable t)
        {
            return mTables.Contains(t.GetType()) && t.IsAvailableForProject(project);
        }

        private static IEnumerable<BitmapSource> GetImages(IDictionary<Type, IEnumerable<BitmapSource>> images, Type t)
        {
            // Returns null rather than an empty sequence when the type has no entry, and
            // AddProjectImage checks for that null.
            if (!images.ContainsKey(t))
                return null;
            return images[t];
        }
    }
}
