/*
 * Computes AISC-style capacity checks for steel members under shear, axial force, bending,
 * combined axial and bending, and seismic width-to-thickness limits, and returns CheckUnity
 * results that pair a demand with a resistance factor and a nominal capacity. The two shared
 * instances, ASD and LRFD, differ only in the mASD flag, which chooses between 1/Ω and φ for each
 * check. Public check methods route to nested static classes: AxialEqns2016 gives the compression
 * Pn, FlexureEqns2016 gives Mn, ShearEqns2016 gives Vn and SeismicEqns2016 gives the compactness
 * limits. Tension, torsion and composite checks are forwarded to the matching AISC2010Spec
 * instance. Each nested class switches on ShapeType, builds candidate SpecCapacity values tagged
 * with equation labels and intermediate details, and has SpecCapacityComparer.Controlling reduce
 * them to one governing value.
 */
using System;
using System.Linq;
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Properties;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Shapes;
using IXRARIX.Design.Members.Model;
using IXRARIX.Design.Results;
using static IXRARIX.Design.Members.Steel.SteelShape;

namespace IXRARIX.Design.Members.Steel;
// MoreLinq's MaxBy, MinBy, Max and Min rather than System.Linq's
using IXRARIX.Core.Utility;
/// <summary>
/// Implements ISteelSpec with no mutable state, so the two static instances can be shared freely
/// across checks.
/// </summary>
public class AISC2016Spec : ISteelSpec
{
    /// <summary>
    /// The constructor is private, so these two fields are the only instances; callers choose the
    /// design method by picking ASD or LRFD.
    /// </summary>
    public static readonly AISC2016Spec ASD = new (bASD: true), LRFD = new (bASD: false);

    /// <summary>
    /// When true, every factor is the reciprocal of a safety factor Ω; when false, it is the LRFD
    /// φ.
    /// </summary>
    private readonly bool mASD;

    private AISC2016Spec(bool bASD) => mASD = bASD;

    #region Shear

    /// <summary>
    /// Strong and weak shear for all non-angle shapes go through ShearEqns2016.Vn, which dispatches
    /// on shape type.
    /// </summary>
    public CheckUnity CheckShear(SteelShape shape, double shearForce, bool isWeak)
        => ShearUnity(shape, shearForce, isWeak, ShearEqns2016.Vn);

    /// <summary>
    /// For angles the boolean means the geometric Y direction rather than the weak axis; it is
    /// passed in the isWeak slot and read by Vn_Angle as the leg choice.
    /// </summary>
    public CheckUnity CheckShearAngle(SteelShape angle, double shearForce, bool isGeoYDirection)
    {
        Debugging.AssertCondition(angle.Type == SteelShape.ShapeType.Angle, "Non-Angle sent to CheckShearAngle");
        return ShearUnity(angle, shearForce, isGeoYDirection, ShearEqns2016.Vn_Angle);
    }

    /// <summary>
    /// The Vn delegate lets the general and the angle shear paths share one factor lookup and one
    /// CheckUnity construction.
    /// </summary>
    private CheckUnity ShearUnity(SteelShape shape, double shearForce, bool isWeak, Func<SteelShape, bool, SpecCapacity> Vn)
        => new (shearForce, GetPhi(shape, isWeak), Vn(shape, isWeak));

    /// <summary>
    /// ASD turns Ω into a multiplier by taking its reciprocal, so Ω = 1.67 gives about 0.599, while
    /// a qualifying rolled I-shape in strong-axis shear gives Ω = 1.5, that is 0.667, against φ =
    /// 1.0 in LRFD.
    /// </summary>
    private double GetPhi(SteelShape shape, bool isWeak)
        => mASD ? 1 / ShearEqns2016.OmegaShear(shape, isWeak) : ShearEqns2016.PhiShear(shape, isWeak);
    #endregion

    #region Axial
    /// <summary>
    /// Tension is not recomputed here; the 2010 instance with the same ASD or LRFD choice supplies
    /// the result.
    /// </summary>
    public CheckUnity CheckTension(SteelShape shape, double tensionForce)
        => mASD ? AISC2010Spec.ASD.CheckTension(shape, tensionForce) : AISC2010Spec.LRFD.CheckTension(shape, tensionForce);
    /// <summary>
    /// The factor is 1/1.67 ≈ 0.599 in ASD or 0.90 in LRFD; KLz and KLy become KL1 and KL2 in
    /// AxialEqns2016.Pn, where each shape type pairs them with its own radii of gyration.
    /// </summary>
    public CheckUnity CheckCompression(SteelShape shape, double compressionForce, double KLz, double KLy, double KLtor,
                                       bool checkConstrainedFTB)
        => new (compressionForce, mASD ? 1 / 1.67 : 0.90, AxialEqns2016.Pn(shape, KLz, KLy, KLtor, checkConstrainedFTB));

    #endregion

    #region Bending
    /// <summary>
    /// Strong-axis bending takes the caller's Cb, which CheckCombined may already have scaled for
    /// axial tension.
    /// </summary>
    public CheckUnity CheckStrongBending(SteelShape shape, double Mz, double Fx, double Lb, double Cb) => CheckBending(shape, Mz, Lb, Cb, isWeak: false);

    /// <summary>
    /// Weak-axis bending always uses Cb = 1.
    /// </summary>
    public CheckUnity CheckWeakBending(SteelShape shape, double My, double Fx, double Lb) => CheckBending(shape, My, Lb, Cb: 1, isWeak: true);

    private CheckUnity CheckBending(SteelShape shape, double M, double Lb, double Cb, bool isWeak)
    {
        // The sign of M picks the positiveM branch, which selects the compression and tension
        // section moduli and tee stem orientation; a moment of exactly zero is treated as
        // negative.
        SpecCapacity Mn = FlexureEqns2016.Mn(shape, Lb, Cb, isWeak, M > 0);

        // Flexure paths return a SpecCapacity, which may carry an error message instead of a
        // value; the assert only guards against null.
        Debugging.AssertObject(Mn, "Mn cannot be null");
        // Same factor as compression: 1/1.67 for ASD, 0.90 for LRFD.
        return new CheckUnity(M, mASD ? 1 / 1.67 : 0.90, Mn);
    }
    /// <summary>
    /// Mmax is the absolute maximum moment and MA, MB, MC are the moments at the quarter, mid and
    /// three-quarter points; signs are discarded because every term is taken as an absolute value.
    /// </summary>
    public double CalculateCb(SteelShape shape,
                              double Mmax,   //absolute maximum
                              double MA,
                              double MB,
                              double MC,
                              bool isReverseCurvature)
    {
        // Uses the non-short-circuit & on two plain booleans, so both operands are read; the
        // result matches &&.
        if (shape.IsOnlySinglySymmetric & isReverseCurvature)// singly symmetric in reverse curvature is always 1.
        { return 1; }

        // Example: uniform moment 100 at all four points gives 1250 / (250 + 300 + 400 + 300) =
        // 1.0; Mmax = 100 with MA = 25, MB = 50, MC = 75 gives 1250 / 750 ≈ 1.67. When all four
        // moments are zero the 0/0 case is avoided and 1 is returned, and any result below 1 is
        // raised to 1.
        return MoreLinq.Enumerate(Mmax, MA, MB, MC).Any(DoubleUtility.NotZero)
                   ? (12.5 * Math.Abs(Mmax) / (2.5 * Math.Abs(Mmax) + 3 * Math.Abs(MA) + 4 * Math.Abs(MB) + 3 * Math.Abs(MC)))
                        .Map(cb => Math.Max(cb, 1))
                   : 1;
    }
    #endregion

    #region CombinedAxialAndBending
    /// <summary>
    /// Builds the individual axial, strong and weak bending unities first, then combines them with
    /// an interaction equation chosen by symmetry and axial ratio. Positive Fx is tension and
    /// negative Fx is compression.
    /// </summary>
    public CheckUnity CheckCombined(SteelShape shape, double Fx, double Mz, double My, BracingLengths lengths, double Cbz, bool checkConstrainedFTB)
    {
        // Only tension on a doubly or singly symmetric shape with a positive weak-axis length
        // raises Cbz; compression, unsymmetric shapes and Ly of zero leave it unchanged.
        if (Fx > 0 && (shape.IsDoublySymmetric || shape.IsOnlySinglySymmetric) && lengths.Ly > 0.0)
        {
            // Pey is the Euler load about y from Ly. Example: E = 29000, Iy = 100, Ly = 240 gives
            // π² × 29000 × 100 / 57600 ≈ 497.
            double Pey = Math.Pow(Math.PI, 2) * shape.E * shape.Iy / Math.Pow(lengths.Ly, 2),
                   factor = mASD ? 1.6 : 1.0;

            // Example with the Pey above in LRFD and Fx = 100: R = sqrt(1 + 100 / 497) ≈ 1.10, so
            // Cbz grows by about ten percent; the ASD factor of 1.6 raises the same force's
            // effect.
            double R = Math.Sqrt(1 + factor * Fx / Pey);

            Cbz *= R;
        }

        // A zero force or moment contributes 0 without running its check, which also skips the
        // throws some shape paths raise. Each CheckUnity is cast to double to get its unity ratio.
        // Weak bending uses Ly as its unbraced length.
        double unityMz = DoubleUtility.IsZero(Mz) ? 0.0 : (double)CheckStrongBending(shape, Mz, Fx, lengths.Lbz, Cbz),
               unityMy = DoubleUtility.IsZero(My) ? 0.0 : (double)CheckWeakBending(shape, My, Fx, lengths.Ly),
               unityP = DoubleUtility.IsZero(Fx) ? 0.0 : (double)(Fx < 0.0 ? CheckCompression(shape, Fx, lengths.KLz, lengths.KLy, lengths.KLtor, checkConstrainedFTB) : CheckTension(shape, Fx));

        // value and reference are set in exactly one of the three branches below.
        double value;
        string reference;
        // Shapes that are neither doubly nor singly symmetric take the plain sum of the three
        // unities.
        if (!shape.IsDoublySymmetric && !shape.IsOnlySinglySymmetric)
        {
            double unityT = unityP + unityMz + unityMy;
            reference = "H2-1 principal";
            value = unityT;
        }
        else if (unityP < 0.2)
        {
            // Low axial branch, used for unityP below 0.2. Example: unityP = 0.1, unityMz = 0.5,
            // unityMy = 0.2 gives 0.05 + 0.7 = 0.75.
            double unity = unityP/2.0 + (unityMz + unityMy);
            reference = "H1-1b";
            value = unity;
        }
        else
        {
            // High axial branch. Example: unityP = 0.4 with moment unities summing to 0.5 gives
            // 0.4 + 0.444 ≈ 0.844.
            double unity = unityP + (8.0/9) * (unityMz + unityMy);
            reference = "H1-1a";
            value = unity;
        }

        // This result carries no separate factor or capacity, only the combined value and its
        // equation label; the three component unities are attached as unitless details for
        // reporting.
        return new CheckUnity(value, reference).WithDetail("Axial Unity", unityP, ETUnit.UNITLESS_UNIT)
                                               .WithDetail("Mz Unity", unityMz, ETUnit.UNITLESS_UNIT)
                                               .WithDetail("My Unity", unityMy, ETUnit.UNITLESS_UNIT);
    }

    /// <summary>
    /// Torsion interaction is delegated unchanged to the 2010 instance of the same design method.
    /// </summary>
    public CheckUnity CheckCombinedTorsion(SteelShape shape,
                                           double unityP,
                                           double unityMz,
                                           double unityMy,
                                           double unityVz,
                                           double unityVy,
                                           double Tx,
                                           double? phi1,
                                           double? phi2,
                                           double? phi3,
                                           double L)
        => mASD ? AISC2010Spec.ASD.CheckCombinedTorsion(shape, unityP, unityMz, unityMy, unityVz, unityVy, Tx, phi1, phi2, phi3, L)
                : AISC2010Spec.LRFD.CheckCombinedTorsion(shape, unityP, unityMz, unityMy, unityVz, unityVy, Tx, phi1, phi2, phi3, L);

    /// <summary>
    /// Torsional shear is delegated unchanged to the 2010 instance of the same design method.
    /// </summary>
    public CheckUnity CheckTorsionShear(SteelShape shape, double Tx, double? phi1, double? phi3, double L)
        => mASD ? AISC2010Spec.ASD.CheckTorsionShear(shape, Tx, phi1, phi3, L)
                : AISC2010Spec.LRFD.CheckTorsionShear(shape, Tx, phi1, phi3, L);

    /// <summary>
    /// Torsional normal stress is delegated unchanged to the 2010 instance of the same design
    /// method.
    /// </summary>
    public CheckUnity CheckTorsionNormal(SteelShape shape, double phi2) 
        => mASD ? AISC2010Spec.ASD.CheckTorsionNormal(shape, phi2)
                : AISC2010Spec.LRFD.CheckTorsionNormal(shape, phi2);

    #endregion

    #region Composite

    /// <summary>
    /// Composite beam bending follows the ASD or LRFD choice through the 2010 instance.
    /// </summary>
    public CheckUnity CheckCompositeBending(SteelShape shape, CompositeBeamParameters compositeBeam, double Mz, double Lb, double L, int Nstuds)
        => mASD ? AISC2010Spec.ASD.CheckCompositeBending(shape, compositeBeam, Mz, Lb, L, Nstuds)
                : AISC2010Spec.LRFD.CheckCompositeBending(shape, compositeBeam, Mz, Lb, L, Nstuds);
    /// <summary>
    /// Deflection scaling always uses the LRFD 2010 instance, whichever design method this instance
    /// represents.
    /// </summary>
    public DeflectionScale CalcCompositeDeflectionScale(SteelShape shape, CompositeBeamParameters cb, double span, int Nstuds)
        => AISC2010Spec.LRFD.CalcCompositeDeflectionScale(shape, cb, span, Nstuds);

    /// <summary>
    /// Composite detailing also always uses the LRFD 2010 instance.
    /// </summary>
    public CheckUnity CheckCompositeDetailing(SteelShape shape, CompositeBeamParameters cb)
        => AISC2010Spec.LRFD.CheckCompositeDetailing(shape, cb);

    #endregion
    #region Seismic

    /// <summary>
    /// The same 1/1.67 or 0.9 factor is handed to the seismic code, where it scales the axial ratio
    /// for I-shape and channel web limits.
    /// </summary>
    public CheckUnity CheckSeismicCompact(SteelShape shape, SteelParameters sp, bool hasFlexure, double Pu, Framing framing)
        => SeismicEqns2016.CheckSeismicCompact(shape, sp, framing, (mASD ? 1 / 1.67 : 0.9), Pu);

    #endregion

    #region EquationsByRefernce

    /// <summary>
    /// Compression capacity per shape type. Each path finds elastic buckling stresses Fe, converts
    /// them to critical stresses with Fcr_E3, multiplies by gross area, adds a local buckling case
    /// through an effective area, and lets Controlling pick the governing force.
    /// </summary>
    private static class AxialEqns2016
    {
        private const double Infinity = double.PositiveInfinity;
        /// <summary>
        /// KL1 and KL2 are effective lengths about the two axes; Rectangle and Circle share the
        /// solid path, and any unlisted shape type throws.
        /// </summary>
        public static SpecCapacity Pn(SteelShape shape, double KL1, double KL2, double KLtor, bool checkConstrainedFTB)
        {
            switch (shape.Type)
            {
                case ShapeType.IShape:          return Pn_IShape(shape, KL1, KL2, KLtor, checkConstrainedFTB);
                case ShapeType.Channel:         return Pn_Channel(shape, KL1, KL2, KLtor);
                case ShapeType.RectangularTube: return Pn_RectangularTube(shape, KL1, KL2);
                case ShapeType.Pipe:            return Pn_Pipe(shape, KL1, KL2);
                case ShapeType.DoubleAngle:
                case ShapeType.Tee:             return Pn_TeeOr2L(shape, KL1, KL2, KLtor);
                case ShapeType.Angle:           return Pn_Angle(shape, KL1, KL2, KLtor);
                case ShapeType.Rectangle:
                case ShapeType.Circle:          return Pn_SolidShape(shape, KL1, KL2);

                default: throw new ArgumentOutOfRangeException(nameof(shape.Type), string.Format(Resources.AddedANewEnumValue, nameof(ShapeType)));
            }
        }

