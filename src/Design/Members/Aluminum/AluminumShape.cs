namespace IXRARIX.Design.Members.Aluminum;

using System;
using Data.Shapes;
using Core.Engineering;
using Core.Interfaces;
using Core.Utility;
using Data.Materials;
using Aluminum = IXRARIX.Data.Materials.Aluminum;

/// <summary>
/// Contains properties and calculation for section and aluminum material wrapped as single abstraction
/// </summary>
public partial class AluminumShape
{
	/// <summary>
	/// Types of aluminum element shapes supported
	/// </summary>
	public enum ShapeType
	{
		Channel,
		IShape,
		Angle,
		Tee,
		Zee,
		Pipe,
		RectangularTube,
		Rectangle,
		Circle
	}

	public enum ElementSupportType
	{
		OneEdge, // CAsec/aluminum/b-LongCompFncs - compression element with flat plate one edge supported is special/simple case of buckling of a uniformly compressed element.
		BothEdges, // AluMan CL6.9.6 - buckling of flat plate webs and flanges - buckling of a uniformly compressed element supported (edge stiffened) on both longitudinal sides
		BothEdges_Curved, // AluMan CL6.9.7 - buckling of curved plate webs and flanges - Each section is subject to localbuckling as a wide, thin element - buckling of a uniformly compressed element supported (edge stiffened) on both longitudinal sides
	}

	/// <summary>
	/// CASec/aluminum/stressing_options/stress_check/s_chk_tbl.c
	/// Maps the MemberType and Type of stress (Tension, Comp., or Bending) to the appropriate type of
	/// calculations (Column, Flat Compression, Curved Compression, Shear)
	/// </summary>
	public enum MemberAndStressType
	{
		BeamColumnFlange_Compression,
		AxialFlat_Compression,
		AxialCurved_Compression,
		BendingFlat_Compression,
		BendingCurved_Compression,
		ShearFlat
	}

	private readonly ShapeType mType;
	private readonly ISection mSection;
	private readonly ICrossSectionProperties? mProperties;

	private readonly double mTf; // 3.24
	private readonly double mTw; // 3.24
	private readonly double mb_t; // 3.24
	private readonly double mh_tw; // 3.24
	private readonly double mB1; // 3.41
	private readonly Aluminum mAluminum;
	private readonly bool mIsHeatAffected;

	public static string? ValidateShape(ISection section)
	{
		try
		{
			// ValidateShape only checks the section: the default material passed here does not
			// enter into the result, and the error message is returned instead of thrown (null
			// means valid).
			new AluminumShape(section, Aluminum.Default, false);
			return null;
		}
		catch (IXRARIXException e)
		{
			return e.Message;
		}
	}

