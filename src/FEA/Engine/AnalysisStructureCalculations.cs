using System;
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.FEA.Load;
using IXRARIX.FEA.Model;
using IXRARIX.FEA.Results;
using IXRARIX.FEA.Results.Engine;

namespace IXRARIX.FEA.Engine
{
	/// <summary>
	/// The structure matrices and their solution. Stiffness and mass are assembled into the
	/// sparse pattern of the node calculations (SLOC), supports are stiff springs on their
	/// equations, and DoReduceStiffness factors the stiffness as L·D·Lᵀ in a row profile so that
	/// back-substitution gives displacements. The linear static solve repeats while one-way
	/// springs of the project's linear one-way action change between acting and lifted off.
	/// </summary>
	public class AnalysisStructureCalculations
	{
		/// <summary>
		/// Gravitational acceleration used to turn weights into masses (in/s², as the plate
		/// gravity loads assume).
		/// </summary>
		private const double Gravity = 386.4;

		private readonly AnalysisEngine theEngine;
		private matrixData mData;
		private int mDofs;
		private double[] mStiffness;
		private double[] mLinearStiffness;
		private double[] mMass;
		private double[] mSavedMass;
		private double[] mDiagonalMass;
		private double[] mSavedDiagonalMass;

		// Row profile L·D·Lᵀ factors: row i holds columns mFirst[i]..i from mRowStart[i], the
		// diagonal last.
		private int[] mFirst;
		private int[] mRowStart;
		private double[] mFactor;
		private bool mFactored;

		private readonly double mInfiniteK = 1.0e20;
		private readonly double mSemiInfiniteK = 1.0e12;

		/// <summary>
		/// The acting state of each one-way spring solved by lift-off iteration.
		/// </summary>
		private readonly Dictionary<Spring, bool> mLiftOffSprings = new Dictionary<Spring, bool>();

		public AnalysisStructureCalculations(AnalysisEngine theEngine)
		{
			this.theEngine = theEngine;
		}

		private StructuralModel theModel => theEngine.theModel;

		private StructuralProject theProject => theEngine.theProject;

		public double InfiniteK => mInfiniteK;

		public double SemiInfiniteK => mSemiInfiniteK;

		public int DegreesOfFreedom => mDofs;

		public int StiffnessMatrixSize => mStiffness?.Length ?? 0;

		public long SparseMemory => (long)StiffnessMatrixSize * sizeof(double) * 2;

		public long BandMemory => mFactor != null ? (long)mFactor.Length * sizeof(double) : ProfileSize() * sizeof(double);

		#region setup and assembly

		public void DoStructureSetup(AnalysisNodeCalculations nc)
		{
			mData = nc.MatrixData;
			mDofs = nc.DofCount;
			mStiffness = new double[nc.SparseCount];
			mLinearStiffness = null;
			mMass = new double[nc.SparseCount];
			mDiagonalMass = new double[mDofs + nc.SlaveCount + 1];
			mFactored = false;
			SetupProfile();
			mLiftOffSprings.Clear();
			foreach (Spring s in theModel.Springs.Where(s => s.IsNonlinear && s.OneWayAction == theProject.LinearOneWayAction))
				mLiftOffSprings.Add(s, true);
		}

		/// <summary>
		/// Members, plates, two-way springs, acting lift-off springs and the supports of the nodes.
		/// </summary>
		public void DoAssembleLinearStiffness(AnalysisNodeCalculations nc)
		{
			Array.Clear(mStiffness, 0, mStiffness.Length);
			foreach (Member m in theModel.Members)
			{
				theProject.CheckStopFlag();
				if (m.EngineObject != null && !m.RequiresNonlinearMatrices)
					m.EngineObject.AssembleYourStiffness(new[] { nc.NodeIndex(m.Node1, m), nc.NodeIndex(m.Node2, m) }, nc.id, mStiffness, mData, false);
			}
			foreach (Plate p in theModel.Plates)
			{
				theProject.CheckStopFlag();
				p.EngineObject?.AssembleYourStiffness(PlateNodes(p), nc.id, mStiffness, mData, false);
			}
			foreach (Spring s in theModel.Springs)
			{
				if (!s.IsNonlinear || (mLiftOffSprings.TryGetValue(s, out bool acting) && acting))
					AssembleSpring(s, nc);
			}
			AssembleSupports(nc);
			if (theProject.LockZeroStiffness)
				LockZeroStiffness();
			DoAssembleMass(nc, null, Cartesian.Z);
		}

		private void AssembleSpring(Spring s, AnalysisNodeCalculations nc)
		{
			AnalysisSpring.MakeSpringSupport(theEngine, s).AssembleYourStiffness(new[] { theModel.Index(s.Node) }, nc.id, mStiffness, mData, false);
		}

		private void AssembleSupports(AnalysisNodeCalculations nc)
		{
			for (int i = 0; i < theModel.Nodes.Count; i++)
			{
				Node n = theModel.Nodes[i];
				if (n.IsAllFree)
					continue;
				for (int dof = 0; dof < EngineObject.DofPerNode; dof++)
				{
					if (n.IsFixed((GlobalDOF)dof) && nc.id[i, dof] > 0)
						AnalysisSpring.MakeInfiniteSupport(theEngine, (GlobalDOF)dof).AssembleYourStiffness(new[] { i }, nc.id, mStiffness, mData, false);
				}
			}
		}

