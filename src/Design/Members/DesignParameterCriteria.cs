namespace IXRARIX.Design.Members
{
  using IXRARIX.Core.Utility;

  /// <summary>
  /// Criteria that applies to many parameter builders.  Summarizes whether the
  /// project has load cases of each type.
  /// </summary>
  public class DesignParameterCriteria
  {
    /// <summary>
    /// Default criteria holding no loads
    /// </summary>
    private static readonly DesignParameterCriteria cDefault = new DesignParameterCriteria(LoadCaseSummary.Default, false);

    /// <summary>
    /// Document's load case summary
    /// </summary>
    private readonly LoadCaseSummary mCaseSummary;

    /// <summary>
    /// Create rebar as metric sizes?
    /// </summary>
    private readonly bool mMetricRebar;

    /// <summary>
    /// Default criteria holding no loads
    /// </summary>
    public static DesignParameterCriteria Default
    {
      get { return cDefault; }
    }

    /// <summary>
    /// Create new design criteria
    /// </summary>
    /// <param name="caseSummary">Document's load case summary</param>
    /// <param name="useMetricRebar">Create rebar as metric sizes?</param>
    public DesignParameterCriteria(LoadCaseSummary caseSummary, bool useMetricRebar)
    {
      // The summary must not be null; Default supplies an all-false summary for callers that have
      // no project loads.
      Debugging.AssertObject(caseSummary, "caseSummary sent to DesignParameterCriteria");

      this.mCaseSummary = caseSummary;
      this.mMetricRebar = useMetricRebar;
    }

    /// <summary>
    /// Document's load case summary
    /// </summary>
    public LoadCaseSummary CaseSummary
    {
      get { return this.mCaseSummary; }
    }

    /// <summary>
    /// Create rebar as metric sizes?
    /// </summary>
    public bool UseMetricRebar
    {
      get { return this.mMetricRebar; }
    }
  }

  /// <summary>
  /// Summarizes whether the project has certain load cases.
  /// </summary>
  public class LoadCaseSummary
  {
    /// <summary>
    /// Default collection holding no loads
    /// </summary>
    private static readonly LoadCaseSummary cDefault = new LoadCaseSummary(false, false, false, false);

    /// <summary>
    /// Does project have any strength load results?
    /// </summary>
    private readonly bool mStrengthResults;

    /// <summary>
    /// Does project have any Allowable State results?
    /// </summary>
    private readonly bool mAllowableResults;

    /// <summary>
    /// Does project have any strength loads?
    /// </summary>
    private readonly bool mStrengthLoads;

    /// <summary>
    /// Does project have any allowable loads?
    /// </summary>
    private readonly bool mAllowableLoads;

    /// <summary>
    /// Default collection holding no loads
    /// </summary>
    public static LoadCaseSummary Default
    {
      get { return cDefault; }
    }

    /// <summary>
    /// Create new summary
    /// </summary>
    /// <param name="haveStrengthResults">Does project have any strength load results?</param>
    /// <param name="haveAllowableResults">Does project have any Allowable State results?</param>
    /// <param name="haveStrengthLoads">Does project have any strength loads?</param>
    /// <param name="haveAllowableLoads">Does project have any allowable loads?</param>
    public LoadCaseSummary(
      bool haveStrengthResults,
      bool haveAllowableResults,
      bool haveStrengthLoads,
      bool haveAllowableLoads)
    {
      this.mStrengthResults = haveStrengthResults;
      this.mAllowableResults = haveAllowableResults;
      this.mStrengthLoads = haveStrengthLoads;
      this.mAllowableLoads = haveAllowableLoads;
    }

    /// <summary>
    /// Does project have any strength load results?
    /// </summary>
    public bool HaveStrengthResults
    {
      get { return this.mStrengthResults; }
    }

    /// <summary>
    /// Does project have any Allowable State results?
    /// </summary>
    public bool HaveAllowableResults
    {
      get { return this.mAllowableResults; }
    }

    /// <summary>
    /// Does project have any strength loads?
    /// </summary>
    public bool HaveStrengthLoads
    {
      get { return this.mStrengthLoads; }
    }

    /// <summary>
    /// Does project have any allowable loads?
    /// </summary>
    public bool HaveAllowableLoads
    {
      get { return this.mAllowableLoads; }
    }

    /// <summary>
    /// Does it make sense to let user pick Strength LRFD design?
    /// </summary>
    public bool LRFDDesignMakesSense
    {
      // LRFD is offered when strength results exist, or when there are no allowable loads to
      // conflict with it. With no loads at all (Default) both LRFD and ASD are offered.
      get { return this.HaveStrengthResults || !this.HaveAllowableLoads; }
    }

    /// <summary>
    /// Does it make sense to let user pick Allowable State ASD design?
    /// </summary>
    public bool ASDDesignMakesSense
    {
      // Mirrors LRFDDesignMakesSense: ASD is offered when allowable results exist or when there
      // are no strength loads. A project with only strength loads and no allowable results offers
      // LRFD alone.
      get { return this.HaveAllowableResults || !this.HaveStrengthLoads; }
    }
  }
}
