using System.Linq;

namespace IXRARIX.Core.Licensing
{
    public enum ProductLevel
    {
        /// <summary>
        /// Ordered so a higher value grants more capability than a lower one.
        /// </summary>
        AnalysisOnly = 0,
        TwoDDesign = 1,
        FullDesign = 2,
        Advanced = 3,
    }

    public enum LicenseType
    {
        /// <summary>
        /// None means not yet determined, not an unlicensed state.
        /// </summary>
        None, // License type not yet computed / stored
        SingleUser, // ie HASP - license length is limited to the plug’s life expectancy
        NetworkUser, // License length is limited to the Sentinel’s life expectancy
        FreeTrial, // 30 days duration equals the Sentinel’s life expectancy
        BetaTest, // Expires 6 months from the start date
        Educational, // License length is limited to the plug’s life expectancy
        /// <summary>
        /// Separate configuration type, not a duration limited licence.
        /// </summary>
        CCNFL, // Concrete Classic/IFL Configuration
    };
}
