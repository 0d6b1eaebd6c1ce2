/*
 * Combines a cross section and a steel material into the values that steel member design reads:
 * the shape category, web and flange thickness, k, the b/t and h/tw ratios, section properties,
 * and E/Fy with its square root. The constructor does all the work. It checks the material,
 * precomputes E/Fy, and requires the section to expose ICrossSectionProperties with J and
 * shear-center data. It then runs the first matching shape branch to set the thicknesses and
 * ratios, and finally rejects any non-positive dimension or property by throwing IXRARIXException.
 * ValidateShape reuses that constructor to turn those exceptions into a message. After
 * construction nothing changes: properties either forward to the section and material or return
 * the stored values.
 */
using System;
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Materials;
using IXRARIX.Data.Shapes;
using IXRARIX.Data.Shapes.Database;

namespace IXRARIX.Design.Members.Steel
{
    using Steel = IXRARIX.Data.Materials.Steel;
    /// <summary>Helps define the properties of a steel section</summary>
    public class SteelShape
    {
        /// <summary></summary> 
        public enum ShapeType
        {
            /// <summary></summary> 
            Channel,
            /// <summary></summary> 
            IShape,
            /// <summary></summary> 
            Angle,
            /// <summary></summary> 
            DoubleAngle,
            /// <summary></summary> 
            Tee,
            /// <summary></summary> 
            Pipe,
            /// <summary></summary> 
            RectangularTube,
            /// <summary></summary> 
            Rectangle,
            /// <summary></summary> 
            Circle
        }



        /// <summary></summary> 
        private readonly ShapeType m_ShapeType;
        /// <summary></summary> 
        private readonly ICrossSectionProperties m_Shape;
        /// <summary></summary> 
        private readonly double m_Tw;
        /// <summary></summary> 
        private readonly double m_Tf;
        /// <summary></summary> 
        private readonly double m_k;
        /// <summary></summary> 
        private readonly double m_b_t;
        /// <summary></summary> 
        private readonly double m_h_tw;
        /// <summary></summary> 
        private readonly Steel m_Material;
        /// <summary></summary> 
        private readonly double m_EtoFyRatio;
        /// <summary></summary> 
        private readonly double m_Sqrt_E_Fy;

        /// <summary></summary> 
        public static string ValidateShape(ISection section)
        {
            // Builds a throwaway instance with the default steel so that only section problems
            // decide the outcome. It returns null when the section passes and the exception text
            // when it fails. Exception types other than IXRARIXException are not caught and
            // propagate to the caller.
            try
            {
                new SteelShape(section, Steel.Default);
                return null;
            }
            catch (IXRARIXException e)
            {
                return e.Message;
            }
        }

