/*
 * Postpones enveloping a sequence of ranges until one of its values is first read. Each overridden
 * getter calls OnValuesRequested, which computes the envelope once and stores it through
 * AssignValues. After that, the base getters return the stored values.
 */
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;

namespace IXRARIX.Core.Engineering.Results
{
  public class DeferredResultRange : ResultRange
  {
    /// <summary>
    /// Replaced with a materialized list on first use, so the source sequence is enumerated only
    /// once.
    /// </summary>
    private IEnumerable<ResultRange> mToEnvelope;
    private bool mHaveExecuted;

    public DeferredResultRange(IEnumerable<ResultRange> toEnvelope) {
      Debugging.AssertObject(toEnvelope, "toEnvelope sent to DeferredResultRange");
      mToEnvelope       = toEnvelope;
      mHaveExecuted = false;
    }

    public override double Max
    {
      get {
        OnValuesRequested();
        return base.Max;
      }
    }

    public override double Min
    {
      get {
        OnValuesRequested();
        return base.Min;
      }
    }

    public override ETUnit Unit
    {
      get {
        OnValuesRequested();
        return base.Unit;
      }
    }

    public override string MaxID
    {
      get {
        OnValuesRequested();
        return base.MaxID;
      }
    }

    public override string MinID
    {
      get {
        OnValuesRequested();
        return base.MinID;
      }
    }

    private void OnValuesRequested() {
      if (!mHaveExecuted) {
        mHaveExecuted = true;
        mToEnvelope   = mToEnvelope.ToList();
        // Folds the ranges pairwise with Envelope; for example, three ranges become (r1 enveloped
        // with r2) enveloped with r3. An empty input yields a zero, unitless range with id
        // "empty", since Aggregate without a seed would throw on an empty list.
        var env       = mToEnvelope.Any() ? mToEnvelope.Aggregate((r1, r2) => r1.Envelope(r2)) : new ResultRange(0, ETUnit.UNITLESS_UNIT, "empty");
        AssignValues(env);
      }
    }
  }
}
