/*
 * Name lookup and classification helpers for the load-source enum and for several design-input
 * enums (combination type, site class, period calculation, dead-load category). Load sources are
 * sorted into wind, wind-on-ice, seismic, live and directional groups, then mapped to an axis or
 * plane, a signed label and a direction vector; the short and long display names can also be
 * turned back into enum values. The enum value lists sit in Lazy fields that are built on first
 * read. Each name table is a separate switch, so a new enum member has to be added to every switch
 * and array that should know about it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Properties;
using IXRARIX.Core.Utility;

namespace IXRARIX.Data.Load
{
    /// <summary>
    /// Stateless static helpers; the only static state is the lazily built value lists and the two
    /// fixed source arrays, and no method writes to them.
    /// </summary>
    public static class LoadUtilities
    {
        /// <summary>
        /// Built by EnumHelpers the first time Sources is read, not when the class loads; later
        /// reads return the same list.
        /// </summary>
        private static readonly Lazy<IReadOnlyList<LoadSource>> mSources = EnumHelpers.BuildLazyCollection<LoadSource>();
        public const int DeflectionCaseTypes = 4; // If this changes, ASCE7SeismicCode_Setup must change

        public static IReadOnlyList<LoadSource> Sources { get { return mSources.Value; } }
        /// <summary>
        /// A fixed member rather than a value read from Sources, so it moves only if this line is
        /// edited.
        /// </summary>
        public static LoadSource LastLoadSource => LoadSource.Wind_On_Ice_NegZ_Loads;

        /// <summary>
        /// Walks the enum values in ascending numeric order and, for each one, tests the short name
        /// before the long name, stopping at the first exact match. The comparison is
        /// case-sensitive: "W+X" and "Wind +X" both give Wind_PosX_Loads, while "wind +x" gives
        /// null. "Other" is both the short and the long name of Other_Loads, so it resolves to that
        /// member either way.
        /// </summary>
        public static LoadSource? FindLoadSourceFromName(string sourceName)
        {
            LoadSource? ret = null;
            foreach (var e in Enum.GetValues(typeof(LoadSource)))
            {
                // A break on either test keeps the first match in enum order, which matters only
                // if two members ever share a name.
                if (sourceName == LoadSourceNameShort((LoadSource)e)) { ret = (LoadSource)e; break; }
                if (sourceName == LoadSourceNameLong((LoadSource)e)) { ret = (LoadSource)e; break; }
            }
            return ret;
        }

        /// <summary>
        /// Extension method that gives the compact symbol, with a sign and an axis for directional
        /// sources. Wind on ice uses the prefix "Wi" and ice weight uses "Di". Returns null for any
        /// value not listed, so callers that concatenate the result should expect null.
        /// </summary>
        public static string LoadSourceNameShort(this LoadSource ls)
        {
            switch (ls)
            {
                case LoadSource.Dead_Loads: return "D";
                case LoadSource.Live_Loads: return "L";
                case LoadSource.Live_Assembly_Loads: return "Lpa";
                case LoadSource.Roof_Loads: return "Lr";
                case LoadSource.Rain_Loads: return "R";
                case LoadSource.Snow_Loads: return "S";
                case LoadSource.Earth_Loads: return "H";
                case LoadSource.Fluid_Loads: return "F";
                case LoadSource.Flood_Loads: return "Fa";
                case LoadSource.Self_Straining_Loads: return "T";
                case LoadSource.Wind_PosX_Loads: return "W+X";
                case LoadSource.Wind_NegX_Loads: return "W-X";
                case LoadSource.Wind_PosY_Loads: return "W+Y";
                case LoadSource.Wind_NegY_Loads: return "W-Y";
                case LoadSource.Wind_PosZ_Loads: return "W+Z";
                case LoadSource.Wind_NegZ_Loads: return "W-Z";
                case LoadSource.Wind_PosXPosY_Loads: return "W+X+Y";
                case LoadSource.Wind_PosXNegY_Loads: return "W+X-Y";
                case LoadSource.Wind_NegXPosY_Loads: return "W-X+Y";
                case LoadSource.Wind_NegXNegY_Loads: return "W-X-Y";
                case LoadSource.Wind_PosYPosZ_Loads: return "W+Y+Z";
                case LoadSource.Wind_PosYNegZ_Loads: return "W+Y-Z";
                case LoadSource.Wind_NegYPosZ_Loads: return "W-Y+Z";
                case LoadSource.Wind_NegYNegZ_Loads: return "W-Y-Z";
                case LoadSource.Wind_PosZPosX_Loads: return "W+Z+X";
                case LoadSource.Wind_PosZNegX_Loads: return "W+Z-X";
                case LoadSource.Wind_NegZPosX_Loads: return "W-Z+X";
                case LoadSource.Wind_NegZNegX_Loads: return "W-Z-X";
                case LoadSource.Seismic_PosX_Loads: return "E+X";
                case LoadSource.Seismic_NegX_Loads: return "E-X";
                case LoadSource.Seismic_PosY_Loads: return "E+Y";
                case LoadSource.Seismic_NegY_Loads: return "E-Y";
                case LoadSource.Seismic_PosZ_Loads: return "E+Z";
                case LoadSource.Seismic_NegZ_Loads: return "E-Z";
                case LoadSource.Other_Loads: return "Other";
                case LoadSource.Ice_Weight_Loads: return "Di";
                case LoadSource.Wind_On_Ice_PosX_Loads: return "Wi+X";
                case LoadSource.Wind_On_Ice_NegX_Loads: return "Wi-X";
                case LoadSource.Wind_On_Ice_PosY_Loads: return "Wi+Y";
                case LoadSource.Wind_On_Ice_NegY_Loads: return "Wi-Y";
                case LoadSource.Wind_On_Ice_PosZ_Loads: return "Wi+Z";
                case LoadSource.Wind_On_Ice_NegZ_Loads: return "Wi-Z";
                default:
                    return null;
            }
        }

        /// <summary>
        /// Unlike LoadSourceNameShort this is not an extension method. FindLoadSourceFromName and
        /// LoadHelperSourceName also use these strings, so renaming a case changes which text
        /// parses back and which helper names are produced.
        /// </summary>
        public static string LoadSourceNameLong(LoadSource ls)
        {
            switch (ls)
            {
                case LoadSource.Dead_Loads: return "Dead";
                case LoadSource.Live_Loads: return "Live";
                case LoadSource.Live_Assembly_Loads: return "Live Public Assembly";
                case LoadSource.Roof_Loads: return "Roof Live";
                case LoadSource.Rain_Loads: return "Rain";
                case LoadSource.Snow_Loads: return "Snow";
                case LoadSource.Earth_Loads: return "Earth";
                case LoadSource.Fluid_Loads: return "Fluid";
                case LoadSource.Flood_Loads: return "Flood";
                case LoadSource.Self_Straining_Loads: return "Self Straining";
                case LoadSource.Wind_PosX_Loads: return "Wind +X";
                case LoadSource.Wind_NegX_Loads: return "Wind -X";
                case LoadSource.Wind_PosY_Loads: return "Wind +Y";
                case LoadSource.Wind_NegY_Loads: return "Wind -Y";
                case LoadSource.Wind_PosZ_Loads: return "Wind +Z";
                case LoadSource.Wind_NegZ_Loads: return "Wind -Z";
                case LoadSource.Wind_PosXPosY_Loads: return "Wind +X+Y";
                case LoadSource.Wind_PosXNegY_Loads: return "Wind +X-Y";
                case LoadSource.Wind_NegXPosY_Loads: return "Wind -X+Y";
                case LoadSource.Wind_NegXNegY_Loads: return "Wind -X-Y";
                case LoadSource.Wind_PosYPosZ_Loads: return "Wind +Y+Z";
                case LoadSource.Wind_PosYNegZ_Loads: return "Wind +Y-Z";
                case LoadSource.Wind_NegYPosZ_Loads: return "Wind -Y+Z";
                case LoadSource.Wind_NegYNegZ_Loads: return "Wind -Y-Z";
                case LoadSource.Wind_PosZPosX_Loads: return "Wind +Z+X";
                case LoadSource.Wind_PosZNegX_Loads: return "Wind +Z-X";
                case LoadSource.Wind_NegZPosX_Loads: return "Wind -Z+X";
                case LoadSource.Wind_NegZNegX_Loads: return "Wind -Z-X";
                case LoadSource.Seismic_PosX_Loads: return "Seismic +X";
                case LoadSource.Seismic_NegX_Loads: return "Seismic -X";
                case LoadSource.Seismic_PosY_Loads: return "Seismic +Y";
                case LoadSource.Seismic_NegY_Loads: return "Seismic -Y";
                case LoadSource.Seismic_PosZ_Loads: return "Seismic +Z";
                case LoadSource.Seismic_NegZ_Loads: return "Seismic -Z";
                case LoadSource.Other_Loads: return "Other";
                case LoadSource.Ice_Weight_Loads: return "Dead (Ice)";
                case LoadSource.Wind_On_Ice_PosX_Loads: return "Wind (+Ice): +X";
                case LoadSource.Wind_On_Ice_NegX_Loads: return "Wind (+Ice): -X";
                case LoadSource.Wind_On_Ice_PosY_Loads: return "Wind (+Ice): +Y";
                case LoadSource.Wind_On_Ice_NegY_Loads: return "Wind (+Ice): -Y";
                case LoadSource.Wind_On_Ice_PosZ_Loads: return "Wind (+Ice): +Z";
                case LoadSource.Wind_On_Ice_NegZ_Loads: return "Wind (+Ice): -Z";
                default:
                    return null;
            }
        }

        /// <summary>
        /// Twenty-four entries: the six axis winds, the twelve two-axis winds and the six
        /// wind-on-ice sources. IsWind searches this array, so wind on ice counts as wind as well
        /// as wind on ice.
        /// </summary>
        private static LoadSource[] mAllWindSources = new[]{ LoadSource.Wind_PosX_Loads, LoadSource.Wind_NegX_Loads, LoadSource.Wind_PosY_Loads,
            LoadSource.Wind_NegY_Loads, LoadSource.Wind_PosZ_Loads, LoadSource.Wind_NegZ_Loads, LoadSource.Wind_PosXPosY_Loads, LoadSource.Wind_PosXNegY_Loads,
            LoadSource.Wind_NegXPosY_Loads, LoadSource.Wind_NegXNegY_Loads, LoadSource.Wind_PosYPosZ_Loads, LoadSource.Wind_PosYNegZ_Loads,
            LoadSource.Wind_NegYPosZ_Loads, LoadSource.Wind_NegYNegZ_Loads, LoadSource.Wind_PosZPosX_Loads, LoadSource.Wind_PosZNegX_Loads, 
            LoadSource.Wind_NegZPosX_Loads, LoadSource.Wind_NegZNegX_Loads,
	        LoadSource.Wind_On_Ice_PosX_Loads, LoadSource.Wind_On_Ice_NegX_Loads, LoadSource.Wind_On_Ice_PosY_Loads,
            LoadSource.Wind_On_Ice_NegY_Loads, LoadSource.Wind_On_Ice_PosZ_Loads, LoadSource.Wind_On_Ice_NegZ_Loads};
        /// <summary>
        /// A linear Contains over the 24 entries, with no switch.
        /// </summary>
        public static bool IsWind(LoadSource source) { return mAllWindSources.Contains((source)); }
        /// <summary>
        /// True only for the six wind-on-ice sources. Together with IsWind this lets a caller tell
        /// plain wind (IsWind and not IsWindOnIce) from wind on ice.
        /// </summary>
        public static bool IsWindOnIce(LoadSource source)
        {
            switch (source)
            {
                case LoadSource.Wind_On_Ice_PosX_Loads:
                case LoadSource.Wind_On_Ice_NegX_Loads:
                case LoadSource.Wind_On_Ice_PosY_Loads:
                case LoadSource.Wind_On_Ice_NegY_Loads:
                case LoadSource.Wind_On_Ice_PosZ_Loads:
                case LoadSource.Wind_On_Ice_NegZ_Loads:
                    return true;
                default:
                    return false;
            }
        }
        /// <summary>
        /// Exposes the same array instance, in the order declared above.
        /// </summary>
        public static IEnumerable<LoadSource> AllWindSources { get { return mAllWindSources; } }
        /// <summary>
        /// The six signed-axis seismic sources; there are no two-axis seismic members.
        /// </summary>
        private static LoadSource[] mSeismicSources = new[]{ LoadSource.Seismic_PosX_Loads, LoadSource.Seismic_NegX_Loads,
            LoadSource.Seismic_PosY_Loads, LoadSource.Seismic_NegY_Loads, LoadSource.Seismic_PosZ_Loads, LoadSource.Seismic_NegZ_Loads};
        public static bool IsSeismic(LoadSource source) { return mSeismicSources.Contains(source); }
        /// <summary>
        /// Only Dead_Loads counts here; Ice_Weight_Loads, whose long name is "Dead (Ice)", does
        /// not.
        /// </summary>
        public static bool IsDeadLoad(LoadSource source) { return source == LoadSource.Dead_Loads; }
        public static IEnumerable<LoadSource> SeismicSources { get { return mSeismicSources; } }

        /// <summary>
        /// Live, public-assembly live and roof live count; rain and snow do not.
        /// </summary>
        public static bool IsLive(LoadSource source)
        {
            return source == LoadSource.Live_Loads || source == LoadSource.Live_Assembly_Loads
                || source == LoadSource.Roof_Loads;
        }

        /// <summary>
        /// Drops the sign and keeps only the axis or plane: Wind_NegX_Loads and Seismic_PosX_Loads
        /// both give LSD_X, and all four X/Y diagonal winds give LSD_XY. Two-axis planes come only
        /// from plain wind, because seismic and wind-on-ice sources are single-axis.
        /// </summary>
        public static LSDirection SourceDirection(LoadSource ls)
        {
            switch (ls)
            {
                case LoadSource.Wind_PosX_Loads:
                case LoadSource.Wind_NegX_Loads:
                case LoadSource.Seismic_PosX_Loads:
                case LoadSource.Seismic_NegX_Loads:
                case LoadSource.Wind_On_Ice_PosX_Loads:
                case LoadSource.Wind_On_Ice_NegX_Loads:
                    return LSDirection.LSD_X;
                case LoadSource.Wind_PosY_Loads:
                case LoadSource.Wind_NegY_Loads:
                case LoadSource.Seismic_PosY_Loads:
                case LoadSource.Seismic_NegY_Loads:
                case LoadSource.Wind_On_Ice_PosY_Loads:
                case LoadSource.Wind_On_Ice_NegY_Loads:
                    return LSDirection.LSD_Y;
                case LoadSource.Wind_PosZ_Loads:
                case LoadSource.Wind_NegZ_Loads:
                case LoadSource.Seismic_PosZ_Loads:
                case LoadSource.Seismic_NegZ_Loads:
                case LoadSource.Wind_On_Ice_PosZ_Loads:
                case LoadSource.Wind_On_Ice_NegZ_Loads:
                    return LSDirection.LSD_Z;
                case LoadSource.Wind_PosXPosY_Loads:
                case LoadSource.Wind_PosXNegY_Loads:
                case LoadSource.Wind_NegXPosY_Loads:
                case LoadSource.Wind_NegXNegY_Loads:
                    return LSDirection.LSD_XY;
                case LoadSource.Wind_PosYPosZ_Loads:
                case LoadSource.Wind_PosYNegZ_Loads:
                case LoadSource.Wind_NegYPosZ_Loads:
                case LoadSource.Wind_NegYNegZ_Loads:
                    return LSDirection.LSD_YZ;
                case LoadSource.Wind_PosZPosX_Loads:
                case LoadSource.Wind_PosZNegX_Loads:
                case LoadSource.Wind_NegZPosX_Loads:
                case LoadSource.Wind_NegZNegX_Loads:
                    return LSDirection.LSD_ZX;
                default:
                    // Reached for non-directional sources such as Dead_Loads. After the assertion
                    // call the method still returns LSD_X, so a caller that passes the wrong kind
                    // of source gets X and no other signal.
                    Debugging.AssertCondition(false, "non-directional load source in sourceDirection");
                    return LSDirection.LSD_X;
            }
        }

        /// <summary>
        /// Returns only the signed axis part of the name, so plain wind, seismic and wind on ice in
        /// the same direction share a label: Wind_PosX_Loads, Seismic_PosX_Loads and
        /// Wind_On_Ice_PosX_Loads all give "+X". Two-axis labels keep the order used in the enum
        /// names, for example "+Z-X".
        /// </summary>
        public static string DirectionalName(LoadSource ls)
        {
            switch (ls)
            {
                case LoadSource.Wind_PosX_Loads: return "+X";
                case LoadSource.Seismic_PosX_Loads:  return "+X";
                case LoadSource.Wind_On_Ice_PosX_Loads: return "+X";
                case LoadSource.Wind_NegX_Loads: return "-X";
                case LoadSource.Seismic_NegX_Loads: return "-X";
                case LoadSource.Wind_On_Ice_NegX_Loads: return "-X";
                case LoadSource.Wind_PosY_Loads: return "+Y";
                case LoadSource.Seismic_PosY_Loads: return "+Y";
                case LoadSource.Wind_On_Ice_PosY_Loads: return "+Y";
                case LoadSource.Wind_NegY_Loads: return "-Y";
                case LoadSource.Seismic_NegY_Loads: return "-Y";
                case LoadSource.Wind_On_Ice_NegY_Loads: return "-Y";
                case LoadSource.Wind_PosZ_Loads: return "+Z";
                case LoadSource.Seismic_PosZ_Loads: return "+Z";
                case LoadSource.Wind_On_Ice_PosZ_Loads: return "+Z";
                case LoadSource.Wind_NegZ_Loads: return "-Z";
                case LoadSource.Seismic_NegZ_Loads: return "-Z";
                case LoadSource.Wind_On_Ice_NegZ_Loads: return "-Z";
                case LoadSource.Wind_PosXPosY_Loads: return "+X+Y";
                case LoadSource.Wind_PosXNegY_Loads: return "+X-Y";
                case LoadSource.Wind_NegXPosY_Loads: return "-X+Y";
                case LoadSource.Wind_NegXNegY_Loads: return "-X-Y";
                case LoadSource.Wind_PosYPosZ_Loads: return "+Y+Z";
                case LoadSource.Wind_PosYNegZ_Loads: return "+Y-Z";
                case LoadSource.Wind_NegYPosZ_Loads: return "-Y+Z";
                case LoadSource.Wind_NegYNegZ_Loads: return "-Y-Z";
                case LoadSource.Wind_PosZPosX_Loads: return "+Z+X";
                case LoadSource.Wind_PosZNegX_Loads: return "+Z-X";
                case LoadSource.Wind_NegZPosX_Loads: return "-Z+X";
                case LoadSource.Wind_NegZNegX_Loads: return "-Z-X";
            }

            // Any unlisted source falls out of the switch here and, after the assertion call, gets
            // an empty string.
            Debugging.AssertCondition(false, "non-directional load source in directionalName");
            return "";
        }

        /// <summary>
        /// Works on numeric enum order, not a list: every value from Wind_PosX_Loads through
        /// Seismic_NegZ_Loads counts, plus the wind-on-ice range. Any member declared inside either
        /// range is therefore treated as directional, whether or not the direction switches know
        /// it. Those switches cover the same 36 members.
        /// </summary>
        public static bool IsDirectionalSource(LoadSource ls)
        {
            return (ls >= LoadSource.Wind_PosX_Loads && ls <= LoadSource.Seismic_NegZ_Loads) ||
                (ls >= LoadSource.Wind_On_Ice_PosX_Loads && ls <= LoadSource.Wind_On_Ice_NegZ_Loads);
        }

        /// <summary>
        /// Non-directional sources get the zero vector from SourceDirectionVector, so the length
        /// check returns false for them before IsSkewedDirection is consulted.
        /// </summary>
        public static bool IsSkewedDirectionLoadSource(LoadSource ls)
        {
            IVector3D vec = SourceDirectionVector(ls);
            return !vec.IsZeroLength() && vec.IsSkewedDirection();
        }

        /// <summary>
        /// Builds a unit vector that points along the source's direction and keeps the sign that
        /// SourceDirection drops. Single-axis sources set one component to plus or minus 1.
        /// Two-axis winds set two components to plus or minus k. Unlisted sources return the zero
        /// vector.
        /// </summary>
        public static IVector3D SourceDirectionVector(LoadSource ls)
        {
            Vector3D ret = new Vector3D(Vector3D.ZeroVector);
            // 1/sqrt(2) is about 0.7071, which gives diagonal vectors unit length: sqrt(0.5 + 0.5)
            // = 1.
            double k = 1 / Math.Sqrt(2);
            switch (ls)
            {
                case LoadSource.Wind_PosX_Loads:
                case LoadSource.Seismic_PosX_Loads:
                case LoadSource.Wind_On_Ice_PosX_Loads:
                    ret.X = 1;
                    return ret;
                case LoadSource.Wind_NegX_Loads:
                case LoadSource.Seismic_NegX_Loads:
                case LoadSource.Wind_On_Ice_NegX_Loads:
                    ret.X = -1;
                    return ret;
                case LoadSource.Wind_PosY_Loads:
                case LoadSource.Seismic_PosY_Loads:
                case LoadSource.Wind_On_Ice_PosY_Loads:
                    ret.Y = 1;
                    return ret;
                case LoadSource.Wind_NegY_Loads:
                case LoadSource.Seismic_NegY_Loads:
                case LoadSource.Wind_On_Ice_NegY_Loads:
                    ret.Y = -1;
                    return ret;
                case LoadSource.Wind_PosZ_Loads:
                case LoadSource.Seismic_PosZ_Loads:
                case LoadSource.Wind_On_Ice_PosZ_Loads:
                    ret.Z = 1;
                    return ret;
                case LoadSource.Wind_NegZ_Loads:
                case LoadSource.Seismic_NegZ_Loads:
                case LoadSource.Wind_On_Ice_NegZ_Loads:
                    ret.Z = -1;
                    return ret;
                case LoadSource.Wind_PosXPosY_Loads:
                    ret.X = k;
                    ret.Y = k;
                    return ret;
                case LoadSource.Wind_PosXNegY_Loads:
                    ret.X = k;
                    ret.Y = -k;
                    return ret;
                case LoadSource.Wind_NegXPosY_Loads:
                    ret.X = -k;
                    ret.Y = k;
                    return ret;
                case LoadSource.Wind_NegXNegY_Loads:
                    ret.X = -k;
                    ret.Y = -k;
                    return ret;
                case LoadSource.Wind_PosYPosZ_Loads:
                    ret.Y = k;
                    ret.Z = k;
                    return ret;
                case LoadSource.Wind_PosYNegZ_Loads:
                    ret.Y = k;
                    ret.Z = -k;
                    return ret;
                case LoadSource.Wind_NegYPosZ_Loads:
                    ret.Y = -k;
                    ret.Z = k;
                    return ret;
                case LoadSource.Wind_NegYNegZ_Loads:
                    ret.Y = -k;
                    ret.Z = -k;
                    return ret;
                // The Z/X cases set Z first to follow the enum naming. Wind_NegZPosX_Loads, for
                // example, gives (0.7071, 0, -0.7071) in X, Y, Z order.
                case LoadSource.Wind_PosZPosX_Loads:
                    ret.Z = k;
                    ret.X = k;
                    return ret;
                case LoadSource.Wind_PosZNegX_Loads:
                    ret.Z = k;
                    ret.X = -k;
                    return ret;
                case LoadSource.Wind_NegZPosX_Loads:
                    ret.Z = -k;
                    ret.X = k;
                    return ret;
                case LoadSource.Wind_NegZNegX_Loads:
                    ret.Z = -k;
                    ret.X = -k;
                    return ret;
                default:
                    return ret;
            }
        }
        
        /// <summary>
        /// Built on first read of ComboTypes. Parse iterates this list, so every value it holds
        /// must have a case in CombinationTypeName.
        /// </summary>
        private static readonly Lazy<IReadOnlyList<CombinationType>> mTypes = EnumHelpers.BuildLazyCollection<CombinationType>();
        public static IReadOnlyList<CombinationType> ComboTypes { get { return mTypes.Value; } }
        /// <summary>
        /// Display names that also serve as the text Parse accepts, so changing a string here
        /// changes what Parse recognizes. An unlisted value throws instead of returning null,
        /// unlike the load-source name methods.
        /// </summary>
        public static string CombinationTypeName(CombinationType type)
        {
            switch (type)
            {
                case CombinationType.NoDesign: return "No Design";
                case CombinationType.Strength: return "Strength (LRFD)";
                case CombinationType.Allowable: return "Allowable (ASD)";
                case CombinationType.Deflections: return "Deflections";
                case CombinationType.AllowableAndDeflections:
                    return "Allowable & Deflections";
                default:
                    throw new IXRARIXException("Add a new CombinationType?");
            }
        }

        /// <summary>
        /// Compares the input with each combination type's display name, ignoring case under the
        /// invariant culture: "strength (lrfd)" gives Strength. Returns the value that
        /// SingleOrFalse hands back, and null whenever it reports false. A null input matches no
        /// name.
        /// </summary>
        public static CombinationType? Parse(string type)
        {
            CombinationType cType;
            if (ComboTypes.SingleOrFalse(t => string.Equals(type, CombinationTypeName(t), StringComparison.InvariantCultureIgnoreCase), out cType))
                return cType;
            return null;
        }

        private static readonly Lazy<IReadOnlyList<SiteClass>> mSiteClasses = EnumHelpers.BuildLazyCollection<SiteClass>();
        public static IReadOnlyList<SiteClass> SiteClasses { get { return mSiteClasses.Value; } }

        /// <summary>
        /// D_Default is shown with a "(by default)" marker; every other class uses its nice name.
        /// </summary>
        public static string ShortName(this SiteClass sc)
        {
            if (sc == SiteClass.D_Default) return "D (by default)";
            return sc.GetNiceName();
        }
        /// <summary>
        /// D_Default is written under the same name as D, so D_Default and D produce identical
        /// text.
        /// </summary>
        public static string JsonName(this SiteClass sc)
        {
            if (sc == SiteClass.D_Default) return SiteClass.D.GetNiceName();
            return sc.GetNiceName();
        }

        /// <summary>
        /// Descriptive labels that include shear-wave velocity bands in feet per second. Unlisted
        /// values throw ArgumentOutOfRangeException and return no fallback text.
        /// </summary>
        public static string LongName(this SiteClass sc)
        {
            switch (sc)
            {
                case SiteClass.A: return "A. Hard Rock, Vs > 5000 fps";
                case SiteClass.B: return "B. Rock, 2500 < Vs < 5000 fps";
                case SiteClass.C: return "C. Dense soil and soft rock, 1200 < Vs < 2500 fps";
                case SiteClass.D: return "D. Stiff soil, 600 < Vs < 1200 fps";
                case SiteClass.D_Default: return "D. Unknown soil properties (by default)";
                case SiteClass.E: return "E. Soft soil, Vs < 600 fps";
                case SiteClass.F: return "F. Site specific evaluation";
                default:
                    throw new ArgumentOutOfRangeException("sc", sc, Resources.AddedANewEnumValue);
            }
        }

        private static readonly Lazy<IReadOnlyList<RiskCategory>> mRisks = EnumHelpers.BuildLazyCollection<RiskCategory>();
        public static IReadOnlyList<RiskCategory> Risks { get { return mRisks.Value; } }

        private static readonly Lazy<IReadOnlyList<PeriodCalculation>> mPeriodCalculationTypes = EnumHelpers.BuildLazyCollection<PeriodCalculation>();
        public static IReadOnlyList<PeriodCalculation> PeriodCalculationsTypes { get { return mPeriodCalculationTypes.Value; } }

        /// <summary>
        /// Each named option is labelled with the equation it refers to; any value not listed
        /// throws.
        /// </summary>
        public static string Name(this PeriodCalculation calc)
        {
            switch (calc)
            {
                case PeriodCalculation.User:
                    return "User Entered";
                case PeriodCalculation.Eqn_12_8_7:
                    return "ASCE 7, Equation 12.8-7";
                case PeriodCalculation.Eqn_12_8_8:
                    return "ASCE 7, Equation 12.8-8";
                case PeriodCalculation.Eqn_12_8_9:
                    return "ASCE 7, Equation 12.8-9";
                default:
                    throw new ArgumentOutOfRangeException("calc", calc, Resources.AddedANewEnumValue);
            }
        }

        private static readonly Lazy<IReadOnlyList<SeismicDesignCategory>> mSeismicDesignCategories = EnumHelpers.BuildLazyCollection<SeismicDesignCategory>();
        public static IReadOnlyList<SeismicDesignCategory> SeismicDesignCategories { get { return mSeismicDesignCategories.Value; } }
        private static readonly Lazy<IReadOnlyList<Categories>> mCategories = EnumHelpers.BuildLazyCollection<Categories>();
        public static IReadOnlyList<Categories> DeadLoadCategories { get { return mCategories.Value; } }
        /// <summary>
        /// Ceilings and Custom fall back to the generic nice name. The other categories get fixed
        /// wording, and unlisted values throw.
        /// </summary>
        public static string Name(this Categories c)
        {
            switch (c)
            {
                case Categories.Ceilings:
                case Categories.Custom:
                    return c.GetNiceName();
                case Categories.CoveringsRoofAndWall:
                    return "Coverings";
                case Categories.FloorFill:
                    return "Floor Fill";
                case Categories.FloorsFinish:
                    return "Floors and Floor Finishes";
                case Categories.WoodFloor:
                    return "Wood Floor";
                case Categories.FramePartition:
                    return "Frame Partitions";
                case Categories.FrameWall:
                    return "Frame Walls";
                case Categories.MasonryWall:
                    return "Masonry Walls";
                default:
                    throw new ArgumentOutOfRangeException("c", c, Resources.AddedANewEnumValue);
            }
        }

        /// <summary>
        /// Dead and live loads get their enum identifier spelling. Every other source falls through
        /// to the long display name, so Snow_Loads gives "Snow".
        /// </summary>
        public static string LoadHelperSourceName(LoadSource ls)
        {
            switch (ls)
            {
                case LoadSource.Dead_Loads: return "Dead_Loads";
                case LoadSource.Live_Loads: return "Live_Loads";
                default: return LoadSourceNameLong(ls);
            }
        }
      
        /// <summary>
        /// Reverses only the two identifier-style names. Anything else, including long names
        /// produced by LoadHelperSourceName such as "Snow", returns null, so a full round trip for
        /// other sources needs FindLoadSourceFromName.
        /// </summary>
        public static LoadSource? LoadHelperSourceFromName(string ls)
        {
            switch(ls)
            {
                case "Dead_Loads": return LoadSource.Dead_Loads;
                case "Live_Loads":return LoadSource.Live_Loads;
                default: return null;
            }
        }
    }
}
