/*
 * Seismic input enums: notional load direction, design category, site class (with a separate
 * D_Default member), spectra source, risk category and how the period is found.
 */
namespace IXRARIX.Data.Load
{
    public enum NotionalLoad
    {
        Not_Notional, NX_Notional, NY_Notional, NZ_Notional
    }

    public enum SeismicDesignCategory
    {
        A, B, C, D, E, F
    };

    public enum SiteClass
    {
        A, B, C, D, E, F, D_Default
    };

    public enum SpectraType { UBC, USER_DATA }

    public enum RiskCategory { I, II, III, IV }

    public enum PeriodCalculation
    {
        User,
        Eqn_12_8_7,
        Eqn_12_8_8,
        Eqn_12_8_9
    }
}
