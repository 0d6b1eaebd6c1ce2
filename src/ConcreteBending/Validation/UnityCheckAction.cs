/*
 * Validation command that fails when the project has no design info, or when its design task
 * reported an error, and then returns that error's heading. Otherwise it returns null.
 */
using System.Collections.Generic;
using static IXRARIX.ConcreteBending.Management.CB;
using IXRARIX.Core.Pipeline;
using IXRARIX.UI.Validation;

namespace IXRARIX.ConcreteBending.Validation
{
  public class UnityCheckAction : SynchronousActionCommand
  {
    public UnityCheckAction() : base("UnityCheck")
    {
    }

    protected override string Validate(IReadOnlyList<string> tokens)
    {
      if (DesignInfo == null)
      {
        return "No design checks to validate.";
      }

      if (DesignInfo.HasError == false)
      {
        return null;
      }

      return "Design checks failed. " + DesignInfo.Error.Heading;
    }

    /// <summary>
    /// Read from the current project on each access.
    /// </summary>
    private static TaskInfo DesignInfo => Controller.Project.DesignInfo;
  }
}
