using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Licensing;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.Data;
using IXRARIX.Data.Load;
using IXRARIX.Data.Load.ASCE7;
using IXRARIX.Data.Preferences;
using IXRARIX.FEA;
using IXRARIX.FEA.LoadGeneration;
using IXRARIX.VisualAnalysis.Data.Structure;

using static IXRARIX.Core.Interfaces.ReadFile;
using static IXRARIX.FEA.AnalysisCriteria;

namespace IXRARIX.VisualAnalysis.Data
{
	/// <summary>
	/// Criteria used in performing the analysis, design, modeling, and export of a VisualAnalysis model.
	/// </summary>
	public sealed class VACriteria : BaseData, ICodeCombinationCriteria, IModelCriteria, ILoadCriteria
	{
		/// <summary>The smallest allowable node tolerance for nodes supporting manual offsets</summary>
		public const double LOW_NODE_TOLERANCE = 1.0/1000.0;

		/// <summary>The largest allowable node tolerance for nodes supporting manual offsets</summary>
		public const double HIGH_NODE_TOLERANCE = 36.0;

		/// <summary>
		/// This is written as a date-style integer. Every "version &gt;= N" test in Read relies on
		/// later formats having larger numbers, so a new value must exceed 20230223.
		/// </summary>
		private const int CurrentVersion = 20230223;

		#region Member Variables

		private StructureType                mStructureType;
		private Cartesian                    mVerticalDirection;
		private DefaultCoordinateSystem      mCoordinateSystem;
		private double                       mNodalTolerance;
		private bool                         mBeamTopAtNodes;
		private bool                         mOffsetsAddStiffness;
		private bool                         mIgnoreOffsets;
		private double                       mMaxElementArea;
		private RiskCategory                 mRiskCategory;
		private WindCriteria                 mWindCriteria;
		private SeismicCriteria              mSeismicCriteria;
		private PerformanceOption            mAnalysisPerformance;
		private AnalysisPerformance          mCustomPerformance;
		private StaticAnalysisMethod         mStaticAnalysisMethod;
		private double                       mForceTolerance;
		private double                       mAbsoluteForceTolerance;
		private double                       mDisplacementTolerance;
		private int                          mNonlinearIterationLimit;
		private int                          mLoadSteppingPoints;
		private bool                         mNeglectNonLinear;
		private bool                         mReportPartiallyConverged;
		private bool                         mLockZeroStiffness;
		private bool                         mAutoGroupMembers;
		private bool                         mAutoGroupPlates;
		private bool                         mAutoStressChecks;
		private bool                         mEnableConnectionDesign;
		private bool                         mAutoConnections;
		private bool                         mMetricRebarSizes;
		private DesignResultsExportType      mDesignExportType;
		private string                       mProjectTitle;
		private string                       mBilling;
		private string                       mProjectNotes;

		#endregion Member Variables

		#region Global Preferences

		/// <summary>The names of the analysis methods, in the order of StaticAnalysisMethod</summary>
		public static readonly string[] StaticAnalysisMethodNames = { "First Order", "P-Delta", "AISC Direct Analysis" };

		/// <summary>Default static analysis method.</summary>
		public static readonly OptionPreference     DefaultAnalysisMethod = new OptionPreference("Static Analysis", (int)StaticAnalysisMethod.FirstOrder, StaticAnalysisMethodNames);

		/// <summary>Default setting for whether to perform modal analysis.</summary>
		public static readonly BoolPreference       DefaultPerformModalAnalysis = new BoolPreference("Run Modal Analysis", false, BoolPreference.Display.YesNo);

		/// <summary>Default number of mode shapes.</summary>
		public static readonly IntPreference        DefaultModeShapes = new IntPreference("Mode Shapes", 1, 1, 50);

		/// <summary>Default vertical direction.</summary>
		public static readonly OptionPreference     DefaultVerticalAxis = new OptionPreference("Vertical Axis", (int)Cartesian.Y, typeof(Cartesian).GetEnumNames()); // Pass the Type instead of Cartesian.GetType() because the .GetType() call returns the UnderlyingType (int)

		/// <summary>Default connection design option preference.</summary>
		public static readonly BoolPreference       DefaultEnableConnection = new BoolPreference("Enable Connection Design", true, BoolPreference.Display.YesNo);

		#endregion Global Preferences

		#region Analysis Method Names
		/// <summary>Get the AnalysisMethod corresponding to the specified string</summary>
		/// <param name="name">String representation of the AnalysisMethod</param>
		/// <returns>The correct AnalysisMethod value</returns>
		public static StaticAnalysisMethod AnalysisMethod(string name)
		{
			for (int i = 0; i < StaticAnalysisMethodNames.Length; i++) if (name == StaticAnalysisMethodNames[i]) return (StaticAnalysisMethod)i;
			throw new IXRARIXException("Unrecognized name!");
		}

		/// <summary>Returns the name of the respective analysis method</summary>
		public static string AnalysisMethodName(StaticAnalysisMethod method)
		{
			return StaticAnalysisMethodNames[(int)method];
		}
		#endregion Analysis Method Names

