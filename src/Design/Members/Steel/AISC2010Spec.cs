/*
 * Computes AISC 2010 steel member checks: shear, flexure, combined axial and bending, composite
 * beams and seismic compactness, while tension, compression and torsion are passed to the matching
 * AISC2005Spec instance. The ASD and LRFD instances share all of this code. At each public entry
 * point the mASD flag chooses either 1/Ω or φ. The nested static equation classes only produce
 * nominal strengths and never read that flag. Each public check builds a SpecCapacity that carries
 * provision labels and details, then wraps it with the demand and the factor in a CheckUnity.
 * Flexure first dispatches on the section's interface (tee, double angle, angle) and then on
 * ShapeType, keeping the weakest of several limit-state moments.
 */
using System;
using System.Linq;
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Properties;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Materials;
using IXRARIX.Data.Shapes;
using IXRARIX.Design.Members.Model;
using IXRARIX.Design.Results;

namespace IXRARIX.Design.Members.Steel
{
    using Steel = IXRARIX.Data.Materials.Steel;
    /// <summary>
    /// One type serves both design methods. Instances differ only in mASD, and the constructor is
    /// private, so the two static fields below are the only instances that can exist.
    /// </summary>
    public class AISC2010Spec : ISteelSpec
    {
        /// <summary>
        /// Shared instances that callers pick by design method. The static constructor fills both,
        /// before any check can run.
        /// </summary>
        public static readonly AISC2010Spec ASD;
        public static readonly AISC2010Spec LRFD;

        /// <summary>
        /// True for allowable stress design. Public checks then pass 1/Ω (for example 1/1.67 ≈
        /// 0.599) as the factor on nominal strength. False passes LRFD φ values such as 0.9. The
        /// nested equation classes never read this flag.
        /// </summary>
        private readonly bool mASD;

        #region Constructors

        /// <summary>
        /// Runs once, on first use of the type, so both singletons exist before any static field is
        /// read.
        /// </summary>
        static AISC2010Spec()
        {
            ASD = new AISC2010Spec(true);
            LRFD = new AISC2010Spec(false);
        }

        private AISC2010Spec(bool bASD)
        {
            mASD = bASD;
        }

        #endregion Constructors

        #region Shear

        /// <summary>
        /// Resistance factor and nominal strength are computed separately, then combined with the
        /// demand in CheckUnity. bIsWeak selects the flange-shear (weak axis) or web-shear (strong
        /// axis) formulas for every shape that has both.
        /// </summary>
        public CheckUnity CheckShear(SteelShape shape, double shearForce, bool bIsWeak)
        {
            // For ASD the reciprocal of Ω is used, so CheckUnity always receives factor × nominal.
            // A qualified rolled I-shape in strong-axis shear gets 1/1.50 ≈ 0.667 (ASD) or 1.0
            // (LRFD). Every other case gets 1/1.67 ≈ 0.599 or 0.90.
            var phi = mASD
                ? 1 / ShearEqns.OmegaShear(shape, bIsWeak)
                : ShearEqns.PhiShear(shape, bIsWeak);
            var vn = ShearEqns.Vn(shape, bIsWeak);

            return new CheckUnity(shearForce, phi, vn);
        }

        /// <summary>
        /// Angles are kept out of the general Vn switch, which has no Angle case and would throw.
        /// They must come through this method with the direction given in geometric axes.
        /// </summary>
        public CheckUnity CheckShearAngle(SteelShape angle, double shearForce, bool isGeoYDirection)
        {
            Debugging.AssertCondition(angle.Type == SteelShape.ShapeType.Angle, "Non-Angle sent to CheckShearAngle");

            // Angle factors are fixed and do not depend on geometry, unlike CheckShear, where
            // qualified I-shapes receive a higher factor.
            var phi = mASD ? 1 / 1.67 : 0.9;
            var vn = ShearEqns.Vn_Angle(angle, isGeoYDirection);

            return new CheckUnity(shearForce, phi, vn);
        }

        /// <summary>
        /// Nominal shear strengths, each of the form 0.6·Fy × shear area × Cv, with Cv from the
        /// web-buckling ladder at the bottom of this class. Each result carries its shear area, Cv
        /// and provision label as details.
        /// </summary>
        private static class ShearEqns
        {
            #region OmegaShear

            /// <summary>
            /// Ω is 1.50 only for strong-axis shear on an I-shape that passes IsQualifiedIShape;
            /// any weak-axis case or other shape gets 1.67. PhiShear below mirrors the same
            /// condition with 1.0 and 0.90.
            /// </summary>
            public static double OmegaShear(SteelShape shape, bool isWeak)
            {
                if (isWeak || !IsQualifiedIShape(shape)) return 1.67;
                else return 1.50;
            }

            #endregion OmegaShear

            #region PhiShear

            public static double PhiShear(SteelShape shape, bool isWeak)
            {
                if (isWeak || !IsQualifiedIShape(shape)) return 0.90;
                else return 1.0;
            }

            #endregion PhiShear

            #region Shear

            // Reference: AISC 2010
            public static SpecCapacity Vn(SteelShape shape, bool isWeak)
            {
                // Dispatches by ShapeType. Angle has no case here and reaches the default
                // exception, so single angles must use Vn_Angle instead.
                switch (shape.Type)
                {
                    case SteelShape.ShapeType.Channel:
                        return Vn_Channel(shape, isWeak);
                    case SteelShape.ShapeType.IShape:
                        return Vn_IShape(shape, isWeak);
                    case SteelShape.ShapeType.DoubleAngle:
                        return Vn_DoubleAngle(shape, isWeak);
                    case SteelShape.ShapeType.Tee:
                        return Vn_Tee(shape, isWeak);
                    case SteelShape.ShapeType.Pipe:
                        return Vn_Pipe(shape);
                    case SteelShape.ShapeType.RectangularTube:
                        return Vn_Tube(shape, isWeak);
                    case SteelShape.ShapeType.Rectangle:
                        return Vn_Rectangle(shape);
                    case SteelShape.ShapeType.Circle:
                        return Vn_Circle(shape);
                    default:
                        throw new IXRARIXException("Bad shape type in Vn calculation");
                }
            }

            #endregion Shear

            #region Angle
            // Reference: AISC 2005
            // Cv: Equation G2-7
            public static SpecCapacity Vn_Angle(SteelShape angle, bool isGeoYDirection)
            {
                Debugging.AssertCondition(angle.Type == SteelShape.ShapeType.Angle, "Non-Angle shape sent to Vn_Angle");
                Debugging.AssertCondition(DoubleUtility.EqualsWithTolerance(angle.Tf, angle.Tw, 0.01), "angle with two thicknesses?");
                // The b/t used for the angle is the leg parallel to the shear: Depth/Tw in the
                // geometric y direction, Width/Tw otherwise, with kv fixed at 1.2. Tw serves as
                // the single leg thickness, which the assertion above expects to match Tf within
                // 0.01.
                var Cv = ShearEqns.Cv((isGeoYDirection ? angle.Depth : angle.Width) / angle.Tw, 1.2, angle.Material);
                // Labelled G4. Example: a 6×4×0.5 leg set sheared along y has an area of 6·0.5 =
                // 3.0, so the capacity is 0.6·Fy·3.0·Cv.
                return ForceCapacityWithCv(0.6 * angle.Material.Fy, AngleShearArea(angle.Depth, angle.Width, angle.Tw, isGeoYDirection), Cv, "G4");
            }

            /// <summary>
            /// Determines the appropriate shear area based on the cross-sectional properties of the angle.
            /// </summary>
            /// <param name="d">Depth of the angle</param>
            /// <param name="b">Width of the angle</param>
            /// <param name="t">Thickness of the angle</param>
            /// <param name="isYDirection">'True' if shear is in the direction along the depth (y-axis), 'false' if along the width (z-axis)</param>
            /// <returns>The shear area of the angle</returns>
            private static double AngleShearArea(double d, double b, double t, bool isYDirection)
            {
                // Example: d = 6, b = 4, t = 0.5 gives 3.0 for the y direction and 2.0 otherwise.
                // Only the leg parallel to the shear is counted.
                return isYDirection ? d * t : b * t;
            }

            #endregion Angle

            #region Channel

            // Reference: AISC 2005
            // Ag: gross area of the shape
            // Aw: area of the shear web
            // Cv: Equation G2-8
            private static SpecCapacity Vn_Channel(SteelShape channel, bool isWeak)
            {
                // Weak-axis shear is carried by the flanges, so the flange b/t is used with kv =
                // 1.2 and an area of both flanges, 2·Width·Tf. Strong-axis shear uses the web
                // h/tw, Depth·Tw, and kv = 5 while h/tw < 260, falling back to 1.2 beyond that.
                var h_t = isWeak ? channel.b_t : channel.h_tw;
                var kv = isWeak ? 1.2 : channel.h_tw < 260.0 ? 5.0 : 1.2;
                var Ag = isWeak ? 2d * channel.Width * channel.Tf : channel.Depth * channel.Tw;
                var Cv = ShearEqns.Cv(h_t, kv, channel.Material);
                // Channel capacity is never given the qualified-I treatment, so Cv always comes
                // from the ladder and the label is G2-1b.
                return ForceCapacityWithCv(0.6 * channel.Fy, Ag, Cv, "G2-1b");
            }

            #endregion Channel

            #region IShape

            // Reference: AISC 2005
            // Ag: gross area of the shape
            // Aw: area of the shear web
            // Cv: Equation G2-8
            private static SpecCapacity Vn_IShape(SteelShape iShape, bool isWeak)
            {
                // Slenderness and kv are chosen the same way as for channels. They matter only
                // when the shape is not qualified, because a qualified rolled I-shape skips the Cv
                // ladder with Cv = 1.
                var h_t = isWeak ? iShape.b_t : iShape.h_tw;
                var kv = isWeak ? 1.2 : iShape.h_tw < 260.0 ? 5.0 : 1.2;
                var Cv = IsQualifiedIShape(iShape) ? 1 :
                    ShearEqns.Cv(h_t, kv, iShape.Material);
                // Virtual joist girders take a quarter of the gross area as shear area before the
                // axis is considered. Otherwise weak-axis shear uses both flanges (2·Width·Tf) and
                // strong-axis shear uses the full-depth web (Depth·Tw).
                var Aw = iShape.IsVirtualJoistGirder ? 0.25 * iShape.Area : isWeak ? 2 * iShape.Width * iShape.Tf : iShape.Depth * iShape.Tw;
                // The label becomes G2-1a only for strong-axis shear on a qualified shape,
                // matching the Ω = 1.50 / φ = 1.0 case in OmegaShear and PhiShear.
                return ForceCapacityWithCv(0.6 * iShape.Fy, Aw, Cv, isWeak || !IsQualifiedIShape(iShape) ? "G2-1b" : "G2-1a");
            }

            private static bool IsQualifiedIShape(SteelShape iShape)
            {
                // A shape qualifies only if it is rolled and its web is stocky: h/tw <
                // 2.24·√(E/Fy). With E = 29000 and Fy = 50 that limit is 2.24·24.08 ≈ 53.9, so an
                // h/tw of 50 qualifies and 55 does not.
                return iShape.IsRolledIShape && iShape.h_tw < 2.24 * iShape.Sqrt_E_Fy;
            }
            #endregion IShape

            #region Tee
            // Reference: AISC 2005
            // Ag: gross area of the shape
            // Aw: area of the shear web
            // Cv: Equation G2-8
            static private SpecCapacity Vn_Tee(SteelShape tee, bool isWeak)
            {
                // Decides which element carries the shear. The flange is chosen when the
                // weak/strong flag agrees with IxGeo ≥ IyGeo, for example weak-axis shear on a tee
                // whose Ix ≥ Iy. Otherwise the stem (Depth·Tw with h/tw) is used. kv is fixed at
                // 1.2 for both.
                var tfIsHigherThanTw = isWeak == tee.IxGeo >= tee.IyGeo;
                var Ag = tfIsHigherThanTw ? tee.Width * tee.Tf : tee.Depth * tee.Tw;
                var h_t = tfIsHigherThanTw ? tee.b_t : tee.h_tw;

                var Cv = ShearEqns.Cv(h_t, 1.2, tee.Material);
                return ForceCapacityWithCv(0.6 * tee.Fy, Ag, Cv, "G2-1b");
            }
            #endregion Tee

            #region DoubleAngle
            // Reference: AISC 2005
            // Ag: gross area of the shape
            // Aw: area of the shear web
            // Cv: Equation G2-8
            static private SpecCapacity Vn_DoubleAngle(SteelShape doubleAngle, bool isWeak)
            {
                // The inverse of the tee test. When true, the vertical legs (Depth·t) take the
                // shear; otherwise the horizontal legs do. Each horizontal leg is (Width −
                // Spacing)/2 wide.
                var stemsAreTallerThanBase = !(isWeak == doubleAngle.IxGeo >= doubleAngle.IyGeo);
                // Spacing.Value requires a spacing to be set; a null spacing throws here. The leg
                // thickness is taken from Tf.
                var angleArea = AngleShearArea(doubleAngle.Depth, (doubleAngle.Width - doubleAngle.Spacing.Value) / 2d, doubleAngle.Tf, stemsAreTallerThanBase);

                // Twice the single-leg area, with Cv fixed at 1, so no web-buckling reduction is
                // applied to double angles.
                return ForceCapacityWithCv(0.6 * doubleAngle.Material.Fy, 2d * angleArea, 1d, "Twice G4");
            }
            #endregion DoubleAngle

            #region Pipe
            static private SpecCapacity Vn_Pipe(SteelShape pipe)
            {
                // The pipe stress is the smaller of elastic shear buckling 0.78E/(D/t)^1.5 and
                // yield 0.6·Fy, acting on half the gross area. Example: E = 29000, Fy = 50, D/t =
                // 40 gives 22620/253 ≈ 89.4, so 0.6·Fy = 30 governs.
                var Fcr = Math.Min(0.78 * pipe.E / Math.Pow(pipe.b_t, 1.5), 0.6 * pipe.Fy);
                return ForceCapacity(Fcr, pipe.Area / 2d, "G6-2b")
                    .WithDetail("Fcr", ETUnit.STRESS_UNIT, Fcr);
            }
            #endregion Pipe

            #region Tube
            // Reference: AISC 2005
            // Ag: gross area of the shape
            // Aw: area of the two web
            // Cv: Equation G2-8
            static private SpecCapacity Vn_Tube(SteelShape tube, bool isWeak)
            {
                // The flat wall height is the full dimension less 3·Tw. Example: Depth 8, Tw 0.25
                // gives h = 7.25 and h/t = 29. The area counts both walls, 2·7.25·0.25 = 3.625,
                // and kv is fixed at 5.
                var h = isWeak ? tube.Width - 3 * tube.Tw : tube.Depth - 3 * tube.Tw;
                var Cv = ShearEqns.Cv(h / tube.Tw, 5, tube.Material);
                return ForceCapacityWithCv(0.6 * tube.Fy, 2 * h * tube.Tw, Cv, "G5");
            }
            #endregion

            #region Rectangle
            // Reference: AISC 2005
            // Ag: gross area of the shape
            // Aw: n/a
            // Cv: Equation G2-8
            static private SpecCapacity Vn_Rectangle(SteelShape rectangle)
            {
                // The larger of the two ratios gives the lower Cv, so the same reduction applies
                // whatever the shear direction. The whole gross area is the shear area.
                var h_t = Math.Max(rectangle.b_t, rectangle.h_tw); // don't think AISC actually says this

                var Cv = ShearEqns.Cv(h_t, 1.2, rectangle.Material);
                return ForceCapacityWithCv(0.6 * rectangle.Fy, rectangle.Area, Cv, "G2-1b");
            }
            #endregion Rectangle

            #region Circle
            // Reference: AISC 2005
            static private SpecCapacity Vn_Circle(SteelShape circle)
            {
                // Solid circles get no Cv reduction: the whole area acts at 0.6·Fy.
                return ForceCapacity(0.6 * circle.Fy, circle.Area, "G2-1b");
            }
            #endregion Circle

            #region Cvs
            static private double Cv(double h_t, double kv, Steel material)
            {
                // Three regimes by web slenderness, capped at 1. Example with kv = 5, E = 29000,
                // Fy = 50: √(kv·E/Fy) = 53.85. The yield limit is 59.2 and the inelastic limit
                // 73.8. h/t = 65 gives 59.2/65 ≈ 0.911; h/t = 80 gives the elastic value 0.684.
                return Math.Min(1,
                    h_t <= YieldingLimit(kv, material) ? 1 :
                    h_t <= InelasticLimit(kv, material) ? InelasticCv(h_t, kv, material) :
                    ElasticCv(h_t, kv, material));
            }