	/// <summary>
	/// Builds the wrapper and validates it; every failure throws IXRARIXException, so a constructed
	/// instance always has a supported shape, a valid material and non-null J, Ro, H and shear
	/// center. A non-null b1 skips CalcBeta1.
	/// </summary>
	private AluminumShape(ISection shape, Aluminum aluminum, bool isHeatAffected, double? b1 = null)
	{
		// The section is cloned when mutable so the thicknesses and ratios computed below stay
		// consistent with it for this object's lifetime.
		mSection = shape.CloneIfMutable();			
		mProperties = mSection as ICrossSectionProperties;
		// Shape is the same section cast to ICrossSectionProperties; a section without that
		// interface ends up null here and is rejected first, before any later check can
		// dereference it.
		if (Shape == null) throw new IXRARIXException("Member's section type is not supported for aluminum design.");

		mAluminum = aluminum;
		if (mAluminum == null) throw new IXRARIXException("Member must have a valid aluminum material for design.");
		// IsValid returns null when the material is acceptable, otherwise the message that is
		// thrown.
		if (mAluminum.IsValid() != null) throw new IXRARIXException(mAluminum.IsValid());

		mIsHeatAffected = isHeatAffected;
		// Heat-affected design switches every DesignStress to the welded values, so it is refused
		// for material that cannot be welded.
		if (IsHeatAffected && !aluminum.CanBeWelded)
			throw new IXRARIXException("weld stresses cannot be zero with a heat affected material.");

		if (Shape.J == null) throw new IXRARIXException("Member's section must have a valid J value for aluminum design.");

		if (Shape.Ro == null || Shape.H == null || Shape.ShearCenterX == null || Shape.ShearCenterY == null ||
			Shape.PrincipalShearCenter == null)
		{
			throw new IXRARIXException("Member's section must have a valid shear center location for aluminum design.");
		}

		if (Shape.Cw != null && Shape.Cw.Value < 0)
			throw new IXRARIXException("Member's section must have a non-negative Cw value for aluminum design.");

		if (IsChannel) // case (AS_CHANNEL)
		{
			if (Shape.Iy > Shape.Ix)
				throw new IXRARIXException("Cannot design aluminum channel with Iy > Ix");
			mType = ShapeType.Channel;
			var ch = (IChannel)Shape;
			mTw = ch.WebThickness;
			mTf = ch.FlangeThickness;
			if (Shape is IRolledChannel roll)
			{
				// The fillet counted against the flat width is capped at 4 Tf. Example: Tf = 0.25
				// with fillet 1.5 counts 1.0.
				var rootFillet = Math.Min(roll.CenterFillet, (4.0 * Tf));
				mb_t = (Width - (Tw + rootFillet)) / Tf;
				mh_tw = (Depth - 2.0 * this.Tfmax() - 2.0 * rootFillet) / Tw;
			}
			else
			{
				mb_t = (Width - Tw) / Tf;
				mh_tw = (Depth - 2.0 * this.Tfmax()) / Tw;
			}
		}
		else if (IsIShape) // case (AS_W)
		{
			if (Shape.Iy > Shape.Ix) // CASec test case 47
				throw new IXRARIXException("Cannot design aluminum I-shape with Iy > Ix");
			mType = ShapeType.IShape;
			var w = (I_IShape)Shape;
			mTw = w.WebThickness;
			mTf = w.FlangeThickness;
			if (Shape is IRolledIShape roll)
			{
				var rootFillet = Math.Min(roll.CenterFillet, 4.0 * Tf);
				// Flange outstand on each side of the web: (Width - Tw - 2 fillets) / 2, divided
				// by Tf. Example: Width 6, Tw 0.25, fillet 0.3, Tf 0.4 gives (6 - 0.25 - 0.6) / 2
				// / 0.4 = 6.44.
				mb_t = (Width - Tw - 2.0 * rootFillet) / 2.0 / Tf;
				mh_tw = (Depth - 2.0 * this.Tfmax() - 2.0 * rootFillet) / Tw;
			}
			else
			{
				mb_t = (Width - Tw) / 2.0 / Tf;
				mh_tw = (Depth - 2.0 * this.Tfmax()) / Tw;
			}
			b1 = 0; // note beta 1 for I-beam is set to zero for AS
		}
		else if (IsAngle) // case (AS_ANGLE) 
		{
			// The bounds are exclusive, so an angle whose principal axes line up with the
			// geometric axes (0 or 90 degrees) is rejected.
			if (Shape.PrincipalAngle <= 0.0 || Shape.PrincipalAngle >= Math.PI / 2.0)
				throw new IXRARIXException("Angle principal angle should be between zero and 90 degrees");

			mType = ShapeType.Angle;
			var ang = (IAngle)Shape;
			mTw = mTf = ang.Thickness;
			if (Shape is IRolledAngle roll)
			{
				var rootFillet = Math.Min(roll.CenterFillet, 4.0 * Tf);
				mb_t = (Width - (Tw + rootFillet)) / Tf;
				mh_tw = (Depth - (Tf + rootFillet)) / Tw;
			}
			else
			{
				mb_t = (Width - Tf) / Tf;
				mh_tw = (Depth - Tf) / Tw;
			}
		}
		else if (IsTee) // case (AS_TEE)  
		{
			// A tee is accepted only within 0.001 rad of 0 or of pi/2.
			if (!Shape.PrincipalAngle.EqualsWithTolerance(0.00, 0.001) && !Shape.PrincipalAngle.EqualsWithTolerance(Math.PI / 2.0, 0.001))
				throw new IXRARIXException("Tee principal angle should be 0 or 90 degrees.");
			mType = ShapeType.Tee;
			var te = (ITee)Shape;
			mTw = te.WebThickness;
			mTf = te.FlangeThickness;
			if (Shape is IRolledTee roll)
			{
				var rootFillet = Math.Min(roll.CenterFillet, 4.0 * Tf);
				mb_t = (Width - this.Twmax() - 2.0 * rootFillet) / 2.0 / Tf;
				mh_tw = (Depth - this.Tfmax() - rootFillet) / Tw;
			}
			else
			{
				mb_t = (Width - this.Twmax()) / 2.0 / Tf;
				mh_tw = (Depth - this.Tfmax()) / Tw;
			}
		}
		else if (IsZee) // case (AS_ZEE)
		{
			if (Shape.PrincipalAngle <= 0.0 || Shape.PrincipalAngle >= Math.PI / 2.0)
				throw new IXRARIXException("Zee principal angle should be between zero and 90 degrees");

			mType = ShapeType.Zee;
			var ze = (IZee)Shape;
			mTw = ze.WebThickness;
			mTf = ze.FlangeThickness;
			if (Shape is IRolledZee roll)
			{
				var rootFillet = Math.Min(roll.CenterFillet, 4.0 * Tf);
				mb_t = (Width - (Tw + rootFillet)) / Tf;
				mh_tw = (Depth - 2.0 * Tf - 2.0 * rootFillet) / Tw;
			}
			else
			{
				mb_t = (Width - Tw) / Tf;
				mh_tw = (Depth - 2.0 * Tf) / Tw;
			}
		}
		else if (IsPipe)
		{
			mType = ShapeType.Pipe;
			var pi = (IPipe)Shape;
			mTw = mTf = pi.Thickness;
			// Pipe ratio is the mean radius over thickness. Example: Depth 4, Tw 0.25 gives (2 -
			// 0.125) / 0.25 = 7.5.
			mb_t = mh_tw = (Depth / 2.0 - Tw / 2.0) / Tw;
			b1 = 0;
		}
		else if (IsRectangularTube)
		{
			// The 0.01 margin lets Iy exceed Ix by up to 0.01, so square sections where rounding
			// makes Iy slightly larger still pass.
			if ((Shape.Iy - Shape.Ix) > .01)
				throw new IXRARIXException("Cannot design aluminum tube with Iy > Ix");

			mType = ShapeType.RectangularTube;
			var tu = (IRectangularTube)Shape;
			mTw = mTf = tu.Thickness;
			mb_t = (Width - (2.0 * Tw)) / Tf;
			mh_tw = (Depth - (2.0 * Tf)) / Tw;
			b1 = 0;
		}
		else if (IsRectangle)
		{
			if ((Shape.Iy - Shape.Ix) > .01)
				throw new IXRARIXException("Cannot design aluminum rectangle with Iy > Ix");

			mType = ShapeType.Rectangle;
			// Solid rectangle uses Depth as both thicknesses, so b_t is Width/Depth and h_tw its
			// reciprocal.
			mTw = mTf = Depth;
			mb_t = Width / Depth;
			mh_tw = Depth / Width;
			b1 = 0;
		}
		else if (IsCircle)
		{
			mType = ShapeType.Circle;
			mTw = mTf = Depth;
			// A solid circle has no slender plate elements, so both ratios are fixed at 1.
			mb_t = 1.0;
			mh_tw = 1.0;
			b1 = 0;
		}
		else throw new IXRARIXException("Member's section type is not supported for aluminum design.");

		// Shapes that set b1 above (I-shape, pipe, tube, rectangle, circle) store zero; the others
		// use the value passed in, or CalcBeta1 when none was given.
		mB1 = b1 ?? shape.CalcBeta1();
	}

