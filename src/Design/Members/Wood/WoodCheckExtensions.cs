/*
 * Supplies wood member design with a unitless detail type for adjustment factors, a fluent way to
 * attach one to a CheckUnity, and display names for the wood design enumerations. Each enumeration
 * in WoodParameterEnums gets a lazily built list of its values and a switch that maps each value
 * to display text, and a value with no case throws IXRARIXException. CFactor has a short and a
 * long name plus a binary write and read pair, and that pair must stay in step byte for byte.
 */
using IXRARIX.Design.Results;
using System.Runtime.CompilerServices;

[assembly: System.Reflection.AssemblyVersion("8.0.2.0")]
[assembly: System.Reflection.AssemblyTitle("ConcreteBending")]
[assembly: System.Reflection.AssemblyDescription("")]
[assembly: System.Reflection.AssemblyConfiguration("")]
[assembly: System.Reflection.AssemblyFileVersion("8.0.2.0")]

namespace IXRARIX.Design.Members.Wood
{
    /// <summary>
    /// A PhysicalDetail whose unit is always UNITLESS_UNIT, so a wood adjustment factor carries
    /// only a name and a plain number.
    /// </summary>
    public sealed class WoodFactor : PhysicalDetail
    {
        /// <summary>
        /// Passes the name and value straight to the base constructor with the unit fixed, so
        /// callers cannot give a factor a physical unit.
        /// </summary>
        public WoodFactor(string name, double value)
            : base(name, Core.Units.ETUnit.UNITLESS_UNIT, value)
        { }
    }
}

namespace IXRARIX.Design.Members.Wood
{
    public static class WoodCheckExtensions
    {
        /// <summary>
        /// Wraps the name and value in a WoodFactor and returns whatever WithDetail returns, so
        /// calls can be chained, as in unity.WithFactor("A", 1.0).WithFactor("B", 0.9), which adds
        /// two unitless details.
        /// </summary>
        public static CheckUnity WithFactor(this CheckUnity unity, string name, double value) => unity.WithDetail(new WoodFactor(name, value));
    }
}

namespace IXRARIX.Design.Members.Wood
{
    public static class WoodParameterEnums
    {
        /// <summary>
        /// The list is built by EnumHelpers on the first read of BeamTypes and the same list is
        /// reused on every later read.
        /// </summary>
        private static readonly System.Lazy<System.Collections.Generic.IReadOnlyList<WoodBeamType>> mBeamTypes = Core.Utility.EnumHelpers.BuildLazyCollection<WoodBeamType>();

        public static System.Collections.Generic.IReadOnlyList<WoodBeamType> BeamTypes => mBeamTypes.Value;

        /// <summary>
        /// The default case throws for any value without a case here, including integers cast to
        /// WoodBeamType that match no declared member, so a new member needs a case added.
        /// </summary>
        public static string Name(this WoodBeamType beamType)
        {
            switch (beamType)
            {
                case WoodBeamType.SimplySupported: return "Simply Supported";
                case WoodBeamType.Continuous: return "Continuous";
                case WoodBeamType.Cantilever: return "Cantilever";
                default: throw new Core.Utility.IXRARIXException(@"Added a new WoodBeamType?");
            }
        }

        /// <summary>
        /// Built on the first read of LoadingPatterns and reused after that, like the other lazy
        /// lists in this class.
        /// </summary>
        private static readonly System.Lazy<System.Collections.Generic.IReadOnlyList<LoadingPattern>> mLoadingPatterns = Core.Utility.EnumHelpers.BuildLazyCollection<LoadingPattern>();

        public static System.Collections.Generic.IReadOnlyList<LoadingPattern> LoadingPatterns => mLoadingPatterns.Value;

