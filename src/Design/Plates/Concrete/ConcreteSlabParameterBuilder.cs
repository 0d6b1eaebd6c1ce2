using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Utility.Reporting;
using IXRARIX.Data.Preferences;
using IXRARIX.Design.Members;
using IXRARIX.Design.Members.Concrete;
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace IXRARIX.Design.Plates.Concrete
{
	/// <summary>
	/// Builder for ConcreteSlabParameters.
	/// </summary>
	/// <remarks>
	/// ConcreteSlabParameters is almost completely immutable, but some of the
	/// internals are difficult to build when they are immutable forcing the UI to
	/// pass around a very long list of parameters. Using this class, the UI can
	/// directly build up a ConcreteSlabParameters object before passing it around.
	/// This class can then ensure that the built ConcreteSlabParameters is valid
	/// before using it.
	/// </remarks>
	public class ConcreteSlabParameterBuilder
    {
        private ConcreteCodes.Specification                 mCodeType;
        private bool                                        mHighSeismic;
        private bool                                        mUseOverstrength;
        private bool                                        mEnabled;
        private MinimumSteelOption                          mMinimumSteelOption;
        private bool                                        mCheckFlexuralAsMin;
        private SpacingCheckOption                          mSpacingCheckOption;
        private bool                                        mIsXVerticalDirection;
        private double                                      mYdirectionRhoMin;
        private double                                      mXdirectionRhoMin;
        private MinimumSteelPlacement                       mMinimumSteelPlacement;
        private ISlabReinforcement mReinforcement;
        private SlabOptimizationSettings                    mOptimizationSettings;
        private ImmutableVector                             mRebarXVector;
        private EnvironmentalStructureParameters            mEnviroParameters;
        private bool                                        mNeglectSizeEffect;

        private bool                                        mIsFrozen;

        /// <summary>
        /// Creates a valid ConcreteSlabParameterBuilder which can be directly
        /// converted to a ConcreteSlabParameters.
        /// </summary>
        public ConcreteSlabParameterBuilder()
        {
            // This assignment is repeated further down; the later one is the effective default.
            mMinimumSteelPlacement = MinimumSteelPlacement.Split;
            mCodeType = ConcreteCodes.Default;
            mHighSeismic = DefaultHighSeismic.BoolValue;
            mUseOverstrength = false;
            mEnabled = true;
            mMinimumSteelOption = MinimumSteelOption.SlabST;
            mCheckFlexuralAsMin = true;
            mSpacingCheckOption = SpacingCheckOption.ONEWAYSLAB;
            // The default minimum ratios differ by direction: Y is 0.0015 and X is 0.0025.
            mYdirectionRhoMin = 0.0015;
            mXdirectionRhoMin = 0.0025;
            mMinimumSteelPlacement = MinimumSteelPlacement.Split;
            // The reinforcement default depends on the bar-layers preference. Top cover applies
            // only when two mats are chosen; a single mat uses bottom cover and Fy alone.
            mReinforcement = DefaultBarLayers.BoolValue
                ? TwoMatReinforcement.Default.WithBottomCover(DefaultBottomCover.DoubleValue)
                                          .WithTopCover(DefaultTopCover.DoubleValue)
                                          .WithFy(DefaultFy.DoubleValue)
                : SingleMatReinforcement.Default
                                          .WithBottomCover(DefaultBottomCover.DoubleValue)
                                          .WithFy(DefaultFy.DoubleValue);
            mOptimizationSettings = SlabOptimizationSettings.Default;
            mRebarXVector = ImmutableVector.GlobalX;
            mEnviroParameters = EnvironmentalStructureParameters.Default;
            mNeglectSizeEffect = false;

            mIsFrozen = false;
        }

        /// <summary>
        /// Creates a mutable copy of toCopy.
        /// </summary>
        /// <param name="toCopy">the object to copy</param>
        public ConcreteSlabParameterBuilder(ConcreteSlabParameterBuilder toCopy)
        {
            // Copy overwrites this value as well, so setting it here only serves as a starting
            // value before the copy.
            mMinimumSteelPlacement = MinimumSteelPlacement.Split;
            // The new builder starts unfrozen even when toCopy is frozen, because Copy does not
            // transfer mIsFrozen. Reference-typed members are shared with toCopy, not duplicated.
            Copy(toCopy);
        }

        /// <summary>
        /// Make a deep copy of toCopy.
        /// </summary>
        /// <param name="toCopy">the object to copy</param>
        private void Copy(ConcreteSlabParameterBuilder toCopy)
        {
            mCodeType = toCopy.mCodeType;
            mHighSeismic = toCopy.mHighSeismic;
            mUseOverstrength = toCopy.mUseOverstrength;
            mEnabled = toCopy.mEnabled;
            mMinimumSteelOption = toCopy.mMinimumSteelOption;
            mCheckFlexuralAsMin = toCopy.mCheckFlexuralAsMin;
            mSpacingCheckOption = toCopy.mSpacingCheckOption;
            mIsXVerticalDirection = toCopy.mIsXVerticalDirection;
            mYdirectionRhoMin = toCopy.mYdirectionRhoMin;
            mXdirectionRhoMin = toCopy.mXdirectionRhoMin;
            mMinimumSteelPlacement = toCopy.mMinimumSteelPlacement;
            // The reinforcement, optimization settings, vector and environmental parameters are
            // shared by reference. Setters replace them rather than changing them, so sharing them
            // is acceptable.
            mReinforcement = toCopy.mReinforcement;
            mOptimizationSettings = toCopy.mOptimizationSettings;
            mRebarXVector = toCopy.mRebarXVector;
            mEnviroParameters = toCopy.mEnviroParameters;
            mNeglectSizeEffect = toCopy.mNeglectSizeEffect;
        }

        /// <summary>
        /// Creates a copy of this parameter builder (which may be used to make an immutable object).
        /// </summary>
        /// <returns>a mutable copy of this object</returns>
        public ConcreteSlabParameterBuilder Clone()
        {
            // Cloning a frozen builder is how a caller gets an editable copy, since Freeze cannot
            // be undone.
            return new ConcreteSlabParameterBuilder(this);
        }

        /// <summary>
        /// Freeze the builder so that setters will throw exceptions.
        /// </summary>
        /// <remarks>
        /// After Freeze() has been called no setters may be called (which
        /// will throw an exception). This is to enforce the immutability of
        /// the built object.  Calling Freeze() from the UI will cause an
        /// exception to be thrown early in the constructing process rather
        /// than when ToImmutable() is called.
        /// </remarks>
        public void Freeze()
        {
            // There is no matching unfreeze; every setter, SetCustomRebarXVector and both Read
            // methods call CheckFreeze and throw from this point on.
            mIsFrozen = true;
        }

        /// <summary>
        /// Whether or not the object has been frozen.
        /// </summary>
        /// <remarks>
        /// Once an object is frozen it can never be thawed. Any call to
        /// any setter of the object will throw an IXRARIXException.
        /// </remarks>
        public bool IsFrozen { get { return mIsFrozen; } }

        /// <summary>
        /// Ensures that nothing may be changed on this object.
        /// </summary>
        private void CheckFreeze()
        {
            if (mIsFrozen)
            {
                throw new IXRARIXException("Parameters are frozen");
            }
        }

        /// <summary>       
        /// Generates a relevant name for the selected code.
        /// </summary>
        /// <returns>CodeType</returns>
        public string SpecificationName { get { return ConcreteCodes.Name(mCodeType); } }
        /// <summary>
        /// This value is not stored in the builder; it is read from the preferences each time it is
        /// accessed.
        /// </summary>
        public double UnitySuccessLimit { get { return DesignParameters.GetPreferedSuccessLimit(); } }

        public ConcreteCodes.Specification CodeType
        {
            get { return mCodeType; }
            set
            {
                CheckFreeze();
                mCodeType = value;
            }
        }

        /// <summary>
        /// Get or set whether the concrete is designed with high seismic considerations.
        /// </summary>
        public bool HighSeismic
        {
            get { return mHighSeismic; }
            set
            {
                CheckFreeze();
                mHighSeismic = value;
            }
        }

        public bool UseSeismicOverstrength
        {
            get { return mUseOverstrength; }
            set
            {
                CheckFreeze();
                mUseOverstrength = value;
            }
        }


        /// <summary>
        /// Get or set whether this member is enabled by default on import.
        /// </summary>
        public bool Enabled
        {
            get { return mEnabled; }
            set
            {
                CheckFreeze();
                mEnabled = value;
            }
        }

        /// <summary>
        ///Get or set minimum steel type
        /// </summary>
        public MinimumSteelOption MinimumSteelOption
        {
            get { return mMinimumSteelOption; }
            set
            {
                CheckFreeze();
                mMinimumSteelOption = value;
            }
        }

        /// <summary>
        /// Get or set whether the bending capacity along W and Y direction as minimum
        /// </summary>
        public bool CheckFlexuralAsMin
        {
            get { return mCheckFlexuralAsMin; }
            set
            {
                CheckFreeze();
                mCheckFlexuralAsMin = value;
            }
        }

        /// <summary>
        /// Get or set what the spacing check option is used for the slab check
        /// </summary>
        public SpacingCheckOption SpacingCheckOption
        {
            get { return mSpacingCheckOption; }
            set
            {
                CheckFreeze();
                mSpacingCheckOption = value;
            }
        }

        /// <summary>
        /// Get or set the vertical direction of the moment intensity figure for X direction is Vertical
        /// </summary>
        public bool IsXVerticalDirection
        {
            get { return mIsXVerticalDirection; }
            set
            {
                CheckFreeze();
                mIsXVerticalDirection = value;
            }
        }

        /// <summary>
        /// Get or set min rho required in Y direction for those known minimum rho ratio and not match with design code
        /// </summary>
        public double YdirectionRhoMin
        {
            get { return mYdirectionRhoMin; }
            set
            {
                CheckFreeze();
                mYdirectionRhoMin = value;
            }
        }

        /// <summary>
        /// Get or set min rho required in X direction for those known minimum rho ratio and not match with design code
        /// </summary>
        public double XdirectionRhoMin
        {
            get { return mXdirectionRhoMin; }
            set
            {
                CheckFreeze();
                mXdirectionRhoMin = value;
            }
        }

        /// <summary>
        ///Get or set Minimum Steel Placement.        
        /// </summary>
        public MinimumSteelPlacement MinimumSteelPlacement
        {
            get { return mMinimumSteelPlacement; }
            set
            {
                CheckFreeze();
                mMinimumSteelPlacement = value;
            }
        }

        /// <summary>
        /// The arguments after the default appear to give the allowed range for this preference,
        /// from 1.0E-3 to 1.0E7.
        /// </summary>
        public static readonly PhysicalPreference DefaultFy             = new PhysicalPreference("Slab Bar Fy", 60.0, ETUnit.STRESS_UNIT, 1.0E-3, 1.0E7, -1);
        public static readonly PhysicalPreference DefaultTopCover       = new PhysicalPreference("Slab Top Cover", 1.5, ETUnit.LENGTH_SMALL_UNIT, 1.0E-3, 1.0E7, -1);
        public static readonly PhysicalPreference DefaultBottomCover    = new PhysicalPreference("Slab Bottom Cover", 1.5, ETUnit.LENGTH_SMALL_UNIT, 1.0E-3, 1.0E7, -1);
        public static readonly BoolPreference DefaultBarLayers          = new BoolPreference("Slab Bar Layers", false, BoolPreference.Display.YesNo, null);
        public static readonly BoolPreference DefaultHighSeismic        = new BoolPreference("Slab High Seismic?", false, BoolPreference.Display.YesNo, null);

        //  Global X is a reasonable default reinforcement Direction
        public ImmutableVector RebarXVector { get { return mRebarXVector; }
            set
            {
                CheckFreeze();
                // A null value keeps the current vector rather than clearing it, so this setter
                // never leaves the direction null. Non-null values are stored through ToImmutable.
                mRebarXVector = value?.ToImmutable() ?? mRebarXVector;
            }
        }

        public void SetCustomRebarXVector(double deltaX, double deltaY, double deltaZ)
        {
            CheckFreeze();
            mRebarXVector = new ImmutableVector(deltaX, deltaY, deltaZ);
        }

        public bool UseMetricBars 
        {
            get { return mOptimizationSettings.UseMetricBars; }
            set
            {
                CheckFreeze();
                mOptimizationSettings = mOptimizationSettings.WithMetricPreference(value);
                // Bar units live in two places. The optimization settings and the reinforcement
                // are both converted so the preference and the bar sizes stay in agreement. This
                // goes through the Reinforcement setter, which repeats the freeze check.
                Reinforcement = value ? Reinforcement.ToMetric() : Reinforcement.ToImperial();
            }
        }

        /// <summary>
        /// Get or set Reinforcement type.
        /// </summary>
        public ISlabReinforcement Reinforcement
        {
            get { return mReinforcement; }
            set
            {
                CheckFreeze();
                mReinforcement = value;
            }
        }

        /// <summary>
        /// Get or set Reinforcement type. One bar layer means one-direction reinforcment.
        /// </summary>
        public bool UseOneLayer
        {
            // One layer means the reinforcement is a SingleMatReinforcement; any other
            // ISlabReinforcement counts as two layers.
            get { return Reinforcement is SingleMatReinforcement; }
            set
            {
                CheckFreeze();
                // The layer count is read from the reinforcement's runtime type rather than from a
                // separate flag, so switching converts the reinforcement object itself.
                Reinforcement = value ? Reinforcement.ToOneLayer() : Reinforcement.ToTwoLayers();
            }
        }

        public SlabOptimizationSettings OptimizationSettings { 
            get { return mOptimizationSettings; }
            set
            {
                CheckFreeze(); 
                mOptimizationSettings = value;
            }
        }

        /// <summary>
        /// Get or set environmental exposure parameters related to temperature.
        /// </summary>
        public EnvironmentalStructureParameters EnviroParameters {
            get { return mEnviroParameters; }
            set
            {
                CheckFreeze();
                mEnviroParameters = value;
            }
        }

        public bool NeglectSizeEffect { 
            get { return mNeglectSizeEffect; }
            set
            {
                CheckFreeze();
                mNeglectSizeEffect = value;
            }
        }

        /// <summary>
        /// Returns a string describing why the object being built is
        /// not valid or null if it is valid.
        /// </summary>
        /// <returns>null if the object built will be valid, otherwise
        /// a string describing what is invalid.</returns>
        public string IsValid()
        {
            // Validation builds the immutable object first, so its own checks run before the
            // builder-only ones; the first error found is the one returned.
            string ret = ToImmutable().IsValid(null);
            if (ret != null) { return ret; }

            ret = mOptimizationSettings.Error();
            if (ret != null) { return ret; }

            // A null direction is treated as length 0, and a zero-length vector is rejected
            // because it cannot define a bar direction.
            if ((mRebarXVector?.Length ?? 0) != 0) { return null; }

            return "Must define a valid reinforcement direction";
        }
        
        /// <summary>
        /// The ConcreteSlabParameters built.
        /// </summary>
        public ConcreteSlabParameters ToImmutable()
        {
            // The third argument is always false here. The UnitySuccessLimit is read from
            // preferences at build time, so two builds of the same builder can differ if the
            // preference changes between them.
            return new ConcreteSlabParameters(CodeType, UnitySuccessLimit, false, HighSeismic, UseSeismicOverstrength,
                    this.MinimumSteelOption, CheckFlexuralAsMin, this.SpacingCheckOption, IsXVerticalDirection, YdirectionRhoMin, XdirectionRhoMin, this.MinimumSteelPlacement,
                    Reinforcement, RebarXVector, FinalEnviroParameters(), NeglectSizeEffect);
        }

        private EnvironmentalStructureParameters FinalEnviroParameters()
        {
            // Environmental exposure applies only to ACI 350 specifications; for every other code
            // the built parameters get null, whatever is held in the builder.
            return ConcreteCodes.IsACI350Spec(CodeType) ? EnviroParameters : null;
        }

        /// <summary>
        /// Write this object to file.
        /// </summary>
        /// <param name="stream">file to write to</param>
        public void Write(BinaryWriter stream)
        {
            // This number is written both first and last. It must match the current version passed
            // to CheckVersion in Read and the highest version tested there.
            const int codeVersion = 20240830;
            stream.Write(codeVersion);

            stream.Write((int)mCodeType);
            stream.Write(mHighSeismic);
            stream.Write(mUseOverstrength);
            stream.Write(mEnabled);
            stream.Write((Int16)mMinimumSteelOption);
            stream.Write(mCheckFlexuralAsMin);
            stream.Write((Int16)mSpacingCheckOption);
            stream.Write(mIsXVerticalDirection);
            stream.Write(mYdirectionRhoMin);
            stream.Write(mXdirectionRhoMin);
            stream.Write((Int16)mMinimumSteelPlacement);
            // Only the layer count is stored here, as the type of the reinforcement object, so
            // Read can decide which constructor to call before reading its data.
            stream.Write(UseOneLayer);
            mReinforcement.Write(stream);
            mOptimizationSettings.Write(stream);
            mRebarXVector.Write(stream);
            // The environmental parameters may be null, so they are written through WriteNull,
            // which Read pairs with ReadNull for versions 20180710 and later.
            ReadFile.WriteNull(mEnviroParameters, () => mEnviroParameters.Write(stream), stream);
            stream.Write(mNeglectSizeEffect);

            // A trailing copy of the version lets Read detect a stream that got out of step with
            // this layout.
            stream.Write(codeVersion);
        }

        /// <summary>
        /// Read from file.
        /// </summary>
        /// <param name="stream">file to read from</param>
        public void Read(BinaryReader stream)
        {
            CheckFreeze();

            // The version read here gates every optional field below. Any field added to Write
            // needs a new version number in both places and a version check here, or older files
            // will be read out of step.
            int codeVersion = ReadFile.CheckVersion(stream, "ConcreteSlabParameterBuilder", 20240830);

            // Files older than 20180620 store no code type, so the reader must not consume an
            // Int32 for them; they fall back to ConcreteCodes.Default and the next field read is
            // HighSeismic.
            mCodeType = codeVersion < 20180620 ? ConcreteCodes.Default : (ConcreteCodes.Specification)stream.ReadInt32();
            mHighSeismic = stream.ReadBoolean();
            mUseOverstrength = stream.ReadBoolean();
            // Files older than 20200908 store no Enabled flag; the short-circuit skips the
            // ReadBoolean, so those files load as enabled without shifting the stream position.
            mEnabled = codeVersion < 20200908 || stream.ReadBoolean();
            mMinimumSteelOption = (MinimumSteelOption)stream.ReadInt16();
            mCheckFlexuralAsMin = stream.ReadBoolean();
            mSpacingCheckOption = (SpacingCheckOption)stream.ReadInt16();
            mIsXVerticalDirection = stream.ReadBoolean();
            mYdirectionRhoMin = stream.ReadDouble();
            mXdirectionRhoMin = stream.ReadDouble();
            mMinimumSteelPlacement = (MinimumSteelPlacement)stream.ReadInt16();
            // The boolean written by Write as UseOneLayer picks the concrete reinforcement type;
            // true means SingleMatReinforcement. Write and Read must keep this flag directly
            // before the reinforcement data.
            mReinforcement = stream.ReadBoolean()
                ? new SingleMatReinforcement(stream)
                : new TwoMatReinforcement(stream);
            mOptimizationSettings = new SlabOptimizationSettings(stream);
            mRebarXVector = new ImmutableVector(stream);
            // Environmental parameters exist only from version 20180710 on. Older files get the
            // default object rather than null, while newer files may hold an explicit null written
            // by ReadFile.WriteNull in Write.
            mEnviroParameters = codeVersion < 20180710
                ? EnvironmentalStructureParameters.Default
                : ReadFile.ReadNull(() => new EnvironmentalStructureParameters(stream), stream);
            // The size-effect flag was added in version 20240830, so earlier files read false and
            // the && keeps the stream from advancing past the trailing version marker.
            mNeglectSizeEffect = codeVersion >= 20240830 && stream.ReadBoolean();
            // Write ends with the same version number it starts with; checking it here catches a
            // Read that consumed too few or too many bytes.
            ReadFile.DoubleCheckVersion(stream, codeVersion);
        }

        /// <summary>
        /// Read from xml node.
        /// </summary>
        /// <param name="xConcreteSlabParameters">xml node to read from</param>
        public void Read(XElement xConcreteSlabParameters)
        
        {
            CheckFreeze();
            // Legacy XML has no design code, so every import is set to ACI2019 regardless of its
            // content.
            mCodeType = ConcreteCodes.Specification.ACI2019;
            mHighSeismic = XML.ParseBool(xConcreteSlabParameters, "HighSeismic");
            mUseOverstrength = XML.ParseBool(xConcreteSlabParameters, "UseOverstrength");
            // Fields that the legacy XML does not carry are reset to fixed values below, so no
            // state from an earlier Read or setter carries over.
            mEnabled = true;
            mMinimumSteelOption = ReadMinSteel(xConcreteSlabParameters);
            mYdirectionRhoMin = XML.ParseDouble(xConcreteSlabParameters, "YDirectionRhoMin");
            mXdirectionRhoMin = XML.ParseDouble(xConcreteSlabParameters, "XDirectionRhoMin");
            mReinforcement = ReadReinforcement(xConcreteSlabParameters,
                                               xConcreteSlabParameters.Element("ReinforcementDetails"));
            mRebarXVector = new ImmutableVector(XML.ParseDouble(xConcreteSlabParameters, "RebarXx"),
                                                XML.ParseDouble(xConcreteSlabParameters, "RebarXy"),
                                                XML.ParseDouble(xConcreteSlabParameters, "RebarXz"));

            // These values largely match the constructor defaults. mIsXVerticalDirection is set to
            // false explicitly because the constructor leaves it at its default.
            mCheckFlexuralAsMin = true;
            mSpacingCheckOption = SpacingCheckOption.ONEWAYSLAB;
            mIsXVerticalDirection = false;
            mMinimumSteelPlacement = MinimumSteelPlacement.Split;
            mOptimizationSettings = SlabOptimizationSettings.Default;
            mEnviroParameters = EnvironmentalStructureParameters.Default;
            mNeglectSizeEffect = false;
        }

        private static MinimumSteelOption ReadMinSteel(XElement xConcreteSlabParameters)
        {
            // The override flag takes priority over the wall flag. If both are true, the result is
            // the user-specified ratio.
            if (XML.ParseBool(xConcreteSlabParameters, "OverrideMinimumSteel")) { return MinimumSteelOption.UserSpecifiedRatio; }
            return XML.ParseBool(xConcreteSlabParameters, "UseWallMinimumSteel") ? MinimumSteelOption.Wall : MinimumSteelOption.SlabST;
        }

        private static ISlabReinforcement ReadReinforcement(XElement xConcreteSlabParameters, XElement xReinforcementDetails)
        {
            // Any layer count other than 1, including 0 or larger numbers, is imported as two
            // mats.
            if (XML.ParseInt(xConcreteSlabParameters, "NumberBarLayers") == 1)
            {
                return ReadSingleMatReinforcement(xConcreteSlabParameters, xReinforcementDetails);
            }

            return ReadTwoMatReinforcement(xConcreteSlabParameters, xReinforcementDetails);
        }

        /// <summary>
        /// The single mat is built from the "Top" bar sizes and spacings and is centered in the
        /// given thickness; no cover values are read for it.
        /// </summary>
        private static ISlabReinforcement ReadSingleMatReinforcement(XElement xConcreteSlabParameters, XElement xReinforcementDetails)
        {
            return SingleMatReinforcement.Default
                .WithMat(ReinforcingMat.FoursAtTwelve
                    .WithXBars(new SlabRebarSet(ParametersBuilder.MapLegacyEnum<RebarSize>(xReinforcementDetails, "TopXBarSize", ConcreteParametersBuilder.RebarSizeMap),
                                                XML.ParseDouble(xReinforcementDetails, "TopXBarSpacing")))
                    .WithYBars(new SlabRebarSet(ParametersBuilder.MapLegacyEnum<RebarSize>(xReinforcementDetails, "TopYBarSize", ConcreteParametersBuilder.RebarSizeMap),
                                                XML.ParseDouble(xReinforcementDetails, "TopYBarSpacing")))
                    .WithXOnTop(XML.ParseBool(xConcreteSlabParameters, "MatOrientation"))
                )
                .WithCenteredMat(XML.ParseDouble(xReinforcementDetails, "Thickness"))
                .WithFy(XML.ParseDouble(xConcreteSlabParameters, "Fy"));
        }

        private static ISlabReinforcement ReadTwoMatReinforcement(XElement xConcreteSlabParameters, XElement xReinforcementDetails)
        {
            return TwoMatReinforcement.Default
                .WithTopCover(XML.ParseDouble(xConcreteSlabParameters, "TopCover"))
                .WithTopMat(ReinforcingMat.FoursAtTwelve
                    .WithXBars(new SlabRebarSet(ParametersBuilder.MapLegacyEnum<RebarSize>(xReinforcementDetails, "TopXBarSize", ConcreteParametersBuilder.RebarSizeMap),
                                                XML.ParseDouble(xReinforcementDetails, "TopXBarSpacing")))
                    .WithYBars(new SlabRebarSet(ParametersBuilder.MapLegacyEnum<RebarSize>(xReinforcementDetails, "TopYBarSize", ConcreteParametersBuilder.RebarSizeMap),
                                                XML.ParseDouble(xReinforcementDetails, "TopYBarSpacing")))
                    .WithXOnTop(XML.ParseBool(xConcreteSlabParameters, "MatOrientation"))
                )
                .WithBottomCover(XML.ParseDouble(xConcreteSlabParameters, "BottomCover"))
                .WithBottomMat(ReinforcingMat.FoursAtTwelve
                    .WithXBars(new SlabRebarSet(ParametersBuilder.MapLegacyEnum<RebarSize>(xReinforcementDetails, "BottomXBarSize", ConcreteParametersBuilder.RebarSizeMap),
                                                XML.ParseDouble(xReinforcementDetails, "BottomXBarSpacing")))
                    .WithYBars(new SlabRebarSet(ParametersBuilder.MapLegacyEnum<RebarSize>(xReinforcementDetails, "BottomYBarSize", ConcreteParametersBuilder.RebarSizeMap),
                                                XML.ParseDouble(xReinforcementDetails, "BottomYBarSpacing")))
                    .WithXOnTop(!XML.ParseBool(xConcreteSlabParameters, "MatOrientation"))
                )
                .WithFy(XML.ParseDouble(xConcreteSlabParameters, "Fy"));
        }

        /// <summary>
        /// Both UI helpers are given this builder itself rather than a copy, and the thickness is
        /// supplied by the caller.
        /// </summary>
        public UISlabParameters MakeUIObject(double thickness) => new UISlabParameters(this, thickness);
        public ReportCategory Report(double thickness) => MakeUIObject(thickness).BuildReport();
    }
}
