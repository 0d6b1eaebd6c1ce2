/*
 * Envelopes global DX, DY and DZ displacements into three ranges in slots 0 to 2 of the inherited
 * mResults array. Constructors accept ready ranges, three values for one id, other summaries,
 * node, member, plate or cable results, or three range sequences. Each maps its source onto the
 * same three slots, which the DX, DY and DZ properties read. Envelope combines two summaries by
 * passing both to the summaries constructor.
 */
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;

namespace IXRARIX.Core.Engineering.Results
{
  public class GlobalDisplacementSummary : ResultSummary
  {
    /// <summary>
    /// Ranges are asserted non-null and stored in X, Y, Z order.
    /// </summary>
    public GlobalDisplacementSummary(ResultRange dx, ResultRange dy, ResultRange dz)
      : base(3) {
      Debugging.AssertObject(dx, "dx sent to GlobalDisplacementSummary");
      Debugging.AssertObject(dy, "dy sent to GlobalDisplacementSummary");
      Debugging.AssertObject(dz, "dz sent to GlobalDisplacementSummary");
      mResults[0] = dx;
      mResults[1] = dy;
      mResults[2] = dz;
    }

    /// <summary>
    /// Wraps three scalar displacements as single-value ranges, all tagged with the small length
    /// unit and the same id.
    /// </summary>
    public GlobalDisplacementSummary(double dx, double dy, double dz, string id)
      : base(3) {
      var dxr = new ResultRange(dx, ETUnit.LENGTH_SMALL_UNIT, id);
      var dyr = new ResultRange(dy, ETUnit.LENGTH_SMALL_UNIT, id);
      var dzr = new ResultRange(dz, ETUnit.LENGTH_SMALL_UNIT, id);

      mResults[0] = dxr;
      mResults[1] = dyr;
      mResults[2] = dzr;
    }

    public GlobalDisplacementSummary(GlobalDisplacementSummary toCopy)
      : base(toCopy) { }

    public GlobalDisplacementSummary(IEnumerable<GlobalDisplacementSummary> sums)
      : base(sums, 3) { }

    /// <summary>
    /// Node displacements are single values per degree of freedom, so each becomes a range named
    /// after its node before enveloping.
    /// </summary>
    public GlobalDisplacementSummary(IEnumerable<INodeResult> results)
      : base(3) {
      var dxs = results.SelectResult(d => new ResultRange(d.Displacement(GlobalDOF.DX), ETUnit.LENGTH_SMALL_UNIT, d.NodeName));
      var dys = results.SelectResult(d => new ResultRange(d.Displacement(GlobalDOF.DY), ETUnit.LENGTH_SMALL_UNIT, d.NodeName));
      var dzs = results.SelectResult(d => new ResultRange(d.Displacement(GlobalDOF.DZ), ETUnit.LENGTH_SMALL_UNIT, d.NodeName));

      mResults[0] = ResultRange.Envelope(dxs);
      mResults[1] = ResultRange.Envelope(dys);
      mResults[2] = ResultRange.Envelope(dzs);
    }

    /// <summary>
    /// Members already report global displacement ranges, so these are enveloped as GetRange
    /// returns them.
    /// </summary>
    public GlobalDisplacementSummary(IEnumerable<IMemberResult> results)
      : base(3) {
      var dxs = results.SelectResult(d => d.GetRange(MemberDisplacement.GlobalDX));
      var dys = results.SelectResult(d => d.GetRange(MemberDisplacement.GlobalDY));
      var dzs = results.SelectResult(d => d.GetRange(MemberDisplacement.GlobalDZ));

      mResults[0] = ResultRange.Envelope(dxs);
      mResults[1] = ResultRange.Envelope(dys);
      mResults[2] = ResultRange.Envelope(dzs);
    }

    /// <summary>
    /// Plates follow the same pattern using the PlateDisplacement global axes.
    /// </summary>
    public GlobalDisplacementSummary(IEnumerable<IPlateResult> results)
      : base(3) {
      var dxs = results.SelectResult(d => d.GetRange(PlateDisplacement.GlobalX));
      var dys = results.SelectResult(d => d.GetRange(PlateDisplacement.GlobalY));
      var dzs = results.SelectResult(d => d.GetRange(PlateDisplacement.GlobalZ));

      mResults[0] = ResultRange.Envelope(dxs);
      mResults[1] = ResultRange.Envelope(dys);
      mResults[2] = ResultRange.Envelope(dzs);
    }

    /// <summary>
    /// Cable results use LINQ Select, giving lazy sequences that ResultRange.Envelope enumerates.
    /// </summary>
    public GlobalDisplacementSummary(IEnumerable<ICableResult> results)
      : base(3) {
      var dxs = results.Select(r => r.GetRange(CableResults.GlobalDX));
      var dys = results.Select(r => r.GetRange(CableResults.GlobalDY));
      var dzs = results.Select(r => r.GetRange(CableResults.GlobalDZ));

      mResults[0] = ResultRange.Envelope(dxs);
      mResults[1] = ResultRange.Envelope(dys);
      mResults[2] = ResultRange.Envelope(dzs);
    }

    /// <summary>
    /// Envelopes three prebuilt range sequences, one per axis. Each sequence is asserted non-null
    /// before use.
    /// </summary>
    public GlobalDisplacementSummary(IEnumerable<ResultRange> dxs, IEnumerable<ResultRange> dys, IEnumerable<ResultRange> dzs)
      : base(3) {
      Debugging.AssertObject(dxs, "dxs sent to GlobalDisplacementSummary");
      Debugging.AssertObject(dys, "dys sent to GlobalDisplacementSummary");
      Debugging.AssertObject(dzs, "dzs sent to GlobalDisplacementSummary");
      mResults[0] = ResultRange.Envelope(dxs);
      mResults[1] = ResultRange.Envelope(dys);
      mResults[2] = ResultRange.Envelope(dzs);
    }

    /// <summary>
    /// Returns a new summary built from this instance and other through the summaries constructor,
    /// which does the enveloping.
    /// </summary>
    public GlobalDisplacementSummary Envelope(GlobalDisplacementSummary other) {
      return new GlobalDisplacementSummary(new[] { this, other });
    }

    public ResultRange DX {
      get { return mResults[0]; }
    }

    public ResultRange DY {
      get { return mResults[1]; }
    }

    public ResultRange DZ {
      get { return mResults[2]; }
    }
  }
}
