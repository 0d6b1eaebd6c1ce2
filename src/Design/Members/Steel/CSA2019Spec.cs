/*
 * Checks steel members for shear, tension, compression, bending and their combinations, returning
 * Results.CheckUnity values whose capacities come from the nested CSA2019Eqns class and carry
 * clause references such as 13.3.1 or 13.9.3. The public methods pair each demand with a capacity
 * and a 0.9 factor. Double angles, tees in single-axis bending and every torsion check are handed
 * to the AISC 2016 LRFD specification from SteelCodes, and each such result is tagged with a note.
 * Inside CSA2019Eqns, width-thickness ratios class each section by Table 1 for axial compression
 * and Table 2 for flexure, and that class picks the capacity formula. Compression computes the
 * elastic buckling stress Fe, then Cr on the gross area and, when slender, on a reduced area or
 * stress; bending takes the governing of braced and lateral-torsional capacity; the combined
 * checks feed the single-axis unities into interaction sums.
 */
using System;
using System.Linq;
using IXRARIX.Core.Utility;

using IXRARIX.Data.Shapes;
using IXRARIX.Data.Shapes.Parametric;

namespace IXRARIX.Design.Members.Steel
{
    // MoreLinq's MaxBy, MinBy, Max and Min rather than System.Linq's
    using IXRARIX.Core.Utility;
    using Results = IXRARIX.Design.Results;
    /// <summary>
    /// The private constructor means the static LRFD field is the only instance, so every caller
    /// reaches these checks through that one object and its ISteelSpec members.
    /// </summary>
    public class CSA2019Spec : ISteelSpec
    {
        public static readonly CSA2019Spec LRFD = new CSA2019Spec();

        /// <summary>
        /// Detail text appended to each result produced by the AISC fallback, so a report shows
        /// which specification gave the number; it is built once and shared by every call.
        /// </summary>
        private readonly string mAISCMessage;

        private CSA2019Spec()
        {
            mAISCMessage = "Checked using the " + SteelCodes.Name(SteelCodes.Specification.AISC2016_LRFD) + " Spec";
        }

        #region Public methods

        public Results.CheckUnity CheckShear(SteelShape shape, double shearForce, bool isWeak)
        {
            // The capacity is shear area times Fs from ShearCapacity, with no factor applied; the
            // 0.9 passed here travels with it into the CheckUnity. isWeak picks both the shear
            // area and the width-thickness ratio that sets Fs.
            return new Results.CheckUnity(shearForce, .9, CSA2019Eqns.ShearCapacity(shape, isWeak));
        }

        public Results.CheckUnity CheckShearAngle(SteelShape angle, double shearForce, bool isGeoYDirection)
        {
            // Angles share the general shear path; the direction flag is forwarded unchanged as
            // the isWeak switch, so true means the weak-axis shear area and ratio.
            return CheckShear(angle, shearForce, isGeoYDirection);
        }

        public Results.CheckUnity CheckTension(SteelShape shape, double tensionForce)
        {
            // Gross-section yield only, 0.9·Fy·A, with clause 13.2.a.i as reference. Example: Fy
            // 50 and A 10 give a capacity of 450 in the shape's force unit.
            return new Results.CheckUnity(tensionForce, .9 * shape.Fy * shape.Area, Core.Units.ETUnit.FORCE_UNIT, "13.2.a.i");
        }

        public Results.CheckUnity CheckCompression(SteelShape shape, double compression, double KLz, double KLy, double KLtor, bool checkContrainedFTB)
        {
            // CSA2019Eqns.CheckCompression returns the governing of gross-area buckling and
            // local-buckling capacity, and that is paired here with 0.9.
            return new Results.CheckUnity(compression, 0.9, CSA2019Eqns.CheckCompression(shape, KLz, KLy, KLtor));
        }

        public Results.CheckUnity CheckStrongBending(SteelShape shape, double Mz, double Fx, double Lb, double Cb)
        {
            // Double angles and tees take the AISC result tagged with mAISCMessage. Among the
            // nested equations, Mr_135ciii throws for angle types and MrUnbraced returns an error
            // capacity for double angles and tees.
            if (shape.IsDoubleAngle) return GetAISCFallback().CheckStrongBending(shape, Mz, Fx, Lb, Cb).WithDetail(mAISCMessage);
            if (shape.IsTee) return GetAISCFallback().CheckStrongBending(shape, Mz, Fx, Lb, Cb).WithDetail(mAISCMessage);
            // Classes the flange from the sign of Mz and the web from Mz's sign and the axial
            // force Fx, then takes the governing of the braced and lateral-torsional capacities.
            var capacity = CSA2019Eqns.StrongBendingCapacity(shape, Mz, Fx, Lb, Cb);
            // Confirms the comparer produced a capacity before it is wrapped with the demand and
            // the 0.9 factor.
            Core.Utility.Debugging.AssertObject(capacity, "Capacity cannot be null");
            return new Results.CheckUnity(Mz, .9, capacity);
        }

        public Results.CheckUnity CheckWeakBending(SteelShape shape, double My, double Fx, double Lb)
        {
            if (shape.IsDoubleAngle) return GetAISCFallback().CheckWeakBending(shape, My, Fx, Lb).WithDetail(mAISCMessage);
            if (shape.IsTee) return GetAISCFallback().CheckWeakBending(shape, My, Fx, Lb).WithDetail(mAISCMessage);
            // Weak-axis capacity is always the braced value: WeakBendingCapacity passes Cb 1 and
            // MrUnbraced returns null whenever isWeak is set, so Lb does not change the result.
            var capacity = CSA2019Eqns.WeakBendingCapacity(shape, My, Fx, Lb);
            Core.Utility.Debugging.AssertObject(capacity, "Capacity cannot be null");
            return new Results.CheckUnity(My, .9, capacity);
        }

        public double CalculateCb(SteelShape shape, double Mmax, double MA, double MB, double MC, bool ignored)
        {
            // Cb starts at 1.0 and only changes for symmetric shapes and angles with a nonzero
            // moment sum.
            double Cb = 1.0;
            // Pipes and shapes that are neither doubly symmetric, only singly symmetric nor angles
            // keep Cb 1.0.
            if (shape.IsPipe == false && (shape.IsDoublySymmetric || shape.IsOnlySinglySymmetric || shape.IsAngle))
            {
                // Weighted root sum of the peak moment and the moments at the three points.
                // Example: Mmax 100 with MA, MB and MC all 100 gives sqrt(100²·16) = 400, so Cb =
                // 400/400 = 1.
                double M = System.Math.Sqrt(Mmax * Mmax + 4 * MA * MA + 7 * MB * MB + 4 * MC * MC);
                // When all four moments are zero M is zero; the guard avoids dividing by it and
                // leaves Cb at 1.
                if (M > 0)
                {
                    Cb = 4 * System.Math.Abs(Mmax) / M;
                    // Clamps into 1.0 to 2.5. Example: Mmax 100 with MA, MB and MC zero gives
                    // 400/100 = 4, which is cut to 2.5.
                    DoubleUtility.CorrectForRangeAlways(ref Cb, 1.0, 2.5);
                }
            }
            return Cb;
        }

        public Results.CheckUnity CheckCombined(SteelShape shape, double Fx, double Mz, double My, Members.Model.BracingLengths bracing, double Cbz, bool checkContrainedFTB)
        {
            // Negative Fx is compression; zero or positive Fx takes the tension path.
            bool isCompression = (Fx < 0);

            // Despite its name, checkCompression holds the tension check when Fx is not negative;
            // both interaction routines take it as the axial unity.
            var checkCompression = isCompression
                ? CheckCompression(shape, Fx, bracing.KLz, bracing.KLy, bracing.KLtor, checkContrainedFTB)
                : CheckTension(shape, Fx);
            // Each axis is checked twice, at its real unbraced length and at zero, where
            // MrUnbraced returns null so only the braced capacity remains. Only the tension
            // interaction reads the zero-length results.
            var strong = CheckBiaxialStrongBending(bracing.Lbz);
            var strongAssumeBraced = CheckBiaxialStrongBending(0);
            // Weak-axis capacity ignores length because MrUnbraced returns null for isWeak, so
            // weak and weakAssumeBraced end up with the same capacity.
            var weak = CheckBiaxialWeakBending(bracing.Ly);
            var weakAssumeBraced = CheckBiaxialWeakBending(0);

            // The interaction result gets the details of the axial and real-length bending checks
            // appended, so a report shows the inputs behind the combined unity.
            return isCompression
                ? CSA2019Eqns.CheckCombinedCompression(shape, checkCompression, strong, weak)
                    .WithDetails(checkCompression.Details).WithDetails(strong.Details).WithDetails(weak.Details)
                : CSA2019Eqns.CheckCombinedTension(shape, checkCompression, strong, weak, strongAssumeBraced, weakAssumeBraced)
                    .WithDetails(checkCompression.Details).WithDetails(strong.Details).WithDetails(weak.Details);

            // Local function capturing shape, Mz, My, Fx and Cbz; only Lb varies between its two
            // calls.
            Results.CheckUnity CheckBiaxialStrongBending(double Lb)
            {
                // Double angles and tees reuse CheckStrongBending, which routes them to the AISC
                // fallback, so no biaxial classification is applied to them.
                if (shape.IsDoubleAngle || shape.IsTee)
                    return CheckStrongBending(shape, Mz, Fx, Lb, Cbz);
                // The flange class follows the sign of Mz; the web class comes from the biaxial
                // classifier, which falls back to the single-axis web class unless Fx, Mz and My
                // are all nonzero.
                var flangeClass = CSA2019Eqns.GetFlangeSlenderness(shape, false, Mz > 0);
                var webClass = CSA2019Eqns.GetBiaxialWebSlenderness(shape, Fx, Mz, My, false);
                // The biaxial capacity call takes the supplied classes instead of deriving its
                // own, so the biaxial web class steers the Mr formula.
                var capacity = CSA2019Eqns.BiaxialStrongBendingCapacity(shape, Mz, Fx, Lb, Cbz, flangeClass, webClass);
                Core.Utility.Debugging.AssertObject(capacity, "Capacity cannot be null");
                return new Results.CheckUnity(Mz, .9, capacity);
            }

            // Weak-axis twin of the function above; Cbz is not used because weak bending always
            // uses Cb 1.
            Results.CheckUnity CheckBiaxialWeakBending(double Lb)
            {
                if (shape.IsDoubleAngle || shape.IsTee)
                    return CheckWeakBending(shape, My, Fx, Lb);
                // The flange class for weak bending follows the sign of My.
                var flangeClass = CSA2019Eqns.GetFlangeSlenderness(shape, true, My > 0);
                var webClass = CSA2019Eqns.GetBiaxialWebSlenderness(shape, Fx, Mz, My, true);
                var capacity = CSA2019Eqns.BiaxialWeakBendingCapacity(shape, My, Fx, Lb, flangeClass, webClass);
                Core.Utility.Debugging.AssertObject(capacity, "Capacity cannot be null");
                return new Results.CheckUnity(My, .9, capacity);
            }
        }

        public Results.CheckUnity CheckCombinedTorsion(SteelShape shape, double unityP, double unityMz, double unityMy,
            double unityVz, double unityVy, double Tx, double? phi1, double? phi2, double? phi3, double L)
        {
            // Torsion is not computed to CSA here: all three torsion checks return the AISC
            // fallback result with mAISCMessage appended.
            return GetAISCFallback().CheckCombinedTorsion(shape, unityP, unityMz, unityMy, unityVz, unityVy, Tx, phi1, phi2, phi3, L)
                .WithDetail(mAISCMessage);
        }

        public Results.CheckUnity CheckTorsionShear(SteelShape shape, double Tx, double? phi1, double? phi3, double L)
        {
            return GetAISCFallback().CheckTorsionShear(shape, Tx, phi1, phi3, L)
                .WithDetail(mAISCMessage);
        }

        public Results.CheckUnity CheckTorsionNormal(SteelShape shape, double phi2)
        {
            return GetAISCFallback().CheckTorsionNormal(shape, phi2)
                .WithDetail(mAISCMessage);
        }

        public Results.CheckUnity CheckCompositeBending(SteelShape shape, CompositeBeamParameters compositeBeam, double Mz, double Lb, double L, int Nstuds)
        {
            // Composite bending is not supported; the result carries Mz as its demand and the
            // message in place of a capacity.
            return CompositeBendingError(Mz);
        }

