/*
 * Shows the selected node loads of the visible service load case in an inspector and turns edits
 * made there into load modifications. The static factory wraps each selected load in a UIPointLoad
 * and builds an inspector only when at least one exists. GetUIObjects reruns the same query
 * whenever the base needs the set again. When edits arrive, each wrapper with a template becomes
 * an original-to-template pair. The pairs then either go to the controller as one modification
 * set, or, in build-only mode, each wrapper is repointed at its template.
 */
namespace IXRARIX.ConcreteBending.Inspectors.Load
{
  using System.Linq;
  using System.Collections.Generic;
  using IXRARIX.UI.Inspector;
  using IXRARIX.Data;
  using static IXRARIX.ConcreteBending.Management.CB;
  using IXRARIX.ConcreteBending.Data.Loads;
  using IXRARIX.ConcreteBending.Data;
  using IXRARIX.ConcreteBending.Filters;
  using IXRARIX.ConcreteBending.Management.ViewModels.Loads;

  public class NodeLoadInspector : BaseInspector<UIPointLoad>
  {
    /// <summary>
    /// When true, edits only repoint wrappers and never reach the controller; TryConstruct passes
    /// false.
    /// </summary>
    private bool mJustBuild;

    public static NodeLoadInspector TryConstruct()
    {
      var uiNodeLoads = GetUINodeLoads();
      if (uiNodeLoads.Any())
        return new NodeLoadInspector(uiNodeLoads, false);
      else
        return null;
    }

    private static IEnumerable<UIPointLoad> GetUINodeLoads()
    {
      LoadCase currentLoadCase = ModelFilter.Filter.VisibleServiceCase;
      if (Controller.IsProjectOpen && currentLoadCase != null)
      {
        // ToList takes the selection as it stands now, so the factory's Any check runs over a
        // fixed list.
        return currentLoadCase.NodeLoads.Where(d => d.IsSelected).Select(d => new UIPointLoad(d)).ToList();
      }

      return Enumerable.Empty<UIPointLoad>();
    }

    public NodeLoadInspector(IEnumerable<UIPointLoad> uiNodeLoads, bool justBuild)
      : base(uiNodeLoads)
    {
      mJustBuild = justBuild;
    }

    protected override IEnumerable<UIPointLoad> GetUIObjects()
    {
      return GetUINodeLoads();
    }

    public override void OnObjectsModified()
    {
      ModificationSet<PointLoad> modifications = InspectorUtilites.CollectModifiedObjects<PointLoad, UIPointLoad>(mObjects, this.GetPair);
      if (modifications.Count > 0)
      {
        if (mJustBuild)
        {
          foreach (var pair in modifications)
          {
            // The wrapper is matched by reference to the pair's original load, and a pair with no
            // matching wrapper is skipped.
            UIPointLoad ui = mObjects.FirstOrDefault(bm => bm.WrappedLoad == pair.Original);
            if (ui != null)
              ui.WrappedLoad = pair.Template;
          }
        }
        else
        {
          Controller.ModifyLoads(modifications);
        }
      }
      base.OnObjectsModified();
    }

    private ModificationPair<PointLoad> GetPair(UIPointLoad uiLoad)
    {
      // A wrapper with no template gives null instead of a pair.
      if (uiLoad != null && uiLoad.Template != null)
        return new ModificationPair<PointLoad>(uiLoad.WrappedLoad, uiLoad.Template);
      else
        return null;
    }

    protected override void RefreshInspectorLevelItems()
    {
      base.RefreshInspectorLevelItems();
    }
  }
}
