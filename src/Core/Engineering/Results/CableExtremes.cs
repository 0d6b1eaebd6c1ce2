/*
 * Holds five cable result ranges in fixed slots 0 to 4 of the inherited mResults array: axial
 * force, stress, and local DX, DY and DZ displacements. The ranges can be passed in directly,
 * copied, merged from other summaries, or enveloped from cable results. The properties read those
 * same slots.
 */
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.Utility;

namespace IXRARIX.Core.Engineering.Results
{
  public class CableExtremes : ResultSummary
  {
    /// <summary>
    /// Takes ready-made ranges in slot order. Each is checked with Debugging.AssertObject and then
    /// stored as given.
    /// </summary>
    public CableExtremes(ResultRange fx, ResultRange fa, ResultRange dx, ResultRange dy, ResultRange dz)
      : base(5) {
      Debugging.AssertObject(fx, "fx sent to CableResultSummary");
      Debugging.AssertObject(fa, "fa sent to CableResultSummary");
      Debugging.AssertObject(dx, "dx sent to CableResultSummary");
      Debugging.AssertObject(dy, "dy sent to CableResultSummary");
      Debugging.AssertObject(dz, "dz sent to CableResultSummary");
      mResults[0] = fx;
      mResults[1] = fa;
      mResults[2] = dx;
      mResults[3] = dy;
      mResults[4] = dz;
    }

    public CableExtremes(CableExtremes toCopy)
      : base(toCopy) { }

    public CableExtremes(IEnumerable<CableExtremes> sums)
      : base(sums, 5) { }

    /// <summary>
    /// Uses LINQ Select rather than SelectResult, so each projection is a lazy sequence that is
    /// only evaluated when ResultRange.Envelope enumerates it.
    /// </summary>
    public CableExtremes(IEnumerable<ICableResult> results)
      : base(5) {
      // The five GetRange keys line up with slots 0 to 4, which Fx, Fa, Dx, Dy and Dz read back.
      var fxs = results.Select(r => r.GetRange(CableResults.Force));
      var fas = results.Select(r => r.GetRange(CableResults.Stress));
      var dxs = results.Select(r => r.GetRange(CableResults.LocalDX));
      var dys = results.Select(r => r.GetRange(CableResults.LocalDY));
      var dzs = results.Select(r => r.GetRange(CableResults.LocalDZ));

      mResults[0] = ResultRange.Envelope(fxs);
      mResults[1] = ResultRange.Envelope(fas);
      mResults[2] = ResultRange.Envelope(dxs);
      mResults[3] = ResultRange.Envelope(dys);
      mResults[4] = ResultRange.Envelope(dzs);
    }

    public ResultRange Fx {
      get { return mResults[0]; }
    }

    public ResultRange Fa {
      get { return mResults[1]; }
    }

    public ResultRange Dx {
      get { return mResults[2]; }
    }

    public ResultRange Dy {
      get { return mResults[3]; }
    }

    public ResultRange Dz {
      get { return mResults[4]; }
    }
  }
}
