using System.ComponentModel;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.FEA.Engine;
using System;
using IXRARIX.Core.Units;

namespace IXRARIX.FEA.ShapeAnalysis
{
	/// <summary>
	/// Immutable once built; every value is fixed in the constructor.
	/// </summary>
	public class AdvancedShapeProperties
	{
		private readonly double area;
		private readonly double ix;
		private readonly double iy;
		private readonly double ixy;
		private readonly double ro;
		private readonly double h;
		private readonly double shearCenterX;
		private readonly double shearCenterY;
		private readonly double centroidX;
		private readonly double centroidY;
		private readonly double cw;
		private readonly double j;
		private readonly double beta1;
		/// <summary>
		/// Area of the shape
		/// </summary>
		[Units(ETUnit.AREA_SMALL_UNIT)]
		[Description("Cross-sectional area")]
		public double Area => area;

		/// <summary>
		/// Moment of Inertia (strong axis)
		/// </summary>
		[Units(ETUnit.INERTIA_UNIT)]
		[Description("Moment of inertia about the centroidal x axis")]
		public double Ix => ix;

		/// <summary>
		/// Moment of Inertia (weak axis)
		/// </summary>
		[Units(ETUnit.INERTIA_UNIT)]
		[Description("Moment of inertia about the centroidal y axis")]
		public double Iy => iy;

		/// <summary>
		/// Product of inertia
		/// </summary>
		[Units(ETUnit.INERTIA_UNIT)]
		[Description("Product of inertia about the centroidal x and y axes")]
		public double Ixy => ixy;

		/// <summary>
		/// radius of gyration about the shear center
		/// ro
		/// </summary>
		[Units(ETUnit.LENGTH_SMALL_UNIT)]
		[DisplayName("ro")]
		[Description("Polar radius of gyration about the shear center")]
		public double Ro => ro;

		/// <summary>
		/// Flexural constant
		/// </summary>
		[Units(ETUnit.UNITLESS_UNIT)]
		[Description("AISC flexural constant, derived from the polar radius of gyration about the shear center (see AISC 360-10 E4), unitless")]
		public double H => h;

		/// <summary>
		/// X-coordinate of shear center
		/// global coordinates
		/// </summary>
		[DisplayName("Xsc")]
		[Units(ETUnit.LENGTH_SMALL_UNIT)]
		[Description("X coordinate of the shear center relative to the global origin")]
		public double ShearCenterX => shearCenterX;

		/// <summary>
		/// Y-coordinate of shear center
		/// global coordinates
		/// </summary>
		[DisplayName("Ysc")]
		[Units(ETUnit.LENGTH_SMALL_UNIT)]
		[Description("Y coordinate of the shear center relative to the global origin")]
		public double ShearCenterY => shearCenterY;


		/// <summary>
		/// X-coordinate of cross-section's centroid in terms of global origin
		/// global coordinates
		/// </summary>
		[Units(ETUnit.LENGTH_SMALL_UNIT)]
		[DisplayName("Xcg")]
		[Description("X coordinate of the cross-section's centroid relative to the global origin")]
		public double CentroidX => centroidX;

		/// <summary>
		/// Y-coordinate of cross-section's centroid in terms of global origin
		/// global coordinates
		/// </summary>
		[DisplayName("Ycg")]
		[Units(ETUnit.LENGTH_SMALL_UNIT)]
		[Description("Y coordinate of the cross-section's centroid relative to the global origin")]
		public double CentroidY => centroidY;


		/// <summary>
		/// Warping moment of inertia
		/// </summary>
		[Units(ETUnit.WARPING_CONSTANT_UNIT)]
		[Description("Warping constant/Warping moment of inertia")]
		public double Cw => cw;

		/// <summary>
		/// Torsional moment of inertia
		/// </summary>
		[Units(ETUnit.INERTIA_UNIT)]
		[Description("Torsional moment of inertia")]
		public double J => j;

