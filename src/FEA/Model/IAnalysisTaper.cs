/*
 * Gives a tapered member's shape at position x, and its volume.
 */
namespace IXRARIX.FEA.Model
{
	public interface IAnalysisTaper
	{
		MemberShape Shape(double x);

		double Volume { get; }
	}
}
