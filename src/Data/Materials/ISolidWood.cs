/*
 * Declares the allowable design stresses a solid wood material supplies: tension, compression
 * parallel and perpendicular to the grain, bending and shear, plus the stability modulus Emin.
 * Every getter is read-only and tagged with a stress unit, a positive-only range and a
 * description, and implementers must also satisfy IMaterial and IMeshMaterial.
 */
using System.ComponentModel;
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Core.Units;
using IXRARIX.Data.Report;

namespace IXRARIX.Data.Materials
{
	public interface ISolidWood : IMaterial, IMeshMaterial
	{
		#region Properties

		[Units(ETUnit.STRESS_UNIT, ETUnitRange.POSITIVE_VALUE),Description("Modulus of elasticity for stability calculations")]
		double Emin { get; }

		[Units(ETUnit.STRESS_UNIT, ETUnitRange.POSITIVE_VALUE), Description("Allowable tension stress")]
		double Ft { get; }

		[Units(ETUnit.STRESS_UNIT, ETUnitRange.POSITIVE_VALUE), Description("Allowable compression stress parallel to the grain")]
		double Fc { get; }

		[Units(ETUnit.STRESS_UNIT, ETUnitRange.POSITIVE_VALUE), Description("Allowable bending stress")]
		double Fb { get; }

		[Units(ETUnit.STRESS_UNIT, ETUnitRange.POSITIVE_VALUE), Description("Allowable shear stress")]
		double Fv { get; }

		[Units(ETUnit.STRESS_UNIT, ETUnitRange.POSITIVE_VALUE), Description("Allowable compression stress perpendicular to the grain")]
		double Fcp { get; }

		#endregion
	}
}
