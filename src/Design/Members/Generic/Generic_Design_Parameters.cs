/*
 * Holds the stress limits and other settings for generic member design and runs the stress checks
 * against them. GenericParameters is the immutable set used during design. Its nested Builder is
 * the mutable form that is read from binary or XML, edited, and turned into GenericParameters by
 * ToImmutable. GenericSpec compares axial, bending and combined stresses, worked out from section
 * properties and member forces, with the tension or compression limit that applies. Each
 * GenericSpec check returns a CheckUnity built from the absolute stress and the chosen limit; the
 * unity checks fall back to a message when that limit is zero.
 */
namespace IXRARIX.Design.Members.Generic
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.IO;
    using System.Xml.Linq;
    using IXRARIX.Core.Geometry;
    using IXRARIX.Core.Interfaces;
    using IXRARIX.Core.Utility;
    using IXRARIX.Data;
    using IXRARIX.Data.Materials;
    using IXRARIX.Data.Shapes;
    using IXRARIX.Data.Load;
    using Results = IXRARIX.Design.Results;

    public sealed class GenericParameters : DesignParameters
    {
        /// <summary>
        /// One limit per check type; each carries its own tension limit, compression limit and
        /// on/off flag. The constructor asserts that all four are present.
        /// </summary>
        private readonly GenericLimit mAxial;
        private readonly GenericLimit mStrongBending;
        private readonly GenericLimit mWeakBending;
        private readonly GenericLimit mCombined;
        /// <summary>
        /// Null means no torsion limit is set; IsValid treats a null here as "nothing to check" for
        /// torsion.
        /// </summary>
        private readonly double? mTorsionLimit;

        /// <summary>
        /// Base settings go to DesignParameters; only the four stress limits and the torsion limit
        /// are stored here.
        /// </summary>
        public GenericParameters(double unityLimit, SpecificationLevel caseType, bool useSeismicOverstrength,
                                 double? liveLoadReduction,
                                 DeflectionLimit strong, DeflectionLimit weak, SizeConstraint sizeLimits,
                                 GenericLimit axial, GenericLimit strongBending, GenericLimit weakBending, GenericLimit combined, double? torsionLimit,
                                 CheckLevel checkLevel)
            : base(unityLimit, caseType, useSeismicOverstrength, liveLoadReduction, strong, weak, sizeLimits, checkLevel)
        {
            Debugging.AssertObject(axial, "Axial limit is null");
            Debugging.AssertObject(strongBending, "Strong bending limit is null");
            Debugging.AssertObject(weakBending, "Weak bending limit is null");
            Debugging.AssertObject(combined, "Combined limit is null");

            this.mAxial = axial;
            this.mStrongBending = strongBending;
            this.mWeakBending = weakBending;
            this.mCombined = combined;
            this.mTorsionLimit = torsionLimit;
        }

        public GenericLimit Axial
        {
            get { return this.mAxial; }
        }

        public GenericLimit StrongBending
        {
            get { return this.mStrongBending; }
        }

        public GenericLimit WeakBending
        {
            get { return this.mWeakBending; }
        }

        public GenericLimit Combined
        {
            get { return this.mCombined; }
        }

        public double? TorsionLimit
        {
            get { return this.mTorsionLimit; }
        }

        public override DesignParameters WithLevel(CheckLevel level)
        {
            // Copies every setting and replaces only the check level, so the original instance is
            // left unchanged.
            return new GenericParameters(this.UnitySuccessLimit, this.SpecLevel, this.UseSeismicOverstrength, this.LiveLoadReduction, this.StrongDeflectionLimit, this.WeakDeflectionLimit, this.SizeConstraints,
                                         this.Axial, this.StrongBending, this.WeakBending, this.Combined, TorsionLimit, level);
        }

        public override DesignParameters WithSize(SizeConstraint constraint)
        {
            // Copies every setting and replaces only the size constraint.
            return new GenericParameters(this.UnitySuccessLimit, this.SpecLevel, this.UseSeismicOverstrength, this.LiveLoadReduction, this.StrongDeflectionLimit, this.WeakDeflectionLimit, constraint,
                                         this.Axial, this.StrongBending, this.WeakBending, this.Combined, TorsionLimit, CheckLevel);
        }

        public override string IsValid()
        {
            // The four limits are checked in this order, and the first error found is the one
            // reported.
            IEnumerable<GenericLimit> limits = new[] { Axial, StrongBending, WeakBending, Combined }.Enumerate();

            // Select is lazy, so limits after the first failing one are never validated.
            string limitsAreValid = limits.Select(l => l.IsValid()).FirstOrDefault(e => e != null);
            if (limitsAreValid != null) return limitsAreValid;

            // A null TorsionLimit makes this lifted comparison false, so an absent limit passes;
            // only zero or a negative value is rejected.
            if (TorsionLimit <= 0) return "Torsion Limit must be positive.";

            // Fails only when every stress check is switched off and no torsion or deflection
            // limit is set, because design would then compute nothing.
            if (limits.All(l => !l.DoCheck) &&
                TorsionLimit == null && StrongDeflectionLimit == null && WeakDeflectionLimit == null)
            {
                return "Please define one or more stress limits in the design parameters. There is nothing to check.";
            }

            return base.IsValid();
        }

        public override string Validate(ISection shape)
        {
            // Any section shape is accepted by generic design.
            return null;
        }

        public override string Validate(Material material)
        {
            return material.IsValid();
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as GenericParameters);
        }

        public override int GetHashCode()
        {
            // Only Axial feeds the hash; this stays consistent with Equals because equal instances
            // must also have equal Axial limits.
            return Axial.GetHashCode();
        }

        public bool Equals(GenericParameters other)
        {
            // Equal only when the base settings, all four limits and the torsion limit match. The
            // torsion values are compared with DoubleUtility.Equals, not with ==.
            return other != null &&
                   base.Equals(other) &&
                   (Axial == other.Axial) &&
                   (StrongBending == other.StrongBending) &&
                   (WeakBending == other.WeakBending) &&
                   (Combined == other.Combined) &&
                   DoubleUtility.Equals(TorsionLimit, other.TorsionLimit);
        }

        /// <summary>
        /// Every setter calls CheckFreeze before it assigns, so a frozen builder cannot be changed.
        /// </summary>
        public class Builder : ParametersBuilder
        {
            private SpecificationLevel mSpecLevel;
            private GenericLimit mAxial;
            private GenericLimit mStrongBending;
            private GenericLimit mWeakBending;
            private GenericLimit mCombined;
            private double? mTorsion;

            /// <summary>
            /// Torsion value for new builders, for binary data older than the current version, and
            /// for every XML read; ReadLimit also uses it as both stress limits of a disabled
            /// check.
            /// </summary>
            public const double TORSION_DEFAULT = 0.1;

            public Builder(LoadCaseSummary summary)
            {
                Debugging.AssertObject(summary, "Load case cannot be null");

                this.mSpecLevel = SpecificationLevel.Strength;

                // Strength is the default. Allowable is chosen only when the load cases rule out
                // LRFD but support ASD.
                if (!summary.LRFDDesignMakesSense && summary.ASDDesignMakesSense)
                {
                    this.mSpecLevel = SpecificationLevel.Allowable;
                }

                this.mAxial = new GenericLimit();
                this.mStrongBending = new GenericLimit();
                this.mWeakBending = new GenericLimit();
                this.mCombined = new GenericLimit();
                // New limits start at their default construction, and torsion starts at
                // TORSION_DEFAULT rather than null.
                this.mTorsion = TORSION_DEFAULT;
            }

            public Builder(Builder toCopy)
                : base(toCopy)
            {
                // The base constructor copies the shared settings; Copy then takes this class's
                // fields. The limit objects are shared, not duplicated.
                Copy(toCopy);
            }

            public override void Write(BinaryWriter stream)
            {
                // The version is written before and after the payload so Read can confirm that it
                // consumed exactly what was written.
                const int CLASS_VERSION = 20180326;

                stream.Write(CLASS_VERSION);

                base.Write(stream);
                stream.Write((short)this.mSpecLevel);
                mAxial.Write(stream);
                mStrongBending.Write(stream);
                mWeakBending.Write(stream);
                mCombined.Write(stream);
                // Written through WriteNull so a null torsion limit survives a round trip; Read
                // uses ReadNullDouble to match.
                ReadFile.WriteNull(mTorsion, stream);

                stream.Write(CLASS_VERSION);
            }

            public override void Read(BinaryReader stream, IReadReference project)
            {
                const string CLASS_NAME = "Builder";
                const int CLASS_VERSION = 20180326;

                // The field order below must match Write exactly, or every later field is read
                // from the wrong offset.
                int version = ReadFile.CheckVersion(stream, CLASS_NAME, CLASS_VERSION);

                base.Read(stream, project);

                this.mSpecLevel = (SpecificationLevel)stream.ReadInt16();
                mAxial = new GenericLimit(stream);
                mStrongBending = new GenericLimit(stream);
                mWeakBending = new GenericLimit(stream);
                mCombined = new GenericLimit(stream);
                // Data written before this version has no torsion field, so the default is used
                // and no bytes are read.
                mTorsion = version < 20180326 ? TORSION_DEFAULT : stream.ReadNullDouble();

                ReadFile.DoubleCheckVersion(stream, version);
            }

            public override void Read(XElement xGenericDesignParameters, IReadReference project)
            {
                base.Read(xGenericDesignParameters, project);

                // Maps the stored integer codes to enum values. Code 3, for example, reads as
                // Deflections.
                Dictionary<int, CombinationType> combinationTypeMap = new Dictionary<int, CombinationType>
                {
                      { 0, CombinationType.NoDesign },
                      { 1, CombinationType.Strength },
                      { 2, CombinationType.Allowable },
                      { 3, CombinationType.Deflections },
                      { 4, CombinationType.AllowableAndDeflections }
                } ;

                CombinationType designType = MapLegacyEnum<CombinationType>(xGenericDesignParameters, "GenericCombinationType", combinationTypeMap);

                // Every type except Strength, including NoDesign and Deflections, ends up as
                // Allowable.
                this.mSpecLevel = designType == CombinationType.Strength ? SpecificationLevel.Strength : SpecificationLevel.Allowable; //<! Generic uses the ratio types to determine the level

                // XML data carries no torsion value, so torsion is always reset to the default
                // here.
                IEnumerable<XElement> xLimits = xGenericDesignParameters.Elements("Limit");

                this.mAxial = ReadLimit(xLimits, "Axial");
                this.mStrongBending = ReadLimit(xLimits, "StrongFlexure");
                this.mWeakBending = ReadLimit(xLimits, "WeakFlexure");
                this.mCombined = ReadLimit(xLimits, "Combined");
                this.mTorsion = TORSION_DEFAULT;
            }

            private GenericLimit ReadLimit(IEnumerable<XElement> xElements, string typeName)
            {
                // Matches CheckType without regard to case. SingleOrDefault throws if two Limit
                // elements share a type and yields null if none matches.
                return xElements.SingleOrDefault(limit => typeName.Equals(XML.ParseString(limit, "CheckType", false), StringComparison.CurrentCultureIgnoreCase)).Map(limit =>
                {
                    // A missing limit element gives a default GenericLimit instead of failing the
                    // read.
                    if (limit == null) return new GenericLimit();

                    bool performCheck = XML.ParseBool(limit, "PerformCheck");

                    // Stress values are parsed only when PerformCheck is true; otherwise both
                    // limits take TORSION_DEFAULT.
                    double tensionLimit = performCheck ? XML.ParseDouble(limit, "TensionLimit") : TORSION_DEFAULT;
                    double compressionLimit = performCheck ? XML.ParseDouble(limit, "CompressionLimit") : TORSION_DEFAULT;

                    return new GenericLimit(tensionLimit, compressionLimit, performCheck);
                });
            }

            public override string SpecificationName
            {
                // Gives, for example, "Generic (Strength)" or "Generic (Allowable)", using the
                // enum's name.
                get { return "Generic (" + this.Specification.ToString() + ")"; }
            }

            public SpecificationLevel Specification
            {
                get { return this.mSpecLevel; }
                set { CheckFreeze(); this.mSpecLevel = value; }
            }

            public GenericLimit Axial
            {
                get { return mAxial; }
                set { CheckFreeze(); mAxial = value; }
            }

            public GenericLimit StrongBending
            {
                get { return mStrongBending; }
                set { CheckFreeze(); mStrongBending = value; }
            }

            public GenericLimit WeakBending
            {
                get { return mWeakBending; }
                set { CheckFreeze(); mWeakBending = value; }
            }

            public GenericLimit Combined
            {
                get { return mCombined; }
                set { CheckFreeze(); mCombined = value; }
            }

            public double? Torsion
            {
                get { return mTorsion; }
                set { CheckFreeze(); mTorsion = value; }
            }

            public override MemberDesignType DesignType
            {
                get { return MemberDesignType.Generic; }
            }

            public override ParametersBuilder Clone()
            {
                return new Builder(this);
            }

            public override string IsValid()
            {
                return base.IsValid();
            }

            /// <summary>
            /// Field-by-field copy used only by the copy constructor.
            /// </summary>
            private void Copy(Builder toCopy)
            {
                this.mSpecLevel = toCopy.mSpecLevel;
                this.mAxial = toCopy.mAxial;
                this.mStrongBending = toCopy.mStrongBending;
                this.mWeakBending = toCopy.mWeakBending;
                this.mCombined = toCopy.mCombined;
                this.mTorsion = toCopy.mTorsion;
            }

            public override DesignParameters ToImmutable()
            {
                // Snapshots the current builder state into a new GenericParameters; later edits to
                // the builder do not reach it.
                DeflectionLimit strongLimit = this.StrongLimit;
                DeflectionLimit weakLimit = this.WeakLimit;

                return new GenericParameters(UnitySuccessLimit, this.mSpecLevel, this.UseSeismicOverstrength, this.LiveLoadReduction, strongLimit, weakLimit, this.SizeConstraints,
                                             this.Axial, this.StrongBending, this.WeakBending, this.Combined, this.Torsion, CheckLevel);
            }

            public override UIDesignParameters MakeUIObject(IEnumerable<double> LLReductions)
            {
                return new UIGenericParameters(this, LLReductions);
            }
        }
    }

    public static class GenericSpec
    {
        /// <summary>
        /// Fx of zero or more counts as tension. For example, Fx = -50 and area = 10 give a stress
        /// of 5, which is checked against compressionLimit as "Axial Compression".
        /// </summary>
        public static Results.CheckUnity CheckAxial(double Fx, double area, double tensionLimit, double compressionLimit)
        {
            Debugging.AssertCondition(area > 0.0, "Area <= 0 in generic checkAxial");

            double limit = (Fx >= 0.0) ? tensionLimit : compressionLimit;

            // A zero limit still builds a result but attaches a message that the capacity must be
            // positive.
            return Results.CheckUnity.Build(Math.Abs(Fx / area), limit, 1.0, Core.Units.ETUnit.STRESS_UNIT, (Fx >= 0.0) ? "Axial Tension" : "Axial Compression", limit.IsZero() ? "Axial capacity must be greater than zero." : null);
        }

        public static Results.CheckUnity CheckStrongBending(ISection shape, double m, double tensionLimit, double compressionLimit)
        {
            // Positive moment puts tension on the S1Plus side. Zero or negative moment swaps the
            // two moduli.
            double sTension = m > 0.0 ? shape.S1Plus : shape.S1Minus;
            double sCompression = m > 0.0 ? shape.S1Minus : shape.S1Plus;

            return CheckBending(sTension, sCompression, m, tensionLimit, compressionLimit);
        }

        public static Results.CheckUnity CheckWeakBending(ISection shape, double m, double tensionLimit, double compressionLimit)
        {
            // For the weak axis, positive moment puts tension on the S2Minus side, the opposite
            // pairing to the strong axis.
            double sTension = m > 0.0 ? shape.S2Minus : shape.S2Plus;
            double sCompression = m > 0.0 ? shape.S2Plus : shape.S2Minus;

            return CheckBending(sTension, sCompression, m, tensionLimit, compressionLimit);
        }

        public static Results.CheckUnity CheckCombined(ISection shape, double Fx, double Mz, double My, double tensionLimit, double compressionLimit)
        {
            // Sections with real geometry are checked at every boundary point in principal axes.
            // Other sections fall back to four corner checks built from section moduli.
            var checks = shape.HasRealGeometry() ? shape.AllBoundaryPoints().Select(p => CheckCombined(p, shape, Fx, Mz, My, tensionLimit, compressionLimit))
                                                 : new[] { ETStressCorner.PXPY, ETStressCorner.MXPY, ETStressCorner.MXMY, ETStressCorner.PXMY}.Enumerate().
                                                        Select(c => CornerCheckUnity(shape, c, Fx, Mz, My, tensionLimit, compressionLimit));

            // Returns the governing result as ranked by CheckUnityComparer. An empty point
            // sequence gives MaxBy nothing to choose from.
            return MoreLinq.MaxBy(checks, u => u, Results.CheckUnityComparer.Instance);
        }

        /// <summary>
        /// Checks both extreme fibres. With m = 100, sTension = 20 and sCompression = 25, the
        /// stresses are 5 in tension and 4 in compression, and the worse result is kept with both
        /// moduli attached as details.
        /// </summary>
        private static Results.CheckUnity CheckBending(double sTension, double sCompression, double m, double tensionLimit, double compressionLimit)
        {
            Results.CheckUnity worst = CreateUnityCheck(m / sTension, tensionLimit,  "Bending Tension");
            Results.CheckUnity best  = CreateUnityCheck(m / sCompression, compressionLimit, "Bending Compression");

            return Results.CheckUnityComparer.Worst(worst, best).
                   WithDetail("S tension", sTension, Core.Units.ETUnit.SECTION_MODULUS_UNIT).
                   WithDetail("S compression", sCompression, Core.Units.ETUnit.SECTION_MODULUS_UNIT);
        }

        private static Results.CheckUnity CheckCombined(Core.Interfaces.IPoint3D point, IAnalysisBlob properties, double Fx, double Mz, double My, double tensionLimit, double compressionLimit)
        {
            // Rotating by the negative principal angle expresses the point in principal axes, so
            // I1 and I2 apply directly.
            Point3D p = point.WithRotateAbout(Point3D.Origin, -properties.PrincipalAngle, Vector3D.GlobalZ);

            double fa  = Fx / properties.Area;
            // The minus sign on x makes positive My produce compression at positive x.
            double fbz = Mz / properties.I1 *  p.Y;
            double fby = My / properties.I2 * -p.X;

            // Positive total stress is tension and picks tensionLimit; zero or negative picks
            // compressionLimit. The detail label shows the point's unrotated coordinates.
            return CreateUnityCheck(fa + fbz + fby, ((fa + fbz + fby > 0.0) ? tensionLimit : compressionLimit), (fa + fbz + fby > 0.0) ? "Combined Tension" : "Combined Compression").
                    WithDetail("fa", fa, Core.Units.ETUnit.STRESS_UNIT).
                    WithDetail("fbz", fbz, Core.Units.ETUnit.STRESS_UNIT).
                    WithDetail("fby", fby, Core.Units.ETUnit.STRESS_UNIT).
                    WithDetail("(" + Core.Units.Unit.show(Core.Units.ETUnit.LENGTH_SMALL_UNIT, point.X, Core.Units.ETUnitFormat.NICE_UNIT) + 
                               ", " + Core.Units.Unit.show(Core.Units.ETUnit.LENGTH_SMALL_UNIT, point.Y, Core.Units.ETUnitFormat.NICE_UNIT) + ")");
        }

        /// <summary>
        /// The four extreme corners used when a section has no boundary geometry.
        /// </summary>
        private enum ETStressCorner
        {
            PXPY,
            MXPY,
            MXMY,
            PXMY
        }

        private static Results.CheckUnity CornerCheckUnity(ISection shape, ETStressCorner corner, double Fx, double Mz, double My, double tensionLimit, double compressionLimit)
        {
            // Item1 covers the strong axis (Mz) and Item2 the weak axis (My).
            Tuple<double, double> momentSigns, sectionModuli;

            CornerInformation(shape, corner, out momentSigns, out sectionModuli);

            double fa = Fx / shape.Area;
            double fbz = Mz * momentSigns.Item1 / sectionModuli.Item1;
            double fby = My * momentSigns.Item2 / sectionModuli.Item2;
            
            return CreateUnityCheck(fa + fbz + fby, ((fa + fbz + fby > 0.0) ? tensionLimit : compressionLimit), (fa + fbz + fby > 0.0) ? "Combined Tension" : "Combined Compression").
                   WithDetail("fa", fa, Core.Units.ETUnit.STRESS_UNIT).
                   WithDetail("fbz", fbz, Core.Units.ETUnit.STRESS_UNIT).
                   WithDetail("fby", fby, Core.Units.ETUnit.STRESS_UNIT).
                   WithDetail(GetCornerName(corner));
        }

        /// <summary>
        /// For corner PXPY, fbz = Mz / S1Plus and fby = -My / S2Plus. A new enum value must be
        /// added here and to GetCornerName, or both switches throw.
        /// </summary>
        private static void CornerInformation(ISection shape, ETStressCorner corner, out Tuple<double, double> momentSigns, out Tuple<double, double> sectionModuli)
        {
            switch (corner)
            {
                case ETStressCorner.PXPY: momentSigns = Tuple.Create(1.0, -1.0); sectionModuli = Tuple.Create(shape.S1Plus, shape.S2Plus); break;
                case ETStressCorner.MXPY: momentSigns = Tuple.Create(1.0, 1.0); sectionModuli = Tuple.Create(shape.S1Plus, shape.S2Minus); break;
                case ETStressCorner.MXMY: momentSigns = Tuple.Create(-1.0, 1.0); sectionModuli = Tuple.Create(shape.S1Minus, shape.S2Minus); break;
                case ETStressCorner.PXMY: momentSigns = Tuple.Create(-1.0, -1.0); sectionModuli = Tuple.Create(shape.S1Minus, shape.S2Plus); break;
                default: throw new IXRARIXException("Add a new ETStressCorner?");
            }
        }

        private static string GetCornerName(ETStressCorner corner)
        {
            switch (corner)
            {
                case ETStressCorner.PXPY: return "(+x, +y)";
                case ETStressCorner.MXPY: return "(-x, +y)";
                case ETStressCorner.MXMY: return "(-x, -y)";
                case ETStressCorner.PXMY: return "(+x, -y)";
                default: throw new IXRARIXException("Add a new ETStressCorner?");
            }
        }

        /// <summary>
        /// Uses the absolute stress, so the sign only decides which limit the caller passes in.
        /// </summary>
        private static Results.CheckUnity CreateUnityCheck(double combinedStress, double limit, string reference)
        {
            return Results.CheckUnity.Build(Math.Abs(combinedStress), limit, 1.0, Core.Units.ETUnit.STRESS_UNIT, reference, limit.IsZero() ? "Capacity must be greater than zero." : null);
        }
    }
}
