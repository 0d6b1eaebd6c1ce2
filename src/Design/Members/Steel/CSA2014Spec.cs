/*
 * Steel member design checks for one design specification, reached through the single LRFD
 * instance of an ISteelSpec implementation. Each public check asks the nested CSA2014Eqns helper
 * for a SpecCapacity and pairs it with the demand in a CheckUnity. Angles, double angles, tees
 * with IxGeo below IyGeo, and all torsion checks are passed to AISC2010Spec.LRFD instead, with a
 * detail line added. The helpers classify plate slenderness from width-thickness ratios, using
 * yield stress converted to MPa, and then choose the compression, bending and shear formulas by
 * that class and by shape type. CheckCombined runs the single-action checks first and feeds their
 * unity results into the interaction sums.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using IXRARIX.Design.Members.Model;
using IXRARIX.Design.Results;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Engineering;

namespace IXRARIX.Design.Members.Steel
{
	// MoreLinq's MaxBy, MinBy, Max and Min rather than System.Linq's
	using IXRARIX.Core.Utility;
	using Units = IXRARIX.Core.Units;
	using Utility = IXRARIX.Core.Utility;
	using Shapes = IXRARIX.Data.Shapes;

	/// <summary>
	/// The constructor is private, so every caller shares the stateless LRFD instance.
	/// </summary>
	public class CSA2014Spec : ISteelSpec
	{
		public static readonly CSA2014Spec LRFD = new CSA2014Spec();
		private CSA2014Spec()
		{

		}

		public CheckUnity CheckShear(SteelShape shape, double shearForce, bool isWeak)
		{
			// The shear resistance is the shear area times Fs, both chosen by shape type in
			// ShearCapacity. The 0.9 factor is handed to CheckUnity separately and not applied
			// here.
			SpecCapacity capacity = CSA2014Eqns.ShearCapacity(shape, isWeak);
			return new CheckUnity(shearForce, 0.9, capacity);
		}
		public CheckUnity CheckShearAngle(SteelShape angle, double shearForce, bool isGeoYDirection)
		{
			// isGeoYDirection is passed straight through as isWeak, so angles follow the same
			// shear-area and Fs rules as any other shape.
			return CheckShear(angle, shearForce, isGeoYDirection);
		}
		public CheckUnity CheckTension(SteelShape shape, double tensionForce)
		{
			// Here the 0.9 factor is built into the capacity itself, unlike the other checks,
			// which pass it to CheckUnity. Fy and Area stay in the shape's own units, so no MPa
			// conversion is needed.
			double capacity = 0.9 * shape.Fy * shape.Area;
			return new CheckUnity(tensionForce, capacity, Units.ETUnit.FORCE_UNIT, "13.2.a.i");
		}
		public CheckUnity CheckCompression(SteelShape shape, double compression, double KLz, double KLy, double KLtor, bool checkContrainedFTB)
		{
			// The capacity that governs among flexural, flexural-torsional and local-buckling
			// resistance. checkContrainedFTB does not reach this calculation.
			SpecCapacity capacity = CSA2014Eqns.CheckCompression(shape, KLz, KLy, KLtor);
			return new CheckUnity(compression, 0.9, capacity);
		}
		public CheckUnity CheckStrongBending(SteelShape shape, double Mz, double Fx, double Lb, double Cb)
		{
			// Single and double angles always use the AISC2010Spec path, because Mr_135c throws
			// for them. This early return keeps them from reaching that helper.
			if (shape.IsAngle || shape.IsDoubleAngle)
				return AISC2010Spec.LRFD.CheckStrongBending(shape, Mz, Fx, Lb, Cb).WithDetail("Checked using the AISC 2010 LRFD Spec");
			// A tee whose geometric Ix is below Iy is the case that IsWonkyShape detects. It is
			// sent to AISC2010Spec as well, so only tees with IxGeo at least IyGeo use the
			// formulas below.
			if (shape.IsTee && shape.IxGeo < shape.IyGeo)
				return AISC2010Spec.LRFD.CheckStrongBending(shape, Mz, Fx, Lb, Cb).WithDetail("Checked using the AISC 2010 LRFD Spec");

			// The sign of Mz selects which tee or flange elements count as compressed during
			// classification.
			SpecCapacity capacity = CSA2014Eqns.StrongBendingCapacity(shape, Mz, Fx, Lb, Cb);
			Debugging.AssertObject(capacity, "Capacity cannot be null");
			return new CheckUnity(Mz, 0.9, capacity);
		}
		public CheckUnity CheckWeakBending(SteelShape shape, double My, double Fx, double Lb)
		{
			// These early returns mirror the ones in CheckStrongBending, so angles, double angles
			// and tees with IxGeo below IyGeo never reach WeakBendingCapacity.
			if (shape.IsAngle || shape.IsDoubleAngle)
				return AISC2010Spec.LRFD.CheckWeakBending(shape, My, Fx, Lb).WithDetail("Checked using the AISC 2010 LRFD Spec");
			if (shape.IsTee && shape.IxGeo < shape.IyGeo)
				return AISC2010Spec.LRFD.CheckWeakBending(shape, My, Fx, Lb).WithDetail("Checked using the AISC 2010 LRFD Spec");

			// Weak-axis bending gets only the braced cross-section capacity, because
			// BendingCapacity skips lateral-torsional buckling when isWeak is true.
			SpecCapacity capacity = CSA2014Eqns.WeakBendingCapacity(shape, My, Fx, Lb);
			Debugging.AssertObject(capacity, "Capacity cannot be null");
			return new CheckUnity(My, 0.9, capacity);
		}
		public double CalculateCb(SteelShape shape, double Mmax, double MA, double MB, double MC, bool ignored)
		{
			// Cb stays 1.0 for pipes, for shapes that are neither doubly nor singly symmetric, and
			// when every moment is zero.
			double Cb = 1.0;
			if (!shape.IsPipe)
			{
				if (shape.IsDoublySymmetric || shape.IsOnlySinglySymmetric)
				{
					// With a uniform moment M (Mmax = MA = MB = MC = M), den = sqrt(16 M²) = 4|M|,
					// which gives Cb = 1.
					double den = Math.Sqrt(Mmax * Mmax + 4 * MA * MA + 7 * MB * MB + 4 * MC * MC);
					// When all four moments are zero, den is 0. This guard keeps Cb at 1.0 and
					// avoids dividing by zero.
					if (den > 0)
					{
						Cb = 4 * Math.Abs(Mmax) / den;
						// The ratio is passed through CorrectForRangeAlways with the bounds 1 and
						// 2.5.
						DoubleUtility.CorrectForRangeAlways(ref Cb, 1, 2.5);
					}
				}
			}
			return Cb;
		}
		public CheckUnity CheckCombined(SteelShape shape, double Fx, double Mz, double My, BracingLengths bracing, double Cbz, bool checkContrainedFTB)
		{
			// A negative Fx means compression, and a zero or positive Fx is handled as tension.
			// The same test is repeated on the next line to choose the axial check.
			bool isCompression = Fx < 0;
			// In compression, the negative Fx is passed on as the compression demand.
			CheckUnity axial = Fx < 0 ? CheckCompression(shape, Fx, bracing.KLz, bracing.KLy, bracing.KLtor, checkContrainedFTB) : CheckTension(shape, Fx);
			// Strong-axis bending uses the real unbraced length Lbz, so lateral-torsional buckling
			// can govern.
			CheckUnity strong = CheckStrongBending(shape, Mz, Fx, bracing.Lbz, Cbz);
			// A length of 0 makes BendingCapacityLU return null. This result is therefore the
			// braced cross-section capacity, which the tension interaction needs.
			CheckUnity strongBraced = CheckStrongBending(shape, Mz, Fx, 0, Cbz);
			// The weak-axis length is bracing.Ly. For weak bending it has no effect on the
			// capacity, since no lateral-torsional check runs for that axis.
			CheckUnity weak = CheckWeakBending(shape, My, Fx, bracing.Ly);
			CheckUnity weakBraced = CheckWeakBending(shape, My, Fx, 0);

			// Tension interaction needs both the braced and the unbraced bending results.
			// Compression interaction uses only the unbraced ones.
			if (!isCompression)
				return CSA2014Eqns.CheckCombinedTension(shape, axial, strong, weak, strongBraced, weakBraced);
			else
				return CSA2014Eqns.CheckCombinedCompression(shape, axial, strong, weak);
		}

		public CheckUnity CheckCombinedTorsion(SteelShape shape, double unityP, double unityMz, double unityMy, double unityVz, double unityVy, double Tx, double? phi1, double? phi2, double? phi3, double L)
		{
			// The torsion checks have no formulas of their own in this specification. All three
			// forward every argument unchanged and add the same detail text.
			return AISC2010Spec.LRFD.CheckCombinedTorsion(shape, unityP, unityMz, unityMy, unityVz, unityVy, Tx, phi1, phi2, phi3, L).WithDetail("Checked using the AISC 2010 LRFD Spec");
		}

		public CheckUnity CheckTorsionShear(SteelShape shape, double Tx, double? phi1, double? phi3, double L)
		{
			return AISC2010Spec.LRFD.CheckTorsionShear(shape, Tx, phi1, phi3, L).WithDetail("Checked using the AISC 2010 LRFD Spec");
		}

		public CheckUnity CheckTorsionNormal(SteelShape shape, double phi2)
		{
			return AISC2010Spec.LRFD.CheckTorsionNormal(shape, phi2).WithDetail("Checked using the AISC 2010 LRFD Spec");
		}

		public CheckUnity CheckCompositeBending(SteelShape shape, CompositeBeamParameters compositeBeam, double Mz, double Lb, double L, int Nstuds)
		{
			// Composite bending is not supported. The moment is reported as the demand, together
			// with an error message instead of a capacity.
			return CompositeBendingError(Mz);
		}
		public DeflectionScale CalcCompositeDeflectionScale(SteelShape shape, CompositeBeamParameters cb, double span, int Nstuds)
		{
			// DeflectionScale.One leaves deflections unscaled for composite beams, which matches
			// the unsupported composite bending check.
			return DeflectionScale.One;
		}
		public CheckUnity CheckCompositeDetailing(SteelShape shape, CompositeBeamParameters cb)
		{
			// Detailing has no real demand, so a fixed 2.0 is passed as the demand value of the
			// same error result.
			return CompositeBendingError(2.0);
		}
		static CheckUnity CompositeBendingError(double Mz)
		{
			return new CheckUnity(
				Mz,
				Units.ETUnit.MOMENT_UNIT,
				"none",
				"CISC specification does not support composite bending");
		}

		public bool NeedsSeismicCheck(SteelParameters sp)
		{
			// Seismic checks are never requested under this spec, so CheckSeismicCompact, which
			// returns null, is not expected to be called.
			return false;
		}
		public CheckUnity CheckSeismicCompact(SteelShape shape, SteelParameters sp, bool hasFlexure, double Pu, Framing framing)
		{
			return null;
		}

		/// <summary>
		/// Stateless static equations used by the outer class. Stresses and capacities stay in the
		/// shape's units, except inside the slenderness limits, where Fy is converted to MPa first.
		/// </summary>
		private static class CSA2014Eqns
		{
			/// <summary>
			/// The declaration order matters. GetWorstSlenderness ranks classes by their underlying
			/// values, so Class4 is the worst and Class1or2 the best.
			/// </summary>
			private enum Table2Class
			{
				Class1or2,
				Class3,
				Class4,
			}
			/// <summary>
			/// These elements choose a pair of class limits in GetTable2Class for members in
			/// flexure.
			/// </summary>
			private enum FlexuralCompressionElement
			{
				SupportedOneEdge,
				SupportedOneEdgeWithTraction,
				SupportedTwoEdges,
				WeakBendingIWeb,
				StrongBendingIWeb,
				CircularHollow,
			}
			/// <summary>
			/// These elements choose the single limit used to decide whether a member in axial
			/// compression has slender elements.
			/// </summary>
			private enum AxialCompressionElement
			{
				SupportedOneEdge,
				SupportedTwoEdges,
				AngleLeg,
				StemOfTee,
				CircularHollow,
			}

			/// <summary>
			/// A shape is slender for compression when its flange b_t or web h_tw exceeds its limit
			/// from Table1Limit. Solid rectangles and circles are never slender. Any other shape
			/// type throws.
			/// </summary>
			private static bool IsSlenderForCompression(SteelShape shape)
			{
				switch (shape.Type)
				{
					case SteelShape.ShapeType.Channel:
					case SteelShape.ShapeType.IShape:
						if (shape.b_t > Table1Limit(shape, wantFlange: true))
							return true;
						if (shape.h_tw > Table1Limit(shape, wantFlange: false))
							return true;
						return false;
					case SteelShape.ShapeType.Angle:
					case SteelShape.ShapeType.DoubleAngle:
						// An angle leg uses the angle-leg limit whatever the wantFlange argument
						// is, so b_t and h_tw are compared against the same value.
						if (shape.b_t > Table1Limit(shape, false))
							return true;
						if (shape.h_tw > Table1Limit(shape, false))
							return true;
						return false;
					case SteelShape.ShapeType.Tee:
						if (shape.b_t > Table1Limit(shape, true))
							return true;
						if (shape.h_tw > Table1Limit(shape, false))
							return true;
						return false;
					case SteelShape.ShapeType.Pipe:
						// A pipe's ratio is taken here as Depth over Tf rather than b_t.
						if (shape.Depth / shape.Tf > Table1Limit(shape, false))
							return true;
						return false;
					case SteelShape.ShapeType.RectangularTube:
						if (shape.b_t > Table1Limit(shape, false))
							return true;
						if (shape.h_tw > Table1Limit(shape, false))
							return true;
						return false;
					case SteelShape.ShapeType.Rectangle:
					case SteelShape.ShapeType.Circle:
						return false;
					default:
						throw new NotImplementedException("New shape type?");
				}
			}
			/// <summary>
			/// Maps a shape and the flange/web choice to an element type, then to its limit. Fy is
			/// converted to MPa first because the constants in the limits assume MPa.
			/// </summary>
			private static double Table1Limit(SteelShape shape, bool wantFlange)
			{
				double Fy = Units.Support.MetricUtility.ToMPa(shape.Fy);
				switch (shape.Type)
				{
					case SteelShape.ShapeType.Channel:
					case SteelShape.ShapeType.IShape:
						return Table1Limit(wantFlange ? AxialCompressionElement.SupportedOneEdge : AxialCompressionElement.SupportedTwoEdges, Fy);
					case SteelShape.ShapeType.Angle:
					case SteelShape.ShapeType.DoubleAngle:
						return Table1Limit(AxialCompressionElement.AngleLeg, Fy);
					case SteelShape.ShapeType.Tee:
						return Table1Limit(wantFlange ? AxialCompressionElement.SupportedOneEdge : AxialCompressionElement.StemOfTee, Fy);
					case SteelShape.ShapeType.Pipe:
						return Table1Limit(AxialCompressionElement.CircularHollow, Fy);
					case SteelShape.ShapeType.RectangularTube:
						return Table1Limit(AxialCompressionElement.SupportedTwoEdges, Fy);
					case SteelShape.ShapeType.Rectangle:
					case SteelShape.ShapeType.Circle:
						// The very large limit means solid rectangles and circles never count as
						// slender.
						return 1e30;
					default:
						throw new NotImplementedException("New shape type?");
				}
			}
			private static double Table1Limit(AxialCompressionElement element, double metricFy)
			{
				switch (element)
				{
					case AxialCompressionElement.SupportedOneEdge:
						// For example, with Fy = 350 MPa, sqrt(Fy) is about 18.71, so this limit
						// is about 10.7. The two-edge limit below is about 35.8, and the
						// circular-hollow limit is 23000 / 350, about 65.7.
						return 200 / Math.Sqrt(metricFy);
					case AxialCompressionElement.SupportedTwoEdges:
						return 670 / Math.Sqrt(metricFy);
					case AxialCompressionElement.AngleLeg:
						return 250 / Math.Sqrt(metricFy);
					case AxialCompressionElement.StemOfTee:
						return 340 / Math.Sqrt(metricFy);
					case AxialCompressionElement.CircularHollow:
						return 23000 / metricFy;
					default:
						throw new NotImplementedException("New stiffened element type?");
				}
			}

			/// <summary>
			/// Finds the reduced yield stress at which an element's actual width-thickness ratio
			/// would sit exactly at its Table1Limit value. CompressiveResistanceSlender uses this
			/// stress in place of Fy.
			/// </summary>
			private static double Table1Fye(SteelShape shape, bool wantFlange)
			{
				switch (shape.Type)
				{
					case SteelShape.ShapeType.Channel:
					case SteelShape.ShapeType.IShape:
						return Table1Fye(wantFlange ? AxialCompressionElement.SupportedOneEdge : AxialCompressionElement.SupportedTwoEdges,
							wantFlange ? shape.b_t : shape.h_tw);
					case SteelShape.ShapeType.Angle:
					case SteelShape.ShapeType.DoubleAngle:
						return Table1Fye(AxialCompressionElement.AngleLeg, wantFlange ? shape.b_t : shape.h_tw);
					case SteelShape.ShapeType.Tee:
						return Table1Fye(wantFlange ? AxialCompressionElement.SupportedOneEdge : AxialCompressionElement.StemOfTee,
							wantFlange ? shape.b_t : shape.h_tw);
					case SteelShape.ShapeType.Pipe:
						// Pipes use b_t as the ratio here, with the circular-hollow relation.
						return Table1Fye(AxialCompressionElement.CircularHollow, shape.b_t);
					case SteelShape.ShapeType.RectangularTube:
						return Table1Fye(AxialCompressionElement.SupportedTwoEdges, wantFlange ? shape.b_t : shape.h_tw);
					case SteelShape.ShapeType.Circle:
					default:
						// Circles and solid rectangles keep the full shape Fy, which is already in
						// the shape's units, so no conversion is applied.
						return shape.Fy;
				}
			}
			/// <summary>
			/// Inverts each Table1Limit formula to solve for Fy. The MPa result is converted with
			/// ToKSI back to the unit used with shape.Fy.
			/// </summary>
			private static double Table1Fye(AxialCompressionElement element, double ratio)
			{
				return Units.Support.MetricUtility.ToKSI(MetricFye());

				double MetricFye()
				{
					switch (element)
					{
						case AxialCompressionElement.SupportedOneEdge:
							// For example, a one-edge ratio of 14 gives (200 / 14)², about 204
							// MPa, before conversion.
							return Math.Pow(200 / ratio, 2.0);
						case AxialCompressionElement.SupportedTwoEdges:
							return Math.Pow(670 / ratio, 2.0);
						case AxialCompressionElement.AngleLeg:
							return Math.Pow(250 / ratio, 2.0);
						case AxialCompressionElement.StemOfTee:
							return Math.Pow(340 / ratio, 2.0);
						case AxialCompressionElement.CircularHollow:
							return 23000 / ratio;
						default:
							throw new NotImplementedException("New stiffened element type?");
					}
				}
			}

			/// <summary>
			/// Combines the flange class and the web class into the worse of the two. The combined
			/// interaction checks use this result.
			/// </summary>
			private static Table2Class GetFlexuralSlenderness(SteelShape shape, double Fx, bool weakBending, bool isPositiveM)
			{
				Table2Class worstFlange = GetFlangeSlenderness(shape, weakBending, isPositiveM);
				Table2Class worstWeb = GetWebSlenderness(shape, Fx, weakBending, isPositiveM);
				return GetWorstSlenderness(worstFlange, worstWeb);
			}
			private static Table2Class GetWorstSlenderness(Table2Class x, Table2Class y)
			{
				// Comparing by GetHashCode ranks the enum by its underlying value, so the
				// later-declared class wins.
				return (new[] { x, y }).MaxBy(c => c.GetHashCode());
			}
			private static Table2Class GetFlangeSlenderness(SteelShape shape, bool weakBending, bool isPositiveM)
			{
				double Fy = Units.Support.MetricUtility.ToMPa(shape.Fy);
				switch (shape.Type)
				{
					case SteelShape.ShapeType.Channel:
					case SteelShape.ShapeType.IShape:
						FlexuralCompressionElement element = weakBending ? FlexuralCompressionElement.SupportedOneEdgeWithTraction : FlexuralCompressionElement.SupportedOneEdge;
						return GetTable2Class(shape.b_t, element, Fy);
					case SteelShape.ShapeType.Angle:
					case SteelShape.ShapeType.DoubleAngle:
						// For angles, the larger of the two leg ratios governs, and flange and web
						// get the same class.
						return GetTable2Class(Math.Max(shape.b_t, shape.h_tw), FlexuralCompressionElement.SupportedOneEdge, Fy);
					case SteelShape.ShapeType.Tee:
						// When the IxGeo < IyGeo test matches weakBending, the tee flange is
						// classified only for negative moment, and positive moment gives
						// Class1or2. Otherwise the flange is checked with the traction limits.
						if (IsWonkyShape(shape) == weakBending)
							return isPositiveM ? Table2Class.Class1or2 : GetTable2Class(shape.b_t, FlexuralCompressionElement.SupportedOneEdge, Fy);
						else
							return GetTable2Class(shape.b_t, FlexuralCompressionElement.SupportedOneEdgeWithTraction, Fy);
					case SteelShape.ShapeType.Pipe:
						return GetTable2Class(shape.b_t, FlexuralCompressionElement.CircularHollow, Fy);
					case SteelShape.ShapeType.RectangularTube:
						return GetTable2Class(shape.b_t, FlexuralCompressionElement.SupportedTwoEdges, Fy);
					case SteelShape.ShapeType.Rectangle:
					case SteelShape.ShapeType.Circle:
						return Table2Class.Class1or2;
					default:
						throw new Utility.IXRARIXException("Added a new shape type.");
				}
			}
			private static Table2Class GetWebSlenderness(SteelShape shape, double Fx, bool weakBending, bool isPostiveM)
			{
				// Only compression, meaning negative Fx, reduces the web limits. Tension or zero
				// gives Cf_Cy = 0.
				double dC = Fx < 0 ? -Fx : 0.0;
				// Cf_Cy is the compression as a fraction of 0.9·A·Fy. For example, a compression
				// of 0.3 × 0.9·A·Fy gives Cf_Cy = 0.3.
				double Cf_Cy = dC / (0.9 * shape.Area * shape.Fy);
				double Fy = Units.Support.MetricUtility.ToMPa(shape.Fy);
				switch (shape.Type)
				{
					case SteelShape.ShapeType.Channel:
					case SteelShape.ShapeType.IShape:
						if (!weakBending)
							return GetTable2Class(shape.h_tw, FlexuralCompressionElement.StrongBendingIWeb, Fy, Cf_Cy);
						else
							return GetTable2Class(shape.h_tw, FlexuralCompressionElement.WeakBendingIWeb, Fy);
					case SteelShape.ShapeType.Angle:
					case SteelShape.ShapeType.DoubleAngle:
						return GetTable2Class(Math.Max(shape.b_t, shape.h_tw), FlexuralCompressionElement.SupportedOneEdge, Fy);
					case SteelShape.ShapeType.Tee:
						if (IsWonkyShape(shape) == weakBending)
							return isPostiveM ? GetTable2Class(shape.h_tw, FlexuralCompressionElement.SupportedOneEdgeWithTraction, Fy) : Table2Class.Class1or2;
						else
							return Table2Class.Class1or2;
					case SteelShape.ShapeType.Pipe:
						return GetTable2Class(shape.b_t, FlexuralCompressionElement.CircularHollow, Fy);
					case SteelShape.ShapeType.RectangularTube:
						return GetTable2Class(shape.h_tw, FlexuralCompressionElement.SupportedTwoEdges, Fy);
					case SteelShape.ShapeType.Rectangle:
					case SteelShape.ShapeType.Circle:
						return Table2Class.Class1or2;
					default:
						throw new Utility.IXRARIXException("Added a new shape type.");
				}
			}
			/// <summary>
			/// Turns an element type and Fy in MPa into the class 2 and class 3 limits, then
			/// classifies the ratio against them.
			/// </summary>
			private static Table2Class GetTable2Class(double ratio, FlexuralCompressionElement element, double metricFy, double Cf_Cy = 0)
			{
				double sqrtFy = Math.Sqrt(metricFy);
				switch (element)
				{
					case FlexuralCompressionElement.SupportedOneEdge:
						return GetTable2Class(ratio, 170 / sqrtFy, 200 / sqrtFy);
					case FlexuralCompressionElement.SupportedOneEdgeWithTraction:
						return GetTable2Class(ratio, 170 / sqrtFy, 340 / sqrtFy);
					case FlexuralCompressionElement.SupportedTwoEdges:
						return GetTable2Class(ratio, 525 / sqrtFy, 670 / sqrtFy);
					case FlexuralCompressionElement.WeakBendingIWeb:
					case FlexuralCompressionElement.StrongBendingIWeb:
						// With Cf_Cy = 0.3, the limits become 1700 × 0.817 and 1900 × 0.805 over
						// sqrt(Fy), about 1389 and 1530 over sqrt(Fy).
						return GetTable2Class(ratio, 1700 * (1 - 0.61 * Cf_Cy) / sqrtFy, 1900 * (1 - 0.65 * Cf_Cy) / sqrtFy);
					case FlexuralCompressionElement.CircularHollow:
						// Circular hollow limits divide by Fy itself rather than by its square
						// root.
						return GetTable2Class(ratio, 18000 / metricFy, 66000 / metricFy);
					default:
						return Table2Class.Class4;
				}
			}
			/// <summary>
			/// A ratio equal to a limit stays in the better class, because both tests use &lt;=.
			/// </summary>
			private static Table2Class GetTable2Class(double ratio, double class2Limit, double class3Limit)
			{
				if (ratio <= class2Limit)
					return Table2Class.Class1or2;
				if (ratio <= class3Limit)
					return Table2Class.Class3;
				return Table2Class.Class4;
			}

			/// <summary>
			/// Computes each compression resistance independently and leaves the choice to
			/// SpecCapacityComparer.Controlling. The flexural-torsional entry is null for
			/// torsionally closed shapes, and the slender entry is null when no element is slender.
			/// </summary>
			public static SpecCapacity CheckCompression(SteelShape shape, double KLz, double KLy, double KLtor)
			{
				SpecCapacity Cr_Flexural = CompressiveResistanceFlexural(shape, KLz, KLy);
				SpecCapacity Cr_FTB = CompressiveResistanceFlexuralTorsional(shape, KLz, KLy, KLtor);
				SpecCapacity Cr_Slender = CompressiveResistanceSlender(shape, KLz, KLy, KLtor);

				return SpecCapacityComparer.Controlling(new[] { Cr_Flexural, Cr_FTB, Cr_Slender });
			}
			private static SpecCapacity CompressiveResistanceFlexural(SteelShape shape, double KLz, double KLy)
			{
				// Both slenderness values go to CalcFe, which uses the larger one, so the weaker
				// axis sets Fe.
				double krl_z = KLz / shape.Rz;
				double krl_y = KLy / shape.Ry;
				double Fe = CalcFe(shape.E, krl_z, krl_y);
				double Cr = CalcCr(shape.Fy, Fe, shape.Area);

				string CodeRef = shape.IsAngle ? "13.3.3" : "13.3.1";

				// Fe is attached as a detail only when it is finite. A zero KL, for example, makes
				// Fe infinite.
				return new SpecCapacity(Cr, Units.ETUnit.FORCE_UNIT, CodeRef).MapIf(
					!DoubleUtility.IsNanOrInfinity(Fe),
					sc => sc.WithDetail("Fe", Units.ETUnit.STRESS_UNIT, Fe));
			}
			private static SpecCapacity CompressiveResistanceFlexuralTorsional(SteelShape shape, double KLz, double KLy, double KLtorsion)
			{
				if (!shape.IsTorsionallyOpen)
					return null;

				// FeFTB throws when the shape has no Cw, but the closed-shape return above means
				// closed shapes never get that far.
				double Fe = FeFTB(shape, KLz, KLy, KLtorsion);
				double Cr = CalcCr(shape.Fy, Fe, shape.Area);

				return new SpecCapacity(Cr, Units.ETUnit.FORCE_UNIT, "13.3.2").MapIf(
					!DoubleUtility.IsNanOrInfinity(Fe),
					sc => sc.WithDetail("Fe", Units.ETUnit.STRESS_UNIT, Fe));
			}
			private static SpecCapacity CompressiveResistanceSlender(SteelShape shape, double KLz, double KLy, double KLtorsion)
			{
				if (!IsSlenderForCompression(shape))
					return null;

				double Fye_flange = Table1Fye(shape, true);
				double Fye_web = Table1Fye(shape, false);
				// The smallest of the flange Fye, the web Fye and Fy is used. For example, a
				// flange Fye below Fy lowers the yield stress used in the column curve.
				double Fye = DoubleUtility.Min(Fye_flange, Fye_web, shape.Fy);

				double KLr_z = KLz / shape.Rz;
				double KLr_y = KLy / shape.Ry;
				double Fe_z = CalcFe(shape.E, KLr_z, KLr_y);
				double Fe_t = FeFTB(shape, KLz, KLy, KLtorsion);
				// The lower of the flexural and flexural-torsional elastic stresses is used. FeFTB
				// is called here even for closed shapes, so a slender shape without Cw throws.
				double Fe = Math.Min(Fe_z, Fe_t);

				double Cr = CalcCr(Fye, Fe, shape.Area);
				// Written as !(Cr > 0) so that a NaN result also reports local buckling failure
				// instead of a capacity.
				if (!(Cr > 0))
					return new SpecCapacity("Local buckling failure", Units.ETUnit.FORCE_UNIT, "13.3.5");

				return new SpecCapacity(Cr, Units.ETUnit.FORCE_UNIT, "13.3.5b")
					.WithDetail("Fye", Units.ETUnit.STRESS_UNIT, Fye)
					.MapIf(!DoubleUtility.IsNanOrInfinity(Fe),
						sc => sc.WithDetail("Fe", Units.ETUnit.STRESS_UNIT, Fe)
					);
			}
			/// <summary>
			/// Cr = A·Fy·(1 + λ^(2n))^(-1/n), with λ = sqrt(Fy / Fe) and n = 1.34. For example,
			/// when Fe equals Fy, λ = 1 and Cr is about 0.596·A·Fy.
			/// </summary>
			private static double CalcCr(double Fy, double Fe, double effectiveArea)
			{
				double frac1 = Math.Sqrt(Fy / Fe);
				double power2Ncurve = 1.34;
				return effectiveArea * Fy * Math.Pow(1 + Math.Pow(frac1, 2 * power2Ncurve), -1 / power2Ncurve);
			}
			/// <summary>
			/// Passing 0 for one slenderness value gives the Euler stress for the other axis alone.
			/// If both are 0, the result is infinite.
			/// </summary>
			private static double CalcFe(double E, double klrz, double klry)
			{
				double kloverr = Math.Max(klrz, klry);
				return Math.PI * Math.PI * E / (kloverr * kloverr);
			}
			/// <summary>
			/// Returns the elastic flexural-torsional buckling stress. Doubly symmetric shapes take
			/// the lowest of three uncoupled values. Singly symmetric shapes and double angles use
			/// a closed-form coupled value. Other shapes solve a cubic numerically.
			/// </summary>
			private static double FeFTB(SteelShape shape, double KLz, double KLy, double KLtorsion)
			{
				if (!shape.Cw.HasValue)
					throw new Utility.IXRARIXException("The steel shape must have a positive value for Cw.");

				double KLrx, KLry;
				// GetSlenderness swaps the axes for shapes with IxGeo below IyGeo, so Fex and Fey
				// follow the shape's principal directions.
				GetSlenderness(shape, KLz, KLy, out KLrx, out KLry);
				double Fex = CalcFe(shape.E, KLrx, 0);
				double Fey = CalcFe(shape.E, 0, KLry);
				// The torsional term is (π²·E·Cw / KLtorsion² + G·J) / (A·ro²). A KLtorsion of 0
				// makes it infinite.
				double Fez = (Math.PI * Math.PI * shape.E * shape.Cw.Value / Math.Pow(KLtorsion, 2.0) + shape.G * shape.J) * (1 / (shape.Area * Math.Pow(shape.ro, 2.0)));
				List<double> all = new List<double> { Fex, Fey, Fez };

				if (shape.IsDoublySymmetric)
				{
					return all.Min();
				}
				if (shape.IsOnlySinglySymmetric || shape.IsDoubleAngle)
				{
					double FeT = KLz / shape.Rz;
					double Fe_z = CalcFe(shape.E, FeT, 0);
					// The slenderness for the axis coupled with torsion depends on whether the
					// shape is a channel and on the IxGeo < IyGeo test, so the four combinations
					// pick either z or y.
					double Fe_other = shape.IsChannel ?
						(IsWonkyShape(shape) ? KLy / shape.Ry : KLz / shape.Rz) :
						(IsWonkyShape(shape) ? KLz / shape.Rz : KLy / shape.Ry);
					double Fe_x = CalcFe(shape.E, Fe_other, 0);

					double x0 = shape.H;
					// This is the smaller root of the quadratic coupling Fe_x and Fez, with x0
					// taken from shape.H.
					double Fe_xt = (Fe_x + Fez) / (2 * x0) * (1 - Math.Sqrt(1 - 4 * Fe_x * Fez * x0 / Math.Pow(Fe_x + Fez, 2.0)));
					return Math.Min(Fe_z, Fe_xt);
				}
				// With an infinite or NaN uncoupled stress, the cubic cannot be solved, so
				// positive infinity is returned. CalcCr then gives the full A·Fy.
				if (all.Any(d => d.IsNanOrInfinity()))
					return double.PositiveInfinity;

				double xo = shape.PrincipalShearCenter.X;
				double yo = shape.PrincipalShearCenter.Y;
				return SolveForFe(Fex, Fey, Fez, xo, yo, shape.ro);
			}
			/// <summary>
			/// Finds the lowest positive root of the cubic in EvaluateFeEquation. It returns -1 for
			/// a non-positive ro and -2 for any non-positive uncoupled stress.
			/// </summary>
			private static double SolveForFe(double Fex, double Fey, double Fez, double xo, double yo, double ro)
			{
				if (ro <= 0)
					return -1;
				if (Fex <= 0 || Fey <= 0 || Fez <= 0)
					return -2;

				double xr = Math.Pow(xo / ro, 2.0);
				double yr = Math.Pow(yo / ro, 2.0);
				// At guess 0, the equation equals -Fex·Fey·Fez, which is negative for positive
				// inputs. The scan looks for the first integer guess whose value has the opposite
				// sign.
				double fe0 = EvaluateFeEquation(0, Fex, Fey, Fez, xr, yr);

				double fLeft = 0;
				double fRight = 0;
				double left = 0;
				double right = 0;
				double guess = 0;
				const int max_iterations = 100000;
				int i = max_iterations + 1;
				// Steps through integer stresses from 1 up. For example, with xr = yr = 0 and
				// stresses 30, 50 and 40, the value at 30 is zero, and 30 is returned directly. If
				// the scan finds no sign change, the method returns 0.
				for (int n = 1; n < max_iterations; n++)
				{
					i = n;
					fRight = EvaluateFeEquation(i, Fex, Fey, Fez, xr, yr);
					if (fRight * fe0 < 0)
					{
						left = i - 1;
						fLeft = EvaluateFeEquation(left, Fex, Fey, Fez, xr, yr);
						right = i;
						break;
					}
					else if (fRight.IsZero())
					{
						return i;
					}
				}
				if (i >= max_iterations)
					return 0.0;

				// Bisection narrows the one-unit bracket to a width of 0.001 and returns its
				// midpoint.
				double feps = 0.001;
				while ((right - left) > feps)
				{
					guess = (left + right) / 2;
					double fval = EvaluateFeEquation(guess, Fex, Fey, Fez, xr, yr);
					// fLeft is updated whenever the left end moves, so the sign test always
					// compares against the current left end.
					if (fval * fLeft < 0)
					{
						right = guess;
					}
					else if (fval.IsZero())
					{
						return guess;
					}
					else
					{
						left = guess;
						fLeft = fval;
					}
				}
				return (right + left) / 2;
			}
			/// <summary>
			/// Without the xr and yr coupling terms, this is (g - Fex)(g - Fey)(g - Fez), whose
			/// roots are the three uncoupled stresses.
			/// </summary>
			private static double EvaluateFeEquation(double guess, double Fex, double Fey, double Fez, double xr, double yr)
			{
				double guess2 = guess * guess;
				return (guess - Fex) * (guess - Fey) * (guess - Fez) - guess2 * (guess - Fex) * yr - guess2 * (guess - Fey) * xr;
			}
			/// <summary>
			/// KL1 pairs with Rz and KL2 with Ry, unless IxGeo is below IyGeo, in which case the
			/// pairing is swapped.
			/// </summary>
			private static void GetSlenderness(SteelShape shape, double KL1, double KL2, out double KL_rx, out double KL_ry)
			{
				if (IsWonkyShape(shape))
				{
					KL_rx = KL2 / shape.Ry;
					KL_ry = KL1 / shape.Rz;
				}
				else
				{
					KL_rx = KL1 / shape.Rz;
					KL_ry = KL2 / shape.Ry;
				}
			}


			public static SpecCapacity StrongBendingCapacity(SteelShape shape, double Mz, double Fx, double Lb, double Cb)
			{
				bool isPositiveM = Mz > 0;
				return BendingCapacity(shape, isPositiveM, Fx, Lb, Cb, isWeak: false);
			}
			public static SpecCapacity WeakBendingCapacity(SteelShape shape, double My, double Fx, double Lb)
			{
				bool isPositiveM = My > 0;
				return BendingCapacity(shape, isPositiveM, Fx, Lb, 1.0, isWeak: true);
			}
			/// <summary>
			/// The flange and web classes are passed separately to the braced capacity, because
			/// class 4 results there depend on which element is class 4.
			/// </summary>
			private static SpecCapacity BendingCapacity(SteelShape shape, bool isPositiveM, double Fx, double Lb, double Cb, bool isWeak)
			{
				Table2Class flangeSlenderness = GetFlangeSlenderness(shape, isWeak, isPositiveM);
				Table2Class webSlenderness = GetWebSlenderness(shape, Fx, isWeak, isPositiveM);
				Table2Class worstSlenderness = GetWorstSlenderness(flangeSlenderness, webSlenderness);

				SpecCapacity Mrbraced = BendingCapacityBraced(shape, flangeSlenderness, webSlenderness, isWeak);
				// Weak-axis bending gets no lateral-torsional result. Controlling then sees only
				// the braced capacity and a null.
				SpecCapacity Mplt = isWeak ? null : BendingCapacityLU(shape, isPositiveM, worstSlenderness, Lb, Cb, isWeak);

				return SpecCapacityComparer.Controlling(Mrbraced, Mplt);
			}
			/// <summary>
			/// Class 1 or 2 uses the plastic moment, class 3 the yield moment, and class 4 either a
			/// manual-calculation result with capacity 0 or Mr_135c when only the flange is class
			/// 4.
			/// </summary>
			private static SpecCapacity BendingCapacityBraced(SteelShape shape, Table2Class flangeSlenderness, Table2Class webSlenderness, bool isWeak)
			{
				Table2Class worstSlenderness = GetWorstSlenderness(flangeSlenderness, webSlenderness);
				switch (worstSlenderness)
				{
					case Table2Class.Class1or2:
						return new SpecCapacity(CalcMp(shape, isWeak), Units.ETUnit.MOMENT_UNIT, "13.5a");
					case Table2Class.Class3:
						return new SpecCapacity(CalcMyield(shape, isWeak), Units.ETUnit.MOMENT_UNIT, "13.5b");
					case Table2Class.Class4:
						if (flangeSlenderness == Table2Class.Class4 && webSlenderness == Table2Class.Class4)
							return new SpecCapacity(0, Units.ETUnit.MOMENT_UNIT, "Calculate Manually (ref. 13.5c,i");
						else if (flangeSlenderness != Table2Class.Class4 && webSlenderness == Table2Class.Class4)
							return new SpecCapacity(0, Units.ETUnit.MOMENT_UNIT, "Calculate Manually (ref. 13.5c,ii");
						else
							return Mr_135c(shape, isWeak);
					default:
						throw new Utility.IXRARIXException("Added a new Table2Class.");
				}
			}
			private static SpecCapacity BendingCapacityLU(SteelShape shape, bool isPositiveM, Table2Class slenderness, double Lb, double Cb, bool isWeak)
			{
				// A zero unbraced length means the member is braced, so no lateral-torsional
				// capacity is produced.
				if (Lb.IsZero())
					return null;

				double Mp = CalcMp(shape, isWeak);
				double My = CalcMyield(shape, isWeak);
				double Myr = CalcMyr(shape, isWeak);

				// Closed tubes, pipes and solid sections are treated as not governed by
				// lateral-torsional buckling here.
				if (shape.IsRectangle || shape.IsRound || shape.IsRectTube || shape.IsPipe)
					return null;

				// The order of these tests matters. A doubly symmetric class 1 or 2 shape takes
				// 13.6a before the broader doubly symmetric or channel branch.
				if (shape.IsDoublySymmetric && slenderness == Table2Class.Class1or2)
					return Mr_136a(shape, Mp, Lb, Cb);

				if (shape.IsDoublySymmetric || shape.IsChannel)
					return Mr_136b(shape, slenderness, isWeak, My, Lb, Cb);

				if (shape.IsOnlySinglySymmetric && !isWeak)
					return Mr_136e(shape, Myr, Lb, Cb, slenderness);

				// Shapes no branch covers, such as any singly symmetric shape in weak bending that
				// reaches here, get a zero capacity flagged for manual calculation.
				return new SpecCapacity(0, Units.ETUnit.MOMENT_UNIT, "Calculate manually.");
			}
			static double CalcMp(SteelShape shape, bool isWeak)
			{
				// Non-angle shapes use the plastic modulus chosen by GetZ. Single angles use 1.5
				// times the yield moment instead.
				if (!shape.IsAngle)
					return GetZ(shape, isWeak) * shape.Fy;
				return CalcMpSingleAngle(shape, isWeak);
			}
			static double CalcMpSingleAngle(SteelShape shape, bool isWeak)
			{
				return 1.5 * CalcMyield(shape, isWeak);
			}
			static double CalcMyield(SteelShape shape, bool isWeak)
			{
				// The minimum elastic section modulus is used, so for unsymmetric shapes the side
				// with the smaller S governs.
				if (!isWeak)
					return shape.SzMinimum * shape.Fy;
				else
					return shape.SyMinimum * shape.Fy;
			}
			static double CalcMyr(SteelShape shape, bool isWeak)
			{
				return 0.7 * CalcMyield(shape, isWeak);
			}
			static double GetZ(SteelShape shape, bool isWeak)
			{
				// Shapes with IxGeo below IyGeo swap ZSecX and ZSecY, so "strong" always refers to
				// the stronger bending direction.
				if (!IsWonkyShape(shape))
					return isWeak ? shape.ZSecY : shape.ZSecX;
				else
					return isWeak ? shape.ZSecX : shape.ZSecY;
			}
			/// <summary>
			/// Builds a parametric copy of the shape with its flange width cut down to the largest
			/// width that meets the class 3 limit, then uses that copy's minimum elastic modulus
			/// times Fy. An invalid copy or a ratio above 60 falls through to the
			/// manual-calculation result.
			/// </summary>
			private static SpecCapacity Mr_135c(SteelShape shape, bool isWeak)
			{
				double Fy = Units.Support.MetricUtility.ToMPa(shape.Fy);
				const double LambdaP = 60.0;
				double lower = 200 / Math.Sqrt(Fy);
				double upper = 670 / Math.Sqrt(Fy);

				// The cast assumes shape.Shape implements IParametricBase.
				Shapes.Parametric.BaseParametricShape newShape = (shape.Shape as Shapes.IParametricBase).CloneAsParametric();
				switch (shape.Type)
				{
					case SteelShape.ShapeType.Channel:
						// A channel flange's b_t covers the full width, so the width is the limit
						// times Tf. I-shape and tee flanges use twice that amount, since their
						// ratio is measured on half the flange.
						newShape.Width = lower * shape.Tf;
						if (!newShape.HasValidDimensions)
							goto case SteelShape.ShapeType.Pipe;
						Shapes.IChannel channel = newShape as Shapes.IChannel;
						if (channel.Width / channel.FlangeThickness > LambdaP)
							goto case SteelShape.ShapeType.Pipe;
						double Seus = isWeak ? Math.Min(channel.S2Minus, channel.S2Plus) : Math.Min(channel.S1Minus, channel.S1Plus);
						return new SpecCapacity(Seus * shape.Fy, Units.ETUnit.MOMENT_UNIT, "13.5c,iii")
							.WithDetail("Se", Units.ETUnit.SECTION_MODULUS_UNIT, Seus);
					case SteelShape.ShapeType.IShape:
						newShape.Width = 2.0 * lower * shape.Tf;
						if (!newShape.HasValidDimensions)
							goto case SteelShape.ShapeType.Pipe;
						Shapes.I_IShape ishape = newShape as Shapes.I_IShape;
						// For example, a cut half-flange of 8 × Tf gives a ratio of 8, well below
						// 60, so the reduced section is used.
						if (0.5 * ishape.Width / ishape.FlangeThickness > LambdaP)
							goto case SteelShape.ShapeType.Pipe;
						double Seui = isWeak ? Math.Min(ishape.S2Minus, ishape.S2Plus) : Math.Min(ishape.S1Minus, ishape.S1Plus);
						return new SpecCapacity(Seui * shape.Fy, Units.ETUnit.MOMENT_UNIT, "13.5c,iii")
							.WithDetail("Se", Units.ETUnit.SECTION_MODULUS_UNIT, Seui);
					case SteelShape.ShapeType.Tee:
						newShape.Width = 2.0 * lower * shape.Tf;
						if (!newShape.HasValidDimensions)
							goto case SteelShape.ShapeType.Pipe;
						Shapes.ITee tshape = newShape as Shapes.ITee;
						if (0.5 * tshape.Width / tshape.FlangeThickness > LambdaP)
							goto case SteelShape.ShapeType.Pipe;
						double Seut = isWeak ? Math.Min(tshape.S2Minus, tshape.S2Plus) : Math.Min(tshape.S1Minus, tshape.S1Plus);
						return new SpecCapacity(Seut * shape.Fy, Units.ETUnit.MOMENT_UNIT, "13.5c,iii")
							.WithDetail("Se", Units.ETUnit.SECTION_MODULUS_UNIT, Seut);
					case SteelShape.ShapeType.RectangularTube:
						// Tube walls are supported on two edges, so the looser 670 limit sets the
						// reduced width.
						newShape.Width = upper * shape.Tf;
						if (!newShape.HasValidDimensions)
							goto case SteelShape.ShapeType.Pipe;
						Shapes.IRectangularTube rtube = newShape as Shapes.IRectangularTube;
						double Seurt = isWeak ? Math.Min(rtube.S2Minus, rtube.S2Plus) : Math.Min(rtube.S1Minus, rtube.S1Plus);
						return new SpecCapacity(Seurt * shape.Fy, Units.ETUnit.MOMENT_UNIT, "13.5c,iii")
							.WithDetail("Se", Units.ETUnit.SECTION_MODULUS_UNIT, Seurt);
					case SteelShape.ShapeType.Angle:
					case SteelShape.ShapeType.DoubleAngle:
						throw new Utility.IXRARIXException("L & 2L shapes should be designed using AISC 360");
					case SteelShape.ShapeType.Pipe:
					case SteelShape.ShapeType.Rectangle:
					case SteelShape.ShapeType.Circle:
						return new SpecCapacity(0, Units.ETUnit.MOMENT_UNIT, "Calculate Manually (ref. 13.5c,iii)");
					default:
						throw new Utility.IXRARIXException("Added a new shape type.");
				}
			}
			/// <summary>
			/// When Mu is no more than 0.67·Mp, the elastic buckling moment governs. Otherwise the
			/// inelastic formula applies. For example, with Mp = 100 and Mu = 200, Mr = 1.15 × 100
			/// × (1 - 0.14), which is 98.9.
			/// </summary>
			private static SpecCapacity Mr_136a(SteelShape shape, double Mp, double Lb, double Cb)
			{
				double Mu = Mu_136ab(shape, Cb, Lb);
				if (!(Mu > 0.67 * Mp))
					return new SpecCapacity(Mu, Units.ETUnit.MOMENT_UNIT, "13.6a,ii").WithDetail("Mu", Units.ETUnit.MOMENT_UNIT, Mu);
				else
					return Mr_136ab(Mu, Mp, "13.6a,i").WithDetail("Mu", Units.ETUnit.MOMENT_UNIT, Mu);
			}
			private static SpecCapacity Mr_136b(SteelShape shape, Table2Class slenderness, bool isWeak, double Myield, double Lb, double Cb)
			{
				double Mu = Mu_136ab(shape, Cb, Lb);
				// A class 4 section uses the Mr_135c capacity as its upper limit. That capacity
				// can be 0 when manual calculation is flagged. The 0.67 threshold still uses the
				// yield moment.
				double Mcapacity = slenderness == Table2Class.Class4 ? Mr_135c(shape, isWeak).Capacity : Myield;
				if (!(Mu > 0.67 * Myield))
					return new SpecCapacity(Mu, Units.ETUnit.MOMENT_UNIT, "13.6b,ii").WithDetail("Mu", Units.ETUnit.MOMENT_UNIT, Mu);
				else
					return Mr_136ab(Mu, Mcapacity, "13.6b,i").WithDetail("Mu", Units.ETUnit.MOMENT_UNIT, Mu);
			}
			private static SpecCapacity Mr_136ab(double Mu, double Mlimit, string codeRef)
			{
				// The result is capped at Mlimit. For example, with Mlimit = 100 and Mu = 100, it
				// gives 1.15 × 100 × 0.72 = 82.8. A near-zero Mu gives 0 instead of dividing.
				double Mr = Mu.NotZeroWithTolerance(0.001) ? 1.15 * Mlimit * (1 - 0.28 * Mlimit / Mu) : 0;
				return new SpecCapacity(Math.Min(Mr, Mlimit), Units.ETUnit.MOMENT_UNIT, codeRef);
			}
			private static SpecCapacity Mr_136e(SteelShape shape, double Myr, double Lb, double Cb, Table2Class slenderness)
			{
				// This assertion checks the same Cw condition that Mu_136e enforces by throwing.
				Utility.Debugging.AssertCondition(shape.Cw != null, "Shape must have a Cw value for Steel Design Checks (CISC Mr_136e)");
				double Mu = Mu_136e(shape, Cb, Lb);
				// When the elastic moment does not exceed 0.7 times the yield moment, it is the
				// resistance directly.
				if (!(Mu > Myr))
					return new SpecCapacity(Mu, Units.ETUnit.MOMENT_UNIT, "13.6e,ii").WithDetail("Mu", Units.ETUnit.MOMENT_UNIT, Mu);
				return Mr_136ei(shape, Myr, Lb, Cb, slenderness).WithDetail("Mu", Units.ETUnit.MOMENT_UNIT, Mu);
			}
			/// <summary>
			/// Interpolates linearly between the full section capacity at Lp and Myr at Leq, the
			/// length where the elastic moment equals Myr. When Lb = Lp, B_1 is 0 and the full
			/// capacity results. When Lb = Leq, B_1 is 1 and Myr results.
			/// </summary>
			private static SpecCapacity Mr_136ei(SteelShape shape, double Myr, double Lb, double Cb, Table2Class slenderness)
			{
				// Tees and sections that are not class 1 or 2 use the minimum elastic modulus.
				// Other class 1 or 2 sections use ZSecX.
				double Mr_Class12 = (slenderness == Table2Class.Class1or2 && !shape.IsTee) ? shape.ZSecX * shape.Fy : shape.SzMinimum * shape.Fy;
				double rt = CalcRt(shape);
				double Lp = 1.1 * rt * Math.Sqrt(shape.E / shape.Fy);
				Func<double, double> func = length => Mu_136e(shape, Cb, length) - Myr;
				// Leq is searched between 0.001 and 12000 in the length unit of Lb, with a
				// tolerance of 0.001.
				double Leq = IntHalfSolve(func, 0.001, 12000, 0.001);
				double B_1 = (Lb - Lp) / (Leq - Lp);
				double Mx = Mr_Class12 - (Mr_Class12 - Myr) * B_1;
				return new SpecCapacity(Math.Min(Mx, Mr_Class12), Units.ETUnit.MOMENT_UNIT, "13.6e,i");
			}
			private static double Mu_136ab(SteelShape shape, double Cb, double L)
			{
				if (shape.Cw == null)
					throw new Utility.IXRARIXException("The steel shape must have a positive value for Cw.");

				// Lengths of 0.01 or less give 0 instead of dividing by a near-zero L.
				if (!(L > 0.01) || shape.Cw == null)
					return 0;
				// Mu = Cb·π/L·sqrt(E·Iy·G·J + (π·E/L)²·Iy·Cw). For example, doubling L more than
				// halves Mu, because the warping term falls with L².
				return Cb * Math.PI / L * Math.Sqrt(shape.E * shape.Iy * shape.G * shape.J + Math.Pow(Math.PI * shape.E / L, 2.0) * shape.Iy * shape.Cw.Value);
			}
			private static double Mu_136e(SteelShape shape, double Cb, double L)
			{
				if (shape.Cw == null)
					throw new Utility.IXRARIXException("The steel shape must have a positive value for Cw.");

				double pi2 = Math.PI * Math.PI;
				// Unlike Mu_136ab, there is no small-length guard here, so L = 0 divides by zero.
				double alpha1 = Calc_w3(shape, Cb) * pi2 * shape.E * shape.Iy / (2 * L * L);
				double alpha2X = CalcBetaX(shape);
				double alpha3 = shape.G * shape.J * L * L / (pi2 * shape.E * shape.Iy) + shape.Cw.Value / shape.Iy;
				return alpha1 * (alpha2X + Math.Sqrt(alpha2X * alpha2X + 4 * alpha3));
			}
			private static double CalcBetaX(SteelShape shape)
			{
				// Ifc is the flange's own second moment about the web axis, b³·tf/12. CalcBetaX
				// and Calc_w3 both use it.
				double Ifc = (Math.Pow(shape.Width, 3) * shape.Tf) / 12;
				// For a doubly symmetric I-shape, 2·Ifc is close to Iy, so this term is near zero
				// and the asymmetry term vanishes.
				return 0.9 * (shape.Depth - shape.Tf) * (((2 * Ifc) / shape.Iy) - 1) * (1 - Math.Pow(shape.Iy / shape.Iz, 2.0));
			}
			private static double Calc_w3(SteelShape shape, double Cb)
			{
				if (!shape.IsTee && !shape.IsChannel)
					return Cb;

				double Ifc = (Math.Pow(shape.Width, 3) * shape.Tf) / 12;
				double factor = Cb * (0.5 + 2 * Math.Pow(Ifc / shape.Iy, 2.0));
				// For tees, the factor is capped at 1. Channels keep it uncapped, and all other
				// shapes use Cb unchanged.
				return shape.IsTee ? Math.Min(factor, 1) : factor;
			}
			private static double CalcRt(SteelShape shape)
			{
				// The web height times Tw is measured from the centroid to the flange for tees,
				// and as half the clear web for other shapes.
				double hwtw = shape.IsTee ?
					(shape.Depth - shape.Shape.CentroidY - shape.Tf) * shape.Tw :
					(shape.Depth - 2 * shape.Tf) / 2 * shape.Tw;
				double AfcDfc = shape.Width * shape.Tf;
				// rt = b / sqrt(12·(1 + hw·tw / (3·b·tf))), the radius of gyration that sets Lp in
				// Mr_136ei.
				return shape.Width / Math.Sqrt(12 * (1 + hwtw / (3 * AfcDfc)));
			}
			/// <summary>
			/// Bisection over [start, stop] that keeps y1 as the value at the left end x0. It
			/// returns the midpoint x1 once the bracket is no wider than stepZero. If the function
			/// never changes sign, x1 moves toward stop.
			/// </summary>
			private static double IntHalfSolve(Func<double, double> func, double start, double stop, double stepZero)
			{
				double x0 = start;
				double y1 = func(x0);

				double x2 = stop;
				double x1 = (x0 + x2) / 2;
				double y2 = func(x1);
				double interval;
				do
				{
					// A sign change between x0 and x1 moves the right end in. Otherwise the left
					// end moves to x1 and takes that value as y1.
					if (y1 * y2 < 0)
					{
						x2 = x1;
						x1 = (x0 + x1) / 2;
						interval = Math.Abs(x1 - x0);
					}
					else
					{
						y1 = y2;
						x0 = x1;
						x1 = (x1 + x2) / 2;
						interval = Math.Abs(x2 - x1);
					}
					y2 = func(x1);
				} while (interval > stepZero);
				return x1;
			}


			public static SpecCapacity ShearCapacity(SteelShape shape, bool isWeak)
			{
				// Aweb and Calculate_Fs use the same isWeak choice, so the area and the stress
				// belong to the same direction.
				double shearArea = Aweb(shape, isWeak);
				string fsRef;
				double Fs = Calculate_Fs(shape, isWeak, out fsRef);
				return new SpecCapacity(shearArea * Fs, Units.ETUnit.FORCE_UNIT, fsRef)
					.WithDetail("Shear Area", Units.ETUnit.AREA_SMALL_UNIT, shearArea)
					.WithDetail("Fs", Units.ETUnit.STRESS_UNIT, Fs);
			}
			private static double Aweb(SteelShape shape, bool isWeak)
			{
				switch (shape.Type)
				{
					case SteelShape.ShapeType.Channel:
					case SteelShape.ShapeType.IShape:
						return isWeak ?
							2.0 * shape.Width * shape.Tf :
							shape.Depth * shape.Tw;
					case SteelShape.ShapeType.Angle:
						return isWeak ?
							shape.Width * shape.Tf :
							shape.Depth * shape.Tw;
					case SteelShape.ShapeType.DoubleAngle:
						// A double angle, or a tee, whose weak flag differs from the IxGeo < IyGeo
						// test uses flange area. For a double angle, Spacing is subtracted from
						// Width.
						return isWeak != IsWonkyShape(shape) ?
							(shape.Width - shape.Spacing.Value) * shape.Tf :
							shape.Depth * shape.Tw / 2.0;
					case SteelShape.ShapeType.Tee:
						return isWeak != IsWonkyShape(shape) ?
							2.0 * shape.Width * shape.Tf :
							shape.Depth * shape.Tw;
					case SteelShape.ShapeType.RectangularTube:
						// Two tube walls are counted, each with a clear height of the full
						// dimension minus 3·Tw.
						return ((isWeak ? shape.Width : shape.Depth) - 3.0 * shape.Tw) * shape.Tw * 2.0;
					case SteelShape.ShapeType.Pipe:
						return shape.Area / 2;
					case SteelShape.ShapeType.Rectangle:
					case SteelShape.ShapeType.Circle:
						return shape.Area;
					default:
						throw new NotImplementedException();
				}
			}
			/// <summary>
			/// Finds the shear stress from the web slenderness h, with three regions set by 1014
			/// and 1435 over sqrt(Fy). The provision is always reported as 13.4.1.1.
			/// </summary>
			private static double Calculate_Fs(SteelShape shape, bool isWeak, out string provision)
			{
				provision = "13.4.1.1";
				double h = isWeak ? shape.b_t : shape.h_tw;
				// Solid rectangles take the larger ratio. Shapes with IxGeo below IyGeo swap b_t
				// and h_tw to match their rotated orientation.
				if (shape.IsRectangle)
					h = Math.Max(shape.b_t, shape.h_tw);
				else if (IsWonkyShape(shape))
					h = isWeak ? shape.h_tw : shape.b_t;

				double metricFy = Units.Support.MetricUtility.ToMPa(shape.Fy);
				double sqrtFy = Math.Sqrt(metricFy);
				// With Fy = 350 MPa, the bounds are about 54.2 and 76.7. A ratio h = 60 then gives
				// 670 × 18.71 / 60, about 209 MPa, before conversion.
				if (h <= 1014 / sqrtFy)
					return 0.66 * shape.Fy;
				if (h <= 1435 / sqrtFy)
					return Units.Support.MetricUtility.ToKSI(670 * sqrtFy / h);
				else
					return Units.Support.MetricUtility.ToKSI(961200 / Math.Pow(h, 2.0));
			}

			public static CheckUnity CheckCombinedCompression(SteelShape shape, CheckUnity axial, CheckUnity strong, CheckUnity weak)
			{
				// axial.Demand is used as the axial force, so a negative demand counts as
				// compression and tightens the web limits.
				Table2Class strongFlexSlen = GetFlexuralSlenderness(shape, axial.Demand, weakBending: false, isPositiveM: strong.Demand > 0);
				Table2Class weakFlexSlen = GetFlexuralSlenderness(shape, axial.Demand, weakBending: true, isPositiveM: weak.Demand > 0);
				// Only I-shapes whose section is class 1 or 2 about an axis get the 0.85 bending
				// factor for that axis.
				double strongFactor = shape.IsIShape && strongFlexSlen == Table2Class.Class1or2 ? 0.85 : 1.0;
				double weakFactor = shape.IsIShape && weakFlexSlen == Table2Class.Class1or2 ? 0.85 : 1.0;
				string reference = shape.IsIShape && (strongFlexSlen == Table2Class.Class1or2 || weakFlexSlen == Table2Class.Class1or2) ? "13.8.2" : "13.8.3";

				// As an example, unities of 0.5, 0.4 and 0.2 give 0.5 + 0.34 + 0.17 = 1.01 for a
				// class 1 or 2 I-shape.
				CheckUnity part1 = new CheckUnity((double)axial + strongFactor * (double)strong + weakFactor * (double)weak, reference)
					.WithDetail("Axial Unity", (double)axial, Units.ETUnit.UNITLESS_UNIT)
					.WithDetail("Mz Unity", strongFactor * (double)strong, Units.ETUnit.UNITLESS_UNIT)
					.WithDetail("My Unity", weakFactor * (double)weak, Units.ETUnit.UNITLESS_UNIT);
				// This second sum checks bending alone, without the factors, and the worse of the
				// two is returned.
				CheckUnity part2 = new CheckUnity((double)strong + (double)weak, reference)
					.WithDetail("Mz Unity", (double)strong, Units.ETUnit.UNITLESS_UNIT)
					.WithDetail("My Unity", (double)weak, Units.ETUnit.UNITLESS_UNIT);

				return CheckUnityComparer.Worst(part1, part2);
			}
			public static CheckUnity CheckCombinedTension(SteelShape shape, CheckUnity axial, CheckUnity strong, CheckUnity weak, CheckUnity strongBraced, CheckUnity weakBraced)
			{
				// The tension interaction is the worse of the braced sum in 13.9.1 and the
				// unbraced sum in 13.9.2, where axial tension relieves the moment.
				return CheckUnityComparer.Worst(
					AxialBending13_9_1(axial, strongBraced, weakBraced),
					AxialBending13_9_2(shape, strong, weak, axial.Demand));
			}
			private static CheckUnity AxialBending13_9_1(CheckUnity axial, CheckUnity strongBraced, CheckUnity weakBraced)
			{
				CheckUnity worst = CheckUnityComparer.Worst(new[] { axial, strongBraced, weakBraced });
				// If any part carries an error, a unity of 1.0 is reported with that error instead
				// of a sum.
				if (worst.Error != null)
					return new CheckUnity(1.0, Units.ETUnit.UNITLESS_UNIT, "13.9.1", worst.Error);
				return new CheckUnity((double)axial + (double)strongBraced + (double)weakBraced, "13.9.1")
					.WithDetail("Axial Unity", (double)axial, Units.ETUnit.UNITLESS_UNIT)
					.WithDetail("Mz Unity", (double)strongBraced, Units.ETUnit.UNITLESS_UNIT)
					.WithDetail("My Unity", (double)weakBraced, Units.ETUnit.UNITLESS_UNIT);
			}
			private static CheckUnity AxialBending13_9_2(SteelShape shape, CheckUnity strong, CheckUnity weak, double Fx)
			{
				Table2Class strongFlexSlen = GetFlexuralSlenderness(shape, Fx, weakBending: false, isPositiveM: strong.Demand > 0);
				// Class 1 or 2 uses the plastic modulus with reference 13.9.2a. Otherwise the
				// minimum elastic modulus is used with 13.9.2b.
				Tuple<double, string> Z_ref0 = strongFlexSlen == Table2Class.Class1or2 ? Tuple.Create(GetZ(shape, false), "13.9.2a") : Tuple.Create(shape.SzMinimum, "13.9.2b");

				// The strong-axis unity is reduced by Fx·Z over capacity times area, and never
				// goes below 0. For example, 0.8 minus 0.3 gives 0.5.
				double TTerm = Math.Max((double)strong - Fx * Z_ref0.Item1 / (strong.Capacity * shape.Area), 0);

				CheckUnity worstBending = CheckUnityComparer.Worst(strong, weak);
				if (worstBending.Error != null)
					return new CheckUnity(1.0, Units.ETUnit.UNITLESS_UNIT, "13.9.2", worstBending.Error);

				return new CheckUnity(TTerm + (double)weak, Z_ref0.Item2)
					.WithDetail("Mz Unity", TTerm, Units.ETUnit.UNITLESS_UNIT)
					.WithDetail("My Unity", (double)weak, Units.ETUnit.UNITLESS_UNIT);
			}

			/// <summary>
			/// True when the geometric Ix is below Iy. Many helpers use this test to swap axes or
			/// to choose elements.
			/// </summary>
			static bool IsWonkyShape(SteelShape shape)
			{
				return shape.IxGeo < shape.IyGeo;
			}
		}
	}
}
