/*
 * Holds one structure's wind-load settings and turns them into velocity pressures and surface
 * design pressures. Those settings cover exposure, enclosure, plan dimensions, internal pressure
 * sign, roof value, Kd, topography, large-volume reduction and air density. Each enum has a label
 * map, and the *Name properties use it to turn the current value back into display text. Write and
 * the binary Read store every field in one fixed order between two copies of an int signature, and
 * the XML Read fills the same fields by element name. Both formats store enums as integers, so
 * enum member order must not change. The surface methods pick a cp from tables through
 * tableInterpolator and pass it to DesignWindPressure, which multiplies WindVelocityPressure_qz
 * (itself built from DetermineKz and DetermineKzt) by Kd, gust factor and cp.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.VisualAnalysis.Data.Structure;

namespace IXRARIX.VisualAnalysis.Data.Loads
{
    public class WindLoadParameters
    {
        /// <summary>
        /// Surface kinds a pressure can be asked for; AreaMap gives each one a display label.
        /// </summary>
        public enum WindAreaType
        {
            WindwardWall,
            LeewardWall,
            SideWall,
            FlatRoof,
            LeewardRoof,
            WindwardRoof,
            SideRoof
        }
        /// <summary>
        /// Maps are typed as Dictionary&lt;string, Enum&gt;, so a lookup returns a boxed Enum that
        /// callers must cast back to WindAreaType.
        /// </summary>
        public static Dictionary<string, Enum> AreaMap = new Dictionary<string, Enum>
        {
            { "Flat Roof", WindAreaType.FlatRoof },
            { "Leeward Roof", WindAreaType.LeewardRoof },
            { "Leeward Wall", WindAreaType.LeewardWall },
            { "Side Roof", WindAreaType.SideRoof },
            { "Side Wall", WindAreaType.SideWall },
            { "Windward Roof", WindAreaType.WindwardRoof },
            { "Windward Wall", WindAreaType.WindwardWall },
        };

        /// <summary>
        /// Member order is a stored and indexed value: B, C and D are 0, 1 and 2, which select the
        /// K1 row in DetermineKzt and the integer written to binary files.
        /// </summary>
        public enum WindExposure
        {
            B,
            C,   // User Selection should be C, not D
            D
        }

        /// <summary>
        /// Holds one entry per WindExposure member, so ExposureCategoryName finds a label for every
        /// defined value.
        /// </summary>
        public static Dictionary<string, Enum> ExposureMap = new Dictionary<string, Enum>
        {
            { "Category B", WindExposure.B },
            { "Category C", WindExposure.C },
            { "Category D", WindExposure.D },
        };

        /// <summary>
        /// PartiallyEnclosed is 0, so default(WindEnclosure) is PartiallyEnclosed, but both
        /// constructors set Enclosed explicitly.
        /// </summary>
        public enum WindEnclosure
        {
            PartiallyEnclosed,
            Enclosed,
            PartiallyOpen
        }

        public static Dictionary<string, Enum> EnclosureMap = new Dictionary<string, Enum>
        {
            { "Enclosed", WindEnclosure.Enclosed },
            { "Partially Enclosed", WindEnclosure.PartiallyEnclosed },
            { "Partially Open", WindEnclosure.PartiallyOpen },
        };

        /// <summary>
        /// Mirrors the sign used by internalPressureSign and the XML reader: Inward is -1, Outward
        /// is +1 and None is 0.
        /// </summary>
        public enum WindInternalPressure
        {
            Inward,
            Outward,
            None
        }

        public static Dictionary<string, Enum> InternalMap = new Dictionary<string, Enum>
        {
            { "Inward", WindInternalPressure.Inward },
            { "Outward", WindInternalPressure.Outward },
            { "None", WindInternalPressure.None },
        };

        /// <summary>
        /// Chosen in the XML reader by the UseSecondRoofPressure flag, where true gives Second and
        /// false gives First.
        /// </summary>
        public enum WindRoofValue
        {
            First,
            Second
        }

        public static Dictionary<string, Enum> RoofMap = new Dictionary<string, Enum>
        {
            { "First Value", WindRoofValue.First },
            { "Second Value", WindRoofValue.Second },
        };

        /// <summary>
        /// Order matters: Escarpment2D, Ridge2D and Asymmetric3D are 0, 1 and 2, which index the K1
        /// columns and the gamma array in DetermineKzt.
        /// </summary>
        public enum WindHillShape
        {
            Escarpment2D,
            Ridge2D,
            Asymmetric3D
        }

        public static Dictionary<string, Enum> HillMap = new Dictionary<string, Enum>
        {
            { "2D Escarpment", WindHillShape.Escarpment2D },
            { "2D Ridge", WindHillShape.Ridge2D },
            { "Asymmetric (3D)", WindHillShape.Asymmetric3D },
        };

        /// <summary>
        /// Every one of these 17 fields is copied by Assign, written by Write and read back by both
        /// Read overloads, so a new field must be added to all four.
        /// </summary>
        WindExposure mWindExposure;
        WindEnclosure mWindEnclosure;
        double mWindWidth;
        double mWindSideLength;
        WindInternalPressure mWindInternal;
        WindRoofValue mWindRoof;
        double mWindKd;
        bool mWindTopographic;
        WindHillShape mWindHillShape;
        double mWindTopoH;
        double mWindTopoLh;
        double mWindTopoX;
        /// <summary>
        /// Used only by DetermineRi, and only when the enclosure is PartiallyEnclosed and the
        /// opening area is above zero.
        /// </summary>
        bool mWindLargeVolumeReduction;
        double mWindLargeVolumeAog;
        double mWindLargeVolumeVi;
        /// <summary>
        /// When the flag is false, DetermineCd uses 0.00256 and WindVelocityPressure_qz uses its
        /// own built-in density instead of mWindAirDensity.
        /// </summary>
        bool mWindAirDensityAdjustment;
        double mWindAirDensity;

        /// <summary>
        /// Fields not set here keep their C# defaults: RoofValue First, hill shape Escarpment2D,
        /// and the topographic, large-volume and air-density flags all false.
        /// </summary>
        public WindLoadParameters()
        {
            mWindExposure = WindExposure.C;
            mWindEnclosure = WindEnclosure.Enclosed;
            mWindWidth = 120.0;
            mWindSideLength = 120.0;
            mWindInternal = WindInternalPressure.Outward;
            mWindKd = 0.85;
            mWindTopoH = 180.0;
            mWindTopoLh = 120.0;
            mWindTopoX = 120.0;
            mWindLargeVolumeAog = 120.0 * 120.0;
            mWindLargeVolumeVi = 120.0 * 120.0 * 120.0;
            mWindAirDensity = 4.435266203703704e-08;
        }

        /// <summary>
        /// Sets the same defaults as the parameterless constructor, then Assign overwrites every
        /// field, so the defaults only matter if Assign stops partway.
        /// </summary>
        public WindLoadParameters(WindLoadParameters copy)
        {
            mWindExposure = WindExposure.C;
            mWindEnclosure = WindEnclosure.Enclosed;
            mWindWidth = 120.0;
            mWindSideLength = 120.0;
            mWindInternal = WindInternalPressure.Outward;
            mWindKd = 0.85;
            mWindTopoH = 180.0;
            mWindTopoLh = 120.0;
            mWindTopoX = 120.0;
            mWindLargeVolumeAog = 120.0 * 120.0;
            mWindLargeVolumeVi = 120.0 * 120.0 * 120.0;
            mWindAirDensity = 4.435266203703704e-08;

            Assign(copy);
        }

        /// <summary>
        /// Copies field by field; every field is a value type, so later edits to copy do not reach
        /// this instance.
        /// </summary>
        public void Assign(WindLoadParameters copy)
        {
            // If execution carries on past this check with a null copy, the first field read
            // throws NullReferenceException.
            Debugging.AssertCondition(copy != null, "Null wind load copy");

            mWindExposure = copy.mWindExposure;
            mWindEnclosure = copy.mWindEnclosure;
            mWindWidth = copy.mWindWidth;
            mWindSideLength = copy.mWindSideLength;
            mWindInternal = copy.mWindInternal;
            mWindRoof = copy.mWindRoof;
            mWindKd = copy.mWindKd;
            mWindTopographic = copy.mWindTopographic;
            mWindHillShape = copy.mWindHillShape;
            mWindTopoH = copy.mWindTopoH;
            mWindTopoLh = copy.mWindTopoLh;
            mWindTopoX = copy.mWindTopoX;
            mWindLargeVolumeReduction = copy.mWindLargeVolumeReduction;
            mWindLargeVolumeAog = copy.mWindLargeVolumeAog;
            mWindLargeVolumeVi = copy.mWindLargeVolumeVi;
            mWindAirDensityAdjustment = copy.mWindAirDensityAdjustment;
            mWindAirDensity = copy.mWindAirDensity;
        }

        /// <summary>
        /// Writes a 17-field record framed by the same int signature at both ends, which the binary
        /// Read checks before and after reading.
        /// </summary>
        public void Write(BinaryWriter stream)
        {
            stream.Write(20150625);

            // Enums are narrowed to Int16, doubles take 8 bytes and bools 1 byte, and Read must
            // use the matching reader calls in exactly this order.
            stream.Write((Int16)(int)mWindExposure);
            stream.Write((Int16)(int)mWindEnclosure);
            stream.Write(mWindWidth);
            stream.Write(mWindSideLength);
            stream.Write((Int16)(int)mWindInternal);
            stream.Write((Int16)(int)mWindRoof);
            stream.Write(mWindKd);
            stream.Write(mWindTopographic);
            stream.Write((Int16)(int)mWindHillShape);
            stream.Write(mWindTopoH);
            stream.Write(mWindTopoLh);
            stream.Write(mWindTopoX);
            stream.Write(mWindLargeVolumeReduction);
            stream.Write(mWindLargeVolumeAog);
            stream.Write(mWindLargeVolumeVi);
            stream.Write(mWindAirDensityAdjustment);
            stream.Write(mWindAirDensity);

            stream.Write(20150625);
        }

        /// <summary>
        /// Reads the fields in the same order and with the same widths as Write; a field out of
        /// order shifts every value after it.
        /// </summary>
        public void Read(BinaryReader stream, IReadReference project)
        {
            // The value returned here is handed to DoubleCheckVersion at the end, so the trailing
            // signature is compared with the one read first.
            int signature = ReadFile.CheckVersion(stream, "WindLoad", 20150625);

            mWindExposure = (WindExposure)stream.ReadInt16();
            mWindEnclosure = (WindEnclosure)stream.ReadInt16();
            mWindWidth = stream.ReadDouble();
            mWindSideLength = stream.ReadDouble();
            mWindInternal = (WindInternalPressure)stream.ReadInt16();
            mWindRoof = (WindRoofValue)stream.ReadInt16();
            mWindKd = stream.ReadDouble();
            mWindTopographic = stream.ReadBoolean();
            mWindHillShape = (WindHillShape)stream.ReadInt16();
            mWindTopoH = stream.ReadDouble();
            mWindTopoLh = stream.ReadDouble();
            mWindTopoX = stream.ReadDouble();
            mWindLargeVolumeReduction = stream.ReadBoolean();
            mWindLargeVolumeAog = stream.ReadDouble();
            mWindLargeVolumeVi = stream.ReadDouble();
            mWindAirDensityAdjustment = stream.ReadBoolean();
            mWindAirDensity = stream.ReadDouble();

            ReadFile.DoubleCheckVersion(stream, signature);
        }

        /// <summary>
        /// Sets all 17 fields from named elements, converting the enum values straight from their
        /// stored integers, so the XML integers follow the same enum order as the binary format.
        /// </summary>
        public void Read(XElement xData, IReadReference project)
        {
            mWindKd = XML.ParseDouble(xData, "DirectionalityFactor");
            mWindExposure = (WindExposure)XML.ParseInt(xData, "WindCategory");
            mWindEnclosure = (WindEnclosure)XML.ParseInt(xData, "EnclosureCategory");
            mWindWidth = XML.ParseDouble(xData, "WindwardWallDimension");
            mWindSideLength = XML.ParseDouble(xData, "SideWallDimension");
            mWindTopographic = XML.ParseBool(xData, "TopoEffects");
            mWindHillShape = (WindHillShape)XML.ParseInt(xData, "TopoType");
            mWindTopoH = XML.ParseDouble(xData, "TopoH");
            mWindTopoLh = XML.ParseDouble(xData, "TopoLh");
            mWindTopoX = XML.ParseDouble(xData, "TopoX");
            mWindLargeVolumeReduction = XML.ParseBool(xData, "LargeVolume");
            mWindLargeVolumeVi = XML.ParseDouble(xData, "InternalVolume");
            mWindLargeVolumeAog = XML.ParseDouble(xData, "OpenArea");
            mWindAirDensityAdjustment = XML.ParseBool(xData, "DensityModification");
            mWindAirDensity = XML.ParseDouble(xData, "AirDensity");
            // Only the sign counts: for example -2.0 gives Inward, 0.5 gives Outward and exactly 0
            // gives None.
            double internalPressureSign = XML.ParseDouble(xData, "InternalPressureSign");
            if (internalPressureSign > 0)
            {
                mWindInternal = WindInternalPressure.Outward;
            }
            else if (internalPressureSign < 0)
            {
                mWindInternal = WindInternalPressure.Inward;
            }
            else
            {
                mWindInternal = WindInternalPressure.None;
            }
            if (XML.ParseBool(xData, "UseSecondRoofPressure"))
            {
                mWindRoof = WindRoofValue.Second;
            }
            else
            {
                mWindRoof = WindRoofValue.First;
            }
        }

        public WindExposure ExposureCategory
        {
            get
            {
                return mWindExposure;
            }
            set
            {
                mWindExposure = value;
            }
        }

        /// <summary>
        /// Matches by member name through ToString and returns null when nothing matches, for
        /// example for an enum value cast from an out-of-range stored integer.
        /// </summary>
        public string ExposureCategoryName
        {
            get { return ExposureMap.FirstOrDefault(m => m.Value.ToString() == ExposureCategory.ToString()).Key; }
        }

        public WindEnclosure EnclosureCategory
        {
            get
            {
                return mWindEnclosure;
            }
            set
            {
                mWindEnclosure = value;
            }
        }

        public string EnclosureCategoryName
        {
            get { return EnclosureMap.FirstOrDefault(m => m.Value.ToString() == EnclosureCategory.ToString()).Key; }
        }

        public double ProjectedWidth
        {
            get
            {
                return mWindWidth;
            }
            set
            {
                mWindWidth = value;
            }
        }

        public double SideLength
        {
            get
            {
                return mWindSideLength;
            }
            set
            {
                mWindSideLength = value;
            }
        }

        public WindInternalPressure InternalPressure
        {
            get
            {
                return mWindInternal;
            }
            set
            {
                mWindInternal = value;
            }
        }
        
        public string InternalPressureName
        {
            get { return InternalMap.FirstOrDefault(m => m.Value.ToString() == InternalPressure.ToString()).Key; }
        }

        public WindRoofValue RoofValue
        {
            get
            {
                return mWindRoof;
            }
            set
            {
                mWindRoof = value;
            }
        }
        public string RoofValueName
        {
            get { return RoofMap.FirstOrDefault(m => m.Value.ToString() == RoofValue.ToString()).Key; }
        }

        public double Kd
        {
            get
            {
                return mWindKd;
            }
            set
            {
                mWindKd = value;
            }
        }

        public bool TopoEffects
        {
            get
            {
                return mWindTopographic;
            }
            set
            {
                mWindTopographic = value;
            }
        }

        public WindHillShape TopoHillShape
        {
            get
            {
                return mWindHillShape;
            }
            set
            {
                mWindHillShape = value;
            }
        }

        public double TopoH
        {
            get
            {
                return mWindTopoH;
            }
            set
            {
                mWindTopoH = value;
            }
        }

        public double TopoLh
        {
            get
            {
                return mWindTopoLh;
            }
            set
            {
                mWindTopoLh = value;
            }
        }

        public double TopoX
        {
            get
            {
                return mWindTopoX;
            }
            set
            {
                mWindTopoX = value;
            }
        }

        public bool LargeVolume
        {
            get
            {
                return mWindLargeVolumeReduction;
            }
            set
            {
                mWindLargeVolumeReduction = value;
            }
        }

        public double LargeVolumeAog
        {
            get
            {
                return mWindLargeVolumeAog;
            }
            set
            {
                mWindLargeVolumeAog = value;
            }
        }

        public double LargeVolumeVi
        {
            get
            {
                return mWindLargeVolumeVi;
            }
            set
            {
                mWindLargeVolumeVi = value;
            }
        }

        public bool AirDensityAdjustment
        {
            get
            {
                return mWindAirDensityAdjustment;
            }
            set
            {
                mWindAirDensityAdjustment = value;
            }
        }

        public double AirDensity
        {
            get
            {
                return mWindAirDensity;
            }
            set
            {
                mWindAirDensity = value;
            }
        }

        /// <summary>
        /// Returns the same Kzt as the four-argument overload and discards the three factors.
        /// </summary>
        public double DetermineKzt(double _z)
        {
            return DetermineKzt(_z, out _, out _, out _);
        }

        /// <summary>
        /// Gives Kzt = max((1 + K1·K2·K3)², 1); when topography is off or a gate fails, all three
        /// factors stay 0 and Kzt is exactly 1.
        /// </summary>
        public double DetermineKzt(double _z, out double Kone, out double Ktwo, out double Kthree)
        {
            Kone = 0.0;
            Ktwo = 0.0;
            Kthree = 0.0;
            
            // With the defaults TopoH 180 and TopoLh 120 the ratio is 1.5, so this gate passes.
            bool hLhratio = TopoH / TopoLh >= 0.2;
            // Non-B exposures need TopoH of at least 180 and exposure B needs at least 720; the
            // default 180 passes for C and D but not for B.
            bool hCheck = ((ExposureCategory != WindExposure.B && TopoH >= 90.0 * 2.0) || (ExposureCategory == WindExposure.B && TopoH >= 180.0 * 4.0));
            if (TopoEffects && hLhratio && hCheck)
            {
                // Rows are indexed by exposure and columns by hill shape; for example exposure C
                // with Escarpment2D reads row 1, column 0, which is 0.85.
                double[,] K1 = new double[,]
                {
                    {0.75, 1.3, 0.95},
                    {0.85, 1.45, 1.05},
                    {0.95, 1.55, 1.15},
                };
                double[] gamma = new double[] { 2.5, 3.0, 4.0 };
                // mu is 4.0 only for an escarpment with TopoX of zero or more; every ridge, every
                // 3D hill and any escarpment point with negative TopoX uses 1.5.
                double mu = TopoHillShape == WindHillShape.Escarpment2D && TopoX >= 0.0 ? 4.0 : 1.5; 
                double K1X = Math.Min(TopoH / TopoLh, 0.5);
                // Once H/Lh is above 0.5, the length scale becomes 2·H, so the defaults give L =
                // 360.
                double L = (TopoH / TopoLh) > 0.5 ? 2.0 * TopoH : TopoLh;

                // K1X caps H/Lh at 0.5, so the defaults with exposure C and an escarpment give
                // 0.85 × 0.5 = 0.425.
                Kone = K1[(int)ExposureCategory, (int)TopoHillShape] * K1X;
                // Falls linearly with |TopoX| and floors at 0; the defaults give 1 − 120/(360·4) ≈
                // 0.917.
                Ktwo = Math.Max(1.0 - Math.Abs(TopoX) / (L * mu), 0.0);
                // Decays with height _z; at _z = 0 it is 1, so the defaults give Kzt = (1 +
                // 0.425·0.917)² ≈ 1.93.
                Kthree = Math.Max(Math.Exp(-gamma[(int)TopoHillShape] * _z / L), 0.0);
            }

            double Kzt = Math.Max(Math.Pow((1.0 + Kone * Ktwo * Kthree), 2.0), 1.0);

            return Kzt;
        }

        /// <summary>
        /// With the adjustment on, Cd scales linearly with density; the constructor's default
        /// density gives about 0.00256, the same as the unadjusted value.
        /// </summary>
        public double DetermineCd()
        {
            double Cd = 0.00256;

            if (mWindAirDensityAdjustment)
            {
                Cd = 57719.25465838509 * mWindAirDensity;
            }

            return Cd;
        }

        /// <summary>
        /// Only a PartiallyEnclosed building with LargeVolume set and a positive opening area gets
        /// a reduction; every other case returns 1.
        /// </summary>
        public double DetermineRi()
        {
            // For most buildings (all whose internal air pressure is negligible relative to the external air pressure), Ri will equal 1.
            double Ri = 1.0;

            if (LargeVolume)
            {
                double Vi = mWindLargeVolumeVi;
                double Aog = mWindLargeVolumeAog;
                if (EnclosureCategory == WindEnclosure.PartiallyEnclosed && LargeVolume && (Aog > 0.0))
                {
                    // Using the constructor defaults (Aog 14400, Vi 1728000), Vi/(273600·Aog) ≈
                    // 0.00044, so Ri ≈ 0.5·(1 + 0.99978) ≈ 0.9999; with positive Vi the result
                    // stays below 1.
                    Ri = 0.5 * (1.0 + 1.0 / Math.Pow((1.0 + Vi / (273600.0 * Aog)), 0.5));
                    if (Ri > 1.0) { Ri = 1.0; }
                }
                else
                {
                    Ri = 1.0;
                }
            }

            return Ri;
        }

        /// <summary>
        /// Power-law profile from the exposure parameters: heights below 180 are raised to 180
        /// first, so every z up to 180 gives the same Kz.
        /// </summary>
        public double DetermineKz(double z)
        {
            var (alpha, zg) = GetExposureLawParameters();

            if (z <= zg)
            {
                // For exposure C (alpha 9.8, zg 29520), z = 360 gives 2.41·(360/29520)^(2/9.8) ≈
                // 0.98, and z = 0 is clamped to 180 and gives about 0.85.
                double val = 2.41 * Math.Pow(Math.Max(15.0 * 12.0, z) / zg, 2.0 / alpha); // Eq. 6-3
                return val;
            }
            else if (z <= 3280.0 * 12.0) // Eq. 6-4
            {
                return 2.41;
            }
            else
            {
                return 100.0;
            }
        }

        /// <summary>
        /// Returns (alpha, zg) per exposure; an enum value outside B, C and D, for example one read
        /// from a bad file, throws here.
        /// </summary>
        private (double, double) GetExposureLawParameters()
        {
            switch (ExposureCategory)
            {
                case WindExposure.B:
                    return (7.5, 39360.0);
                case WindExposure.C:
                    return (9.8, 29520.0);
                case WindExposure.D:
                    return (11.5, 23220.0);
                default:
                    throw new ArgumentOutOfRangeException(nameof(ExposureCategory), ExposureCategory, null);
            }
        }

        /// <summary>
        /// Converts the internal-pressure setting back into the -1, +1 or 0 sign that the XML
        /// reader turns into the enum.
        /// </summary>
        public double internalPressureSign
        {
            get
            {
                if (mWindInternal == WindInternalPressure.Inward)
                {
                    return -1.0;
                }
                else if (mWindInternal == WindInternalPressure.Outward)
                {
                    return 1.0;
                }
                else
                {
                    return 0.0;
                }
            }
        }

        /// <summary>
        /// Of the surface methods, only this one subtracts the ground elevation, so z is a height
        /// above ground while the others take meanRoofHeight as given.
        /// </summary>
        public double windwardWallPressure(double z, double groundElev, double windSpeed, double gustFactor)
        {
            z = z - groundElev;
            return DesignWindPressure(z, windSpeed, Kd, gustFactor, 0.8);
        }

        /// <summary>
        /// Non-positive L or B returns 0 pressure once the debug check has run.
        /// </summary>
        public double leewardWallPressure(double L, double B, double meanRoofHeight, double windSpeed, double gustFactor)
        {
            Debugging.CheckCondition(B > 0.0);

            if (B <= 0.0)
            {
                return 0.0;
            }

            Debugging.CheckCondition(L > 0.0);

            if (L <= 0.0)
            {
                return 0.0;
            }

            double[] lbratioTable = { 0.0, 1.0, 2.0, 4.0 };
            double[] cpTable = { -0.5, -0.5, -0.3, -0.2 };

            // cp follows L/B: up to 1 it is -0.5, at 2 it is -0.3, from 4 up it is -0.2, and L/B =
            // 3 interpolates to -0.25.
            double cp = tableInterpolator(4, lbratioTable, cpTable, (L / B));

            return DesignWindPressure(meanRoofHeight, windSpeed, Kd, gustFactor, cp);
        }

        /// <summary>
        /// Applies a fixed cp of -0.7 at mean roof height.
        /// </summary>
        public double sideWallPressure(double meanRoofHeight, double windSpeed, double gustFactor)
        {
            return DesignWindPressure(meanRoofHeight, windSpeed, Kd, gustFactor, -0.7);
        }

        /// <summary>
        /// Chooses cp by which band the distance x falls into (0 to h/2, up to h, up to 2h, beyond
        /// 2h), then interpolates on h/L between 0.5 and 1.0.
        /// </summary>
        public double flatRoofPressureA(double L, double x, double B, double area, double meanRoofHeight, double windSpeed, double gustFactor)
        {
            Debugging.CheckCondition(L > 0 && B > 0);

            if (L <= 0.0 || B <= 0)
            {
                return 0.0;
            }
            double h = meanRoofHeight;
            double maxKzt;
            double[] areaTable = { 14400.0, 28800.0, 144000.0 };
            double[] maxKztTable = { 1.0, 0.9, 0.8 };

            // The reduction factor comes from an area interpolated in the area table: h/2·B when L
            // exceeds h/2, otherwise L·B. For example h 240 and B 600 give 72000 and a factor of
            // 0.8625.
            if (L > h / 2.0)
            {
                maxKzt = tableInterpolator(3, areaTable, maxKztTable, (h / 2.0 * B));
            }
            else
            {
                area = L * B;

                maxKzt = tableInterpolator(3, areaTable, maxKztTable, area);
            }

            double[] xOverhTable = { 0.5, 1.0 };

            double[] cp1 = { -0.9, -1.3 * maxKzt };
            double[] cp2 = { -0.9, -0.7 };
            double[] cp3 = { -0.5, -0.7 };
            double[] cp4 = { -0.3, -0.7 };

            double cp = 0;

            // A negative x matches no band, so cp stays 0 and the pressure returned is 0.
            if (x >= 0 && x <= h / 2.0)
            {
                cp = tableInterpolator(2, xOverhTable, cp1, (h / L));
            }
            else if (x > h / 2.0 && x <= h)
            {
                cp = tableInterpolator(2, xOverhTable, cp2, (h / L));
            }
            else if (x > h && x <= 2.0 * h)
            {
                cp = tableInterpolator(2, xOverhTable, cp3, (h / L));
            }
            else if (x > 2.0 * h)
            {
                cp = tableInterpolator(2, xOverhTable, cp4, (h / L));
            }

            return DesignWindPressure(h, windSpeed, Kd, gustFactor, cp);
        }

        //0 to h/2
        public double flatRoofPressureB(double meanRoofHeight, double windSpeed, double gustFactor)
        {
            // Applies a fixed cp of -0.18 at mean roof height.
            return DesignWindPressure(meanRoofHeight, windSpeed, Kd, gustFactor, -0.18);
        }

        /// <summary>
        /// Interpolates twice: each of three h/L rows is interpolated on the slope, and the three
        /// results are then interpolated on h/L.
        /// </summary>
        public double leewardRoofPressure(double theta, double L, double meanRoofHeight, double windSpeed, double gustFactor)
        {
            Debugging.CheckCondition(L > 0.0);
            if (L <= 0.0)
            {
                return 0;
            }

            // theta arrives in radians and is converted to degrees because the table keys are
            // degrees.
            theta = theta * 180.0 / Math.PI;
            double htorlTableVal1, htorlTableVal2, htorlTableVal3;

            double[] thetaTable = { 10.0, 15.0, 20.0 };
            double[] htorlTable = { 0.25, 0.5, 1.00 };
            double[] cp1_Table = { -0.3, -0.5, -0.6 };
            double[] cp2_Table = { -0.5, -0.5, -0.6 };
            double[] cp3_Table = { -0.7, -0.6, -0.6 };
            htorlTableVal1 = tableInterpolator(3, thetaTable, cp1_Table, theta);
            htorlTableVal2 = tableInterpolator(3, thetaTable, cp2_Table, theta);
            htorlTableVal3 = tableInterpolator(3, thetaTable, cp3_Table, theta);

            double[] cps = { htorlTableVal1, htorlTableVal2, htorlTableVal3 };

            // For example 12.5° with h/L ≤ 0.25 gives -0.4, halfway between -0.3 and -0.5 in the
            // first row.
            double cp = tableInterpolator(3, htorlTable, cps, (meanRoofHeight / L));

            return DesignWindPressure(meanRoofHeight, windSpeed, Kd, gustFactor, cp);
        }

        /// <summary>
        /// Follows the same two-step interpolation over eight slope points; here the area argument
        /// goes straight into the reduction-factor table.
        /// </summary>
        public double windwardRoofPressureA(double theta, double L, double area, double meanRoofHeight, double windSpeed, double gustFactor)
        {
            Debugging.CheckCondition(L > 0.0);
            if (L <= 0.0)
            {
                return 0;
            }

            theta = theta * 180.0 / Math.PI;
            double[] areaTable = { 14400.0, 28800.0, 144000.0 };
            double[] maxKztTable = { 1.0, 0.9, 0.8 };

            double maxKzt = tableInterpolator(3, areaTable, maxKztTable, area);
            double htorlTableVal1, htorlTableVal2, htorlTableVal3;

            double[] thetaTable = { 10, 15, 20, 25, 30, 35, 45, 60 };
            double[] htorlTable = { 0.25, 0.5, 1.0 };
            double[] cp1_Table = { -0.7, -0.5, -0.3, -0.2, -0.2, 0, 0, 0 };
            double[] cp2_Table = { -0.9, -0.7, -0.4, -0.3, -0.2, -0.2, 0, 0 };
            // Only the first entry of the h/L ≥ 1.0 row is scaled by the area factor, so it
            // affects slopes below 15° only.
            double[] cp3_Table = { -1.3 * maxKzt, -1, -0.7, -0.5, -0.3, -0.2, 0, 0 };
            
            htorlTableVal1 = tableInterpolator(8, thetaTable, cp1_Table, theta);
            htorlTableVal2 = tableInterpolator(8, thetaTable, cp2_Table, theta);
            htorlTableVal3 = tableInterpolator(8, thetaTable, cp3_Table, theta);

            double[] cps = { htorlTableVal1, htorlTableVal2, htorlTableVal3 };

            double cp = tableInterpolator(3, htorlTable, cps, (meanRoofHeight / L));

            return DesignWindPressure(meanRoofHeight, windSpeed, Kd, gustFactor, cp);
        }

        /// <summary>
        /// Follows the same two-step interpolation as the other windward roof method, with the
        /// positive-side tables.
        /// </summary>
        public double windwardRoofPressureB(double theta, double L, double meanRoofHeight, double windSpeed, double gustFactor)
        {
            Debugging.CheckCondition(L > 0.0);
            if (L <= 0.0)
            {
                return 0;
            }

            theta = theta * 180.0 / Math.PI;
            double htorlTableVal1, htorlTableVal2, htorlTableVal3;

            double[] thetaTable = { 10, 15, 20, 25, 30, 35, 45, 60 };
            double[] htorlTable = { 0.25, 0.5, 1.0 };
            double[] cp1_Table = { -0.18, 0, 0.2, 0.3, 0.3, 0.4, 0.4, 0.6 };
            double[] cp2_Table = { -0.18, -0.18, 0, 0.2, 0.2, 0.3, 0.4, 0.6 };
            double[] cp3_Table = { -0.18, -0.18, -0.18, 0, 0.2, 0.2, 0.3, 0.6 };

            htorlTableVal1 = tableInterpolator(8, thetaTable, cp1_Table, theta);
            htorlTableVal2 = tableInterpolator(8, thetaTable, cp2_Table, theta);
            htorlTableVal3 = tableInterpolator(8, thetaTable, cp3_Table, theta);
            double[] cps = { htorlTableVal1, htorlTableVal2, htorlTableVal3 };
            double cp = tableInterpolator(3, htorlTable, cps, (meanRoofHeight / L));
            // Steep slopes override the table: 70° gives cp 0.7, and anything above 80° gives 0.8.
            if (theta >=  60)
            {
                cp = 0.01*(theta);
            }
            if(theta > 80)
            {
                cp = 0.8;
            }
            return DesignWindPressure(meanRoofHeight, windSpeed, Kd, gustFactor, cp);
        }

        /// <summary>
        /// Linear interpolation clamped at both ends; it needs xValues in ascending order with at
        /// least n entries in both arrays.
        /// </summary>
        private double tableInterpolator(int n, double[] xValues, double[] yValues, double x)
        {
            double a;

            if (x >= xValues[n - 1]) { a = yValues[n - 1]; }
            else if (x <= xValues[0]) { a = yValues[0]; }
            else
            {
                int position = 0;
                // Stops at the first key not below x; the end checks above keep position between 1
                // and n − 1.
                for (; x > xValues[position]; position++)
                {
                    ;
                }
                // For the leeward table at x = 3, position lands on key 4.0, giving -0.3 + (3 −
                // 2)·(0.1)/(2) = -0.25.
                a = yValues[position - 1] + (x - xValues[position - 1])
                    * (yValues[position] - yValues[position - 1])
                    / (xValues[position] - xValues[position - 1]);
            }

            return a;
        }

        /// <summary>
        /// Computes q·Kz·Kzt·V², where Kzt is evaluated at the same z as Kz; DetermineCd is not
        /// part of this path.
        /// </summary>
        public double WindVelocityPressure_qz(double z, double windSpeed)
        {
            double airDensity = AirDensityAdjustment ? AirDensity : 4.435266203703703e-08;
            double _q = 0.5 * airDensity * 0.002587991718426501 * 17.6 * 17.6;
            double Kz = DetermineKz(z);
            double Kzt = DetermineKzt(z);
            double V = windSpeed;
            // Velocity pressure grows with the square of wind speed, so doubling windSpeed
            // multiplies the result by 4.
            double _qz = _q * Kz * Kzt * V * V;
            return _qz;
        }

        /// <summary>
        /// Plain product of its four inputs; the sign of c gives the sign of the pressure.
        /// </summary>
        public double DesignWindPressure(double qh, double kd, double g, double c)
        {
            return qh * kd * g * c;
        }

        /// <summary>
        /// Shared by every surface method, so any change to velocity pressure reaches all of them.
        /// </summary>
        private double DesignWindPressure(double z, double windSpeed, double kd, double g, double c)
        {
            return DesignWindPressure(WindVelocityPressure_qz(z, windSpeed), kd, g, c);
        }

        /// <summary>
        /// Multiplies a shape Cf (round 0.9, rectangular 2.0, other 1.6) by a factor taken from
        /// Length/diameter bands.
        /// </summary>
        public double MemberShapeCf(Member member, double diameter)
        {
            double cf = 1.6; // assume an elongated member
            if (member.Section.IsRound)
            {
                cf = 0.9; // round members should use element Cf = 0.9 
            }
            else if (member.Section.IsRectangleOrSquare)
            {
                cf = 2.0;
            }

            // These values are from ASCE 7-16 Table 29.5-1
            double Kc = 0.6; // K = 1.0  and L/b > 7
            // A zero diameter with positive length makes the ratio infinite, which falls in the
            // top band and gives 1.0.
            double Le = member.Length;
            double rati = Le / diameter;
            if (rati >= 40)
            {
                Kc = 1.0;
            }
            else if (rati >= 8)
            {
                Kc = 0.8;
            }
            else if (rati >= 4)
            {
                Kc = 0.7;
            }
            // For example a rectangular member of length 240 and diameter 12 has a ratio of 20,
            // giving 0.8 × 2.0 = 1.6.
            return Kc * cf; // Eq 29.5-1
        }

        /// <summary>
        /// This function calculates the height factor for Wind + Ice loads given Structure Heights
        /// </summary>
        /// <param name="z"> Height in inches</param>
        /// <returns></returns>
        public double IceHeightFactor(double z)
        {
            // Heights of 900 ft and above use the fixed 1.4; below that, the power law gives about
            // 1.39 just under 900 ft.
            double kz = 1.4;
           
            double height = z / 12; // height in  feet
            if (height < 900)
            {
                // For example z = 1188 gives 99 ft, and (99/33)^0.10 = 3^0.10 ≈ 1.116.
                kz = Math.Pow((height / 33), 0.10);
            }
            
            return kz;
        }
    }
}
