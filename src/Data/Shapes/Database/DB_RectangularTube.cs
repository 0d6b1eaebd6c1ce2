/*
 * Describes a rolled rectangular tube from published section properties. The constructor passes
 * area, J, Ix, Iy, Zx, Zy and Cw straight to the base, with I1 and I2 as the larger and smaller of
 * Ix and Iy and a principal angle chosen by which one is larger. The outline is a RolledTubeShape
 * built from depth, width, thickness and both fillets, and Thickness and the fillet properties
 * read back from it. C, B_t and Ht_t are kept as given. IsValid checks the base, then the outline,
 * then those three values, and the constructor throws on the first error.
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
    [ShapeImage("RolledTubeShape.png", "RolledTubeShape.png")]
    [DisplayName("Rectangular Tube")]
    public class DB_RectangularTube : DB_BaseDesign, IRolledRectangularTube, IRectangularTube, ICrossSectionProperties, IAnalysisBlob
    {
        private readonly RolledTubeShape mParametricShape;

        protected override BaseParametricShape BaseShape
        {
            get { return mParametricShape; }
        }

        public static DB_RectangularTube Default
        {
            get { return mDefault.Value; }
        }

        public DB_RectangularTube(string name, bool isCustom, string database, string dbCategory, string defaultMaterial, double a, double ix, double iy, double j, double sa1, double sa2,
            double width, double depth, double? cw, double zx, double zy, double thickness, double c, double b_t, double ht_t, double insideFillet, double outsideFillet)
            : base(name, isCustom, database, dbCategory, defaultMaterial, a, Math.Max(ix, iy), Math.Min(ix, iy), j, iy > ix ? Math.PI/2 : 0, cw, sa1, sa2, ix, iy, zx, zy)
        {
            // RolledTubeShape takes depth before width, the reverse of this constructor's
            // parameter order.
            mParametricShape = new RolledTubeShape(depth, width, thickness, insideFillet, outsideFillet);
            mC = c;
            mBt = b_t;
            mHtt = ht_t;

            string error = IsValid();
            if(error != null)
                throw new IXRARIXException(error);
        }

        public override DB_BaseBuilder ToBuilder()
        {
            return new DB_RectangleTubeBuilder(this);
        }

        /// <summary>
        /// Uses the same rule the constructor used for the base principal angle: π/2 when Iy
        /// exceeds Ix, otherwise 0.
        /// </summary>
        public override double PrincipalAngle
        {
            get { return Iy > Ix ? Math.PI/2 : 0; }
        }

        public double Thickness
        {
            get { return mParametricShape.Thickness; }
        }

        public double C
        {
            get { return mC; }
        }

        public double B_t
        {
            get { return mBt; }
        }

        public double Ht_t
        {
            get { return mHtt; }
        }

        public double InsideFillet
        {
            get { return mParametricShape.InsideFillet; }
        }

        public double OutsideFillet
        {
            get { return mParametricShape.OutsideFillet; }
        }

        /// <summary>
        /// Returns the first failure found. Zero counts as invalid for B_t, Ht_t and C, and these
        /// three are checked only when the base and outline checks pass.
        /// </summary>
        public override string IsValid()
        {
            string error = base.IsValid();
            if(error == null)
            {
                error = mParametricShape.ValidateDimensions();
                if(error == null)
                {
                    if(B_t<= 0)
                        return "B_t must be positive";
                    if(Ht_t <= 0)
                        return "Ht_t must be positive";
                    if(C <= 0)
                        return "C must be positive";
                }
            }
            return error;
        }

        public override bool IsSameShape(DB_Base shape)
        {
            if(!base.IsSameShape(shape))
                return false;

            var other = shape as DB_RectangularTube;
            if(other == null)
                return false;

            // C, B_t and Ht_t are compared within DoubleUtility's tolerance, while the outline
            // comparison covers the dimensions and fillets.
            if(!DoubleUtility.Equals(C, other.C))
                return false;

            if(!DoubleUtility.Equals(B_t, other.B_t))
                return false;

            if(!DoubleUtility.Equals(Ht_t, other.Ht_t))
                return false;

            if(!mParametricShape.IsSameShape(other.mParametricShape))
                return false;

            return true;
        }

        private static readonly Lazy<DB_RectangularTube> mDefault;
        private readonly double mC;
        private readonly double mBt;
        private readonly double mHtt;

        static DB_RectangularTube()
        {
            // Built on the first read of Default from the builder's values; if those values fail
            // IsValid, that first read throws.
            mDefault = new Lazy<DB_RectangularTube>(() => new DB_RectangleTubeBuilder().ToRectangularTube().Item);
        }
    }
}
