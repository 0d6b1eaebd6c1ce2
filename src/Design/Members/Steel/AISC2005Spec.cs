/*
 * Checks steel members for shear, tension, compression, bending, combined forces, torsion,
 * composite action and seismic compactness under either ASD or LRFD. The two static instances
 * differ only in the mode flag, which picks the resistance multiplier: ASD uses 1/Ω and LRFD uses
 * φ. Each public check gets a nominal capacity from one of the nested static equation classes. It
 * then wraps the demand, multiplier and capacity in a CheckUnity. CheckCombined first calls the
 * strong-bending, weak-bending and axial checks and then joins their unities with an interaction
 * equation. The nested classes hold no state, so calls can come in any order.
 */
using System;
using System.Linq;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.Design.Results;
using IXRARIX.Design.Members.Model;
using IXRARIX.Core.Engineering;
using static IXRARIX.Core.Utility.FunctionalExtensions;

namespace IXRARIX.Design.Members.Steel
{
	/// <summary>
	/// Contains the logic for the 2005 AISC specification
	/// </summary>
	public class AISC2005Spec : ISteelSpec
	{
		/// <summary>
		/// The instance of the ASD AISC2005 implementation
		/// </summary>
		public static readonly AISC2005Spec ASD = new AISC2005Spec(true);

		/// <summary>
		/// The instance of the LRFD AISC2005 implementation
		/// </summary>
		public static readonly AISC2005Spec LRFD = new AISC2005Spec(false);

		/// <summary>
		/// True for the ASD instance and false for LRFD. The checks read it to choose a capacity
		/// multiplier: 1/1.67 (about 0.599) against 0.9 in most places, and 1/1.5 against 1.0 for
		/// qualified rolled I-shapes in strong-axis shear. It is also passed into the torsion and
		/// seismic equations.
		/// </summary>
		private readonly bool mASD;

		/// <summary>
		/// Private, so the ASD and LRFD fields are the only instances that outside code can reach.
		/// </summary>
		private AISC2005Spec(bool bASD)
		{
			mASD = bASD;
		}


		/// <summary>
		/// Calculates the check unity for shear
		/// </summary>
		/// <param name="shape">The shape to check</param>
		/// <param name="shearForce">The shear force in the shape</param>
		/// <param name="isWeak">True if this is the weak direction shear</param>
		/// <returns>The check unity for shear</returns>
		public CheckUnity CheckShear(SteelShape shape, double shearForce, bool isWeak)
		{
			// Angles must go through CheckShearAngle. ShearEqns.Vn has no Angle case, so its
			// default branch would throw.
			Debugging.AssertCondition(shape.Type != SteelShape.ShapeType.Angle, "Use dedicated function to check shear in steel angles.");
			// ASD turns Ω into the multiplier 1/Ω, so both modes hand CheckUnity a factor that
			// scales capacity. For a qualified rolled I-shape in strong-axis shear the factor is
			// 1/1.5 (about 0.667) or 1.0. Otherwise it is 1/1.67 or 0.9.
			double shearCoefficient = mASD ? 1 / ShearEqns.OmegaShear(shape, isWeak) : ShearEqns.PhiShear(shape, isWeak);
			var nominalShearCapacity = ShearEqns.Vn(shape, isWeak);
			return new CheckUnity(shearForce, shearCoefficient, nominalShearCapacity);
		}

		/// <summary>
		/// Calculates the check unity for shear
		/// </summary>
		/// <param name="angle">The shape to check</param>
		/// <param name="shearForce">The shear force in the shape</param>
		/// <param name="isGeoYDirection">True if this is the geometric y direction shear</param>
		/// <returns>The check unity for shear</returns>
		public CheckUnity CheckShearAngle(SteelShape angle, double shearForce, bool isGeoYDirection)
		{
			Debugging.AssertCondition(angle.Type == SteelShape.ShapeType.Angle, "Non-Angle sent to CheckShearAngle");
			// Angles never get the 1.5 / 1.0 factors that rolled I-shapes can get. Their
			// multiplier is fixed at 1/1.67 or 0.9.
			double shearCoefficient = mASD ? 1 / 1.67 : 0.9;
			var nominalShearCapacity = ShearEqns.Vn_Angle(angle, isGeoYDirection);
			return new CheckUnity(shearForce, shearCoefficient, nominalShearCapacity);
		}

		/// <summary>
		/// Checks the shape's tensile strength
		/// </summary>
		/// <param name="shape">The shape to check</param>
		/// <param name="tensionForce">The axial tension force in the shape</param>
		/// <returns>The check unity for tension</returns>
		public CheckUnity CheckTension(SteelShape shape, double tensionForce)
		{
			// The value passed here is the full gross-yield design strength, not a bare factor.
			// For example Fy = 50 and Area = 10 give 0.9 × 50 × 10 = 450 for LRFD, or about 299.4
			// for ASD. It is tagged with force units and reference D2-1.
			var tensionCoefficient = (mASD ? 1 / 1.67 : 0.9) * shape.Fy * shape.Area;
			return new CheckUnity(tensionForce, tensionCoefficient, ETUnit.FORCE_UNIT, "D2-1");
		}

		/// <summary>
		/// Checks the shape against a provided compressive demand.
		/// </summary>
		/// <param name="shape">The shape to check</param>
		/// <param name="compressionForce">The axial compression force in the shape. Zero or negative, but not positive</param>
		/// <param name="KLz">The effective length in the z direction</param>
		/// <param name="KLy">The effective length in the y direction</param>
		/// <param name="KLtor">The effective length in twisting</param>
		/// <param name="checkContrainedFTB">If set to <c>true</c> check contraint flange and twisting buckling for C shapes.</param>
		/// <returns>The check unity for compression</returns>
		public CheckUnity CheckCompression(SteelShape shape, double compressionForce, double KLz,
			double KLy, double KLtor, bool checkContrainedFTB)
		{
			// Despite the name, this holds the capacity multiplier in both modes: 1/1.67 for ASD,
			// 0.9 for LRFD.
			double omega = mASD ? 1 / 1.67 : 0.9;
			// Dispatches on shape type to the matching Pn routine. The result is a force, or an
			// error carried in the SpecCapacity.
			var Pn = AxialEqns.Pn(shape, KLz, KLy, KLtor);
			return new CheckUnity(compressionForce, omega, Pn);
		}


		/// <summary>
		/// Checks the strong axis flexure demand against the shape.
		/// </summary>
		/// <param name="shape">The shape to check</param>
		/// <param name="Mz">The moment about the strong Shape axis</param>
		/// <param name="Fx">The concrent axial demand</param>
		/// <param name="Lb">The unbraced length about the Shape z axis</param>
		/// <param name="Cb">The lateral-torsional buckling modifier</param>
		/// <returns>The check unity for strong axis flexure</returns>
		public CheckUnity CheckStrongBending(SteelShape shape, double Mz, double Fx, double Lb, double Cb)
		{
			// The sign of Mz picks positive or negative bending. For singly symmetric sections
			// this decides which flange is in compression through SzCompression and SzTension
			// further down.
			var Mnz = FlexureEqns.Mn(shape, Lb, Cb, false, Mz > 0);
			Debugging.AssertObject(Mnz, "Mn cannot be null");
			double coeffBz = mASD ? 1 / 1.67 : 0.9;
			return new CheckUnity(Mz, coeffBz, Mnz);
		}


		/// <summary>
		/// Checks the weak axis flexure demand against the shape.
		/// </summary>
		/// <param name="shape">The shape to check</param>
		/// <param name="My">The moment about the weak Shape axis</param>
		/// <param name="Fx">The concrent axial demand</param>
		/// <param name="Lb">The unbraced length about the Shape y axis</param>
		/// <returns>The check unity for weak axis flexure</returns>
		public CheckUnity CheckWeakBending(SteelShape shape, double My, double Fx, double Lb)
		{
			// Weak-axis bending always uses Cb = 1 and the isWeak path in FlexureEqns.Mn.
			var Mny = FlexureEqns.Mn(shape, Lb, 1, true, My > 0);
			Debugging.AssertObject(Mny, "Mn cannot be null");
			double coeffBy = mASD ? 1 / 1.67 : 0.9;
			return new CheckUnity(My, coeffBy, Mny);
		}


		/// <summary>
		/// The lateral-torsional buckling modifier 
		/// <para>
		/// Cb is determined from the linear variation in moments throughout the segment:
		/// </para><para>
		/// CB = 12.5Mmax / (2.5 Mmax + 3mA + 4mB + 3mC)
		/// </para><para>
		/// where the mx values are the absolute values of the moments about the strong axis
		/// calculated at the 1/4 point, center-span, and 3/4 points in the unbraced length segment.
		/// </para>
		/// </summary>
		/// <param name="shape">The AISC shape</param>
		/// <param name="Mmax">The absolute value of the maximum moment in the unbraced length segment</param>
		/// <param name="MA">The absolute value of the moment in the unbraced length segment at 1/4 the segment length</param>
		/// <param name="MB">The absolute value of the moment in the unbraced length segment at 1/2 the segment length</param>
		/// <param name="MC">The absolute value of the moment in the unbraced length segment at 3/4 the segment length</param>
		/// <param name="isReverseCurvature">True if the curvature is reversed</param>
		/// <returns>The modifier, between 1.0 and 3.0</returns>
		public double CalculateCb(SteelShape shape, double Mmax, double MA, double MB, double MC,
			bool isReverseCurvature)
		{
			// When all four moments are zero within DoubleUtility's tolerance, the method returns
			// 1 instead of dividing 0 by 0. Otherwise Cb = 12.5|Mmax|·Rm / (2.5|Mmax| + 3|MA| +
			// 4|MB| + 3|MC|), clamped to the range 1.0 to 3.0. For a uniform moment M this gives
			// 12.5/12.5 = 1.0. For Mmax = MB = M and MA = MC = 0.75M it gives 12.5/11 ≈ 1.136.
			// Absolute values are taken again here, so signed inputs work too.
			return
				!new[] { Mmax, MA, MB, MC }
				.Enumerate()
				.Any(d => DoubleUtility.NotZero(d))
				? 1
				: (12.5 * Math.Abs(Mmax) * Rm(shape, isReverseCurvature)
					/ (2.5 * Math.Abs(Mmax) + 3 * Math.Abs(MA) + 4 * Math.Abs(MB) + 3 * Math.Abs(MC)))
					.Map(cb => Math.Min(cb, 3.0))
					.Map(cb => Math.Max(cb, 1.0));
		}

		/// <summary>
		/// Gives the Rm factor of the Cb equation. It is 1 except for singly symmetric sections
		/// bent in reverse curvature, where it is 0.5 + 2(Iyc/Iy)². For example Iyc/Iy = 0.6 gives
		/// 0.5 + 0.72 = 1.22. Iyc comes from FlexureEqns.GetIyc, which treats the compression
		/// flange as a rectangle of thickness Tf and width Width.
		/// </summary>
		private static double Rm(SteelShape shape, bool isReverseCurvature)
		{
			if (shape.IsOnlySinglySymmetric && isReverseCurvature)
			{
				var ratio = FlexureEqns.GetIyc(shape) / shape.Iy;
				return 0.5 + 2 * ratio * ratio;
			}
			return 1;
		}

		/// <summary>
		/// Checks the combined biaxial bending and axial forces on the shape.
		/// </summary>
		/// <param name="shape">The shape to check</param>
		/// <param name="Fx">The axial demand</param>
		/// <param name="Mz">The strong axis moment demand</param>
		/// <param name="My">The weak axis moment demand</param>
		/// <param name="lengths">The bracing lengths</param>
		/// <param name="Cbz">The lateral-torsional buckling modifier</param>
		/// <param name="checkContrainedFTB">If set to <c>true</c> check contraint flange and twisting buckling for C shapes.</param>
		/// <returns>The combined check unity</returns>
		public CheckUnity CheckCombined(SteelShape shape, double Fx, double Mz, double My,
			BracingLengths lengths, double Cbz, bool checkContrainedFTB)
		{
			// A component with zero demand is set to unity 0 without calling its check. So a
			// member with no weak-axis moment, for instance, never reaches CheckWeakBending.
			var demandOverCapacity_bz = !DoubleUtility.IsZero(Mz)
				? (double)CheckStrongBending(shape, Mz, Fx, lengths.Lbz, Cbz)
				: 0;
			// Weak-axis bending uses lengths.Ly as its unbraced length. Strong-axis bending above
			// uses lengths.Lbz.
			var demandOverCapacity_by = !DoubleUtility.IsZero(My)
				? (double)CheckWeakBending(shape, My, Fx, lengths.Ly)
				: 0;
			// A negative Fx is compression and goes to the buckling check with the three effective
			// lengths. A positive Fx goes to the gross-yield tension check. The cast to double
			// takes the unity value from the returned CheckUnity.
			var demandOverCapacity_c = !DoubleUtility.IsZero(Fx)
				? (double)(Fx < 0 ? CheckCompression(shape, Fx, lengths.KLz, lengths.KLy, lengths.KLtor, checkContrainedFTB)
					: CheckTension(shape, Fx))
				: 0;
			string reference;
			double sum;
			// Doubly and singly symmetric sections use the bilinear H1 interaction. All other
			// sections fall to the plain linear sum labelled H2-1.
			if (shape.IsDoublySymmetric || shape.IsOnlySinglySymmetric)
			{
				// The 0.2 axial unity threshold decides which H1 form applies. For axial 0.3 with
				// bending 0.5 and 0.1: 0.3 + 8/9 × 0.6 ≈ 0.833 under H1-1a. For axial 0.1 with the
				// same bending: 0.05 + 0.6 = 0.65 under H1-1b.
				if (demandOverCapacity_c >= 0.2)
				{
					sum = demandOverCapacity_c + 8.0 / 9.0 * (demandOverCapacity_bz + demandOverCapacity_by);
					reference = "H1-1a";
				}
				else
				{
					sum = (demandOverCapacity_c / 2) + (demandOverCapacity_bz + demandOverCapacity_by);
					reference = "H1-1b";
				}
			}
			else
			{
				sum = demandOverCapacity_c + demandOverCapacity_bz + demandOverCapacity_by;
				reference = "H2-1 principal";
			}
			// The three component unities are attached as unitless details, so a report can show
			// which action drives the combined value.
			return new CheckUnity(sum, reference)
				.WithDetail("Axial Unity", demandOverCapacity_c, ETUnit.UNITLESS_UNIT)
				.WithDetail("Mz Unity", demandOverCapacity_bz, ETUnit.UNITLESS_UNIT)
				.WithDetail("My Unity", demandOverCapacity_by, ETUnit.UNITLESS_UNIT);
		}

		/// <summary>
		/// Checks the combined torsion load to resisting load ratio
		/// </summary>
		/// <param name="shape">The torsional member shape to check</param>
		/// <param name="unityP">The axial check unity</param>
		/// <param name="unityMz">The strong axis bending check unity</param>
		/// <param name="unityMy">The weak axis bending check unity</param>
		/// <param name="unityVz">The strong axis shear check unity</param>
		/// <param name="unityVy">The weak axis shear check unity</param>
		/// <param name="Tx">The torsion moment</param>
		/// <param name="phi1">The advanced analysis rotation that causes St Venant shear, if advanced analysis is being performed</param>
		/// <param name="phi2">The advanced analysis rotation that causes normal strrses due to warping, if advanced analysis is being performed</param>
		/// <param name="phi3">The advanced analysis rotation that causes flexural warping shear, if advanced analysis is being performed</param>
		/// <param name="L">The unbraced length</param>
		public CheckUnity CheckCombinedTorsion(SteelShape shape, double unityP, double unityMz, double unityMy, double unityVz, double unityVy, double Tx, double? phi1, double? phi2, double? phi3, double L)
		{
			// Passes the mode flag so the torsion equations pick the same ASD/LRFD multiplier as
			// the other checks. The flexural and axial unities must come from the earlier checks.
			return TorsionEqns.CheckCombined(shape, mASD, unityP, unityMz, unityMy, unityVz, unityVy, Tx, phi1, phi2, phi3, L);
		}

		/// <summary>
		/// Checks the Venant torsional shear stress
		/// </summary>
		public CheckUnity CheckTorsionShear(SteelShape shape, double Tx, double? phi1, double? phi3, double L)
		{
			// phi1 and phi3 are optional advanced-analysis rotations. When phi1 is null the twist
			// rate is derived from Tx/(GJ), and when phi3 is null there is no warping shear term.
			return TorsionEqns.CheckShear(shape, mASD, Tx, phi1, phi3, L);
		}

		/// <summary>
		/// Checks the Warping torsional normal stress
		/// </summary>
		public CheckUnity CheckTorsionNormal(SteelShape shape, double phi2)
		{
			// Warping normal stress needs phi2 from an advanced analysis. Shapes other than
			// I-shapes and channels have a zero warping function, so their stress is zero.
			return TorsionEqns.CheckNormal(shape, mASD, phi2);
		}

		/// <summary>
		/// Determines the composite plastic bending stength based on specified slab thickness
		/// </summary>
		/// <param name="shape">The AISC shape</param>
		/// <param name="compositeBeam">The AISC steel deck</param>
		/// <param name="Mz">The Total strong axis moment</param>
		/// <param name="Lb">The unbraced length for the positive moment strong axis</param>
		/// <param name="L">The beam distance between supports</param>
		/// <param name="Nstuds"> The specified number of stud connectors</param>
		/// <returns>The beam capacity </returns>
		public CheckUnity CheckCompositeBending(SteelShape shape, CompositeBeamParameters compositeBeam, double Mz, double Lb, double L, int Nstuds)
		{
			// The web must pass the compactness gate before any composite capacity is computed.
			// When it fails, the error CheckUnity is returned instead of a capacity.
			Debugging.AssertObject(compositeBeam, "compositeBeam sent to CheckCompositeBending");

			var compositeError = CompositeCompactError(shape, Mz);
			if (compositeError != null)
				return compositeError;

			// With no studs the beam is checked as bare steel: strong axis, Cb = 1,
			// negative-moment branch. With studs, the composite positive plastic moment from the
			// stud force is used.
			var mn = Nstuds == 0 ? FlexureEqns.Mn(shape, Lb, 1, false, false) : CompositeEqns.PositiveMn(shape, compositeBeam, L, Nstuds);
			Debugging.AssertObject(mn, "Mn cannot be null");
			double coeffBz = mASD ? 1 / 1.67 : 0.9;
			return new CheckUnity(Mz, coeffBz, mn);
		}

		private static CheckUnity CompositeCompactError(SteelShape shape, double Mz)
		{
			// The web limit is h/tw ≤ 3.76√(E/Fy). With E = 29000 and Fy = 50, √(E/Fy) ≈ 24.08 and
			// the limit is about 90.6. A null return means the web passes.
			if (shape.h_tw <= 3.76 * shape.Sqrt_E_Fy) return null;
			return new CheckUnity(Mz, ETUnit.MOMENT_UNIT, "I3.2a(a)", "Section must meet referenced compactness criteria.");
		}

		/// <summary>
		/// Calculates the deflection scale. This is a factor by which the deflection on a the bare steel beam
		/// must be multiplied to produce a deflection on the specified composite beam.  This value ranges from
		/// zero to unity, and it must account for both steel strain compatibility (from steel studs) and minimum interaction.
		/// </summary>
		/// <param name="shape">The AISC shape</param>
		/// <param name="cb">The AISC steel deck</param>
		/// <param name="span">The beam span</param>
		/// <param name="Nstuds">The number of studs</param>
		public DeflectionScale CalcCompositeDeflectionScale(SteelShape shape, CompositeBeamParameters cb, double span, int Nstuds)
		{
			// Returns Iz divided by a lower-bound transformed inertia built from the total stud
			// force. The factor scales bare-steel deflection, and it is 0 when that inertia is not
			// positive.
			return CompositeEqns.DeflectionScale(shape, cb, span, Nstuds);
		}

		/// <summary>
		/// Checks to see if the cross-section has a valid geometry for composite construction
		/// </summary>
		/// <param name="shape">The AISC shape</param>
		/// <param name="cb">The AISC steel deck</param>
		public CheckUnity CheckCompositeDetailing(SteelShape shape, CompositeBeamParameters cb)
		{
			// Returns null when every detailing rule passes. Otherwise it returns a unity of 1
			// that carries the first failing rule's message and code reference.
			return CompositeEqns.CheckCompositeDetailing(shape, cb);
		}

		/// <summary>
		/// Does seismic compactness checks and gets the unity.
		/// </summary>
		/// <param name="shape">The shape.</param>
		/// <param name="sp">The SteelParameter.</param>
		/// <param name="hasFlexure">if set to <c>true</c> the member has flexure.</param>
		/// <param name="Pu">The demand compressive capacity.</param>
		/// <param name="framing">The framing.</param>
		/// <returns>
		/// The CheckUnity for the shape.
		/// </returns>
		public CheckUnity CheckSeismicCompact(SteelShape shape, SteelParameters sp, bool hasFlexure, double Pu, Framing framing)
		{
			// Returns null when the member has no seismic compactness requirement, so callers must
			// handle a null unity.
			if (sp.SeismicCompact2005 == SeismicCompact2005.NoRequirements) return null;
			// The multiplier passed in is the same 1/1.67 or 0.9 used elsewhere. The seismic
			// routine uses it only to scale the axial yield term of the web limit. The out values
			// become the demand ratio and limit of the returned unity.
			SeismicEqns.IsSeismicCompact(shape, hasFlexure, sp.SeismicCompact2005, mASD ? 1 / 1.67 : 0.9, Pu, out double memberRatio, out double Lambda);
			return new CheckUnity(memberRatio, Lambda, ETUnit.UNITLESS_UNIT, "8.2b Seismic");
		}


