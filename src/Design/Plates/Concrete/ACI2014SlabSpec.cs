/*
 * Runs the slab and wall checks for one concrete design code from a single, lazily built instance:
 * one-way shear, flexure with required and maximum steel, minimum steel, bar spacing, and two-way
 * punching shear. Each public check takes its bars and effective depth from
 * ConcreteSlabParameters. It computes a capacity through private helpers and wraps demand and
 * capacity in a CheckUnity or SpecCapacity, with labelled details and a clause reference. PhiMn is
 * the shared core: the required steel, the trimmed maximum steel and the PhiMn-versus-As plot all
 * call it as a capacity function. Punching shear combines a concrete term, an upper limit and,
 * when reinforcement is present, a reinforcement term, but only after the detailing checks pass.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Xml.Linq;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Materials;
using IXRARIX.Design.Members.Concrete;
using IXRARIX.Design.Results;

namespace IXRARIX.Design.Plates.Concrete
{
    /// <summary>
    /// Has no instance fields; the results depend only on the arguments and the ACI2014Spec
    /// helpers.
    /// </summary>
    public sealed class ACI2014SlabSpec : IConcreteSlabSpec
    {
        /// <summary>
        /// Lazy&lt;T&gt; in its default thread-safety mode builds the instance once, on the first
        /// read of Instance, even under concurrent access.
        /// </summary>
        private static readonly Lazy<ACI2014SlabSpec> lazy = new Lazy<ACI2014SlabSpec>(() => new ACI2014SlabSpec());

        public static ACI2014SlabSpec Instance
        {
            get { return lazy.Value; }
        }

        /// <summary>
        /// Private, so Instance is the only way to get the object.
        /// </summary>
        private ACI2014SlabSpec()
        {
        }

        /// <summary>
        /// GetD receives mu, so the effective depth, and with it the shear capacity, can differ for
        /// positive and negative moments in the same direction.
        /// </summary>
        public CheckUnity CheckFlexuralShear(double vu, double mu, bool isXDirection, double thickness, IXRARIX.Data.Materials.Concrete concrete, ConcreteSlabParameters parameters)
        {
            IXRARIX.Core.Utility.Debugging.AssertObject(concrete, "concrete material sent to CheckFlexuralShear cannot be null");
            var d = parameters.Reinforcement.GetD(mu, isXDirection, thickness);

            return new CheckUnity(vu,
                                  phiVnCapacity(concrete, d, parameters.HighSeismic),
                                  ETUnit.LINEAR_FORCE_UNIT,
                                  "8.5.3.1")
                .WithDetail("d", d, ETUnit.LENGTH_SMALL_UNIT);
        }

        /// <summary>
        /// Returns ϕVc per unit width. The one-way concrete shear term is used alone, with no shear
        /// reinforcement term.
        /// </summary>
        private double phiVnCapacity(IXRARIX.Data.Materials.Concrete concrete, double d, bool bHighSeismic)
        {
            IXRARIX.Core.Utility.Debugging.AssertCondition(d > 0.0, "d <= 0.0 in phiVnCapacity");
            // Square root of f'c in psi (fc is held in ksi, hence the factor 1000), capped at 100.
            // For example, fc = 4 gives √4000 ≈ 63.25, and fc = 12 is capped at 100.
            var fc_lim = Math.Min(Math.Sqrt(concrete.Fc * 1000.0), 100.0);

            const double bwsPerInch = 2.0;
            // The result is divided by 1000 to get back to kips. With fc = 4, d = 5 and λ = 1:
            // 2·63.25·5/1000 ≈ 0.632 before phi.
            var vc = bwsPerInch * ACI2014Spec.Lambda(concrete.Gamma) * fc_lim * d / 1000.0;
            var phiVc = ACI2014Spec.PhiShear(bHighSeismic)*vc;
            IXRARIX.Core.Utility.Debugging.AssertCondition(phiVc > 0, "Phi Vn <= 0 in phiVnCapacity");
            return phiVc;
        }

        /// <summary>
        /// Flow: bar set and area per unit width, effective depth, PhiMn capacity, then required
        /// steel. The returned FlexureDetails echo the same d, phi and areas that the unity check
        /// used.
        /// </summary>
        public (CheckUnity, FlexureDetails) CheckFlexure(double mu, bool xDirection, double thickness, IXRARIX.Data.Materials.Concrete concrete, ConcreteSlabParameters parameters, bool containsSeismic, Func<Return<double>> getGamma)
        {
            IXRARIX.Core.Utility.Debugging.AssertCondition(thickness > 0.0, "Thickness sent to CheckFlexure must be positive");
            IXRARIX.Core.Utility.Debugging.AssertObject(concrete, "concrete material sent to CheckFlexure cannot be null");
            IXRARIX.Core.Utility.Debugging.AssertObject(parameters, "parameters sent to CheckFlexure cannot be null");
           
            // mu is passed where GetBars expects a moment, so its sign selects the bar set;
            // AreaPerInch keeps every later quantity per unit width.
            var barset = parameters.Reinforcement.GetBars(mu, xDirection);
            var areaOfSteel = barset.AreaPerInch;
            var d = parameters.Reinforcement.GetD(mu, xDirection, thickness);
            var spec = PhiMn(areaOfSteel, d, concrete.Fc, parameters.Reinforcement.Fy);

            var asReqd = AsPerUnitLength_Required(mu, d, concrete.Fc, parameters.Reinforcement.Fy);
            // The As,reqd detail is added only when a required area exists, and the lambda that
            // reads asReqd.Value runs only in that case.
            var u = new CheckUnity(mu, 1.0, spec)
                .MapIf(asReqd != null, cu => cu.WithDetail(new LinearAreaDetail("As,reqd", asReqd.Value)));
            // When PhiMn returned a strain error there is no Phi detail, so 0.0 is recorded; mu >=
            // 0.0 records the moment sign.
            var details = new FlexureDetails(mu >= 0.0, xDirection, spec.TryGetDetailValue("Phi") ?? 0.0, d, asReqd, areaOfSteel);
            return (u, details);
        }

        /// <summary>
        /// Rectangular stress block flexural capacity per unit width. It returns an error capacity
        /// instead of a number when the steel strain is below 0.004.
        /// </summary>
        private static SpecCapacity PhiMn(double areaOfSteel, double d, double fc, double fy)
        {
            IXRARIX.Core.Utility.Debugging.AssertCondition(areaOfSteel >= 0.0, "areaOfSteel < 0.0 in PhiMn");
            IXRARIX.Core.Utility.Debugging.AssertCondition(fc > 0.0, "fc <= 0.0 in PhiMn");
            IXRARIX.Core.Utility.Debugging.AssertCondition(fy > 0.0, "fy <= 0.0 in PhiMn");
            IXRARIX.Core.Utility.Debugging.AssertCondition(d > 0.0, "d <= 0.0 in PhiMn");

            var Fy = ACI2014Spec.DesignFy(fy, 80.0);
            // Zero steel returns zero capacity before the strain formula, which would otherwise
            // divide d by a zero depth.
            if (DoubleUtility.IsZero(areaOfSteel))
                return new SpecCapacity(0.0, ETUnit.LINEAR_MOMENT_UNIT, "8.2.1");
            // Tension force in the steel per unit width.
            var Up = areaOfSteel*Fy.Item1;
            // Beta1(4000) = 0.85f, Beta1(5000) = 0.8
            var a = Up/(0.85*fc*Beta1(fc)); // Eqn. 10-21 from PCA stength design book (prob lifted from ACI texts)
            // Strain in the tension steel, from similar triangles of the linear strain profile:
            // limit·(d − c)/c.
            var eps_t = ACI2014Spec.Instance.ConcreteStrainLimit*(d/a - 1.0);
            // AsMax is derived at this same strain of 0.004, so steel up to AsMax stays on the
            // numeric side of this test.
            if (eps_t < 0.004)
                return new SpecCapacity("Member strain is less than 0.004.", ETUnit.LINEAR_MOMENT_UNIT,"8.3.3.1");
            // The lever arm is d minus half the block depth. Example: As = 0.02 per inch, Fy = 60,
            // fc = 4, d = 5 gives Up = 1.2, a = 1.2/2.89 ≈ 0.415, and pureStrength = 1.2·(5 −
            // 0.85·0.415/2) ≈ 5.79.
            var pureStrength = Up*(d - Beta1(fc)*a/2.0);
            var phiFlexure = PhiFlexure(eps_t);
            // The Fy detail is attached only when DesignFy sets its second item, so reports show
            // the stress actually used.
            return new SpecCapacity(phiFlexure*pureStrength, ETUnit.LINEAR_MOMENT_UNIT, "8.2.1")
                .WithDetail("Phi", ETUnit.UNITLESS_UNIT, phiFlexure)
                .WithDetail("d", ETUnit.LENGTH_SMALL_UNIT, d)
                .MapIf(Fy.Item2, spec => spec.WithDetail("Fy", ETUnit.STRESS_UNIT, Fy.Item1));
        }

        /// <summary>
        /// fc is in ksi. The value is 0.85 up to 4, then falls by 0.05 per ksi, with a floor of
        /// 0.65; fc = 5 gives 0.80, and fc = 10 gives max(0.55, 0.65) = 0.65.
        /// </summary>
        private static double Beta1(double fc)
        {
            return fc <= 4.0 ? 0.85 : Math.Max(0.85 - 0.05*(fc - 4.0), 0.65);
        }

        /// <summary>
        /// Linear from 0.65 at a strain of 0.002 to 0.9 at 0.005; eps_t = 0.004 gives 0.65 +
        /// 0.002·(0.25/0.003) ≈ 0.817. PhiMn calls it only with strains of 0.004 or more, so from
        /// there it returns a value between about 0.817 and 0.9.
        /// </summary>
        private static double PhiFlexure(double eps_t)
        {
            if (eps_t <= 0.002)
                return 0.65;
            if (eps_t <= 0.005)
                return 0.65 + (eps_t - 0.002)*(0.25/(0.005 - 0.002));
            return 0.9;
        }

        /// <summary>
        /// Nullable result. ConcreteUtility searches for the area using AsMax as a bound and PhiMn
        /// as the capacity function, and it uses the raw fy for both, just as CheckFlexure does.
        /// </summary>
        public double? AsPerUnitLength_Required(double mu, double d, double fc, double fy)
        {
            var Fy = ACI2014Spec.DesignFy(fy, 80.0);
            return ConcreteUtility.AsPerUnitLengthRequired(mu, d, fc, Fy.Item1, AsMax(fy, fc, d), steel => PhiMn(steel, d, fc, fy).Capacity);
        }

        /// <summary>
        /// Closed-form steel area that puts the tension strain exactly at 0.004, then passed
        /// through TrimAsMax.
        /// </summary>
        public static double AsMax(double fy, double fc, double d)
        {
            return ACI2014Spec.DesignFy(fy, 80.0)
                              .Map(Fy =>
                              {
                                  // The factor (0.004/limit + 1) turns d into the neutral-axis
                                  // depth c = d·limit/(limit + 0.004) at which the steel strain is
                                  // 0.004. Multiplying by 0.85·fc·Beta1 and dividing by Fy gives
                                  // the steel that produces that c.
                                  var unreducedAsMax = d*0.85*fc*Beta1(fc)/((0.004/ACI2014Spec.Instance.ConcreteStrainLimit + 1.0)*Fy.Item1);
                                  return TrimAsMax(unreducedAsMax, d, fc, Fy.Item1);
                              });
        }

        /// <summary>
        /// Gives ConcreteUtility the closed-form maximum and a PhiMn capacity function; whatever it
        /// returns becomes AsMax.
        /// </summary>
        private static double TrimAsMax(double asMax, double d, double fc, double fy)
        {
            return ConcreteUtility.TrimAsMax(steel => PhiMn(steel, d, fc, fy).Capacity, asMax);
        }

        /// <summary>
        /// Dispatches on the minimum-steel option. Each branch builds its required area from a
        /// ratio and the thickness and compares it with the provided bar area through
        /// MinSteelUnity.
        /// </summary>
        public CheckUnity CheckMinimumSteel(bool isTop, bool xDirection, double thickness, ConcreteSlabParameters parameters)
        {
            IXRARIX.Core.Utility.Debugging.AssertCondition(thickness > 0.0, "Thickness sent to CheckMinimumSteel must be positive");
            IXRARIX.Core.Utility.Debugging.AssertObject(parameters, "parameters sent to CheckMinimumSteel cannot be null");
            // in the old Managed RCAD code they had 3 types of minimum steel for slabs:
            // a general one based on Table 7.12.2.1 (slab), a based on a ratio of 0.0012/2 (wall, 10.9.1),
            // and one where the user entered the ratio
            switch (parameters.MinimumSteelOption)
            {
                case MinimumSteelOption.SlabST:
                    return CheckMinimumSteelSlab(isTop, xDirection, thickness, parameters);

                case MinimumSteelOption.Wall:
                    return CheckMinimumSteelWall(isTop, xDirection, thickness, parameters);

                case MinimumSteelOption.UserSpecifiedRatio:
                    return CheckMinimumSteelUser(isTop, xDirection, thickness, parameters);

                case MinimumSteelOption.None:
                    // No minimum required: demand and ρ are both zero, but the bar details are
                    // still reported.
                    return MinSteelUnity(0.0, 0.0, isTop, xDirection, parameters.Reinforcement, "Minimum Steel (none)");

                default:
                    // An unrecognised enum value throws rather than passing silently, so any new
                    // option needs a case here.
                    throw new IXRARIXException("Unknown minimum steel option");
            }
        }

        /// <summary>
        /// The ratio from SlabRho is divided between faces by SplitMinSteel and multiplied by
        /// thickness, giving the required area per unit width for this face.
        /// </summary>
        private static CheckUnity CheckMinimumSteelSlab(bool isTop, bool xDirection, double thickness, ConcreteSlabParameters parameters)
        {
            return SlabRho(parameters.Reinforcement.Fy)
                        .Map(rho => MinSteelUnity(rho, ConcreteSlabUtility.SplitMinSteel(isTop, rho, parameters)*thickness, isTop, xDirection, parameters.Reinforcement, "24.4.3.2"));
        }

        private static CheckUnity CheckMinimumSteelWall(bool isTop, bool xDirection, double thickness, ConcreteSlabParameters parameters)
        {
            // +1 or −1 is passed where a moment is expected, so that GetBars picks the top or
            // bottom bar set.
            var dBars = parameters.Reinforcement.GetBars(isTop ? 1.0 : -1.0, xDirection).Diameter;
            var Fy = ACI2014Spec.DesignFy(parameters.Reinforcement.Fy, 80.0);
            // Consistent spec check between ACI code and checks given in MEP 4.1/4.5
            var minRho =parameters.IsXVerticalDirection == xDirection ?
                            (dBars <= Rebar.RebarDiameter(RebarSize.REBAR_5) && Fy.Item1 >= 60.0
                                    ? 0.0012 : 0.0015) : // vertical steel
                            (dBars <= Rebar.RebarDiameter(RebarSize.REBAR_5) && Fy.Item1 >= 60.0
                                    ? 0.0020 : 0.0025); // horizontal steel
            var c = minRho.Map(rho => MinSteelUnity(rho, ConcreteSlabUtility.SplitMinSteel(isTop, rho, parameters)*thickness, isTop, xDirection, parameters.Reinforcement, "11.6.1"));
            // Members thicker than 10 keep the same result but gain a warning that leaves a
            // further clause to the user.
            return thickness > 10.0 ? c.WithWarning("11.7.2.3 must be checked by user.") : c;
        }

        private static CheckUnity CheckMinimumSteelUser(bool isTop, bool xDirection, double thickness, ConcreteSlabParameters parameters)
        {
            // The ratio comes straight from the parameters for the requested direction and is
            // split between faces like the other options.
            var rho = xDirection ? parameters.XDirectionRhoMin : parameters.YDirectionRhoMin;
            var c = rho.Map(r => MinSteelUnity(r, ConcreteSlabUtility.SplitMinSteel(isTop, r, parameters)*thickness, isTop, xDirection, parameters.Reinforcement, "Custom Minimum Steel"));
            return c;
        }

        public String FlexuralAsMinSpecRef { get { return "ACI 8.6.1"; } }

        /// <summary>
        /// Unlike the slab option, the full rho·thickness is required here, without SplitMinSteel.
        /// </summary>
        public CheckUnity CheckFlexuralMinimumSteel(bool isTop, bool xDirection, double thickness, ConcreteSlabParameters parameters)
        {
            return SlabRho(parameters.Reinforcement.Fy)
                        .Map(rho => MinSteelUnity(rho, rho*thickness, isTop, xDirection, parameters.Reinforcement, FlexuralAsMinSpecRef));
        }

        /// <summary>
        /// Demand is the required area and capacity is the bars' area from RebarArea; the bar text
        /// and ρ are always attached, and Fy only when DesignFy flags it.
        /// </summary>
        private static CheckUnity MinSteelUnity(double rho, double asReqd, bool isTop, bool xDirection, ISlabReinforcement reinforcement, string reference)
        {
            var Fy = ACI2014Spec.DesignFy(reinforcement.Fy, 80.0);
            return new CheckUnity(asReqd, ConcreteSlabUtility.RebarArea(isTop, xDirection, reinforcement), ETUnit.LENGTH_SMALL_UNIT, reference).WithDetail(reinforcement.GetBars(isTop ? 1 : -1, xDirection).Text(true))
                                                                                                                                               .WithDetail("ρ", rho, ETUnit.UNITLESS_UNIT)
                                                                                                                                               .MapIf(Fy.Item2, cu => cu.WithDetail("Fy", Fy.Item1, ETUnit.STRESS_UNIT));
        }

        /// <summary>
        /// Fy below 60 gives 0.0020; otherwise max(0.108/Fy, 0.0014). Fy = 60 gives 0.0018, and Fy
        /// = 80 gives 0.00135, raised to 0.0014.
        /// </summary>
        private static double SlabRho(double fy)
        {
            // This is taken from Table 7-18B (24.4.3.2 for A706) of PCA's Notes on ACI2014
           return ACI2014Spec.DesignFy(fy, 80.0)
                             .Map(Fy => Fy.Item1 < 60.0 ? 0.0020 : DoubleUtility.Max(0.108/Fy.Item1, 0.0014));
        }

        /// <summary>
        /// Both limits use the same face's bar set; CheckUnityComparer.Worst returns the governing
        /// one.
        /// </summary>
        public CheckUnity CheckSpacingLimits(bool isTop, bool xDirection, double thickness, ConcreteSlabParameters parameters)
        {
            IXRARIX.Core.Utility.Debugging.AssertCondition(thickness > 0.0, "Thickness sent to CheckSpacingLimits must be positive");
            IXRARIX.Core.Utility.Debugging.AssertObject(parameters, "parameters sent to CheckSpacingLimits cannot be null");
            IXRARIX.Core.Utility.Debugging.AssertObject(parameters.Reinforcement, "ConcreteSlabParameters Reinforcement sent to CheckSpacingLimits cannot be null");

            var worst = CheckUnityComparer.Worst(MinSpacingLimit(parameters.Reinforcement.GetBars(isTop ? 1.0 : -1.0, xDirection)),
                                             MaxSpacingLimit(thickness, parameters.Reinforcement.GetBars(isTop ? 1.0 : -1.0, xDirection).Spacing, parameters.SpacingCheckOption));
            return worst;
        }

        private static CheckUnity MinSpacingLimit(SlabRebarSet barSet)
        {
            // Example: 5/8 bars give max(1.25, 1.625) = 1.625.
            var minSpacing = Math.Max(2.0*barSet.Diameter, barSet.Diameter + 1.0);
            // A passing set gives a zero-demand result; a failing one reports minSpacing over the
            // actual spacing, a ratio above 1.
            return barSet.Spacing >= minSpacing
                       ? new CheckUnity(0.0, "25.2.1")
                       : new CheckUnity(minSpacing, barSet.Spacing, ETUnit.UNITLESS_UNIT, "25.2.1").WithDetail("s", barSet.Spacing, ETUnit.LENGTH_SMALL_UNIT)
                                                                                                   .WithDetail("s,min", minSpacing, ETUnit.LENGTH_SMALL_UNIT);
        }

        /// <summary>
        /// Example, thickness 8: one-way and wall give min(24, 18) = 18, and two-way gives min(16,
        /// 18) = 16.
        /// </summary>
        private static CheckUnity MaxSpacingLimit(double thickness, double spacing, SpacingCheckOption spacingCheck)
        {
            double maxSpacing; string reference;
            switch (spacingCheck)
            {
                case SpacingCheckOption.ONEWAYSLAB:
                    maxSpacing = Math.Min(3.0*thickness, 18.0);
                    reference = "7.7.2.3";
                    break;
                case SpacingCheckOption.WALL:
                    maxSpacing = Math.Min(3.0*thickness, 18.0);
                    reference = "11.7.2.1/11.7.3.1";
                    break;
                case SpacingCheckOption.TWOWAYSLAB:
                    maxSpacing = Math.Min(2.0*thickness, 18.0);
                    reference = "8.7.2.2";
                    break;
                case SpacingCheckOption.NONE:
                    // No maximum-spacing check; null goes on to CheckUnityComparer.Worst.
                    return null;
                default:
                    throw new IXRARIXException("Unrecognized SpacingCheckOption in MaxSpacingLimit, did you add a new spacing option?");
            }

            // A failing case reports spacing over maxSpacing, a ratio above 1.
            return spacing <= maxSpacing
                       ? new CheckUnity(0.0, reference)
                       : new CheckUnity(spacing, maxSpacing, ETUnit.UNITLESS_UNIT, reference)
                           .WithDetail("s", spacing, ETUnit.LENGTH_SMALL_UNIT)
                           .WithDetail("s,max", maxSpacing, ETUnit.LENGTH_SMALL_UNIT);
        }

        /// <summary>
        /// Inputs to a PhiMn vs (A's) slab computation
        /// </summary>
        public class SlabSection
        {
            public double d { get { return _d; } }
            public double fc { get { return _fc; } }
            public double fy { get { return _fy; } }

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="d">Depth to reinforcement</param>
            /// <param name="fc">Concrete compressive stress</param>
            /// <param name="fy">Steel yield stress</param>
            public SlabSection(double d, double fc, double fy)
            {
                // d and fc are rejected here when not positive, before PhiMn's own assertions are
                // reached.
                if (d <= 0.0)
                    throw new ArgumentOutOfRangeException("d", d, "depth to reinforcement must be positive");
                if (fc <= 0.0)
                    throw new ArgumentOutOfRangeException("fc", fc, "f'c must be positive");
                if (fc <= 0.0)
                    throw new ArgumentOutOfRangeException("fy", fy, "fy must be positive");
                _d = d;
                _fc = fc;
                _fy = fy;
            }

            public override string ToString()
            {
                return String.Format("d={0}, fc={1}, fy={2}", d, fc, fy);
            }

            private readonly double _d;
            private readonly double _fc;
            private readonly double _fy;
        }

        /// <summary>
        /// Output of a PhiMn vs A's computation
        /// </summary>
        public class PhiMnPlot
        {
            public SlabSection Section { get { return input; } }
            public ImmutableList<ImmutablePoint3D> Plot { get { return plot; } }

            /// <summary>
            /// Built by PhiMnVsAs with a lazy point sequence.
            /// </summary>
            public PhiMnPlot(SlabSection input, double asMax, double phiMn_AsMax, IEnumerable<IPoint3D> plot)
            {
                if (input == null)
                    throw new ArgumentNullException("input");
                if (plot == null)
                    throw new ArgumentNullException("plot");
                this.input = input;
                _asMax = asMax;
                _phiMn_AsMax = phiMn_AsMax;
                // Converting to an immutable list enumerates the lazy sequence, so every PhiMn
                // evaluation for the plot happens during construction.
                this.plot = plot.Select(pt => pt.ToImmutable()).ToImmutableList();
                // The empty-plot check runs after the copy, so an empty input sequence still
                // throws here.
                if (Plot.Count == 0)
                    throw new ArgumentOutOfRangeException("plot", "plot cannot be empty");
                // A PhiMn at AsMax below tolerance means the plot has no usable maximum, so it is
                // rejected.
                if (PhiMn_AsMax < DoubleUtility.Tolerance)
                    throw new ArgumentException("the plot has PhiMn(Asmax) = 0.0");
            }

            public double AsMax
            {
                get { return _asMax; }
            }

            public double PhiMn_AsMax
            {
                get { return _phiMn_AsMax; }
            }

            /// <summary>
            /// Recomputed from the points on every read.
            /// </summary>
            public double PhiMnMax { get { return Plot.Max(pt => pt.Y); } }

            /// <summary>
            /// Writes only the points, as Point elements with Area and PhiMn children; Section,
            /// AsMax and PhiMn_AsMax are not written.
            /// </summary>
            public XElement Write()
            {
                var e = new XElement("Plot");
                foreach (var pt in Plot)
                {
                    var ePt = new XElement("Point");
                    ePt.Add(new XElement("Area", pt.X));
                    ePt.Add(new XElement("PhiMn", pt.Y));
                    e.Add(ePt);
                }
                return e;
            }

            private readonly SlabSection input;
            private readonly ImmutableList<ImmutablePoint3D> plot;
            private readonly double _asMax;
            private readonly double _phiMn_AsMax;
        }

        /// <summary>
        /// Plot the relationship of Phi*Mn vs As for a given slab section
        /// </summary>
        /// <param name="input">Section properties to plot relationship for</param>
        /// <param name="numberOfPoints">The number of points in the resulting plot</param>
        /// <param name="startAtFractionOfAsMax">The percentage of AsMax to start the plot at. A value of 0.2 starts the plot at 0.2*AsMax</param>
        /// <returns></returns>
        public static PhiMnPlot PhiMnVsAs(SlabSection input, int numberOfPoints = 300, double startAtFractionOfAsMax = 0.0)
        {
            // The plot runs from startAtFractionOfAsMax·AsMax up to AsMax. With the defaults, 300
            // points run from zero steel, whose PhiMn is zero, to AsMax.
            return CalcAsMax(input).Map(asMax => PhiMnVsAs(input, numberOfPoints, asMax, asMax*startAtFractionOfAsMax, asMax));
        }

        private static PhiMnPlot PhiMnVsAs(SlabSection input, int numberOfPoints, double asMax, double asStart, double asStop)
        {
            // Named arguments reorder the call; phiMn_AsMax is computed separately from the plot's
            // last point.
            return new PhiMnPlot(input, asMax, plot: Plot(input, numberOfPoints, asStart, asStop), phiMn_AsMax: CalcPhiMn(input, asMax));
        }

        private static IEnumerable<IPoint3D> Plot(SlabSection input, int numberOfPoints, double asStart, double asStop)
        {
            // Evenly spaced areas with both ends included; ClampAs keeps any floating overshoot at
            // asStop, so PhiMn is never asked for more than the maximum. The sequence stays lazy
            // until PhiMnPlot copies it.
            var plot = MoreLinq.InclusiveRange_Count(asStart, asStop, numberOfPoints)
                               .Select(areaOfSteel => ClampAs(areaOfSteel, asStop)
                                                          .Map(a => new ImmutablePoint3D(a, CalcPhiMn(input, a), 0.0)));
            return plot;
        }

        private static double ClampAs(double areaOfSteel, double asMax)
        {
            return areaOfSteel <= asMax ? areaOfSteel : asMax;
        }

        private static double CalcAsMax(SlabSection section)
        {
            return AsMax(section.fy, section.fc, section.d);
        }

        private static double CalcPhiMn(SlabSection section, double areaOfSteel)
        {
            return PhiMn(areaOfSteel, section.d, section.fc, section.fy).Capacity;
        }

        /// <summary>
        /// With no reinforcement, only the bare-concrete Vc is returned. Otherwise the detailing
        /// checks run first, then ϕVc (capped) plus ϕVs, and finally the controlling result between
        /// that sum and the upper bound.
        /// </summary>
        public SpecCapacity PhiVnPunchingInner(TwoWayShearInput input, TwoWayShearSlab slab, bool isHighSeismic, bool neglectSizeEffect, double Vu)
        {
            var phiPunch = ACI2014Spec.PhiShear(isHighSeismic);
            // Bare concrete: the details record bo and the nominal Vc, which is the phi-reduced
            // capacity divided back by phi.
            if (input.Reinforcement == null)
                // bare concrete, using Vc punching shear
                return PhiVcPunching(phiPunch, slab.Concrete, input.InnerClassification, slab.d, input.bo, input.beta)
                    .Map(vc => vc.WithDetail("bo", ETUnit.LENGTH_SMALL_UNIT, input.bo)
                                 .WithDetail("Vc (" + vc.Reference + ")", ETUnit.FORCE_UNIT, vc.Capacity/phiPunch));

            // Any detailing problem returns an error capacity before strength is computed; null
            // means detailing passed.
            var vsDetail = VsDetailing(input, slab, phiPunch, Vu);
            if (vsDetail != null)
                return vsDetail;

            // For reinforced sections, the concrete term is the controlling value between the
            // ordinary Vc and the PhiVcMax cap, which uses 3 for headed studs on this inner
            // perimeter and 2 for stirrups.
            var VcInner = SpecCapacityComparer.Controlling(PhiVcPunching(phiPunch, slab.Concrete, input.InnerClassification, slab.d, input.bo, input.beta),
                                                           PhiVcMax(slab, input.Reinforcement.AreHeadedStuds, phiPunch, input.bo, true))
                                              .WithDetail("boInner", ETUnit.LENGTH_SMALL_UNIT, input.bo);
            var VsInner = PhiVsPunching(phiPunch, slab.Concrete, input.Reinforcement, input.bo, slab.d);
            // An error in either term returns that term unchanged, so its message and details
            // reach the caller.
            if (VcInner.Error != null)
                return VcInner;
            if (VsInner.Error != null)
                return VsInner;
            // Both terms already include phi, so the sum is ϕVn; dividing by phiPunch in the
            // details shows nominal values.
            var PhiVn = new SpecCapacity(VcInner.Capacity + VsInner.Capacity, ETUnit.FORCE_UNIT, "22.6.1.3")
                                  .WithDetail("Vs (" + VsInner.Reference + ")", ETUnit.FORCE_UNIT, VsInner.Capacity/phiPunch).WithDetails(VsInner.Details)
                                  .WithDetail("VcInner (" + VcInner.Reference + ")", ETUnit.FORCE_UNIT, VcInner.Capacity/phiPunch).WithDetails(VcInner.Details);


            // Uses 8 for headed studs and 6 for stirrups times √f'c (psi)·bo·d, without λ or the
            // 100 psi cap; fc = 4, bo = 96, d = 6 with stirrups gives 6·63.25·96·6/1000 ≈ 218.6
            // before phi. It carries PhiVn's details, so whichever result controls shows the full
            // breakdown.
            var VcUpperBound = new SpecCapacity(phiPunch*(input.Reinforcement.AreHeadedStuds ? 8.0 : 6.0)*Math.Sqrt(slab.Concrete.Fc*1000.0)/1000.0*input.bo*slab.d, ETUnit.FORCE_UNIT, "22.6.6.2")
                .Map(sc => sc.WithDetails(PhiVn.Details)
                             .WithDetail("Vn Upper Bound (" + sc.Reference + ")", ETUnit.FORCE_UNIT, sc.Capacity/phiPunch));

            // when specifying a thickness, have to ensure still satisfies the Max Vc
            // Upper Bound, this is the formal way to specify it, ie code designated.
            // But AFTER we ensure the thickness is sufficient
            return SpecCapacityComparer.Controlling(PhiVn, VcUpperBound);
        }

        /// <summary>
        /// Outside the reinforced zone only the concrete cap applies. Passing inner = false forces
        /// the multiplier to 2 even for headed studs.
        /// </summary>
        public SpecCapacity PhiVnPunchingOuter(PunchingReinforcement reinf, TwoWayShearSlab slab, double b0, bool isHighSeismic, bool neglectSizeEffect, double Vu)
        {
            // when specifying a thickness, have to ensure still satisfies the Max Vc
            // Upper Bound, this is the formal way to specify it, ie code designated.
            // But AFTER we ensure the thickness is sufficient
            return PhiVcMax(slab, reinf.AreHeadedStuds, ACI2014Spec.PhiShear(isHighSeismic), b0, false)
                .Map(sc => sc.WithDetail("boOuter", ETUnit.LENGTH_SMALL_UNIT, b0)
                                    .WithDetail("VcOuter (" + sc.Reference + ")", ETUnit.FORCE_UNIT, sc.Capacity/ACI2014Spec.PhiShear(isHighSeismic)));
        }

        /// <summary>
        /// ϕVc for two-way shear from three candidate expressions, reduced to the controlling one
        /// by SpecCapacityComparer.
        /// </summary>
        private SpecCapacity PhiVcPunching(double phiPunch, IXRARIX.Data.Materials.Concrete concrete, PunchingLocation location, double d, double bo, double beta)
        {
            // √f'c in psi, converted back to ksi, so the cap of 0.1 below is 100 psi on the same
            // scale.
            var Sqrt = Math.Sqrt(concrete.Fc*1000.0)/1000.0;
            var lambdaSqrt = Math.Min(Sqrt, 0.1);
            var lam = ACI2014Spec.Lambda(concrete.Gamma);
            var vc_limitPerInch = lam*lambdaSqrt;
            // Despite the name, this is the total force term λ·√f'c·bo·d; each candidate
            // multiplies it by a coefficient and phi.
            var vcPerInch = vc_limitPerInch*bo*d;
            var a_s = AlphaS();
            // Coefficients are 4, 2 + 4/β and 2 + αs·d/bo. β = 2 also gives 4; an interior
            // location with d = 6 and bo = 96 gives 2 + 40·6/96 = 4.5.
            var vcList = new[] {
                // Eqn. 22-31, immediately preceding...
                new SpecCapacity(phiPunch*4*vcPerInch, ETUnit.FORCE_UNIT, "22.6.5.2a"),
                // Eqn. 22-29
                new SpecCapacity(phiPunch*(2.0 + 4.0/beta)*vcPerInch, ETUnit.FORCE_UNIT, "22.6.5.2b"),
                // Eqn. 22-30
                new SpecCapacity(phiPunch*(2.0 + a_s*d/bo)*vcPerInch, ETUnit.FORCE_UNIT, "22.6.5.2c")
            };
            // λ is shown only when it differs from 1, and a note is added when the square-root cap
            // was applied.
            return SpecCapacityComparer.Controlling(vcList)
                         .WithDetail("ϕ", ETUnit.UNITLESS_UNIT, phiPunch)
                         .WithDetail("d", ETUnit.LENGTH_SMALL_UNIT, d)
                         .WithDetail("β", ETUnit.UNITLESS_UNIT, beta)
                         .WithDetail("αs (" + location.GetNiceName() + ")", ETUnit.UNITLESS_UNIT, a_s)
                         .MapIf(!DoubleUtility.Equals(lam, 1.0), cap => cap.WithDetail("λ", ETUnit.UNITLESS_UNIT, lam))
                         .MapIf(Sqrt > 0.1, cap => cap.WithDetail(new TextDetail("Concrete compressive stress limited by section 22.6.3.1")));

            // Local function that reads the enclosing location; an unknown value throws, so a new
            // PunchingLocation must be added here.
            double AlphaS()
            {
                switch (location)
                {
                    case PunchingLocation.Interior:
                        return 40.0;
                    case PunchingLocation.Edge:
                        return 30.0;
                    case PunchingLocation.Corner:
                        return 20.0;
                    default:
                        throw new IXRARIXException("Added a new PunchingLocation in AlphaS?");
                }
            }
        }

        /// <summary>
        /// Concrete cap on a perimeter, using the uncapped √f'c, unlike PhiVcPunching.
        /// </summary>
        private SpecCapacity PhiVcMax(TwoWayShearSlab slab, bool headedStud, double phiPunch, double bo, bool inner)
        {
            var lam = ACI2014Spec.Lambda(slab.Concrete.Gamma);
            var alphaSMultiplier = (headedStud && inner) ? 3.0 : 2.0;

            var phiVcMax = phiPunch * alphaSMultiplier * lam * Math.Sqrt(slab.Concrete.Fc*1000.0)*bo*slab.d/1000.0;
            return new SpecCapacity(phiVcMax, ETUnit.FORCE_UNIT, "22.6.6.1")
                .WithDetail("ϕ", ETUnit.UNITLESS_UNIT, phiPunch)
                .WithDetail("d", ETUnit.LENGTH_SMALL_UNIT, slab.d)
                .MapIf(!DoubleUtility.Equals(lam, 1.0), cap => cap.WithDetail("λ", ETUnit.UNITLESS_UNIT, lam));
        }

        /// <summary>
        /// Use the PCA Design of Shear Reinforcement In Concrete Slabs Subject to Two-Way action 2007 paper
        /// </summary>
        private SpecCapacity PhiVsPunching(double phiPunch, IXRARIX.Data.Materials.Concrete conc, PunchingReinforcement reinf, double bo, double d)
        {
            // Shear reinforcement area per unit spacing along the perimeter.
            var avps = reinf.Av/reinf.Spacing;
            if (reinf.AreHeadedStuds)
            {
                // Headed studs need at least 2·√f'c·bo/fyt, with both stresses in psi; below that
                // an error capacity is returned with the actual and limit values.
                var avpsReqd = 2*Math.Sqrt(conc.Fc*1000.0)*bo/(reinf.Fyt*1000.0);
                if (avps < avpsReqd)
                    return new SpecCapacity("The ratio of shear reinforcement area to spacing exceeds code limits.", ETUnit.FORCE_UNIT, "22.6.8.3")
                        .WithDetail("Av/s (actual)", ETUnit.LENGTH_SMALL_UNIT, avps)
                        .WithDetail("Av/s (limit)", ETUnit.LENGTH_SMALL_UNIT, avpsReqd);
            }
            // ϕ·(Av/s)·fyt·d; the clause reference depends on the reinforcement type.
            return new SpecCapacity(phiPunch*avps*reinf.Fyt*d, ETUnit.FORCE_UNIT, reinf.AreHeadedStuds ? "22.6.8.2" : "22.6.7.2")
                .WithDetail("ϕ", ETUnit.UNITLESS_UNIT, phiPunch)
                .WithDetail("Av/s", ETUnit.LENGTH_SMALL_UNIT, avps)
                .WithDetail("d", ETUnit.LENGTH_SMALL_UNIT, d);
        }

        /// <summary>
        /// Returns an error capacity when the reinforcement yield stress fails the limit test;
        /// otherwise it runs the type-specific spacing check, which returns null when spacing is
        /// acceptable.
        /// </summary>
        private SpecCapacity VsDetailing(TwoWayShearInput input, TwoWayShearSlab slab, double phiPunch, double Vu)
        {
            return (input.Reinforcement.Fyt > 72.0 && input.Reinforcement.AreHeadedStuds) || input.Reinforcement.Fyt > 60.0
                ? new SpecCapacity("The specified yield stress of the shear reinforcement exceeds the allowable limit.", ETUnit.FORCE_UNIT, input.Reinforcement.AreHeadedStuds ? "ACI 421.1R-99 Section 5.5" : "22.6.3.2")
                : (input.Reinforcement.AreHeadedStuds
                    ? VsDetailingShearStuds(input, slab, phiPunch, Vu)
                    : VsDetailingStirrups(input, slab));
        }

        private static SpecCapacity VsDetailingStirrups(TwoWayShearInput input, TwoWayShearSlab slab)
        {
            // d below 6 rejects stirrups outright; otherwise spacing up to d/2 passes, so d = 8
            // allows 4.
            if (slab.d >= 6.0)
                return input.Reinforcement.Spacing <= 0.5*slab.d
                           ? null
                           : new SpecCapacity("The spacing between stirrups (" + input.Reinforcement.Spacing.ShowWithUnit(ETUnit.LENGTH_SMALL_UNIT) + ") exceeds the max allowed distance of d/2 = " + (0.5*slab.d).ShowWithUnit(ETUnit.LENGTH_SMALL_UNIT), ETUnit.FORCE_UNIT, "8.7.6.3");
            else
                return new SpecCapacity("Stirrup reinforcement is not permitted when d < " + Unit.show(ETUnit.LENGTH_SMALL_UNIT, 6.0) + ".", ETUnit.FORCE_UNIT, "22.6.7.1");
        }

        private SpecCapacity VsDetailingShearStuds(TwoWayShearInput input, TwoWayShearSlab slab, double phiPunch, double Vu)
        {
            // PCA Design of shear reinforcement in concrete slabs subject two way action 2.12.5
            var VuFinal = phiPunch*6.0*Math.Sqrt(slab.Concrete.Fc*1000.0)*input.bo*slab.d/1000.0;
            // Demand above the threshold limits spacing to d/2, otherwise 3d/4; d = 8 gives 4 or
            // 6. The label travels with the value for the message.
            var user = Vu > VuFinal ? (0.5*slab.d, "d/2") : (0.75*slab.d, "3d/4");
            // null when studs are close enough, which VsDetailing's caller treats as passing.
            return input.Reinforcement.Spacing <= user.Item1
                       ? null
                       : new SpecCapacity("The spacing between studs (" + input.Reinforcement.Spacing.ShowWithUnit(ETUnit.LENGTH_SMALL_UNIT) + ") exceeds the max allowed distance of " + user.Item2 + " = " + user.Item1.ShowWithUnit(ETUnit.LENGTH_SMALL_UNIT), ETUnit.FORCE_UNIT, "8.7.7.1.2");
        }
    }
}