        /// <summary></summary> 
        public SteelShape(ISection crossSection, Steel material, double? hssThickness = null)
        {
            // The field is assigned before the null check because the Material property reads this
            // field.
            m_Material = material;
            if (Material == null)
                throw new IXRARIXException("Member must have a valid steel material for steel design");

            var invalidReason = Material.IsValid();
            if (invalidReason != null)
                throw new IXRARIXException(invalidReason);

            // This is computed once here. The next step reads E_Fy, which returns this field, so
            // this assignment must come first. For example, E = 29000 and Fy = 50 give 580, with a
            // square root of about 24.08.
            m_EtoFyRatio = Material.E / Material.Fy;
            m_Sqrt_E_Fy = Math.Sqrt(E_Fy);

            // A section that does not implement ICrossSectionProperties becomes null here and is
            // rejected just below.
            m_Shape = crossSection as ICrossSectionProperties;

            if (Shape == null)
                throw new IXRARIXException("Member's section type is not supported for steel design.");

            // J, Ro and H are later read through .Value with no null checks of their own, so these
            // checks are what keep those reads from throwing. All four shear-center values must be
            // present as well.
            if(Shape.J == null || Shape.J <= 0.0)
                throw new IXRARIXException("Member's section must have a valid J value for steel design.");

            if(Shape.Ro == null || Shape.H == null || Shape.ShearCenterX == null || Shape.ShearCenterY == null || Shape.PrincipalShearCenter == null)
                throw new IXRARIXException("Member's section must have a valid shear center location for steel design.");

            // Cw may stay null and only a negative value is rejected, which is why the Cw property
            // is nullable.
            if(Shape.Cw != null && Shape.Cw < 0)
                throw new IXRARIXException("Member's section must have a non-negative Cw value for steel design.");

            // The branches are tested in this order and only the first match runs, so a section
            // that implements more than one shape interface is handled as the earliest one listed.
            if (IsIShape)
            {
                if (Shape.Iy > Shape.Ix)
                    throw new IXRARIXException("Cannot design steel I-shape with Iy > Ix");

                m_ShapeType = ShapeType.IShape;
                var iShape = (I_IShape) Shape;
                m_Tw = iShape.WebThickness;
                m_Tf = iShape.FlangeThickness;
                m_k = iShape.Kdes;
                // Half the flange width over the flange thickness. For example, Width 8 and Tf 0.5
                // give b/t = 8.
                m_b_t = (Width/Tf)/2.0; // No hole subtraction.
                // Web height between the two k regions, divided by web thickness. For example,
                // Depth 12, k 1 and Tw 0.25 give (12 - 2) / 0.25 = 40.
                m_h_tw = (Depth - 2.0*k)/Tw;

                // A virtual joist girder replaces the computed h/tw with the value it carries
                // itself.
                if (Shape is DB_VirtualJoistGirder vjg)
                    m_h_tw = vjg.h_tw;
            }
            else if (IsChannel)
            {
                if (Shape.Iy > Shape.Ix)
                    throw new IXRARIXException("Cannot design steel channel with Iy > Ix");

                m_ShapeType = ShapeType.Channel;
                var iShape = (IChannel) Shape;
                m_Tw = iShape.WebThickness;
                m_Tf = iShape.FlangeThickness;
                m_k = iShape.Kdes;
                // Unlike the I-shape branch, the full width is used without halving. For example,
                // Width 3 and Tf 0.5 give 6.
                m_b_t = (Width/Tf); // No hole subtraction.
                m_h_tw = (Depth - 2.0*k)/Tw;
            }
            else if (IsAngle)
            {
                // The angle is in radians and must lie strictly between 0 and pi/2; a value at
                // either bound is rejected.
                if (PrincipalAngle <= 0 || PrincipalAngle >= Math.PI/2)
                    throw new IXRARIXException("Angle principal angle should be between zero and 90 degrees");

                m_ShapeType = ShapeType.Angle;
                var iShape = (IAngle) Shape;
                m_Tw = iShape.Thickness;
                // Tf equals the leg thickness, so b/t below is Width divided by thickness and h/tw
                // is Depth divided by thickness.
                m_Tf = Tw; // Not used but needed.
                m_k = iShape.Kdes;
                m_b_t = (Width/Tf); // No hole subtraction.
                m_h_tw = (Depth)/Tw;
            }
            else if (IsDoubleAngle)
            {
                // Accepts values within 0.001 radians of either 0 or pi/2; any other orientation
                // is rejected.
                if (!((PrincipalAngle).EqualsWithTolerance(0, 0.001) || (PrincipalAngle).EqualsWithTolerance(Math.PI/2, 0.001)))
                    throw new IXRARIXException("Double angle principal angle should be 0 or 90 degrees.");

                m_ShapeType = ShapeType.DoubleAngle;
                var iShape = (IDoubleAngle) Shape;
                // Tw is twice the leg thickness, so h/tw divides by Tw/2 to return to a single
                // leg. For example, Depth 4 with leg thickness 0.5 gives 8.
                m_Tw = iShape.Thickness*2.0; //// Not exactly right, but we need to use this for compression buckling.
                m_Tf = iShape.Thickness;
                m_k = 0; //// Not used for angle design.
                // Total width less the gap between the angles, halved for one angle, over the leg
                // thickness. For example, (8.375 - 0.375) / 2 / 0.5 = 8.
                m_b_t = ((Width - iShape.Spacing)/2.0)/iShape.Thickness;
                m_h_tw = (Depth)/(Tw/2.0);
            }
            else if (IsTee)
            {
                if (!((PrincipalAngle).EqualsWithTolerance(0, 0.001) || (PrincipalAngle).EqualsWithTolerance(Math.PI/2, 0.001)))
                    throw new IXRARIXException("Tee principal angle should be 0 or 90 degrees.");

                m_ShapeType = ShapeType.Tee;
                var iShape = (ITee) Shape;
                m_Tw = iShape.WebThickness;
                m_Tf = iShape.FlangeThickness;
                m_k = iShape.Kdes;
                m_b_t = (Width/Tf)/2.0;
                m_h_tw = Depth/Tw;
            }
            else if (IsPipe)
            {
                m_ShapeType = ShapeType.Pipe;
                var pipe = (IPipe) Shape;
                // An hssThickness passed to the constructor overrides the section's own wall
                // thickness.
                m_Tw = hssThickness ?? pipe.Thickness;
                m_Tf = Tw; //// Not used for pipes, but just need something.
                m_k = 0; //// Not used for pipe member design, but needed.
                // Diameter over wall thickness, and h/tw takes the same value. For example, Depth
                // 6 and Tw 0.25 give 24.
                m_b_t = (Depth)/Tw;
                m_h_tw = b_t;
            }
            else if (IsRectTube)
            {
                // The 0.001 tolerance lets a square tube through when its Iy exceeds Ix only by
                // rounding.
                if (Shape.Iy - Shape.Ix > 0.001)
                    throw new IXRARIXException("Cannot design steel tube with Iy > Ix");

                m_ShapeType = ShapeType.RectangularTube;
                var rectTube = (IRectangularTube) Shape;
                m_Tw = hssThickness ?? rectTube.Thickness; //// Not exactly right, but that is how its calculated. Main use for H-shaped webs.
                m_Tf = Tw; //// Not used or calced. Just setting it to something.
                // k is taken as 1.5 times the design thickness, so it follows any hssThickness
                // override.
                m_k = 1.5 * Tw;
                // When hssThickness is given, the section's own ratios are rescaled from its
                // stored thickness to the override. For example, a thickness of 0.5 with
                // hssThickness 0.465 gives a ratio of about 1.075, so a B_t of 10 becomes about
                // 10.75. Without an override the ratio is 1.
                var ratio = hssThickness != null ? rectTube.Thickness / hssThickness.Value : 1;
                m_b_t = ratio * rectTube.B_t;
                m_h_tw = ratio * rectTube.Ht_t;
            }
            else if (Shape is IRectangle)
            {
                if (Shape.Iy - Shape.Ix > 0.001)
                    throw new IXRARIXException("Cannot design steel rectangle with Iy > Ix");

                m_ShapeType = ShapeType.Rectangle;
                // A solid rectangle uses its depth as both thicknesses. b/t is Width/Depth and
                // h/tw is its reciprocal, so Width 2 and Depth 8 give 0.25 and 4.
                m_Tw = Depth;
                m_Tf = Depth;
                m_k = 0;
                m_b_t = Width/Depth;
                m_h_tw = Depth/Width;
            }
            else if (Shape is ICircle)
            {
                // Only placeholder values are set for a solid circle, and they are positive so the
                // checks below pass.
                m_ShapeType = ShapeType.Circle;
                m_Tw = Depth; //// Not needed
                m_Tf = Depth; //// Not needed
                m_k = 0; //// Not needed
                m_b_t = 1; //// Not needed
                m_h_tw = 1; //// Not needed
            }
            else
            {
                // Reached by any ICrossSectionProperties section that matches none of the shape
                // interfaces above.
                throw new IXRARIXException("Member's section type is not supported for steel design.");
            }

            // These checks run after whichever branch was taken, so every branch must leave Tw,
            // Tf, b/t and h/tw positive and k non-negative.
            if (Tw <= 0)
                throw new IXRARIXException("Member's web thickness must be greater than zero.");

            if (Tf <= 0)
                throw new IXRARIXException("Member's flange thickness must be greater than zero.");

            if (k < 0)
                throw new IXRARIXException("Member's 'k' dimension cannot be negative.");

            if (b_t <= 0)
                throw new IXRARIXException("Member's 'b/t' ratio must be greater than zero.");

            if (h_tw <= 0)
                throw new IXRARIXException("Member's 'h/tw' ratio must be greater than zero.");

            if (Width <= 0)
                throw new IXRARIXException("Member's overall width must be greater than zero.");

            if (Depth <= 0)
                throw new IXRARIXException("Member's overall depth must be greater than zero.");

            if (Area <= 0)
                throw new IXRARIXException("Member's area must be greater than zero.");

            if (Iz <= 0)
                throw new IXRARIXException("Member's moment of inertia must be greater than zero.");

            if (Iy <= 0)
                throw new IXRARIXException("Member's moment of inertia must be greater than zero.");

            if (Rz <= 0)
                throw new IXRARIXException("Member's radius of gyration must be greater than zero.");

            if (Ry <= 0)
                throw new IXRARIXException("Member's radius of gyration must be greater than zero.");

            if (SzPlus <= 0)
                throw new IXRARIXException("Member's elastic section modulus must be greater than zero.");

            if (SzMinus <= 0)
                throw new IXRARIXException("Member's elastic section modulus must be greater than zero.");

            if (SyPlus <= 0)
                throw new IXRARIXException("Member's elastic section modulus must be greater than zero.");

            if (SyPlus <= 0)
                throw new IXRARIXException("Member's elastic section modulus must be greater than zero.");

            if (IxGeo <= 0)
                throw new IXRARIXException("Member's moment of inertia must be greater than zero.");

            if (IyGeo <= 0)
                throw new IXRARIXException("Member's moment of inertia must be greater than zero.");

            if (ZSecX <= 0)
                throw new IXRARIXException("Member's plastic section modulus must be greater than zero.");

            if (ZSecY <= 0)
                throw new IXRARIXException("Member's plastic section modulus must be greater than zero.");

            // Spacing is null for every shape except a double angle, so this check applies only
            // there.
            if (Spacing != null && Spacing < 0)
                throw new IXRARIXException("The Member's (double angle) spacing cannot be negative.");
        }