        #region Shapes

        /// <summary>
        /// I-shapes combine four cases: flexural buckling, torsional buckling, the optional
        /// constrained-axis case, and local buckling using the effective area at the governing Fcr.
        /// </summary>
        private static SpecCapacity Pn_IShape(SteelShape shape, double KL1, double KL2, double KLtor, bool checkConstrainedFTB)
        {
            (double ryAdj, double rxAdj) = GetSlenderness(shape, KL1, KL2);

            // Taking the larger slenderness ratio gives the smaller Euler stress, so only the
            // weaker axis is checked.
            SpecCapacity fe = Fe_Euler(shape.E, Math.Max(ryAdj, rxAdj));
            // An error in Fe is returned as a force-unit error right away, so later steps never
            // read an error's Capacity.
            if(fe.Error != null) { return ForceCapacity(fe, shape); }
            // The Fe value is kept as a detail so reports show the stress that fed E3.
            SpecCapacity fcrFlexural = Fcr_E3(shape, fe.Capacity).WithDetail(Fe(fe));
            SpecCapacity FTB = ForceCapacity(fcrFlexural, shape);

            SpecCapacity e4 = E4_FeDoublySymmetric(shape, KLtor);
            if(e4.Error != null) { return ForceCapacity(e4, shape); }
            SpecCapacity fcrTorsional = Fcr_E3(shape, e4.Capacity).WithDetail(Fe(e4));

            SpecCapacity FTBdetail = ForceCapacity(fcrTorsional, shape);
            // Returns null when the caller did not ask for the constrained-axis check.
            SpecCapacity CFTB = ConstrainedAxisFTB(shape, KLtor, checkConstrainedFTB);

            // The governing of the two critical stresses feeds the effective area, so local
            // buckling is evaluated at the lower stress.
            SpecCapacity E3_Fcr = SpecCapacityComparer.Controlling(fcrFlexural, fcrTorsional);
            double ae = LocalBucklingArea(shape, E3_Fcr.Capacity);

            // When the section has no slender elements, Ae equals the gross area and this case
            // equals the lower of FTB and FTBdetail.
            SpecCapacity el = Pn_E7(E3_Fcr, ae);

            // Null candidates, such as an unrequested CFTB, are passed through to Controlling with
            // the rest.
            return SpecCapacityComparer.Controlling(FTB, FTBdetail, CFTB, el);
        }

        /// <summary>
        /// Channels follow the I-shape path without the constrained-axis case and use the singly
        /// symmetric coupled formula, with the first slenderness ratio taken as the symmetry axis.
        /// </summary>
        private static SpecCapacity Pn_Channel(SteelShape shape, double KL1, double KL2, double KLtor)
        {
            (double ryAdj, double rxAdj) = GetSlenderness(shape, KL1, KL2);
            SpecCapacity fe = Fe_Euler(shape.E, Math.Max(ryAdj, rxAdj));
            if(fe.Error != null) { return ForceCapacity(fe, shape); }
            SpecCapacity fcrFlexural = Fcr_E3(shape, fe.Capacity).WithDetail(Fe(fe));

            SpecCapacity FTB = ForceCapacity(fcrFlexural, shape);

            // Cw is required before any torsional work; a missing value throws rather than
            // returning an error capacity.
            if (!shape.Cw.HasValue) { throw new IXRARIXException("The steel shape must have a positive value for Cw."); }
            SpecCapacity e4 = E4_FeSinglySymmetric(shape, ryAdj, KLtor);
            if(e4.Error != null) { return ForceCapacity(e4, shape); }
            SpecCapacity fcrTorsional = Fcr_E3(shape, e4.Capacity).WithDetail(Fe(e4));
            SpecCapacity FTBdetail = ForceCapacity(fcrTorsional, shape);

            SpecCapacity E3_Fcr = SpecCapacityComparer.Controlling(fcrFlexural, fcrTorsional);
            double ae = LocalBucklingArea(shape, E3_Fcr.Capacity);

            SpecCapacity el = Pn_E7(E3_Fcr, ae);

            return SpecCapacityComparer.Controlling(FTB, FTBdetail, el);
        }

        /// <summary>
        /// Rectangular tubes check only flexural buckling and local buckling; no torsional case is
        /// built.
        /// </summary>
        private static SpecCapacity Pn_RectangularTube(SteelShape shape, double KL1, double KL2)
        {
            (double ryAdj, double rxAdj) = GetSlenderness(shape, KL1, KL2);
            SpecCapacity fe = Fe_Euler(shape.E, Math.Max(ryAdj, rxAdj));
            if(fe.Error != null) { return ForceCapacity(fe, shape); }
            SpecCapacity fcrFlexural = Fcr_E3(shape, fe.Capacity).WithDetail(Fe(fe));
            SpecCapacity FTB = ForceCapacity(fcrFlexural, shape);

            // Despite its name, le holds the effective area used in E7.
            double le = LocalBucklingArea(shape, fcrFlexural.Capacity);
            SpecCapacity el = Pn_E7(fcrFlexural, le);

            return SpecCapacityComparer.Controlling(FTB, el);
        }

        /// <summary>
        /// Pipes follow the tube path, but AePipe ignores Fcr and reduces area from D/t alone.
        /// </summary>
        private static SpecCapacity Pn_Pipe(SteelShape shape, double KL1, double KL2)
        {
            (double ryAdj, double rxAdj) = GetSlenderness(shape, KL1, KL2);
            SpecCapacity fe = Fe_Euler(shape.E, Math.Max(ryAdj, rxAdj));
            if(fe.Error != null) { return ForceCapacity(fe, shape); }
            SpecCapacity fcrFlexural = Fcr_E3(shape, fe.Capacity).WithDetail(Fe(fe));
            SpecCapacity FTB = ForceCapacity(fcrFlexural, shape);

            double ae = LocalBucklingArea(shape, fcrFlexural.Capacity);
            SpecCapacity el = Pn_E7(fcrFlexural, ae);

            return SpecCapacityComparer.Controlling(FTB, el);
        }

        /// <summary>
        /// GetSlenderness_Tand2L orders the ratios so the second is about the axis of symmetry,
        /// which then drives the coupled flexural-torsional formula.
        /// </summary>
        private static SpecCapacity Pn_TeeOr2L(SteelShape shape, double KL1, double KL2, double KLtor)
        {
            (double firstSlendernessRatio, double symmetrySlendernessRatio) = GetSlenderness_Tand2L(shape, KL1, KL2);

            SpecCapacity fe = Fe_Euler(shape.E, Math.Max(firstSlendernessRatio, symmetrySlendernessRatio));
            if(fe.Error != null) { return ForceCapacity(fe, shape); }
            SpecCapacity fcrFlexural = Fcr_E3(shape, fe.Capacity).WithDetail(Fe(fe));
            SpecCapacity FTB = ForceCapacity(fcrFlexural, shape);

            // Cw must exist even though E4_Fez treats it as zero for tees and double angles.
            if (!shape.Cw.HasValue) { throw new IXRARIXException("The steel shape must have a positive value for Cw."); }
            SpecCapacity e4 = E4_FeSinglySymmetric(shape, symmetrySlendernessRatio, KLtor);
            if(e4.Error != null) { return ForceCapacity(e4, shape); }
            SpecCapacity fcrTorsional = Fcr_E3(shape, e4.Capacity).WithDetail(Fe(e4));
            SpecCapacity FTBdetail = ForceCapacity(fcrTorsional, shape);

            SpecCapacity E3_Fcr = SpecCapacityComparer.Controlling(fcrFlexural, fcrTorsional);
            double ae = LocalBucklingArea(shape, E3_Fcr.Capacity);

            SpecCapacity el = Pn_E7(E3_Fcr, ae);

            return SpecCapacityComparer.Controlling(FTB, FTBdetail, el);
        }

        /// <summary>
        /// Single angles use the principal radii R1 and R2 directly rather than the GetSlenderness
        /// helper.
        /// </summary>
        private static SpecCapacity Pn_Angle(SteelShape shape, double KL1, double KL2, double KLtor)
        {
            double KL_r1 = KL1 / shape.Shape.R1,
                   KL_r2 = KL2 / shape.Shape.R2;

            SpecCapacity fe = Fe_Euler(shape.E, Math.Max(KL_r1, KL_r2));

            if(fe.Error != null) { return ForceCapacity(fe, shape); }

            SpecCapacity fcrFlexural = Fcr_E3(shape, fe.Capacity).WithDetail(Fe(fe));
            SpecCapacity FTB = ForceCapacity(fcrFlexural, shape);

            // Torsional buckling is only counted when the thinner leg ratio exceeds 0.71
            // sqrt(E/Fy). Below that, pnTorsional stays null and Controlling skips it.
            double FTB_Section_Max = Math.Max(shape.b_t, shape.h_tw);
            // E4 is solved before the leg test, so an unsolvable cubic returns an error even when
            // torsion would not be counted.
            SpecCapacity e4 = E4_FeUnsymmetric(shape, KL_r1, KL_r2, KLtor);
            if(e4.Error != null) { return ForceCapacity(e4, shape); }
            SpecCapacity? pnTorsional = FTB_Section_Max > 0.71 * shape.Sqrt_E_Fy ? ForceCapacity(Fcr_E3(shape, e4.Capacity).WithDetail(Fe(e4)), shape) : null;

            // Local buckling uses only the flexural Fcr, since the torsional value may not be in
            // play.
            double ae = LocalBucklingArea(shape, fcrFlexural.Capacity);
            SpecCapacity el = Pn_E7(fcrFlexural, ae);

            return SpecCapacityComparer.Controlling(FTB, pnTorsional, el);
        }

        /// <summary>
        /// Solid rectangles and circles skip the torsional and effective area steps entirely.
        /// </summary>
        private static SpecCapacity Pn_SolidShape(SteelShape shape, double KL1, double KL2)
        {//shape is solid so no local buckling

            (double ryAdj, double rxAdj) = GetSlenderness(shape, KL1, KL2);
            SpecCapacity fe = Fe_Euler(shape.E, Math.Max(ryAdj, rxAdj));
            if(fe.Error != null) { return ForceCapacity(fe, shape); }
            return ForceCapacity(Fcr_E3(shape, fe.Capacity), shape).WithDetail(Fe(fe));
        }


        #endregion
        #region Pn_Calcs

        /// <summary>
        /// Picks inelastic or elastic buckling by Fy/Fe. Example with Fy = 50: Fe = 40 gives ratio
        /// 1.25 and Fcr = 0.658^1.25 × 50 ≈ 29.6 (E3-2); Fe = 20 gives ratio 2.5 and Fcr = 0.877 ×
        /// 20 ≈ 17.5 (E3-3).
        /// </summary>
        private static SpecCapacity Fcr_E3(SteelShape shape, double Fe) //E3-2 and E3-3
            => shape.Fy / Fe <= 2.25 ? StressCapacity(InelasticBuckling(shape.Fy, Fe), "E3-2") : StressCapacity(ElasticBuckling(Fe), "E3-3");

        /// <summary>
        /// An infinite Fe, from a zero effective length, yields the full Fy.
        /// </summary>
        private static double InelasticBuckling(double fy, double fe)
            => IsInfinity(fe) ? fy : Math.Pow(0.658, fy / fe) * fy;

        private static double ElasticBuckling(double fe) => 0.877 * fe;

        private static SpecCapacity Fe_Euler(double E, double KL_r) => StressCapacity(EulerBuckling(E, KL_r), "E3-4");

        /// <summary>
        /// A zero or negative slenderness ratio is treated as no buckling and returns positive
        /// infinity. Example: E = 29000 with KL/r = 100 gives 9.87 × 29000 / 10000 ≈ 28.6.
        /// </summary>
        private static double EulerBuckling(double E, double KL_r)
            => KL_r > 0 ? Math.Pow(Math.PI, 2) * E / Math.Pow(KL_r, 2) : double.PositiveInfinity;

        /// <summary>
        /// Doubly symmetric torsional buckling uses the pure torsional Fez, relabelled E4-2.
        /// </summary>
        private static SpecCapacity E4_FeDoublySymmetric(SteelShape shape, double KLtor)
        {
            if (!shape.Cw.HasValue) { throw new IXRARIXException("The steel shape must have a positive, non-zero value for Cw."); }
            return E4_Fez(shape, KLtor).WithReference("E4-2");
        }
        /// <summary>
        /// E4-3 coupled flexural-torsional stress for a singly symmetric shape. If either Fe is
        /// infinite, the coupled value is the other one (its limit).
        /// </summary>
        private static SpecCapacity E4_FeSinglySymmetric(SteelShape shape, double KL_rSymmetry, double KLtor)
        {
            // Errors from either Fe are returned as they are, still in stress units; the callers
            // convert them to force.
            SpecCapacity fex = Fe_Euler(shape.E, KL_rSymmetry);
            if(fex.Error != null) { return fex; }
            SpecCapacity fez = E4_Fez(shape, KLtor);
            if(fez.Error != null) { return fez; }

            return StressCapacity(FlexuralTorsional(fex.Capacity, fez.Capacity), "E4-3").WithDetail(Fe(fex, "y"))
                                                                          .WithDetail(Fe(fez, "z"));

            // Coupled stress from fey, fez and the constant H. Example: fey = fez = f and H = 0.8
            // gives 1.25f × (1 − sqrt(0.2)) ≈ 0.69f, below both single values.
            double FlexuralTorsional(double fey, double fez)
            {
                return !IsInfinity(fey) && !IsInfinity(fez)
                           ? (fey + fez) / (2 * shape.Shape.H.Value) * (1 - Math.Sqrt(1 - 4 * fey * fez * shape.Shape.H.Value / Math.Pow(fey + fez, 2)))
                           : IsInfinity(fey) ? fez : fey;
            }
        }
        /// <summary>
        /// Solves the cubic E4_6_CubicEqn for its first positive root: an integer scan from 1
        /// brackets a sign change, then bisection narrows it. Stresses are assumed to be in units
        /// where the root lies below 100000.
        /// </summary>
        private static SpecCapacity E4_FeUnsymmetric(SteelShape s, double KL_rx, double KL_ry, double KLtor)
        {
            // A zero slenderness about either principal axis gives infinite Fe, so torsion never
            // governs for that member.
            if (DoubleUtility.IsZero(KL_rx) || DoubleUtility.IsZero(KL_ry)) { return StressCapacity(double.PositiveInfinity, "E4-4"); }

            if (!s.Cw.HasValue) { throw new IXRARIXException("The steel shape must have a positive, non-zero value for Cw."); }

            double fex = Fe_Euler(s.E, KL_rx).Capacity,
                   fey = Fe_Euler(s.E, KL_ry).Capacity;
            SpecCapacity fez = E4_Fez(s, KLtor);
            // x_r and y_r are the squared ratios of the principal shear center offsets to ro; fnum
            // is the cubic's value at zero, used as the sign reference for the scan.
            double x_r = Math.Pow(s.PrincipalShearCenter.X / s.ro, 2),
                   y_r = Math.Pow(s.PrincipalShearCenter.Y / s.ro, 2),
                   fnum = E4_6_CubicEqn(0, fex, fey, fez.Capacity, x_r, y_r);

            double lastNum = 0, // value of the cubic at the lower boundary
                   lastBound = 0, // smaller of boundary pair
                   upBound = 0, // larger of boundary pair
                   num = 100001; // large initialization value for loop boundaries
            // Steps one stress unit at a time; the first integer whose value has the opposite sign
            // to fnum brackets a root between it and the previous integer.
            for (int i = 1; i < 100000; i++)
            {
                num = i;
                double fnum2 = E4_6_CubicEqn(num, fex, fey, fez.Capacity, x_r, y_r);

                if (fnum2 * fnum < 0)
                {
                    lastBound = num - 1;
                    lastNum = E4_6_CubicEqn(lastBound, fex, fey, fez.Capacity, x_r, y_r);
                    upBound = num;
                    break;
                }
                // An exact zero at an integer is returned at once, skipping bisection.
                if (DoubleUtility.IsZero(fnum2))
                {
                    return StressCapacity(num, "E4-4");
                }
            }


            // upBound stays 0 when no sign change or zero turned up in the scan, so the failure is
            // reported as an error capacity rather than an exception.
            if (upBound <= 0)
            {
                return new SpecCapacity("Cannot solve the cubic equation E4-6", ETUnit.STRESS_UNIT, "E4-4"); // don't have over and under boundaries
            }

            // Each pass halves the bracket; from a width of 1 about ten passes reach the 0.001
            // tolerance.
            while (upBound - lastBound > 0.001)
            {
                num = (lastBound + upBound) / 2; // bisection midpoint
                double fnum2 = E4_6_CubicEqn(num, fex, fey, fez.Capacity, x_r, y_r);
                // A sign change against the lower end means the root is in the lower half;
                // otherwise the lower end moves up and its value is refreshed.
                if (fnum2 * lastNum < 0)
                {
                    upBound = num;
                }
                else
                {
                    if (DoubleUtility.IsZero(fnum2))
                    {
                        return StressCapacity(num, "E4-4");
                    }
                    lastBound = num;
                    lastNum = fnum2;
                }
            }

            // The returned root is the midpoint of a bracket no wider than 0.001.
            num = (upBound + lastBound) / 2; // return mid point of final boundaries

            return StressCapacity(num, "E4-4");
        }