        public DeflectionScale CalcCompositeDeflectionScale(SteelShape shape, CompositeBeamParameters cb, double span, int Nstuds)
        {
            // Returns DeflectionScale.One whatever the inputs, since no composite action is
            // modelled by this specification.
            return DeflectionScale.One;
        }

        public Results.CheckUnity CheckCompositeDetailing(SteelShape shape, CompositeBeamParameters cb)
        {
            // Detailing reports the same unsupported-composite result as bending, with 2 passed as
            // its demand value.
            return CompositeBendingError(2);
        }

        private static Results.CheckUnity CompositeBendingError(double Mz)
        {
            // Builds the message-bearing CheckUnity in the moment unit with the reference "none".
            return new Results.CheckUnity(Mz, Core.Units.ETUnit.MOMENT_UNIT, "none", "CSA specification does not support composite bending");
        }

        public bool NeedsSeismicCheck(SteelParameters sp)
        {
            // This specification reports that no seismic check is needed for any parameters.
            return false;
        }

        public Results.CheckUnity CheckSeismicCompact(SteelShape shape, SteelParameters sp, bool hasFlexure, double Pu, Core.Engineering.Framing framing)
        {
            // Returns null instead of a CheckUnity, so any caller reaching this must handle a null
            // result.
            return null; // not checked
        }

        #endregion

        #region Private methods

        private static ISteelSpec GetAISCFallback()
        {
            // The AISC 2016 LRFD specification is fetched from SteelCodes on every call rather
            // than held in a field.
            return SteelCodes.GetSpecification(SteelCodes.Specification.AISC2016_LRFD);
        }

        #endregion

        /// <summary>
        /// Static equations behind the public checks: classification, buckling stresses, section
        /// capacities and interaction sums. Every method is static and reads only the SteelShape
        /// and the values passed in.
        /// </summary>
        private static class CSA2019Eqns
        {
            /// <summary>
            /// Declaration order matters: GetWorstSlenderness ranks by the underlying enum value,
            /// so Class1or2 (0) is best, Class3 (1) next and Class4 (2) worst.
            /// </summary>
            public enum Table2Class
            {
                /// <summary>
                /// When the section area (S) is used for strength calculation, the corresponding value of the moment will produce either 
                /// first yield or a fully plastic cross-section
                /// </summary>
                Class1or2,

                /// <summary>
                /// When the section area (S) is used for strength calculation, the corresponding value of the moment will produce first yield at the cross-sectional
                /// extreme fibre only, with no plastic strains anywhere in the cross-section (i.e. an elasto-plastic cross-section)
                /// </summary>
                Class3,

                /// <summary>
                /// The flange and web widths are greater than the Class 3 limits, but are not greater than non-dimensional limits beyond which the buckling behaviour 
                /// depends on the location and distribution of residual stresses in the cross-section
                /// </summary>
                Class4
            }

            /// <summary>
            /// Element kinds for the axial width-thickness limits; each maps to one constant in
            /// Table1Limit.
            /// </summary>
            private enum AxialCompressionElement
            {
                SupportedOneEdge,
                SupportedTwoEdges,
                AngleLeg,
                StemOfTee,
                CircularHollow
            }

            /// <summary>
            /// Element kinds for the flexural limits; each maps to a class 2 and class 3 limit pair
            /// in GetTable2Class.
            /// </summary>
            private enum FlexuralCompressionElement
            {
                SupportedOneEdge,
                SupportedOneEdgeWithTraction,
                SupportedTwoEdges,
                WeakBendingIWeb,
                StrongBendingIWeb,
                BiaxialBendingIWeb,
                CircularHollow
            }

            /// <summary>
            /// Holds the KL/r values of one member: about the strong and weak axes, and, for singly
            /// symmetric shapes, about the axis of symmetry and the other axis.
            /// </summary>
            private class Slenderness
            {
                private readonly double mStrong;
                private readonly double mWeak;
                private readonly double? mSymmetry;
                private readonly double? mNonSymmetry;

                public Slenderness(double strong, double weak, double? symmetry)
                {
                    mStrong = strong;
                    mWeak = weak;
                    mSymmetry = symmetry;
                    // NonSymmetry is whichever of strong and weak was not chosen as Symmetry, and
                    // null when Symmetry is null. Example: strong 80, weak 120, symmetry 120 gives
                    // NonSymmetry 80; if strong equals symmetry it takes weak.
                    mNonSymmetry = symmetry.HasValue ? (DoubleUtility.Equals(symmetry, strong)) ? weak : strong : null;
                }

                public double Strong { get { return mStrong; } }

                public double Weak { get { return mWeak; } }

                public double? Symmetry { get { return mSymmetry; } }

                public double? NonSymmetry { get { return mNonSymmetry; } }
            }

            /// <summary>
            /// Stands for "this buckling mode does not occur", for example EulerBuckling when KL/r
            /// is zero or less, or CalcFez for tubes and pipes.
            /// </summary>
            private const double Infinity = double.PositiveInfinity;

            #region Slenderness limits

            /// <summary>
            /// 13.3.4 (d)
            /// </summary>
            private static bool IsSlenderForCompression(SteelShape shape)
            {
                // Both ratios are computed for every shape, but only the cases below that read
                // them decide the result.
                double cflgRatio = CompressionFlangeRatio(shape);
                double cwebRatio = CompressionWebRatio(shape);
                // Rectangle and Circle fall through to false, so solid sections are never slender.
                // Any unlisted type throws, even though the default label sits before their case
                // labels.
                switch (shape.Type)
                {
                    case SteelShape.ShapeType.Channel:
                    case SteelShape.ShapeType.IShape:
                        // Table 1 - Axial Compression - Both channel and I Shape 
                        if (cflgRatio > Table1Limit(shape, true)) return true;
                        if (cwebRatio > Table1Limit(shape, false)) return true;
                        break;
                    // Both angle legs are tested against the same AngleLeg limit, because
                    // Table1Limit returns that limit for angle types whatever wantFlange is.
                    case SteelShape.ShapeType.Angle:
                    case SteelShape.ShapeType.DoubleAngle:
                        // Table 1 - Axial Compression - Angles
                        if (cflgRatio > Table1Limit(shape, false)) return true;
                        if (cwebRatio > Table1Limit(shape, false)) return true;
                        break;
                    case SteelShape.ShapeType.Tee:
                        // Table 1 - Axial Compression - Tees
                        if (cflgRatio > Table1Limit(shape, true)) return true;
                        if (cwebRatio > Table1Limit(shape, false)) return true;
                        break;
                    // Pipes test only the b_t ratio, against 23000/Fy rather than a square-root
                    // limit.
                    case SteelShape.ShapeType.Pipe:
                        // Table 1 - Axial Compression - Circular - Hollow
                        if (cflgRatio > Table1Limit(shape, false)) return true;
                        break;
                    case SteelShape.ShapeType.RectangularTube:
                        // Table 1 - Axial Compression - Hollow Sections
                        if (cflgRatio > Table1Limit(shape, false)) return true;
                        if (cwebRatio > Table1Limit(shape, false)) return true;
                        break;
                    default:
                        throw new NotImplementedException("New shape type?");
                    case SteelShape.ShapeType.Rectangle:
                    case SteelShape.ShapeType.Circle:
                        break;
                }
                return false;
            }

            private static double CompressionFlangeRatio(SteelShape shape)
            {
                switch (shape.Type)
                {
                    case SteelShape.ShapeType.RectangularTube:
                        // Tube flange ratio takes four wall thicknesses off the width. Example:
                        // width 200 and wall 10 give (200 − 40)/10 = 16.
                        return (shape.Width - 4 * shape.Tw) / shape.Tw;
                    default:
                        return shape.b_t;
                }
            }

            private static double CompressionWebRatio(SteelShape shape)
            {
                switch (shape.Type)
                {
                    case SteelShape.ShapeType.Channel:
                    case SteelShape.ShapeType.IShape:
                        return (shape.Depth - 2 * shape.Tf) / shape.Tw;
                    case SteelShape.ShapeType.RectangularTube:
                        // Tubes use the same four-thickness deduction on the depth that the flange
                        // ratio uses on the width.
                        return (shape.Depth - 4 * shape.Tw) / shape.Tw;
                    default:
                        return shape.h_tw;
                }
            }

            private static double Table1Limit(SteelShape shape, bool wantFlange)
            {
                // Table 1 constants are in MPa, so Fy is converted before the limits are formed.
                double metricFy = Core.Units.Support.MetricUtility.ToMPa(shape.Fy);
                switch (shape.Type)
                {
                    case SteelShape.ShapeType.Channel:
                    case SteelShape.ShapeType.IShape:
                        // Table 1 - Axial Compression - Both channel and I Shape 
                        if (wantFlange) return Table1Limit(AxialCompressionElement.SupportedOneEdge, metricFy);
                        return Table1Limit(AxialCompressionElement.SupportedTwoEdges, metricFy);
                    case SteelShape.ShapeType.Angle:
                    case SteelShape.ShapeType.DoubleAngle:
                        // Table 1 - Axial Compression - Angles
                        return Table1Limit(AxialCompressionElement.AngleLeg, metricFy);
                    case SteelShape.ShapeType.Tee:
                        // Table 1 - Axial Compression - Tees
                        if (wantFlange) return Table1Limit(AxialCompressionElement.SupportedOneEdge, metricFy);
                        return Table1Limit(AxialCompressionElement.StemOfTee, metricFy);
                    case SteelShape.ShapeType.Pipe:
                        // Table 1 - Axial Compression - Circular - Hollow
                        return Table1Limit(AxialCompressionElement.CircularHollow, metricFy);
                    case SteelShape.ShapeType.RectangularTube:
                        // Table 1 - Axial Compression - Hollow Sections
                        return Table1Limit(AxialCompressionElement.SupportedTwoEdges, metricFy);
                    case SteelShape.ShapeType.Rectangle:
                    case SteelShape.ShapeType.Circle:
                        // A limit of 1e30 means any ratio is within it, matching the solid-section
                        // case in IsSlenderForCompression.
                        return 1e30;
                    default:
                        throw new NotImplementedException("New shape type?");
                }
            }

            /// <summary>
            /// Limits fall as Fy rises. At Fy 350 MPa (root 18.71): one edge 10.69, two edges
            /// 35.81, angle leg 13.36, tee stem 18.17, circular hollow 23000/350 = 65.7.
            /// </summary>
            private static double Table1Limit(AxialCompressionElement element, double metricFy)
            {
                switch (element)
                {
                    case AxialCompressionElement.SupportedOneEdge:
                        return 200 / Math.Sqrt(metricFy);
                    case AxialCompressionElement.SupportedTwoEdges:
                        return 670 / Math.Sqrt(metricFy);
                    case AxialCompressionElement.AngleLeg:
                        return 250 / Math.Sqrt(metricFy);
                    case AxialCompressionElement.StemOfTee:
                        return 340 / Math.Sqrt(metricFy);
                    case AxialCompressionElement.CircularHollow:
                        return 23000 / metricFy;
                    default:
                        throw new NotImplementedException("New stiffened element type?");
                }
            }

            /// <summary>
            /// Effective area for 13.3.4(a). Rectangle and Circle reach the throw only if called
            /// directly, since IsSlenderForCompression never returns true for them.
            /// </summary>
            private static double CompressionLocalBucklingArea(SteelShape shape)
            {
                switch (shape.Type)
                {
                    case SteelShape.ShapeType.Channel:
                        return AeChannel(shape);
                    case SteelShape.ShapeType.IShape:
                        return AeIShape(shape);
                    case SteelShape.ShapeType.Angle:
                        return AeAngle(shape);
                    case SteelShape.ShapeType.DoubleAngle:
                        return AeDoubleAngle(shape);
                    case SteelShape.ShapeType.Tee:
                        return AeTee(shape);
                    case SteelShape.ShapeType.Pipe:
                        return AePipe(shape);
                    case SteelShape.ShapeType.RectangularTube:
                        return AeRectTube(shape);
                    default:
                        throw new IXRARIXException("bad shape type in CompressionLocalBucklingArea");
                }
            }

            /// <summary>
            /// Area removed from one plate element whose ratio exceeds its Table 1 limit; the
            /// flange uses b_t and Tf, the web h_tw and Tw.
            /// </summary>
            private static double AeElementLoss(SteelShape shape, bool wantFlange)
            {
                double ratio, t;
                if (wantFlange)
                {
                    ratio = shape.b_t;
                    t = shape.Tf;
                }
                else
                {
                    ratio = shape.h_tw;
                    t = shape.Tw;
                }

                double thickness = t;

                // A double angle's web leg uses half of Tw.
                if (shape.IsDoubleAngle && wantFlange == false)
                {
                    thickness *= .5;
                }

                return AeElementLoss(shape, ratio, thickness, wantFlange);
            }

