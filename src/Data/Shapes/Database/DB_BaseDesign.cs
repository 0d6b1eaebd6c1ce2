/*
 * Extends a database shape with design properties (width, depth, Ix, Iy, Zx, Zy, radii of gyration
 * and shear-center values), taking its geometry from a parametric BaseShape that each derived type
 * supplies. One constructor stores the given property values. The other stores only identity and
 * shear areas and sets a flag, so that Area, I1, I2, J, Ix, Iy, Zx and Zy are read from BaseShape
 * instead. Section moduli are never stored: on first read they are scaled from BaseShape's moduli
 * and cached. Outlines and holes pass straight through to BaseShape.
 */
using System;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Shapes.Parametric;

using Debugging = IXRARIX.Core.Utility.Debugging;

namespace IXRARIX.Data.Shapes.Database
{
    public abstract class DB_BaseDesign : DB_Base, ICrossSectionProperties, IParametricBase
    {
        /// <summary>
        /// Created in the constructor but evaluated only on the first read of a section modulus. As
        /// a result, BaseShape is not touched during construction, when a derived type may not yet
        /// have set it up.
        /// </summary>
        private readonly Lazy<Mods> mMods;
        private readonly double mIx, mIy;
        private readonly double mZx, mZy;

        /// <summary>
        /// Passes zeros for the four base section moduli. This class overrides S1Plus through
        /// S2Minus, so those stored zeros are not read through those properties.
        /// </summary>
        protected DB_BaseDesign(string name,
            bool isCustom, string database, string dbCategory, string defaultMaterial, double area, double i1, double i2, double j, double principalAngle, double? cw, double sa1, double sa2,
            double ix, double iy, double zx, double zy)
            : base(name, isCustom, database, dbCategory,
                defaultMaterial, area, i1, i2, j, principalAngle, cw, 0, 0, 0, 0, sa1, sa2)
        {
            mIx = ix;
            mIy = iy;
            mZx = zx;
            mZy = zy;

            // Default Lazy mode: the first read runs CalculateSectionModuli once and caches the
            // result. If Mods throws, later reads rethrow the same exception.
            mMods = new Lazy<Mods>(CalculateSectionModuli);
        }

        /// <summary>
        /// A shape made from its dimensions alone: its section properties come from BaseShape.
        /// </summary>
        protected DB_BaseDesign(string name, bool isCustom, string database, string dbCategory, string defaultMaterial, double sa1, double sa2, double depth)
            : this(name, isCustom, database, dbCategory, defaultMaterial, 0, 0, 0, 0, 0, null, sa1, sa2, 0, 0, 0, 0)
        {
            // Every stored numeric value is zero here, so the flagged overrides below switch to
            // BaseShape. Width and Depth come from BaseShape in both cases.
            mFromShape = true;
        }

        private readonly bool mFromShape;
        /// <summary>
        /// In the dimensions-only case, Area returns BaseShape.Area, so the base IsValid and
        /// IsSameShape checks see the parametric values.
        /// </summary>
        public override double Area { get { return mFromShape ? BaseShape.Area : base.Area; } }
        public override double I1 { get { return mFromShape ? BaseShape.I1 : base.I1; } }
        public override double I2 { get { return mFromShape ? BaseShape.I2 : base.I2; } }
        public override double? J { get { return mFromShape ? BaseShape.J : base.J; } }

        /// <summary>
        /// Scales each BaseShape modulus by this shape's inertia over BaseShape's inertia about the
        /// same axis. Example: BaseShape SxPlus 10 and Ix 100, with this shape's Ix 110, give
        /// SxPlus 11. In the dimensions-only case the ratio is 1, so the moduli equal BaseShape's.
        /// </summary>
        private Mods CalculateSectionModuli()
        {
            return new Mods(BaseShape.SxPlus*Ix / BaseShape.Ix, BaseShape.SxMinus*Ix/BaseShape.Ix,
                BaseShape.SyPlus*Iy/BaseShape.Iy, BaseShape.SyMinus*Iy/BaseShape.Iy,
                BaseShape.S1Plus*I1/BaseShape.I1, BaseShape.S1Minus*I1/BaseShape.I1,
                BaseShape.S2Plus*I2/BaseShape.I2, BaseShape.S2Minus*I2/BaseShape.I2);
        }

        protected abstract BaseParametricShape BaseShape { get; }

        /// <summary>
        /// Hands out BaseShape.Clone() rather than BaseShape itself.
        /// </summary>
        public BaseParametricShape CloneAsParametric() { return BaseShape.Clone(); }

