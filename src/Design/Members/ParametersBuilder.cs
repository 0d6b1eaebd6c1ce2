/*
 * Holds the editable member design settings that subclasses turn into immutable DesignParameters
 * through ToImmutable. They are the enabled flag, seismic overstrength, live load reduction, check
 * level, size constraints, bracing, deflection limits and K factors. Settings come from the
 * defaults, from another builder, from a binary stream with version markers, or from a legacy XML
 * element whose integer codes are translated through the static lookup maps. Every property setter
 * and both Read methods call CheckFreeze first, so after Freeze any change throws an
 * IXRARIXException. Validation and reporting rebuild the immutable parameters or UI object on each
 * call, so they reflect the current state.
 */
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Utility.Reporting;
using IXRARIX.Data.Shapes;
using IXRARIX.Data.Materials;
using IXRARIX.Data.Load;
using IXRARIX.Design.Members.KFactors;
using IXRARIX.Design.Members.Model;
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Xml.Linq;

namespace IXRARIX.Design.Members
{
	public abstract class ParametersBuilder
	{
		private bool mEnabled;
		private bool mUseOverstrength;
		/// <summary>
		/// Null means no live load reduction is set; the default constructor and the XML reader
		/// both leave it null.
		/// </summary>
		private double? mLiveLoadReduction;
		private CheckLevel mCheckLevel;
		private SizeConstraint mSizeConstraints;
		private BracingParameters mBracing;
		/// <summary>
		/// Either limit may be null, meaning no deflection limit for that axis; Write and Read
		/// encode the null case explicitly.
		/// </summary>
		private DeflectionLimit mStrongLimit, mWeakLimit;
		private KParameters mKz, mKy;
		private bool mIsFrozen;

		/// <summary>
		/// Translates the integer codes stored in legacy XML; a code missing from a map makes
		/// MapLegacyEnum throw, since it indexes the dictionary directly.
		/// </summary>
		private static readonly Dictionary<int, BraceLocation> BraceLocationMap = new Dictionary<int, BraceLocation>() {
			{ 0, BraceLocation.TopLateral },
			{ 1, BraceLocation.BottomLateral },
			{ 2, BraceLocation.Strong },
		};

		private static readonly Dictionary<int, BraceType> BraceTypeMap = new Dictionary<int, BraceType>() {
			{ 0, BraceType.Unbraced },
			{ 1, BraceType.Specified },
			{ 2, BraceType.Fraction },
			{ 3, BraceType.Continuous },
			{ 4, BraceType.MidPoint },
			{ 5, BraceType.ThirdPoint },
			{ 6, BraceType.QuarterPoint },
			{ 7, BraceType.InteriorNode },
		};

		/// <summary>
		/// Code 0 maps to null, which makes ReadDeflectionLimits return no limit at all for that
		/// axis.
		/// </summary>
		private static readonly Dictionary<int, DeflectionType?> DeflectionTypeMap = new Dictionary<int, DeflectionType?>() {
			{ 0, null },
			{ 1, DeflectionType.MemberSpanRatio },
			{ 2, DeflectionType.MemberDeflection },
			{ 3, DeflectionType.TotalSpanRatio },
			{ 4, DeflectionType.TotalDeflection },
		};

		/// <summary>
		/// These four case types match the assertion in ReadDeflectionLimits that expects exactly
		/// four Limit elements.
		/// </summary>
		private static readonly Dictionary<int, DeflectionCaseType> DeflectionCaseMap = new Dictionary<int, DeflectionCaseType>() {
			{ 0, DeflectionCaseType.LiveOnly },
			{ 1, DeflectionCaseType.WindOrSnow },
			{ 2, DeflectionCaseType.DeadPlusLive },
			{ 3, DeflectionCaseType.Other },
		};

		public abstract ParametersBuilder Clone();

		public abstract string SpecificationName { get; }
		public abstract MemberDesignType DesignType { get; }

		public abstract DesignParameters ToImmutable();

		//UI
		public abstract UIDesignParameters MakeUIObject(IEnumerable<double> LLReductions);

		protected ParametersBuilder()
		{
			mEnabled = true;
			mUseOverstrength = false;
			mLiveLoadReduction = null;

			mCheckLevel = DesignParameters.GetPreferedCheckLevel();
			mSizeConstraints = SizeConstraint.None;
			mBracing = BracingParameters.Default;
			mStrongLimit = mWeakLimit = null;
			// Both axes start from the same preferred K parameters object.
			mKz = mKy = KParameters.GetPrefered();
			mIsFrozen = false;
		}