		#region Write to stream
		/// <summary>
		/// Write information about object to stream.
		/// </summary>
		/// <param name="stream">Stream to write to.</param>
		public override void Write(BinaryWriter stream)
		{
			// The field order below is the file format. Read consumes the same sequence, so a new
			// field must be appended before the closing version, CurrentVersion must be raised,
			// and Read must gate the new field on that version.
			stream.Write(CurrentVersion);
			base.Write(stream);

			stream.Write((short)mStructureType);
			stream.Write((short)mVerticalDirection);
			stream.Write((short)mRiskCategory);
			stream.Write(mProjectTitle);
			stream.Write(mBilling);
			stream.Write((short)mStaticAnalysisMethod);
			stream.Write(mForceTolerance);
			stream.Write(mAbsoluteForceTolerance);
			stream.Write(mDisplacementTolerance);
			stream.Write(mNonlinearIterationLimit);
			stream.Write((short)mLoadSteppingPoints);
			stream.Write(mNeglectNonLinear);
			stream.Write(mReportPartiallyConverged);
			mWindCriteria.Write(stream);
			mSeismicCriteria.ToBuilder().Write(stream);
			stream.Write(mAutoGroupMembers);
			stream.Write(mAutoGroupPlates);
			stream.Write(mAutoStressChecks);
			stream.Write(mEnableConnectionDesign);
			stream.Write(mAutoConnections);
			stream.Write(mMetricRebarSizes);
			stream.Write((short)mDesignExportType);
			stream.Write(mProjectNotes);
			stream.Write(mNodalTolerance);
			stream.Write(mBeamTopAtNodes);
			stream.Write(mOffsetsAddStiffness);
			stream.Write(mIgnoreOffsets);
			stream.Write(mMaxElementArea);
			stream.Write((short)mCoordinateSystem);
			stream.Write((short)mAnalysisPerformance);
			mCustomPerformance.Write(stream);
			stream.Write(mLockZeroStiffness);

			// The trailing version repeats the leading one. Read passes both to
			// DoubleCheckVersion, so dropping either copy breaks loading of every file this method
			// writes.
			stream.Write(CurrentVersion);
		}
		#endregion Write to stream

		#region Read from stream
		/// <summary>
		/// Read information about object from stream.
		/// </summary>
		/// <param name="stream">Stream to read from.</param>
		/// <param name="project">Source of project dependencies.</param>
		public override void Read(BinaryReader stream, IReadReference project)
		{
			// The version number is written both before and after the fields, and
			// DoubleCheckVersion at the end compares the two, so a mismatch shows that the fields
			// were read out of step with how they were written.
			int version = stream.CheckVersion("VACriteria", CurrentVersion);
			base.Read(stream, project);

			// These hold seismic values that older formats stored ahead of the structure type.
			// They are read first because of where they sit in the stream, but they are only
			// applied once SeismicCriteria is built further down.
			double[] rho = new double[3]; double[] omega = new double[3]; double sds = 0; bool type5 = false;
			SeismicDesignCategory sdc = 0;
			if (version < 20201022) // These are here to read old files, since the SeismicCriteria no longer has all the fields that it used to.
			{
				for (int i = 0; i < 3; i++)
				{
					rho[i] = stream.ReadDouble();
					omega[i] = stream.ReadDouble();
				}
				// Inside this block version is always below 20201022, so the ternaries here always
				// take the read branch. They still consume the stream in the old order: sds, then
				// the Type 5 flag, then the category.
				sds = version >= 20201022 ? 0 : stream.ReadDouble();
				type5 = version < 20201022 && stream.ReadBoolean();
				sdc = version >= 20201022 ? 0 : (SeismicDesignCategory)stream.ReadInt16();
			}

			// Files before 20180412 carry no structure type and are treated as space frames. The
			// license check that follows may then downgrade them to a plane frame.
			mStructureType = (StructureType)(version >= 20180412 ? stream.ReadInt16() : (int)StructureType.SpaceFrame);
			ValidateTwoDStructureType(project);
			mVerticalDirection = (Cartesian)stream.ReadInt16();
			// Files before 20150917 carry an extra Int16 right after the vertical direction. It is
			// read and discarded so that the following fields line up.
			if (version < 20150917)
				stream.ReadInt16();
			// Files before the current version carry one more Int16 at this position. It is
			// skipped, which is why CurrentVersion equals the threshold on this line.
			if (version < 20230223)
				stream.ReadInt16();
			mRiskCategory = (RiskCategory)stream.ReadInt16();
			mProjectTitle = stream.ReadString();
			mBilling = stream.ReadString();
			mStaticAnalysisMethod = (StaticAnalysisMethod)stream.ReadInt16();
			mForceTolerance = stream.ReadDouble();
			// Formats before 20170419 have no absolute force tolerance, so 0.5 is used. This
			// matches the constructor default and the XML legacy default.
			mAbsoluteForceTolerance = version >= 20170419 ? stream.ReadDouble() : 0.5;
			mDisplacementTolerance = stream.ReadDouble();
			// Before 20170110 the iteration limit is not stored and 15 is assumed. The same
			// version also switches wind criteria from four raw doubles to WindCriteria's own
			// format below.
			mNonlinearIterationLimit = version < 20170110 ? 15 : stream.ReadInt32();
			mLoadSteppingPoints = stream.ReadInt16();
			mNeglectNonLinear = stream.ReadBoolean();
			mReportPartiallyConverged = version >= 20161031 && stream.ReadBoolean();
			// In older files the four doubles must be read in this exact order: ground elevation,
			// mean roof height, wind speed, gust factor. The chained calls evaluate left to right,
			// so their order is the stream order.
			mWindCriteria = version < 20170110
				? WindCriteria.Default
					.WithGroundElevation(stream.ReadDouble())
					.WithMeanRoofHeight(stream.ReadDouble())
					.WithWindSpeed(stream.ReadDouble())
					.WithGustFactor(stream.ReadDouble())
				: new WindCriteria(stream);
			// For old formats the seismic values were read into locals at the top of this method,
			// because the stream held them before the structure type. Newer formats read a builder
			// at this position.
			mSeismicCriteria = version < 20201022
				? SeismicCriteria.Default
					.WithSDS(sds)
					.WithSDC(sdc)
					.WithType5Irregularity(type5)
					.WithOmega(omega)
					.WithRho(rho)
				: new SeismicCriteria.Builder(SeismicCriteria.Default).Tee(b => b.Read(stream)).ToImmutable();
			mAutoGroupMembers = stream.ReadBoolean();
			// Files before 20161025 had a single grouping flag, so plate grouping copies the
			// member grouping setting.
			mAutoGroupPlates = version >= 20161025 ? stream.ReadBoolean() : mAutoGroupMembers;
			mAutoStressChecks = stream.ReadBoolean();
			// Files before 20201217 predate the connection design switch, so it defaults to
			// enabled.
			mEnableConnectionDesign = version >= 20201217 ? stream.ReadBoolean() : true;
			mAutoConnections = stream.ReadBoolean();
			mMetricRebarSizes = stream.ReadBoolean();
			mDesignExportType = (DesignResultsExportType)stream.ReadInt16();
			mProjectNotes = stream.ReadString();
			mNodalTolerance = stream.ReadDouble();
			mBeamTopAtNodes = stream.ReadBoolean();
			// Files before 20190425 are treated as having offsets add stiffness. This differs from
			// the constructor default of false, so old models keep their earlier behaviour.
			mOffsetsAddStiffness = version < 20190425 || stream.ReadBoolean();
			mIgnoreOffsets = stream.ReadBoolean();
			mMaxElementArea = stream.ReadDouble();
			// Files before 20150520 hold a count followed by that many performance records. They
			// are parsed only to advance the stream, and the results are discarded.
			if (version < 20150520)
			{
				// Here for backwards compatibility, but no longer used.
				int performances = stream.ReadInt16();
				for (int i = 0; i < performances; i++)
					new AnalysisPerformance(stream);
			}
			// Files before 20170218 hold one more Int16 here, which is skipped.
			if (version < 20170218)
				stream.ReadInt16();
			mCoordinateSystem = version >= 20150318 ? (DefaultCoordinateSystem)stream.ReadInt16() : DefaultCoordinateSystem.Cartesian;
			// Performance option and custom parameters arrive together from 20150520 on. Earlier
			// files get Auto with default parameters.
			mAnalysisPerformance = version >= 20150520
				? (PerformanceOption)stream.ReadInt16()
				: PerformanceOption.Auto;
			mCustomPerformance =
				version >= 20150520 ? new AnalysisPerformance(stream) : AnalysisPerformance.Default;
			// Files before 20160629 read as false here, while the XML legacy path sets true. The
			// two legacy paths intentionally give different results.
			mLockZeroStiffness = version >= 20160629 ? stream.ReadBoolean() : false;

			stream.DoubleCheckVersion(version);
		}