		/// <summary>
		/// Works out the compressive strength Pn as critical stress × gross area. Each shape
		/// routine first finds elastic buckling stresses Fe: flexural (E3-4) and torsional or
		/// flexural-torsional (E4) where they apply. It maps them to Fcr through the E3 curve,
		/// repeats the mapping with the slender-element factor Q (E7), and takes the controlling
		/// Fcr. An error in any Fe becomes a force-unit error through ForceCapacity and is returned
		/// at once.
		/// </summary>
		private static class AxialEqns
		{
			/// <summary>
			/// Used as Fe when an effective length is zero or negative. An infinite Fe makes the
			/// inelastic curve return Fy.
			/// </summary>
			private const double Infinity = double.PositiveInfinity;

			// Uses Equations from AISC Specification for Structural Steel Buildings dated March 9, 2005
			// Numbered E followed by the equation number
			public static SpecCapacity Pn(SteelShape shape, double KL1, double KL2, double KLtor)
			{
				Debugging.AssertObject(shape, "shape sent to Pn is null");
				// Every ShapeType handled by the design code must appear here. An unlisted type
				// throws instead of returning a capacity.
				switch (shape.Type)
				{
					case SteelShape.ShapeType.IShape:
						return Pn_IShape(shape, KL1, KL2, KLtor);
					case SteelShape.ShapeType.Channel:
						return Pn_Channel(shape, KL1, KL2, KLtor);
					case SteelShape.ShapeType.RectangularTube:
						return Pn_RectangularTube(shape, KL1, KL2);
					case SteelShape.ShapeType.Pipe:
						return Pn_Pipe(shape, KL1, KL2);
					case SteelShape.ShapeType.Tee:
						return Pn_Tee(shape, KL1, KL2, KLtor);
					case SteelShape.ShapeType.DoubleAngle:
						return Pn_DoubleAngle(shape, KL1, KL2, KLtor);
					case SteelShape.ShapeType.Angle:
						return Pn_Angle(shape, KL1, KL2, KLtor);
					case SteelShape.ShapeType.Rectangle:
					case SteelShape.ShapeType.Circle:
						return Pn_SolidShape(shape, KL1, KL2);
					default:
						throw new IXRARIXException("Error in Nominal compressive strength calculations.  Did you add a new ShapeType?");
				}
			}

			private static SpecCapacity Pn_IShape(SteelShape shape, double KL1, double KL2, double KLtor)
			{
				// KL/r about each axis, using R1 and R2 from the section data.
				TypicalSlenderness(shape, KL1, KL2, out double KL_rx, out double KL_ry);

				//E3 Flexural buckling
				var Fe_E3 = Fe_Eqn_E3_4(shape.E, Math.Max(KL_rx, KL_ry));
				if (Fe_E3.Error != null)
					return ForceCapacity(Fe_E3, shape);
				var FcrE3 = Fcr_E3(shape, Fe_E3.Capacity).WithDetail(Fe(Fe_E3));

				//E4 Torsional or flexural-torsional buckling
				var Fe_E4 = Fe_Eqn_E4_4(shape, KLtor);
				if (Fe_E4.Error != null)
					return ForceCapacity(Fe_E4, shape);
				// The torsional Fe runs through the same E3-2/E3-3 curve as flexural buckling,
				// giving a second Fcr candidate.
				var FcrE4 = Fcr_E3(shape, Fe_E4.Capacity).WithDetail(Fe(Fe_E4));

				//E7 Slender elements
				var Fe_E7 = SpecCapacityComparer.Controlling(Fe_E3, Fe_E4);
				double Qs = Qs_flanges(shape);
				// The web factor Qa depends on the stress f that the member can reach. So Fcr_E7
				// is called first with Q = 1 to get that stress, and then again with Qs·Qa. With Q
				// = 0.8, Fy = 50 and Fe = 100, QFy/Fe = 0.4, which is ≤ 2.25, so Fcr = 0.658^0.4 ×
				// 40 ≈ 33.8.
				double Qa_G = Qa_webs(shape, Fcr_E7(shape, Fe_E7.Capacity, 1).Capacity);
				var FcrE7 = Fcr_E7(shape, Fe_E7.Capacity, Qs * Qa_G).WithDetail(Fe(Fe_E7))
					.WithDetail("Qs", ETUnit.UNITLESS_UNIT, Qs)
					.WithDetail("Qa", ETUnit.UNITLESS_UNIT, Qa_G);

				//lowest of the 3
				return ForceCapacity(SpecCapacityComparer.Controlling(FcrE3, FcrE4, FcrE7), shape);
			}

			private static SpecCapacity Pn_Channel(SteelShape shape, double KL1, double KL2, double KLtor)
			{
				TypicalSlenderness(shape, KL1, KL2, out double KL_rx, out double KL_ry);

				//E3 Flexural buckling
				var Fe_E3 = Fe_Eqn_E3_4(shape.E, Math.Max(KL_rx, KL_ry));
				if (Fe_E3.Error != null)
					return ForceCapacity(Fe_E3, shape);
				var FcrE3 = Fcr_E3(shape, Fe_E3.Capacity).WithDetail(Fe(Fe_E3));

				//E4 Torsional or flexural-torsional buckling
				if (!shape.Cw.HasValue)
				{
					// Channels need Cw for the flexural-torsional term. A missing value stops the
					// check with an exception rather than assuming zero.
					throw new IXRARIXException("The steel shape must have a positive value for Cw.");
				}
				// For channels the x-axis slenderness is passed as the symmetry-axis input of
				// E4-5, together with the real warping constant.
				var Fe_E4 = Fe_Eqn_E4_5(shape, KL_rx, KLtor, shape.Cw.Value);
				if (Fe_E4.Error != null)
					return ForceCapacity(Fe_E4, shape);
				var FcrE4 = Fcr_E3(shape, Fe_E4.Capacity).WithDetail(Fe(Fe_E4));

				//E7 Slender elements
				var Fe_E7 = SpecCapacityComparer.Controlling(Fe_E3, Fe_E4);
				double Qs = Qs_flanges(shape);
				double Qa_G = Qa_webs(shape, Fcr_E7(shape, Fe_E7.Capacity, 1).Capacity);
				var FcrE7 = Fcr_E7(shape, Fe_E7.Capacity, Qs * Qa_G).WithDetail(Fe(Fe_E7))
					.WithDetail("Qs", ETUnit.UNITLESS_UNIT, Qs)
					.WithDetail("Qa", ETUnit.UNITLESS_UNIT, Qa_G);

				//lowest of the 3
				return ForceCapacity(SpecCapacityComparer.Controlling(FcrE3, FcrE4, FcrE7), shape);
			}

			private static SpecCapacity Pn_RectangularTube(SteelShape shape, double KL1, double KL2)
			{
				TypicalSlenderness(shape, KL1, KL2, out double KL_rx, out double KL_ry);

				//E3 Flexural buckling
				var Fe_E3 = Fe_Eqn_E3_4(shape.E, Math.Max(KL_rx, KL_ry));
				if (Fe_E3.Error != null)
					return ForceCapacity(Fe_E3, shape);
				var FcrE3 = Fcr_E3(shape, Fe_E3.Capacity).WithDetail(Fe(Fe_E3));

				//E7 Slender elements
				double Qa = Qa_recTube(shape);
				// Tubes skip torsional buckling, so the E7 reduction starts from the flexural Fe.
				// Qa here covers both the flanges and the webs of the tube.
				var FcrE7 = Fcr_E7(shape, Fe_E3.Capacity, Qa).WithDetail(Fe(Fe_E3))
					.WithDetail("Qa", ETUnit.UNITLESS_UNIT, Qa);

				//lowest of the 2
				return ForceCapacity(SpecCapacityComparer.Controlling(FcrE3, FcrE7), shape);
			}

			private static SpecCapacity Pn_Pipe(SteelShape shape, double KL1, double KL2)
			{
				TypicalSlenderness(shape, KL1, KL2, out double KL_rx, out double KL_ry);

				//E3 Flexural buckling
				var Fe_E3 = Fe_Eqn_E3_4(shape.E, Math.Max(KL_rx, KL_ry));
				if (Fe_E3.Error != null)
					return ForceCapacity(Fe_E3, shape);
				var FcrE3 = Fcr_E3(shape, Fe_E3.Capacity).WithDetail(Fe(Fe_E3));

				//E7 Slender elements
				double Qa = Qa_pipe(shape);
				// Pipes follow the tube pattern, but Qa comes from the D/t rule in Qa_pipe.
				var FcrE7 = Fcr_E7(shape, Fe_E3.Capacity, Qa).WithDetail(Fe(Fe_E3))
					.WithDetail("Qa", ETUnit.UNITLESS_UNIT, Qa);

				//lowest of the 2
				return ForceCapacity(SpecCapacityComparer.Controlling(FcrE3, FcrE7), shape);
			}

			private static SpecCapacity Pn_Tee(SteelShape shape, double KL1, double KL2, double KLtor)
			{
				// Tees and double angles assign KL1 and KL2 to the two radii according to which
				// geometric inertia is larger.
				Tand2L_Slenderness(shape, KL1, KL2, out double KL_rx, out double KL_ry);

				//E3 Flexural buckling
				var Fe_E3 = Fe_Eqn_E3_4(shape.E, Math.Max(KL_rx, KL_ry));
				if (Fe_E3.Error != null)
					return ForceCapacity(Fe_E3, shape);
				var FcrE3 = Fcr_E3(shape, Fe_E3.Capacity).WithDetail(Fe(Fe_E3));

				//E4 Flexural-torsional buckling
				var FcrE4 = Fcr_Eqn_E4_2(shape, KL_ry);

				//E4-5 Torsion
				var Fe_E5 = Fe_Eqn_E4_5(shape, KL_ry, KLtor, 0);
				if (Fe_E5.Error != null)
					return ForceCapacity(Fe_E5, shape);

				//E7 Slender elements
				var Fe_E35 = SpecCapacityComparer.Controlling(Fe_E3, Fe_E5);
				// A tee is as slender as its worse element, so the smaller of the flange and stem
				// Qs is used.
				double Qs = Math.Min(Qs_flanges(shape), Qs_teeStem(shape));
				var FcrE7 = Fcr_E7(shape, Fe_E35.Capacity, Qs).WithDetail(Fe(Fe_E35))
					.WithDetail("Qs", ETUnit.UNITLESS_UNIT, Qs);

				//lowest of the 3
				return ForceCapacity(SpecCapacityComparer.Controlling(FcrE3, FcrE4, FcrE7), shape);
			}

			private static SpecCapacity Pn_DoubleAngle(SteelShape shape, double KL1, double KL2, double KLtor)
			{
				Tand2L_Slenderness(shape, KL1, KL2, out double KL_rx, out double KL_ry);

				//E3 Flexural buckling
				var Fe_E3 = Fe_Eqn_E3_4(shape.E, Math.Max(KL_rx, KL_ry));
				if (Fe_E3.Error != null)
					return ForceCapacity(Fe_E3, shape);
				var FcrE3 = Fcr_E3(shape, Fe_E3.Capacity).WithDetail(Fe(Fe_E3));

				//E4 Flexural-torsional buckling
				var FcrE4 = Fcr_Eqn_E4_2(shape, KL_ry);

				//E4-5 Torsion
				var Fe_E5 = Fe_Eqn_E4_5(shape, KL_ry, KLtor, 0);
				if (Fe_E5.Error != null)
					return ForceCapacity(Fe_E5, shape);

				//E7 Slender elements
				var Fe_E35 = SpecCapacityComparer.Controlling(Fe_E3, Fe_E5);
				// Both legs of a double angle are treated as unstiffened angle legs through
				// Qs_angleShapes.
				double Qs = Qs_angleShapes(shape);
				var FcrE7 = Fcr_E7(shape, Fe_E35.Capacity, Qs).WithDetail(Fe(Fe_E35))
					.WithDetail("Qs", ETUnit.UNITLESS_UNIT, Qs);

				//lowest of the 3
				return ForceCapacity(SpecCapacityComparer.Controlling(FcrE3, FcrE4, FcrE7), shape);
			}

			private static SpecCapacity Pn_Angle(SteelShape shape, double KL1, double KL2, double KLtor)
			{
				// Single angles take R1 and R2 directly, the same computation that
				// TypicalSlenderness performs.
				double KL_rx = KL1 / shape.Shape.R1;
				double KL_ry = KL2 / shape.Shape.R2;

				//E3 Flexural buckling
				var Fe_E3 = Fe_Eqn_E3_4(shape.E, Math.Max(KL_rx, KL_ry));
				if (Fe_E3.Error != null)
					return ForceCapacity(Fe_E3, shape);
				var FcrE3 = Fcr_E3(shape, Fe_E3.Capacity).WithDetail(Fe(Fe_E3));

				//E4-6 Flexural-torsional buckling
				var b_t = Math.Max(shape.b_t, shape.h_tw);
				var Fe_E6 = Fe_Eqn_E4_6(shape, KL_rx, KL_ry, KLtor);
				if (Fe_E6.Error != null)
					return ForceCapacity(Fe_E6, shape);
				// When b/t ≤ 20 this candidate is null and the E7 step falls back to the flexural
				// Fe alone. E4-6 is still solved above, so an error from it is returned even then.
				var FcrE6 = b_t > 20 ? Fcr_E3(shape, Fe_E6.Capacity).WithDetail(Fe(Fe_E6)) : null;

				var Fe_E36 = b_t > 20 ? SpecCapacityComparer.Controlling(Fe_E6, Fe_E3) : Fe_E3;

				//E7 Slender elements
				double Qs = Qs_angleShapes(shape);
				var FcrE7 = Fcr_E7(shape, Fe_E36.Capacity, Qs).WithDetail(Fe(Fe_E36))
					.WithDetail("Qs", ETUnit.UNITLESS_UNIT, Qs);

				//lowest of the 3
				return ForceCapacity(SpecCapacityComparer.Controlling(FcrE3, FcrE6, FcrE7), shape);
			}

			private static SpecCapacity Pn_SolidShape(SteelShape shape, double KL1, double KL2)
			{
				TypicalSlenderness(shape, KL1, KL2, out double KL_rx, out double KL_ry);

				//E3 Flexural buckling
				var Fe_E3 = Fe_Eqn_E3_4(shape.E, Math.Max(KL_rx, KL_ry));
				if (Fe_E3.Error != null)
					return ForceCapacity(Fe_E3, shape);

				// Solid rectangles and circles have no thin elements, so flexural buckling alone
				// sets Pn and the Fe detail is attached to the force result.
				return ForceCapacity(Fcr_E3(shape, Fe_E3.Capacity), shape).WithDetail(Fe(Fe_E3));
			}

			/// <summary>
			/// When Fy/Fe ≤ 2.25 the inelastic curve 0.658^(Fy/Fe)·Fy (E3-2) applies; otherwise the
			/// elastic 0.877·Fe (E3-3). With Fy = 50: Fe = 100 gives ratio 0.5 and Fcr ≈ 40.6,
			/// while Fe = 20 gives ratio 2.5 and Fcr = 17.5.
			/// </summary>
			private static SpecCapacity Fcr_E3(SteelShape shape, double Fe)
			{
				//SLOW, STOCKY MEMBER
				if (shape.Fy / Fe <= 2.25)
					return StressCapacity(InelasticBuckling(shape.Fy, Fe), "E3-2");

				//FAST, SLENDER MEMBER
				return StressCapacity(ElasticBuckling(Fe), "E3-3");
			}

			//E3-2
			private static double InelasticBuckling(double fy, double fe)
			{
				// An infinite Fe gives Fy directly, which is the limit of the power term as Fy/Fe
				// tends to 0.
				return IsInfinity(fe)
					? fy
					: Math.Pow(0.658, fy / fe) * fy;
			}

			//E3-3
			private static double ElasticBuckling(double fe)
			{
				// Only reached when Fy/Fe > 2.25, that is, for slender members.
				return 0.877 * fe;
			}

			//E3-4
			private static SpecCapacity Fe_Eqn_E3_4(double E, double KL_r)
			{
				// Wraps the Euler stress as a stress capacity labelled E3-4, so it can carry an
				// error and appear in the details.
				return StressCapacity(EulerBuckling(E, KL_r), "E3-4");
			}

			//E3-4
			private static double EulerBuckling(double E, double KL_r)
			{
				// A zero or negative KL/r stands for a fully braced case, so it returns infinity
				// instead of dividing by zero.
				return KL_r <= 0
						? Infinity
						: (Math.Pow(Math.PI, 2) * E) / Math.Pow(KL_r, 2);
			}

			//E4-2
			private static SpecCapacity Fcr_Eqn_E4_2(SteelShape shape, double KL_rSymmetry)
			{
				// Fcry is the E3 critical stress about the symmetry axis. It is combined with Fcrz
				// = GJ/(A·ro²) by the E4-5 form, using H. Ro and H are nullable and read with
				// .Value, which throws if they are absent.
				double Fe_y = Fe_Eqn_E3_4(shape.E, KL_rSymmetry).Capacity;
				double Fcr_xy = Fcr_E3(shape, Fe_y).Capacity;

				if (KL_rSymmetry > 0)
				{
					double ro_2 = shape.Shape.Ro.Value * shape.Shape.Ro.Value;
					double Fe_z = (shape.G * shape.J) / (shape.Area * ro_2);
					return StressCapacity(Fe_Eqn_E4_5(Fcr_xy, Fe_z, shape.Shape.H.Value), "E4-2")
						.WithDetail("Fcry", ETUnit.STRESS_UNIT, Fcr_xy)
						.WithDetail("Fcrz", ETUnit.STRESS_UNIT, Fe_z);
				}
				// With zero symmetry-axis slenderness there is no flexural-torsional interaction
				// to combine, so Fcry alone is returned.
				return StressCapacity(Fcr_xy, "E4-2");
			}

			//E4-4
			private static SpecCapacity Fe_Eqn_E4_4(SteelShape shape, double KLz)
			{
				// Cw is required because the E4-4 torsional stress has a warping term.
				if (!shape.Cw.HasValue)
				{
					throw new IXRARIXException("The steel shape must have a positive, non-zero value for Cw.");
				}

				// Reuses the E4-9 expression with the shape's own Cw and only relabels the
				// reference as E4-4.
				return Fe_Eqn_E4_9(shape, KLz, shape.Cw.Value).WithReference("E4-4");
			}

			//E4-5
			private static SpecCapacity Fe_Eqn_E4_5(SteelShape shape, double KL_rSymmetry, double KLz, double Cw)
			{
				// Each partial Fe is checked for an error before the combination, so an error is
				// passed on instead of combined.
				SpecCapacity Fe_y = Fe_Eqn_E3_4(shape.E, KL_rSymmetry);
				if (Fe_y.Error != null)
					return Fe_y;

				SpecCapacity Fe_z = Fe_Eqn_E4_9(shape, KLz, Cw);
				if (Fe_z.Error != null)
					return Fe_z;

				// E4-5 merges Fey and Fez using H. For example Fey = 30, Fez = 40 and H = 0.8 give
				// (70/1.6) × (1 − √(1 − 3840/4900)) ≈ 43.75 × 0.535 ≈ 23.4. If either input is
				// infinite the result is the other input.
				return StressCapacity(Fe_Eqn_E4_5(Fe_y.Capacity, Fe_z.Capacity, shape.Shape.H.Value), "E4-5")
					.WithDetail(Fe(Fe_y, "y"))
					.WithDetail(Fe(Fe_z, "z"));
			}

			//E4-9
			private static SpecCapacity Fe_Eqn_E4_9(SteelShape shape, double KLz, double Cw)
			{
				double Ag = shape.Area;
				double E = shape.E;
				double G = shape.G;
				double J = shape.J;
				double ro = shape.Shape.Ro.Value;
				double ro_2 = ro * ro;

				// Fez = (π²·E·Cw/(KLz)² + G·J)/(A·ro²). A zero or negative KLz means torsion is
				// fully restrained and the stress is infinite.
				return StressCapacity(KLz > 0 ? ((Math.Pow(Math.PI, 2) * E * Cw / Math.Pow(KLz, 2)) + (G * J)) / (Ag * ro_2) : Infinity, "E4-9");
			}

			//E4-5
			private static double Fe_Eqn_E4_5(double Fey, double Fez, double H)
			{
				// If either input is infinite the combined stress is the other input (its limit).
				// This avoids infinity/infinity inside the square root.
				return (IsInfinity(Fey) || IsInfinity(Fez))
					? (IsInfinity(Fey) ? Fez : Fey)
					: ((Fey + Fez) / (2 * H)) * (1 - Math.Sqrt(1 - (4 * Fey * Fez * H / Math.Pow(Fey + Fez, 2))));
			}