            static private double InelasticCv(double h_t, double kv, Steel material)
            {
                // At h/t equal to the yield limit this gives exactly 1, so Cv meets the plateau
                // without a jump.
                return YieldingLimit(kv, material) / h_t;
            }

            static private double ElasticCv(double h_t, double kv, Steel material)
            {
                // Falls with the square of h/t. At the inelastic limit it equals 1.51/(1.37²) ≈
                // 0.804 of the plateau, close to the inelastic value 1.10/1.37 ≈ 0.803 at the same
                // point.
                return 1.51 * material.E * kv / (h_t * h_t * material.Fy);
            }

            /// <summary>
            /// Both limits scale with √(kv·E/Fy), so raising Fy or lowering kv moves the transition
            /// to stockier webs.
            /// </summary>
            static private double YieldingLimit(double kv, Steel material)
            {
                return 1.10 * Math.Sqrt(kv * material.E / material.Fy);
            }

            static private double InelasticLimit(double kv, Steel material)
            {
                return 1.37 * Math.Sqrt(kv * material.E / material.Fy);
            }
            #endregion Cvs

            /// <summary>
            /// The force is stress × area. The shear area is kept as a detail so that reports can
            /// show it.
            /// </summary>
            private static SpecCapacity ForceCapacity(double stress, double area, string reference)
            {
                return new SpecCapacity(stress * area, ETUnit.FORCE_UNIT, reference)
                    .WithDetail("Shear Area", ETUnit.AREA_SMALL_UNIT, area);
            }

            /// <summary>
            /// Same as ForceCapacity, with Cv folded into the product and also recorded as a
            /// unitless detail.
            /// </summary>
            private static SpecCapacity ForceCapacityWithCv(double stress, double area, double Cv, string reference)
            {
                return new SpecCapacity(stress * area * Cv, ETUnit.FORCE_UNIT, reference)
                    .WithDetail("Shear Area", ETUnit.AREA_SMALL_UNIT, area)
                    .WithDetail("Cv", ETUnit.UNITLESS_UNIT, Cv);
            }
        }

        #endregion Shear

        #region Tension

        /// <summary>
        /// Tension checks are unchanged from the 2005 implementation and are passed to the instance
        /// of the same design method.
        /// </summary>
        public CheckUnity CheckTension(SteelShape shape, double tensionForce)
        {
            return mASD
                ? AISC2005Spec.ASD.CheckTension(shape, tensionForce)
                : AISC2005Spec.LRFD.CheckTension(shape, tensionForce);
        }

        #endregion Tension

        #region Compression

        /// <summary>
        /// Compression, including the constrained flexural-torsional option, is likewise passed to
        /// the 2005 instance of the same design method.
        /// </summary>
        public CheckUnity CheckCompression(SteelShape shape, double compressionForce, double KLz, double KLy, double KLtor, bool checkContrainedFTB)
        {
            return mASD
                ? AISC2005Spec.ASD.CheckCompression(shape, compressionForce, KLz, KLy, KLtor, checkContrainedFTB)
                : AISC2005Spec.LRFD.CheckCompression(shape, compressionForce, KLz, KLy, KLtor, checkContrainedFTB);
        }

        #endregion Compression

        #region Flexure

        /// <summary>
        /// The sign of Mz sets isPositiveM, which picks the compression and tension section moduli
        /// inside Mn. The factor is 1/1.67 or 0.9 whatever the limit state that governs.
        /// </summary>
        public CheckUnity CheckStrongBending(SteelShape shape, double Mz, double Fx, double Lb, double Cb)
        {
            var Mn = FlexureEqns.Mn(shape, Lb, Cb, false, Mz > 0);
            // Mn always returns a SpecCapacity, sometimes one carrying an error message, such as a
            // non-compact channel, instead of a number.
            Debugging.AssertObject(Mn, "Mn cannot be null");

            return new CheckUnity(Mz, mASD ? 1 / 1.67 : 0.9, Mn);
        }

        public CheckUnity CheckWeakBending(SteelShape shape, double My, double Fx, double Lb)
        {
            // Weak-axis flexure always uses Cb = 1.0, and the sign of My picks the compression
            // side.
            var Mn = FlexureEqns.Mn(shape, Lb, 1.0, true, My > 0);
            Debugging.AssertObject(Mn, "Mn cannot be null");

            return new CheckUnity(My, mASD ? 1 / 1.67 : 0.9, Mn);
        }

        /// <summary>
        /// Returns the moment gradient factor from four absolute moments, floored at 1.0.
        /// </summary>
        public double CalculateCb(SteelShape shape, double Mmax, double MA, double MB, double MC, bool isReverseCurvature)
        {
            // Singly symmetric shapes in reverse curvature keep Cb = 1.0, so the gradient formula
            // is never applied to them.
            if (shape.IsOnlySinglySymmetric && isReverseCurvature) return 1.0;

            // When every moment is zero the ratio would be 0/0, so Cb = 1.0 is returned instead.
            if (!MoreLinq.Enumerate(Mmax, MA, MB, MC).Any(m => DoubleUtility.NotZero(m))) return 1.0;

            // Example: Mmax = 100, MA = 75, MB = 50, MC = 25 gives a denominator of 250 + 225 +
            // 200 + 75 = 750, so Cb = 1250/750 ≈ 1.667. A uniform moment of 100 at all four points
            // gives exactly 1.0.
            return (12.5 * Math.Abs(Mmax) / (2.5 * Math.Abs(Mmax) + 3 * Math.Abs(MA) + 4 * Math.Abs(MB) + 3 * Math.Abs(MC)))
                .Map(cb => Math.Max(cb, 1.0));
        }

        /// <summary>
        /// Nominal flexural strengths. Mn collects candidate moments from yield, local buckling,
        /// flange yield and lateral-torsional buckling helpers and returns the weakest, with its
        /// provision label and details.
        /// </summary>
        private static class FlexureEqns
        {
            #region Overall
            // Reference: AISC 2010
            public static IXRARIX.Design.Results.SpecCapacity Mn(SteelShape shape, double lb, double cb, bool isWeak, bool isPositiveM)
            {
                // Section interfaces are tested before ShapeType. Tees, double angles and angles
                // are handled entirely by their own routines and never reach the switch below,
                // whose helpers throw for those types.
                var tee = shape.Shape as ITee;
                if (tee != null)
                {
                    return isWeak
                        ? MnTeeWeak(tee, shape.Material, isPositiveM) 
                        : MnTeeStrong(tee, shape.Material, lb, isPositiveM);
                }

                var doubleAngle = shape.Shape as IDoubleAngle;
                if (doubleAngle != null)
                {
                    return isWeak
                        ? MnDoubleAngleWeak(doubleAngle, shape.Material, isPositiveM)
                        : MnDoubleAngleStrong(doubleAngle, shape.Material, lb, isPositiveM);
                }

                var angle = shape.Shape as IAngle;
                if (angle != null)
                {
                    return isWeak
                        ? MnAngleWeak(angle, shape.Material, isPositiveM)
                        : MnAngleStrong(angle, shape.Material, lb, cb, isPositiveM);
                }

                // Stays null unless a lateral-torsional buckling capacity is computed for this
                // case. It is compared separately from the numeric limit states because it is
                // already a SpecCapacity with Lp/Lr details.
                SpecCapacity F2_LTB = null;

                SteelShape.ShapeType type = shape.Type;

                double mnYield;
                double mnFLB;
                double mnTFY;
                double mnCFY;
                double mnWLB;
                double mnLB;

                string description_YieldF1 = "";
                string description_FLBF2F3F4F5F7 = "";
                string description_FLBF8 = "";
                string description_LTB = "";
                string description_TFY = "";
                string description_CFY = "";
                string description_MnWLB = "";
                string description_MnLB = "";
                string failureMode = null;

                // 1e30 marks "limit state not applicable". Any limit state the switch leaves at
                // this value can never be the minimum against a real capacity.
                const double BIG_M_UNITS = 1e30;
                mnYield = mnFLB = mnTFY = mnCFY = mnWLB = mnLB = BIG_M_UNITS;

                switch (type)
                {
                    // I-shapes gather yield, flange local buckling and, for strong-axis bending
                    // only, LTB, tension flange yield and compression flange yield. Weak-axis
                    // bending leaves those three at the sentinel.
                    case SteelShape.ShapeType.IShape:

                        //F2; flexural yield
                        mnYield = MnYield(shape, lb, isWeak, isPositiveM, out description_YieldF1);

                        //F2; lateral-torsional buckling 
                        if (!isWeak) F2_LTB = IShapeLTB(shape, lb, cb, isPositiveM);

                        //F4&F5; local buckling of flanges
                        mnFLB = MnFLB(shape, isWeak, isPositiveM, out description_FLBF2F3F4F5F7);

                        //F4; tensile flange yield
                        if (!isWeak) mnTFY = MnTFY(shape, isPositiveM, out description_TFY);

                        //F4; local buckling of web
                        if (!isWeak) mnCFY = MnCFY(shape, isPositiveM, out description_CFY);

                        break;

                    case SteelShape.ShapeType.Channel:

                        if (!isWeak)
                        {
                            // Strong-axis channels must be compact in both web and flange.
                            // Otherwise a message-only capacity is returned at once and no numeric
                            // strength is computed.
                            if (shape.h_tw > B4LambdaP(shape, Location.Web) || shape.b_t > (B4LambdaP(shape, Location.Flange)))
                                return new SpecCapacity("Channel is not compact", ETUnit.MOMENT_UNIT, "Table F1.1");

                            mnYield = MnYield(shape, lb, isWeak, isPositiveM, out description_YieldF1);

                            F2_LTB = ChannelLTB(shape, lb, cb);
                        }
                        else
                        {
                            mnYield = MnYield(shape, lb, isWeak, isPositiveM, out description_YieldF1);

                            mnFLB = MnFLB(shape, isWeak, isPositiveM, out description_FLBF2F3F4F5F7);
                        }

                        break;

                    case SteelShape.ShapeType.RectangularTube:

                        mnYield = MnYield(shape, lb, isWeak, isPositiveM, out description_YieldF1);

                        mnFLB = MnFLB(shape, isWeak, isPositiveM, out description_FLBF2F3F4F5F7);

                        // The helper returns exactly zero when the web is slender. That zero is
                        // turned into a named failure below instead of being reported as a
                        // capacity of zero.
                        mnWLB = MnWLB(shape, isWeak, out description_MnWLB);
                        if (DoubleUtility.IsZeroWithTolerance(mnWLB, 0.00001)) failureMode = "HSS slender web error";
                        break;

                    case SteelShape.ShapeType.Pipe:

                        mnYield = MnYield(shape, lb, isWeak, isPositiveM, out description_YieldF1);

                        mnLB = MnLB(shape, out description_MnLB);
                        // A zero here means D/t reached the upper limit in MnLB, which is reported
                        // as a failure message, not as a capacity.
                        if (DoubleUtility.IsZeroWithTolerance(mnLB, 0.00001)) failureMode = "HSS D/t error";
                        break;

                    case SteelShape.ShapeType.Rectangle:

                        mnYield = MnYield(shape, lb, isWeak, isPositiveM, out description_YieldF1);

                        // Solid rectangles get LTB only about the strong axis; circles have none.
                        if (!isWeak) F2_LTB = RectangleLTB(shape, lb, cb);
                        break;

                    case SteelShape.ShapeType.Circle:

                        mnYield = MnYield(shape, lb, isWeak, isPositiveM, out description_YieldF1);
                        break;

                    default:
                        throw new IXRARIXException("Bad shape type sent to Mn");
                }

                // The minimum is taken in a fixed order: yield, flange buckling, compression
                // flange, tension flange, web buckling, local buckling. Strict < keeps the earlier
                // provision label when two values tie.
                var controllingCapacity = mnYield;
                var controllingDesc = description_YieldF1;

                if (mnFLB < controllingCapacity)
                {
                    controllingCapacity = mnFLB;
                    controllingDesc = description_FLBF2F3F4F5F7;
                }
                if (mnCFY < controllingCapacity)
                {
                    controllingCapacity = mnCFY;
                    controllingDesc = description_CFY;
                }
                if (mnTFY < controllingCapacity)
                {
                    controllingCapacity = mnTFY;
                    controllingDesc = description_TFY;
                }
                if (mnWLB < controllingCapacity)
                {
                    controllingCapacity = mnWLB;
                    controllingDesc = description_MnWLB;
                }
                if (mnLB < controllingCapacity)
                {
                    controllingCapacity = mnLB;
                    controllingDesc = description_MnLB;
                }

                // Once set, a failure mode replaces the numeric minimum with a message capacity,
                // which is still compared against the LTB result when that exists.
                var spec = SpecCapacityComparer.Controlling(failureMode != null
                    ? new SpecCapacity(failureMode, ETUnit.MOMENT_UNIT, controllingDesc)
                    : new SpecCapacity(controllingCapacity, ETUnit.MOMENT_UNIT, controllingDesc),
                    F2_LTB);

                // If LTB did not govern, its Lp and Lr details are copied onto the governing
                // capacity, so the unbraced-length limits are still reported.
                return ReferenceEquals(F2_LTB, null) || ReferenceEquals(F2_LTB, spec) ? spec : spec.WithDetails(F2_LTB.Details);
            }
            #endregion Overall

            #region F4
            // Reference: AISC 2010
            // Mn = SX*Rpc*Myc
            private static double MnCFY(SteelShape shape, bool isPositiveM, out string provision)
            {
                // Compression flange yield for I-shapes. The result stays at the sentinel when the
                // shape is doubly symmetric with a compact web, because F2 yielding covers that
                // case.
                var mnCFY = 1E+30;

                provision = "";
                if (shape.Type == SteelShape.ShapeType.IShape)
                {
                    var LamdaP = B4LambdaP(shape, Location.Web);
                    var LambdaR = B4LambdaR(shape, Location.Web);
                    // This test uses the tabulated h_tw, while MnTFY and GetRpc recompute h/tw
                    // from hc = Depth − 2k, so the same shape can fall into different branches
                    // here and there.
                    if (shape.IsDoublySymmetric && shape.h_tw <= LamdaP)
                    {
                        //in F2: MnCFY controlled by F2
                    }
                    else if (shape.h_tw <= LambdaR)
                    {
                        double MyC;

                        double SzComp = shape.SzCompression(isPositiveM);
                        double mp = Mp(shape, false);

                        // Myc is the yield moment of the compression side, found from the section
                        // modulus chosen by the moment sign.
                        MyC = shape.Fy * SzComp;

                        var Rpc = GetRpc(shape, mp, MyC);
                        // Rpc lies between 1 and Mp/Myc, so this result lies between Myc and Mp.
                        mnCFY = Rpc * MyC;
                        provision = "F4-1";
                    }
                    else
                    {
                        // The slender-web branch: the bending strength reduction factor Rpg scales
                        // the compression-side yield moment.
                        mnCFY = GetRpg(shape) * shape.Fy * shape.SzCompression(isPositiveM);
                        provision = "F5-1";
                    }
                }
                else
                    throw new IXRARIXException("Bad shape in MnCFY");

                return mnCFY;
            }
            #endregion F4

