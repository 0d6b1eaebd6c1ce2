using System.Collections;
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.FEA.Load;
using IXRARIX.FEA.Model;
using IXRARIX.FEA.Results.Engine;

namespace IXRARIX.FEA.Results.Database
{
	/// <summary>
	/// Every result case of one analysis, in the order the engine made them, with the envelopes of
	/// moving-load, time-history, envelope and superposition cases, the warnings and the analysis
	/// information. Enumerating it gives each result case once, envelopes as their extremes.
	/// </summary>
	public class ResultsDatabase : IEnumerable<ResultCase>
	{
		private readonly StructuralModel mModel;
		private readonly List<ResultCase> mCases = new List<ResultCase>();
		private readonly Dictionary<LoadCase, EnvelopeResultCase> mEnvelopes = new Dictionary<LoadCase, EnvelopeResultCase>();
		private readonly List<string> mWarnings = new List<string>();
		private readonly AnalysisInformation mInformation = new AnalysisInformation();
		private bool mHavePartiallyConverged;

		public ResultsDatabase(StructuralModel model)
		{
			mModel = model;
		}

		public AnalysisInformation AnalysisInformation => mInformation;

		public IEnumerable<string> Warnings => mWarnings;

		/// <summary>
		/// True when some nonlinear case reached only part of its load.
		/// </summary>
		public bool HavePartiallyConverged => mHavePartiallyConverged;

		public void AddWarning(string warning)
		{
			mWarnings.Add(warning);
		}

		public void AddResultCase(ResultCase rc)
		{
			Debugging.AssertObject(rc, "result case sent to AddResultCase");
			if (!mCases.Contains(rc))
				mCases.Add(rc);
		}

		/// <summary>
		/// The result cases of one load case, in the order they were made.
		/// </summary>
		public IEnumerable<ResultCase> ResultCases(LoadCase owner)
		{
			return mCases.Where(rc => rc.Owner == owner);
		}

		public IEnumerable<ResultCase> Cases(LoadCase owner)
		{
			return ResultCases(owner);
		}

		public LinearStaticResultCase GetOrCreateLinearStaticCase(StaticLoadCase lc)
		{
			LinearStaticResultCase rc = mCases.OfType<LinearStaticResultCase>().FirstOrDefault(c => c.Owner == lc && !(c is MovingLoadStepCase));
			if (rc == null)
			{
				rc = new LinearStaticResultCase(lc);
				mCases.Add(rc);
			}
			return rc;
		}

		/// <summary>
		/// One case per load case, kind of solution and load scale.
		/// </summary>
		public NonlinearStaticResultCase GetOrCreateNonLinearStaticCase(StaticLoadCase lc, bool includesGeometricK, bool isAISCDirect, double scale)
		{
			NonlinearStaticResultCase rc = mCases.OfType<NonlinearStaticResultCase>().FirstOrDefault(c => c.Owner == lc && c.IncludesGeometricK == includesGeometricK && DoubleUtility.Equals(c.Scale, scale));
			if (rc == null)
			{
				rc = new NonlinearStaticResultCase(lc, includesGeometricK, isAISCDirect, scale);
				mCases.Add(rc);
			}
			return rc;
		}

		public TimeHistoryResultCase GetOrCreateTimeHistoryCase(TimeHistoryLoadCase lc, double time)
		{
			TimeHistoryResultCase rc = mCases.OfType<TimeHistoryResultCase>().FirstOrDefault(c => c.Owner == lc && DoubleUtility.Equals(c.Time, time));
			if (rc == null)
			{
				rc = new TimeHistoryResultCase(lc, time);
				mCases.Add(rc);
			}
			return rc;
		}

		public ModeShapeResultCase CreateModeShapeCase(ModeShapeCase mc, int mode)
		{
			ModeShapeResultCase rc = new ModeShapeResultCase(mc, mModel) { ModeShape = mode };
			mCases.Add(rc);
			return rc;
		}

		public EnvelopeResultCase GetOrCreateEnvelopeCase(LoadCase lc)
		{
			if (!mEnvelopes.TryGetValue(lc, out EnvelopeResultCase rc))
			{
				rc = new EnvelopeResultCase(lc, mModel);
				mEnvelopes.Add(lc, rc);
			}
			return rc;
		}

