namespace IXRARIX.FEA.Load
{
	public enum ETNotionalLoad
	{
		NOT_NOTIONAL, 
		NX_NOTIONAL, 
		/// <summary>
		/// Each member names the global direction the notional load acts in.
		/// </summary>
		NY_NOTIONAL, 
		NZ_NOTIONAL	 
	}

	public enum ETResponseMethod
	{
		ORIGINAL_METHOD, 
		NRC_METHOD, 
		MODIFIED_METHOD, 
		/// <summary>
		/// Ways of combining modal responses.
		/// </summary>
		CQC_METHOD 
	}

	public enum ETSpectra
	{
		DISPLACEMENT_SPECTRA, 
		ACCELERATION_SPECTRA, 
		GRAVITY_SPECTRA 
	}

	public enum MemberLoadType
	{
		MEMBER_CONCENTRATED,	
		MEMBER_UNIFORM,			
		MEMBER_LINEAR,			
		/// <summary>
		/// Both temperature types are member load types, like the force loads.
		/// </summary>
		MEMBER_TEMPERATURE_CHANGE,	
		MEMBER_TEMPERATURE_GRADIENT,	
	}

	public enum PlateLoadType
	{
		Uniform,            //plate load interface class has same name (IPlateLoad)
		Linear,             //plate load interface class has same name (IPlateLoad)
		Hydrostatic,		//plate load interface class has same name (IPlateLoad)
		LinearMesh,         //plate load interface class has same name (IPlateLoad)
		TemperatureChange,  //TemperatureLoad : IPlateLoad, ITemperatureLoad
		ThermalGradient,    //TemperatureLoad
	}

	/// <summary>
	/// Several names share one value: AT_POINT, AT_START and AT_NODE1 are all 0. A switch cannot
	/// have a case for each, and ToString may return any of the aliases.
	/// </summary>
	public enum Position
	{
		AT_POINT = 0,			//Channel Load (NO longer used -might have been in an old version
		AT_START = 0,			//only used by Member Loads, as StartPosition
		/// <summary>
		/// Equal to AT_NODE2, so comparing an end position with a node position will match.
		/// </summary>
		AT_END = 1,				//only used by Member Loads, as EndPosition
		AT_NODE1 = 0,			//not used by loads anymore, plate load and line loads operate off of shapes
		AT_NODE2 = 1,			//not used by loads anymore, plate load and line loads operate off of shapes
		AT_NODE3 = 2,			//not used by loads anymore, plate load and line loads operate off of shapes
		AT_NODE4 = 3,			//not used by loads anymore, plate load and line loads operate off of shapes
	}

	// Newmark's Unconditionally Stable Method
	public enum TimeHistoryAnalysisType
	{
		DIRECT_INTEGRATION_HARMONIC,		
		DIRECT_INTEGRATION_AMPLITUDE_FILE,  
		DIRECT_INTEGRATION_DISPlACEMENT_FILE,
		DIRECT_INTEGRATION_ACCELERATION_FILE,
	}
}