        #region Composition properties
        /// <summary></summary> 
        public ShapeType Type => m_ShapeType;

        /// <summary></summary> 
        public bool IsPipe => Shape is IPipe;
        /// <summary></summary> 
        public bool IsRound => Shape is ICircle;
        /// <summary></summary> 
        public bool IsAngle => Shape is IAngle;
        /// <summary></summary> 
        public bool IsDoubleAngle => Shape is IDoubleAngle;
        /// <summary></summary> 
        public bool IsTee => Shape is ITee;
        /// <summary></summary> 
        public bool IsIShape => Shape is I_IShape;
        /// <summary></summary> 
        public bool IsRectTube => Shape is IRectangularTube;
        /// <summary></summary> 
        public bool IsChannel => Shape is IChannel;
        /// <summary></summary> 
        public bool IsRectangle => Shape is IRectangle;
        /// <summary></summary> 
        public bool IsHP => (Shape as DB_IShape).Map(iShape => iShape?.SectionName.Contains("HP") == true);
        /// <summary></summary> 
        public bool IsRolledIShape => Shape is IRolledIShape;
        /// <summary></summary> 
        public bool IsVirtualJoistGirder => Shape is DB_VirtualJoistGirder;
        /// <summary>True if the shape (geometry only) is doubly symmetric.
        /// Composite sections are not doubly symmetric in this function.</summary> 
        public bool IsDoublySymmetric
        {
            get
            {
                // && binds tighter than ||, so only I-shapes must have matching top and bottom
                // moduli, within 0.001. Tubes, pipes, rectangles and circles count as doubly
                // symmetric without any test, and angles, double angles, tees and channels return
                // false.
                return IsIShape && (SzPlus).EqualsWithTolerance(SzMinus, 0.001) ||
                    IsRectTube || IsPipe || IsRectangle || IsRound;
            }
        }