		/// <summary>
		/// Equations that nothing stiffens get a unit stiffness, so they stay at rest instead of
		/// making the structure singular.
		/// </summary>
		private void LockZeroStiffness()
		{
			int locked = 0;
			for (int eq = 1; eq <= mDofs; eq++)
			{
				int diag = mData.mSparseStarts[eq - 1] - 1;
				if (mStiffness[diag] == 0.0)
				{
					mStiffness[diag] = 1.0;
					locked++;
				}
			}
			theProject.Results.AnalysisInformation.DOFSThatWereLocked = locked;
		}

		private int[] PlateNodes(Plate p)
		{
			var nodes = new int[4];
			for (int l = 0; l < 4; l++)
				nodes[l] = p.Node(l) != null ? theModel.Index(p.Node(l)) : 0;
			return nodes;
		}

		public void DoSaveLinearStiffness()
		{
			mLinearStiffness = (double[])mStiffness.Clone();
			double max = 0.0, min = double.MaxValue;
			for (int eq = 1; eq <= mDofs; eq++)
			{
				double d = mStiffness[mData.mSparseStarts[eq - 1] - 1];
				if (d > 0 && d < mSemiInfiniteK)
				{
					max = Math.Max(max, d);
					min = Math.Min(min, d);
				}
			}
			theProject.Results.AnalysisInformation.MaximumStiffnessDiagonal = max;
			theProject.Results.AnalysisInformation.MinimumStiffnessDiagonal = min == double.MaxValue ? 0.0 : min;
		}

		public void DoReloadLinearStiffness()
		{
			if (mLinearStiffness != null)
				Array.Copy(mLinearStiffness, mStiffness, mStiffness.Length);
			mFactored = false;
		}

		/// <summary>
		/// Adds to the linear stiffness what depends on the displaced state d at load scale: the
		/// one-way springs and members that act, cables, members with nonlinear semi-rigid ends,
		/// and the geometric stiffness of the members when asked for.
		/// </summary>
		public void DoAssembleTangentStiffness(double[] d, AnalysisNodeCalculations nc, StaticLoadCase lc, double scale, int iter = 0, bool bIncludeGeometricStiffness = false)
		{
			mFactored = false;
			foreach (Spring s in theModel.Springs)
			{
				if (!s.IsNonlinear || mLiftOffSprings.ContainsKey(s))
					continue;
				// A one-way spring acts while it is pushed (compression-only) or pulled
				// (tension-only); the linear stiffness holds none of them.
				if (d == null || SpringActs(s, d, nc))
					AssembleSpring(s, nc);
			}
			foreach (Member m in theModel.Members)
			{
				theProject.CheckStopFlag();
				int[] nodes = { nc.NodeIndex(m.Node1, m), nc.NodeIndex(m.Node2, m) };
				double[] endDisp = new double[12];
				if (m.RequiresNonlinearMatrices)
				{
					var nlm = new NonlinearAnalysisMember(m, lc, scale, theEngine);
					if (d != null)
						nlm.AssembleYourDisplacementVector(nodes, nc.id, d, endDisp);
					var kFull = new double[12, 12];
					if (!nlm.CalculateNonlinearStiffness(endDisp, kFull))
						throw new FEAStopException("Member stiffness could not be formed.", ETTaskError.NONPOSITIVE_DEFINITE_STIFFNESS, m);
					AssembleFull(kFull, nodes, nc);
					continue;
				}
				if (!(m.EngineObject is AnalysisMember am) || d == null)
					continue;
				am.AssembleYourDisplacementVector(nodes, nc.id, d, endDisp);
				if (m.OneWayAction != OneWayAction.Normal && !am.IsActive(endDisp))
				{
					// An inactive one-way member takes its linear stiffness back out.
					TakeOut(am, nodes, nc);
					continue;
				}
				if (bIncludeGeometricStiffness && !m.IsARigidLink)
				{
					var s = new double[24];
					am.RecoverStresses(2, endDisp, s, lc.MemberLoads.Where(l => l.Member == m).ToList(), scale, false);
					var forces = new double[12];
					forces[0] = s[12];
					forces[3] = s[4];
					forces[4] = s[5];
					forces[5] = s[3];
					forces[10] = s[16];
					forces[11] = s[17];
					if (!am.CalculateGeometricStiffness(forces))
						throw new FEAStopException("Member " + m.ProductID + " has yielded under the direct analysis method.", ETTaskError.NONPOSITIVE_DEFINITE_STIFFNESS, m);
					am.AssembleYourStiffness(nodes, nc.id, mStiffness, mData, true);
				}
			}
			foreach (Cable c in theModel.Cables)
			{
				int[] nodes = { theModel.Index(c.Node1), theModel.Index(c.Node2) };
				var ac = new AnalysisCable(theEngine, c);
				double[] endDisp = new double[12];
				if (d != null)
					ac.AssembleYourDisplacementVector(nodes, nc.id, d, endDisp);
				var kFull = new double[12, 12];
				if (ac.CalculateNonlinearStiffness(endDisp, kFull))
					AssembleFull(kFull, nodes, nc);
			}
		}

