/*
 * Holds a seismic force resisting system's response coefficient R, deflection factor Cd, three
 * overstrength and three redundancy factors, and two irregularity flags as an immutable object,
 * with a mutable nested Builder for editing and binary storage. The constructor copies both factor
 * lists and asserts that each has three entries and that a Type 5 irregularity is never set
 * without the general irregularity flag. The With methods and Builder.ToImmutable all create
 * instances through that constructor, so they share its checks. IsValid returns the first rule
 * that fails as a message, or null. The Builder splits each list into X, Y and Z properties and
 * keeps the two flags consistent through its setter.
 */
using System;
using System.Linq;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Core.Units;
using DUA = IXRARIX.Core.Utility.DoubleUtility;

using IXRARIX.Data.Load.Building_Codes.ASCE7;

namespace IXRARIX.Data.Load.ASCE7
{
    /// <summary>
    /// Represents the seismic force resisting system information in Section 12.2 - 12.3
    /// </summary>
    [DisplayName( "Seismic Force Resisting System" )]
    public class SFRSInfo : IASCE7Data
    {
        /// <summary>
        /// Shared starting values: no irregularity, R and Cd of 3.25, and every factor 1. The
        /// parameterless Builder copies from this instance.
        /// </summary>
        public static SFRSInfo Default => defaultInfo;
        private static readonly SFRSInfo defaultInfo;

        private readonly bool mHasStructuralIrregularity;
        private readonly bool mType5Irregularity;

        private readonly double mR;
        private readonly double mCd;

        private readonly IReadOnlyList<double> mOmega;
        private readonly IReadOnlyList<double> mRho;

        static SFRSInfo() => defaultInfo = new SFRSInfo( false, false, 3.25, 3.25, new double[] { 1, 1, 1 }, new double[] { 1, 1, 1 } );

        /// <summary>
        /// Both lists must hold exactly three values, one per direction, in X, Y, Z order as the
        /// Builder reads and writes them.
        /// </summary>
        public SFRSInfo( bool hasStructuralIrregularity, bool type5Irregularity, double r, double cd, IReadOnlyList<double> omega, IReadOnlyList<double> rho )
        {
            Debugging.AssertObject( omega, "the array of overstrength factors is missing" );
            Debugging.AssertObject( rho, "the array of redundancy factors is missing" );

            Debugging.AssertCondition( omega.Count == 3, "the array of overstrength factors is the wrong size" );
            Debugging.AssertCondition( rho.Count == 3, "the array of redundancy factors is the wrong size" );

            mHasStructuralIrregularity = hasStructuralIrregularity;

            mType5Irregularity = type5Irregularity;

            // Runs after both flags are assigned, because IrregularityStateError reads them
            // through the properties. For example, passing (false, true) for the two flags trips
            // this assertion.
            Debugging.AssertCondition( IrregularityStateError() == null, IrregularityStateError() );

            mR = r;
            mCd = cd;

            // ToArray makes new arrays, so later changes to the caller's lists do not reach this
            // instance.
            mOmega = omega.ToArray();
            mRho = rho.ToArray();
        }

        /// <summary>
        /// Turning Type 5 on also forces HasStructuralIrregularity on, which keeps the
        /// constructor's rule. For example, Default.WithType5Irregularity(true) gives (true, true).
        /// Turning it off leaves the general flag as it was.
        /// </summary>
        public SFRSInfo WithType5Irregularity( bool type5Irreg ) => new SFRSInfo( type5Irreg || HasStructuralIrregularity, type5Irreg, R, Cd, Omega, Rho );

        /// <summary>
        /// The new list goes through the constructor, so it is size-checked and copied there.
        /// </summary>
        public SFRSInfo WithOmega( IReadOnlyList<double> omega ) => new SFRSInfo( HasStructuralIrregularity, Type5Irregularity, R, Cd, omega, Rho );

        public SFRSInfo WithRho( IReadOnlyList<double> rho ) => new SFRSInfo( HasStructuralIrregularity, Type5Irregularity, R, Cd, Omega, rho );

        public SFRSInfo.Builder ToBuilder() => new SFRSInfo.Builder( this );

        /// <summary>
        /// Explicit interface form that returns the same Builder as a UIObject.
        /// </summary>
        UIObject IASCE7Data.ToBuilder() => ToBuilder();

        public bool HasStructuralIrregularity => mHasStructuralIrregularity;
        public bool Type5Irregularity => mType5Irregularity;

        public double R => mR;
        public double Cd => mCd;

        public IReadOnlyList<double> Omega => mOmega;
        public IReadOnlyList<double> Rho => mRho;

        /// <summary>
        /// Compares each redundancy factor to 1 with DUA.Equals rather than exact ==, and needs all
        /// three to match.
        /// </summary>
        public bool RhoEquals1 => Rho.All( r => DUA.Equals( r, 1 ) );

        /// <summary>
        /// The ?? chain stops at the first non-null message, checking R, then Cd, then Omega, then
        /// Rho, then the flags. With R = 0 and Cd = -1, only "R must be positive." is returned.
        /// </summary>
        public string IsValid() => 
            ValidPositive( nameof( R ), R ) ??
            ValidPositive( nameof( Cd ), Cd ) ??
            ValidPositive( nameof( Omega ), Omega ) ??
            ValidPositive( nameof( Rho ), Rho ) ??
            IrregularityStateError();

