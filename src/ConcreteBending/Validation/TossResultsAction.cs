/*
 * Validation command that deletes every analysis result from the open project and ignores its
 * tokens.
 */
using IXRARIX.UI.Validation;
using static IXRARIX.ConcreteBending.Management.CB;
using System.Collections.Generic;

namespace IXRARIX.ConcreteBending.Validation
{
  public class TossResultsAction : SynchronousActionCommand
  {
    public TossResultsAction() : base("TossResults")
    {
    }

    protected override string Validate(IReadOnlyList<string> tokens)
    {
      Controller.DeleteAllResults();

      // Null reports no failure.
      return null; // nothing of interest
    }
  }
}
