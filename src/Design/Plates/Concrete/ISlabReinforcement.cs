/*
 * Slab reinforcement with get-only Fy, so changes, unit conversions and thickness fitting come
 * back as ISlabReinforcement results. It chooses bar sets and depth per moment and direction, and
 * writes itself to a binary stream.
 */
using System.IO;
using IXRARIX.Core.Utility;

namespace IXRARIX.Design.Plates.Concrete
{
	public interface ISlabReinforcement : System.IEquatable<ISlabReinforcement>
	{
		double Fy { get; }

		ISlabReinforcement WithFy(double fy);

		double GetTopCover(double thickness);
		double GetBottomCover(double thickness);

		string Error(double? thickness);

		SlabRebarSet GetBars(double mu, bool isXDirection);
		double GetD(double mu, bool isXDirection, double thickness);

		ISlabReinforcement ToMetric();
		ISlabReinforcement ToImperial();

		ISlabReinforcement TryFitToThickness(double plateThickness);

		void Write(BinaryWriter stream);
	}
}
