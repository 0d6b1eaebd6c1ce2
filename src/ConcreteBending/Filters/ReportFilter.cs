/*
 * Exposes the settings of the active text report as a property-grid object: service and result
 * case filters, a show-all/selected/named filter plus name prefix for each kind of model object,
 * and layout settings of the table currently selected in the report. Getters read live from the
 * controller's active report, and setters hand changes back to controller methods rather than
 * writing fields. OnChange must run before any property is read, because it fills the cached case
 * lists that the summaries and dialogs use. The UIObject overrides supply the enum display labels,
 * the sort-column choices, visibility, read-only state and the case-selection dialogs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using IXRARIX.ConcreteBending.Data;
using IXRARIX.ConcreteBending.Data.Reporting.ProjectTables;
using IXRARIX.ConcreteBending.Data.Structure;
using IXRARIX.ConcreteBending.Dialogs;
using IXRARIX.ConcreteBending.Management;
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Data;
using IXRARIX.Data.Report;
using IXRARIX.Data.Management;
using Change = IXRARIX.ConcreteBending.Data.Change;

namespace IXRARIX.ConcreteBending.Filters
{

  public class ReportFilter : UIObject
   {
   /// <summary>
   /// Cached copy of the report's service case names, replaced on every OnChange; the same instance
   /// is given to the selection dialog and, if accepted, to the controller.
   /// </summary>
   private List<string> mServiceCaseList;
   private List<string> mResultCaseList;
   /// <summary>
   /// Backing field for Extremes; null when no table is selected or the selected table has no
   /// extreme filter.
   /// </summary>
   private ExtremeFilterBuilder _tableExtremes;

   /// <summary>
   /// A null change takes the full-refresh branch of OnChange, so the case lists and Extremes are
   /// set before first use; the active report must already exist here.
   /// </summary>
   public ReportFilter() {
      OnChange(null);
      }

   /// <summary>
   /// Display labels for ModelObjectFilter values, shared by all seven model-object filter
   /// properties through EnumConverter.
   /// </summary>
   private static readonly Dictionary<string, Enum> mDataFilterMap = new Dictionary<string, Enum> {
      {"All", ModelObjectFilter.ShowAll},
      {"Selected", ModelObjectFilter.ShowSelected},
      {"Named", ModelObjectFilter.ShowNameMatch},
      };

   private static readonly Dictionary<string, Enum> mSortOrderMap = new Dictionary<string, Enum> {
      {"Ascending", ColumnSortOrder.Ascending},
      {"Descending", ColumnSortOrder.Descending},
      };

   /// <summary>
   /// Labels the grid shows for table width choices, returned for WidthType.
   /// </summary>
   private static readonly Dictionary<string, Enum> mWidthTypeMap = new Dictionary<string, Enum> {
      {"Full", TableWidthType.Full},
      {"One-Third", TableWidthType.Third},
      {"Half", TableWidthType.Half},
      {"Two-Thirds", TableWidthType.TwoThirds},
      };

   /// <summary>
   /// Called with a change notice, or null for a full refresh.
   /// </summary>
   public void OnChange(Change change) {

      // Case lists are re-read on every change type, so summaries follow undo and outside edits.
      mServiceCaseList = Report.ServiceCaseNameFilter.ToList();
      mResultCaseList = Report.ResultCaseNameFilter.ToList();

      // Only table selection, undo, report creation and table-list changes rebuild Extremes; any
      // other change type keeps the existing builder.
      if (change == null
         || change.Type == ChangeType.ReportTableSelect
         || change.Type == ChangeType.Undo
         || change.Type == ChangeType.ReportCreated
         || change.Type == ChangeType.ReportTables) {
         // Wraps the selected table's extreme filter; with no selected table the null-conditional
         // yields null instead of throwing.
         Extremes = Table?.ExtremeFilter != null
            ? new ExtremeFilterBuilder(Table.ExtremeFilter)
            : null;
         InvalidateCategories();
         }
      }

   /// <summary>
   /// Resolved on every access, so each property reflects whichever report is active at that
   /// moment.
   /// </summary>
   private Data.Reporting.IProgramTextReport Report => Management.CB.Controller.ActiveTextReport;
   private IReportTable Table => Report.SelectedTable;

   [Description("Which non-empty service cases should be included? Affects load tables. Select none to insure 'All' are reported.")]
   [Category("Report Settings")]
   [DisplayName("Service Cases")]
   [DialogControl]
   public string ServiceCaseList {
      get {
         // Summarises the selection: an empty list means no filter and shows "All", one name shows
         // itself, and three names show "3 Service Cases". Editing goes through ShowDialog.
         if (mServiceCaseList.Count == 0)
            return "All";
         if (mServiceCaseList.Count == 1)
            return mServiceCaseList[0];
         return mServiceCaseList.Count().ToString() + " Service Cases";
         }
      }

   [Description("Which result cases should be included? Sort to help with selection in dialog. Select none to insure that 'All' are reported.")]
   [Category("Report Settings")]
   [DisplayName("Result Cases")]
   [DialogControl]
   public string ResultCaseList {
      get {
         // Same summary rule as ServiceCaseList, over the result case names.
         if (mResultCaseList.Count == 0)
            return "All";
         if (mResultCaseList.Count == 1)
            return mResultCaseList[0];
         return mResultCaseList.Count().ToString() + " Result Cases";
         }
      }

   [Description("Choose whether to show all or selected slabs in the report.")]
   [Category("Model Filters")]
   [DisplayName("Slab Filter")]
   public ModelObjectFilter AreaFilter {
      // The current value is read back from the report each time the getter is called.
      get => Report.Filter<Area>();
      set {
         // Comparing against the getter skips a controller call when the grid reassigns the same
         // value.
         if (AreaFilter != value)
            Management.CB.Controller.ActiveReportChangeFilter<Area>(value);
         }
      }

   [Description("Name filter is case-sensitive.")]
   [Category("Model Filters")]
   [DisplayName("Slab Prefix")]
   public string AreaPrefix {
      // Prefix for the "Named" filter; only forwarded when it differs from the report's current
      // string.
      get => Report.NameFilterString<Area>();
      set {
         if (AreaPrefix != value)
            Management.CB.Controller.ActiveReportChangePrefix<Area>(value);
         }
      }

   [Description("Choose whether to show all or selected plates in the report.")]
   [Category("Model Filters")]
   [DisplayName("Plate Filter")]
   public ModelObjectFilter PlateFilter {
      // Same read, compare and forward pattern as AreaFilter, for plates.
      get => Report.Filter<Plate>();
      set {
         if (PlateFilter != value)
            Management.CB.Controller.ActiveReportChangeFilter<Plate>(value);
         }
      }

   [Description("Name filter is case-sensitive.")]
   [Category("Model Filters")]
   [DisplayName("Plate Prefix")]
   public string PlatePrefix {
      get => Report.NameFilterString<Plate>();
      set {
         if (PlatePrefix != value)
            Management.CB.Controller.ActiveReportChangePrefix<Plate>(value);
         }
      }

   [Description("Choose whether to show all or selected point supports in the report.")]
   [Category("Model Filters")]
   [DisplayName("Point Support Filter")]
   public ModelObjectFilter PointSupportFilter {
      get => Report.Filter<PointSupport>();
      set {
         if (PointSupportFilter != value)
            Management.CB.Controller.ActiveReportChangeFilter<PointSupport>(value);
         }
      }

   [Description("Name filter is case-sensitive.")]
   [Category("Model Filters")]
   [DisplayName("Point Support Prefix")]
   public string PointSupportPrefix {
      get => Report.NameFilterString<PointSupport>();
      set {
         if (PointSupportPrefix != value)
            Management.CB.Controller.ActiveReportChangePrefix<PointSupport>(value);
         }
      }

   [Description("Choose whether to show all or selected load points in the report.")]
   [Category("Model Filters")]
   [DisplayName("Load Point Filter")]
   public ModelObjectFilter LoadPointFilter {
      get => Report.Filter<LoadPoint>();
      set {
         if (LoadPointFilter != value)
            Management.CB.Controller.ActiveReportChangeFilter<LoadPoint>(value);
         }
      }

   [Description("Name filter is case-sensitive.")]
   [Category("Model Filters")]
   [DisplayName("Load Point Prefix")]
   public string LoadPointPrefix {
      get => Report.NameFilterString<LoadPoint>();
      set {
         if (LoadPointPrefix != value)
            Management.CB.Controller.ActiveReportChangePrefix<LoadPoint>(value);
         }
      }

   [Description("Choose whether to show all or selected line supports in the report.")]
   [Category("Model Filters")]
   [DisplayName("Line Support Filter")]
   public ModelObjectFilter LineSupportFilter {
      get => Report.Filter<LineSupport>();
      set {
         if (LineSupportFilter != value)
            Management.CB.Controller.ActiveReportChangeFilter<LineSupport>(value);
         }
      }

   [Description("Name filter is case-sensitive.")]
   [Category("Model Filters")]
   [DisplayName("Line Support Prefix")]
   public string LineSupportPrefix {
      get => Report.NameFilterString<LineSupport>();
      set {
         if (LineSupportPrefix != value)
            Management.CB.Controller.ActiveReportChangePrefix<LineSupport>(value);
         }
      }

   [Description("Choose whether to show all or selected beams in the report.")]
   [Category("Model Filters")]
   [DisplayName("Beam Filter")]
   public ModelObjectFilter BeamFilter {
      get => Report.Filter<Beam>();
      set {
         if (BeamFilter != value)
            Management.CB.Controller.ActiveReportChangeFilter<Beam>(value);
         }
      }

   [Description("Name filter is case-sensitive.")]
   [Category("Model Filters")]
   [DisplayName("Beam Prefix")]
   public string BeamPrefix {
      get => Report.NameFilterString<Beam>();
      set {
         if (BeamPrefix != value)
            Management.CB.Controller.ActiveReportChangePrefix<Beam>(value);
         }
      }

   [Description("Choose whether to show all or selected vertices in the report.")]
   [Category("Model Filters")]
   [DisplayName("Vertex Filter")]
   public ModelObjectFilter VertexFilter {
      get => Report.Filter<Vertex>();
      set {
         if (VertexFilter != value)
            Management.CB.Controller.ActiveReportChangeFilter<Vertex>(value);
         }
      }

   [Description("Name filter is case-sensitive.")]
   [Category("Model Filters")]
   [DisplayName("Vertex Prefix")]
   public string VertexPrefix {
      get => Report.NameFilterString<Vertex>();
      set {
         if (VertexPrefix != value)
            Management.CB.Controller.ActiveReportChangePrefix<Vertex>(value);
         }
      }

   [Description("The title to use at the top of the table in the report")]
   [Category("Selected Table")]
   [DisplayName("Title")]
   public string Title {
      // The placeholder shown with no table is also the test IsPropertyReadOnly uses, so both
      // literals must stay identical.
      get => Table?.Title ?? "(Click inside a table)";
      set {
         // Empty or whitespace-only titles are ignored and the table keeps its name.
         if (!string.IsNullOrWhiteSpace(value))
            Management.CB.Controller.ActiveReportRenameSelectedTable(value);
         }
      }

   [Description("Select which column to use when sorting the table data.\r\nThe remaining columns will be sorted in ascending order\r\nfrom left to right.")]
   [Category("Selected Table")]
   [DisplayName("Sort Column")]
   [StringComboBox]
   public string SortColumn {
      get {
         // Empty string when there is no table or it has no included columns.
         if (Table == null)
            return "";
         if (!Table.IncludedColumns.Any())
            return "";
         // Table.SortColumn is an index into IncludedColumns: with headers A, B, C and index 2 the
         // result is "C"; an index at or past the column count makes First throw.
         var idx = Table.SortColumn;
         return Table.IncludedColumns.Skip(idx).First().Header;
         }
      // The header text chosen in the combo box is passed on unchanged; matching it to a column is
      // left to the controller.
      set => Management.CB.Controller.ActiveReportSortColumn(value);
      }

   [Description("Ascending = A>Z and Smallest>Largest.\r\nDecending = Z>A and Largest>Smallest")]
   [Category("Selected Table")]
   [DisplayName("Sort Order")]
   public ColumnSortOrder SortOrder {
      // Ascending is shown when no table is selected.
      get => Table?.SortOrder ?? ColumnSortOrder.Ascending;
      set => Management.CB.Controller.ActiveReportSortOrder(value);
      }

   [Description(
      "Locations along member or cable (3-201) for interpolated results. \r\nDecrease for shorter reports. Use other tables for locating exact extremes.")]
   [Category("Selected Table")]
   [DisplayName("Result Offsets")]
   public string MemberLocations {
      // Shown as text so the grid can accept free input; "Error!" appears with no selected table.
      get => Table?.MemberResultLocations.ToString() ?? "Error!";
      set {
         // Non-numeric text is dropped, and only 2 to 201 inclusive is forwarded: "50" is sent,
         // "1" or "202" is silently ignored.
         if (int.TryParse(value, out var val))
            if (val >= 2 && val <= 201)
               {
               Management.CB.Controller.ActiveReportMemberResultLocations(val);
               }
         }
      }

   [Description(
      "How much of the page width should the table occupy? Combine with Allow Side-by-Side to make shorter reports.")]
   [Category("Selected Table")]
   [DisplayName("Page Width")]
   public TableWidthType WidthType {
      // Full width is shown when no table is selected.
      get => Table?.WidthType ?? TableWidthType.Full;
      set => Management.CB.Controller.ActiveReportWidthType(value);
      }

   /// <summary>
   /// Only OnChange assigns this, so it changes only for the change types listed there.
   /// </summary>
   public ExtremeFilterBuilder Extremes { get => _tableExtremes; private set => _tableExtremes = value; }

   /// <summary>
   /// Supplies the SortColumn combo box with the selected table's included column headers, in
   /// column order.
   /// </summary>
   public override IReadOnlyList<string> StringDropDownOptions(string propertyName) {
      // All four checks must pass; otherwise the base options are used.
      if (propertyName == "SortColumn")
         if (Report != null)
            if (Report.IncludedTables.Any())
               if (Report.SelectedTable != null)
                  return Report.SelectedTable.IncludedColumns.Select(col => col.Header).ToList();

      return base.StringDropDownOptions(propertyName);
      }

   /// <summary>
   /// Gives the grid its display labels for each enum-typed property.
   /// </summary>
   public override IReadOnlyDictionary<string, Enum> EnumConverter(string propertyName) {
      switch (propertyName) {
         case nameof(AreaFilter):
         case nameof(PlateFilter):
         case nameof(PointSupportFilter):
         case nameof(LoadPointFilter):
         case nameof(LineSupportFilter):
         case nameof(BeamFilter):
         case nameof(VertexFilter):
            // All seven model filters share one label map.
            return mDataFilterMap;
         case nameof(WidthType):
            return mWidthTypeMap;
         case nameof(SortOrder):
            return mSortOrderMap;
         default:
            return base.EnumConverter(propertyName);
         }
      }

   /// <summary>
   /// Decides which properties the grid shows; with no project open every property is hidden.
   /// </summary>
   public override bool Visible(string propertyName, string categoryName) {
      var isProjectOpen = Management.CB.Controller.IsProjectOpen;
      if (isProjectOpen) {
         var isTable = Table != null;
         switch (propertyName) {
            case nameof(Title):
               return true; // always
            case nameof(MemberLocations):
               // Result offsets apply only to tables whose rows are member results.
               return isTable && Table.DataType == typeof(Data.Results.MemberResult);
            case nameof(Extremes):
               // The extreme filter is offered only for tables that report it can show extremes.
               return isTable && Table.CouldShowExtremesOnly;

            // Table layout settings are shown only while a table is selected.
            case nameof(SortColumn):
            case nameof(SortOrder):
            case nameof(WidthType):
               return isTable;

            // Each model filter appears only when the project holds at least one object of that
            // kind.
            case nameof(PointSupportFilter):
               return Management.CB.Controller.Project.PointSupports.Any();
            case nameof(LoadPointFilter):
               return Management.CB.Controller.Project.LoadPoints.Any();
            case nameof(LineSupportFilter):
               return Management.CB.Controller.Project.LineSupports.Any();
            case nameof(BeamFilter):
               return Management.CB.Controller.Project.Beams.Any();
            case nameof(VertexFilter):
               return Management.CB.Controller.Project.Vertices.Any();
            case nameof(AreaFilter):
               return Management.CB.Controller.Project.Areas.Any();
            case nameof(PlateFilter):
               return Management.CB.Controller.Project.Model.Plates.Any();

            // A prefix appears only when objects of that kind exist and their filter is
            // ShowNameMatch, listed as "Named"; switching the filter to "Named" reveals it.
            case nameof(AreaPrefix):
               return Management.CB.Controller.Project.Areas.Any() &&
                      ModelObjectFilter.ShowNameMatch == Report.Filter<Area>();
            case nameof(PlatePrefix):
               return Management.CB.Controller.Project.Model.Plates.Any() &&
                      ModelObjectFilter.ShowNameMatch == Report.Filter<Plate>();
            case nameof(PointSupportPrefix):
               return Management.CB.Controller.Project.PointSupports.Any() &&
                      ModelObjectFilter.ShowNameMatch == Report.Filter<PointSupport>();
            case nameof(VertexPrefix):
               return Management.CB.Controller.Project.Vertices.Any() &&
                      ModelObjectFilter.ShowNameMatch == Report.Filter<Vertex>();
            case nameof(LoadPointPrefix):
               return Management.CB.Controller.Project.LoadPoints.Any() &&
                      ModelObjectFilter.ShowNameMatch == Report.Filter<LoadPoint>();
            case nameof(LineSupportPrefix):
               return Management.CB.Controller.Project.LineSupports.Any() &&
                      ModelObjectFilter.ShowNameMatch == Report.Filter<LineSupport>();
            case nameof(BeamPrefix):
               return Management.CB.Controller.Project.Beams.Any() &&
                      ModelObjectFilter.ShowNameMatch == Report.Filter<Beam>();
            // Covers Title's neighbours such as the two case lists, which stay visible whenever a
            // project is open.
            default:
               return true;
            }
         }

      return false;
      }

   /// <summary>
   /// Opens the multi-selection dialog for one of the two case-list properties; other property
   /// names do nothing.
   /// </summary>
   public override void ShowDialog(string propertyName) {
      if (propertyName == nameof(ServiceCaseList)) {
         if (Report == null)
            return;
         // The dialog lists service cases and starts from the cached selection.
         var dlg = new MultipleSelectionTableDialog("Select Load Cases",
            "Select load cases to report:",
            new ServiceCaseTable(), mServiceCaseList);
         // Only an explicit true result updates the report; cancelling or closing leaves the
         // controller untouched.
         if (dlg.ShowDialog() == true) {
            Management.CB.Controller.ActiveReportServiceCaseFilter(mServiceCaseList);
            }
         }
      else if (propertyName == nameof(ResultCaseList)) {
         if (Report == null)
            return;
         // Same flow for result cases, working on the cached result case list.
         var dlg = new MultipleSelectionTableDialog("Select Result Cases",
            "Select result cases to report:",
            new ResultCaseTable(),
            mResultCaseList);
         if (dlg.ShowDialog() == true) {
            Management.CB.Controller.ActiveReportResultCaseFilter(mResultCaseList);
            }
         }
      }

   /// <summary>
   /// Title is read-only exactly when its getter returns the placeholder, that is, when no table is
   /// selected.
   /// </summary>
   public override bool IsPropertyReadOnly(string propertyName) {
      if (propertyName == nameof(Title)) // rest are always enabled
         return Title == "(Click inside a table)";
      return base.IsPropertyReadOnly(propertyName);
      }
   }

}
