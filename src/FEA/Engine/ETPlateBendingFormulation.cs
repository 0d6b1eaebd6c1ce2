/*
 * Chooses the plate bending element formulation, thin or thick.
 */
namespace IXRARIX.FEA.Engine
{
	public enum ETPlateBendingFormulation
	{
		THIN_DKT_W_SPECT,    
		THICK_XU,            
		THICK_DST, 
		QUAD_SALI,
	}
}
