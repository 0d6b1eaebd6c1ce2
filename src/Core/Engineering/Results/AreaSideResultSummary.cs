/*
 * Envelopes a set of side results into thirteen result ranges kept by index in the inherited
 * mResults array. The slots hold four per-side ranges, four resultants, four per-length averages
 * and the overturning moment. Each group of four lists axial, in-plane shear, flexural moment and
 * flexural shear in that order. The read-only properties only return fixed slots, so the indices
 * written in the constructor and read by the properties must stay in step.
 */
using System;
using System.Collections.Generic;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;

namespace IXRARIX.Core.Engineering.Results
{
  public class AreaSideResultSummary : ResultSummary
  {
    public AreaSideResultSummary(AreaSideResultSummary toCopy)
      : base(toCopy) { }

    /// <summary>
    /// Builds a summary from several existing ones. The count 13 passed to the base must match the
    /// slots filled below and read by the properties.
    /// </summary>
    public AreaSideResultSummary(IEnumerable<AreaSideResultSummary> sums)
      : base(sums, 13) { }

    /// <summary>
    /// results goes to thirteen separate SelectResult calls, one per slot, so the same sequence is
    /// walked repeatedly.
    /// </summary>
    public AreaSideResultSummary(IEnumerable<ISideResult> results)
      : base(13) {
      var ipas  = results.SelectResult(r => r.Range(SideUnitResult.Axial));
      var ishea = results.SelectResult(r => r.Range(SideUnitResult.InplaneShear));
      var fm    = results.SelectResult(r => r.Range(SideUnitResult.FlexuralMoment));
      var fs    = results.SelectResult(r => r.Range(SideUnitResult.FlexuralShear));

      // Slots 0 to 3 envelope each side's own range for the quantity, keeping whatever unit and id
      // Range supplies.
      mResults[0] = ResultRange.Envelope(ipas);
      mResults[1] = ResultRange.Envelope(ishea);
      mResults[2] = ResultRange.Envelope(fm);
      mResults[3] = ResultRange.Envelope(fs);

      // Resultants are totals per side, so they are tagged with force or moment units. The side
      // name becomes the range id, so a MaxID or MinID names the governing side.
      var ipasr  = results.SelectResult(r => new ResultRange(r.Resultant(SideUnitResult.Axial),          ETUnit.FORCE_UNIT,   r.SideName));
      var isheax = results.SelectResult(r => new ResultRange(r.Resultant(SideUnitResult.InplaneShear),  ETUnit.FORCE_UNIT,   r.SideName));
      var fmax   = results.SelectResult(r => new ResultRange(r.Resultant(SideUnitResult.FlexuralMoment), ETUnit.MOMENT_UNIT,  r.SideName));
      var fsx    = results.SelectResult(r => new ResultRange(r.Resultant(SideUnitResult.FlexuralShear),  ETUnit.FORCE_UNIT,   r.SideName));

      mResults[4] = ResultRange.Envelope(ipasr);
      mResults[5] = ResultRange.Envelope(isheax);
      mResults[6] = ResultRange.Envelope(fmax);
      mResults[7] = ResultRange.Envelope(fsx);

      // Averages are per unit length, hence the linear force and linear moment units on slots 8 to
      // 11.
      var ipa  = results.SelectResult(r => new ResultRange(r.Average(SideUnitResult.Axial),          ETUnit.LINEAR_FORCE_UNIT,  r.SideName));
      var ishe = results.SelectResult(r => new ResultRange(r.Average(SideUnitResult.InplaneShear),  ETUnit.LINEAR_FORCE_UNIT,  r.SideName));
      var fma  = results.SelectResult(r => new ResultRange(r.Average(SideUnitResult.FlexuralMoment), ETUnit.LINEAR_MOMENT_UNIT, r.SideName));
      var fsa  = results.SelectResult(r => new ResultRange(r.Average(SideUnitResult.FlexuralShear),  ETUnit.LINEAR_FORCE_UNIT,  r.SideName));

      mResults[8] = ResultRange.Envelope(ipa);
      mResults[9] = ResultRange.Envelope(ishe);
      mResults[10] = ResultRange.Envelope(fma);
      mResults[11] = ResultRange.Envelope(fsa);

      // The overturning moment is one value per side, enveloped into slot 12, the last of the
      // thirteen.
      var overTurn = results.SelectResult(r => new ResultRange(r.OverturningMoment, ETUnit.MOMENT_UNIT, r.SideName));

      mResults[12] = ResultRange.Envelope(overTurn);
    }

    /// <summary>
    /// Properties map one-to-one onto slots 0 to 12; moving a slot in the constructor changes what
    /// they return.
    /// </summary>
    public ResultRange InPlaneAxial {
      get { return mResults[0]; }
    }

    public ResultRange InPlaneShear {
      get { return mResults[1]; }
    }

    public ResultRange FlexuralMoment {
      get { return mResults[2]; }
    }

    public ResultRange FlexuralShear {
      get { return mResults[3]; }
    }

    public ResultRange InPlaneAxialResultant {
      get { return mResults[4]; }
    }

    public ResultRange InPlaneShearResultant {
      get { return mResults[5]; }
    }

    public ResultRange FlexuralMomentResultant {
      get { return mResults[6]; }
    }

    public ResultRange FlexuralShearResultant {
      get { return mResults[7]; }
    }

    public ResultRange InPlaneAxialAverage {
      get { return mResults[8]; }
    }

    public ResultRange InPlaneShearAverage {
      get { return mResults[9]; }
    }

    public ResultRange FlexuralMomentAverage {
      get { return mResults[10]; }
    }

    public ResultRange FlexuralShearAverage {
      get { return mResults[11]; }
    }

    public ResultRange OverturningMoment {
      get { return mResults[12]; }
    }
  }
}