		/// <summary>
		/// Read information about object from stream.
		/// </summary>
		/// <param name="xModel">XML model Element containing the information.</param>
		/// <param name="readProject">Source of project dependencies.</param>
		/// <param name="maxMeshElementArea">Maximum element area used for meshing.</param>
		public void Read(XElement xModel, IReadReference readProject, double maxMeshElementArea)
		{
			// A value of zero or below means the tolerance is absent or unusable, so the existing
			// value, such as the constructor default, is kept.
			double ftol = XML.ParseDouble(xModel, "ForceTolerance");
			if (ftol > 0) mForceTolerance = ftol;

			double dtol = XML.ParseDouble(xModel, "DisplacementTolerance");
			if (dtol > 0) mDisplacementTolerance = dtol;

			mNonlinearIterationLimit = 15; // Default used by legacy files.
			mAbsoluteForceTolerance = 0.5; // Default used by legacy files.
			mBeamTopAtNodes = XML.ParseBool(xModel, "BeamTopAtNodes");
			mOffsetsAddStiffness = true; // Default used by legacy files.
			mIgnoreOffsets = XML.ParseBool(xModel, "IgnoreManualBeamOffsets");
			mNeglectNonLinear = XML.ParseBool(xModel, "IgnoreNonlinearBehavior");
			mReportPartiallyConverged = false; // Default used by legacy files.

			// Without a DesignCriteria element, risk, wind, seismic, structure type, vertical
			// direction, nodal tolerance and design flags all keep their current values.
			var dc = xModel.Element("DesignCriteria");
			if (dc != null)
			{
				mRiskCategory = (RiskCategory)XML.ParseInt(dc, "Risk");
				mWindCriteria = WindCriteria.Default
					.WithGroundElevation(XML.ParseDouble(dc, "GroundElevation"))
					.WithMeanRoofHeight(XML.ParseDouble(dc, "WindMeanRoofHeight"))
					.WithWindSpeed(XML.ParseDouble(dc, "BasicWindSpeed"))
					.WithGustFactor(XML.ParseDouble(dc, "WindFlexibilityFactor"));

				// Results stay in X, Y, Z order, which matches indices 0, 1 and 2 of the Omega and
				// Rho properties.
				var omega = new[] { "OmegaX", "OmegaY", "OmegaZ" }
					.Enumerate().Select(n => XML.ParseDouble(dc, n)).ToArray();
				var rho = new[] { "RhoX", "RhoY", "RhoZ" }
					.Enumerate().Select(n => XML.ParseDouble(dc, n)).ToArray();

				mSeismicCriteria = SeismicCriteria.Default
					.WithSDS(XML.ParseDouble(dc, "SDS"))
					.WithSDC((SeismicDesignCategory)XML.ParseInt(dc, "SeismicCategory"))
					.WithType5Irregularity(XML.ParseBool(dc, "SeismicType5"))
					.WithOmega(omega)
					.WithRho(rho);

				mStructureType = StructureType.SpaceFrame; // Default used by legacy files.
				ValidateTwoDStructureType(readProject);
				// The value 2 is passed to ReadSuspectEnum exactly as it appears in the XML
				// reader. Its handling belongs to LegacyVA.
				mVerticalDirection = LegacyVA.ReadSuspectEnum<Cartesian>(dc, "VerticalDirection", 2, readProject);
				mNodalTolerance = XML.ParseDouble(dc, "NodeTolerance");
				mAutoGroupMembers = XML.ParseBool(dc, "AutoDesignGroups");
				mAutoGroupPlates = mAutoGroupMembers;
				mStaticAnalysisMethod = LegacyVA.ReadSuspectEnum<StaticAnalysisMethod>(dc, "StaticAnalysisType", 2, readProject);
				mMetricRebarSizes = XML.ParseBool(dc, "UseMetricRebar");
				mDesignExportType = (DesignResultsExportType)XML.ParseInt(dc, "ToolResulType");
				mAutoStressChecks = XML.ParseBool(dc, "AutoStressCheckGroups");
				mEnableConnectionDesign = true; // This should always default to true for legacy files since legacy connection design was always enabled.
				mAutoConnections = XML.ParseBool(dc, "AutoConnectionGroups");
			}

			var ml = xModel.Element("MovingLoads");
			// A MovingLoads element without the attribute gives 31. When the element itself is
			// missing, the current value is kept.
			if (ml != null) mLoadSteppingPoints = XML.ParseNullInt(ml, "InfluencePointsPerMember") ?? 31;

			mCoordinateSystem = DefaultCoordinateSystem.Cartesian; // Default used by legacy files.
			mAnalysisPerformance = PerformanceOption.Auto; // Default used by legacy files.
			// Zero or a negative value leaves the existing meshing area unchanged.
			if (maxMeshElementArea > 0) mMaxElementArea = maxMeshElementArea;
			mLockZeroStiffness = true; // Default used by legacy files.
		}

