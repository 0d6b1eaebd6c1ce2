/*
 * Presents the visible result case as a single-object inspector, followed by the location-based
 * plate result properties. TryConstruct and GetUIObjects both wrap the visible case only while a
 * project is open, giving either one object or none. HandleChange rebuilds when the inspected case
 * is no longer the visible one. Otherwise it marks the categories invalid for unit changes and
 * refreshes in place.
 */
namespace IXRARIX.ConcreteBending.Inspectors.Results
{
  using System.Collections.Generic;
  using System.Linq;
  using IXRARIX.Data;
  using IXRARIX.ConcreteBending.Data;
  using IXRARIX.ConcreteBending.Data.Results;
  using static IXRARIX.ConcreteBending.Management.CB;
  using IXRARIX.ConcreteBending.Filters;
  using IXRARIX.ConcreteBending.Management.ViewModels.Results;
  using ChangeType = IXRARIX.Data.Management.ChangeType;


  public class ResultCaseInspector : BaseInspector<UIResultCase>
  {
    public static ResultCaseInspector TryConstruct()
    {
      UIResultCase uiResult = GetResults();
      if (uiResult != null)
        return new ResultCaseInspector(uiResult);
      else
        return null;
    }

    private static UIResultCase GetResults()
    {
      ResultCase rc = ResultFilter.Filter.VisibleResultCase;
      if (Controller.IsProjectOpen && rc != null)
      {
        return new UIResultCase(rc);
      }
      return null;
    }

    public ResultCaseInspector(UIResultCase uiResultCase)
      : base(uiResultCase)
    {
    }

    protected override IEnumerable<UIResultCase> GetUIObjects()
    {
      // The set holds at most one object, the wrapped visible result case.
      UIResultCase uiAll = GetResults();
      if (uiAll != null)
        return new UIResultCase[] { uiAll };
      return Enumerable.Empty<UIResultCase>();
    }

    public override bool HandleChange(Change changeInfo)
    {
        if(mObjects[0].WrappedCase != ResultFilter.Filter.VisibleResultCase) //this can happen when the user switches active result but the tree structure hasn't been updated
            return ResetObjects();
        
      // Only unit changes mark the categories invalid; every other change just refreshes.
      if (changeInfo.Type == ChangeType.Units)
        this.OnCategoriesInvalid();     
      this.Refresh();
      return true;
    }

    protected override List<IXRARIXPropertyInfo> InspectorItems()
    {
      // A new location object is made each time items are built; its values come from the shared
      // static location, and each of its updates refreshes this whole inspector.
      PlateResultsAtLocation locationResults = new PlateResultsAtLocation(_ => this.Refresh());

      List<IXRARIXPropertyInfo> inspectorItems = base.InspectorItems();
      inspectorItems.AddRange(locationResults.BrowsableProperties());
      return inspectorItems;
    }

    protected override bool CategoryStartsExpanded(string categoryName)
    {
      // The location results category starts collapsed; every other category follows the base
      // rule.
      if (categoryName == PlateResultsAtLocation.CATEGORY_NAME)
      {
        return false;
      }
      else
      {
        return base.CategoryStartsExpanded(categoryName);
      }
    }
  }
}
