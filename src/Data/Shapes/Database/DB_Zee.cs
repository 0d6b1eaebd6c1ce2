/*
 * Describes a rolled zee, whose principal axes may be inclined. The constructor takes Ix, Iy, I2
 * and the principal angle as published and derives I1 from Ix + Iy = I1 + I2, so Ix 10, Iy 2 and
 * I2 1 give I1 = 11. Ixy is recovered from those values. The outline is a RolledZeeShape built
 * from depth, an overall width of two flange widths less one thickness, one thickness shared by
 * web and flange, and two fillets. Validation adds a Kdes check after the base and outline checks.
 */
using System;
using System.ComponentModel;
using IXRARIX.Data.Shapes.Database.Builders;
using IXRARIX.Data.Shapes.Parametric;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Core;
using IXRARIX.Data.Shapes.Database;

namespace IXRARIX.Data.Shapes.Database
{
    [DisplayName("Zee")]
    [ShapeImage("RolledZeeShape.png", "RolledZeeShape.png")]
    public class DB_Zee : DB_BaseDesign, IRolledZee, IZee, ICrossSectionProperties, IAnalysisBlob
    {
        private readonly RolledZeeShape mParametricShape;

        protected override BaseParametricShape BaseShape
        {
            get { return mParametricShape; }
        }

        public static DB_Zee Default
        {
            get { return mDefault.Value; }
        }

        public override DB_BaseBuilder ToBuilder()
        {
            return new DB_ZeeBuilder(this);
        }


        public double FlangeThickness
        {
            get { return mParametricShape.FlangeThickness; }
        }

        public double WebThickness
        {
            get { return mParametricShape.WebThickness; }
        }

        public double FlangeWidth
        {
            get { return mParametricShape.FlangeWidth; }
        }

        public double Kdes
        {
            get { return mKdes; }
        }

        public double CenterFillet
        {
            get { return mParametricShape.CenterFillet; }
        }

        public double EdgeFillet
        {
            get { return mParametricShape.EdgeFillet; }
        }

        public override double Ixy
        {
            get
            {
                // Solves the rotated-axis relation I1 = (Ix+Iy)/2 + (Ix−Iy)/2·cos2θ − Ixy·sin2θ
                // for Ixy at the principal angle θ. With Ix 10, Iy 2, I1 11, cos2θ 0.8 and sin2θ
                // 0.6, this gives (6 + 3.2 − 11)/0.6 = −3.
                return ((Ix + Iy) / 2 + (Ix - Iy) / 2 * Math.Cos(2 * PrincipalAngle) - I1) / Math.Sin(2 * PrincipalAngle);
            }
        }

        public override string IsValid()
        {
            string error = base.IsValid();
            if(error == null)
            {
                error = mParametricShape.ValidateDimensions();
                // Kdes may equal the flange thickness but may not be less than it.
                if(error == null && Kdes < mParametricShape.FlangeThickness)
                    return "Kdes cannot be less than thickness";
            }
            return error;
        }

        public override bool IsSameShape(DB_Base shape)
        {
            if(!base.IsSameShape(shape))
                return false;

            var other = shape as DB_Zee;
            if(other == null)
                return false;

            if(!DoubleUtility.Equals(Kdes, other.Kdes))
                return false;

            if(!mParametricShape.IsSameShape(other.mParametricShape))
                return false;

            return true;
        }

        /// <summary>
        /// A library zee: its published section properties and the dimensions of its outline. I1
        /// follows from Ix + Iy = I1 + I2; the outline is made as CalculateProperties makes it.
        /// </summary>
        public DB_Zee(string name, bool isCustom, string database, string dbCategory, string defaultMaterial, double a, double ix, double iy, double j, double sa1, double sa2, double i2,
            double depth, double cw, double principalAngle, double zx, double zy, double thickness, double kdes, double flangeWidth, double centerFillet, double edgeFillet)
            : base(name, isCustom, database, dbCategory, defaultMaterial, a, ix + iy - i2, i2, j, principalAngle, cw, sa1, sa2, ix, iy, zx, zy)
        {
            // The overall width is twice the flange width less one thickness, so a flange width of
            // 3 and a thickness of 0.25 give 5.75. The edge fillet is passed before the centre
            // fillet.
            mParametricShape = new RolledZeeShape(depth, flangeWidth * 2 - thickness, thickness, thickness, edgeFillet, centerFillet);
            mKdes = kdes;

            string error = IsValid();
            if(error != null)
                throw new IXRARIXException(error);
        }

        private static readonly Lazy<DB_Zee> mDefault;
        private readonly double mKdes;

        static DB_Zee()
        {
            // Built once, on the first read of Default, from the values of a DB_ZeeBuilder.
            mDefault = new Lazy<DB_Zee>(() => new DB_ZeeBuilder().ToZee().Item);
        }
    }
}
