namespace IXRARIX.FEA
{
	public enum ETMemberType
	{
		/// <summary>
		/// Carries no load.
		/// </summary>
		NOLOAD_MEMBERTYPE,
		UNIFORM_MEMBERTYPE,		// Use Start/End Mags
		PARTIAL_MEMBERTYPE,		// Use Start/End Mags and Offsets
		POINT_MEMBERTYPE,		// Use xStart
		TIMESTEP_MEMBERTYPE,	// Used for Dynamic TimeHistory (excitation, mass etc...)
	}
}
