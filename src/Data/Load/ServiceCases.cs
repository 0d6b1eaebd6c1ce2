/*
 * Service case contract and its enums. LSDirection names three axes and three axis pairs.
 * LoadSource lists load origins. Wind, seismic and wind-on-ice loads each have members for the six
 * signed axes, and wind also has twelve members for signed axis pairs. A service case reports its
 * source, whether it is included in analysis and in building codes, its load-pattern state, its
 * load count and descriptive text.
 */
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Utility.Reflection;
using System;

namespace IXRARIX.Data.Load
{
    public enum LSDirection
    { LSD_X, LSD_Y, LSD_Z, LSD_XY, LSD_YZ, LSD_ZX }

    public enum LoadSource
    {
        /// <summary>
        /// Values are positional from zero, so Dead_Loads is 0 and Live_Loads is 1. Inserting a
        /// member shifts every later value.
        /// </summary>
        Dead_Loads, Live_Loads, Live_Assembly_Loads,
        Roof_Loads, Rain_Loads, Snow_Loads,
        Earth_Loads, Fluid_Loads, Flood_Loads,
        Self_Straining_Loads, Wind_PosX_Loads, Wind_NegX_Loads,
        Wind_PosY_Loads, Wind_NegY_Loads, Wind_PosZ_Loads, Wind_NegZ_Loads,
        Wind_PosXPosY_Loads, Wind_PosXNegY_Loads, Wind_NegXPosY_Loads, Wind_NegXNegY_Loads,
        Wind_PosYPosZ_Loads, Wind_PosYNegZ_Loads, Wind_NegYPosZ_Loads, Wind_NegYNegZ_Loads,
        Wind_PosZPosX_Loads, Wind_PosZNegX_Loads, Wind_NegZPosX_Loads, Wind_NegZNegX_Loads,
        Seismic_PosX_Loads, Seismic_NegX_Loads, Seismic_PosY_Loads, Seismic_NegY_Loads,
        Seismic_PosZ_Loads, Seismic_NegZ_Loads, Other_Loads,
        Ice_Weight_Loads, Wind_On_Ice_PosX_Loads, Wind_On_Ice_NegX_Loads,
        Wind_On_Ice_PosY_Loads, Wind_On_Ice_NegY_Loads, Wind_On_Ice_PosZ_Loads, Wind_On_Ice_NegZ_Loads
    }

    public interface IServiceCase : IID
    {
        LoadSource LoadSource { get; }
        Boolean IncludeInAnalysis { get; }
        Boolean IncludeInBuildingCodes { get; }
        Boolean IsLoadPattern { get; }
        //The load combination service computes slightly different results for load patterns. 
        //They use the (max - min)/2 at a given point as opposed to the scalar field value if they are load patterns.
        Int32 LoadPattern { get; }
        Boolean IsEmpty { get; }
        Int32 LoadCount { get; }
        String Name { get; }
        Boolean IsDirectional { get; }
        String Information { get; }
        String LoadSourceName { get; }
    }
}