		/// <summary>
		/// For a licence limited to 2D design, a space frame is changed to a plane frame and a
		/// warning is raised on the project. Other structure types are left as they are, so a space
		/// truss passes through unchanged.
		/// </summary>
		private void ValidateTwoDStructureType(IReadReference project)
		{
			if (mStructureType == StructureType.SpaceFrame && LicenseeInformation.VALevel == ProductLevel.TwoDDesign)
			{
				var currentName = mStructureType.GetNiceName();
				var planeName = StructureType.PlaneFrame.GetNiceName();
				project.SetWarning($"The {currentName} Structure Type is not supported by your license and has been changed to {planeName}.");
				mStructureType = StructureType.PlaneFrame;
			}
		}
		#endregion Read from stream

		#region Constructors
		/// <summary>
		/// Construct the base criteria using preference defaults.
		/// </summary>
		public VACriteria() : base("vaCriteria")
		{
			mRiskCategory = RiskCategory.II;
			// The licence level decides the initial structure type, matching the downgrade that is
			// applied when files are read.
			mStructureType = LicenseeInformation.VALevel != ProductLevel.TwoDDesign ? StructureType.SpaceFrame : StructureType.PlaneFrame;
			mVerticalDirection = (Cartesian)DefaultVerticalAxis.CurrentOption;
			mProjectTitle = "";
			mBilling = "";
			mStaticAnalysisMethod = (StaticAnalysisMethod)DefaultAnalysisMethod.CurrentOption;
			mForceTolerance = 0.1;
			mAbsoluteForceTolerance = 0.5;
			mDisplacementTolerance = 0.01;
			mNonlinearIterationLimit = 15;
			mLoadSteppingPoints = 31;
			mNeglectNonLinear = false;
			mReportPartiallyConverged = false;
			mWindCriteria = WindCriteria.Default;
			mSeismicCriteria = SeismicCriteria.Default;
			mAutoGroupMembers = true;
			mAutoGroupPlates = true;
			mAutoStressChecks = false;
			mEnableConnectionDesign = DefaultEnableConnection.BoolValue;
			mAutoConnections = true;
			mMetricRebarSizes = false;
			mDesignExportType = DesignResultsExportType.CombinationResults;
			mProjectNotes = "";
			// The default of 1/16 lies inside the allowed range of 1/1000 to 36. With the default
			// area of 800, the IsValid area check passes easily, since 800 is far above 0.5 ×
			// (1/16)² ≈ 0.00195.
			mNodalTolerance = 1.0/16.0;
			mBeamTopAtNodes = false;
			mOffsetsAddStiffness = false;
			mIgnoreOffsets = true;
			mMaxElementArea = 800;
			mAnalysisPerformance = PerformanceOption.Auto;
			mCustomPerformance = AnalysisPerformance.Default;
			mCoordinateSystem = DefaultCoordinateSystem.Cartesian;
			mLockZeroStiffness = false;
		}

		/// <summary>
		/// Constructor that duplicates the dc criteria.
		/// </summary>
		/// <param name="dc">Criteria to duplicate.</param>
		public VACriteria(VACriteria dc) : base(dc)
		{
			Copy(dc, false);
		}

