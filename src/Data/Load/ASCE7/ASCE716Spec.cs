/*
 * Computes seismic equivalent-lateral-force results and wind pressures, story forces and base
 * shears for a building, tagging many values with the code equation they come from. The seismic
 * path runs in this order: SeismicCalculations finds site coefficients and the design category,
 * picks a period, bounds the response coefficient, then derives base shear, its vertical
 * distribution and the response spectrum. Failures travel as error strings inside Return values
 * and stop the chain early. WindCalculations runs the same single-direction routine for the four
 * cardinal directions; each run validates the input, resolves gust, Cp, enclosure and
 * internal-pressure coefficients, then integrates net pressures over story tributary heights into
 * load-case forces and base shears. The only shared state is static read-only tables and the
 * singleton instance. Lengths are in inches and are divided by 12 or 144 wherever a formula needs
 * feet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.Units;
using IXRARIX.Data.Load.ASCE7.Wind;

namespace IXRARIX.Data.Load.ASCE7
{
    // MoreLinq's MaxBy rather than System.Linq's
    using IXRARIX.Core.Utility;
    /// <summary>
    /// Stateless singleton: the constructor is private, so every caller shares Instance, and all
    /// data comes through method arguments or the static tables.
    /// </summary>
    public class ASCE716Spec
    {
        private static readonly ASCE716Spec mInstance = new ASCE716Spec();
        public static ASCE716Spec Instance { get { return mInstance; } }
        private ASCE716Spec()
        {
        }

        public string Name
        {
            get { return "ASCE 7-16"; }
        }

        /// <summary>
        /// Each step needs the one before it: the design category supplies SDS and SD1, and the
        /// period supplies Ta, which the response coefficient and the vertical distribution both
        /// use. Only the category, the period and the spectrum can fail, and each is checked before
        /// its value is read. The response coefficient, base shear and force distribution cannot
        /// fail, so they are built directly between the last two checks.
        /// </summary>
        public SeismicCalculation SeismicCalculations(RiskCategory risk, SeismicCriteria input)
        {
            var dc = CalcSeismicDesignCategory(risk, input);
            if (dc.Error != null)
                return new SeismicCalculation(dc.Error);

            var period = Period(input);
            if (period.Error != null)
                return new SeismicCalculation(period.Error);

            ResponseCoefficient Cs = ResponseCoefficient(risk, input, dc.Item, period.Item.Ta);
            BaseShear V = TotalBaseShear(input, Cs.CsDesign);
            DistributionOfForces F = VerticalDistributionOfShear(input, V.V, period.Item.Ta);

            var spec = ResponseSpectrum(input.Site, dc.Item);
            if (spec.Error != null)
                return new SeismicCalculation(spec.Error);

            // These casts unwrap the three Return values, all of which have been checked for
            // errors above.
            return new SeismicCalculation((DesignCategory)dc, Cs, V, F, (Period)period, (Spectrum)spec);
        }

        private static double Importance(RiskCategory risk)
        {
            switch (risk)
            {
                case RiskCategory.I:
                case RiskCategory.II:
                    return 1.0;
                case RiskCategory.III:
                    return 1.25;
                case RiskCategory.IV:
                    return 1.50;
                default:
                    throw new ArgumentOutOfRangeException("risk", risk, Core.Properties.Resources.AddedANewEnumValue);
            }
        }

        #region Alpha_Coefs

        /// <summary>
        /// Terrain constants for each exposure, looked up by string key, so a misspelled key or an
        /// exposure other than B, C or D throws KeyNotFoundException. Length entries are in inches,
        /// for example zg for exposure C is 900 * 12 = 10800 and z-min for exposure D is 84.
        /// </summary>
        private static readonly IReadOnlyDictionary<Exposure, IReadOnlyDictionary<string, double>> mTerrainConstants = new Dictionary<Exposure, IReadOnlyDictionary<string, double>>
        {
            {
                Exposure.B, new Dictionary<string, double>
                {
                    { "alpha", 7.00 },
                    { "zg", 14400 },
                    { "alpha-bar", 1 / 4.0 },
                    { "b-bar", 0.45 },
                    { "c", 30 / 100.0 },
                    { "l", 320 * 12 },
                    { "epsilon-bar", 1 / 3.0 },
                    { "z-min", 360 },
                }
            },
            {
                Exposure.C, new Dictionary<string, double>
                {
                    { "alpha", 9.50 },
                    { "zg", 900 * 12 },
                    { "alpha-bar", 1 / 6.5 },
                    { "b-bar", 0.65 },
                    { "c", 20 / 100.0 },
                    { "l", 500 * 12 },
                    { "epsilon-bar", 1 / 5.0 },
                    { "z-min", 180 },
                }
            },
            {
                Exposure.D, new Dictionary<string, double>
                {
                    { "alpha", 11.50 },
                    { "zg", 700 * 12 },
                    { "alpha-bar", 1 / 9.0 },
                    { "b-bar", 0.8 },
                    { "c", 15 / 100.0 },
                    { "l", 650 * 12 },
                    { "epsilon-bar", 1 / 8.0 },
                    { "z-min", 7 * 12 },
                }
            },
        };

        /// <summary>
        /// Hill speed-up multiplier for each exposure and hill shape. CalcKzt multiplies it by H/Lh
        /// to get TopoFactor.
        /// </summary>
        private static readonly IReadOnlyDictionary<Exposure, IReadOnlyDictionary<TopoHillShape, double>> mHillSpeedUp = new Dictionary<Exposure, IReadOnlyDictionary<TopoHillShape, double>>
        {
            {
                Exposure.B, new Dictionary<TopoHillShape, double>
                {
                    { TopoHillShape.Ridge2D, 1.3 },
                    { TopoHillShape.Escarpment2D, 0.75 },
                    { TopoHillShape.Asymmetric3D, 0.95 },
                }
            },
            {
                Exposure.C, new Dictionary<TopoHillShape, double>
                {
                    { TopoHillShape.Ridge2D, 1.45 },
                    { TopoHillShape.Escarpment2D, 0.85 },
                    { TopoHillShape.Asymmetric3D, 1.05 },
                }
            },
            {
                Exposure.D, new Dictionary<TopoHillShape, double>
                {
                    { TopoHillShape.Ridge2D, 1.55 },
                    { TopoHillShape.Escarpment2D, 0.95 },
                    { TopoHillShape.Asymmetric3D, 1.15 },
                }
            }
        };
        #endregion

        /// <summary>
        /// An override wins for every site class, which is the only way to get a value where the
        /// table returns an error string. A double or a string converts implicitly to
        /// Return&lt;double&gt;, so a string return is an error. Example: site class C with Ss =
        /// 0.6 interpolates linearly between (0.5, 1.3) and (0.75, 1.2), giving 1.3 - 0.1 * 0.4 =
        /// 1.26.
        /// </summary>
        private static Return<double> Fa(SiteInfo input)
        {
            if (input.FaOverride.HasValue)
                return input.FaOverride.Value;

            switch (input.SiteClass)
            {
                case SiteClass.A:
                    return 0.8;
                case SiteClass.B:
                    return 0.9;
                case SiteClass.C:
                    if (input.Ss <= 0.5)
                        return 1.3;
                    else if (input.Ss <= 0.75)
                        return DoubleUtility.LinearInterpolateY3(0.5, 1.3, 0.75, 1.2, input.Ss);
                    else
                        return 1.2;
                case SiteClass.D:
                    if (input.Ss <= 0.25)
                        return 1.6;
                    else if (input.Ss <= 0.75)
                        return DoubleUtility.LinearInterpolateY3(0.25, 1.6, 0.75, 1.2, input.Ss);
                    else if (input.Ss <= 1.25)
                        return DoubleUtility.LinearInterpolateY3(0.75, 1.2, 1.25, 1.0, input.Ss);
                    else
                        return 1.0;
                // Same as class D up to Ss = 0.75, but holds 1.2 above that instead of dropping
                // toward 1.0.
                case SiteClass.D_Default:
                    if (input.Ss <= 0.25)
                        return 1.6;
                    else if (input.Ss <= 0.75)
                        return DoubleUtility.LinearInterpolateY3(0.25, 1.6, 0.75, 1.2, input.Ss);
                    else
                        return 1.2;
                // Above Ss = 0.75 there is no tabulated value, so an error string is returned and
                // the caller must use FaOverride.
                case SiteClass.E:
                    if (input.Ss <= 0.25)
                        return 2.4;
                    else if (input.Ss <= 0.5)
                        return DoubleUtility.LinearInterpolateY3(0.25, 2.4, 0.5, 1.7, input.Ss);
                    else if (input.Ss <= 0.75)
                        return DoubleUtility.LinearInterpolateY3(0.5, 1.7, 0.75, 1.3, input.Ss);
                    else
                        return "A Site-Specific response analysis may be required per ASCE 7. \nPlease override the Fa and/or Fv values.";
                case SiteClass.F:
                    return "A Site-Specific response analysis may be required per ASCE 7. \nPlease override the Fa and/or Fv values.";
                default:
                    throw new ArgumentOutOfRangeException("SiteClass", input.SiteClass, Core.Properties.Resources.AddedANewEnumValue);
            }
        }

        /// <summary>
        /// Mirrors Fa, using S1. Example: site class D with S1 = 0.2 interpolates between (0.1,
        /// 2.4) and (0.3, 2.0), giving 2.2.
        /// </summary>
        private static Return<double> Fv(SiteInfo input)
        {
            if (input.FvOverride.HasValue)
                return input.FvOverride.Value;

            switch (input.SiteClass)
            {
                case SiteClass.A:
                case SiteClass.B:
                    return 0.8;
                case SiteClass.C:
                    if (input.S1 <= 0.5)
                        return 1.5;
                    else if(input.S1 <= 0.6)
                        return DoubleUtility.LinearInterpolateY3(0.5, 1.5, 0.6, 1.4, input.S1);
                    else
                        return 1.4;
                case SiteClass.D:
                case SiteClass.D_Default:
                    if (input.S1 <= 0.1)
                        return 2.4;
                    else if (input.S1 <= 0.3)
                        return DoubleUtility.LinearInterpolateY3(0.1, 2.4, 0.3, 2.0, input.S1);
                    else if (input.S1 <= 0.6)
                        return DoubleUtility.LinearInterpolateY3(0.3, 2.0, 0.6, 1.7, input.S1);
                    else
                        return 1.7;
                // Class E has a value only up to S1 = 0.1; anything higher returns an error
                // string.
                case SiteClass.E:
                    if (input.S1 <= 0.1)
                        return 4.2;
                    else
                        return "A Site-Specific response analysis may be required per ASCE 7. \nPlease override the Fa and/or Fv values.";
                case SiteClass.F:
                    return "A Site-Specific response analysis may be required per ASCE 7. \nPlease override the Fa and/or Fv values.";
                default:
                    throw new ArgumentOutOfRangeException("SiteClass", input.SiteClass, Core.Properties.Resources.AddedANewEnumValue);
            }
        }

        /// <summary>
        /// The note is attached only when Fv was looked up rather than overridden, and only for
        /// site class D with S1 of at least 0.2.
        /// </summary>
        private static string FvFootnote(SiteInfo input)
        {
            if (input.FvOverride.HasValue)
                return null;

            if (input.IsSiteClassD && input.S1>=0.2)
                return "See Section 11.4.8";
            return null;
        }

        /// <summary>
        /// SMs = Fa * Ss and SDs = 2/3 * SMs, and the same for the 1-second values. Example: Fa =
        /// 1.2 and Ss = 1.0 give SMs = 1.2 and SDs = 0.8; Fv = 1.7 and S1 = 0.6 give SM1 = 1.02 and
        /// SD1 = 0.68.
        /// </summary>
        private static Return<DesignCategory> CalcSeismicDesignCategory(RiskCategory risk, SeismicCriteria input)
        {
            var Fa = ASCE716Spec.Fa(input.Site);
            var Fv = ASCE716Spec.Fv(input.Site);
            string FvFoonote = ASCE716Spec.FvFootnote(input.Site);

            // An errored Return casts to 0 rather than throwing, so only arithmetic happens
            // here. The error is checked right after, before any value is used.
            double SMs = (double)Fa * input.Site.Ss;
            double SM1 = (double)Fv * input.Site.S1;
            double SDs = 2 * SMs / 3;
            double SD1 = 2 * SM1 / 3;

            // FirstOrDefault reports the first error in array order: an Fa error comes before an
            // Fv error, which comes before the rule that SDs must exceed SD1.
            var error = new[] { Fa.Error, Fv.Error, SDs <= SD1 ? "SDs must be greater than SD1" : null }.Enumerate().FirstOrDefault(e => e != null);
            if (error != null)
                return error;

            // Both partial categories are computed and returned, even when SDC ends up ignoring
            // the long-period one.
            SeismicDesignCategory sdcShort = SDC_Short(input.Site.S1, SDs, risk);
            SeismicDesignCategory sdcLong = SDC_Long(SD1, risk);

            SeismicDesignCategory sdc = SDC(input.Site.Ss, input.Site.S1, input.Site.UseSDSOnly, sdcShort, sdcLong);
            return new DesignCategory((double)Fa, (double)Fv, FvFoonote, SMs, SM1, SDs, SD1, risk.ToString(), sdc, sdcShort, sdcLong);
        }

        /// <summary>
        /// Category A applies when both spectral values are low. When the short-period-only flag is
        /// set and S1 is below 0.75, only the SDs category counts. Otherwise the more severe of the
        /// two wins, which depends on the enum's integer order rising from A to F.
        /// </summary>
        private static SeismicDesignCategory SDC(double ss, double s1, bool useShortOnly, SeismicDesignCategory sdcShort, SeismicDesignCategory sdcOne)
        {
            if (ss <= 0.15 && s1 <= 0.04)
                return SeismicDesignCategory.A;
            else if (s1 < 0.75 && useShortOnly)
                return sdcShort;
            else
                return new[] { sdcShort, sdcOne }.Enumerate().MaxBy(i=>(int)i);
        }

        /// <summary>
        /// S1 of 0.75 or more overrides SDs and gives E, or F for risk category IV. SDs below 0.167
        /// keeps the initial A. Example: SDs = 0.4 gives C for risk category II and D for risk
        /// category IV.
        /// </summary>
        private static SeismicDesignCategory SDC_Short(double s1, double sds, RiskCategory risk)
        {
            SeismicDesignCategory dc = SeismicDesignCategory.A;
            switch (risk)
            {
                case RiskCategory.I:
                case RiskCategory.II:
                case RiskCategory.III:
                {
                    if (s1 >= 0.75)
                        dc = SeismicDesignCategory.E;
                    else if (0.167 <= sds && sds < 0.33)
                        dc = SeismicDesignCategory.B;
                    else if (0.33 <= sds && sds < 0.5)
                        dc = SeismicDesignCategory.C;
                    else if (0.50 <= sds)
                        dc = SeismicDesignCategory.D;
                    break;
                }
                case RiskCategory.IV:
                {
                    if (s1 >= 0.75)
                        dc = SeismicDesignCategory.F;
                    else if (0.167 <= sds && sds < 0.33)
                        dc = SeismicDesignCategory.C;
                    else if (0.33 <= sds)
                        dc = SeismicDesignCategory.D;
                    break;
                }
                default:
                    throw new ArgumentOutOfRangeException("risk", risk, Core.Properties.Resources.AddedANewEnumValue);
            }
            return dc;
        }

        private static SeismicDesignCategory SDC_Long(double sd1, RiskCategory risk)
        {
            SeismicDesignCategory dc = SeismicDesignCategory.A;
            switch (risk)
            {
                case RiskCategory.I:
                case RiskCategory.II:
                case RiskCategory.III:
                {
                    if (0.067 <= sd1 && sd1 < 0.133)
                        dc = SeismicDesignCategory.B;
                    else if (0.133 <= sd1 && sd1 < 0.20)
                        dc = SeismicDesignCategory.C;
                    else if (0.20 <= sd1)
                        dc = SeismicDesignCategory.D;
                    break;
                }
                case RiskCategory.IV:
                {
                    if (0.067 <= sd1 && sd1 < 0.133)
                        dc = SeismicDesignCategory.C;
                    else if (0.133 <= sd1)
                        dc = SeismicDesignCategory.D;

                    break;
                }
                default:
                    throw new ArgumentOutOfRangeException("risk", risk, Core.Properties.Resources.AddedANewEnumValue);
            }
            return dc;
        }

        /// <summary>
        /// User mode takes Ta as entered. The other modes compute it and may return an error
        /// string.
        /// </summary>
        private static Return<Period> Period(SeismicCriteria input)
        {
            switch (input.Period.Mode)
            {
                case PeriodCalculation.User:
                    return new Period(PeriodCalculation.User, input.Period.Ta);
                case PeriodCalculation.Eqn_12_8_7:
                    return Eqn12_8_7(input);
                case PeriodCalculation.Eqn_12_8_8:
                    return Eqn12_8_8(input);
                case PeriodCalculation.Eqn_12_8_9:
                    return Eqn12_8_9(input);
                default:
                    throw new ArgumentOutOfRangeException("Mode", input.Period.Mode, Core.Properties.Resources.AddedANewEnumValue);
            }
        }

        /// <summary>
        /// Ta = CT * hn^x with the height converted from inches to feet. Example: CT = 0.02, height
        /// 1200 in (100 ft) and x = 0.75 give 0.02 * 31.62 = 0.632 s.
        /// </summary>
        private static Return<Period> Eqn12_8_7(SeismicCriteria input)
        {
            var CT = input.Period.CT;
            var height = input.BuildingInfo.BuildingHeight;
            var x = input.Period.CTExponent;

            return new ApproximatePeriodMethod(CT * Math.Pow(height / 12.0, x), CT, height, x);
        }

        /// <summary>
        /// Ta = 0.1 * N. It is rejected above 12 stories, or when the average story height is under
        /// 120 in. Example: N = 5 gives 0.5 s.
        /// </summary>
        private static Return<Period> Eqn12_8_8(SeismicCriteria input)
        {
            if (input.BuildingInfo.N > 12)
                return "Cannot use Equation 12.8-8 for structures exceeding 12 stories in height.";
            if (input.BuildingInfo.StoryHeights.Average() < 120)
                return "Average story height must be at least " + Unit.show(ETUnit.LENGTH_LARGE_UNIT, 120, ETUnitFormat.FIXED_UNIT, 1, ETShowUnit.SHOW_UNIT) + ".";
            else
                return new MomentFramePeriodMethod(0.1 * input.BuildingInfo.N, input.BuildingInfo.N);
        }

        /// <summary>
        /// Heights over 1440 in are rejected. Zip stops at the shortest of the three per-set lists,
        /// so wall lengths, web areas and walls-per-set must line up one-to-one.
        /// </summary>
        private static Return<Period> Eqn12_8_9(SeismicCriteria input)
        {
            if (input.BuildingInfo.BuildingHeight > 1440)
                return "Building height must be less than " + Unit.show(ETUnit.LENGTH_LARGE_UNIT, 1440, ETUnitFormat.FIXED_UNIT, 1, ETShowUnit.SHOW_UNIT) + ".";

            double sum_AiHi = input.Period.WallLengths.Zip(input.Period.WebAreas, (l, a) => (l, a)).Zip(input.Period.WallsPerSet, (pair, i) => new { NumOfWalls = i, Ai = pair.Item2, Di = pair.Item1 })
                .Sum(set => set.NumOfWalls * AiHi(set.Ai, set.Di));

            // AB is 100 * sum / (BaseArea / 144): the 14400 factor folds the
            // square-inch-to-square-foot conversion of the base area into the 100 multiplier. Ta
            // then uses the height in feet divided by the square root of AB.
            double AB = 14400 * sum_AiHi / input.Period.BaseArea;
            double Ta = 0.0019 * input.BuildingInfo.BuildingHeight / (12 * Math.Sqrt(AB));

            return new ShearWallPeriodMethod(Ta, AB, input.BuildingInfo.BuildingHeight);

            // Each wall contributes Ai in square feet (area / 144), reduced by 1 + 0.83 * (hn /
            // Di)^2. Both hn and Di are in inches, so their ratio has no unit.
            double AiHi(double wallArea, double wallLength)
            {
                return wallArea / (144 * (1 + 0.83 * Math.Pow(input.BuildingInfo.BuildingHeight / wallLength, 2)));
            }
        }

        /// <summary>
        /// Cs = SDS * Ie / R (Eqn 12.8-2), bounded between CsMin and CsMax. Under the simplified
        /// analysis, SDS is replaced by SdsDesign and that replacement also feeds CsMin. Example:
        /// SDS = 1.0, Ie = 1, R = 8 gives 0.125; SD1 = 0.6, T = 0.5, TL = 8 gives CsMax = 0.15;
        /// CsMin = 0.044; so the result is 0.125.
        /// </summary>
        private static ResponseCoefficient ResponseCoefficient(RiskCategory risk, SeismicCriteria input, DesignCategory dc, double t)
        {
            double R = input.SeismicForceSystem.R;
            double Ie = Importance(risk);
            bool simplified = SimplifiedAnalysis(input, t, risk);
            double Sds_Design = simplified ? SdsDesign(dc) : dc.SDS;

            CodeValue csCalc = new CodeValue(Sds_Design * Ie / R, ETUnit.UNITLESS_UNIT, "Eqn 12.8-2");
            CodeValue csMax = CsMax(t, input.Site.TL, dc.SD1, R, Ie);
            CodeValue csMin = CsMin(input.Site.S1, Sds_Design, R, Ie);
            double csNom = DoubleUtility.Bound((double)csCalc, (double)csMin, (double)csMax);

            return new ResponseCoefficient(Sds_Design, dc.SD1, simplified, t, input.Site.TL, Ie, R, csCalc, csMax, csMin, csNom);
        }

        /// <summary>
        /// The long-period branch divides by T squared and multiplies by TL. Example: SD1 = 0.6, TL
        /// = 4, T = 5, R = 8, Ie = 1 give 2.4 / 200 = 0.012.
        /// </summary>
        private static CodeValue CsMax(double t, double tl, double sd1, double r, double ie)
        {
            if (t <= tl)
                return new CodeValue(sd1 * ie / (t * r), ETUnit.UNITLESS_UNIT, "Eqn 12.8-3");
            else
                return new CodeValue(sd1 * tl * ie / (t * t * r), ETUnit.UNITLESS_UNIT, "Eqn 12.8-4");
        }

        /// <summary>
        /// Takes the largest candidate: 0.044 * SDS * Ie, the floor 0.01, and, only when S1 exceeds
        /// 0.6, 0.5 * S1 * Ie / R. Example: S1 = 0.8, R = 8, Ie = 1, SDS = 1.0 give 0.05, which
        /// beats 0.044.
        /// </summary>
        private static CodeValue CsMin(double s1, double sds, double r, double ie)
        {
            return new[]
            {
                new CodeValue(0.044 * sds * ie, ETUnit.UNITLESS_UNIT, "Eqn 12.8-5"), 
                new CodeValue(0.01, ETUnit.UNITLESS_UNIT, "Eqn 12.8-5")
            }
            .Enumerate()
            .MapIf(s1 > 0.6, i=>i.Append(new CodeValue(0.5 * s1 * ie / r, ETUnit.UNITLESS_UNIT, "Eqn 12.8-6")))
            .MaxBy(i => i.Value);
        }

        /// <summary>
        /// V = Cs * W. The inputs are stored alongside V for reporting.
        /// </summary>
        private static BaseShear TotalBaseShear(SeismicCriteria input, double cs)
        {
            return new BaseShear(cs, input.BuildingInfo.BuildingWeight, cs * input.BuildingInfo.BuildingWeight);
        }

        /// <summary>
        /// The exponent k comes from the period. The same k is used in the sum and at each level,
        /// so the level proportions add up to 1. Weights and heights are paired by index.
        /// </summary>
        private static DistributionOfForces VerticalDistributionOfShear(SeismicCriteria input, double v, double t)
        {
            Debugging.AssertCondition(input.BuildingInfo.StoryWeights.Count == input.BuildingInfo.StoryHeights.Count, "weights and heights should match.");

            var k = PeriodExponent(t);

            var sum_whk = SumWiHiK(input.BuildingInfo.StoryWeights, input.BuildingInfo.LevelHeights, k);

            var F = Enumerable.Range(0, input.BuildingInfo.StoryWeights.Count).Select(level => ForceAtLevel(v, level, input.BuildingInfo.StoryWeights[level], input.BuildingInfo.LevelHeights[level], k, sum_whk)).Execute();

            return new DistributionOfForces(t, k, v, sum_whk, F);
        }

        /// <summary>
        /// Cvx = w * h^k / sum, with h in feet. Example: two levels of weight 100 at 120 in and 240
        /// in with k = 1 give 1000 and 2000 out of 3000, so V = 30 splits into 10 and 20.
        /// </summary>
        private static DistributionOfForces.ForceAtLevel ForceAtLevel(double baseShear, int level, double w, double h, double k, double sum_whk)
        {
            double whk = w * Math.Pow(h / 12, k);

            double proportion = whk / sum_whk;

            double f = proportion * baseShear;

            return new DistributionOfForces.ForceAtLevel(level, w, h, whk, proportion, f);
        }

        /// <summary>
        /// Must compute w * h^k exactly as ForceAtLevel does, or the proportions stop adding up to
        /// 1. Zip stops at the shorter list.
        /// </summary>
        private static double SumWiHiK(IReadOnlyList<double> weights, IReadOnlyList<double> heights, double k)
        {
            return weights.Zip(heights, (w, h) => w * Math.Pow(h / 12, k)).Sum();
        }

        #region Eqn_Tools

        /// <summary>
        /// k is 1 up to 0.5 s, 2 from 2.5 s, and linear in between. Example: T = 1.5 gives 1.5.
        /// </summary>
        private static double PeriodExponent(double t)
        {
            if (t <= 0.5)
                return 1.0;
            else if (t >= 2.5)
                return 2.0;
            else
                return DoubleUtility.LinearInterpolateY3(0.5, 1.0, 2.5, 2.0, t);
        }

        private static bool SimplifiedAnalysis(SeismicCriteria input, double t, RiskCategory risk)
        {
            return !input.SeismicForceSystem.HasStructuralIrregularity &&
                   input.BuildingInfo.N <= 5 &&
                   t <= 0.5 &&
                   input.SeismicForceSystem.RhoEquals1 &&
                   !input.Site.IsSiteClassEorF &&
                   risk <= RiskCategory.II;
        }

        /// <summary>
        /// The simplified design SDs is 1.0, limited to the range 0.7·SDs to SDs. For example,
        /// SDs = 1.2 gives 1.0 and SDs = 2.0 gives 1.4.
        /// </summary>
        private static double SdsDesign(DesignCategory dc)
        {
            return DoubleUtility.Bound(1.0, 0.7 * dc.SDS, dc.SDS);
        }
        #endregion Eqn_Tools

        #region Seismic_Spectrum

        /// <summary>
        /// The method requires TL to be greater than SD1 / SDS, which it keeps in t0; ts is 0.2 of
        /// that value. Example: SDS = 1.0, SD1 = 0.6 give t0 = 0.6 and ts = 0.12, so TL must exceed
        /// 0.6. The constructor receives ts before t0.
        /// </summary>
        private static Return<Spectrum> ResponseSpectrum(SiteInfo site, DesignCategory SDC)
        {
            double t0 = SDC.SD1 / SDC.SDS;
            double ts = 0.2 * t0;
            if (site.TL <= t0)
            {
                return "TL (" + NrStr(site.TL) + ") must be greater than Ts (" + NrStr(t0) + ")";
            }

            return new Spectrum(SDC.SDS, SDC.SD1, ts, t0, site.TL);
        }

        /// <summary>
        /// Formats a time value with three decimals and its unit label, for error messages.
        /// </summary>
        internal static string NrStr(double d)
        {
            return Unit.show(ETUnit.TIME_UNIT, d, ETUnitFormat.FIXED_UNIT, 3, ETShowUnit.SHOW_UNIT);
        }

        #endregion Seismic_Spectrum

        #region WindCalcs

        /// <summary>
        /// The four directions are computed independently. An error in one direction is carried
        /// inside that direction's WindCalc instead of being thrown.
        /// </summary>
        public Wind.WindCalculations WindCalculations(WindCriteria input)
        {
            return new Wind.WindCalculations(
                SingleDirectionWindCalc(input, CardinalDirection.North),
                SingleDirectionWindCalc(input, CardinalDirection.South),
                SingleDirectionWindCalc(input, CardinalDirection.East),
                SingleDirectionWindCalc(input, CardinalDirection.West));
        }

        /// <summary>
        /// Pressure coefficients are resolved first. That step reports large-volume-factor and
        /// Open-enclosure errors, and CalcGCpi, which runs later, only asserts against those
        /// errors. Windward pressures are evaluated on a 60 in grid up to the mean roof height plus
        /// every story level. Duplicate heights within tolerance are merged, then the heights are
        /// sorted.
        /// </summary>
        private Wind.WindCalc SingleDirectionWindCalc(WindCriteria input, CardinalDirection dir)
        {
            var errors = input.IsValid();
            if (errors != null)
                return new Wind.WindCalc(errors);

            var preq1 = CalcPressureCoefficients(input, dir);
            if (preq1.Error != null)
                return new WindCalc(preq1.Error);

            var windward = new WindwardPressures(
                MoreLinq.InclusiveRange_Step(0, input.BuildingParams.MeanRoofHeight, 60)
                    .Concat(input.BuildingParams.Stories.Select(s=>s.LevelHeight))
                    .Distinct(DoubleUtility.EqualityComparer)
                    .OrderBy(e=>e)
                    .Select(z => DesignWindwardWallPressure(input, dir, z)));

            var surface = CalcSurfacePressures(input, dir);
            var forces = CalcStoryForces(input, dir);
            var shears = CalcBaseShears(forces, dir);

            return new WindCalc((PressureCoefficients)preq1, windward, surface, forces, shears);
        }

        /// <summary>
        /// qz is a fixed constant times Kz * Kzt * Kd * Ke * V^2. Its flag records whether Kzt was
        /// calculated rather than ignored or overridden.
        /// </summary>
        private WindwardPressures.VelocityPressure VelocityPressureAtHeight(WindCriteria input, CardinalDirection dir, double z)
        {
            DirectionData direction = input.DirectionParams.Directions[dir];
            double Kz = CalcKz(direction.Exposure, z);
            double Kzt = CalcKzt(direction, z);
            double Kd = input.Site.Kd;
            double Ke = CalcKe(input.Site.Ke, input.Site.Elevation);
            
            // The constant folds unit conversions into the formula, so V must be supplied in the
            // units the constant was derived for.
            double qz = 1.777777777777778E-08 * Kz * Kzt * Kd * Ke * Math.Pow(input.Site.V, 2);

            return new WindwardPressures.VelocityPressure(z, Kd, Ke, Kz, Kzt, direction.KztParams.Option.UseOption == UseOption.Calculate, qz);
        }

        /// <summary>
        /// Ignore gives 1 and Override returns the stored value; reading Value of a null Nullable
        /// throws. Calculate gives (1 + TopoFactor * DistanceFactor * HeightFactor)^2. Example: a
        /// 2D ridge in exposure C with H/Lh = 0.2 at x = 0 and z = 0 gives 1.45 * 0.2 = 0.29, so
        /// Kzt = 1.29^2 = 1.664.
        /// </summary>
        private double CalcKzt(DirectionData dir, double z)
        {
            switch (dir.KztParams.Option.UseOption)
            {
                case UseOption.Ignore:
                    return 1;
                case UseOption.Override:
                    return dir.KztParams.Option.Value.Value;
                case UseOption.Calculate:
                {
                    var TopoFactor = mHillSpeedUp[dir.Exposure][dir.KztParams.HillType] * dir.KztParams.H / dir.KztParams.Lh;
                    // DistanceFactor falls linearly to zero at |x| = multiplier * Lh, and below
                    // zero beyond that distance.
                    var DistanceFactor = 1 - Math.Abs(dir.KztParams.x) / (NormalOrDowndwindFactor(dir.KztParams) * dir.KztParams.Lh);
                    // HeightFactor decays exponentially with height, at a rate set by Gamma for
                    // the hill shape.
                    var HeightFactor = Math.Exp(-Gamma(dir.KztParams) * z / dir.KztParams.Lh);

                    return Math.Pow(1 + TopoFactor * DistanceFactor * HeightFactor, 2);
                }
                default:
                    throw new ArgumentOutOfRangeException("UseOption", dir.KztParams.Option.UseOption, Core.Properties.Resources.AddedANewEnumValue);
            }
        }

        /// <summary>
        /// Height-decay rate for each hill shape: the 3D hill decays fastest and the 2D escarpment
        /// slowest.
        /// </summary>
        private static double Gamma(TopoParameters kzt)
        {
            switch (kzt.HillType)
            {
                case TopoHillShape.Ridge2D:
                    return 3.0;
                case TopoHillShape.Escarpment2D:
                    return 2.5;
                case TopoHillShape.Asymmetric3D:
                    return 4.0;
                default:
                    throw new ArgumentOutOfRangeException("HillType", kzt.HillType, Core.Properties.Resources.AddedANewEnumValue);
            }
        }

        /// <summary>
        /// Only a 2D escarpment with the site downwind uses the wider multiplier 4; every other
        /// case uses 1.5.
        /// </summary>
        private static double NormalOrDowndwindFactor(TopoParameters kzt)
        {
            if (kzt.SiteIsDownwind && kzt.HillType == TopoHillShape.Escarpment2D)
                return 4;
            else
                return 1.5;
        }

        /// <summary>
        /// Kz = 2.01 * (z / zg)^(2 / alpha), with z floored at 180 in for every exposure; the
        /// table's z-min is not used here. Example: exposure C at z = 180 gives 2.01 *
        /// (1/60)^0.2105, about 0.849.
        /// </summary>
        private double CalcKz(Exposure exposure, double z)
        {
            var alpha = mTerrainConstants[exposure]["alpha"];
            var zg = mTerrainConstants[exposure]["zg"];
            
            double effHeight = Math.Max(z, 180);
            
            return 2.01 * Math.Pow(effHeight / zg, 2.0 / alpha);
        }

        private double CalcKe(FactorInfo keOption, double zg)
        {
            switch (keOption.UseOption)
            {
                case UseOption.Ignore:
                    return 1;
                case UseOption.Override:
                    return keOption.Value.Value;
                default:
                    // Reached for Calculate and any other option. The elevation is converted from
                    // inches to feet. Example: 12000 in (1000 ft) gives exp(-0.0362), about 0.964.
                    return Math.Exp(-0.0000362 * zg / 12);
            }
        }

        /// <summary>
        /// 1/eta - (1 - e^(-2 eta)) / (2 eta^2), using 1 as its limit at eta = 0 to avoid dividing
        /// by zero. Example: eta = 1 gives 1 - 0.4323 = 0.5677. The formula is identical to EtaRat;
        /// this copy serves CalcFlexibleEccentricity.
        /// </summary>
        internal static double EtaInt(double eta)
        {
            if (!DoubleUtility.IsZero(eta))
                return 1 / eta - (1 - Math.Pow(Math.E, -2 * eta)) / (2 * eta * eta);
            else return 1;
        }

        /// <summary>
        /// Same formula and zero case as EtaInt; this copy serves CalcFlexibleGust.
        /// </summary>
        internal static double EtaRat(double eta)
        {
            if (!DoubleUtility.IsZero(eta))
                return 1 / eta - (1 - Math.Pow(Math.E, -2 * eta)) / (2 * eta * eta);
            else return 1;
        }

        /// <summary>
        /// Pairs the velocity-pressure breakdown at height z with the windward wall pressure for
        /// both signs of internal pressure.
        /// </summary>
        private WindwardPressures.PressureAtHeight DesignWindwardWallPressure(WindCriteria input, CardinalDirection dir, double z)
        {
            var windwardPressure = VelocityPressureAtHeight(input, dir, z);
            double posPressure = DesignWallPressure(input, dir, WindWallType.Windward, z, true);
            double negPressure = DesignWallPressure(input, dir, WindWallType.Windward, z, false);
            return new WindwardPressures.PressureAtHeight(windwardPressure, posPressure, negPressure);
        }

        /// <summary>
        /// p = q * G * Cp - qh * GCpi. Windward walls use q at height z; other walls use q at the
        /// mean roof height. Internal pressure always uses the roof-height q. Example: qz = 20, qh
        /// = 25, G = 0.85, Cp = 0.8, GCpi = +0.18 gives 13.6 - 4.5 = 9.1, and -0.18 gives 18.1.
        /// </summary>
        private double DesignWallPressure(WindCriteria wc, CardinalDirection windwardPressure, WindWallType surface, double z, bool positiveGCpi)
        {
            var direction = wc.DirectionParams.Directions[windwardPressure];
            double qh = VelocityPressureAtHeight(wc, windwardPressure, z).qz;
            double zqh = VelocityPressureAtHeight(wc, windwardPressure, wc.BuildingParams.MeanRoofHeight).qz;

            var gust = CalcGust(direction, wc.BuildingParams.MeanRoofHeight, wc.BuildingParams.B(windwardPressure), wc.BuildingParams.L(windwardPressure), wc.Site.V);

            var Cp = WallPressureCp(surface, wc.BuildingParams, windwardPressure);
            var GCpi = CalcGCpi(windwardPressure, wc.EnclosureParams, positiveGCpi);

            return (surface == WindWallType.Windward ? qh : zqh) * (double)gust.G * Cp - zqh * GCpi;
        }

        /// <summary>
        /// Leeward and side walls are evaluated at the mean roof height only, each for both
        /// internal-pressure signs, followed by one entry per roof region.
        /// </summary>
        private SurfacePressures CalcSurfacePressures(WindCriteria input, CardinalDirection dir)
        {
            return new SurfacePressures(new[] { WindWallType.Leeward, WindWallType.Side }
                .Select(wallType => new
                {
                    wallType,
                    a = DesignWallPressure(input, dir, wallType, input.BuildingParams.MeanRoofHeight, true),
                    b = DesignWallPressure(input, dir, wallType, input.BuildingParams.MeanRoofHeight, false),
                })
                .Select(r => new SurfacePressures.RegionPressure(Utilities.Name(r.wallType), r.a, r.b))
                .Concat(RoofPressures(input, dir))
                );
        }

        /// <summary>
        /// Each roof region gives qh * (G * Cp - GCpi) for both signs and is labelled with a
        /// 1-based index. Example: Cp = -0.9, G = 0.85, qh = 25 give -23.625 with +0.18 and -14.625
        /// with -0.18.
        /// </summary>
        private IEnumerable<SurfacePressures.RegionPressure> RoofPressures(WindCriteria input, CardinalDirection dir)
        {
            var wind = input.DirectionParams.Directions[dir];
            var qh = VelocityPressureAtHeight(input, dir, input.BuildingParams.MeanRoofHeight).qz;

            var gust = CalcGust(wind, input.BuildingParams.MeanRoofHeight, input.BuildingParams.B(dir), input.BuildingParams.L(dir), input.Site.V);

            var GCpiPositive = CalcGCpi(dir, input.EnclosureParams, true);
            var GCpiNegative = CalcGCpi(dir, input.EnclosureParams, false);

            return wind.RoofCoefficients.Regions
                .Select((Cp, i) => new SurfacePressures.RegionPressure($"Roof: Region {i + 1}", qh * ((double)gust.G * Cp - GCpiPositive), qh * ((double)gust.G * Cp - GCpiNegative)))
                ;
        }

        /// <summary>
        /// Net along-wind pressure: windward at height z minus leeward at roof height. GCpi does
        /// not appear. Because the leeward Cp is negative, the two magnitudes add. Example: 20 *
        /// 0.85 * 0.8 - 25 * 0.85 * (-0.5) = 13.6 + 10.625 = 24.225.
        /// </summary>
        private double DesignDirectionPressure(WindCriteria input, CardinalDirection windwardPressure, double z)
        {
            var direction = input.DirectionParams.Directions[windwardPressure];
            double qh = VelocityPressureAtHeight(input, windwardPressure, z).qz;
            double qroof = VelocityPressureAtHeight(input, windwardPressure, input.BuildingParams.MeanRoofHeight).qz;

            var gust = CalcGust(direction, input.BuildingParams.MeanRoofHeight, input.BuildingParams.B(windwardPressure), input.BuildingParams.L(windwardPressure), input.Site.V);

            double windward = WallPressureCp(WindWallType.Windward, input.BuildingParams, windwardPressure);
            double leeward  = WallPressureCp(WindWallType.Leeward,  input.BuildingParams, windwardPressure);

            return qh * (double)gust.G * windward - qroof * (double)gust.G * leeward;
        }

        /// <summary>
        /// Keeps the story forces whose primary direction is this wind direction and defines seven
        /// results: Cases 1 and 2, Cases 3 and 4 once for each perpendicular direction, and the
        /// minimum wind case.
        /// </summary>
        private BaseShears CalcBaseShears(StoryForces forces, CardinalDirection dir)
        {
            var dirForces = forces.Where(f => f.PrimaryDirection == dir).Execute();

            var secondaryDirections = SecondaryDirections(dir);
            CardinalDirection nns = secondaryDirections.Item1;
            CardinalDirection ewe = secondaryDirections.Item2;

            return new BaseShears(new List<BaseShears.WindBaseShear>
            {
                new BaseShears.WindBaseShear(DesignWindLC.Case1, null, dirForces),
                new BaseShears.WindBaseShear(DesignWindLC.Case2, null, dirForces),
                new BaseShears.WindBaseShear(DesignWindLC.Case3, nns, dirForces),
                new BaseShears.WindBaseShear(DesignWindLC.Case3, ewe, dirForces),
                new BaseShears.WindBaseShear(DesignWindLC.Case4, nns, dirForces),
                new BaseShears.WindBaseShear(DesignWindLC.Case4, ewe, dirForces),
                new BaseShears.WindBaseShear(DesignWindLC.MinimumWind, null, dirForces),
            });
        }

        /// <summary>
        /// The base level is prepended and dropped if null. Each remaining level gets its
        /// eccentricities, and those feed the load-case forces.
        /// </summary>
        private StoryForces CalcStoryForces(WindCriteria input, CardinalDirection dir)
        {
            var eccs =
                input.BuildingParams.Stories.Prepend(input.BuildingParams.BaseLevel).Where(s=>s!=null)
                    .Select(s => EccAtLevel(input, dir, s));

            return new StoryForces(
                eccs
                    .SelectMany(ecc => ForceAtLevel(input, ecc))
                , eccs);
        }

        /// <summary>
        /// Eccentricity is found for the wind direction and for both perpendicular directions,
        /// because Cases 3 and 4 combine forces from them.
        /// </summary>
        private StoryEccentricities.LevelEccentricity EccAtLevel(WindCriteria input, CardinalDirection dir, BuildingParameters.SingleStory level)
        {
            var secondaryDirections = SecondaryDirections(dir);
            var ecc2 = secondaryDirections.Item1;
            var ecc3 = secondaryDirections.Item2;

            var e1 = CalcEccentricity(input, dir, level);
            var e2 = CalcEccentricity(input, ecc2, level);
            var e3 = CalcEccentricity(input, ecc3, level);

            return new StoryEccentricities.LevelEccentricity(level, dir, e1, ecc2, e2, ecc3, e3);
        }
        
        /// <summary>
        /// A linear force is net pressure integrated over the tributary height. It is multiplied by
        /// B for the primary force, and the perpendicular linear forces are multiplied by L of the
        /// primary direction. Example: linear force 10 and B = 600 give F1 = 6000; Case 2 gives
        /// 4500 with torsion 4500 * e1.
        /// </summary>
        private IEnumerable<StoryForces.StoryLevelForce> ForceAtLevel(WindCriteria input, StoryEccentricities.LevelEccentricity ecc)
        {
            var ecc1 = ecc.PrimaryDirection;
            var level = ecc.Level;
            var ecc2 = ecc.SecondaryDirection1;
            var ecc3 = ecc.SecondaryDirection2;
            var e1 = ecc.PrimaryEcc;
            var e2 = ecc.SecondaryEcc1;
            var e3 = ecc.SecondaryEcc2;

            double B = input.BuildingParams.B(ecc1);
            double L = input.BuildingParams.L(ecc1);
            double linearForceAtLevel = LinearForceAtLevel(input, ecc1, level);
            double linearForceAtLevel2 = LinearForceAtLevel(input, ecc2, level);
            double linearForceAtLevel3 = LinearForceAtLevel(input, ecc3, level);
            double TribF1 = linearForceAtLevel2 * L;
            double TribF2 = linearForceAtLevel3 * L;
            double _F1 = linearForceAtLevel * B;

            //case 1
            yield return new StoryForces.StoryLevelForce(DesignWindLC.Case1, level, ecc1, _F1);
            //case 2
            double Case2_F = _F1 * 0.75;
            // Case 2 torsion is the reduced force times the primary eccentricity.
            double Case2_T = Case2_F * e1;
            yield return new StoryForces.StoryLevelForce(DesignWindLC.Case2, level, ecc1, Case2_F, null, null, Case2_T);

            // Case 3 and 4 shears
            double Case3_F = Case2_F;
            // Case 3 pairs 75% of the primary force with 75% of each perpendicular force, without
            // torsion.
            double Case3_F2 = TribF1 * 0.75;
            double Case3_F3 = TribF2 * 0.75;

            // cases 3 and 4 direction 1 ( with F2 )
            yield return new StoryForces.StoryLevelForce(DesignWindLC.Case3, level, ecc1, Case3_F, ecc2, Case3_F2);
            // cases 3 and 4 direction 2 (with F3)
            yield return new StoryForces.StoryLevelForce(DesignWindLC.Case3, level, ecc1, Case3_F, ecc3, Case3_F3);

            //Case 4 // F with ecc

            double Case4_F = Case2_F * 0.75;
            // Case 4 applies a further 75% to each force, so each ends at 56.25% of its full
            // value.
            double Case4_F2 = Case3_F2 * 0.75;
            double Case4_F3 = Case3_F3 * 0.75;

            // Direction 1
            double Case4_T_1 = Case4_F * e1 + Case4_F2 * e2;
            double Case4_T_2 = Case4_F * e1 + Case4_F3 * e3;

            yield return new StoryForces.StoryLevelForce(DesignWindLC.Case4, level, ecc1, Case4_F, ecc2, Case4_F2, Case4_T_1);
            yield return new StoryForces.StoryLevelForce(DesignWindLC.Case4, level, ecc1, Case4_F, ecc3, Case4_F3, Case4_T_2);
            
            // Min Wind
            double minWindF = 0.0001111111111111111 * (level.TributaryEnd - level.TributaryStart) * B;

            yield return new StoryForces.StoryLevelForce(DesignWindLC.MinimumWind, level, ecc1, minWindF);
        }

        /// <summary>
        /// Integrates DesignDirectionPressure over the story's tributary height, with 2000 passed
        /// as Integrate's last argument. Pressure times height gives force per unit width.
        /// </summary>
        private double LinearForceAtLevel(WindCriteria input, CardinalDirection dir, BuildingParameters.SingleStory level)
        {
            return DoubleUtility.Integrate(level.TributaryStart, level.TributaryEnd, i => DesignDirectionPressure(input, dir, i), 2000);
        }

        /// <summary>
        /// Returns the two directions perpendicular to the wind. The pair order is fixed, and
        /// callers rely on Item1 and Item2 consistently.
        /// </summary>
        private (CardinalDirection, CardinalDirection) SecondaryDirections(CardinalDirection dir)
        {
            return dir == CardinalDirection.North || dir == CardinalDirection.South
                ? (CardinalDirection.East, CardinalDirection.West)
                : (CardinalDirection.North, CardinalDirection.South);
        }

        /// <summary>
        /// Only flexible gust data uses the dynamic formula; every other gust type uses the rigid
        /// 0.15 * B.
        /// </summary>
        private double CalcEccentricity(WindCriteria input, CardinalDirection dir, BuildingParameters.SingleStory level)
        {
            if (input.DirectionParams.Directions[dir].Gust is GustFlexible flex)
                return CalcFlexibleEccentricity(input, dir, level, flex);
            else
                return CalcRigidEccentricity(input.BuildingParams.B(dir));
        }

        private double CalcRigidEccentricity(double B)
        {
            return 0.15 * B;
        }

        /// <summary>
        /// Rebuilds the flexible gust terms and combines them as (eQ + 1.7 Iz * sqrt((3.4 Q eQ)^2 +
        /// (gV R eR)^2)) / (1 + 1.7 Iz * sqrt((3.4 Q)^2 + (gV R)^2)). The GustIz overload used here
        /// resolves c and z-bar just as CalcFlexibleGust does, so both share Iz.
        /// </summary>
        private double CalcFlexibleEccentricity(WindCriteria input, CardinalDirection dir, BuildingParameters.SingleStory level, GustFlexible flex)
        {
            var exposure = input.DirectionParams.Directions[dir].Exposure;
            var h = input.BuildingParams.MeanRoofHeight;
            var B = input.BuildingParams.B(dir);
            var L = input.BuildingParams.L(dir);
            var V = input.Site.V;

            var zbar = GustZbar(exposure, h);
            var Lz = GustLz(exposure, h);
            var iz = GustIz(exposure, h);
            var Q = GustQ(h, B, Lz);
            // 3600 * n1 must exceed 1: otherwise the log is not positive, and g becomes NaN or
            // zero, which breaks gV.
            var g = Math.Sqrt(2 * Math.Log(3600 * flex.n1, Math.E));
            var gV = g + 0.577 / g;
            var vbar = mTerrainConstants[exposure]["b-bar"] * Math.Pow(zbar / 396d, mTerrainConstants[exposure]["alpha-bar"]) * (88 / 60.0) * V * 12;
            var n1Lz = flex.n1 * Lz / vbar;
            var Fb = EtaInt(4.6 * flex.n1 * h / vbar);
            var Fd = EtaInt(4.6 * flex.n1 * B / vbar);
            var Fl = EtaInt(15.4 * flex.n1 * L / vbar);
            var R2 = 7.47 * n1Lz / Math.Pow((1.0 + 10.3 * n1Lz), 5.0 / 3.0) * Fb * Fd * (0.53 + 0.47 * Fl) / flex.beta;
            double RR = Math.Sqrt(R2);

            // North or south wind uses the level's east-west EsubR; east or west wind uses the
            // north-south one.
            double EsubR = dir == CardinalDirection.North || dir == CardinalDirection.South
                ? level.EsubREastWest
                : level.EsubRNorthSouth;

            double ecc_rigid = CalcRigidEccentricity(B);
            double ecc_flex = ecc_rigid + 1.7 * iz * Math.Sqrt(Math.Pow(3.4 * Q * ecc_rigid, 2) + gV * gV * RR * RR * EsubR * EsubR);

            double GstFlex_Denominator = 1 + 1.7 * iz * Math.Sqrt(Math.Pow(3.4 * Q, 2) + gV * gV * RR * RR);

            return ecc_flex / GstFlex_Denominator;
        }

        /// <summary>
        /// CalcEnclosure here is both a type and a method name. The first case calls the overload
        /// below with the typed value, and the override case returns the stored classification for
        /// the direction. Any other data type throws.
        /// </summary>
        private Enclosure CalcEnclosure(BaseEnclosure encl, CardinalDirection direction)
        {
            switch (encl)
            {
                case CalcEnclosure ce:
                    return CalcEnclosure(ce, direction);
                case OverrideEnclosure oe:
                    return oe.Enclosure[direction];
            }

            throw new IXRARIXException("Unrecognized Enclosure data in ASCE716Spec CalcEnclosure");
        }

        /// <summary>
        /// Ao and Ag are the openings and gross area of the wall facing the wind. An opening ratio
        /// of 0.8 or more is Open.
        /// </summary>
        private Enclosure CalcEnclosure(CalcEnclosure encl, CardinalDirection direction)
        {
            var Ao = encl.Ao[direction];
            var Ag = encl.Ag[direction];

            var openRatio = Ao / Ag;

            if (openRatio >= 0.8)
                return Enclosure.Open;

            // delta is the smaller of 1% of Ag and 576 in^2. Example: Ag = 14400 gives 144.
            double delta = Math.Min(0.01 * Ag, 4 * 12 * 12);

            // The totals cover all walls plus the roof, minus the windward wall.
            double sumAoi = encl.Ao.Values.Sum() + encl.RoofAo - Ao;
            double sumAgi = encl.Ag.Values.Sum() + encl.RoofAg - Ag;

            // Enclosed needs Ao below delta. PartiallyEnclosed needs Ao above both delta and 1.1
            // times the other openings. Both need the rest of the envelope at most 20% open. An Ao
            // exactly equal to delta matches neither and becomes PartiallyOpen.
            if (Ao < delta && sumAoi/sumAgi <= 0.2)
                return Enclosure.Enclosed;
            else if (Ao > 1.1 * sumAoi && Ao > delta && sumAoi / sumAgi <= 0.2)
                return Enclosure.PartiallyEnclosed;
            else
                return Enclosure.PartiallyOpen;
        }

        /// <summary>
        /// Dispatches on the gust type. Types other than rigid and flexible throw.
        /// </summary>
        private BaseGustResult CalcGust(DirectionData dir, double h, double B, double L, double V)
        {
            switch (dir.Gust)
            {
                case GustRigid k:
                    return CalcRigidGust(dir.Exposure, k, h, B);
                case GustFlexible k:
                    return CalcFlexibleGust(dir.Exposure, k, h, B, L, V);
            }

            throw new IXRARIXException("Unrecognized Gust data in ASCE716Spec CalcGust");
        }

        /// <summary>
        /// UsePoint85 returns 0.85 with no further work. Otherwise G = 0.925 (1 + 1.7 * 3.4 Iz Q) /
        /// (1 + 1.7 * 3.4 Iz). Example: Iz = 0.2 and Q = 0.9 give 0.925 * 2.0404 / 2.156, about
        /// 0.875.
        /// </summary>
        private GustRigidResult CalcRigidGust(Exposure exposure, GustRigid rigid, double h, double B)
        {
            if (rigid.UsePoint85)
                return new GustRigidResult(new CodeValue(0.85, ETUnit.UNITLESS_UNIT, "Sec. 26.11.1"));
            
            var c = mTerrainConstants[exposure]["c"];
            
            var zbar = GustZbar(exposure, h);
            var iz = GustIz(c, zbar);
            var Lz = GustLz(exposure, h);
            var Q = GustQ(h, B, Lz);

            return new GustRigidResult(new CodeValue(0.925 * (1 + 1.7 * 3.4 * iz * Q) / (1 + 1.7 * 3.4 * iz), ETUnit.UNITLESS_UNIT, "Eqn 26.11-6"), c, zbar, iz, Lz, Q);
        }

        /// <summary>
        /// gV is g + 0.577 / g, with g built from n1. Mean speed vbar scales with z-bar through the
        /// alpha-bar power, and Fb, Fd and Fl are EtaRat of reduced frequencies from h, B and L.
        /// </summary>
        private GustFlexibleResult CalcFlexibleGust(Exposure exposure, GustFlexible flex, double h, double B, double L, double V)
        {
            var c = mTerrainConstants[exposure]["c"];

            var zbar = GustZbar(exposure, h);
            var Lz = GustLz(exposure, h);
            var iz = GustIz(c, zbar);
            var Q = GustQ(h, B, Lz);
            var g = Math.Sqrt(2 * Math.Log(3600 * flex.n1, Math.E));
            var gV = g + 0.577 / g;
            var vbar = mTerrainConstants[exposure]["b-bar"] * Math.Pow(zbar / 396d, mTerrainConstants[exposure]["alpha-bar"]) * (88 / 60.0) * V * 12;
            var n1Lz = flex.n1 * Lz / vbar;
            var Fb = EtaRat(4.6 * flex.n1 * h / vbar);
            var Fd = EtaRat(4.6 * flex.n1 * B / vbar);
            var Fl = EtaRat(15.4 * flex.n1 * L / vbar);
            // Rn uses n1 * Lz / vbar, and RR combines it with Fb, Fd, Fl and the damping ratio
            // beta, which divides.
            var Rn = 7.47 * n1Lz / Math.Pow((1 + 10.3 * n1Lz), 5 / 3.0);
            var RR = Math.Sqrt(Rn * Fb * Fd * (0.53 + 0.47 * Fl) / flex.beta);
            
            // Same 0.925 scaling and denominator as the rigid case, but the numerator adds
            // resonance (gV * RR) to the background term 3.4 Q in quadrature.
            return new GustFlexibleResult(
                new CodeValue(0.925 * (1 + 1.7 * iz * Math.Sqrt(3.4 * 3.4 * Q * Q + gV * gV * RR * RR)) / (1 + 1.7 * 3.4 * iz), ETUnit.UNITLESS_UNIT, "26.11-10"), c, zbar, iz, Lz, Q, gV, vbar, Rn, Fb, Fd, Fl, RR);
        }

        /// <summary>
        /// z-bar = max(0.6 * h, z-min). Example: exposure B with h = 480 gives 288, which is raised
        /// to 360.
        /// </summary>
        private double GustZbar(Exposure exposure, double h)
        {
            return Math.Max(0.6 * h, mTerrainConstants[exposure]["z-min"]);
        }

        /// <summary>
        /// Lz = l * (z-bar / 396)^epsilon-bar, with both length terms in inches.
        /// </summary>
        private double GustLz(Exposure exposure, double h)
        {
            var zBar = GustZbar(exposure, h);
            return mTerrainConstants[exposure]["l"] * Math.Pow(zBar / 396d, mTerrainConstants[exposure]["epsilon-bar"]);
        }

        /// <summary>
        /// Resolves c and z-bar from the exposure table, then uses the overload below.
        /// </summary>
        private double GustIz(Exposure exposure, double h)
        {
            return GustIz(mTerrainConstants[exposure]["c"], GustZbar(exposure, h));
        }

        /// <summary>
        /// Iz = c * (396 / z-bar)^(1/6), so intensity falls slowly as z-bar grows.
        /// </summary>
        private double GustIz(double c, double zBar)
        {
            return c * Math.Pow(396d / zBar, 1 / 6.0);
        }

        /// <summary>
        /// Q = sqrt(1 / (1 + 0.63 * ((B + h) / Lz)^0.63)). It approaches 1 as the building gets
        /// small relative to Lz.
        /// </summary>
        private double GustQ(double h, double B, double Lz)
        {
            return Math.Sqrt(1 / (1 + 0.63 * Math.Pow((B + h) / Lz, 0.63)));
        }

        /// <summary>
        /// The large-volume-factor error must be returned here, because CalcGCpi only asserts on
        /// it. The Open check comes after GCpi is computed, and it depends on which wall faces the
        /// wind.
        /// </summary>
        private Return<PressureCoefficients> CalcPressureCoefficients(WindCriteria crit, CardinalDirection dir)
        {
            var gust = CalcGust(crit.DirectionParams.Directions[dir], crit.BuildingParams.MeanRoofHeight, crit.BuildingParams.B(dir), crit.BuildingParams.L(dir), crit.Site.V);

            double windwardCp = WallPressureCp(WindWallType.Windward, crit.BuildingParams, dir);
            double leewardCp  = WallPressureCp(WindWallType.Leeward,  crit.BuildingParams, dir);
            double sideCp     = WallPressureCp(WindWallType.Side,     crit.BuildingParams, dir);

            Enclosure enclosure = CalcEnclosure(crit.EnclosureParams.EnclosureData, dir);

            (double? vf, string error) = CalcLargeVolumeFactor(crit.EnclosureParams, enclosure);
            if (error != null)
                return error;

            var GCpiPositive = CalcGCpi(dir, crit.EnclosureParams, true);
            
            if(enclosure == Enclosure.Open)
                return $"Open enclosure classifications are not permitted. The building enclosure is classified as 'Open' when the {Utilities.Name(dir)} wall receives positive pressure.";

            return new PressureCoefficients(gust, windwardCp, leewardCp, sideCp, enclosure, vf, GCpiPositive, crit.DirectionParams.Directions[dir].RoofCoefficients);

        }
        
        /// <summary>
        /// Windward 0.8 and side -0.7 are constants. Only the leeward value depends on the plan
        /// ratio L/B for this direction.
        /// </summary>
        private double WallPressureCp(WindWallType surface, BuildingParameters bldg, CardinalDirection dir)
        {
            switch (surface)
            {
                case WindWallType.Windward:
                    return 0.8;
                case WindWallType.Leeward:
                    return LeewardWallCp(bldg.L(dir) / bldg.B(dir));
                case WindWallType.Side:
                    return -0.7;
                default:
                    throw new ArgumentOutOfRangeException("surface", surface, Core.Properties.Resources.AddedANewEnumValue);
            }
        }

        /// <summary>
        /// -0.5 up to L/B = 1, then linear to -0.3 at 2 and to -0.2 at 4, constant beyond that.
        /// Example: L/B = 3 gives -0.25. The points are passed with the larger x first.
        /// </summary>
        internal static double LeewardWallCp(double L_B)
        {
            if (L_B <= 1)
                return -0.5;
            if (L_B <= 2)
                return DoubleUtility.LinearInterpolateY3(2, -0.3, 1, -0.5, L_B);
            if (L_B <= 4)
                return DoubleUtility.LinearInterpolateY3(4, -0.2, 2, -0.3, L_B);
            return -0.2;
        }
        
        /// <summary>
        /// Enclosed and PartiallyOpen use 0.18; PartiallyEnclosed uses 0.55 times the volume
        /// factor, and a null factor counts as 1. Open gives 0. Example: PartiallyEnclosed with
        /// factor 0.8 gives +/-0.44.
        /// </summary>
        private double CalcGCpi(CardinalDirection direction, EnclosureParameters e, bool positiveValue)
        {
            int sign = positiveValue ? 1 : -1;
            Enclosure enclosureType = CalcEnclosure(e.EnclosureData, direction);

            (double? vf, string error) = CalcLargeVolumeFactor(e, enclosureType);
            Debugging.AssertCondition(error == null, "Unexpected error in the Large Volume Factor.");

            switch (enclosureType)
            {
                case Enclosure.Enclosed:
                case Enclosure.PartiallyOpen:
                    return sign * (vf ?? 1) * 0.18;
                case Enclosure.PartiallyEnclosed:
                    return sign * (vf ?? 1) * 0.55;
                case Enclosure.Open:
                    return 0;
            }

            throw new ArgumentOutOfRangeException("enclosure", enclosureType, Core.Properties.Resources.AddedANewEnumValue);
        }

        /// <summary>
        /// Ignore returns null, which CalcGCpi treats as 1. Override returns the stored value.
        /// Calculate returns 1 unless the building is partially enclosed.
        /// </summary>
        private (double? vf, string error) CalcLargeVolumeFactor(EnclosureParameters e, Enclosure enclosure)
        {
            var lvf = e.LVParams;

            switch (lvf.Option.UseOption)
            {
                case UseOption.Ignore:
                    return (null, null);
                case UseOption.Override:
                    return (lvf.Option.Value.Value, null);
                case UseOption.Calculate:
                    {
                        // This runs before the enclosure test, so overridden enclosure data
                        // without Aog returns an error even when the building is not partially
                        // enclosed.
                        if (e.EnclosureData is OverrideEnclosure && !lvf.Aog.HasValue)
                            return (null, "Unable to determine Aog for the Large Volume Factor. Either override the value, or set the Enclosure Mode to Calculate.");

                        // Only partially enclosed buildings get a reduced factor; all others use 1.0
                        if (enclosure != Enclosure.PartiallyEnclosed)
                            return (1, null);

                        // Without an Aog value, the total wall openings are used, not counting
                        // roof openings. Zero openings give 1.
                        double Aog = lvf.Aog ?? ((CalcEnclosure) e.EnclosureData).Ao.Values.Sum(); 
                        if (DoubleUtility.IsZero(Aog))
                            return (1, null);

                        // The volume is converted from cubic inches to cubic feet (12^3 = 1728).
                        double Vi = lvf.Vi / 1728;

                        // convert Aog from in^2 to ft^2
                        double Aog_ft2 = Aog / (12.0 * 12.0);

                        // Ri = 0.5 * (1 + 1 / sqrt(1 + Vi / (22800 Aog))), capped at 1. Example:
                        // Vi = 1,000,000 ft^3 and Aog = 100 ft^2 give about 0.917.
                        return (Math.Min(0.5 * (1 + 1 / Math.Sqrt(1 + Vi / (22800 * Aog_ft2))), 1), null);
                    }
                default:
                    throw new ArgumentOutOfRangeException("UseOption", lvf.Option.UseOption, Core.Properties.Resources.AddedANewEnumValue);
            }
        }

        #endregion
    }
}