		private void TakeOut(AnalysisMember am, int[] nodes, AnalysisNodeCalculations nc)
		{
			var temp = new double[mStiffness.Length];
			am.AssembleYourStiffness(nodes, nc.id, temp, mData, false);
			for (int i = 0; i < temp.Length; i++)
				mStiffness[i] -= temp[i];
		}

		private void AssembleFull(double[,] k, int[] nodes, AnalysisNodeCalculations nc)
		{
			var eqs = new int[12];
			for (int n = 0; n < 2; n++)
				for (int dof = 0; dof < 6; dof++)
					eqs[n * 6 + dof] = nc.id[nodes[n], dof];
			for (int i = 0; i < 12; i++)
			{
				for (int j = i; j < 12; j++)
				{
					int a = eqs[i], b = eqs[j];
					if (a > 0 && b > 0)
						mStiffness[GlobalMembersEngObj.SLOC(Math.Max(a, b), Math.Min(a, b), mData)] += (a == b && i != j) ? 2.0 * k[i, j] : k[i, j];
				}
			}
		}

		/// <summary>
		/// Compression-only springs act when the node moves along the spring direction (which
		/// shortens it), tension-only springs when it moves against it.
		/// </summary>
		private bool SpringActs(Spring s, double[] d, AnalysisNodeCalculations nc)
		{
			double along = SpringDisplacement(s, d, nc);
			return s.OneWayAction == OneWayAction.CompressionOnly ? along > 0.0 : along < 0.0;
		}

		private double SpringDisplacement(Spring s, double[] d, AnalysisNodeCalculations nc)
		{
			int node = theModel.Index(s.Node);
			int start = s.Type == DOFType.Translation ? 0 : 3;
			double along = 0.0;
			for (int k = 0; k < 3; k++)
			{
				int eq = nc.id[node, start + k];
				if (eq > 0)
					along += d[eq - 1] * s.Cosine((Cartesian)k);
			}
			return along;
		}

		#endregion

		#region mass

		/// <summary>
		/// Element masses, node masses, and the mass of the loads of the named mass case acting in
		/// massDirection, lumped on the translations of their nodes.
		/// </summary>
		public void DoAssembleMass(AnalysisNodeCalculations nc, string massCase, Cartesian massDirection)
		{
			Array.Clear(mMass, 0, mMass.Length);
			Array.Clear(mDiagonalMass, 0, mDiagonalMass.Length);
			foreach (Member m in theModel.Members)
			{
				if (m.EngineObject is AnalysisMember am && !m.IsARigidLink)
					am.AssembleYourMass(new[] { nc.NodeIndex(m.Node1, m), nc.NodeIndex(m.Node2, m) }, nc.id, mMass, mData, mDiagonalMass);
			}
			foreach (Plate p in theModel.Plates)
			{
				if (p.EngineObject is AnalysisPlate ap)
					ap.AssembleYourMass(PlateNodes(p), nc.id, mMass, mData, mDiagonalMass);
			}
			for (int i = 0; i < theModel.Nodes.Count; i++)
			{
				Node n = theModel.Nodes[i];
				for (int dof = 0; dof < 6; dof++)
					AddLumpedMass(nc.id[i, dof], dof < 3 ? n.TranslationalMass : n.RotationalMass);
			}
			StaticLoadCase lc = massCase == null ? null : theProject.StaticLoadCases.FirstOrDefault(c => c.ProductID == massCase);
			if (lc != null)
			{
				foreach (NodalLoad l in lc.NodalLoads.Where(l => l.IsForce && l.Direction == IXRARIX.Core.Engineering.DegreesOfFreedom.CartesianToGlobalDOF(massDirection)))
				{
					int node = theModel.Index(l.Node);
					for (int dof = 0; dof < 3; dof++)
						AddLumpedMass(nc.id[node, dof], Math.Abs(l.Magnitude) / Gravity);
				}
			}
		}

		private void AddLumpedMass(int eq, double mass)
		{
			if (eq <= 0 || mass == 0.0)
				return;
			mMass[mData.mSparseStarts[eq - 1] - 1] += mass;
			mDiagonalMass[eq - 1] += mass;
		}

		public void DoSaveMass()
		{
			mSavedMass = (double[])mMass.Clone();
			mSavedDiagonalMass = (double[])mDiagonalMass.Clone();
		}

		public void DoReloadMass()
		{
			if (mSavedMass != null)
			{
				Array.Copy(mSavedMass, mMass, mMass.Length);
				Array.Copy(mSavedDiagonalMass, mDiagonalMass, mDiagonalMass.Length);
			}
		}

		/// <summary>
		/// The diagonal of the mass matrix at a 1-based equation.
		/// </summary>
		public double DiagonalMass(int eq)
		{
			return mMass[mData.mSparseStarts[eq - 1] - 1];
		}

		/// <summary>
		/// The diagonal of the (unfactored) stiffness at a 1-based equation.
		/// </summary>
		public double DiagonalStiffness(int eq)
		{
			double[] k = mLinearStiffness ?? mStiffness;
			return k[mData.mSparseStarts[eq - 1] - 1];
		}

		#endregion

		#region factoring and solving