		protected ParametersBuilder(ParametersBuilder toCopy)
		{
			mEnabled = toCopy.mEnabled;
			mUseOverstrength = toCopy.mUseOverstrength;
			mLiveLoadReduction = toCopy.mLiveLoadReduction;
			mCheckLevel = toCopy.mCheckLevel;
			mSizeConstraints = toCopy.mSizeConstraints;
			mBracing = toCopy.mBracing;
			mStrongLimit = toCopy.mStrongLimit;
			mWeakLimit = toCopy.mWeakLimit;
			mKz = toCopy.mKz;
			mKy = toCopy.mKy;
			// A copy always starts unfrozen, so a clone of a frozen builder can still be edited;
			// object-valued fields such as bracing and limits are copied by reference.
			mIsFrozen = false;
		}

		public void Freeze()
		{
			mIsFrozen = true;
		}

		public bool IsFrozen
		{
			get { return mIsFrozen; }
		}
		protected void CheckFreeze()
		{
			if (mIsFrozen)
			{
				throw new IXRARIXException("Parameters are frozen");
			}
		}

		#region Readers/Writers

		public virtual void Write(BinaryWriter stream)
		{
			// The same marker is written before and after the fields; Read checks both, so any
			// field added here must be written and read in the same position.
			stream.Write(20160825);
			stream.Write(mEnabled);
			stream.Write(mUseOverstrength);
			mLiveLoadReduction.WriteNull(stream);
			mCheckLevel.Write(stream);
			mSizeConstraints.Write(stream);
			mBracing.Write(stream);
			// WriteNull records whether the limit is present and runs the lambda only when it is;
			// Read pairs this with ReadNull.
			mStrongLimit.WriteNull(() => mStrongLimit.Write(stream), stream);
			mWeakLimit.WriteNull(() => mWeakLimit.Write(stream), stream);
			mKz.Write(stream);
			mKy.Write(stream);

			stream.Write(20160825);
		}

		public virtual void Read(BinaryReader stream, IReadReference project)
		{
			CheckFreeze();
			// Fields are read in exactly the order Write emits them; the marker returned here is
			// checked again after the last field to detect a misaligned stream.
			var vers = stream.CheckVersion("ParametersBuilder", 20160825);
			mEnabled = stream.ReadBoolean();
			mUseOverstrength = stream.ReadBoolean();
			mLiveLoadReduction = stream.ReadNullDouble();
			mCheckLevel = CheckLevelHelpers.Read(stream);
			mSizeConstraints = new SizeConstraint(stream);
			mBracing = BracingParameters.WithRead(stream);
			mStrongLimit = stream.ReadNull(() => new DeflectionLimit(stream));
			mWeakLimit = stream.ReadNull(() => new DeflectionLimit(stream));
			mKz = new KParameters(stream);
			mKy = new KParameters(stream);

			stream.DoubleCheckVersion(vers);
		}

		#endregion

		#region XML

		public virtual void Read(XElement xDesignParameters, IReadReference project)
		{
			CheckFreeze();
			// The legacy flag is stored inverted, so a true DisableChecks gives a disabled
			// builder.
			mEnabled = !xDesignParameters.ParseBool("DisableChecks");
			// The XML form always resets check level and live load reduction, whatever the element
			// contains.
			mCheckLevel = CheckLevel.EachLimitState;
			mUseOverstrength = xDesignParameters.ParseBool("UseOverstrength");
			mLiveLoadReduction = null;
			mSizeConstraints = ReadSizeConstraints(xDesignParameters);
			mBracing = ReadBracing(xDesignParameters);
			mStrongLimit = ReadDeflectionLimits("StrongDeflectionLimits", xDesignParameters);
			mWeakLimit = ReadDeflectionLimits("WeakDeflectionLimits", xDesignParameters);
			mKz = ReadK(xDesignParameters, false);
			mKy = ReadK(xDesignParameters, true);
		}

		private static SizeConstraint ReadSizeConstraints(XElement xDesignParameters)
		{
			// Width and depth limits are applied only when their Limit flag is set, and each
			// minimum is raised to at least 0.1; for example MinimumWidth 0 with MaximumWidth 24
			// becomes a width range of 0.1 to 24.
			return SizeConstraint.None
				.MapIf(xDesignParameters.ParseBool("LimitWidth"), sc => sc.WithWidth(Math.Max(xDesignParameters.ParseDouble("MinimumWidth"), 0.1), xDesignParameters.ParseDouble("MaximumWidth")))
				.MapIf(xDesignParameters.ParseBool("LimitDepth"), sc => sc.WithDepth(Math.Max(xDesignParameters.ParseDouble("MinimumDepth"), 0.1), xDesignParameters.ParseDouble("MaximumDepth")))
				;
		}

