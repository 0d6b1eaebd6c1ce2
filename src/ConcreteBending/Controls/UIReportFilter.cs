/*
 * Exposes the active text report's filter settings as editable properties: which model objects and
 * which service and result cases go into the report. Each model-object getter reads straight from
 * the controller's active report. Each setter forwards a new value to the controller only when it
 * differs from the current one. The two case lists are cached locally, filled by OnChange, and
 * handed to a selection dialog in ShowDialog. Visible hides every property when no project is
 * open, and hides a filter or prefix when it would have nothing to act on.
 */
using IXRARIX.ConcreteBending.Data.Structure;

using IXRARIX.Core.Utility.Reflection;
using IXRARIX.ConcreteBending.Management;
using IXRARIX.Data;
using IXRARIX.Data.Report;
using IXRARIX.ConcreteBending.Dialogs;
using IXRARIX.ConcreteBending.Data.Reporting;
using IXRARIX.ConcreteBending.Data.Reporting.ProjectTables;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace IXRARIX.ConcreteBending.Controls 

{
  /// <summary>
  /// Property-sheet object for the active report's filters; the overridden UIObject members steer
  /// the labels, visibility and dialogs of the properties declared here.
  /// </summary>
  public class UIReportFilter : UIObject
  {
    //
    // ctor
    //
    public UIReportFilter() {
      // Filling the lists here keeps them non-null for the ServiceCaseList and ResultCaseList
      // getters; it needs an active report at construction, since OnChange reads from it.
      OnChange ();
    }

    /// <summary>
    /// ToList gives copies detached from the report's own filters. Nothing else in this class
    /// reassigns the lists, so the display strings stay stale until this is called again after the
    /// report's case filters change.
    /// </summary>
    public void OnChange() {
      mServiceCaseList = Report.ServiceCaseNameFilter.ToList ();
      mResultCaseList = Report.ResultCaseNameFilter.ToList ();
    }

    /// <summary>
    /// Cached case names; these same list objects are passed to the selection dialogs and then to
    /// the controller.
    /// </summary>
    List<string> mServiceCaseList;
    List<string> mResultCaseList;

    #region Model Filters

    /// <summary>
    /// Resolved on every access, so the properties follow whichever report is active at that moment
    /// rather than the one active at construction.
    /// </summary>
    IProgramTextReport Report {
      get {
        return CB.Controller.ActiveTextReport;
      }
    }

    //
    // ServiceCases 
    //
    [Description ("Which non-empty service cases should be included? Affects load tables. Select none to insure 'All' are reported.")]
    [Category ("Report Settings")]
    [DisplayName ("Service Cases")]
    [DialogControl]
    public string ServiceCaseList
    {
      // An empty list means no restriction, so it reads "All". One entry shows its name, and three
      // entries show "3 Service Cases".
      get { return mServiceCaseList.Count switch {
          0 => "All",
          1 => mServiceCaseList [0],
          _ => $"{mServiceCaseList.Count} Service Cases"
        };
      }
    }


    //
    // ResultCaseList
    //
    [Category ("Report Settings")]
    [DialogControl]
    [Description ("Which result cases should be included? Sort to help with selection in dialog. Select none to insure that 'All' are reported.")]
    [DisplayName ("Result Cases")]
    public string ResultCaseList
    {
      get {
        // Same summary rule as ServiceCaseList: 0 gives "All", 1 gives the name, and 5 gives "5
        // Result Cases".
        return mResultCaseList.Count switch {
          0 => "All",
          1 => mResultCaseList [0],
          _ => $"{mResultCaseList.Count} Result Cases"
        };
      }
    }

    //
    // Area
    //
    [Category ("Model Filters")]
    [Description ("Choose whether to show all, selected, or name-matched Slabs in the report.")]
    [DisplayName ("Slab Filter")]
    public ModelObjectFilter AreaFilter {
      // The current filter lives in the report, not in this object.
      get {
        return Report.Filter<Area> ();
      }
      // Compares against the getter so that reassigning the same value makes no controller call;
      // every filter and prefix setter below follows this pattern.
      set {
        if (AreaFilter != value) {
          CB.Controller.ActiveReportChangeFilter<Area> (value);
        }
      }
    }

    [Category ("Model Filters")]
    [Description ("Name filter is case-sensitive.")]
    [DisplayName ("Slab Prefix")]
    public string AreaPrefix {
      get {
        return Report.NameFilterString<Area> ();
      }
      // Prefix text is stored per object type in the report; an unchanged string is not sent
      // again.
      set {
        if (AreaPrefix != value) {
          CB.Controller.ActiveReportChangePrefix<Area> (value);
        }
      }
    }

    //
    // Plates
    //
    [Category ("Model Filters")]
    [Description ("Choose whether to show all, selected, or name-matched Plates in the report.")]
    [DisplayName ("Plate Filter")]
    public ModelObjectFilter PlateFilter {
      get {
        return Report.Filter<Plate> ();
      }
      set {
        if (PlateFilter != value) {
          CB.Controller.ActiveReportChangeFilter<Plate> (value);
        }
      }
    }

    [Category ("Model Filters")]
    [Description ("Name filter is case-sensitive.")]
    [DisplayName ("Plate Prefix")]
    public string PlatePrefix {
      get {
        return Report.NameFilterString<Plate> ();
      }
      set {
        if (PlatePrefix != value) {
          CB.Controller.ActiveReportChangePrefix<Plate> (value);
        }
      }
    }

    //
    // Point Support
    //
    [Category ("Model Filters")]
    [Description ("Choose whether to show all, selected, or name-matched Point Supports in the report.")]
    [DisplayName ("Point Support Filter")]
    public ModelObjectFilter PointSupportFilter {
      get {
        return Report.Filter<PointSupport> ();
      }
      set {
        if (PointSupportFilter != value) {
          CB.Controller.ActiveReportChangeFilter<PointSupport> (value);
        }
      }
    }

    [Category ("Model Filters")]
    [Description ("Name filter is case-sensitive.")]
    [DisplayName ("Point Support Prefix")]
    public string PointSupportPrefix {
      get {
        return Report.NameFilterString<PointSupport> ();
      }
      set {
        if (PointSupportPrefix != value) {
          CB.Controller.ActiveReportChangePrefix<PointSupport> (value);
        }
      }
    }

    //
    // Load Point
    //
    [Category ("Model Filters")]
    [Description ("Choose whether to show all, selected, or name-matched Load Points in the report.")]
    [DisplayName ("Load Point Filter")]
    public ModelObjectFilter LoadPointFilter {
      get {
        return Report.Filter<LoadPoint> ();
      }
      set {
        if (LoadPointFilter != value) {
          CB.Controller.ActiveReportChangeFilter<LoadPoint> (value);
        }
      }
    }

    [Category ("Model Filters")]
    [Description ("Name filter is case-sensitive.")]
    [DisplayName ("Load Point Prefix")]
    public string LoadPointPrefix {
      get {
        return Report.NameFilterString<LoadPoint> ();
      }
      set {
        if (LoadPointPrefix != value) {
          CB.Controller.ActiveReportChangePrefix<LoadPoint> (value);
        }
      }
    }

    //
    // Line Support
    //
    [Category ("Model Filters")]
    [Description ("Choose whether to show all, selected, or name-matched Line Supports in the report.")]
    [DisplayName ("Line Support Filter")]
    public ModelObjectFilter LineSupportFilter {
      get {
        return Report.Filter<LineSupport> ();
      }
      set {
        if (LineSupportFilter != value) {
          CB.Controller.ActiveReportChangeFilter<LineSupport> (value);
        }
      }
    }

    [Category ("Model Filters")]
    [Description ("Name filter is case-sensitive.")]
    [DisplayName ("Line Support Prefix")]
    public string LineSupportPrefix {
      get {
        return Report.NameFilterString<LineSupport> ();
      }
      set {
        if (LineSupportPrefix != value) {
          CB.Controller.ActiveReportChangePrefix<LineSupport> (value);
        }
      }
    }

    //
    // Beam
    //
    [Category ("Model Filters")]
    [Description ("Choose whether to show all, selected, or name-matched Beams in the report.")]
    [DisplayName ("Beam Filter")]
    public ModelObjectFilter BeamFilter {
      get {
        return Report.Filter<Beam> ();
      }
      set {
        if (BeamFilter != value) {
          CB.Controller.ActiveReportChangeFilter<Beam> (value);
        }
      }
    }

    [Category ("Model Filters")]
    [Description ("Name filter is case-sensitive.")]
    [DisplayName ("Beam Prefix")]
    public string BeamPrefix {
      get {
        return Report.NameFilterString<Beam> ();
      }
      set {
        if (BeamPrefix != value) {
          CB.Controller.ActiveReportChangePrefix<Beam> (value);
        }
      }
    }

    //
    // Vertex
    //
    [Category ("Model Filters")]
    [Description ("Choose whether to show all, selected, or name-matched Vertices in the report.")]
    [DisplayName ("Vertex Filter")]
    public ModelObjectFilter VertexFilter {
      get {
        return Report.Filter<Vertex> ();
      }
      set {
        if (VertexFilter != value) {
          CB.Controller.ActiveReportChangeFilter<Vertex> (value);
        }
      }
    }

    [Category ("Model Filters")]
    [Description ("Name filter is case-sensitive.")]
    [DisplayName ("Vertex Prefix")]
    public string VertexPrefix {
      get {
        return Report.NameFilterString<Vertex> ();
      }
      set {
        if (VertexPrefix != value) {
          CB.Controller.ActiveReportChangePrefix<Vertex> (value);
        }
      }
    }

    #endregion // Model Filters

    #region IXRARIX.Data.UIObject

    /// <summary>
    /// The keys are the labels offered for the filter properties; each maps to the
    /// ModelObjectFilter value it stands for.
    /// </summary>
    static readonly Dictionary<string, Enum> mDataFilterMap = new Dictionary<string, Enum> () {
      {"All",       ModelObjectFilter.ShowAll        },
      {"Selected",  ModelObjectFilter.ShowSelected   },
      {"Named",     ModelObjectFilter.ShowNameMatch  }
    };

    /// <summary>
    /// The property names are matched as literal strings, so renaming a filter property means
    /// updating this list, or it falls back to the base conversion.
    /// </summary>
    public override IReadOnlyDictionary<string, Enum> EnumConverter (string propertyName) {
      return propertyName switch {
        "AreaFilter" or
        "PlateFilter" or
        "PointSupportFilter" or
        "LoadPointFilter" or
        "LineSupportFilter" or
        "BeamFilter" or
        "VertexFilter" => mDataFilterMap,
        _ => base.EnumConverter (propertyName),
      };
    }
    /// <summary>
    /// All properties are hidden while no project is open. A filter shows only when the project has
    /// objects of its kind. For example, with beams present and BeamFilter set to ShowSelected,
    /// BeamFilter shows but BeamPrefix stays hidden.
    /// </summary>
    public override bool Visible (string propertyName, string categoryName) {
      if (CB.Controller.IsProjectOpen) {
        switch (propertyName) {
          case "AreaFilter":
            return CB.Controller.Project.Areas.Any ();
          case "PlateFilter":
            // Plates are read through Project.Model, unlike the other kinds, which come from
            // Project directly.
            return CB.Controller.Project.Model.Plates.Any ();
          case "PointSupportFilter":
            return CB.Controller.Project.PointSupports.Any ();
          case "LoadPointFilter":
            return CB.Controller.Project.LoadPoints.Any ();
          case "LineSupportFilter":
            return CB.Controller.Project.LineSupports.Any ();
          case "BeamFilter":
            return CB.Controller.Project.Beams.Any ();
          case "VertexFilter":
            return CB.Controller.Project.Vertices.Any ();
          case "AreaPrefix":
            // A prefix only matters under name matching, so it is shown only when that kind's
            // filter is ShowNameMatch and objects of that kind exist.
            return CB.Controller.Project.Areas.Any () && ModelObjectFilter.ShowNameMatch == Report.Filter<Area> ();
          case "PlatePrefix":
            return CB.Controller.Project.Model.Plates.Any () && ModelObjectFilter.ShowNameMatch == Report.Filter<Plate> ();
          case "PointSupportPrefix":
            return CB.Controller.Project.PointSupports.Any () && ModelObjectFilter.ShowNameMatch == Report.Filter<PointSupport> ();
          case "VertexPrefix":
            return CB.Controller.Project.Vertices.Any () && ModelObjectFilter.ShowNameMatch == Report.Filter<Vertex> ();
          case "LoadPointPrefix":
            return CB.Controller.Project.LoadPoints.Any () && ModelObjectFilter.ShowNameMatch == Report.Filter<LoadPoint> ();
          case "LineSupportPrefix":
            return CB.Controller.Project.LineSupports.Any () && ModelObjectFilter.ShowNameMatch == Report.Filter<LineSupport> ();
          case "BeamPrefix":
            return CB.Controller.Project.Beams.Any () && ModelObjectFilter.ShowNameMatch == Report.Filter<Beam> ();
        }
        // Properties not listed above, such as the two case lists, are always visible once a
        // project is open.
        return true;
      }
      // With no project open, everything is hidden.
      return false;
    }


    /// <summary>
    /// Only the two case-list properties open a dialog; any other name does nothing here.
    /// </summary>
    public override void ShowDialog (string propertyName) {

      if (propertyName == "ServiceCaseList") {
        // Without an active report there is nothing to filter, so no dialog is opened.
        if (Report == null) return;

        // The dialog is given a table of service cases plus the cached list, which serves as its
        // selection.
        var dlg = new MultipleSelectionTableDialog ("Select Load Cases", "Select load cases to report:", new ServiceCaseTable (), mServiceCaseList);
        var result = dlg.ShowDialog ();
        // ShowDialog returns a nullable bool; only an explicit true commits the list to the
        // controller, while false or null leaves the report's filter unchanged.
        if (result.HasValue && result.Value) {
          CB.Controller.ActiveReportServiceCaseFilter (mServiceCaseList);
        }
      } else if (propertyName == "ResultCaseList") {
        if (Report == null) return;

        // Mirrors the service-case branch, using a result-case table and the cached result list.
        var dlg = new MultipleSelectionTableDialog ("Select Result Cases", "Select result cases to report:", new ResultCaseTable (), mResultCaseList);
        var result = dlg.ShowDialog ();
        if (result.HasValue && result.Value) {
          // On confirm, the same list passed to the dialog is sent to the controller as the new
          // result-case filter.
          CB.Controller.ActiveReportResultCaseFilter (mResultCaseList);
        }
      }
    }
    #endregion
  }
}