		private long ProfileSize()
		{
			if (mFirst == null)
				return 0;
			long size = 0;
			for (int i = 0; i < mDofs; i++)
				size += i - mFirst[i] + 1;
			return size;
		}

		/// <summary>
		/// The row profile of the sparse pattern: the first column that row i couples to.
		/// </summary>
		private void SetupProfile()
		{
			mFirst = new int[mDofs];
			for (int i = 0; i < mDofs; i++)
				mFirst[i] = i;
			for (int c = 1; c <= mDofs; c++)
			{
				for (int n = mData.mSparseStarts[c - 1] + 1; n < mData.mSparseStarts[c]; n++)
				{
					int r = mData.mSparseColumns[n - 1] - 1;
					mFirst[r] = Math.Min(mFirst[r], c - 1);
				}
			}
			mRowStart = new int[mDofs + 1];
			for (int i = 0; i < mDofs; i++)
				mRowStart[i + 1] = mRowStart[i] + (i - mFirst[i] + 1);
			mFactor = null;
		}

		private double Profile(int row, int col) => mFactor[mRowStart[row] + col - mFirst[row]];

		/// <summary>
		/// Factors the current stiffness as L·D·Lᵀ. A pivot that is not positive, or that lost
		/// all but 1e-12 of its diagonal, means the structure is unstable: with forEigenvalues the
		/// method returns true so that the mode shapes can show the mechanism; otherwise it stops
		/// the analysis naming the node and direction.
		/// </summary>
		public bool DoReduceStiffness(AnalysisNodeCalculations nc, string caseName, bool forEigenvalues)
		{
			if (mFactor == null)
				mFactor = new double[mRowStart[mDofs]];
			Array.Clear(mFactor, 0, mFactor.Length);
			for (int c = 1; c <= mDofs; c++)
			{
				for (int n = mData.mSparseStarts[c - 1]; n < mData.mSparseStarts[c]; n++)
				{
					int r = mData.mSparseColumns[n - 1] - 1;
					mFactor[mRowStart[r] + (c - 1) - mFirst[r]] += mStiffness[n - 1];
				}
			}

			for (int i = 0; i < mDofs; i++)
			{
				if ((i & 255) == 0)
					theProject.CheckStopFlag();
				int fi = mFirst[i];
				int rowI = mRowStart[i] - fi;
				// g[j] = L[i,j]·D[j], built left to right.
				for (int j = fi; j < i; j++)
				{
					int fj = mFirst[j];
					int rowJ = mRowStart[j] - fj;
					int k0 = Math.Max(fi, fj);
					double sum = mFactor[rowI + j];
					for (int k = k0; k < j; k++)
						sum -= mFactor[rowI + k] * mFactor[rowJ + k];
					mFactor[rowI + j] = sum;
				}
				double diagonal = mFactor[rowI + i];
				double original = diagonal;
				for (int j = fi; j < i; j++)
				{
					double g = mFactor[rowI + j];
					double l = g / mFactor[mRowStart[j] - mFirst[j] + j];
					mFactor[rowI + j] = l;
					diagonal -= g * l;
				}
				if (!(diagonal > 0.0) || diagonal <= Math.Abs(original) * 1.0e-12)
				{
					mFactored = false;
					if (forEigenvalues)
						return true;
					throw Unstable(nc, i, caseName);
				}
				mFactor[rowI + i] = diagonal;
			}
			mFactored = true;
			return false;
		}

		private FEAStopException Unstable(AnalysisNodeCalculations nc, int equation, string caseName)
		{
			Node n = nc.FEANode(nc.EquationNode(equation));
			var e = new FEAStopException("The model is unstable: the stiffness matrix is not positive definite.", ETTaskError.NONPOSITIVE_DEFINITE_STIFFNESS, n);
			e.AddErrorDetail("Node {0} is free to move in {1}.", n.ProductID, (GlobalDOF)nc.EquationDof(equation));
			if (!string.IsNullOrEmpty(caseName))
				e.AddErrorDetail("Load Case: {0}", caseName);
			return e;
		}

		/// <summary>
		/// Solves K·x = f with the factors, replacing f by x.
		/// </summary>
		public void DoBackSubstitute(double[] f)
		{
			Check.ConditionCheck(mFactored);
			for (int i = 0; i < mDofs; i++)
			{
				int fi = mFirst[i];
				int rowI = mRowStart[i] - fi;
				double sum = f[i];
				for (int k = fi; k < i; k++)
					sum -= mFactor[rowI + k] * f[k];
				f[i] = sum;
			}
			for (int i = 0; i < mDofs; i++)
				f[i] /= mFactor[mRowStart[i] - mFirst[i] + i];
			for (int i = mDofs - 1; i >= 0; i--)
			{
				int fi = mFirst[i];
				int rowI = mRowStart[i] - fi;
				double x = f[i];
				for (int k = fi; k < i; k++)
					f[k] -= mFactor[rowI + k] * x;
			}
		}

		public bool TryDoBackSubstitute(double[] f)
		{
			if (!mFactored)
				return false;
			DoBackSubstitute(f);
			return f.Take(mDofs).All(x => !double.IsNaN(x) && !double.IsInfinity(x));
		}

