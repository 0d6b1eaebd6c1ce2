/*
 * Provides cable result kinds, the displacement subset, unit-aware range lookup and a NaN/infinity
 * check, all built on one lazily cached list of result kinds.
 */
using System;
using System.Collections.Generic;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;

namespace IXRARIX.Core.Engineering.Results;

// ReSharper disable once InconsistentNaming
public static class CableResultExtensions
{
    /// <summary>
    /// Built on first access and then reused by Results, Displacements and HasNanOrInfinity.
    /// </summary>
    private static readonly Lazy<IReadOnlyList<CableResults>> mResults = EnumHelpers.BuildLazyCollection<CableResults>();

    /// <summary>
    /// Collection of every store Results enum value
    /// </summary>
    public static IEnumerable<CableResults> Results => mResults.Value;

    public static IEnumerable<CableResults> Displacements
    {
        get
        {
            foreach (var result in Results)
            {
                // Only Force and Stress are excluded, so every other kind counts as a
                // displacement.
                if (result == CableResults.Force || result == CableResults.Stress) continue;

                yield return result;
            }
        }
    }

    /// <summary>
    /// Return the range for the given result.
    /// </summary>
    public static ResultRange GetRange(this ICableResult result, CableResults type)
    {
        Debugging.AssertObject(result, nameof(result) + " in " + nameof(CableResultExtensions) + "." + nameof(GetRange));

        // Any kind other than Force or Stress falls back to the small length unit.
        ETUnit unit = ETUnit.LENGTH_SMALL_UNIT;

        if (type == CableResults.Force)
        {
            unit = ETUnit.FORCE_UNIT;
        }
        else if (type == CableResults.Stress)
        {
            unit = ETUnit.STRESS_UNIT;
        }

        return result.GetRange(type, unit, result.CableName);
    }

    public static bool HasNanOrInfinity(this ICableResult result)
    {
        Debugging.AssertObject(result, "result sent to CableResultExtensions.HasNanOrInfinity");

        // Passing the full Results set means every result kind is checked.
        return LineResultExtensions.HasNanOrInfinity(result, Results);
    }
}