			//E4-6
			private static SpecCapacity Fe_Eqn_E4_6(SteelShape shape, double KL_rx, double KL_ry, double KLz)
			{
				// When either flexural slenderness is zero the flexural-torsional stress is
				// infinite and no cubic is solved. Cw is needed below for the torsional term.
				if (DoubleUtility.IsZero(KL_rx) || DoubleUtility.IsZero(KL_ry))
					return StressCapacity(Infinity, "E4-6");
				if (!shape.Cw.HasValue)
				{
					throw new IXRARIXException("The steel shape must have a positive, non-zero value for Cw.");
				}

				double A = shape.Area;
				double E = shape.E;
				double G = shape.G;
				double J = shape.J;
				double Cw = shape.Cw.Value;
				double Iy = shape.Iz;// Weak Axis, but geometric
				double Ix = shape.Iy; // Strong Axis, but geometric
				double eBar_y = shape.PrincipalShearCenter.X;
				double eBar_x = shape.PrincipalShearCenter.Y;
				double r_o = shape.ro;
				// r̄o² is built from both shear-centre offsets and (Ix + Iy)/A, using this
				// section's geometric inertias. The ratios x_r and y_r below divide the offsets by
				// shape.ro instead.
				double r_o2 = Math.Pow(eBar_x, 2) + Math.Pow(eBar_y, 2) + (Ix + Iy) / A;

				double Fe_x = Fe_Eqn_E3_4(E, KL_rx).Capacity;
				double Fe_y = Fe_Eqn_E3_4(E, KL_ry).Capacity;
				double Fe_z = (Math.Pow(Math.PI, 2) * E * Cw / Math.Pow(KLz, 2) + G * J) / (A * r_o2);

				double x_r = Math.Pow(eBar_y / r_o, 2);
				double y_r = Math.Pow(eBar_x / r_o, 2);

				//Initial value calculated at 0 stress
				double equationResultJustPrior = E4_6_CubicEqn(0, Fe_x, Fe_y, Fe_z, x_r, y_r);
				double equationResultLower = 0;
				double equationResultJustAfter = 0;
				double closeLower = 0;
				double closeHigher = 0;

				//Find an interval containing a root of the cubic equation
				const int upperLimit = 100000;
				// Trial stresses go up in whole units from 1 to 99999. If no sign change or exact
				// zero turns up in that range, the bracket stays empty.
				double FeGuess = upperLimit + 1;
				for (int i = 1; i < upperLimit; i++)
				{
					//Test the next value.
					FeGuess = i;
					equationResultJustAfter = E4_6_CubicEqn(FeGuess, Fe_x, Fe_y, Fe_z, x_r, y_r);

					//If the result is of a different sign, we found a range with a zero
					if (equationResultJustAfter * equationResultJustPrior < 0)
					{
						closeLower = FeGuess - 1;
						equationResultLower = E4_6_CubicEqn(closeLower, Fe_x, Fe_y, Fe_z, x_r, y_r);
						closeHigher = FeGuess;
						break;
					}
					//Otherwise, if the result is zero, we're done
					if (DoubleUtility.IsZero(equationResultJustAfter))
					{
						// An exact zero at an integer trial is already the root, so no bisection
						// is needed.
						return StressCapacity(FeGuess, "E4-6");
					}
				}

				//If we didn't find a range for the zero, we have a problem
				if (closeHigher <= closeLower)
				{
					return new SpecCapacity("Cannot solve the cubic equation E4-6", ETUnit.STRESS_UNIT, "E4-6");
				}

				//Bisection within the interval
				double resolution = 0.001;
				// Halving a one-unit bracket 10 times gives a width of 1/1024, just under the
				// 0.001 resolution. So about 10 steps follow the scan.
				while (closeHigher - closeLower > resolution)
				{
					FeGuess = (closeLower + closeHigher) / 2.0;
					double newGuessResult = E4_6_CubicEqn(FeGuess, Fe_x, Fe_y, Fe_z, x_r, y_r);
					// Keeps the half whose ends still differ in sign. The lower end's value is
					// updated whenever the lower bound moves.
					if (newGuessResult * equationResultLower < 0)
					{
						closeHigher = FeGuess;
					}
					else
					{
						if (DoubleUtility.IsZero(newGuessResult))
						{
							return StressCapacity(FeGuess, "E4-6");
						}
						closeLower = FeGuess;
						equationResultLower = newGuessResult;
					}
				}

				//Resolved, so return the average value
				return StressCapacity((closeHigher + closeLower) / 2, "E4-6");
			}

			//E7-2 and E7-3
			private static SpecCapacity Fcr_E7(SteelShape shape, double Fe, double Q)
			{
				//SLOW, STOCKY MEMBER
				if (Q * shape.Fy / Fe <= 2.25)
					return StressCapacity(InelasticBuckling(Q * shape.Fy, Fe), "E7-2");

				//FAST, SLENDER MEMBER
				return StressCapacity(ElasticBuckling(Fe), "E7-3");
			}


			/// <summary>
			/// Residual of the E4-6 cubic: (Fe−Fex)(Fe−Fey)(Fe−Fez) − Fe²(Fe−Fey)(x/r)² −
			/// Fe²(Fe−Fex)(y/r)². The flexural-torsional stress is its lowest root.
			/// </summary>
			private static double E4_6_CubicEqn(double FeGuess, double Fex, double Fey, double Fez, double x_r, double y_r)
			{
				return (FeGuess - Fex) * (FeGuess - Fey) * (FeGuess - Fez)
					- Math.Pow(FeGuess, 2) * (FeGuess - Fey) * x_r
					- Math.Pow(FeGuess, 2) * (FeGuess - Fex) * y_r;
			}

			//Q_s
			private static double Qs_flanges(SteelShape shape)
			{
				// Section data with zero or negative slenderness ratios is rejected before any
				// reduction factor is formed.
				if (shape.b_t <= 0 || shape.h_tw <= 0)
					throw new IXRARIXException("Bad shape in Qs_flanges");

				// Limits 0.56 and 1.03 times √(E/Fy), about 13.5 and 24.8 for E = 29000 and Fy =
				// 50. Between them Qs falls linearly. For example b/t = 18 gives 1.415 − 0.74 × 18
				// × 0.0415 ≈ 0.862.
				if (shape.b_t <= (0.56 * shape.Sqrt_E_Fy))
					return 1.0;
				if (shape.b_t >= (1.03 * shape.Sqrt_E_Fy))
					return 0.69 * shape.E_Fy / Math.Pow(shape.b_t, 2);

				return 1.415 - 0.74 * shape.b_t * Math.Sqrt(shape.Fy / shape.E);
			}

			//Q_s
			private static double Qs_angleShapes(SteelShape shape)
			{
				if (shape.b_t <= 0 || shape.h_tw <= 0)
					throw new IXRARIXException("Bad shape in Qs_angles");

				// The larger leg slenderness governs. The limits 0.45 and 0.91 times √(E/Fy) are
				// about 10.8 and 21.9 for E/Fy = 580.
				double b_t = Math.Max(shape.b_t, shape.h_tw);

				if (b_t <= (0.45 * shape.Sqrt_E_Fy))
					return 1.0;

				if (b_t > (0.91 * shape.Sqrt_E_Fy))
					return 0.53 * shape.E / (shape.Fy * Math.Pow(b_t, 2));

				return 1.34 - 0.76 * b_t * Math.Sqrt(shape.Fy / shape.E);
			}

			private static double Qs_teeStem(SteelShape shape)
			{
				if (shape.b_t <= 0 || shape.h_tw <= 0)
					throw new IXRARIXException("Bad shape in Qs_teeStem");

				// The tee stem uses h/tw with limits 0.75 and 1.03 times √(E/Fy). Between them Qs
				// = 1.908 − 1.22·(d/t)·√(Fy/E).
				if (shape.h_tw <= (0.75 * shape.Sqrt_E_Fy))
					return 1.0;

				if (shape.h_tw > (1.03 * shape.Sqrt_E_Fy))
					return 0.69 * shape.E_Fy / Math.Pow(shape.h_tw, 2);

				return 1.908 - 1.22 * shape.h_tw * Math.Sqrt(shape.Fy / shape.E);
			}

			//Q_a Channels and I
			private static double Qa_webs(SteelShape shape, double FcrQ1)
			{
				if (shape.b_t <= 0 || shape.h_tw <= 0)
					throw new IXRARIXException("Bad shape in Qa_webs");

				// f must be positive because √(E/f) follows.
				Debugging.CheckCondition(FcrQ1 > 0, "Fcr with Q=1 must be greater than zero");

				// Effective web width is 1.92·tw·√(E/f)·(1 − 0.34·√(E/f)/(h/tw)) once h/tw ≥
				// 1.49√(E/f). Otherwise the full clear height D − 2Tf stays effective.
				double name = Math.Sqrt(shape.E / FcrQ1);
				double d = (shape.Depth - 2 * shape.Tf);
				double Qa_d = shape.h_tw >= 1.49 * name
					? 1.92 * shape.Tw * name * (1 - (0.34 * (name / shape.h_tw)))
					: d;
				// Only a width between 0 and the clear height removes area. A negative or
				// oversized effective width leaves Ae equal to the gross area.
				double reduction = (Qa_d < d && Qa_d >= 0) ? d - Qa_d : 0;
				double Ae = shape.Area - shape.Tw * reduction;

				// Qa = Ae/A, kept at 1.0 or below.
				return Ae <= shape.Area ? Ae / shape.Area : 1.0;
			}

			//Q_a RecTube
			private static double Qa_recTube(SteelShape shape)
			{
				if (shape.b_t <= 0 || shape.h_tw <= 0)
					throw new IXRARIXException("Bad shape in Qa_recTube");

				// Flat widths are taken as outer dimension minus three wall thicknesses. Each
				// wall's effective width uses the 0.38 coefficient once b/t ≥ 1.4√(E/Fy).
				double Sf = shape.Width - 3 * shape.Tw;
				double Bev = shape.b_t >= 1.4 * shape.Sqrt_E_Fy
					? 1.92 * shape.Tf * shape.Sqrt_E_Fy * (1.0 - 0.38 * shape.Sqrt_E_Fy / shape.b_t)
					: Sf;

				double flReduction = (Bev < Sf && Bev >= 0) ? Sf - Bev : 0;
				double Shf = shape.Depth - 3.0 * shape.Tf;
				double Bew = shape.h_tw >= 1.4 * shape.Sqrt_E_Fy
					? 1.92 * shape.Tw * shape.Sqrt_E_Fy * (1.0 - 0.38 * shape.Sqrt_E_Fy / shape.h_tw)
					: Shf;

				double webReduction = (Bew < Shf && Bew >= 0) ? Shf - Bew : 0;

				// Removes the ineffective width of both flanges and both webs, hence the factor 2.
				double Ae = shape.Area - 2 * (shape.Tf * flReduction + shape.Tw * webReduction);

				return Ae <= shape.Area ? Ae / shape.Area : 1.0;
			}

			//Q_a for round pipes
			private static double Qa_pipe(SteelShape shape)
			{
				if (shape.b_t <= 0 || shape.h_tw <= 0)
					throw new IXRARIXException("Bad shape in Qa_pipe");

				// Q drops below 1 only for 0.11·E/Fy < D/t < 0.45·E/Fy. Outside that band Q is 1.
				// With E/Fy = 580 the band is about 63.8 to 261. For example D/t = 100 gives 0.038
				// × 580/100 + 2/3 ≈ 0.887.
				if (!(shape.b_t < 0.45 * shape.E_Fy) || !(shape.b_t > 0.11 * shape.E_Fy))
					return 1; // If <= 0.11E/Fy, Q = 1.00

				return 0.038 * shape.E_Fy / shape.b_t + 2.0 / 3.0;
			}

			private static void TypicalSlenderness(SteelShape shape, double KL1, double KL2,
				out double KL_rx, out double KL_ry)
			{
				KL_rx = KL1 / shape.Shape.R1;
				KL_ry = KL2 / shape.Shape.R2;
			}

			private static void Tand2L_Slenderness(SteelShape shape, double KL1, double KL2,
				out double KL_rx, out double KL_ry)
			{
				// When the geometric x inertia is the larger one, KL1 pairs with Rz and KL2 with
				// Ry. Otherwise the lengths and radii are swapped between the two outputs, so
				// KL_ry is KL1/Rz.
				if (shape.IxGeo >= shape.IyGeo)
				{
					KL_rx = KL1 / shape.Rz;
					KL_ry = KL2 / shape.Ry;
				}
				else
				{
					KL_rx = KL2 / shape.Ry;
					KL_ry = KL1 / shape.Rz;
				}
			}

			private static SpecCapacity StressCapacity(double capacity, string reference)
			{
				return new SpecCapacity(capacity, ETUnit.STRESS_UNIT, reference);
			}

			private static SpecCapacity ForceCapacity(SpecCapacity stress, SteelShape shape)
			{
				Debugging.AssertObject(stress, "Fcr sent for ForceCapacity is null");
				// An error keeps its message and reference but switches to force units. A valid
				// stress is multiplied by the gross area, for example 30 × 10 = 300, and the
				// stress is kept as the Fcr detail.
				return stress.Error != null
					? new SpecCapacity(stress.Error, ETUnit.FORCE_UNIT, stress.Reference)
					: new SpecCapacity(stress.Capacity * shape.Area, ETUnit.FORCE_UNIT, stress.Reference)
						.WithDetail("Fcr", stress);
			}

			private static bool IsInfinity(double d)
			{
				return double.IsInfinity(d);
			}

			private static Detail Fe(SpecCapacity fe)
			{
				return Fe(fe, "");
			}

			private static Detail Fe(SpecCapacity fe, string dir)
			{
				// An infinite Fe would not format as a physical value, so it is reported as text
				// instead.
				return !IsInfinity(fe.Capacity)
					? new PhysicalDetail(FeName(fe, dir), ETUnit.STRESS_UNIT, fe.Capacity)
					: InfiniteFe(fe, dir);
			}

			private static Detail InfiniteFe(SpecCapacity fe, string dir)
			{
				return new TextDetail(FeName(fe, dir) + " = Infinity");
			}

			private static string FeName(SpecCapacity fe, string dir)
			{
				// Builds labels such as "Fey (E3-4)", so the details show which equation produced
				// each stress.
				return "Fe" + dir + " (" + fe.Reference + ")";
			}
		}

		/// <summary>
		/// Works out composite beam properties from stud, slab and deck data. The effective slab
		/// width and thickness and the per-stud strength Qn feed the compression force Cc and depth
		/// ac, which then give the plastic moment and the deflection scale. The detailing rules are
		/// run in a fixed order, and the first one that fails is the only one reported.
		/// </summary>
		private static class CompositeEqns
		{
			public static SpecCapacity PositiveMn(SteelShape shape, CompositeBeamParameters cb, double L, int Nstuds)
			{
				// The stud count and Qn give the slab force Cc and its depth ac. CompositeUtility
				// turns these into Mn. Slab, stud and reduction factors are attached as details.
				var CalcResult = CalcCc(shape, cb, L, Nstuds);
				var capacity = CompositeUtility.MnComposite(shape, cb, CalcResult.ac, CalcResult.Cc);
				return new SpecCapacity(capacity, ETUnit.MOMENT_UNIT, "I3.2a(a)")
					.WithDetail("Effective Studs", ETUnit.UNITLESS_UNIT, Nstuds)
					.WithDetail("Qn", ETUnit.FORCE_UNIT, NominalStudCapacity(cb))
					.WithDetail(new TextDetail((Nstuds < NStudsForFullComposite(shape, cb, L) ? "Partial" : "Full") + " Composite Behavior"))
					.WithDetail("Effective slab width", ETUnit.LENGTH_SMALL_UNIT, EffectiveSlabWidth(cb, L))
					.WithDetail("Effective slab thickness", ETUnit.LENGTH_SMALL_UNIT, EffectiveSlabThickness(cb))
					.WithDetail("Rg", ETUnit.UNITLESS_UNIT, Rg(cb))
					.WithDetail("Rp", ETUnit.UNITLESS_UNIT, Rp(cb));
			}

			private static (double ac, double Cc) CalcCc(SteelShape shape, CompositeBeamParameters cb, double L, int Nstuds)
			{
				double effectiveSlabWidth = EffectiveSlabWidth(cb, L);
				double effectiveSlabThickness = EffectiveSlabThickness(cb);
				// Total horizontal shear transfer ΣQn = number of studs × Qn per stud.
				double Qt = Nstuds * NominalStudCapacity(cb);
				return CompositeUtility.CalcCc(shape, cb.Fc, Qt, effectiveSlabWidth, effectiveSlabThickness);
			}

			public static DeflectionScale DeflectionScale(SteelShape shape, CompositeBeamParameters compositeBeam, double span, int Nstuds)
			{
				var Qt = Nstuds * NominalStudCapacity(compositeBeam);
				// The stud force is turned into an equivalent steel area Qt/Fy, so it can enter a
				// transformed-section inertia like the steel area.
				var studForceAsArea = Qt / shape.Fy;
				var Cc = CalcCc(shape, compositeBeam, span, Nstuds).Cc;
				var slabYBar = compositeBeam.SlabThickness - Cc / 2;
				var steelYBar = shape.Depth / 2;
				// ȳ is the area-weighted centroid of the steel, centred at Depth/2, and the
				// equivalent stud area, placed at 2·steelYBar + slabYBar.
				var ybar = (shape.Area * steelYBar + studForceAsArea * (2 * steelYBar + slabYBar)) / (shape.Area + studForceAsArea);
				// Parallel-axis theorem: steel Iz, plus the steel area times its offset squared,
				// plus the equivalent area times its offset squared.
				var IStar = shape.Iz + shape.Area * Math.Pow(ybar - steelYBar, 2) + studForceAsArea * Math.Pow(2 * steelYBar + slabYBar - ybar, 2);

				// The scale is Iz/I*. For example Iz = 500 and I* = 1000 give 0.5. A non-positive
				// I* gives 0.
				return new DeflectionScale(IStar <= 0 ? 0 : shape.Iz / IStar, new[]
				{
					new PhysicalDetail("ILB",ETUnit.INERTIA_UNIT,IStar),
					new PhysicalDetail("Effective Studs", ETUnit.UNITLESS_UNIT, Nstuds),
					new PhysicalDetail("ΣQn", ETUnit.FORCE_UNIT, Qt)
				}.Enumerate());
			}

			public static CheckUnity CheckCompositeDetailing(SteelShape shape, CompositeBeamParameters cb)
			{
				// A failure becomes a unity of 1 with the rule's code reference and message. No
				// failure maps to null.
				return CompositeDetailing(shape, cb).Map(check => check == null ? null : new CheckUnity(
					1, ETUnit.MOMENT_UNIT, check.CodeRef, check.Error));
			}

			private static DetailingError CompositeDetailing(SteelShape shape, CompositeBeamParameters cb)
			{
				// The ?? chain stops at the first non-null error. Changing the order changes which
				// rule is reported when several fail.
				return ShapeLimits(shape) ??
					ConcreteLimits(cb) ??
					StudLimits(shape, cb) ??
					ChannelLimits(shape, cb) ??
					DeckLimits(cb);
			}

			private static DetailingError ShapeLimits(SteelShape shape)
			{
				// Composite checks refuse steel with Fy above 75 stress units (I1.2).
				if (shape.Fy > 75)
					return new DetailingError("Steel yield stress cannot exceed " +
						Unit.show(ETUnit.STRESS_UNIT, 75.0, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT), "I1.2");

				return null;
			}

			private static DetailingError ConcreteLimits(CompositeBeamParameters cb)
			{
				// N150-weight concrete may go up to 10 stress units, other weights up to 6. Every
				// weight must be at least 3.
				double Fcmax = cb.ConcreteWeight == ConcreteWeight.N150 ? 10 : 6;
				if (cb.Fc < 3)
				{
					return Error("Concrete compressive strength cannot be less than " +
							Unit.show(ETUnit.STRESS_UNIT, 3.0, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT));
				}
				else if (cb.Fc > Fcmax)
				{
					return Error("Concrete compressive strength cannot exceed " +
							Unit.show(ETUnit.STRESS_UNIT, Fcmax, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT));
				}
				return null;
			}

