using System;
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.Engineering;
using IXRARIX.FEA.Load;
using IXRARIX.FEA.Model;

namespace IXRARIX.FEA.Engine
{
	/// <summary>
	/// The load vectors: the applied load vector v of a load case (nodal loads, settlements,
	/// member and plate loads as equivalent nodal loads, and self weight), its scaled copy for
	/// dynamic steps, the internal force vector K·d and the unbalanced load of an iteration.
	/// </summary>
	public class AnalysisLoadCalculations
	{
		private readonly AnalysisEngine theEngine;
		private double[] mLoadVector;
		private double[] mGravityVector;
		private double[] mScaledLoadVector;
		private double[] mInternalForces;
		private double[] mUnbalancedForces;
		private double mAppliedNorm;

		public AnalysisLoadCalculations(AnalysisEngine theEngine)
		{
			this.theEngine = theEngine;
		}

		private StructuralModel theModel => theEngine.theModel;

		public double[] v() => mLoadVector;

		/// <summary>
		/// The self-weight part of the last load vector, or null when the case has none.
		/// </summary>
		public double[] GravityV() => mGravityVector;

		public double[] scaledV() => mScaledLoadVector;

		public double[] UnbalancedF() => mUnbalancedForces;

		public void DoSetupLoadVector(StaticLoadCase lc, AnalysisNodeCalculations nc)
		{
			Check.NullCheck(lc);
			int count = nc.DofCount;
			mLoadVector = new double[count];
			mGravityVector = null;

			foreach (NodalLoad l in lc.NodalLoads.Concat(lc.NotionalLoads ?? Enumerable.Empty<NodalLoad>()))
			{
				int node = theModel.Index(l.Node);
				if (node < 0)
					continue;
				int eq = nc.id[node, (int)l.Direction];
				if (eq <= 0)
					continue;
				// A settlement is a motion of the support: its stiff spring is pushed by the
				// settlement, which moves the node by that amount.
				mLoadVector[eq - 1] += l.IsSettlement ? theEngine.InfiniteK * l.Magnitude : l.Magnitude;
			}

			foreach (MemberLoad ml in lc.MemberLoads)
			{
				theEngine.theProject.CheckStopFlag();
				AddMemberLoad(ml, nc, mLoadVector);
			}

			foreach (PlateLoad pl in lc.PlateLoads)
			{
				if (pl.Plate.EngineObject is AnalysisPlate ap)
				{
					double[] f = new double[24];
					ap.CalculateLoadVector(pl, f);
					ap.AssembleYourLoadVector(PlateNodes(pl.Plate), nc.id, mLoadVector, f);
				}
			}

			if (lc.IncludesSelfWeight)
			{
				mGravityVector = new double[count];
				foreach (Member m in theModel.Members)
				{
					if (!(m.EngineObject is AnalysisMember am))
						continue;
					var gravityLoads = new List<MemberLoad>();
					am.CreateGravityLoads(lc, gravityLoads);
					foreach (MemberLoad gl in gravityLoads)
						AddMemberLoad(gl, nc, mGravityVector);
				}
				foreach (Plate p in theModel.Plates)
				{
					if (p.EngineObject is AnalysisPlate ap)
					{
						double[] f = new double[24];
						ap.CreatePlateGravityLoads(lc, f);
						ap.AssembleYourLoadVector(PlateNodes(p), nc.id, mGravityVector, f);
					}
				}
				for (int i = 0; i < count; i++)
					mLoadVector[i] += mGravityVector[i];
			}
			mAppliedNorm = Norm(mLoadVector);
		}

		private void AddMemberLoad(MemberLoad ml, AnalysisNodeCalculations nc, double[] vector)
		{
			Member m = ml.Member;
			if (!(m.EngineObject is AnalysisMember am))
				return;
			double[] f = new double[12];
			am.CalculateLoadVector(ml, f, false);
			am.AssembleYourLoadVector(new[] { nc.NodeIndex(m.Node1, m), nc.NodeIndex(m.Node2, m) }, nc.id, vector, f);
		}

		private int[] PlateNodes(Plate p)
		{
			var nodes = new int[4];
			for (int l = 0; l < 4; l++)
				nodes[l] = p.Node(l) != null ? theModel.Index(p.Node(l)) : 0;
			return nodes;
		}

		public void CreateScaledLoadVector(int count)
		{
			mScaledLoadVector = new double[count];
		}

		/// <summary>
		/// The load vector times the time factor of a dynamic step.
		/// </summary>
		public void DoSetupScaledLoadVector(double scale, double[] d, AnalysisNodeCalculations nc, AnalysisStructureCalculations sc, StaticLoadCase lc)
		{
			int count = nc.DofCount;
			if (mScaledLoadVector == null || mScaledLoadVector.Length != count)
				mScaledLoadVector = new double[count];
			for (int i = 0; i < count; i++)
				mScaledLoadVector[i] = mLoadVector == null ? 0.0 : scale * mLoadVector[i];
		}

		/// <summary>
		/// Internal forces K·d of the current tangent stiffness; zero when d is null.
		/// </summary>
		public void DoSetupInternalForceVector(double[] d, AnalysisNodeCalculations nc, AnalysisStructureCalculations sc, StaticLoadCase lc, double scale)
		{
			mInternalForces = d == null ? new double[nc.DofCount] : sc.Multiply(d);
		}

		/// <summary>
		/// The part of the scaled load the internal forces do not balance.
		/// </summary>
		public void DoSetupUnbalancedLoadVector(double scale, double[] d, AnalysisNodeCalculations nc, AnalysisStructureCalculations sc, StaticLoadCase lc)
		{
			int count = nc.DofCount;
			mUnbalancedForces = new double[count];
			for (int i = 0; i < count; i++)
				mUnbalancedForces[i] = scale * mLoadVector[i] - (mInternalForces == null ? 0.0 : mInternalForces[i]);
		}

		public void ResetInternalForces()
		{
			if (mInternalForces != null)
				Array.Clear(mInternalForces, 0, mInternalForces.Length);
		}

		/// <summary>
		/// The unbalanced load relative to the applied load; absolute when nothing is applied.
		/// </summary>
		public double UnbalancedLoadNorm(AnalysisNodeCalculations nc)
		{
			double unbalanced = Norm(mUnbalancedForces);
			return mAppliedNorm > 0.0 ? unbalanced / mAppliedNorm : unbalanced;
		}

		private static double Norm(double[] x)
		{
			if (x == null)
				return 0.0;
			double s = 0.0;
			foreach (double value in x)
				s += value * value;
			return Math.Sqrt(s);
		}
	}
}