            #region F4
            // Reference: AISC 2010
            private static double MnTFY(SteelShape shape, bool isPositiveM, out string provision)
            {
                var mnTFY = 1E+30;
                provision = "";

                if (shape.Type == SteelShape.ShapeType.IShape)
                {

                    // hc is the depth less twice k. When k is zero, twice the flange thickness is
                    // subtracted instead, and h/tw is recomputed from that hc.
                    var hc = shape.Depth - 2 * shape.k;
                    if (DoubleUtility.IsZero(shape.k)) hc = shape.Depth - 2d * shape.Tf;
                    var h_tw = 0d;
                    Debugging.AssertCondition(!DoubleUtility.IsZero(shape.Tw), "zero Tw in MnTFY");
                    if (!DoubleUtility.IsZero(shape.Tw)) h_tw = hc / shape.Tw;

                    var lamdaP = B4LambdaP(shape, Location.Web);
                    var lambdaR = B4LambdaR(shape, Location.Web);
                    if (shape.IsDoublySymmetric && h_tw <= lamdaP)
                    {
                        //in F2: MnTFY controlled by F2
                    }
                    else
                    {
                        if (h_tw < lambdaR)
                        {
                            var Sxc = shape.SzCompression(isPositiveM);
                            var Sxt = shape.SzTension(isPositiveM);

                            // Tension flange yield can only control when the tension side has the
                            // smaller section modulus. Otherwise the result stays at the sentinel.
                            if (Sxt < Sxc)
                            {
                                var mp = Mp(shape, false);
                                var MyT = shape.Fy * Sxt;

                                var Rpt = GetRpt(shape, mp, MyT);
                                // Uses the same Mp/My interpolation as Rpc, with the tension-side
                                // yield moment.
                                mnTFY = Rpt * MyT;

                                provision = "F4-15";
                            }
                            else
                            {
                                // N.A.... TFY not reached
                            }
                        }
                        else
                        {
                            var Sxc = shape.SzCompression(isPositiveM);
                            var Sxt = shape.SzTension(isPositiveM);
                            if (Sxt < Sxc)
                            {
                                // For slender webs there is no plastification factor, so the
                                // tension flange is limited to first yield, Fy·Sxt.
                                mnTFY = shape.Fy * Sxt;
                                provision = "F5-10";
                            }
                            else
                            {
                                // N.A.... TFY not reached
                            }
                        }
                    }
                }

                return mnTFY;
            }
            #endregion F4

            #region F8
            // Reference: AISC 2010
            // F8
            private static double MnLB(SteelShape shape, out string provision)
            {
                Debugging.AssertCondition(shape.Type == SteelShape.ShapeType.Pipe, "Non pipe sent to MnLB");
                Debugging.AssertCondition(!DoubleUtility.IsZero(shape.Fy), "Zero Fy in MnLB");
                Debugging.AssertCondition(!DoubleUtility.IsZero(shape.E), "Zero E in MnLB");
                Debugging.AssertCondition(!DoubleUtility.IsZero(shape.h_tw), "Zero h/t in MnLB");
                // For pipes h_tw holds D/t. Example with E = 29000, Fy = 42 (E/Fy ≈ 690): λp =
                // 0.07·690 ≈ 48.3, λr = 0.31·690 ≈ 214, and the upper limit 0.45·690 ≈ 311.
                var D_t = shape.h_tw;

                //F8
                if (D_t >= 0.45 * shape.E / shape.Fy)
                {
                    //error "D/t err"
                    provision = "F8";
                    // Zero is the signal that Mn turns into the "HSS D/t error" failure. It is not
                    // a real capacity.
                    return 0.0;
                }

                var lamdaP = B4LambdaP(shape, Location.Web);
                //F8-1
                if (D_t <= lamdaP)
                {
                    provision = "F8";
                    // Compact pipes return the sentinel, so yield in MnYield governs.
                    return BIG_MOMENT;
                }

                var lamdaR = B4LambdaR(shape, Location.Web);
                if (D_t <= lamdaR)
                {
                    provision = "F8-2";
                    // Example: D/t = 60 with the values above gives (0.021·29000/60 + 42)·S =
                    // (10.15 + 42)·S ≈ 52.2·S.
                    return (0.021 * shape.E / D_t + shape.Fy) * shape.SzMinimum;
                }
                provision = "F8-3";
                // Beyond λr the elastic formula depends on E only; Fy drops out apart from the
                // limits.
                return 0.33 * shape.E / D_t * shape.SzMinimum;
            }

            #endregion F8

            #region F3,F4 and F5
            // Reference: AISC 2010
            // F3
            // F4
            // F5
            private const double BIG_MOMENT = 1E+30;

            /// <summary>
            /// Flange local buckling by axis and shape. The result is the sentinel where compact or
            /// not applicable, −1 where the limits are degenerate, and otherwise a moment with its
            /// provision label. All slenderness limits are computed once at the top for use by
            /// every branch.
            /// </summary>
            private static double MnFLB(SteelShape shape, bool isWeak, bool isPositiveM, out string provision)
            {
                var ret = BIG_MOMENT;
                provision = "";

                var h_tw = shape.h_tw;
                var lamdaPWeb = B4LambdaP(shape, Location.Web);
                var lamdaRWeb = B4LambdaR(shape, Location.Web);

                var b_t = shape.b_t;
                var lamdaPFlange = B4LambdaP(shape, Location.Flange);
                var lamdaRFlange = B4LambdaR(shape, Location.Flange);

                if (!isWeak)
                {
                    switch (shape.Type)
                    {
                        case SteelShape.ShapeType.IShape:
                            {
                                //F3
                                if (shape.IsDoublySymmetric && h_tw <= lamdaPWeb && b_t <= lamdaPFlange)
                                {
                                    // Compact doubly symmetric sections have no FLB limit; F2
                                    // yielding governs.
                                    provision = "";
                                    break;
                                }

                                //F3-1
                                if (shape.IsDoublySymmetric && h_tw <= lamdaPWeb && b_t <= lamdaRFlange)
                                {
                                    if ((lamdaRFlange - lamdaPFlange) <= 0)
                                    {
                                        provision = "error";
                                        Debugging.CheckCondition(false);
                                        ret = -1.0;
                                    }
                                    else
                                    {
                                        var mp = Mp(shape, isWeak);
                                        // Linear interpolation from Mp at λpf down to 0.7·Fy·S at
                                        // λrf. Example: b/t halfway between the limits gives Mp −
                                        // 0.5·(Mp − 0.7·Fy·S) = 0.5·Mp + 0.35·Fy·S.
                                        ret = mp - (mp - 0.7 * shape.Fy * shape.SzMinimum) *
                                              (b_t - lamdaPFlange) / (lamdaRFlange - lamdaPFlange);
                                        provision = "F3-1";
                                    }
                                    break;
                                }

                                //F3-2
                                if (shape.IsDoublySymmetric && h_tw <= lamdaPWeb)
                                {
                                    double kc;
                                    Debugging.AssertCondition(!DoubleUtility.IsZero(h_tw), "Zero h/t in MnFLB");
                                    // kc = 4/√(h/tw) is clamped to the range 0.35–0.76. h/tw = 50
                                    // gives 0.566, h/tw = 100 gives 0.40, and h/tw = 25 would give
                                    // 0.80, so it is clamped to 0.76.
                                    kc = 4.0 / Math.Sqrt(h_tw);
                                    if (0.35 >= kc) kc = 0.35;
                                    else if (0.76 <= kc) kc = 0.76;

                                    Debugging.AssertCondition(!DoubleUtility.IsZero(b_t), "Zero b/t in MnFLB");
                                    // Elastic flange buckling: the moment falls with (b/t)², using
                                    // the minimum strong-axis section modulus.
                                    ret = 0.9 * shape.E * kc * shape.SzMinimum / (b_t * b_t);
                                    provision = "F3-2";
                                    break;
                                }

                                //F4-12
                                if (h_tw <= lamdaRWeb)
                                {
                                    // Not doubly symmetric, or a non-compact web: the F4 rules
                                    // apply while the web is not slender.
                                    if (b_t <= lamdaPFlange)
                                    {
                                        provision = "";
                                        break;
                                    }
                                    if (b_t <= lamdaRFlange)
                                    {
                                        if (lamdaRFlange - lamdaPFlange <= 0)
                                        {
                                            provision = "error";
                                            Debugging.CheckCondition(false);
                                            break;
                                        }
                                        double SX1 = shape.SzCompression(isPositiveM), FL;
                                        FL = GetFL(shape, isWeak, isPositiveM, true);
                                        var My2 = shape.Fy * SX1;

                                        var mp = Mp(shape, isWeak);
                                        var rpc = GetRpc(shape, mp, My2);
                                        // Interpolates from Rpc·Myc at λpf down to FL·Sxc at λrf.
                                        // FL comes from the F4 form of GetFL, so it lies between
                                        // 0.5·Fy and 0.7·Fy.
                                        ret = rpc * My2 - (rpc * My2 - FL * SX1) * (b_t - lamdaPFlange) / (lamdaRFlange - lamdaPFlange);
                                        provision = "F4-12";
                                        break;
                                    }
                                    double kc;
                                    kc = 0.35;

                                    Debugging.AssertCondition(!DoubleUtility.IsZero(h_tw), "Zero h/t in MnFLB");

                                    kc = 4.0 / Math.Sqrt(h_tw);
                                    if (0.35 >= kc) kc = 0.35;
                                    else if (0.76 <= kc) kc = 0.76;

                                    Debugging.AssertCondition(!DoubleUtility.IsZero(b_t), "Zero b/t in MnFLB");

                                    // Same elastic form as F3-2, but with the compression-side
                                    // section modulus, because the section may not be symmetric.
                                    ret = 0.9 * shape.E * kc * shape.SzCompression(isPositiveM) / (b_t * b_t);
                                    provision = "F4-13";
                                    break;
                                }

                                //F5
                                double FCR = 0;

                                // Slender web: an F5 critical stress is multiplied by Rpg and Sxc
                                // below. A compact flange leaves the result at the sentinel.
                                if (b_t <= lamdaPFlange)
                                {
                                    provision = "";
                                    break;
                                }
                                if (b_t <= lamdaRFlange)
                                {
                                    if (lamdaRFlange - lamdaPFlange <= 0)
                                    {
                                        provision = "error";
                                        // With degenerate limits FCR stays 0, so the product below
                                        // is 0 while the provision reads "error".
                                        Debugging.CheckCondition(false);
                                    }
                                    else
                                    {
                                        // The critical stress drops linearly from Fy at λpf to
                                        // 0.7·Fy at λrf. Halfway it is 0.85·Fy.
                                        FCR = shape.Fy - 0.3 * shape.Fy * (b_t - lamdaPFlange) / (lamdaRFlange - lamdaPFlange);
                                        provision = "F5-8";
                                    }
                                }
                                else
                                {
                                    double kc1;
                                    kc1 = 0.35;
                                    Debugging.AssertCondition(!DoubleUtility.IsZero(h_tw), "zero h/t in MnFLB");

                                    kc1 = 4.0 / Math.Sqrt(h_tw);
                                    if (0.35 >= kc1) kc1 = 0.35;
                                    else if (0.76 <= kc1) kc1 = 0.76;

                                    Debugging.AssertCondition(!DoubleUtility.IsZero(b_t), "zero b/t in MnFLB");

                                    // Elastic flange buckling stress; it becomes a moment only
                                    // after the Rpg·Sxc multiplication below.
                                    FCR = 0.9 * shape.E * kc1 / (b_t * b_t);
                                    provision = "F5-9";
                                }

                                var RPG = GetRpg(shape);
                                ret = RPG * FCR * shape.SzCompression(isPositiveM);
                            }
                            break;
                        case SteelShape.ShapeType.RectangularTube:

                            //F7-1
                            if (b_t <= lamdaPFlange)
                            {
                                provision = "";
                                break;
                            }

                            //F7-2
                            if (b_t <= lamdaRFlange)
                            {
                                // Factor = 3.57·(b/t)·√(Fy/E) − 4. At b/t = λp = 1.12·√(E/Fy) it
                                // is about 0, giving Mp; at λr = 1.40·√(E/Fy) it is about 1,
                                // giving Fy·S.
                                var mp = Mp(shape, isWeak);
                                ret = mp - (mp - shape.Fy * shape.SzMinimum) *
                                      (3.57 * b_t * Math.Sqrt(shape.Fy / shape.E) - 4.0);
                                provision = "F7-2";
                                break;
                            }

                            //F7-3
                            ret = shape.Fy * TubeSeff(shape, isWeak);
                            // Slender tube flanges use the effective section modulus from TubeSeff
                            // at full yield stress.
                            provision = "F7-3";

                            break;
                        case SteelShape.ShapeType.DoubleAngle:
                        case SteelShape.ShapeType.Tee:

                            throw new IXRARIXException("Use specific tee and double angle function");
                        default:
                            break;
                    }
                }
                else
                {
                    switch (shape.Type)
                    {
                        case SteelShape.ShapeType.Channel:
                        case SteelShape.ShapeType.IShape:

                            // Weak-axis bending of I-shapes and channels uses the minimum
                            // weak-axis section modulus for every branch.
                            var SxMin = shape.SyMinimum;

                            if (b_t <= lamdaPFlange)
                            {
                                //F6-1
                                provision = "";
                            }
                            else if (b_t <= lamdaRFlange)
                            {
                                if ((lamdaRFlange - lamdaPFlange) <= 0)
                                {
                                    provision = "error";
                                    Debugging.CheckCondition(false);
                                    ret = -1.0;
                                }
                                else
                                {
                                    var mp = Mp(shape, isWeak);
                                    // Same linear interpolation as F3-1, running between Mp and
                                    // 0.7·Fy·Sy.
                                    ret = mp - (mp - 0.7 * shape.Fy * SxMin) *
                                          (b_t - lamdaPFlange) / (lamdaRFlange - lamdaPFlange);
                                    provision = "F6-2";
                                }
                            }
                            else
                            {
                                Debugging.AssertCondition(!DoubleUtility.IsZero(b_t), "Zero b/t in MnFLB");

                                // Elastic buckling: 0.69·E/(b/t)² × Sy.
                                ret = 0.69 * shape.E / (b_t * b_t) * SxMin;
                                provision = "F6-3";
                            }
                            break;
                        case SteelShape.ShapeType.DoubleAngle:
                        case SteelShape.ShapeType.Tee:

                            throw new IXRARIXException("Use specific tee and double angle function");

                        case SteelShape.ShapeType.RectangularTube:
                            // In weak-axis bending the h/t walls become the compression flange, so
                            // h_tw is compared with the flange limits and used in the F7-2 factor.
                            if (h_tw <= lamdaPFlange)
                            {
                                //F7-1
                                provision = "";
                                break;
                            }
                            if (h_tw <= lamdaRFlange)
                            {
                                //F7-2
                                var mp = Mp(shape, isWeak);
                                ret = mp - (mp - shape.Fy * shape.SyMinimum) *
                                      (3.57 * h_tw * Math.Sqrt(shape.Fy / shape.E) - 4.0);
                                provision = "F7-2";
                                break;
                            }
                            //F7-3
                            ret = shape.Fy * TubeSeff(shape, isWeak);
                            provision = "F7-3";
                            break;
                    }
                }

                // Only the degenerate-limit branches give −1, which this assertion reports.
                Debugging.AssertCondition(ret >= 0, "0 Mn in MnFLB");
                return ret;
            }
            #endregion F3,F4 and F5

            #region F7
            // Reference: AISC 2010
            // F7-5
            // return MAX_MOMENT indicating the limiting state
            private static double MnWLB(SteelShape shape, bool isWeak, out string provision)
            {
                // Web local buckling of rectangular tubes. The wall checked is h/t for strong-axis
                // and b/t for weak-axis bending, against the web limits 2.42 and 5.7 × √(E/Fy).
                Debugging.AssertCondition(shape.Type == SteelShape.ShapeType.RectangularTube, "Non tube sent to MnWLB");

                var ret = BIG_MOMENT;

                double b_t;

                b_t = shape.h_tw;
                if (isWeak)
                    b_t = shape.b_t;

                var lamdaP = B4LambdaP(shape, Location.Web);
                var lambdaR = B4LambdaR(shape, Location.Web);

                //F7-5
                if (b_t <= lamdaP)
                {
                    provision = "";
                }
                else
                {
                    if (b_t <= lambdaR)
                    {
                        var Sx = 0.0;

                        var mp = Mp(shape, isWeak);
                        Sx = isWeak ? shape.SyMinimum : shape.SzMinimum;

                        // Factor = 0.305·(b/t)·√(Fy/E) − 0.738. It is 0 at 2.42·√(E/Fy), giving
                        // Mp, and about 1 at 5.7·√(E/Fy), giving Fy·S. The capacity is capped at
                        // Mp just below.
                        ret = mp - (mp - shape.Fy * Sx) * (0.305 * b_t * Math.Sqrt(shape.Fy / shape.E) - 0.738);
                        if (ret > mp) ret = mp;
                        provision = "F7-5";
                    }
                    else
                    {
                        // A slender web returns zero, which Mn reports as "HSS slender web error".
                        ret = 0;
                        provision = "";
                    }
                }

                return ret;
            }
            #endregion F7

