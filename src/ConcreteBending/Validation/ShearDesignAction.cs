using IXRARIX.ConcreteBending.Data;
using static IXRARIX.ConcreteBending.Management.CB;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using static IXRARIX.Core.Interfaces.IPoint3DExtensions;

namespace IXRARIX.ConcreteBending.Validation
{
  /// <summary>
  /// A command to validate the shear design unity. 
  /// </summary>
  public class ShearDesignAction : BaseDesignAction
  {
    /// <summary>
    /// Default constructor.
    /// </summary>
    public ShearDesignAction() : base("ShearDesign") { }

    /// <summary>
    /// Validation the given tokens.
    /// </summary>
    protected override string Validate(IReadOnlyList<string> tokens)
    {
      // Exactly three tokens are expected: the command name, a location or "max"/"min", and the
      // expected unity.
      string error = CheckNumberOfTokens(tokens, 3);

      if (string.IsNullOrEmpty(error) == false)
      {
        return error;
      }

      // Null when the second token is neither keyword, in which case it is read as a point.
      var max = CheckTrueFalseInput(tokens[1], "max", "min");

      var expected = tokens[2].TryParse();

      if (expected.HasValue == false)
      {
        return Fail($"Unable to parse the expected value ({tokens[2]}).");
      }

      double? actual = null;

      // A point lookup always takes the highest unity of the plate found there, regardless of
      // max/min.
      if (max.HasValue == false)
      {
        var point = GetPoint(tokens[1], out error);

        if (string.IsNullOrEmpty(error) == false)
        {
          return error;
        }

        actual = GetShearUnity(point);

        if (actual.HasValue == false)
        {
          return Fail($"Unable to find a design plate at the location {point.PrintXY()} that has a shear check.");
        }
      }
      else
      {
        // Across all design plates, the highest unity for "max" and the lowest for "min".
        actual = GetShearUnity(max.Value);

        if (actual.HasValue == false)
        {
          error = Fail($"Unable to locate a shear design check");
        }
      }

      // Only the max/min branch reaches here with an error still set; the point branch has already
      // returned.
      if (string.IsNullOrEmpty(error) == false)
      {
        return error;
      }

      return ValidateValue(expected.Value, actual.Value);
    }

    /// <summary>
    /// The shear unity for the results at a given point.
    /// </summary>
    private double? GetShearUnity(IPoint3D point)
    {
      // Null when no plate lies at the point; Map passes the null through instead of throwing.
      return GetPlateFromPoint(point)
                .Map(plate => plate?.Check.ShearFactors.Select(unity => unity.Item2)
                                                       .Map(unity => Extreme(unity, true)));
    }

    /// <summary>
    /// The minimum or maximum unity found based on the value of <paramref name="wantMax"/>.
    /// If Max, then the worst unity (highest) will be found.  Otherwise the minimum.
    /// </summary>
    private double? GetShearUnity(bool wantMax)
    {
      return GetShearResults().Select(pair => pair.Item2)
                              .Map(unity => Extreme(unity, wantMax));
    }

    /// <summary>
    /// A list of all evaluation points and shear unity.
    /// </summary>
    private IEnumerable<Tuple<IPoint3D, double>> GetShearResults()
    {
      // Flattens every plate's shear factors into one sequence of (point, unity) pairs, so an
      // empty design gives an empty sequence.
      return Controller.Project.Design.DesignPlates.Select(plate => plate.Check)
                       .SelectMany(check => check.ShearFactors);
    }
  }
}