		/// <summary>
		/// K·x with the current (unfactored) stiffness.
		/// </summary>
		public double[] Multiply(double[] x)
		{
			var y = new double[mDofs];
			for (int c = 1; c <= mDofs; c++)
			{
				int diag = mData.mSparseStarts[c - 1];
				y[c - 1] += mStiffness[diag - 1] * x[c - 1];
				for (int n = diag + 1; n < mData.mSparseStarts[c]; n++)
				{
					int r = mData.mSparseColumns[n - 1];
					y[r - 1] += mStiffness[n - 1] * x[c - 1];
					y[c - 1] += mStiffness[n - 1] * x[r - 1];
				}
			}
			return y;
		}

		private double[] MultiplyMass(double[] x)
		{
			var y = new double[mDofs];
			for (int c = 1; c <= mDofs; c++)
			{
				int diag = mData.mSparseStarts[c - 1];
				y[c - 1] += mMass[diag - 1] * x[c - 1];
				for (int n = diag + 1; n < mData.mSparseStarts[c]; n++)
				{
					int r = mData.mSparseColumns[n - 1];
					y[r - 1] += mMass[n - 1] * x[c - 1];
					y[c - 1] += mMass[n - 1] * x[r - 1];
				}
			}
			return y;
		}

		/// <summary>
		/// The linear static solution of one load case: v holds the load vector on entry and the
		/// displacements on return. Lift-off springs start acting; after each solve every one of
		/// them acts again exactly when the node moves into it, and the structure is solved again
		/// until none changes.
		/// </summary>
		public void DoSolveForDisplacements(double[] v, AnalysisNodeCalculations nc, AnalysisElementCalculations ec, ResultCase rc, StaticLoadCase lc)
		{
			double[] load = (double[])v.Clone();
			if (mLiftOffSprings.Values.Any(acting => !acting))
			{
				foreach (Spring s in mLiftOffSprings.Keys.ToList())
					mLiftOffSprings[s] = true;
				Reassemble(nc, lc.ProductID);
			}
			if (!mFactored)
				DoReduceStiffness(nc, lc.ProductID, false);

			int iteration = 0;
			while (true)
			{
				Array.Copy(load, v, mDofs);
				DoBackSubstitute(v);
				bool changed = false;
				foreach (Spring s in mLiftOffSprings.Keys.ToList())
				{
					bool acts = SpringActs(s, v, nc);
					if (acts != mLiftOffSprings[s])
					{
						mLiftOffSprings[s] = acts;
						changed = true;
					}
				}
				if (!changed)
					break;
				if (++iteration > theProject.Criteria.IterationLimit)
				{
					var e = new FEAStopException("The one-way supports did not settle into acting and lifted-off sets.", ETTaskError.CONVERGENCE_FAILED, null);
					e.AddErrorDetail("Failed Load Case: {0}", lc.ProductID);
					throw e;
				}
				theEngine.PutUpMessage("Case {0}: one-way springs changed, solving again (iteration {1}).", lc.ProductID, iteration);
				Reassemble(nc, lc.ProductID);
			}

			SetUpStatics(load, v, nc, rc, lc);
			SetUpDisplacements(v, nc, rc);
			ec.DoRecoverDisplacements(v, nc, rc);
			SetUpReactions(v, nc, rc, null, lc);
		}

		private void Reassemble(AnalysisNodeCalculations nc, string caseName)
		{
			DoAssembleLinearStiffness(nc);
			DoSaveLinearStiffness();
			DoReduceStiffness(nc, caseName, false);
		}

		#endregion

		#region results

		/// <summary>
		/// Displacements of the free directions of every node.
		/// </summary>
		public void SetUpDisplacements(double[] d, AnalysisNodeCalculations nc, ResultCase rc)
		{
			for (int i = 0; i < theModel.Nodes.Count; i++)
			{
				Node n = theModel.Nodes[i];
				NodalResult r = rc.GetOrAddResult(n);
				for (int dof = 0; dof < 6; dof++)
				{
					int eq = nc.id[i, dof];
					if (eq > 0 && n.IsFree((GlobalDOF)dof))
						r.SetRawResult(d[eq - 1], (GlobalDOF)dof);
				}
			}
		}

		/// <summary>
		/// The reaction of each supported direction: the force of its support spring on the
		/// structure.
		/// </summary>
		public void SetUpReactions(double[] d, AnalysisNodeCalculations nc, ResultCase rc, double[] v, StaticLoadCase lc)
		{
			for (int i = 0; i < theModel.Nodes.Count; i++)
			{
				Node n = theModel.Nodes[i];
				if (n.IsAllFree)
					continue;
				NodalResult r = rc.GetOrAddResult(n);
				for (int dof = 0; dof < 6; dof++)
				{
					int eq = nc.id[i, dof];
					if (eq > 0 && n.IsFixed((GlobalDOF)dof))
						r.SetRawResult(-mInfiniteK * d[eq - 1], (GlobalDOF)dof);
				}
			}
		}