        /// <summary></summary> 
        public bool IsOnlySinglySymmetric => IsChannel || IsTee;
        /// <summary></summary> 
        public bool IsTorsionallyOpen => !IsPipe && !IsRectTube && !IsRound;

        /// <summary>Returns True if the shape type might be used as a steel beam member for composite section design.</summary>
        public bool SupportsCompositeDesign => IsIShape || IsChannel || IsRectTube;
        /// <summary></summary> 
        public ICrossSectionProperties Shape => m_Shape;

        #endregion

        #region Section properties

        /// <summary></summary> 
        public double Depth => Shape.Depth;
        /// <summary></summary> 
        public double Width => Shape.Width;
        /// <summary></summary> 
        public double Area => Shape.Area;
        /// <summary></summary> 
        public double Iz => Shape.I1;
        /// <summary></summary> 
        public double Iy => Shape.I2;
        /// <summary></summary> 
        public double Rz => Shape.R1;
        /// <summary></summary> 
        public double Ry => Shape.R2;
        /// <summary></summary> 
        public double SzPlus => Shape.S1Minus;
        /// <summary></summary> 
        public double SzMinus => Shape.S1Plus;
        /// <summary></summary> 
        public double SzMinimum => Math.Min(Shape.S1Plus, Shape.S1Minus); // from MIN(S1p, S1m).
        /// <summary></summary> 
        public double SzCompression(bool positiveMoment) => positiveMoment ? SzPlus : SzMinus;
        /// <summary></summary> 
        public double SzTension(bool positiveMoment) => SzCompression(!positiveMoment);
        /// <summary></summary> 
        public double SyPlus => Shape.S2Plus;
        /// <summary></summary> 
        public double SyMinus => Shape.S2Minus;
        /// <summary></summary> 
        public double SyMinimum => Math.Min(Shape.S2Plus, Shape.S2Minus);

