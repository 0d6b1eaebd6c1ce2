/*
 * Circular cross-section contract whose only entered dimension is a positive Diameter. Depth and
 * Width sit under derived dimensions and, unlike Diameter, carry no unit, range or description
 * attributes.
 */
using System.ComponentModel;

using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;

namespace IXRARIX.Data.Shapes
{
	public interface ICircle : ICrossSectionProperties, IAnalysisBlob
	{
		#region Properties

		[Category("Derived Dimensions")]
		double Depth { get; }

		[Category("Derived Dimensions")]
		double Width { get; }

		[Category("Dimensions"), DisplayName("Diameter"), Description("Diameter of the circular section, length units.")][Abbreviation("d")]
		[Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.POSITIVE_VALUE)]
		double Diameter { get; }

		#endregion
	}
}
