/*
 * Implements one concrete design code's strength and detailing checks for beams and columns,
 * exposed through a single lazily created instance. Beam flexure finds the tension-steel strain at
 * the balance between concrete and steel forces, and derives the lever arm from that strain.
 * Shear, torsion and longitudinal-tie checks all share one mid-depth strain
 * (StrainAtMidDepth_Eqn11_13), which feeds both β for the concrete term and θ for the stirrup
 * term. Rectangular-pattern columns are turned into equivalent beam sections and sent through the
 * beam shear path, while round-pattern columns use their own Vc and Vs methods. Every steel yield
 * stress passes through DesignFy, whose flag tells each result to report the capped value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.Engineering.Results;
using IXRARIX.Core.Utility;
using IXRARIX.Data;
using IXRARIX.Data.Materials;
using IXRARIX.Data.Shapes;
using IXRARIX.Data.Shapes.Parametric;
using IXRARIX.Design.Members.Concrete.Column;
using IXRARIX.Design.Results;
using IXRARIX.Core.Units;
using IXRARIX.Core.Units.Support;

namespace IXRARIX.Design.Members.Concrete
{
    /// <summary>
    /// CSA A23.3-19 is the design code for concrete.
    /// </summary>
    public sealed class CSA2019Spec: IConcreteSpec
    {
        public const string SpecificationName = "CSA A23.3:19";
        public const double Es = 29007.54756; // psi = 200000 mPa
        public const double PhiConcrete = 0.65;
        public const double PhiReinforcement = 0.85;
        /// <summary>
        /// Only the private constructor assigns this value, so every caller of the shared instance
        /// sees the same crushing strain in flexure, balance-ratio and interaction-diagram
        /// calculations.
        /// </summary>
        private readonly double concreteStrainLimit; //< Amount of concrete compressive strain at crushing, see instance initialization.

        /// <summary>
        /// Lazy&lt;T&gt; with its default mode builds one instance on first access to Instance, in
        /// a thread-safe way, and returns that same object afterwards.
        /// </summary>
        private static readonly Lazy<CSA2019Spec> lazy = new(() => new CSA2019Spec());

        public double ConcreteStrainLimit => concreteStrainLimit;

        /// <summary>
        /// Get an instance of the current design specification.
        /// </summary>
        public static CSA2019Spec Instance => lazy.Value;

        /// <summary>
        /// Use the instance property instead of constructing a new instance.
        /// </summary>
        private CSA2019Spec()
        {
            concreteStrainLimit = 0.0035;
        }

        /// <summary>
        /// Returns an error capacity, carrying its clause reference, before any strength work when
        /// the tension face has no steel or the bars do not fit. isPositive picks the bottom bars
        /// as tension steel, and false picks the top bars.
        /// </summary>
        public SpecCapacity PhiMn(ConcreteBeamSection section, bool isPositive)
        {
            Debugging.AssertObject(section, "section sent to PhiMn");

            double areaOfSteel = isPositive ? section.BottomBarArea : section.TopBarArea;
            if (DoubleUtility.IsZero(areaOfSteel))
            {
                return new SpecCapacity("Section is missing required bending reinforcement.", ETUnit.MOMENT_UNIT, "Clause 10");
            }

            // The fit check uses the same spacing rules that CalcD later uses to place bar layers,
            // so a section that passes here also gives a d.
            if (!ConcreteBeamFitGuide.RebarFitsInBeam(section, isPositive, MinimumParallelBarSpacing, MinimumLayerSpacing, 2))
            {
                return new SpecCapacity("Reinforcement doesn't fit in cross-section", ETUnit.MOMENT_UNIT, "Clause 7");
            }

            return PhiMn(section, areaOfSteel, isPositive);
        }

        /// <summary>
        /// This overload takes the steel area as an argument, so AsRequired and AsMax can run it
        /// over trial areas that differ from the bars actually in the section.
        /// </summary>
        private SpecCapacity PhiMn(ConcreteBeamSection section, double areaOfSteel, bool isPositive)
        {
            // A null strain means the solver found no strain at or above yield, and the method
            // gives up instead of computing a moment.
            double? steelStrain = FlexuralSteelStrain(section, areaOfSteel, isPositive);
            if (steelStrain == null)
            {
                return new SpecCapacity("Reinforcement strain is less than yield.", ETUnit.MOMENT_UNIT, "10.5.2");
            }

            double D = CalcD(section, isPositive);
            // Similar triangles from the crushing strain to the steel strain set the neutral axis.
            // For example, with D = 20, εs = 0.005 and εcu = 0.0035, c = 20·0.0035/0.0085 ≈ 8.24.
            double c = D * ConcreteStrainLimit / (steelStrain.Value + ConcreteStrainLimit);
            double a = Beta1(section.Concrete.Fc) * c;
            // Item2 of the compression-zone result is subtracted from d to form the lever arm in
            // the capacity below, so it has to be the depth from the compression face to the
            // centroid of the stress block.
            double T = ConcreteUtility.CompressionArea(section, a, isPositive).Item2;

            (double Fy, bool steelIsProcessed) = DesignFy(section.Fy);

            // The capacity is the factored steel force times the lever arm, ϕs·As·Fy·(d − T). The
            // Fy detail is added only when DesignFy capped the yield stress.
            return new SpecCapacity(
                    PhiReinforcement * areaOfSteel * Fy * (D - T), ETUnit.MOMENT_UNIT, "10.1",
                details: MoreLinq.Enumerate<Detail>(
                    new PhysicalDetail("ϕs", ETUnit.UNITLESS_UNIT, PhiReinforcement),
                    new PhysicalDetail("d", ETUnit.LENGTH_SMALL_UNIT, D),
                    new PhysicalDetail("beff", ETUnit.LENGTH_SMALL_UNIT, section.EffectiveWidth),
                    new TextDetail("Tension at: " + (isPositive ? "Bottom" : "Top")),
                    new TextDetail("Bar Set: " + (isPositive ? section.BottomBarText : section.TopBarText)),
                    new PhysicalDetail("As Prov.", ETUnit.AREA_SMALL_UNIT, areaOfSteel)
                )
            ).MapIf(steelIsProcessed, sc => sc.WithDetail("Fy", ETUnit.STRESS_UNIT, Fy));
        }

        /// <summary>
        /// Both the base value and the slope use ksi-to-MPa conversion. For example, f'c = 30 MPa
        /// gives 0.85 − 0.045 = 0.805. The 0.67 floor takes over from 120 MPa upward.
        /// </summary>
        public static double Alpha1(double fc)
        {
            double result = PhiReinforcement - 0.0015*fc.ToMPa();
            return Math.Max(result, 0.67);
        }

        /// <summary>
        /// For example, f'c = 30 MPa gives 0.97 − 0.075 = 0.895. The floor of 0.67 applies once f'c
        /// reaches 120 MPa.
        /// </summary>
        public static double Beta1(double fc)
        {
            double result = 0.97 - 0.0025 * fc.ToMPa();
            return Math.Max(result, 0.67);
        }

        /// <summary>
        /// Passes the factored steel force and the factored concrete stress factor α1·ϕc to the
        /// shared solver, so the strain it returns belongs to the factored force balance.
        /// </summary>
        private double? FlexuralSteelStrain(ConcreteBeamSection section, double aSteel, bool isPositive)
        {
            (double Fy, bool isProcessed) = DesignFy(section.Fy);
            // This is the stop test handed to the solver. It returns true once the neutral-axis
            // ratio for a trial strain is no larger than the balanced ratio, with a 0.01%
            // tolerance so round-off does not make it miss.
            bool WeHaveBalancedFailure(double es)
            {
                (double concreteRatio, double steelRatio) = CDRatio(es, Fy);
                return concreteRatio <= steelRatio * 1.0001;
            }
            return ConcreteUtility.FlexuralSteelStrain(section, isPositive, CalcD(section, isPositive),
                aSteel, PhiReinforcement * aSteel * Fy, Beta1(section.Concrete.Fc),
                ConcreteStrainLimit, Alpha1(section.Concrete.Fc) * PhiConcrete,
                WeHaveBalancedFailure);
        }

        /// <summary>
        /// Returns both ratios so callers can compare them. For example, εs = 0.002 gives c/d =
        /// 0.0035/0.0055 ≈ 0.636, and Fy = 400 MPa gives 560/1100 ≈ 0.509.
        /// </summary>
        public (double CompressionRatio, double SteelRatio) CDRatio(double steelStrain, double steelFy)
        {
            double cdRatio = ConcreteStrainLimit / (steelStrain + ConcreteStrainLimit);
            double steelRatio = 560 / (700 + steelFy.ToMPa()); // No phi factors
            return (cdRatio, steelRatio);
        }

        /// <summary>
        /// This is the tension strain that AsMax treats as the limit. For example, if the capped
        /// Fy/Es is 0.002, the result is 0.000875 + 0.0025 = 0.003375.
        /// </summary>
        public double MinStrain(double fy)
        {
            return 0.25 * ConcreteStrainLimit + 1.25 * DesignFy(fy).Item1 / Es;
        }

        /// <summary>
        /// The sign of mu selects the tension face: zero or positive means bottom and negative
        /// means top. The search is bounded by AsMax for the same face, and a null result is passed
        /// on when the shared utility finds no area.
        /// </summary>
        public double? AsRequired(ConcreteBeamSection section, double mu)
        {
            double PhiMnIndependentOf(double steel) => PhiMn(section, steel, mu >= 0).Capacity;
            return ConcreteUtility.AsRequired(PhiMnIndependentOf, AsMax(section, mu >= 0), mu, perInchBasis: false);
        }

        /// <summary>
        /// Both functions handed to CalcAsMax take a trial steel area and use the actual section
        /// geometry and Fy, so the limit depends on the section as well as on the material.
        /// </summary>
        public double AsMax(ConcreteBeamSection section, bool isPositive)
        {
            (double Fy, _) = DesignFy(section.Fy);
            double PhiMnIndependentOf(double areaOfSteel)
            {
                return PhiMn(section, areaOfSteel, isPositive).Capacity;
            }
            double EpsilonTIndependentOf(double steel)
            {
                var flexStrain = FlexuralSteelStrain(section, steel, isPositive);
                var minStrain = MinStrain(Fy);
                // When FlexuralSteelStrain returns null, the nullable subtraction is also null,
                // and −1 is returned. This makes the solver treat non-yielding areas as past the
                // limit.
                return flexStrain - minStrain ?? -1;
            }
            return ConcreteUtility.CalcAsMax(EpsilonTIndependentOf, PhiMnIndependentOf);
        }

        /// <summary>
        /// Merges the minimum-area, crack-control and skin-reinforcement checks. The last two
        /// return null when they pass, which leaves the decision to the minimum-area check.
        /// </summary>
        public CheckUnity CheckAsMin(ConcreteBeamSection section, double mu)
        {
            return CheckUnityComparer.Worst(CheckAsMinArea(section, mu),
                CheckCrackControl(section, mu),
                CheckSkinReinforcement(section, mu));
        }

        private CheckUnity CheckAsMinArea(ConcreteBeamSection section, double mu)
        {
            // Picks the tension-zone width. It is the web width for rectangles and for positive
            // moment. Under negative moment on a flanged section it is widened to 2.5·bw for a tee
            // or 1.5·bw for a spandrel, but never past the effective flange width.
            double bt()
            {
                if (section.Type == ConcreteBeamType.Rectangle || mu >= 0)
                {
                    return section.Width;
                }
                return Math.Min(section.Type == ConcreteBeamType.Tee ? 2.5 * section.Width : 1.5 * section.Width,
                    section.EffectiveWidth);
            }

            double width = bt();

            (double Fy, bool steelIsProcessed) = DesignFy(section.Fy);

            double asMin()
            {
                // For example, f'c = 30 MPa and Fy = 400 MPa give 0.2·5.477/400 ≈ 0.00274, which
                // is then multiplied by bt·h in the section's own area units.
                return 0.2 * Math.Sqrt(FcMPa(section.Concrete)) / Fy.ToMPa()
                    * width * section.Height;
            }

            // *Do* use sqrt fc even tho is specified as least of 0.2 f'c and 0.6 Sqrt f'c
            // because going forward we always use SI units even thought the Imperial units use 0.2f'c and 0.6 Sqrt f'c
            // When the SI units change to 0.2 f'c then we also need to update the equation here

            double areaMin = asMin();
            string areaMinReference = "10.5.1.2";

            // A zero moment skips the required-area search, so the reduced minimum in the next
            // step cannot apply.
            double? AsReq = DoubleUtility.IsZero(mu) ? null : AsRequired(section, mu);
            // If the normal minimum is more than a third above the required area, the minimum is
            // reduced to 4/3 of the required area. For example, areaMin = 500 and AsReq = 300 give
            // a new minimum of 400 under reference 10.5.1.3.
            if (AsReq != null && areaMin > AsReq && areaMin > 4.0 / 3 * AsReq)
            {
                areaMin = 4.0 / 3 * AsReq.Value;
                areaMinReference = "10.5.1.3";
            }

            // This is 0.4% of the flange overhang area, (beff − bw)·hf. It can replace the minimum
            // only on flanged sections under negative moment, when it is the larger value.
            double effectiveCompressionFlange = 0.004 * (section.EffectiveWidth - section.Width) *
                section.SlabThickness;

            if (section.Type is ConcreteBeamType.Tee or ConcreteBeamType.Spandrel)
            {
                bool isNegativeMoment = mu < 0;
                bool effectiveFlangeExceedsMin = areaMin < effectiveCompressionFlange;
                if (isNegativeMoment && effectiveFlangeExceedsMin)
                {
                    areaMin = effectiveCompressionFlange;
                    areaMinReference = "10.5.3.1";
                }
            }

            // The demand is the governing minimum area and the capacity is the steel on the
            // tension face found by TensionOnBottom for this moment.
            CheckUnity check = new CheckUnity(areaMin,
                (ConcreteBeamFitGuide.TensionOnBottom(section, mu))
                ? section.BottomBarArea
                : section.TopBarArea,
                ETUnit.AREA_SMALL_UNIT,
                areaMinReference)
                .WithDetail("Mf", mu, ETUnit.MOMENT_UNIT)
                .WithDetail("d", CalcD(section, mu), ETUnit.LENGTH_SMALL_UNIT)
                .WithDetail("bt", width, ETUnit.LENGTH_SMALL_UNIT)
                .WithDetail(new TextDetail("Tension at: " + (mu >= 0 ? "Bottom" : "Top")))
                .WithDetail(new TextDetail("Bar Set: " + (mu >= 0 ? section.BottomBarText : section.TopBarText)));

            return check.MapIf(steelIsProcessed, cu => cu.WithDetail("Fy", Fy, ETUnit.STRESS_UNIT));
        }

        /// <summary>
        /// Returns null when the crack parameter z is within its limit. A failing result has unity
        /// 1.0 and a message, and it also covers the case where the bars need more rows than fit,
        /// because then no z can be computed.
        /// </summary>
        private static CheckUnity CheckCrackControl(ConcreteBeamSection section, double mu)
        {
            bool bottom = ConcreteBeamFitGuide.TensionOnBottom(section, mu);
            RebarSize largestTensionBar = bottom ? section.MaxBottomBar : section.MaxTopBar;

            // Cover counted toward dc is capped at 50 mm, so deep covers do not raise z.
            double cover = Math.Min(50.0.ToInches(), bottom ? section.Cover.Bottom : section.Cover.Top);
            double stirrup = section.HasStirrupsAnywhere ? section.Stirrup.Diameter : 0;

            (double Fy, bool steelIsProcessed) = DesignFy(section.Fy);
            // The service steel stress is taken as 60% of the capped yield stress, without
            // analysing service loads.
            double fs = 0.6 * Fy;

            double dc = cover + stirrup + 0.5 * Rebar.RebarDiameter(largestTensionBar);

            // Computes the concrete area around each bar: twice the depth to the bar-layer
            // centroid times the tension width, divided by XAs/a, the number of largest-size bars
            // equal to the tension area. In the top of flanged sections the depth is half the slab
            // and the width is beff.
            double? XAGross()
            {
                int? rows = ConcreteBeamFitGuide.RowsRequiredForBars(section, bottom, MinimumParallelBarSpacing, out double _);
                if (rows == null)
                {
                    return null;
                }
                double a = Rebar.RebarArea(largestTensionBar);
                double XAs = ConcreteBeamFitGuide.BarArea(section, mu, true);
                bool isTeeSlabSpacing = !bottom && section.Type != ConcreteBeamType.Rectangle;
                double widthOfConcrete = isTeeSlabSpacing ? section.EffectiveWidth : section.Width;
                double layerSpacing = isTeeSlabSpacing
                    ? 0.5 * section.SlabThickness
                    : cover + stirrup + 0.5 * ConcreteBeamFitGuide.BarSpace(section, bottom, MinimumLayerSpacing, rows.Value);
                return 2 * layerSpacing * widthOfConcrete / (XAs / a);
            }

            double? A = XAGross();
            // z = fs·(dc·A)^(1/3). It is compared with 30000 N/mm converted to the
            // force-per-length units in use.
            double? z = A == null ? null : fs * Math.Pow(dc * A.Value, 1.0 / 3.0);
            if (z != null && z <= 30000.0.ToKipPerInch())
            {
                return null;
            }
            return new CheckUnity(1.0, ETUnit.AREA_SMALL_UNIT, "10.6.1",
                    "Crack control limits have been exceeded")
                .WithDetail("fs", fs, ETUnit.STRESS_UNIT)
                .WithDetail("dc", dc, ETUnit.LENGTH_SMALL_UNIT)
                .MapIf(steelIsProcessed, ck => ck.WithDetail("Fy", Fy, ETUnit.STRESS_UNIT))
                .MapIf(z != null, ck => ck.WithDetail("z", z.Value, ETUnit.LINEAR_FORCE_UNIT))
                .MapIf(A != null, ck => ck.WithDetail("A", A.Value, ETUnit.AREA_SMALL_UNIT));
        }

        /// <summary>
        /// Applies only to members deeper than 750 mm and returns null otherwise. A failing result
        /// gives the required side-bar area as its demand.
        /// </summary>
        private CheckUnity CheckSkinReinforcement(ConcreteBeamSection section, double mu)
        {
            double height = section.Height;
            if (height <= 750.0.ToInches())
            {
                return null;
            }
            // y is the depth of the tension zone that needs skin steel, taken as half the height
            // less twice the distance from the tension face to d. For example, h = 900 and d = 830
            // give 450 − 140 = 310.
            double y = 0.5 * height - 2 * (height - CalcD(section, mu));
            // b is the concrete width assigned to one face: twice the distance to the side bars,
            // but no more than half the web.
            double b = Math.Min(2 * ConcreteBeamFitGuide.DistanceToSideBars(section), section.Width / 2.0);
            double ag = y * b;
            double distributedAs = 0.008 * ag;

            double XAs = section.SideBars.Area;
            // The negated comparison also fails when the areas are not comparable, such as NaN,
            // and it fails when the side-bar count is zero.
            if (section.SideBars.Count <= 0 || !(XAs >= distributedAs))
            {
                return new CheckUnity(distributedAs, ETUnit.AREA_SMALL_UNIT, "10.6.2", "Skin reinforcement must be provided for members with an overall depth exceeding " + 750.0.ToInches().ShowWithUnit(ETUnit.LENGTH_SMALL_UNIT))
                    .WithDetail("ρsk", 0.008, ETUnit.UNITLESS_UNIT)
                    .WithDetail("Acs", ag * 2, ETUnit.AREA_SMALL_UNIT);
            }

            return null;
        }

        /// <summary>
        /// Returns early with the concrete or steel term when either carries an error. Otherwise it
        /// lets Controlling pick among the shear strength and the two longitudinal-tie limits,
        /// which are null when the ties suffice. Torque reaches Vc and Vs, but zero torque is
        /// passed to the tie limits here.
        /// </summary>
        public SpecCapacity PhiVn(ConcreteBeamSection section, double vu, double mu, double fx, double tu, bool highSeismic)
        {
            double bw = EffectiveWebWidth(section, mu);
            double dv = EffectiveShearDepth(section, mu);

            SpecCapacity specVc = Vc(section, vu, mu, fx, tu);
            if (specVc.Error != null)
            {
                return specVc;
            }

            SpecCapacity specVs = Vs(section, vu, mu, fx, tu);
            if (specVs.Error != null)
            {
                return specVs;
            }

            return SpecCapacityComparer.Controlling(ShearCapacity(section.Concrete, fx, specVc, specVs, bw, dv, section.StirrupText),
                LongitudinalReinfLimit(section, vu, mu, fx, 0, true, ETUnit.FORCE_UNIT),
                LongitudinalReinfLimit(section, vu, mu, fx, 0, false, ETUnit.FORCE_UNIT)
            );
        }

        /// <summary>
        /// Calculate allowable shear capacity equations 11.4 is used to handle stirrups. <br/>
        /// Equation 11.5 is used when there is no stirrups.
        /// </summary>
        private static SpecCapacity ShearCapacity(IXRARIX.Data.Materials.Concrete concrete, double Fx, SpecCapacity Vc, SpecCapacity Vs, double bw, double dv, string transverseText)
        {
            // Combines the two factored terms, ϕc·Vc + ϕs·Vs. Vc and Vs are attached as
            // sub-results so their β and θ details appear with the total.
            SpecCapacity eqn11_4 = new SpecCapacity(PhiConcrete * Vc.Capacity + PhiReinforcement * Vs.Capacity, ETUnit.FORCE_UNIT, "11.3.3 (11.4)")
                .WithDetail("ϕc", ETUnit.UNITLESS_UNIT, PhiConcrete)
                .WithDetail("ϕs", ETUnit.UNITLESS_UNIT, PhiReinforcement)
                .WithDetail("Vc/ϕc (" + Vc.Reference + ")", Vc)
                .WithDetail("Vs/ϕs (" + Vs.Reference + ")", Vs)
                .WithDetail("Fx", ETUnit.FORCE_UNIT, Fx)
                .WithDetail("bw", ETUnit.LENGTH_SMALL_UNIT, bw)
                .WithDetail("dv", ETUnit.LENGTH_SMALL_UNIT, dv)
                .WithDetail(new TextDetail("Stirrups: " + transverseText));
            // This capacity uses the fixed 0.1625 coefficient on f'c·bw·dv and is offered to
            // Controlling along with the summed capacity.
            SpecCapacity eqn11_5 = new SpecCapacity(Eqn11_5(concrete, bw, dv),
                ETUnit.FORCE_UNIT, "11.3.3 (11.5)")
                .WithDetail("ϕc", ETUnit.UNITLESS_UNIT, PhiConcrete)
                .WithDetail("bw", ETUnit.LENGTH_SMALL_UNIT, bw)
                .WithDetail("dv", ETUnit.LENGTH_SMALL_UNIT, dv);
            return SpecCapacityComparer.Controlling(eqn11_4, eqn11_5);
        }

        private SpecCapacity Vc(ConcreteBeamSection section, double vu, double mu, double fx, double tu)
        {
            // The depth and width are converted to millimetres, and sqrt(f'c) in MPa is capped at
            // 8, so the product is in newtons before ToKips.
            double lambda = Lambda(section.Concrete);
            double dv = EffectiveShearDepth(section, mu).ToMM();
            double bw = EffectiveWebWidth(section, mu).ToMM();
            double strainAtMidDepth = StrainAtMidDepth(section, vu, mu, fx, tu);
            // Sze is 300 with stirrups; without them it grows with dv. For example, dv = 500 mm
            // gives 35·500/15 ≈ 1167, and β shrinks as a result.
            double sze = Sze(dv, section.HasStirrups);
            // The 0.05 floor keeps β positive when the formula value goes below it, which can
            // happen at large strains.
            double beta = Math.Max(BetaShear_Eqn11_11(strainAtMidDepth, sze), 0.05);
            double sqrtFc = Math.Min(Math.Sqrt(FcMPa(section.Concrete)), 8);
            return new SpecCapacity((lambda * beta * sqrtFc * bw * dv).ToKips(), ETUnit.FORCE_UNIT, "11.3.4")
                .WithDetail("β", ETUnit.UNITLESS_UNIT, beta);
        }

        /// <summary>
        /// A section without stirrups gives a zero Vs with no error, so ShearCapacity still runs.
        /// </summary>
        private SpecCapacity Vs(ConcreteBeamSection section, double vu, double mu, double fx, double tu)
        {
            if (!section.HasStirrups)
            {
                return new SpecCapacity(0, ETUnit.FORCE_UNIT, "11.3.5");
            }
            var (fyt, fytProcessed) = DesignFy(section.Stirrup.Fy);
            double dv = EffectiveShearDepth(section, mu);
            double strain = StrainAtMidDepth(section, vu, mu, fx, tu);
            double theta = ThetaShear_Eqn11_12(strain);
            // Vs = Av·fyt·dv / (s·tanθ), using the same strain-based θ as the longitudinal-tie
            // check. A larger strain raises θ and lowers Vs.
            double raw = section.Stirrup.Av * fyt * dv / (section.StirrupSpacing.Value * Math.Tan(theta));
            return new SpecCapacity(raw, ETUnit.FORCE_UNIT, "11.3.5.1")
                .WithDetail("Av", ETUnit.AREA_SMALL_UNIT, section.Stirrup.Av)
                .WithDetail("s", ETUnit.LENGTH_SMALL_UNIT, section.StirrupSpacing.Value)
                .WithDetail("θ", ETUnit.ANGLE_UNIT, theta)
                .MapIf(fytProcessed, sc => sc.WithDetail("Fyt", ETUnit.STRESS_UNIT, fyt));
        }

        /// <summary>
        /// The steel area counted is the tension or compression bars for this moment, plus the side
        /// bars that LongitudinalAsTorC adds.
        /// </summary>
        private SpecCapacity LongitudinalReinfLimit(ConcreteBeamSection section, double vu, double mu, double fx, double tu, bool tensionSide, ETUnit specCapacityUnit)
        {
            double aSteel = LongitudinalAsTorC(section, mu, tensionSide);
            SpecCapacity Fl = LongitudinalReinforcementLimit(section, vu, mu, fx, tu, tensionSide);
            return LongitudinalReinfLimit(aSteel, section.Fy, Fl, tensionSide, specCapacityUnit);
        }

        /// <summary>
        /// For columns, half of the total longitudinal steel is taken as each side's tie steel. The
        /// stirrup term is the round-column Vs passed in, and torsion is set to zero.
        /// </summary>
        private static SpecCapacity LongitudinalReinfLimit(ConcreteColumnShape section, ConcreteColumnCheckProcess.ShearForceSet shearSet, SpecCapacity transverseCapacity, bool tensionSide, ETUnit specCapacityUnit)
        {
            double aSteel = 0.5 * section.Reinforcement.LongitudinalAs();
            // RoundShearDepth gives 0.72 times the depth.
            double dv = RoundShearDepth(section.Depth);

            bool axialTensionCracksCompression = AxialTensionCracksCompressionFace(section.Concrete, section.Depth, shearSet.Mu, shearSet.Fx);
            double strainAtMidDepth = StrainAtMidDepth_Eqn11_13(dv, shearSet.Mu, shearSet.Vu, shearSet.Fx, aSteel, axialTensionCracksCompression);
            double theta = ThetaShear_Eqn11_12(strainAtMidDepth);
            SpecCapacity Fl = Eqn11_14_15(dv, shearSet.Mu, shearSet.Vu, shearSet.Fx, 0, transverseCapacity, 0, theta, tensionSide);

            return LongitudinalReinfLimit(aSteel, section.Fy, Fl, tensionSide, specCapacityUnit);
        }

        /// <summary>
        /// Returns null when the factored steel force ϕs·As·Fy covers the demand Fl. Otherwise it
        /// returns a zero capacity in the caller's unit that carries the demand, the provided force
        /// and Fl's own details, so the shortfall governs.
        /// </summary>
        private static SpecCapacity LongitudinalReinfLimit(double aSteel, double fy, SpecCapacity Fl, bool tensionSide, ETUnit specCapacityUnit)
        {
            (fy, bool steelIsProcessed) = DesignFy(fy);
            double Flt = PhiReinforcement * aSteel * fy;
            string tc = tensionSide ? "t" : "c";
            bool reinforcementIsSufficient = Fl.Capacity <= Flt;
            if (reinforcementIsSufficient)
            {
                return null;
            }

            return new SpecCapacity(0, specCapacityUnit, Fl.Reference)
            .WithDetail("Fl" + tc, ETUnit.FORCE_UNIT, Fl.Capacity)
            .WithDetail("Fl" + tc + ":actual", ETUnit.FORCE_UNIT, Flt)
            .WithDetails(Fl.Details)
            .MapIf(steelIsProcessed, sc => sc.WithDetail("Fy", ETUnit.STRESS_UNIT, fy));
        }

        /// <summary>
        /// Folds torque into an equivalent shear, sqrt(V² + (0.9·ph·T/(1.7·Aoh))²), before the
        /// strain equation. The same strain therefore feeds Vc, Vs, θ and the torsion checks.
        /// </summary>
        private double StrainAtMidDepth(ConcreteBeamSection section, double vu, double mu, double fx, double tu)
        {
            double dv = EffectiveShearDepth(section, mu);
            double aSteel = LongitudinalAsTorC(section, mu, tensionSide: true);
            double vuAndTu = Math.Sqrt(Math.Pow(vu, 2) + Math.Pow(0.9 * ConcreteBeamFitGuide.Ph(section) * tu / (1.7 * ConcreteBeamFitGuide.Aoh(section)), 2));
            bool axialTensionCracksCompression = AxialTensionCracksCompressionFace(section, mu, fx);
            return StrainAtMidDepth_Eqn11_13(dv, mu, vuAndTu, fx, aSteel, axialTensionCracksCompression);
        }

        /// <summary>
        /// Adds the side bars to the face bars. An even side-bar count adds every bar, and an odd
        /// count leaves one out: 4 side bars add 4 bar areas and 3 add 2.
        /// </summary>
        private static double LongitudinalAsTorC(ConcreteBeamSection section, double mu, bool tensionSide)
        {
            double AsOrAs()
            {
                double XAs = ConcreteBeamFitGuide.BarArea(section, mu, tensionSide);
                double sideBarAs()
                {
                    double a = Rebar.RebarArea(section.SideBar);
                    bool hasEvenNumberOfBarsPerFace = section.SideBars.Count % 2 <= 0;
                    return hasEvenNumberOfBarsPerFace ? section.SideBars.Count * a : (section.SideBars.Count - 1) * a;
                }
                double XAsct = sideBarAs();
                return XAs + XAsct;
            }
            return AsOrAs();
        }

        /// <summary>
        /// Calculate allowable shear capacity for section without stirrups using eqn 11.5.
        /// </summary>
        private static double Eqn11_5(IXRARIX.Data.Materials.Concrete concrete, double bw, double dv)
        {
            return (0.1625 * FcMPa(concrete) * bw.ToMM() * dv.ToMM()).ToKips();
        }

        /// <summary>
        /// The inputs are in millimetres. The value 300 is used whenever transverse steel is
        /// present, whatever the depth.
        /// </summary>
        private static double Sze(double dvSI, bool hasTransverseReinf)
        {
            return hasTransverseReinf ? 300 : 35 * dvSI / 15;
        }

        /// <summary>
        /// For example, εx = 0.001 with Sze = 300 gives (0.4/2.5)·(1300/1300) = 0.16.
        /// </summary>
        private static double BetaShear_Eqn11_11(double ex, double szeSI)
        {
            return (0.4 / (1 + 1500 * ex)) * (1300 / (1000 + szeSI));
        }

        /// <summary>
        /// θ in degrees is 29 + 7000·εx, converted to radians. εx = 0.001 gives 36°, and the upper
        /// clamp on εx (0.003) gives 50°.
        /// </summary>
        private static double ThetaShear_Eqn11_12(double ex)
        {
            return DoubleUtility.ToRadians(29 + 7000 * ex);
        }

        private static double StrainAtMidDepth_Eqn11_13(
            double dv,
            double mu,
            double vu,
            double fx,
            double aSteel,
            bool axialTensionCracksCompressionFace
        )
        {
            double vu2 = Math.Abs(vu);
            // The moment term is at least |V|·dv, so M/dv never falls below |V|. Axial force
            // counts at half and is positive in tension.
            double numerator = (Math.Max(Math.Abs(mu), vu2 * dv) / dv) + vu2 + 0.5 * fx;
            // The constant equals Es, which gives strain when forces are in kips and areas in
            // square inches.
            double denominator = 2 * 29007.54756 * aSteel;
            double strain = numerator / denominator;
            // The strain is doubled when axial tension cracks the compression face, then clamped
            // to [0, 0.003]. For example, M = 2000 kip·in, dv = 20 in, V = 50 kip, N = 0 and As =
            // 3 in² give 150/174045 ≈ 0.00086.
            return Math.Max(Math.Min((axialTensionCracksCompressionFace ? 2d : 1d) * strain, 0.003), 0);
        }

        /// <summary>
        /// The tension side adds the moment term. The compression side subtracts it and cannot drop
        /// below zero. For example, M/dv = 100 with a shear term of 48 gives 148 for tension and 0
        /// for compression.
        /// </summary>
        private static SpecCapacity Eqn11_14_15(double dv, double mu, double vu, double fx, double tu, SpecCapacity Vs, double torsionTerm, double theta, bool tensionSide)
        {
            double Mf = Math.Abs(mu);
            double termA = Mf / dv;
            double termB = 0.5 * fx;
            double Vf = Math.Abs(vu);
            // The stirrup force subtracted from the shear is capped at the shear itself, so the
            // remaining term V − 0.5·min(ϕs·Vs, V) stays at or above half of |V|.
            double termC = Math.Min(PhiReinforcement * Vs.Capacity, Vf);
            double termD = (Math.Sqrt(Math.Pow(Vf - 0.5 * termC, 2) + Math.Pow(torsionTerm, 2)) / Math.Tan(theta));
            double raw = tensionSide
                ? termA + termB + termD
                : Math.Max(termB + termD - termA, 0);
            return new SpecCapacity(raw, ETUnit.FORCE_UNIT, tensionSide ? "11.3.9.2" : "11.3.9.3")
                    .WithDetail("Mf", ETUnit.MOMENT_UNIT, Mf)
                    .WithDetail("Vf", ETUnit.FORCE_UNIT, Vf)
                    .WithDetail("Nf", ETUnit.FORCE_UNIT, fx)
                    .WithDetail("θ", ETUnit.ANGLE_UNIT, theta)
                    .Map(sc => DoubleUtility.NotZero(tu)
                        ? sc.WithDetail("Tf", ETUnit.MOMENT_UNIT, tu)
                        : sc);
        }

        /// <summary>
        /// Finds the section modulus of the face that is in compression for this moment sign. For
        /// tee and spandrel shapes, positive or negative Sx is chosen from TensionOnBottom, and
        /// rectangles use b·h²/6. Any other beam type throws.
        /// </summary>
        private static bool AxialTensionCracksCompressionFace(ConcreteBeamSection section, double mu, double fx)
        {
            double XAgross = ConcreteBeamFitGuide.Agross(section, true);
            double Sc = AsOrSc();

            double AsOrSc()
            {
                switch (section.Type)
                {
                    case ConcreteBeamType.Tee:
                        TeeShape teeShape = new TeeShape(section.Height, section.EffectiveWidth, section.SlabThickness, section.Width);
                        bool bottom = ConcreteBeamFitGuide.TensionOnBottom(section, mu);
                        return bottom ? teeShape.SxPlus : teeShape.SxMinus;
                    case ConcreteBeamType.Spandrel:
                        SpandrelShape shape = new SpandrelShape(section.Height, section.EffectiveWidth, section.Width,
                            section.SlabThickness);
                        bool bottom1 = ConcreteBeamFitGuide.TensionOnBottom(section, mu);
                        return bottom1 ? shape.SxPlus : shape.SxMinus;
                    case ConcreteBeamType.Rectangle:
                        return section.Width * Math.Pow(section.Height, 2) / 6;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(section.Type),
                            string.Format(IXRARIX.Core.Properties.Resources.AddedANewEnumValue, nameof(ConcreteBeamType)));
                }
            }
            return AxialTensionCracksCompressionFace(section.Concrete, mu, fx, XAgross, Sc);
        }

        /// <summary>
        /// Treats the column as a solid circle of this diameter: Ag = πD²/4 and S = πD³/32.
        /// </summary>
        private static bool AxialTensionCracksCompressionFace(IXRARIX.Data.Materials.Concrete concrete, double diameter, double mu, double fx)
        {
            bool AsOrAgross()
            {
                double XAgross = Math.PI * Math.Pow(diameter, 2) / 4;
                double XAsc = Math.PI * Math.Pow(diameter, 3) / 32;
                return AxialTensionCracksCompressionFace(concrete, mu, fx, XAgross, XAsc);
            }
            return AsOrAgross();
        }

        /// <summary>
        /// Zero or compressive axial force never cracks the face. Otherwise the average axial
        /// tension less the bending stress must exceed 0.6·λ·sqrt(f'c), in ksi.
        /// </summary>
        private static bool AxialTensionCracksCompressionFace(IXRARIX.Data.Materials.Concrete concrete, double mu, double fx, double aGross, double sCompression)
        {
            if (fx <= 0)
            {
                return false;
            }
            double axialTensileLimit = (0.6 * Lambda(concrete) * Math.Sqrt(FcMPa(concrete))).ToKSI();
            double momentStress = Math.Abs(mu / sCompression);
            return (fx / aGross - momentStress) > axialTensileLimit;
        }

        public SpecCapacity StrengthAvOverS(ConcreteBeamSection section, double vu, double mu, double fx, bool highSeismic) =>
            StrengthAvOverS_Torsion(section, vu, mu, fx, 0);

        /// <summary>
        /// The required Av/s is zero when |V| does not exceed ϕc·Vc. Otherwise it is (|V| −
        /// ϕc·Vc)·tanθ / (ϕs·fyt·dv), with the same θ as the strength check.
        /// </summary>
        private SpecCapacity StrengthAvOverS_Torsion(ConcreteBeamSection section, double vu, double mu, double fx, double tu)
        {
            double phiVc = PhiConcrete * Vc(section, vu, mu, fx, tu).Capacity;
            (double fyt, bool fytProcessed) = DesignFy(section.Stirrup.Fy);
            double vuAbs = Math.Abs(vu);
            double strain = StrainAtMidDepth(section, vu, mu, fx, tu);
            double theta = ThetaShear_Eqn11_12(strain);
            double dv = EffectiveShearDepth(section, mu);

            double resultAvOverS = vuAbs > phiVc ? (vuAbs - phiVc) * Math.Tan(theta) / (PhiReinforcement * fyt * dv) : 0;
            return new SpecCapacity(resultAvOverS, ETUnit.LENGTH_SMALL_UNIT, "11.3.5.1")
                .WithDetail("dv", ETUnit.LENGTH_SMALL_UNIT, dv)
                .WithDetail("θ", ETUnit.ANGLE_UNIT, theta)
                .MapIf(fytProcessed, sc => sc.WithDetail("Fyt", ETUnit.STRESS_UNIT, fyt));
        }

        /// <summary>
        /// The early gates run in order and the first one that fails is returned with the torque as
        /// demand: no stirrups, open stirrups, no top bars, no bottom bars, no side bars, then
        /// section size. Only a section that clears them all gets the transverse and longitudinal
        /// torsion checks.
        /// </summary>
        public CheckUnity PhiTn(ConcreteBeamSection section, double vu, double mu, double fx, double tu, bool highSeismic)
        {
            Debugging.AssertObject(section, "Concrete Beam Section sent to CheckTorsion cannot be null");
            Debugging.AssertCondition(AboveTorsionThreshold(section, fx, tu), "Do not check torsion if below the threshold limit.");

            #region the checks on l11.2.6
            if (!section.HasStirrups)
            {
                return new CheckUnity(tu, ETUnit.MOMENT_UNIT, "11.2.6", "Members subjected to torsion must have closed stirrups along their full length.");
            }
            if (!section.Stirrup.AreClosed)
            {
                return new CheckUnity(tu, ETUnit.MOMENT_UNIT, "11.2.6", "Members subjected to torsion must have closed stirrups.");
            }
            if (!section.TopBars.Any(bars => bars.Count > 0))
            {
                return new CheckUnity(tu, ETUnit.MOMENT_UNIT, "11.2.6", "Members subjected to torsion must have top bars.");
            }
            if (!section.BottomBars.Any(bars => bars.Count > 0))
            {
                return new CheckUnity(tu, ETUnit.MOMENT_UNIT, "11.2.6", "Members subjected to torsion must have bottom bars.");
            }
            if (section.SideBars.Count == 0)
            {
                return new CheckUnity(tu, ETUnit.MOMENT_UNIT, "11.2.6", "Members subjected to torsion must have side bars.");
            }
            #endregion
            #region the checks on l11.3.10.4
            if (!TorsionCrossSectionOkay(section, vu, mu, tu))
            {
                return new CheckUnity(tu, ETUnit.MOMENT_UNIT, "11.3.10.4", "Cross-section dimensions do not meet code limits for torsion.");
            }
            #endregion

            return CheckUnityComparer.Worst(PhiTn_Transverse(section, vu, mu, fx, tu), PhiTn_Longitudinal(section, vu, mu, fx, tu));
        }

        /// <summary>
        /// Per Eq 11.19
        /// </summary>
        private bool TorsionCrossSectionOkay(ConcreteBeamSection section, double vu, double mu, double tu)
        {
            double bw = EffectiveWebWidth(section, mu);
            // Combines shear stress and torsional stress as a square root of squares. The limit
            // below is the fixed 0.1625 coefficient times f'c.
            double R =
            Math.Sqrt(Math.Pow(vu / (bw * this.EffectiveShearDepth(section, mu)), 2) +
                      Math.Pow(tu * ConcreteBeamFitGuide.Ph(section) /
                               (1.7 * Math.Pow(ConcreteBeamFitGuide.Aoh(section), 2)), 2));
            double RLimit = 0.1625 * section.Concrete.Fc;

            return R <= RLimit;
        }

        /// <summary>
        /// Compares the factored torque with the torsion capacity of the stirrup area left after
        /// shear, 1.7·Aoh·ϕs·(At/s)·Fy / tanθ.
        /// </summary>
        private CheckUnity PhiTn_Transverse(ConcreteBeamSection section, double vu, double mu, double fx, double tu)
        {
            // 11.3.10.3
            // Implementing eqn 11.21 but solving for Tc
            double av_divby_s = TransverseSteelAvailableForTorsion(section, vu, mu, fx, tu);
            double θ = ThetaShear_Eqn11_12(StrainAtMidDepth(section, vu, mu, fx, tu));
            double Ao = ConcreteBeamFitGuide.Aoh(section);
            (double Fy, bool fyProcessed) = DesignFy(section.Stirrup.Fy);
            return new CheckUnity(tu, 1.7 * Ao * PhiReinforcement * av_divby_s * Fy / Math.Tan(θ), ETUnit.MOMENT_UNIT, "11.3.10.3")
                    .WithDetail("ϕs", PhiReinforcement, ETUnit.UNITLESS_UNIT)
                    .WithDetail("Vu", vu, ETUnit.FORCE_UNIT)
                    .WithDetail("Mu", mu, ETUnit.MOMENT_UNIT)
                    .WithDetail("Fx", fx, ETUnit.FORCE_UNIT)
                    .WithDetail("Aoh", Ao, ETUnit.AREA_SMALL_UNIT)
                    .WithDetail("Ph", ConcreteBeamFitGuide.Ph(section), ETUnit.LENGTH_SMALL_UNIT)
                    .WithDetail("At/s, available", av_divby_s, ETUnit.LENGTH_SMALL_UNIT)
                    .WithDetail("θ", θ, ETUnit.ANGLE_UNIT)
                    .MapIf(fyProcessed, cu => cu.WithDetail("Fyt", Fy, ETUnit.STRESS_UNIT));
        }

        /// <summary>
        /// Runs the tie limit for the tension side and then the compression side, adds the
        /// bar-spacing limits and the total-area limit, and returns the worst. Items that pass are
        /// null.
        /// </summary>
        private CheckUnity PhiTn_Longitudinal(ConcreteBeamSection section, double vu, double mu, double fx, double tu)
        {
            // 11.3.10.5
            var checks = MoreLinq.Enumerate(true, false)
                .Select(b => TorsionLongitReinfLimit(section, vu, mu, fx, tu, b))
                .Append(LongitudinalSpacingLimits(section, tu))
                .Append(TorsionTotalLongitReinfLimit(section, vu, mu, fx, tu));
            return CheckUnityComparer.Worst(checks.ToArray());
        }

        /// <summary>
        /// Checks that (Al/2)fy > f(l)
        /// </summary>
        private CheckUnity TorsionLongitReinfLimit(ConcreteBeamSection section, double vu, double mu, double fx, double tu, bool tensionSide)
        {
            // Converts a failing tie result into a check with the torque as demand. Null, meaning
            // the steel is sufficient, stays null.
            return LongitudinalReinfLimit(section, vu, mu, fx, tu, tensionSide, ETUnit.MOMENT_UNIT)
                .Map(sc => sc == null ? null : new CheckUnity(tu, 1.0, sc));
        }

        private static CheckUnity LongitudinalSpacingLimits(ConcreteBeamSection section, double tu)
        {
            // 11.3.10.5.d
            // 11.3.10.5.e
            // 11.3.10.5.f
            return ConcreteBeamFitGuide.CalculateBarSpacing(section, MinimumParallelBarSpacing, MinimumLayerSpacing)
                .Map(spacingOfBars => CheckUnityComparer.Worst(
                    CheckOneBarPerCorner(section, tu),
                    CheckMaxSpacingLimit(spacingOfBars, tu),
                    CheckMinSpacingLimit(section, spacingOfBars, tu)
                ));
        }

        /// <summary>
        /// Needs at least two bars in both the top and bottom sets before the diameter rule
        /// applies. When the stirrup spacing is unset, s/16 becomes 0 and the diameter rule cannot
        /// fail. With s = 300, bars under 18.75 fail.
        /// </summary>
        private static CheckUnity CheckOneBarPerCorner(ConcreteBeamSection section, double tu)
        {
            bool haveAtLeast2TopBars = section.TopBars.Sum(set => set.Count) >= 2;
            bool haveAtLeast2BottomBars = section.BottomBars.Sum(set => set.Count) >= 2;
            string failMessage =
                haveAtLeast2TopBars && haveAtLeast2BottomBars
                ? Math.Min(section.MinBottomDiameter, section.MinTopDiameter) < section.StirrupSpacing.GetValueOrDefault() / 16
                    ? "Longitudinal bar diameter must be greater than s/16."
                    : null
                : "Must have at least one bar in each corner.";
            if (!string.IsNullOrWhiteSpace(failMessage))
            {
                return new CheckUnity(tu, 0, ETUnit.MOMENT_UNIT, "11.2.7")
                    .WithDetail(failMessage);
            }
            return null;
        }

        private static CheckUnity CheckMaxSpacingLimit(IReadOnlyCollection<double?> spacingOfBars, double tu)
        {
            // Fails when there are no spacings, when any spacing could not be computed, or when
            // any spacing exceeds 300 mm.
            if (spacingOfBars.Count == 0 || spacingOfBars.Any(s => s == null || s > 300.0.ToInches()))
            {
                return new CheckUnity(tu, 0, ETUnit.MOMENT_UNIT, "11.3.9")
                    .WithDetail("Spacing of bars exceeds max spacing requirement.");
            }

            return null;
        }

        private static CheckUnity CheckMinSpacingLimit(ConcreteBeamSection section, IReadOnlyCollection<double?> spacingOfBars, double tu)
        {
            var maxBarSize = ConcreteBeamFitGuide.GetMaxBarSize(section);
            // Passes only with at least one spacing, all computed, and none below the minimum for
            // the largest bar size in the section.
            if (spacingOfBars.Count != 0 && !spacingOfBars.Any(s => s == null || s < MinimumParallelBarSpacing(maxBarSize)))
            {
                return null;
            }

            return new CheckUnity(tu, 0, ETUnit.MOMENT_UNIT, "Annex A Clause 6.6.5.2")
                .WithDetail("Spacing of bars is less than Code minimum.");
        }

        private CheckUnity TorsionTotalLongitReinfLimit(ConcreteBeamSection section, double vu, double mu, double fx, double tu)
        {
            // 11.3.10.5.g
            double sumAreaPerimeter = section.TopBarArea + section.BottomBarArea + 2 * section.SideBars.Area;
            double avAvailableForTorsion = TransverseSteelAvailableForTorsion(section, vu, mu, fx, tu);
            double perimeter = ConcreteBeamFitGuide.Ph(section);
            double angle = ThetaShear_Eqn11_12(StrainAtMidDepth(section, vu, mu, fx, tu));
            // The required total is (At/s)·ph / tan²θ. The check fails when the perimeter steel is
            // below it.
            double limit = avAvailableForTorsion * perimeter / Math.Pow(Math.Tan(angle), 2);

            bool needsCheck = sumAreaPerimeter < limit;
            if (!needsCheck)
            {
                return null;
            }

            return new CheckUnity(tu, 0, ETUnit.MOMENT_UNIT, "11.3.9");
        }

        private SpecCapacity LongitudinalReinforcementLimit(ConcreteBeamSection section, double vu, double mu, double fx, double tu, bool tensionSide)
        {
            double dv = EffectiveShearDepth(section, mu);
            // The torsion term passed to the tie equation is 0.45·ph·T/(1.7·Aoh).
            double torsionTerm = 0.45 * ConcreteBeamFitGuide.Ph(section) * tu / (1.7 * ConcreteBeamFitGuide.Aoh(section));
            double strainAtMidDepth = StrainAtMidDepth(section, vu, mu, fx, tu);
            double theta = ThetaShear_Eqn11_12(strainAtMidDepth);
            SpecCapacity Vs = this.Vs(section, vu, mu, fx, tu); // shear resisted by vertical stirrups
            SpecCapacity fl = Eqn11_14_15(dv, mu, vu, fx, tu, Vs, torsionTerm, theta, tensionSide);
            return fl;
        }

        public bool AboveTorsionThreshold(ConcreteBeamSection section, double fx, double tu)
        {
            double acp = Acp(section).ToMM2();                      // area enclosed by outside perimeter, in mm^2
            double pcp = Pcp(section).ToMM();                       // outside perimeter, in mm
            double λ = Lambda(section.Concrete);      // Lambda modification factor to account for reduced mechanical properties of lightweight concrete relative to normal weight concrete of the same compressive strength, of concrete.
            double sqrtFc = Math.Sqrt(FcMPa(section.Concrete));          // Square root of concrete compressive strength, in. MPa
            // The cracking torque is computed in SI: Acp²/pcp·0.38·λ·ϕc·sqrt(f'c) in N·mm, then
            // converted. Torque counts as significant once |T| exceeds a quarter of it.
            double crackingTorque = (Math.Pow(acp, 2) / pcp * 0.38 * λ * PhiConcrete * sqrtFc).ToKipInches();

            bool belowThreshold = Math.Abs(tu) <= 0.25 * crackingTorque;
            return !belowThreshold;
        }

        private static double Acp(ConcreteBeamSection section)
        {
            // Adds the slab strip outside the web to the rectangle h·bw, using the effective width
            // chosen below.
            return section.Height * section.Width + section.SlabThickness * (CalcAcpAndPcpWidth(section) - section.Width);
        }

        private static double Pcp(ConcreteBeamSection section)
        {
            return 2 * (section.Height + CalcAcpAndPcpWidth(section));
        }

        /// <summary>
        /// Limits the flange counted in Acp and pcp. A tee takes the least of bw + 2·(h − hf), bw +
        /// 8·hf and the flange width. For example, bw = 300, h = 600 and hf = 150 give min(1200,
        /// 1500, flange). A spandrel counts one overhang with half the multipliers.
        /// </summary>
        private static double CalcAcpAndPcpWidth(ConcreteBeamSection section)
        {
            double webBelowSlab = section.Height - section.SlabThickness;
            switch (section.Type)
            {
                case ConcreteBeamType.Tee:
                    return DoubleUtility.Min(section.Width + 2 * webBelowSlab, section.Width + 8 * section.SlabThickness, section.FlangeWidth);
                case ConcreteBeamType.Spandrel:
                    return DoubleUtility.Min(section.Width + webBelowSlab, section.Width + 4 * section.SlabThickness, section.FlangeWidth);
                case ConcreteBeamType.Rectangle:
                    return section.Width;
                default:
                    throw new ArgumentOutOfRangeException(nameof(section.Type),
                        string.Format(IXRARIX.Core.Properties.Resources.AddedANewEnumValue, nameof(ConcreteBeamType)));
            }
        }

        double TransverseSteelAvailableForTorsion(ConcreteBeamSection section, double vu, double mu, double fx, double tu)
        {
            // The stirrup demand for shear is computed with the same torque, so it uses the
            // torsion-adjusted strain. The shared utility then finds how much of the provided Av/s
            // is left for torsion.
            double stirrupsForShear = StrengthAvOverS_Torsion(section, vu, mu, fx, tu).Capacity;
            double result = ConcreteUtility.TransverseSteelAvailableForTorsion(section, stirrupsForShear);
            return result;
        }

        public CheckUnity CheckTransverseMinSteel(ConcreteBeamSection section, double vu, double mu, double fx, double tu, bool isHighSeismic)
        {
            Debugging.AssertObject(section, "Concrete Beam Section sent to CheckTransverseMinSteel cannot be null.");
            double bw = section.Width;
            (double Fyt, bool fytProcessed) = DesignFy(section.Stirrup.Fy);

            // Both the shear need and the torsion threshold must be absent before the check is
            // skipped with a null.
            if (!AreStirrupsRequiredForShear(section, vu, mu, fx) && !AboveTorsionThreshold(section, fx, tu))
            {
                return null;
            }

            double minAvOverS = AvOverSMin(section);
            double stirrupAreaPerLoop = section.Stirrup.Av;
            // A missing stirrup spacing makes the quotient null, which counts as zero provided
            // Av/s and fails any positive minimum.
            double currentAvOverS = stirrupAreaPerLoop / section.StirrupSpacing ?? 0;

            return new CheckUnity(minAvOverS, currentAvOverS, ETUnit.LENGTH_SMALL_UNIT, "11.2.8.2")
                    .WithDetail("bw", bw, ETUnit.LENGTH_SMALL_UNIT)
                    .WithDetail("Vf", vu, ETUnit.FORCE_UNIT)
                    .WithDetail("Mf", mu, ETUnit.MOMENT_UNIT)
                    .WithDetail("Tf", tu, ETUnit.MOMENT_UNIT)
                    .WithDetail("Fx", fx, ETUnit.FORCE_UNIT)
                    .MapIf(fytProcessed, cu => cu.WithDetail("Fyt", Fyt, ETUnit.STRESS_UNIT));
        }

        private static double AvOverSMin(ConcreteBeamSection section)
        {
            double bw = section.Width;
            var (fy, fytProcessed) = DesignFy(section.Stirrup.Fy);
            // Evaluates the minimum-area formula at a unit spacing, so the result is a minimum
            // Av/s ratio and not an area.
            return Eqn11_1(section.Concrete, bw, 1.0.ToInches(), fy, MetricUtility.ToInches);
        }

        private static double Eqn11_1(IXRARIX.Data.Materials.Concrete concrete, double bw, double s, double fy, Func<double, double> convert)
        {
            // 0.06·sqrt(f'c)·bw·s / fy in MPa and millimetres, then the caller's converter turns
            // the millimetre result back, to length for Av/s or to area for Av.
            var result = 0.06 * Math.Sqrt(FcMPa(concrete)) * bw.ToMM() * s.ToMM() / fy.ToMPa();
            return convert(result);
        }

        private bool AreStirrupsRequiredForShear(ConcreteBeamSection section, double vu, double mu, double fx)
        {
            // Beams deeper than 750 mm need stirrups even when the shear is below ϕc·Vc. Vc here
            // is computed with zero torque.
            return Math.Abs(vu) > PhiConcrete * Vc(section, vu, mu, fx, 0).Capacity || section.Height > 750.0.ToInches();
        }

        private bool AreStirrupsRequiredForShear(ConcreteColumnShape section, ConcreteColumnCheckProcess.ShearForceSet shearSet)
        {
            return Math.Abs(shearSet.Vu) > PhiConcrete * Vc(section, shearSet).Capacity;
        }

        public CheckUnity CheckTransverseSpacing(ConcreteBeamSection section, double vu, double mu, double fx, double tu, bool isHighSeismic)
        {
            if (!AreStirrupsRequiredForShear(section, vu, mu, fx) && !AboveTorsionThreshold(section, fx, tu))
            {
                return null;
            }
            double bw = EffectiveWebWidth(section, mu);
            double dv = EffectiveShearDepth(section, mu);
            // Spacing limits are halved when the shear exceeds the high-shear limit or when torque
            // is significant.
            double torsionSpacingReduction = Math.Abs(vu) > TransverseShearLimit(section.Concrete, bw, dv) || AboveTorsionThreshold(section, fx, tu) ? 0.5 : 1.0;
            // For example, dv = 500 mm gives min(350, 600) = 350 mm, or 175 mm when halved.
            double maxHoopSpacing = Math.Min(0.7 * dv, 600.0.ToInches()) * torsionSpacingReduction;

            bool hasStirrups = section.HasStirrups;
            // Without stirrups the check fails with the maximum spacing as its demand and a
            // message. With stirrups it compares the actual spacing against the maximum.
            CheckUnity check = hasStirrups
                ? new CheckUnity(section.StirrupSpacing.Value, maxHoopSpacing, ETUnit.LENGTH_SMALL_UNIT, "11.3.8")
                    .WithDetail("s,act", section.StirrupSpacing.Value, ETUnit.LENGTH_SMALL_UNIT)
                : new CheckUnity(maxHoopSpacing, ETUnit.LENGTH_SMALL_UNIT, "11.3.8", "Transverse reinforcement is required per CSA 11.3");
            return check
                .WithDetail("s,max", maxHoopSpacing, ETUnit.LENGTH_SMALL_UNIT)
                .WithDetail(new TextDetail("Stirrups: " + section.StirrupText));
        }

        private static double TransverseShearLimit(IXRARIX.Data.Materials.Concrete concrete, double bw, double dv)
        {
            // This high-shear limit scales with f'c itself, not its square root:
            // 0.125·λ·ϕc·f'c·bw·dv, in newtons before ToKips.
            return (0.125 * Lambda(concrete) * PhiConcrete * FcMPa(concrete) * bw.ToMM() * dv.ToMM()).ToKips();
        }

        /// <summary>
        /// Each overhang is limited by span, slab thickness and half the clear distance to the next
        /// beam, and the total by the flange width. For example, L = 8000, hf = 150, spacing 3000
        /// and bw = 300 give min(800, 1800, 1350) = 800 per side, for 1900 before the flange cap.
        /// </summary>
        public double CalcEffectiveSlabWidth(ConcreteBeamSection section, double L, double beamSpacing)
        {
            Debugging.AssertCondition(L > 0, "L <= 0 in effectiveSlabWidth");

            double slabOverhang = (beamSpacing - section.Width) / 2;
            switch (section.Type)
            {
                case ConcreteBeamType.Tee:
                    double overhangMin = DoubleUtility.Min(L / 10, 12 * section.SlabThickness,
                        slabOverhang); // per side
                    return Math.Min(2 * overhangMin + section.Width, section.FlangeWidth);
                case ConcreteBeamType.Spandrel:
                    double overhang = Math.Min(
                        DoubleUtility.Min(L / 12, 6 * section.SlabThickness, slabOverhang) + section.Width,
                        section.FlangeWidth);
                    return overhang;
                case ConcreteBeamType.Rectangle:
                    return section.Width;
                default:
                    throw new ArgumentOutOfRangeException(nameof(section.Type),
                        string.Format(IXRARIX.Core.Properties.Resources.AddedANewEnumValue, nameof(ConcreteBeamType)));
            }
        }

        /// <summary>
        /// Written as an iterator, so it yields at most one warning and nothing at all when the
        /// clear span is at least twice the height.
        /// </summary>
        public IEnumerable<string> DeepBeamWarning(ConcreteBeamSection section, double clearSpan)
        {
            if (clearSpan < 2 * section.Height)
            {
                yield return "Member may be a deep beam per CSA 10.7.1. Design checks do not consider deep beam behavior.";
            }
        }

        public CheckUnity CheckColumnMaxMinSteel(ConcreteColumnShape shape, SpliceType spliceType)
        {
            // A unity of 10.0 marks a failure and 0.0 a pass in these column checks. Steel above
            // 8% of the gross area fails. Between 4% and 8% it passes with a placement warning.
            CheckUnity checkMaxSteel(ConcreteColumnShape shape)
            {
                double aMax = 0.04 * shape.Area;
                double aPlusMax = 0.08 * shape.Area;
                double area = Rebar.RebarArea(shape.Reinforcement.BarSize) * shape.Reinforcement.TotalBarCount;

                return new CheckUnity(area > aPlusMax ? 10.0 : 0.0, "10.9.2")
                        .WithDetail("As,max", aPlusMax, ETUnit.AREA_SMALL_UNIT)
                        .WithDetail("As,act", area, ETUnit.AREA_SMALL_UNIT)
                        .MapIf(area > aMax && area <= aPlusMax, u => u.WithWarning("The use of more than 4% reinforcement can make placement difficult."));
            }

            CheckUnity checkMinSteel(ConcreteColumnShape shape)
            {
                double area = shape.Reinforcement.LongitudinalAs();
                double steelRatio = area / shape.Area;
                double steelRatioMin;
                string reference;
                // A ratio from 0.5% up to but not including 1% is checked against 0.5% under
                // 10.10.5, the range where RhoReductionFactor reduces axial capacity. Every other
                // ratio is checked against 1%.
                if (steelRatio is < 0.01 and >= 0.005)
                {
                    steelRatioMin = 0.005; reference = "10.10.5";
                }
                else
                {
                    steelRatioMin = 0.01; reference = "10.9.1";
                }

                return new CheckUnity(steelRatio < steelRatioMin ? 10.0 : 0.0, reference)
                    .WithDetail("ρ,min", steelRatioMin, ETUnit.UNITLESS_UNIT)
                    .WithDetail("As,min", steelRatioMin * shape.Area, ETUnit.AREA_SMALL_UNIT)
                    .WithDetail("As,act", area, ETUnit.AREA_SMALL_UNIT);
            }

            CheckUnity checkBarCount(ConcreteColumnShape shape)
            {
                int count = shape.Reinforcement.TotalBarCount;
                // Spiral confinement needs six bars, and ties need four.
                int minimum = shape.Reinforcement.IsConfinementSpiral ? 6 : 4;
                return new CheckUnity(count < minimum ? 10.0 : 0.0, "10.9.3")
                    .WithDetail("Min. Bar Count", minimum, ETUnit.UNITLESS_UNIT)
                    .WithDetail("Bar Count", count, ETUnit.UNITLESS_UNIT);
            }
            CheckUnity checkColumnReinfFit(ConcreteColumnShape shape)
            {
                double maxSpacing = 500.0.ToInches();
                double minSpacing = MinimumParallelBarSpacing(shape.Reinforcement.BarSize);
                return CheckUnityComparer.Worst(
                    // 7.4.1.3 and A-23.3-19-Update-No-2-EN page 24
                    ConcreteColumnUtility.MaxLongitudinalBarsSpacing(shape, maxSpacing).WithReference("7.4.1.3"),
                    // Annex A Clause 6.6.5.2
                    ConcreteColumnUtility.MinLongitudinalBarsSpacing(shape, spliceType, minSpacing).WithReference("Annex A Clause 6.6.5.2"));
            }

            return CheckUnityComparer.Worst(checkMaxSteel(shape), checkMinSteel(shape), checkBarCount(shape), checkColumnReinfFit(shape));
        }

        public CheckUnity CheckTransverseSpacing(ConcreteColumnShape section, ConcreteColumnCheckProcess.ShearForceSet shearSet, bool isHighSeismic)
        {
            return CheckUnityComparer.Worst(CheckConfinementSpacing(section), CheckTransverseShearSpacing(section, shearSet));
        }

        private static CheckUnity CheckConfinementSpacing(ConcreteColumnShape shape)
        {
            if (!shape.Reinforcement.IsConfinementSpiral)
            {
                return TieChecks(shape);
            }
            return SpiralChecks(shape);
        }

        private static CheckUnity TieChecks(ConcreteColumnShape shape)
        {
            return CheckUnityComparer.Worst(TieSpacingCheck(shape), TieSizeCheck(shape.Reinforcement));
        }

        private static CheckUnity TieSpacingCheck(ConcreteColumnShape shape)
        {
            // A concrete strength above 50 MPa cuts the tie spacing limit to 75%. For example, 25
            // mm bars, 10 mm ties and a 400 width give min(400, 480, 400) = 400, or 300 when
            // reduced.
            double factor = shape.Fc > 50.0.ToKSI() ? 0.75 : 1.0;
            double maxSpacing = factor * DoubleUtility.Min(16 * Rebar.RebarDiameter(shape.Reinforcement.BarSize),
                48 * Rebar.RebarDiameter(shape.Reinforcement.ConfinementSize), shape.Width);

            return new CheckUnity(shape.Reinforcement.ConfinementSpacing > maxSpacing ? 10.0 : 0.0, "7.6.5.2")
            .WithDetail("s,actual", shape.Reinforcement.ConfinementSpacing, ETUnit.LENGTH_SMALL_UNIT)
            .WithDetail("s,max", maxSpacing, ETUnit.LENGTH_SMALL_UNIT)
            .MapIf(factor == 0.75, c => c.WithDetail("f'c factor", factor, ETUnit.UNITLESS_UNIT));
        }

        /// <summary>
        /// Main bars up to 30M need ties of at least 0.3 times their diameter. Larger main bars
        /// need ties of at least 10M. Passing returns null in both cases.
        /// </summary>
        private static CheckUnity TieSizeCheck(IColumnReinforcement reinf)
        {
            if (Rebar.CompareBySize.Compare(reinf.BarSize, RebarSize.REBAR_30M) <= 0)
            {
                if (Rebar.RebarDiameter(reinf.ConfinementSize) >= 0.3 * Rebar.RebarDiameter(reinf.BarSize))
                {
                    return null;
                }
                return CSA2019Spec.TieSizeFailure();
            }

            if (Rebar.CompareBySize.Compare(reinf.ConfinementSize, RebarSize.REBAR_10M) >= 0)
            {
                return null;
            }

            return TieSizeFailure();

        }

        internal static CheckUnity TieSizeFailure() => new CheckUnity(10.0, "7.6.5.1")
            .WithWarning("Confinement ties do not meet minimum bar size limitations.");

        private static CheckUnity SpiralChecks(ConcreteColumnShape shape)
        {
            return CheckUnityComparer.Worst(SpiralSizeCheck(shape.Reinforcement), SpiralMinSpacingCheck(shape.Reinforcement), SpiralMaxSpacingCheck(shape.Reinforcement), SpiralVolumeCheck(shape));
        }

        private static CheckUnity SpiralMinSpacingCheck(IColumnReinforcement reinf)
        {
            // Clear spacing is the pitch less one spiral bar diameter. It must be at least 25 mm
            // and no more than 75 mm.
            double clearSpacing = reinf.ConfinementSpacing - Rebar.RebarDiameter(reinf.ConfinementSize);

            return new CheckUnity(clearSpacing < 25.0.ToInches() ? 10.0 : 0.0, "7.6.4.3")
                .WithDetail("s,clear actual", clearSpacing, ETUnit.LENGTH_SMALL_UNIT)
                .WithDetail("s,clear min", 25.0.ToInches(), ETUnit.LENGTH_SMALL_UNIT);
        }

        private static CheckUnity SpiralMaxSpacingCheck(IColumnReinforcement reinf)
        {
            double clearSpacing = reinf.ConfinementSpacing - Rebar.RebarDiameter(reinf.ConfinementSize);

            return new CheckUnity(clearSpacing > 75.0.ToInches() ? 10.0 : 0.0, "7.6.4.3")
                .WithDetail("s,clear actual", clearSpacing, ETUnit.LENGTH_SMALL_UNIT)
                .WithDetail("s,clear max", 75.0.ToInches(), ETUnit.LENGTH_SMALL_UNIT);
        }

        private static CheckUnity SpiralSizeCheck(IColumnReinforcement reinf)
        {
            if (Rebar.CompareBySize.Compare(reinf.ConfinementSize, RebarSize.REBAR_10M) >= 0)
            {
                return null;
            }
            return new CheckUnity(10.0, "7.6.4.2")
                .WithWarning("Confinement ties do not meet minimum bar size limitations.");
        }

        private static CheckUnity SpiralVolumeCheck(ConcreteColumnShape shape)
        {
            double Vs = ConcreteColumnUtility.VolumeOfSpiralPerLoop(shape);
            double Ac = ConcreteColumnUtility.AchSpiral(shape.Depth, shape.Cover);
            (double Fyt, bool fytProcessed) = DesignFy(shape.Reinforcement.ConfinementFy);

            // Required spiral ratio ρs = 0.5·(Ag/Ac − 1)^1.4·f'c/fyt. The largest allowed pitch is
            // the volume of one loop divided by Ac·ρs.
            double rhoS = 0.5 * Math.Pow(shape.Area / Ac - 1, 1.4) * (shape.Fc / Fyt);
            double maxSpacing = Vs / Ac / rhoS;

            return new CheckUnity(shape.Reinforcement.ConfinementSpacing > maxSpacing ? 10.0 : 0.0, "10.9.4")
                .WithDetail("s,actual", shape.Reinforcement.ConfinementSpacing, ETUnit.LENGTH_SMALL_UNIT)
                .WithDetail("s,max", maxSpacing, ETUnit.LENGTH_SMALL_UNIT)
                .WithDetail("ρs", rhoS, ETUnit.UNITLESS_UNIT)
                .MapIf(fytProcessed, c => c.WithDetail("Fyt", Fyt, ETUnit.STRESS_UNIT));
        }

        private CheckUnity CheckTransverseShearSpacing(ConcreteColumnShape section, ConcreteColumnCheckProcess.ShearForceSet shearSet)
        {
            if (!AreStirrupsRequiredForShear(section, shearSet))
            {
                return null;
            }

            double effectiveShearDepth()
            {
                if (section.Reinforcement.IsRectanglePattern())
                {
                    // Rectangular-pattern columns take dv from the equivalent beam in the shear
                    // direction. Round patterns use 0.72 times the depth.
                    return EffectiveShearDepth(CSA2019Spec.BeamFromColumn(section, shearSet.IsWeakShear), shearSet.Mu);
                }

                return RoundShearDepth(section.Depth);
            }
            double dv = effectiveShearDepth();
            double bw = EffectiveWebWidth(section, shearSet);
            double factor = Math.Abs(shearSet.Vu) > TransverseShearLimit(section.Concrete, bw, dv) ? 0.5 : 1.0;
            double maxHoopSpacing = factor * Math.Min(0.7 * dv, 600.0.ToInches());

            return new CheckUnity(section.Reinforcement.ConfinementSpacing > maxHoopSpacing ? 10.0 : 0.0, "11.3.8")
                .WithDetail("s,act", section.Reinforcement.ConfinementSpacing, ETUnit.LENGTH_SMALL_UNIT)
                .WithDetail("s,max", maxHoopSpacing, ETUnit.LENGTH_SMALL_UNIT);
        }

        public CheckUnity CheckTransverseMinSteel(ConcreteColumnShape section, ConcreteColumnCheckProcess.ShearForceSet shearSet, bool isHighSeismic)
        {
            if (!AreStirrupsRequiredForShear(section, shearSet))
            {
                return null;
            }
            // Weak-axis shear uses the depth as web width, and strong-axis shear uses the width.
            double bw = shearSet.IsWeakShear ? section.Depth : section.Width;
            (double Fyt, bool fytProcessed) = DesignFy(section.Reinforcement.ConfinementFy);
            double AvMin = CSA2019Spec.AvMin(section, bw);
            double Av = section.Reinforcement.TypicalStirrup().Av;
            // Compares the area of one typical stirrup with the minimum area at the actual tie
            // spacing, not an Av/s ratio.
            return new CheckUnity(Av < AvMin ? 10.0 : 0.0, "11.2.8.2")
                .WithDetail("Av", Av, ETUnit.AREA_SMALL_UNIT)
                .WithDetail("Av,min", AvMin, ETUnit.AREA_SMALL_UNIT)
                .WithDetail("bw", bw, ETUnit.LENGTH_SMALL_UNIT)
                .WithDetail("s", section.Reinforcement.ConfinementSpacing, ETUnit.LENGTH_SMALL_UNIT)
                .MapIf(fytProcessed, cu => cu.WithDetail("Fyt", Fyt, ETUnit.STRESS_UNIT));
        }

        private static double AvMin(ConcreteColumnShape section, double bw)
        {
            var reinf = section.Reinforcement;
            (double Fyt, _) = DesignFy(reinf.ConfinementFy);
            return Eqn11_1(section.Concrete, bw, section.Reinforcement.ConfinementSpacing, Fyt, MetricUtility.ToInches2);
        }

        /// <summary>
        /// Sidesway always makes the column slender. Zero or tensile axial force (fx ≥ 0) never
        /// does. Otherwise the effective length is compared against a limit that depends on the
        /// end-moment ratio and the axial load level.
        /// </summary>
        public bool CheckForSlenderColumn(ConcreteColumnShape shape, double kl, double m1, double m2, double fx, bool isWeak, bool isSideSway)
        {
            if (isSideSway)
            {
                return true;
            }
            if (fx >= 0)
            {
                return false;
            }
            // 10.10.2.1
            double lesserDim = isWeak ? shape.Width : shape.Depth;

            // 10.10.2.2
            // fx*(15 + 0.03h)=> KN*mm
            double threshold = (Math.Abs(fx).ToNewtons() * (15 + 0.03 * lesserDim.ToMM())).ToKipInches();
            double m1Andm2Factor;
            if (m2 < threshold)
            {
                m1Andm2Factor = 1;
            }
            else
            {
                m1Andm2Factor = Math.Abs(m1 / m2);
            }

            double kFactor = shape.IsRectangleShape ? 0.3 : 0.25;
            // For example, |M1/M2| = 0.5 and P/(f'c·Ag) = 0.25 give (25 − 5)/0.5 = 40. A rectangle
            // (k = 0.3) is then slender when kl exceeds 12 times the lesser dimension.
            double denominatorComponent = (25 - 10 * m1Andm2Factor) / Math.Sqrt(-fx / (shape.Fc * shape.Area));
            return kl / (kFactor * denominatorComponent) > lesserDim;
        }

        public SpecCapacity PhiPn(ConcreteColumnShape shape)
        {
            // 10.10.4
            (double Fy, bool fyProcessed) = DesignFy(shape.Fy);
            // The area of longitudinal steel multiplied by the capped Fy is passed as the steel
            // force, and spiral confinement is selected from the reinforcement's flag.
            return new SpecCapacity(PhiPn(shape.Fc, shape.Area, shape.Reinforcement.LongitudinalAs(), shape.Reinforcement.LongitudinalAs() * Fy, shape.Reinforcement.IsConfinementSpiral ? ConfinementReinfType.Spiral : ConfinementReinfType.Ties, shape.Width), ETUnit.FORCE_UNIT, "10.10.4")
            .WithDetail("ϕs", ETUnit.UNITLESS_UNIT, PhiReinforcement)
            .WithDetail("ϕc", ETUnit.UNITLESS_UNIT, PhiConcrete)
            .MapIf(fyProcessed, sc => sc.WithDetail("Fy", ETUnit.STRESS_UNIT, Fy));
        }

        public double PhiAxial(bool isSpiral)
        {
            return PhiReinforcement;
        }

        /// <param name="minDimension">For rectangle shape this is min(width,depth). For a round shape this is the diameter.</param>
        public double PhiPn(double fpc, double aGross, double aSteel, double steelAsFy, ConfinementReinfType transverseType, double minDimension)
        {
            double PnoMax()
            {
                return Alpha1(fpc) * PhiConcrete * fpc * (aGross - aSteel) + PhiReinforcement * steelAsFy;
            }
            // The squash load is ϕ-factored concrete on the net area plus ϕ-factored steel force,
            // scaled by the reinforcement-ratio reduction.
            double Pno = PnoMax() * RhoReductionFactor(aSteel, aGross);

            double dim = minDimension.ToMM();
            switch (transverseType)
            {
                case ConfinementReinfType.Ties:
                    // For ties, the factor 0.2 + 0.002·h (h in mm) reaches its 0.8 cap at 300 mm.
                    // For example, 250 mm gives 0.7·Pno. The Other branch reaches its 0.75 cap at
                    // the same size.
                    return Math.Min((0.2 + 0.002 * dim) * Pno, 0.8 * Pno);
                case ConfinementReinfType.Spiral:
                    return 0.9 * Pno;
                case ConfinementReinfType.Other:
                    return Math.Min((0.15 + 0.002 * dim) * Pno, 0.75 * Pno);
                default:
                    throw new IXRARIXException("Added a new ConfinementReinfType?");
            }
        }

        public InteractionDiagramPair InteractionCapacity(ConcreteColumnShape shape)
        {
            var phiPo = PhiPn(shape);
            var phiPot = PhiPnTension(shape);
            var rhoMinFactor = RhoReductionFactor(shape.Reinforcement.LongitudinalAs(), shape.Area);
            // The pure-compression end sits at the crushing strain with compression strain
            // negative, and the pure-tension end at MainFy/Es with a negated tension capacity.
            // Both strength-factor callbacks include the reinforcement-ratio reduction, so the
            // whole diagram shrinks by the same factor.
            return ConcreteColumnInteraction.InteractionCapacity(
                shape,
                new InteractionPoint(phiPo.Capacity, 0, -ConcreteStrainLimit, PhiReinforcement, PhiConcrete),
                new InteractionPoint(-phiPot.Capacity, 0, shape.Reinforcement.MainFy / Es, PhiReinforcement, PhiReinforcement),
                DesignFy(shape.Fy).Item1,
                Es,
                ConcreteStrainLimit,
                Beta1(shape.Fc),
                Alpha1(shape.Fc),
                (_, _, _) => PhiReinforcement * rhoMinFactor,
                (_, _, _) => PhiConcrete * rhoMinFactor
                );
        }

        public SpecCapacity PhiPnTension(ConcreteColumnShape shape)
        {
            return PhiPnTension(shape.Reinforcement.LongitudinalAs(), DesignFy(shape.Fy).Item1, shape.Area);
        }

        public SpecCapacity PhiPnTension(double @as, double fy, double aGross)
        {
            // 10.10.4
            return new SpecCapacity(PhiReinforcement * RhoReductionFactor(@as, aGross) * @as * fy, ETUnit.FORCE_UNIT, "10.10.4")
                .WithDetail("As", ETUnit.AREA_SMALL_UNIT, @as)
                .WithDetail("Fy", ETUnit.STRESS_UNIT, fy)
                .WithDetail("ϕs", ETUnit.UNITLESS_UNIT, PhiReinforcement);
        }

        /// <summary>
        /// Only ratios from 0.5% up to but not including 1% are reduced. For example, ρ = 0.007
        /// gives 0.5·(1 + 0.7) = 0.85, while every other ratio gives 1.
        /// </summary>
        private static double RhoReductionFactor(double aSteel, double aGross)
        {
            double rho = aSteel / aGross;
            const double maxPercent = 0.01;
            const double minPercent = 0.005;
            double rhoReductionFactor =
                rho < maxPercent && rho >= minPercent
                    ? 0.5 * (1 + rho / maxPercent)
                    : 1;
            return rhoReductionFactor;
        }

        public CheckUnity CheckShear(ConcreteColumnShape section, ConcreteColumnCheckProcess.ShearForceSet shearSet, bool highSeismic)
        {
            return new CheckUnity(shearSet.Vu, 1.0, PhiVn(section, shearSet, highSeismic));
        }

        public CheckUnity CheckBiaxialShear(ConcreteColumnShape section, bool highSeismic, ConcreteColumnCheckProcess.ShearForceSet strong, ConcreteColumnCheckProcess.ShearForceSet weak)
        {
            // Rectangular columns return null because their axes are checked separately. Round
            // columns combine the two directions.
            if (!section.IsRectangleShape)
            {
                return CheckRoundBiaxialShear(section, highSeismic, strong, weak);
            }
            return null;
        }

        private CheckUnity CheckRoundBiaxialShear(ConcreteColumnShape section, bool highSeismic, ConcreteColumnCheckProcess.ShearForceSet strong, ConcreteColumnCheckProcess.ShearForceSet weak)
        {
            // Shear and moment are combined as vectors. For example, 30 and 40 give 50. The
            // strong-axis axial force is kept.
            double vu = Math.Sqrt(Math.Pow(strong.Vu, 2) + Math.Pow(weak.Vu, 2));
            double mu = Math.Sqrt(Math.Pow(strong.Mu, 2) + Math.Pow(weak.Mu, 2));
            var combined = new ConcreteColumnCheckProcess.ShearForceSet(vu, mu, strong.Fx, MemberForce.Vy);
            var result = CheckShear(section, combined, highSeismic);
            return result;
        }

        private SpecCapacity PhiVn(ConcreteColumnShape section, ConcreteColumnCheckProcess.ShearForceSet shearSet, bool highSeismic)
        {
            bool isRectangle = section.Reinforcement.IsRectanglePattern();
            if (!isRectangle)
            {
                return PhiVnRoundPatternColumn(section, shearSet);
            }
            else
            {
                return PhiVnRectanglePatternColumn(section, shearSet, highSeismic);
            }
        }

        private SpecCapacity Vc(ConcreteColumnShape section, ConcreteColumnCheckProcess.ShearForceSet shearSet)
        {
            bool isRectangle = section.Reinforcement.IsRectanglePattern();
            if (!isRectangle)
            {
                // Round patterns use 0.72·D as dv and the square-approximation web width.
                return VcRound(section, shearSet, RoundShearDepth(section.Depth), EffectiveWebWidth(section, shearSet));
            }
            else
            {
                ConcreteBeamSection beamShape = CSA2019Spec.BeamFromColumn(section, shearSet.IsWeakShear);
                return Vc(beamShape, shearSet.Vu, shearSet.Mu, shearSet.Fx, 0);
            }
        }

        private SpecCapacity PhiVnRectanglePatternColumn(ConcreteColumnShape section, ConcreteColumnCheckProcess.ShearForceSet shearSet, bool highSeismic)
        {
            ConcreteBeamSection beamShape = CSA2019Spec.BeamFromColumn(section, shearSet.IsWeakShear);
            return PhiVn(beamShape, shearSet.Vu, shearSet.Mu, shearSet.Fx, 0, highSeismic);
        }

        static IXRARIX.Design.Results.SpecCapacity PhiVnRoundPatternColumn(ConcreteColumnShape section, ConcreteColumnCheckProcess.ShearForceSet shearSet)
        {
            // Follows the same order as the beam shear path: an error from Vc or Vs returns at
            // once. Otherwise Controlling chooses among the shear strength and the two tie limits,
            // which reuse this Vs.
            IXRARIX.Core.Utility.Debugging.AssertCondition(ColumnReinforcementExtensions.IsRoundPattern(section.Reinforcement), "Expecting round pattern in PhiVnRoundPatternColumn");
            double dv = RoundShearDepth(section.Depth);
            double bw = CSA2019Spec.EffectiveWebWidth(section, shearSet);
            IXRARIX.Design.Results.SpecCapacity specVc = VcRound(section, shearSet, dv, bw);
            if (specVc.Error != null)
            {
                return specVc;
            }
            IXRARIX.Design.Results.SpecCapacity specVs = CSA2019Spec.VsRound(section, shearSet, dv);
            if (specVs.Error != null)
            {
                return specVs;
            }
            // The typical stirrup is used, so splice zones are not considered.
            string stirrupsText = ConcreteBeamSection.GetStirrupText(section.Reinforcement.ConfinementSpacing, section.Reinforcement.TypicalStirrup());
            return IXRARIX.Design.Results.SpecCapacityComparer.Controlling(ShearCapacity(section.Concrete, shearSet.Fx, specVc, specVs, bw, dv, stirrupsText),
                CSA2019Spec.LongitudinalReinfLimit(section, shearSet, specVs, true, IXRARIX.Core.Units.ETUnit.FORCE_UNIT),
                CSA2019Spec.LongitudinalReinfLimit(section, shearSet, specVs, false, IXRARIX.Core.Units.ETUnit.FORCE_UNIT)
                );
        }

        static IXRARIX.Design.Results.SpecCapacity VcRound(ConcreteColumnShape section, ConcreteColumnCheckProcess.ShearForceSet shearSet, double dv, double bw)
        {
            double λ = CSA2019Spec.Lambda(section.Concrete);
            double dvSI = dv.ToMM();
            // Sze is fixed at 300 as for members with transverse steel, and half the longitudinal
            // steel is taken as the tension steel.
            double szeSI = Sze(dvSI, true);
            bool axialTensionCracksCompression = AxialTensionCracksCompressionFace(section.Concrete, section.Depth, shearSet.Mu, shearSet.Fx);
            double strainAtMidDepth = StrainAtMidDepth_Eqn11_13(dv, shearSet.Mu, shearSet.Vu, shearSet.Fx, 0.5 * section.Reinforcement.LongitudinalAs(), axialTensionCracksCompression);
            double beta = Math.Max(BetaShear_Eqn11_11(strainAtMidDepth, szeSI), 0.05);
            double sqrtFc = Math.Min(Math.Sqrt(CSA2019Spec.FcMPa(section.Concrete)), 8.0);
            return new SpecCapacity((λ * beta * sqrtFc * bw.ToMM() * dvSI).ToKips(), ETUnit.FORCE_UNIT, "11.3.4")
                .WithDetail("β", ETUnit.UNITLESS_UNIT, beta);
        }

        static IXRARIX.Design.Results.SpecCapacity VsRound(ConcreteColumnShape section, ConcreteColumnCheckProcess.ShearForceSet shearSet, double dv)
        {
            (double Fyt, bool fytProcessed) = DesignFy(section.Reinforcement.ConfinementFy);
            // Av counts two legs of the tie bar, so with 10 mm ties it is twice one bar area.
            double Av = Rebar.RebarArea(section.Reinforcement.ConfinementSize) * 2; // 2 legged ties for stirrups in a round column.
            double spacing = section.Reinforcement.ConfinementSpacing;
            bool axialTensionCracksCompression = AxialTensionCracksCompressionFace(section.Concrete, section.Depth, shearSet.Mu, shearSet.Fx);
            double strainAtMidDepth = StrainAtMidDepth_Eqn11_13(dv, shearSet.Mu, shearSet.Vu, shearSet.Fx, 0.5 * section.Reinforcement.LongitudinalAs(), axialTensionCracksCompression);
            double theta = ThetaShear_Eqn11_12(strainAtMidDepth);
            return new SpecCapacity(Av * Fyt * dv / (spacing * Math.Tan(theta)), ETUnit.FORCE_UNIT, "11.3.5.1")
                    .WithDetail("Av", ETUnit.AREA_SMALL_UNIT, Av)
                    .WithDetail("s", ETUnit.LENGTH_SMALL_UNIT, spacing)
                    .WithDetail("θ", ETUnit.ANGLE_UNIT, theta)
                    .MapIf(fytProcessed, sc => sc.WithDetail("Fyt", ETUnit.STRESS_UNIT, Fyt));
        }

        /// <summary>
        /// Builds a beam in the shear direction. The top and bottom bar sets each hold two corner
        /// bars plus the intermediate bars across that face, the side bars are the intermediate
        /// bars along the other direction, and the same cover is used on every face.
        /// </summary>
        private static ConcreteBeamSection BeamFromColumn(ConcreteColumnShape section, bool weakShear)
        {
            IXRARIX.Core.Utility.Debugging.AssertCondition(section.Reinforcement.IsRectanglePattern(), "cannot create ConcreteBeamSection from shape with round reinforcement");
            var rect = section.Reinforcement as IXRARIX.Design.Members.Concrete.Column.RectangularPattern;        // if this or debug condition aren't made good then you will get a null reference exception
            double vertical() => section.Depth;
            double horizontal() => section.Width;

            RebarSet internalVertical() => new RebarSet(weakShear ? rect.YIntermediateCount : rect.ZIntermediateCount, rect.BarSize);
            RebarSet internalHorizontal() => new RebarSet(weakShear ? 2 + rect.ZIntermediateCount : 2 + rect.YIntermediateCount, rect.BarSize);
            // Weak-axis shear swaps the two dimensions passed to RectangleShape, so the beam
            // height runs along the column width.
            ISection beamShape() => weakShear ? new RectangleShape(horizontal(), vertical()) : new RectangleShape(vertical(), horizontal());
            RebarSet sides() => internalVertical();
            ConcreteBeamCover cover() => ConcreteBeamCover.Default.WithTop(section.Cover).WithBottom(section.Cover).WithSide(section.Cover);

            return new ConcreteBeamSection(beamShape(), section.Concrete, internalHorizontal().SequenceOne(), internalHorizontal().SequenceOne(), sides(),
                section.Fy, cover(), section.Reinforcement.TypicalStirrup(), rect.ConfinementSpacing, true);
        }

        /// <summary>
        /// For example, a 25 mm bar gives max(35, 30) = 35 mm, and a 20 mm bar gives max(28, 30) =
        /// 30 mm.
        /// </summary>
        public static double MinimumParallelBarSpacing(RebarSize barSize) => Math.Max(1.4 * Rebar.RebarDiameter(barSize), 30.0.ToInches());
        static double MinimumLayerSpacing(RebarSize barSize) => MinimumParallelBarSpacing(barSize);
        public bool IsLightWeight(double concreteWeight) => IsLightWeightConcrete(concreteWeight);
        private static bool IsLightWeightConcrete(double concreteWeight) => concreteWeight <= 7.76737E-05;
        private static bool IsLowDensity(double concreteWeight) => concreteWeight <= 6.68355E-05;

        /// <summary>
        /// The lower density threshold is tested first, so sections at or below it get 0.75 before
        /// the 0.85 range is considered. Anything above both gets 1.
        /// </summary>
        public static double Lambda(IXRARIX.Data.Materials.Concrete concrete) => IsLowDensity(concrete.Gamma)
            ? 0.75
            : IsLightWeightConcrete(concrete.Gamma)
                ? 0.85
                : 1;          // Lambda modification factor for the concrete density

        ///<summary>Design for fy of steel only up to 500 MPa, but reassures that the raw fy value of the steel is passed back up to avoid calculations.</summary>
        ///<returns>The design fy, true if this process was modified.</returns>
        public static (double, bool) DesignFy(double fy)
        {
            // For example, 550 MPa becomes 500 MPa with the flag set, and 400 MPa is returned
            // unchanged with the flag cleared.
            return fy > 500.0.ToKSI() ? (500.0.ToKSI(), true) : (fy, false);
        }

        private static double FcMPa(IXRARIX.Data.Materials.Concrete concrete) => concrete.Fc.ToMPa();

        /// <summary>
        /// Here the bool means bottom bars are in tension. The private overload below derives it
        /// from the sign of the moment through TensionOnBottom.
        /// </summary>
        public double CalcD(ConcreteBeamSection section, bool bottom)
        {
            return ConcreteBeamFitGuide.CalcD(section, bottom, MinimumParallelBarSpacing, MinimumLayerSpacing);
        }

        private double CalcD(ConcreteBeamSection section, double mu)
        {
            return CalcD(section, ConcreteBeamFitGuide.TensionOnBottom(section, mu));
        }

        private double EffectiveShearDepth(ConcreteBeamSection section, double mu)
        {
            return ShearD(section, ConcreteBeamFitGuide.TensionOnBottom(section, mu));
        }

        public double ShearD(ConcreteBeamSection section, bool bottom)
        {
            // With no side bars, d is simply the depth to the tension bars. Otherwise d becomes
            // the area-weighted depth of the tension bars together with the side bars lying in the
            // tension half.
            double CalculateD()
            {
                double dTension = ConcreteBeamFitGuide.CalcD(section, bottom, MinimumParallelBarSpacing, MinimumLayerSpacing);
                if (section.SideBars.Count == 0)
                {
                    return dTension;
                }
                double oppositeCover = bottom ? section.Cover.Top : section.Cover.Bottom;
                int? rows = FunctionalExtensions.TeeAssertObject(
                    ConcreteBeamFitGuide.RowsRequiredForBars(section, !bottom, MinimumParallelBarSpacing, out double _),
                    "bars do not fit when calculating d");
                double oppositeBarSpace = ConcreteBeamFitGuide.BarSpace(section, !bottom, MinimumLayerSpacing, rows.Value);
                double lostAtOpposite = oppositeCover + ConcreteBeamFitGuide.StirrupSpace(section) + oppositeBarSpace;
                double? sideSpacing = FunctionalExtensions.TeeAssertCondition(
                    ConcreteBeamFitGuide.CalculateBarSpacing(section, MinimumParallelBarSpacing, MinimumLayerSpacing),
                    s => s.Any() && s.All(i => i.HasValue),
                    "spacing layout failed when calculating d").Last();
                var sideBars = MoreLinq.InclusiveRange_Step(1, section.SideBars.Count, 1)
                    .Select(i =>
                    {
                        // Side-bar depths are measured from the opposite face: cover, stirrup and
                        // bar layers there, then i spacings and i − 0.5 diameters.
                        double depth = lostAtOpposite + i * sideSpacing.Value + (i - 0.5) * section.SideDiameter;
                        // A side-bar level counts only when it lies below mid-height by more than
                        // one bar diameter. Its area is doubled for the two faces.
                        double area = depth > 0.5 * section.Height + section.SideDiameter ? 2 * Rebar.RebarArea(section.SideBar) : 0;
                        return new { Depth = depth, Area = area };
                    })
                    .ToList();
                double tensionArea = bottom ? section.BottomBarArea : section.TopBarArea;
                return (dTension * tensionArea + sideBars.Sum(i => i.Depth * i.Area)) / (tensionArea + sideBars.Sum(i => i.Area));
            }
            double h = section.Height;
            double d = CalculateD();
            return EffectiveShearDepth(h, d);
        }

        static double RoundShearDepth(double dia)
        {
            var d = 0.8 * dia;
            return EffectiveShearDepth(dia, d);
        }

        /// <summary>
        /// For example, d = 550 and h = 600 give max(495, 432) = 495.
        /// </summary>
        public static double EffectiveShearDepth(double h, double d)
        {
            return Math.Max(0.9 * d, 0.72 * h);
        }

        private static double EffectiveWebWidth(ConcreteBeamSection section, double mu)
        {
            double Av = section.Stirrup.Av;
            double? s = section.StirrupSpacing;
            // When the stirrup spacing is null the quotient is null and the comparison is false,
            // so the full web width is used.
            bool spalled = Av / s > 11 * AvOverSMin(section);
            return spalled ? ConcreteBeamFitGuide.SpalledWebWidth(section, mu) : section.Width;
        }

        /// <summary>
        /// Round columns are approximated as a square.
        /// </summary>
        private static double EffectiveWebWidth(ConcreteColumnShape section, ConcreteColumnCheckProcess.ShearForceSet shearSet)
        {
            double bw = (shearSet.IsWeakShear) ? section.Depth : section.Width;
            bool spalled = section.Reinforcement.TypicalStirrup().Av > 11 * CSA2019Spec.AvMin(section, bw);

            // Heavily confined columns lose the cover and one tie diameter on each side. For
            // example, 400 − 2·40 − 10 = 310.
            return spalled ? bw - 2 * section.Cover - Rebar.RebarDiameter(section.Reinforcement.ConfinementSize) : bw;
        }
    }
}