		public void SetUpDynamicNodalResults(double[] velocity, double[] acceleration, AnalysisNodeCalculations nc, ResultCase rc)
		{
			if (!(rc is TimeHistoryResultCase th))
				return;
			for (int i = 0; i < theModel.Nodes.Count; i++)
			{
				DynamicNodalResult r = th.MakeDynamicResult(theModel.Nodes[i]);
				var dv = new double[6];
				var da = new double[6];
				for (int dof = 0; dof < 6; dof++)
				{
					int eq = nc.id[i, dof];
					if (eq > 0)
					{
						dv[dof] = velocity[eq - 1] - r.Velocity((GlobalDOF)dof);
						da[dof] = acceleration[eq - 1] - r.Acceleration((GlobalDOF)dof);
					}
				}
				r.IncrementVelocities(dv);
				r.IncrementAccelerations(da);
			}
		}

		/// <summary>
		/// The applied load sums from the load vector, the self weight from the gravity loads,
		/// and the support sums, kept on the case for its statics check.
		/// </summary>
		private void SetUpStatics(double[] load, double[] d, AnalysisNodeCalculations nc, ResultCase rc, StaticLoadCase lc)
		{
			rc.StaticsCheck = null;
			double[] applied = Resultant(load, nc);
			double[] gravity = theEngine.GravityLoadVector;
			if (gravity != null && lc.IncludesSelfWeight)
			{
				double[] w = Resultant(gravity, nc);
				rc.SelfWeight = new ImmutableVector(w[0], w[1], w[2]);
				double wz = w[2], wy = w[1], wx = w[0];
				// The line of action through the weight: moments M = r × W solved for the point in
				// the plane normal to the dominant weight component.
				if (Math.Abs(wz) >= Math.Abs(wx) && Math.Abs(wz) >= Math.Abs(wy) && wz != 0.0)
					rc.SelfWeightLocation = new ImmutablePoint3D(-w[4] / wz, w[3] / wz, 0.0);
				else if (Math.Abs(wy) >= Math.Abs(wx) && wy != 0.0)
					rc.SelfWeightLocation = new ImmutablePoint3D(w[5] / wy, 0.0, -w[3] / wy);
				else if (wx != 0.0)
					rc.SelfWeightLocation = new ImmutablePoint3D(0.0, -w[5] / wx, w[4] / wx);
			}
			rc.AppliedLoads = applied;
		}

		/// <summary>
		/// Force and moment (about the origin) sums of a vector over the equations.
		/// </summary>
		internal double[] Resultant(double[] vector, AnalysisNodeCalculations nc)
		{
			var sums = new double[6];
			for (int eq = 0; eq < mDofs; eq++)
			{
				Node n = nc.FEANode(nc.EquationNode(eq));
				int dof = nc.EquationDof(eq);
				double f = vector[eq];
				if (f == 0.0)
					continue;
				sums[dof] += f;
				switch (dof)
				{
					case 0: sums[4] += n.Z * f; sums[5] -= n.Y * f; break;
					case 1: sums[3] -= n.Z * f; sums[5] += n.X * f; break;
					case 2: sums[3] += n.Y * f; sums[4] -= n.X * f; break;
				}
			}
			return sums;
		}

		/// <summary>
		/// Displacements relative to the ground: the mean motion of the supported directions is
		/// taken off every equation of the same direction.
		/// </summary>
		public void RemoveBaseMotion(double[] a, double[] relative, AnalysisNodeCalculations nc)
		{
			var sum = new double[6];
			var count = new int[6];
			for (int i = 0; i < theModel.Nodes.Count; i++)
			{
				Node n = theModel.Nodes[i];
				for (int dof = 0; dof < 3; dof++)
				{
					int eq = nc.id[i, dof];
					if (eq > 0 && n.IsFixed((GlobalDOF)dof))
					{
						sum[dof] += a[eq - 1];
						count[dof]++;
					}
				}
			}
			for (int eq = 0; eq < mDofs; eq++)
			{
				int dof = nc.EquationDof(eq);
				relative[eq] = a[eq] - (count[dof] > 0 ? sum[dof] / count[dof] : 0.0);
			}
		}

		#endregion

		#region Newmark integration

		/// <summary>
		/// K̂ = (1 + bb·delta)·K + aa·M, with stiffness-proportional damping C = delta·K.
		/// </summary>
		public void DoFormNewmarkEffectiveStiffness(double bb, double aa, double delta)
		{
			for (int i = 0; i < mStiffness.Length; i++)
				mStiffness[i] = (1.0 + bb * delta) * mStiffness[i] + aa * mMass[i];
			mFactored = false;
		}

		/// <summary>
		/// F̂ = F + M·(aa·u + cc·u' + dd·u'') + C·(bb·u + ee·u' + ff·u''), with C = delta·K, into
		/// result.
		/// </summary>
		public void DoCalculateNewmarkEffectiveLoadVector(double[] f, double aa, double cc, double dd, double bb, double ee, double ff,
			double[] u, double[] velocity, double[] acceleration, double delta, double[] result)
		{
			var m = new double[mDofs];
			var c = new double[mDofs];
			for (int i = 0; i < mDofs; i++)
			{
				m[i] = aa * u[i] + cc * velocity[i] + dd * acceleration[i];
				c[i] = bb * u[i] + ee * velocity[i] + ff * acceleration[i];
			}
			double[] mm = MultiplyMass(m);
			double[] kc = delta != 0.0 ? Multiply(c) : new double[mDofs];
			for (int i = 0; i < mDofs; i++)
				result[i] = f[i] + mm[i] + delta * kc[i];
		}

		#endregion