        /// <summary>
        /// Pure torsional buckling stress from warping, Saint-Venant torsion and the polar radius
        /// ro; a torsional length of zero or less gives positive infinity.
        /// </summary>
        private static SpecCapacity E4_Fez(SteelShape shape, double KLtor)
        {
            double area = shape.Area,
                   E = shape.E,
                   G = shape.G,
                   J = shape.J;

            double ro = shape.Shape.Ro.Value;

            // Tees and double angles drop the warping term by using Cw = 0, even when a Cw value
            // is present.
            double Cw = shape.IsTee || shape.IsDoubleAngle ? 0 : shape.Cw.Value,
                   num = KLtor > 0 ? (Math.Pow(Math.PI, 2) * E * Cw / Math.Pow(KLtor, 2) + G * J)
                                         / (area * Math.Pow(ro, 2))
                                         : double.PositiveInfinity;

            return StressCapacity(num, "E4-7"); //E4-4 to E4-7 all use same Fe_z for torsional buckling
        }

        /// <summary>
        /// Returns null when the check is off; when on, it computes Fe from E4_FeCFTB, turns it
        /// into Fcr through E3 and converts to force. The assert limits it to I-shapes.
        /// </summary>
        private static SpecCapacity ConstrainedAxisFTB(SteelShape shape, double KLtor, bool checkConstrainedFTB)
        {
            Debugging.AssertCondition(shape.IsIShape, "ConstrainedAxisFTB only applies to IShapes.");
            if(!checkConstrainedFTB) { return null; }

            SpecCapacity fe = E4_FeCFTB(shape, KLtor);
            if(fe.Error != null) { return ForceCapacity(fe, shape); }
            SpecCapacity fcr = Fcr_E3(shape, fe.Capacity).WithDetail(Fe(fe));

            return ForceCapacity(fcr, shape);
        }

        /// <summary>
        /// Uses h0 as half the depth, and the locals Iy and Iz are read crosswise from shape.Iz and
        /// shape.Iy, so their names follow this formula's axes rather than the shape's.
        /// </summary>
        private static SpecCapacity E4_FeCFTB(SteelShape shape, double KLtor)
        {
            if (!shape.Cw.HasValue) { throw new IXRARIXException("The steel shape must have a positive, non-zero value for Cw."); }
            double area = shape.Area,
                   Iy = shape.Iz,
                   Iz = shape.Iy,
                   h0 = shape.Depth / 2,
                   E = shape.E,
                   G = shape.G,
                   J = shape.J,
                   Cw = shape.Cw.Value;

            // A torsional length of zero or less returns positive infinity, which Fcr_E3 then
            // turns into Fy.
            double num = KLtor > 0 ? (Math.Pow(Math.PI, 2) * E * (Cw + Iz * Math.Pow(h0, 2)) / Math.Pow(KLtor, 2) + G * J)
                                         / (Iy + Iz + Math.Pow(h0, 2) * area)
                                         : double.PositiveInfinity;

            return StressCapacity(num, "Seismic Manual 8-3");
        }

        /// <summary>
        /// Multiplies the critical stress by the effective area; the Fcr detail is labelled with
        /// the equation that produced it, such as Fcr (E3-2).
        /// </summary>
        private static SpecCapacity Pn_E7(SpecCapacity stress, double Ae)
        {
            Debugging.AssertObject(stress, "Fcr sent for ForceCapacity is null");
            // Error stresses become error forces that keep the original reference.
            if(stress.Error != null) { return new SpecCapacity(stress.Error, ETUnit.FORCE_UNIT, stress.Reference); }

            return new SpecCapacity(stress.Capacity * Ae,
                                    ETUnit.FORCE_UNIT,
                                    "E7-1").WithDetail($"Fcr ({stress.Reference})", stress)
                                           .WithDetail("Ae", ETUnit.AREA_SMALL_UNIT, Ae);
        }

        /// <summary>
        /// Dispatches to the effective area routine per shape; solid rectangles and circles never
        /// reach this, and both fall to the throwing default.
        /// </summary>
        private static double LocalBucklingArea(SteelShape shape, double fcr)
        {
            switch (shape.Type)
            {
                case ShapeType.Channel:         return AeChannel(shape, fcr);
                case ShapeType.IShape:          return AeIShape(shape, fcr);
                case ShapeType.Angle:           return AeAngle(shape, fcr);
                case ShapeType.DoubleAngle:     return AeDoubleAngle(shape, fcr);
                case ShapeType.Tee:             return AeTee(shape, fcr);
                case ShapeType.Pipe:            return AePipe(shape.Area, shape.b_t, shape.E_Fy);
                case ShapeType.RectangularTube: return AeRectTube(shape, fcr);
                case ShapeType.Circle:
                default:
                    throw new IXRARIXException("bad shape type in LocalBucklingArea");
            }
        }

        /// <summary>
        /// Returns the gross area when both flange and web ratios are under their λr; otherwise
        /// each element's lost area is removed using its own imperfection constants.
        /// </summary>
        private static double AeIShape(SteelShape shape, double Fcr)
        {
            double lambdaFr = B41LambdaR(shape, isFlange: true),
                   lambdaWr = B41LambdaR(shape, isFlange: false);

            if (shape.b_t < lambdaFr && shape.h_tw < lambdaWr)
            {
                return shape.Area;
            }

            (double slope, double intercept) flangeImperfection = ImperfectionAdj(false, false),
                                             webImperfection = ImperfectionAdj(true, false);

            // Factors of 1.0 mean the element is fully effective at this Fcr even if its ratio
            // exceeds λr.
            double bf = EffectiveWidthFactor(shape.b_t, lambdaFr, shape.Fy, Fcr, flangeImperfection),
                   hf = EffectiveWidthFactor(shape.h_tw, lambdaWr, shape.Fy, Fcr, webImperfection);

            // Since b_t × Tf is the flange half width b, each term is (1 − factor) × b × t; four
            // flange halves are counted. Example: b_t = 12, Tf = 0.5, bf = 0.9 gives 4 × 0.1 × 12
            // × 0.25 = 1.2 removed.
            double af = 4 * (1 - bf) * shape.b_t * Math.Pow(shape.Tf, 2),
                   aw = (1 - hf) * shape.h_tw * Math.Pow(shape.Tw, 2);
            return shape.Area - af - aw;
        }

        /// <summary>
        /// Channels match the I-shape routine except that the flange loss is counted twice instead
        /// of four times.
        /// </summary>
        private static double AeChannel(SteelShape shape, double Fcr)
        {
            double lambdaFr = B41LambdaR(shape, isFlange: true),
                   lambdaWr = B41LambdaR(shape, isFlange: false);

            if (shape.b_t < lambdaFr && shape.h_tw < lambdaWr)
            {
                return shape.Area;
            }

            (double slope, double intercept) flangeImperfection = ImperfectionAdj(false, false),
                                             webImperfection = ImperfectionAdj(true, false);
            double bf = EffectiveWidthFactor(shape.b_t, lambdaFr, shape.Fy, Fcr, flangeImperfection),
                   hf = EffectiveWidthFactor(shape.h_tw, lambdaWr, shape.Fy, Fcr, webImperfection);

            double af = 2 * (1 - bf) * shape.b_t * Math.Pow(shape.Tf, 2),
                   aw = (1 - hf) * shape.h_tw * Math.Pow(shape.Tw, 2);
            return shape.Area - af - aw;
        }

        /// <summary>
        /// Tees count the flange loss twice and apply the unstiffened imperfection constants to
        /// both flange and stem.
        /// </summary>
        private static double AeTee(SteelShape shape, double Fcr)
        {
            double lambdaFr = B41LambdaR(shape, isFlange: true),
                   lambdaWr = B41LambdaR(shape, isFlange: false);

            if (shape.b_t < lambdaFr && shape.h_tw < lambdaWr)
            {
                return shape.Area;
            }

            (double slope, double intercept) flangeImperfection = ImperfectionAdj(false, false);

            double bf = EffectiveWidthFactor(shape.b_t, lambdaFr, shape.Fy, Fcr, flangeImperfection),
                   hf = EffectiveWidthFactor(shape.h_tw, lambdaWr, shape.Fy, Fcr, flangeImperfection);

            double af = 2 * (1 - bf) * shape.b_t * Math.Pow(shape.Tf, 2),
                   aw = (1 - hf) * shape.h_tw * Math.Pow(shape.Tw, 2);
            return shape.Area - af - aw;
        }

        /// <summary>
        /// Tubes use one λr for both walls and the stiffened HSS imperfection constants; the final
        /// subtraction doubles each wall's loss for the two opposite walls.
        /// </summary>
        private static double AeRectTube(SteelShape shape, double Fcr)
        {
            double lambdaR = B41LambdaR(shape, isFlange: true);
            if (shape.b_t < lambdaR && shape.h_tw < lambdaR)
            {
                return shape.Area; // no local buckling
            }

            (double slope, double intercept) imperfection = ImperfectionAdj(true, true);

            double bf = EffectiveWidthFactor(shape.b_t, lambdaR, shape.Fy, Fcr, imperfection),
                   hf = EffectiveWidthFactor(shape.h_tw, lambdaR, shape.Fy, Fcr, imperfection);

            double af = (1 - bf) * shape.b_t * Math.Pow(shape.Tf, 2),
                   aw = (1 - hf) * shape.h_tw * Math.Pow(shape.Tw, 2);
            return shape.Area - 2 * (af + aw);
        }

        /// <summary>
        /// Double angles use one λr for both legs; the final subtraction doubles the loss for the
        /// two angles.
        /// </summary>
        private static double AeDoubleAngle(SteelShape shape, double Fcr)
        {
            double lambdaR = B41LambdaR(shape, isFlange: true);
            if (shape.b_t < lambdaR && shape.h_tw < lambdaR)
            {
                return shape.Area; // no local buckling
            }

            (double slope, double intercept) imperfection = ImperfectionAdj(false, false);

            double bf = EffectiveWidthFactor(shape.b_t, lambdaR, shape.Fy, Fcr, imperfection),
                   hf = EffectiveWidthFactor(shape.h_tw, lambdaR, shape.Fy, Fcr, imperfection);

            double af = (1 - bf) * shape.b_t * Math.Pow(shape.Tf, 2),
                   aw = (1 - hf) * shape.h_tw * Math.Pow(shape.Tf, 2);

            return shape.Area - 2 * (af + aw);
        }

        /// <summary>
        /// Single angles use one λr and unstiffened constants for both legs and count each leg's
        /// loss once.
        /// </summary>
        private static double AeAngle(SteelShape shape, double Fcr)
        {
            double lambdaR = B41LambdaR(shape, isFlange: true);
            if (shape.b_t < lambdaR && shape.h_tw < lambdaR)
            {
                return shape.Area; // no local buckling
            }

            (double slope, double intercept) imperfection = ImperfectionAdj(false, false);

            double bf = EffectiveWidthFactor(shape.b_t, lambdaR, shape.Fy, Fcr, imperfection),
                   hf = EffectiveWidthFactor(shape.h_tw, lambdaR, shape.Fy, Fcr, imperfection);

            double af = (1 - bf) * shape.b_t * Math.Pow(shape.Tf, 2),
                   aw = (1 - hf) * shape.h_tw * Math.Pow(shape.Tw, 2);
            return shape.Area - af - aw;
        }

        /// <summary>
        /// Reduces pipe area by a factor from D/t alone. Example with E/Fy = 580: full area up to
        /// D/t = 63.8, zero at 261 or above, and D/t = 100 gives 0.038 × 580 / 100 + 0.667 ≈ 0.887.
        /// </summary>
        private static double AePipe(double area, double D_t, double E_Fy)
        {
            double qa = D_t <= 0.11 * E_Fy
                            ? 1.0
                            : D_t >= 0.45 * E_Fy ? 0.0 : 0.038 * E_Fy / D_t + 2 / 3.0;
            // Min keeps the result from exceeding the gross area.
            return Math.Min(qa * area, area);

        }

        /// <summary>
        /// Effective width factor for one element. Example: λ = 20, λr = 14, Fy = 50, Fcr = 40,
        /// unstiffened: the limit is 14 × sqrt(1.25) ≈ 15.7 &lt; 20, so fe = (1.49 × 14 / 20)² × 50
        /// ≈ 54.4 and the factor is (1 − 0.22 × 1.166) × 1.166 ≈ 0.867.
        /// </summary>
        private static double EffectiveWidthFactor(double lambda, double lambdaR, double Fy, double Fcr, (double slope, double intercept) imperfection)
        {
            double fe = Math.Pow(imperfection.intercept * lambdaR / lambda, 2) * Fy;

            return lambda <= lambdaR * Math.Sqrt(Fy / Fcr)
                       ? 1.0
                       : (1 - imperfection.slope * Math.Sqrt(fe / Fcr)) * Math.Sqrt(fe / Fcr);
        }

        /// <summary>
        /// Returns (slope, intercept) pairs for EffectiveWidthFactor; the hss flag takes precedence
        /// over stiffened.
        /// </summary>
        private static (double slope, double intercept) ImperfectionAdj(bool stiffened, bool hss)
        {
            if (hss)
            {
                return (0.20, 1.38);
            }

            return !stiffened ? (0.22, 1.49) :
                       (0.18, 1.31);
        }

        /// <summary>
        /// The cubic in Fe whose smallest positive root is the unsymmetric flexural-torsional
        /// stress; with zero shear center offsets its roots are just Fex, Fey and Fez.
        /// </summary>
        private static double E4_6_CubicEqn(double FeGuess, double Fex, double Fey, double Fez, double x_r, double y_r)
        {
            double A = (FeGuess - Fex) * (FeGuess - Fey) * (FeGuess - Fez);
            double B = Math.Pow(FeGuess, 2) * (FeGuess - Fey) * x_r;
            double C = Math.Pow(FeGuess, 2) * (FeGuess - Fex) * y_r;
            return A - B - C;
        }

        /// <returns>
        /// (K1/R1, K2/R2)
        /// </returns>
        private static (double, double) GetSlenderness(SteelShape shape, double KL1, double KL2)
            => (KL1 / shape.Shape.R1, KL2 / shape.Shape.R2);

        /// <returns>
        /// (other slenderness ratio, slenderness ratio about the axis of symmetry)
        /// </returns>
        private static (double, double) GetSlenderness_Tand2L(SteelShape shape, double KL1, double KL2)
            => shape.IxGeo >= shape.IyGeo
                   ? (KL1 / shape.Rz, KL2 / shape.Ry)
                   : (KL2 / shape.Ry, KL1 / shape.Rz);
        #endregion