		private static BracingParameters ReadBracing(XElement xDesignParameters)
		{
			// Each Brace element, in document order, is applied to the result of the previous one,
			// starting from the default bracing; with no Brace elements the default is returned.
			return xDesignParameters?.Descendants("Brace")
				?.Aggregate(BracingParameters.Default, (bracing, xBrace) => SetUpBracingParameters(bracing, xBrace))
				?? BracingParameters.Default;
		}

		private static KParameters ReadK(XElement xDesignParameters, bool isWeak)
		{
			string postfix = isWeak ? "Weak" : "Strong";
			bool isSidesway = xDesignParameters.ParseBool("IsSidesway" + postfix);
			bool overrideK = xDesignParameters.ParseBool("OverrideK" + postfix);
			double K = xDesignParameters.ParseDouble("K" + postfix);
			// The parsed K is kept only when the override flag is set; OverrideKStrong false with
			// KStrong 1.2 gives a null value.
			double? value = overrideK ? K : null;
			return new KParameters(isSidesway, value);
		}

		/// <summary>
		/// The BraceNumber code selects the location for the type, the specified Lu and the
		/// fractions alike; fractions are set only when Fraction elements exist, and values that
		/// fail to parse are dropped.
		/// </summary>
		private static BracingParameters SetUpBracingParameters(BracingParameters bracing, XElement xBrace)
		{
			return bracing
				.WithType(MapLegacyEnum(xBrace, "BraceNumber", BraceLocationMap), MapLegacyEnum(xBrace, "Type", BraceTypeMap))
				.WithSpecifiedLu(MapLegacyEnum(xBrace, "BraceNumber", BraceLocationMap), ParseGarbageLegacyLu(xBrace))
				.MapIf(xBrace.Descendants("Fraction").Any(),
					b => b.WithFractions(MapLegacyEnum(xBrace, "BraceNumber", BraceLocationMap), xBrace.Descendants("Fraction").Select(xFrac => xFrac.Value.TryParse()).Where(f => f.HasValue).Select(f => f.Value)));
		}

		private static double ParseGarbageLegacyLu(XElement xBrace)
		{
			// Any specified Lu at or below DoubleUtility.Tolerance, negatives included, becomes
			// exactly 0.0.
			return
				xBrace.ParseDouble("SpecifiedLu").Map(lu => lu <= DoubleUtility.Tolerance ? 0.0 : lu);
		}

		private static DeflectionLimit ReadDeflectionLimits(string elementName, XElement xDesignParameters)
		{
			DeflectionLimit limits = null;
			var type = MapLegacyEnum(xDesignParameters.Element(elementName), "Type", DeflectionTypeMap);
			if (type.HasValue)
			{
				limits = ReadDeflectionLimits(DeflectionLimit.Default.WithType(type.Value), xDesignParameters.Element(elementName));
			}
			return limits;
		}

		private static DeflectionLimit ReadDeflectionLimits(DeflectionLimit initial, XElement xElement)
		{
			Debugging.AssertCondition(xElement.Descendants("Limit").Count() == 4, "Number of Deflection Limits in XML must match Number of DeflectionCaseTypes");
			// Whether the Ratio or the Absolute attribute is read for every case depends on the
			// type already set on the initial limit.
			return xElement.Descendants("Limit").Aggregate(initial, (limit, item) => limit.WithLimit(MapLegacyEnum(item, "CaseType", DeflectionCaseMap), item.ParseDouble(initial.IsRatioLimit ? "Ratio" : "Absolute")));
		}

		internal static T MapLegacyEnum<T>(XElement xParent, string parameter, Dictionary<int, T> map)
		{
			return map[xParent.ParseInt(parameter)];
		}

		internal static T MapLegacyEnum<T>(XElement xParent, string parameter, Dictionary<string, T> map)
		{
			return map[xParent.ParseString(parameter, false)];
		}

		#endregion

		#region Parameters

		/// <summary>
		/// Get the SpecificationLevel of this Parameters Builder.
		/// </summary>
		public SpecificationLevel SpecLevel
		{
			// Builds a fresh immutable object on each access just to read its level.
			get { return ToImmutable().SpecLevel; }
		}

