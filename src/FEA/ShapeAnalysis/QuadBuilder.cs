using System.Collections.Generic;
using IXRARIX.FEA.Model;

namespace IXRARIX.FEA.ShapeAnalysis
{
	/// <summary>
	/// The stresses a torsion-shape analysis recovers on one quad of the cross-section mesh: a
	/// value of each result at each of its four nodes. The combined shear stresses follow from
	/// the St. Venant and flexural parts.
	/// </summary>
	public class QuadBuilder
	{
		private readonly Plate mPlate;
		private readonly Dictionary<AdvResult, double[]> mValues = new Dictionary<AdvResult, double[]>();

		public QuadBuilder(Plate plate)
		{
			mPlate = plate;
		}

		public Plate Plate => mPlate;

		public void Set(AdvResult result, int node, double value)
		{
			if (!mValues.TryGetValue(result, out double[] values))
			{
				values = new double[4];
				mValues.Add(result, values);
			}
			values[node] = value;
		}

		public double Get(AdvResult result, int node)
		{
			switch (result)
			{
				case AdvResult.TotalCombinedShearStressXZ:
					return Get(AdvResult.StVenantTauXZ, node) + Get(AdvResult.FlexuralShearStressXZ, node);
				case AdvResult.TotalCombinedShearStressYZ:
					return Get(AdvResult.StVenantTauYZ, node) + Get(AdvResult.FlexuralShearStressYZ, node);
				case AdvResult.ResultantShearStress:
					double xz = Get(AdvResult.TotalCombinedShearStressXZ, node);
					double yz = Get(AdvResult.TotalCombinedShearStressYZ, node);
					return System.Math.Sqrt(xz * xz + yz * yz);
			}
			return mValues.TryGetValue(result, out double[] values) ? values[node] : 0.0;
		}
	}
}