        /// <summary>
        /// Wraps a stress in a SpecCapacity tagged with stress units and a reference label.
        /// </summary>
        private static SpecCapacity StressCapacity(double capacity, string reference)
            => new (capacity, ETUnit.STRESS_UNIT, reference);

        /// <summary>
        /// Converts a critical stress to a gross-area force and keeps the stress as the Fcr detail;
        /// errors pass through with force units and the original reference.
        /// </summary>
        private static SpecCapacity ForceCapacity(SpecCapacity stress, SteelShape shape)
        {
            Debugging.AssertObject(stress, "Fcr sent for ForceCapacity is null");
            if(stress.Error != null) { return new SpecCapacity(stress.Error, ETUnit.FORCE_UNIT, stress.Reference); }

            return new SpecCapacity(stress.Capacity * shape.Area, ETUnit.FORCE_UNIT, stress.Reference).WithDetail("Fcr", stress);
        }

        private static bool IsInfinity(double d) => double.IsInfinity(d);

        private static Detail Fe(SpecCapacity fe) => Fe(fe, "");

        /// <summary>
        /// Infinite Fe values are shown as text, since a numeric detail cannot hold infinity
        /// usefully.
        /// </summary>
        private static Detail Fe(SpecCapacity fe, string dir)
            => IsInfinity(fe.Capacity) ? InfiniteFe(fe, dir) : new PhysicalDetail(name: FeName(fe, dir), ETUnit.STRESS_UNIT, fe.Capacity);

        private static Detail InfiniteFe(SpecCapacity fe, string dir) => new TextDetail(FeName(fe, dir) + " = Infinity");

        /// <summary>
        /// Builds labels such as "Fey (E3-4)", with the direction suffix empty for single-axis
        /// values.
        /// </summary>
        private static string FeName(SpecCapacity fe, string dir) => "Fe" + dir + " (" + (fe.Reference) + ")";

        /// <summary>Lambda r values from Table B4.1</summary>
        private static double B41LambdaR(SteelShape shape, bool isFlange)
            => shape.Type switch
            {
                ShapeType.Channel => isFlange ? 0.56 * shape.Sqrt_E_Fy : 1.49 * shape.Sqrt_E_Fy,
                ShapeType.IShape => isFlange ? 0.56 * shape.Sqrt_E_Fy : 1.49 * shape.Sqrt_E_Fy,
                ShapeType.Angle => 0.45 * shape.Sqrt_E_Fy,
                ShapeType.DoubleAngle => !DoubleUtility.IsZero(shape.Spacing) ? 0.45 * shape.Sqrt_E_Fy : 0.56 * shape.Sqrt_E_Fy,
                ShapeType.Tee => isFlange ? 0.56 * shape.Sqrt_E_Fy : 0.75 * shape.Sqrt_E_Fy,
                ShapeType.Pipe => 0.11 * shape.E_Fy,
                ShapeType.RectangularTube => 1.4 * shape.Sqrt_E_Fy,
                ShapeType.Circle => throw new IXRARIXException("bad shape type in B41LambdaR"),
                _ => throw new IXRARIXException("bad shape type in B41LambdaR")
            };
    }
    /// <summary>
    /// Nominal flexural capacity per shape type. Each branch collects yielding, lateral-torsional
    /// buckling, local buckling and flange yielding candidates that return null when they do not
    /// apply, and Controlling picks the governing moment.
    /// </summary>
    private static class FlexureEqns2016
    {
        /// <summary>
        /// lb is the unbraced length, cb the moment gradient factor, and positiveM chooses which
        /// side of unsymmetric sections is in compression.
        /// </summary>
        public static SpecCapacity Mn(SteelShape shape, double lb, double cb, bool isWeak, bool positiveM)
        {
            switch (shape.Type)
            {
                case ShapeType.Channel:
                {
                    // Strong-axis channels are only handled when both flange and web are compact;
                    // otherwise an error capacity citing Table F1.1 is returned instead of a
                    // number.
                    Slenderness flangeSlenderness = GetSlenderness(shape, Location.Flange, shape.b_t),
                                webSlenderness = GetSlenderness(shape, Location.Web, shape.h_tw);
                    bool isCompactSection = webSlenderness == Slenderness.Compact && flangeSlenderness == Slenderness.Compact;
                    if (!isWeak)
                    {
                        return isCompactSection
                                   ? SpecCapacityComparer.Controlling(MnYield(shape, lb, isWeak: false), ChannelLTB(shape, lb, cb))
                                   : new SpecCapacity("Channel is not compact", ETUnit.MOMENT_UNIT, @"Table F1.1");
                    }

                    // Weak-axis channels share the I-shape weak-axis yield and flange local
                    // buckling routines.
                    return SpecCapacityComparer.Controlling(MnYield(shape, lb, isWeak: true), MnFLB(shape, isWeak: true, positiveM));
                }

                case ShapeType.IShape:
                {
                    // Strong-axis I-shapes weigh yield, lateral-torsional buckling, flange local
                    // buckling, tension flange yielding and compression flange yielding; each
                    // routine returns null for the web or flange classes where it does not apply.
                    if (!isWeak) { return SpecCapacityComparer.Controlling(MnYield(shape, lb, isWeak: false), IShapeLTB(shape, lb, cb, positiveM), MnFLB(shape, isWeak: false, positiveM), MnTFY(shape, positiveM), MnCFY(shape, positiveM)); }

                    return SpecCapacityComparer.Controlling(MnYield(shape, lb, isWeak: true), MnFLB(shape, isWeak: true, positiveM));
                }

                case ShapeType.Angle:
                    // Angles are cast to IAngle and work from its leg properties and material
                    // instead of the SteelShape wrapper.
                    return !isWeak ? MnAngleStrong((IAngle)shape.Shape, shape.Material, lb, cb, positiveM) : MnAngleWeak((IAngle)shape.Shape, shape.Material, positiveM);

                // Double angles and tees have their own paths, since MnYieldStrong and MnYieldWeak
                // throw for them.
                case ShapeType.DoubleAngle:
                    return !isWeak ? (MnDoubleAngleStrong(shape, lb, positiveM)) : (MnDoubleAngleWeak(shape, positiveM));

                case ShapeType.Tee:
                    return !isWeak ? MnTeeStrong(shape, lb, positiveM) : MnTeeWeak(shape, positiveM);

                case ShapeType.Pipe:
                    // Pipes use the same checks for either axis, and only yield and local buckling
                    // apply.
                    return SpecCapacityComparer.Controlling(MnYield(shape, lb, isWeak), MnLB(shape));

                case ShapeType.RectangularTube:
                {
                    // Tubes can be governed by yield, flange local buckling, web local buckling or
                    // lateral-torsional buckling; the last returns null for square tubes and
                    // weak-axis bending.
                    return SpecCapacityComparer.Controlling(MnYield(shape, lb, isWeak),
                                                            MnFLB(shape, isWeak, positiveM),
                                                            MnWLB(shape, isWeak),
                                                            RectTubeLTB(shape, lb, cb, isWeak));
                }

                case ShapeType.Rectangle:
                {
                    SpecCapacity my = MnYield(shape, lb, isWeak);
                    // Lateral-torsional buckling of solid rectangles is checked only about the
                    // strong axis.
                    SpecCapacity? ltb = isWeak ? null : RectangleLTB(shape, lb, cb);

                    return SpecCapacityComparer.Controlling(my, ltb);
                }

                case ShapeType.Circle:
                    // Circles only have the yield candidates.
                    return MnYield(shape, lb, isWeak);

                default:
                    throw new ArgumentOutOfRangeException(nameof(shape.Type), string.Format(Resources.AddedANewEnumValue, nameof(ShapeType)));
            }
        }

        #region YieldAndLocalBuckling

        private static SpecCapacity MnYield(SteelShape shape, double lb, bool isWeak) =>
            !isWeak ? MnYieldStrong(shape, lb) : MnYieldWeak(shape);

        /// <summary>
        /// Strong-axis yield moment per shape type; angles, double angles and tees throw here and
        /// must use their own routines.
        /// </summary>
        private static SpecCapacity MnYieldStrong(SteelShape shape, double lb)
        {
            switch (shape.Type)
            {
                case ShapeType.IShape:
                case ShapeType.Channel:
                {
                    Slenderness webSlenderness = GetSlenderness(shape, Location.Web, shape.h_tw),
                                flangeSlenderness = GetSlenderness(shape, Location.Flange, shape.b_t);
                    // Noncompact I-shapes and channels return null, so their capacity comes from
                    // the other limit states in Mn.
                    return webSlenderness != Slenderness.Compact || flangeSlenderness != Slenderness.Compact
                               ? null
                               : BuildSpecCapacity(Mp(shape, isWeak: false), "F2-1");
                }

                case ShapeType.Pipe:
                    return BuildSpecCapacity(Mp(shape, isWeak: false), "F8-1");

                case ShapeType.RectangularTube:
                    return BuildSpecCapacity(Mp(shape, isWeak: false), "F7-1");

                case ShapeType.Rectangle:
                {
                    // Adds the 1.6 Fy Sz cap only when Lb d / t² is under 0.08 E/Fy; otherwise Mp
                    // alone is the yield candidate.
                    SpecCapacity? lb6 = lb * shape.Depth / Math.Pow(shape.Width, 2) < 0.08 * shape.E_Fy
                                            ? BuildSpecCapacity(1.6 * shape.Fy * shape.SzMinimum, "F11-1")
                                            : null;
                    return SpecCapacityComparer.Controlling(BuildSpecCapacity(Mp(shape, isWeak: false), "F11-1"), lb6);
                }

                case ShapeType.Circle:
                    // Circles always take the lesser of Mp and 1.6 Fy Sz.
                    return SpecCapacityComparer.Controlling(BuildSpecCapacity(Mp(shape, isWeak: false), "F11-1"),
                                                            BuildSpecCapacity(1.6 * shape.Fy * shape.SzMinimum, "F11-1"));

                case ShapeType.Angle:
                case ShapeType.DoubleAngle:
                case ShapeType.Tee:
                    throw new IXRARIXException("Use the specific angle, tee or double angle functions");

                default:
                    throw new ArgumentOutOfRangeException(nameof(shape.Type), string.Format(Resources.AddedANewEnumValue, nameof(ShapeType)));
            }
        }

        /// <summary>
        /// Weak-axis yield moment per shape type; the tube and pipe branches use plain Mp.
        /// </summary>
        private static SpecCapacity MnYieldWeak(SteelShape shape)
        {
            switch (shape.Type)
            {
                case ShapeType.RectangularTube:
                    return BuildSpecCapacity(Mp(shape, isWeak: true), "F7-1");

                case ShapeType.Pipe:
                    return BuildSpecCapacity(Mp(shape, isWeak: true), "F8-1");

                case ShapeType.Channel:
                case ShapeType.IShape:
                    // yield strength cannot exceed 1.6 Fy Sy
                    return SpecCapacityComparer.Controlling(BuildSpecCapacity(Mp(shape, isWeak: true), "F6-1"), BuildSpecCapacity(1.6 * shape.Fy * shape.SyMinimum, "F6-1"));

                case ShapeType.Rectangle:
                case ShapeType.Circle:
                    return SpecCapacityComparer.Controlling(BuildSpecCapacity(Mp(shape, isWeak: true), "F11-1"),
                                                            BuildSpecCapacity(1.6 * shape.Fy * shape.SyMinimum, "F11-1"));

                case ShapeType.Angle:
                case ShapeType.DoubleAngle:
                case ShapeType.Tee:
                    throw new IXRARIXException("Use the specific angle, tee or double angle functions");

                default:
                    throw new ArgumentOutOfRangeException(nameof(shape.Type), string.Format(Resources.AddedANewEnumValue, nameof(ShapeType)));
            }
        }
        #endregion

        #region FlangeYielding
        /// <summary>
        /// Compression flange yielding for I-shapes: compact webs return null, noncompact webs give
        /// Rpc × Myc, slender webs give Rpg × Fy × Sxc.
        /// </summary>
        private static SpecCapacity MnCFY(SteelShape shape, bool positiveM)
        {
            Debugging.AssertCondition(shape.Type == ShapeType.IShape, "Bad shape in MnCFY");

            Slenderness webSlenderness = GetSlenderness(shape, Location.Web, shape.h_tw);
            if (webSlenderness == Slenderness.Compact) { return null; }

            if (webSlenderness == Slenderness.Noncompact)
            {
                double myc = shape.Fy * shape.SzCompression(positiveM),
                       mp = Mp(shape, isWeak: false);

                return BuildSpecCapacity(GetRpc(shape, mp, myc) * myc, "F4-1");
            }

            return BuildSpecCapacity(GetRpg(shape, isWeak: false) * shape.Fy * shape.SzCompression(positiveM), "F5-1");
        }

        /// <summary>
        /// Tension flange yielding for I-shapes; it is checked only when the web is not compact and
        /// the tension section modulus is no larger than the compression one.
        /// </summary>
        private static SpecCapacity MnTFY(SteelShape shape, bool positiveM)
        {
            Debugging.AssertCondition(shape.Type == ShapeType.IShape, "Bad shape in MnTFY");

            // Clear web height excludes k when k is set, otherwise the flange thickness. Example:
            // depth 20, k = 1, Tw = 0.5 gives (20 − 2) / 0.5 = 36.
            double hOverTw = (DoubleUtility.IsZero(shape.k) ? shape.Depth - 2 * shape.Tf : shape.Depth - 2 * shape.k) / shape.Tw;

            Slenderness webSlenderness = GetSlenderness(shape, Location.Web, hOverTw);
            if (webSlenderness == Slenderness.Compact) { return null; }

            double Sxc = shape.SzCompression(positiveM), Sxt = shape.SzTension(positiveM);
            if (Sxt > Sxc)
            {//tension flange is stronger than the compression flange, tension flange yielding does not apply
                return null;
            }

            // For noncompact webs the yield moment on the tension side is scaled by Rpt; slender
            // webs take Fy × Sxt directly.
            if (webSlenderness == Slenderness.Noncompact)
            {
                double myt = shape.Fy * Sxt;
                return BuildSpecCapacity(GetRpt(shape, Mp(shape, isWeak: false), myt) * myt, "F4-15");
            }

            return BuildSpecCapacity(shape.Fy * Sxt, "F5-10");
        }
        #endregion

        #region SizeSpecific LB+MpOverrides

        /// <summary>
        /// Plastic moment from the plastic modulus about the requested axis.
        /// </summary>
        private static double Mp(SteelShape shape, bool isWeak) => shape.Fy * (isWeak ? shape.ZSecY : shape.ZSecX);

        // F8
        private static SpecCapacity MnLB(SteelShape shape) // pipes only
        {
            // Pipe local buckling by D/t, carried in h_tw; a D/t at or above 0.45 E/Fy returns an
            // error rather than a capacity.
            Debugging.AssertCondition(shape.Type == ShapeType.Pipe, "Non pipe sent to MnLB");

            if (shape.h_tw >= 0.45 * shape.E / shape.Fy)
            {
                return new SpecCapacity("D/t ratio exceeded", ETUnit.MOMENT_UNIT, "F8");
            }

            Slenderness webSlenderness = GetSlenderness(shape, Location.Web, shape.h_tw);
            if (webSlenderness == Slenderness.Compact) { return null; }

            // Noncompact pipes use the linear stress in E/(D/t) plus Fy; slender pipes use 0.33
            // E/(D/t); both are times the minimum section modulus.
            return webSlenderness == Slenderness.Noncompact
                       ? BuildSpecCapacity((0.021 * shape.E / shape.h_tw + shape.Fy) * shape.SzMinimum, "F8-2")
                       : BuildSpecCapacity((0.33 * shape.E) / shape.h_tw * shape.SzMinimum, "F8-3");
        }

