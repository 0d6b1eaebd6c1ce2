/*
 * Channel cross-section contract that pairs general cross-section and analysis properties with web
 * and flange thicknesses, warping function maxima and the design k distance.
 */
using System.ComponentModel;

using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;

namespace IXRARIX.Data.Shapes
{
	public interface IChannel : ICrossSectionProperties, IAnalysisBlob
	{
		#region Properties

		[DisplayName("Web Thickness"), Category("Dimensions")][Abbreviation("tw"),Description("Thickness of the web, length units.")]
		[Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.POSITIVE_VALUE)]
		double WebThickness { get; }

		[Category("Dimensions")][Abbreviation("tf"),Description("Average thickness of the flange, length units.")][DisplayName("Flange Thickness")]
		[Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.POSITIVE_VALUE)]
		double FlangeThickness { get; }

		/// <summary>
		/// Wno and SwMax are nullable and carry units but no range, so implementations may return
		/// null and the attributes admit any sign.
		/// </summary>
		[Units(ETUnit.AREA_SMALL_UNIT)][Description("Maximum value of the normalized warping function (see AISC Design Guide 9), length^2 units.")][Category("Cross-Section Properties")][DisplayName("Wno")]
		double? Wno { get; }

		[Category("Cross-Section Properties")][DisplayName("SwMax"),Description("Maximum value of the warping statical moment function (see AISC Design Guide 9), length^4 units.")]
		[Units(ETUnit.INERTIA_UNIT)]
		double? SwMax { get; }

		/// <summary>
		/// Unlike the two thicknesses, Kdes has no range attribute.
		/// </summary>
		[Category("Derived Dimensions")][DisplayName("kdes"),Description("Design distance from the outer face of the flange to the intersection of the web and fillet, length units.")]
		[Units(ETUnit.LENGTH_SMALL_UNIT)]
		double Kdes { get; }

		#endregion
	}
}