        /// <summary>
        /// The labels separate point-load patterns by the count of equally spaced loads and by
        /// "w/o" or "w/ support". Seven or more loads share one label.
        /// </summary>
        public static string Name(this LoadingPattern loadingPattern)
        {
            switch (loadingPattern)
            {
                case LoadingPattern.Uniform: return "Uniform";
                case LoadingPattern.PointAtEnd: return "Point load at end";
                case LoadingPattern.PointAtCenterNoSupport: return "Point load at center w/o support";
                case LoadingPattern.PointAtCenterWithSupport: return "Point load at center w/ support";
                case LoadingPattern.TwoPointsNoSupport: return "2 equally spaced point loads w/o support";
                case LoadingPattern.TwoPointsWithSupport: return "2 equally spaced point loads w/ support";
                case LoadingPattern.ThreePointsWithSupport: return "3 equally spaced point loads w/ support";
                case LoadingPattern.FourPointsWithSupport: return "4 equally spaced point loads w/ support";
                case LoadingPattern.FivePointsWithSupport: return "5 equally spaced point loads w/ support";
                case LoadingPattern.SixPointsWithSupport: return "6 equally spaced point loads w/ support";
                case LoadingPattern.SevenOrMorePointsWithSupport: return "7+ equally spaced point loads w/ support";
                case LoadingPattern.EqualEndMoments: return "Equal end moments";
                case LoadingPattern.Other: return "Other";
                default: throw new Core.Utility.IXRARIXException(@"Added a new LoadingPattern?");
            }
        }

        /// <summary>
        /// Backs NotchTypes and is built on its first read.
        /// </summary>
        private static readonly System.Lazy<System.Collections.Generic.IReadOnlyList<NotchType>> mNotchTypes = Core.Utility.EnumHelpers.BuildLazyCollection<NotchType>();

        public static System.Collections.Generic.IReadOnlyList<NotchType> NotchTypes => mNotchTypes.Value;

        /// <summary>
        /// Returns short labels, with "Tens." and "Comp." marking the tension and compression
        /// faces.
        /// </summary>
        public static string Name(this NotchType notchType)
        {
            switch (notchType)
            {
                case NotchType.None: return "No Notches";
                case NotchType.TensionFace: return "Tens. Face Notches";
                case NotchType.CompressionFace: return "Comp. Face Notches";
                default: throw new Core.Utility.IXRARIXException(@"Added a new NotchType?");
            }
        }

        /// <summary>
        /// Backs ConditionTreatments and is built on its first read.
        /// </summary>
        private static readonly System.Lazy<System.Collections.Generic.IReadOnlyList<ConditionTreatment>> mConditionTreatments = Core.Utility.EnumHelpers.BuildLazyCollection<ConditionTreatment>();

        public static System.Collections.Generic.IReadOnlyList<ConditionTreatment> ConditionTreatments => mConditionTreatments.Value;

        /// <summary>
        /// Steaming has two members, and their labels differ only by the "(Normal)" or "(Marine)"
        /// suffix.
        /// </summary>
        public static string Name(this ConditionTreatment conditionTreatment)
        {
            switch (conditionTreatment)
            {
                case ConditionTreatment.AirDried: return "Air Dried";
                case ConditionTreatment.KilnDried: return "Kiln Dried";
                case ConditionTreatment.BoultonDrying: return "Boulton Drying";
                case ConditionTreatment.SteamingNormal: return "Steaming (Normal)";
                case ConditionTreatment.SteamingMarine: return "Steaming (Marine)";
                default: throw new Core.Utility.IXRARIXException(@"Added a new ConditionTreatment?");
            }
        }

        /// <summary>
        /// Backs WoodKMs and is built on its first read.
        /// </summary>
        private static readonly System.Lazy<System.Collections.Generic.IReadOnlyList<WoodKM>> mWoodKMs = Core.Utility.EnumHelpers.BuildLazyCollection<WoodKM>();

        public static System.Collections.Generic.IReadOnlyList<WoodKM> WoodKMs => mWoodKMs.Value;