        // F7 web local buckling
        private static SpecCapacity MnWLB(SteelShape shape, bool isWeak)
        {
            // Swaps the wall ratio and section modulus by axis so the wall acting as the web is
            // always checked.
            Debugging.AssertCondition(shape.Type == ShapeType.RectangularTube, "Non tube sent to MnWLB");
            double b_t = isWeak ? shape.b_t : shape.h_tw,
                   hWeb = isWeak ? shape.h_tw : shape.b_t,
                   smin = isWeak ? shape.SyMinimum : shape.SzMinimum;

            Slenderness webSlenderness = GetSlenderness(shape, Location.Web, b_t);
            if (webSlenderness == Slenderness.Compact) { return null; }

            if (webSlenderness == Slenderness.Noncompact)
            {
                double mp = Mp(shape, isWeak);
                // The F7-6 interpolation reaches Mp at λp: 0.305 × 2.42 ≈ 0.738, so the factor is
                // zero there; Controlling also holds it at or under Mp.
                return SpecCapacityComparer.Controlling(BuildSpecCapacity(mp, "F7-6"),
                                                        BuildSpecCapacity(mp - (mp - shape.Fy * smin) * (0.305 * b_t * Math.Sqrt(shape.Fy / shape.E) - 0.738),
                                                                          "F7-6"));
            }

            // Slender webs take the lesser of the Rpg-scaled yield moment (F7-7) and an elastic
            // buckling moment (F7-8).
            double RPG = GetRpg(shape, isWeak);

            (double mn, string reference) fromF77 = (RPG * shape.Fy * smin, "F7-7");

            // Example: hWeb = 60 and E = 29000 give 3.6 × 29000 / 3600 = 29.
            double fCrWLBSlender = 0.90 * shape.E * 4 / Math.Pow(hWeb, 2);
            (double mn, string reference) fromF78 = (RPG * fCrWLBSlender * smin, "F7-8");

            return SpecCapacityComparer.Controlling(BuildSpecCapacity(fromF77.mn, fromF77.reference),
                                                    BuildSpecCapacity(fromF78.mn, fromF78.reference)
                                                       .WithDetail("Fcr", ETUnit.STRESS_UNIT, fCrWLBSlender))
                                       .WithDetail("Rpg", ETUnit.UNITLESS_UNIT, RPG)
                                       .WithDetail("S", ETUnit.SECTION_MODULUS_UNIT, smin);
        }

        #region FLB

        /// <summary>
        /// Chooses the axis-specific flange local buckling routine; the tee and double angle
        /// branches in both throw.
        /// </summary>
        private static SpecCapacity MnFLB(SteelShape shape, bool isWeak, bool positiveM)
        {
            return isWeak ? MnFLBWeak(shape) : MnFLBStrong(shape, positiveM);
        }

        /// <summary>
        /// Strong-axis flange local buckling is defined only for I-shapes and rectangular tubes
        /// here; other types throw.
        /// </summary>
        private static SpecCapacity MnFLBStrong(SteelShape shape, bool positiveM)
        {
            switch (shape.Type)
            {
                case ShapeType.IShape:
                    return MnFLBStrongIShape(shape, positiveM);

                case ShapeType.RectangularTube:
                    return MnFLBRectTube(shape, isWeak: false);

                case ShapeType.DoubleAngle:
                case ShapeType.Tee:
                    throw new IXRARIXException("Use specific tee and double angle function");

                default:
                    throw new IXRARIXException("Bad shape type in MnFLBStrong");
            }
        }

        /// <summary>
        /// Weak-axis flange local buckling covers I-shapes, channels and rectangular tubes; other
        /// types throw.
        /// </summary>
        private static SpecCapacity MnFLBWeak(SteelShape shape)
        {
            switch (shape.Type)
            {
               case ShapeType.Channel:
               case ShapeType.IShape:
                    return MnFLBWeakIorCShape(shape);

                case ShapeType.RectangularTube:
                    return MnFLBRectTube(shape, isWeak: true);

                case ShapeType.DoubleAngle:
                case ShapeType.Tee:
                    throw new IXRARIXException("Use specific tee and double angle function");

                default:
                    throw new IXRARIXException("Bad shape type in MnFLBWeak");
            }
        }

        /// <summary>
        /// Strong-axis I-shape flange local buckling, branched first on web class, then on flange
        /// class; a compact flange returns null.
        /// </summary>
        private static SpecCapacity MnFLBStrongIShape(SteelShape shape, bool positiveM)
        {
            Slenderness webSlenderness = GetSlenderness(shape, Location.Web, shape.h_tw),
                        flangeSlenderness = GetSlenderness(shape, Location.Flange, shape.b_t);

            if (flangeSlenderness == Slenderness.Compact) { return null; }

            // kc is 4/sqrt(h/tw) held between 0.35 and 0.76. Example: h/tw = 100 gives 0.4.
            double b4P = B4LambdaP(shape, Location.Flange),
                   b4R = B4LambdaR(shape, Location.Flange),
                   kc = Math.Min(Math.Max(4 / Math.Sqrt(shape.h_tw), 0.35), 0.76);

            if (webSlenderness == Slenderness.Compact)
            {
                //noncompact flange only case
                if (flangeSlenderness == Slenderness.Noncompact)
                {
                    double mp = Mp(shape, isWeak: false);
                    // Interpolates linearly from Mp at λp down to 0.7 Fy Sx at λr. Example: Mp =
                    // 1000 and 0.7 Fy Sx = 600 with b_t midway between the limits gives 800.
                    return BuildSpecCapacity(mp - (mp - 0.7 * shape.Fy * shape.SzMinimum) * (shape.b_t - b4P) / (b4R - b4P), "F3-1");
                }

                // Slender flange only
                return BuildSpecCapacity(0.90 * shape.E * kc * shape.SzMinimum / Math.Pow(shape.b_t, 2), "F3-2");
            }

            if (webSlenderness == Slenderness.Noncompact)
            {
                if (flangeSlenderness == Slenderness.Noncompact)
                {
                    // With a noncompact web, the compression section modulus and FL enter the
                    // interpolation, and Rpc × Myc takes the place of Mp.
                    double sxc = shape.SzCompression(positiveM);
                    double FL2 = GetFL(shape, positiveM);

                    double myc = shape.Fy * sxc,
                           mp = Mp(shape, isWeak: false),
                           rpc = GetRpc(shape, mp, myc);

                    return BuildSpecCapacity(rpc * myc - (rpc * myc - FL2 * sxc) * (shape.b_t - b4P) / (b4R - b4P), "F4-13");
                }

                return BuildSpecCapacity(0.90 * shape.E * kc * shape.SzCompression(positiveM) / Math.Pow(shape.b_t, 2), "F4-14");
            }

            // Slender webs scale the flange critical stress by the strong-axis Rpg and use the
            // compression side section modulus.
            double rpgStrong = GetRpg(shape);
            double sxcSlender = shape.SzCompression(positiveM);
            if (flangeSlenderness == Slenderness.Noncompact)
            {
                // The critical stress falls linearly from Fy at λp to 0.7 Fy at λr.
                double fCrNonCompactFLB = shape.Fy - 0.3 * shape.Fy * (shape.b_t - b4P) / (b4R - b4P);

                return BuildSpecCapacity(rpgStrong * fCrNonCompactFLB * sxcSlender, "F5-7")
                          .WithDetail("Rpg", ETUnit.UNITLESS_UNIT, rpgStrong)
                          .WithDetail("Fcr (F5-8)", ETUnit.STRESS_UNIT, fCrNonCompactFLB);
            }

            double fcrSlenderFLB = 0.9 * shape.E * kc / Math.Pow(shape.b_t, 2);
            return BuildSpecCapacity(rpgStrong * fcrSlenderFLB * sxcSlender, "F5-7")
                      .WithDetail("Rpg", ETUnit.UNITLESS_UNIT, rpgStrong)
                      .WithDetail("Fcr (F5-9)", ETUnit.STRESS_UNIT, fcrSlenderFLB);
        }


        /// <summary>
        /// Weak-axis flange local buckling for I-shapes and channels; noncompact flanges
        /// interpolate from the weak Mp toward 0.7 Fy Sy, and slender ones use 0.69 E/(b/t)².
        /// </summary>
        private static SpecCapacity MnFLBWeakIorCShape(SteelShape shape)
        {
            Slenderness flangeSlenderness = GetSlenderness(shape, Location.Flange, shape.b_t);
            if (flangeSlenderness == Slenderness.Compact) { return null; }

            if (flangeSlenderness == Slenderness.Noncompact)
            {
                double b4P = B4LambdaP(shape, Location.Flange),
                       b4R = B4LambdaR(shape, Location.Flange),
                       mpMinor = Mp(shape, isWeak: true);
                return BuildSpecCapacity(mpMinor - (mpMinor - 0.7 * shape.Fy * shape.SyMinimum) * (shape.b_t - b4P) / (b4R - b4P), "F6-2");
            }

            double fCrWeakFLBSlender = 0.69 * shape.E / Math.Pow(shape.b_t, 2);
            return BuildSpecCapacity(fCrWeakFLBSlender * shape.SyMinimum, "F6-3").WithDetail("Fcr", ETUnit.STRESS_UNIT, fCrWeakFLBSlender);
        }

        /// <summary>
        /// Tube flange local buckling with the wall ratio and section modulus swapped by axis,
        /// mirroring MnWLB.
        /// </summary>
        private static SpecCapacity MnFLBRectTube(SteelShape shape, bool isWeak)
        {
            double b_t = isWeak ? shape.h_tw : shape.b_t,
                   smin = isWeak ? shape.SyMinimum : shape.SzMinimum;

            Slenderness flangeSlenderness = GetSlenderness(shape, Location.Flange, b_t);
            if (flangeSlenderness == Slenderness.Compact) { return null; }

            if (flangeSlenderness == Slenderness.Noncompact)
            {
                double mp = Mp(shape, isWeak);
                // The F7-2 factor is about zero at λp (3.57 × 1.12 ≈ 4.0), and Math.Min keeps the
                // result at or under Mp.
                return BuildSpecCapacity(Math.Min(mp - (mp - shape.Fy * smin) * (3.57 * b_t * Math.Sqrt(shape.Fy / shape.E) - 4), mp),
                                         "F7-2");
            }

            // Slender flanges use the effective section modulus from TubeSeff, shown in the result
            // as Se (F7-4).
            double Seff = TubeSeff(shape, isWeak);
            return BuildSpecCapacity(shape.Fy * Seff, "F7-3").WithDetail("Se (F7-4)", ETUnit.SECTION_MODULUS_UNIT, Seff);
        }

        #endregion FLB

        #region LTB

        /// <summary>
        /// I-shape lateral-torsional buckling branched on web class: compact webs use the F2
        /// routine, noncompact webs the F4 equations with Rpc and FL, slender webs the F5 equations
        /// with Rpg.
        /// </summary>
        private static SpecCapacity IShapeLTB(SteelShape shape, double lb, double cb, bool positiveM)
        {
            double mp = Mp(shape, isWeak: false);

            Slenderness webSlenderness = GetSlenderness(shape, Location.Web, shape.h_tw);
            if (webSlenderness == Slenderness.Compact)
            {
                return LTB_F2(shape, lb, cb);
            }
            if (webSlenderness == Slenderness.Noncompact)
            {
                // rt comes from CalculateRt; at or below Lp = 1.10 rt sqrt(E/Fy) the case does not
                // apply and null is returned.
                double rt = CalculateRt(shape), lP = 1.10 * rt * shape.Sqrt_E_Fy;
                if (lb <= lP) { return null; }

                double sxc = shape.SzCompression(positiveM),
                       FL = GetFL(shape, positiveM),
                       ho = shape.Depth - shape.Tf;
                Debugging.AssertCondition(!DoubleUtility.IsZero(FL) && !DoubleUtility.IsZero(sxc * ho) && !DoubleUtility.IsZero(shape.J), "Zero FL sxcho or J MnLTB");
                // Lr from rt, FL and J/(Sxc h0); the asserts above only flag zero divisors.
                double lR = 1.95 * rt * shape.E / FL * Math.Sqrt(shape.J / (sxc * ho) + Math.Sqrt(Math.Pow(shape.J / (sxc * ho), 2) + 6.76 * Math.Pow(FL / shape.E, 2)));

                double myc = shape.Fy * sxc,
                       rpc = GetRpc(shape, mp, myc);

                if (lb <= lR)
                {
                    Debugging.AssertCondition(!DoubleUtility.IsZero(lR - lP), "Zero Lr-Lp in MnLTB");

                    // Interpolates from Rpc Myc down to FL Sxc between Lp and Lr, scales by Cb,
                    // then caps at Rpc Myc; MnLTB caps again at Mp.
                    return MnLTB(Math.Min(cb * (rpc * myc - (rpc * myc - FL * sxc) * ((lb - lP) / (lR - lP))), rpc * myc), mp, "F4-2", lP, lR);
                }
                else
                {
                    Debugging.AssertCondition(!DoubleUtility.IsZero(rt), "Zero rt in MnLTB");
                    double Lb2rt2 = Math.Pow(lb / rt, 2);
                    // J is dropped when the compression flange inertia is at most 0.23 of the
                    // shape's Iy.
                    double j = GetIyc(shape) / shape.Iy <= 0.23 ? 0 : shape.J;
                    Debugging.AssertCondition(!DoubleUtility.IsZero(Lb2rt2) && !DoubleUtility.IsZero(sxc * ho), "Zero Lb2rt2 or sxcho MnLTB");

                    double fCrLTB = cb * Math.Pow(Math.PI, 2) * shape.E / Lb2rt2 * Math.Sqrt(1 + 0.078 * j * Lb2rt2 / (sxc * ho));
                    return MnLTB(Math.Min(fCrLTB * sxc, rpc * myc), mp, "F4-3", lP, lR).WithDetail("Fcr", ETUnit.STRESS_UNIT, fCrLTB);
                }


            }
            else
            {
                // Slender-web I-shapes use a simpler Lr from rt alone.
                double rt = CalculateRt(shape), lP = 1.10 * rt * shape.Sqrt_E_Fy;
                if (lb <= lP) { return null; }

                double lR = Math.PI * rt * Math.Sqrt(shape.E / (0.70 * shape.Fy));

                double rpg = GetRpg(shape, isWeak: false);
                (double fLTB, string reference) control = MoreLinq.Enumerate(lb <= lR
                                                                                 ? (cb * (shape.Fy - 0.30 * shape.Fy * ((lb - lP) / (lR - lP))), @"F5-3")
                                                                                 : (cb * Math.Pow(Math.PI, 2) * shape.E / Math.Pow(lb / rt, 2), @"F5-4"),
                                                                             (shape.Fy, "Yield"))
                      .MinBy(i => i.Item1);

                // The lower of the buckling stress and Fy is scaled by Rpg and the compression
                // section modulus, and the chosen stress and Rpg are attached as details.
                return MnLTB(rpg * control.fLTB * shape.SzCompression(positiveM), mp, provision: "F5-2", lP, lR)
                   .WithDetail($"Fcr ({control.reference})", ETUnit.STRESS_UNIT, control.fLTB)
                   .WithDetail("Rpg", ETUnit.UNITLESS_UNIT, rpg);
            }
        }

        /// <summary>
        /// Channels share the F2 routine with compact-web I-shapes.
        /// </summary>
        private static SpecCapacity ChannelLTB(SteelShape shape, double lb, double cb)
        {
            return LTB_F2(shape, lb, cb);
        }