        #region ICrossSectionProperties members

        public double Width { get { return BaseShape.Width; } }
        public double Depth { get { return BaseShape.Depth; } }
        public virtual double Ix { get { return mFromShape ? BaseShape.Ix : mIx; } }
        public virtual double Iy { get { return mFromShape ? BaseShape.Iy : mIy; } }
        /// <summary>
        /// Ixy, the centroid at half width and half depth, and the zero shear-center offsets are
        /// defaults that derived types may override.
        /// </summary>
        public virtual double Ixy { get { return 0; } }
        public virtual double CentroidX { get { return Width/2; } }
        public virtual double CentroidY { get { return Depth / 2; } }
        public virtual double Zx { get { return mFromShape ? BaseShape.Zx : mZx; } }
        public virtual double Zy { get { return mFromShape ? BaseShape.Zy : mZy; } }
        public virtual double? ShearCenterX { get { return 0; } }
        public virtual double? ShearCenterY { get { return 0; } }

        /// <summary>
        /// Reading any of these forces the lazy calculation, so a non-positive scaled modulus
        /// throws here rather than at construction.
        /// </summary>
        public virtual double SxPlus { get { return mMods.Value.Sxp; } }
        public virtual double SxMinus { get { return mMods.Value.Sxm; } }
        public virtual double SyPlus { get { return mMods.Value.Syp; } }
        public virtual double SyMinus { get { return mMods.Value.Sym; } }
        public override double S1Plus { get { return mMods.Value.S1p; } }
        public override double S1Minus { get { return mMods.Value.S1m; } }
        public override double S2Plus { get { return mMods.Value.S2p; } }
        public override double S2Minus { get { return mMods.Value.S2m; } }

        public double Ip { get { return Ix + Iy; } }
        /// <summary>
        /// Radius of gyration about the shear center, sqrt((Ix + Iy + A(x0² + y0²)) / A), with a
        /// null offset taken as 0. Example: Ix 100, Iy 44, Area 4 and zero offsets give sqrt(36) =
        /// 6.
        /// </summary>
        public double? Ro { get { return Math.Sqrt((Ix + Iy + Area*(Math.Pow(ShearCenterX??0, 2) + Math.Pow(ShearCenterY??0, 2))) / Area); } }
        public double Rx { get { return Math.Sqrt(Ix/Area); } }
        public double Ry { get { return Math.Sqrt(Iy/Area); } }

        public double R1 { get { return Math.Sqrt(I1 / Area); } }

        public double R2 { get { return Math.Sqrt(I2 / Area); } }

        public double? H
        {
            get
            {
                // A null shear-center offset makes H null through lifted arithmetic, whereas Ro
                // treats a null offset as 0. With both offsets 0, H is 1.
                double? initialTerm = ((ShearCenterX * ShearCenterX) + (ShearCenterY * ShearCenterY)) / (Ro * Ro);
                return 1 - initialTerm;
            }
        }

        public Core.Interfaces.IPoint3D PrincipalShearCenter
        {
            get
            {
                Core.Geometry.Point3D pt = new Core.Geometry.Point3D(ShearCenterX ?? 0, ShearCenterY ?? 0);
                // Rotates the shear center by minus PrincipalAngle about global Z. The default
                // zero offsets stay at the origin.
                pt.RotateAbout(null, - PrincipalAngle, Core.Geometry.Vector3D.GlobalZ);
                return pt;
            }
        }

        #endregion ICrossSectionProperties members


        /// <summary>
        /// Holds the eight scaled moduli. The constructor rejects any value that is zero or
        /// negative with an IXRARIXException.
        /// </summary>
        private class Mods
        {
            private readonly double mSxp, mSxm, mSyp, mSym;
            private readonly double mS1p, mS1m, mS2p, mS2m;

            public Mods(double sxp, double sxm, double syp, double sym, double s1p, double s1m, double s2p, double s2m)
            {
                if (sxp <= 0)
                    throw new IXRARIXException("SxPlus must be positive");
                if (sxm <= 0)
                    throw new IXRARIXException("SxMinus must be positive");
                if (syp <= 0)
                    throw new IXRARIXException("SyPlus must be positive");
                if (sym <= 0)
                    throw new IXRARIXException("Syminus must be positive");
                if (s1p <= 0)
                    throw new IXRARIXException("S1Plus must be positive");
                if (s1m <= 0)
                    throw new IXRARIXException("S1Minus must be positive");
                if (s2p <= 0)
                    throw new IXRARIXException("S2Plus must be positive");
                if (s2m <= 0)
                    throw new IXRARIXException("S2Minus must be positive");

                mSxp = sxp;
                mSxm = sxm;
                mSyp = syp;
                mSym = sym;
                mS1p = s1p;
                mS1m = s1m;
                mS2p = s2p;
                mS2m = s2m;
            }