            private static double AeElementLoss(SteelShape shape, double b_t, double t, bool wantFlange)
            {
                // Only the part of the ratio beyond the limit is lost, and ratio times t squared
                // is the width excess times t. Example: ratio 12, limit 10.69, t 10 removes (12 −
                // 10.69)·100 = 131; a ratio within the limit removes nothing.
                double Was = Math.Min(b_t, Table1Limit(shape, wantFlange));
                return (b_t - Was) * t * t;
            }

            private static double AeIShape(SteelShape shape)
            {
                double ast = AeElementLoss(shape, true);
                double web = CompressionWebRatio(shape);
                double asw = AeElementLoss(shape, web, shape.Tw, false);
                return shape.Area - 4 * ast - asw;
            }

            /// <summary>
            /// Channel: only two flange outstands are deducted, plus the web.
            /// </summary>
            private static double AeChannel(SteelShape shape)
            {
                double ast = AeElementLoss(shape, true);
                double web = CompressionWebRatio(shape);
                double asw = AeElementLoss(shape, web, shape.Tw, false);
                return shape.Area - 2 * ast - asw;
            }

            private static double AeTee(SteelShape shape)
            {
                // Tees reuse the channel deduction: two flange outstands plus the stem, whose
                // ratio is h_tw and whose limit is StemOfTee because Table1Limit gives that for a
                // tee web.
                return AeChannel(shape);
            }

            private static double AeRectTube(SteelShape shape)
            {
                // Tubes use Tw as thickness for every wall and deduct the flange and web excess
                // twice each, once per opposite wall.
                double a_t = CompressionFlangeRatio(shape);
                double flange = AeElementLoss(shape, a_t, shape.Tw, true);

                double h_t = CompressionWebRatio(shape);
                double web = AeElementLoss(shape, h_t, shape.Tw, false);
                return shape.Area - 2 * (flange + web);
            }

            private static double AeDoubleAngle(SteelShape shape)
            {
                // Both flange and web losses are doubled, one per angle; the web leg loss is taken
                // at half thickness by AeElementLoss.
                double flange = AeElementLoss(shape, true);
                double web = AeElementLoss(shape, false);
                return shape.Area - 2 * (flange + web);
            }

            private static double AeAngle(SteelShape shape)
            {
                // A single angle deducts each leg once.
                double flange = AeElementLoss(shape, true);
                double web = AeElementLoss(shape, false);
                return shape.Area - flange - web;
            }

            private static double AePipe(SteelShape shape)
            {
                // Pipes keep their full area; their local buckling is handled in 13.3.4(b) by
                // lowering the yield stress instead.
                return shape.Area;
            }

            #endregion

            #region Flexural Slenderness Limits

            /// <summary>
            /// Worst of the flange and web classes for one axis; the combined tension check uses it
            /// to class each axis.
            /// </summary>
            private static Table2Class GetFlexuralSlenderness(SteelShape shape, double Fx, bool weakBending, bool isPositiveM)
            {
                var flangeClass = GetFlangeSlenderness(shape, weakBending, isPositiveM);
                var webClass = GetWebSlenderness(shape, Fx, weakBending, isPositiveM);
                return GetWorstSlenderness(flangeClass, webClass);
            }

            public static Table2Class GetFlangeSlenderness(SteelShape shape, bool weakBending, bool isPositiveM)
            {
                var metricFy = Core.Units.Support.MetricUtility.ToMPa(shape.Fy);

                switch (shape.Type)
                {
                    case SteelShape.ShapeType.Channel:
                    case SteelShape.ShapeType.IShape:
                        {
                            // Table 2 - Flexure Compression - both I-shaped and channel flange
                            var element = weakBending ? FlexuralCompressionElement.SupportedOneEdgeWithTraction : FlexuralCompressionElement.SupportedOneEdge;
                            return GetTable2Class(shape.b_t, element, metricFy);
                        }
                    case SteelShape.ShapeType.Angle:
                        {
                            // Angles test their larger leg ratio and are then floored at Class3,
                            // so an angle flange is never Class1or2; MrBraced_Angle relies on
                            // this.
                            var flangeClass = GetTable2Class(Math.Max(shape.b_t, shape.h_tw), FlexuralCompressionElement.SupportedOneEdge, metricFy);
                            return GetWorstSlenderness(flangeClass, Table2Class.Class3);
                        }
                    case SteelShape.ShapeType.DoubleAngle:
                    {
                        // Double angles take the larger leg ratio without the Class3 floor.
                        return GetTable2Class(Math.Max(shape.b_t, shape.h_tw), FlexuralCompressionElement.SupportedOneEdge, metricFy);
                    }
                    case SteelShape.ShapeType.Tee:
                        {
                            // The first branch runs for a non-wonky tee in strong bending or a
                            // wonky tee in weak bending. There a positive moment classes the
                            // flange as Class1or2 outright and a negative one tests it against the
                            // one-edge limits; otherwise the traction limits apply.
                            bool wonky = IsWonkyShape(shape);
                            // Table 2 - Flexure Compression - Tee & flange
                            if ((wonky == false) != weakBending)
                            {
                                if (isPositiveM)
                                    return Table2Class.Class1or2;
                                return GetTable2Class(shape.b_t, FlexuralCompressionElement.SupportedOneEdge, metricFy);
                            }
                            else
                            {
                                return GetTable2Class(shape.b_t, FlexuralCompressionElement.SupportedOneEdgeWithTraction, metricFy);
                            }
                        }
                    // Pipes test b_t against 18000/Fy and 66000/Fy. Example at Fy 350 MPa: 51.4
                    // and 188.6.
                    case SteelShape.ShapeType.Pipe:
                        {
                            // Table 2 - Flexure Compression - Circular hollow
                            return GetTable2Class(shape.b_t, FlexuralCompressionElement.CircularHollow, metricFy);
                        }
                    // Tube walls use the two-edge limits 525/√Fy and 670/√Fy, about 28.1 and 35.8
                    // at Fy 350 MPa.
                    case SteelShape.ShapeType.RectangularTube:
                        {
                            // Table 2 - Flexure Compression - Sections of rectanguler hollow with uniform H-F ratio
                            // Table 2 - Flexure Compression - Rectangular section with uniform thickness
                            return GetTable2Class(shape.b_t, FlexuralCompressionElement.SupportedTwoEdges, metricFy);
                        }
                    case SteelShape.ShapeType.Rectangle:
                    case SteelShape.ShapeType.Circle:
                        return Table2Class.Class1or2;
                    default:
                        throw new IXRARIXException("Added a new shape type.");
                }
            }

            private static Table2Class GetWebSlenderness(SteelShape shape, double Fx, bool weakBending, bool isPositiveM)
            {
                // Axial compression ratio Cf/Cy; it is zero under tension, so tension leaves the
                // web limits at their largest.
                var Cf_Cy = CalcCf_Cy(shape, Fx);
                var metricFy = Core.Units.Support.MetricUtility.ToMPa(shape.Fy);

                switch (shape.Type)
                {
                    case SteelShape.ShapeType.Channel:
                    case SteelShape.ShapeType.IShape:
                        {
                            // Table 2 - Flexure Compression - Concentric I-Shaped
                            return weakBending
                                ? GetTable2Class(shape.h_tw, CSA2019Eqns.FlexuralCompressionElement.WeakBendingIWeb, metricFy, Cf_Cy)
                                : GetTable2Class(shape.h_tw, CSA2019Eqns.FlexuralCompressionElement.StrongBendingIWeb, metricFy, Cf_Cy);
                        }
                    // Angle webs are classed exactly like angle flanges, with the same Class3
                    // floor.
                    case SteelShape.ShapeType.Angle:
                        {
                            var webClass = GetTable2Class(Math.Max(shape.b_t, shape.h_tw), FlexuralCompressionElement.SupportedOneEdge, metricFy);
                            return GetWorstSlenderness(webClass, Table2Class.Class3);
                        }
                    case SteelShape.ShapeType.DoubleAngle:
                    {
                        return GetTable2Class(Math.Max(shape.b_t, shape.h_tw), FlexuralCompressionElement.SupportedOneEdge, metricFy);
                    }
                    // The tee stem mirrors the flange: in the same branch, a negative moment makes
                    // the stem Class1or2 and a positive one tests h_tw against the traction
                    // limits; in the other branch the stem is always Class1or2.
                    case SteelShape.ShapeType.Tee:
                        {
                            // Table 2 - Flexure Compression - Tee & web
                            bool wonky = IsWonkyShape(shape);
                            if ((wonky == false) != weakBending)
                            {
                                if (!isPositiveM)
                                    return Table2Class.Class1or2;
                                return GetTable2Class(shape.h_tw, FlexuralCompressionElement.SupportedOneEdgeWithTraction, metricFy);
                            }
                            else
                            {
                                return Table2Class.Class1or2;
                            }
                        }
                    // Pipes have no separate web, so the flange test is repeated.
                    case SteelShape.ShapeType.Pipe:
                        {
                            // Table 2 - Flexure Compression - Circular hollow
                            return GetTable2Class(shape.b_t, FlexuralCompressionElement.CircularHollow, metricFy);
                        }
                    // Tube webs use h_tw against the same two-edge limits as the flanges.
                    case SteelShape.ShapeType.RectangularTube:
                        {
                            // Table 2 - Flexure Compression - Sections of rectanguler hollow with uniform H-F ratio
                            // Table 2 - Flexure Compression - Rectangular section with uniform thickness
                            return GetTable2Class(shape.h_tw, FlexuralCompressionElement.SupportedTwoEdges, metricFy);
                        }
                    case SteelShape.ShapeType.Rectangle:
                    case SteelShape.ShapeType.Circle:
                        return Table2Class.Class1or2;
                    default:
                        throw new IXRARIXException("Added a new shape type.");
                }
            }

            private static Table2Class? GetBiaxialWebSlenderness(SteelShape shape, double Fx, double strongMfOverS, double weakMfOverS)
            {
                var Cf_Cy = CalcCf_Cy(shape, Fx);
                var metricFy = Core.Units.Support.MetricUtility.ToMPa(shape.Fy);

                switch (shape.Type)
                {
                    case SteelShape.ShapeType.Channel:
                    case SteelShape.ShapeType.IShape:
                        {
                            // 13.8.4 - Normal and flexural stress combinations - Biaxial flexure with normal load
                            return GetTable2Class(shape.h_tw, FlexuralCompressionElement.BiaxialBendingIWeb, metricFy, Cf_Cy, strongMfOverS, weakMfOverS);
                        }
                    default:
                        return null;
                }
            }