        /// <summary>
        /// Compact-section lateral-torsional buckling. Example for Lp: ry = 2 and sqrt(E/Fy) ≈ 24.1
        /// give 1.76 × 2 × 24.1 ≈ 84.8; shorter lengths return null.
        /// </summary>
        private static SpecCapacity LTB_F2(SteelShape shape, double lb, double cb)
        {
            double mp = Mp(shape, isWeak: false);
            double ry = Math.Sqrt(shape.Iy / shape.Area);

            double lP = 1.76 * ry * shape.Sqrt_E_Fy;
            if (lb <= lP) { return null; }
            if (!shape.Cw.HasValue) { throw new IXRARIXException("The steel shape must have a positive, non-zero value for Cw."); }

            // rts2 holds rts squared, as sqrt(Iy Cw) / Sx; h0 is the distance between flange
            // centroids.
            double sz = shape.SzMinimum, rts2 = Math.Sqrt(shape.Iy * shape.Cw.Value) / sz, h0 = shape.Depth - shape.Tf;
            // c is computed from h0 and Cw for every shape sent here, with no separate channel
            // formula.
            double c = h0 / 2 * Math.Sqrt(shape.Iy / shape.Cw.Value);

            Debugging.AssertCondition(!DoubleUtility.IsZero(h0) && !DoubleUtility.IsZero(shape.J) && !DoubleUtility.IsZero(c), "Zero J, c, ho in MnLTB");
            double Jc_Sh0 = shape.J * c / (sz * h0);
            double Lr = 1.95 * Math.Sqrt(rts2) * shape.E / (0.7 * shape.Fy)
                        * Math.Sqrt(Jc_Sh0
                                    + Math.Sqrt(Math.Pow(Jc_Sh0, 2) +
                                                6.76 * Math.Pow(0.7 * shape.Fy / shape.E, 2)));

            if (lb <= Lr)
            {
                Debugging.AssertCondition(!DoubleUtility.IsZero(Lr - lP), @"Zero Lr-Lp MnLTB");
                // Interpolates between Mp at Lp and 0.7 Fy Sx at Lr, scaled by Cb. Example: Mp =
                // 1000, 0.7 Fy Sx = 600, Lb midway and Cb = 1 give 800; larger Cb values are cut
                // back to Mp by MnLTB.
                double mnLTBInelastic = cb * (mp - (mp - 0.7 * shape.Fy * sz) * ((lb - lP) / (Lr - lP)));
                return MnLTB(mnLTBInelastic, mp, "F2-2", lP, Lr);
            }
            else
            {
                double Lb2_Rts2 = Math.Pow(lb, 2) / rts2;
                Debugging.AssertCondition(!DoubleUtility.IsZero(Lb2_Rts2) && !DoubleUtility.IsZero(sz) && !DoubleUtility.IsZero(h0), "Zero Lp32_rts SZ1 or ho MnLTB");
                // Elastic critical stress for lengths past Lr; the moment is this stress times Sx,
                // still capped at Mp.
                double fcrLTBSlender = cb * Math.Pow(Math.PI, 2) * shape.E / Lb2_Rts2 * Math.Sqrt(1 + 0.078 * Jc_Sh0 * Lb2_Rts2);
                return MnLTB(fcrLTBSlender * sz, mp, "F2-3", lP, Lr).WithDetail("Fcr", ETUnit.STRESS_UNIT, fcrLTBSlender);
            }
        }

        /// <summary>
        /// Solid rectangle lateral-torsional buckling is driven by Lb d / t². Lp here holds (E/Fy)
        /// t² / d, so the 0.08 and 1.9 bounds match ratio limits of 0.08 E/Fy and 1.9 E/Fy.
        /// </summary>
        private static SpecCapacity RectangleLTB(SteelShape shape, double lb, double cb)
        {
            double mp = Mp(shape, isWeak: false),
                   W2 = Math.Pow(shape.Width, 2),
                   Lp = shape.E_Fy * W2 / shape.Depth,
                   LPLower = 0.08 * Lp,
                   LRUpper = 1.9 * Lp;
            if (lb <= LPLower) { return null; }
            double ratio = lb * shape.Depth / W2;
            if (lb <= LRUpper)
            {
                double ltb = shape.Fy * shape.SzMinimum;
                // The multiplier is about 1.5 at the lower bound (1.52 − 0.274 × 0.08 ≈ 1.498) and
                // about 1.0 at the upper bound, times Cb and the yield moment.
                return MnLTB(cb * (1.52 - 0.274 * ratio * shape.Fy / shape.E) * ltb, mp, "F11-2", LPLower, LRUpper);
            }
            double fCrWeakFLBSlender = 1.90 * shape.E * cb / ratio;
            return MnLTB(fCrWeakFLBSlender * shape.SzMinimum, mp, "F11-3", LPLower, LRUpper).WithDetail("Fcr", ETUnit.STRESS_UNIT, fCrWeakFLBSlender);
        }

        /// <summary>
        /// Rectangular tube lateral-torsional buckling; square tubes and weak-axis bending return
        /// null.
        /// </summary>
        private static SpecCapacity RectTubeLTB(SteelShape shape, double lb, double cb, bool isWeak)
        {
            if (DoubleUtility.Equals(shape.Depth, shape.Width)) { return null; } //square shape
            if (isWeak) { return null; }


            double mp = Mp(shape, isWeak: false);
            var shapeRyJA = shape.E * shape.Ry * Math.Sqrt(shape.J * shape.Area);

            // Lp and Lr both depend on E ry sqrt(J A); Lp divides by Mp and Lr by 0.7 Fy Sx.
            double lp = 0.13 * shapeRyJA / mp;

            if (lb <= lp) { return null; }

            double lr = 2 * shapeRyJA / (0.7 * shape.Fy * shape.SzMinimum);
            double mn;
            string provision;

            if (lb <= lr)
            {
                mn = cb * (mp - (mp - 0.7 * shape.Fy * shape.SzMinimum) * ((lb - lp) / (lr - lp)));
                provision = "F7-10";
            }
            else // elastic buckling
            {
                // Elastic range moment falls with Lb/ry; MnLTB caps it at Mp.
                mn = 2 * shape.E * cb * Math.Sqrt(shape.J * shape.Area) / (lb / shape.Ry);
                provision = "F7-11";
            }

            return MnLTB(mn, mp, provision, lp, lr);
        }

        /// <summary>
        /// Caps every lateral-torsional result at Mp and attaches Lp and Lr as length details; Lr
        /// is added only when a value is given.
        /// </summary>
        private static SpecCapacity MnLTB(double mnLTB, double mp, string provision, double lp, double? lr)
        {
            double mn = Math.Min(mnLTB, mp);
            Debugging.AssertCondition(mn >= 0, "mn < 0 in MnLTB");

            return BuildSpecCapacity(mn, provision)
                  .WithDetail(LengthDetail("Lp", lp))
                  .MapIf(lr.HasValue,
                         c => c.WithDetail(LengthDetail("Lr", lr.Value)));
        }

        private static Detail LengthDetail(string name, double l) => new PhysicalDetail(name, ETUnit.LENGTH_LARGE_UNIT, l);
        #endregion

        #region Angle
        /// <summary>
        /// Weak-axis yield for tee and double angle sections: the lesser of Fy Zy and 1.6 Fy times
        /// the smaller weak-axis section modulus.
        /// </summary>
        private static SpecCapacity F6_Yield(SteelShape shape)
        {
            double minGrossSection = Math.Min(shape.Fy * shape.ZSecY, 1.6 * shape.Fy * Math.Min(shape.Shape.SyMinus, shape.Shape.SyPlus));

            return BuildSpecCapacity(minGrossSection, "F6-1");
        }

        /// <summary>
        /// Flange local buckling for bending that puts a tee flange or angle legs in lateral
        /// bending; λp = 0.38 sqrt(E/Fy) and λr = sqrt(E/Fy).
        /// </summary>
        private static SpecCapacity F6_FLB(ICrossSectionProperties shape, double b_t, Data.Materials.Steel mat)
        {
            double lP = 0.38 * Math.Sqrt(mat.E / mat.Fy),
                   lR = Math.Sqrt(mat.E / mat.Fy),
                   Sxt = Math.Min(shape.SyPlus, shape.SyMinus);

            if (b_t <= lP) { return null; }

            if (b_t <= lR)
            {
                double nonCompactFLB = mat.Fy * shape.Zy;
                // Interpolates from Fy Zy at λp down to 0.7 Fy Sy at λr.
                return BuildSpecCapacity(nonCompactFLB - (nonCompactFLB - 0.7 * mat.Fy * Sxt) * ((b_t - lP) / (lR - lP)), "F6-2");
            }

            double fCrSlenderLB = 0.69 * mat.E / Math.Pow(b_t, 2);
            return BuildSpecCapacity(fCrSlenderLB * Sxt, "F6-3").WithDetail("Fcr", ETUnit.STRESS_UNIT, fCrSlenderLB);
        }

        /// <summary>
        /// IsWonkyShape swaps which routine is strong-axis: sections with Ix less than Iy are
        /// handled with the lateral routines.
        /// </summary>
        private static SpecCapacity MnDoubleAngleStrong(SteelShape shape, double lb, bool positiveM)
        {
            return IsWonkyShape(shape)
                       ? DoubleAngleLateral(shape, lb)
                       : DoubleAngleInPlane(shape, lb, isWeak: false, positiveM);
        }

        /// <summary>
        /// The weak-axis pick mirrors MnDoubleAngleStrong, so each section orientation reaches the
        /// in-plane routine through one of the two axes.
        /// </summary>
        private static SpecCapacity MnDoubleAngleWeak(SteelShape shape, bool positiveM)
        {
            return IsWonkyShape(shape)
                       ? DoubleAngleInPlane(shape, lb: null, isWeak: true, positiveM)
                       : DoubleAngleLateral(shape, lb: null);
        }

        /// <summary>
        /// In-plane double angle bending: yield, lateral-torsional buckling only when a length is
        /// given, and leg local buckling.
        /// </summary>
        private static SpecCapacity DoubleAngleInPlane(SteelShape shape, double? lb, bool isWeak, bool positiveM)
        {
            return SpecCapacityComparer.Controlling(F9_Yield(shape, isWeak, positiveM),
                                                    lb.HasValue ? F9_LTB(shape, lb.Value) : null,
                                                    DoubleAngleLB(shape, isWeak, positiveM));
        }

        /// <summary>
        /// Lateral double angle bending: weak-axis yield, flange local buckling and, with a length,
        /// the lateral buckling check.
        /// </summary>
        private static SpecCapacity DoubleAngleLateral(SteelShape shape, double? lb) => SpecCapacityComparer.Controlling(F6_Yield(shape),
                                                                                                                   F6_FLB(shape.Shape,
                                                                                                                          shape.b_t,
                                                                                                                          shape.Material),
                                                                                                                   lb.HasValue ? F9_LateralLTB(shape, lb.Value) : null);

        /// <summary>
        /// The leg checked depends on whether the stem side is in compression; each uses 0.80 of
        /// the matching section modulus.
        /// </summary>
        private static SpecCapacity DoubleAngleLB(SteelShape shape, bool isWeak, bool positiveM)
        {
            return StemInCompression(shape, isWeak, positiveM)
                       ? F10_LLB(0.80 * shape.Shape.SxMinus, shape.h_tw, shape.Material)
                       : F10_LLB(0.80 * shape.Shape.SxPlus, shape.b_t, shape.Material);
        }

        /// <summary>
        /// Tees follow the double angle axis swap, using the tee routines.
        /// </summary>
        private static SpecCapacity MnTeeStrong(SteelShape shape, double lb, bool positiveM)
        {
            return IsWonkyShape(shape)
                       ? TeeLateral(shape, lb)
                       : TeeInPlane(shape, lb, isWeak: false, positiveM);
        }

        private static SpecCapacity MnTeeWeak(SteelShape shape, bool positiveM)
        {
            return IsWonkyShape(shape)
                       ? TeeInPlane(shape, lb: null, isWeak: true, positiveM)
                       : TeeLateral(shape, lb: null);
        }

        /// <summary>
        /// In-plane tee bending: yield, optional lateral-torsional buckling, and stem local
        /// buckling when the stem is in compression or flange local buckling otherwise.
        /// </summary>
        private static SpecCapacity TeeInPlane(SteelShape shape, double? lb, bool isWeak, bool positiveM)
        {
            return SpecCapacityComparer.Controlling(F9_Yield(shape, isWeak, positiveM),
                                                    lb.HasValue
                                                        ? F9_LTB(shape, lb.Value)
                                                        : null,
                                                    StemInCompression(shape, isWeak, positiveM)
                                                        ? TeeSLB(shape)
                                                        : TeeFLB(shape));
        }

        /// <summary>
        /// Lateral tee bending uses the same three candidates as the double angle lateral routine.
        /// </summary>
        private static SpecCapacity TeeLateral(SteelShape shape, double? lb)
        {
            return SpecCapacityComparer.Controlling(F6_Yield(shape),
                                                    F6_FLB(shape.Shape, shape.b_t, shape.Material),
                                                    lb.HasValue ? F9_LateralLTB(shape, lb.Value) : null);
        }

        /// <summary>
        /// Tee flange local buckling; compact flanges return null.
        /// </summary>
        private static SpecCapacity TeeFLB(SteelShape shape)
        {
            ICrossSectionProperties TeeICP = shape.Shape;
            double b_t = shape.b_t,
                   b4P = B4LambdaP(shape, Location.Flange),
                   b4R = B4LambdaR(shape, Location.Flange);
            Slenderness flangeSlenderness = GetSlenderness(shape, Location.Flange, b_t);

            if (flangeSlenderness == Slenderness.Compact) { return null; }

            if (flangeSlenderness == Slenderness.Noncompact)
            {
                double MySc = shape.Fy * shape.ZSecX;
                // Noncompact flanges interpolate from Fy Zx toward 0.7 Fy Sx+ and cap at 1.6 Fy
                // times the smaller section modulus.
                return BuildSpecCapacity(Math.Min(MySc - (MySc - 0.7 * shape.Fy * TeeICP.SxPlus) * ((b_t - b4P) / (b4R - b4P)),
                                                  1.6 * shape.Fy * Math.Min(TeeICP.SxPlus, TeeICP.SxMinus)),
                                         "F9-14");
            }

            return BuildSpecCapacity(0.7 * shape.E * TeeICP.SxPlus / Math.Pow(b_t, 2), "F9-15");
        }

        /// <summary>
        /// Tee stem stress by stem class. At λp = 0.84 sqrt(E/Fy) the noncompact line gives 1.43 −
        /// 0.515 × 0.84 ≈ 1.0, matching Fy.
        /// </summary>
        private static SpecCapacity TeeSLB(SteelShape shape)
        {
            (double mn, string provision) = GetSlenderness(shape, Location.Web, shape.h_tw) switch
            {
                Slenderness.Noncompact => ((1.43 - 0.515 * shape.h_tw / shape.Sqrt_E_Fy) * shape.Fy, "F9-18"),
                Slenderness.Compact => (shape.Fy, "F9-17"),
                _ => (1.52 * shape.E / Math.Pow(shape.h_tw, 2), "F9-19")
            };

            // The stem stress acts on SxMinus, the section modulus on the stem tip side.
            return BuildSpecCapacity(mn * shape.Shape.SxMinus, provision).WithDetail("Fcr", ETUnit.STRESS_UNIT, mn);
        }

        /// <summary>
        /// Lateral buckling of tees and double angles: the yield moment uses the smaller weak-axis
        /// section modulus and Mcr is π/Lb × sqrt(E Ix G J), passed through F10_LTB.
        /// </summary>
        private static SpecCapacity F9_LateralLTB(SteelShape shape, double lb)
        {
            return F10_LTB(shape.Fy * Math.Min(shape.Shape.SyPlus, shape.Shape.SyMinus),
                           Math.PI / lb * Math.Sqrt(shape.E * shape.IxGeo * shape.Material.G() * shape.J),
                           "C-F9-3");
        }

        /// <summary>
        /// With the stem in compression, tees get My and double angles 1.5 My; otherwise the lesser
        /// of Fy Zx and 1.6 My applies.
        /// </summary>
        private static SpecCapacity F9_Yield(SteelShape shape, bool isWeak, bool positiveM)
        {
            double fyshape = shape.Fy * Math.Min(shape.Shape.SxMinus, shape.Shape.SxPlus);

            return StemInCompression(shape, isWeak, positiveM)
                       ? shape.IsTee ? BuildSpecCapacity(fyshape, "F9-4") : BuildSpecCapacity(1.5 * fyshape, "F9-5")
                       : BuildSpecCapacity(Math.Min(shape.Fy * shape.ZSecX, 1.6 * fyshape), "F9-2");
        }