            public double Sxp { get { return mSxp; } }
            public double Sxm { get { return mSxm; } }
            public double Syp { get { return mSyp; } }
            public double Sym { get { return mSym; } }
            public double S1p { get { return mS1p; } }
            public double S1m { get { return mS1m; } }
            public double S2p { get { return mS2p; } }
            public double S2m { get { return mS2m; } }
        }

        public override string IsValid()
        {
            // Base checks run first and their message takes precedence. Only a shape that passes
            // them reaches the design checks, which also stop at the first failure.
            string stat = base.IsValid();
            if (stat != null)
                return stat;

            if (Ix <= 0)
                return "Ix must be positive";

            if (Iy <= 0)
                return "Iy must be positive";

            if (Width <= 0)
                return "Width must be positive";

            if (Depth <= 0)
                return "Depth must be positive";

            if (CentroidX <= 0)
                return "CentroidX must be positive";

            if (CentroidY <= 0)
                return "CentroidY must be positive";

            if (Ro != null && Ro <= 0)
                return "ro must be positive";

            if (Zx <= 0)
                return "Zx must be positive";

            if (Zy <= 0)
                return "Zy must be positive";

            // With the default zero offsets this passes; it fails only when a derived type returns
            // null for an offset.
            if (ShearCenterX == null || ShearCenterY == null)
                return "Shear center must be defined";

            return null;
        }

        public override bool IsSameShape(DB_Base shape)
        {
            // The base comparison covers identity and the S1 and S2 moduli. A DB_Base that is not
            // a DB_BaseDesign then fails here, even if all of those match.
            if (!base.IsSameShape(shape))
                return false;

            if (!(shape is DB_BaseDesign db))
                return false;

            if (!DoubleUtility.Equals(Ix, db.Ix))
                return false;

            if (!DoubleUtility.Equals(Iy, db.Iy))
                return false;

            // The moduli read the lazy cache, so a comparison can trigger the modulus calculation
            // on either shape.
            if (!DoubleUtility.Equals(SxPlus, db.SxPlus))
                return false;

            if (!DoubleUtility.Equals(SxMinus, db.SxMinus))
                return false;

            if (!DoubleUtility.Equals(SyPlus, db.SyPlus))
                return false;

            if (!DoubleUtility.Equals(SyMinus, db.SyMinus))
                return false;

            if (!DoubleUtility.Equals(ShearCenterX, db.ShearCenterX))
                return false;

            if (!DoubleUtility.Equals(ShearCenterY, db.ShearCenterY))
                return false;

            if (!DoubleUtility.Equals(Ixy, db.Ixy))
                return false;

            if (!DoubleUtility.Equals(Width, db.Width))
                return false;

            if (!DoubleUtility.Equals(Depth, db.Depth))
                return false;

            if (!DoubleUtility.Equals(CentroidX, db.CentroidX))
                return false;

            if (!DoubleUtility.Equals(CentroidY, db.CentroidY))
                return false;

            if (!DoubleUtility.Equals(Zx, db.Zx))
                return false;

            if (!DoubleUtility.Equals(Zy, db.Zy))
                return false;

            return true;
        }

        public override int Outlines
        {
            // Geometry members pass the same index to BaseShape, so the valid index ranges are
            // whatever BaseShape accepts.
            get { return BaseShape.Outlines; }
        }

        public override System.Collections.Generic.IEnumerable<Core.Geometry.IArc2D> Outline(int partNumber)
        {
            return BaseShape.Outline(partNumber);
        }

        public override IPolygon3D OutlinePolygon(int partNumber)
        {
            return BaseShape.OutlinePolygon(partNumber);
        }

        public override int Holes
        {
            get { return BaseShape.Holes; }
        }

        public override System.Collections.Generic.IEnumerable<Core.Geometry.IArc2D> Hole(int partNumber)
        {
            return BaseShape.Hole(partNumber);
        }

        public override IPolygon3D HolePolygon(int holeNumber)
        {
            return BaseShape.HolePolygon(holeNumber);
        }
    }
}