            #region F1
            // Reference: AISC 2010
            // Clause F1
            private static double MnYield(SteelShape shape, double lb, bool isWeak, bool isPositiveM, out string provision)
            {
                // Starts from the plastic moment and then, by shape and axis, either keeps it,
                // caps it at 1.6·Fy·S, or replaces it with the sentinel. The provision defaults to
                // "Chapter F" until a case sets a label.
                provision = "Chapter F";
                var ret = Mp(shape, isWeak);

                if (!isWeak)
                {
                    switch (shape.Type)
                    {
                        case SteelShape.ShapeType.IShape:
                        case SteelShape.ShapeType.Channel:

                            //F2-1
                            provision = "F2-1";

                            var webLimit = B4LambdaP(shape, Location.Web);
                            var flangeLimit = B4LambdaP(shape, Location.Flange);

                            var isCompact = shape.h_tw <= webLimit && shape.b_t <= flangeLimit;
                            // Non-compact I-shapes and channels return the sentinel rather than
                            // Mp, which leaves the buckling limit states to govern.
                            return isCompact ? ret : BIG_MOMENT;

                        case SteelShape.ShapeType.RectangularTube:

                            //F7-1
                            provision = "F7-1";
                            break;

                        case SteelShape.ShapeType.Pipe:

                            //F8-1
                            provision = "F8-1";
                            break;

                        case SteelShape.ShapeType.Rectangle:

                            //F11-1
                            provision = "F11-1";
                            Debugging.AssertCondition(!DoubleUtility.IsZero(shape.Width) && !DoubleUtility.IsZero(shape.Fy),
                                            "Zero Bf or Fy in MnYield");

                            // The cap applies only to short bars, where Lb·d/b² < 0.08·E/Fy, which
                            // is the same bound as Lp in RectangleLTB.
                            if (lb * shape.Depth / (shape.Width * shape.Width) < 0.08 * shape.E_Fy)
                            {
                                var limit = 1.6 * shape.Fy * shape.SzMinimum;
                                if (ret > limit)
                                    ret = limit;
                            }
                            break;
                        case SteelShape.ShapeType.Circle:

                            //F11-1
                            provision = "F11-1";

                            // Strong-axis circles are always capped at 1.6·Fy·S.
                            var bendingLimit = 1.6 * shape.Fy * shape.SzMinimum;
                            if (ret > bendingLimit)
                                ret = bendingLimit;
                            break;
                        default:
                            throw new IXRARIXException("Use the specific angle, tee or double angle functions");
                    }
                }
                else // weak axis
                {
                    switch (shape.Type)
                    {
                        case SteelShape.ShapeType.RectangularTube:

                            //F7-1
                            provision = "F7-1";
                            break;

                        case SteelShape.ShapeType.Pipe:

                            //F8-1
                            provision = "F8-1";
                            break;

                        case SteelShape.ShapeType.Channel:
                        case SteelShape.ShapeType.IShape:

                            //F6-1
                            provision = "F6-1";
                            var smin = shape.SyMinimum;
                            // Weak-axis plastic moment is capped at 1.6·Fy·Sy for I-shapes and
                            // channels. For example, when Zy/Sy exceeds 1.6 the cap controls.
                            var limit = 1.6 * shape.Fy * smin;
                            if (ret > limit)
                                ret = limit;
                            break;

                        case SteelShape.ShapeType.Rectangle:

                            //F11-1
                            provision = "F11-1";
                            var limit11 = 1.6 * shape.Fy * shape.SyMinimum;
                            if (ret > limit11) ret = limit11;
                            break;

                        case SteelShape.ShapeType.Circle:

                            //F11-1
                            provision = "F11-1";
                            var cirlimit = 1.6 * shape.Fy * shape.SyMinimum;
                            if (ret > cirlimit) ret = cirlimit;
                            break;

                        case SteelShape.ShapeType.Angle:
                        case SteelShape.ShapeType.DoubleAngle:
                        case SteelShape.ShapeType.Tee:
                            throw new IXRARIXException("Use the specific angle, tee or double angle functions");
                    }
                }

                return ret;
            }
            #endregion F1

            #region F2  -- LTB for I-Shape

            // Reference: AISC 2010
            private static double Mp(SteelShape shape, bool isWeak)
            {
                // The plastic moment Fy × plastic modulus about the requested axis. Every
                // interpolation in this class starts from this value.
                return shape.Fy * (isWeak ? shape.ZSecY : shape.ZSecX);
            }

            /// <summary>
            /// Three regimes, chosen by symmetry and web slenderness: F2 for doubly symmetric
            /// compact webs, F4 while h/tw ≤ λr, F5 otherwise. Each compares Lb with its own Lp and
            /// Lr, and every result is capped at Mp in MnLTB.
            /// </summary>
            private static IXRARIX.Design.Results.SpecCapacity IShapeLTB(SteelShape shape, double lb, double cb, bool isPositiveM)
            {
                var mp = Mp(shape, false); // inch-kip

                var lamdaPWeb = B4LambdaP(shape, Location.Web);
                var lambdaRWeb = B4LambdaR(shape, Location.Web);

                // F2.2 refers to doubly symmetric and h_tw lessthan or equal to lamdaP
                if (shape.IsDoublySymmetric && shape.h_tw <= lamdaPWeb)
                {
                    Debugging.AssertCondition(!DoubleUtility.IsZero(shape.Area), "Zero A in MnLTB");
                    // A radius from Iy and the area, used only to set Lp = 1.76·r·√(E/Fy).
                    var rts = Math.Sqrt(shape.Iy / shape.Area);
                    var LP = 1.76 * rts * shape.Sqrt_E_Fy;
                    if (lb <= LP)
                        return LTB_NA(mp, "F2.2", LP);

                    var SX1 = shape.SzMinimum;
                    Debugging.AssertCondition(!DoubleUtility.IsZero(SX1), "Zero sz in MnLTB");

                    if (!shape.Cw.HasValue) throw new IXRARIXException("The steel shape must have a positive, non-zero value for Cw.");
                    // rts2 holds rts squared, √(Iy·Cw)/Sx. Hence the √ in the Lr formula and the
                    // division of Lb² by it in the elastic range.
                    var rts2 = Math.Sqrt(shape.Iy * shape.Cw.Value) / shape.SzMinimum;

                    // The distance between flange centroids is taken as Depth − Tf, and c is built
                    // from it as (ho/2)·√(Iy/Cw).
                    var ho = shape.Depth - shape.Tf;

                    var c1 = ho / 2.0 * Math.Sqrt(shape.Iy / shape.Cw.Value);
                    Debugging.AssertCondition(!DoubleUtility.IsZero(ho) && !DoubleUtility.IsZero(shape.J) && !DoubleUtility.IsZero(c1),
                          "Zero J, c, ho in MnLTB");

                    // Lr is the unbraced length at which elastic buckling reaches 0.7·Fy·Sx, and
                    // Lp < Lb ≤ Lr selects the interpolation below.
                    var LR = (1.95 * Math.Sqrt(rts2) * shape.E / (0.7 * shape.Fy)) *
                             Math.Sqrt((shape.J * c1) / (SX1 * ho)) *
                             Math.Sqrt(1 + Math.Sqrt(1.0 + 6.76 * Math.Pow(0.7 * shape.Fy * SX1 * ho / (shape.E * shape.J * c1), 2)));

                    if (lb <= LR) // Equation F2-2
                    {
                        Debugging.AssertCondition(!DoubleUtility.IsZero(LR - LP), "Zero Lr-Lp MnLTB");
                        // Example with Cb = 1: Lb halfway between Lp and Lr gives Mp − 0.5·(Mp −
                        // 0.7·Fy·Sx). Cb multiplies the whole expression, and MnLTB then caps the
                        // result at Mp.
                        var mnLTB = cb * (mp - (mp - 0.7 * shape.Fy * SX1) * ((lb - LP) / (LR - LP)));

                        return MnLTB(mnLTB, mp, "F2-2", LP, LR);
                    }
                    else // Equation F2-3
                    {
                        var ratio = Math.Pow(lb, 2.0) / rts2;
                        Debugging.AssertCondition(!DoubleUtility.IsZero(ratio) && !DoubleUtility.IsZero(SX1) && !DoubleUtility.IsZero(ho), 
                            "Zero Lp32_rts SZ1 or ho MnLTB");
                        // The elastic critical moment: Fcr·Sx, where Fcr combines warping
                        // (π²E/(Lb/rts)²) and St. Venant torsion through J.
                        var mnLTB = cb * Math.PI * Math.PI * shape.E / ratio *
                               Math.Sqrt(1 + 0.078 * shape.J * c1 * ratio / (SX1 * ho)) * SX1;

                        return MnLTB(mnLTB, mp, "F2-3", LP, LR);
                    }
                }

                // F4-3
                // refers to either singly symmetric or not doubly symmetric with h_tw lessthan or equal to lamdaRWeb
                if (shape.h_tw <= lambdaRWeb)
                {
                    // For F4 and F5, rt comes from CalculateRt, which is based on flange and web
                    // areas, not from Iy and Cw.
                    var rt = CalculateRt(shape);
                    var LP = 1.10 * rt * shape.Sqrt_E_Fy;

                    if (lb <= LP) // LTB does not occur
                        return LTB_NA(mp, "F4.2", LP);

                    var SxC = shape.SzCompression(isPositiveM);

                    // FL is 0.7·Fy, lowered toward 0.5·Fy when Sxt/Sxc < 0.7, so unequal flanges
                    // reduce the stress at which inelastic LTB ends.
                    var FL = GetFL(shape, false, isPositiveM, true);
                    var ho = shape.Depth - shape.Tf;

                    Debugging.AssertCondition(!DoubleUtility.IsZero(FL) && !DoubleUtility.IsZero(SxC * ho) && !DoubleUtility.IsZero(shape.J),
                        "Zero FL sxcho or J MnLTB");

                    var LR = 1.95 * rt * shape.E / FL * Math.Sqrt(shape.J / (SxC * ho))
                        * Math.Sqrt(1 + Math.Sqrt(1.0 + 6.76 * Math.Pow(FL * SxC * ho / (shape.E * shape.J), 2)));

                    var myc = shape.Fy * SxC;
                    var rpc = GetRpc(shape, mp, myc);
                    double mnLTB;

                    if (lb <= LR) // Equation F4-2
                    {
                        Debugging.AssertCondition(!DoubleUtility.IsZero(LR - LP), "Zero Lr-Lp in MnLTB");
                        // Interpolates from Rpc·Myc at Lp down to FL·Sxc at Lr, scaled by Cb and
                        // capped at Rpc·Myc. Example: Cb = 1.5 halfway often reaches the cap.
                        mnLTB = cb * (rpc * myc - (rpc * myc - FL * SxC) * ((lb - LP) / (LR - LP)));
                        if (mnLTB > rpc * myc) mnLTB = rpc * myc;

                        return MnLTB(mnLTB, mp, "F4-2", LP, LR);
                    }
                    else // Equation F4-3
                    {
                        var ratio = 1.0;
                        Debugging.AssertCondition(!DoubleUtility.IsZero(rt), "Zero rt in MnLTB");
                        ratio = Math.Pow(lb / rt, 2.0);

                        var jtor = shape.J;
                        // When the compression flange is small compared with the whole section
                        // (Iyc/Iy ≤ 0.23), torsional stiffness is dropped from the elastic formula
                        // by using J = 0.
                        if (GetIyc(shape) / shape.Iy <= 0.23) jtor = 0.0;

                        Debugging.AssertCondition(!DoubleUtility.IsZero(ratio) && !DoubleUtility.IsZero(SxC * ho),
                            "Zero Lb2rt2 or sxcho MnLTB");

                        mnLTB = cb * Math.PI * Math.PI * shape.E / ratio * Math.Sqrt(1 + 0.078 * jtor * ratio / (SxC * ho)) * SxC;
                        if (mnLTB > rpc * myc) mnLTB = rpc * myc;

                        return MnLTB(mnLTB, mp, "F4-3", LP, LR);
                    }
                }

                // F5-5
                var rt2 = CalculateRt(shape);
                var LP2 = 1.10 * rt2 * shape.Sqrt_E_Fy;

                if (lb <= LP2) // LTB does not occur
                    return LTB_NA(mp, "F5.2", LP2);

                // In F5, Lr depends only on rt and 0.7·Fy, not on J or Cw.
                var LR2 = Math.PI * rt2 * Math.Sqrt(shape.E / (0.7 * shape.Fy));

                double FCR = 0d;

                if (lb <= LR2) // Equation F5-3
                {
                    Debugging.AssertCondition(!DoubleUtility.IsZero(LR2 - LP2), "Zero Lr-Lp in MnLTB");
                    // Fcr runs from Fy at Lp to 0.7·Fy at Lr, is scaled by Cb, then capped at Fy;
                    // Rpg and Sxc turn it into a moment.
                    FCR = cb * (shape.Fy - 0.3 * shape.Fy * ((lb - LP2) / (LR2 - LP2)));

                    if (FCR > shape.Fy) FCR = shape.Fy;

                    return MnLTB(GetRpg(shape) * FCR * shape.SzCompression(isPositiveM), mp, "F5-3", LP2, LR2);
                }
                else
                {
                    var ratio = 1.0;

                    Debugging.AssertCondition(!DoubleUtility.IsZero(rt2), "Zero rt in MnLTB");
                    ratio = Math.Pow(lb / rt2, 2.0);
                    Debugging.AssertCondition(!DoubleUtility.IsZero(ratio), "Zero lb2 rt2 in MnLTB");

                    // Elastic Fcr = Cb·π²E/(Lb/rt)², capped at Fy.
                    FCR = cb * Math.PI * Math.PI * shape.E / ratio;

                    if (FCR > shape.Fy) FCR = shape.Fy;

                    // Equation F5-4
                    return MnLTB(GetRpg(shape) * FCR * shape.SzCompression(isPositiveM), mp, "F5-4", LP2, LR2);
                }
            }
            #endregion F2 -- LTB for I-Shape

            #region F2 -- LTB for Channel

            // Reference: AISC 2010
            private static IXRARIX.Design.Results.SpecCapacity ChannelLTB(SteelShape shape, double lb, double cb)
            {
                // Follows the doubly symmetric I-shape F2 path: the same Lp, rts2, ho and c. The
                // Lr expression is arranged differently, and it still requires Cw.
                var mp = Mp(shape, false); // inch-kip

                var rts = 0.0;

                Debugging.AssertCondition(!DoubleUtility.IsZero(shape.Area), "Zero Ax in MnLTB");

                rts = Math.Sqrt(shape.Iy / shape.Area);
                var LP = 1.76 * rts * shape.Sqrt_E_Fy;

                if (lb <= LP) // LTB does not occur
                    return LTB_NA(mp, "F2.2", LP);

                var SX1 = shape.SzMinimum;
                Debugging.AssertCondition(!DoubleUtility.IsZero(SX1), "Zero sz in MnLTB");

                if (!shape.Cw.HasValue) throw new IXRARIXException("The steel shape must have a positive, non-zero value for Cw.");
                var rts2 = Math.Sqrt(shape.Iy * shape.Cw.Value) / shape.SzMinimum;

                var ho = shape.Depth - shape.Tf;

                var c1 = ho / 2.0 * Math.Sqrt(shape.Iy / shape.Cw.Value);

                Debugging.AssertCondition(!DoubleUtility.IsZero(SX1 * ho) && !DoubleUtility.IsZero(shape.J * c1), "Zero sz1 ho j MnLTB");
                // The J·c/(Sx·ho) term appears both inside and outside the inner root, unlike the
                // I-shape Lr form above.
                var LR = (1.95 * Math.Sqrt(rts2) * shape.E / (0.7 * shape.Fy)) * Math.Sqrt((shape.J * c1) / (SX1 * ho) +
                         Math.Sqrt(Math.Pow(shape.J * c1 / (SX1 * ho), 2.0) + 6.76 * Math.Pow(0.7 * shape.Fy / shape.E, 2.0)));

                if (lb <= LR) // Equation F2-2
                {
                    Debugging.AssertCondition(!DoubleUtility.IsZero(LR - LP), "Zero Lr-LP in MnLTB");
                    var mnLTB = cb * (mp - (mp - 0.7 * shape.Fy * SX1) * ((lb - LP) / (LR - LP)));

                    return MnLTB(mnLTB, mp, "F2-2", LP, LR);
                }
                else // Equation F2-3
                {
                    var ratio = 0.0;
                    Debugging.AssertCondition(!DoubleUtility.IsZero(rts2), "Zero rts2 MnLTB");
                    ratio = Math.Pow(lb, 2.0) / rts2;

                    Debugging.AssertCondition(!DoubleUtility.IsZero(ratio) && !DoubleUtility.IsZero(SX1 * ho), 
                        "Zero lb2 rts2 sz1 ho MnLTB");
                    var mnLTB = cb * Math.PI * Math.PI * shape.E / ratio * Math.Sqrt(1 + 0.078 * shape.J * c1 * ratio / (SX1 * ho)) * SX1;

                    return MnLTB(mnLTB, mp, "F2-3", LP, LR);
                }
            }