            private static Table2Class GetTable2Class(double ratio, FlexuralCompressionElement element, double metricFy, double? Cf_Cy = null, double? strongMfOverS = null, double? weakMfOverS = null)
            {
                // Every limit below except the circular one divides by this root of Fy in MPa.
                double root = Math.Sqrt(metricFy);
                // Each element yields a class 2 and class 3 limit pair. At Fy 350 MPa (root
                // 18.71): one edge 9.09 and 10.69, one edge with traction 9.09 and 18.17, two
                // edges 28.06 and 35.81.
                switch (element)
                {
                    case FlexuralCompressionElement.SupportedOneEdge:
                        return withinLimit(170 / root, 200 / root);
                    case FlexuralCompressionElement.SupportedOneEdgeWithTraction:
                        return withinLimit(170 / root, 340 / root);
                    case FlexuralCompressionElement.SupportedTwoEdges:
                        return withinLimit(525 / root, 670 / root);
                    case FlexuralCompressionElement.WeakBendingIWeb:
                        {
                            // Weak-bending web example at Fy 350 MPa and Cf/Cy 0.2: class 2 limit
                            // 1700·0.854/18.71 = 77.6 and class 3 limit 1900·0.87/18.71 = 88.3.
                            // Above 0.4 the class 2 limit becomes 525/18.71 = 28.06.
                            Debugging.AssertObject(Cf_Cy, "Must define Cf/Cy for weak bending web slenderness");
                            // Table 2 text from 4th column
                            // Relative bounds from item 12 of the Table
                            return Cf_Cy <= .4
                                ? withinLimit(1700 * (1 - 0.73 * Cf_Cy.Value) / root, 1900 * (1 - 0.65 * Cf_Cy.Value) / root)
                                : withinLimit(525 / root, 1900 * (1 - 0.65 * Cf_Cy.Value) / root);
                        }
                    // Reads Cf_Cy.Value without the assert the other web cases make;
                    // GetWebSlenderness always passes it. Example at Fy 350 MPa and Cf/Cy 0.2:
                    // limits 1700·0.878/18.71 = 79.8 and 88.3.
                    case FlexuralCompressionElement.StrongBendingIWeb:
                        {
                            // Table 2 text from 4th column
                            return withinLimit(1700 * (1 - 0.61 * Cf_Cy.Value) / root, 1900 * (1 - 0.65 * Cf_Cy.Value) / root);
                        }
                    case FlexuralCompressionElement.BiaxialBendingIWeb:
                        {
                            Debugging.AssertObject(Cf_Cy, "Must define Cf/Cy for biaxial bending web slenderness");
                            Debugging.AssertCondition(strongMfOverS.HasValue && weakMfOverS.HasValue, "Must define Mf/S for biaxial bending web slenderness");
                            // When the weak-axis stress Mf/S exceeds 90% of the strong-axis
                            // stress, the weak-bending class 2 limit 525/√Fy is used; otherwise
                            // the strong-bending limits apply.
                            return (Math.Abs(weakMfOverS.Value) > 0.9 * Math.Abs(strongMfOverS.Value))
                                ? withinLimit(525 / root, 1900 * (1 - 0.65 * Cf_Cy.Value) / root)
                                : withinLimit(1700 * (1 - 0.61 * Cf_Cy.Value) / root, 1900 * (1 - 0.65 * Cf_Cy.Value) / root);
                        }
                    case FlexuralCompressionElement.CircularHollow:
                        // Circular limits divide by Fy itself, not its root.
                        return withinLimit(18000 / metricFy, 66000 / metricFy);
                    default:
                        // An element kind without its own case is classed as Class4.
                        return Table2Class.Class4;
                }

                // Limits are inclusive: a ratio equal to the class 2 limit is still Class1or2.
                Table2Class withinLimit(double class2Limit, double class3Limit)
                {
                    if (ratio <= class2Limit)
                        return Table2Class.Class1or2;
                    if (ratio <= class3Limit)
                        return Table2Class.Class3;
                    return Table2Class.Class4;
                }
            }

            private static Table2Class GetWorstSlenderness(Table2Class x, Table2Class y)
            {
                // Returns the worse of the two classes by comparing enum hash codes, which for
                // this int-backed enum follow Class1or2 < Class3 < Class4.
                return (new[] { x, y }).MaxBy(c => c.GetHashCode());
            }

            private static double CalcCf_Cy(SteelShape shape, double Fx)
            {
                // Only compression counts: Cf is the magnitude of a negative Fx and zero
                // otherwise.
                double Cf = Fx < 0 ? -Fx : 0;
                // Example: Fx −90, area 10 and Fy 50 give Cy 450 and Cf/Cy 0.2. Fy is not
                // converted here, so Fx must share the unit of area times Fy.
                double Cy = 0.90 * shape.Area * shape.Fy;
                return Cf / Cy;
            }

            #endregion

            #region Compression axial

            public static Results.SpecCapacity CheckCompression(SteelShape shape, double KLz, double KLy, double KLtor)
            {
                // Fe is the governing elastic buckling stress, and both resistance calculations
                // below use it.
                var Fe = CalcFe(shape, KLz, KLy, KLtor);
                var pass1 = Check_13_3_1(shape, Fe);
                // Null unless the section is slender by Table 1, in which case the comparer sees
                // only the gross-area result.
                var pass2 = Check_13_3_4(shape, Fe);

                // The comparer picks the governing of the gross-area and local-buckling
                // capacities.
                return Results.SpecCapacityComparer.Controlling(pass1, pass2);
            }

            // 13.3.1 Design of members in axial compression
            private static Results.SpecCapacity Check_13_3_1(SteelShape shape, Results.SpecCapacity Fe)
            {
                return CalcCr(Fe, shape.Area, shape.Fy, shape.IsAngle ? "13.3.2.4" : "13.3.1.1")
                .WithDetail("Fy", Core.Units.ETUnit.STRESS_UNIT, shape.Fy)
                .WithDetail("A", Core.Units.ETUnit.AREA_SMALL_UNIT, shape.Area);
            }

            // 13.3.4 Effect of local buckling on compression members
            private static Results.SpecCapacity Check_13_3_4(SteelShape shape, Results.SpecCapacity Fe)
            {
                // Local buckling applies only to sections that are slender by Table 1; otherwise
                // null is returned.
                if (IsSlenderForCompression(shape))
                {
                    if (shape.IsPipe == false)
                    {
                        // 13.3.4 (a)
                        double Ae = CompressionLocalBucklingArea(shape);
                        // Reduced area from CompressionLocalBucklingArea with the full Fy.
                        return CalcCr(Fe, Ae, shape.Fy, "13.3.4a")
                            .WithDetail("Fy", Core.Units.ETUnit.STRESS_UNIT, shape.Fy)
                            .WithDetail("Ae", Core.Units.ETUnit.AREA_SMALL_UNIT, Ae);
                    }
                    else
                    {
                        // 13.3.4 (b)
                        double FyModified = Core.Units.Support.MetricUtility.ToKSI(23000 / shape.b_t);
                        // Pipes keep the gross area but replace Fy with 23000/b_t MPa, converted
                        // with ToKSI. Example: b_t 80 with Fy 350 MPa (limit 65.7, so slender)
                        // gives 287.5 MPa.
                        return CalcCr(Fe, shape.Area, FyModified, "13.3.4b")
                            .WithDetail("Fye", Core.Units.ETUnit.STRESS_UNIT, FyModified)
                            .WithDetail("A", Core.Units.ETUnit.AREA_SMALL_UNIT, shape.Area);
                    }
                }
                return null;
            }

            private static Results.SpecCapacity CalcCr(Results.SpecCapacity FeCalc, double effectiveArea, double Fy, string codeRef)
            {
                var Fe = FeCalc.Capacity;
                // Non-dimensional slenderness from the ratio of yield to buckling stress; an
                // infinite Fe gives λ 0.
                double lambdaC = Math.Sqrt(Fy / Fe);
                // Cr = A·Fy·(1 + λ^2n)^(−1/n) with n 1.34. Example: λ 1 gives 2^−0.746 = 0.596, so
                // Cr is 0.596·A·Fy; λ 0 gives A·Fy. No 0.9 is applied here; CheckCompression
                // passes it to the CheckUnity.
                double Cr = effectiveArea * Fy * Math.Pow(1 + Math.Pow(lambdaC, 2.68), -1 / 1.34);

                var cr = new Results.SpecCapacity(Cr, Core.Units.ETUnit.FORCE_UNIT, codeRef)
                .WithDetail("λ", Core.Units.ETUnit.UNITLESS_UNIT, lambdaC)
                .WithDetail("n", Core.Units.ETUnit.UNITLESS_UNIT, 1.34);

                // Fe's own details are carried over only when Fe is finite.
                var annoted = (!DoubleUtility.IsNanOrInfinity(FeCalc.Capacity))
                    ? cr.WithDetails(FeCalc.Details)
                    : cr;

                return annoted;
            }

            private static Results.SpecCapacity CalcFe(SteelShape shape, double KLz, double KLy, double KLtor)
            {
                // Singly symmetric shapes and double angles use the flexural-torsional route about
                // the symmetry axis; all others go through the doubly-symmetric routine, which
                // also solves the asymmetric cubic when needed.
                if (shape.IsOnlySinglySymmetric || shape.IsDoubleAngle)
                {
                    return CalcFeSingleSymmetric(shape, KLz, KLy, KLtor);
                }
                else
                {
                    return CalcFeDoubleSymmetric(shape, KLz, KLy, KLtor);
                }
            }

            private static Results.SpecCapacity CalcFeEuler(double E, double KL_r)
            {
                return StressCapacity(EulerBuckling(E, KL_r), "13.3.1.2");
            }

            private static double EulerBuckling(double E, double KL_r)
            {
                // A zero or negative KL/r stands for no buckling along that axis and returns
                // infinity rather than dividing by zero.
                if (KL_r <= 0)
                    return Infinity;
                // Euler stress π²E/(KL/r)². Example: E 29000 and KL/r 100 give 9.87·29000/10000 =
                // 28.6.
                return Math.Pow(Math.PI, 2) * E / Math.Pow(KL_r, 2);
            }

            private static Results.SpecCapacity CalcFez(SteelShape shape, double KLtor)
            {
                double A = shape.Area;
                double E = shape.E;
                double G = shape.G;
                double J = shape.J;
                // Polar radius of gyration about the shear centre, read from the underlying shape
                // and assumed present.
                double ro = shape.Shape.Ro.Value;
                // Cw is required before the tube and pipe shortcut below, so a tube or pipe
                // without Cw also throws.
                if (shape.Cw == null)
                    throw new Core.Utility.IXRARIXException("The steel shape must have a positive value for Cw.");
                double Cw = shape.Cw.Value;

                // Tubes, pipes and a zero torsional length give infinity; otherwise Fez =
                // (π²E·Cw/KLtor² + G·J)/(A·ro²).
                double value = shape.IsRectTube || shape.IsPipe || DoubleUtility.IsZero(KLtor)
                    ? Infinity
                    : ((Math.Pow(Math.PI, 2) * E * Cw / Math.Pow(KLtor, 2)) + G * J) / (A * Math.Pow(ro, 2));

                return StressCapacity(value, "13.3.1.2");
            }

            private static Results.SpecCapacity CalcFeyz(SteelShape shape, double KL_rSymmetry, double KLtor)
            {
                // An error on either component stress is returned at once and stops the
                // combination.
                var fey = CalcFeEuler(shape.E, KL_rSymmetry);
                if (fey.Error != null)
                    return fey;

                var fez = CalcFez(shape, KLtor);
                if (fez.Error != null)
                    return fez;

                // shape.H enters the interaction as Ω.
                double omega = shape.H;

                // Example: Fey 30, Fez 50 and Ω 0.8 give (80/1.6)·(1 − sqrt(1 − 4800/6400)) =
                // 50·0.5 = 25. If either stress is infinite the result is infinity.
                double solution = (!IsInfinity(fey.Capacity) && !IsInfinity(fez.Capacity))
                    ? (fey.Capacity + fez.Capacity) / (2 * omega) *
                        (1 - Math.Sqrt(1 - 4 * fey.Capacity * fez.Capacity * omega / Math.Pow(fey.Capacity + fez.Capacity, 2)))
                    : Infinity;

                // Both component stresses are attached as details, labelled "-sym" and "z".
                return StressCapacity(solution, "13.3.1.2")
                    .WithDetail(Fe(fey, "-sym"))
                    .WithDetail(Fe(fez, "z"));
            }
            
