/*
 * Describes an I-shaped cross-section as read-only dimensions and warping values layered over the
 * general section property and analysis blob contracts. Attributes on each member give its
 * abbreviation from the table named below, and most members also carry a category, display name,
 * description and unit kind.
 */
using System.Linq.Expressions;
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Core.Units;
using System.ComponentModel;

namespace IXRARIX.Data.Shapes
{
	// Abbreviations Source: Steel Construction Manual 13th Edition Table 1-1

	public interface I_IShape: ICrossSectionProperties, IAnalysisBlob
	{
		/// <summary>
		/// Width carries only its abbreviation, with none of the category, unit or description
		/// attributes that the other members have.
		/// </summary>
		[Abbreviation ("bf")]
		double Width { get; }

		[Category("Dimensions")]
		[DisplayName("Web Thickness")]
		[Description("Thickness of the web, length units.")]
		[Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.POSITIVE_VALUE)]
		[Abbreviation("tw")]
		double WebThickness { get; }

		[Category("Dimensions")]
		[Abbreviation("tf")]
		[DisplayName("Flange Thickness")]
		[Description("Average thickness of the flange, length units.")]
		[Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.POSITIVE_VALUE)]
		double FlangeThickness { get; }

		[DisplayName("Wno")]
		[Category("Cross-Section Properties")]
		[Units(ETUnit.AREA_SMALL_UNIT)]
		[Description("Maximum value of the normalized warping function (see AISC Design Guide 9), length^2 units.")]
		double? Wno { get; }

		[DisplayName("SwMax")]
		[Category("Cross-Section Properties")]
		[Units(ETUnit.INERTIA_UNIT)]
		[Description("Maximum value of the warping statical moment function (see AISC Design Guide 9), length^4 units.")]
		double? SwMax{ get; }

		[DisplayName("kdes")]
		[Category("Derived Dimensions")]
		[Description("Design distance from the outer face of the flange to the intersection of the web and fillet, length units.")]
		[Units(ETUnit.LENGTH_SMALL_UNIT)]
		double Kdes { get; } 
	}
}
