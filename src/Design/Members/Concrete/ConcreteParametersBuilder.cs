/*
 * Holds the editable concrete design settings for one member, which can be a beam or a column, and
 * turns them into immutable design parameters or UI objects. The first constructor seeds defaults
 * from the criteria and from static preferences. The copy constructor and Clone duplicate both the
 * base and the concrete state. Every property setter calls CheckFreeze before it changes a field.
 * Binary Write and Read must stay field-for-field in the same order, guarded by a version stamp at
 * both ends, while the XML Read imports an older layout by translating stored integer codes
 * through the static maps. Beam and column fields coexist, and mIsColumn decides which group
 * ToImmutable and MakeUIObject use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using IXRARIX.Design.Members.Model;
using IXRARIX.Core.Interfaces;
using IXRARIX.Data.Shapes;
using System.Xml.Linq;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Units;
using IXRARIX.Data.Preferences;

namespace IXRARIX.Design.Members.Concrete
{
    /// <summary>
    /// The base ParametersBuilder carries shared values such as UnitySuccessLimit, SizeConstraints
    /// and CheckLevel, which ToImmutable passes on unchanged; the base state is copied, written and
    /// read before this class's own fields.
    /// </summary>
    public class ConcreteParametersBuilder : ParametersBuilder
    {
        /// <summary>
        /// Beam defaults start at three #4 bars top and bottom and open #3 stirrups, then are
        /// converted to the unit system the criteria ask for. The metric flag follows the criteria.
        /// </summary>
        public ConcreteParametersBuilder(DesignParameterCriteria criteria, bool isColumn)
        {
            mCodeType = ConcreteCodes.Default;
            // Reads the preference's current value once, so later changes to the preference do not
            // affect an existing builder.
            mHighSeismic = DefaultHighSeismic.BoolValue;
            mIsColumn = isColumn;
            mIncrementDepth = 1;
            mIncrementWidth = 1;
            // The flag comes from the same criteria value that drives the conversions below, so
            // the stored bars and the flag agree from the start; the UseMetricBars setter keeps
            // them in step afterwards.
            mUseMetricBars = criteria.UseMetricRebar;

            mBeamSpacing = 12;
            mBeamSymmetricStirrups = true;
            mBeamCover = ConcreteBeamCover.GetPreferred();

            // This object converts to metric when criteria.UseMetricRebar is set, as do the
            // stirrups and column bars, so the bars match mUseMetricBars.
            mBeamReinforcement = BeamReinforcement.Empty.With(DefaultRebarFy.DoubleValue)
                              .With(BeamBarLocation.TopContinuous, 3, RebarSize.REBAR_4)
                              .With(BeamBarLocation.BottomContinuous, 3, RebarSize.REBAR_4)
                              .ToggleUSorMetric(criteria.UseMetricRebar);
            // Stirrups take their yield strength from DefaultStirrupFy, whose default is 40, while
            // the longitudinal bars above use DefaultRebarFy, whose default is 60, so the two can
            // differ.
            mBeamShearReinforcement = ShearReinforcement.Empty.WithStirrup(Stirrup.Default.WithSize(RebarSize.REBAR_3).WithFy(DefaultStirrupFy.DoubleValue)
                                                                                        .WithClosed(false)).ToggleUSorMetric(criteria.UseMetricRebar);

            // Zero framing size at both ends, with shear taken at d at both ends, is the starting
            // state for a new beam; the XML import turns both shear-at-d flags off instead.
            mFramingSizeAtStart = 0.0;
            mFramingSizeAtEnd = 0.0;
            mCalcStartShearAtD = true;
            mCalcEndShearAtD = true;


            // Column cover is a fixed literal here, unlike beam cover, which comes from a
            // preference.
            mColumnCover = 0.75;
            mColumnSpliceType = DefaultSplice.Current;
            mColumnAllowSlender = DefaultAllowSlender.BoolValue;
            mColumnParmeBeta = 0.7;
            mColumnMagnifierZ = DefaultMzMagnifier.DoubleValue;
            mColumnMagnifierY = DefaultMyMagnifier.DoubleValue;
            // Every column starts with a round pattern whatever its shape; InitializeColumnRebar
            // replaces it with a shape-appropriate layout once a section is known.
            mColumnReinforcement = IXRARIX.Design.Members.Concrete.Column.RoundPattern.SixNumberFours;
            if (criteria.UseMetricRebar)
                mColumnReinforcement = mColumnReinforcement.ToMetric();

        }

        // __ Copy ________________________________________________________________________
        public ConcreteParametersBuilder(ConcreteParametersBuilder toCopy)
            : base(toCopy) 
        {
            // base(toCopy) has already copied the base fields, so Copy only has to handle the
            // fields declared in this class.
            Copy(toCopy);
        }
        /// <summary>
        /// Use this to avoid virtual functions in constructors
        /// </summary>
        private void Copy(ConcreteParametersBuilder toCopy)
        {
            // The fields are copied in the same groups the constructor sets; a field added to the
            // class must also be added here, or clones fall back to its default.
            mCodeType = toCopy.mCodeType;
            mHighSeismic = toCopy.mHighSeismic;
            mIsColumn = toCopy.mIsColumn;
            mIncrementDepth = toCopy.mIncrementDepth;
            mIncrementWidth = toCopy.mIncrementWidth;
            mUseMetricBars = toCopy.mUseMetricBars;

            mBeamSpacing = toCopy.mBeamSpacing;
            mBeamSymmetricStirrups = toCopy.mBeamSymmetricStirrups;
            mBeamCover = toCopy.mBeamCover;
            mBeamReinforcement = toCopy.mBeamReinforcement;
            mBeamShearReinforcement = toCopy.mBeamShearReinforcement;

            mFramingSizeAtStart = toCopy.mFramingSizeAtStart;
            mFramingSizeAtEnd = toCopy.mFramingSizeAtEnd;
            mCalcStartShearAtD = toCopy.mCalcStartShearAtD;
            mCalcEndShearAtD = toCopy.mCalcEndShearAtD;

            mColumnCover = toCopy.mColumnCover;
            mColumnSpliceType = toCopy.mColumnSpliceType;
            mColumnAllowSlender = toCopy.mColumnAllowSlender;
            mColumnParmeBeta = toCopy.mColumnParmeBeta;
            mColumnMagnifierZ = toCopy.mColumnMagnifierZ;
            mColumnMagnifierY = toCopy.mColumnMagnifierY;
            mColumnReinforcement = toCopy.mColumnReinforcement;
        }
        public override ParametersBuilder Clone()
        {
            // Going through the copy constructor means a clone carries both base and concrete
            // state without any virtual calls during construction.
            return new ConcreteParametersBuilder(this);
        }

        // __ Properties _______________________________________________________________________
        public ConcreteCodes.Specification CodeType { get { return mCodeType; } set { CheckFreeze(); mCodeType = value; } }
        /// <summary>
        /// The design type is derived and never stored, so setting IsColumn switches a builder
        /// between beam and column design on the spot.
        /// </summary>
        public override MemberDesignType DesignType { get { return mIsColumn ? MemberDesignType.ConcreteColumn : MemberDesignType.ConcreteBeam; } }
        public override string SpecificationName 
        { 
            get
            {
                // The display name is looked up from the stored code each time, so it follows any
                // change to CodeType.
                return ConcreteCodes.Name(mCodeType); 
            }
        }
        public bool HighSeismic { get { return mHighSeismic; } set { CheckFreeze(); mHighSeismic = value; } }
        public double IncrementDepth { get { return mIncrementDepth; } set { CheckFreeze(); mIncrementDepth = value; } }
        public double IncrementWidth { get { return mIncrementWidth; } set { CheckFreeze(); mIncrementWidth = value; } }
        public bool UseMetricBars 
        { 
            get { return mUseMetricBars; } 
            // Setting the flag re-expresses the existing beam bars, stirrups and column bars in
            // the new system instead of resetting them; for example, switching from false to true
            // sends the current column layout through ToMetric.
            set 
            {
                // CheckFreeze runs before any reinforcement is touched, so a frozen builder is
                // handled before the three conversions start.
                CheckFreeze();
                // Each assignment goes through its own property, which calls CheckFreeze again,
                // and the flag itself is stored only after all three conversions.
                BeamReinforcement = BeamReinforcement.ToggleUSorMetric(value);
                BeamShear = BeamShear.ToggleUSorMetric(value);
                ColumnReinforcement = value ? ColumnReinforcement.ToMetric() : ColumnReinforcement.ToImperial();
                mUseMetricBars = value;
            } 
        }

        // Beam
        public double BeamSpacing { get { return mBeamSpacing; } set { CheckFreeze(); mBeamSpacing = value; } }
        public bool SymmetricStirrups { get { return mBeamSymmetricStirrups; } set { CheckFreeze(); mBeamSymmetricStirrups = value; } }
        public double FramingSizeAtStart { get { return mFramingSizeAtStart; } set { CheckFreeze();  mFramingSizeAtStart = value; } }
        public double FramingSizeAtEnd { get { return mFramingSizeAtEnd; } set { CheckFreeze();  mFramingSizeAtEnd = value; } }
        public bool CalcStartShearAtD { get { return mCalcStartShearAtD; } set { CheckFreeze();  mCalcStartShearAtD = value; } }
        public bool CalcEndShearAtD { get { return mCalcEndShearAtD; } set { CheckFreeze();  mCalcEndShearAtD = value; } }
        public ConcreteBeamCover BeamCover { get { return mBeamCover; } set { CheckFreeze();  mBeamCover = value; } }
        public BeamReinforcement BeamReinforcement { get { return mBeamReinforcement; } set { CheckFreeze();  mBeamReinforcement = value; } }
        public ShearReinforcement BeamShear { get { return mBeamShearReinforcement; } set { CheckFreeze(); mBeamShearReinforcement = value; } }

        // Column
        public bool IsColumn { get { return mIsColumn; } set { CheckFreeze(); mIsColumn = value; } }
        public double ColumnCover { get { return mColumnCover; } set { CheckFreeze();  mColumnCover = value; } }
        public IColumnReinforcement ColumnReinforcement { get { return mColumnReinforcement; } set { CheckFreeze();  mColumnReinforcement = value; } }
        public SpliceType SpliceType { get { return mColumnSpliceType; } set { CheckFreeze();  mColumnSpliceType = value; } }
        public bool AllowSlender { get { return mColumnAllowSlender; } set { CheckFreeze();  mColumnAllowSlender = value; } }
        public double ParmeBeta { get { return mColumnParmeBeta; } set { CheckFreeze();  mColumnParmeBeta = value; } }
        public double MagnifierZ { get { return mColumnMagnifierZ; } set { CheckFreeze();  mColumnMagnifierZ = value; } }
        public double MagnifierY { get { return mColumnMagnifierY; } set { CheckFreeze();  mColumnMagnifierY = value; } }

        // __ Read/Write ____________________________________________________________________________
        public override void Write(BinaryWriter stream)
        {
            // The same version number is written here and at the end of the stream; Read checks
            // the leading value with CheckVersion and the trailing one with DoubleCheckVersion.
            stream.Write( 20180606 ); // Version #
            base.Write(stream);

            // Base Concrete parameters
            stream.Write((int)mCodeType);
            stream.Write(mHighSeismic);
            // Framing sizes sit with the general values rather than with the beam group, and Read
            // expects them in this position.
            stream.Write(mFramingSizeAtStart);
            stream.Write(mFramingSizeAtEnd);

            stream.Write(mIsColumn);
            stream.Write(mIncrementDepth);
            stream.Write(mIncrementWidth);
            stream.Write( mUseMetricBars );

            // Beams -- stored  here for backward compatibility, ergo no seperate "Write" for Beams
            mBeamCover.Write( stream );
            stream.Write(mBeamSpacing);
            stream.Write(mBeamSymmetricStirrups);
            mBeamReinforcement.Write(stream);
            mBeamShearReinforcement.Write(stream);
            stream.Write(mCalcStartShearAtD);
            stream.Write(mCalcEndShearAtD);

            // Column
            stream.Write(mColumnCover);
            // Splice type is stored as an integer and cast back on read, so its enum values must
            // keep their numbers.
            stream.Write((int)mColumnSpliceType);
            stream.Write(mColumnAllowSlender);
            stream.Write(mColumnParmeBeta);
            stream.Write(mColumnMagnifierZ);
            stream.Write(mColumnMagnifierY);
            // This bool tells Read which pattern type to build; true gives RectangularPattern, and
            // any other reinforcement type reads back as RoundPattern.
            stream.Write(mColumnReinforcement is IXRARIX.Design.Members.Concrete.Column.RectangularPattern);        
            mColumnReinforcement.Write(stream);

            // A trailing copy of the version lets Read confirm that exactly this many bytes were
            // consumed.
            stream.Write(20180606); // Version #
        }
        public override void Read(BinaryReader stream, IReadReference project)
        {
            // The version returned here decides which optional or older-format fields the reads
            // below expect.
            int version = ReadFile.CheckVersion(stream, "ConcreteParametersBuilder", 20180606);

            base.Read(stream, project);

            // Base Concrete parameters
            if (version < 20180606)
                mCodeType = ConcreteCodes.Default;
            else
                mCodeType = (ConcreteCodes.Specification)stream.ReadInt32();
            mHighSeismic = stream.ReadBoolean();
            mFramingSizeAtStart = stream.ReadDouble();
            mFramingSizeAtEnd = stream.ReadDouble();

            mIsColumn = stream.ReadBoolean();
            mIncrementDepth = stream.ReadDouble();
            mIncrementWidth = stream.ReadDouble();
            // Files before 20160401 have no metric flag, and in that case mUseMetricBars keeps the
            // value it held before Read was called.
            if (version >= 20160401)
                mUseMetricBars = stream.ReadBoolean();

            // Beams -- stored  here for backward compatibility, ergo no seperate "Read" for Beams
            mBeamCover = version < 20170214 ?
                            ConcreteBeamCover.Default.WithTop(stream.ReadDouble()).WithBottom(stream.ReadDouble()).WithSide(stream.ReadDouble())
                            : new ConcreteBeamCover(stream);
            mBeamSpacing = stream.ReadDouble();
            mBeamSymmetricStirrups = stream.ReadBoolean();
            mBeamReinforcement = new BeamReinforcement(stream);
            mBeamShearReinforcement = new ShearReinforcement(stream);
            mCalcStartShearAtD = stream.ReadBoolean();
            mCalcEndShearAtD = stream.ReadBoolean();

            // Column
            mColumnCover = stream.ReadDouble();
            mColumnSpliceType = (SpliceType)stream.ReadInt32();
            mColumnAllowSlender = stream.ReadBoolean();
            mColumnParmeBeta = stream.ReadDouble();
            mColumnMagnifierZ = stream.ReadDouble();
            mColumnMagnifierY = stream.ReadDouble();
            // The bool written by Write selects the concrete pattern class, and that class's
            // stream constructor then reads its own fields.
            mColumnReinforcement = stream.ReadBoolean() ? new IXRARIX.Design.Members.Concrete.Column.RectangularPattern(stream) :
                                                            new IXRARIX.Design.Members.Concrete.Column.RoundPattern(stream);

            // Matches the trailing version written by Write and confirms the read stayed aligned.
            ReadFile.DoubleCheckVersion(stream, version);
        }
        /// <summary>
        /// Imports an older XML layout: the code is forced to ACI2019, bracing is reset to its
        /// default, and the beam bars and stirrups are rebuilt from fixed values rather than read
        /// from the XML.
        /// </summary>
        public override void Read(XElement xConcreteDesignParameters, IReadReference project)
        {
            base.Read(xConcreteDesignParameters, project);

            Bracing = BracingParameters.Default;
            // Design Parameters
            mCodeType = ConcreteCodes.Specification.ACI2019;
            mHighSeismic = XML.ParseBool(xConcreteDesignParameters, "HighSeismic");
            mIsColumn = XML.ParseBool(xConcreteDesignParameters, "IsColumn");
            mIncrementDepth = XML.ParseDouble(xConcreteDesignParameters, "IncrementDepth");
            mIncrementWidth = XML.ParseDouble(xConcreteDesignParameters, "IncrementWidth");

            // Beams
            mBeamSpacing = XML.ParseDouble(xConcreteDesignParameters, "BeamSpacing");
            mBeamSymmetricStirrups = XML.ParseBool(xConcreteDesignParameters, "BeamSymmetricStirrups");
            mFramingSizeAtStart = XML.ParseDouble(xConcreteDesignParameters, "FramingSizeAtStart");
            mFramingSizeAtEnd = XML.ParseDouble(xConcreteDesignParameters, "FramingSizeAtEnd");

            // Column
            mColumnCover = XML.ParseDouble(xConcreteDesignParameters, "ColumnCover");
            // Legacy integers are translated through ColumnSpliceTypeMap, where both 0 and 4
            // become Normal, so the mapping cannot be reversed one-to-one.
            mColumnSpliceType = MapLegacyEnum<SpliceType>(xConcreteDesignParameters, "ColumnSpliceType", ColumnSpliceTypeMap);
            mColumnAllowSlender = XML.ParseBool(xConcreteDesignParameters, "ColumnAllowSlender");
            mColumnParmeBeta = XML.ParseDouble(xConcreteDesignParameters, "ColumnParmeBeta");
            mColumnMagnifierZ = XML.ParseDouble(xConcreteDesignParameters, "ColumnMagnifierZ");
            mColumnMagnifierY = XML.ParseDouble(xConcreteDesignParameters, "ColumnMagnifierY");
            // The flag is stored directly, so unlike the UseMetricBars property it converts no
            // reinforcement.
            mUseMetricBars = XML.ParseBool(xConcreteDesignParameters, "UseMetricRebar");

            // If v7 beam, alert the user that Beam design parameters have changed
            if (!mIsColumn)
                project.SetWarning("Concrete beam design parameters (e.g. reinforcement layout) has changed " +
                                    "significantly. Design groups have been maintained, but their parameters will " +
                                    "need to be re-setup in the Design View tab.");

            // Beam Reinf
            mBeamCover = ConcreteBeamCover.Default.WithTop(XML.ParseDouble(xConcreteDesignParameters, "BeamTopCover"))
                                                  .WithBottom(XML.ParseDouble(xConcreteDesignParameters, "BeamBottomCover"));
            // Shear at d is turned off at both ends for imported members, which differs from the
            // constructor's default of on.
            mCalcStartShearAtD = false;
            mCalcEndShearAtD = false;

            // The imported beam gets a placeholder of two #3 bars top and bottom at the default
            // Fy, with no stirrups, which is why beams get the warning above.
            mBeamReinforcement = BeamReinforcement.Empty
                .With(DefaultRebarFy.DoubleValue)
                .With(BeamBarLocation.TopContinuous, 2, RebarSize.REBAR_3)
                .With(BeamBarLocation.BottomContinuous, 2, RebarSize.REBAR_3);

            mBeamShearReinforcement = ShearReinforcement.Empty;
                
            // Column Reinf
            XElement xReinf = xConcreteDesignParameters.Element("ColumnReinforcement");
            // Legacy codes 0 to 3 become Rectangular, 4 and 5 become RoundWithSpirals, and 6
            // becomes RoundWithTies.
            var pattern = MapLegacyEnum<ColumnReinfPattern>(xReinf, "PatternType", ColumnReinforcementTypeMap);
            // Each branch starts from a stock pattern and overwrites its counts, bar size, main Fy
            // and confinement size and Fy from the XML; confinement spacing is set to the literal
            // 48 in both branches, and the round branch picks spirals only for RoundWithSpirals.
            mColumnReinforcement = mIsColumn ?
                                    (pattern == ColumnReinfPattern.Rectangular ? IXRARIX.Design.Members.Concrete.Column.RectangularPattern.FourNumberSixes.WithYCount(XML.ParseInt(xReinf, "YIntermediateCount"))
                                                                                             .WithZCount(XML.ParseInt(xReinf, "ZIntermediateCount"))
                                                                                             .WithBarSize(MapLegacyEnum<RebarSize>(xReinf, "Size", RebarSizeMap))
                                                                                             .WithMainFy(XML.ParseDouble(xReinf, "MainFy"))
                                                                                             .WithConfinementSize(MapLegacyEnum<RebarSize>(xReinf, "ConfinmentSize", RebarSizeMap))
                                                                                             .WithConfinementFy(XML.ParseDouble(xReinf, "ConfinmentFy"))
                                                                                             .WithConfinementSpacing(48) :
                                                                                     IXRARIX.Design.Members.Concrete.Column.RoundPattern.SixNumberFours.WithCount(XML.ParseInt(xReinf, "TotalCount"))
                                                                                             .WithSpiralConfinement(pattern == ColumnReinfPattern.RoundWithSpirals)
                                                                                             .WithBarSize(MapLegacyEnum<RebarSize>(xReinf, "Size", RebarSizeMap))
                                                                                             .WithMainFy(XML.ParseDouble(xReinf, "MainFy"))
                                                                                             .WithConfinementSize(MapLegacyEnum<RebarSize>(xReinf, "ConfinmentSize", RebarSizeMap))
                                                                                             .WithConfinementFy(XML.ParseDouble(xReinf, "ConfinmentFy"))
                                                                                             .WithConfinementSpacing(48)
                                     ) :
                                    IXRARIX.Design.Members.Concrete.Column.RectangularPattern.FourNumberSixes;
        }

        // __ Functions ________________________________________________________________________
        public override DesignParameters ToImmutable()
        {
            // The beam object receives the cover, spacing, framing sizes, shear-at-d flags and bar
            // objects; IncrementDepth, IncrementWidth and SymmetricStirrups are not among the
            // arguments for either type.
            if (!mIsColumn)
                return new ConcreteBeamParameters(UnitySuccessLimit, UseSeismicOverstrength, LiveLoadReduction, StrongLimit, WeakLimit, SizeConstraints,
                                                  CodeType, UseMetricBars, HighSeismic,
                                                  mBeamCover, BeamSpacing,
                                                  FramingSizeAtStart, FramingSizeAtEnd, CalcStartShearAtD, CalcEndShearAtD,
                                                  mBeamReinforcement, mBeamShearReinforcement,
                                                  CheckLevel);
            else
                return new ConcreteColumnParameters( UnitySuccessLimit, UseSeismicOverstrength, LiveLoadReduction, StrongLimit, WeakLimit, SizeConstraints, 
                                                    CodeType, UseMetricBars, HighSeismic, ColumnReinforcement, ColumnCover, SpliceType, AllowSlender,
                                                    ParmeBeta, MagnifierZ, MagnifierY, CheckLevel);

        }
        /// <summary>
        /// The UI object is given this builder itself, and mIsColumn picks the beam or the column
        /// form.
        /// </summary>
        public override UIDesignParameters MakeUIObject(IEnumerable<double> LLReductions)
        {
            if (!mIsColumn )
                return new UIConcreteBeamParams(this, LLReductions);
            else
                return new UIConcreteColumnParams(this, LLReductions);
        }
        /// <summary>
        /// Circular sections get six #4 bars in a round pattern, and every other section gets four
        /// #6 bars in a rectangular pattern, converted to metric when metric bars are used. This
        /// replaces any existing column layout, and throws if the builder is frozen.
        /// </summary>
        public void InitializeColumnRebar(ISection section)
        {
            CheckFreeze();
            // Only sections that implement ICircle get the round pattern; every other section gets
            // the rectangular one.
            mColumnReinforcement = section is ICircle ?     IXRARIX.Design.Members.Concrete.Column.RoundPattern.SixNumberFours : 
                                                            IXRARIX.Design.Members.Concrete.Column.RectangularPattern.FourNumberSixes;     
            // This keeps the new layout in the same unit system as the current metric flag, as the
            // constructor does.
            if (mUseMetricBars)
                mColumnReinforcement = mColumnReinforcement.ToMetric();
        }

        // __ Vars _____________________________________________________________________________
        ConcreteCodes.Specification mCodeType;
        bool mHighSeismic;
        bool mIsColumn;
        bool mUseMetricBars;
        double mIncrementDepth;
        double mIncrementWidth;


        double mBeamSpacing;
        bool mBeamSymmetricStirrups;
        ConcreteBeamCover mBeamCover;
        BeamReinforcement mBeamReinforcement;
        ShearReinforcement mBeamShearReinforcement;
        double mFramingSizeAtStart;
        double mFramingSizeAtEnd;
        bool mCalcStartShearAtD;
        bool mCalcEndShearAtD;


        double mColumnCover;
        SpliceType mColumnSpliceType;
        bool mColumnAllowSlender;
        double mColumnParmeBeta;
        double mColumnMagnifierZ;
        double mColumnMagnifierY;
        IColumnReinforcement mColumnReinforcement;

        // __ Preferences ______________________________________________________________________
        public static readonly BoolPreference DefaultHighSeismic = new BoolPreference("Slab High Seismic?", false, BoolPreference.Display.YesNo);
        /// <summary>
        /// These two yield strengths seed the bar and stirrup Fy in the constructor, and the rebar
        /// value also seeds the XML import's placeholder beam bars.
        /// </summary>
        public static readonly PhysicalPreference DefaultRebarFy = new PhysicalPreference("Rebar Fy", 60, ETUnit.STRESS_UNIT, 10, 100, -1);
        public static readonly PhysicalPreference DefaultStirrupFy = new PhysicalPreference("Stirrup Fy", 40, ETUnit.STRESS_UNIT, 10, 100, -1);
        public static readonly PhysicalPreference DefaultWidthIncrement = new PhysicalPreference("Width Increment", 2, ETUnit.LENGTH_SMALL_UNIT, 0.1, 100, -1);
        public static readonly PhysicalPreference DefaultDepthIncrement = new PhysicalPreference("Depth Increment", 2, ETUnit.LENGTH_SMALL_UNIT, 0.1, 100, -1);
        public static readonly PhysicalPreference DefaultFramingWidth = new PhysicalPreference("Column Width", 12, ETUnit.LENGTH_SMALL_UNIT, 0, 100, -1);
        /// <summary>
        /// The constructor reads these slenderness and moment magnifier defaults into the column
        /// fields.
        /// </summary>
        public static readonly BoolPreference DefaultAllowSlender = new BoolPreference("Allow Slender Columns", true, BoolPreference.Display.YesNo);
        public static readonly PhysicalPreference DefaultMzMagnifier = new PhysicalPreference("Mz Moment Magnifier", 1, ETUnit.UNITLESS_UNIT, 0.1, 100, -1);
        public static readonly PhysicalPreference DefaultMyMagnifier = new PhysicalPreference("My Moment Magnifier", 1, ETUnit.UNITLESS_UNIT, 0.1, 100, -1);
        /// <summary>
        /// The constructor reads Current from this option preference; it lists
        /// ConcreteEnums.SpliceTypes and labels each with ConcreteEnums.Name.
        /// </summary>
        public static readonly OptionPreference<SpliceType> DefaultSplice = new OptionPreference<SpliceType>("Splice Type", (int)SpliceType.Normal, ConcreteEnums.SpliceTypes, st => ConcreteEnums.Name(st));

        // __ Maps _____________________________________________________________________________
        static Dictionary<int, SpliceType> ColumnSpliceTypeMap = new Dictionary<int, SpliceType>()
        {
            {0, SpliceType.Normal },
            {1, SpliceType.Tangential },
            {2, SpliceType.Bearing },
            {3, SpliceType.Mechanical },
            {4, SpliceType.Normal },
        };
        /// <summary>
        /// Translates legacy integer codes into beam bar locations, with keys 0 to 5.
        /// </summary>
        static Dictionary<int, BeamBarLocation> BeamBarLocationMap = new Dictionary<int, BeamBarLocation>()
        {
            {0, BeamBarLocation.TopContinuous },
            {1, BeamBarLocation.TopLeft },
            {2, BeamBarLocation.TopRight },
            {3, BeamBarLocation.BottomContinuous },
            {4, BeamBarLocation.BottomCenter },
            {5, BeamBarLocation.Side },
        };
        /// <summary>
        /// Translates legacy integer codes 0 to 2 into the left, center and right beam regions.
        /// </summary>
        static Dictionary<int, BeamRegion> BeamRegionMap = new Dictionary<int, BeamRegion>()
        {
            { 0, BeamRegion.Left },
            { 1, BeamRegion.Center },
            { 2, BeamRegion.Right },
        };
        /// <summary>
        /// This enum exists only to classify legacy XML pattern codes before a real column pattern
        /// object is built.
        /// </summary>
        enum ColumnReinfPattern { Rectangular, RoundWithTies, RoundWithSpirals };
        static Dictionary<int, ColumnReinfPattern> ColumnReinforcementTypeMap = new Dictionary<int, ColumnReinfPattern>()
        {
            { 0, ColumnReinfPattern.Rectangular },
            { 1, ColumnReinfPattern.Rectangular },
            { 2, ColumnReinfPattern.Rectangular },
            { 3, ColumnReinfPattern.Rectangular },
            { 4, ColumnReinfPattern.RoundWithSpirals },
            { 5, ColumnReinfPattern.RoundWithSpirals },
            { 6, ColumnReinfPattern.RoundWithTies },
        };
        /// <summary>
        /// Legacy keys 0 to 10 map to the inch-numbered sizes and keys 11 to 18 map to the metric
        /// sizes; the dictionary is internal so other code in the assembly can decode the same
        /// stored values.
        /// </summary>
        internal static Dictionary<int, RebarSize> RebarSizeMap = new Dictionary<int, RebarSize>()
        {
            {0, RebarSize.REBAR_3  },
            {1, RebarSize.REBAR_4  },
            {2, RebarSize.REBAR_5  },
            {3, RebarSize.REBAR_6  },
            {4, RebarSize.REBAR_7  },
            {5, RebarSize.REBAR_8  },
            {6, RebarSize.REBAR_9  },
            {7, RebarSize.REBAR_10 },
            {8, RebarSize.REBAR_11 },
            {9, RebarSize.REBAR_14 },
            {10, RebarSize.REBAR_18},
            {11, RebarSize.REBAR_10M},
            {12, RebarSize.REBAR_15M},
            {13, RebarSize.REBAR_20M},
            {14, RebarSize.REBAR_25M},
            {15, RebarSize.REBAR_30M},
            {16, RebarSize.REBAR_35M},
            {17, RebarSize.REBAR_45M},
            {18, RebarSize.REBAR_55M},
        };
    }
}