            private static Results.SpecCapacity CalcFeAsymmetric(SteelShape s, Results.SpecCapacity Fex, Results.SpecCapacity Fey, Results.SpecCapacity Fez)
            {
                // Cw is required here even though the cubic below does not read it.
                if (s.Cw == null)
                    throw new Core.Utility.IXRARIXException("The steel shape must have a positive, non-zero value for Cw.");

                // If either flexural stress is not finite the cubic cannot be formed, so the
                // result is infinity with the inputs as details.
                if (DoubleUtility.IsNanOrInfinity(Fex.Capacity) || DoubleUtility.IsNanOrInfinity(Fey.Capacity))
                {
                    return finishAsymmetricFe(Infinity, Fex, Fey, Fez);
                }

                // Squared shear-centre offsets in principal axes, each divided by ro.
                double x_r = Math.Pow(s.PrincipalShearCenter.X / s.ro, 2);
                double y_r = Math.Pow(s.PrincipalShearCenter.Y / s.ro, 2);

                // Cubic whose smallest positive root is the flexural-torsional Fe, combining Fex,
                // Fey, Fez and both offset terms.
                Func<double, double> cubic = FeGuess =>
                {
                    return (FeGuess - Fex.Capacity) * (FeGuess - Fey.Capacity) * (FeGuess - Fez.Capacity)
                           - Math.Pow(FeGuess, 2) * (FeGuess - Fey.Capacity) * x_r
                           - Math.Pow(FeGuess, 2) * (FeGuess - Fex.Capacity) * y_r;
                };

                // Bisection method
                const int kMaxStep = 100000;
                // At zero the cubic equals −Fex·Fey·Fez, negative for three positive stresses, so
                // the scan looks for the first positive value.
                double FyLower = 0;
                double Fy1 = cubic(FyLower);
                double Fyupper = 0;
                double increment = 10000;
                double Fmin = 0.001;
                // Scans stresses 1, 2, 3… up to 99999 in steps of 1; the first sign change
                // brackets a root between i − 1 and i.
                for (int i = 1; i < kMaxStep; i++)
                {
                    increment = i;
                    double Fy2 = cubic(increment);
                    // A sign change sets the bracket to [i − 1, i] and re-evaluates the cubic at
                    // the new lower end, since Fy1 must hold the value there for the bisection
                    // test.
                    if (Fy2 * Fy1 < 0)
                    {
                        FyLower = increment - 1.0;
                        Fy1 = cubic(FyLower);
                        Fyupper = increment;
                        break;
                    }
                    else if (DoubleUtility.IsZero(Fy2))
                    {
                        // An integer stress where the cubic is zero is returned directly as the
                        // root.
                        return finishAsymmetricFe(increment, Fex, Fey, Fez);
                    }
                }

                // After a full scan without a sign change, the bounds are untouched (0 and 0), so
                // the cubic is reported as unsolvable.
                if (Fyupper <= FyLower)
                    return finishAsymmetricFe("Cannot solve the cubic equation 13.3.1.1.c.", Fex, Fey, Fez);

                // Halves the bracket until it is no wider than Fmin, 0.001 stress units, keeping
                // the sign change inside.
                while (Fyupper - FyLower > Fmin)
                {
                    double increment_Prev = (FyLower + Fyupper) / 2.0;
                    double Fy3 = cubic(increment_Prev);
                    // A sign opposite to the lower end moves the upper bound down; otherwise the
                    // midpoint becomes the new lower end.
                    if (Fy3 * Fy1 < 0)
                    {
                        Fyupper = increment_Prev;
                    }
                    else if (DoubleUtility.IsZero(Fy3))
                    {
                        return finishAsymmetricFe(increment_Prev, Fex, Fey, Fez);
                    }
                    else
                    {
                        FyLower = increment_Prev;
                        // The lower-end value moves with the lower bound so later sign tests stay
                        // correct.
                        Fy1 = Fy3;
                    }
                }

                // The root reported is the midpoint of the final bracket, within 0.0005 of the
                // true root.
                return finishAsymmetricFe((Fyupper + FyLower) / 2.0, Fex, Fey, Fez);
            }

            private static Results.SpecCapacity finishAsymmetricFe(double root, Results.SpecCapacity Fex, Results.SpecCapacity Fey, Results.SpecCapacity Fez)
            {
                // Wraps a numeric root as a stress labelled 13.3.1.1.c.
                return finishAsymmetricFe(
                    StressCapacity(root, "13.3.1.1.c"),
                    Fex, Fey, Fez);
            }

            private static Results.SpecCapacity finishAsymmetricFe(string error, Results.SpecCapacity Fex, Results.SpecCapacity Fey, Results.SpecCapacity Fez)
            {
                // Wraps a failure message as an error capacity with the same label.
                return finishAsymmetricFe(
                    new Results.SpecCapacity(error, Core.Units.ETUnit.STRESS_UNIT, "13.3.1.1.c"),
                    Fex, Fey, Fez);
            }

            private static Results.SpecCapacity finishAsymmetricFe(Results.SpecCapacity sc, Results.SpecCapacity Fex, Results.SpecCapacity Fey, Results.SpecCapacity Fez)
            {
                // All three component stresses are attached, or shown as "= Infinity" when
                // infinite.
                return sc.WithDetail(Fe(Fex, "x"))
                    .WithDetail(Fe(Fey, "y"))
                    .WithDetail(Fe(Fez, "z"));
            }

            /// <summary>
            /// KL1 pairs with Rz (strong) and KL2 with Ry (weak); a symmetry-axis slenderness is
            /// added only for singly symmetric shapes and double angles.
            /// </summary>
            private static Slenderness GetSlenderness(SteelShape shape, double KL1, double KL2)
            {
                double strong = KL1 / shape.Rz;
                double weak = KL2 / shape.Ry;
                double? symmetry = null;
                if (shape.IsOnlySinglySymmetric || shape.IsDoubleAngle)
                {
                    // A channel's symmetry axis is its strong axis unless the shape is wonky; for
                    // tees and angles it is the weak axis unless wonky. Example: a non-wonky tee
                    // uses KL2/Ry.
                    symmetry = shape.IsChannel
                        ? (IsWonkyShape(shape) ? KL2 / shape.Ry : KL1 / shape.Rz)
                        : (IsWonkyShape(shape) ? KL1 / shape.Rz : KL2 / shape.Ry);
                }
                return new Slenderness(strong, weak, symmetry);
            }

            private static Results.SpecCapacity CalcFeSingleSymmetric(SteelShape shape, double KLz, double KLy, double KLtor)
            {
                var slenderness = GetSlenderness(shape, KLz, KLy);

                if (slenderness.Symmetry.HasValue == false)
                    return new Results.SpecCapacity("Symmetric slenderness for shape is undefined.", Core.Units.ETUnit.STRESS_UNIT, "13.3.1.1b");
                if (slenderness.NonSymmetry.HasValue == false)
                    return new Results.SpecCapacity("Non-symmetric slenderness for shape is undefined.", Core.Units.ETUnit.STRESS_UNIT, "13.3.1.1b");

                // Pure Euler buckling about the non-symmetry axis.
                var nonSymmetricFe = CalcFeEuler(shape.E, slenderness.NonSymmetry.Value);
                // Flexural-torsional buckling about the symmetry axis combined with torsion.
                var symmetricFe = CalcFeyz(shape, slenderness.Symmetry.Value, KLtor);
                // The governing of the two is returned, each carrying its own Fe detail labelled
                // "x" or "yz".
                var condition = Results.SpecCapacityComparer.Controlling(nonSymmetricFe.WithDetail(Fe(nonSymmetricFe, "x")),
                    symmetricFe.WithDetail(Fe(symmetricFe, "yz")));
                return condition;
            }

            private static Results.SpecCapacity CalcFeDoubleSymmetric(SteelShape shape, double KLz, double KLy, double KLtor)
            {
                var slenderness = GetSlenderness(shape, KLz, KLy);
                // Euler buckling about both principal axes plus torsional buckling are always
                // computed.
                var feStrong = CalcFeEuler(shape.E, slenderness.Strong);
                var feWeak = CalcFeEuler(shape.E, slenderness.Weak);
                var fez = CalcFez(shape, KLtor);
                var fe13_3_1_1C = shape.IsDoublySymmetric ? null : CalcFeAsymmetric(shape, feStrong, feWeak, fez);

                // The governing of the three or four stresses becomes Fe.
                return Results.SpecCapacityComparer.Controlling(
                    feStrong.WithDetail(Fe(feStrong, "x")),
                    feWeak.WithDetail(Fe(feWeak, "y")),
                    fez.WithDetail(Fe(fez, "z")),
                    fe13_3_1_1C?.WithDetail(Fe(feStrong, "x"))?.WithDetail(Fe(feWeak, "y"))?.WithDetail(Fe(fez, "z"))?.WithDetail(Fe(fe13_3_1_1C, "")));
            }

            #endregion

            #region Utilities

            private static bool IsInfinity(double d)
            {
                return double.IsInfinity(d);
            }

            private static Results.SpecCapacity StressCapacity(double capacity, string reference)
            {
                return new Results.SpecCapacity(capacity, Core.Units.ETUnit.STRESS_UNIT, reference);
            }

            private static Results.Detail Fe(Results.SpecCapacity fe, string dir)
            {
                // Finite stresses become numeric details; infinite ones become text so no infinite
                // number is printed.
                return (!IsInfinity(fe.Capacity))
                    ? new Results.PhysicalDetail(FeName(fe, dir), Core.Units.ETUnit.STRESS_UNIT, fe.Capacity)
                    : InfiniteFe(fe, dir);
            }

            private static Results.Detail InfiniteFe(Results.SpecCapacity fe, string dir)
            {
                return new Results.TextDetail(FeName(fe, dir) + " = Infinity");
            }

            private static string FeName(Results.SpecCapacity fe, string dir)
            {
                return "Fe" + dir + " (" + fe.Reference + ")";
            }

            #endregion

            #region Flexure

            public static Results.SpecCapacity StrongBendingCapacity(SteelShape shape, double Mz, double Fx, double Lb, double Cb)
            {
                // Classes the flange and web from the sign of Mz and axial force Fx before
                // computing capacity.
                var flangeClass = GetFlangeSlenderness(shape, false, Mz > 0);
                var webClass = GetWebSlenderness(shape, Fx, false, Mz > 0);
                return BendingCapacity(shape, Fx, false, Lb, Cb, flangeClass, webClass);
            }

            public static Results.SpecCapacity BiaxialStrongBendingCapacity(SteelShape shape, double Mz, double Fx, double Lb, double Cb,
                Table2Class flangeBiaxial, Table2Class webBiaxial)
            {
                // Uses classes supplied by the caller, so the biaxial web class from the combined
                // check decides the formula.
                return BendingCapacity(shape, Fx, false, Lb, Cb, flangeBiaxial, webBiaxial);
            }

            public static Results.SpecCapacity WeakBendingCapacity(SteelShape shape, double My, double Fx, double Lb)
            {
                var flangeClass = GetFlangeSlenderness(shape, true, My > 0);
                var webClass = GetWebSlenderness(shape, Fx, true, My > 0);
                // Weak bending always uses Cb 1.
                return BendingCapacity(shape, Fx, true, Lb, 1, flangeClass, webClass);
            }

            public static Results.SpecCapacity BiaxialWeakBendingCapacity(SteelShape shape, double My, double Fx, double Lb,
                Table2Class flangeBiaxial, Table2Class webBiaxial)
            {
                return BendingCapacity(shape, Fx, true, Lb, 1, flangeBiaxial, webBiaxial);
            }

            private static Results.SpecCapacity BendingCapacity(SteelShape shape, double Fx, bool isWeak,
                double Lb, double Cb, Table2Class flange, Table2Class web)
            {
                // The comparer picks the governing of the braced capacity and the
                // lateral-torsional capacity, which is null for weak bending or zero Lb.
                return Results.SpecCapacityComparer.Controlling(
                    MrBraced(shape, Fx, isWeak, flange, web),
                    MrUnbraced(shape, Fx, isWeak, Lb, Cb, flange, web));
            }

            private static Results.SpecCapacity MrBraced(SteelShape shape, double Fx, bool isWeak,
                Table2Class flange, Table2Class web)
            {
                switch (shape.Type)
                {
                    case SteelShape.ShapeType.IShape:
                        return MrBraced_IShape(shape, Fx, isWeak, flange, web);
                    case SteelShape.ShapeType.Angle:
                        return MrBraced_Angle(shape, isWeak, flange, web);
                    case SteelShape.ShapeType.Pipe:
                        return MrBraced_Pipe(shape, isWeak, flange);
                    default:
                        return MrBraced_General(shape, isWeak, flange, web);
                }
            }

            private static Results.SpecCapacity MrBraced_IShape(SteelShape shape, double Fx, bool isWeak,
                Table2Class flange, Table2Class web)
            {
                // The worse of flange and web decides: Class1or2 gives Z·Fy, Class3 gives S·Fy,
                // Class4 goes to the reduction rules.
                switch (GetWorstSlenderness(flange, web))
                {
                    case Table2Class.Class1or2:
                        return CalcMp(shape, isWeak);
                    case Table2Class.Class3:
                        return CalcMyield(shape, isWeak);
                    case Table2Class.Class4:
                    {
                        return MrBraced_IShapeClass4(shape, Fx, isWeak, flange, web);
                    }
                    default:
                        throw new IXRARIXException("Added a new Table2Class.");
                }
            }

