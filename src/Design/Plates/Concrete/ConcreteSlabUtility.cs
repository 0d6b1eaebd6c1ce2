using IXRARIX.Core.Utility;
using IXRARIX.Design.Members.Concrete;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IXRARIX.Design.Plates.Concrete;

/// <summary>
/// Contains various utility functions for concrete plates.
/// </summary>
public static class ConcreteSlabUtility
{
    #region Steel Options

    /// <summary>
    /// The enum list is built once, on first use, and then shared.
    /// </summary>
    private static readonly Lazy<IReadOnlyList<MinimumSteelOption>> mMinSteelOptionTypes = EnumHelpers.BuildLazyCollection<MinimumSteelOption>();
    /// <summary>
    /// The list of minimum steel options.
    /// </summary>
    public static IReadOnlyList<MinimumSteelOption> MinSteelOptionTypes => mMinSteelOptionTypes.Value;

    /// <summary>
    /// List of minimum steel options for design with no wall steel.
    /// </summary>
    public static IReadOnlyList<MinimumSteelOption> MinSteelOptionTypesNoWall => MinSteelOptionTypes.Where(o => o != MinimumSteelOption.Wall).ToList(); 

    /// <summary>
    /// Description for minimum steel options in the context of slab/mat design.
    /// </summary>
    public static string Description(this MinimumSteelOption option) =>
        option switch
        {
            MinimumSteelOption.SlabST => "Shrinkage & Temp.",
            MinimumSteelOption.Wall => "Walls",
            MinimumSteelOption.UserSpecifiedRatio => "User Specified",
            MinimumSteelOption.None => "None",
            _ => throw new ArgumentOutOfRangeException("option", string.Format(IXRARIX.Core.Properties.Resources.AddedANewEnumValue, "MinimumSteelOption"))
        };

    #endregion

    #region Placement Options

    private static readonly Lazy<IReadOnlyList<MinimumSteelPlacement>> mPlacementTypes = EnumHelpers.BuildLazyCollection<MinimumSteelPlacement>();
    /// <summary>
    /// The list of minimum steel placement options.
    /// </summary>
    public static IReadOnlyList<MinimumSteelPlacement> MinSteelPlacementTypes => mPlacementTypes.Value;

    /// <summary>
    /// UI description for placement.
    /// </summary>
    public static string Description(this MinimumSteelPlacement placement) =>
        placement switch
        {
            MinimumSteelPlacement.AllTop => "All reinf. in top",
            MinimumSteelPlacement.AllBottom => "All reinf. in bottom",
            MinimumSteelPlacement.Split => "Split reinf. between top & bottom",
            MinimumSteelPlacement.BothTopBottom => "Both top & bottom",
            _ => throw new IXRARIXException("Added a new MinimumSteelPlacement?"),
        };

    #endregion

    #region Min Steel Calculation

    /// <summary>
    /// Return the percent of minimum steel required by top/bottom steel.
    /// </summary>
    public static double SplitMinSteel(bool isTop, double rhoTotal, ConcreteSlabParameters parameters)
    {
        // A single mat carries all the minimum steel in its one layer, so the placement option is
        // ignored and the full ratio is returned for both top and bottom.
        if (parameters.Reinforcement is SingleMatReinforcement)
            return rhoTotal;

        switch (parameters.MinimumSteelPlacement)
        {
            case MinimumSteelPlacement.AllTop:
                // The face not chosen gets zero, so any check against this value always passes on
                // that face.
                return (isTop) ? rhoTotal : 0;
            case MinimumSteelPlacement.AllBottom:
                return (!isTop) ? rhoTotal : 0;
            case MinimumSteelPlacement.Split:
                // Each face gets half, so top plus bottom equals the total; for example, a total
                // of 0.0018 gives 0.0009 per face.
                return rhoTotal / 2.0;
            case MinimumSteelPlacement.BothTopBottom:
                // Unlike Split, each face must meet the full ratio on its own, so the combined
                // steel is twice the total.
                return rhoTotal;
            default:
                throw new IXRARIXException("Unrecognized min steel location option.");
        }
    }

    #endregion

    #region Area Methods

    public static double RebarArea(bool isTop, bool xDirection, ISlabReinforcement reinforcement)
    {
        // The sign selects the layer: +1 gives top bars and -1 gives bottom bars, the same
        // convention DummyMoment returns.
        var bars = reinforcement.GetBars(isTop ? 1 : -1, xDirection);
        return bars.AreaPerInch;
    }

    /// <summary>
    /// Sets the moment (used to indicate to set upper or lower reinforcement).
    /// </summary>
    public static double DummyMoment(bool isTop) => (isTop) ? 1.0 : -1.0;
    #endregion

    #region Selection Utility

    /// <summary>
    /// Returns null if steel is not yielding.
    /// </summary>
    public static double? FlexuralSteelStrain(double d, double b, double As, double Tforce, double beta1, double fc,
        double concStrainLimit, double concStressFactor, Func<double, bool> steelStrainOkay)
    {
        // With no steel there is no tension force to balance, so no strain is computed and the
        // result is the same null as for a failed strain check.
        if (As.IsZero())
            return null;

        // The compression depth comes from the tension force alone; As is used only for the zero
        // check above.
        double depthOfConcreteCompression = ConcreteUtility.CompressionDepth(concStressFactor, fc, b, Tforce);
        double steelStrain = ConcreteUtility.SteelStrain(concStrainLimit, d, depthOfConcreteCompression, beta1);

        // The caller's predicate decides what strain is acceptable, so the null meaning "not
        // yielding" depends on the test passed in.
        if (!steelStrainOkay(steelStrain))
            return null;

        return steelStrain;
    }

    #endregion
}
