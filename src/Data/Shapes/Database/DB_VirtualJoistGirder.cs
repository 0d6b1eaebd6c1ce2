/*
 * Represents a virtual joist girder in the shape database by pairing the section properties handed
 * to the base class with an I-shaped parametric outline and a chord angle leg length. The
 * constructor orders the principal moments so the larger comes first, sets every section modulus
 * from sx and sy, and then validates, throwing on failure. Default is a shared instance built once
 * from a fresh builder, and ToBuilder turns an instance back into a builder.
 */
#region Usings

using System;
using System.ComponentModel;
using IXRARIX.Data.Shapes.Database.Builders;
using IXRARIX.Data.Shapes.Parametric;
using IXRARIX.Core.Utility;

#endregion

namespace IXRARIX.Data.Shapes.Database
{
    [ShapeImage( "IShape.png", "IShape.png" )]
    [DisplayName( "Virtual Joist Girder" )]
    public class DB_VirtualJoistGirder : DB_BaseDesign, I_IShape, ICrossSectionProperties, IAnalysisBlob
    {
        private readonly IShape mParametricShape;
        /// <summary>
        /// Built on first access of Default and reused afterward; the default Lazy mode lets only
        /// one thread run the builder.
        /// </summary>
        private static readonly Lazy< DB_VirtualJoistGirder > mDefault = new Lazy< DB_VirtualJoistGirder >( () => (new DB_VirtualJoistGirderBuilder( )).ToVirtualJoistGirder().Item );

        protected override BaseParametricShape BaseShape => mParametricShape;
        public static DB_VirtualJoistGirder Default => mDefault.Value;

        /// <summary>
        /// One section modulus per axis serves both sides. A joist girder is designed elastically,
        /// so its elastic moduli also stand for Zx and Zy. Its chords are angles of the flange
        /// thickness, which is also taken for the web.
        /// </summary>
        public DB_VirtualJoistGirder(string name, bool isCustom, string database, string dbCategory, string defaultMaterial, double a, double ix, double iy, double j,
            double sx, double sy, double flangeWidth, double depth, double cw, double flangeThickness, double angleLegLength)
            : base(name, isCustom, database, dbCategory, defaultMaterial, a, Math.Max(ix, iy), Math.Min(ix, iy), j, iy > ix ? Math.PI / 2 : 0, cw, 0, 0, ix, iy, sx, sy)
        {
            mParametricShape = new IShape(depth, flangeWidth, flangeThickness, flangeThickness);
            AngleLegLength = angleLegLength;
            SxPlus = SxMinus = sx;
            SyPlus = SyMinus = sy;
            // S1 takes the modulus of the axis with the larger moment of inertia, with ties going
            // to x. For example, ix 100 and iy 40 give S1 = sx and S2 = sy, while ix 100 and iy
            // 120 give S1 = sy, matching the PI/2 angle passed to the base.
            S1Plus = S1Minus = ix >= iy ? sx : sy;
            S2Plus = S2Minus = ix >= iy ? sy : sx;

            // Runs last because IsValid reads mParametricShape and AngleLegLength; throwing here
            // keeps an invalid girder from ever being returned.
            var error = IsValid( );
            if( error != null )
                throw new IXRARIXException( error );
        }

        public override DB_BaseBuilder ToBuilder()
        {
            return (new DB_VirtualJoistGirderBuilder( this ));
        }

        public double WebThickness    => mParametricShape.WebThickness;
        public double FlangeThickness => mParametricShape.FlangeThickness;

        public double? Wno  => null;
        public double? SwMax => null;

        public double Kdes => mParametricShape.FlangeThickness;

        /// <summary>
        ///     The h/tw ratio.
        /// </summary>
        public double h_tw => AngleLegLength / WebThickness;

        public double AngleLegLength { get; }

        public override double SxPlus { get; }

        public override double SxMinus { get; }

        public override double SyPlus { get; }

        public override double SyMinus { get; }

        public override double S1Plus { get; }

        public override double S1Minus { get; }

        public override double S2Plus { get; }

        public override double S2Minus { get; }

        /// <summary>
        /// Checks run in order: base data, then the parametric outline, then the angle leg. The
        /// first error found is returned, and null means valid.
        /// </summary>
        public override string IsValid()
        {
            var ret = base.IsValid( );

            if ( ret == null )
            {
                ret = mParametricShape.ValidateDimensions( );

                // The angle leg is checked only after the base and outline pass, so callers see
                // just one message at a time.
                if ( ret == null && AngleLegLength <= 0.0 )
                    return "Chord Angle Length must be greater than zero";
            }

            return ret;
        }

        public override bool IsSameShape( DB_Base shape )
        {
            if ( !base.IsSameShape( shape ) )
                return false;

            // A shape that passes the base comparison but is of another type still returns false
            // here, before any girder field is read.
            if ( !( shape is DB_VirtualJoistGirder joistGirder ) )
                return false;

            if ( !DoubleUtility.Equals( AngleLegLength, joistGirder.AngleLegLength ) )
                return false;

            return mParametricShape.IsSameShape( joistGirder.mParametricShape );
        }
    }
}