            private static Results.SpecCapacity MrBraced_IShapeClass4(SteelShape shape, double Fx, bool isWeak,
                Table2Class flange, Table2Class web)
            {
                // Both elements Class4 leaves the manual note; a Class4 flange with a non-Class4
                // web uses the reduced-flange section from Mr_135ciii.
                if (flange == Table2Class.Class4 && web == Table2Class.Class4)
                    return MrBraced_135c(shape, isWeak, flange, web);
                if (web != Table2Class.Class4)
                    return Mr_135ciii(shape, isWeak);

                // 13.5 (c) (ii)
                double wT = (shape.h_tw * Math.Pow(shape.Tw, 2));
                // A Class4 web alone reduces the class 3 moment by a factor built from web area
                // over flange area and the web's excess slenderness.
                double cT = shape.b_t * Math.Pow(shape.Tf, 2) * 2;
                double wC = 1 - 0.65 * CalcCf_Cy(shape, Fx);
                // Example: h_tw 150, Tw 10, b_t 8, Tf 15 give 15000/3600 = 4.17; with Fy 350 MPa
                // and no axial load the limit is 101.6, so factor = 1 − 0.0005·4.17·48.4 = 0.899.
                var factor = 1 - 0.0005 * (wT / cT) * (shape.h_tw - wC * 1900 / Math.Sqrt(Core.Units.Support.MetricUtility.ToMPa(shape.Fy)));

                var braced = MrBraced(shape, Fx, isWeak, Table2Class.Class3, Table2Class.Class3);
                return new Results.SpecCapacity(factor * braced.Capacity, braced.Unit, "13.5c,ii")
                    .WithDetail("factor (14.3.4)", Core.Units.ETUnit.UNITLESS_UNIT, factor)
                    .WithDetails(braced.Details);
            }

            private static Results.SpecCapacity MrBraced_Angle(SteelShape shape, bool isWeak,
                Table2Class flange, Table2Class web)
            {
                var angleClass = GetWorstSlenderness(flange, web);
                // Angles are never Class1or2, because GetFlangeSlenderness and GetWebSlenderness
                // floor them at Class3.
                Core.Utility.Debugging.CheckCondition(angleClass != Table2Class.Class1or2);

                // 13.5 (d) (i)
                var Myield = CalcMyield(shape, isWeak).WithReference("13.5d,i");
                double maxLeg = Math.Max(shape.b_t, shape.h_tw);
                // Yield moment divided by Fy recovers the minimum section modulus, reported as
                // "S,min".
                double Mp = Myield.Capacity / shape.Fy;
                // Critical stress (200/maxLeg)² MPa converted with ToKSI. Example: maxLeg 16 gives
                // 156.25 MPa.
                double Fcr = Core.Units.Support.MetricUtility.ToKSI(Math.Pow(200 / maxLeg, 2));
                var Mynormalized = new Results.SpecCapacity(Mp * Fcr, Core.Units.ETUnit.MOMENT_UNIT, "13.5d,ii")
                    .WithDetail("S,min", Core.Units.ETUnit.SECTION_MODULUS_UNIT, Mp)
                    .WithDetail("Fcr", Core.Units.ETUnit.STRESS_UNIT, Fcr);
                // A Class4 angle takes the governing of the yield moment and S·Fcr; a Class3 angle
                // keeps the yield moment.
                return (angleClass != Table2Class.Class3)
                    ? Results.SpecCapacityComparer.Controlling(Myield, Mynormalized) // 13.5 (d) (ii)
                    : Myield; // 13.5 (d) (i)
            }

            private static Results.SpecCapacity MrBraced_Pipe(SteelShape shape, bool isWeak,
                Table2Class slenderness)
            {
                switch (slenderness)
                {
                    case Table2Class.Class1or2:
                        return CalcMp(shape, isWeak);
                    case Table2Class.Class3:
                        return CalcMyield(shape, isWeak);
                    // A Class4 pipe uses Fye = 66000/b_t MPa on the minimum section modulus.
                    // Example: b_t 200 gives 330 MPa.
                    case Table2Class.Class4:
                        {
                            // 13.5 (c) (iv)
                            double Fye = Core.Units.Support.MetricUtility.ToKSI(66000 / shape.b_t);
                            return new Results.SpecCapacity(shape.SzMinimum * Fye, Core.Units.ETUnit.MOMENT_UNIT, "13.5c,iv")
                                .WithDetail("Fye", Core.Units.ETUnit.STRESS_UNIT, Fye)
                                .WithDetail("S", Core.Units.ETUnit.SECTION_MODULUS_UNIT, shape.SzMinimum);
                        }
                    default:
                        throw new IXRARIXException("Added a new Table2Class.");
                }
            }

            private static Results.SpecCapacity MrBraced_General(SteelShape shape, bool isWeak,
                Table2Class flange, Table2Class web)
            {
                switch (GetWorstSlenderness(flange, web))
                {
                    case Table2Class.Class1or2:
                        return CalcMp(shape, isWeak);
                    case Table2Class.Class3:
                        return CalcMyield(shape, isWeak);
                    case Table2Class.Class4:
                    {
                        return MrBraced_135c(shape, isWeak, flange, web);
                    }
                    default:
                        throw new IXRARIXException("Added a new Table2Class.");
                }
            }

            private static Results.SpecCapacity MrBraced_135c(SteelShape shape, bool isWeak, Table2Class flange, Table2Class web)
            {
                Core.Utility.Debugging.AssertCondition(flange == Table2Class.Class4 || web == Table2Class.Class4, "Expecting Class 4 shape in Mr calculation.");

                // Both elements Class4, or only the web Class4, return a zero moment whose
                // reference says to calculate manually; only a Class4 flange alone is computed,
                // through Mr_135ciii.
                if (flange == Table2Class.Class4 && web == Table2Class.Class4)
                {
                    // 13.5 (c) (i) text
                    return new Results.SpecCapacity(0, Core.Units.ETUnit.MOMENT_UNIT, "Calculate Manually (ref. 13.5c,i)");
                }
                else if (flange == Table2Class.Class4)
                {
                    return Mr_135ciii(shape, isWeak);
                }
                else
                {
                    return new Results.SpecCapacity(0, Core.Units.ETUnit.MOMENT_UNIT, "Calculate Manually (ref. 13.5c,ii)");
                }
            }

            private static Results.SpecCapacity Mr_135ciii(SteelShape shape, bool isWeak)
            {
                // Reduced flange width-thickness ratios at Fy in MPa: 200/√Fy for one-edge
                // outstands, 670/√Fy for tube walls. Example: Fy 350 gives 10.69 and 35.81.
                double Fy = Core.Units.Support.MetricUtility.ToMPa(shape.Fy);
                double adjustedFlangeWidth_t = 200 / Math.Sqrt(Fy);
                double adjustedLimit = 670 / Math.Sqrt(Fy);

                // Reconstruct a parametric copy of the shape with the adjusted flange width, then re-read its properties.
                var baseShape = (shape.Shape as IParametricBase)?.CloneAsParametric();

                // Shapes that cannot be cloned as parametric cannot be rebuilt with a narrower
                // flange, so the manual-calculation capacity is returned.
                if (baseShape == null)
                {
                    return CannotCalcMr13_5civSpecCapacity();
                }
                else
                {
                    switch (shape.Type)
                    {
                        case SteelShape.ShapeType.Channel:
                            // A channel flange is one outstand, so the new width is the ratio
                            // times Tf.
                            baseShape.Width = adjustedFlangeWidth_t * shape.Tf;
                            var cshape = (IChannel)baseShape;
                            double widthThicknessRatio1 = cshape.Width / cshape.FlangeThickness;
                            return Mr_concentricAdjusted(baseShape, cshape, widthThicknessRatio1, 60, isWeak, shape);
                        case SteelShape.ShapeType.IShape:
                            baseShape.Width = adjustedFlangeWidth_t * shape.Tf * 2;
                            var ishape = (I_IShape)baseShape;
                            double widthThicknessRatio = (1 / 2.0) * ishape.Width / ishape.FlangeThickness;
                            return Mr_concentricAdjusted(baseShape, ishape, widthThicknessRatio, 60, isWeak, shape);
                        case SteelShape.ShapeType.Tee:
                            baseShape.Width = adjustedFlangeWidth_t * shape.Tf * 2;
                            var tee = (ITee)baseShape;
                            double theRatio = (1 / 2.0) * tee.Width / tee.FlangeThickness;
                            return Mr_concentricAdjusted(baseShape, tee, theRatio, 60, isWeak, shape);
                        case SteelShape.ShapeType.RectangularTube:
                            // Tubes narrow to 670/√Fy times Tf; ratio and limit are both zero, so
                            // only dimension validity is tested.
                            baseShape.Width = adjustedLimit * shape.Tf;
                            if (baseShape.HasValidDimensions)
                            {
                                return Mr_concentricAdjusted(baseShape, ((IRectangularTube)baseShape), 0, 0, isWeak, shape);
                            }
                            else
                            {
                                return CannotCalcMr13_5civSpecCapacity();
                            }
                        case SteelShape.ShapeType.Pipe:
                        case SteelShape.ShapeType.Rectangle:
                        case SteelShape.ShapeType.Circle:
                            return CannotCalcMr13_5civSpecCapacity();
                        case SteelShape.ShapeType.Angle:
                        case SteelShape.ShapeType.DoubleAngle:
                            // Single angles reach MrBraced_Angle instead, and the outer class
                            // sends double-angle bending to the AISC fallback.
                            throw new IXRARIXException("L & 2L shapes should be designed using AISC 360");
                        default:
                            throw new IXRARIXException("Added a new shape type.");
                    }
                }
            }

            private static Results.SpecCapacity Mr_concentricAdjusted(BaseParametricShape baseShape, ICrossSectionProperties csp, double ratio, double ratioLimit, bool isWeak, SteelShape shape)
            {
                // An invalid rebuilt shape or a ratio above the limit, 60 for the open shapes,
                // gives the manual-calculation result.
                if (!baseShape.HasValidDimensions || ratio > ratioLimit)
                {
                    return CannotCalcMr13_5civSpecCapacity();
                }
                
                // Uses the smaller of the two section moduli of the rebuilt shape for the bending
                // axis, so the side with the lower modulus governs.
                double leastS = isWeak ? Math.Min(csp.S2Minus, csp.S2Plus) : Math.Min(csp.S1Minus, csp.S1Plus);
                // Fy comes from the original shape; only the section modulus comes from the
                // narrowed copy.
                double Mr = leastS * shape.Fy;
                return new Results.SpecCapacity(Mr, Core.Units.ETUnit.MOMENT_UNIT, "13.5c,iii")
                    .WithDetail("Se", Core.Units.ETUnit.SECTION_MODULUS_UNIT, leastS);
            }

            private static Results.SpecCapacity CannotCalcMr13_5civSpecCapacity()
            {
                // Zero capacity with a manual-calculation reference, used whenever the reduced
                // section cannot be built.
                return new Results.SpecCapacity(0, Core.Units.ETUnit.MOMENT_UNIT, "Calculate Manually (ref. 13.5c,iii)");
            }

            private static Results.SpecCapacity MrUnbraced(SteelShape shape, double Fx, bool isWeak,
                double Lb, double Cb, Table2Class flange, Table2Class web)
            {
                // No lateral-torsional check for zero unbraced length or weak-axis bending; null
                // lets BendingCapacity use the braced value alone.
                if (DoubleUtility.IsZero(Lb) || isWeak)
                    return null;

                // 13.6
                switch (shape.Type)
                {
                    case SteelShape.ShapeType.Channel:
                    case SteelShape.ShapeType.IShape:
                        return MrUnbraced_IorC(shape, Fx, isWeak, Lb, Cb, flange, web);
                    case SteelShape.ShapeType.Angle:
                        return MrUnbraced_Angle(shape, isWeak, Lb, Cb);
                    case SteelShape.ShapeType.DoubleAngle:
                    case SteelShape.ShapeType.Tee:
                        // Double angles and tees get an error capacity asking for manual
                        // calculation rather than a number.
                        return new Results.SpecCapacity("Unbraced Mr must be calculated manually.", Core.Units.ETUnit.MOMENT_UNIT, "Clause 13");
                    case SteelShape.ShapeType.Pipe:
                    case SteelShape.ShapeType.RectangularTube:
                    case SteelShape.ShapeType.Rectangle:
                    case SteelShape.ShapeType.Circle:
                        // Closed and solid sections have no lateral-torsional limit, so null
                        // leaves the braced capacity in charge.
                        return null;
                    default:
                        throw new IXRARIXException("Added a new shape type.");
                }
            }

            private static Results.SpecCapacity MrUnbraced_IorC(SteelShape shape, double Fx, bool isWeak,
                double Lb, double Cb, Table2Class flange, Table2Class web)
            {
                var tableTwoClass = GetWorstSlenderness(flange, web);

                // 13.6 (a) Doubly symmetric and singly synmetric about the y-axis C and I shaped members
                if (shape.IsDoublySymmetric && tableTwoClass == Table2Class.Class1or2)
                    return Mr_136a(shape, isWeak, Lb, Cb);

                return Mr_136b(shape, Fx, isWeak, Lb, Cb, flange, web);
            }