		#region modes

		/// <summary>
		/// Subspace iteration for the lowest modes of K·φ = ω²·M·φ of each mode shape case, each
		/// mode normalised to unit modal mass, with participation and effective modal mass per
		/// direction.
		/// </summary>
		public void DoModeShapes(AnalysisNodeCalculations nc, AnalysisElementCalculations ec, AnalysisStructureCalculations sc, bool hasUnstableMode)
		{
			if (hasUnstableMode)
				return;
			foreach (ModeShapeCase mc in theProject.ModeShapeCases)
			{
				DoAssembleMass(nc, mc.MassCase, mc.MassDirection);
				int modes = Math.Min(mc.Modes, mDofs);
				if (modes < 1)
					continue;
				int q = Math.Min(mDofs, Math.Max(2 * modes, modes + 8));
				var x = new double[q][];
				var rnd = new Random(1);
				for (int j = 0; j < q; j++)
				{
					x[j] = new double[mDofs];
					for (int i = 0; i < mDofs; i++)
						x[j][i] = j == 0 ? mDiagonalMass[i] : mDiagonalMass[i] * rnd.NextDouble();
				}
				double[] lambda = null;
				double[][] phi = null;
				for (int iter = 0; iter < 40; iter++)
				{
					theProject.CheckStopFlag();
					var xbar = new double[q][];
					for (int j = 0; j < q; j++)
					{
						xbar[j] = MultiplyMass(x[j]);
						DoBackSubstitute(xbar[j]);
					}
					var kr = new double[q, q];
					var mr = new double[q, q];
					var kx = new double[q][];
					var mx = new double[q][];
					for (int j = 0; j < q; j++)
					{
						kx[j] = Multiply(xbar[j]);
						mx[j] = MultiplyMass(xbar[j]);
					}
					for (int a = 0; a < q; a++)
						for (int b = 0; b < q; b++)
						{
							kr[a, b] = Dot(xbar[a], kx[b]);
							mr[a, b] = Dot(xbar[a], mx[b]);
						}
					GeneralizedJacobi(kr, mr, out double[] eig, out double[,] vec);
					var next = new double[q][];
					for (int j = 0; j < q; j++)
					{
						next[j] = new double[mDofs];
						for (int a = 0; a < q; a++)
							for (int i = 0; i < mDofs; i++)
								next[j][i] += xbar[a][i] * vec[a, j];
					}
					bool converged = lambda != null && Enumerable.Range(0, modes).All(j => Math.Abs(eig[j] - lambda[j]) <= 1.0e-8 * Math.Abs(eig[j]));
					lambda = eig;
					x = next;
					phi = next;
					if (converged)
						break;
				}
				if (phi == null)
					continue;
				for (int j = 0; j < modes; j++)
				{
					double[] mode = phi[j];
					double modalMass = Dot(mode, MultiplyMass(mode));
					if (modalMass <= 0.0)
						continue;
					double scale = 1.0 / Math.Sqrt(modalMass);
					for (int i = 0; i < mDofs; i++)
						mode[i] *= scale;
					ModeShapeResultCase rc = theProject.Results.CreateModeShapeCase(mc, j + 1);
					rc.Frequency = Math.Sqrt(Math.Max(lambda[j], 0.0)) / (2.0 * Math.PI);
					double[] mphi = MultiplyMass(mode);
					var gamma = new double[3];
					foreach (Cartesian dir in new[] { Cartesian.X, Cartesian.Y, Cartesian.Z })
					{
						double g = 0.0, total = 0.0;
						for (int i = 0; i < mDofs; i++)
						{
							if (nc.EquationDof(i) == (int)dir)
							{
								g += mphi[i];
								total += mDiagonalMass[i];
							}
						}
						gamma[(int)dir] = g;
						rc.ModalMass(dir, g * g);
						rc.Participation(dir, total > 0 ? g * g / total : 0.0);
					}
					rc.SetRawDisplacements(mDofs, mode, gamma[0], gamma[1], gamma[2]);
					SetUpDisplacements(mode, nc, rc);
					ec.DoRecoverDisplacements(mode, nc, rc);
					SetUpReactions(mode, nc, rc, null, null);
					ec.DoRecoverModalStresses(mode, nc, rc, mc);
				}
				DoAssembleMass(nc, null, Cartesian.Z);
			}
		}

		private static double Dot(double[] a, double[] b)
		{
			double s = 0.0;
			for (int i = 0; i < a.Length; i++)
				s += a[i] * b[i];
			return s;
		}

