using System;
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.Engineering.Results;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.FEA.Load;
using IXRARIX.FEA.Model;

namespace IXRARIX.FEA.Results.Engine
{
	/// <summary>
	/// The results of one load case at one scale, mode or time: one result per node, member,
	/// plate, spring, cable and model area, each made on first request.
	/// </summary>
	public abstract class ResultCase
	{
		/// <summary>
		/// Member results are recovered at this many evenly spaced locations, ends included.
		/// </summary>
		public const int MemberResultLocations = 11;

		private readonly LoadCase mOwner;
		private readonly StructuralModel mModel;
		private readonly Dictionary<Node, NodalResult> mNodalResults = new Dictionary<Node, NodalResult>();
		private readonly Dictionary<Member, MemberResult> mMemberResults = new Dictionary<Member, MemberResult>();
		private readonly Dictionary<Plate, PlateResult> mPlateResults = new Dictionary<Plate, PlateResult>();
		private readonly Dictionary<Spring, SpringResult> mSpringResults = new Dictionary<Spring, SpringResult>();
		private readonly Dictionary<Cable, CableResult> mCableResults = new Dictionary<Cable, CableResult>();
		private readonly Dictionary<ModelArea, AreaResult> mAreaResults = new Dictionary<ModelArea, AreaResult>();

		protected ResultCase(LoadCase owner, StructuralModel model)
		{
			Debugging.AssertObject(model, "model sent to ResultCase");
			mOwner = owner;
			mModel = model;
			SelfWeight = ImmutableVector.Zero;
			SelfWeightLocation = ImmutablePoint3D.Origin;
		}

		public LoadCase Owner => mOwner;

		protected StructuralModel theModel => mModel;

		/// <summary>
		/// The fraction of the case's loads these results are for.
		/// </summary>
		public virtual double Scale => 1.0;

		public abstract bool IncludesGeometricK { get; }

		public abstract bool HasNonlinearElements { get; }

		/// <summary>
		/// True for the result of a nonlinear static analysis.
		/// </summary>
		public virtual bool IsNonlinear => false;

		public abstract ResultCaseType ResultsType { get; }

		public abstract string FullName { get; }

		public abstract IWhen CaseWhen { get; }

		public StaticsCheck StaticsCheck { get; internal set; }

		/// <summary>
		/// The total self weight of the case (zero without gravity) and where it acts.
		/// </summary>
		public IVector3D SelfWeight { get; internal set; }

		public IPoint3D SelfWeightLocation { get; internal set; }

		/// <summary>
		/// Sum of the support reactions of a mode shape, set by modal stress recovery.
		/// </summary>
		public ImmutablePoint3D BaseShear { get; set; }

		public bool IsEmpty => mNodalResults.Count == 0 && mMemberResults.Count == 0 && mPlateResults.Count == 0 && mSpringResults.Count == 0 && mCableResults.Count == 0;

		public IEnumerable<NodalResult> NodalResults => mNodalResults.Values;

		public IEnumerable<MemberResult> MemberResults => mMemberResults.Values;

		public IEnumerable<PlateResult> PlateResults => mPlateResults.Values;

		public IEnumerable<SpringResult> SpringResults => mSpringResults.Values;

		public IEnumerable<CableResult> CableResults => mCableResults.Values;

		public IEnumerable<AreaResult> AreaResults => mAreaResults.Values;

		protected virtual PlateResult MakeResult(Plate p)
		{
			return new PlateResult(p, false);
		}

		public NodalResult GetOrAddResult(Node n) => GetOrAdd(mNodalResults, n, () => new NodalResult(n));

		public MemberResult GetOrAddResult(Member m) => GetOrAdd(mMemberResults, m, () => new MemberResult(m, MemberResultLocations, CaseWhen));

		public PlateResult GetOrAddResult(Plate p) => GetOrAdd(mPlateResults, p, () => MakeResult(p));

		public SpringResult GetOrAddResult(Spring s) => GetOrAdd(mSpringResults, s, () => new SpringResult(s));

		public CableResult GetOrAddResult(Cable c) => GetOrAdd(mCableResults, c, () => new CableResult(c, MemberResultLocations));

		public AreaResult GetOrAddResult(ModelArea a) => GetOrAdd(mAreaResults, a, () => new AreaResult(mModel, a));

		public NodalResult Result(Node n) => mNodalResults.TryGetValue(n, out var r) ? r : null;

		public MemberResult Result(Member m) => mMemberResults.TryGetValue(m, out var r) ? r : null;

		public PlateResult Result(Plate p) => mPlateResults.TryGetValue(p, out var r) ? r : null;