            #endregion F2 -- LTB for Channel

            #region F11 -- LTB for Rectangle

            // Reference: AISC 2010
            private static IXRARIX.Design.Results.SpecCapacity RectangleLTB(SteelShape shape, double lb, double cb)
            {
                // Solid rectangles use limits proportional to (E/Fy)·b²/d. Lp = 0.08 and Lr = 1.90
                // times that quantity, so a deeper or narrower bar buckles at a shorter length.
                var mp = Mp(shape, false); // inch-kip

                var width2 = shape.Width * shape.Width;
                var ely = shape.E_Fy * width2 / shape.Depth;
                var LP = 0.08 * ely;
                var LR = 1.90 * ely;

                if (lb <= LP) // LTB does not occur
                    return LTB_NA(mp, "F11.2", LP);

                var ratio = 0.0;
                // ratio = Lb·d/b². It drives both the inelastic reduction and the elastic formula.
                ratio = lb * shape.Depth / width2;

                double mnLTB;

                if (lb <= LR) // Equation F11-2
                {
                    var sfbf = shape.Fy * shape.SzMinimum;
                    // Example: at Lb = Lp, ratio·Fy/E = 0.08, so the factor is 1.52 − 0.022 ≈
                    // 1.498. With Cb = 1 the result is about 1.5·Fy·S, and MnLTB caps it at Mp.
                    mnLTB = cb * (1.52 - 0.274 * ratio * shape.Fy / shape.E) * sfbf;

                    return MnLTB(mnLTB, mp, "F11-2", LP, LR);
                }

                // Beyond Lr the strength falls as 1/ratio, that is inversely with Lb.
                mnLTB = 1.9 * shape.E * cb / ratio * shape.SzMinimum;

                // Equation F11-3
                return MnLTB(mnLTB, mp, "F11-3", LP, LR);
            }
            #endregion F11 - LTB for Rectangle

            #region Common for F2, F4, F11
            // Reference: AISC 2010
            private static IXRARIX.Design.Results.SpecCapacity LTB_NA(double mp, string provision, double lp)
            {
                // Used when Lb ≤ Lp. The result is Mp with only an Lp detail, because no Lr was
                // computed.
                return MnLTB(mp, mp, provision, lp);
            }

            private static IXRARIX.Design.Results.SpecCapacity MnLTB(double mnLTB, double mp, string provision, double lp, double? lr = null)
            {
                // Every LTB result passes through here, so no LTB capacity reported exceeds Mp,
                // even when Cb pushes the formula higher.
                var min = Math.Min(mnLTB, mp);
                Debugging.AssertCondition(min >= 0, "mn < 0 in MnLTB");
                // Lp is always attached as a length detail; Lr only when supplied. Mn later copies
                // these details onto the governing result when LTB does not govern.
                var spec = new IXRARIX.Design.Results.SpecCapacity(min, ETUnit.MOMENT_UNIT, provision)
                    .WithDetail(LengthDetail("Lp", lp));
                return lr.HasValue ? spec.WithDetail(LengthDetail("Lr", lr.Value)) : spec;
            }

            private static Detail LengthDetail(string name, double l)
            {
                return new PhysicalDetail(name, ETUnit.LENGTH_LARGE_UNIT, l);
            }
            #endregion Common for F2, F4, F11

            #region B4 Limiting slenderness
            // Reference: AISC 2010
            // table B4-1
            private static double B4LambdaP(SteelShape shape, Location location)
            {
                // Compactness limit λp by shape and element. Rectangles and circles fall through
                // with −1, which no positive slenderness ratio satisfies.
                Debugging.AssertCondition(!DoubleUtility.IsZero(shape.Fy), "Zero Fy B4LambdaP");
                Debugging.AssertCondition(!DoubleUtility.IsZero(shape.E), "Zero E B4LambdaP");

                var ret = -1.0;

                switch (shape.Type)
                {
                    case SteelShape.ShapeType.Channel:
                    case SteelShape.ShapeType.IShape:
                        if (location == Location.Flange) ret = 0.38 * shape.Sqrt_E_Fy;
                        else if (Location.Web == location) ret = 3.76 * shape.Sqrt_E_Fy;
                        break;

                    case SteelShape.ShapeType.Rectangle:
                    case SteelShape.ShapeType.Circle:
                        break;

                    case SteelShape.ShapeType.RectangularTube:
                        if (location == Location.Flange) ret = 1.12 * shape.Sqrt_E_Fy;
                        else if (Location.Web == location) ret = 2.42 * shape.Sqrt_E_Fy;
                        break;
                    case SteelShape.ShapeType.Pipe:
                        // Pipes ignore location and use D/t limits proportional to E/Fy, not
                        // √(E/Fy).
                        ret = 0.07 * shape.E / shape.Fy;
                        break;
                    default:
                        throw new IXRARIXException("Bad shape type in B4LambdaP");
                }

                return ret;
            }

            private static double B4LambdaR(SteelShape shape, Location location)
            {
                // Noncompact limit λr. Rectangles and circles get 0.56·√(E/Fy) for either
                // location, and tubes return the flange value for any location other than Web.
                var sqrt_E_Fy = shape.Sqrt_E_Fy;

                double ret = -1.0;

                switch (shape.Type)
                {
                    case SteelShape.ShapeType.Rectangle:
                    case SteelShape.ShapeType.Circle:
                        ret = .56 * sqrt_E_Fy;
                        break;

                    case SteelShape.ShapeType.Channel:
                    case SteelShape.ShapeType.IShape:
                        if (location == Location.Flange) ret = 1.0 * sqrt_E_Fy;
                        else if (Location.Web == location) ret = 5.7 * sqrt_E_Fy;
                        break;

                    case SteelShape.ShapeType.RectangularTube:
                        if (Location.Web == location) ret = 5.7 * sqrt_E_Fy;
                        else ret = 1.40 * sqrt_E_Fy;
                        break;
                    case SteelShape.ShapeType.Pipe:
                        ret = 0.31 * shape.E / shape.Fy;
                        break;

                    default:
                        throw new IXRARIXException("Bad shape type in B4LambdaR");
                }

                return ret;
            }
            #endregion B4 Limiting Slenderness

            #region GetFL
            // Reference: AISC 2010
            private static double GetFL(SteelShape shape, bool isWeak, bool isPositive, bool bForF4)
            {
                // With bForF4 true, FL = 0.7·Fy unless Sxt/Sxc < 0.7, in which case FL =
                // (Sxt/Sxc)·Fy floored at 0.5·Fy. Examples: a ratio of 0.6 gives 0.6·Fy, a ratio
                // of 0.4 gives 0.5·Fy.
                double FL = 0;
                if (bForF4)
                {
                    FL = 0.7 * shape.Fy;
                    double SxT = shape.SzTension(isPositive), SxC = shape.SzCompression(isPositive);
                    double _sxtSxc = SxT / SxC;
                    if (_sxtSxc < 0.7)
                    {
                        FL = _sxtSxc * shape.Fy;
                        if (FL < 0.5 * shape.Fy)
                            FL = 0.5 * shape.Fy;
                    }
                    return FL;
                }

                if (isWeak)
                {
                    FL = 0.7;
                    return FL;
                }

                var lambdaR = B4LambdaR(shape, Location.Web);

                if (shape.h_tw > lambdaR)
                {
                    FL = 0.7;
                }
                else
                {
                    FL = 0.7 * shape.Fy;

                    double SxT = shape.SzTension(isPositive), SxC = shape.SzCompression(isPositive);
                    double _sxtSxc = SxT / SxC;
                    if (_sxtSxc < 0.7)
                    {
                        FL = _sxtSxc * shape.Fy;
                        if (FL < 0.5 * shape.Fy)
                            FL = 0.5 * shape.Fy;
                    }
                }
                return FL;
            }
            #endregion GetFL

            #region GetRpc
            // Reference: AISC 2010
            // Calculates the bending strength reduction factor
            // used in F4-1
            private static double GetRpc(SteelShape shape, double mp, double myc)
            {
                // Web plastification factor. It is 1.0 when Iyc/Iy ≤ 0.23; otherwise it runs from
                // Mp/Myc for a compact web down toward 1 at λr.
                Debugging.AssertCondition(!DoubleUtility.IsZero(shape.Iy), "Zero Iy in GetRpc");
                if (GetIyc(shape) / shape.Iy <= 0.23) return 1.0;

                // hc and h/tw are recomputed here from Depth − 2k, or from Depth − 2Tf when k is
                // zero, rather than taken from the stored h_tw.
                var hc = shape.Depth - 2 * shape.k;
                if (DoubleUtility.IsZero(shape.k)) hc = shape.Depth - 2 * shape.Tf;
                var h_tw = 0d;
                Debugging.AssertCondition(!DoubleUtility.IsZero(shape.Tw), "Zero Tw in getRpc");
                h_tw = hc / shape.Tw;

                var lamdaP = B4LambdaP(shape, Location.Web);
                var lambdaR = B4LambdaR(shape, Location.Web);

                Debugging.AssertCondition(!DoubleUtility.IsZero(myc), "Zero Myc in getRpc");
                var ret = mp / myc;
                if (h_tw > lamdaP)
                {
                    Debugging.AssertCondition((lambdaR - lamdaP) > 0, "minus lambdas zero in getRpc");
                    Debugging.AssertCondition(!DoubleUtility.IsZero(myc), "Myc zero in getRpc");

                    // Example: Mp/Myc = 1.12 and h/tw halfway between λp and λr gives 1.12 −
                    // 0.12·0.5 = 1.06. The cap below stops the value from rising above Mp/Myc.
                    ret = mp / myc - (((mp / myc) - 1.0) * ((h_tw - lamdaP) / (lambdaR - lamdaP)));

                    if (ret > mp / myc) ret = mp / myc;
                }

                return ret;
            }
            #endregion GetRpc

            #region GetRpg
            // Reference: AISC 2010
            // used in F4
            private static double GetRpg(SteelShape shape)
            {
                // Bending strength reduction for slender webs. aw is the web-to-flange area ratio,
                // using hc from Depth − 2k, or Depth − 2Tf when k is zero.
                var hc = shape.Depth - 2 * shape.k;
                if (DoubleUtility.IsZero(shape.k)) hc = shape.Depth - 2 * shape.Tf;
                var a_af = 0d;
                Debugging.AssertCondition(!DoubleUtility.IsZero(shape.Width * shape.Tf), "Bf, Tf zero in GetRpg");
                a_af = hc * shape.Tw / (shape.Width * shape.Tf);
                // aw is capped at 10.
                if (10.0 < a_af) a_af = 10.0;
                var ret = 1.0;
                Debugging.AssertCondition(!DoubleUtility.IsZero(1200 + 300 * a_af) && !DoubleUtility.IsZero(shape.Tw), "zero in getRpg");
                // Example: aw = 2 gives 2/1800 ≈ 0.00111. If hc/tw exceeds 5.7·√(E/Fy) by 10, Rpg
                // ≈ 1 − 0.0111 = 0.989. Stockier webs give a value above 1, which is capped.
                ret = 1 - a_af / (1200 + 300 * a_af) * (hc / shape.Tw - 5.7 * shape.Sqrt_E_Fy);
                if (1.0 < ret) ret = 1.0;

                return ret;
            }
            #endregion GetRpg

            #region GetRpt
            // Reference: AISC 2010
            // Calculates the bending strength reduction factor
            // used in F4-15
            private static double GetRpt(SteelShape shape, double mp, double myt)
            {
                // Tension-side counterpart of GetRpc using Myt, but with no Iyc/Iy shortcut. It
                // runs from Mp/Myt at λp toward 1 at λr.
                var hc = shape.Depth - 2 * shape.k;
                if (DoubleUtility.IsZero(shape.k)) hc = shape.Depth - 2 * shape.Tf;
                var h_tw = 0d;
                Debugging.AssertCondition(!DoubleUtility.IsZero(shape.Tw), "Zero Tw in get Rpt");
                h_tw = hc / shape.Tw;

                var lamdaP = B4LambdaP(shape, Location.Web);
                var lambdaR = B4LambdaR(shape, Location.Web);

                Debugging.AssertCondition(!DoubleUtility.IsZero(myt), "Zero myt in getRpt");
                var ret = mp / myt;
                if (h_tw > lamdaP)
                {
                    Debugging.AssertCondition((lambdaR - lamdaP) > 0, "lamda zero in getRpt");

                    Debugging.AssertCondition(!DoubleUtility.IsZero(myt), "Zero myt in getRpt");
                    ret = mp / myt - ((mp / myt - 1) * ((h_tw - lamdaP) / (lambdaR - lamdaP)));
                    if (ret > mp / myt) ret = mp / myt;
                }
                return ret;
            }
            #endregion GetRpt

            #region GetIyc
            // Reference: AISC 2010
            // Calculates Iyc: moment of inertia of the compression flange about the y-axis
            private static double GetIyc(SteelShape shape)
            {
                // Treats the compression flange as a Tf × Width rectangle, so Iyc = Tf·Width³/12.
                // Shapes without flanges return 0, which always makes Iyc/Iy ≤ 0.23 true in
                // GetRpc.
                switch (shape.Type)
                {
                    case SteelShape.ShapeType.Channel:
                    case SteelShape.ShapeType.IShape:
                    case SteelShape.ShapeType.Angle:
                    case SteelShape.ShapeType.Tee:
                    case SteelShape.ShapeType.RectangularTube:
                        return shape.Tf * Math.Pow(shape.Width, 3) / 12.0;
                    case SteelShape.ShapeType.Pipe:
                    case SteelShape.ShapeType.Rectangle:
                    case SteelShape.ShapeType.Circle:
                        return 0;
                    default:
                        throw new IXRARIXException("Bad shape in getYc");
                }
            }
            #endregion GetIyc

            #region tube Sreduced
            // Reference: AISC 2010
            // Appendix B5.4
            static private double TubeSeff(SteelShape shape, bool isWeak)
            {
                // Effective section modulus for a slender tube flange. The ineffective part of the
                // flange, and its matching strip, is subtracted from the gross section modulus.
                Debugging.AssertCondition(shape.Type == SteelShape.ShapeType.RectangularTube, "should be tube in AiscEffectiveS");
                var t = shape.Tf;

                Func<double, double, double, double> reduce =
                    (lamdba_lamdar, sEff, depth) =>
                    {
                        Debugging.AssertCondition(DoubleUtility.NotZero(lamdba_lamdar), "Zero b/t in TubeSeff");
                        // Effective width be from the wall slenderness λ = b/t. Below it is
                        // limited to the full flat width λ·t, so a stockier wall loses nothing.
                        var be = 1.92 * t * shape.Sqrt_E_Fy * (1 - 0.38 * shape.Sqrt_E_Fy / lamdba_lamdar);
                        var bf = lamdba_lamdar * t;
                        be = Math.Min(be, bf);

                        // a is the ineffective width. When it is zero the gross modulus is
                        // returned unchanged.
                        var a = bf - be;
                        if (DoubleUtility.IsZero(a))
                            return sEff;

                        var d2 = depth - 2 * t;
                        // Subtracts a·(D³ − (D − 2t)³)/(6D), the section modulus of two strips of
                        // width a and thickness t at the outer fibres, from the gross modulus.
                        var iRemoved = a * (Math.Pow(depth, 3) - Math.Pow(d2, 3)) / (6 * depth);
                        return sEff - iRemoved;
                    };

                // Weak-axis bending uses h/t with Sy and Width as the bending depth; strong-axis
                // bending uses b/t with Sz and Depth.
                return isWeak
                    ? reduce(shape.h_tw, shape.SyMinimum, shape.Width)
                    : reduce(shape.b_t, shape.SzMinimum, shape.Depth);
            }
            #endregion tube Sreduced

            #region Shared Equations