            private static Results.SpecCapacity MrUnbraced_Angle(SteelShape shape, bool isWeak,
                double Lb, double Cb)
            {
                // The moment-gradient factor for angles is Cb capped at 1.5.
                double omega = Math.Min(Cb, 1.5);
                double Beta1 = (shape.Shape as IAngle ?? throw new IXRARIXException("Expecting angle shape in MrUnbraced_Angle")).Beta1;
                // Equal legs use the closed form in b_t, Tf, ω and Lb; unequal legs use I2, R2 and
                // Beta1 from the angle geometry.
                var Mu = DoubleUtility.Equals(shape.b_t, shape.h_tw)
                    ? new Results.SpecCapacity(0.46 * shape.E * Math.Pow(shape.b_t, 2) * Math.Pow(shape.Tf, 4) * omega / Lb, Core.Units.ETUnit.MOMENT_UNIT, "13.6.1g 1)")
                        .WithDetail("ω2", Core.Units.ETUnit.UNITLESS_UNIT, omega)
                    : new Results.SpecCapacity(4.9 * shape.E * shape.Shape.I2 * omega *
                         (Math.Sqrt(Math.Pow(Beta1, 2) + .052 * Math.Pow(Lb * shape.Tf / (shape.Shape.R2), 2)) - Beta1) / Math.Pow(Lb, 2), Core.Units.ETUnit.MOMENT_UNIT, "13.6.1g 2)")
                         .WithDetail("βw", Core.Units.ETUnit.UNITLESS_UNIT, Beta1)
                         .WithDetail("ω2", Core.Units.ETUnit.UNITLESS_UNIT, omega);

                var My = CalcMyield(shape, isWeak);
                // Example with My 100: Mu 50 is below 67, giving (0.92 − 0.085)·50 = 41.75; Mu 200
                // gives 1.15·100·(1 − 0.18) = 94.3, and the governing of that and My 100 is kept.
                return (Mu.Capacity <= 0.67 * My.Capacity)
                    ? new Results.SpecCapacity((0.92 - 0.17 * Mu.Capacity / My.Capacity) * Mu.Capacity, Core.Units.ETUnit.MOMENT_UNIT, "13.6.1g,i")
                        .WithDetail("Mu", Mu)
                        .WithDetail("My", My)
                    : Results.SpecCapacityComparer.Controlling(new Results.SpecCapacity((1 - 0.36 * My.Capacity / Mu.Capacity) * 1.15 * My.Capacity, Core.Units.ETUnit.MOMENT_UNIT, "13.6.1g,ii"),
                            My.WithReference("13.6.1g,ii")
                        )
                        .WithDetail("Mu", Mu)
                        .WithDetail("My", My);
            }

            private static Results.SpecCapacity Mr_136a(SteelShape shape, bool isWeak, double Lb, double Cb)
            {
                // Example with Mp 100: Mu 60 is at most 67, so Mr = 60; Mu 200 gives 1.15·100·(1 −
                // 0.14) = 98.9 against the Mp cap of 100.
                var Mp = CalcMp(shape, isWeak);
                double Mu = Mu_136ab(shape, Cb, Lb);
                return (Mu <= 0.67 * Mp.Capacity)
                    ? new Results.SpecCapacity(Mu, Core.Units.ETUnit.MOMENT_UNIT, "13.6.1a,ii")
                      .WithDetail("Mu", Core.Units.ETUnit.MOMENT_UNIT, Mu)
                    : Mr_136ab(Mu, Mp, Mp, "13.6.1a,i")
                      .WithDetail("Mu", Core.Units.ETUnit.MOMENT_UNIT, Mu)
                      .WithDetail("Mp", Mp);
            }

            private static Results.SpecCapacity Mr_136b(SteelShape shape, double Fx, bool isWeak,
                double Lb, double Cb, Table2Class flange, Table2Class web)
            {
                // Uses the yield moment instead of Mp, since these sections are not Class1or2 or
                // not doubly symmetric.
                var My = CalcMyield(shape, isWeak);
                double Mu = Mu_136ab(shape, Cb, Lb);
                // Elastic range: Mr equals Mu whenever Mu is at most two-thirds of My.
                if (Mu <= 0.67 * My.Capacity)
                {
                    return new Results.SpecCapacity(Mu, Core.Units.ETUnit.MOMENT_UNIT, "13.6.1b,ii")
                      .WithDetail("Mu", Core.Units.ETUnit.MOMENT_UNIT, Mu);
                }
                // The cap is the braced capacity for the section's class: general rules for
                // channels, I-shape rules (including Class4 reductions) otherwise.
                var Mcap = shape.IsChannel
                    ? MrBraced_General(shape, isWeak, flange, web)
                    : MrBraced_IShape(shape, Fx, isWeak, flange, web);
                return Mr_136ab(Mu, My, Mcap, "13.6.1b,i")
                    .WithDetail("Mu", Core.Units.ETUnit.MOMENT_UNIT, Mu);
            }

            /// <summary>
            /// Inelastic formula 1.15·Ma·(1 − 0.28·Ma/Mu), then the governing of that and Mlimit.
            /// Example: Ma 100, Mu 1000 gives 1.15·100·0.972 = 111.8, so a 100 cap governs. A Mu of
            /// about zero skips the formula and leaves only the cap.
            /// </summary>
            private static Results.SpecCapacity Mr_136ab(double Mu, Results.SpecCapacity Ma, Results.SpecCapacity Mlimit, string codeRef)
            {
                // 13.6 (a),(b) (i)
                var firstCondition = (DoubleUtility.NotZeroWithTolerance(Mu, 0.001))
                    ? new Results.SpecCapacity((1.15 * Ma.Capacity) * (1 - 0.28 * Ma.Capacity / Mu), Core.Units.ETUnit.MOMENT_UNIT, codeRef)
                        .WithDetail("Mu", Core.Units.ETUnit.MOMENT_UNIT, Mu)
                    : null;
                return Results.SpecCapacityComparer.Controlling(firstCondition, Mlimit)
                .WithReference(codeRef);
            }

            private static double Mu_136ab(SteelShape shape, double Cb, double L)
            {
                // Cw is required for the warping term, so a missing value throws.
                if (shape.Cw == null)
                    throw new Core.Utility.IXRARIXException("The steel shape must have a positive value for Cw.");
                // An unbraced length of 0.01 or less, or NaN, returns zero rather than dividing by
                // L.
                if (!(L > 0.01) || shape.Cw == null)
                    return 0;
                // Critical elastic moment Mu = (Cb·π/L)·sqrt(E·Iy·G·J + (π·E/L)²·Iy·Cw), scaled
                // linearly by Cb.
                return (Cb * Math.PI / L) * Math.Sqrt(shape.E * shape.Iy * shape.G * shape.J + Math.Pow(Math.PI * shape.E / L, 2) * shape.Iy * shape.Cw.Value);
            }

            private static Results.SpecCapacity CalcMp(SteelShape shape, bool isWeak)
            {
                // GetZ swaps the plastic moduli for wonky shapes, so the modulus follows the
                // bending axis rather than the geometric label.
                double Z = GetZ(shape, isWeak);
                return new Results.SpecCapacity(Z * shape.Fy, Core.Units.ETUnit.MOMENT_UNIT, "13.5a")
                    .WithDetail("Z", Core.Units.ETUnit.SECTION_MODULUS_UNIT, Z);
            }

            private static Results.SpecCapacity CalcMyield(SteelShape shape, bool isWeak)
            {
                double S;
                string name;
                // Uses the minimum section modulus for the axis, so the extreme fibre that yields
                // first governs.
                if (isWeak)
                {
                    S = shape.SyMinimum;
                    name = "Sy";
                }
                else
                {
                    S = shape.SzMinimum;
                    name = "Sz";
                }
                return new Results.SpecCapacity(S * shape.Fy, Core.Units.ETUnit.MOMENT_UNIT, "13.5b")
                    .WithDetail(name, Core.Units.ETUnit.SECTION_MODULUS_UNIT, S);
            }
            #endregion

            #region Compliance Capacity

            public static Results.SpecCapacity ShearCapacity(SteelShape shape, bool isWeak)
            {
                // Shear resistance is shear area times the shear stress Fs, both chosen by axis.
                double Aweb = CSA2019Eqns.Aweb(shape, isWeak);
                Results.SpecCapacity Fs = Calculate_Fs(shape, isWeak);

                // The capacity keeps Fs's clause reference, 13.4.1.1.
                var capacity = new Results.SpecCapacity(Aweb * Fs.Capacity, Core.Units.ETUnit.FORCE_UNIT, Fs.Reference);
                return capacity.WithDetail("Shear Area", Core.Units.ETUnit.AREA_SMALL_UNIT, Aweb)
                    .WithDetail("Fs", Core.Units.ETUnit.STRESS_UNIT, Fs.Capacity);
            }

            private static double Aweb(SteelShape shape, bool isWeak)
            {
                switch (shape.Type)
                {
                    case SteelShape.ShapeType.Channel:
                    case SteelShape.ShapeType.IShape:
                        return isWeak
                            ? 2 * shape.Width * shape.Tf
                            : shape.Depth * shape.Tw;
                    case SteelShape.ShapeType.Angle:
                        return isWeak
                            ? shape.Width * shape.Tf
                            : shape.Depth * shape.Tw;
                    case SteelShape.ShapeType.DoubleAngle:
                        // For a non-wonky double angle the strong axis uses half of Depth·Tw and
                        // the weak axis the flange width less the spacing times Tf; a wonky one
                        // swaps them. Spacing must have a value.
                        return (isWeak != (!IsWonkyShape(shape)))
                            ? shape.Depth * shape.Tw / 2
                            : (shape.Width - shape.Spacing.Value) * shape.Tf;
                    case SteelShape.ShapeType.Tee:
                        // Tees follow the same swap: the stem area Depth·Tw on one axis, both
                        // flange halves 2·Width·Tf on the other.
                        return (isWeak != (!IsWonkyShape(shape)))
                            ? shape.Depth * shape.Tw
                            : 2 * shape.Width * shape.Tf;
                    case SteelShape.ShapeType.RectangularTube:
                        // Tube shear uses two walls with three thicknesses taken off their length.
                        // Example: depth 200 and wall 10 give (200 − 30)·10·2 = 3400.
                        return ((isWeak ? shape.Width : shape.Depth) - 3 * shape.Tw) * shape.Tw * 2;
                    case SteelShape.ShapeType.Pipe:
                        // A pipe counts half its area as shear area, and solid sections count all
                        // of it.
                        return shape.Area / 2;
                    case SteelShape.ShapeType.Rectangle:
                    case SteelShape.ShapeType.Circle:
                        return shape.Area;
                    default:
                        throw new NotImplementedException();
                }
            }

            private static Results.SpecCapacity Calculate_Fs(SteelShape shape, bool isWeak)
            {
                // The ratio that sets Fs is h_tw for strong-axis shear and b_t for weak-axis
                // shear.
                double ratio = isWeak ? shape.b_t : shape.h_tw;
                // Solid rectangles use the larger ratio for both axes; wonky shapes swap ratio and
                // axis as the shear area does.
                if (shape.IsRectangle)
                {
                    ratio = Math.Max(shape.b_t, shape.h_tw);
                }
                else if (IsWonkyShape(shape))
                {
                    ratio = isWeak ? shape.h_tw : shape.b_t;
                }

                // Three bands at Fy 350 MPa (root 18.71): ratio up to 54.2 gives 0.66·Fy; up to
                // 76.7 gives 670·root/ratio (ratio 60 gives 208.9 MPa); beyond that 961200/ratio².
                // The bands meet at about 231 and 163 MPa.
                double Fs;
                double root = Math.Sqrt(Core.Units.Support.MetricUtility.ToMPa(shape.Fy));
                // The 1014 and 1435 limits divide by sqrt(Fy), as the other limits in this file
                // do.
                if (ratio <= 1014 / root)
                    Fs = 0.66 * shape.Fy;
                else if (ratio <= 1435 / root)
                    Fs = Core.Units.Support.MetricUtility.ToKSI((670 * root) / ratio);
                else
                    Fs = Core.Units.Support.MetricUtility.ToKSI(961200 / Math.Pow(ratio, 2));
                return new Results.SpecCapacity(Fs, Core.Units.ETUnit.STRESS_UNIT, "13.4.1.1");
            }


