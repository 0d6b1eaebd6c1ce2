using IXRARIX.ConcreteBending.Data.Design;
using IXRARIX.ConcreteBending.Data.Design.Beams;
using IXRARIX.ConcreteBending.Data.Design.Plates;
using IXRARIX.ConcreteBending.Data.Loads;
using IXRARIX.ConcreteBending.Data.Reporting.ProjectTables;
using IXRARIX.ConcreteBending.Data.Reporting.ResultTables;
using IXRARIX.ConcreteBending.Data.Results;
using IXRARIX.ConcreteBending.Data.Structure;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Data;
using IXRARIX.Data.Management;
using IXRARIX.Data.Report;
using IXRARIX.Data.UI;
using IXRARIX.FEA.Results;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace IXRARIX.ConcreteBending.Data.Reporting
{
    /// <summary>
    /// This is the primary class of the reporting sub-project.
    /// It tracks the active report style and a list of user defined reports.
    /// </summary>
    /// <remarks>
    /// The model primarily interacts with it through <see cref="OnChange"/>.
    /// The user interface primarily interacts with it through: <see cref="ActiveTextReport"/> and <see cref="ProjectReports"/>
    /// </remarks>
    public class ReportManager
    {
        private IReadOnlyProject mProject;
        private TextReport mActiveTextReport;
        private List<TextReport> mProjectReports;

        public ReportManager(IReadOnlyProject project)
        {
            Debugging.AssertObject(project, "project must be defined");

            mProject = project;
            mActiveTextReport = new TextReport(project, ReportStatus.Unsaved);
            mProjectReports = new List<TextReport>();
        }


        #region Updating report when the model chagnes
        /// <summary>
        /// Mark tables as dirty based on what types the Change says have changed.
        /// <para>
        /// If any of the tables have something in their TablesDependency that matches something in change.AddedModifiedOrRemoved.Type
        /// then the table can be added to the dirty collection.
        /// </para>
        /// <para>
        /// If the TablesDependency is an EmptyList (which means the table depends on a series of base tables),
        /// then the function will map this table to the base tables dependency list and check if it is dirty.
        /// </para>
        /// </summary>
        /// <remarks>This function is called when the model has been modified</remarks>
        public void OnChange(Change change)
        {
            // An empty active report has nothing to refresh, so every change type, including an
            // unknown one, returns here before CheckChangeType can throw.
            if (mActiveTextReport.IncludedTables.Count == 0)
            {
                return;//no reason to check the work if there are no tables
            }

            // The checks short-circuit in this order. A FullReport is marked dirty without the
            // switch running at all. Passing null to SetTablesDirty marks the whole active report
            // dirty rather than only the matching tables.
            if (CheckFullReport() || CheckChangeType(change) || CheckDeletes(change))
            {
                mActiveTextReport.SetTablesDirty(null);
            }
        }

        private bool CheckFullReport()
        {
            // If the full report is selected, all you have to do is mark everything dirty
            return mActiveTextReport is FullReport;
        }

        private bool CheckChangeType(Change change)
        {
            switch (change.Type)
            {
                case ChangeType.Project:
                case ChangeType.Criteria:
                case ChangeType.Units:
                case ChangeType.ReportSettings:
                case ChangeType.ReportCreated:
                    return true; //this causes everything to be re-calculated

                case ChangeType.Data:
                    // A Data change dirties the report if any included table depends on a changed
                    // object's type. It also dirties the report if any table depends on the column
                    // lines, whatever changed.
                    return mActiveTextReport.IncludedTables.Any(tb => change.AddedModifiedOrRemoved.Any(
                      d => tb.TableContains(d.GetType(), true))
                        || tb.TableContains(typeof(ColumnLines), true));          //the refresh on everything if user moves a control line, etc

                case ChangeType.Selection:
                    return mActiveTextReport.HasSelectionFilter;//if user changed the selection, that affects the Selected tables

                case ChangeType.AnalysisDone:
                    return mActiveTextReport.IncludedTables.Any(tb => tb.Group == TableGroup.Results);

                case ChangeType.DesignDone:
                    return mActiveTextReport.IncludedTables.Any(tb => tb.Group == TableGroup.Design);

                case ChangeType.Save:
                case ChangeType.Window:
                case ChangeType.StabilityDone:
                case ChangeType.MeshingDone:
                case ChangeType.MemberMeshingDone:
                case ChangeType.AreaLoadsDone:
                case ChangeType.ReportTables:
                case ChangeType.ReportTableSelect:
                case ChangeType.ReportTemplate:
                    // If the report changes, we are actually handling that elsewhere,
                    //    since this stuff directly messes with the reports anyway.
                    return false;

                // Every ChangeType must be listed above. A value added to the enum without a case
                // here throws as soon as a report with tables sees that change.
                default:// what is this change about?
                    throw new ArgumentOutOfRangeException("Type", string.Format(IXRARIX.Core.Properties.Resources.AddedANewEnumValue, "ChangeType"));
            }
        }

        private bool CheckDeletes(Change change)
        {
            // This is a special thing, where delete does not cause added/AMR,
            // so you can't just test if they are in the list.
            if (change.DeleteAnalysisResults && mActiveTextReport.IncludedTables.Any(tb => tb is StaticsCheckTable || tb.Group == TableGroup.Results))
            {
                return true;
            }
            else if (change.DeleteUnityChecks && mActiveTextReport.IncludedTables.Any(tb => tb.Group == TableGroup.Design))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Is the data dirty based on the change and relative to an individual table? (i.e. should that table be regenerated?)
        /// </summary>
        public static bool IsDirty(Change change, IReportTable table, bool hasSelectionFilter)
        {
            // Wraps the single table as a one-item list so both overloads share the same rules.
            return IsDirty(change, table.SequenceOne().ToList(), hasSelectionFilter);
        }

        /// <summary>
        /// The model is reporting a change has occurred, should any of our tables be regenerated?
        /// </summary>
        public static bool IsDirty(Change change, IReadOnlyList<IReportTable> includedTables, bool hasSelectionFilter)
        {
            // Unlike OnChange, this overload has no default branch, so an unhandled change type
            // only leaves retval false and never throws.
            if (includedTables.Count == 0)
            {
                return false; // no reason to test all this if all tables are already empty
            }

            bool retval = false;
            switch (change.Type)
            {
                case ChangeType.Selection:
                    retval = hasSelectionFilter; //filters the output if it needs to - forces a regen
                    break;

                case ChangeType.Data:
                    retval = includedTables.Any(tb => change.AddedModifiedOrRemoved.Any(
                        d => tb.TableContains(d.GetType(), true)) //only updates values relevant to dependent table
                        || tb.TableContains(typeof(ColumnLines), true));//the refresh on everything if user moves a control line, etc
                    break;

                case ChangeType.MeshingDone:
                    retval = includedTables.Any(tb => tb.TableContains(typeof(Plate), true));
                    break;

                case ChangeType.MemberMeshingDone:
                    retval = includedTables.Any(tb => tb.TableContains(typeof(Member), true));
                    break;

                case ChangeType.ReportSettings:
                case ChangeType.ReportCreated:
                    retval = true;
                    break;

                case ChangeType.AreaLoadsDone:
                    retval = includedTables.Any(tb => tb.TableContains(typeof(GeneratedPlateLoad), true));
                    break;

                case ChangeType.AnalysisDone:
                    retval = includedTables.Any(tb => tb.TableContains(typeof(Result), true))
                        || includedTables.Any(tb => tb.TableContains(typeof(StaticsCheck), true));
                    break;

                case ChangeType.DesignDone:
                    // testBaseTypes is false, so only tables that depend on these exact types
                    // match, not tables that depend on a base type of them.
                    retval = includedTables.Any(tb => tb.TableContains(typeof(DesignPlate), allowIsDerivedFrom: false))
                        || includedTables.Any(tb => tb.TableContains(typeof(DesignMember), allowIsDerivedFrom: false))
                        || includedTables.Any(tb => tb.TableContains(typeof(DesignPunchingGroup), allowIsDerivedFrom: false));
                    break;

                case ChangeType.Project:
                case ChangeType.Criteria:
                case ChangeType.Units:
                    retval = true;
                    break;

                // ReportTables, ReportTableSelect and ReportTemplate are handled elsewhere.
            }

            //delete causes special change sets
            retval |= change.DeleteAnalysisResults && includedTables.Any(tb => tb.TableContains(typeof(Result), true));
            retval |= change.DeleteAnalysisResults && includedTables.Any(tb => tb is StaticsCheckTable);

            retval |= change.DeleteUnityChecks && includedTables.Any(tb => tb.TableContains(typeof(DesignPlate), allowIsDerivedFrom: false));//unity and design results are combined into one row
            retval |= change.DeleteUnityChecks && includedTables.Any(tb => tb.TableContains(typeof(DesignMember), allowIsDerivedFrom: false));

            retval |= change.DeleteAreaLoads && includedTables.Any(tb => tb.TableContains(typeof(GeneratedPlateLoad), true));

            retval |= change.DeleteMemberMesh && includedTables.Any(tb => tb.TableContains(typeof(Member), allowIsDerivedFrom: false));

            retval |= change.DeleteMesh && includedTables.Any(tb => tb.TableContains(typeof(Plate), true));
            return retval;
        }
        #endregion


        #region Active Report Stuff


        /// <summary>
        /// This is the text report style that the project is currently using.
        /// </summary>
        /// <remarks>
        /// This is here without full implementation because in theory we can have infinite styles if we want.
        /// The reason for this is that it does allow us to stockpile different kind of reports for
        /// different report sheets or for different roles like senior and junior engineers who each have their
        /// own reporting preferences (or anyone like that for that matter).
        /// </remarks>
        public IProgramTextReport ActiveTextReport
        {
            get { return mActiveTextReport; }
        }

        public Change CreateEmptyReport(Change change)
        {
            mActiveTextReport = new TextReport(mProject, ReportStatus.Unsaved);

            return change;
        }
        public Change CreateReport(ITextReport style, Change change)
        {
            Debugging.AssertObject(style, "style or report must exist");

            // Active report includes a link back to the style it came from so any changes we make
            //  in terms of header locks, or whatever, can write back to it.

            FullReport fr = style as FullReport;
            // A FullReport style becomes the active report itself. Any other style is wrapped in a
            // new unsaved TextReport that keeps a link back to that style.
            mActiveTextReport = fr ?? new TextReport(mProject, ReportStatus.Unsaved, style);

            return change;
        }

        /// <summary>
        /// Rearrange the tables of the active report, add them to the change
        /// and mark them dirty in the report.
        /// </summary>
        public void ActiveReportRearrangeTables(IReadOnlyList<IReportTable> includedTables, Change change)
        {
            Debugging.AssertObject(includedTables, "includedTables must be defined");
            Debugging.AssertObject(mActiveTextReport, "must have an active report");

            mActiveTextReport.RearrangeTables(includedTables);
            change.AddTables(includedTables);
            FinishChange(change);
        }

        public void ActiveReportAddTable(IReportTable table, int beforeTable, Change change)
        {
            Debugging.AssertObject(table, "table must be defined");
            Debugging.AssertObject(mActiveTextReport, "must have an active report");
            // AddTable may return null. In that case FinishChange is skipped, so no tables are
            // marked dirty.
            var newTable = mActiveTextReport.AddTable(table, beforeTable);
            if (newTable != null)
            {
                FinishChange(change, newTable);
            }
        }

        public void ActiveReportRemoveTable(IReportTable table, Change change)
        {
            Debugging.AssertObject(table, "table must be defined");
            Debugging.AssertObject(mActiveTextReport, "must have an active report");

            mActiveTextReport.RemoveTable(table);
            FinishChange(change);
        }

        public void ActiveReportChangeFilter<T>(ModelObjectFilter filter, Change change)
        {
            Debugging.AssertObject(mActiveTextReport, "must have an active report");

            mActiveTextReport.SetFilter<T>(filter);
            FinishChange(change);
        }

        public void ActiveReportChangePrefix<T>(string prefix, Change change)
        {
            Debugging.AssertObject(mActiveTextReport, "must have an active report");

            mActiveTextReport.SetNameFilter<T>(prefix);
            FinishChange(change);
        }

        /// <summary>
        /// Clear any and all filters (may be checked through: HasSelectionFilter and HasPrefixFilter
        /// </summary>
        public void ActiveReportClearFilters(Change change)
        {
            mActiveTextReport.ServiceCaseNameFilter = ImmutableList<string>.Empty;
            mActiveTextReport.ResultCaseNameFilter = ImmutableList<string>.Empty;
            mActiveTextReport.SetAllFilters(ModelObjectFilter.ShowAll);
            FinishChange(change);
        }

        /// <summary>
        /// Tell the report what table the user wants to select as active from the MenuTable control.
        /// </summary>
        public void ActiveReportSelectTable(string tableName, Change change)
        {
            mActiveTextReport.SetSelectedTable(tableName);

            // FinishChange runs only when the name resolved to a table. An unknown name leaves the
            // change untouched.
            if (mActiveTextReport.SelectedTable != null)
            {
                FinishChange(change, ActiveTable);
            }
        }

        public void ActiveReportRenameSelectedTable(string tableName, Change change)
        {
            change.ErrorMsg = mActiveTextReport.RenameActiveTable(tableName);
            FinishChange(change, ActiveTable);
        }

        public void ActiveReportSortTableColumn(string value, Change change)
        {
            // i counts the position in IncludedColumns, and that position becomes SortColumn. The
            // first column whose header equals value, or appears inside value, wins. If nothing
            // matches, nothing changes and FinishChange is not called.
            int i = 0;
            foreach (ITableColumn tableColumn in ActiveTable.IncludedColumns)
            {
                if (tableColumn.Header == value || value.Contains(tableColumn.Header))
                {
                    ActiveTable.SortColumn = i;
                    FinishChange(change, ActiveTable);
                    return;
                }
                i++;
            }
        }

        public void ActiveReportSortOrder(ColumnSortOrder value, Change change)
        {
            ActiveTable.SortOrder = value;
            FinishChange(change, ActiveTable);
        }

        public void ActiveReportWidthType(TableWidthType value, Change change)
        {
            ActiveTable.WidthType = value;
            FinishChange(change, ActiveTable);
        }

        public void ActiveReportDesignShowInput(bool value, Change change)
        {
            Debugging.AssertObject(mActiveTextReport, "must have an active report");

            ActiveTable.EchoInput = value;
            FinishChange(change, ActiveTable);
        }

        public void ActiveReportShowExtremes(ExtremeFilter value, Change change)
        {
            Debugging.AssertObject(mActiveTextReport, "must have an active report");

            ActiveTable.ExtremeFilter = value;
            FinishChange(change, ActiveTable);
        }

        public void ActiveReportMemberResultLocations(int locs, Change change)
        {
            // Only counts from 2 to 201 inclusive are stored; any other value is ignored.
            // FinishChange still runs, so the active table is marked dirty either way.
            if (locs >= 2 && locs <= 201)
            {
                ActiveTable.MemberResultLocations = locs;
            }
            FinishChange(change, ActiveTable);
        }

        public void ActiveReportColumnsChanged(IReadOnlyList<ITableColumn> newCols, Change change)
        {
            ActiveTable.IncludedColumns = newCols;
            FinishChange(change, ActiveTable);
        }

        public void ActiveReportServiceCaseFilter(IReadOnlyList<string> caseNames, Change change)
        {
            Debugging.AssertObject(mActiveTextReport, "must have an active report");

            mActiveTextReport.ServiceCaseNameFilter = caseNames;
            FinishChange(change);
        }

        public void ActiveReportResultCaseFilter(IReadOnlyList<string> caseNames, Change change)
        {
            Debugging.AssertObject(mActiveTextReport, "must have an active report");

            mActiveTextReport.ResultCaseNameFilter = caseNames;
            FinishChange(change);
        }

        public void ActiveReportSortTableOnColumn(string tableName, int columnIndex, Change change)
        {
            var reportTable = mActiveTextReport.FindTableOrSubTable(tableName) as ReportTable;
            if (reportTable != null)
            {
                // A click on a new column switches the sort to it. The order is then toggled in
                // both cases, so clicking the same column again reverses the sort.
                if (columnIndex != reportTable.SortColumn)
                {
                    reportTable.SortColumn = columnIndex;
                }

                reportTable.ToggleSortOrder();
                FinishChange(change, reportTable);
            }
        }

        public void ActiveReportSetColumnJustification(ITableColumn column, Justification j, Change change)
        {
            ActiveTable.SetJustification(column, j);
            FinishChange(change, ActiveTable);
        }

        public void ActiveReportMoveTableColumn(string tableName, int iColumnFrom, int iColumnTo, Change change)
        {
            var reportTable = mActiveTextReport.FindTableOrSubTable(tableName) as ReportTable;
            if (reportTable != null)
            {
                reportTable.MoveColumn(iColumnFrom, iColumnTo);
                FinishChange(change, reportTable);
            }
        }

        public void ActiveReportChangeColumnWidths(string tableName, double[] fractions, Change change)
        {
            var reportTable = mActiveTextReport.FindTableOrSubTable(tableName) as ReportTable;
            if (reportTable != null)
            {
                reportTable.ChangeColumnWidths(fractions);
                FinishChange(change, reportTable);
            }
        }

        /// <summary>
        /// This adds the active tables to the change tables, informs the report that the active tables get dirty,
        /// then causes the report to generate.
        /// </summary>
        private void FinishChange(Change change, ReportTable t = null)
        {
            if (t != null)
            {
                if (t.IsSubTable && t.ParentTable != null)
                {
                    change.AddTable(t.ParentTable);
                }
                else
                {
                    change.AddTable(t);
                }
            }

            mActiveTextReport.SetTablesDirty(change.Tables);
        }

        /// <summary>
        /// Null when nothing is selected or the selection is not a ReportTable. Callers that use it
        /// without a check depend on a table being selected.
        /// </summary>
        private ReportTable ActiveTable
        {
            get { return mActiveTextReport.SelectedTable as ReportTable; }
        }

        #endregion

        #region Project Report Stuff

        public IEnumerable<ITextReport> ProjectReports
        {
            get { return mProjectReports; }
        }

        /// <summary>
        /// Save the active report with the given name into the list of custom project reports.
        /// If there is already a report with that name, it will be overwritten.
        /// </summary>
        public void SaveActiveReportInProject(string name, Change change)
        {
            Debugging.AssertObject(mActiveTextReport, "we must have an active report");

            // Report names are matched exactly, so the name stays unique within the list. An
            // existing report with the same name is removed first and replaced by the new copy.
            TextReport spec =
                mProjectReports.FirstOrDefault(r => r.Name == name);

            if (spec != null)
            {
                // Look for an existing report of the same name, if so, remove.
                mProjectReports.Remove(spec);
            }

            // The project list holds a separate ProjectReport built from the active report. Later
            // edits to the active report change only the active report until it is saved again.
            TextReport rpt =
                new TextReport(mActiveTextReport.Project, ReportStatus.ProjectReport, mActiveTextReport) { Name = name };
            mProjectReports.Add(rpt);

            mActiveTextReport.Name = name;
        }

        #endregion

        #region Style Stuff

        public void SaveActiveReportAsStyle(string name, Change change)
        {
            mActiveTextReport.Name = name;
            // AddOrUpdateStyle returns an error text, or null/empty on success. Only a non-empty
            // text is passed on to the change. The active report is renamed before the call even
            // if saving fails.
            string s = ReportStyleManager.Instance.AddOrUpdateStyle(mActiveTextReport);
            if (!string.IsNullOrEmpty(s))
            {
                change.ErrorMsg = s;
            }
        }

        public void ActiveReportRename(string name, Change change)
        {
            Debugging.AssertObject(mActiveTextReport, "we must have an active report");

            string originalName = mActiveTextReport.Name;
            // Only ProjectReport and CustomerStyle reports can be renamed. Any other status, or a
            // name that is already taken, ends at the error message below.
            if (mActiveTextReport.Status == ReportStatus.ProjectReport)
            {
                if (FindProjectReportError(name) == null)
                {
                    // Save under the new name before removing the old one. RemoveProjectReport
                    // compares against the active report's name, which is now the new name, so the
                    // active report is not reset.
                    SaveActiveReportInProject(name, change);
                    RemoveProjectReport(originalName, change);
                    return;
                }
            }
            else if (mActiveTextReport.Status == ReportStatus.CustomerStyle)
            {
                if (ReportStyleManager.Instance.FindStyleByName(name) == null)
                {
                    // The old style must still exist to be replaced. The new style is added before
                    // the old one is removed, so a failed add never leaves both names missing.
                    BaseTextReport oldStyle = ReportStyleManager.Instance.FindStyleByName(originalName);
                    if (oldStyle != null)
                    {
                        SaveActiveReportAsStyle(name, change);
                        ReportStyleManager.Instance.RemoveStyle(oldStyle);
                        return;
                    }
                }
            }
            change.ErrorMsg = "Could not rename active report.";
        }

        public void RemoveProjectReport(string name, Change change)
        {
            TextReport r = mProjectReports.FirstOrDefault(r1 => r1.Name == name);
            if (r != null)
            {
                mProjectReports.Remove(r);

                // If the report you removed was the active one, set it to a new report.
                if (mActiveTextReport.Name == r.Name)
                {
                    CreateEmptyReport(change);
                }
            }
        }

        public void RemoveStyles(IEnumerable<ITextReport> styles, Change change)
        {
            foreach (ITextReport style in styles)
            {
                ReportStyleManager.Instance.RemoveStyle(style);
            }
        }

        #endregion

        public void ClearProjectReports()
        {
            mProjectReports.Clear();
        }

        #region Reading and Writing
        /// <summary>
        /// Format stamp of the report block, written both before and after the data. Read compares
        /// the leading stamp through ReadFile.CheckVersion and checks the trailing one with
        /// DoubleCheckVersion. Change it whenever Write changes layout, and branch on it in Read.
        /// </summary>
        private const int reportManagerVersion = 20170622;

        /// <summary>
        /// Files stamped before this version do not carry the active report after the project
        /// reports. Read therefore skips the active report for them, and the report built in the
        /// constructor stays in place.
        /// </summary>
        private const int headerFooterAndLockReadCorrectlyVersion = 20151202;

        public void Write(System.IO.BinaryWriter stream)
        {
            // Order is stamp, report count, each project report, active report, stamp. Read
            // consumes the fields in this same order, so the two methods must change together.
            stream.Write(reportManagerVersion);
            stream.Write(mProjectReports.Count);
            foreach (TextReport rpt in mProjectReports)
            {
                rpt.Write(stream);
            }
            mActiveTextReport.Write(stream);

            // The trailing stamp lets Read detect a stream that was read short or long.
            stream.Write(reportManagerVersion); // for stream validation.
        }

        public void Read(System.IO.BinaryReader stream)
        {
            int version = ReadFile.CheckVersion(stream, "ReportManager", reportManagerVersion);

            // Clears the list first so that reading into an existing manager replaces the saved
            // reports rather than appending to them.
            mProjectReports.Clear();
            int reportCount = stream.ReadInt32();
            // Runs reportCount times, 1..reportCount inclusive. A count of zero leaves the list
            // empty. Each report is read with ProjectReport status, the same status
            // SaveActiveReportInProject gives it.
            for (int i = 1; i <= reportCount; i++)
            {
                TextReport rpt = new TextReport(mProject, ReportStatus.ProjectReport);
                rpt.Read(stream);
                mProjectReports.Add(rpt);
            }
            // The active report is read only when the file version is at or above
            // headerFooterAndLockReadCorrectlyVersion. For older files the stream goes straight to
            // the trailing stamp.
            if (version >= headerFooterAndLockReadCorrectlyVersion)
            {
                mActiveTextReport.Read(stream);
            }

            ReadFile.DoubleCheckVersion(stream, version);
        }
        #endregion

        private string FindProjectReportError(string n)
        {
            if (mProjectReports.FirstOrDefault(r => r.Name == n) != null)
            {
                return "There is already a project report named '" + n + "', please use a different name.";
            }

            return null;
        }

    }
}
