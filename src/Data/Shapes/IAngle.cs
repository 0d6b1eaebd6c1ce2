/*
 * Angle cross-section contract that combines general cross-section and analysis properties and
 * adds leg thickness, the design k distance and a mono-symmetry factor.
 */
using System.ComponentModel;

using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;

namespace IXRARIX.Data.Shapes
{
	public interface IAngle : ICrossSectionProperties, IAnalysisBlob
	{
		#region Properties

		[Category("Dimensions")][DisplayName("Thickness"), Description("Thickness of the legs, length units.")][Abbreviation("t")]
		[Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.POSITIVE_VALUE)]
		double Thickness { get; }

		[Category("Derived Dimensions")][DisplayName("kdes"),Description("Design distance from the bottom surface of the horizontal leg to the intersection of the vertical leg and center fillet, length units.")]
		[Units(ETUnit.LENGTH_SMALL_UNIT)]
		double Kdes { get; }

		/// <summary>
		/// Beta1 uses a small length unit with no range, so its attributes do not exclude zero or
		/// negative values.
		/// </summary>
		[Category("Derived Dimensions")][DisplayName("Β1"),Description("Mono-Symmetry factor about major principal axis.")]
		[Units(ETUnit.LENGTH_SMALL_UNIT)]
		double Beta1 { get; }

		#endregion
	}
}
