/*
 * Computes elastic and plastic section properties for one or more meshed areas, weighting
 * materials against a base material. The public Calculate overloads build a private instance that
 * holds progress and cancel callbacks, then call Work. Work drives one SCalculator through a fixed
 * order: area and centroid first, then moving the origin to the centroid for Ix, Iy, Ixy and
 * section moduli, then rotating to the principal angle for I1, I2 and their moduli, then plastic
 * moduli when the yield checks allow. Each setNewOrigin call changes the frame that every later
 * SCalculator query uses, so the steps cannot be reordered. CalculateQ and CalcBeta1 are
 * standalone helpers that build their own SCalculator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Mesher;
using IXRARIX.Core.Utility;

namespace IXRARIX.Core.ShapeCalculator
{
	public class SimpleCalculator
	{
		private readonly TaskProgress						mProgress;
		private readonly Action								mCheckForCancel;

		/// <summary>
		/// Wraps the single area in a one-element list and uses that area's own material as the
		/// base.
		/// </summary>
		public static SimpleProperties Calculate(IMeshArea area, TaskProgress reportProgress = null, Action checkForCancel = null)
		{
			return Calculate(MoreLinq.SequenceOne(area).ToList(), area.Material, reportProgress, checkForCancel);
		}

		public static SimpleProperties Calculate(IReadOnlyList<IMeshArea> areas, IMeshMaterial baseMaterial, TaskProgress reportProgress = null, Action checkForCancel = null)
		{
			return new SimpleCalculator(reportProgress, checkForCancel).Work(areas, baseMaterial);
		}
		
		/// <summary>
		/// Finds the shapes' own centroid as first moment over area, then multiplies the area by
		/// its distance from the given section centroid; for example, area 10 with centroid y of 5
		/// and sectionYcg 2 gives qx = 30.
		/// </summary>
		public static void CalculateQ(IReadOnlyList<IMeshArea> shapes, double baseE, double sectionXcg, double sectionYcg, out double qx, out double qy)
		{
			Debugging.AssertObject(shapes, "shapes sent to CalculateQ");
			Debugging.AssertCondition(shapes.Any(), "empty shapes sent to CalculateQ");
			Debugging.AssertCondition(shapes.All(s => s != null), "null shape sent to CalculateQ");

			// Only area and first moments are read here, so 0 is passed as the yield value.
			var calc1 = new SCalculator(shapes, baseE, 0);
			
			var area = calc1.area();
			Debugging.AssertCondition(area > 0, "Calculated area must be positive.");
			var tIx = calc1.area_x();
			var tIy = calc1.area_y();
			var tXcg = tIx / area;
			var tYcg = tIy / area;

			// Math.Abs keeps qx and qy nonnegative whichever side of the section axis the shapes
			// lie on.
			qx = Math.Abs(tYcg - sectionYcg) * area;
			qy = Math.Abs(tXcg - sectionXcg) * area;
		}

		// Calculate the I-sc for Shear Buckling.  I1 is the I1 of the composite section; I-sc, xsc, ysc are for the parent section.
		public static double CalcBeta1 (IMeshArea area, double xsc, double ysc, double xcg, double ycg, double principalAngle, double I1)
		{
			// Uses a weight of 1 and moves the origin to the centroid, rotated to the principal
			// angle, before integrating y(x²+y²) over the area.
			var calc = new SCalculator(area, 1, 0);
			calc.setNewOrigin(principalAngle, xcg, ycg);
			var I1sc = calc.CustomFunction((x, y) => y * (x*x + y*y), positiveOnly: false) / I1;
			var sc = new Point3D(xsc, ysc);
			var cg = new Point3D(xcg, ycg);
			var scWRT = sc - cg;
			// Rotates the shear-centre offset by the negative principal angle, so it is expressed
			// in the same rotated frame that setNewOrigin set for the integral.
			scWRT.RotateAbout(null, -principalAngle, Vector3D.GlobalZ);
			var delta_x1 = scWRT.Y; 
			return I1sc - 2 * delta_x1;
		}					
		
		
#region Structural Mechanics Page 5-3, steps 4 and 5
		private SimpleCalculator(TaskProgress progress, Action checkForCancel)
		{
			// Null callbacks are replaced with a fresh TaskProgress and a no-op action, so
			// ReportProgress never needs null checks.
			mProgress = progress ?? new TaskProgress();
			mCheckForCancel = checkForCancel ?? (() => { });
		}

		private SimpleProperties Work(IReadOnlyList<IMeshArea> areas, IMeshMaterial baseMaterial)
		{
			Debugging.AssertObject(areas, "areas must be defined");
			Debugging.AssertCondition(areas.Any(), "empty areas sent to Work");
			Debugging.AssertCondition(areas.All(a => a != null), "null area sent to Work");
			
			// With no base material, E and Fy both default to 1.
			double baseE = 1, baseFy = 1;
			if (baseMaterial != null)
			{
				baseE = baseMaterial.E;
				baseFy = baseMaterial.FyMin();
			}
			
			var output = new SimpleProperties.Builder();
			var materials = GetFlatMaterials(areas).ToList();
			var Es = materials.Select(m => m.E).ToList();
			// HasZeros also flags a zero base E, not just a zero material E.
			Debugging.AssertCondition(!HasZeros(baseE, Es), "section moduli must be positive");
			// Comparison uses DoubleUtility.EqualityComparer and includes the base value, so one
			// material that differs from the base sets the flag.
			output.HadMultipleModuli = HasMultiple(baseE, Es);
			var Fys = materials.Select(m => m.FyMin()).ToList();
			output.HadMultipleFy = HasMultiple(baseFy, Fys);
			
			var calc = new SCalculator(areas, baseE, baseFy);
			output[Prop.Area] = calc.area();
			Debugging.AssertCondition(output[Prop.Area] > 0, "Calculated area must be positive.");

			ReportProgress("Calculating Simple Section Properties", 0);
			output[Prop.Perimeter] = calc.perimeter(forceUsePositive: false);

			// Calculate the center of area.
			var tIx = calc.area_x();
			var tIy = calc.area_y();
			output[Prop.CentroidX] = tIx / output[Prop.Area];
			output[Prop.CentroidY] = tIy / output[Prop.Area];

			// Recalculate area properties to the new centroid.
			calc.setNewOrigin(0, output[Prop.CentroidX], output[Prop.CentroidY]);
			// Calculate Ix, Iy, and Ixy.
			output[Prop.Ix] = calc.Ix();
			Debugging.AssertCondition(output[Prop.Ix] > 0, "Calculated Ix must be positive.");
			output[Prop.Iy] = calc.Iy();
			Debugging.AssertCondition(output[Prop.Iy] > 0, "Calculated Iy must be positive.");
			// The polar moment and its radius use the centroidal Ix and Iy; for example, Ix 8, Iy
			// 2 and area 2 give Ip 10 and rp √5.
			output[Prop.Ip] = output[Prop.Ix] + output[Prop.Iy];
			output[Prop.rp] = Math.Sqrt(output[Prop.Ip] / output[Prop.Area]);
			output[Prop.Ixy] = calc.Ixy();
			output[Prop.rx] = Math.Sqrt(output[Prop.Ix] / output[Prop.Area]);
			output[Prop.ry] = Math.Sqrt(output[Prop.Iy] / output[Prop.Area]);
			
			ReportProgress("Calculating Simple Section Properties", 0.25);

			// Calculate section modulus for the x-axis.
			double depth1 = calc.locateMaxDistance(0, output[Prop.CentroidX], output[Prop.CentroidY]);
			output[Prop.SxPlus] = output[Prop.Ix] / depth1;
			double depth2 = calc.locateMaxDistance(Math.PI, output[Prop.CentroidX], output[Prop.CentroidY]);
			output[Prop.SxMinus] = output[Prop.Ix] / depth2;

			// Calculate section modulus for the y-axis.
			double width1 = calc.locateMaxDistance(-Math.PI / 2, output[Prop.CentroidX], output[Prop.CentroidY]);
			output[Prop.SyPlus] = output[Prop.Iy] / width1;
			double width2 = calc.locateMaxDistance(Math.PI / 2, output[Prop.CentroidX], output[Prop.CentroidY]);
			output[Prop.SyMinus] = output[Prop.Iy] / width2;
			
			ReportProgress("Calculating Simple Section Properties", 0.5);
			// Add up the section depths and widths.
			output[Prop.Depth] = depth1 + depth2;
			// Like Depth, Width sums the extreme distances on both sides of the centroid.
			output[Prop.Width] = width1 + width2;
			
			// Calculate the principal angle.
			double tNum = -2 * output[Prop.Ixy];		// Numerator.
			double tDen = output[Prop.Ix] - output[Prop.Iy];		// Denominator.
			// Half of atan2(-2Ixy, Ix-Iy) gives the principal angle; for example, Ix = Iy = 5 and
			// Ixy = -2 give atan2(4, 0) = π/2, so the angle is π/4.
			output[Prop.PrincipalAngle] = (1.0 / 2) * DoubleUtility.Atan2(tNum, tDen, tolerance: 1e-8);

			// Recalculate the area properties to get I1 and I2.
			calc.setNewOrigin(output[Prop.PrincipalAngle], output[Prop.CentroidX], output[Prop.CentroidY]);
			// After the origin is rotated by the principal angle, Ix and Iy return I1 and I2.
			output[Prop.I1] = calc.Ix();
			output[Prop.I2] = calc.Iy();
			output[Prop.r1] = Math.Sqrt(output[Prop.I1] / output[Prop.Area]);
			output[Prop.r2] = Math.Sqrt(output[Prop.I2] / output[Prop.Area]);

			// Calculate the section modulii for S1 and S2.
			double depth1P = calc.locateMaxDistance(0 + output[Prop.PrincipalAngle], output[Prop.CentroidX], output[Prop.CentroidY]);
			// The principal moduli use the same four directions as before, each offset by the
			// principal angle.
			output[Prop.S1Plus] = output[Prop.I1] / depth1P;
			double depth2P = calc.locateMaxDistance(Math.PI + output[Prop.PrincipalAngle], output[Prop.CentroidX], output[Prop.CentroidY]);
			output[Prop.S1Minus] = output[Prop.I1] / depth2P;
			double width1P = calc.locateMaxDistance(-Math.PI / 2 + output[Prop.PrincipalAngle], output[Prop.CentroidX], output[Prop.CentroidY]);
			output[Prop.S2Plus] = output[Prop.I2] / width1P;
			double width2P = calc.locateMaxDistance(Math.PI / 2 + output[Prop.PrincipalAngle], output[Prop.CentroidX], output[Prop.CentroidY]);
			output[Prop.S2Minus] = output[Prop.I2] / width2P;

			ReportProgress("Calculating Simple Section Properties", 0.75);
			// Plastic properties are computed when no yield value (base or material) is zero, or
			// when every material matches the base under MatCompare.
			if (!HasZeros(baseFy, Fys) || EqualMaterials(areas, baseMaterial))
			{
				double Xpna = calc.locateXofPNA(output[Prop.CentroidX], output[Prop.CentroidY]);
				double Ypna = calc.locateYofPNA(output[Prop.CentroidX], output[Prop.CentroidY]);
				output[PlasticProp.Xpna] = Xpna;
				output[PlasticProp.Ypna] = Ypna;

				// Start plastic moduli code.
				double plz_plus = calc.calculateYbar(0, Xpna, Ypna, positiveOnly: false, multiplyInputAngleByNeg1: true);
				double plz_minus = calc.calculateYbar(Math.PI, Xpna, Ypna, positiveOnly: false, multiplyInputAngleByNeg1: true);
				// Zx is the area from calc times the sum of the ybar distances measured from the
				// plastic neutral axis on both sides; Zy does the same with xbar.
				output[PlasticProp.Zx] = calc.area(forceUsePositive: false, multiplyInputAngleByNeg1: true) * (plz_plus + plz_minus);

				double ply_plus = calc.calculateXbar(-Math.PI / 2, Xpna, Ypna, positiveOnly: false, multiplyInputAngleByNeg1: true);
				double ply_minus = calc.calculateXbar(Math.PI / 2, Xpna, Ypna, positiveOnly: false, multiplyInputAngleByNeg1: true);
				output[PlasticProp.Zy] = calc.area(forceUsePositive: false, multiplyInputAngleByNeg1: true) * (ply_plus + ply_minus);
			}
			
			output[Prop.EBase] = baseE;
			output[Prop.FyBase] = baseFy;
			// Weight comes from the areas' geometry and unit weights directly, not from
			// SCalculator.
			output[Prop.Weight] = areas.Sum(m => CalcWeight(m));
			
			ReportProgress("Calculating Simple Section Properties", 1.0);
			return output.ToImmutable();
		}

		private static double CalcWeight(IMeshArea area)
		{
			// Returns 0 when the host material or any embedded material is missing.
			if (area.Material == null || area.EmbeddedAreas.Any(e => e.Material == null))
				return 0;
			// The host material's Gamma applies to the boundary minus embedded areas and holes,
			// and each embedded area uses its own Gamma; for example, boundary 10, host Gamma 1,
			// one embedded area of 2 with Gamma 3 and a hole of 1 give 7·1 + 2·3 = 13.
			return (area.Boundary.Area - area.EmbeddedAreas.Sum(e => e.Area) - area.Holes.Sum(h => h.Area)) * area.Material.Gamma + area.EmbeddedAreas.Sum(e => e.Area * e.Material.Gamma);
		}
		
		private void ReportProgress(string msg, double fraction)
		{
			// Cancellation is polled at each of Work's five progress reports, so it can only take
			// effect between those stages.
			mCheckForCancel();
			mProgress.ReportProgress(msg, fraction);
		}

		// Returns true if one of values is zero or the baseValue.
		private static bool HasZeros(double baseValue, IEnumerable<double> values)
		{
			if (baseValue.IsZero())
				return true;
			return values.Any(d => d.IsZero());
		}
		
		// Returns true if at least 2 of the values are different.
		private static bool HasMultiple(double baseValue, IEnumerable<double> values)
		{
			return MoreLinq.Varies(values.Append(baseValue), DoubleUtility.EqualityComparer);
		}
		
		// Extracts the IMeshMaterial from the areas.
		private static IEnumerable<IMeshMaterial> GetFlatMaterials(IEnumerable<IMeshArea> areas)
		{
			// Collects each area's material together with the materials of its embedded areas,
			// then drops any nulls.
			return areas.SelectMany(area => MoreLinq.cons(area.Material, area.EmbeddedAreas.Select(e => e.Material))).Where(mat => mat != null);
		}
		
		// Returns true if all materials are the same.
		private static bool EqualMaterials(IEnumerable<IMeshArea> areas, IMeshMaterial baseMaterial)
		{
			return !MoreLinq.Varies(GetFlatMaterials(areas).Append(baseMaterial), MatCompare.Instance);
		}

		private class MatCompare : IEqualityComparer<IMeshMaterial>
		{
			private static readonly MatCompare sInstance = new MatCompare();
			public static MatCompare Instance				{ get { return sInstance; } }
			
			private MatCompare()
			{
			}
			
			public bool Equals(IMeshMaterial x, IMeshMaterial y)
			{
				if (ReferenceEquals(x, y))
					return true;
				if (x == null || y == null)
					return false;
				// Materials match by value within DoubleUtility tolerance on E, Nu, Gamma and
				// FyMin, not by reference.
				return Equals(x.E, y.E) && Equals(x.Nu, y.Nu) && Equals(x.Gamma, y.Gamma) && Equals(x.FyMin(), y.FyMin());
			}
			
			public int GetHashCode(IMeshMaterial obj)
			{
				// A constant hash keeps hashing consistent with the tolerance-based Equals, since
				// nearly equal values could otherwise hash differently.
				return 0;
			}
			
			/// <summary>
			/// This overload takes the doubles, so calls inside Equals(IMeshMaterial,
			/// IMeshMaterial) use DoubleUtility tolerance rather than object.Equals.
			/// </summary>
			private static bool Equals(double a, double b)
			{
				return DoubleUtility.Equals(a, b);
			}
		}
#endregion
	}
}