        private string IrregularityStateError()
        {
            // Only one flag combination is rejected: Type 5 set while HasStructuralIrregularity is
            // clear. The other three combinations return null.
            if ( !Type5Irregularity || HasStructuralIrregularity ) return null;
            return "Cannot be free from irregularities if Type 5 Irregularity exists.";
        }

        public override bool Equals( object obj ) => Equals( obj as SFRSInfo );
        /// <summary>
        /// Hashes only HasStructuralIrregularity. Equals also compares that flag, so equal
        /// instances always get equal hashes.
        /// </summary>
        public override int GetHashCode() => HasStructuralIrregularity.GetHashCode();

        /// <summary>
        /// Doubles and both factor lists are compared through DUA's comparer, not exact equality,
        /// so values that DUA treats as equal count as equal here.
        /// </summary>
        public bool Equals( SFRSInfo other )
        {
            return other != null &&
                HasStructuralIrregularity == other.HasStructuralIrregularity &&
                Type5Irregularity == other.Type5Irregularity &&
                DUA.Equals( R, other.R ) &&
                DUA.Equals( Cd, other.Cd ) &&
                Omega.SequenceEqual( other.Omega, DUA.EqualityComparer ) &&
                Rho.SequenceEqual( other.Rho, DUA.EqualityComparer );
        }

        public static bool operator ==( SFRSInfo a, SFRSInfo b )
        {
            // Catches two nulls and the same instance before the null test below.
            if ( ReferenceEquals( a, b ) ) return true;
            if ( a is null || b is null ) return false;

            return a.Equals( b );
        }

        public static bool operator !=( SFRSInfo a, SFRSInfo b ) => !( a == b );

        /// <summary>
        /// Zero, negative values and NaN all fail, because d &gt; 0 is false for each of them.
        /// </summary>
        internal static string ValidPositive( string name, double d ) => d > 0 ? null : $"{name} must be positive.";

        /// <summary>
        /// Returns the message for the first non-positive element. An empty sequence, or one where
        /// every value is positive, gives null.
        /// </summary>
        internal static string ValidPositive( string name, IEnumerable<double> d ) => d.Select( i => ValidPositive( name, i ) ).FirstOrDefault( e => e != null );

        /// <summary>
        /// Mutable, UI-facing form of SFRSInfo. It is built from an instance and turned back into
        /// one with ToImmutable.
        /// </summary>
        [DisplayName( "Seismic Force Resisting System" )]
        public class Builder : UIObject, IReadWrite
        {
            public Builder() : this(SFRSInfo.Default) { }
            public Builder( SFRSInfo data )
            {
                // Assigns the field directly, so the property setter's InvalidateCategories call
                // does not run during construction.
                mHasStructuralIrregularity = data.HasStructuralIrregularity;
                Type5Irregularity = data.Type5Irregularity;

                R = data.R;
                Cd = data.Cd;

                // The indexing assumes three entries, which the source instance's constructor
                // asserted.
                OmegaX = data.Omega[ 0 ];
                OmegaY = data.Omega[ 1 ];
                OmegaZ = data.Omega[ 2 ];

                RhoX = data.Rho[ 0 ];
                RhoY = data.Rho[ 1 ];
                RhoZ = data.Rho[ 2 ];
            }

            /// <summary>
            /// Goes through the SFRSInfo constructor, so the size and irregularity assertions run
            /// on the builder's current values.
            /// </summary>
            public SFRSInfo ToImmutable() => new SFRSInfo(
                HasStructuralIrregularity,
                Type5Irregularity,
                R, Cd,
                new double[] { OmegaX, OmegaY, OmegaZ },
                new double[] { RhoX, RhoY, RhoZ } );

            private bool mHasStructuralIrregularity = default;

            [DisplayName( "Has Structural Irregularity" )]
            [BooleanText("Yes","No")]
            [Description( "Does the structure have an irregularity as defined in Section 12.3.2?" )]
            public bool HasStructuralIrregularity 
            {
                get => mHasStructuralIrregularity;
                set
                {
                    mHasStructuralIrregularity = value;

                    // Clearing the general flag also clears Type 5, because Type 5 cannot stand on
                    // its own. Setting the flag leaves Type 5 unchanged.
                    if ( !mHasStructuralIrregularity ) Type5Irregularity = false;

                    // Visible for Type5Irregularity depends on this flag, so the displayed
                    // categories are invalidated after each change.
                    InvalidateCategories();
                }
            }

            private bool mType5Irregularity = default;

            [DisplayName( "Type 5 Horizontal Irregularity?" )]
            [BooleanText( "Yes", "No" )]
            [Description( "Does a Type 5 horizontal irregularity exist, as defined in Table 12.3-1?" )]
            public bool Type5Irregularity
            {
                get => mType5Irregularity;
                set => mType5Irregularity = value;
            }

