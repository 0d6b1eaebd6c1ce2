/*
 * Describes a rolled tee from published section properties. Area, Ix, Iy, J, Cw, Zx, Zy and the
 * shear areas go to the base, with I1 and I2 taken as the larger and smaller of Ix and Iy and the
 * principal angle set by which one is larger. The outline is a RolledTeeShape holding depth,
 * width, the top and bottom web thicknesses, the centre and edge flange thicknesses and three
 * fillets, and most dimension properties read from it. CentroidY, the average flange thickness and
 * Kdes are kept beside the outline. The shear center is derived from depth, centroid and flange
 * centre thickness.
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
    [DisplayName("Tee")]
    [ShapeImage("RolledTeeShape.png", "RolledTeeShape.png")]
    public class DB_Tee : DB_BaseDesign, IRolledTee, ITee, ICrossSectionProperties, IAnalysisBlob
    {
        private readonly RolledTeeShape mParametricShape;

        protected override BaseParametricShape BaseShape
        {
            get { return mParametricShape; }
        }

        public static DB_Tee Default
        {
            get { return mDefault.Value; }
        }

        /// <summary>
        /// A library tee: its published section properties and the dimensions of its outline.
        /// </summary>
        public DB_Tee(string name, bool isCustom, string database, string dbCategory, string defaultMaterial, double a, double ix, double iy, double j, double sa1, double sa2,
            double width, double depth, double centroidY, double cw, double zx, double zy, double kdes, double flangeThickness, double flangeCenterThickness, double flangeEdgeThickness,
            double topWebThickness, double bottomWebThickness, double centerFillet, double flangeFillet, double webFillet)
            : base(name, isCustom, database, dbCategory, defaultMaterial, a, Math.Max(ix, iy), Math.Min(ix, iy), j, iy > ix ? Math.PI / 2 : 0, cw, sa1, sa2, ix, iy, zx, zy)
        {
            // RolledTeeShape takes depth before width. The flangeThickness and kdes values do not
            // go into the outline: the average flange thickness is stored apart and later checked
            // against the outline's centre and edge thicknesses.
            mParametricShape = new RolledTeeShape(depth, width, topWebThickness, bottomWebThickness, flangeCenterThickness, flangeEdgeThickness, centerFillet, flangeFillet, webFillet);
            mCentroidY = centroidY;
            mFlangeThickness = flangeThickness;
            mKdes = kdes;

            string error = IsValid();
            if (error != null)
                throw new IXRARIXException(error);
        }

        public override DB_BaseBuilder ToBuilder()
        {
            return new DB_TeeBuilder(this);
        }

        public override double PrincipalAngle
        {
            get { return Iy > Ix ? Math.PI/2 : 0; }
        }

        public override double CentroidY
        {
            get { return mCentroidY; }
        }

        public override double? ShearCenterY
        {
            // Depth less the centroid value less half the flange centre thickness: depth 10,
            // CentroidY 7 and a flange centre thickness of 1 give 10 − 7 − 0.5 = 2.5.
            get { return Depth - CentroidY - mParametricShape.FlangeCenterThickness / 2; }
        }

        public double FlangeThickness
        {
            get { return mFlangeThickness; }
        }

        public double WebThickness
        {
            get { return mParametricShape.WebThickness; }
        }

        public double FlangeCenterThickness
        {
            get { return mParametricShape.FlangeCenterThickness; }
        }

        public double FlangeEdgeThickness
        {
            get { return mParametricShape.FlangeEdgeThickness; }
        }

        public double TopWebThickness
        {
            get { return mParametricShape.TopWebThickness; }
        }

        public double BottomWebThickness
        {
            get { return mParametricShape.BottomWebThickness; }
        }

        public double CenterFillet
        {
            get { return mParametricShape.CenterFillet; }
        }

        public double FlangeFillet
        {
            get { return mParametricShape.FlangeFillet; }
        }

        public double WebFillet
        {
            get { return mParametricShape.WebFillet; }
        }

        public double Kdes
        {
            get { return mKdes; }
        }

        public override string IsValid()
        {
            string error = base.IsValid();
            if(error == null)
            {
                error = mParametricShape.ValidateDimensions();
                if(error == null)
                {
                    // Kdes is compared with the flange centre thickness, not with the edge
                    // thickness.
                    if(Kdes < FlangeCenterThickness)
                        return "Kdes canot be less than flange thickness";

                    // The stored average must lie between the two outline thicknesses, widened by
                    // DoubleUtility.Tolerance on each side: a centre of 0.8 and an edge of 0.6
                    // accept 0.7 and reject 0.9.
                    double maxFlangeThickness = Math.Max(mParametricShape.FlangeCenterThickness, mParametricShape.FlangeEdgeThickness);
                    double minFlangeThickness = Math.Min(mParametricShape.FlangeCenterThickness, mParametricShape.FlangeEdgeThickness);

                    if (FlangeThickness > (maxFlangeThickness + DoubleUtility.Tolerance) ||
                        FlangeThickness < (minFlangeThickness - DoubleUtility.Tolerance))
                        return "Average flange thickness must be between max and min thickness values";
                }
            }
            return error;
        }

        public override bool IsSameShape(DB_Base shape)
        {
            if(!base.IsSameShape(shape))
                return false;

            var other = shape as DB_Tee;
            if(other == null)
                return false;

            // The average flange thickness and Kdes are compared within tolerance before the
            // outline comparison.
            if(!DoubleUtility.Equals(FlangeThickness, other.FlangeThickness))
                return false;

            if(!DoubleUtility.Equals(Kdes, other.Kdes))
                return false;

            if(!mParametricShape.IsSameShape(other.mParametricShape))
                return false;

            return true;
        }

        private static readonly Lazy<DB_Tee> mDefault;
        private readonly double mCentroidY;
        private readonly double mFlangeThickness;
        private readonly double mKdes;

        static DB_Tee()
        {
            // Built once, on the first read of Default, from the values of a DB_TeeBuilder.
            mDefault = new Lazy<DB_Tee>(() => new DB_TeeBuilder().ToTee().Item);
        }
    }
}
