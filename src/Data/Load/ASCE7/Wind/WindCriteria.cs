#region Using Directives

using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Core.Utility.Reporting;
using System;
using System.Data;
using System.IO;
using System.Linq;
using IXRARIX.Core.Interfaces;
using IXRARIX.Data.Load.Building_Codes.ASCE7;

#endregion

namespace IXRARIX.Data.Load.ASCE7.Wind
{
    /// <summary>
    /// This class represents all of the data that is needed to perform a wind load calculation.
    /// </summary>
    public class WindCriteria
    {
        #region Fields

        /// <summary>
        /// The default wind criteria, cached so every caller references the same object.
        /// </summary>
        private static readonly WindCriteria DEFAULT = new WindCriteria(SiteParameters.Default, BuildingParameters.Default, EnclosureParameters.Default, DirectionParameters.Default);

        /// <summary>
        /// Site specific information.
        /// </summary>
        private readonly SiteParameters mSite;

        /// <summary>
        /// All building specific information.
        /// </summary>
        private readonly BuildingParameters mBldgParams;

        /// <summary>
        /// The enclosure parameters that provide a description of the enclosure of the building.
        /// </summary>
        private readonly EnclosureParameters mEncl;

        /// <summary>
        /// Parameters for each wind direction.
        /// </summary>
        private readonly DirectionParameters mDirParams;

        #endregion

        #region Properties

