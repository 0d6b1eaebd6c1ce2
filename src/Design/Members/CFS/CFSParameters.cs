/*
 * Holds cold-formed steel member design settings as an immutable CFSParameters object, built
 * through a mutable nested Builder. A Builder starts from load-case defaults or as a copy of
 * another Builder. Its setters call CheckFreeze before changing a field. It can be saved and
 * loaded as versioned binary, or loaded from legacy XML. ToImmutable then turns it into
 * CFSParameters, which makes altered copies through WithLevel and WithSize, checks value ranges in
 * IsValid and compares every field in Equals.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Materials;
using IXRARIX.Data.Shapes;
using IXRARIX.Data.Shapes.Database;

namespace IXRARIX.Design.Members.CFS
{
    public sealed partial class CFSParameters : DesignParameters
    {
        readonly ColdFormCodes.Specification mSpecification;
        readonly bool mAllowColdWorkIncrease;
        readonly ColdFormCodes.BracedFlange mBracedFlange;
        /// <summary>
        /// IsValid accepts values from 0.0 to 1.0 inclusive; binary files older than version
        /// 20201210 load it as 0.
        /// </summary>
        readonly double mR;
        /// <summary>
        /// IsValid rejects negative values; zero is the Builder default.
        /// </summary>
        readonly double mKf;
        /// <summary>
        /// Null means no value was given, and the XML reader stores null when OverrideCb is off.
        /// IsValid only rejects a present value of zero or less.
        /// </summary>
        readonly double? mCbz;
        readonly double? mCby;
        readonly double? mCmz;
        readonly double? mCmy;
        readonly bool mElasticBuckling;

        /// <summary>
        /// The base constructor gets the design level from specification.Level(), so the level
        /// always follows the specification. No range checks happen here; IsValid does them
        /// separately.
        /// </summary>
        public CFSParameters(double unitySuccessLimit, bool useSeismicOverstrength, double? liveLoadReduction, DeflectionLimit strong, DeflectionLimit weak, SizeConstraint sizeLimits,
            ColdFormCodes.Specification specification, bool allowColdWorkIncrease, ColdFormCodes.BracedFlange bracedFlange, double r, double kf,
            double? cbz, double? cby, double? cmz, double? cmy, bool elasticBuckling, CheckLevel checkLevel)
            : base(unitySuccessLimit, specification.Level(), useSeismicOverstrength, liveLoadReduction, strong, weak, sizeLimits, checkLevel)
        {
            mSpecification = specification;
            mAllowColdWorkIncrease = allowColdWorkIncrease;
            mBracedFlange = bracedFlange;
            mR = r;
            mKf = kf;
            mCbz = cbz;
            mCby = cby;
            mCmz = cmz;
            mCmy = cmy;
            mElasticBuckling = elasticBuckling;
        }

        public ColdFormCodes.Specification Specification
        {
            get
            {
                return mSpecification;
            }
        }

        public bool AllowColdWorkIncrease
        {
            get
            {
                return mAllowColdWorkIncrease;
            }
        }

        public ColdFormCodes.BracedFlange BracedFlange
        {
            get
            {
                return mBracedFlange;
            }
        }

        public double R
        {
            get
            {
                return mR;
            }
        }

        public double Kf
        {
            get
            {
                return mKf;
            }
        }

        public double? Cbz
        {
            get
            {
                return mCbz;
            }
        }

        public double? Cby
        {
            get
            {
                return mCby;
            }
        }

        public double? Cmz
        {
            get
            {
                return mCmz;
            }
        }

        public double? Cmy
        {
            get
            {
                return mCmy;
            }
        }

        public bool ElasticBuckling
        {
            get
            {
                return mElasticBuckling;
            }
        }

        #region Modification

        /// <summary>
        /// Rebuilds the object from every current value except CheckLevel. A new field must be
        /// added here, in WithSize and in Builder.ToImmutable, or copies will silently lose it.
        /// </summary>
        public override DesignParameters WithLevel(CheckLevel level)
        {
            return new CFSParameters(UnitySuccessLimit, UseSeismicOverstrength, LiveLoadReduction, StrongDeflectionLimit, WeakDeflectionLimit, SizeConstraints, Specification, AllowColdWorkIncrease, BracedFlange, R, Kf, Cbz, Cby, Cmz, Cmy, ElasticBuckling, level);
        }

        /// <summary>
        /// Same full rebuild as WithLevel, but swaps in the size constraint and keeps the current
        /// CheckLevel.
        /// </summary>
        public override DesignParameters WithSize(SizeConstraint constraint)
        {
            return new CFSParameters(UnitySuccessLimit, UseSeismicOverstrength, LiveLoadReduction, StrongDeflectionLimit, WeakDeflectionLimit, constraint, Specification, AllowColdWorkIncrease, BracedFlange, R, Kf, Cbz, Cby, Cmz, Cmy, ElasticBuckling, this.CheckLevel);
        }

        #endregion Modification

        #region Verify

        /// <summary>
        /// Returns the first failing message in the order written and defers to the base checks
        /// only when all of these pass. For example, R = 1.2 stops at the first test, while R = 1.0
        /// passes because the comparison is strict. Comparing a null coefficient with 0.0 yields
        /// false in C#, so unset Cbz, Cby, Cmz or Cmy never produce a message.
        /// </summary>
        public override String IsValid()
        {
            if (R > 1.0) return "R must be less than or equal to 1.0";
            if (R < 0.0) return "R cannot be negative.";
            if (Kf < 0.0) return "Flange connection rotational stiffness, K-Phi cannot be negative.";
            const String beamNeg = " must be positive.";
            if (Cbz <= 0.0) return String.Concat("Strong bending coefficient, Cbz", beamNeg);
            if (Cby <= 0.0) return String.Concat("Weak bending coefficient, Cby", beamNeg);
            if (Cmz <= 0.0) return "Strong end moment Coefficient, Cmz must be positive.";
            if (Cmy <= 0.0) return "Weak end moment Coefficient, Cmy must be positive.";
            return base.IsValid();
        }

        /// <summary>
        /// Accepts only DB_CFS sections and returns null on success. A null shape fails the `is`
        /// test and gets the rejection message.
        /// </summary>
        public override String Validate(ISection shape)
        {
            if (!(shape is DB_CFS)) return "Section does not support cold formed steel design.";
            return null;
        }

        public override String Validate(Material material)
        {
            // Defers to the shared generic check with Steel as the required material type and
            // "cfs" as the tag.
            return Validate<IXRARIX.Data.Materials.Steel>(material, "cfs");
        }

        #endregion Verify

        #region equality operator

        public override bool Equals(object obj)
        {
            return Equals(obj as CFSParameters);
        }

        /// <summary>
        /// Hashes only the specification. Objects that Equals treats as equal share a
        /// specification, so they hash alike, but objects that differ only in other fields collide.
        /// </summary>
        public override int GetHashCode()
        {
            return Specification.GetHashCode();
        }

        /// <summary>
        /// Checks the base-class values first, then each field of this class. Doubles and nullable
        /// doubles are compared through DoubleUtility.Equals rather than ==.
        /// </summary>
        public bool Equals(CFSParameters other)
        {
            return other != null &&
                    base.Equals(other) &&
                    (Specification == other.Specification) &&
                    (AllowColdWorkIncrease == other.AllowColdWorkIncrease) &&
                    (BracedFlange == other.BracedFlange) &&
                    DoubleUtility.Equals(R, other.R) &&
                    DoubleUtility.Equals(Kf, other.Kf) &&
                    (ElasticBuckling == other.ElasticBuckling) &&
                    DoubleUtility.Equals(Cbz, other.Cbz) &&
                    DoubleUtility.Equals(Cby, other.Cby) &&
                    DoubleUtility.Equals(Cmz, other.Cmz) &&
                    DoubleUtility.Equals(Cmy, other.Cmy);
        }

        #endregion equality operator

        public class Builder : ParametersBuilder
        {
            /// <summary>
            /// Written both before and after the fields in Write. Read checks the leading copy
            /// against this value and uses it to decide which fields the file contains.
            /// </summary>
            const Int32 CurrentVersion = 20201210;

            ColdFormCodes.Specification mSpecification;
            bool mAllowColdWorkIncrease;
            ColdFormCodes.BracedFlange mBracedFlange;
            double mR;
            double mKf;
            double? mCbz;
            double? mCby;
            double? mCmz;
            double? mCmy;
            bool mElasticBucking;

            /// <summary>
            /// Translates the integer Specification values in legacy XML into enum members; only
            /// the XML Read uses it, through MapLegacyEnum.
            /// </summary>
            static Dictionary<int, ColdFormCodes.Specification> CFSSpecMap = new Dictionary<int, ColdFormCodes.Specification> 
            {
                { 0, ColdFormCodes.Specification.AISI_2010_US_ASD },
                { 1, ColdFormCodes.Specification.AISI_2010_US_LRFD },
                { 2, ColdFormCodes.Specification.AISI_2010_Mexico_ASD },
                { 3, ColdFormCodes.Specification.AISI_2010_Mexico_LRFD },
                { 4, ColdFormCodes.Specification.AISI_2010_Canada_LSD },
                { 5, ColdFormCodes.Specification.AISI_2012_US_ASD },
                { 6, ColdFormCodes.Specification.AISI_2012_US_LRFD },
                { 7, ColdFormCodes.Specification.AISI_2012_Mexico_ASD },
                { 8, ColdFormCodes.Specification.AISI_2012_Mexico_LRFD },
                { 9, ColdFormCodes.Specification.AISI_2012_Canada_LSD },
            };

            public Builder(LoadCaseSummary summary)
            {
                // Defaults
                Debugging.AssertObject(summary, "Load case cannot be null");
                // Prefers the LRFD default whenever the load cases support LRFD, even if ASD also
                // makes sense. It falls back to ASD, and then to the general default.
                mSpecification = summary.LRFDDesignMakesSense ? ColdFormCodes.DefaultLRFD :
                    (summary.ASDDesignMakesSense ? ColdFormCodes.DefaultASD : ColdFormCodes.Default);
                mAllowColdWorkIncrease = false;
                mBracedFlange = ColdFormCodes.BracedFlange.None;
                mR = 0.0;
                mKf = 0.0;
                mCbz = null;
                mCby = null;
                mCmz = null;
                mCmy = null;
                mElasticBucking = false;
            }

            /// <summary>
            /// Base-class state is copied through base(cfsp); every field of this class is then
            /// copied one by one.
            /// </summary>
            public Builder(Builder cfsp)
                : base(cfsp)
            {
                mSpecification = cfsp.mSpecification;
                mAllowColdWorkIncrease = cfsp.mAllowColdWorkIncrease;
                mBracedFlange = cfsp.mBracedFlange;
                mR = cfsp.mR;
                mKf = cfsp.mKf;
                mCbz = cfsp.mCbz;
                mCby = cfsp.mCby;
                mCmz = cfsp.mCmz;
                mCmy = cfsp.mCmy;
                mElasticBucking = cfsp.mElasticBucking;
            }

            public override ParametersBuilder Clone()
            {
                return new Builder(this);
            }

            /// <summary>
            /// Counts only the end-moment coefficients Cmz and Cmy alongside the base overrides; a
            /// set Cbz or Cby alone does not make this true.
            /// </summary>
            public override bool HasOverrides
            {
                get
                {
                    return base.HasOverrides || Cmz.HasValue || Cmy.HasValue;
                }
            }

            public ColdFormCodes.Specification Specification
            {
                get
                {
                    return mSpecification;
                }

                set
                {
                    // Every setter in this Builder calls CheckFreeze before assigning, so the new
                    // value is stored only if that call returns normally.
                    CheckFreeze();
                    mSpecification = value;
                }
            }

            /// <summary>
            /// Turns the specification into its display name through ColdFormCodes.Name.
            /// </summary>
            public override String SpecificationName
            {
                get
                {
                    return ColdFormCodes.Name(Specification);
                }
            }

            public bool AllowColdWorkIncrease
            {
                get
                {
                    return mAllowColdWorkIncrease;
                }

                set
                {
                    CheckFreeze();
                    mAllowColdWorkIncrease = value;
                }
            }

            public ColdFormCodes.BracedFlange BracedFlange
            {
                get
                {
                    return mBracedFlange;
                }

                set
                {
                    CheckFreeze();
                    mBracedFlange = value;
                }
            }

            public double R
            {
                get
                {
                    return mR;
                }

                set
                {
                    CheckFreeze();
                    mR = value;
                }
            }

            public double Kf
            {
                get
                {
                    return mKf;
                }

                set
                {
                    CheckFreeze();
                    mKf = value;
                }
            }

            public double? Cbz
            {
                get
                {
                    return mCbz;
                }

                set
                {
                    CheckFreeze();
                    mCbz = value;
                }
            }

            public double? Cby
            {
                get
                {
                    return mCby;
                }

                set
                {
                    CheckFreeze();
                    mCby = value;
                }
            }

            public double? Cmz
            {
                get
                {
                    return mCmz;
                }

                set
                {
                    CheckFreeze();
                    mCmz = value;
                }
            }

            public double? Cmy
            {
                get
                {
                    return mCmy;
                }

                set
                {
                    CheckFreeze();
                    mCmy = value;
                }
            }

            public bool ElasticBuckling
            {
                get
                {
                    return mElasticBucking;
                }

                set
                {
                    CheckFreeze();
                    mElasticBucking = value;
                }
            }

            #region IO

            /// <summary>
            /// The field order here must match Read exactly. Kf comes after the four nullable
            /// coefficients, not beside R. The enums are written as Int32, and the trailing version
            /// lets Read confirm it consumed exactly this many bytes.
            /// </summary>
            public override void Write(BinaryWriter stream)
            {
                stream.Write(CurrentVersion);
                base.Write(stream);
                stream.Write((Int32)mSpecification);
                stream.Write(mAllowColdWorkIncrease);
                stream.Write((Int32)mBracedFlange);
                stream.Write(mR);
                ReadFile.WriteNull(mCbz, stream);
                ReadFile.WriteNull(mCby, stream);
                ReadFile.WriteNull(mCmz, stream);
                ReadFile.WriteNull(mCmy, stream);
                stream.Write(mKf);
                stream.Write(mElasticBucking);
                stream.Write(CurrentVersion);
            }

            public override void Read(BinaryReader stream, IReadReference project)
            {
                // Reads and checks the leading version number; the base fields follow in the same
                // order Write used.
                Int32 version = ReadFile.CheckVersion(stream, "Builder", CurrentVersion);
                base.Read(stream, project);
                // Files before version 20170130 stored the specification with an offset of 17. For
                // example, a stored 22 loads as enum value 5, while newer files use the stored
                // number as is.
                mSpecification = (ColdFormCodes.Specification)
                    (version < 20170130 ?
                    (stream.ReadInt32() - 17) :
                    (stream.ReadInt32()));
                mAllowColdWorkIncrease = stream.ReadBoolean();
                // Files before 20201210 have no BracedFlange or R, so no bytes are read for them
                // and they take the None and 0 defaults.
                mBracedFlange = version < 20201210 ?
                    ColdFormCodes.BracedFlange.None :
                    (ColdFormCodes.BracedFlange)stream.ReadInt32();
                mR = version < 20201210 ?
                    0 :
                    stream.ReadDouble();
                mCbz = ReadFile.ReadNullDouble(stream);
                mCby = ReadFile.ReadNullDouble(stream);
                mCmz = ReadFile.ReadNullDouble(stream);
                mCmy = ReadFile.ReadNullDouble(stream);
                mKf = stream.ReadDouble();
                // The && short-circuits, so files older than 20190521 read no byte here and load
                // ElasticBuckling as false.
                mElasticBucking = version >= 20190521 && stream.ReadBoolean();
                // Compares the trailing version against the one read at the start, to detect a
                // stream that went out of step.
                ReadFile.DoubleCheckVersion(stream, version);
            }

            /// <summary>
            /// Legacy XML has no version number and holds no BracedFlange, R, Kf or
            /// ElasticBuckling, so those are reset to the constructor defaults. Each coefficient
            /// pair is read only when its override flag is true; otherwise it is stored as null.
            /// </summary>
            public override void Read(XElement xCFSDesignParameters, IReadReference project)
            {
                base.Read(xCFSDesignParameters, project);
                mSpecification = MapLegacyEnum<ColdFormCodes.Specification>(
                    xCFSDesignParameters, "Specification", CFSSpecMap);
                mAllowColdWorkIncrease = Core.Utility.XML.ParseBool(xCFSDesignParameters, "AllowColdWorkIncrease");
                // Defaults
                mBracedFlange = ColdFormCodes.BracedFlange.None;
                mR = 0.0;
                mKf = 0.0;
                Boolean overrideCb = Core.Utility.XML.ParseBool(xCFSDesignParameters, "OverrideCb");
                mCbz = overrideCb ? Core.Utility.XML.ParseDouble(xCFSDesignParameters, "Cbz") : null;
                mCby = overrideCb ? Core.Utility.XML.ParseDouble(xCFSDesignParameters, "Cby") : null;
                Boolean overrideCm = Core.Utility.XML.ParseBool(xCFSDesignParameters, "OverrideCm");
                mCmz = overrideCm ? Core.Utility.XML.ParseDouble(xCFSDesignParameters, "Cmz") : null;
                mCmy = overrideCm ? Core.Utility.XML.ParseDouble(xCFSDesignParameters, "Cmy") : null;
                mElasticBucking = false;
            }

            #endregion IO

            #region Copy

            /// <summary>
            /// Assigns only this class's fields directly, bypassing the setters; base-class values
            /// on this Builder stay as they were.
            /// </summary>
            public void Copy(Builder toCopy)
            {
                mSpecification = toCopy.mSpecification;
                mAllowColdWorkIncrease = toCopy.mAllowColdWorkIncrease;
                mBracedFlange = toCopy.mBracedFlange;
                mR = toCopy.mR;
                mKf = toCopy.mKf;
                mCbz = toCopy.mCbz;
                mCby = toCopy.mCby;
                mCmz = toCopy.mCmz;
                mCmy = toCopy.mCmy;
                mElasticBucking = toCopy.mElasticBucking;
            }

            #endregion Copy

            public override MemberDesignType DesignType
            {
                get
                {
                    // Marks this builder as the cold-formed member design kind.
                    return MemberDesignType.ColdForm;
                }
            }

            /// <summary>
            /// Takes the base limits and constraints plus every field here, including the current
            /// CheckLevel, into a new CFSParameters.
            /// </summary>
            public override DesignParameters ToImmutable()
            {
                return new CFSParameters(
                    UnitySuccessLimit, UseSeismicOverstrength, LiveLoadReduction,
                    StrongLimit, WeakLimit, SizeConstraints,
                    Specification, AllowColdWorkIncrease, BracedFlange, R, Kf,
                    Cbz, Cby, Cmz, Cmy, ElasticBuckling, this.CheckLevel);
            }

            public override UIDesignParameters MakeUIObject(IEnumerable<Double> LLReductions)
            {
                // Wraps this Builder, together with the offered live-load reduction values, in the
                // matching UI object.
                return new UIColdFormParameters(this, LLReductions);
            }
        }
    }
}