		/// <summary>Constructs a new <see cref="VACriteria"/> that is a deep-copy clone of the current instance</summary>
		public VACriteria DeepClone()
		{
			return new VACriteria(this);
		}
		#endregion Constructors

		#region Properties
		/// <summary>Vertical direction. Default = Global Y.</summary>
		public Cartesian VerticalDirection
		{
			get => mVerticalDirection;
			set
			{
				// Every setter calls CheckID before it changes state. BaseData decides what that
				// check enforces.
				CheckID();
				mVerticalDirection = value;
			}
		}

		/// <summary>Type of structure. Default = Space.</summary>
		public StructureType StructureType
		{
			get => mStructureType;
			set
			{
				CheckID();
				mStructureType = value;
			}
		}

		/// <summary>Returns true if the structure type is a 2D structure.</summary>
		public bool IsPlaneStructure => StructureType == StructureType.PlaneFrame || StructureType == StructureType.PlaneTruss;

		/// <summary>Returns true if the structure type is a truss structure.</summary>
		public bool IsTrussStructure => StructureType == StructureType.PlaneTruss || StructureType == StructureType.SpaceTruss;

		/// <summary>
		/// Returns true if the structure type allows (or has potential for) nodal displacement
		/// in the specified global direction.
		/// </summary>
		public bool CanNodesDisplace(GlobalDOF d) => FEAController.CanNodesDisplace(d, StructureType);

		/// <summary>
		/// Returns true if the structure type allows (or has potential for) nodal displacement
		/// in the specified global direction.
		/// </summary>
		public bool CanNodesDisplace(Cartesian dir)
		{
			GlobalDOF d = DegreesOfFreedom.CartesianToGlobalDOF(dir);
			return CanNodesDisplace(d);
		}

		/// <summary>
		/// Returns true if the structure type supports member displacement (or has potential for) rotation
		/// in the specified structure-local direction.
		/// </summary>
		public bool CanMembersDisplace(SupportDOFs d) => FEAController.CanMembersDisplace(d, StructureType);

		/// <summary>Title of the project being completed. Default = "".</summary>
		public string ProjectTitle
		{
			get => mProjectTitle;
			set
			{
				CheckID();
				mProjectTitle = value;
			}
		}

		/// <summary>Name of the billing company. Default = "".</summary>
		public string BillingInformation
		{
			get => mBilling;
			set
			{
				CheckID();
				mBilling = value;
			}
		}

		/// <summary>True if the selected analysis method uses notional loads, false otherwise.</summary>
		public bool NeedNotionalLoadCases => mStaticAnalysisMethod == StaticAnalysisMethod.AISCDirect;

		/// <summary>Default analysis type. Default = First Order Elastic.</summary>
		public StaticAnalysisMethod StaticAnalysisMethod
		{
			get => mStaticAnalysisMethod;
			set
			{
				CheckID();
				mStaticAnalysisMethod = value;
			}
		}

		/// <summary>Force (percentage) convergence tolerance for nonlinear algorithms. Default = 0.1.</summary>
		public double ForceTolerance
		{
			get => mForceTolerance;
			set
			{
				CheckID();
				mForceTolerance = value;
			}
		}

		/// <summary>Absolute force convergence tolerance for nonlinear algorithms. Default = 0.5.</summary>
		public double AbsoluteForceTolerance
		{
			get => mAbsoluteForceTolerance;
			set
			{
				CheckID();
				mAbsoluteForceTolerance = value;
			}
		}

		/// <summary>Displacement convergence tolerance for nonlinear algorithms. Default = 0.01</summary>
		public double DisplacementTolerance
		{
			get => mDisplacementTolerance;
			set
			{
				CheckID();
				mDisplacementTolerance = value;
			}
		}

		/// <summary>Maximum iterations for convergence for the nonlinear algorithm. Default = 15</summary>
		public int NonlinearIterationLimit
		{
			get => mNonlinearIterationLimit;
			set
			{
				CheckID();
				mNonlinearIterationLimit = value;
			}
		}

		/// <summary>Performance option used to set tighter balance between computation time and memory used.</summary>
		public PerformanceOption Performance
		{
			get => mAnalysisPerformance;
			set
			{
				CheckID();
				mAnalysisPerformance = value;
			}
		}

		/// <summary>Custom performance parameters (only valid if Performance is Custom.</summary>
		public AnalysisPerformance CustomPerformance
		{
			get => mCustomPerformance;
			set
			{
				CheckID();
				mCustomPerformance = value;
			}
		}

		/// <summary>Number of points to consider along member for moving loads. Default = 31.</summary>
		public int LoadSteppingPoints
		{
			get => mLoadSteppingPoints;
			set
			{
				CheckID();
				mLoadSteppingPoints = value;
			}
		}

		/// <summary>Computes individual member effects exactly instead of approximately. Default = false.</summary>
		public bool NeglectNonLinear
		{
			get => mNeglectNonLinear;
			set
			{
				CheckID();
				mNeglectNonLinear = value;
			}
		}

		/// <summary>Reports nonlinear result convergence. Default = false.</summary>
		public bool ReportPartiallyConverged
		{
			get => mReportPartiallyConverged;
			set
			{
				CheckID();
				mReportPartiallyConverged = value;
			}
		}

		/// <summary>True if members are grouped when imported primarily for design. Default = true.</summary>
		public bool AutoGroupMembers
		{
			get => mAutoGroupMembers;
			set
			{
				CheckID();
				mAutoGroupMembers = value;
			}
		}