		public SpringResult Result(Spring s) => mSpringResults.TryGetValue(s, out var r) ? r : null;

		public CableResult Result(Cable c) => mCableResults.TryGetValue(c, out var r) ? r : null;

		public AreaResult Result(ModelArea a) => mAreaResults.TryGetValue(a, out var r) ? r : null;

		private static TResult GetOrAdd<TKey, TResult>(Dictionary<TKey, TResult> results, TKey key, System.Func<TResult> make)
		{
			Debugging.AssertObject(key, "object sent to GetOrAddResult");
			if (!results.TryGetValue(key, out TResult result))
			{
				result = make();
				results.Add(key, result);
			}
			return result;
		}

		/// <summary>
		/// Member results are stored with the engine's end-force signs; the reported convention is
		/// the opposite one at the start end, so each member result flips once.
		/// </summary>
		internal void SwitchSignConvention()
		{
			foreach (MemberResult r in mMemberResults.Values)
			{
				r.ToggleSignConvention();
			}
		}

		/// <summary>
		/// The bearing pressure under each plate node is the upward reaction of the translational
		/// springs at that node, shared among the plates that meet there in proportion to their
		/// tributary areas, divided by the node's total tributary area.
		/// </summary>
		protected void CalculatePlateElementBearingPressures()
		{
			if (mPlateResults.Count == 0)
				return;

			var nodeArea = new Dictionary<Node, double>();
			var plateAreas = new Dictionary<Plate, double[]>();
			foreach (Plate p in mPlateResults.Keys)
			{
				IXRARIX.FEA.Engine.AnalysisPlate.CalculateTributaryAreas(p.Nodes, out double[] areas, p.ProductID);
				plateAreas.Add(p, areas);
				for (int i = 0; i < p.NodeCount; i++)
				{
					nodeArea.TryGetValue(p.Node(i), out double a);
					nodeArea[p.Node(i)] = a + areas[i];
				}
			}

			var nodeForce = new Dictionary<Node, double>();
			foreach (SpringResult sr in mSpringResults.Values)
			{
				Spring s = sr.Spring;
				if (s.Type != IXRARIX.Core.Engineering.DOFType.Translation || !nodeArea.ContainsKey(s.Node))
					continue;
				nodeForce.TryGetValue(s.Node, out double f);
				// The force on the structure is the local force along the spring direction; its
				// component against gravity presses on the ground.
				nodeForce[s.Node] = f + sr.LocalForce * s.Direction.Z;
			}

			foreach (var kvp in mPlateResults)
			{
				Plate p = kvp.Key;
				for (int i = 0; i < p.NodeCount; i++)
				{
					Node n = p.Node(i);
					double pressure = 0.0;
					if (nodeForce.TryGetValue(n, out double f) && nodeArea[n] > 0)
						pressure = f / nodeArea[n];
					kvp.Value.SetBearingPressure(i, pressure);
				}
			}
		}

		/// <summary>
		/// Force and moment sums of the applied load vector, kept from the solve for the statics
		/// check.
		/// </summary>
		internal double[] AppliedLoads { get; set; }

		/// <summary>
		/// Bearing pressures, and the statics check: the applied sums against the sums of the
		/// loads the node supports and the acting springs carry (the opposite of their forces on
		/// the structure), moments about the origin.
		/// </summary>
		internal void FinishCalculations()
		{
			CalculatePlateElementBearingPressures();
			if (AppliedLoads == null)
				return;
			var carried = new double[6];
			Action<IPoint3D, double[]> add = (p, f) =>
			{
				for (int i = 0; i < 6; i++)
					carried[i] -= f[i];
				carried[3] -= p.Y * f[2] - p.Z * f[1];
				carried[4] -= p.Z * f[0] - p.X * f[2];
				carried[5] -= p.X * f[1] - p.Y * f[0];
			};
			foreach (NodalResult r in mNodalResults.Values)
			{
				if (!r.Node.IsAllFree)
					add(r.Node, r.GetRawForces());
			}
			foreach (SpringResult r in mSpringResults.Values)
			{
				if (r.IsRemoved)
					continue;
				var f = new double[6];
				int start = r.Spring.Type == IXRARIX.Core.Engineering.DOFType.Translation ? 0 : 3;
				f[start] = r.LocalForce * r.Spring.Direction.X;
				f[start + 1] = r.LocalForce * r.Spring.Direction.Y;
				f[start + 2] = r.LocalForce * r.Spring.Direction.Z;
				add(r.Spring.Node, f);
			}
			StaticsCheck = new StaticsCheck(AppliedLoads, carried);
		}

		public override string ToString()
		{
			return FullName;
		}
	}
}