			private static DetailingError DeckLimits(CompositeBeamParameters cb)
			{
				// Parallel deck with more than one stud across a rib and a rib width-to-height
				// ratio below 1.5 is rejected as unsupported for Rg.
				if (cb.DeckType == MetalDeck.Parallel && cb.Studs.Nr > 1
					&& cb.DeckRibWidth / cb.DeckRibHeight < 1.5)
				{
					return new DetailingError("Stud configuration not supported for calculation of Group Factor (Rg)", "I3.2d");
				}

				// With no deck there are no deck limits. Perpendicular and parallel decks share
				// the same geometric limits, and each returns its first failure.
				switch (cb.DeckType)
				{
					case MetalDeck.None:
						return null;
					case MetalDeck.Perpendicular:
					case MetalDeck.Parallel:
						if (SteelParameterEnums.IsChannelStud(cb.Studs.Type))
							return Error_Metal("Composite beams with metal deck must use welded stud connectors.");
						if (cb.DeckRibHeight > 3)
							return Error_Metal("Deck height cannot exceed " +
								Unit.show(ETUnit.LENGTH_SMALL_UNIT, 3.0, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT) + ".");
						if (cb.DeckRibWidth < 2)
							return Error_Metal("Average width of concrete rib cannot be less than " +
								Unit.show(ETUnit.LENGTH_SMALL_UNIT, 2.0, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT) + ".");
						// Studs must reach at least 1.5 above the rib, and at least 2 of slab must
						// sit above the deck.
						if (cb.Studs.Length - cb.DeckRibHeight < 1.5)
							return Error_Metal("Studs must extend at least " +
								Unit.show(ETUnit.LENGTH_SMALL_UNIT, 1.5, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT)
									+ " above the steel deck.");
						if (cb.SlabThickness - cb.DeckRibHeight < 2)
							return Error_Metal("The slab thickness above the steel deck cannot be less than " +
								Unit.show(ETUnit.LENGTH_SMALL_UNIT, 2.0, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT) + ".");
						break;
					default:
						throw new IXRARIXException("added a new MetalDeck type");
				}

				return null;
			}

			private static DetailingError StudLimits(SteelShape shape, CompositeBeamParameters cb)
			{
				// Channel connectors are checked by ChannelLimits. This method and that one each
				// return early for the other connector kind, so only one of them applies.
				if (SteelParameterEnums.IsChannelStud(cb.Studs.Type))
					return null;

				// Maximum stud diameter is 1 without deck and 0.75 with either deck orientation.
				double maxDia = cb.DeckType == MetalDeck.None ? 1 : 0.75;

				if (cb.Studs.Diameter > maxDia)
				{
					return new DetailingError("Stud diameter cannot exceed " +
							Unit.show(ETUnit.LENGTH_SMALL_UNIT, maxDia, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT) + ".", "I3.2c");
				}

				// The 2.5·tf diameter limit is only enforced when more than one stud stands in a
				// row.
				if (cb.Studs.Nr > 1 && cb.Studs.Diameter > 2.5 * shape.Tf)
				{
					return new DetailingError("Stud diameter cannot exceed 2.5 times the base metal thickness", "I3.2d");
				}

				// Stud length must be at least four diameters, and the slab must cover the stud by
				// at least 0.5.
				if (cb.Studs.Length < 4 * cb.Studs.Diameter)
				{
					return new DetailingError("Stud length cannot be less than 4 times the stud diameter", "I1.3");
				}

				if (cb.SlabThickness - cb.Studs.Length < 0.5)
				{
					return new DetailingError("Stud cover cannot be less than " +
							Unit.show(ETUnit.LENGTH_SMALL_UNIT, 0.5, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT) + ".", "I3.2d");
				}

				//Spacing
				double maxSpacingLimit = Math.Min(8 * EffectiveSlabThickness(cb), 36);

				// Maximum spacing is min(8 × effective slab thickness, 36). For example 3 gives 24
				// and 5 gives 36. Non-positive spacings are skipped by both spacing checks.
				if (cb.Studs.Spacings.Where(s => s > 0).Any(s => s > maxSpacingLimit))
				{
					return new DetailingError("Stud spacing cannot exceed " +
						Unit.show(ETUnit.LENGTH_SMALL_UNIT, maxSpacingLimit, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT), "I3.2d");
				}

				// Minimum longitudinal spacing is 4d on perpendicular deck and 6d otherwise. For d
				// = 0.75 that is 3 or 4.5.
				double minLongSpacingLimit = cb.DeckType == MetalDeck.Perpendicular ? 4 * cb.Studs.Diameter : 6 * cb.Studs.Diameter;

				if (cb.Studs.Spacings.Where(s => s > 0).Any(s => s < minLongSpacingLimit))
				{
					return new DetailingError("Stud spacing cannot be less than " +
						Unit.show(ETUnit.LENGTH_SMALL_UNIT, minLongSpacingLimit, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT), "I3.2d");
				}

				double minTransSpacing = 4 * cb.Studs.Diameter;
				// Width taken by a row: (Nr − 1) × 4d + d. For example Nr = 2 and d = 0.75 give
				// 3.75, which must fit on the flange and, for parallel deck, in the rib.
				double describeWidth = (cb.Studs.Nr - 1) * minTransSpacing + cb.Studs.Diameter;

				if (describeWidth > shape.Width)
				{
					return new DetailingError("Studs do not fit transversely on the beam.", "I3.2d");
				}

				if (cb.DeckType == MetalDeck.Parallel && describeWidth > cb.DeckRibWidth)
				{
					return new DetailingError("Studs do not fit transversely within the deck ribs.", "I3.2d");
				}

				return null;
			}

			private static DetailingError ChannelLimits(SteelShape shape, CompositeBeamParameters cb)
			{
				if (!SteelParameterEnums.IsChannelStud(cb.Studs.Type))
					return null;

				//Spacing
				double maxSpacingLimit = Math.Min(8 * EffectiveSlabThickness(cb), 36);

				if (cb.Studs.Spacings.Where(s => s > 0).Any(s => s > maxSpacingLimit))
				{
					return new DetailingError("Channel spacing cannot exceed " +
						Unit.show(ETUnit.LENGTH_SMALL_UNIT, maxSpacingLimit, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT), "I3.2d");
				}

				if (cb.Studs.Length > shape.Width)
				{
					return new DetailingError("The channel length cannot exceed the flange width.", "I3.2");
				}

				// The slab must stand at least 0.5 above the channel height that the local
				// function returns for the connector type.
				if (cb.SlabThickness - CoverRequired() < 0.5)
				{
					return new DetailingError("Channel cover cannot be less than " +
							Unit.show(ETUnit.LENGTH_SMALL_UNIT, 0.5, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT) + ".", "I3.2");
				}

				return null;

				// Maps the connector type to its height. Unknown types throw, matching the table
				// in NominalStudCapacity.
				double CoverRequired()
				{
					switch (cb.Studs.Type)
					{
						case Stud.C34:
							return 3;
						case Stud.C45:
							return 4;
						case Stud.C56:
							return 5;
						default:
							throw new IXRARIXException("bad stud type in channel stud properties function.");
					}
				}
			}

			private static double NominalStudCapacity(CompositeBeamParameters compositeBeam)
			{
				// √(f'c·Ec) is shared by the channel and headed-stud strength formulas.
				var sqrtFcEc = Math.Sqrt(compositeBeam.Fc * compositeBeam.ConcreteModulus);

				if (SteelParameterEnums.IsChannelStud(compositeBeam.Studs.Type))
				{
					// Each channel connector type maps to a fixed (Hmax, t) pair. An unknown type
					// throws before any strength is computed.
					var (Hmax, t) = compositeBeam.Studs.Type switch
					{
						Stud.C34 => (0.17, 0.273),
						Stud.C45 => (0.184, 0.296),
						Stud.C56 => (0.19, 0.32),
						_ => throw new IXRARIXException("bad stud type in channel stud properties function.")
					};
					//Qn (for channel) = 0.3(tf + 0.5tw)Lc*sqrt(f`c*Ec)
					return 0.3 * (t + 0.5 * Hmax) * compositeBeam.Studs.Length * sqrtFcEc;
				}

				var Asa = Math.PI * Math.Pow(compositeBeam.Studs.Diameter, 2) / 4;
				double rg = Rg(compositeBeam);
				double rp = Rp(compositeBeam);

				// Headed stud Qn = min(0.5·Asa·√(f'c·Ec), Rg·Rp·Asa·Fu). For d = 0.75, Asa = π ×
				// 0.5625/4 ≈ 0.442.
				return Math.Min(0.5 * Asa * sqrtFcEc, rg * rp * Asa * compositeBeam.Studs.Fu);
			}

			private static double Rg(CompositeBeamParameters cb)
			{
				// Group factor: 1 with no deck; 0.85 with two studs per rib and 0.7 with three or
				// more on perpendicular deck; 0.85 on parallel deck with rib width/height below
				// 1.5.
				switch (cb.DeckType)
				{
					case MetalDeck.None:
						return 1;
					case MetalDeck.Perpendicular:
						if (cb.Studs.Nr >= 3)
							return 0.7;
						if (cb.Studs.Nr == 2)
							return 0.85;
						return 1;
					case MetalDeck.Parallel:
						if (cb.DeckRibWidth / cb.DeckRibHeight < 1.5)
							return 0.85;
						return 1;
					default:
						throw new IXRARIXException("Added a new MetalDeck type?");
				}
			}

			private static double Rp(CompositeBeamParameters cb)
			{
				// Position factor: 0.75 except on perpendicular deck with EMidHt below 2, where it
				// is 0.6.
				switch (cb.DeckType)
				{
					case MetalDeck.None:
						return 0.75;
					case MetalDeck.Perpendicular:
						if (cb.Studs.EMidHt >= 2)
							return 0.75;
						return 0.6;
					case MetalDeck.Parallel:
						return 0.75;
					default:
						throw new IXRARIXException("Added a new MetalDeck type?");
				}
			}

			private static int NStudsForFullComposite(SteelShape shape, CompositeBeamParameters cb, double L)
			{
				// Full interaction needs ΣQn equal to the smaller of steel yield As·Fy and slab
				// crushing 0.85·f'c·beff·teff.
				var beamYield = shape.Area * shape.Fy;
				var slabYield = 0.85 * cb.Fc * EffectiveSlabWidth(cb, L) * EffectiveSlabThickness(cb);
				var Qn = NominalStudCapacity(cb);
				var minYield = Math.Min(beamYield, slabYield);
				var desiredStudNr = minYield / Qn;
				// Rounded up. For example a governing force of 500 with Qn = 21 gives 23.8, so 24
				// studs. The count is used only to label partial or full behaviour.
				return (int)Math.Ceiling(desiredStudNr);
			}

			private static double EffectiveSlabWidth(CompositeBeamParameters cb, double L)
			{
				// Effective width is min(L/4, beam spacing), or half that plus min(edge distance,
				// L/8) for a spandrel. For example L = 360 and spacing 120 give 90, and as a
				// spandrel with edge 6 the width is 45 + 6 = 51.
				var inspanLimit = Math.Min(L / 4, cb.BeamSpacing);
				if (!cb.IsSpandrel)
					return inspanLimit;
				else
					return inspanLimit * 0.5 + Math.Min(cb.EdgeDistance, L / 8);
			}

			private static double EffectiveSlabThickness(CompositeBeamParameters cb)
			{
				// Concrete counted above the deck: the full slab with no deck, the slab minus the
				// rib height on perpendicular deck, and the slab minus half the rib height on
				// parallel deck.
				switch (cb.DeckType)
				{
					case MetalDeck.None:
						return cb.SlabThickness;
					case MetalDeck.Perpendicular:
						return cb.SlabThickness - cb.DeckRibHeight;
					case MetalDeck.Parallel:
						return cb.SlabThickness - 0.5 * cb.DeckRibHeight;
					default:
						throw new IXRARIXException("Added a new MetalDeck type?");
				}
			}

			/// <summary>
			/// General limit errors are tagged I1.2 and metal-deck errors I3.2c, so callers get a
			/// code reference with every message.
			/// </summary>
			private static DetailingError Error(string error)
			{
				return new DetailingError(error, "I1.2");
			}

			private static DetailingError Error_Metal(string error)
			{
				return new DetailingError(error, "I3.2c");
			}

			/// <summary>
			/// Pairs a detailing message with its code reference. Both are set once in the
			/// constructor.
			/// </summary>
			private class DetailingError
			{
				private readonly string mError;

				public string Error => mError;

				private readonly string mCodeReferemce;

				public string CodeRef => mCodeReferemce;

				public DetailingError(string error, string codeRef)
				{
					mError = error;
					mCodeReferemce = codeRef;
				}
			}
		}

		/// <summary>
		/// Works out the nominal moment Mn for every shape family. Tees, double angles and single
		/// angles go to their own SpecCapacity routines. The other shapes find the limit states
		/// that apply to them, each as a plain number with a reference string, and keep the
		/// smallest. A limit state that does not apply stays at 1e30. A routine that returns 0
		/// signals a section outside the method's scope, which Mn reports as an error.
		/// </summary>
		private static class FlexureEqns
		{
			public static SpecCapacity Mn(SteelShape shape, double lb, double cb, bool isWeak, bool isPositiveM)
			{
				// The shape-specific interfaces are tested before shape.Type. A section that
				// matches one returns from its dedicated routine and never reaches the generic
				// limit states.
				if (shape.Shape is IXRARIX.Data.Shapes.ITee tee)
				{
					if (!isWeak)
						return MnTeeStrong(tee, shape.Material, lb, isPositiveM);

					return MnTeeWeak(tee, shape.Material, isPositiveM);
				}

				if (shape.Shape is IXRARIX.Data.Shapes.IDoubleAngle angle)
				{
					if (!isWeak)
						return MnDoubleAngleStrong(angle, shape.Material, lb, isPositiveM);

					return MnDoubleAngleWeak(angle, shape.Material, isPositiveM);
				}

				if (shape.Shape is IXRARIX.Data.Shapes.IAngle singleAngle)
				{
					if (!isWeak)
						return MnAngleStrong(singleAngle, shape.Material, lb, cb, isPositiveM);

					return MnAngleWeak(singleAngle, shape.Material, isPositiveM);
				}

				// 1e30 marks a limit state that does not apply or was not computed, so it never
				// wins the minimum below.
				double yield = 1e30;
				double Inelastic = 1e30;
				double slenderFlangeWeb = 1e30;
				double compressionFlangeYield = 1e30;
				double tensionFlangeYield = 1e30;
				double slenderWeb = 1e30;
				double slenderPipe = 1e30;

				string yieldMessage = "";
				string Inelasticmessage = "";
				string slenderFlangeWebMessage = "";
				string compressionFlangeYieldMessage = "";
				string tensionFlangeYieldMessage = "";
				string slenderWebmessage = "";
				string slenderPipeMessage = "";

				// Set only when a limit-state routine returned zero for a section outside its
				// range. Any text here replaces the numeric capacity.
				string errorMessage = null; //Any string output here represents an error

				switch (shape.Type)
				{
					case SteelShape.ShapeType.IShape:
						//F2-1
						yield = MnYield(shape, lb, isWeak, isPositiveM, out yieldMessage);

						//F2-2 and F2-3
						if (!isWeak)
						{
							// Lateral-torsional buckling applies only about the strong axis.
							// Weak-axis I-shapes keep the sentinel.
							Inelastic = MnLTB(shape, lb, cb, isWeak, isPositiveM, out Inelasticmessage);
						}

						//Flange local buckling
						slenderFlangeWeb = MnFLB(shape, isWeak, isPositiveM, out slenderFlangeWebMessage);

						//Tension flange yielding
						if (!isWeak)
						{
							tensionFlangeYield = MnTFY(shape, isPositiveM, out tensionFlangeYieldMessage);
						}

						//Compression flange yielding
						if (!isWeak)
						{
							compressionFlangeYield = MnCFY(shape, isPositiveM, out compressionFlangeYieldMessage);
						}

						break;
					case SteelShape.ShapeType.Channel:
						yield = MnYield(shape, lb, isWeak, isPositiveM, out yieldMessage);

						if (!isWeak)
						{
							Inelastic = MnLTB(shape, lb, cb, isWeak, isPositiveM, out Inelasticmessage);
						}
						// MnLTB returns 0 for a channel whose web or flange is not compact, and
						// that is reported as an error instead of Mn = 0. For weak-axis channels
						// Inelastic stays 1e30 and this never triggers.
						if (DoubleUtility.IsZeroWithTolerance(Inelastic, 0.00001))
							errorMessage = "Channel is not compact";

						if (isWeak)
							slenderFlangeWeb = MnFLB(shape, isWeak, isPositiveM, out slenderFlangeWebMessage);

						break;
					case SteelShape.ShapeType.RectangularTube:
						yield = MnYield(shape, lb, isWeak, isPositiveM, out yieldMessage);
						slenderFlangeWeb = MnFLB(shape, isWeak, isPositiveM, out slenderFlangeWebMessage);

						slenderWeb = MnWLB(shape, isWeak, out slenderWebmessage);
						// MnWLB returns 0 for a slender tube web, which this method turns into an
						// error.
						if (DoubleUtility.IsZeroWithTolerance(slenderWeb, 0.00001))
							errorMessage = "HSS slender web error";

						break;
					case SteelShape.ShapeType.Pipe:
						yield = MnYield(shape, lb, isWeak, isPositiveM, out yieldMessage);
						slenderPipe = MnLB(shape, out slenderPipeMessage);
						// MnLB returns 0 when D/t reaches 0.45·E/Fy, which this method turns into
						// an error.
						if (DoubleUtility.IsZeroWithTolerance(slenderPipe, 0.00001))
							errorMessage = "HSS D/t error";

						break;
					case SteelShape.ShapeType.Rectangle:
						yield = MnYield(shape, lb, isWeak, isPositiveM, out yieldMessage);
						if (!isWeak)
							Inelastic = MnLTB(shape, lb, cb, isWeak, isPositiveM, out Inelasticmessage);

						break;

					case SteelShape.ShapeType.Circle:
						yield = MnYield(shape, lb, isWeak, isPositiveM, out yieldMessage);
						break;
					default:
						throw new IXRARIXException("bad shape type in Mn");
				}

				// Scans the limit states in a fixed order with strict less-than, so on a tie the
				// earlier state and its reference are kept.
				double result = yield;
				string reference = yieldMessage;
				//Then the LTB (strong axis only)
				if (Inelastic < result)
				{
					result = Inelastic;
					reference = Inelasticmessage;
				}

				if (slenderFlangeWeb < result)
				{
					result = slenderFlangeWeb;
					reference = slenderFlangeWebMessage;
				}

				if (compressionFlangeYield < result)
				{
					result = compressionFlangeYield;
					reference = compressionFlangeYieldMessage;
				}

				if (tensionFlangeYield < result)
				{
					result = tensionFlangeYield;
					reference = tensionFlangeYieldMessage;
				}

				if (slenderWeb < result)
				{
					result = slenderWeb;
					reference = slenderWebmessage;
				}

				if (slenderPipe < result)
				{
					result = slenderPipe;
					reference = slenderPipeMessage;
				}

				if (errorMessage != null)
				{
					// The controlling reference is still attached to the error, so the report
					// names the provision involved.
					return new SpecCapacity(errorMessage, ETUnit.MOMENT_UNIT, reference);
				}
				return new SpecCapacity(result, ETUnit.MOMENT_UNIT, reference);
			}


			/// <summary>
			/// Skipped for doubly symmetric sections with a compact web. A noncompact web uses
			/// Rpc·Myc (F4-1), and a slender web uses Rpg·Fy·Sxc (F5-1). Any shape other than an
			/// I-shape throws.
			/// </summary>
			private static double MnCFY(SteelShape shape, bool isPositiveM, out string provision)
			{
				double result = 1e30;
				provision = "";
				if (shape.Type == SteelShape.ShapeType.IShape)
				{
					double term1 = B4LambdaP(shape, Location.Web);
					double term2 = B4LambdaR(shape, Location.Web);
					if (shape.IsDoublySymmetric && shape.h_tw <= term1)
					{
						//Do nothing
					}
					else if (shape.h_tw <= term2)
					{
						//F4-1
						double myc = shape.Fy * shape.SzCompression(isPositiveM);
						// Mp about the strong axis feeds Rpc, which tops out at Mp/Myc for a
						// compact web.
						double mp = Mp(shape, false);
						result = GetRpc(shape, mp, myc) * myc;
						provision = "F4-1";
					}
					else
					{
						//F5-1
						result = GetRpg(shape) * shape.Fy * shape.SzCompression(isPositiveM);
						provision = "F5-1";
					}
				}
				else
				{
					throw new IXRARIXException("Bad shape in MnCFY");
				}
				return result;
			}

			private static double MnTFY(SteelShape shape, bool isPositiveM, out string provision)
			{
				double result = 1e30;
				provision = "";
				if (shape.Type == SteelShape.ShapeType.IShape)
				{
					// hc is the depth minus 2k, or minus 2Tf when k is zero, for sections without
					// a fillet dimension.
					double hc = shape.Depth - 2 * shape.k;

					if (DoubleUtility.IsZero(shape.k))
					{
						hc = shape.Depth - 2 * shape.Tf;
					}

					double term1 = 0;

					Debugging.AssertCondition(!DoubleUtility.IsZero(shape.Tw), "zero Tw in MnTFY");
					if (!DoubleUtility.IsZero(shape.Tw))
					{
						term1 = hc / shape.Tw;
					}

					double term23 = B4LambdaP(shape, Location.Web);
					double term24 = B4LambdaR(shape, Location.Web);

					// Compact-web doubly symmetric sections skip tension flange yielding.
					// Otherwise the noncompact and slender branches apply only when St < Sc, so a
					// larger tension-side modulus leaves the sentinel.
					if (shape.IsDoublySymmetric && (term1 <= term23))
					{
						//do nothing
					}
					else if (term1 < term24)
					{
						double sc = shape.SzCompression(isPositiveM);
						double st = shape.SzTension(isPositiveM);
						if (!(st >= sc))
						{
							//F4-14
							double myt = shape.Fy * st;
							double mp = Mp(shape, false);
							result = GetRpt(shape, mp, myt) * myt;
							provision = "F4-14";
						}
					}
					else
					{
						//F5-10
						double sc = shape.SzCompression(isPositiveM);
						double st = shape.SzTension(isPositiveM);
						if (!(st >= sc))
						{
							result = shape.Fy * st;
							provision = "F5-10";
						}
					}
				}
				return result;
			}