		/// <summary>
		/// Solves the small problem K·v = λ·M·v by Cholesky reduction to a symmetric problem and
		/// cyclic Jacobi rotations; eigenvalues ascending, vectors M-orthonormal.
		/// </summary>
		private static void GeneralizedJacobi(double[,] k, double[,] m, out double[] eig, out double[,] vec)
		{
			int n = k.GetLength(0);
			var l = new double[n, n];
			for (int i = 0; i < n; i++)
			{
				for (int j = 0; j <= i; j++)
				{
					double s = m[i, j];
					for (int p = 0; p < j; p++)
						s -= l[i, p] * l[j, p];
					l[i, j] = i == j ? Math.Sqrt(Math.Max(s, 1.0e-300)) : s / l[j, j];
				}
			}
			var linv = new double[n, n];
			for (int i = 0; i < n; i++)
			{
				linv[i, i] = 1.0 / l[i, i];
				for (int j = 0; j < i; j++)
				{
					double s = 0.0;
					for (int p = j; p < i; p++)
						s -= l[i, p] * linv[p, j];
					linv[i, j] = s / l[i, i];
				}
			}
			var a = new double[n, n];
			for (int i = 0; i < n; i++)
				for (int j = 0; j < n; j++)
				{
					double s = 0.0;
					for (int p = 0; p < n; p++)
						for (int r = 0; r < n; r++)
							s += linv[i, p] * k[p, r] * linv[j, r];
					a[i, j] = s;
				}
			var v = new double[n, n];
			for (int i = 0; i < n; i++)
				v[i, i] = 1.0;
			for (int sweep = 0; sweep < 100; sweep++)
			{
				double off = 0.0;
				for (int p = 0; p < n; p++)
					for (int r = p + 1; r < n; r++)
						off += a[p, r] * a[p, r];
				if (off < 1.0e-30)
					break;
				for (int p = 0; p < n; p++)
				{
					for (int r = p + 1; r < n; r++)
					{
						if (Math.Abs(a[p, r]) < 1.0e-300)
							continue;
						double theta = (a[r, r] - a[p, p]) / (2.0 * a[p, r]);
						double t = Math.Sign(theta == 0 ? 1.0 : theta) / (Math.Abs(theta) + Math.Sqrt(theta * theta + 1.0));
						double c = 1.0 / Math.Sqrt(t * t + 1.0), s = t * c;
						for (int i = 0; i < n; i++)
						{
							double aip = a[i, p], air = a[i, r];
							a[i, p] = c * aip - s * air;
							a[i, r] = s * aip + c * air;
						}
						for (int i = 0; i < n; i++)
						{
							double api = a[p, i], ari = a[r, i];
							a[p, i] = c * api - s * ari;
							a[r, i] = s * api + c * ari;
						}
						for (int i = 0; i < n; i++)
						{
							double vip = v[i, p], vir = v[i, r];
							v[i, p] = c * vip - s * vir;
							v[i, r] = s * vip + c * vir;
						}
					}
				}
			}
			int[] order = Enumerable.Range(0, n).OrderBy(i => a[i, i]).ToArray();
			eig = order.Select(i => a[i, i]).ToArray();
			vec = new double[n, n];
			for (int j = 0; j < n; j++)
				for (int i = 0; i < n; i++)
				{
					double s = 0.0;
					for (int p = 0; p < n; p++)
						s += linv[p, i] * v[p, order[j]];
					vec[i, j] = s;
				}
		}

		/// <summary>
		/// Response spectrum superposition: each mode's response to the spectral acceleration of
		/// its period, scaled by its participation in the case's directions, combined by the
		/// square root of the sum of squares at each displacement; forces follow from the
		/// combined displacements.
		/// </summary>
		public void DoModalSuperpositionAnalysis(ResponseLoadCase rlc, double[] dir, AnalysisNodeCalculations nc, AnalysisElementCalculations ec)
		{
			var combined = new double[mDofs];
			var responseFactors = new List<ImmutablePoint3D>();
			foreach (ModeShapeResultCase mode in theProject.Results.ResultCases(rlc.ModeShapeCase).OfType<ModeShapeResultCase>())
			{
				double[] phi = mode.GetRawDisplacements();
				if (phi == null || mode.Frequency <= 0.0)
				{
					// the mode adds nothing, but keeps its place in the per-mode factors
					responseFactors.Add(new ImmutablePoint3D(0, 0, 0));
					continue;
				}
				double omega = 2.0 * Math.PI * mode.Frequency;
				double sa = rlc.Spectra.DataAtPeriod(1.0 / mode.Frequency);
				double factor = 0.0;
				foreach (Cartesian c in new[] { Cartesian.X, Cartesian.Y, Cartesian.Z })
					factor += dir[(int)c] * mode.GetRawParticipation(c);
				responseFactors.Add(new ImmutablePoint3D(dir[(int)Cartesian.X] * mode.GetRawParticipation(Cartesian.X) * sa,
					dir[(int)Cartesian.Y] * mode.GetRawParticipation(Cartesian.Y) * sa,
					dir[(int)Cartesian.Z] * mode.GetRawParticipation(Cartesian.Z) * sa));
				double amplitude = factor * sa / (omega * omega);
				for (int i = 0; i < mDofs && i < phi.Length; i++)
					combined[i] += (amplitude * phi[i]) * (amplitude * phi[i]);
			}
			for (int i = 0; i < mDofs; i++)
				combined[i] = Math.Sqrt(combined[i]);
			ResponseResultCase rc = new ResponseResultCase(rlc, theModel, responseFactors);
			theProject.Results.AddResultCase(rc);
			SetUpDisplacements(combined, nc, rc);
			ec.DoRecoverDisplacements(combined, nc, rc);
			SetUpReactions(combined, nc, rc, null, null);
		}

		#endregion

		public void CleanUp()
		{
			mStiffness = null;
			mLinearStiffness = null;
			mMass = null;
			mFactor = null;
			mFactored = false;
		}
	}
}