            #endregion

            #region Combined Compression

            public static Results.CheckUnity CheckCombinedCompression(SteelShape shape, Results.CheckUnity axial, Results.CheckUnity strong, Results.CheckUnity weak)
            {
                // Any error among the three checks turns the whole interaction into a unity-1
                // result carrying that error.
                var check = CheckForErrors("13.8", axial, strong, weak);
                if (check != null)
                    return check;

                // Each axis is reclassed from the demands of the checks, using the sign of its
                // moment and the biaxial web rule.
                var strongSlenderness = GetCombinedSlenderness(false, axial, strong, weak, shape);
                var weakSlenderness = GetCombinedSlenderness(true, axial, strong, weak, shape);
                var worstSlenderness = GetWorstSlenderness(strongSlenderness, weakSlenderness);

                // 13.8.2 - Normal and flexural stress combinations - One axis bending plus normal load
                if (shape.IsIShape && worstSlenderness == Table2Class.Class1or2)
                    return CombinedCompressionUnity((double)axial + 0.85 * (double)strong + 0.85 * (double)weak, "13.8.2", axial, strong, weak);

                // 13.8.3 - Normal and flexural stress combinations - Class 1 or 2 square tube and circular hollow shapes
                if (shape.IsRectTube && DoubleUtility.Equals(shape.Iz, shape.Iy) && worstSlenderness == Table2Class.Class1or2)
                {
                    double factor1, factor2;
                    // For square tubes the axis with the larger unity is weighted 0.5 and the
                    // other 0.85. Example: axial 0.3, Mz 0.4, My 0.2 give 0.3 + 0.2 + 0.17 = 0.67.
                    if (strong.Ratio > weak.Ratio)
                    {
                        factor1 = 0.5;
                        factor2 = 0.85;
                    }
                    else
                    {
                        factor1 = 0.85;
                        factor2 = 0.5;
                    }
                    return CombinedCompressionUnity((double)axial + factor1 * (double)strong + factor2 * (double)weak, "13.8.3", axial, strong, weak);
                }
                if (shape.IsPipe && worstSlenderness == Table2Class.Class1or2)
                {
                    // A pipe's two bending capacities are expected to be equal, since one capacity
                    // divides the resultant moment.
                    Core.Utility.Debugging.CheckCondition(DoubleUtility.Equals(strong.Capacity, weak.Capacity));
                    // Pipes combine the moments as a vector. Example: Mz 30 and My 40 give 0.85·50
                    // divided by the capacity.
                    return CombinedCompressionUnity((double)axial + 0.85 * System.Math.Sqrt(System.Math.Pow(strong.Demand, 2) + System.Math.Pow(weak.Demand, 2)) / strong.Capacity,
                        "13.8.3", axial, strong, weak);
                }
                // Sections not caught above use the unweighted sum of the three unities.
                return CombinedCompressionUnity((double)axial + (double)strong + (double)weak, "13.8.4", axial, strong, weak);
            }

            private static Results.CheckUnity CombinedCompressionUnity(double axialAndFlexureUnity, string codeRef,
                Results.CheckUnity axial, Results.CheckUnity strong, Results.CheckUnity weak)
            {
                // Each interaction is paired with a flexure-only sum, and the worse of the two is
                // returned, so bending alone can still govern.
                var combined = new Results.CheckUnity(axialAndFlexureUnity, codeRef)
                    .WithDetail("Axial Unity", (double)axial, Core.Units.ETUnit.UNITLESS_UNIT)
                    .WithDetail("Mz Unity", (double)strong, Core.Units.ETUnit.UNITLESS_UNIT)
                    .WithDetail("My Unity", (double)weak, Core.Units.ETUnit.UNITLESS_UNIT);
                var flexure = new Results.CheckUnity((double)strong + (double)weak, codeRef)
                    .WithDetail("Mz Unity", (double)strong, Core.Units.ETUnit.UNITLESS_UNIT)
                    .WithDetail("My Unity", (double)weak, Core.Units.ETUnit.UNITLESS_UNIT);
                return Results.CheckUnityComparer.Worst(combined, flexure);
            }

            private static Table2Class GetCombinedSlenderness(bool wantWeak, Results.CheckUnity axial, Results.CheckUnity strong, Results.CheckUnity weak, SteelShape shape)
            {
                // The moment sign of the chosen axis sets the flange class.
                var theSC = (wantWeak ? weak : strong);
                bool isPositiveM = theSC.Demand > 0;
                var flangeClass = GetFlangeSlenderness(shape, wantWeak, isPositiveM);
                // The web class uses the axial and both moment demands from the checks.
                var webClass = GetBiaxialWebSlenderness(shape, axial.Demand, strong.Demand, weak.Demand, wantWeak);
                return GetWorstSlenderness(flangeClass, webClass);
            }

            public static Table2Class GetBiaxialWebSlenderness(SteelShape shape, double Fx, double Mz, double My, bool wantWeak)
            {
                // The single-axis web class is computed first and kept unless all three actions
                // are present.
                var isPositiveM = (wantWeak ? My : Mz) > 0;
                var webClass = GetWebSlenderness(shape, Fx, wantWeak, isPositiveM);
                // The biaxial rule needs axial force and both moments nonzero; otherwise the
                // single-axis web class stands.
                if (DoubleUtility.NotZero(Fx) && DoubleUtility.NotZero(Mz) && DoubleUtility.NotZero(My))
                {
                    // Moments are turned into stresses Mf/S with the minimum section moduli, so
                    // the 0.9 ratio test in GetTable2Class compares like quantities.
                    var biaxialWebClass = GetBiaxialWebSlenderness(shape, Fx, Mz / shape.SzMinimum, My / shape.SyMinimum);
                    // Non-I and non-channel shapes return null from the biaxial rule and fall back
                    // to the single-axis web class.
                    webClass = biaxialWebClass ?? GetWebSlenderness(shape, Fx, wantWeak, isPositiveM);
                }
                return webClass;
            }

            #endregion

            #region Combined Tension

            public static Results.CheckUnity CheckCombinedTension(SteelShape shape, Results.CheckUnity axial,
                Results.CheckUnity strong, Results.CheckUnity weak, Results.CheckUnity strongBraced, Results.CheckUnity weakBraced)
            {
                // All five checks, including the two braced ones, are screened for errors first.
                var check = CheckForErrors("13.9", axial, strong, weak, strongBraced, weakBraced);
                if (check != null)
                    return check;

                // 13.9 Normal and flexural stress combinations - tension

                var strongSlenderness = GetFlexuralSlenderness(shape, axial.Demand, false, strong.Demand > 0);
                // Each axis is classed with both flange and web from the moment signs; a tension
                // axial demand gives Cf/Cy zero.
                var weakSlenderness = GetFlexuralSlenderness(shape, axial.Demand, true, weak.Demand > 0);
                var worstSlenderness = GetWorstSlenderness(strongSlenderness, weakSlenderness);

                // 13.9.2 - Axial tension plus flexural tension
                if (shape.IsIShape && worstSlenderness == Table2Class.Class1or2)
                    return AxialBending13_9_2(axial, strong, weak, strongBraced, weakBraced);

                // 13.9.1 - General Approach
                return Results.CheckUnityComparer.Worst(
                    AxialBending13_9_1(axial, strongBraced, weakBraced),
                    AxialBending13_9_3(shape, strong, weak, axial.Demand, strongSlenderness));
            }

            /// <summary>
            /// Plain sum of the axial unity and both braced bending unities.
            /// </summary>
            private static Results.CheckUnity AxialBending13_9_1(Results.CheckUnity axial, Results.CheckUnity strongBraced,
                Results.CheckUnity weakBraced)
            {
                // 13.9.1 - General Approach
                return new Results.CheckUnity((double)axial + (double)strongBraced + (double)weakBraced, "13.9.1")
                    .WithDetail("Axial Unity", (double)axial, Core.Units.ETUnit.UNITLESS_UNIT)
                    .WithDetail("Mz Unity", (double)strongBraced, Core.Units.ETUnit.UNITLESS_UNIT)
                    .WithDetail("My Unity", (double)weakBraced, Core.Units.ETUnit.UNITLESS_UNIT);
            }

            private static Results.CheckUnity AxialBending13_9_2(Results.CheckUnity axial, Results.CheckUnity strong,
                Results.CheckUnity weak, Results.CheckUnity strongBraced, Results.CheckUnity weakBraced)
            {
                // Braced moments are weighted 0.85 and 0.6. Example: axial 0.3, Mz 0.4, My 0.2
                // give 0.3 + 0.34 + 0.12 = 0.76.
                var assumeBraced = new Results.CheckUnity((double)axial + 0.85 * (double)strongBraced + 0.6 * (double)weakBraced, "13.9.2")
                    .WithDetail("Axial Unity", (double)axial, Core.Units.ETUnit.UNITLESS_UNIT)
                    .WithDetail("Mz Unity", (double)strongBraced, Core.Units.ETUnit.UNITLESS_UNIT)
                    .WithDetail("My Unity", (double)weakBraced, Core.Units.ETUnit.UNITLESS_UNIT);
                // The unbraced bending unities are also summed without axial load, so
                // lateral-torsional buckling can govern.
                var notAssumeBraced = new Results.CheckUnity((double)strong + (double)weak, "13.9.2")
                    .WithDetail("Mz Unity", (double)strong, Core.Units.ETUnit.UNITLESS_UNIT)
                    .WithDetail("My Unity", (double)weak, Core.Units.ETUnit.UNITLESS_UNIT);
                // The worse of the two sums is returned.
                return Results.CheckUnityComparer.Worst(assumeBraced, notAssumeBraced);
            }

            private static Results.CheckUnity AxialBending13_9_3(SteelShape shape, Results.CheckUnity strong,
                Results.CheckUnity weak, double Fx, Table2Class slenderness)
            {
                // 13.9.3 - Alternative Approach
                double Seff;
                string reference;

                // Sections not Class1or2 use the minimum elastic modulus; Class1or2 sections use
                // the strong-axis plastic modulus.
                if (slenderness != Table2Class.Class1or2)
                {
                    Seff = shape.SzMinimum; // (b)
                    reference = "13.9.3b";
                }
                else
                {
                    Seff = GetZ(shape, false); // (a)
                    reference = "13.9.3a";
                }

                // Tension stress Fx/A times Seff is a relieving moment, which is subtracted as a
                // fraction of the capacity and floored at zero. Example: unity 0.8, Fx 100, A 10,
                // Seff 50, capacity 1000 give 0.8 − 0.5 = 0.3.
                double UstrongAdjusted = Math.Max((double)strong - Fx * Seff / (strong.Capacity * shape.Area), 0);
                return new Results.CheckUnity(UstrongAdjusted + (double)weak, reference)
                    .WithDetail("Mz Unity", UstrongAdjusted, Core.Units.ETUnit.UNITLESS_UNIT)
                    .WithDetail("My Unity", (double)weak, Core.Units.ETUnit.UNITLESS_UNIT)
                    .WithDetail("Fx", Fx, Core.Units.ETUnit.FORCE_UNIT);
            }

            #endregion

            #region Private methods

            private static Results.CheckUnity CheckForErrors(string codeRef, params Results.CheckUnity[] checks)
            {
                // The worst check is taken as representative, and only its error is inspected.
                var example = Results.CheckUnityComparer.Worst(checks);
                // No error returns null, meaning continue; an error returns unity 1 with the
                // clause reference and message.
                return (example.Error == null)
                    ? null
                    : new Results.CheckUnity(1, Core.Units.ETUnit.UNITLESS_UNIT, codeRef, example.Error);
            }

            private static bool IsWonkyShape(SteelShape shape)
            {
                // True when the geometric x-axis moment of inertia is smaller than the y-axis one;
                // GetZ, Aweb, Calculate_Fs, GetSlenderness and the tee classification then swap
                // the roles of the two axes.
                return shape.IxGeo < shape.IyGeo;
            }

            private static double GetZ(SteelShape shape, bool isWeak)
            {
                // For wonky shapes the plastic moduli are exchanged so isWeak still selects the
                // weaker-axis modulus.
                if (IsWonkyShape(shape))
                {
                    return isWeak ? shape.ZSecX : shape.ZSecY;
                }
                return isWeak ? shape.ZSecY : shape.ZSecX;
            }
            #endregion
        }
    }
}
