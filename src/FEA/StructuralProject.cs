using System;
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Utility;
using IXRARIX.FEA.Engine;
using IXRARIX.FEA.Load;
using IXRARIX.FEA.Model;
using IXRARIX.FEA.Results.Database;
using IXRARIX.FEA.ShapeAnalysis;

namespace IXRARIX.FEA
{
	/// <summary>
	/// One finite-element analysis: the model, its load cases and criteria, and after
	/// PerformTheAnalysis its results. The callers build the model through theModel, add the load
	/// cases, run the analysis and read Results.
	/// </summary>
	public class StructuralProject
	{
		private readonly AnalysisCriteria mCriteria;
		private readonly StructuralModel mModel;
		private readonly TaskProgress mProgress;
		private readonly Action mCheckForCancel;
		private readonly bool mLockZeroStiffness;
		private readonly OneWayAction mLinearOneWayAction;
		private readonly List<StaticLoadCase> mStaticLoadCases = new List<StaticLoadCase>();
		private readonly List<ModeShapeCase> mModeShapeCases = new List<ModeShapeCase>();
		private readonly List<ResponseLoadCase> mResponseLoadCases = new List<ResponseLoadCase>();
		private readonly List<TimeHistoryLoadCase> mTimeHistoryLoadCases = new List<TimeHistoryLoadCase>();
		private readonly List<SuperpositionLoadCase> mSuperpositionCases = new List<SuperpositionLoadCase>();
		private readonly List<EnvelopeParent> mEnvelopeCases = new List<EnvelopeParent>();
		private readonly List<string> mAnalysisHistory = new List<string>();
		private readonly Dictionary<Plate, QuadBuilder> mTorsionalPlateResults = new Dictionary<Plate, QuadBuilder>();
		private MovingLoadManager mMovingLoadManager;
		private ResultsDatabase mResults;
		private double mTaskStart;
		private double mTaskRange = 1.0;
		private string mTaskMessage = string.Empty;

		/// <param name="lockZeroStiffness">Degrees of freedom that no element or support stiffens
		/// are locked instead of stopping the analysis as unstable.</param>
		/// <param name="linearOneWayAction">One-way springs and members with this action are solved
		/// in the linear analysis by taking out the ones that act the wrong way and solving again,
		/// until the set of acting elements settles; other one-way elements make the model
		/// nonlinear.</param>
		public StructuralProject(AnalysisCriteria criteria, StructureType structureType, TaskProgress progress, Action checkForCancel, bool lockZeroStiffness, OneWayAction linearOneWayAction)
		{
			Debugging.AssertObject(criteria, "criteria sent to StructuralProject");
			mCriteria = criteria;
			mProgress = progress;
			mCheckForCancel = checkForCancel;
			mLockZeroStiffness = lockZeroStiffness;
			mLinearOneWayAction = linearOneWayAction;
			mModel = new StructuralModel(this, structureType);
			mResults = new ResultsDatabase(mModel);
		}

		public StructuralModel theModel => mModel;

		public AnalysisCriteria Criteria => mCriteria;

		public ResultsDatabase Results => mResults;

		public bool LockZeroStiffness => mLockZeroStiffness;

		public OneWayAction LinearOneWayAction => mLinearOneWayAction;

		public List<StaticLoadCase> StaticLoadCases => mStaticLoadCases;

		public List<ModeShapeCase> ModeShapeCases => mModeShapeCases;

		public List<ResponseLoadCase> ResponseLoadCases => mResponseLoadCases;

		public List<TimeHistoryLoadCase> TimeHistoryLoadCases => mTimeHistoryLoadCases;

		public List<SuperpositionLoadCase> SuperpositionCases => mSuperpositionCases;

		public List<EnvelopeParent> EnvelopeCases => mEnvelopeCases;

		/// <summary>
		/// The static cases solved by load stepping: all of them when the model has nonlinear
		/// elements or geometric stiffness is wanted, except those carrying moving loads.
		/// </summary>
		public IEnumerable<StaticLoadCase> NonlinearLoadCases
		{
			get
			{
				if (!(mModel.HaveNonlinearElements || mCriteria.WantGeometricStiffness))
					return Enumerable.Empty<StaticLoadCase>();
				return mStaticLoadCases.Where(lc => !lc.HaveMovingLoads);
			}
		}

		public IEnumerable<StaticLoadCase> MovingLoadCases => mStaticLoadCases.Where(lc => lc.HaveMovingLoads);

		public bool HaveMovingLoads => mStaticLoadCases.Any(lc => lc.HaveMovingLoads);

		/// <summary>
		/// First-order results are made when the model is linear and only first order is asked.
		/// </summary>
		public bool FirstOrderResultsRequired => !mModel.HaveNonlinearElements && !mCriteria.WantGeometricStiffness;

