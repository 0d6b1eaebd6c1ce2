/*
 * Holds one risk category for editing, defaulting to II. EnumConverter gives the Risk property a
 * shared name-to-enum map, built once on first use, and leaves every other property to the base
 * class.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace IXRARIX.Data.Load.ASCE7
{
  [DisplayName("Risk Category")]
  public class RiskUI : UIObject
  {
    private RiskCategory mRisk;
    /// <summary>
    /// Static and lazy, so every instance shares one map, keyed by each category's ToString text.
    /// </summary>
    private static readonly Lazy<IReadOnlyDictionary<string, Enum>> mRiskMap =
      MakeLazyMap(LoadUtilities.Risks, r => r.ToString());

    public RiskUI()
    {
      Risk = RiskCategory.II;
    }

    public RiskUI(RiskCategory r)
    {
      Risk = r;
    }

    [DisplayName("Risk"), Category("Risk Category"), Description("Risk category")]
    public RiskCategory Risk
    {
      get { return mRisk; }
      set { mRisk = value; }
    }

    public override IReadOnlyDictionary<string, Enum> EnumConverter(string propertyName)
    {
      if (propertyName == "Risk")
        return mRiskMap.Value;
      return base.EnumConverter(propertyName);
    }
  }
}