			private static double MnLB(SteelShape shape, out string provision)
			{
				Debugging.AssertCondition(shape.Type == SteelShape.ShapeType.Pipe, "Non pipe sent to MnLB");
				Debugging.AssertCondition(!DoubleUtility.IsZero(shape.Fy), "Zero Fy in MnLB");
				Debugging.AssertCondition(!DoubleUtility.IsZero(shape.E), "Zero E in MnLB");
				Debugging.AssertCondition(!DoubleUtility.IsZero(shape.h_tw), "Zero h/t in MnLB");

				// D/t ≥ 0.45·E/Fy returns 0 as an out-of-range signal. D/t ≤ λp leaves yielding in
				// control (1e30). With E = 29000 and Fy = 50, λp ≈ 40.6 and λr ≈ 179.8. For
				// example D/t = 100 gives (0.021 × 29000/100 + 50) × S ≈ 56.1·S.
				double term1 = shape.h_tw;
				double term2 = 0.45 * shape.E / shape.Fy;

				if (term1 >= term2)
				{
					provision = "F8";
					return 0;
				}
				else if (term1 <= B4LambdaP(shape, Location.Web))
				{
					provision = "F8";
					return 1e30;
				}
				else if (term1 <= B4LambdaR(shape, Location.Web))
				{
					//F8-2
					provision = "F8-2";
					return (0.021 * shape.E / term1 + shape.Fy) * shape.SzMinimum;
				}
				else
				{
					//F8-3
					provision = "F8-3";
					return 0.33 * shape.E / term1 * shape.SzMinimum;
				}
			}

			private static double MnFLB(SteelShape shape, bool isWeak, bool isPositiveM, out string provision)
			{
				double result = 1e30;
				provision = "";

				// term1 is the web h/tw and term2 the flange b/t. Each is compared with its own λp
				// and λr from table B4 for the shape type.
				double term1 = shape.h_tw;
				double term23 = B4LambdaP(shape, Location.Web);
				double term34 = B4LambdaR(shape, Location.Web);

				double term2 = shape.b_t;
				double term23_flange = B4LambdaP(shape, Location.Flange);
				double term34_flange = B4LambdaR(shape, Location.Flange);

				//Strong axis
				if (!isWeak)
				{
					switch (shape.Type)
					{
						case SteelShape.ShapeType.IShape:
							// For strong-axis I-shapes the web class picks the equation family: a
							// compact web on a doubly symmetric section gives F3, a noncompact web
							// F4, and a slender web F5. The flange class then chooses within that
							// family.
							if (shape.IsDoublySymmetric && term1 <= term23 && term2 <= term23_flange)
							{
								//Compact flange - no reduction
								provision = "";
							}
							else if (shape.IsDoublySymmetric && term1 <= term23)
							{
								if (term2 <= term34_flange)
								{
									//Equation F3-1
									if (term34_flange - term23_flange <= 0)
									{
										provision = "error";
										Debugging.CheckCondition(false);
										result = -1;
										break;
									}

									double mp = Mp(shape, isWeak);
									// Linear from Mp at λpf down to 0.7·Fy·S at λrf. For example
									// Mp = 1000, Fy = 50, S = 15, λpf ≈ 9.15, λrf ≈ 24.08 and b/t
									// = 12 give 1000 − 475 × 0.191 ≈ 909.
									result = mp - (mp - 0.7 * shape.Fy * shape.SzMinimum) * (term2 - term23_flange) / (term34_flange - term23_flange);
									provision = "F3-1";
								}
								else
								{
									//Equation F3-2
									double kc;
									Debugging.AssertCondition(!DoubleUtility.IsZero(term1), "Zero h/t in MnFLB");
									// kc = 4/√(h/tw), clamped to the range 0.35 to 0.76. For
									// example h/tw = 50 gives about 0.566, and h/tw = 16 gives
									// 1.0, which is clamped to 0.76.
									kc = 4 / Math.Sqrt(term1);
									if (0.35 >= kc)
									{
										kc = 0.35;
									}
									else if (0.76 <= kc)
									{
										kc = 0.76;
									}

									Debugging.AssertCondition(!DoubleUtility.IsZero(term2), "Zero b/t in MnFLB");
									result = 0.9 * shape.E * kc * shape.SzMinimum / (term2 * term2);
									provision = "F3-2";
								}
							}
							else if (term1 <= term34)
							{
								if (term2 <= term23_flange)
								{
									//Compact flange - no reduction
									provision = "";
								}
								else if (term2 <= term34_flange)
								{
									//Equation F4-12
									if (term34_flange - term23_flange <= 0)
									{
										provision = "error";
										Debugging.CheckCondition(false);
										break;
									}

									double sc = shape.SzCompression(isPositiveM);
									double fl = GetFL(shape, isWeak, isPositiveM, true);

									double myc = shape.Fy * sc;
									double mp = Mp(shape, isWeak);
									double Rpc = GetRpc(shape, mp, myc);
									// Linear from Rpc·Myc at λpf down to FL·Sxc at λrf, using the
									// FL from GetFL.
									result = Rpc * myc - (Rpc * myc - fl * sc) * (term2 - term23_flange) / (term34_flange - term23_flange);
									provision = "F4-12";
								}
								else
								{
									//Equation F4-13
									double kc = 0.35;
									Debugging.AssertCondition(!DoubleUtility.IsZero(term1), "Zero h/t in MnFLB");
									kc = 4 / Math.Sqrt(term1);
									if (0.35 >= kc)
									{
										kc = 0.35;
									}
									else if (0.76 <= kc)
									{
										kc = 0.76;
									}

									Debugging.AssertCondition(!DoubleUtility.IsZero(term2), "Zero b/t in MnFLB");
									result = 0.9 * shape.E * kc * shape.SzCompression(isPositiveM) / (term2 * term2);
									provision = "F4-13";
								}
							}
							else
							{
								double fcr = 0;
								// With a compact flange the break leaves the switch before the Rpg
								// multiplication, so the result stays at the sentinel.
								if (term2 <= term23_flange)
								{
									//Compact flange - no reduction
									provision = "";
									break;
								}

								if (term2 <= term34_flange)
								{
									if (term34_flange - term23_flange <= 0)
									{
										provision = "error";
										Debugging.CheckCondition(false);
									}
									else
									{
										//Equation F5-8
										fcr = shape.Fy - 0.3 * shape.Fy * (term2 - term23_flange) / (term34_flange - term23_flange);
										provision = "F5-8";
									}
								}
								else
								{
									//Equation F5-9
									double kc = 0.35;
									Debugging.AssertCondition(!DoubleUtility.IsZero(term1), "zero h/t in MnFLB");
									kc = 4 / Math.Sqrt(term1);
									if (0.35 >= kc)
									{
										kc = 0.35;
									}
									else if (0.76 <= kc)
									{
										kc = 0.76;
									}

									Debugging.AssertCondition(!DoubleUtility.IsZero(term2), "zero b/t in MnFLB");
									fcr = 0.9 * shape.E * kc / (term2 * term2);
									provision = "F5-9";
								}

								// Slender-web sections reduce the flange-buckling stress by the
								// plate-girder factor Rpg before multiplying by Sxc.
								result = GetRpg(shape) * fcr * shape.SzCompression(isPositiveM);
							}

							break;
						case SteelShape.ShapeType.RectangularTube:
							if (term2 <= term23_flange)
							{
								//Compact flange - no reduction
								provision = "";
							}
							else if (term2 <= term34_flange)
							{
								//Equation F7-2
								double mp = Mp(shape, isWeak);
								// F7-2 shape: Mp − (Mp − Fy·S)·(3.57·(b/t)·√(Fy/E) − 4). For
								// example b/t = 30 with √(Fy/E) ≈ 0.0415 gives a reduction
								// fraction of about 0.447.
								result = mp - (mp - shape.Fy * shape.SzMinimum) * (3.57 * term2 * Math.Sqrt(shape.Fy / shape.E) - 4);
								provision = "F7-2";
							}
							else
							{
								//Equation F7-3
								result = shape.Fy * TubeSeff(shape, isWeak);
								provision = "F7-3";
							}
							break;
						case SteelShape.ShapeType.DoubleAngle:
						case SteelShape.ShapeType.Tee:
							// Tees and double angles must be handled by their dedicated routines.
							// Reaching this point throws.
							throw new IXRARIXException("use the specific tee and double angle functions");

						default:
							// Other strong-axis shapes have no flange local buckling here, so the
							// sentinel is returned.
							break;
					}
				}
				else
				{
					//Weak axis
					switch (shape.Type)
					{
						case SteelShape.ShapeType.Channel:
						case SteelShape.ShapeType.IShape:
							// Weak-axis bending of I-shapes and channels uses the smaller
							// weak-axis elastic modulus in the F6 flange equations.
							double myCompression = shape.SyMinimum;
							if (term2 <= term23_flange)
							{
								//Compact flange - no reduction
								provision = "";
							}
							else if (term2 <= term34_flange)
							{
								//Equation F6-2
								if (term34_flange - term23_flange <= 0)
								{
									provision = "error";
									Debugging.CheckCondition(false);
									result = -1;
								}
								else
								{
									double mp = Mp(shape, isWeak);
									result = mp - (mp - 0.7 * shape.Fy * myCompression) * (term2 - term23_flange) / (term34_flange - term23_flange);
									provision = "F6-2";
								}
							}
							else
							{
								//Equation F6-3
								Debugging.AssertCondition(!DoubleUtility.IsZero(term2), "Zero b/t in MnFLB");
								result = 0.69 * shape.E / (term2 * term2) * myCompression;
								provision = "F6-3";
							}
							break;
						case SteelShape.ShapeType.RectangularTube:
							// In weak-axis bending the tube's h/tw walls act as flanges. That is
							// why term1 is compared with the flange limits here.
							if (term1 <= term23_flange)
							{
								//Compact flange - no reduction
								provision = "";
							}
							else if (term1 <= term34_flange)
							{
								//Equation F7-2
								double mp = Mp(shape, isWeak);
								result = mp - (mp - shape.Fy * shape.SyMinimum) * (3.57 * term1 * Math.Sqrt(shape.Fy / shape.E) - 4);
								provision = "F7-2";
							}
							else
							{
								//Equation F7-3
								result = shape.Fy * TubeSeff(shape, isWeak);
								provision = "F7-3";
							}
							break;
						case SteelShape.ShapeType.DoubleAngle:
						case SteelShape.ShapeType.Tee:
							throw new IXRARIXException("use the specific tee and double angle functions");
					}
				}
				// A negative result only comes from the guarded error paths.
				Debugging.AssertCondition(result >= 0, "0 Mn in MnFLB");
				return result;
			}

			private static double MnWLB(SteelShape shape, bool isWeak, out string provision)
			{
				Debugging.AssertCondition(shape.Type == SteelShape.ShapeType.RectangularTube, "Non tube sent to MnWLB");
				double result = 1e30;

				double term1 = shape.h_tw;
				// In weak-axis bending the b/t walls act as webs, so their slenderness replaces
				// h/tw.
				if (isWeak) //the flanges act as webs about the weak axis
				{
					term1 = shape.b_t;
				}

				double term23 = B4LambdaP(shape, Location.Web);
				double term34 = B4LambdaR(shape, Location.Web);

				if (term1 <= term23)
				{
					//Compact web
					provision = "";
				}
				else if (term1 <= term34)
				{
					//F7-5
					double mp = Mp(shape, isWeak);
					double S = isWeak ? shape.SyMinimum : shape.SzMinimum;
					// F7-5: Mp − (Mp − Fy·S)·(0.305·(h/t)·√(Fy/E) − 0.738), capped at Mp. For
					// example h/t = 70 with √(Fy/E) ≈ 0.0415 gives a fraction of about 0.149.
					result = mp - (mp - shape.Fy * S) * (0.305 * term1 * Math.Sqrt(shape.Fy / shape.E) - 0.738);
					if (result > mp)
						result = mp;
					provision = "F7-5";
				}
				else
				{
					// A slender web returns 0, which Mn reports as an error.
					result = 0;
					provision = "";
				}

				return result;
			}

			private static double MnYield(SteelShape shape, double lb, bool isWeak, bool isPositiveM, out string provision)
			{
				provision = "";

				// Starts from the plastic moment. Some shapes then cap it or declare yielding not
				// applicable.
				double mp = Mp(shape, isWeak);
				if (!isWeak)
				{
					switch (shape.Type)
					{
						case SteelShape.ShapeType.Channel:
						case SteelShape.ShapeType.IShape:
							//F2-1
							double lambdapw = B4LambdaP(shape, Location.Web);
							double lambdapf = B4LambdaP(shape, Location.Flange);
							// A noncompact web or flange makes F2-1 inapplicable and returns the
							// sentinel. For I-shapes, strength then comes from the F3–F5 checks in
							// the other routines.
							if (shape.h_tw > lambdapw || shape.b_t > lambdapf)
							{
								//F3, F4, F5 for I-shapes only
								provision = "";
								return 1e30;
							}

							provision = "F2-1";

							break;
						case SteelShape.ShapeType.RectangularTube:
							provision = "F7-1";

							break;
						case SteelShape.ShapeType.Pipe:
							provision = "F8-1";

							break;
						case SteelShape.ShapeType.Rectangle:
							//Equation F11-1
							provision = "F11-1";
							Debugging.AssertCondition(!DoubleUtility.IsZero(shape.Width) && !DoubleUtility.IsZero(shape.Fy), "Zero Bf or Fy in MnYield");
							// For a short rectangle (Lb·d/t² < 0.08·E/Fy, about 46.4 when E/Fy =
							// 580), Mp is capped at 1.6·Fy·S.
							if ((lb * shape.Depth / (shape.Width * shape.Width)) < 0.08 * shape.E_Fy)
							{
								double MrLocal = 1.6 * shape.Fy * shape.SzMinimum;
								if (mp > MrLocal)
								{
									mp = MrLocal;
								}
							}
							break;

						case SteelShape.ShapeType.Circle:
							provision = "F11-1";

							// Circles are always capped at 1.6·Fy·S.
							double yieldLimit = 1.6 * shape.Fy * shape.SzMinimum;
							if (mp > yieldLimit)
							{
								mp = yieldLimit;
							}

							break;

						default:
							throw new IXRARIXException("bad shape type in MnYield");
					}
				}
				else //Weak Axis Bending
				{
					switch (shape.Type)
					{
						case SteelShape.ShapeType.RectangularTube:
							provision = "F7-1";
							break;
						case SteelShape.ShapeType.Pipe:
							provision = "F8-1";
							break;
						case SteelShape.ShapeType.Channel:
						case SteelShape.ShapeType.IShape:
							//F6-1
							provision = "F6-1";
							// Weak-axis yielding of I-shapes and channels is capped at 1.6·Fy·Sy
							// (F6-1).
							var calculatedResult = 1.6 * shape.Fy * shape.SyMinimum;
							if (mp > calculatedResult)
							{
								mp = calculatedResult;
							}
							break;

						case SteelShape.ShapeType.Rectangle:
							provision = "F11-1";
							var calculationToUse = 1.6 * shape.Fy * shape.SyMinimum;
							if (mp > calculationToUse)
							{
								mp = calculationToUse;
							}

							break;
						case SteelShape.ShapeType.Circle:
							provision = "F11-1";
							var calculationToUseForCircle = 1.6 * shape.Fy * shape.SyMinimum;
							if (mp > calculationToUseForCircle)
							{
								mp = calculationToUseForCircle;
							}

							break;
						default:
							throw new IXRARIXException("bad shape type in MnYield");
					}
				}

				return mp;
			}


			private static double Mp(SteelShape shape, bool isWeak)
			{
				// Plastic moment = Fy × plastic modulus: ZSecY for weak-axis bending, ZSecX for
				// strong-axis.
				return shape.Fy * (isWeak ? shape.ZSecY : shape.ZSecX);
			}