		/// <summary>True if plates are grouped when imported primarily for design. Default = true.</summary>
		public bool AutoGroupPlates
		{
			get => mAutoGroupPlates;
			set
			{
				CheckID();
				mAutoGroupPlates = value;
			}
		}

		/// <summary>True if every structure group has a stress check automatically created when imported. Default = false.</summary>
		public bool AutoStressChecks
		{
			get => mAutoStressChecks;
			set
			{
				CheckID();
				mAutoStressChecks = value;
			}
		}

		/// <summary>True if connections are enabled, false if not.</summary>
		public bool EnableConnectionDesign
		{
			get => mEnableConnectionDesign;
			set
			{
				CheckID();
				mEnableConnectionDesign = value;
			}
		}

		/// <summary>True if connection checks are automatic when imported. Default = true.</summary>
		public bool AutoConnections
		{
			get => mAutoConnections;
			set
			{
				CheckID();
				mAutoConnections = value;
			}
		}

		/// <summary>If true (metric) rebar sizes will be used in the visual. Default = false.</summary>
		public bool MetricRebarSizes
		{
			get => mMetricRebarSizes;
			set
			{
				CheckID();
				mMetricRebarSizes = value;
			}
		}

		/// <summary>Type (on import) for design engines. Default = 'Combination Results'.</summary>
		public DesignResultsExportType DesignExportType
		{
			get => mDesignExportType;
			set
			{
				CheckID();
				mDesignExportType = value;
			}
		}

		/// <summary>Notes of the project being completed. Default = "".</summary>
		public string ProjectNotes
		{
			get => mProjectNotes;
			set
			{
				CheckID();
				mProjectNotes = value;
			}
		}

		/// <summary>Nodal tolerance in Inches for joining nodes of intersecting members when meshing. Default = 1/16 inch.</summary>
		public double NodalTolerance
		{
			get => mNodalTolerance;
			set
			{
				CheckID();
				mNodalTolerance = value;
			}
		}

		/// <summary>True if manual graphical offsets consider beam top at nodes instead of centroid. Default = false.</summary>
		public bool BeamTopAtNodes
		{
			get => mBeamTopAtNodes;
			set
			{
				CheckID();
				mBeamTopAtNodes = value;
			}
		}

		/// <summary>True if resolved manual offsets add to the original member length(for stiffness calcs). Default = false.</summary>
		public bool OffsetsAddStiffness
		{
			get => mOffsetsAddStiffness;
			set
			{
				CheckID();
				mOffsetsAddStiffness = value;
			}
		}

		/// <summary>True if manual member offsets are ignored during meshing. Default = true.</summary>
		public bool IgnoreOffsets
		{
			get => mIgnoreOffsets;
			set
			{
				CheckID();
				mIgnoreOffsets = value;
			}
		}

		/// <summary>For plates, the maximum element area that will be used in meshing.</summary>
		public double MaximumElementArea
		{
			get => mMaxElementArea;
			set
			{
				CheckID();
				mMaxElementArea = value;
			}
		}

		/// <summary>Risk category. Default = II.</summary>
		public RiskCategory RiskCategory
		{
			get => mRiskCategory;
			set
			{
				CheckID();
				mRiskCategory = value;
			}
		}

		/// <summary>Wind criteria</summary>
		public WindCriteria WindCriteria
		{
			get => mWindCriteria;
			set
			{
				CheckID();
				mWindCriteria = value;
			}
		}

		/// <summary>Seismic criteria</summary>
		public SeismicCriteria SeismicCriteria
		{
			get => mSeismicCriteria;
			set
			{
				CheckID();
				mSeismicCriteria = value;
			}
		}

		/// <summary>Short period spectral response coefficient.</summary>
		public double SDS => mSeismicCriteria.SDS;
		/// <summary>Seismic design category.</summary>
		public SeismicDesignCategory SeismicDesignCategory => mSeismicCriteria.SeismicDesignCategory;
		/// <summary>Seismic force overstrength factor for X axis.</summary>
		public double OmegaX => mSeismicCriteria.SeismicForceSystem.Omega[0];
		/// <summary>Seismic force overstrength factor for Y axis.</summary>
		public double OmegaY => mSeismicCriteria.SeismicForceSystem.Omega[1];
		/// <summary>Seismic force overstrength factor for Z axis.</summary>
		public double OmegaZ => mSeismicCriteria.SeismicForceSystem.Omega[2];
		/// <summary>Redundancy coefficient for X axis.</summary>
		public double RhoX => mSeismicCriteria.SeismicForceSystem.Rho[0];
		/// <summary>Redundancy coefficient for Y axis.</summary>
		public double RhoY => mSeismicCriteria.SeismicForceSystem.Rho[1];
		/// <summary>Redundancy coefficient for Z axis.</summary>
		public double RhoZ => mSeismicCriteria.SeismicForceSystem.Rho[2];
		/// <summary>
		/// If true, special inspection is required (see ASCE 7-05-14 Sections 12.3.3.4 and 12.3.3.4 for more info).</summary>
		public bool Type5Irregularity => mSeismicCriteria.SeismicForceSystem.Type5Irregularity;

		/// <summary>Coordinate system for the Vertical Direction (if vertical direction is set to X or Z). Default = Cartesian.</summary>
		public DefaultCoordinateSystem CoordinateSystem
		{
			get => mCoordinateSystem;
			set
			{
				CheckID();
				mCoordinateSystem = value;
			}
		}

