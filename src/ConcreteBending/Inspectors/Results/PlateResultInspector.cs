/*
 * Shows results for the plates selected in the visible result case, rebuilding its wrapper list on
 * every change. TryConstruct returns null when no plate result is selected, so no inspector is
 * made. InspectorItems points each wrapper's categories-invalid callback at this inspector and
 * builds one combined UIPlateResult over all selected wrappers. It then takes that object's
 * browsable properties. When several plates are selected, the single plate name is dropped and a
 * read-only, comma-separated list of names is put first.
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

  public class PlateResultInspector : BaseInspector<UIPlateResult>
  {
    public static PlateResultInspector TryConstruct()
    {
      IEnumerable<UIPlateResult> uiPlateResults = GetUIPlates();
      if (uiPlateResults.Any())
        return new PlateResultInspector(uiPlateResults);
      else
        return null;
    }

    private static IEnumerable<UIPlateResult> GetUIPlates()
    {
      ResultCase currentResultCase = ResultFilter.Filter.VisibleResultCase;
      if (Controller.IsProjectOpen && currentResultCase != null)
      {
        return currentResultCase.PlateResults.Where(d => d.IsSelected).Select(d => new UIPlateResult(d)).ToList();
      }

      return Enumerable.Empty<UIPlateResult>();
    }

    public PlateResultInspector(UIPlateResult uiPlateResult)
      : base(uiPlateResult)
    {
    }

    public PlateResultInspector(IEnumerable<UIPlateResult> uiPlateResults)
      : base(uiPlateResults)
    {
    }

    protected override IEnumerable<UIPlateResult> GetUIObjects()
    {
        return GetUIPlates();        
    }

    public override bool HandleChange(Change changeInfo)
    {
      // Any change rebuilds the wrappers from the current selection and result case; nothing is
      // updated in place.
      return this.ResetObjects();
    }

    protected override List<IXRARIXPropertyInfo> InspectorItems()
    {
      List<IXRARIXPropertyInfo> items = new List<IXRARIXPropertyInfo>();

      if (mObjects.Count > 0)
      {
        foreach (UIPlateResult upr in mObjects)
          upr.CategoriesInvalid = this.OnCategoriesInvalid;
        
        UIPlateResult uiPlateResult = new UIPlateResult(mObjects, false, null);
        foreach (IXRARIXPropertyInfo p in uiPlateResult.BrowsableProperties())
        {
          // With two or more plates the single-name field is left out, and the joined list built
          // below takes its place.
          if (p.ID != nameof(uiPlateResult.PlateName) || mObjects.Count == 1) // p.ID is the property name
          {
            items.Add(p);
          }
        }
        if (mObjects.Count > 1)
        {
            string platenames = "";
            // Plates named P1, P2 and P3 give "P1, P2, P3"; no separator follows the last name.
            for(int i = 0; i < mObjects.Count; i++)
            {
              platenames += mObjects[i].PlateName;
              if(i < mObjects.Count - 1)
                platenames += ", ";
            }
            ReadOnlyPropertyInfo platenamesInfo = new ReadOnlyPropertyInfo("Plates", "Plates", "The currently selected results", "Selected", platenames);
            // Index 0 puts the list of names ahead of every result property.
            items.Insert(0, platenamesInfo);
        }
      }

      return items;
    }
  }

}