			private static double MnLTB(SteelShape shape, double lb, double cb, bool isWeak,
				bool isPositiveM, out string provision)
			{
				provision = "";

				Debugging.AssertCondition(!DoubleUtility.IsZero(shape.Fy), "Zero Fy in MnLTB");
				Debugging.AssertCondition(!DoubleUtility.IsZero(shape.E), "Zero E in MnLTB");

				double result = 1e30;

				// Only strong-axis bending, or a shape flagged IsAngle, enters the switch. Any
				// other call returns the sentinel.
				if (!isWeak || shape.IsAngle)
				{
					switch (shape.Type)
					{
						// Pipes, tubes and circles have no lateral-torsional buckling limit, so
						// the sentinel is returned.
						case SteelShape.ShapeType.Pipe:
							return result;

						case SteelShape.ShapeType.RectangularTube:
							return result;
						case SteelShape.ShapeType.Circle:
							return result;

						case SteelShape.ShapeType.IShape:
						{
							double mp = Mp(shape, false);
							double term1 = B4LambdaP(shape, Location.Web);
							double term2 = B4LambdaR(shape, Location.Web);

							// Doubly symmetric sections with a compact web use the F2
							// lateral-torsional equations.
							if (shape.IsDoublySymmetric && (shape.h_tw <= term1))
							{
								Debugging.AssertCondition(!DoubleUtility.IsZero(shape.Area), "Zero A in MnLTB");
								// √(Iy/A) is the weak-axis radius. Lp = 1.76·r·√(E/Fy), for
								// example 1.76 × 2 × 24.08 ≈ 84.8 for r = 2.
								var rts = Math.Sqrt(shape.Iy / shape.Area);
								var Lp32 = 1.76 * rts * shape.Sqrt_E_Fy;

								if (lb > Lp32)
								{
									double SZ1 = shape.SzMinimum;
									Debugging.AssertCondition(!DoubleUtility.IsZero(SZ1), "Zero sz in MnLTB");

									if (!shape.Cw.HasValue)
									{
										throw new IXRARIXException("The steel shape must have a positive, non-zero value for Cw.");
									}

									// rts2 = √(Iy·Cw)/Sx is rts squared, which is why its square
									// root is taken in Lr. ho is taken as Depth − Tf, and c =
									// (ho/2)·√(Iy/Cw).
									double rts2 = Math.Sqrt(shape.Iy * shape.Cw.Value) / shape.SzMinimum;
									double ho = shape.Depth - shape.Tf;
									double c = ho / 2 * Math.Sqrt(shape.Iy / shape.Cw.Value);
									Debugging.AssertCondition(!DoubleUtility.IsZero(ho) && !DoubleUtility.IsZero(shape.J) && !DoubleUtility.IsZero(c), "Zero J, c, ho in MnLTB");
									double Lr = 1.95 * Math.Sqrt(rts2) * shape.E / (0.7 * shape.Fy) * Math.Sqrt(shape.J * c / (SZ1 * ho)) * Math.Sqrt(1 + Math.Sqrt(1 + 6.76 * Math.Pow(0.7 * shape.Fy * SZ1 * ho / (shape.E * shape.J * c), 2)));

									if (lb <= Lr)
									{
										Debugging.AssertCondition(!DoubleUtility.IsZero(Lr - Lp32), "Zero Lr-Lp MnLTB");
										// Between Lp and Lr the moment falls linearly from Mp to
										// 0.7·Fy·Sx and is multiplied by Cb. The cap at Mp below
										// undoes any gain from Cb above Mp.
										result = cb * (mp - (mp - 0.7 * shape.Fy * SZ1) * ((lb - Lp32) / (Lr - Lp32)));
										provision = "F2-2";
									}
									else
									{
										//F2-3
										double L2Rts2 = Math.Pow(lb, 2) / rts2;
										Debugging.AssertCondition(!DoubleUtility.IsZero(L2Rts2) && !DoubleUtility.IsZero(SZ1) && !DoubleUtility.IsZero(ho), "Zero Lp32_rts SZ1 or ho MnLTB");
										// Beyond Lr the elastic critical stress π²E·Cb/(Lb/rts)² ×
										// √(1 + 0.078·J·c/(Sx·ho)·(Lb/rts)²) times Sx is used,
										// capped at Mp.
										result = (cb * Math.PI * Math.PI * shape.E / L2Rts2) * Math.Sqrt(1 + 0.078 * shape.J * c * L2Rts2 / (SZ1 * ho)) * SZ1;

										if (result > mp)
											result = mp;
										provision = "F2-3";
									}

									if (result > mp)
									{
										result = mp;
									}
								}
							}
							else if (shape.h_tw <= term2)
							{
								//F4
								double rt = CalculateRt(shape);

								// F4 range: Lp = 1.1·rt·√(E/Fy), with rt from CalculateRt.
								double lambdar = 1.1 * rt * shape.Sqrt_E_Fy;
								if (lb > lambdar)
								{
									double Sxc = shape.SzCompression(isPositiveM);
									double FL = GetFL(shape, isWeak, isPositiveM, true);

									double ho = shape.Depth - shape.Tf;

									double lambda_r2 = 0;
									Debugging.AssertCondition(!DoubleUtility.IsZero(FL) && !DoubleUtility.IsZero(Sxc * ho) && !DoubleUtility.IsZero(shape.J), "Zero FL sxcho or J MnLTB");
									// Lr for F4 replaces 0.7·Fy with FL and takes c as 1.
									lambda_r2 = 1.95 * rt * shape.E / FL * Math.Sqrt(shape.J / (Sxc * ho)) * Math.Sqrt(1 + Math.Sqrt(1 + 6.76 * Math.Pow(FL * Sxc * ho / (shape.E * shape.J), 2)));
									double myc = shape.Fy * Sxc;
									double Rpc = GetRpc(shape, mp, myc);

									if (lb <= lambda_r2)
									{
										Debugging.AssertCondition(!DoubleUtility.IsZero(lambda_r2 - lambdar), "Zero Lr-Lp in MnLTB");
										result = cb * (Rpc * myc - (Rpc * myc - FL * Sxc) * ((lb - lambdar) / (lambda_r2 - lambdar)));
										if (result > Rpc * myc)
										{
											result = Rpc * myc;
										}
										provision = "F4-2";
									}
									else
									{
										double c1 = 1;
										Debugging.AssertCondition(!DoubleUtility.IsZero(rt), "Zero rt in MnLTB");
										c1 = Math.Pow(lb / rt, 2);
										double j = shape.J;
										// When Iyc/Iy ≤ 0.23 the St. Venant term is dropped by
										// setting J to 0.
										if ((GetIyc(shape) / shape.Iy) <= 0.23)
										{
											j = 0;
										}

										Debugging.AssertCondition(!DoubleUtility.IsZero(c1) && !DoubleUtility.IsZero(Sxc * ho), "Zero Lb2rt2 or sxcho MnLTB");
										result = cb * Math.PI * Math.PI * shape.E / c1 * Math.Sqrt(1 + 0.078 * j * c1 / (Sxc * ho)) * Sxc;
										if (result > Rpc * myc)
										{
											result = Rpc * myc;
										}
										provision = "F4-3";
									}

									if (result > mp)
									{
										result = mp;
									}
								}
							}
							else
							{
								//F5
								double rt = CalculateRt(shape);

								double lambdar = 1.1 * rt * shape.Sqrt_E_Fy;
								if (lb > lambdar)
								{
									// F5 Lr = π·rt·√(E/(0.7·Fy)). Below Lp the result stays at the
									// sentinel.
									double limit = Math.PI * rt * Math.Sqrt(shape.E / (0.7 * shape.Fy));

									double computedMcr = 0;
									if (lb <= limit)
									{
										Debugging.AssertCondition(!DoubleUtility.IsZero(limit - lambdar), "Zero Lr-Lp in MnLTB");
										// Stress falls linearly from Fy at Lp to 0.7·Fy at Lr,
										// times Cb, capped at Fy.
										computedMcr = cb * (shape.Fy - 0.3 * shape.Fy * ((lb - lambdar) / (limit - lambdar)));
										if (computedMcr > shape.Fy)
										{
											computedMcr = shape.Fy;
										}

										provision = "F5-3";
									}
									else
									{
										double c = 1;
										Debugging.AssertCondition(!DoubleUtility.IsZero(rt), "Zero rt in MnLTB");
										c = Math.Pow(lb / rt, 2);
										Debugging.AssertCondition(!DoubleUtility.IsZero(c), "Zero lb2 rt2 in MnLTB");
										computedMcr = cb * Math.PI * Math.PI * shape.E / c;
										if (computedMcr > shape.Fy)
										{
											computedMcr = shape.Fy;
										}

										provision = "F5-4";
									}

									// The critical stress is scaled by Rpg and Sxc and capped at
									// Mp.
									result = GetRpg(shape) * computedMcr * shape.SzCompression(isPositiveM);
									if (result > mp)
									{
										result = mp;
									}
								}
							}

							break;
						}
						case SteelShape.ShapeType.Channel:
						{
							double mp = Mp(shape, false);
							double term1 = B4LambdaP(shape, Location.Web);
							double term23 = B4LambdaP(shape, Location.Flange);

							// Only channels with a compact web and compact flanges are handled.
							// Any other channel returns 0, which Mn reports as "Channel is not
							// compact".
							if ((shape.h_tw <= term1) && (shape.b_t <= term23))
							{
								double rts = 0;
								Debugging.AssertCondition(!DoubleUtility.IsZero(shape.Area), "Zero Ax in MnLTB");
								rts = Math.Sqrt(shape.Iy / shape.Area);
								double lambdar = 1.76 * rts * shape.Sqrt_E_Fy;
								if (lb > lambdar)
								{
									double sz1 = shape.SzMinimum;
									Debugging.AssertCondition(!DoubleUtility.IsZero(sz1), "Zero sz in MnLTB");

									if (!shape.Cw.HasValue)
									{
										throw new IXRARIXException("The steel shape must have a positive, non-zero value for Cw.");
									}

									double rtsBar = Math.Sqrt(shape.Iy * shape.Cw.Value) / shape.SzMinimum;
									double ho = shape.Depth - shape.Tf;
									double c = ho / 2 * Math.Sqrt(shape.Iy / shape.Cw.Value);
									double lambda_r2 = 0;
									Debugging.AssertCondition(!DoubleUtility.IsZero(sz1 * ho) && !DoubleUtility.IsZero(shape.J * c), "Zero sz1 ho j MnLTB");
									lambda_r2 = 1.95 * Math.Sqrt(rtsBar) * shape.E / (0.7 * shape.Fy) * Math.Sqrt(shape.J * c / (sz1 * ho)) * Math.Sqrt(1 + Math.Sqrt(1 + 6.76 * Math.Pow(0.7 * shape.Fy * sz1 * ho / (shape.E * shape.J * c), 2)));
									if (lb <= lambda_r2)
									{
										Debugging.AssertCondition(!DoubleUtility.IsZero(lambda_r2 - lambdar), "Zero Lr-LP in MnLTB");
										result = cb * (mp - (mp - 0.7 * shape.Fy * sz1) * ((lb - lambdar) / (lambda_r2 - lambdar)));
										provision = "F2-2";
									}
									else
									{
										double lb2rts2 = 0;
										Debugging.AssertCondition(!DoubleUtility.IsZero(rtsBar), "Zero rts2 MnLTB");
										lb2rts2 = Math.Pow(lb, 2) / rtsBar;
										Debugging.AssertCondition(!DoubleUtility.IsZero(lb2rts2) && !DoubleUtility.IsZero(sz1 * ho), "Zero lb2 rts2 sz1 ho MnLTB");
										result = cb * Math.PI * Math.PI * shape.E / lb2rts2 * Math.Sqrt(1 + 0.078 * shape.J * c * lb2rts2 / (sz1 * ho)) * sz1;
										if (result > mp)
										{
											result = mp;
										}
										provision = "F2-3";
									}
									if (result > mp)
									{
										result = mp;
									}
								}
							}
							else
							{
								return 0;
							}

							break;
						}
						case SteelShape.ShapeType.Rectangle:
						{
							//F11.2
							double mp = Mp(shape, false);
							// Rectangles use the Lb·d/t² parameter. At or below 0.08·E/Fy there is
							// no buckling, and 1.90·E/Fy separates the inelastic and elastic
							// equations.
							double lambdap = 0.08 * shape.E_Fy;
							double sqrBf = shape.Width * shape.Width;
							Debugging.AssertCondition(!DoubleUtility.IsZero(sqrBf), "Zero Bf2 MnLTB");
							if (!((lb * shape.Depth / sqrBf) <= lambdap))
							{
								double lambdar = 1.90 * shape.E_Fy;
								if ((lb * shape.Depth / sqrBf) <= lambdar)
								{
									double sz = shape.Fy * shape.SzMinimum;
									// F11-2: Cb·(1.52 − 0.274·(Lb·d/t²)·Fy/E)·My. For example a
									// parameter of 200 with Fy/E ≈ 0.001724 gives about
									// 1.426·Cb·My, capped at Mp.
									result = cb * (1.52 - 0.274 * ((lb * shape.Depth / sqrBf) * (shape.Fy / shape.E))) * sz;
									provision = "F11-2";

									if (result > mp)
									{
										result = mp;
									}
								}
								else
								{
									Debugging.AssertCondition(!DoubleUtility.IsZero(lb * shape.Depth), "Zero Lb D MnLTB");
									result = 1.9 * shape.E * cb / ((lb * shape.Depth) / sqrBf) * shape.SzMinimum;
									provision = "F11-3";

									if (result > mp)
									{
										result = mp;
									}
								}
							}

							break;
						}
						default:
							throw new IXRARIXException("Bad shape in MnLTB");
					}
				}
				Debugging.AssertCondition(result >= 0, "Mn < 0 in MnLTB");
				return result;
			}


			/// <summary>
			/// Picks which table B4 limit a slenderness is compared against.
			/// </summary>
			private enum Location { Flange, Web }

			/// <summary>
			/// Gives the compact limit λp by shape type and element. Rectangles and circles get −1,
			/// meaning no limit is defined.
			/// </summary>
			private static double B4LambdaP(SteelShape shape, Location location)
			{
				Debugging.AssertCondition(!DoubleUtility.IsZero(shape.Fy), "Zero Fy B4LambdaP");
				Debugging.AssertCondition(!DoubleUtility.IsZero(shape.E), "Zero E B4LambdaP");

				double lambdap = -1;

				switch (shape.Type)
				{
					case SteelShape.ShapeType.Channel:
					case SteelShape.ShapeType.IShape:
						if (location == Location.Flange)
							lambdap = 0.38 * shape.Sqrt_E_Fy;
						else if (location == Location.Web)
							lambdap = 3.76 * shape.Sqrt_E_Fy;
						break;
					case SteelShape.ShapeType.RectangularTube:
						if (location == Location.Flange)
							lambdap = 1.12 * shape.Sqrt_E_Fy;
						else if (location == Location.Web)
							lambdap = 2.42 * shape.Sqrt_E_Fy;
						break;
					case SteelShape.ShapeType.Pipe:
						lambdap = 0.07 * shape.E / shape.Fy;
						break;
					case SteelShape.ShapeType.Rectangle:
					case SteelShape.ShapeType.Circle:
						break;

					default:
						throw new IXRARIXException("Bad shape type in B4LambdaP");
				}

				return lambdap;
			}

			/// <summary>
			/// Gives the noncompact limit λr. Pipes use 0.31·E/Fy, so λr ≈ 179.8 when E/Fy = 580.
			/// </summary>
			private static double B4LambdaR(SteelShape shape, Location location)
			{
				double sqrootEFy = shape.Sqrt_E_Fy;
				double lambdaR = -1;

				switch (shape.Type)
				{
					case SteelShape.ShapeType.Rectangle:
					case SteelShape.ShapeType.Circle:
						lambdaR = 0.56 * sqrootEFy;
						break;

					case SteelShape.ShapeType.Channel:
					case SteelShape.ShapeType.IShape:
						if (location == Location.Flange)
							lambdaR = 1.0 * sqrootEFy;
						else if (Location.Web == location)
							lambdaR = 5.7 * sqrootEFy;
						break;

					case SteelShape.ShapeType.RectangularTube:
						if (Location.Web == location)
							lambdaR = 5.7 * sqrootEFy;
						else
							lambdaR = 1.4 * sqrootEFy;
						break;

					case SteelShape.ShapeType.Pipe:
						lambdaR = 0.31 * shape.E / shape.Fy;
						break;

					default:
						throw new IXRARIXException("Bad shape type in B4LambdaR");
				}
				return lambdaR;
			}

			// Equ. F4-6
			private static double GetFL(SteelShape shape, bool isWeak, bool isPositive, bool bForF4)
			{
				// FL = 0.7·Fy, unless Sxt/Sxc is below 0.7. Then FL = (Sxt/Sxc)·Fy, floored at
				// 0.5·Fy. For example a ratio of 0.6 gives 0.6·Fy, and 0.4 gives 0.5·Fy.
				double result = 0;
				if (bForF4)
				{
					result = 0.7 * shape.Fy;
					double ratio = shape.SzTension(isPositive) / shape.SzCompression(isPositive);
					if (ratio < 0.7)
					{
						result = ratio * shape.Fy;
						if (result < (0.5 * shape.Fy))
						{
							result = 0.5 * shape.Fy;
						}
					}
				}
				else if (isWeak)
				{
					result = 0.7;
				}
				else
				{
					double term1 = B4LambdaR(shape, Location.Web);
					if (shape.h_tw > term1)
					{
						result = 0.7;
					}
					else
					{
						result = 0.7 * shape.Fy;
						double ratio = shape.SzTension(isPositive) / shape.SzCompression(isPositive);
						if (ratio < 0.7)
						{
							result = ratio * shape.Fy;
							if (result < (0.5 * shape.Fy))
							{
								result = 0.5 * shape.Fy;
							}
						}
					}
				}
				return result;
			}

			private static double GetRpc(SteelShape shape, double Mp, double Myc)
			{
				double hc = shape.Depth - 2 * shape.k;

				if (DoubleUtility.IsZero(shape.k))
				{
					hc = shape.Depth - 2 * shape.Tf;
				}

				double lambda = 0;

				Debugging.AssertCondition(!DoubleUtility.IsZero(shape.Tw), "Zero Tw in getRpc");
				lambda = hc / shape.Tw;

				double term23 = B4LambdaP(shape, Location.Web);
				double term34 = B4LambdaR(shape, Location.Web);

				Debugging.AssertCondition(!DoubleUtility.IsZero(Myc), "Zero Myc in getRpc");
				// Rpc starts at Mp/Myc. When hc/tw exceeds λp it falls linearly toward 1 at λr.
				// For example Mp/Myc = 1.12 halfway between the limits gives 1.06.
				double result = Mp / Myc;

				if (lambda > term23)
				{
					Debugging.AssertCondition(term34 - term23 > 0, "minus lambdas zero in getRpc");
					Debugging.AssertCondition(!DoubleUtility.IsZero(Myc), "Myc zero in getRpc");
					result = Mp / Myc - (Mp / Myc - 1) * ((lambda - term23) / (term34 - term23));
					if (result > (Mp / Myc))
					{
						result = Mp / Myc;
					}
				}

				return result;
			}

			private static double GetRpg(SteelShape shape)
			{
				double hc = shape.Depth - 2 * shape.k;

				if (DoubleUtility.IsZero(shape.k))
				{
					hc = shape.Depth - 2 * shape.Tf;
				}

				double aw = 0;
				Debugging.AssertCondition(!DoubleUtility.IsZero(shape.Width * shape.Tf), "Bf, Tf zero in GetRpg");
				// aw = hc·tw/(bf·tf), capped at 10. Rpg = 1 − aw/(1200 + 300·aw)·(hc/tw −
				// 5.7·√(E/Fy)), capped at 1. For example aw = 2 and hc/tw = 160 give about 0.975.
				aw = hc * shape.Tw / (shape.Width * shape.Tf);

				if (aw > 10)
				{
					aw = 10;
				}
				double result = 1;
				Debugging.AssertCondition(!DoubleUtility.IsZero(1200 + 300 * aw) && !DoubleUtility.IsZero(shape.Tw), "zero in getRpg");
				result = 1 - aw / (1200 + 300 * aw) * ((hc / shape.Tw) - 5.7 * shape.Sqrt_E_Fy);

				if (1 < result)
				{
					result = 1;
				}

				return result;
			}

			private static double GetRpt(SteelShape shape, double Mp, double Myt)
			{
				double hc = shape.Depth - 2 * shape.k;

				if (DoubleUtility.IsZero(shape.k))
				{
					hc = shape.Depth - 2 * shape.Tf;
				}

				double lambda = 0;
				Debugging.AssertCondition(!DoubleUtility.IsZero(shape.Tw), "Zero Tw in get Rpt");
				lambda = hc / shape.Tw;

				double term23 = B4LambdaP(shape, Location.Web);
				double term34 = B4LambdaR(shape, Location.Web);

				Debugging.AssertCondition(!DoubleUtility.IsZero(Myt), "Zero myt in getRpt");
				// Same interpolation as GetRpc, using the tension-side yield moment Myt.
				double result = Mp / Myt;

				if (lambda > term23)
				{
					Debugging.AssertCondition(term34 - term23 > 0, "lamda zero in getRpt");
					Debugging.AssertCondition(!DoubleUtility.IsZero(Myt), "Zero myt in getRpt");
					result = Mp / Myt - (Mp / Myt - 1) * ((lambda - term23) / (term34 - term23));
					if (result > (Mp / Myt))
					{
						result = Mp / Myt;
					}
				}
				return result;
			}

			public static double GetIyc(SteelShape shape)
			{
				switch (shape.Type)
				{
					case SteelShape.ShapeType.Channel:
					case SteelShape.ShapeType.IShape:
					case SteelShape.ShapeType.Angle:
					case SteelShape.ShapeType.Tee:
					case SteelShape.ShapeType.RectangularTube:
						// The compression flange is treated as a rectangle of thickness Tf and
						// width Width. Sections without such a flange return 0. The result feeds
						// Rm and the J rule in F4-3.
						return shape.Tf * Math.Pow(shape.Width, 3) / 12.0;

					case SteelShape.ShapeType.Pipe:
					case SteelShape.ShapeType.Rectangle:
					case SteelShape.ShapeType.Circle:
						return 0;

					default:
						throw new IXRARIXException("Bad shape in getYc");
				}
			}


			private static double TubeSeff(SteelShape shape, bool isWeak)
			{
				Debugging.AssertCondition(shape.Type == SteelShape.ShapeType.RectangularTube,
					"should be tube in AiscEffectiveS");
				var t = shape.Tf;

				// Effective flange width is 1.92·t·√(E/Fy)·(1 − 0.38·√(E/Fy)/(b/t)), capped at the
				// full flat width. The width cut off lowers the modulus by cut·(d³ − hw³)/(6d).
				// With nothing cut the elastic modulus is returned unchanged.
				System.Func<double, double, double, double> SeffOfShape = (b_t, s, d) =>
				{
					Debugging.AssertCondition(DoubleUtility.NotZero(b_t), "Zero b/t in TubeSeff");
					double Sfmax = 1.92 * t * shape.Sqrt_E_Fy * (1.0 - 0.38 * shape.Sqrt_E_Fy / b_t);
					double bT = b_t * t;
					Sfmax = Math.Min(Sfmax, bT);

					double Sfcut = bT - Sfmax;
					if (DoubleUtility.IsZero(Sfcut))
						return s;

					double Hw = d - 2 * t;
					double Sc = (Sfcut) * (Math.Pow(d, 3) - Math.Pow(Hw, 3)) / (6 * d);
					return s - Sc;
				};

				// Weak-axis bending uses the h/tw walls and the width. Strong-axis bending uses
				// the b/t walls and the depth.
				return isWeak
					? SeffOfShape(shape.h_tw, shape.SyMinimum, shape.Width)
					: SeffOfShape(shape.b_t, shape.SzMinimum, shape.Depth);
			}

			private static double CalculateRt(SteelShape shape)
			{
				// The local named ho is actually the ratio (D − 2tf)·tw/(bf·tf). rt = bf/√(12·(1 +
				// ratio/6)). For example bf = 10 with a ratio of 1.2 gives 10/√14.4 ≈ 2.64.
				double ho = (shape.Depth - 2 * shape.Tf) * shape.Tw / (shape.Width * shape.Tf);
				return shape.Width / (Math.Sqrt(12 * (1 + ho / 6)));
			}

			private static SpecCapacity F6_Yield(IXRARIX.Data.Shapes.ICrossSectionProperties shape, IXRARIX.Data.Materials.Steel mat)
			{
				// Lateral yielding is capped at the smaller of Fy·Zy and 1.6·Fy times the smaller
				// weak-axis modulus.
				return BuildSpecCapacity(Math.Min(mat.Fy * shape.Zy, 1.6 * mat.Fy * Math.Min(shape.SyMinus, shape.SyPlus)), "F6-1");
			}