		public MovingLoadManager theMovingLoadManager
		{
			get
			{
				mMovingLoadManager = mMovingLoadManager ?? new MovingLoadManager("Moving Loads", mModel);
				return mMovingLoadManager;
			}
		}

		public IReadOnlyList<string> AnalysisHistory => mAnalysisHistory;

		/// <summary>
		/// The section properties a torsion-shape analysis works on.
		/// </summary>
		public GruttmannSectionProperties CrossSectionProperties { get; set; }

		public void Add(LoadCase lc)
		{
			Debugging.AssertObject(lc, "load case sent to StructuralProject.Add");
			switch (lc)
			{
				case TimeHistoryLoadCase th: mTimeHistoryLoadCases.Add(th); break;
				case StaticLoadCase sc: mStaticLoadCases.Add(sc); break;
				case ModeShapeCase mc: mModeShapeCases.Add(mc); break;
				case ResponseLoadCase rc: mResponseLoadCases.Add(rc); break;
				case SuperpositionLoadCase spc: mSuperpositionCases.Add(spc); break;
				case EnvelopeParent ep: mEnvelopeCases.Add(ep); break;
				default: throw new IXRARIXException("Unknown load case type: " + lc.GetType().Name);
			}
		}

		/// <summary>
		/// Position of a static case among the static cases; the torsion-shape analysis solves its
		/// two cases in order and recovers different stresses from each.
		/// </summary>
		public int ShapeAnalysisIndex(StaticLoadCase lc)
		{
			return mStaticLoadCases.IndexOf(lc);
		}

		/// <summary>
		/// The stresses recovered on one plate of a torsion-shape analysis.
		/// </summary>
		public QuadBuilder GetTorsionalPlateResult(Plate p)
		{
			if (!mTorsionalPlateResults.TryGetValue(p, out QuadBuilder q))
			{
				q = new QuadBuilder(p);
				mTorsionalPlateResults.Add(p, q);
			}
			return q;
		}

		public IReadOnlyDictionary<Plate, QuadBuilder> TorsionalPlateResults => mTorsionalPlateResults;

		/// <summary>
		/// Runs the analysis. Earlier results are dropped first, so a project can run again after
		/// its loads change.
		/// </summary>
		public void PerformTheAnalysis()
		{
			mResults = new ResultsDatabase(mModel);
			mTorsionalPlateResults.Clear();
			AnalysisEngine engine = new AnalysisEngine(this);
			try
			{
				engine.PerformAnalysis();
			}
			finally
			{
				engine.CleanUp();
			}
			mResults.AnalysisInformation.Freeze();
		}

		/// <summary>
		/// The torsion-shape analysis of a cross-section meshed into plates: warping, St. Venant
		/// and flexural shear stresses under the shears Vy, Vz and torque T.
		/// </summary>
		public void PerformTheElasticitySolution(double Vy, double Vz, double T)
		{
			mResults = new ResultsDatabase(mModel);
			mTorsionalPlateResults.Clear();
			AnalysisEngine engine = new AnalysisEngine(this);
			int dofPerNode = EngineObject.DofPerNode;
			try
			{
				engine.PerformElasticitySolution(Vy, Vz, T);
			}
			finally
			{
				EngineObject.DofPerNode = dofPerNode;
				engine.CleanUp();
			}
		}

		/// <summary>
		/// Lets go of the results and torsion results once the caller has taken what it needs.
		/// </summary>
		public void CleanUp()
		{
			mResults = null;
			mTorsionalPlateResults.Clear();
		}

		public void AddAnalysisHistory(string history)
		{
			mAnalysisHistory.Add(history);
		}

		public void CheckStopFlag()
		{
			mCheckForCancel?.Invoke();
		}

		public void PutUpMessage(string message)
		{
			if (mProgress != null)
				mProgress.LogMessage = message;
		}

		public void PutUpMessage(string format, params object[] args)
		{
			PutUpMessage(string.Format(format, args));
		}

		/// <summary>
		/// Starts a task that takes the share range of the whole run from start on.
		/// </summary>
		public void ProgressEvent(string message, double start, double range)
		{
			mTaskStart = start;
			mTaskRange = range;
			mTaskMessage = message;
			ProgressEvent(message, start);
		}

		public void ProgressEvent(string message, double percent)
		{
			CheckStopFlag();
			mProgress?.ReportProgress(message, Math.Max(0.0, Math.Min(1.0, percent)));
		}

		public void ProgressEvent(string message)
		{
			ProgressEvent(message, mTaskStart);
		}

		/// <summary>
		/// Progress within the current task, as a fraction of it.
		/// </summary>
		public void PartialProgressEvent(string message, double percentage)
		{
			ProgressEvent(message, mTaskStart + percentage * mTaskRange);
		}

		public double ProgressTaskPercent => mTaskRange;

		public double ProgressTaskStartPercent => mTaskStart;
	}
}