		/// <summary>Moments and shears will not be released if either the I or J degree of freedom is part of a zero stiffness combination, unless one of the local axis releases is combine with a local moment release. Default = false.</summary>
		public bool LockZeroStiffness
		{
			get => mLockZeroStiffness;
			set
			{
				CheckID();
				mLockZeroStiffness = value;
			}
		}
		#endregion Properties

		#region Validity
		/// <summary>
		/// Determines if this object is valid.
		/// </summary>
		/// <returns>Null if object appears to be valid, otherwise explanation of failure.</returns>
		public override string IsValid()
		{
			string r = null;
			// Custom performance parameters are only validated when Custom is selected, so invalid
			// parameters are tolerated under the other options.
			if (Performance == PerformanceOption.Custom) r = CustomPerformance.IsValid();
			if (!string.IsNullOrEmpty(r)) return r;
			r = this.WindCriteria.IsValid();
			if (!string.IsNullOrEmpty(r)) return r;
			r = SeismicCriteria.IsValid();
			if (!string.IsNullOrEmpty(r)) return r;

			if (ForceTolerance < 0) return "Force tolerance cannot be negative.";
			if (AbsoluteForceTolerance <= 0) return "Absolute Force tolerance must be positive.";
			if (DisplacementTolerance < 0) return "Displacement tolerance cannot be negative.";
			if (NonlinearIterationLimit <= 0) return "Nonlinear iteration limit must be positive.";
			// The range is inclusive: 1 and 1000 are accepted, while 0 and 1001 are rejected.
			if (LoadSteppingPoints < 1 || LoadSteppingPoints > 1000) return "The number of load stepping points per member must be between 1 and 1000.";
			if (NodalTolerance < LOW_NODE_TOLERANCE || NodalTolerance > HIGH_NODE_TOLERANCE)
			{
				// The limits are formatted in the user's small length unit, so the message matches
				// the units they are working in.
				string lowTol = Unit.show(ETUnit.LENGTH_SMALL_UNIT, LOW_NODE_TOLERANCE, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT);
				string highTol = Unit.show(ETUnit.LENGTH_SMALL_UNIT, HIGH_NODE_TOLERANCE, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT);
				return $"Nodal tolerance must be between {lowTol} and {highTol} (inclusive)";
			}
			// The element area must exceed half the square of the nodal tolerance, roughly the
			// area of a right triangle with two legs of one tolerance. For example, a tolerance of
			// 2 requires an area greater than 2.
			if (MaximumElementArea <= 0.5 * NodalTolerance * NodalTolerance)
				return $"A maximum element area of {MaximumElementArea} is too small given the current nodal tolerance of {NodalTolerance}";
			return null;
		}
		#endregion Validity

		#region Cloning
		/// <summary>
		/// Assigns values to the current object's private fields from the supplied object.  DON'T USE outside of assignment
		/// inside of a private project.
		/// </summary>
		/// <param name="d">The object from which this instance will assign values to its private fields.</param>
		public override void PrivateProjectAssignment(IBaseData d)
		{
			// If d is not a VACriteria, crit is null and Copy dereferences it and throws.
			VACriteria crit = d as VACriteria;
			base.PrivateProjectAssignment(crit);
			Copy(crit, true);
		}

		/// <summary>
		/// The privateProjectAssignment flag is never read, so both callers copy the same set of
		/// fields. Wind, seismic and custom performance are assigned by reference, not rebuilt. Any
		/// new field needs a line here, or clones will silently keep its default.
		/// </summary>
		private void Copy(VACriteria crit, bool privateProjectAssignment)
		{
			mStructureType = crit.StructureType;
			mVerticalDirection = crit.mVerticalDirection;
			mProjectTitle = crit.mProjectTitle;
			mBilling = crit.mBilling;
			mStaticAnalysisMethod = crit.mStaticAnalysisMethod;
			mForceTolerance = crit.mForceTolerance;
			mAbsoluteForceTolerance = crit.mAbsoluteForceTolerance;
			mDisplacementTolerance = crit.mDisplacementTolerance;
			mNonlinearIterationLimit = crit.mNonlinearIterationLimit;
			mLoadSteppingPoints = crit.mLoadSteppingPoints;
			mNeglectNonLinear = crit.mNeglectNonLinear;
			mReportPartiallyConverged = crit.mReportPartiallyConverged;
			mAutoGroupMembers = crit.mAutoGroupMembers;
			mAutoGroupPlates = crit.mAutoGroupPlates;
			mAutoStressChecks = crit.mAutoStressChecks;
			mEnableConnectionDesign = crit.mEnableConnectionDesign;
			mAutoConnections = crit.mAutoConnections;
			mMetricRebarSizes = crit.mMetricRebarSizes;
			mDesignExportType = crit.mDesignExportType;
			mProjectNotes = crit.mProjectNotes;
			mNodalTolerance = crit.mNodalTolerance;
			mBeamTopAtNodes = crit.mBeamTopAtNodes;
			mOffsetsAddStiffness = crit.mOffsetsAddStiffness;
			mIgnoreOffsets = crit.mIgnoreOffsets;
			mMaxElementArea = crit.mMaxElementArea;
			mAnalysisPerformance = crit.mAnalysisPerformance;
			mCustomPerformance = crit.mCustomPerformance;
			mCoordinateSystem = crit.mCoordinateSystem;
			mRiskCategory = crit.mRiskCategory;
			mWindCriteria = crit.mWindCriteria;
			mSeismicCriteria = crit.mSeismicCriteria;
			mLockZeroStiffness = crit.mLockZeroStiffness;
		}
		#endregion Cloning