			private static SpecCapacity F6_FLB(IXRARIX.Data.Shapes.ICrossSectionProperties shape, double b_t, IXRARIX.Data.Materials.Steel mat)
			{
				// Flange outstands use limits 0.38√(E/Fy) and √(E/Fy). Compact flanges return
				// null.
				double lambda1 = 0.38 * Math.Sqrt(mat.E / mat.Fy);
				double lambda2 = Math.Sqrt(mat.E / mat.Fy);
				double Smin = Math.Min(shape.SyPlus, shape.SyMinus);
				if (b_t > lambda1)
				{
					if (b_t <= lambda2)
					{
						double Mrnew = mat.Fy * shape.Zy;
						return BuildSpecCapacity(Mrnew - (Mrnew - 0.7 * mat.Fy * Smin) * ((b_t - lambda1) / (lambda2 - lambda1)), "F6-2");
					}
					double simpleresult = 0.69 * mat.E / (b_t * b_t);
					return BuildSpecCapacity(simpleresult * Smin, "F6-3")
						.WithDetail("Fcr", ETUnit.STRESS_UNIT, simpleresult);
				}
				return null;
			}

			private static SpecCapacity MnDoubleAngleStrong(IXRARIX.Data.Shapes.IDoubleAngle angle, IXRARIX.Data.Materials.Steel material, double lb, bool isPositiveM)
			{
				// When the x inertia is the larger, strong-axis bending is in the plane of the
				// stem, and a positive moment is passed as stem in compression. Otherwise it is
				// treated as lateral bending.
				return angle.Ix >= angle.Iy
					? DoubleAngleInPlane(angle, material, isPositiveM, lb)
					: DoubleAngleLateral(angle, material, lb);
			}

			private static SpecCapacity MnDoubleAngleWeak(IXRARIX.Data.Shapes.IDoubleAngle angle, IXRARIX.Data.Materials.Steel material, bool isPositiveM)
			{
				// Weak-axis in-plane bending flips the stem-in-compression flag and has no
				// unbraced length, so no lateral-torsional term is added.
				return angle.Iy > angle.Ix
					? DoubleAngleInPlane(angle, material, !isPositiveM, null)
					: DoubleAngleLateral(angle, material, null);
			}

			private static SpecCapacity DoubleAngleInPlane(IXRARIX.Data.Shapes.IDoubleAngle angle, IXRARIX.Data.Materials.Steel mat, bool stemInComp, double? lb)
			{
				// In-plane strength is the controlling one of yielding, lateral-torsional buckling
				// (only when a length is given) and leg or stem local buckling.
				return SpecCapacityComparer.Controlling(
					F9_Yield(angle, mat, stemInComp),
					lb.HasValue ? F9_LTB(angle, mat, lb.Value) : null,
					DoubleAngleLB(angle, stemInComp, mat)
				);
			}

			private static SpecCapacity DoubleAngleLateral(IXRARIX.Data.Shapes.IDoubleAngle angle, IXRARIX.Data.Materials.Steel mat, double? lb)
			{
				// Lateral bending treats the section like a weak-axis shape: F6 yielding, F6
				// flange buckling with outstand (Width − Spacing)/2/thickness, and lateral
				// buckling when a length is given.
				return SpecCapacityComparer.Controlling(
					F6_Yield(angle, mat),
					F6_FLB(angle, (angle.Width - angle.Spacing) / 2 / angle.Thickness, mat),
					lb.HasValue ? F9_LateralLTB(angle, mat, lb.Value) : null
				);
			}

			private static SpecCapacity DoubleAngleLB(IXRARIX.Data.Shapes.IDoubleAngle angle, bool stemInComp, IXRARIX.Data.Materials.Steel mat)
			{
				// The leg in compression is checked with 0.8 times the matching modulus. A
				// non-null result is compared with 1.5·Fy·Smin, and the controlling one is
				// relabelled with the user-note suffix. A compact leg passes null through.
				return (stemInComp
					? F10_LLB(0.8 * angle.SxMinus, angle.Depth / angle.Thickness, mat)
					: F10_LLB(0.8 * angle.SxPlus, (angle.Width - angle.Spacing) / 2 / angle.Thickness, mat))
					.Map(f10LLB => f10LLB == null ? null
						: SpecCapacityComparer.Controlling(f10LLB, BuildSpecCapacity(1.5 * mat.Fy * Math.Min(angle.SxMinus, angle.SxPlus), "F10-1")))
					.Map(controlling => controlling == null ? null
						: BuildSpecCapacity(controlling.Capacity, controlling.Reference + " (F9 2010 user note)"));
			}

			private static SpecCapacity MnTeeStrong(IXRARIX.Data.Shapes.ITee tee, IXRARIX.Data.Materials.Steel material, double lb, bool isPositiveM)
			{
				return tee.Ix >= tee.Iy
					? TeeInPlane(tee, material, isPositiveM, lb)
					: TeeLateral(tee, material, lb);
			}

			private static SpecCapacity MnTeeWeak(IXRARIX.Data.Shapes.ITee tee, IXRARIX.Data.Materials.Steel material, bool isPositiveM)
			{
				return tee.Iy > tee.Ix
					? TeeInPlane(tee, material, !isPositiveM, null)
					: TeeLateral(tee, material, null);
			}

			private static SpecCapacity TeeInPlane(IXRARIX.Data.Shapes.ITee tee, IXRARIX.Data.Materials.Steel mat, bool stemInComp, double? lb)
			{
				return SpecCapacityComparer.Controlling(
					F9_Yield(tee, mat, stemInComp),
					lb.HasValue ? F9_LTB(tee, mat, lb.Value) : null,
					stemInComp ? TeeSLB(tee, mat) : TeeFLB(tee, mat)
				);
			}

			private static SpecCapacity TeeLateral(IXRARIX.Data.Shapes.ITee tee, IXRARIX.Data.Materials.Steel mat, double? lb)
			{
				return SpecCapacityComparer.Controlling(
					F6_Yield(tee, mat),
					F6_FLB(tee, tee.Width / 2 / tee.FlangeThickness, mat),
					lb.HasValue ? F9_LateralLTB(tee, mat, lb.Value) : null
				);
			}

			private static SpecCapacity TeeFLB(IXRARIX.Data.Shapes.ITee tee, IXRARIX.Data.Materials.Steel mat)
			{
				// Flange b/(2tf) against 0.38√(E/Fy) and √(E/Fy). F9-7 gives Fcr = Fy·(1.19 −
				// 0.5·(b/t)·√(Fy/E)). For example b/t = 12 gives about 0.941·Fy.
				double btf = tee.Width / 2 / tee.FlangeThickness;
				double lambda1 = 0.38 * Math.Sqrt(mat.E / mat.Fy);
				double lambda2 = Math.Sqrt(mat.E / mat.Fy);
				if (btf > lambda1)
				{
					double Fcr;
					if (btf <= lambda2)
					{
						Fcr = mat.Fy * (1.19 - 0.50 * btf * Math.Sqrt(mat.Fy / mat.E));
						return BuildSpecCapacity(Fcr * tee.SxPlus, "F9-7")
							.WithDetail("Fcr", ETUnit.STRESS_UNIT, Fcr);
					}
					else
					{
						Fcr = 0.69 * mat.E / (btf * btf);
						return BuildSpecCapacity(Fcr * tee.SxPlus, "F9-8")
							.WithDetail("Fcr", ETUnit.STRESS_UNIT, Fcr);
					}
				}

				return null;
			}

			private static SpecCapacity TeeSLB(IXRARIX.Data.Shapes.ITee tee, IXRARIX.Data.Materials.Steel mat)
			{
				// Stem d/tw limits are 0.84 and 1.03 times √(E/Fy), about 20.2 and 24.8 when E/Fy
				// = 580. For example d/tw = 22 gives (2.55 − 1.84 × 22 × 0.0415)·Fy ≈ 0.869·Fy.
				double dtw = tee.Depth / tee.WebThickness;
				double Fcr;
				string reference;
				double lambda1 = 0.84 * Math.Sqrt(mat.E / mat.Fy);
				double lambda2 = 1.03 * Math.Sqrt(mat.E / mat.Fy);
				if (dtw <= lambda1)
				{
					Fcr = mat.Fy;
					reference = "F9-9 (2010 Spec)";
				}
				else if (dtw <= lambda2)
				{
					Fcr = (2.55 - 1.84 * dtw * Math.Sqrt(mat.Fy / mat.E)) * mat.Fy;
					reference = "F9-10 (2010 Spec)";
				}
				else
				{
					Fcr = 0.69 * mat.E / (dtw * dtw);
					reference = "F9-11 (2010 Spec)";
				}
				return BuildSpecCapacity(Fcr * tee.SxMinus, reference)
					.WithDetail("Fcr", ETUnit.STRESS_UNIT, Fcr);
			}

			private static SpecCapacity F9_LateralLTB(
				IXRARIX.Data.Shapes.ICrossSectionProperties shape,
				IXRARIX.Data.Materials.Steel mat,
				double lb)
			{
				// Lateral buckling uses Me = (π/Lb)·√(E·Ix·G·J) against My from the smaller
				// weak-axis modulus, through the F10 single-angle curve. J is read with .Value,
				// which throws if absent.
				return F10_LTB(
					Math.PI / lb * Math.Sqrt(mat.E * shape.Ix * mat.G() * shape.J.Value),
					mat.Fy * Math.Min(shape.SyPlus, shape.SyMinus));
			}

			private static SpecCapacity F9_Yield(
				IXRARIX.Data.Shapes.ICrossSectionProperties shape,
				IXRARIX.Data.Materials.Steel mat,
				bool stemInComp)
			{
				// Yielding is capped at Fy·Zx and at My when the stem is in compression (F9-3), or
				// at 1.6·My otherwise (F9-2).
				return BuildSpecCapacity(Math.Min(
					mat.Fy * shape.Zx,
					(mat.Fy * Math.Min(shape.SxMinus, shape.SxPlus)).Map(my => stemInComp ? my : 1.6 * my)),
					stemInComp ? "F9-3" : "F9-2");
			}

			private static SpecCapacity F9_LTB(
				IXRARIX.Data.Shapes.ICrossSectionProperties shape,
				IXRARIX.Data.Materials.Steel mat,
				double lb)
			{
				// A zero unbraced length gives no lateral-torsional limit.
				if (DoubleUtility.IsZero(lb)) return null;
				// B = −2.3·(d/Lb)·√(Iy/J), with its sign fixed here, and Mcr = π·√(E·Iy·G·J)/Lb·(B
				// + √(1 + B²)).
				double B = -2.3 * shape.Depth / lb * Math.Sqrt(shape.Iy / shape.J.Value);
				return BuildSpecCapacity(Math.PI * Math.Sqrt(mat.E * shape.Iy * mat.G() * shape.J.Value) / lb
					* (B + Math.Sqrt(1.0 + B * B)),
					"F9-4").WithDetail("B", ETUnit.UNITLESS_UNIT, B);
			}

			private static SpecCapacity MnAngleStrong(IXRARIX.Data.Shapes.IAngle angle, IXRARIX.Data.Materials.Steel mat, double lb, double cb, bool isPositiveM)
			{
				// Single-angle strong-axis strength is the controlling one of 1.5·My,
				// lateral-torsional buckling when lb > 0, and leg local buckling. The moment sign
				// picks the leg and its modulus.
				return SpecCapacityComparer.Controlling(
					BuildSpecCapacity(1.5 * AngleYield(angle, mat, false), "F10-1"),
					lb > 0 ? F10_LTB(AngleMe(angle, mat, lb, cb), AngleYield(angle, mat, false)) : null,
					F10_LLB(isPositiveM ? angle.S1Minus : angle.S1Plus, (isPositiveM ? angle.Width : angle.Depth) / angle.Thickness, mat)
				);
			}

			private static SpecCapacity MnAngleWeak(IXRARIX.Data.Shapes.IAngle angle, IXRARIX.Data.Materials.Steel mat, bool isPositiveM)
			{
				// Only positive weak-axis moment adds leg local buckling. A negative moment is
				// limited by 1.5·My alone.
				return SpecCapacityComparer.Controlling(
					BuildSpecCapacity(1.5 * AngleYield(angle, mat, true), "F10-1"),
					isPositiveM ? F10_LLB(angle.S1Plus, angle.Depth / angle.Thickness, mat) : null,
					isPositiveM ? F10_LLB(angle.S1Minus, angle.Width / angle.Thickness, mat) : null
				);
			}

			private static double AngleYield(IXRARIX.Data.Shapes.IAngle angle, IXRARIX.Data.Materials.Steel mat, bool isWeak)
			{
				// My = Fy times the smaller modulus about the chosen axis.
				return (isWeak
					? Math.Min(angle.S2Minus, angle.S2Plus)
					: Math.Min(angle.S1Minus, angle.S1Plus)).Map(smin => mat.Fy * smin);
			}

			private static double AngleMe(IXRARIX.Data.Shapes.IAngle angle, IXRARIX.Data.Materials.Steel mat, double lb, double cb)
			{
				// The equal-leg formula applies when width and depth match within DoubleUtility's
				// tolerance.
				return DoubleUtility.Equals(angle.Width, angle.Depth)
					? AngleMeEqualLegs(angle, mat, lb, cb)
					: AngleMeUnequalLegs(angle, mat, lb, cb);
			}

			private static double AngleMeEqualLegs(IXRARIX.Data.Shapes.IAngle angle, IXRARIX.Data.Materials.Steel mat, double lb, double cb)
			{
				// Equal legs: Me = 0.46·E·b²·t²·Cb/Lb, with Cb capped at 1.5 by AngleCb.
				return 0.46 * mat.E * Math.Pow(angle.Width, 2) * Math.Pow(angle.Thickness, 2) * AngleCb(cb) / lb;
			}

			private static double AngleMeUnequalLegs(IXRARIX.Data.Shapes.IAngle angle, IXRARIX.Data.Materials.Steel mat, double lb, double cb)
			{
				return 4.9 * mat.E * angle.I2 * AngleCb(cb) / Math.Pow(lb, 2) * (Math.Sqrt(Math.Pow(angle.Beta1, 2) + 0.052 * Math.Pow(lb * angle.Thickness / angle.R2, 2)) - Math.Abs(angle.Beta1));
			}

			private static double AngleCb(double cb)
			{
				return Math.Min(cb, 1.5);
			}

			/// <summary>
			/// Leg b/t limits are 0.54 and 0.91 times √(E/Fy), about 13.0 and 21.9 when E/Fy = 580.
			/// For example b/t = 16 gives Fy·Sc·(2.43 − 1.72 × 16 × 0.0415) ≈ 1.287·Fy·Sc. Compact
			/// legs return null.
			/// </summary>
			private static SpecCapacity F10_LLB(double sc, double b_t, IXRARIX.Data.Materials.Steel mat)
			{
				double lambda1 = 0.54 * Math.Sqrt(mat.E / mat.Fy);
				double lambda2 = 0.91 * Math.Sqrt(mat.E / mat.Fy);
				if (b_t > lambda1)
				{
					if (b_t <= lambda2)
					{
						return BuildSpecCapacity(mat.Fy * sc * (2.43 - 1.72 * b_t * Math.Sqrt(mat.Fy / mat.E)), "F10-7");
					}
					else
					{
						double Fcr = 0.71 * mat.E / (b_t * b_t);
						return BuildSpecCapacity(Fcr * sc, "F10-8")
							.WithDetail("Fcr", ETUnit.STRESS_UNIT, Fcr);
					}
				}
				return null;
			}

			private static SpecCapacity F10_LTB(double me, double my)
			{
				// If Me ≤ My, Mn = (0.92 − 0.17·Me/My)·Me, so Me = My gives 0.75·My. Otherwise Mn
				// = min((1.92 − 1.17·√(My/Me))·My, 1.5·My), so Me = 4·My gives 1.335·My.
				if (me <= my)
				{
					return BuildSpecCapacity((0.92 - 0.17 * me / my) * me, "F10-2")
						.WithDetail("Me", ETUnit.MOMENT_UNIT, me);
				}
				return BuildSpecCapacity(
					Math.Min(
						(1.92 - 1.17 * Math.Sqrt(my / me)) * my,
						1.5 * my),
					"F10-3")
					.WithDetail("Me", ETUnit.MOMENT_UNIT, me);
			}

			private static SpecCapacity BuildSpecCapacity(double capacity, string reference)
			{
				return new SpecCapacity(capacity, ETUnit.MOMENT_UNIT, reference);
			}
		}

		private static class SeismicEqns
		{

			/// <summary>
			/// Works out the seismic limit for the unstiffened (b/t) and stiffened (h/tw) elements.
			/// It reports the element whose slenderness is the larger fraction of its limit. For
			/// example b/t = 8 against 7.2 (1.11) beats h/tw = 40 against 59 (0.68), so the flange
			/// is reported.
			/// </summary>
			public static void IsSeismicCompact(SteelShape shape, bool hasFlexure, SeismicCompact2005 seismicCompact, double phi, double pu, out double memberRatio, out double lambda)
			{
				var coeff_b_t = UnstiffenedElementRatio(shape, hasFlexure, seismicCompact);
				var coeff_h_tw = StiffenedElementRatio(shape, seismicCompact, phi, pu);
				var limiting_b_t = shape.b_t;
				var limiting_h_tw = shape.h_tw;
				// Rectangles judge the unstiffened ratio by their larger side ratio. Tubes judge
				// the stiffened ratio by their larger wall ratio.
				if (SteelShape.ShapeType.Rectangle == shape.Type)
				{
					limiting_b_t = Math.Max(shape.b_t, shape.h_tw);
				}
				if (SteelShape.ShapeType.RectangularTube == shape.Type)
				{
					limiting_h_tw = Math.Max(shape.b_t, shape.h_tw);
				}
				memberRatio = limiting_b_t;
				lambda = coeff_b_t;
				if ((limiting_h_tw / coeff_h_tw) > (limiting_b_t / coeff_b_t))
				{
					memberRatio = limiting_h_tw;
					lambda = coeff_h_tw;
				}
			}

			private static double UnstiffenedElementRatio(SteelShape shape, bool hasFlexure, SeismicCompact2005 seismicCompact)
			{
				// Buckling-restrained braced frames and special moment frames never take the 0.38
				// coefficient for I-shapes without flexure.
				bool isHighMultiplier = seismicCompact == SeismicCompact2005.BucklingRestBracedFrame || seismicCompact == SeismicCompact2005.SpecialMomentFrame;
				double ratio = 0;
				if (SteelShape.ShapeType.Rectangle == shape.Type)
				{
					// The coefficient is divided by √(E/Fy) and multiplied back at the end, so a
					// rectangle's limit is a flat 2.5.
					ratio = 2.5 / shape.Sqrt_E_Fy;
				}
				else if (shape.IsPipe || shape.IsRectTube || shape.IsRound)
				{
					// A 1e30 limit keeps the unstiffened element from ever governing pipes, tubes
					// and round sections.
					ratio = 1e30;
				}
				else if (shape.IsHP && !hasFlexure)
				{
					ratio = 0.45;
				}
				else if (!isHighMultiplier && shape.IsIShape && !hasFlexure)
				{
					ratio = 0.38;
				}
				else
				{
					ratio = 0.30;
				}
				Debugging.AssertCondition(ratio > 0, "bad coeff_b_t in UnstiffenedElementRatio");
				return ratio * shape.Sqrt_E_Fy;
			}

			private static double StiffenedElementRatio(SteelShape shape, SeismicCompact2005 seismicCompact, double phi, double pu)
			{
				double ratio = 0;
				bool isTension = false;
				double pyRatio = 0;
				// A negative pu sets the tension flag and gives pyRatio = |pu|/(φ·A·Fy). A zero or
				// positive pu leaves pyRatio at 0.
				if (pu < 0)
				{
					isTension = true;
					pyRatio = Math.Abs(pu) / (phi * shape.Area * shape.Fy);
				}
				if (shape.IsPipe)
				{
					// After the final multiplication by √(E/Fy), a pipe's limit becomes
					// 0.044·E/Fy.
					ratio = 0.044 * shape.E_Fy / shape.Sqrt_E_Fy;
				}
				else if (shape.IsRectTube)
				{
					ratio = 0.64;
				}
				else if (shape.IsHP)
				{
					ratio = 0.94;
				}
				else if (seismicCompact == SeismicCompact2005.SpecialMomentFrame && !isTension)
				{
					// Special moment frames use 2.45 unless pu is negative.
					ratio = 2.45;
				}
				else if (pyRatio < 0.125)
				{
					// Below pyRatio = 0.125 the coefficient is 3.14·(1 − 1.54·p); for example p =
					// 0.1 gives about 2.656. Above it the coefficient is 1.12·(2.33 − p), floored
					// at 1.49; for example p = 0.5 gives about 2.05.
					ratio = 3.14 * (1 - 1.54 * pyRatio);
				}
				else
				{
					ratio = 1.12 * (2.33 - pyRatio);
					if (ratio < 1.49)
					{
						ratio = 1.49;
					}
				}
				Debugging.AssertCondition(ratio > 0, "Bad coeff_h/tw in StiffenedElementRatio");
				return ratio * shape.Sqrt_E_Fy;
			}
		}

		private static class ShearEqns
		{
			/// <summary>
			/// Ω = 1.5 and φ = 1.0 apply only to strong-axis shear of qualified rolled I-shapes.
			/// Everything else uses 1.67 and 0.9.
			/// </summary>
			public static double OmegaShear(SteelShape shape, bool isWeak)
			{
				if (isWeak || !IsQualifiedIShape(shape))
					return 1.67;
				return 1.5;
			}