        /// <summary>
        /// The labels are the digit strings "1200" and "2300" and not words, so they show as
        /// numbers in lists.
        /// </summary>
        public static string Name(this WoodKM woodKM)
        {
            switch (woodKM)
            {
                case WoodKM.TwelveHundred: return "1200";
                case WoodKM.TwentyThreeHundred: return "2300";
                default: throw new Core.Utility.IXRARIXException(@"Added a new WoodKM?");
            }
        }

        /// <summary>
        /// Backs WoodMoistures and is built on its first read.
        /// </summary>
        private static readonly System.Lazy<System.Collections.Generic.IReadOnlyList<WoodMoisture>> mWoodMoistures = Core.Utility.EnumHelpers.BuildLazyCollection<WoodMoisture>();

        public static System.Collections.Generic.IReadOnlyList<WoodMoisture> WoodMoistures => mWoodMoistures.Value;

        public static string Name(this WoodMoisture woodMoisture)
        {
            switch (woodMoisture)
            {
                case WoodMoisture.Dry: return "Dry Service Condition";
                case WoodMoisture.Wet: return "Wet Service Condition";
                default: throw new Core.Utility.IXRARIXException(@"Added a new WoodTemp?");
            }
        }

        /// <summary>
        /// Backs WoodTemps and is built on its first read.
        /// </summary>
        private static readonly System.Lazy<System.Collections.Generic.IReadOnlyList<WoodTemp>> mWoodTemps = Core.Utility.EnumHelpers.BuildLazyCollection<WoodTemp>();

        public static System.Collections.Generic.IReadOnlyList<WoodTemp> WoodTemps => mWoodTemps.Value;

        /// <summary>
        /// The labels describe adjacent Fahrenheit bands: Cool covers up to 100, Warm covers above
        /// 100 up to 125, and Hot covers above 125 up to 150.
        /// </summary>
        public static string Name(this WoodTemp woodTemp)
        {
            switch (woodTemp)
            {
                case WoodTemp.Cool: return "T <= 100F";
                case WoodTemp.Warm: return "100 F < T <= 125 F";
                case WoodTemp.Hot: return "125 F < T <= 150 F";
                default: throw new Core.Utility.IXRARIXException(@"Added a new WoodTemp?");
            }
        }

        /// <summary>
        /// Backs CFactors and is built on its first read.
        /// </summary>
        private static readonly System.Lazy<System.Collections.Generic.IReadOnlyList<CFactor>> mCFactors = Core.Utility.EnumHelpers.BuildLazyCollection<CFactor>();

        public static System.Collections.Generic.IReadOnlyList<CFactor> CFactors => mCFactors.Value;

        /// <summary>
        /// Returns the bare symbol. Two members differ from their enum names: Cincising gives "Ci"
        /// and Ctemp gives "Ct".
        /// </summary>
        public static string ShortName(this CFactor cFactor)
        {
            switch (cFactor)
            {
                case CFactor.CF: return "CF";
                case CFactor.CI: return "CI";
                case CFactor.CL: return "CL";
                case CFactor.CM: return "CM";
                case CFactor.CP: return "CP";
                case CFactor.CT: return "CT";
                case CFactor.CV: return "CV";
                case CFactor.Cc: return "Cc";
                case CFactor.Ccs: return "Ccs";
                case CFactor.Cct: return "Cct";
                case CFactor.Cfu: return "Cfu";
                case CFactor.Cincising: return "Ci";
                case CFactor.Cls: return "Cls";
                case CFactor.Cr: return "Cr";
                case CFactor.Ctemp: return "Ct";
                case CFactor.Cvr: return "Cvr";
                case CFactor.Cb: return "Cb";
                default: throw new Core.Utility.IXRARIXException(@"Added a new CFactor?");
            }
        }