		/// <summary>
		/// Mono-Symmetry factor about major principal axis
		/// found in [Paper Title: A Novel Finite Strip Shape Optimization Program Using AISC LRFD 360-10 Primary Moment Equations]
		/// may not be meaningful for all shapes
		/// </summary>
		[Units(ETUnit.LENGTH_SMALL_UNIT)]
		[DisplayName("Β1")]
		[Description("Mono-Symmetry factor about major principal axis.  May not be meaningful for all shapes.")]
		public double Beta1 => beta1;

		public AdvancedShapeProperties(GruttmannSectionProperties props, double beta1, double dx, double dy)
		{
			// Centroids are expected near the analysis origin, so dx and dy alone place the
			// section in global coordinates. The tolerance is absolute, in the section's length
			// units.
			Debugging.AssertCondition(Math.Abs(props.XCentroid) < 0.1, "I prefer to analyze shapes that use their centroid as the origin");
			Debugging.AssertCondition(Math.Abs(props.YCentroid) < 0.1, "I prefer to analyze shapes that use their centroid as the origin");


			ix = props.Ix;
			iy = props.Iy;
			ixy = props.Ixy;
			// dx and dy translate the analysis-local results into global coordinates. The inertias
			// are centroidal, so they are stored unshifted.
			shearCenterX = props.XShearCenter + dx;
			shearCenterY = props.YShearCenter + dy;
			centroidX = props.XCentroid + dx;
			centroidY = props.YCentroid + dy;
			area = props.A;
			cw = props.Cm;
			j = props.It;


			// The offsets are taken after the dx/dy shift. Both points move by the same amount, so
			// the shift cancels and only the section's own geometry matters.
			double deltaX = ShearCenterX - CentroidX;
			double deltaY = ShearCenterY - CentroidY;
			Debugging.AssertCondition(Area > 0, "area in GruttmannSectionProperties should be greater than zero");
			// Polar radius of gyration about the shear centre: ro² = (Ix + Iy)/A + dx² + dy²,
			// where dx and dy are the shear-centre offsets from the centroid. For example, Ix =
			// 100, Iy = 50, A = 10 and an offset of (3, 0) give ro² = 15 + 9 = 24, so ro ≈ 4.90.
			// Ix and Iy are centroidal, so the offset term carries the shift to the shear centre.
			ro = Math.Sqrt((props.Ix + props.Iy + (props.A*((deltaX*deltaX) + (deltaY*deltaY)))) / props.A); // AISC 360-10 E4-11

			Debugging.AssertCondition(Ro > 0, "unable to calculate good Ro in AdvancedShapeProperties");
			// H = 1 − (dx² + dy²)/ro², so it lies in (0, 1] whenever Ix + Iy > 0. With the numbers
			// above, H = 1 − 9/24 = 0.625. A doubly symmetric section has the shear centre on the
			// centroid and gets H = 1.
			h = 1.0-((deltaX*deltaX) + (deltaY*deltaY)) / (Ro*Ro); // AISC 360-10 E4-10

			this.beta1 = beta1;

			// Validation runs after every field is set, because IsValid reads the public
			// properties. If any value is not positive, construction fails with the first message
			// found and no instance is produced.
			string error = IsValid();
			if (error != null)
			{
				throw new IXRARIXException(error);
			}
		}


		/// <summary>
		/// Returns null when the section is valid; otherwise it returns the first failing rule,
		/// checked in the order shown. Ixy and Beta1 are never checked, since either may be zero or
		/// negative.
		/// </summary>
		private string IsValid()
		{
			if (Area <= 0)
				return "Area must be positive.";
			if (Ix <= 0)
				return "Ix must be positive.";
			if (Iy <= 0)
				return "Iy must be positive.";
			if (Ro <= 0)
				return "Ro must be positive.";
			if (H <= 0)
				return "H must be positive.";
			if (Cw <= 0)
				return "Cw must be positive.";
			if (J <= 0)
				return "J must be positive.";
			return null;
		}
	}
}