		/// <summary>
		/// Keeps, for each nonlinear load case and kind of solution, only the case at the largest
		/// load scale reached; a largest scale short of full load marks partial convergence.
		/// </summary>
		public void RemoveUnconverged()
		{
			var groups = mCases.OfType<NonlinearStaticResultCase>().GroupBy(c => (c.Owner, c.IncludesGeometricK)).ToList();
			foreach (var g in groups)
			{
				NonlinearStaticResultCase last = g.OrderBy(c => c.Scale).Last();
				foreach (NonlinearStaticResultCase c in g)
				{
					if (c != last)
						mCases.Remove(c);
				}
				if (last.Scale < 1.0 && !DoubleUtility.Equals(last.Scale, 1.0))
				{
					mHavePartiallyConverged = true;
					mWarnings.Add(string.Format("{0} reached only {1:P2} of its load.", last.Owner.ProductID, last.Scale));
				}
			}
		}

		public void SwitchSignConvention()
		{
			foreach (ResultCase rc in mCases)
			{
				rc.SwitchSignConvention();
			}
		}

		/// <summary>
		/// Bearing pressures for every case; the statics checks are made as each case is solved.
		/// </summary>
		public void FinishResultCaseCalculations(double taskPercent, double taskStartPercent, Cartesian verticalDirection)
		{
			foreach (ResultCase rc in mCases)
			{
				rc.FinishCalculations();
			}
		}

		/// <summary>
		/// Builds the envelope of every time-history case over its steps, the envelope cases over
		/// the results of the cases they include, and the superposition cases from their
		/// dependent cases.
		/// </summary>
		public void UpdateEngineSuperpositionAndEnvelopeCases(IEnumerable<EnvelopeParent> envelopeCases, IEnumerable<TimeHistoryLoadCase> timeHistoryCases, IEnumerable<SuperpositionLoadCase> superpositionCases)
		{
			foreach (TimeHistoryLoadCase th in timeHistoryCases)
			{
				EnvelopeResultCase envelope = GetOrCreateEnvelopeCase(th);
				foreach (ResultCase rc in ResultCases(th).ToList())
				{
					envelope.ExtractExtremes(rc);
				}
			}

			foreach (SuperpositionLoadCase spc in superpositionCases)
			{
				EnvelopeResultCase envelope = GetOrCreateEnvelopeCase(spc);
				foreach (DependentCase dc in spc.Cases)
				{
					foreach (ResultCase source in DependentResults(dc))
					{
						envelope.Superimpose(source, dc.Factor);
					}
				}
			}

			foreach (EnvelopeParent ep in envelopeCases)
			{
				EnvelopeResultCase envelope = GetOrCreateEnvelopeCase(ep);
				foreach (ResultCase rc in this.Where(rc => rc.Owner != null && rc.Owner != ep && ep.Include(rc.Owner)).ToList())
				{
					envelope.ExtractExtremes(rc);
				}
			}
		}

		private IEnumerable<ResultCase> DependentResults(DependentCase dc)
		{
			switch (dc.Type)
			{
				case SuperpositionCaseType.ServiceCase:
				case SuperpositionCaseType.FactoredCombination:
					bool firstOrder = dc.Method == StaticAnalysisMethod.FirstOrder;
					return mCases.Where(rc => rc.Owner != null && rc.Owner.ProductID == dc.CaseName && rc.ResultsType == ResultCaseType.Static
						&& (firstOrder ? rc is LinearStaticResultCase : rc is NonlinearStaticResultCase)).Take(1);
				case SuperpositionCaseType.DynamicResponse:
					return mCases.Where(rc => rc.Owner != null && rc.Owner.ProductID == dc.CaseName && rc.ResultsType == ResultCaseType.DynamicResponse);
				case SuperpositionCaseType.TimeHistoryTime:
					return mCases.OfType<TimeHistoryResultCase>().Where(rc => rc.Owner.ProductID == dc.CaseName && DoubleUtility.Equals(rc.Time, dc.Time));
				case SuperpositionCaseType.TimeHistoryEnvelope:
				case SuperpositionCaseType.MovingLoadEnvelope:
					return mEnvelopes.Where(kvp => kvp.Key.ProductID == dc.CaseName).SelectMany(kvp => kvp.Value.GetCases()).ToList();
			}
			return Enumerable.Empty<ResultCase>();
		}

		public IEnumerator<ResultCase> GetEnumerator()
		{
			return mCases.Concat(mEnvelopes.Values.SelectMany(e => e.GetCases())).GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