	public AluminumShape WithHeatAffect(bool isHeatAffected)
	{
		// Passes the existing B1 so the copy keeps it and CalcBeta1 is not run again; the stored
		// section is reused and rebuilt with the same checks.
		return new AluminumShape(mSection, mAluminum, isHeatAffected, B1);
	}

	public ShapeType Type => mType;
	public bool IsChannel => Shape is IChannel;
	public bool IsIShape => Shape is I_IShape;
	public bool IsAngle => Shape is IAngle;
	public bool IsTee => Shape is ITee;
	public bool IsZee => Shape is IZee;
	public bool IsPipe => Shape is IPipe;
	public bool IsRectangularTube => Shape is IRectangularTube;
	public bool IsRectangle => Shape is IRectangle;
	public bool IsCircle => Shape is ICircle;
	/// <summary>
	/// A rolled tee counts as tapered when either the web or the flange thickness differs between
	/// its two ends.
	/// </summary>
	public bool IsTaperedTee => Shape is IRolledTee roll && !(DoubleUtility.Equals(roll.BottomWebThickness, roll.TopWebThickness) &&
		DoubleUtility.Equals(roll.FlangeEdgeThickness, roll.FlangeCenterThickness));
	public bool IsTaperedW => Shape is IRolledIShape roll && !DoubleUtility.Equals(roll.FlangeEdgeThickness, roll.FlangeCenterThickness);
	public bool IsTaperedChannel => Shape is IRolledChannel roll && !DoubleUtility.Equals(roll.FlangeEdgeThickness, roll.FlangeCenterThickness);