		public bool Enabled
		{
			get { return mEnabled; }
			set { CheckFreeze(); mEnabled = value; }
		}

		public CheckLevel CheckLevel
		{
			get { return mCheckLevel; }
			set { CheckFreeze(); mCheckLevel = value; }
		}

		public bool UseSeismicOverstrength
		{
			get { return mUseOverstrength; }
			set { CheckFreeze(); mUseOverstrength = value; }
		}

		public double? LiveLoadReduction
		{
			get { return mLiveLoadReduction; }
			set { CheckFreeze(); mLiveLoadReduction = value; }
		}

		public double UnitySuccessLimit
		{
			// Not stored per builder; always the preferred success limit from DesignParameters.
			get { return DesignParameters.GetPreferedSuccessLimit(); }
		}

		public virtual bool HasOverrides
		{
			get
			{
				// The base class counts only K overrides; subclasses may add their own.
				return mKz.HasOverride || mKy.HasOverride;
			}
		}

		public SizeConstraint SizeConstraints
		{
			get { return mSizeConstraints; }
			set { CheckFreeze(); mSizeConstraints = value; }
		}

		public BracingParameters Bracing
		{
			get { return mBracing; }
			set { CheckFreeze(); mBracing = value; }
		}

		public IReadOnlyList<double> DrawingFractions(BraceLocation location, double memberLength, IEnumerable<double> intermediateNodeFractions)
		{
			// Bay start offsets are turned into fractions of the length, skipping the first bay;
			// with length 10 and bays starting at 0, 2.5, 5 and 7.5 the result is 0.25, 0.5, 0.75.
			return
				mBracing
				.ToMemberBracing(memberLength, intermediateNodeFractions)
				.Map(bracing => bracing.Bays(location))
				.Skip(1)
				.Select((BraceBay bay) => bay.StartOffset / memberLength)
				.ToList();
		}

		public DeflectionLimit StrongLimit
		{
			get { return mStrongLimit; }
			set { CheckFreeze(); mStrongLimit = value; }
		}

		public DeflectionLimit WeakLimit
		{
			get { return mWeakLimit; }
			set { CheckFreeze(); mWeakLimit = value; }
		}

		public KParameters Kz
		{
			get { return mKz; }
			set
			{
				CheckFreeze();
				Debugging.AssertObject(value, "don't set Kz to null"); mKz = value;
			}
		}

		public KParameters Ky
		{
			get { return mKy; }
			set
			{
				CheckFreeze();
				Debugging.AssertObject(value, "don't set Ky to null");
				mKy = value;
			}
		}
		#endregion

		#region Validation

		public virtual string IsValid()
		{
			// Returns the first non-null message in this order: immutable parameters, bracing, Kz,
			// then Ky; null means every check passed.
			return ToImmutable().IsValid() ??
				   mBracing.IsValid() ??
				   mKz.IsValid() ?? mKy.IsValid();
		}

		public string Validate(ISection shape)
		{
			return ToImmutable().Validate(shape);
		}

		/// <summary>
		/// Checks the material as given first, and only then the design material that the subclass
		/// derives from it; a IXRARIXException raised while deriving it is returned as a validation
		/// message instead of being thrown.
		/// </summary>
		public string Validate(Material material)
		{
			var design = ToImmutable();
			var message1 = design.Validate(material);
			if (message1 != null)
			{
				return message1;
			}
			try
			{
				// Runs only after the plain material has passed, so a subclass conversion never
				// sees a material rejected by the first check.
				var designMaterial = MakeDesignMaterial(material);
				return design.Validate(designMaterial); ;
			}
			catch (IXRARIXException e)
			{
				return e.Message;
			}
		}

		public bool IsValid(Material material, ISection section)
		{
			// The section is validated only when the material passes, because of the
			// short-circuiting &&.
			return IsValid(material) && IsValid(section);
		}

		public bool IsValid(Material material)
		{
			return Validate(material) == null;
		}

		public bool IsValid(ISection section)
		{
			return Validate(section) == null;
		}

		/// <summary>
		/// By default the material is used unchanged; subclasses can override this to adapt it, and
		/// may throw IXRARIXException to reject it.
		/// </summary>
		public virtual Material MakeDesignMaterial(Material current)
		{
			return current;
		}
		#endregion

		#region Format String

		public ReportCategory Report(IEnumerable<double> LLReductions)
		{
			// The report is built from a new UI object, so it reflects the builder's state at the
			// moment of the call.
			return MakeUIObject(LLReductions).BuildReport();
		}
		#endregion
	}
}
