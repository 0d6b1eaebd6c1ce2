using System;
using System.IO;
using IXRARIX.Core.Interfaces;

namespace IXRARIX.FEA
{
	/// <summary>
	/// The settings of one analysis run: the static method, the performance choice, tolerances for
	/// nodes and for nonlinear convergence, the iteration limit, the vertical axis and the number
	/// of influence points per member for moving loads.
	/// </summary>
	public class AnalysisCriteria
	{
		private readonly StaticAnalysisMethod mAnalysisType;
		private readonly PerformanceOption mPerformanceType;
		private readonly AnalysisPerformance mCustomPerformance;
		private readonly double mNodeTolerance;
		private readonly double mForceTolerance;
		private readonly double mDisplacementTolerance;
		private readonly double mAbsoluteForceTolerance;
		private readonly int mIterationLimit;
		private readonly Cartesian mVerticalDirection;
		private readonly int mInfluencePointsPerMember;

		public AnalysisCriteria(StaticAnalysisMethod analysisType, PerformanceOption performanceType, AnalysisPerformance customPerformance, double nodeTolerance,
			double forceTolerance, double displacementTolerance, double absoluteForceTolerance, int iterationLimit, Cartesian verticalDirection, int influencePointsPerMember)
		{
			mAnalysisType = analysisType;
			mPerformanceType = performanceType;
			mCustomPerformance = customPerformance ?? AnalysisPerformance.Default;
			mNodeTolerance = nodeTolerance;
			mForceTolerance = forceTolerance;
			mDisplacementTolerance = displacementTolerance;
			mAbsoluteForceTolerance = absoluteForceTolerance;
			mIterationLimit = iterationLimit;
			mVerticalDirection = verticalDirection;
			mInfluencePointsPerMember = influencePointsPerMember;
		}

		public StaticAnalysisMethod AnalysisType => mAnalysisType;

		public PerformanceOption PerformanceType => mPerformanceType;

		public AnalysisPerformance CustomPerformance => mCustomPerformance;

		public double NodeTolerance => mNodeTolerance;

		/// <summary>
		/// Relative unbalanced force norm below which a nonlinear iteration has converged.
		/// </summary>
		public double ForceTolerance => mForceTolerance;

		/// <summary>
		/// Relative displacement increment norm below which a nonlinear iteration has converged.
		/// </summary>
		public double DisplacementTolerance => mDisplacementTolerance;

		/// <summary>
		/// Unbalanced forces below this size count as balanced whatever the applied load.
		/// </summary>
		public double AbsoluteForceTolerance => mAbsoluteForceTolerance;

		public int IterationLimit => mIterationLimit;

		public Cartesian VerticalDirection => mVerticalDirection;

		public int InfluencePointsPerMember => mInfluencePointsPerMember;

		/// <summary>
		/// P-Delta and the AISC direct method add geometric stiffness; first order does not.
		/// </summary>
		public bool WantGeometricStiffness => mAnalysisType != StaticAnalysisMethod.FirstOrder;
	}

	/// <summary>
	/// The custom performance choice: how the structure stiffness is stored and solved.
	/// </summary>
	public sealed class AnalysisPerformance
	{
		public static readonly AnalysisPerformance Default = new AnalysisPerformance(StiffnessStorageType.SPARSE_CSC);

		public AnalysisPerformance(StiffnessStorageType storage)
		{
			Storage = storage;
		}

		public AnalysisPerformance(BinaryReader stream)
		{
			Storage = (StiffnessStorageType)stream.ReadInt16();
		}

		public StiffnessStorageType Storage { get; }

		/// <summary>
		/// Null when the storage is a known type, otherwise the reason it is not valid.
		/// </summary>
		public string IsValid()
		{
			return Enum.IsDefined(typeof(StiffnessStorageType), Storage) ? null : "Unknown stiffness storage type (" + (int)Storage + ").";
		}

		public void Write(BinaryWriter stream)
		{
			stream.Write((short)Storage);
		}

		public override bool Equals(object obj) => obj is AnalysisPerformance other && other.Storage == Storage;

		public override int GetHashCode() => Storage.GetHashCode();

		public static bool operator ==(AnalysisPerformance a, AnalysisPerformance b) => a is null ? b is null : a.Equals(b);

		public static bool operator !=(AnalysisPerformance a, AnalysisPerformance b) => !(a == b);
	}
}
