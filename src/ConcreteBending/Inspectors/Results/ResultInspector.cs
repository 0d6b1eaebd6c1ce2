/*
 * Defines the Results selection inspector through its display name, category, description and the
 * inspector factories it offers. The factories sit in one static list shared by every instance.
 * Each shown factory returns null when nothing in the visible result case applies to it.
 */
namespace IXRARIX.ConcreteBending.Inspectors.Results
{
  using System;
  using System.Collections.Generic;
  using IXRARIX.ConcreteBending.Controls;
  using IXRARIX.UI.Inspector;
  using IXRARIX.ConcreteBending.Management.ViewModels.Results;
  using IXRARIX.ConcreteBending.Filters;

  public class ResultInspector : SelectionInspector
  {
    /// <summary>
    /// Each entry is a TryConstruct method group, and the list is built once for the type.
    /// </summary>
    private static IEnumerable<Func<BaseInspector>> smInspectorFactories = new List<Func<BaseInspector>>()
    {
       LineSupportResultInspector.TryConstruct,
       MemberResultInspector.TryConstruct,
       PlateResultInspector.TryConstruct,
       PointSupportResultInspector.TryConstruct,
       ResultCaseInspector.TryConstruct,
    };

    protected override string DisplayName
    {
      get
      {
        return "Results";
      }
    }

    protected override string Category
    {
      get
      {
        return "Results";
      }
    }

    protected override string Description
    {
      get
      {
        return "Select a subset of the graphically selected objects you would like to view results for in the Project Manager";
      }
    }

    protected override IEnumerable<Func<BaseInspector>> InspectorFactories
    {
      get
      {
        return smInspectorFactories;
      }
    }
  }
}