            // Reference: AISC 2005 Appendix F2-6b
            private static double CalculateRt(SteelShape shape)
            {
                // aw is the web-to-flange area ratio with the web height taken as Depth − 2Tf.
                // Example: aw = 1.2 gives rt = Width/√(12·1.2) = Width/3.795.
                var aw = (shape.Depth - 2.0 * shape.Tf) * shape.Tw / (shape.Width * shape.Tf);

                return shape.Width / Math.Sqrt(12.0 * (1.0 + aw / 6.0));
            }

            #endregion Shared Equations

            #region Angle

            /// <summary>
            /// Weak-axis yield for tees and double angles: the smaller of Fy·Zy and 1.6·Fy·Sy,min.
            /// </summary>
            private static IXRARIX.Design.Results.SpecCapacity F6_Yield(ICrossSectionProperties shape, Steel mat)
            {
                return BuildSpecCapacity(
                    Math.Min(mat.Fy * shape.Zy, 1.6 * mat.Fy * Math.Min(shape.SyMinus, shape.SyPlus)), "F6-1");
            }

            /// <summary>
            /// Flange local buckling for elements bent about their weak axis. λp = 0.38·√(E/Fy) and
            /// λr = √(E/Fy); compact elements return null, so this limit state drops out of the
            /// comparison.
            /// </summary>
            private static IXRARIX.Design.Results.SpecCapacity F6_FLB(ICrossSectionProperties shape, double b_t, Steel mat)
            {
                var lamPfb = 0.38 * Math.Sqrt(mat.E / mat.Fy);
                var lamRfb = Math.Sqrt(mat.E / mat.Fy);

                var s = Math.Min(shape.SyPlus, shape.SyMinus);
                if (b_t > lamPfb)
                {
                    if (b_t <= lamRfb)
                    {
                        var mp = mat.Fy * shape.Zy;

                        return BuildSpecCapacity(mp - (mp - 0.7 * mat.Fy * s) * ((b_t - lamPfb) / (lamRfb - lamPfb)), "F6-2");
                    }
                    else
                    {
                        var fcr = 0.69 * mat.E / (b_t * b_t);
                        return BuildSpecCapacity(fcr * s, "F6-3")
                            .WithDetail("Fcr", ETUnit.STRESS_UNIT, fcr);
                    }
                }
                return null;
            }

            private static IXRARIX.Design.Results.SpecCapacity MnDoubleAngleStrong(IDoubleAngle angle, Steel material, double lb, bool isPositiveM)
            {
                // Strong bending is treated as in-plane when Ix ≥ Iy; otherwise the section is
                // bending laterally.
                return angle.Ix >= angle.Iy
                    ? DoubleAngleInPlane(angle, material, isPositiveM, lb)
                    : DoubleAngleLateral(angle, material, lb);
            }

            private static IXRARIX.Design.Results.SpecCapacity MnDoubleAngleWeak(IDoubleAngle angle, Steel material, bool isPositiveM)
            {
                // For weak-axis calls the in-plane case applies when Iy > Ix, and the moment sign
                // is flipped to decide which side is in compression. No length is passed, so LTB
                // is omitted.
                return angle.Iy > angle.Ix
                    ? DoubleAngleInPlane(angle, material, !isPositiveM, null)
                    : DoubleAngleLateral(angle, material, null);
            }

            private static IXRARIX.Design.Results.SpecCapacity DoubleAngleInPlane(IDoubleAngle angle, Steel mat, bool stemInComp, double? lb)
            {
                // Yield, LTB and local buckling are compared. A null LTB (no length given) or a
                // null local buckling result means that limit state is not applicable.
                return SpecCapacityComparer.Controlling(new[]
                {
                    F9_Yield(angle, mat, stemInComp),
                    lb != null ? F9_LTB(angle, mat, lb.Value) : null,
                    DoubleAngleLB(angle, stemInComp, mat)
                });
            }

            private static IXRARIX.Design.Results.SpecCapacity DoubleAngleLateral(IDoubleAngle angle, Steel mat, double? lb)
            {
                return SpecCapacityComparer.Controlling(new[]
                {
                    F6_Yield(angle, mat),
                    F6_FLB(angle, (angle.Width - angle.Spacing) / 2d / angle.Thickness, mat),
                    lb != null ? F9_LateralLTB(angle, mat, lb.Value) : null
                });
            }

            private static IXRARIX.Design.Results.SpecCapacity DoubleAngleLB(IDoubleAngle angle, bool stemInComp, Steel mat)
            {
                // A compressed stem uses the stem's Depth/t with SxMinus; otherwise the horizontal
                // leg's b/t with SxPlus. Both use 0.8 times the modulus. A non-null result is then
                // compared against the 1.5·Fy·S yield cap.
                return (stemInComp ? F10_LLB(0.8 * angle.SxMinus, angle.Depth / angle.Thickness, mat) : F10_LLB(0.8 * angle.SxPlus, (angle.Width - angle.Spacing) / 2d / angle.Thickness, mat))
                    .Map(f10LLb => f10LLb != null
                        ? SpecCapacityComparer.Controlling(f10LLb, BuildSpecCapacity(1.5 * mat.Fy * Math.Min(angle.SxMinus, angle.SxPlus), "F10-1"))
                        : null);
            }

            private static IXRARIX.Design.Results.SpecCapacity MnTeeStrong(ITee tee, Steel material, double lb, bool isPositiveM)
            {
                // Tees follow the same in-plane or lateral choice as double angles, based on Ix
                // and Iy.
                return tee.Ix >= tee.Iy
                    ? TeeInPlane(tee, material, isPositiveM, lb)
                    : TeeLateral(tee, material, lb);
            }

            private static IXRARIX.Design.Results.SpecCapacity MnTeeWeak(ITee tee, Steel material, bool isPositiveM)
            {
                return tee.Iy > tee.Ix 
                    ? TeeInPlane(tee, material, !isPositiveM, null) 
                    : TeeLateral(tee, material, null);
            }

            private static IXRARIX.Design.Results.SpecCapacity TeeInPlane(ITee tee, Steel mat, bool stemInComp, double? lb)
            {
                return SpecCapacityComparer.Controlling(new[]
                {
                    F9_Yield(tee, mat, stemInComp),
                    lb != null ? F9_LTB(tee, mat, lb.Value) : null,
                    stemInComp ? TeeSLB(tee, mat) : TeeFLB(tee, mat)
                });
            }

            private static IXRARIX.Design.Results.SpecCapacity TeeLateral(ITee tee, Steel mat, double? lb)
            {
                return SpecCapacityComparer.Controlling(new[]
                {
                    F6_Yield(tee, mat),
                    F6_FLB(tee, tee.Width / 2d / tee.FlangeThickness, mat),
                    lb != null ? F9_LateralLTB(tee, mat, lb.Value) : null
                });
            }

            private static IXRARIX.Design.Results.SpecCapacity TeeFLB(ITee tee, Steel mat)
            {
                // The slenderness of a tee flange is half the flange width over its thickness,
                // compared with 0.38 and 1.0 times √(E/Fy). A compact flange returns null.
                var bf_2tf = tee.Width / 2d / tee.FlangeThickness;
                var lamPfb = 0.38 * Math.Sqrt(mat.E / mat.Fy);
                var lamRfb = Math.Sqrt(mat.E / mat.Fy);

                if (bf_2tf > lamPfb) // !isCompact
                {
                    if (bf_2tf <= lamRfb) // isInelastic
                    {
                        var mp = mat.Fy * tee.Zx;

                        // Interpolates from Mp toward 0.7·Fy·SxPlus and also caps the result at
                        // 1.6·Fy·Smin.
                        return BuildSpecCapacity(Math.Min(mp - (mp - 0.7 * mat.Fy * tee.SxPlus) * ((bf_2tf - lamPfb) / (lamRfb - lamPfb)), 1.6 * mat.Fy * Math.Min(tee.SxPlus, tee.SxMinus)), "F9-6");
                    }
                    // is slender
                    return BuildSpecCapacity(0.7 * mat.E * tee.SxPlus / (bf_2tf * bf_2tf), "F9-7");
                }
                return null;
            }

            private static IXRARIX.Design.Results.SpecCapacity TeeSLB(ITee tee, Steel mat)
            {
                var fcr = 0.0;
                string provision;

                // Stem slenderness uses the full depth over the web thickness.
                var h_TW = tee.Depth / tee.WebThickness;

                var lampsRoot = Math.Sqrt(mat.E / mat.Fy);

                // Example with E/Fy = 580 (√ ≈ 24.08): the limits are 20.2 and 24.8. d/tw = 22
                // gives Fcr = (2.55 − 1.84·22·0.0415)·Fy ≈ 0.87·Fy.
                if (h_TW <= 0.84 * lampsRoot)
                {
                    fcr = mat.Fy;
                    provision = "F9-9";
                }
                else if (h_TW <= 1.03 * lampsRoot)
                {
                    fcr = (2.55 - 1.84 * h_TW * Math.Sqrt(mat.Fy / mat.E)) * mat.Fy;
                    provision = "F9-10";
                }
                else
                {
                    fcr = 0.69 * mat.E / (h_TW * h_TW);
                    provision = "F9-11";
                }

                return BuildSpecCapacity(fcr * tee.SxMinus, provision)
                    .WithDetail("Fcr", ETUnit.STRESS_UNIT, fcr);
            }

            private static IXRARIX.Design.Results.SpecCapacity F9_LateralLTB(ICrossSectionProperties shape, Steel mat, double lb)
            {
                // Elastic lateral moment Me = (π/Lb)·√(E·Ix·G·J), passed to the F10 curve with My
                // = Fy·Sy,min. J.Value requires J to be set.
                return F10_LTB(
                    Math.PI / lb * Math.Sqrt(mat.E * shape.Ix * mat.G() * shape.J.Value),
                    mat.Fy * Math.Min(shape.SyPlus, shape.SyMinus));
            }

            private static IXRARIX.Design.Results.SpecCapacity F9_Yield(ICrossSectionProperties shape, Steel mat, bool stemInComp)
            {
                // The yield cap is My when the stem is in compression and 1.6·My otherwise, where
                // My uses the smaller of SxMinus and SxPlus. The result never exceeds Fy·Zx.
                return BuildSpecCapacity(
                    Math.Min(mat.Fy * shape.Zx, 
                        // see AISC Design Guide #9 for info on 1.6 Fy
                        (mat.Fy * Math.Min(shape.SxMinus, shape.SxPlus)).Map(my => stemInComp ? my : 1.6 * my)),
                    stemInComp ? "F9-3" : "F9-2");
            }

            private static IXRARIX.Design.Results.SpecCapacity F9_LTB(ICrossSectionProperties shape, Steel mat, double lb)
            {
                // A zero Lb would divide by zero below; returning null removes LTB from the
                // comparison.
                if (DoubleUtility.IsZero(lb)) return null; // LTB will never control if there's no unbraced length
                
                // B = −2.3·(d/Lb)·√(Iy/J), so B is always negative here. With it, Mcr =
                // π·√(E·Iy·G·J)/Lb·(B + √(1 + B²)), and B is reported as a detail.
                var a = -2.3 * shape.Depth / lb * Math.Sqrt(shape.Iy / shape.J.Value);
                return BuildSpecCapacity(Math.PI * Math.Sqrt(mat.E * shape.Iy * mat.G() * shape.J.Value) / lb * (a + Math.Sqrt(1 + a * a)), "F9-4")
                    .WithDetail("B", ETUnit.UNITLESS_UNIT, a);
            }

            private static IXRARIX.Design.Results.SpecCapacity MnAngleStrong(IAngle angle, Steel mat, double lb, double cb, bool isPositiveM)
            {
                // Single angles about their strong axis: the 1.5·My yield cap, LTB only when Lb >
                // 0, and leg local buckling. A positive moment checks the Width leg with S1Minus;
                // a negative moment checks the Depth leg with S1Plus.
                return SpecCapacityComparer.Controlling(new[]
                {
                    BuildSpecCapacity(1.5 * AngleYield(angle, mat, false), "F10-1"),
                    lb > 0 ? F10_LTB(AngleMe(angle, mat, lb, cb), AngleYield(angle, mat, false)) : null,
                    F10_LLB(isPositiveM ? angle.S1Minus : angle.S1Plus, (isPositiveM ? angle.Width : angle.Depth) / angle.Thickness, mat)
                });
            }

            private static IXRARIX.Design.Results.SpecCapacity MnAngleWeak(IAngle angle, Steel mat, bool isPositiveM)
            {
                // Weak-axis single angles check leg local buckling only for a positive moment, on
                // both legs with their own moduli. A negative moment leaves only the yield cap.
                return SpecCapacityComparer.Controlling(new[]
                {
                    BuildSpecCapacity(1.5 * AngleYield(angle, mat, true), "F10-1"),
                    isPositiveM ? F10_LLB(angle.S1Plus, angle.Depth / angle.Thickness, mat) : null,
                    isPositiveM ? F10_LLB(angle.S1Minus, angle.Width / angle.Thickness, mat) : null,
                });
            }

            private static double AngleYield(IAngle angle, Steel mat, bool isWeak)
            {
                // My is Fy times the smaller of the two section moduli for the requested axis.
                return (isWeak 
                        ? Math.Min(angle.S2Minus, angle.S2Plus) 
                        : Math.Min(angle.S1Minus, angle.S1Plus))
                    .Map(smin => mat.Fy * smin);
            }

            private static double AngleMe(IAngle angle, Steel mat, double lb, double cb)
            {
                // The two legs count as equal only when DoubleUtility.Equals says the width and
                // depth match, which selects the simpler equal-leg formula.
                return DoubleUtility.Equals(angle.Width, angle.Depth)
                    ? AngleMeEqualLegs(angle, mat, lb, cb)
                    : AngleMeUnequalLegs(angle, mat, lb, cb);
            }

            private static double AngleMeEqualLegs(IAngle angle, Steel mat, double lb, double cb)
            {
                // Me = 0.46·E·b²·t²·Cb/Lb. Cb is limited to 1.5 first.
                return 0.46 * mat.E * Math.Pow(angle.Width, 2) * Math.Pow(angle.Thickness, 2) * AngleCb(cb) / lb;
            }

            private static double AngleMeUnequalLegs(IAngle angle, Steel mat, double lb, double cb)
            {
                // Uses I2, β1 and r2 from the angle properties; the √ term minus |β1| carries the
                // unequal-leg asymmetry.
                return 4.9 * mat.E * angle.I2 * AngleCb(cb) / Math.Pow(lb, 2)
                    * (Math.Sqrt(Math.Pow(angle.Beta1, 2) + 0.052 * Math.Pow(lb * angle.Thickness / angle.R2, 2)) - Math.Abs(angle.Beta1));
            }

            private static double AngleCb(double cb)
            {
                // Cb is capped at 1.5 for angles, so a larger gradient factor from CalculateCb
                // gives no further gain.
                return Math.Min(cb, 1.5);
            }

            private static IXRARIX.Design.Results.SpecCapacity F10_LLB(double sc, double b_t, Steel mat)
            {
                // Leg local buckling limits are 0.54 and 0.91 × √(E/Fy). Compact legs return null.
                var lamPlb = 0.54 * Math.Sqrt(mat.E / mat.Fy);
                var lamRlb = 0.91 * Math.Sqrt(mat.E / mat.Fy);

                if (b_t > lamPlb)
                {
                    if (b_t <= lamRlb)
                    {
                        // The factor 2.43 − 1.72·(b/t)·√(Fy/E) is about 1.50 at λp and 0.87 at λr,
                        // so the capacity drops from about 1.5·My.
                        return BuildSpecCapacity(mat.Fy * sc * (2.43 - 1.72 * b_t * Math.Sqrt(mat.Fy / mat.E)), "F10-7");
                    }
                    else
                    {
                        var fcr = 0.71 * mat.E / (b_t * b_t);
                        return BuildSpecCapacity(fcr * sc, "F10-8")
                            .WithDetail("Fcr", ETUnit.STRESS_UNIT, fcr);
                    }
                }
                return null;
            }

            private static IXRARIX.Design.Results.SpecCapacity F10_LTB(double me, double my)
            {
                // The two branches meet at Me = My, both giving 0.75·My. Example: Me = 4·My gives
                // (1.92 − 1.17·0.5)·My = 1.335·My, still under the 1.5·My cap.
                return me > my
                    ? BuildSpecCapacity(Math.Min((1.92 - 1.17 * Math.Sqrt(my / me)) * my, 1.5 * my), "F10-3")
                        .WithDetail("Me", ETUnit.MOMENT_UNIT, me)
                    : BuildSpecCapacity((0.92 - 0.17 * me / my) * me, "F10-2")
                        .WithDetail("Me", ETUnit.MOMENT_UNIT, me);
            }

