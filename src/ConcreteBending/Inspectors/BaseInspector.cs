using System;
using System.Collections.Generic;
using System.Linq;
using IXRARIX.ConcreteBending.Data.Structure.Model;
using static IXRARIX.ConcreteBending.Management.CB;
using IXRARIX.ConcreteBending.Management.ViewModels.Model;
using IXRARIX.Data;
using IXRARIX.UI.Inspector;
using Change = IXRARIX.ConcreteBending.Data.Change;
using ChangeType = IXRARIX.Data.Management.ChangeType;

namespace IXRARIX.ConcreteBending.Inspectors
{
  /// <summary>
  /// The base class of an inspecotor that allows you to modify properties of ui objects.
  /// </summary>
  public abstract class BaseInspector : Inspector
  {
    /// <summary>
    /// Reset the objects being inspected based on the current factory.
    /// </summary>
    protected abstract bool ResetObjects();

    /// <summary>
    /// Handles the given change of the project.
    /// </summary>
    /// <param name="change"></param>
    /// <returns></returns>
    public virtual bool HandleChange(Change change)
    {
      // Returning false from ResetObjects signals that nothing is left to inspect.
      switch (change.Type)
      {
        case ChangeType.Data:
          // Deletions may remove inspected objects, so a plain refresh is not enough.
          if (change.IncludedDelete)
          {
            return ResetObjects();
          }

          Refresh();
          return true;

        case ChangeType.Criteria:
          Refresh();
          return true;

        // These changes do not alter the inspected properties, so nothing is done.
        case ChangeType.Save:
        case ChangeType.StabilityDone:
        case ChangeType.MeshingDone:
        case ChangeType.MemberMeshingDone:
        case ChangeType.AreaLoadsDone:
        case ChangeType.AnalysisDone:
        case ChangeType.DesignDone:
          return true;

        default:
          return ResetObjects();
      }
    }

    protected static void MemberMove(IEnumerable<IUIMember> members)
    {
      var moves = new List<MemberMove>();

      foreach (var member in members)
      {
        // Only one end is moved per member, and Location1 takes priority when both ends have
        // templates.
        if (member.Location1.Template != null)
        {
          moves.Add(new MemberMove(member.WrappedMember, true, member.Location1.Template));
        }
        else if (member.Location2.Template != null)
        {
          moves.Add(new MemberMove(member.WrappedMember, false, member.Location2.Template));
        }
      }

      // Skips the controller call entirely when no member has a template.
      if (moves.Any())
      {
        Controller.MoveMembers(moves);
      }
    }
  }

  /// <summary>
  /// The base class of an inspecotor that allows you to modify properties of ui objects.
  /// </summary>
  public abstract class BaseInspector<T> : BaseInspector
    where T : UIObject
  {
    protected readonly List<T> mObjects;

    /// <summary>
    /// Construct a new inspector for multi selection.
    /// </summary>
    protected BaseInspector(IEnumerable<T> uiObjects) : base()
    {
      // Copies the input so later changes to the caller's sequence do not affect this inspector.
      mObjects = uiObjects.ToList();
    }

    /// <summary>
    /// Construct a new inspector for single selection.
    /// </summary>
    protected BaseInspector(T uiObject) : base()
    {
      mObjects = new List<T>() { uiObject };
    }

    protected override bool ResetObjects()
    {
      // Cleared first, so an empty result leaves the inspector holding no objects.
      mObjects.Clear();

      // The result is enumerated twice below, once by Any and once by AddRange.
      var uis = GetUIObjects();

      if (uis.Any())
      {
        mObjects.AddRange(uis);

        // Categories are invalidated before the refresh because the object set may have changed
        // type or count.
        OnCategoriesInvalid();
        Refresh();
        return true;
      }

      return false;
    }

    protected abstract IEnumerable<T> GetUIObjects();

    protected override IEnumerable<UIObject> Objects => mObjects;
  }
}