        /// <summary>
        /// A zero length returns null, which also avoids dividing by zero in B and Mcr.
        /// </summary>
        private static SpecCapacity F9_LTB(SteelShape shape, double lb)
        {
            if (DoubleUtility.IsZero(lb)) { return null; }

            // B is negative for positive depth and length, so B + sqrt(1 + B²) stays positive and
            // shrinks as Lb gets shorter relative to d.
            PhysicalDetail B = new PhysicalDetail(name: "B (F9-12)", ETUnit.UNITLESS_UNIT, -2.3 * shape.Depth / lb * Math.Sqrt(shape.Shape.Iy / shape.J));
            PhysicalDetail Mcr = new PhysicalDetail(name: "Mcr (F9-10)",
                                                    ETUnit.MOMENT_UNIT,
                                                    1.95 * shape.E / lb * Math.Sqrt(shape.Shape.Iy * shape.J) * (B.Value + Math.Sqrt(1 + Math.Pow(B.Value, 2))));

            double fyshape = shape.Fy * Math.Min(shape.Shape.SxMinus, shape.Shape.SxPlus);

            // Tees take the lesser of Mcr and My; double angles pass Mcr through the angle
            // buckling curve instead.
            return (shape.IsTee
                       ? BuildSpecCapacity(Math.Min(Mcr.Value, fyshape), "F9-13").WithDetail(Mcr)
                       : F10_LTB(fyshape, Mcr.Value, "F9-10")).WithDetail(B);
        }

        /// <summary>
        /// Compares the shape's section Ix and Iy to spot tees and double angles oriented with
        /// their stem sideways.
        /// </summary>
        private static bool IsWonkyShape(SteelShape shape) => shape.Shape.Ix < shape.Shape.Iy;

        /// <summary>
        /// The stem is in compression under positive strong-axis moment on a normal section, or
        /// negative weak-axis moment on a sideways one.
        /// </summary>
        private static bool StemInCompression(SteelShape shape, bool isWeak, bool positiveM)
        {
            Debugging.AssertCondition(shape.IsTee || shape.IsDoubleAngle, "bad shape type in StemInCompression");

            bool isWonky = IsWonkyShape(shape);
            return !isWonky && !isWeak && positiveM
                || isWonky && isWeak && !positiveM;
        }

        #region Angles

        /// <summary>
        /// Single angle strong-axis bending: 1.5 My yield, lateral-torsional buckling when Lb is
        /// positive, and leg local buckling with the leg and section modulus chosen by moment sign.
        /// </summary>
        private static SpecCapacity MnAngleStrong(IAngle angle, Data.Materials.Steel mat, double lb, double cb, bool positiveM)
        {
            return SpecCapacityComparer.Controlling(BuildSpecCapacity(1.5 * AngleYield(angle, mat, isWeak: false), "F10-1"),
                                                    lb > 0 ? F10_LTB(AngleYield(angle, mat, isWeak: false), AngleMcr(angle, mat, lb, cb), "F10-4") : null,
                                                    F10_LLB(positiveM ? angle.S1Minus : angle.S1Plus, (positiveM ? angle.Width : angle.Depth) / angle.Thickness, mat));
        }

        /// <summary>
        /// Weak-axis angle bending checks leg local buckling only for positive moment, once per
        /// leg; negative moment leaves yield as the only candidate.
        /// </summary>
        private static SpecCapacity MnAngleWeak(IAngle angle, Data.Materials.Steel mat, bool positiveM)
        {
            return SpecCapacityComparer.Controlling(BuildSpecCapacity(1.5 * AngleYield(angle, mat, isWeak: true), "F10-1"),
                                                    positiveM ? F10_LLB(angle.S1Plus, angle.Depth / angle.Thickness, mat) : null,
                                                    positiveM ? F10_LLB(angle.S1Minus, angle.Width / angle.Thickness, mat) : null);
        }

        /// <summary>
        /// Yield moment from the smaller section modulus about the requested principal axis.
        /// </summary>
        private static double AngleYield(IAngle angle, Data.Materials.Steel mat, bool isWeak)
            => (isWeak ? Math.Min(angle.S2Minus, angle.S2Plus) : Math.Min(angle.S1Minus, angle.S1Plus)).Map(smin => mat.Fy * smin);

        private static double AngleMcr(IAngle angle, Data.Materials.Steel mat, double lb, double cb) // cb limited to 1.5
        {
            // Cb enters through Math.Min, so values above 1.5 have no further effect.
            double b_ = 9 * mat.E * angle.Area * angle.R2 * angle.Thickness * Math.Min(cb, 1.5) / (8 * lb);
            // a_ scales with −Beta1, so its sign follows the sign of Beta1 and shifts Mcr up or
            // down from b_.
            double a_ = 4.40 * -angle.Beta1 * angle.R2 / (lb * angle.Thickness);
            return b_ * (Math.Sqrt(1 + Math.Pow(a_, 2)) + a_);
        }

        /// <summary>
        /// Angle leg local buckling; λp = 0.54 sqrt(E/Fy) and λr = 0.91 sqrt(E/Fy), about 13.0 and
        /// 21.9 when E/Fy = 580.
        /// </summary>
        private static SpecCapacity F10_LLB(double sc, double b_t, Data.Materials.Steel mat)
        {
            double lP = 0.54 * Math.Sqrt(mat.E / mat.Fy),
                   lR = 0.91 * Math.Sqrt(mat.E / mat.Fy);
            if (b_t <= lP) { return null; }

            if (b_t <= lR)
            {
                return BuildSpecCapacity(mat.Fy * sc * (2.43 - 1.72 * b_t * Math.Sqrt(mat.Fy / mat.E)), "F10-6").WithDetail("Sc", ETUnit.SECTION_MODULUS_UNIT, sc);
            }
            double fCrSlenderFLB = 0.71 * mat.E / Math.Pow(b_t, 2);

            return BuildSpecCapacity(fCrSlenderFLB * sc, "F10-7")
                   .WithDetail("Fcr", ETUnit.STRESS_UNIT, fCrSlenderFLB)
                   .WithDetail("Sc", ETUnit.SECTION_MODULUS_UNIT, sc);
        }

        private static SpecCapacity F10_LTB(double my, double mcr, string mcrRef)
        {
            // Example: My/Mcr = 0.25 gives (1.92 − 0.585) My ≈ 1.34 My (F10-2); My/Mcr = 2 gives
            // (0.92 − 0.085) Mcr ≈ 0.835 Mcr (F10-3).
            SpecCapacity sc = my / mcr <= 1
                                  ? BuildSpecCapacity(Math.Min((1.92 - 1.17 * Math.Sqrt(my / mcr)) * my, 1.5 * my), "F10-2")
                                  : BuildSpecCapacity((0.92 - 0.17 * mcr / my) * mcr, "F10-3");

            return sc.WithDetail($"Mcr ({mcrRef})", ETUnit.MOMENT_UNIT, mcr);
        }

        #endregion Angles
        #endregion Angle
        #endregion

        #region Helpers

        #region Slenderness

        /// <summary>
        /// Element class from width-to-thickness ratio against λp and λr.
        /// </summary>
        private enum Slenderness
        {
            Compact,
            Noncompact,
            Slender
        };

        /// <summary>
        /// Selects flange or web limits; tee stems use the Web limits in GetSlenderness calls.
        /// </summary>
        private enum Location
        {
            Flange,
            Web
        };

        /// <summary>
        /// Values equal to λp count as compact and values equal to λr as noncompact.
        /// </summary>
        private static Slenderness GetSlenderness(SteelShape shape, Location location, double lambda)
        {
            return lambda <= B4LambdaP(shape, location)
                       ? Slenderness.Compact
                       : lambda > B4LambdaR(shape, location) ? Slenderness.Slender : Slenderness.Noncompact;
        }

        /// <param name="location">for stems, use Location.flange</param>
        private static double B4LambdaP(SteelShape shape, Location location)
        {
            // Types without a case, such as angles and double angles, throw.
            switch (shape.Type)
            {
                case ShapeType.Channel:
                case ShapeType.IShape:
                    return location == Location.Flange ? 0.38 * shape.Sqrt_E_Fy : 3.76 * shape.Sqrt_E_Fy;

                case ShapeType.RectangularTube:
                    return location == Location.Flange ? 1.12 * shape.Sqrt_E_Fy : 2.42 * shape.Sqrt_E_Fy;

                case ShapeType.Pipe:
                    return 0.07 * shape.E / shape.Fy;

                case ShapeType.Tee:
                    return location == Location.Flange ? 0.38 * shape.Sqrt_E_Fy : 0.84 * shape.Sqrt_E_Fy;

                default:
                    throw new IXRARIXException("Bad shape type in B4LambdaP");
            }
        }

        /// <param name="location">for stems, use Location.flange</param>
        private static double B4LambdaR(SteelShape shape, Location location)
        {
            // λr per shape type; it must exceed λp for the interpolations that divide by λr − λp.
            switch (shape.Type)
            {
                case ShapeType.Channel:
                case ShapeType.IShape:
                    return location == Location.Flange ? 1 * shape.Sqrt_E_Fy : 5.70 * shape.Sqrt_E_Fy;

                case ShapeType.RectangularTube:
                    return location == Location.Flange ? 1.4 * shape.Sqrt_E_Fy : 5.7 * shape.Sqrt_E_Fy;

                case ShapeType.Pipe:
                    return 0.31 * shape.E / shape.Fy;

                case ShapeType.Tee:
                    return location == Location.Flange ? 1 * shape.Sqrt_E_Fy : 1.52 * shape.Sqrt_E_Fy;

                default:
                    throw new IXRARIXException("Bad shape type in B4LambdaR");
            }
        }

        #endregion

        #region PlastificationFactors
        /// <summary>
        /// FL is 0.7 Fy for slender webs; otherwise Sxt/Sxc is clamped to 0.5 to 0.7. Example:
        /// ratio 1 gives 0.7 Fy, ratio 0.4 gives 0.5 Fy.
        /// </summary>
        private static double GetFL(SteelShape shape, bool isPositive)
        {
            return GetSlenderness(shape, Location.Web, shape.h_tw) == Slenderness.Slender
                       ? 0.70 * shape.Fy
                       : DoubleUtility.Bound(shape.SzTension(isPositive) / shape.SzCompression(isPositive), 0.5, 0.7) * shape.Fy;
        }

        /// <summary>
        /// Rpc is 1.0 when the compression flange inertia is at most 0.23 of Iy; otherwise it comes
        /// from CalcRp.
        /// </summary>
        private static double GetRpc(SteelShape shape, double mp, double myc)
        {
            return GetIyc(shape) / shape.Iy <= 0.23 ? 1.0 : CalcRp(shape, mp, myc);
        }

        private static double GetRpt(SteelShape shape, double mp, double myt)
        {
            return CalcRp(shape, mp, myt);
        }

        /// <summary>
        /// Web plastification factor: Mp/My for compact webs, otherwise interpolated toward 1 by
        /// web slenderness. Example: Mp/My = 1.2 with h/tw midway between the limits gives 1.1.
        /// </summary>
        private static double CalcRp(SteelShape shape, double mp, double my)
        {
            Debugging.AssertCondition(!DoubleUtility.IsZero(my), "Zero myt in CalcRp");
            double h_tw = (DoubleUtility.IsZero(shape.k) ? shape.Depth - 2 * shape.Tf : shape.Depth - 2 * shape.k) / shape.Tw,
                   lP = B4LambdaP(shape, Location.Web),
                   lR = B4LambdaR(shape, Location.Web);

            return GetSlenderness(shape, Location.Web, h_tw) != Slenderness.Compact
                       ? Math.Min(mp / my - (mp / my - 1) * ((h_tw - lP) / (lR - lP)), mp / my)
                       : mp / my;
        }

        /// <summary>
        /// Bending strength reduction factor, capped at 1. Example: aw = 2, h/tw = 180 and 5.70
        /// sqrt(E/Fy) ≈ 137.3 give 1 − 2/1800 × 42.7 ≈ 0.953.
        /// </summary>
        private static double GetRpg(SteelShape shape, bool isWeak = false)
        {
            (double aw, double hCollar) = AwEqn(shape, isWeak);
            Debugging.AssertCondition(!DoubleUtility.IsZero(1200 + 300 * aw) && !DoubleUtility.IsZero(shape.Tw), "zero in getRpg");

            return Math.Min(1 - aw / (1200 + 300 * aw) * (hCollar / shape.Tw - 5.70 * shape.Sqrt_E_Fy), 1.0);
        }

        /// <summary>
        /// Returns the web-to-flange area ratio capped at 10, together with the web height used by
        /// GetRpg.
        /// </summary>
        private static (double aw, double hc) AwEqn(SteelShape shape, bool isWeak)
        {
            switch (shape.Type)
            {
                case ShapeType.IShape:
                    double hc = DoubleUtility.IsZero(shape.k) ? shape.Depth - 2 * shape.Tf : shape.Depth - 2 * shape.k;
                    return MoreLinq.Enumerate((hc * shape.Tw / (shape.Width * shape.Tf), hc), (10.0, hc))
                        .MinBy(i => i.Item1);

                case ShapeType.RectangularTube:
                    // For tubes, the wall products are swapped by axis, so the wall acting as the
                    // web supplies hc.
                    double b_t = isWeak ? shape.b_t * shape.Tf : shape.h_tw * shape.Tw,
                           h_tw = isWeak ? shape.h_tw * shape.Tw : shape.b_t * shape.Tf;

                    return MoreLinq.Enumerate((2 * b_t / h_tw, b_t), (10.0, b_t))
                        .MinBy(i => i.Item1);

                default:
                    throw new IXRARIXException("bad shape type in awEqn");
            }
        }

        /// <summary>
        /// Inertia of one flange about the web axis, tf bf³ / 12; shapes without flanges return 0.
        /// </summary>
        private static double GetIyc(SteelShape shape)
        {
            switch (shape.Type)
            {
                case ShapeType.Channel:
                case ShapeType.IShape:
                case ShapeType.Angle:
                case ShapeType.Tee:
                case ShapeType.RectangularTube:
                    return shape.Tf * Math.Pow(shape.Width, 3) / 12;

                case ShapeType.Pipe:
                case ShapeType.Rectangle:
                case ShapeType.Circle:
                    return 0;

                default:
                    throw new IXRARIXException("Bad shape in getYc");
            }
        }
        #endregion

        #region Tubes

        /// <summary> 
        /// Effective section modulus of a rectangular tube with a slender flange (F7-4)
        /// </summary>
        private static double TubeSeff(SteelShape shape, bool isWeak)
        {
            // Slender-flange tubes reduce the section modulus by the width of flange lost to
            // buckling.
            Debugging.AssertCondition(shape.Type == ShapeType.RectangularTube, "should be tube in AiscEffectiveS");

            if (!isWeak)
            {
                return EffectiveS(shape.b_t, shape.SzMinimum, shape.Depth);
            }

            return EffectiveS(shape.h_tw, shape.SyMinimum, shape.Width);

            double EffectiveS(double b_t, double s, double d)
            {
                Debugging.AssertCondition(DoubleUtility.NotZero(b_t), "Zero b/t in TubeSeff");
                // flR is the effective flange width, held at or under the full flat width c; when
                // none is lost, the full S is returned.
                double flR = 1.92 * shape.Tf * shape.Sqrt_E_Fy * (1 - 0.38 * shape.Sqrt_E_Fy / b_t),
                       c = b_t * shape.Tf;
                flR = Math.Min(flR, c);
                double bWid = c - flR; // ineffective flange width
                if (DoubleUtility.IsZero(bWid))
                {
                    return s;
                }
                double h_th = d - 2 * shape.Tf;
                // Removes the ineffective width times (d³ − h³)/(6d), the section modulus of two
                // flange strips of unit width.
                return s - bWid * (Math.Pow(d, 3) - Math.Pow(h_th, 3)) / (6 * d);
            }
        }
        #endregion

        #region Miscellaneous
        /// <summary>
        /// rt from flange width and the web-to-flange area ratio: bf / sqrt(12 (1 + ratio/6)).
        /// </summary>
        private static double CalculateRt(SteelShape shape)
        {
            double ratio = (shape.Depth - 2 * shape.Tf) * shape.Tw / (shape.Width * shape.Tf);
            return shape.Width / Math.Sqrt(12 * (1 + ratio / 6));
        }

