namespace IXRARIX.ConcreteBending.Data.Reporting
{
	/// <summary>
	/// The design result that a design view or a design report shows.
	/// </summary>
	public enum DesignViewResult
	{
		Demand,
		SteelRequired,
		SteelSuggested,
		ShearFactor,
		Unity,
		SentInput
	}

	/// <summary>
	/// How the plate design results are grouped into reinforcing patterns.
	/// </summary>
	public enum ReinforcingPatternBoundary
	{
		BySlab,
		ByColumnLines,
		ByPlates,
		Outside
	}
}
