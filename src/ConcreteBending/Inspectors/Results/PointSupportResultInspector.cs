/*
 * Shows results for the point supports selected in the visible result case. TryConstruct builds
 * the inspector only if at least one is selected, and GetUIObjects repeats that query whenever the
 * base rebuilds. HandleChange rebuilds the whole list on any change. InspectorItems points each
 * wrapper's categories-invalid callback at this inspector and wraps all selections in one combined
 * UIPointSupportResult, then lists its browsable properties. With more than one selection, the
 * individual Name is dropped and a read-only, comma-separated entry of names is inserted first.
 */
namespace IXRARIX.ConcreteBending.Inspectors.Results
{
  using System.Collections.Generic;
  using System.Linq;
  using IXRARIX.ConcreteBending.Management.ViewModels.Results;
  using IXRARIX.Data;
  using static IXRARIX.ConcreteBending.Management.CB;
  using IXRARIX.ConcreteBending.Data;
  using IXRARIX.ConcreteBending.Data.Results;
  using IXRARIX.ConcreteBending.Filters;

  public class PointSupportResultInspector : BaseInspector<UIPointSupportResult>
  {
    public static PointSupportResultInspector TryConstruct()
    {
      IEnumerable<UIPointSupportResult> uiPointSupportResults = GetUIPointSupportResults();
      if (uiPointSupportResults.Any())
        return new PointSupportResultInspector(uiPointSupportResults);
      else
        return null;
    }

    private static IEnumerable<UIPointSupportResult> GetUIPointSupportResults()
    {
      ResultCase currentResultCase = ResultFilter.Filter.VisibleResultCase;
      if (Controller.IsProjectOpen && currentResultCase != null)
      {
        // ToList takes the selection as it stands now; later selection changes reach the inspector
        // only through a rebuild.
        return currentResultCase.PointSupportResults.Where(d => d.IsSelected).Select(d => new UIPointSupportResult(d)).ToList();
      }

      return Enumerable.Empty<UIPointSupportResult>();
    }

    public PointSupportResultInspector(UIPointSupportResult uiPointSupportResult)
      : base(uiPointSupportResult)
    {
    }

    public PointSupportResultInspector(IEnumerable<UIPointSupportResult> uiPointSupportResult)
      : base(uiPointSupportResult)
    {            
    }

    protected override IEnumerable<UIPointSupportResult> GetUIObjects()
    {
      return GetUIPointSupportResults();
    }

    public override bool HandleChange(Change changeInfo)
    {
      // No change is applied in place; the wrappers are always rebuilt from the current selection.
      return this.ResetObjects();
    }

    protected override List<IXRARIXPropertyInfo> InspectorItems()
    {
      List<IXRARIXPropertyInfo> items = new List<IXRARIXPropertyInfo>();

      if (mObjects.Count > 0)
      {
        ResultCase currentResultCase = ResultFilter.Filter.VisibleResultCase;

        foreach (UIPointSupportResult uing in mObjects)
          uing.CategoriesInvalid = this.OnCategoriesInvalid;      

        // The combined wrapper spans every selected support and supplies the property list shown.
        UIPointSupportResult uiNodeResult = new UIPointSupportResult(mObjects);
        foreach (IXRARIXPropertyInfo p in uiNodeResult.BrowsableProperties())
        {
          // Name is kept only for a single selection; with several, the joined names entry below
          // replaces it.
          if (p.ID != nameof(uiNodeResult.Name) || mObjects.Count == 1) // p.ID is the property name
          {
            items.Add(p);
          }
        }
        if (mObjects.Count > 1)
        {
            string names = "";
            // Supports S1 and S2 give "S1, S2"; a single support never reaches this loop.
            for(int i = 0; i < mObjects.Count; i++)
            {
              names += mObjects[i].Name;
              if(i < mObjects.Count - 1)
                names += ", ";
            }
            ReadOnlyPropertyInfo namesInfo = new ReadOnlyPropertyInfo("PointSupport", "Point Support", "The currently selected results", "Selected", names);
            // Inserting at index 0 puts the list of names ahead of the result properties.
            items.Insert(0, namesInfo);
        }
      }

      return items;
    }
  }
}
