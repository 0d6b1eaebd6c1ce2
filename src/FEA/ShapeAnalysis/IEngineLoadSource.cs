/*
 * Supplies loads for shape analysis. GlobalShears returns its shears through out parameters, and
 * Clone takes dx and dy.
 */
using IXRARIX.FEA.Load;

namespace IXRARIX.FEA.ShapeAnalysis
{
	public interface IEngineLoadSource
	{
		EngineShapeLoad GetTotalMoments(double scA, double scB, double cA, double cB, double thetaP);
		void GlobalShears(double thetaP, out double globalVx, out double globalVy);

		IEngineLoadSource Clone(double dx, double dy);
	}
}