            /// <summary>
            /// These field defaults are placeholders. Both constructors overwrite every one of
            /// them.
            /// </summary>
            private double mR = 1;

            [DisplayName( "Response Coefficient, R")]
            [Units( ETUnit.UNITLESS_UNIT, ETUnitRange.POSITIVE_VALUE )]
            [Description( "The response modification coefficient for the seismic force resisting system." )]
            public double R
            {
                get => mR;
                set => mR = value;
            }

            private double mCd = 1;

            [DisplayName( "Deflection Amplification, Cd" )]
            [Units( ETUnit.UNITLESS_UNIT, ETUnitRange.POSITIVE_VALUE )]
            [Description ( "The deflection amplification factor for the seismic force resisting system.")]
            public double Cd
            {
                get => mCd;
                set => mCd = value;
            }

            private double mOmegaX = 1;
            private double mOmegaY = 1;
            private double mOmegaZ = 1;

            [DisplayName( "X Overstrength" )]
            [Units( ETUnit.UNITLESS_UNIT, ETUnitRange.POSITIVE_VALUE )]
            [Description( "The overstrength factor for the seismic force resisting system in the X-direction." ) ]
            public double OmegaX
            {
                get => mOmegaX;
                set => mOmegaX = value;
            }

            [DisplayName( "Y Overstrength" )]
            [Units( ETUnit.UNITLESS_UNIT, ETUnitRange.POSITIVE_VALUE )]
            [Description( "The overstrength factor for the seismic force resisting system in the Y-direction." ) ]
            public double OmegaY
            {
                get => mOmegaY;
                set => mOmegaY = value;
            }

            [DisplayName( "Z Overstrength" )]
            [Units( ETUnit.UNITLESS_UNIT, ETUnitRange.POSITIVE_VALUE )]
            [Description( "The overstrength factor for the seismic force resisting system in the Z-direction." ) ]
            public double OmegaZ
            {
                get => mOmegaZ;
                set => mOmegaZ = value;
            }

            private double mRhoX = 1;
            private double mRhoY = 1;
            private double mRhoZ = 1;

            [DisplayName( "X Redundancy" )]
            [Units( ETUnit.UNITLESS_UNIT, ETUnitRange.POSITIVE_VALUE )]
            [Description( "The redundancy factor for the seismic force resisting system in the X-direction." ) ]
            public double RhoX
            {
                get => mRhoX;
                set => mRhoX = value;
            }

            [DisplayName( "Y Redundancy" )]
            [Units( ETUnit.UNITLESS_UNIT, ETUnitRange.POSITIVE_VALUE )]
            [Description( "The redundancy factor for the seismic force resisting system in the Y-direction." ) ]
            public double RhoY
            {
                get => mRhoY;
                set => mRhoY = value;
            }

            [DisplayName( "Z Redundancy" )]
            [Units( ETUnit.UNITLESS_UNIT, ETUnitRange.POSITIVE_VALUE )]
            [Description( "The redundancy factor for the seismic force resisting system in the Z-direction." ) ]
            public double RhoZ
            {
                get => mRhoZ;
                set => mRhoZ = value;
            }

            /// <summary>
            /// Every property is shown under one category.
            /// </summary>
            public override string Category( string propertyName ) => "Seismic Force Resisting System";

            public override bool Visible( string propertyName, string categoryName )
            {
                // The Type 5 question appears only once a structural irregularity is declared.
                // This matches the setter, which clears Type 5 when the flag goes off.
                if ( propertyName == nameof( Type5Irregularity ) ) return HasStructuralIrregularity;
                return base.Visible( propertyName, categoryName );
            }

            /// <summary>
            /// Layout: an int marker, two bools, eight doubles in a fixed order, then the same int
            /// marker. Read must use this exact order.
            /// </summary>
            public void Write( BinaryWriter stream )
            {
                stream.Write( 20201022 );
                stream.Write( mHasStructuralIrregularity );
                stream.Write( Type5Irregularity );

                stream.Write( R );
                stream.Write( Cd );

                stream.Write( OmegaX );
                stream.Write( OmegaY );
                stream.Write( OmegaZ );
                stream.Write( RhoX );
                stream.Write( RhoY );
                stream.Write( RhoZ );
                stream.Write( 20201022 );
            }

            public void Read( BinaryReader stream )
            {
                // Reads the fields in the order Write emits them. ReadFile.CheckVersion handles
                // the leading marker and DoubleCheckVersion handles the trailing one.
                int version = ReadFile.CheckVersion( stream, "Builder", 20201022 );

                // Sets the field directly, so reading a stream does not trigger the setter's
                // InvalidateCategories call.
                mHasStructuralIrregularity = stream.ReadBoolean();
                Type5Irregularity = stream.ReadBoolean();

                R = stream.ReadDouble();
                Cd = stream.ReadDouble();

                OmegaX = stream.ReadDouble();
                OmegaY = stream.ReadDouble();
                OmegaZ = stream.ReadDouble();
                RhoX = stream.ReadDouble();
                RhoY = stream.ReadDouble();
                RhoZ = stream.ReadDouble();

                ReadFile.DoubleCheckVersion( stream, version );
            }
        }
    }
}
