/*
 * Wraps the vertical force and two moment results of one point support, each held as an optional
 * spring result. It exposes them as signed values, with 0.0 for any missing part. The display is
 * created only through the static factory delegate, if one is assigned. Clones take a new read
 * reference but share the same spring results.
 */
namespace IXRARIX.ConcreteBending.Data.Results
{
  using System;

  using Core.Utility;
  using Core.Engineering;
  using Core.Engineering.Results;  
  using Core.Interfaces;

  using Data.Structure;

  public class PointSupportResult : Result<PointSupport>
  {
    public static Action<PointSupportResult> GraphicsFactory;

    private readonly ImmutableSpringResult mFz;
    private readonly ImmutableSpringResult mMx;
    private readonly ImmutableSpringResult mMy;

    public PointSupportResult(string name, PointSupport support,
                              ImmutableSpringResult fz,
                              ImmutableSpringResult mx,
                              ImmutableSpringResult my) 
        : base(name, support)
    {
      // At least one result must be non-null, because Displacement takes the first non-null one.
      Debugging.AssertObject(fz ?? mx ?? my, "should have at least one result in PointSupportResult");

      mFz = fz;
      mMx = mx;
      mMy = my;
    }

    private PointSupportResult(IReadReference reference, 
                               PointSupportResult toClone)
     : base(reference, toClone)
    {
      mFz = toClone.mFz;
      mMx = toClone.mMx;
      mMy = toClone.mMy;
    }

    public PointSupportResult DeepClone(IReadReference reference)
    {
      return new PointSupportResult(reference, this);
    }

    protected override void CreateVisual()
    {
      // Creates no visual when no factory is assigned.
      GraphicsFactory?.Invoke(this);
    }

    public string PointSupportName { get { return ModelObject.Name; } }
    /// <summary>
    /// When mFz is null, the product is null and becomes 0.0. For example, LocalForce 12.5 gives
    /// -12.5.
    /// </summary>
    public double ForceZ { get { return -1 * mFz?.LocalForce ?? 0.0; } }
    public double MomentX { get { return mMx?.LocalForce ?? 0.0; } }
    public double MomentY { get { return mMy?.LocalForce ?? 0.0; } }
    public double Displacement(GlobalDOF dof)
    {
      // Tries Fz, then Mx, then My, and turns any value for which IsZero holds into exactly 0.0.
      return (mFz ?? mMx ?? mMy).Displacement(dof).Map(d => d.IsZero() ?  0.0 : d);
    }

    public bool HasNanOrInfinity()
    {
      // Missing parts read as 0.0, so only a stored result can make this true.
      return ForceZ.IsNanOrInfinity() || MomentX.IsNanOrInfinity() || MomentY.IsNanOrInfinity();
    }
  }
}
