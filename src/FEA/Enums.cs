/*
 * Analysis options: the static method, the kinds of result and superposition case, the stiffness
 * storage layout and the performance level.
 */
namespace IXRARIX.FEA
{
	public enum StaticAnalysisMethod
	{
		FirstOrder, // linear
		PDelta,
		AISCDirect,
	}

	public enum ResultCaseType
	{
		Static,
		ModeShape,
		DynamicResponse,
		TimeStep,
		InfluenceLine,  
		Envelope, //envelope table, has no loadcase associated with it
	}

	public enum SuperpositionCaseType
	{
		ServiceCase,
		FactoredCombination,
		DynamicResponse,
		TimeHistoryTime,
		TimeHistoryEnvelope,
		MovingLoadEnvelope,
	}

	public enum StiffnessStorageType
	{
		BANDED,
		SPARSE_CSC
	}

	/// <summary>
	/// Holds the values of LoadGeneration's Performance enum plus Custom.
	/// </summary>
	public enum PerformanceOption
	{
		Auto,
		Fast,
		Normal,
		Academic,
		Custom
	}
}
