/*
 * Describes a solid rectangular section from its width and depth. The constructor hands the base
 * an area of depth × width, zeros for the inertia and modulus slots, and the given J. It then
 * builds the outline as a RectangleShape and computes Ix, Iy, Zx and Zy itself, and the overrides
 * return those values. Validation runs the base checks and then the outline's dimension check, and
 * a failing constructor throws IXRARIXException. Default is built once, lazily, by a
 * DB_RectangleBuilder, and ToBuilder hands an instance to a new builder.
 */
using System;
using System.ComponentModel;
using IXRARIX.Data.Shapes.Database.Builders;
using IXRARIX.Data.Shapes.Parametric;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Core;
using IXRARIX.Data.Shapes.Database;
using System.Drawing;

namespace IXRARIX.Data.Shapes.Database
{
    [DisplayName("Rectangle")]
    [ShapeImage("RectangleShape.png", "RectangleShape.png")]
    public class DB_Rectangle : DB_BaseDesign, IRectangle, ICrossSectionProperties, IAnalysisBlob
    {
        private readonly RectangleShape mParametricShape;

        protected override BaseParametricShape BaseShape
        {
            get { return mParametricShape; }
        }

        public static DB_Rectangle Default
        {
            get { return mDefault.Value; }
        }

        public DB_Rectangle(string name, bool isCustom, string database, string dbCategory, string defaultMaterial, double actualWidth, double actualDepth, double j, double? cw, double sa1, double sa2)
            : base(name, isCustom,  database, dbCategory, defaultMaterial, actualDepth * actualWidth, 0, 0, j, 0, cw, sa1, sa2, 0,0,0,0)
        {
            mParametricShape = new RectangleShape(actualDepth, actualWidth);
            // Second moments of area of a solid rectangle, b·h³/12 about each axis: width 2 and
            // depth 4 give Ix = 2·64/12 ≈ 10.67 and Iy = 4·8/12 ≈ 2.67.
            mIx = Width * Depth * Depth * Depth / 12;
            mIy = Depth * Width * Width * Width / 12;
            // Plastic moduli of a solid rectangle, b·h²/4: the same 2 × 4 section gives Zx =
            // 2·16/4 = 8 and Zy = 4·4/4 = 4.
            mZx = Width * Depth * Depth / 4;
            mZy = Depth * Width * Width / 4;

            // Calls the private check rather than the virtual IsValid, because a subclass override
            // would run before that subclass has set its own fields. DB_SCL would then see Cv as 0
            // and DB_SawnLumber would see nominal sizes of 0, and both would throw. Each subclass
            // runs its full IsValid at the end of its own constructor.
            string error = RectangleIsValid();
            if(error != null)
                throw new IXRARIXException(error);
        }

        /// <summary>
        /// A rectangle from its shear areas and dimensions alone; J is that of the solid rectangle.
        /// </summary>
        protected DB_Rectangle(string name, bool isCustom, string database, string dbCategory, string defaultMaterial, double sa1, double sa2, double depth, double width)
            : this(name, isCustom, database, dbCategory, defaultMaterial, width, depth, new RectangleShape(depth, width).J ?? 0, null, sa1, sa2)
        {
        }

        public override DB_BaseBuilder ToBuilder()
        {
            return new DB_RectangleBuilder(this);
        }

        public bool IsSquare
        {
            get { return DoubleUtility.Equals(Depth, Width); }
        }

        public override double I1
        {
            get { return Math.Max(Ix, Iy); }
        }

        public override double I2
        {
            get { return Math.Min(Ix, Iy); }
        }

        public override double PrincipalAngle
        {
            // Gives a quarter turn when the y axis is the stronger one, as when width exceeds
            // depth; equal values give 0.
            get { return Iy > Ix ? Math.PI/2 : 0;  }
        }

        public override double Ix
        {
            get { return mIx; }
        }

        public override double Iy
        {
            get { return mIy; }
        }

        public override double Zx
        {
            get { return mZx; }
        }

        public override double Zy
        {
            get { return mZy; }
        }

        private string RectangleIsValid()
        {
            // Returns the first error found, so a base failure hides any outline error.
            return base.IsValid() ?? mParametricShape.ValidateDimensions();
        }

        public override string IsValid()
        {
            return RectangleIsValid();
        }

        public override bool IsSameShape(DB_Base shape)
        {
            if(!base.IsSameShape(shape))
                return false;

            var other = shape as DB_Rectangle;
            if(other == null)
                return false;

            if(!mParametricShape.IsSameShape(other.mParametricShape))
                return false;

            return true;
        }

        private static readonly Lazy<DB_Rectangle> mDefault;
        private readonly double mIx;
        private readonly double mIy;
        private readonly double mZx;
        private readonly double mZy;

        static DB_Rectangle()
        {
            // Built on the first read of Default from the values of a DB_RectangleBuilder.
            mDefault = new Lazy<DB_Rectangle>(() => new DB_RectangleBuilder().ToRectangle().Item);
        }
    }
}