	public bool IsSquare => Shape is IRectangle rect && DoubleUtility.Equals(rect.Width, rect.Depth);
	public bool IsDoublySymmetric => IsIShape || IsRectangularTube || IsPipe || IsRectangle || IsCircle;
	public bool IsSinglySymmetric => IsChannel || IsTee;
	public bool IsTorsionallyOpen => IsChannel || IsIShape || IsAngle || IsTee || IsZee;

	public ICrossSectionProperties Shape => mProperties;

	public double Depth => Shape.Depth;
	/// <summary>
	/// For a zee, the flange width is used in place of the overall section width.
	/// </summary>
	public double Width => !IsZee ? Shape.Width : ((IZee)(Shape)).FlangeWidth;

	public double A => Shape.Area;
	public double I1 => Shape.I1;
	public double I2 => Shape.I2;
	public double S1plus => Shape.S1Plus;
	public double S1minus => Shape.S1Minus;
	public double S2plus => Shape.S2Plus;
	public double S2minus => Shape.S2Minus;
	/// <summary>
	/// Iz/Iy and rz/ry are the principal I1/I2 and R1/R2 under the names the design equations use.
	/// </summary>
	public double Iz => Shape.I1;
	public double Iy => Shape.I2;
	public double rz => Shape.R1;
	public double ry => Shape.R2;
	/// <summary>
	/// Sz1 is S1Minus and Sz2 is S1Plus; a positive moment therefore takes S1Minus as the
	/// compression modulus.
	/// </summary>
	public double Sz1 => Shape.S1Minus;
	public double Sz2 => Shape.S1Plus;
	public double Sy1 => Shape.S2Plus;
	public double Sy2 => Shape.S2Minus;

	public double SzCompression(bool positiveMoment) => positiveMoment ? Sz1 : Sz2;
	/// <summary>
	/// Tension is the opposite face from compression for the same moment sign.
	/// </summary>
	public double SzTension(bool positiveMoment) => SzCompression(!positiveMoment);
	public double SyCompression(bool positiveMoment) => positiveMoment ? Sy1 : Sy2;
	public double SyTension(bool positiveMoment) => SyCompression(!positiveMoment);

    public double ZSecX => Shape.Zx;
    public double ZSecY => Shape.Zy;			

    public double x => Shape.CentroidX;
	public double y => Shape.CentroidY;

	/// <summary>
	/// The constructor has already rejected null J, Ro, H and PrincipalShearCenter, so these
	/// dereferences hold for any constructed instance. Cw may still be null.
	/// </summary>
	public double J => Shape.J!.Value;
	public IPoint3D PrincipalShearCenter => Shape.PrincipalShearCenter!;
	public double ro => Shape.Ro!.Value;
	public double H => Shape.H!.Value;
	public double? Cw => Shape.Cw;

	/// <summary>
	/// Element thickness (inch)
	/// </summary>
	public double Tf => mTf;

	/// <summary>
	/// Element thickness (inch)
	/// </summary>
	public double Tw => mTw;

	/// <summary>
	/// Width-to-thickness ratio (inch)
	/// </summary>
	public double b_t => mb_t;

	/// <summary>
	/// Element height / width-to-thickness ratio (inch)
	/// </summary>
	public double h_tw => mh_tw;


	/// <summary>
	/// Beta 1 (horizontal beam axis) (AluMan - between 0.5 and 1.0 - from Table 4.4)
	/// </summary>
	public double B1 => mB1;

	public string AluminumName => mAluminum.ShortName;
	public bool IsHeatAffected => mIsHeatAffected;
	public bool IsArtificiallyAgedTemper => mAluminum.IsArtificiallyAgedTemper;

	// Elastic modulus E (ksi) - typical - minimum may also apply.
	public double E => mAluminum.E;
	public double G => mAluminum.G();

	//Torsion constant - 3.46 (rounded value of 122 for 6063-T6)
	public double kt => mAluminum.Kt;

	// Fb
	public double Ftu => DesignStress(mAluminum.Ftu, mAluminum.Ftuw);
	// Fbc
	public double Fty => DesignStress(mAluminum.Fty, mAluminum.Ftyw);
	// Fty/Ftyw=compressive yield strength - Fc
	public double Fcy => DesignStress(mAluminum.Fcy, mAluminum.Fcyw);
	// shear ultimate
	public double Fsu => DesignStress(mAluminum.Fsu, mAluminum.Fsuw);
	// Fsy
	public double Fsy => 0.6 * Fty;

	/// <summary>
	/// Returns the welded (heat-affected) value when IsHeatAffected is set, otherwise the typical
	/// value; Fsy follows Fty, so it switches too.
	/// </summary>
	private double DesignStress(double typStress, double heatStress) => !IsHeatAffected ? typStress : heatStress;
}