			public static double PhiShear(SteelShape shape, bool isWeak)
			{
				if (isWeak || !IsQualifiedIShape(shape))
					return 0.9;
				return 1.0;
			}

			public static SpecCapacity Vn(SteelShape shape, bool isWeak)
			{
				// There is no Angle case, so single angles throw here and must use Vn_Angle.
				switch (shape.Type)
				{
					case SteelShape.ShapeType.Channel:
						return Vn_Channel(shape, isWeak);
					case SteelShape.ShapeType.IShape:
						return Vn_IShape(shape, isWeak);
					case SteelShape.ShapeType.DoubleAngle:
						return Vn_DoubleAngle(shape, isWeak);
					case SteelShape.ShapeType.Tee:
						return Vn_Tee(shape, isWeak);
					case SteelShape.ShapeType.Pipe:
						return Vn_Pipe(shape);
					case SteelShape.ShapeType.RectangularTube:
						return Vn_Tube(shape, isWeak);
					case SteelShape.ShapeType.Rectangle:
						return Vn_Rectangle(shape);
					case SteelShape.ShapeType.Circle:
						return Vn_Circle(shape);
					default:
						throw new IXRARIXException("Bad shape type in Vn calculation");
				}
			}

			public static SpecCapacity Vn_Angle(SteelShape angle, bool isGeoYDirection)
			{
				Debugging.AssertCondition(angle.Type == SteelShape.ShapeType.Angle,
					"Non-Angle shape sent to Vn_Angle");
				// Single angles are treated as having one thickness, so Tf and Tw must agree
				// within 0.01.
				Debugging.AssertCondition(
					DoubleUtility.EqualsWithTolerance(angle.Tf, angle.Tw, 0.01),
					"angle with two thicknesses?");
				// Leg slenderness uses kv = 1.2. The loaded leg and its shear area (leg length ×
				// t) follow the geometric direction.
				double Cv = ShearEqns.Cv((isGeoYDirection ? angle.Depth : angle.Width) / angle.Tw, 1.2, angle.Material);

				return ForceCapacityWithCv(
					0.6 * angle.Material.Fy,
					AngleShearArea(angle.Depth, angle.Width, angle.Tw, isGeoYDirection),
					Cv,
					"G4");
			}

			private static double AngleShearArea(double d, double b, double t, bool isYDirection)
				=> !isYDirection ? b * t : d * t;

			private static SpecCapacity Vn_Channel(SteelShape channel, bool isWeak)
			{
				double h_t = isWeak ? channel.b_t : channel.h_tw;
				// Strong-axis shear uses the web with kv = 5 when h/tw < 260, otherwise 1.2.
				// Weak-axis shear uses both flanges (area 2·bf·tf) with kv = 1.2.
				double kv = isWeak ? 1.2 : (channel.h_tw < 260.0 ? 5 : 1.2);
				double Aw = isWeak ? 2.0 * channel.Width * channel.Tf : channel.Depth * channel.Tw;
				double Cv = ShearEqns.Cv(h_t, kv, channel.Material);
				return ForceCapacityWithCv(0.6 * channel.Fy, Aw, Cv, "G2-1b");
			}

			private static SpecCapacity Vn_IShape(SteelShape iShape, bool isWeak)
			{
				double h_t = isWeak ? iShape.b_t : iShape.h_tw;
				double kv = isWeak ? 1.2 : (iShape.h_tw < 260.0 ? 5 : 1.2);
				// Qualified rolled I-shapes take Cv = 1 and reference G2-1a. All others compute Cv
				// from the web or flange slenderness.
				double Cv = IsQualifiedIShape(iShape) ? 1 : ShearEqns.Cv(h_t, kv, iShape.Material);
				// Virtual joist girders use a quarter of the gross area as the shear area.
				var area = iShape.IsVirtualJoistGirder
					? 0.25 * iShape.Area // 8.2c
					: isWeak ? 2.0 * iShape.Width * iShape.Tf : iShape.Depth * iShape.Tw;
				return ForceCapacityWithCv(0.6 * iShape.Fy, area,
					Cv, isWeak || !IsQualifiedIShape(iShape) ? "G2-1b" : "G2-1a");
			}

			/// <summary>
			/// Qualified means a rolled section with h/tw &lt; 2.24·√(E/Fy), about 53.9 for E/Fy =
			/// 580.
			/// </summary>
			private static bool IsQualifiedIShape(SteelShape iShape)
				=> iShape.IsRolledIShape && iShape.h_tw < 2.24 * iShape.Sqrt_E_Fy;

			private static SpecCapacity Vn_Tee(SteelShape tee, bool isWeak)
			{
				// When isWeak equals "geometric Ix ≥ Iy", the flange resists the shear; otherwise
				// the stem does. For example with Ix ≥ Iy, weak-axis shear uses bf·tf, and
				// strong-axis shear uses d·tw.
				double Aw = (isWeak == tee.IxGeo >= tee.IyGeo) ? tee.Width * tee.Tf : tee.Depth * tee.Tw;
				double kv = 1.2;
				double Cv = ShearEqns.Cv((isWeak == tee.IxGeo >= tee.IyGeo) ? tee.b_t : tee.h_tw, kv, tee.Material);
				return ForceCapacityWithCv(0.6 * tee.Fy, Aw, Cv, "G2-1b");
			}

			private static SpecCapacity Vn_DoubleAngle(SteelShape doubleAngle, bool isWeak)
			{
				// Double angles use the same direction test as tees and take Cv = 1. The area is
				// twice that of one leg, with the horizontal leg width (Width − Spacing)/2.
				bool isGeoYDir = !(isWeak == doubleAngle.IxGeo >= doubleAngle.IyGeo);
				return ForceCapacityWithCv(
					0.6 * doubleAngle.Material.Fy,
					2.0 * AngleShearArea(
						doubleAngle.Depth, (doubleAngle.Width - doubleAngle.Spacing.Value) / 2,
						doubleAngle.Tf, isGeoYDir),
					1.0,
					"Twice G4");
			}

			private static SpecCapacity Vn_Pipe(SteelShape pipe)
			{
				// Fcr = min(0.78·E/(D/t)^1.5, 0.6·Fy) acting on half the gross area. For example
				// D/t = 50 gives 64, so 0.6·Fy = 30 governs when Fy = 50.
				double Fcr = Math.Min(0.78 * pipe.E / Math.Pow(pipe.b_t, 1.5), 0.6 * pipe.Fy);
				return ForceCapacity(Fcr, pipe.Area / 2, "G6-2b")
					.WithDetail("Fcr", ETUnit.STRESS_UNIT, Fcr);
			}

			private static SpecCapacity Vn_Tube(SteelShape tube, bool isWeak)
			{
				// The tube wall height is the outer dimension minus 3t. The walls use kv = 5, and
				// the area is two walls × h × t.
				double Aw = ((isWeak ? tube.Width : tube.Depth) - 3 * tube.Tw);
				double Cv = ShearEqns.Cv(Aw / tube.Tw, 5, tube.Material);
				return ForceCapacityWithCv(0.6 * tube.Fy, 2.0 * Aw * tube.Tw, Cv, "G5");
			}

			private static SpecCapacity Vn_Rectangle(SteelShape rectangle)
			{
				// Solid rectangles use their larger slenderness ratio with kv = 1.2 and the full
				// area.
				double h_t = Math.Max(rectangle.b_t, rectangle.h_tw);
				double kv = 1.2;
				double Cv = ShearEqns.Cv(h_t, kv, rectangle.Material);
				return ForceCapacityWithCv(0.6 * rectangle.Fy, rectangle.Area, Cv, "G2-1b");
			}

			private static SpecCapacity Vn_Circle(SteelShape circle)
			{
				// Circles take 0.6·Fy on the full area with no Cv reduction.
				return ForceCapacity(0.6 * circle.Fy, circle.Area, "G2-1b");
			}

			// Web shear coefficient, G2-3 to G2-5
			private static double Cv(double h_t, double kv, IXRARIX.Data.Materials.Steel material)
			{
				// Cv = 1 up to 1.10·√(kv·E/Fy). Up to 1.37·√(kv·E/Fy) it is that first limit
				// divided by h/t. Beyond that it is 1.51·E·kv/((h/t)²·Fy). It never exceeds 1. For
				// example kv = 5 and E/Fy = 580 give limits of about 59.2 and 73.8; h/t = 65 gives
				// about 0.911, and h/t = 80 gives about 0.684.
				return Math.Min(1, YieldingLimit(kv, material) is var yield && h_t <= yield ? 1
					: InelasticLimit(kv, material) is var inelastic && h_t <= inelastic ? InelasticCv(h_t, kv, material)
					: ElasticCv(h_t, kv, material));
			}

			// Equation G2-4
			private static double InelasticCv(double h_t, double kv, IXRARIX.Data.Materials.Steel material)
			{
				return YieldingLimit(kv, material) / h_t;
			}

			// Equation G2-5
			private static double ElasticCv(double h_t, double kv, IXRARIX.Data.Materials.Steel material)
			{
				return 1.51 * material.E * kv / (h_t * h_t * material.Fy);
			}

			private static double YieldingLimit(double kv, IXRARIX.Data.Materials.Steel material)
			{
				return 1.10 * Math.Sqrt(kv * material.E / material.Fy);
			}

			private static double InelasticLimit(double kv, IXRARIX.Data.Materials.Steel material)
			{
				return 1.37 * Math.Sqrt(kv * material.E / material.Fy);
			}

			private static SpecCapacity ForceCapacity(double stress, double area, string reference)
				=> new SpecCapacity(stress * area, ETUnit.FORCE_UNIT, reference)
					.WithDetail("Shear Area", ETUnit.AREA_SMALL_UNIT, area);

			private static SpecCapacity ForceCapacityWithCv(double stress, double area, double Cv, string reference)
				=> new SpecCapacity(stress * area * Cv, ETUnit.FORCE_UNIT, reference)
					.WithDetail("Shear Area", ETUnit.AREA_SMALL_UNIT, area)
					.WithDetail("Cv", ETUnit.UNITLESS_UNIT, Cv);
		}

		/// <summary>
		/// Works out torsional stresses and combines them with the flexural and axial unities.
		/// Venant shear comes from the twist rate, either supplied or derived as T/(GJ). Warping
		/// shear and normal stress appear only when the advanced-analysis rotations phi3 and phi2
		/// are supplied. The combined check adds the shear and normal parts and skips itself below
		/// an open or closed section threshold.
		/// </summary>
		private static class TorsionEqns
		{
			public static CheckUnity CheckCombined(SteelShape shape, bool asd,
				double unityP, double unityMz, double unityMy, double unityVz, double unityVy,
				double Tx, double? phi1, double? phi2, double? phi3, double L)
			{
				// Warping normal stress enters only when phi2 is given; otherwise it adds 0.
				double normalUnity = phi2.HasValue ? (double)CheckNormal(shape, asd, phi2.Value) : 0;
				double otherUnity = (double)CheckShear(shape, asd, Tx, phi1, phi3, L);

				// Below 0.1 for open sections or 0.2 for closed sections, the torsion check is
				// skipped with unity 0. Otherwise the unity is max(P + Mz + My + σw + (V + τt)², V
				// + τt). For example P = 0.3, M = 0.4, σw = 0.05, V = 0.2 and τt = 0.3 give 1.0.
				return BelowTorsionThreshold(normalUnity + otherUnity, shape.IsTorsionallyOpen) ?
					new CheckUnity(0, Reference(shape))
						.WithDetail("Combined Torsion Check Skipped")
						.WithDetail($"Torsion Unity < {Threshold(shape.IsTorsionallyOpen):F2}")
					: new CheckUnity(Math.Max(unityP + unityMz + unityMy + normalUnity +
							Math.Pow(Math.Max(unityVy, unityVz) + otherUnity, 2),
							Math.Max(unityVy, unityVz) + otherUnity), Reference(shape))
						.WithDetail("Tr", Tx, ETUnit.MOMENT_UNIT)
						.WithDetail("Torsion Shear Stress Unity", otherUnity, ETUnit.UNITLESS_UNIT)
						.MapIf(phi2.HasValue, u => u.WithDetail(
							"Warping Normal Unity", normalUnity, ETUnit.UNITLESS_UNIT))
						.WithDetail("Axial Unity", unityP, ETUnit.UNITLESS_UNIT)
						.WithDetail("Bending Unity", unityMz + unityMy, ETUnit.UNITLESS_UNIT)
						.WithDetail("Flexural Shear Unity", Math.Max(unityVy, unityVz),
							ETUnit.UNITLESS_UNIT);
			}

			private static string Reference(SteelShape shape)
				=> shape.IsTorsionallyOpen ? "H3-7 and H3-8" : "H3-6";

			private static bool BelowTorsionThreshold(double unity, bool isOpen)
				=> unity < Threshold(isOpen);

			private static double Threshold(bool isOpen)
				=> isOpen ? 0.1 : 0.2;

			/// <summary>
			/// Warping normal stress |Wn·φ2·E| is compared with the mode multiplier × Fy.
			/// </summary>
			public static CheckUnity CheckNormal(SteelShape shape, bool asd,
				double phi2)
				=> new CheckUnity(Sigma_Warping(shape, phi2), TorsionNormalCapacity(shape, asd),
						ETUnit.STRESS_UNIT, "H3-7")
					.WithDetail(TorsionSolution.ReportTwist(phi2, Twist.Phi2))
					.WithDetail("Wno", Wn(shape), ETUnit.AREA_SMALL_UNIT);

			private static double Sigma_Warping(SteelShape shape, double phi2)
				=> Math.Abs(Wn(shape) * phi2 * shape.E);

			private static double Wn(SteelShape shape)
			{
				// Normalized warping function: ho·bf/4 for I-shapes and a closed form for
				// channels. Every other type gives 0, so its warping stresses vanish.
				double h_0 = shape.Depth - shape.Tf;
				double b = shape.Width - shape.Tw / 2.0;
				return shape.Type switch
				{
					SteelShape.ShapeType.IShape => h_0 * shape.Width / 4,
					SteelShape.ShapeType.Channel => h_0 * b / 2 * ((h_0 + 3 * b) / (h_0 + 6 * b)),
					SteelShape.ShapeType.Angle or SteelShape.ShapeType.DoubleAngle or
					SteelShape.ShapeType.Tee or SteelShape.ShapeType.Pipe or
					SteelShape.ShapeType.RectangularTube or SteelShape.ShapeType.Rectangle or
					SteelShape.ShapeType.Circle => 0,
					_ => throw new IXRARIXException("Bad shape in Wn"),
				};
			}

			private static double TorsionNormalCapacity(SteelShape shape, bool asd)
				=> (asd ? 1 / 1.67 : 0.9) * shape.Fy;

			public static CheckUnity CheckShear(SteelShape shape, bool asd, double Tx,
				double? phi1, double? phi3, double L)
			{
				// Venant and warping shear stresses are added and compared with one shear stress
				// capacity.
				var venantDemand = Tau_Venant(shape, Tx, phi1);
				var warpingDemand = phi3.HasValue ? Tau_Warping(shape, phi3.Value) : 0;
				return new CheckUnity(venantDemand + warpingDemand,
					ShearCapacity(shape, asd, L),
					ETUnit.STRESS_UNIT, shape.IsTorsionallyOpen ? "H3-8" : "H3-1")
					.WithDetail("Tr", Tx, ETUnit.MOMENT_UNIT)
					.WithDetail("Venant Shear", venantDemand, ETUnit.STRESS_UNIT)
					.MapIf(phi1.HasValue, u => u
						.WithDetail(TorsionSolution.ReportTwist(phi1.Value, Twist.Phi1)))
					.MapIf(phi3.HasValue, u => u
						.WithDetail("Warping Shear", warpingDemand, ETUnit.STRESS_UNIT)
						.WithDetail(TorsionSolution.ReportTwist(phi3.Value, Twist.Phi3))
						.WithDetail("Sw/t", Sw_t(shape), ETUnit.SECTION_MODULUS_UNIT));
			}

			private static double Tau_Venant(SteelShape shape, double torsion,
				double? advPhi1)
			{
				Debugging.AssertObject(shape, "shape sent to Tau_Venant");

				if (shape.IsRectTube)
				{
					// A closed tube uses τ = T/(2·t·A0). A0 is the midline area (b − t)(h − t)
					// minus a corner term of 9t²(4 − π)/4.
					double a = (shape.Width - shape.Tf) * (shape.Depth - shape.Tf) -
							   9.0 * shape.Tf * shape.Tf * (4 - Math.PI) / 4.0;
					return Math.Abs(torsion / (2.0 * shape.Tf * a));
				}

				// For open shapes the thicker of web and flange is used. Solid rectangles use the
				// smaller side, and round sections use half the depth.
				double thickness = shape.Type switch
				{
					SteelShape.ShapeType.Channel or SteelShape.ShapeType.IShape or
					SteelShape.ShapeType.Angle or SteelShape.ShapeType.DoubleAngle or
					SteelShape.ShapeType.Tee => Math.Max(shape.Tw, shape.Tf),
					SteelShape.ShapeType.Rectangle => Math.Min(shape.Width, shape.Depth),
					SteelShape.ShapeType.Pipe or SteelShape.ShapeType.Circle => shape.Depth / 2,
					_ => throw new IXRARIXException("bad shape type for venant thickness"),
				};

				// Without an analysis twist rate, φ' = T/(GJ), so τ = G·t·T/(GJ) = T·t/J.
				double phi1 = advPhi1 ?? torsion / (shape.G * shape.J);
				return Math.Abs(shape.G * thickness * phi1);
			}

			private static double Tau_Warping(SteelShape shape, double phi3)
				=> Math.Abs(Sw_t(shape) * phi3 * shape.E);

			/// <summary>
			/// Ratio of the warping statical moment to thickness: ho·bf²/16 for I-shapes and a
			/// closed form for channels. Every other type gives 0.
			/// </summary>
			private static double Sw_t(SteelShape shape)
			{
				double h_0 = shape.Depth - shape.Tf;
				double b = shape.Width - shape.Tw / 2.0;
				return shape.Type switch
				{
					SteelShape.ShapeType.IShape => h_0 * Math.Pow(shape.Width, 2) / 16,
					SteelShape.ShapeType.Channel => h_0 * Math.Pow(b, 2) / 4 * Math.Pow((h_0 + 3 * b) / (h_0 + 6 * b), 2),
					SteelShape.ShapeType.Angle or SteelShape.ShapeType.DoubleAngle or
					SteelShape.ShapeType.Tee or SteelShape.ShapeType.Pipe or
					SteelShape.ShapeType.RectangularTube or SteelShape.ShapeType.Rectangle or
					SteelShape.ShapeType.Circle => 0,
					_ => throw new IXRARIXException("Bad shape in Swt"),
				};
			}

			/// <summary>
			/// Pipes and tubes use the HSS torsional critical stress. Every other shape uses
			/// 0.6·Fy, and both are scaled by the mode multiplier.
			/// </summary>
			private static double ShearCapacity(SteelShape shape, bool asd, double length)
				=> (asd ? 1 / 1.67 : 0.9) *
					(shape.IsPipe || shape.IsRectTube ? Fcr_HSS(shape, length) : 0.6 * shape.Fy);

			private static double Fcr_HSS(SteelShape shape, double L)
			{
				Debugging.AssertCondition(shape.IsPipe || shape.IsRectTube, "need pipe or tube in Fcr_hss");
				Debugging.AssertCondition(L > 0, "zero length in Fcr_hss");

				if (shape.IsPipe)
				{
					// A pipe takes the larger of the length-dependent and D/t buckling stresses,
					// capped at 0.6·Fy. It needs a positive length.
					double Fcr_L = 1.23 * shape.E / (Math.Sqrt(L / shape.Depth) * Math.Pow(shape.Depth / shape.Tf, 1.25));
					double Fcr_h = 0.60 * shape.E / Math.Pow(shape.Depth / shape.Tf, 1.5);
					return Math.Min(Math.Max(Fcr_L, Fcr_h), 0.6 * shape.Fy);
				}
				else if (shape.h_tw <= 2.45 * shape.Sqrt_E_Fy)
				{
					// Tube walls with h/t ≤ 2.45·√(E/Fy), about 59 when E/Fy = 580, reach 0.6·Fy.
					return 0.6 * shape.Fy;
				}
				else if (shape.h_tw <= 3.07 * shape.Sqrt_E_Fy)
				{
					// In the inelastic range the stress falls as 1/(h/t). For example h/t = 65
					// with Fy = 50 gives 30 × 59.0/65 ≈ 27.2.
					return 0.6 * shape.Fy * 2.45 * shape.Sqrt_E_Fy / shape.h_tw;
				}
				else if (shape.h_tw <= 260)
				{
					// 0.458 * pi^2 * E / (h/t)^2
					return 4.5202788156989255 * shape.E / Math.Pow(shape.h_tw, 2);
				}
				else
				{
					// Walls with h/t above 260 get a fixed 0.01 stress capacity.
					return 0.01;
				}
			}
		}
	}
}
