namespace IXRARIX.Design.Members.Wood
{
	public enum CFactor
	{
		/// <summary>
		/// Members ending in Override on IWoodParameters replace the matching calculated factor.
		/// </summary>
		CF,   //Size Factor
		CI,   //Incising Factor
		CL,   //Beam Stability Factor
		CM,   //Wet Service Factor
		CP,   //Column Stability Factor
		CT,   //Buckling Design Value Factor
		CV,   //Volume Factor
		Cc,   //Curvature Factor
		Ccs, //Compression Parallel to Grain Shear Stress Factor
		Cct, //Compression Parallel to Grain Screw Modulus of Elasticity Factor
		Cfu, //Flat Use Factor
		Cincising, //Incising Factor
		Cls, //Bearing Area Model and Reference Compression Factor
		Cr, //Repetitive Member Factor
		Ctemp, //Temperature Factor
		Cvr, //Volume Factor
		Cb,  //Bearing Area Factor
	}

	/// <summary>
	/// Override uses the user value, Calculate derives the factor, and Ignore skips it.
	/// </summary>
	public enum CFactorOption { Ignore, Calculate, Override }

	public enum ConditionTreatment{AirDried, KilnDried, BoultonDrying, SteamingNormal, SteamingMarine}

	public enum LoadingPattern
	{
		Uniform, 
		PointAtEnd, 
		PointAtCenterNoSupport,
		PointAtCenterWithSupport,
		TwoPointsNoSupport, 
		TwoPointsWithSupport, 
		ThreePointsWithSupport, 
		FourPointsWithSupport, 
		FivePointsWithSupport, 
		SixPointsWithSupport, 
		SevenOrMorePointsWithSupport,

		/// <summary>
		/// Constant end moments, with no transverse point pattern.
		/// </summary>
		EqualEndMoments, //Loading produces constant moments at both ends of span
		Other
	}

	public enum NotchType
	{
		None,
		TensionFace,
		CompressionFace
	}

	public enum WoodBeamType { SimplySupported, Continuous, Cantilever }
	/// <summary>
	/// Two fixed multiplier options; the member names spell out the numbers.
	/// </summary>
	public enum WoodKM { TwelveHundred, TwentyThreeHundred }
	public enum WoodMemberType { VisualLumber, MechanicalLumber, Timber, Glulam, Post, SCL }
	public enum WoodMoisture { Dry, Wet }
	public enum WoodTemp { Cool, Warm, Hot }
}
