using IXRARIX.ConcreteBending.Controls;
using IXRARIX.ConcreteBending.Inspectors.Load;
using IXRARIX.ConcreteBending.Inspectors.Model;
using System;
using System.Collections.Generic;

namespace IXRARIX.ConcreteBending.Inspectors
{
  /// <summary>
  /// The inspector to modify a subset of the selected objects.
  /// </summary>
  public class ModifyInspector : SelectionInspector
  {
    /// <summary>
    /// Order matters if the base tries each factory in turn; each TryConstruct returns null when
    /// its inspector does not apply.
    /// </summary>
    private static IEnumerable<Func<BaseInspector>> smInspectorFactories;

    /// <summary>
    /// Built once per AppDomain and shared by every ModifyInspector instance.
    /// </summary>
    static ModifyInspector()
    {
      smInspectorFactories = new List<Func<BaseInspector>>()
      {
        BeamInspector.TryConstruct,
        LineSupportInspector.TryConstruct,
        AreaInspector.TryConstruct,
        VertexInspector.TryConstruct,
        PointSupportInspector.TryConstruct,
        LoadPointInspector.TryConstruct,
        NodeLoadInspector.TryConstruct,
        MemberLoadInspector.TryConstruct,
        AreaLoadInspector.TryConstruct,
        ColumnLineInspector.TryConstruct,
        SettingsInspector.TryConstruct
      };
    }

    /// <summary>
    /// Default constructor.
    /// </summary>
    public ModifyInspector()
    {
    }

    /// <summary>
    /// The display name of the inpsector.
    /// </summary>
    protected override string DisplayName => "Modify";

    /// <summary>
    /// The Category of the inspector.
    /// </summary>
    protected override string Category => "Modify";

    /// <summary>
    /// A descriptino of teh inspector.
    /// </summary>
    protected override string Description => "Select a subset of the graphically selected objects you would like to modify in the Project Manager";

    /// <summary>
    /// The factories to construct each supported inspector.
    /// </summary>
    protected override IEnumerable<Func<BaseInspector>> InspectorFactories => smInspectorFactories;
  }
}