		#region Comparison
		/// <summary>
		/// Determines whether the specified <see cref="object" /> is equal to this instance.
		/// </summary>
		/// <param name="other">The <see cref="VACriteria" /> to compare with this instance.</param>
		/// <returns><c>true</c> if the specified <see cref="object" /> is equal to this instance; otherwise, <c>false</c>.</returns>
		public bool Equals(VACriteria other)
		{
			// Equals covers the four category comparisons plus title, billing, notes and
			// coordinate system. A new field must be added to one of these comparisons.
			return other != null
				&& ModelEqual(other)
				&& LoadEqual(other)
				&& AnalysisEqual(other)
				&& DesignEqual(other)
				&& mProjectTitle == other.mProjectTitle
				&& mBilling == other.mBilling
				&& mProjectNotes == other.mProjectNotes
				&& mCoordinateSystem == other.mCoordinateSystem;
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as VACriteria);
		}

		public override int GetHashCode()
		{
			// The hash uses only one bool, which stays consistent with Equals: equal criteria
			// always agree on this flag. Every instance falls into one of two buckets.
			return mAutoGroupMembers.GetHashCode();
		}

		public static bool operator ==(VACriteria a, VACriteria b)
		{
			// The null checks come first so that == never calls Equals on a null left operand.
			if (ReferenceEquals(a, b)) return true;
			if (a is null || b is null) return false;
			return a.Equals(b);
		}

		public static bool operator !=(VACriteria a, VACriteria b)
		{
			return !(a == b);
		}

		/// <summary>
		/// Determines whether only the model parameters of the specified <see cref="object" /> are equal to those of this instance.
		/// </summary>
		/// <param name="other">The <see cref="VACriteria" /> to compare with this instance.</param>
		/// <returns><c>true</c> if the model parameters of the specified <see cref="object" /> are equal to those of this instance; otherwise, <c>false</c>.</returns>
		public bool ModelEqual(VACriteria other)
		{
			return other != null
				&& mStructureType == other.mStructureType
				&& mVerticalDirection == other.mVerticalDirection
				&& Equals(mNodalTolerance, other.mNodalTolerance)
				&& mBeamTopAtNodes == other.mBeamTopAtNodes
				&& mOffsetsAddStiffness == other.mOffsetsAddStiffness
				&& mIgnoreOffsets == other.mIgnoreOffsets
				&& Equals(mMaxElementArea, other.mMaxElementArea);
		}

		/// <summary>
		/// Determines whether only the load parameters of the specified <see cref="object" /> are equal to those of this instance.
		/// </summary>
		/// <param name="other">The <see cref="VACriteria" /> to compare with this instance.</param>
		/// <returns><c>true</c> if the load parameters of the specified <see cref="object" /> are equal to those of this instance; otherwise, <c>false</c>.</returns>
		public bool LoadEqual(VACriteria other)
		{
			// Wind and seismic criteria are compared with their own == operators.
			return other != null
				&& mRiskCategory == other.mRiskCategory
				&& mWindCriteria == other.mWindCriteria
				&& mSeismicCriteria == other.mSeismicCriteria;
		}

		/// <summary>
		/// Determines whether only the analysis parameters of the specified <see cref="object" /> are equal to those of this instance.
		/// </summary>
		/// <param name="other">The <see cref="VACriteria" /> to compare with this instance.</param>
		/// <returns><c>true</c> if the analysis parameters of the specified <see cref="object" /> are equal to those of this instance; otherwise, <c>false</c>.</returns>
		public bool AnalysisEqual(VACriteria other)
		{
			return other != null
				&& mAnalysisPerformance == other.mAnalysisPerformance
			    && mCustomPerformance == other.mCustomPerformance
				&& mStaticAnalysisMethod == other.mStaticAnalysisMethod
				&& Equals(mForceTolerance, other.mForceTolerance)
				&& Equals(mAbsoluteForceTolerance, other.mAbsoluteForceTolerance)
				&& Equals(mDisplacementTolerance, other.mDisplacementTolerance)
				&& mNonlinearIterationLimit == other.mNonlinearIterationLimit
				&& mLoadSteppingPoints == other.mLoadSteppingPoints
				&& mNeglectNonLinear == other.mNeglectNonLinear
				&& mReportPartiallyConverged == other.mReportPartiallyConverged
				&& mLockZeroStiffness == other.mLockZeroStiffness;
		}

		/// <summary>
		/// Determines whether only the design parameters of the specified <see cref="object" /> are equal to those of this instance.
		/// </summary>
		/// <param name="other">The <see cref="VACriteria" /> to compare with this instance.</param>
		/// <returns><c>true</c> if the design parameters of the specified <see cref="object" /> are equal to those of this instance; otherwise, <c>false</c>.</returns>
		public bool DesignEqual(VACriteria other)
		{
			return other != null
				&& mAutoGroupMembers == other.mAutoGroupMembers
				&& mAutoGroupPlates == other.mAutoGroupPlates
				&& mAutoStressChecks == other.mAutoStressChecks
				&& mEnableConnectionDesign == other.mEnableConnectionDesign
				&& mAutoConnections == other.mAutoConnections
				&& mMetricRebarSizes == other.mMetricRebarSizes
				&& mDesignExportType == other.mDesignExportType;
		}

		/// <summary>
		/// Doubles are compared through DoubleUtility instead of exact equality, so values that
		/// differ only by rounding count as equal. This private static overload is also why the
		/// Equals(double, double) calls above do not box their arguments.
		/// </summary>
		private static bool Equals(double a, double b)
		{
			return DoubleUtility.Equals(a, b);
		}
		#endregion Comparison
	}
}
