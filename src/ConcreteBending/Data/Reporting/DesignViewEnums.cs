namespace IXRARIX.ConcreteBending.Data.Reporting
{
	/// <summary>
	/// The design result that a design view or a design report shows. Demand, Unity and
	/// SentInput are other names of SteelRequired (0, as project files store it).
	/// </summary>
	public enum DesignViewResult
	{
		Demand = SteelRequired,
		SteelRequired = 0,
		SteelSuggested,
		ShearFactor,
		Unity = SteelRequired,
		SentInput = SteelRequired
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