            private static IXRARIX.Design.Results.SpecCapacity BuildSpecCapacity(double capacity, string reference)
            {
                // Every flexure SpecCapacity built in this class carries the moment unit.
                return new IXRARIX.Design.Results.SpecCapacity(capacity, ETUnit.MOMENT_UNIT, reference);
            }
            #endregion

            #region Location enum
            // AISC 2010 Table B4-1a & B4-1b
            private enum Location
            {
                Flange,
                Web
            }
            #endregion Location enum
        }

        #endregion Flexure

        #region Torsion, TorsionShear, TorsionNormal, CombinedTorsion, CombinedTorsionHSS

        /// <summary>
        /// All three torsion checks go straight to the 2005 instance of the same design method,
        /// with their arguments unchanged.
        /// </summary>
        public CheckUnity CheckCombinedTorsion(SteelShape shape, double unityP, double unityMz, double unityMy, double unityVz, double unityVy, double Tx, double? phi1, double? phi2, double? phi3, double L)
        {
            return mASD
                ? AISC2005Spec.ASD.CheckCombinedTorsion(shape, unityP, unityMz, unityMy, unityVz, unityVy, Tx, phi1, phi2, phi3, L)
                : AISC2005Spec.LRFD.CheckCombinedTorsion(shape, unityP, unityMz, unityMy, unityVz, unityVy, Tx, phi1, phi2, phi3, L);
        }

        public CheckUnity CheckTorsionShear(SteelShape shape, double Tx, double? phi1, double? phi3, double L)
        {
            return mASD
                ? AISC2005Spec.ASD.CheckTorsionShear(shape, Tx, phi1, phi3, L)
                : AISC2005Spec.LRFD.CheckTorsionShear(shape, Tx, phi1, phi3, L);
        }

        public CheckUnity CheckTorsionNormal(SteelShape shape, double phi2)
        {
            return mASD
                ? AISC2005Spec.ASD.CheckTorsionNormal(shape, phi2)
                : AISC2005Spec.LRFD.CheckTorsionNormal(shape, phi2);
        }

        #endregion Torsion, TorsionShear, TorsionNormal, CombinedTorsion, CombinedTorsionHSS

        #region Combined

        /// <summary>
        /// Combines axial and bending unities. Axial tension can first raise the strong-axis Cb.
        /// Each unity comes from the single checks above, converted explicitly to double; the
        /// interaction formula depends on symmetry and the axial unity.
        /// </summary>
        public CheckUnity CheckCombined(SteelShape shape, double Fx, double Mz, double My, BracingLengths lengths, double Cbz, bool checkContrainedFTB)
        {
            var tensionMomentUnity = 0.0;
            if (!DoubleUtility.IsZero(Mz))
            {
                // Fx > 0 is tension here; Fx < 0 is sent to the compression check below.
                if (Fx > 0)
                {
                    if (shape.IsDoublySymmetric || shape.IsOnlySinglySymmetric)
                    {
                        if (lengths.Ly > 0)
                        {
                            // Fe is the Euler load about y. Cb is scaled by √(1 + α·Fx/Fe), with α
                            // = 1.6 for ASD. Example, LRFD with Fx = 0.25·Fe: √1.25 ≈ 1.118. A
                            // zero or negative Ly skips the increase.
                            var fe = Math.PI * Math.PI * shape.E * shape.Iy / (lengths.Ly * lengths.Ly);
                            var factor = mASD ? 1.6 : 1.0;
                            var newCb = Math.Sqrt(1 + factor * Fx / fe); // do not divide here because it is later multiplied in CheckStrongBending
                            Cbz = Cbz * newCb;
                        }
                    }
                }
                tensionMomentUnity = (double)CheckStrongBending(shape, Mz, Fx, lengths.Lbz, Cbz);
            }

            // Weak-axis bending uses lengths.Ly as its unbraced length.
            var compMomentUnity = !DoubleUtility.IsZero(My)
                ? (double)CheckWeakBending(shape, My, Fx, lengths.Ly)
                : 0.0;

            var tempFx = Fx;
            // A zero force gives zero axial unity, so the bending terms alone decide the H1
            // branch.
            var axialUnity = !DoubleUtility.IsZero(tempFx)
                ? (double)(tempFx < 0
                    ? CheckCompression(shape, tempFx, lengths.KLz, lengths.KLy, lengths.KLtor, checkContrainedFTB)
                    : CheckTension(shape, tempFx))
                : 0.0;

            double unityCheck;
            string provision;
            if (shape.IsDoublySymmetric || shape.IsOnlySinglySymmetric)
            {
                // Example: axial 0.4, Mz 0.3, My 0.2 gives 0.4 + (8/9)·0.5 ≈ 0.844 (H1-1a). An
                // axial of 0.1 gives 0.05 + 0.5 = 0.55 (H1-1b).
                if ((double)axialUnity >= 0.2)
                {
                    unityCheck = axialUnity + 8.0 / 9.0 * (double)(tensionMomentUnity + compMomentUnity);
                    provision = "H1-1a";  // Axial &Bending force interaction, appropriate if ratio is greater than 0.2
                }
                else
                {
                    unityCheck = axialUnity / 2.0 + (double)(tensionMomentUnity + compMomentUnity);
                    provision = "H1-1b";  // Axial & Bending force interaction, appropriate if ratio is less than 0.2
                }
            }
            else
            {
                // Shapes that are neither doubly nor singly symmetric add the three unities
                // directly.
                unityCheck = axialUnity + tensionMomentUnity + compMomentUnity; // BiAxial Bending & Axial force interaction
                provision = "H2-1 principal";
            }

            // The three separate unities are attached so the report shows what makes up the total.
            return new CheckUnity(unityCheck, provision)
                .WithDetail("Axial Unity", axialUnity, ETUnit.UNITLESS_UNIT)
                .WithDetail("Mz Unity", tensionMomentUnity, ETUnit.UNITLESS_UNIT)
                .WithDetail("My Unity", compMomentUnity, ETUnit.UNITLESS_UNIT);
        }

        #endregion Combined

        #region Composite

        /// <summary>
        /// Composite bending capacity uses the same factor as bare-steel flexure. The web
        /// compactness check comes first and returns an error unity without computing any strength.
        /// </summary>
        public CheckUnity CheckCompositeBending(SteelShape shape, CompositeBeamParameters compositeBeam, double Mz,
            double Lb, double L, int Nstuds)
        {
            Debugging.AssertObject(compositeBeam, "compositeBeam sent to CheckCompositeBending");

            var compactError = CompositeCompactError(shape, Mz);
            if (compactError != null) return compactError;

            // With no studs the bare steel section is checked with Cb = 1 and isPositiveM = false;
            // otherwise the composite positive-moment strength is used.
            var nominalMomentStrength = Nstuds == 0
                ? FlexureEqns.Mn(shape, Lb, 1.0, false, false)
                : CompositeEqns.PositiveMn(shape, compositeBeam, L, Nstuds);
            Debugging.AssertObject(nominalMomentStrength, "Mn cannot be null");

            return new CheckUnity(Mz, mASD ? 1 / 1.67 : 0.9, nominalMomentStrength);
        }

        private static CheckUnity CompositeCompactError(SteelShape shape, double Mz)
        {
            // The web must satisfy h/tw ≤ 3.76·√(E/Fy); with Fy = 50 that is about 90.5.
            if (shape.h_tw <= 3.76 * shape.Sqrt_E_Fy) return null;
            return new CheckUnity(Mz, ETUnit.MOMENT_UNIT, "I3.2a(a)", "Section must meet referenced compactness criteria.");
        }

        public DeflectionScale CalcCompositeDeflectionScale(SteelShape shape, CompositeBeamParameters cb, double span, int Nstuds)
        {
            return CompositeEqns.DeflectionScale(shape, cb, span, Nstuds);
        }

        public CheckUnity CheckCompositeDetailing(SteelShape shape, CompositeBeamParameters cb)
        {
            return CompositeEqns.CheckCompositeDetailing(shape, cb);
        }

        private static class CompositeEqns
        {
            #region Bending
            /// <summary>
            /// The compression block comes from CalcCc, the moment from CompositeUtility, and the
            /// details from the same stud, slab and reduction helpers used elsewhere in this class.
            /// </summary>
            public static SpecCapacity PositiveMn(SteelShape shape, CompositeBeamParameters cb, double L, int Nstuds)
            {
                var (aa, ycon) = CalcCc(shape, cb, L, Nstuds);

                var Mn = CompositeUtility.MnComposite(shape, cb, aa, ycon);

                return new SpecCapacity(Mn, ETUnit.MOMENT_UNIT, "I3.2a(a)")
                    .WithDetail("Effective Studs", ETUnit.UNITLESS_UNIT, Nstuds)
                    .WithDetail("Qn", ETUnit.FORCE_UNIT, NominalStudCapacity(cb))
                    .WithDetail(new TextDetail((Nstuds < NStudsForFullComposite(shape, cb, L) ? "Partial" : "Full") + " Composite Behavior"))
                    .WithDetail("Effective slab width", ETUnit.LENGTH_SMALL_UNIT, EffectiveSlabWidth(cb, L))
                    .WithDetail("Effective slab thickness", ETUnit.LENGTH_SMALL_UNIT, EffectiveSlabThickness(cb))
                    .WithDetail("Rg", ETUnit.UNITLESS_UNIT, Rg(cb))
                    .WithDetail("Rp", ETUnit.UNITLESS_UNIT, Rp(cb));
            }

            private static (double aa, double ycon) CalcCc(SteelShape shape, CompositeBeamParameters cb, double L, int Nstuds)
            {
                var effectiveSlabWidth = EffectiveSlabWidth(cb, L);
                var slabThickness = EffectiveSlabThickness(cb);

                // The total shear connection is stud count × nominal stud strength; it is passed,
                // with slab width and thickness, to CompositeUtility.CalcCc.
                var PmaxComp = Nstuds * NominalStudCapacity(cb);
                return CompositeUtility.CalcCc(shape, cb.Fc, PmaxComp, effectiveSlabWidth, slabThickness);
            }
            #endregion Bending

            #region Deflection
            public static DeflectionScale DeflectionScale(SteelShape shape, CompositeBeamParameters compositeBeam, double span, int Nstuds)
            {
                // ΣQn is turned into an equivalent steel area by dividing by Fy, so the concrete
                // force can be placed in an all-steel moment of inertia sum.
                var fphi = Nstuds * NominalStudCapacity(compositeBeam);
                var Astud = fphi/ shape.Fy;
                var (_, cc) = CalcCc(shape, compositeBeam, span, Nstuds);

                // The concrete force acts at the slab thickness less half the second value from
                // CalcCc, measured above the top of steel.
                var ycon = compositeBeam.SlabThickness - cc / 2.0;
                var ysTemp = shape.Depth / 2.0;
                // Centroid measured from the bottom of the steel: the steel area at d/2 and the
                // stud area at d + ycon. Example: A = 10, d = 16, Astud = 5, ycon = 3 gives ybar =
                // (80 + 95)/15 ≈ 11.67.
                var ybar = (shape.Area * ysTemp + Astud * (2.0 * ysTemp + ycon)) / (shape.Area + Astud);
                // Parallel-axis sum of the steel and the equivalent area about ybar; the steel's
                // own Iz is included.
                var IStar = shape.Iz + shape.Area * Math.Pow(ybar - ysTemp, 2.0) +
                          Astud * Math.Pow(2.0 * ysTemp + ycon - ybar, 2.0);

                // Returns the ratio of bare to composite inertia. A zero or negative composite
                // inertia gives 0, so no division by zero occurs.
                var iRatio = IStar <= 0 ? 0 : shape.Iz / IStar;

                var details = MoreLinq.Enumerate(
                    new PhysicalDetail("ILB", ETUnit.INERTIA_UNIT, IStar),
                    new PhysicalDetail("Effective Studs", ETUnit.UNITLESS_UNIT, Nstuds),
                    new PhysicalDetail("ΣQn", ETUnit.FORCE_UNIT, fphi));

                return new DeflectionScale(iRatio, details);
            }
            #endregion Deflection

            #region Detailing

            /// <summary>
            /// Holds one failed detailing rule: the message and its provision label.
            /// </summary>
            private class DetailingError
            {
                public string Error { get; }
                public string CodeRef { get; }

                public DetailingError(string error, string codeRef)
                {
                    Error = error;
                    CodeRef = codeRef;
                }
            }
            
            public static CheckUnity CheckCompositeDetailing(SteelShape shape, CompositeBeamParameters cb)
            {
                // Converts the first detailing error into a CheckUnity with value 1 plus message
                // and reference; no error gives null.
                return CompositeDetailing(shape, cb).Map(check => check == null ? null : 
                    new CheckUnity(1, ETUnit.MOMENT_UNIT, check.CodeRef, check.Error));
            }

            private static DetailingError CompositeDetailing(SteelShape shape, CompositeBeamParameters cb)
            {
                // Rules are tried in a fixed order and the first failure wins, so a shape
                // yield-stress error hides any concrete, stud, channel or deck error.
                return ShapeLimits(shape) ??
                    ConcreteLimits(cb) ??
                    StudLimits(shape, cb) ??
                    ChannelLimits(shape, cb) ??
                    DeckLimits(cb);
            }

            private static DetailingError ShapeLimits(SteelShape shape)
            {
                // Steel Fy above 75 in the stored stress unit is rejected, and the limit is
                // printed in the display unit.
                return shape.Fy > 75.0 ? new DetailingError("Steel yield stress cannot exceed " +
                                 Unit.show(ETUnit.STRESS_UNIT, 75.0, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT), "I1.3") : null;
            }

            private static DetailingError ConcreteLimits(CompositeBeamParameters cb)
            {
                // The upper concrete strength limit is 10 for N150 weight and 6 otherwise; 3 is
                // the lower limit in every case.
                var maxFc = cb.ConcreteWeight == ConcreteWeight.N150 ? 10.0 : 6.0;

                if (cb.Fc < 3.0)
                    return Fc("Concrete compressive strength cannot be less than " +
                              Unit.show(ETUnit.STRESS_UNIT, 3.0, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT));
                if (cb.Fc > maxFc)
                    return Fc("Concrete compressive strength cannot exceed " +
                              Unit.show(ETUnit.STRESS_UNIT, maxFc, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT));

                return null;
            }

            private static DetailingError DeckLimits(CompositeBeamParameters cb)
            {
                // Runs before the deck switch: on a parallel deck, more than one stud per row in a
                // rib with width/height below 1.5 is rejected.
                if (cb.DeckType == MetalDeck.Parallel && cb.Studs.Nr > 1 && cb.DeckRibWidth / cb.DeckRibHeight < 1.5)
                    return new DetailingError("Stud configuration not supported for calculation of Group Factor (Rg)", "I8.2a");

                switch (cb.DeckType)
                {
                    case MetalDeck.None:
                        return null;
                    case MetalDeck.Perpendicular:
                    case MetalDeck.Parallel:
                        // Channel connectors are rejected when any metal deck is present.
                        if (cb.Studs.Type.IsChannelStud())
                            return DeckError(
                                "Composite beams with metal deck must use welded stud connectors.");
                        // Rib height above 3 and rib width below 2 are rejected before stud length
                        // and topping.
                        if (cb.DeckRibHeight > 3.0)
                            return
                                DeckError("Deck height cannot exceed " + Unit.show(ETUnit.LENGTH_SMALL_UNIT, 3.0, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT) + ".");
                        if (cb.DeckRibWidth < 2.0)
                        {
                            return
                                DeckError("Average width of concrete rib cannot be less than " +
                                          Unit.show(ETUnit.LENGTH_SMALL_UNIT, 2.0, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT) + ".");
                        }
                        // Studs must project 1.5 above the rib and the slab must extend 2 above
                        // it. Example: rib 3 with studs of 4.5 passes, 4.4 fails.
                        if (cb.Studs.Length - cb.DeckRibHeight < 1.5)
                        {
                            return
                                DeckError("Studs must extend at least " + Unit.show(ETUnit.LENGTH_SMALL_UNIT, 1.5, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT) +
                                          " above the steel deck.");
                        }
                        if (cb.SlabThickness - cb.DeckRibHeight < 2.0)
                        {
                            return
                                DeckError("The slab thickness above the steel deck cannot be less than " +
                                          Unit.show(ETUnit.LENGTH_SMALL_UNIT, 2.0, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT) + ".");
                        }
                        break;
                    default:
                        throw new IXRARIXException("added a new MetalDeck type");
                }

                return null;
            }

