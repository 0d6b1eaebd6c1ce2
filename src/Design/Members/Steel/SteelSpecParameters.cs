/*
 * Option enums for steel checks: metal deck orientation, seismic compactness and ductility
 * categories, stud types, torsion end conditions and twist quantities.
 */
namespace IXRARIX.Design.Members.Steel
{
	public enum MetalDeck	{None, Perpendicular, Parallel}

	public enum SeismicCompact2005{NoRequirements, SpecialMomentFrame, BucklingRestBracedFrame, OtherSystem}
	public enum SeismicDuctility2010{Not, Highly, Moderate}

	public enum Stud { C34, C45, C56, H12, H58, H34, H78, H10 }

	public enum TorsionBC { Pinned, Fixed, Free }

	public enum Twist { Phi, Phi1, Phi2, Phi3 }
}
