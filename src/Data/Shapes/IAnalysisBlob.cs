/*
 * Declares the section properties an analysis reads from any cross-section shape: area, principal
 * moments of inertia, torsion and warping constants, four directional elastic section moduli,
 * optional shear areas and the principal axis angle. Each getter is tagged with a unit, range,
 * category and display name. J and Cw are nullable, so implementations may return null for them.
 */
using System.ComponentModel;

using IXRARIX.Core.Engineering;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Core.Units;
using IXRARIX.Data.Materials;
using IXRARIX.Data.Report;

namespace IXRARIX.Data.Shapes
{
	public interface IAnalysisBlob
	{
		#region Properties

		[Category("Cross-Section Properties")][DisplayName("Area")]
		[Units(ETUnit.AREA_SMALL_UNIT, ETUnitRange.POSITIVE_VALUE), Description("Cross-sectional area, length^2 units")]
		double Area { get; }

		/// <summary>
		/// I1 and I2 are taken about principal axes rotated by PrincipalAngle from x, so they equal
		/// Ix and Iy only when that angle is zero.
		/// </summary>
		[Units(ETUnit.INERTIA_UNIT, ETUnitRange.POSITIVE_VALUE), Description("Moment of inertia about the major principal axis, length^4 units")][Category("Cross-Section Properties")][DisplayName("I1")]
		double I1 { get; }

		[Units(ETUnit.INERTIA_UNIT, ETUnitRange.POSITIVE_VALUE), Description("Moment of inertia about the minor principal axis, length^4 units")][Category("Cross-Section Properties")][DisplayName("I2")]
		double I2 { get; }

		[Units(ETUnit.INERTIA_UNIT, ETUnitRange.POSITIVE_VALUE), Description("Torsional moment of inertia, length^4 units")][Category("Cross-Section Properties")][DisplayName("J")]
		double? J { get; }

		[Units(ETUnit.WARPING_CONSTANT_UNIT,ETUnitRange.NOT_NEGATIVE_VALUE), Description("Warping constant or warping moment of inertia, length^6 units.")][Category("Cross-Section Properties")][DisplayName("Cw")]
		double? Cw { get; }

		/// <summary>
		/// The moduli come in plus and minus pairs because the extreme fiber can lie at different
		/// distances on each side of the axis; since S = I/c, an I1 of 100 with fibers 4 and 5 away
		/// gives 25 and 20.
		/// </summary>
		[Units(ETUnit.SECTION_MODULUS_UNIT, ETUnitRange.POSITIVE_VALUE), Description("Elastic Section Modulus about the major principal axis in the positive minor principal direction, length^3 units.")][Category("Cross-Section Properties")][DisplayName("S1plus")]
		double S1Plus { get; }

		[Units(ETUnit.SECTION_MODULUS_UNIT, ETUnitRange.POSITIVE_VALUE), Description("Elastic Section Modulus about the major principal axis in the negative minor principal direction, length^3 units.")][Category("Cross-Section Properties")][DisplayName("S1minus")]
		double S1Minus { get; }

		[Units(ETUnit.SECTION_MODULUS_UNIT, ETUnitRange.POSITIVE_VALUE), Description("Elastic Section Modulus about the minor principal axis in the positive major principal direction, length^3 units.")][Category("Cross-Section Properties")][DisplayName("S2plus")]
		double S2Plus { get; }

		[Units(ETUnit.SECTION_MODULUS_UNIT, ETUnitRange.POSITIVE_VALUE), Description("Elastic Section Modulus about the minor principal axis in the negative major principal direction, length^3 units.")][Category("Cross-Section Properties")][DisplayName("S2minus")]
		double S2Minus { get; }

		/// <summary>
		/// Shear areas admit zero through NOT_NEGATIVE_VALUE, and the description says a zero means
		/// shear deformation is ignored.
		/// </summary>
		[Units(ETUnit.AREA_SMALL_UNIT, ETUnitRange.NOT_NEGATIVE_VALUE), Description("Optional, Area of the cross section that is effective in resisting shear deformation in the major principal direction, generally 0 (ignored), length^2 units")][Category("Cross-Section Properties")][DisplayName("SA1")]
		double ShearArea1 { get; }

		[Units(ETUnit.AREA_SMALL_UNIT, ETUnitRange.NOT_NEGATIVE_VALUE), Description("Optional, Area of the cross section that is effective in resisting shear deformation in the minor principal direction, generally 0 (ignored), length^2 units")][Category("Cross-Section Properties")][DisplayName("SA2")]
		double ShearArea2 { get; }

		/// <summary>
		/// No range is set here, so negative angles pass; the display name is the Greek alpha.
		/// </summary>
		[Units(ETUnit.ANGLE_UNIT), Description("Orientation of the major principal axis, counterclockwise from the x axis, angle units.")][Category("Cross-Section Properties")][DisplayName("α")]
		double PrincipalAngle { get; }

		#endregion
	}
}