            private static DetailingError StudLimits(SteelShape shape, CompositeBeamParameters cb)
            {
                if (cb.Studs.Type.IsChannelStud())
                    return null;

                // The maximum stud diameter is 1.0 on a solid slab and 0.75 with deck.
                var maxStudDiameter = cb.DeckType == MetalDeck.None ? 1.0 : 0.75;
                if (cb.Studs.Diameter > maxStudDiameter)
                    return new DetailingError("Stud diameter cannot exceed " +
                                              Unit.show(ETUnit.LENGTH_SMALL_UNIT, maxStudDiameter, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT) + ".", "I8.1");

                // The diameter to flange thickness limit applies only when more than one stud is
                // placed per row.
                if (cb.Studs.Nr > 1 && cb.Studs.Diameter > 2.5 * shape.Tf)
                    return new DetailingError("Stud diameter cannot exceed 2.5 times the base metal thickness",
                        "I8.1");

                if (cb.Studs.Length < 4 * cb.Studs.Diameter)
                    return new DetailingError("Stud length cannot be less than 4 times the stud diameter", "I8.2");
                if (cb.SlabThickness - cb.Studs.Length < 0.5)
                    return
                        new DetailingError("Stud cover cannot be less than " +
                                           Unit.show(ETUnit.LENGTH_SMALL_UNIT, 0.5, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT) + ".", "I8.2");

                // The largest spacing is min(8·effective slab thickness, 36), so for a 4 effective
                // slab it is 32. Spacings of zero or less are ignored by both spacing checks.
                var maxSpacingLimit = Math.Min(8 * EffectiveSlabThickness(cb), 36);
                if (cb.Studs.Spacings.Where(s => s > 0).Any(s => s > maxSpacingLimit))
                    return
                        new DetailingError("Stud spacing cannot exceed " +
                                           Unit.show(ETUnit.LENGTH_SMALL_UNIT, maxSpacingLimit, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT),
                            "I8.2d");

                // The minimum spacing is 4 diameters on perpendicular deck and 6 otherwise; 0.75
                // studs on a solid slab need 4.5.
                var minLongSpacingLimit = cb.DeckType == MetalDeck.Perpendicular ? 4 * cb.Studs.Diameter : 6 * cb.Studs.Diameter;
                if (cb.Studs.Spacings.Where(s => s > 0).Any(s => s < minLongSpacingLimit))
                    return
                        new DetailingError("Stud spacing cannot be less than " +
                                           Unit.show(ETUnit.LENGTH_SMALL_UNIT, minLongSpacingLimit, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT),
                            "I8.2d");

                var transSpacing = 4.0 * cb.Studs.Diameter;
                // The row width uses a transverse pitch of 4·d. Example: Nr = 2, d = 0.75 gives 3
                // + 0.75 = 3.75, which must fit the flange width and, on a parallel deck, the rib
                // width.
                var studWidth = (cb.Studs.Nr - 1) * transSpacing + cb.Studs.Diameter;
                if (studWidth > shape.Width)
                    return new DetailingError("Studs do not fit transversely on the beam.", "I8.2d");
                if (cb.DeckType == MetalDeck.Parallel && studWidth > cb.DeckRibWidth)
                    return new DetailingError("Studs do not fit transversely within the deck ribs.", "I8.2d");
                return null;
            }

            private static DetailingError ChannelLimits(SteelShape shape, CompositeBeamParameters cb)
            {
                if (!cb.Studs.Type.IsChannelStud())
                    return null;

                // Channels use the same maximum spacing rule as studs, but no minimum spacing
                // rule.
                var maxSpacingLimit = Math.Min(8.0 * EffectiveSlabThickness(cb), 36); 
                if (cb.Studs.Spacings.Where(s => s > 0).Any(s => s > maxSpacingLimit))
                    return
                        new DetailingError("Channel spacing cannot exceed " +
                            Unit.show(ETUnit.LENGTH_SMALL_UNIT, maxSpacingLimit, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT), "I8.2d");

                if (cb.Studs.Length > shape.Width)
                    return
                        new DetailingError("The channel length cannot exceed the flange width.", "I3.2");

                // The channel depth for the cover rule comes from the connector type. A C45 is 4
                // deep, so a 4.5 slab passes and a 4.4 slab fails.
                if (cb.SlabThickness - ChannelDepth() < 0.5)
                    return
                        new DetailingError("Channel cover cannot be less than " +
                                           Unit.show(ETUnit.LENGTH_SMALL_UNIT, 0.5, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT) + ".", "I8.2");
                return null;

                // Local function reading cb.Studs.Type; only the three channel types are accepted.
                double ChannelDepth()
                {
                    switch (cb.Studs.Type)
                    {
                        case Stud.C34:
                            return 3.0;
                        case Stud.C45:
                            return 4.0;
                        case Stud.C56:
                            return 5.0;
                        default:
                            throw new IXRARIXException("bad stud type in channel stud properties function.");
                    }
                }
            }

            private static DetailingError Fc(string error)
            {
                return new DetailingError(error, "I1.3");
            }

            private static DetailingError DeckError(string error)
            {
                return new DetailingError(error, "I3.2c");
            }
            #endregion Detailing

            #region Computations
            private static double NominalStudCapacity(CompositeBeamParameters compositeBeam)
            {
                // √(fc·Ec) scales the concrete-governed strength of both connector kinds.
                var sqrtFcEc = Math.Sqrt(compositeBeam.Fc * compositeBeam.ConcreteModulus);
                if (compositeBeam.Studs.Type.IsChannelStud())
                {
                    var (a, t) = ChannelStudProperties();
                    // Channel strength is 0.3·(t + 0.5·a)·length·√(fc·Ec), with a and t looked up
                    // by connector type.
                    return 0.3 * (t + 0.5 * a) * compositeBeam.Studs.Length * sqrtFcEc;
                }
                // π/4·d², the area of a round stud shank.
                var Asc = 0.7853981633974483 * Math.Pow(compositeBeam.Studs.Diameter, 2);
                var rg = Rg(compositeBeam);
                var rp = Rp(compositeBeam);
                // Headed studs take the smaller of concrete crushing and stud tensile strength
                // reduced by Rg and Rp.
                return Math.Min(0.5 * Asc * sqrtFcEc,
                    rg * rp * Asc * compositeBeam.Studs.Fu);

                (double a, double t) ChannelStudProperties()
                {
                    switch (compositeBeam.Studs.Type)
                    {
                        case Stud.C34:
                            return (.170, .273);
                        case Stud.C45:
                            return (.184, .296);
                        case Stud.C56:
                            return (.190, .320);
                        default:
                            throw new IXRARIXException("bad stud type in channel stud properties function.");
                    }
                }
            }

            private static double Rg(CompositeBeamParameters cb)
            {
                switch (cb.DeckType)
                {
                    case MetalDeck.None:
                        return 1.0;
                    case MetalDeck.Perpendicular:
                        // Perpendicular deck: 1 stud per rib gives 1.0, 2 give 0.85, 3 or more
                        // give 0.7.
                        return cb.Studs.Nr >= 3 ? 0.7 : cb.Studs.Nr == 2 ? 0.85 : 1.0;
                    case MetalDeck.Parallel:
                        // Parallel deck: a rib width/height below 1.5 gives 0.85.
                        return (cb.DeckRibWidth / cb.DeckRibHeight < 1.5) ? 0.85 : 1.0;
                    default:
                        throw new IXRARIXException("Added a new MetalDeck type?");
                }
            }

            private static double Rp(CompositeBeamParameters cb)
            {
                switch (cb.DeckType)
                {
                    case MetalDeck.None:
                        return 0.75;
                    case MetalDeck.Perpendicular:
                        // Perpendicular deck reduces Rp from 0.75 to 0.6 when the stud's
                        // mid-height distance is below 2.
                        return cb.Studs.EMidHt < 2 ? 0.6 : 0.75;
                    case MetalDeck.Parallel:
                        return 0.75;
                    default:
                        throw new IXRARIXException("Added a new MetalDeck type?");
                }
            }

            private static int NStudsForFullComposite(SteelShape shape, CompositeBeamParameters cb, double L)
            {
                // Full composite force is the lesser of steel yield A·Fy and slab crushing
                // 0.85·fc·b·t.
                var Pmax = Math.Min(shape.Area * shape.Fy, 0.85 * cb.Fc * EffectiveSlabWidth(cb, L) * EffectiveSlabThickness(cb));
                var studCapacity = NominalStudCapacity(cb);
                // Rounded up. Example: Pmax = 500 and Qn = 21 gives 23.8, so 24 studs are needed
                // for full behaviour.
                return (int)Math.Ceiling(Pmax / studCapacity);
            }

            private static double EffectiveSlabWidth(CompositeBeamParameters cb, double L)
            {
                // The width is min(L/4, beam spacing). Spandrels take half of that plus min(edge
                // distance, L/8). Example: L = 360, spacing 120, edge 6 gives 90 inside and 45 + 6
                // = 51 as spandrel.
                var flangeVar = Math.Min(L / 4, cb.BeamSpacing);
                return cb.IsSpandrel ? 0.5 * flangeVar + Math.Min(cb.EdgeDistance, L / 8) : flangeVar;
            }

            private static double EffectiveSlabThickness(CompositeBeamParameters cb)
            {
                // The concrete depth counted: the full slab with no deck, the topping only over
                // perpendicular deck, and half the rib height removed over parallel deck.
                switch (cb.DeckType)
                {
                    case MetalDeck.None:
                        return cb.SlabThickness;
                    case MetalDeck.Perpendicular:
                        return cb.SlabThickness - cb.DeckRibHeight;
                    case MetalDeck.Parallel:
                        return cb.SlabThickness - 0.5 * cb.DeckRibHeight;
                    default:
                        throw new IXRARIXException("Added a new MetalDeck type?");
                }
            }
            #endregion Computations
        }

        #endregion Composite

        #region Seismic

        public CheckUnity CheckSeismicCompact(SteelShape shape, SteelParameters sp, bool hasFlexure, double Pu, Framing framing)
        {
            // The compression ratio inside the limits uses 1/1.67 (ASD) or 0.9 (LRFD) as the
            // factor on the yield load.
            return SeismicEqns.CheckSeismicCompact(shape, sp, framing, mASD ? 1 / 1.67 : 0.9, Pu);
        }

        private static class SeismicEqns
        {
            public static CheckUnity CheckSeismicCompact(SteelShape shape, SteelParameters sp, Framing framing, double phi, double Pu)
            {
                // Returns null, meaning no check, when ductility is Not or the shape is a circle;
                // this also keeps circles from reaching the Lambda functions, which throw for
                // them.
                if (sp.SeismicDuctility == SeismicDuctility2010.Not
                    || shape.Type == SteelShape.ShapeType.Circle) return null;

                var lambdaFlange = GetLambda(shape, sp, framing, phi, Pu, true);
                var lambdaWeb = GetLambda(shape, sp, framing, phi, Pu, false);

                var bft = shape.b_t; // flange is defined as b/t in AISC manual
                // Double angles with zero spacing use Depth/Tw as the web ratio; every other shape
                // uses the stored h_tw.
                var hw = shape.Shape is IDoubleAngle && DoubleUtility.IsZero(((IDoubleAngle)shape.Shape).Spacing)
                    ? shape.Depth / shape.Tw // double angle with all edges is defined as h_t in AISC manual
                    : shape.h_tw; // anything else is h/t

                // Flange and web are checked separately, the worse is returned, and the material
                // Ry is attached.
                return CheckUnityComparer.Worst(Build(bft, lambdaFlange), Build(hw, lambdaWeb))
                    .WithDetail("Ry", sp.MaterialRy, ETUnit.UNITLESS_UNIT);
            }

            private static double GetLambda(SteelShape shape, SteelParameters sp, Framing framing, double phi, double Pu, bool wantFlange)
            {
                return sp.SeismicDuctility == SeismicDuctility2010.Highly
                    ? LambdaHD(shape, framing, phi, Pu, wantFlange)
                    : LambdaMD(shape, framing, phi, Pu, wantFlange);
            }

            private static double LambdaHD(SteelShape shape, Framing framing, double phi, double Pu, bool wantFlange)
            {
                var root = Math.Sqrt(shape.E / shape.Fy);
                switch (shape.Type)
                {
                    case SteelShape.ShapeType.Channel:
                    case SteelShape.ShapeType.IShape:
                        // HP shapes use fixed multipliers for flange and web, not the
                        // axial-load-dependent web rule.
                        if (shape.IsHP)
                        {
                            return wantFlange ? 0.45 * root : 0.94 * root;
                        }
                        if (wantFlange) return 0.30 * root;
                        if (framing == Framing.Bracing) return 1.49 * root;
                        var Pn = shape.Fy * shape.Area;
                        // Ca = |Pu|/(φ·Fy·A). Example with √(E/Fy) = 24.08: Ca = 0.1 gives
                        // 2.45·24.08·0.907 ≈ 53.5; Ca = 0.3 gives max(0.77·24.08·2.63, 1.49·24.08)
                        // ≈ 48.8.
                        var Ratio = Math.Abs(Pu) / (phi * Pn);
                        if (Ratio > 0.125)
                            return Math.Max(0.77 * root * (2.93 - Ratio), 1.49 * root);

                        return 2.45 * root * (1 - 0.93 * Ratio);
                    case SteelShape.ShapeType.RectangularTube:
                        return 0.55 * root;
                    case SteelShape.ShapeType.Pipe:
                        return 0.038 * shape.E / shape.Fy;
                    case SteelShape.ShapeType.Angle:
                    case SteelShape.ShapeType.DoubleAngle:
                    case SteelShape.ShapeType.Tee:
                    case SteelShape.ShapeType.Rectangle:
                        return 0.30 * root;
                    case SteelShape.ShapeType.Circle:
                        throw new IXRARIXException("circle in LambdaHD");
                    default:
                        throw new ArgumentOutOfRangeException(nameof(shape.Type), Resources.AddedANewEnumValue, nameof(SteelShape.ShapeType));
                }
            }

            private static double LambdaMD(SteelShape shape, Framing framing, double phi, double Pu, bool wantFlange)
            {
                var root = Math.Sqrt(shape.E / shape.Fy);
                switch (shape.Type)
                {
                    case SteelShape.ShapeType.Channel:
                    case SteelShape.ShapeType.IShape:
                        if (shape.IsHP)
                        {
                            // HP shapes in moderately ductile members get a limit of 1e30, so
                            // their ratios always pass.
                            return 1e30;
                        }
                        if (wantFlange) return 0.38 * root;
                        if (framing == Framing.Bracing) return 1.49 * root;
                        var Pn = shape.Fy * shape.Area;
                        var Ratio = Math.Abs(Pu) / (phi * Pn);
                        if (Ratio > 0.125)
                            return Math.Max(1.12 * root * (2.33 - Ratio), 1.49 * root);

                        // Example with √(E/Fy) = 24.08 and Ca = 0.1: 3.76·24.08·0.725 ≈ 65.6;
                        // above Ca = 0.125 the result is floored at 1.49·24.08 ≈ 35.9.
                        return 3.76 * root * (1 - 2.75 * Ratio);
                    case SteelShape.ShapeType.RectangularTube:
                        return 0.64 * root;
                    case SteelShape.ShapeType.Pipe:
                        return 0.044 * shape.E / shape.Fy;
                    case SteelShape.ShapeType.Angle:
                    case SteelShape.ShapeType.DoubleAngle:
                    case SteelShape.ShapeType.Tee:
                    case SteelShape.ShapeType.Rectangle:
                        return 0.38 * root;
                    case SteelShape.ShapeType.Circle:
                        throw new IXRARIXException("circle in LambdaHD");
                    default:
                        throw new ArgumentOutOfRangeException(nameof(shape.Type), Resources.AddedANewEnumValue, nameof(SteelShape.ShapeType));
                }
            }

            private static CheckUnity Build(double lambda, double limit)
            {
                // Each seismic check pairs the actual ratio with its limit under the Table D1.1
                // Seismic label; CheckUnityComparer.Worst picks between flange and web.
                return new CheckUnity(lambda, limit, ETUnit.UNITLESS_UNIT, "Table D1.1 Seismic");
            }
        }

        #endregion Seismic
   }
}
