/*
 * Declares read-only steel strength values, ultimate and yield stress tagged as positive stress
 * units, plus an ASTM designation string, on top of the material, mesh and yield contracts.
 */
using System.ComponentModel;
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Core.Units;
using IXRARIX.Data.Report;

namespace IXRARIX.Data.Materials
{
	public interface ISteel : IMaterial, IMeshMaterial, IYield
	{
		[Units(ETUnit.STRESS_UNIT, ETUnitRange.POSITIVE_VALUE), Description("Ultimate stress")]
		double Fu { get; }

		[Units(ETUnit.STRESS_UNIT, ETUnitRange.POSITIVE_VALUE), Description("Yield stress")]
		double Fy { get; }

		[DisplayName("ASTM Designation")]
		string ASTMDesignation { get; }
	}
}
