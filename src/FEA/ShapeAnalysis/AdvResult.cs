/*
 * Stress and warping results that a cross-section shape analysis can report.
 */
using IXRARIX.FEA.Engine;
using IXRARIX.FEA.Load;

namespace IXRARIX.FEA.ShapeAnalysis
{
	public enum AdvResult
	{
		StVenantTauXZ,
		StVenantTauYZ,
		WarpingFunction,
		FlexuralShearStressXZ,
		FlexuralShearStressYZ,
		TotalCombinedShearStressXZ,
		TotalCombinedShearStressYZ,
		ResultantShearStress
	}
}