        /// <summary>
        /// Each label is a description followed by a comma and the same symbol that ShortName
        /// returns. For example, CL gives "Beam Stability Factor, CL".
        /// </summary>
        public static string LongName(this CFactor cFactor)
        {
            switch (cFactor)
            {
                case CFactor.CF: return "Size Factor, CF";
                case CFactor.CI: return "Stress Interaction Factor, CI";
                case CFactor.CL: return "Beam Stability Factor, CL";
                case CFactor.CM: return "Wet Service Factor, CM";
                case CFactor.CP: return "Column Stability Factor, CP";
                case CFactor.CT: return "Buckling Stiffness Factor, CT";
                case CFactor.CV: return "Volume Factor, CV";
                case CFactor.Cc: return "Curvature Factor, Cc";
                case CFactor.Ccs: return "Critical Section Factor, Ccs";
                case CFactor.Cct: return "Condition Treatment Factor, Cct";
                case CFactor.Cfu: return "Flat Use Factor, Cfu";
                case CFactor.Cincising: return "Incising Factor, Ci";
                case CFactor.Cls: return "Load Sharing Factor, Cls";
                case CFactor.Cr: return "Repetitive Member Factor, Cr";
                case CFactor.Ctemp: return "Temperature Factor, Ct";
                case CFactor.Cvr: return "Shear Reduction Factor, Cvr";
                case CFactor.Cb: return "Buckling Area Factor, Cb";
                default: throw new Core.Utility.IXRARIXException(@"Added a new CFactor?");
            }
        }

        /// <summary>
        /// Writes 10 bytes: a 4-byte int stamp, the factor as a 2-byte Int16, and the same 4-byte
        /// stamp again. ReadCFactor reads them back in exactly this order.
        /// </summary>
        public static void WriteCFactor(System.IO.BinaryWriter stream, CFactor factor)
        {
            // Must equal the version that ReadCFactor passes to CheckVersion. Otherwise data
            // written here will not match what the reader expects.
            const int version = 20161006;
            stream.Write(version);
            // The enum is stored as a 16-bit number, not by name, so renaming members keeps files
            // readable but renumbering them changes what old files decode to.
            stream.Write((short)factor);
            stream.Write(version);
        }

        /// <summary>
        /// Reads the leading stamp through CheckVersion with the tag "CFactor" and the expected
        /// version, then reads the Int16 value. It then passes the returned version to
        /// DoubleCheckVersion, which sits against the trailing stamp.
        /// </summary>
        public static CFactor ReadCFactor(System.IO.BinaryReader stream)
        {
            var version = Core.Interfaces.ReadFile.CheckVersion(stream, @"CFactor", 20161006);
            var read = stream.ReadInt16();
            // This call comes after the Int16 read because WriteCFactor places the second stamp
            // after the value. Skipping it would leave those 4 bytes in the stream for the next
            // reader.
            Core.Interfaces.ReadFile.DoubleCheckVersion(stream, version);
            // The cast does not check that the number is a declared member. A number with no
            // member would later make ShortName or LongName throw.
            return (CFactor)read;
        }

        /// <summary>
        /// Backs CFactorOptions and is built on its first read.
        /// </summary>
        private static readonly System.Lazy<System.Collections.Generic.IReadOnlyList<CFactorOption>> mCFactorOptions = Core.Utility.EnumHelpers.BuildLazyCollection<CFactorOption>();

        public static System.Collections.Generic.IReadOnlyList<CFactorOption> CFactorOptions => mCFactorOptions.Value;

        /// <summary>
        /// Maps the three options to labels that match their member names word for word.
        /// </summary>
        public static string Name(this CFactorOption cFactorOption)
        {
            switch (cFactorOption)
            {
                case CFactorOption.Ignore: return "Ignore";
                case CFactorOption.Calculate: return "Calculate";
                case CFactorOption.Override: return "Override";
                default: throw new Core.Utility.IXRARIXException(@"Added a new CFactorOption?");
            }
        }
    }
}