        /// <summary></summary>
        public double IxGeo => Shape.Ix;

        /// <summary></summary>
        public double IyGeo => Shape.Iy;

        /// <summary></summary>
        public double ZSecX => Shape.Zx;

        /// <summary></summary>
        public double ZSecY => Shape.Zy;

        /// <summary></summary>
        public double PrincipalAngle => Shape.PrincipalAngle;

        /// <summary></summary> 
        public IPoint3D PrincipalShearCenter => Shape.PrincipalShearCenter;

        /// <summary></summary> 
        public double J => Shape.J.Value;

        /// <summary></summary>
        public double ro => Shape.Ro.Value;

        /// <summary></summary>
        public double H => Shape.H.Value;

        /// <summary></summary> 
        public double? Cw => Shape.Cw;

        /// <summary></summary> 
        public double Tw => m_Tw;
        /// <summary></summary> 
        public double Tf => m_Tf;
        /// <summary></summary> 
        public double k => m_k;
        /// <summary></summary> 
        public double b_t => m_b_t;
        /// <summary></summary> 
        public double h_tw => m_h_tw;
        /// <summary></summary> 
        public double? Spacing => (Shape as IDoubleAngle)?.Spacing;

        #endregion

        #region Material properties

        /// <summary></summary> 
        public Steel Material => m_Material;
        /// <summary></summary> 
        public double E => Material.E;
        /// <summary></summary> 
        public double G => Material.G();
        /// <summary></summary> 
        public double Gamma => Material.Gamma;
        /// <summary></summary> 
        public double Fy => Material.Fy;
        /// <summary></summary> 
        public double E_Fy => m_EtoFyRatio;
        /// <summary></summary> 
        public double Sqrt_E_Fy => m_Sqrt_E_Fy;

        #endregion
    }
}
