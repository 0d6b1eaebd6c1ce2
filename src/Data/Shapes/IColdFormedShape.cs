/*
 * Cold-formed shape contract that adds to the analysis properties a path to a .scl or .cfsl design
 * file and positive overall depth and width, measured along Y and X.
 */
using System.ComponentModel;

using IXRARIX.Core.Utility;
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Core.Units;

namespace IXRARIX.Data.Shapes
{
	public interface IColdFormedShape : IAnalysisBlob
	{
		#region Properties

		[Description("Name of the .scl or .cfsl file containing this shape's cold formed design information.")]
		string CFSPath { get; }

		[Category("Dimensions"), DisplayName("Depth")]
		[Description("Overall length in the Y direction, length units.")]
		[Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.POSITIVE_VALUE)]
		[Abbreviation("d")]
		double Depth { get; }

		[Category("Dimensions"), DisplayName("Width")]
		[Description("Overall length in the X direction, length units.")]
		[Units(ETUnit.LENGTH_SMALL_UNIT, ETUnitRange.POSITIVE_VALUE)]
		[Abbreviation("b")]
		double Width { get; }

		#endregion

		#region Public Methods

		/// <summary>
		/// Returns a string rather than a bool, so implementations decide what the returned text
		/// means.
		/// </summary>
		string IsValid();

		#endregion
	}
}
