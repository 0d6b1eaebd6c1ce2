/*
 * Holds the settings for checking a wood member. The immutable WoodParameters carries them into
 * design, and its nested Builder collects them, reads and writes them, and produces that immutable
 * object. Builder.Read loads either the versioned binary layout written by Builder.Write or a
 * legacy XML element, filling any missing values with defaults. ToImmutable then produces a
 * WoodParameters, whose IsValid checks the values in a fixed order and stops at the first failure.
 * Builder.MakeDesignMaterial applies the builder's Ft and Fcp overrides to a wood material through
 * that material's own builder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Data;
using IXRARIX.Data.Shapes;
using IXRARIX.Data.Materials;
using IXRARIX.Data.Materials.Builders;
using DoubleUtility = IXRARIX.Core.Utility.DoubleUtility;
using Debugging = IXRARIX.Core.Utility.Debugging;
using XML = IXRARIX.Core.Utility.XML;

namespace IXRARIX.Design.Members.Wood
{
	public sealed partial class WoodParameters
		: DesignParameters
		, IWoodParameters
	{
		/// <summary>
		/// Every field is readonly and set only by the constructor, so a changed setting needs a
		/// new instance, as WithLevel and WithSize build.
		/// </summary>
		private readonly WoodCodes.Specification mCodeType;
		private readonly CData mCData;
		private readonly ConfigurationParameters mConfigParams;
		private readonly WoodBeamType mBeamType;
		private readonly LoadingPattern mLoadingPattern;
		private readonly ConditionTreatment mConditionTreatment;
		private readonly bool mNeglectMaterialSizeConstraints;
		private readonly bool mTensionFlangeOnBottom;
		private readonly int mPolePileGroupCount;
		/// <summary>
		/// Null means no length between inflection points was given; IsValid checks the sign only
		/// when a value is present.
		/// </summary>
		private readonly double? mLengthBetweenInflections;
		private readonly double mBearingLengthStart;
		private readonly double mBearingLengthEnd;
		private readonly bool mCheckBearingAtStart;
		private readonly bool mCheckBearingAtEnd;
		private readonly bool mBearingForceIsVy;
		private readonly bool mIgnoreShearFromStartToD;
		private readonly bool mIgnoreShearFromDToEnd;

		/// <summary>
		/// The base constructor gets its level from codeType.Level(), so the chosen wood
		/// specification decides the base level rather than a separate argument.
		/// </summary>
		public WoodParameters(double unitySuccessLimit, bool useSeismicOverstrength, double? liveLoadReduction, DeflectionLimit strong, DeflectionLimit weak, SizeConstraint sizeLimits,
			WoodCodes.Specification codeType, CData cData, ConfigurationParameters configParams, WoodBeamType beamType, LoadingPattern loadingPattern, ConditionTreatment conditionTreatment,
			bool neglectMaterialSizeConstraints, bool tensionFlangeOnBottom, int polePileGroupCount, double? lengthBetweenInflections, double bearingLengthStart, double bearingLengthEnd,
			bool checkBearingAtStart, bool checkBearingAtEnd, bool bearingForceIsVy, bool ignoreShearFromStartToD, bool ignoreShearFromDToEnd, CheckLevel checkLevel)
			: base(unitySuccessLimit, codeType.Level(), useSeismicOverstrength, liveLoadReduction, strong, weak, sizeLimits, checkLevel)
		{
			mCodeType = codeType;
			mCData = cData;
			mConfigParams = configParams;
			mBeamType = beamType;
			mLoadingPattern = loadingPattern;
			mConditionTreatment = conditionTreatment;
			mNeglectMaterialSizeConstraints = neglectMaterialSizeConstraints;
			mTensionFlangeOnBottom = tensionFlangeOnBottom;
			mPolePileGroupCount = polePileGroupCount;
			mLengthBetweenInflections = lengthBetweenInflections;
			mBearingLengthStart = bearingLengthStart;
			mBearingLengthEnd = bearingLengthEnd;
			mCheckBearingAtStart = checkBearingAtStart;
			mCheckBearingAtEnd = checkBearingAtEnd;
			mBearingForceIsVy = bearingForceIsVy;
			mIgnoreShearFromStartToD = ignoreShearFromStartToD;
			mIgnoreShearFromDToEnd = ignoreShearFromDToEnd;
		}

		public WoodCodes.Specification CodeType
		{
			get
			{
				return mCodeType;
			}
		}

		public CData CData
		{
			get
			{
				return mCData;
			}
		}

		public ConfigurationParameters ConfigParams
		{
			get
			{
				return mConfigParams;
			}
		}

		public WoodBeamType BeamType
		{
			get
			{
				return mBeamType;
			}
		}

		public LoadingPattern LoadingPattern
		{
			get
			{
				return mLoadingPattern;
			}
		}

		public ConditionTreatment ConditionTreatment
		{
			get
			{
				return mConditionTreatment;
			}
		}

		public bool NeglectMaterialSizeConstraints
		{
			get
			{
				return mNeglectMaterialSizeConstraints;
			}
		}

		public bool TensionFlangeOnBottom
		{
			get
			{
				return mTensionFlangeOnBottom;
			}
		}

		public int PolePileGroupCount
		{
			get
			{
				return mPolePileGroupCount;
			}
		}

		public double? LengthBetweenInflections
		{
			get
			{
				return mLengthBetweenInflections;
			}
		}

		public double BearingLengthStart
		{
			get
			{
				return mBearingLengthStart;
			}
		}

		public double BearingLengthEnd
		{
			get
			{
				return mBearingLengthEnd;
			}
		}

		public bool CheckBearingAtStart
		{
			get
			{
				return mCheckBearingAtStart;
			}
		}

		public bool CheckBearingAtEnd
		{
			get
			{
				return mCheckBearingAtEnd;
			}
		}

		public bool BearingForceIsVy
		{
			get
			{
				return mBearingForceIsVy;
			}
		}

		public bool IgnoreShearFromStartToD
		{
			get
			{
				return mIgnoreShearFromStartToD;
			}
		}

		public bool IgnoreShearFromDToEnd
		{
			get
			{
				return mIgnoreShearFromDToEnd;
			}
		}

		/// <summary>
		/// Rebuilds the object with every value copied and only the check level replaced, so an
		/// existing instance is never changed.
		/// </summary>
		public override DesignParameters WithLevel(CheckLevel level)
		{
			return new WoodParameters(UnitySuccessLimit, UseSeismicOverstrength, LiveLoadReduction, StrongDeflectionLimit, WeakDeflectionLimit, SizeConstraints, CodeType, CData, ConfigParams, BeamType, LoadingPattern, ConditionTreatment, NeglectMaterialSizeConstraints, TensionFlangeOnBottom, PolePileGroupCount, LengthBetweenInflections, BearingLengthStart, BearingLengthEnd, CheckBearingAtStart, CheckBearingAtEnd, BearingForceIsVy, IgnoreShearFromStartToD, IgnoreShearFromDToEnd, level);
		}

		/// <summary>
		/// Same copy-and-replace approach as WithLevel, here replacing only the size constraint and
		/// keeping the current CheckLevel.
		/// </summary>
		public override DesignParameters WithSize(SizeConstraint constraint)
		{
			return new WoodParameters(UnitySuccessLimit, UseSeismicOverstrength, LiveLoadReduction, StrongDeflectionLimit, WeakDeflectionLimit, constraint, CodeType, CData, ConfigParams, BeamType, LoadingPattern, ConditionTreatment, NeglectMaterialSizeConstraints, TensionFlangeOnBottom, PolePileGroupCount, LengthBetweenInflections, BearingLengthStart, BearingLengthEnd, CheckBearingAtStart, CheckBearingAtEnd, BearingForceIsVy, IgnoreShearFromStartToD, IgnoreShearFromDToEnd, CheckLevel);
		}

		/// <summary>
		/// Returns the first failing message in this order: CData, configuration, inflection
		/// length, pile count, bearing lengths, then the base checks; null means every check
		/// passed.
		/// </summary>
		public override string IsValid()
		{
			if (CData.IsValid() != null)
			{
				return CData.IsValid();
			}

			if (ConfigParams.IsValid() != null)
			{
				return ConfigParams.IsValid();
			}

			// With a null LengthBetweenInflections the lifted comparison is false, so an unset
			// value passes.
			if (LengthBetweenInflections < 0)
			{
				return "Length between inflection points cannot be negative.";
			}

			// A pile group count of zero or below fails; 1 is the smallest accepted value and is
			// also the Builder default.
			if (PolePileGroupCount < 1)
			{
				return "Pile group sharing load count must be positive.";
			}

			if (BearingLengthStart < 0)
			{
				return "Length of bearing at the start cannot be negative.";
			}

			if (BearingLengthEnd < 0)
			{
				return "Length of bearing at the end cannot be negative.";
			}

			// A zero bearing length is allowed on its own, but not when the bearing check at that
			// end is turned on. For example, CheckBearingAtStart true with BearingLengthStart 0
			// returns the start message.
			if (CheckBearingAtStart && DoubleUtility.IsZero(BearingLengthStart))
			{
				return "Length of bearing at the start must be positive.";
			}

			if (CheckBearingAtEnd && DoubleUtility.IsZero(BearingLengthEnd))
			{
				return "Length of bearing at the end must be positive.";
			}

			// The base checks run only after every wood-specific check has passed.
			return base.IsValid();
		}

		/// <summary>
		/// Shape checks are handed to WoodShape.ValidateShape.
		/// </summary>
		public override string Validate(IXRARIX.Data.Shapes.ISection shape)
		{
			return WoodShape.ValidateShape(shape);
		}

		/// <summary>
		/// Material checks go through the shared generic Validate, which requires the material to
		/// be an IWood and uses "wood" as the label in its message.
		/// </summary>
		public override string Validate(IXRARIX.Data.Materials.Material material)
		{
			return this.Validate<IXRARIX.Data.Materials.IWood>(material, "wood");
		}

		/// <summary>
		/// An object that is not a WoodParameters becomes null through the as cast, and the typed
		/// Equals returns false for it.
		/// </summary>
		public override bool Equals(object obj)
		{
			return Equals(obj as WoodParameters);
		}

		/// <summary>
		/// Only CodeType feeds the hash. Equal objects always share CodeType, so the hash stays
		/// consistent with Equals even though many unequal objects collide.
		/// </summary>
		public override int GetHashCode()
		{
			return (int)CodeType;
		}

		/// <summary>
		/// Compares the base values and then every wood field. The nullable and plain doubles use
		/// DoubleUtility.Equals rather than ==, while CData and ConfigParams are compared with ==.
		/// </summary>
		public bool Equals(WoodParameters other)
		{
			return other != null && base.Equals(other) && CodeType == other.CodeType && CData == other.CData && ConfigParams == other.ConfigParams && BeamType == other.BeamType && LoadingPattern == other.LoadingPattern && ConditionTreatment == other.ConditionTreatment && NeglectMaterialSizeConstraints == other.NeglectMaterialSizeConstraints && TensionFlangeOnBottom == other.TensionFlangeOnBottom && PolePileGroupCount == other.PolePileGroupCount && DoubleUtility.Equals(LengthBetweenInflections, other.LengthBetweenInflections) && DoubleUtility.Equals(BearingLengthStart, other.BearingLengthStart) && DoubleUtility.Equals(BearingLengthEnd, other.BearingLengthEnd) && CheckBearingAtStart == other.CheckBearingAtStart && CheckBearingAtEnd == other.CheckBearingAtEnd && BearingForceIsVy == other.BearingForceIsVy && IgnoreShearFromStartToD == other.IgnoreShearFromStartToD && IgnoreShearFromDToEnd == other.IgnoreShearFromDToEnd;
		}

		/// <summary>
		/// Moisture and temperature are read from CData, and the notch values below from
		/// ConfigParams, so they follow whatever those objects hold.
		/// </summary>
		public IXRARIX.Design.Members.Wood.WoodMoisture MoistureCondition
		{
			get
			{
				return CData.MoistureCondition;
			}
		}

		public IXRARIX.Design.Members.Wood.WoodTemp Temperature
		{
			get
			{
				return CData.Temperature;
			}
		}

		public IXRARIX.Design.Members.Wood.NotchType NotchType
		{
			get
			{
				return ConfigParams.NotchType;
			}
		}

		public double NotchDepth
		{
			get
			{
				return ConfigParams.NotchDepth;
			}
		}

		public double NotchOffset
		{
			get
			{
				return ConfigParams.NotchOffset;
			}
		}

		/// <summary>
		/// Each C-factor override property returns the stored value only when CData marks that
		/// factor as overridden, and otherwise returns null.
		/// </summary>
		public double? CMOverride
		{
			get
			{
				return GetOverride(CFactor.CM);
			}
		}

		public double? CtempOverride
		{
			get
			{
				return GetOverride(CFactor.Ctemp);
			}
		}

		public double? CincisingOverride
		{
			get
			{
				// Cincising has an extra case: a factor marked as ignored gives 1, a multiplier
				// that leaves values unchanged, instead of null.
				return GetOverride(CFactor.Cincising) ?? (CData.Factors.IsFactorIgnore(CFactor.Cincising) ? 1d : null);
			}
		}

		public double? CvrOverride
		{
			get
			{
				return GetOverride(CFactor.Cvr);
			}
		}

		public double? CctOverride
		{
			get
			{
				return GetOverride(CFactor.Cct);
			}
		}

		public double? CFOverride
		{
			get
			{
				return GetOverride(CFactor.CF);
			}
		}

		public double? CVOverride
		{
			get
			{
				return GetOverride(CFactor.CV);
			}
		}

		/// <summary>
		/// Shared lookup for the override properties: it reads the factor's info value only when
		/// IsFactorOverriden is true for that factor.
		/// </summary>
		private double? GetOverride(CFactor c)
		{
			return CData.Factors.IsFactorOverriden(c) ? CData.Factors.Info(c).Value : null;
		}

		/// <summary>
		/// A mutable companion to WoodParameters. Each setter calls CheckFreeze before it assigns,
		/// and ToImmutable turns the current state into a WoodParameters.
		/// </summary>
		public class Builder
			: ParametersBuilder
		{
			/// <summary>
			/// Static lookup tables, filled once by the static constructor, that turn legacy XML
			/// integer or string codes into current enum values.
			/// </summary>
			private static Dictionary<int, WoodCodes.Specification> WoodCodeMap;
			private static Dictionary<int, WoodBeamType> WoodBeamTypeMap;
			private static Dictionary<int, WoodTemp> WoodTempMap;
			private static Dictionary<int, LoadingPattern> LoadingPatternMap;
			private static Dictionary<string, CFactorOption> CFactorOptionsMap;
			private static Dictionary<int, NotchType> NotchTypeMap;
			private static Dictionary<int, ConditionTreatment> ConditionTreatmentMap;

			private WoodCodes.Specification mCodeType;
			private CData mCData;
			private ConfigurationParameters mConfiguration;
			private WoodBeamType mBeamType;
			private LoadingPattern mLoadingPattern;
			private ConditionTreatment mConditionTreatment;
			private bool mNeglectBeamStringerSizeConstraints;
			private bool mTensionFlangeOnBottom;
			private int mPolePileGroupCount;
			/// <summary>
			/// Lbi becomes LengthBetweenInflections in ToImmutable. Ft and Fcp are not passed there
			/// and reach design only through MakeDesignMaterial.
			/// </summary>
			private double? mLbi;
			private double? mFt;
			private double mBearingLengthStart;
			private double mBearingLengthEnd;
			private bool mCheckBearingAtStart;
			private bool mCheckBearingAtEnd;
			private bool mBearingForceIsVy;
			private double? mFcp;
			/// <summary>
			/// The two shear-at-support flags are passed to WoodParameters in the
			/// ignoreShearFromStartToD and ignoreShearFromDToEnd positions.
			/// </summary>
			private bool mCalcStartShearAtD;
			private bool mCalcEndShearAtD;

			/// <summary>
			/// Runs once before the first use of Builder, so every map exists before any legacy XML
			/// read.
			/// </summary>
			static Builder()
			{
				// Legacy codes 0 and 2 both give NDS2018_ASD, and codes 1 and 3 both give
				// NDS2018_LRFD, so older projects read as the 2018 specification in either design
				// method.
				WoodCodeMap = new Dictionary<int, WoodCodes.Specification>
				{
					{ 0, WoodCodes.Specification.NDS2018_ASD },
					{ 1, WoodCodes.Specification.NDS2018_LRFD },
					{ 2, WoodCodes.Specification.NDS2018_ASD },
					{ 3, WoodCodes.Specification.NDS2018_LRFD }
				};
				WoodBeamTypeMap = new Dictionary<int, WoodBeamType>
				{
					{ 0, WoodBeamType.SimplySupported },
					{ 1, WoodBeamType.Continuous },
					{ 2, WoodBeamType.Cantilever }
				};
				WoodTempMap = new Dictionary<int, WoodTemp>
				{
					{ 0, WoodTemp.Cool },
					{ 1, WoodTemp.Warm },
					{ 2, WoodTemp.Hot }
				};
				LoadingPatternMap = new Dictionary<int, LoadingPattern>
				{
					{ 0, LoadingPattern.Uniform },
					{ 1, LoadingPattern.PointAtEnd },
					{ 2, LoadingPattern.PointAtCenterNoSupport },
					{ 3, LoadingPattern.PointAtCenterWithSupport },
					{ 4, LoadingPattern.TwoPointsNoSupport },
					{ 5, LoadingPattern.TwoPointsWithSupport },
					{ 6, LoadingPattern.ThreePointsWithSupport },
					{ 7, LoadingPattern.FourPointsWithSupport },
					{ 8, LoadingPattern.FivePointsWithSupport },
					{ 9, LoadingPattern.SixPointsWithSupport },
					{ 10, LoadingPattern.SevenOrMorePointsWithSupport },
					{ 11, LoadingPattern.EqualEndMoments },
					{ 12, LoadingPattern.Other }
				};
				// Unlike the other maps, this one is keyed by the option's text, and it is used by
				// the three-argument AllOptions.
				CFactorOptionsMap = new Dictionary<string, CFactorOption>
				{
					{ "Ignore", CFactorOption.Ignore },
					{ "Calculate", CFactorOption.Calculate },
					{ "Override", CFactorOption.Override }
				};
				NotchTypeMap = new Dictionary<int, NotchType>
				{
					{ 0, NotchType.None },
					{ 1, NotchType.TensionFace },
					{ 2, NotchType.CompressionFace }
				};
				ConditionTreatmentMap = new Dictionary<int, ConditionTreatment>
				{
					{ 0, ConditionTreatment.AirDried },
					{ 1, ConditionTreatment.KilnDried },
					{ 2, ConditionTreatment.BoultonDrying },
					{ 3, ConditionTreatment.SteamingNormal },
					{ 4, ConditionTreatment.SteamingMarine }
				};
			}

			/// <summary>
			/// Asserts that the load case summary is not null, then chooses the starting code from
			/// what the summary supports and sets every other value to its default.
			/// </summary>
			public Builder(LoadCaseSummary summary) : base()
			{
				Debugging.AssertObject(summary, "Load case cannot be null");
				// mCodeType still holds its field default when it is tested here. ASD is chosen
				// when the summary allows ASD, LRFD when it allows LRFD, and WoodCodes.Default
				// otherwise.
				mCodeType = 
					summary.ASDDesignMakesSense && !WoodCodes.IsASD(mCodeType) ? WoodCodes.Specification.NDS2018_ASD :
					summary.LRFDDesignMakesSense && WoodCodes.IsASD(mCodeType) ? WoodCodes.Specification.NDS2018_LRFD :
					WoodCodes.Default;

				mCData = CData.Default;
				mConfiguration = ConfigurationParameters.Default;
				mBeamType = WoodBeamType.SimplySupported;
				mLoadingPattern = LoadingPattern.Uniform;
				mConditionTreatment = ConditionTreatment.AirDried;
				mNeglectBeamStringerSizeConstraints = false;
				mTensionFlangeOnBottom = false;
				mPolePileGroupCount = 1;
				mLbi = null;
				mFt = null;
				// Bearing and shear-at-support defaults go through the same helpers that Read uses
				// for older files, so a new builder and an old file start from the same values.
				SetDefaultBearingParameters();
				SetDefaultShearAtSupportParameters();
			}

			/// <summary>
			/// Copies from a previous Builder object
			/// </summary>
			public Builder(Builder wp) : base(wp)
			{
				// The base part is copied by base(wp), and Copy then takes every wood field, so a
				// clone shares no mutable state other than the referenced CData and configuration
				// objects.
				Copy(wp);
			}

			/// <summary>
			/// Clone gives a separate builder whose later changes do not affect this one.
			/// </summary>
			public override ParametersBuilder Clone()
			{
				return new Builder(this);
			}

			/// <summary>
			/// Useful for indicating a reset of overrides needed
			/// </summary>
			public override bool HasOverrides
			{
				get
				{
					// True when any override is set: those in the base, an advanced-level C-factor
					// override, Lbi, Ft, Fcp, or the flag to neglect size constraints.
					return
						base.HasOverrides
						|| CData.Factors.AnyAdvLevelOverrides
						|| Lbi.HasValue
						|| Ft.HasValue
						|| NeglectBeamStringerSizeConstraints
						|| Fcp.HasValue;
				}
			}

			public override MemberDesignType DesignType
			{
				get
				{
					return MemberDesignType.Wood;
				}
			}

			public override string SpecificationName
			{
				get
				{
					return WoodCodes.Name(CodeType);
				}
			}

			public WoodCodes.Specification CodeType
			{
				get
				{
					return mCodeType;
				}
				set
				{
					// Every setter calls CheckFreeze before it changes a field; the same pattern
					// repeats in each setter below.
					CheckFreeze();
					mCodeType = value;
				}
			}

			public CData CData
			{
				get
				{
					return mCData;
				}
				set
				{
					CheckFreeze();
					mCData = value;
				}
			}

			public ConfigurationParameters Configuration
			{
				get
				{
					return mConfiguration;
				}
				set
				{
					CheckFreeze();
					mConfiguration = value;
				}
			}

			public WoodBeamType BeamType
			{
				get
				{
					return mBeamType;
				}
				set
				{
					CheckFreeze();
					mBeamType = value;
				}
			}

			public LoadingPattern LoadingPattern
			{
				get
				{
					return mLoadingPattern;
				}
				set
				{
					CheckFreeze();
					mLoadingPattern = value;
				}
			}

			public ConditionTreatment ConditionTreatment
			{
				get
				{
					return mConditionTreatment;
				}
				set
				{
					CheckFreeze();
					mConditionTreatment = value;
				}
			}

			public bool NeglectBeamStringerSizeConstraints
			{
				get
				{
					return mNeglectBeamStringerSizeConstraints;
				}
				set
				{
					CheckFreeze();
					mNeglectBeamStringerSizeConstraints = value;
				}
			}

			public bool TensionFlangeOnBottom
			{
				get
				{
					return mTensionFlangeOnBottom;
				}
				set
				{
					CheckFreeze();
					mTensionFlangeOnBottom = value;
				}
			}

			public int PolePileGroupCount
			{
				get
				{
					return mPolePileGroupCount;
				}
				set
				{
					CheckFreeze();
					mPolePileGroupCount = value;
				}
			}

			public double? Lbi
			{
				get
				{
					return mLbi;
				}
				set
				{
					CheckFreeze();
					mLbi = value;
				}
			}

			public double? Ft
			{
				get
				{
					return mFt;
				}
				set
				{
					CheckFreeze();
					mFt = value;
				}
			}

			public double BearingLengthStart
			{
				get
				{
					return mBearingLengthStart;
				}
				set
				{
					CheckFreeze();
					mBearingLengthStart = value;
				}
			}

			public double BearingLengthEnd
			{
				get
				{
					return mBearingLengthEnd;
				}
				set
				{
					CheckFreeze();
					mBearingLengthEnd = value;
				}
			}

			public bool CheckBearingAtStart
			{
				get
				{
					return mCheckBearingAtStart;
				}
				set
				{
					CheckFreeze();
					mCheckBearingAtStart = value;
				}
			}

			public bool CheckBearingAtEnd
			{
				get
				{
					return mCheckBearingAtEnd;
				}
				set
				{
					CheckFreeze();
					mCheckBearingAtEnd = value;
				}
			}

			public bool BearingForceIsVy
			{
				get
				{
					return mBearingForceIsVy;
				}
				set
				{
					CheckFreeze();
					mBearingForceIsVy = value;
				}
			}

			public double? Fcp
			{
				get
				{
					return mFcp;
				}
				set
				{
					CheckFreeze();
					mFcp = value;
				}
			}

			public bool CalcStartShearAtD
			{
				get
				{
					return mCalcStartShearAtD;
				}
				set
				{
					CheckFreeze();
					mCalcStartShearAtD = value;
				}
			}
			
			public bool CalcEndShearAtD
			{
				get
				{
					return mCalcEndShearAtD;
				}
				set
				{
					CheckFreeze();
					mCalcEndShearAtD = value;
				}
			}

			/// <summary>
			/// Write to a critical member file
			/// </summary>
			public override void Write(System.IO.BinaryWriter stream)
			{
				// The same version number is written first and last. Read checks the first through
				// CheckVersion and the last through DoubleCheckVersion, so the order of the writes
				// between them must match Read exactly.
				stream.Write(20200916);
				//base parameters
				base.Write(stream);

				//main
				stream.Write((short)mCodeType);
				// CData and the configuration write themselves, and Read rebuilds them from the
				// stream at the same position through their stream constructors.
				mCData.Write(stream);
				mConfiguration.Write(stream);
				stream.Write((short)mBeamType);
				stream.Write((short)mLoadingPattern);
				stream.Write((short)mConditionTreatment);
				stream.Write(mNeglectBeamStringerSizeConstraints);
				stream.Write(mTensionFlangeOnBottom);
				stream.Write(mPolePileGroupCount);
				// Nullable doubles go through ReadFile.WriteNull, and ReadFile.ReadNullDouble
				// reads them back, so an unset Lbi, Ft or Fcp stays null.
				ReadFile.WriteNull(mLbi, stream);
				ReadFile.WriteNull(mFt, stream);
				
				// The bearing block, and the two shear flags after it, are the fields that
				// ReadBearingParameters and ReadShearAtSupportParameters read only for version
				// 20200916 or later.
				stream.Write(mBearingLengthStart);
				stream.Write(mBearingLengthEnd);
				stream.Write(mCheckBearingAtStart);
				stream.Write(mCheckBearingAtEnd);
				stream.Write(mBearingForceIsVy);
				ReadFile.WriteNull(mFcp, stream);

				stream.Write(mCalcStartShearAtD);
				stream.Write(mCalcEndShearAtD);

				stream.Write(20200916);
			}

			public override void Read(System.IO.BinaryReader stream, IReadReference project)
			{
				// CheckVersion reads the leading number and is given 20200916, the current
				// version; the result decides below which optional blocks are present.
				int version = ReadFile.CheckVersion(stream, nameof(Builder), 20200916);
				// Files older than 20180206 get a warning on the project that the code has moved
				// to the 2018 NDS.
				if (version < 20180206)
				{
					project.SetWarning("The Wood Design Code has been updated to the 2018 NDS. Please check your results carefully.");
				}

				//base
				base.Read(stream, project);

				//main
				mCodeType = (WoodCodes.Specification)stream.ReadInt16();
				mCData = new CData(stream);
				mConfiguration = new ConfigurationParameters(stream);
				mBeamType = (WoodBeamType)stream.ReadInt16();
				mLoadingPattern = (LoadingPattern)stream.ReadInt16();
				mConditionTreatment = (ConditionTreatment)stream.ReadInt16();
				mNeglectBeamStringerSizeConstraints = stream.ReadBoolean();
				mTensionFlangeOnBottom = stream.ReadBoolean();
				mPolePileGroupCount = stream.ReadInt32();
				mLbi = ReadFile.ReadNullDouble(stream);
				mFt = ReadFile.ReadNullDouble(stream);
				// For older versions these helpers read nothing and fill defaults instead, so the
				// stream stays aligned with what was written.
				ReadBearingParameters(ref stream, version);
				ReadShearAtSupportParameters(ref stream, version);
				// Checks the trailing version number against the leading one, which catches a
				// mismatch between the reads above and the write order.
				ReadFile.DoubleCheckVersion(stream, version);
			}

			/// <summary>
			/// Reads the legacy XML layout, which has no bearing or shear-at-support data. Those
			/// parts get defaults, and warnings are always added.
			/// </summary>
			public override void Read(XElement xWoodDesignParameters, IReadReference project)
			{
				base.Read(xWoodDesignParameters, project);
				//main
				mCodeType = MapLegacyEnum(xWoodDesignParameters, "CodeType", WoodCodeMap);
				mCData = ReadLegacyCData(xWoodDesignParameters); 
				mConfiguration = ReadLegacyConfiguration(xWoodDesignParameters); 
				mBeamType = MapLegacyEnum(xWoodDesignParameters, "BeamType", WoodBeamTypeMap);
				mLoadingPattern = MapLegacyEnum(xWoodDesignParameters, "LoadingPattern", LoadingPatternMap);
				mConditionTreatment = MapLegacyEnum(xWoodDesignParameters, "ConditionTreatment", ConditionTreatmentMap);
				mNeglectBeamStringerSizeConstraints = XML.ParseBool(xWoodDesignParameters, "NeglectMaterialSizeConstraints");
				mTensionFlangeOnBottom = XML.ParseBool(xWoodDesignParameters, "TensionFlangeOnBottom");
				mPolePileGroupCount = XML.ParseInt(xWoodDesignParameters, "PolePileGroupCount");
				// Lbi and Ft are read only when their flag element is true, and are otherwise left
				// null.
				mLbi = XML.ParseBool(xWoodDesignParameters, "CustomLengthBetweenInflections") ? XML.ParseDouble(xWoodDesignParameters, "LengthBetweenInflections") : null;
				mFt = XML.ParseBool(xWoodDesignParameters, "OverrideFt") ? XML.ParseDouble(xWoodDesignParameters, "Ft") : null;

				SetDefaultBearingParameters();
				SetDefaultShearAtSupportParameters();
				// Adds the 2018 NDS warning on every legacy XML read, plus a second warning when
				// the element flags unsupported material overrides.
				SetProjectWarnings(xWoodDesignParameters, project);
			}

			/// <summary>
			/// Starts from CData.Default and replaces the factors, moisture, temperature and KM
			/// value. A true HighMoisture gives Wet, and a true IsKM2300 gives TwentyThreeHundred.
			/// </summary>
			private CData ReadLegacyCData(XElement xWoodDesignParameters)
			{
				return
					CData.Default
						.WithFactors(ReadLegacyCFactors(xWoodDesignParameters))
						.WithMoisture(XML.ParseBool(xWoodDesignParameters, "HighMoisture") ? WoodMoisture.Wet : WoodMoisture.Dry)
						.WithTemperature(MapLegacyEnum(xWoodDesignParameters, "Temperature", WoodTempMap))
						.WithKM(XML.ParseBool(xWoodDesignParameters, "IsKM2300") ? WoodKM.TwentyThreeHundred : WoodKM.TwelveHundred);
			}

			/// <summary>
			/// Rebuilds every factor's mode from its legacy tokens. Most factors use an override
			/// flag; CT and Cincising use a three-way option; Cr uses an override flag plus a use
			/// flag; Cc is always an override.
			/// </summary>
			private CFactors ReadLegacyCFactors(XElement xWoodDesignParameters)
			{
				return
					CFactors.Default
					.WithOverride(CFactor.CF, CouldOverride(xWoodDesignParameters, "CF", "OverrideCF"))
					.WithOverride(CFactor.CI, CouldOverride(xWoodDesignParameters, "CI1", "OverrideCI1"))
					.WithOverride(CFactor.CL, CouldOverride(xWoodDesignParameters, "CL", "OverrideCL"))
					.WithOverride(CFactor.CM, CouldOverride(xWoodDesignParameters, "CM", "OverrideCM"))
					.WithOverride(CFactor.CP, CouldOverride(xWoodDesignParameters, "CP", "OverrideCP"))
					.WithOverride(CFactor.CV, CouldOverride(xWoodDesignParameters, "CV", "OverrideCV"))
					.WithOverride(CFactor.Ccs, CouldOverride(xWoodDesignParameters, "Ccs", "OverrideCcs"))
					.WithOverride(CFactor.Cct, CouldOverride(xWoodDesignParameters, "Cct", "OverrideCct"))
					.WithOverride(CFactor.Cfu, CouldOverride(xWoodDesignParameters, "Cfu", "OverrideCfu"))
					.WithOverride(CFactor.Cls, CouldOverride(xWoodDesignParameters, "Cls", "OverrideCls"))
					.WithOverride(CFactor.Ctemp, CouldOverride(xWoodDesignParameters, "Ct", "OverrideCt"))
					.WithOverride(CFactor.Cvr, CouldOverride(xWoodDesignParameters, "CVR", "OverrideCVR"))
					.WithOverride(CFactor.CT, AllOptions(xWoodDesignParameters, "CTbuckling", "BucklingStiffnessFactor"))
					.WithOverride(CFactor.Cincising, AllOptions(xWoodDesignParameters, "Ci", "IncisingFactor"))
					.WithOverride(CFactor.Cr, AllOptions(xWoodDesignParameters, "Cr", "OverrideCr", "IsRepeat"))
					.WithOverride(CFactor.Cc, MustOverride(xWoodDesignParameters, "Cc"));
			}

			/// <summary>
			/// A true override flag gives an Override holding the parsed factor value, and anything
			/// else gives Calculate.
			/// </summary>
			private CFactorInfo CouldOverride(XElement xElement, string factorToken, string overrideToken)
			{
				return XML.ParseBool(xElement, overrideToken) ? CFactorInfo.Override(XML.ParseDouble(xElement, factorToken)) : CFactorInfo.Calculate;
			}

			/// <summary>
			/// Maps the legacy option text to Ignore, Override or Calculate. Any other enum value
			/// falls through to the default label and also gives Calculate.
			/// </summary>
			private CFactorInfo AllOptions(XElement xElement, string factorToken, string optionToken)
			{
				switch (MapLegacyEnum(xElement, optionToken, CFactorOptionsMap))
				{
					case CFactorOption.Ignore:
						return CFactorInfo.Ignore;
					case CFactorOption.Override:
						return CFactorInfo.Override(XML.ParseDouble(xElement, factorToken));
					default:
					case CFactorOption.Calculate:
						return CFactorInfo.Calculate;
				}
			}
		
			/// <summary>
			/// The override flag wins first. Otherwise the use flag chooses Calculate when true and
			/// Ignore when false; for example, OverrideCr false with IsRepeat false gives Ignore.
			/// </summary>
			private CFactorInfo AllOptions(XElement xElement, string factorToken, string overrideToken, string useToken)
			{
				return
					XML.ParseBool(xElement, overrideToken)
					? CFactorInfo.Override(XML.ParseDouble(xElement, factorToken))
					: (XML.ParseBool(xElement, useToken) ? CFactorInfo.Calculate : CFactorInfo.Ignore);
			}

			/// <summary>
			/// Always gives an Override holding the parsed value; no calculated or ignored mode is
			/// possible for this factor.
			/// </summary>
			private CFactorInfo MustOverride(XElement xElement, string factorToken)
			{
				return CFactorInfo.Override(XML.ParseDouble(xElement, factorToken));
			}

			/// <summary>
			/// Builds the configuration from the legacy notch and bolt-hole tokens, then replaces
			/// non-positive values, but only for settings that are turned off.
			/// </summary>
			private ConfigurationParameters ReadLegacyConfiguration(XElement xWoodDesignParameters)
			{
				var config =
					ConfigurationParameters.Default
					.WithMultiPieceLams(XML.ParseBool(xWoodDesignParameters, "HasMultiPieceLams"))
					.WithNotchType(MapLegacyEnum(xWoodDesignParameters, "NotchType", NotchTypeMap))
					.WithNotchDepth(XML.ParseDouble(xWoodDesignParameters, "NotchDepth"))
					.WithNotchOffset(XML.ParseDouble(xWoodDesignParameters, "NotchOffset"))
					.WithBoltHoleReduction(XML.ParseBool(xWoodDesignParameters, "UseBoltHoleReduction"))
					.WithBoltHoleDiameter(XML.ParseDouble(xWoodDesignParameters, "BoltHoleDiameter"))
					.WithNumBolts(XML.ParseInt(xWoodDesignParameters, "NumBolts"));

				// With no notch, a depth or offset of zero or below is set to 1. A notch that is
				// present keeps its value as read.
				if (config.NotchType == NotchType.None && config.NotchDepth <= 0)
				{
					config = config.WithNotchDepth(1);
				}
				if (config.NotchType == NotchType.None && config.NotchOffset <= 0)
				{
					config = config.WithNotchOffset(1);
				}
				// With bolt-hole reduction off, a diameter of zero or below becomes 0.5 and a bolt
				// count of zero or below becomes 1. The & evaluates both sides, which here only
				// affects evaluation, not the result.
				if (!config.UseBoltHoleReduction & config.BoltHoleDiameter <= 0)
				{
					config = config.WithBoltHoleDiameter(0.5);
				}
				if (!config.UseBoltHoleReduction & config.NumBolts <= 0)
				{
					config = config.WithNumBolts(1);
				}
				return config;
			}

			private static void SetProjectWarnings(XElement xWoodDesignParameters, IReadReference project)
			{
				project.SetWarning("The Wood Design Code has been updated to the 2018 NDS. Please check your results carefully.");
				if (XML.ParseBool(xWoodDesignParameters, "HasUnsupportedMaterialOverride"))
				{
					project.SetWarning("Legacy project has material overrides that are no longer supported. Please review your design results carefully.");
				}
			}

			/// <summary>
			/// Runs the base checks first, then Ft, then Fcp, and returns the first non-null
			/// message.
			/// </summary>
			public override string IsValid()
			{
				return base.IsValid() ?? Validate_Ft() ?? Validate_Fcp();
			}

			private string Validate_Ft()
			{
				// A null Ft passes because the lifted comparison is false. A value fails only when
				// it is at or below minus DoubleUtility.Tolerance.
				return Ft + DoubleUtility.Tolerance <= 0 ? "Ft must be positive." : null;
			}

			private string Validate_Fcp()
			{
				// A null Fcp passes. Unlike Ft, no tolerance is used here, so exactly 0 fails.
				return Fcp <= 0 ? "Fcp must be positive." : null;
			}

			/// <summary>
			/// Copies every wood field one by one. A field added to Builder must also be added
			/// here, or clones will lose it.
			/// </summary>
			private void Copy(Builder toCopy)
			{
				mCodeType = toCopy.mCodeType;
				mCData = toCopy.mCData;
				mConfiguration = toCopy.mConfiguration;
				mBeamType = toCopy.mBeamType;
				mLoadingPattern = toCopy.mLoadingPattern;
				mConditionTreatment = toCopy.mConditionTreatment;
				mNeglectBeamStringerSizeConstraints = toCopy.mNeglectBeamStringerSizeConstraints;
				mTensionFlangeOnBottom = toCopy.mTensionFlangeOnBottom;
				mPolePileGroupCount = toCopy.mPolePileGroupCount;
				mLbi = toCopy.mLbi;
				mFt = toCopy.mFt;
				mBearingLengthStart = toCopy.mBearingLengthStart;
				mBearingLengthEnd = toCopy.mBearingLengthEnd;
				mCheckBearingAtStart = toCopy.mCheckBearingAtStart;
				mCheckBearingAtEnd = toCopy.mCheckBearingAtEnd;
				mBearingForceIsVy = toCopy.mBearingForceIsVy;
				mFcp = toCopy.mFcp;
				mCalcStartShearAtD = toCopy.CalcStartShearAtD;
				mCalcEndShearAtD = toCopy.CalcEndShearAtD;
			}
			
			/// <summary>
			/// Defaults: no bearing length and no bearing check at either end, bearing force taken
			/// as Vy, and no Fcp override.
			/// </summary>
			private void SetDefaultBearingParameters()
			{
				mBearingLengthStart = 0;
				mBearingLengthEnd = 0;
				mCheckBearingAtStart = false;
				mCheckBearingAtEnd = false;
				mBearingForceIsVy = true;
				mFcp = null;
			}

			/// <summary>
			/// Reads the six bearing values in the order Write uses, and only for version 20200916
			/// or later; older data gets the defaults and nothing is read.
			/// </summary>
			private void ReadBearingParameters(ref BinaryReader stream, int version)
			{
				if (version >= 20200916)
				{
					mBearingLengthStart = stream.ReadDouble();
					mBearingLengthEnd = stream.ReadDouble();
					mCheckBearingAtStart = stream.ReadBoolean();
					mCheckBearingAtEnd = stream.ReadBoolean();
					mBearingForceIsVy = stream.ReadBoolean();
					mFcp = ReadFile.ReadNullDouble(stream);
				}
				else
				{
					SetDefaultBearingParameters();
				}
			}

			/// <summary>
			/// Both shear-at-support flags default to false.
			/// </summary>
			private void SetDefaultShearAtSupportParameters()
			{
				mCalcStartShearAtD = false;
				mCalcEndShearAtD = false;
			}

			/// <summary>
			/// Follows the same version gate as the bearing block and reads the two flags only for
			/// version 20200916 or later.
			/// </summary>
			private void ReadShearAtSupportParameters(ref BinaryReader stream, int version)
			{
				if (version >= 20200916)
				{
					mCalcStartShearAtD = stream.ReadBoolean();
					mCalcEndShearAtD = stream.ReadBoolean();
				}
				else
				{
					SetDefaultShearAtSupportParameters();
				}
			}

			/// <summary>
			/// Asserts the material is an IWood, then tests its concrete type in turn. Each branch
			/// passes mFcp.HasValue (and for piles also mFt.HasValue) to MapIf with the matching
			/// With helper, and any unmatched material is returned as given.
			/// </summary>
			public override Material MakeDesignMaterial(Material current)
			{
				Debugging.AssertObject(current as IWood, "wrong material sent to wood parameters");
				
				// Only PilesAndPoles take an Ft override, applied before Fcp. Every other listed
				// type takes only Fcp.
				return
					(current is GlulamHardwoodAxial gha) ? gha.MapIf(mFcp.HasValue, WithFcp) :
					(current is GlulamHardwoodBending ghb) ? ghb.MapIf(mFcp.HasValue, WithFcp) :
					(current is GlulamSoftwoodAxial gsa) ? gsa.MapIf(mFcp.HasValue, WithFcp) :
					(current is GlulamSoftwoodBending gsb) ? gsb.MapIf(mFcp.HasValue, WithFcp) :
					(current is Lumber l) ? l.MapIf(mFcp.HasValue, WithFcp) :
					(current is PilesAndPoles pp) ? pp.MapIf(mFt.HasValue, WithFt).MapIf(mFcp.HasValue, WithFcp) :
					(current is SCL s) ? s.MapIf(mFcp.HasValue, WithFcp) :
					(current is Timber t) ? t.MapIf(mFcp.HasValue, WithFcp) :
					current;
			}

			/// <summary>
			/// Reads mFt.Value, so it relies on being reached only when mFt has a value, as the
			/// MapIf condition passes. It edits a builder made from the material and returns a new
			/// one.
			/// </summary>
			private IXRARIX.Data.Materials.PilesAndPoles WithFt(PilesAndPoles p)
			{
				var builder = p.ToBuilder() as PilesAndPolesBuilder; //(mFt.HasValue)
				builder.Ft = mFt.Value;
				return builder.ToPileAndPole();
			}

			/// <summary>
			/// Each WithFcp overload follows the same steps: make a builder from the material, cast
			/// it to the concrete builder type, set the Fcp value, and build a new material of the
			/// same type.
			/// </summary>
			private IXRARIX.Data.Materials.GlulamHardwoodAxial WithFcp(GlulamHardwoodAxial m)
			{
				var builder = m.ToBuilder() as GlulamHardwoodAxialBuilder; //(mFcp.HasValue)
				builder.Fcp = mFcp.Value;
				return builder.ToGlulam();
			}

			private IXRARIX.Data.Materials.GlulamHardwoodBending WithFcp(GlulamHardwoodBending m)
			{
				var builder = m.ToBuilder() as GlulamHardwoodBendingBuilder; //(mFcp.HasValue)
				// Bending hardwood glulam has two Fcp values, and both get the same override.
				builder.Fcpx = builder.Fcpy = mFcp.Value;
				return builder.ToGlulam();
			}

			private IXRARIX.Data.Materials.GlulamSoftwoodAxial WithFcp(GlulamSoftwoodAxial m)
			{
				var builder = m.ToBuilder() as GlulamSoftwoodAxialBuilder; //(mFcp.HasValue)
				builder.Fcp = mFcp.Value;
				return builder.ToGlulam();
			}

			private IXRARIX.Data.Materials.GlulamSoftwoodBending WithFcp(GlulamSoftwoodBending m)
			{
				var builder = m.ToBuilder() as GlulamSoftwoodBendingBuilder; //(mFcp.HasValue)
				// Softwood bending glulam gets the single override in all three of its Fcp values
				// through a chained assignment.
				builder.FcpxT = builder.Fcpy = builder.FcpxC = mFcp.Value;
				return builder.ToGlulam();
			}

			private IXRARIX.Data.Materials.Lumber WithFcp(Lumber m)
			{
				var builder = m.ToBuilder() as LumberBuilder; //(mFcp.HasValue)
				builder.Fcp = mFcp.Value;
				return builder.ToLumber();
			}

			private IXRARIX.Data.Materials.PilesAndPoles WithFcp(PilesAndPoles m)
			{
				var builder = m.ToBuilder() as PilesAndPolesBuilder; //(mFcp.HasValue)
				builder.Fcp = mFcp.Value;
				return builder.ToPileAndPole();
			}

			private IXRARIX.Data.Materials.SCL WithFcp(SCL m)
			{
				var builder = m.ToBuilder() as SCLBuilder; //(mFcp.HasValue)
				builder.Fcpy = builder.Fcpy = builder.Fcpz = mFcp.Value;
				return builder.ToSCL();
			}

			private IXRARIX.Data.Materials.Timber WithFcp(Timber m)
			{
				var builder = m.ToBuilder() as TimberBuilder; //(mFcp.HasValue)
				builder.Fcp = mFcp.Value;
				return builder.ToTimber();
			}

			/// <summary>
			/// Passes the builder's values into the WoodParameters constructor in positional order,
			/// so the argument order must match that constructor's parameter list.
			/// </summary>
			public override DesignParameters ToImmutable()
			{
				// Builder names map to different parameter names:
				// NeglectBeamStringerSizeConstraints to neglectMaterialSizeConstraints, Lbi to
				// lengthBetweenInflections, and the CalcShearAtD flags to the ignore-shear slots.
				return new WoodParameters(UnitySuccessLimit, UseSeismicOverstrength,
					LiveLoadReduction, StrongLimit, WeakLimit, SizeConstraints, CodeType, CData, Configuration, BeamType, LoadingPattern,
					ConditionTreatment, NeglectBeamStringerSizeConstraints, TensionFlangeOnBottom, PolePileGroupCount, Lbi, BearingLengthStart, BearingLengthEnd, CheckBearingAtStart, CheckBearingAtEnd, BearingForceIsVy, CalcStartShearAtD, CalcEndShearAtD,
					CheckLevel);
			}

			/// <summary>
			/// Wraps this builder together with the given live load reduction values in a
			/// UIWoodParameters.
			/// </summary>
			public override UIDesignParameters MakeUIObject(IEnumerable<double> LLReductions)
			{
				return new UIWoodParameters(this, LLReductions);
			}
		}
	}
}