        /// <summary>
        /// Wraps a moment value with its equation label.
        /// </summary>
        private static SpecCapacity BuildSpecCapacity(double capacity, string reference) =>
            new (capacity, ETUnit.MOMENT_UNIT, reference);
        #endregion
        #endregion
    }
    /// <summary>
    /// Seismic compactness: compares the flange and web ratios with ductility limits and reports
    /// the worse of the two.
    /// </summary>
    private static class SeismicEqns2016
    {
        public static CheckUnity CheckSeismicCompact(SteelShape shape, SteelParameters sp, Framing framing, double phi, double Pu)
        {
            // Returns null when no seismic ductility level is set, or for circles, which have no
            // limits.
            if (sp.SeismicDuctility == default || shape.Type == ShapeType.Circle) { return null; }

            double flangeLambda = GetLambda(shape, sp, framing, phi, Pu, wantFlange: true),
                   webLambda = GetLambda(shape, sp, framing, phi, Pu, wantFlange: false);

            double b_t = shape.b_t,
                   hCollar;

            // A double angle with zero spacing checks its full depth over thickness as the web
            // ratio.
            if (shape.Shape is IDoubleAngle doubleAngle && DoubleUtility.IsZero(doubleAngle.Spacing))
            {
                hCollar = shape.Depth / shape.Tw;
            }
            else
            {
                hCollar = shape.h_tw;
            }

            // Each Build pairs a ratio with its limit; CheckUnityComparer.Worst keeps the more
            // critical one, and Ry is attached.
            return CheckUnityComparer.Worst(Build(b_t, flangeLambda), Build(hCollar, webLambda))
                                     .WithDetail("Ry", sp.MaterialRy, ETUnit.UNITLESS_UNIT);
        }

        private static double GetLambda(SteelShape shape, SteelParameters sp, Framing framing, double phi, double Pu, bool wantFlange)
        {
            // Highly ductile members use LambdaHD; any other set level uses LambdaMD.
            return sp.SeismicDuctility == SeismicDuctility2010.Highly
                       ? LambdaHD(shape, framing, sp.MaterialRy, phi, Pu, wantFlange)
                       : LambdaMD(shape, framing, sp.MaterialRy, phi, Pu, wantFlange);
        }

        /// <summary>
        /// Limits for highly ductile members, scaled by sqrt(E/(Ry Fy)).
        /// </summary>
        private static double LambdaHD(SteelShape shape, Framing framing, double Ry, double phi, double Pu, bool wantFlange)
        {
            double tmpLambda = Math.Sqrt(shape.E / (Ry * shape.Fy));
            switch (shape.Type)
            {
                case ShapeType.Channel:
                case ShapeType.IShape:
                    // HP sections get 1e30, so neither ratio limits them.
                    if (shape.IsHP) { return 1e30; }

                    if (wantFlange) { return 0.32 * tmpLambda; }

                    if (framing == Framing.Bracing) { return 1.57 * tmpLambda; }

                    // pu is the axial ratio |Pu| / (φ Ry Fy Ag); the sign of Pu is dropped.
                    double RyFyAg = Ry * shape.Fy * shape.Area,
                           pu = Math.Abs(Pu) / (phi * RyFyAg);

                    // Example: sqrt(E/(Ry Fy)) ≈ 22.96 for E = 29000, Ry = 1.1, Fy = 50, and pu =
                    // 0.05 gives 2.57 × 22.96 × 0.948 ≈ 55.9.
                    return pu <= 0.114
                               ? 2.57 * tmpLambda * (1 - 1.04 * pu)
                               : Math.Max(0.88 * tmpLambda * (2.68 - pu), 1.57 * tmpLambda);

                case ShapeType.RectangularTube:
                    return 0.65 * tmpLambda;

                case ShapeType.Pipe:
                    return 0.053 * shape.E / (Ry * shape.Fy);
                case ShapeType.Tee:
                case ShapeType.Angle:
                case ShapeType.DoubleAngle:
                case ShapeType.Rectangle:

                    return 0.32 * tmpLambda;

                case ShapeType.Circle:
                    throw new IXRARIXException("circle in LambdaHD");

                default:
                    throw new ArgumentOutOfRangeException(nameof(shape.Type), Resources.AddedANewEnumValue, nameof(ShapeType));
            }
        }

        /// <summary>
        /// Limits for moderately ductile members; HP sections here use fixed flange and web limits
        /// instead of being exempt.
        /// </summary>
        private static double LambdaMD(SteelShape shape, Framing framing, double Ry, double phi, double Pu, bool wantFlange)
        {
            double tmpLambda = Math.Sqrt(shape.E / (Ry * shape.Fy));
            switch (shape.Type)
            {
                case ShapeType.Channel:
                case ShapeType.IShape:
                    if (shape.IsHP)
                    {
                        return wantFlange
                                   ? 0.48 * tmpLambda
                                   : 1.57 * tmpLambda;
                    }

                    if (wantFlange) { return 0.4 * tmpLambda; }

                    if (framing == Framing.Bracing) { return 1.57 * tmpLambda; }

                    double RyFyAg = Ry * shape.Fy * shape.Area;
                    double pu = Math.Abs(Pu) / (phi * RyFyAg);

                    // Low-axial branch for pu up to 0.114; larger pu uses a linear limit held at
                    // or above 1.57 sqrt(E/(Ry Fy)).
                    return pu <= 0.114
                               ? 3.96 * tmpLambda * (1 - 3.04 * pu)
                               : Math.Max(1.29 * tmpLambda * (2.12 - pu), 1.57 * tmpLambda);

                case ShapeType.RectangularTube:
                    return framing == Framing.Bracing
                               ? 0.76 * tmpLambda
                               : 1.18 * tmpLambda;

                case ShapeType.Pipe:
                    return 0.062 * shape.E / (Ry * shape.Fy);

                case ShapeType.Angle:
                case ShapeType.DoubleAngle:
                case ShapeType.Tee:
                case ShapeType.Rectangle:
                    return 0.4 * tmpLambda;

                case ShapeType.Circle:
                    throw new IXRARIXException("circle in LambdaHD");

                default:
                    throw new ArgumentOutOfRangeException(nameof(shape.Type), Resources.AddedANewEnumValue, nameof(ShapeType));
            }
        }

        /// <summary>
        /// Builds a unitless unity from the ratio and its limit.
        /// </summary>
        private static CheckUnity Build(double lambda, double limit) => new (lambda, limit, ETUnit.UNITLESS_UNIT, "Table D1.1 Seismic");
    }

    /// <summary>
    /// Shear capacity per shape type, each computed as 0.6 Fy times a shear area times Cv, plus the
    /// factors that OmegaShear and PhiShear supply to the outer class.
    /// </summary>
    public static class ShearEqns2016
    {
        /// <summary>
        /// Only strong-axis shear on qualifying rolled I-shapes gets 1.5; everything else uses
        /// 1.67.
        /// </summary>
        public static double OmegaShear(SteelShape shape, bool isWeak) => isWeak || !IsQualifiedIShape(shape) ? 1.67 : 1.5;
        /// <summary>
        /// Matches OmegaShear: 1.0 for qualifying rolled I-shapes in strong-axis shear, otherwise
        /// 0.9.
        /// </summary>
        public static double PhiShear(SteelShape shape, bool isWeak) => isWeak || !IsQualifiedIShape(shape) ? 0.9 : 1.0;

        /// <returns>per shape type</returns>
        public static SpecCapacity Vn(SteelShape shape, bool isWeak) =>
            shape.Type switch
            {
                ShapeType.Channel => Vn_Channel(shape, isWeak),
                ShapeType.IShape => Vn_IShape(shape, isWeak),
                ShapeType.DoubleAngle or
                    ShapeType.Tee => Vn_Tee(shape, isWeak),
                ShapeType.Pipe => Vn_Pipe(shape),
                ShapeType.RectangularTube => Vn_Tube(shape, isWeak),
                ShapeType.Rectangle => Vn_Rectangle(shape),
                ShapeType.Circle => Vn_Circle(shape),
                _ => throw new IXRARIXException("Bad shape type in Vn calculation"),
            };

        /// <summary>
        /// The angle leg selected by isGeoYDirection acts as the shear area with kv = 1.2.
        /// </summary>
        public static SpecCapacity Vn_Angle(SteelShape shape, bool isGeoYDirection)
        {
            double h = isGeoYDirection ? shape.Depth : shape.Width,
                   Aw = h * shape.Tw,
                   Cv2tmp = Cv2Eqn(h / shape.Tw, 1.2, shape.Material);

            return ForceCapacity(0.6 * shape.Fy, Aw, Cv2tmp, "G3-1");
        }

        private static SpecCapacity Vn_IShape(SteelShape shape, bool isWeak)
        {
            if (isWeak)
            {
                // Weak-axis I-shape shear uses both flanges, or a quarter of the area for a
                // virtual joist girder.
                return ForceCapacity(0.6 * shape.Fy, shape.IsVirtualJoistGirder ? 0.25 * shape.Area : 2 * shape.Width * shape.Tf, Cv2Eqn(shape.b_t, 1.2, shape.Material), "G6-1");
            }

            // Qualifying rolled I-shapes take Cv1 = 1 without evaluating the web ratio.
            double Cv1 = IsQualifiedIShape(shape) ? 1.0 : Cv1Eqn(shape.h_tw, 5.34, shape.Material);

            return ForceCapacity(0.6 * shape.Fy, shape.IsVirtualJoistGirder ? 0.25 * shape.Area : shape.Depth * shape.Tw, Cv1, "G2-1").WithDetail("h/tw", ETUnit.UNITLESS_UNIT, shape.h_tw);
        }

        private static SpecCapacity Vn_Channel(SteelShape shape, bool isWeak)
        {
            // Channels use the web with Cv1 for strong-axis shear and both flanges with Cv2 for
            // weak-axis shear.
            return !isWeak
            ? ForceCapacity(0.6 * shape.Fy, shape.Depth * shape.Tw, Cv1Eqn(shape.h_tw, 5.34, shape.Material), "G2-1")
            : ForceCapacity(0.6 * shape.Fy, 2 * shape.Width * shape.Tf, Cv2Eqn(shape.b_t, 1.2, shape.Material), "G6-1");
        }

        private static SpecCapacity Vn_Tee(SteelShape shape, bool isWeak)
        {
            // Which element resists shear follows ShearInTeeStem, and its ratio feeds Cv2.
            bool isStemInFlexure = ShearInTeeStem(shape, isWeak);

            double area = isStemInFlexure ? shape.Depth * shape.Tw : shape.Width * shape.Tf,
                   Cv2 = Cv2Eqn(isStemInFlexure ? shape.h_tw : shape.b_t, 1.2, shape.Material);

            string provision = isStemInFlexure ? @"G3-1" : "G6-1";
            return ForceCapacity(0.6 * shape.Fy, area, Cv2, provision);
        }

        private static SpecCapacity Vn_Tube(SteelShape shape, bool isWeak)
        {
            // Tube wall height is the dimension less three wall thicknesses, with kv = 5, and two
            // walls carry shear.
            double h0 = (isWeak ? shape.Width : shape.Depth) - 3 * shape.Tw,
                   Cv2 = Cv2Eqn(h0 / shape.Tw, 5, shape.Material);
            return ForceCapacity(0.6 * shape.Fy, 2 * h0 * shape.Tw, Cv2, "G4-1");
        }

        private static SpecCapacity Vn_Rectangle(SteelShape shape)
        {
            // Solid rectangles use the larger of the two ratios for Cv2 and the full area.
            double Cv2 = Cv2Eqn(Math.Max(shape.b_t, shape.h_tw), 5, shape.Material);
            return ForceCapacity(0.6 * shape.Fy, shape.Area, Cv2, "G4-1");
        }

        /// <summary>
        /// Circles take 0.6 Fy on the full area with no Cv.
        /// </summary>
        private static SpecCapacity Vn_Circle(SteelShape shape) => ForceCapacity(0.6 * shape.Fy, shape.Area, "G4-1");

        private static SpecCapacity Vn_Pipe(SteelShape shape)
        {
            // Example: E = 29000 with D/t = 40 gives 0.78 × 29000 / 253 ≈ 89, so the cap 0.6 × 50
            // = 30 governs; half the area carries shear.
            double Fcr = Math.Min(0.78 * shape.E / Math.Pow(shape.b_t, 1.5), 0.6 * shape.Fy);
            return ForceCapacity(Fcr, shape.Area / 2, "G5-1").WithDetail("Fcr", ETUnit.STRESS_UNIT, Fcr);
        }

        #region Helpers

        #region CvGeneral
        /// <summary>
        /// A rolled I-shape qualifies when h/tw is below 2.24 sqrt(E/Fy).
        /// </summary>
        private static bool IsQualifiedIShape(SteelShape shape) => shape.IsRolledIShape && shape.h_tw < 2.24 * shape.Sqrt_E_Fy;

        /// <summary>
        /// Cv1 is 1 up to the yield limit and then falls off as the limit divided by h/t, with no
        /// separate elastic branch.
        /// </summary>
        private static double Cv1Eqn(double h_t, double kv, Data.Materials.Steel material)
        {
            return h_t <= YieldingLimit(kv, material)
                       ? 1.0
                       : InelasticCv(h_t, kv, material);
        }

        /// <summary>
        /// Cv2 adds the elastic branch past the inelastic limit. Example with kv = 5 and E/Fy =
        /// 580: the limits are about 59.2 and 73.8, so h/t = 65 gives 0.911 and h/t = 80 gives
        /// about 0.684.
        /// </summary>
        private static double Cv2Eqn(double h_t, double kv, Data.Materials.Steel material)
        {
            return Math.Min(1.0,
                            h_t <= YieldingLimit(kv, material)
                                ? 1.0
                                : h_t <= InelasticLimit(kv, material)
                                    ? InelasticCv(h_t, kv, material)
                                    : ElasticCv(h_t, kv, material));
        }

        private static double InelasticCv(double h_t, double kv, Data.Materials.Steel material)
        {
            return YieldingLimit(kv, material) / h_t;
        }

        //elastic shear buckling
        private static double ElasticCv(double h_t, double kv, Data.Materials.Steel material)
        {
            return 1.51 * material.E * kv / (Math.Pow(h_t, 2) * material.Fy);
        }

        /// <summary>
        /// 1.1 sqrt(kv E/Fy), the ratio up to which Cv is 1.
        /// </summary>
        private static double YieldingLimit(double kv, Data.Materials.Steel material)
        => 1.1 * Math.Sqrt(kv * material.E / material.Fy);        

        private static double InelasticLimit(double kv, Data.Materials.Steel material)
        => 1.37 * Math.Sqrt(kv * material.E / material.Fy);
        #endregion

        /// <summary>
        /// For a normal tee, strong-axis shear goes to the stem; a sideways section swaps this.
        /// </summary>
        private static bool ShearInTeeStem(SteelShape shape, bool isWeak) => isWeak == IsWonkyShape(shape);

        /// <summary>
        /// Uses the geometric IxGeo and IyGeo, while the flexure class's check compares the
        /// section's Ix and Iy.
        /// </summary>
        private static bool IsWonkyShape(SteelShape shape) => shape.IxGeo < shape.IyGeo;

        #region ForceCapacity

        /// <summary>
        /// Nominal shear force with the shear area attached as a detail.
        /// </summary>
        private static SpecCapacity ForceCapacity(double stress, double area, string reference) =>
            new SpecCapacity(stress * area, ETUnit.FORCE_UNIT, reference).WithDetail("Shear Area", ETUnit.AREA_SMALL_UNIT, area);

        /// <summary>
        /// Applies Cv to the stress before multiplying by area and also records Cv.
        /// </summary>
        private static SpecCapacity ForceCapacity(double stress, double area, double Cv, string reference) =>
            ForceCapacity(stress * Cv, area, reference).WithDetail("Cv", ETUnit.UNITLESS_UNIT, Cv);
        #endregion
        #endregion
    }

    #endregion
}
