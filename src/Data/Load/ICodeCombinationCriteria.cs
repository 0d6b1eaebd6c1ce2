/*
 * Settings for building-code combinations: rho and omega factors for each axis, the vertical axis,
 * SDS, the seismic design category, an irregularity flag and whether notional load cases are
 * needed.
 */
using IXRARIX.Core.Interfaces;
using System;
using IXRARIX.Core.Utility;
using IXRARIX.Core.Utility.Reflection;

namespace IXRARIX.Data.Load
{
    public interface ICodeCombinationCriteria
    {
        Double RhoX { get; }
        Double RhoY { get; }
        Double RhoZ { get; }
        Double OmegaX { get; }
        Double OmegaY { get; }
        Double OmegaZ { get; }
        Cartesian VerticalDirection { get; }
        Double SDS { get; }
        SeismicDesignCategory SeismicDesignCategory { get; }
        Boolean Type5Irregularity { get; }
        Boolean NeedNotionalLoadCases { get; }
    }
}