        /// <summary>
        /// The default WindCriteria.
        /// </summary>
        /// <returns>The default WindCriteria.</returns>
        public static WindCriteria Default
        {
            // Returns the one shared instance, so reference comparison against Default is
            // meaningful.
            get { return DEFAULT; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="site">Site parameters.</param>
        /// <param name="bldg">Building parameters.</param>
        /// <param name="encl">Enclosure of the building.</param>
        /// <param name="dir">Directional parameters.</param>
        public WindCriteria( SiteParameters site, BuildingParameters bldg, EnclosureParameters encl, DirectionParameters dir )
        {
            // All four parts are required; the accessors and IsValid dereference them without null
            // checks.
            Debugging.AssertObject(site, "site sent to WindCriteria");
            Debugging.AssertObject(dir , "dir sent to WindCriteria");
            Debugging.AssertObject(bldg, "bldg sent to WindCriteria");
            Debugging.AssertObject(encl, "encl sent to WindCriteria");

            mSite        = site;
            mBldgParams  = bldg;
            mEncl        = encl;
            mDirParams   = dir;
        }

        /// <summary>
        /// Converts this instance to a builder.
        /// </summary>
        /// <returns>The builder instance of the current object.</returns>
        public Builder ToBuilder()
        {
            // The builder copies each part into its own builder, so editing it never alters this
            // instance.
            return new Builder(this);
        }
        #endregion

        #region Methods

        /// <summary>
        /// The site specific parameters.
        /// </summary>
        /// <returns>The site parameters.</returns>
        public SiteParameters Site
        {
            get { return mSite; }
        }

        /// <summary>
        /// Parameters of the building.
        /// </summary>
        /// <returns>The building parameters.</returns>
        public BuildingParameters BuildingParams
        {
            get { return mBldgParams; }
        }

        /// <summary>
        /// Parameters about the enclosure of the building.
        /// </summary>
        /// <returns>The enclosure parameters.</returns>
        public EnclosureParameters EnclosureParams
        {
            get { return mEncl; }
        }

        /// <summary>
        /// Parameters for each wind direction.
        /// </summary>
        /// <returns>The directional parameters.</returns>
        public DirectionParameters DirectionParams
        {
            get { return mDirParams; }
        }

        /// <summary>
        /// Replaces the site parameters.
        /// </summary>
        /// <param name="site">The site parameters to attach.</param>
        /// <returns>A new WindCriteria instance.</returns>
        public WindCriteria With(SiteParameters site)
        {
            // Instances are immutable; each With returns a new object and leaves this one
            // untouched.
            return new WindCriteria(site, BuildingParams, EnclosureParams, DirectionParams);
        }

        /// <summary>
        /// Replaces the building parameters.
        /// </summary>
        /// <param name="bp">The new building parameters.</param>
        /// <returns>A new wind criteria instance.</returns>
        public WindCriteria With(BuildingParameters bp)
        {
            return new WindCriteria(Site, bp, EnclosureParams, DirectionParams);
        }

        /// <summary>
        /// Change out the enclosure parameters.
        /// </summary>
        /// <param name="ep">EnclosureParameters to return a merged WindCriteria with.</param>
        /// <returns>A new WindCriteria instance updated with the enclosure parameters.</returns>
        public WindCriteria With(EnclosureParameters ep)
        {
            return new WindCriteria(Site, BuildingParams, ep, DirectionParams);
        }

        /// <summary>
        /// Update the direction data for the <paramref name="dir"/> chosen.
        /// </summary>
        /// <param name="dir">The direction to change.</param>
        /// <param name="dirData">The new values.</param>
        /// <returns>A new instance of the WindCriteria with the updated direction parameters.</returns>
        public WindCriteria With(CardinalDirection dir, DirectionData dirData)
        {
            // Only the given direction changes; the other directions are carried over through
            // DirectionParams.With.
            return new WindCriteria(Site, BuildingParams, EnclosureParams, DirectionParams.With(dir, dirData));
        }

        /// <summary>
        /// Checks to see if the input data given has an error, returns null if no error.
        /// </summary>
        /// <returns>Error message if if input data has errors, null otherwise.</returns>
        public String IsValid()
        {
            // Returns the first error in the order site, building, enclosure, direction; later
            // parts are not checked once one fails.
            return Site.IsValid() ?? BuildingParams.IsValid() ?? EnclosureParams.IsValid() ?? DirectionParams.IsValid();
        }

        /// <summary>
        /// Returns a data table representing the information current information within
        /// this class for the criteria that are common to each direction.
        /// </summary>
        /// <returns>A data table containing the criteria.</returns>
        public System.Data.DataTable GetCriteriaTable()
        {
            // Direction parameters are left out here because they are reported per direction
            // through GetDirectionalCriteriaTable.
            return Utilities.ThreeColumnDataTable("Wind Criteria",
                new IASCE7Data[]{Site, BuildingParams, EnclosureParams}.Enumerate()
                .Select(o => o.ToBuilder().BuildReport()));
        }

        /// <summary>
        /// Returns a data table representing the building stories.
        /// </summary>
        /// <returns>A data table containing the stories.</returns>
        public System.Data.DataTable GetBuildingStoryTable()
        {
            return BuildingParams.GetBuildingStoryTable();
        }

        /// <summary>
        /// Returns a data table representing the information current information within
        /// this class for the specified direction.
        /// </summary>
        /// <returns>A data table containing the criteria.</returns>
        public DataTable GetDirectionalCriteriaTable(CardinalDirection dir)
        {
            return DirectionParams.GetTable(dir);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as WindCriteria);
        }

        public override int GetHashCode()
        {
            // Hashes only the site, so criteria that differ only in other parts share a hash code;
            // that stays consistent with Equals.
            return mSite.GetHashCode();
        }

        public bool Equals(WindCriteria other)
        {
            // Compares the parts with ==, which means value equality only for part types that
            // overload it; otherwise it is reference equality.
            return other != null && Site == other.Site && BuildingParams == other.BuildingParams
                   && EnclosureParams == other.EnclosureParams && DirectionParams == other.DirectionParams;
        }

        public static bool operator ==(WindCriteria a, WindCriteria b)
        {
            // The reference checks handle null on either side before Equals is called.
            if(ReferenceEquals(a, b)) return true;
            if(ReferenceEquals(a, null) || ReferenceEquals(b, null)) return false;
            return a.Equals(b);
        }

        public static bool operator !=(WindCriteria a, WindCriteria b)
        {
            return !(a == b);
        }
        #endregion

        #region Nested Types

        /// <summary>
        /// Mutable editing and serialization form of WindCriteria; ToImmutable creates a new
        /// criteria from the current builder state.
        /// </summary>
        public class Builder : UIObject, IReadWrite
        {
            /// <summary>
            /// Written before and after the body so Read can detect both a version mismatch and a
            /// misaligned stream.
            /// </summary>
            private const int VERSION = 20210216;

            private SiteParameters.Builder mSite;
            private BuildingParameters.Builder mBldgParams;
            private EnclosureParameters.Builder mEncl;
            private DirectionParameters.Builder mDirParams;

            public Builder(WindCriteria criteria)
            {
                Site = criteria.Site.ToBuilder();
                BuildingParams = criteria.BuildingParams.ToBuilder();
                EnclosureParams = criteria.EnclosureParams.ToBuilder();
                DirectionParams = criteria.DirectionParams.ToBuilder();
            }

            public WindCriteria ToImmutable()
            {
                // Every sub-builder must be non-null here, since Read can set them to null and the
                // constructor asserts on each part.
                return new WindCriteria(Site.ToImmutable(), BuildingParams.ToImmutable(), EnclosureParams.ToImmutable(), DirectionParams.ToImmutable());
            }

            public SiteParameters.Builder Site
            {
                get { return mSite; }
                set { mSite = value; }
            }
            
            public BuildingParameters.Builder BuildingParams
            {
                get { return mBldgParams; }
                set { mBldgParams = value; }
            }
            
            public EnclosureParameters.Builder EnclosureParams
            {
                get { return mEncl; }
                set { mEncl = value; }
            }
            
            public DirectionParameters.Builder DirectionParams
            {
                get { return mDirParams; }
                set { mDirParams = value; }
            }

            #region Serialization
            public void Write( BinaryWriter stream )
            {
                stream.Write( VERSION );

                // The write order must match the read order in Read exactly, because fields are
                // positional in the stream.
                ReadFile.WriteNull( Site, stream );
                ReadFile.WriteNull( BuildingParams, stream );
                ReadFile.WriteNull( EnclosureParams, stream );
                ReadFile.WriteNull( DirectionParams, stream );

                stream.Write( VERSION );
            }

            public void Read( BinaryReader stream )
            {
                // The position returned here is handed to DoubleCheckVersion to confirm the
                // trailing version marker.
                int pos = ReadFile.CheckVersion( stream, "Builder", VERSION );

                Site = ReadFile.ReadNull<SiteParameters.Builder>( stream );
                BuildingParams = ReadFile.ReadNull<BuildingParameters.Builder>( stream );
                EnclosureParams = ReadFile.ReadNull<EnclosureParameters.Builder>( stream );
                DirectionParams = ReadFile.ReadNull<DirectionParameters.Builder>( stream );

                ReadFile.DoubleCheckVersion( stream, pos );
            }

            #endregion
        }
        #endregion
    }
}
