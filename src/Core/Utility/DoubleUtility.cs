namespace IXRARIX.Core.Utility
{
  using System;
  using System.Collections.Generic;
  using System.Diagnostics;
  using System.Linq;
  using System.Runtime.CompilerServices;
  using IXRARIX.Core.Interfaces;

  /// <summary>
  /// Utility functions for doubles, including comparison under tolerance.
  /// </summary>
  public static class DoubleUtility
  {
    /// <summary>
    /// A very large number used as a starting value for extremes.
    /// </summary>
    public const double Big = 1e+30;

    /// <summary>
    /// Factor to convert radians to degrees.
    /// </summary>
    public const double Radian2Degrees = 57.29577951308232;

    /// <summary>
    /// Pi divided by 2.
    /// </summary>
    public const double PI_2 = 1.5707963267948966;

    /// <summary>
    /// Three times Pi divided by 2.
    /// </summary>
    public const double ThreePI_2 = 4.71238898038469;

    /// <summary>
    /// Used in generic functions to default double comparison.
    /// </summary>
    public static readonly IEqualityComparer<double> EqualityComparer = new EqualDoubles();

    /// <summary>
    /// Used in generic functions to default double comparison.
    /// </summary>
    public static readonly IComparer<double> Comparer = new CompareDoubles();

    /// <summary>
    /// Tolerance for double calculations.-1E-10 to 1E-10.
    /// </summary>
    public static double Tolerance => 1E-10;

    /// <summary>
    /// Returns true if doubles are equal within 1e-10 hardwired (absolute) tolerance.
    /// Only meant for comparing physical constants like angles or distances to within some small tolerance.
    /// If meant for checking divide-by-zero conditions, use a tolerance of 1e-6.
    /// For computing solutions to algebraic because, use a suitably larger tolerance, and/or an extended comparer.
    /// </summary>
    /// <param name="a">first double</param>
    /// <param name="b">second double</param>
    /// <returns>true when near</returns>
    public static bool Equals(double a, double b)
    {
      // Both tolerances are 1e-10, so values closer than 1e-10 match outright and larger values
      // match when their difference is under 1e-10 of the larger magnitude, e.g. 1e6 and 1e6+5e-5
      // are equal.
      return EqualsWithTolerance_Internal(a, b, 1e-10, 1e-10);
    }

    /// <summary>
    /// Returns true if double? are equal to the Equals(double,double) rules.
    /// </summary>
    /// <param name="a">first double</param>
    /// <param name="b">second double</param>
    /// <returns>true when near</returns>
    public static bool Equals(double? a, double? b)
    {
      // Two nulls count as equal so optional values that were never set compare the same.
      if (!a.HasValue && !b.HasValue)
      {
        return true;
      }

      // Exactly one null never matches, whatever the other value is.
      if (!a.HasValue || !b.HasValue)
      {
        return false;
      }

      return Equals(a.Value, b.Value);
    }

    /// <summary>
    /// Returns true if doubles are equal within a given hard (absolute) tolerance.
    /// </summary>
    /// <param name="a">first double</param>
    /// <param name="b">second double</param>
    /// <param name="hardTolerance">absolute tolerance value</param>
    /// <returns>true if a == b within tolerancs</returns>
    public static bool EqualsWithTolerance(double a, double b, double hardTolerance)
    {
      // The bounds are exclusive: a difference of exactly hardTolerance is not equal.
      double diff = a - b;
      return diff < hardTolerance && diff > -hardTolerance;
    }

    /// <summary>
    /// Returns true if double? are equal within Equals(double,double,double) rules.
    /// If both are HasValue false they are equal,
    /// and if only one has a value it will be false.
    /// </summary>
    /// <param name="a">first double</param>
    /// <param name="b">second double</param>
    /// <param name="hardTolerance">absolute tolerance value</param>
    /// <returns>true if a == b within tolerancs</returns>
    public static bool EqualsWithTolerance(this double? a, double? b, double hardTolerance)
    {
      // A zero or negative hardTolerance makes every pair of values unequal, since no difference
      // lies strictly inside the band.
      return (!a.HasValue && !b.HasValue) || (a.HasValue && b.HasValue && EqualsWithTolerance(a.Value, b.Value, hardTolerance));
    }

    /// <summary>
    /// Returns true if doubles are equal within a given absolute and percent tolerance.
    /// Will use either absolute values or percent values, whichever is "looser".
    /// Tolerane must be small enough for any algebraic computation.
    /// To do percent error instead, pass 0 for absolute tolerance.
    /// To do absolute error instead, pass 0 for percent tolerance.
    /// </summary>
    /// <param name="a">first double</param>
    /// <param name="b">second double</param>
    /// <param name="hardTolerance">absolute tolerance value</param>
    /// <param name="percentTolerance">tolerance as a percentage</param>
    /// <returns>true if a equals b within tolerance</returns>
    public static bool EqualsWithTolerance(double a, double b, double hardTolerance, double percentTolerance)
    {
      // These asserts stop this public overload from taking a zero tolerance, even though the
      // summary suggests passing 0 to switch one test off.
      Debugging.AssertCondition(hardTolerance > 1e-15, "hard tolerance must be greater than zero and not too small");
      Debugging.AssertCondition(percentTolerance < 1, "percent tolerance must be less than one");
      Debugging.AssertCondition(percentTolerance > 0, "percent tolerance must be greater than zero");

      return EqualsWithTolerance_Internal(a, b, hardTolerance, percentTolerance);
    }

    /// <summary>
    /// Returns true if doubles are equal within a given absolute and percent tolerance.
    /// Will use either absolute values or percent values, whichever is "looser".
    /// Tolerane must be small enough for any algebraic computation.
    /// To do percent error instead, pass 0 for absolute tolerance.
    /// To do absolute error instead, pass 0 for percent tolerance.
    /// </summary>
    /// <param name="a">first double</param>
    /// <param name="b">second double</param>
    /// <param name="hardTolerance">absolute tolerance value</param>
    /// <param name="percentTolerance">tolerance as a percentage</param>
    /// <returns>true if a equals b within tolerance</returns>
    private static bool EqualsWithTolerance_Internal(double a, double b, double hardTolerance, double percentTolerance)
    {
      // The absolute test runs first so values near zero, where a relative error blows up, still
      // match.
      double diff = a - b;
      if (diff < hardTolerance && diff > -hardTolerance)
      {
        return true;
      }

      double maxtol;
      // The relative test divides by the operand of larger magnitude, which keeps the ratio within
      // -1 to 1.
      if (a >= 0 && b >= 0)
      {
        maxtol = (b > a ? b : a);
      }
      else if (a < 0 && b < 0)
      {
        // For two negatives the smaller value has the larger magnitude, so the ratio diff / maxtol
        // stays a fraction.
        maxtol = (b < a ? b : a); // most negative value
      }
      else
      {
        // Values of opposite sign only match through the absolute test above.
        return false; // compared a neg to pos, which is always false (negative percent makes no sense as tolerance)
      }

      // Skipping the relative test when the larger magnitude is under hardTolerance avoids
      // dividing by a value near zero.
      if (maxtol >= hardTolerance || maxtol <= -hardTolerance)
      {
        // Example: a = 100, b = 100.05 gives maxtol = 100.05 and percentErr of about -0.0005, so
        // it matches with percentTolerance 0.001.
        double percentErr = diff / maxtol;
        if (percentErr < percentTolerance && percentErr > -percentTolerance)
        {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Compares two values for equality with different tolerance used for numbers bigger than 0.1.
    /// For numbers smaller than 0.1 the tolerance is 1E-3.
    /// For numbers of 0.1 and larger the tolerance is one percent of the absolute value of the number.
    /// </summary>
    /// <param name="a">Number that is compared.</param>
    /// <param name="b">Number to which 'a' is compared to.</param>
    /// <returns>True if numbers are equal.</returns>
    public static bool EngineeringEquals(double a, double b)
    {
      // The tolerance scales with a only, so swapping a and b can change the result, e.g. (10,
      // 10.09) matches with 0.1 but (10.09, 10) uses about 0.1009.
      double tolerance = .001;
      double absA = Math.Abs(a);
      // Example: a = 0.05 keeps 0.001, while a = 250 gives a tolerance of 2.5.
      if (absA >= .1)
      {
        tolerance = absA / 100;
      }

      // This delegates to the strict band, so a difference exactly equal to the tolerance is not
      // equal.
      return DoubleUtility.EqualsWithTolerance(a, b, tolerance);
    }

    /// <summary>
    /// Returns tolerance closer to the tolerance value.
    /// The tolerance has to be a positive number.
    /// </summary>
    /// <param name="actual">actual value</param>
    /// <param name="expected">expected value to swap to</param>
    /// <param name="tolerance">tolerance to test</param>
    /// <returns>expected if close to tolerance, real if not</returns>
    public static double SwapIfClose(this double actual, double expected, double tolerance)
    {
      // Unlike the Equals family, this bound is inclusive (<=).
      Debugging.AssertCondition(tolerance > Tolerance, "tolerance must be positive and not too small");
      return Math.Abs(actual - expected) <= tolerance ? expected : actual;
    }

    /// <summary>
    /// Returns true if value is HasValue and is a small number.
    /// </summary>
    /// <param name="a">double to test</param>
    /// <returns>true when zero within tolerance</returns>
    public static bool IsZero(this double? a)
    {
      // A null value never counts as zero.
      return a.HasValue && IsZero(a.Value);
    }

    /// <summary>
    /// Returns true if value is close to zero within 1E-10.
    /// </summary>
    /// <param name="a">double to test</param>
    /// <returns>true when zero within tolerance</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool IsZero(double a)
    {
      // Both bounds are exclusive, so exactly ±1e-10 is not zero, and NaN is never zero.
      return a < 1e-10 && a > -1e-10;
    }

    /// <summary>
    /// Returns true if value is close to zero within a specified tolerance.
    /// </summary>
    /// <param name="a">double to test</param>
    /// <param name="tolerance">Tolerance value</param>
    /// <returns>true when zero within tolerance</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool IsZeroWithTolerance(double a, double tolerance)
    {
      return a < tolerance && a > -tolerance;
    }

    /// <summary>
    /// Returns true if value is not close to zero within 1E-10.
    /// </summary>
    /// <param name="a">double to test</param>
    /// <returns>true when not zero within tolerance</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool NotZero(double a)
    {
      // NaN fails both comparisons, so NaN is reported as not nonzero either.
      return a > 1e-10 || a < -1e-10;
    }

    /// <summary>
    /// Returns true if value is not close to zero within a specified tolerance.
    /// </summary>
    /// <param name="a">double to test</param>
    /// <param name="tolerance">Tolerance value</param>
    /// <returns>true when not zero within tolerance</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool NotZeroWithTolerance(this double a, double tolerance)
    {
      return a > tolerance || a < -tolerance;
    }

    /// <summary>
    /// Returns true if double is NaN or Infinity.
    /// </summary>
    /// <param name="d">double to test</param>
    /// <returns>true when double is NaN or Infinity</returns>
    public static bool IsNanOrInfinity(this double d)
    {
      return double.IsNaN(d) || double.IsInfinity(d);
    }

    /// <summary>
    /// Returns Atan2(y,x) tweaking y and x as zero if they are close to zero, and thus defining an arc parallel to an axis in whole or part when true.
    /// </summary>
    /// <param name="y">y</param>
    /// <param name="x">x</param>
    /// <param name="tolerance">tolerance applied to zero each distance ordinate</param>
    /// <returns>atan2(y,x)</returns>
    public static double Atan2(double y, double x, double tolerance)
    {
      // A tolerance snap on each ordinate makes nearly axis-aligned vectors return exact multiples
      // of pi/2 or 0.
      if (IsZeroWithTolerance(y, tolerance))
      {
        y = 0.0;
      }

      if (IsZeroWithTolerance(x, tolerance))
      {
        // When both snap to zero, Math.Atan2 returns 0 (or ±pi for a signed negative zero); no
        // error is raised.
        x = 0.0;
      }

      return Math.Atan2(y, x);
    }

    /// <summary>
    /// Clears value to zero in an array of doubles.
    /// </summary>
    /// <param name="array">array of doubles</param>
    public static void ClearArray(double[] array)
    {
      for (int i = 0; i < array.Length; i++)
      {
        array[i] = 0;
      }
    }

    /// <summary>
    /// Returns a double[][] with typing for faster access in some methods.
    /// </summary>
    /// <param name="l1">Length of first level, as number of arrays.</param>
    /// <param name="l2">Length of double arrays.</param>
    /// <returns>Newly constructed double [][].</returns>
    public static double[][] CreateArray(int l1, int l2)
    {
      // Each row is allocated separately as a jagged array, so rows can be replaced one at a time.
      double[][] retval = new double[l1][];
      for (int x = 0; x < l1; x++)
      {
        retval[x] = new double[l2];
      }

      return retval;
    }

    /// <summary>
    /// AssertArrayObject.
    /// </summary>
    /// <param name="array">array.</param>
    /// <param name="l1">l1.</param>
    /// <param name="l2">l2.</param>
    /// <param name="msg">msg.</param>
    [DebuggerHidden]
    public static void AssertArraySize(double[,] array, int l1, int l2, string msg)
    {
      // Dimension 0 is rows (l1) and dimension 1 is columns (l2).
      Debugging.AssertObject(array, msg);
      Debugging.AssertCondition(array.GetLength(0) == l1, msg);
      Debugging.AssertCondition(array.GetLength(1) == l2, msg);
    }

    /// <summary>
    /// Returns maximum value from datat array.
    /// </summary>
    /// <param name="terms">data</param>
    /// <returns>max value</returns>
    public static double Max(params double[] terms)
    {
      // Enumerable.Max throws InvalidOperationException on an empty array.
      return terms.Max();
    }

    /// <summary>
    /// Returns minimum value from datat array.
    /// </summary>
    /// <param name="terms">data</param>
    /// <returns>minimum value</returns>
    public static double Min(params double[] terms)
    {
      // Enumerable.Min throws InvalidOperationException on an empty array.
      return terms.Min();
    }

    /// <summary>
    /// Returns the value that has bigger magnitude with respect to abs(max).
    /// </summary>
    /// <param name="value1">First value to compare.</param>
    /// <param name="value2">Second value to compare.</param>
    /// <returns>Value which has greater absolute value.</returns>
    public static double ExtremeWithSign(double value1, double value2)
    {
      // On equal magnitudes, e.g. (-3, 3), the first value wins.
      return Math.Abs(value1) >= Math.Abs(value2) ? value1 : value2;
    }

    /// <summary>
    /// Returns the value that has smaller abs().
    /// </summary>
    /// <param name="value1">First value to compare.</param>
    /// <param name="value2">Second value to compare.</param>
    /// <returns>Value with the smaller abs value.</returns>
    public static double ClosestToZero(double value1, double value2)
    {
      // On equal magnitudes the first value wins.
      return Math.Abs(value1) <= Math.Abs(value2) ? value1 : value2;
    }

    /// <summary>
    /// Returns the value from the IEnumerable that has the maximum magnitude with respect to abs(max).
    /// </summary>
    /// <param name="terms">sequence of values to search through</param>
    /// <returns>Value in list that has greatest absolute value.</returns>
    public static double ExtremeOrZero(this IEnumerable<double> terms)
    {
      // An empty sequence returns 0 instead of throwing, which gives the method its name.
      if (!terms.Any())
      {
        return 0;
      }

      // This compares by magnitude but keeps the sign, e.g. {2, -5, 4} gives -5.
      return terms.Max(ExtremeDoubles.Instance);
    }

    /// <summary>
    /// Nearest value in enumeration to given value.
    /// </summary>
    /// <param name="items">List of doubles.</param>
    /// <param name="value">value to smalllest absolute difference from.</param>
    /// <returns>item in range from given value, that has smallest absolute difference.</returns>
    public static double Nearest(this IEnumerable<double> items, double value)
    {
      // On a tie in distance, the MinBy extension decides which of the equally near items comes
      // back.
      return items.MinBy(i => Math.Abs(value - i));
    }

    /// <summary>
    /// Try parse s directly to double and return result or null.
    /// </summary>
    /// <param name="s">string to attempt to parse to a double</param>
    /// <returns>parsed value or null if what was entered was coverted to null</returns>
    public static double? TryParse(string s)
    {
      // This uses the current culture, so the decimal separator follows the user's locale.
      if (!double.TryParse(s, out double rval))
      {
        return null;
      }

      return rval;
    }

    /// <summary>
    /// Interpolates the y1 and y2Y along the x axis at x3.
    /// </summary>
    /// <param name="x1">x1 The x1 coordinates.</param>
    /// <param name="y1">The y1 coordinates.</param>
    /// <param name="x2">The x2 coordinates.</param>
    /// <param name="y2">The y2 coordinates.</param>
    /// <param name="x3">The x-coordinate of the point which the y-coordinate will be interpolated.</param>
    /// <returns>
    /// The y coordinate of the line at x3.
    /// </returns>
    /// <exception cref="System.ArgumentOutOfRangeException">Thrown when x1 is equal to x2.</exception>
    public static double LinearInterpolateY3(this double x1, double y1, double x2, double y2, double x3)
    {
      // Equal x values are checked with the 1e-10 tolerance, so nearly equal x values are rejected
      // as well.
      if (Equals(x1, x2))
      {
        throw new ArgumentOutOfRangeException("x1 and x2 should not be equal");
      }

      // This also extrapolates when x3 lies outside x1..x2, e.g. (0,0)-(2,4) at x3 = 3 gives 6.
      return (x3 - x1) * (y2 - y1) / (x2 - x1) + y1;
    }

    /// <summary>
    /// Normalizes the angle to be between -2Pi and 2Pi.
    /// </summary>
    /// <param name="angle">The angle in radians.</param>
    /// <returns>Return angle between -2Pi and 2Pi.</returns>
    public static double NormalizeAngleInRadians(double angle)
    {
      // Despite its name this holds a full turn, 2*pi.
      double HalfCircle = Math.PI * 2;
      // The limits are exclusive, so ±2pi is returned as is and the sign of the angle is kept,
      // e.g. 7 becomes about 0.717.
      while (angle > HalfCircle)
      {
        angle -= HalfCircle;
      }

      while (angle < -HalfCircle)
      {
        angle += HalfCircle;
      }

      return angle;
    }

    /// <summary>
    /// Normalizes the angle to be between -360 and 360.
    /// </summary>
    /// <param name="angle">The angle in Degrees.</param>
    /// <returns>Return angle between -360 and 360.</returns>
    public static double NormalizeAngleInDegrees(double angle)
    {
      // Despite its name this holds a full turn, 360.
      double HalfCircle = 360;
      // Example: 725 gives 5, -400 gives -40, and 360 stays 360.
      while (angle > HalfCircle)
      {
        angle -= HalfCircle;
      }

      while (angle < -HalfCircle)
      {
        angle += HalfCircle;
      }

      return angle;
    }

    /// <summary>
    /// Converts degrees to radians.
    /// </summary>
    /// <param name="angleInDeg">The angle in deg.</param>
    /// <returns>Angle in rad</returns>
    public static double ToRadians(this double angleInDeg)
    {
      return angleInDeg / DoubleUtility.Radian2Degrees;
    }

    /// <summary>
    /// Convert int number to double angle
    /// </summary>
    /// <param name="angleInDeg">Angle to convert</param>
    /// <returns>converted angle</returns>
    public static double ToRadians(this int angleInDeg)
    {
      return ((double)angleInDeg).ToRadians();
    }

    /// <summary>
    /// Converts radians to degrees.
    /// </summary>
    /// <param name="angleInRad">The angle in radians.</param>
    /// <returns>Angle in Deg</returns>
    public static double ToDegrees(this double angleInRad)
    {
      return angleInRad * Radian2Degrees;
    }

    /// <summary>
    /// Integrates a function from a to b.
    /// Requires that a is less than b
    /// </summary>
    /// <param name="a">Lower bound.</param>
    /// <param name="b">Upper bound.</param>
    /// <param name="f">Function to integrate.</param>
    /// <param name="segments">Number of segments to break up integration into.</param>
    /// <returns>Integral.</returns>
    public static double Integrate(double a, double b, Func<double, double> f, int segments)
    {
      return Integrate(a, b, f, segments, 0.0, (u, v) => u + v, (u, v) => u * v);
    }

    /// <summary>
    /// Integrates a function from a to b that returns multiple values.
    /// Requires that a is less than b
    /// </summary>
    /// <param name="a">Lower bound.</param>
    /// <param name="b">Upper bound.</param>
    /// <param name="f">Function to integrate.</param>
    /// <param name="segments">Number of segments to break up integration into.</param>
    /// <param name="length">Length of function vector.</param>
    /// <returns>Integral.</returns>
    public static double[] Integrate(double a, double b, Func<double, double[]> f, int segments, int length)
    {
      return Integrate(a, b, f, segments, new double[length], (u, v) => Enumerable.Range(0, length).Select(i => u[i] + v[i]).ToArray(), (x, u) => Enumerable.Range(0, length).Select(i => x * u[i]).ToArray());
    }

    /// <summary>
    /// Newton-Cotes method of integration to arbitrary length vectors.
    /// </summary>
    /// <typeparam name="T">Arbitrary type for vectors.</typeparam>
    /// <param name="a">Lower bound.</param>
    /// <param name="b">Upper bound.</param>
    /// <param name="f">function to integrate.</param>
    /// <param name="segments">Number of segments to break up integration into.</param>
    /// <param name="zero">Zero vector.</param>
    /// <param name="add">Addition logic.</param>
    /// <param name="multiply">Multiply logic.</param>
    /// <returns>Integral.</returns>
    private static T Integrate<T>(double a, double b, Func<double, T> f, int segments, T zero, Func<T, T, T> add, Func<double, T, T> multiply)
    {
      Debugging.AssertCondition(b > a, "a must be less than b in Integrate");
      Debugging.AssertObject(f, "function sent to Integrate");
      Debugging.AssertCondition(segments > 0, "segments must be greater than zero in Integrate");
      // The trapezoidal rule: step is the width of each of the segments.
      double step = (b - a) / segments;

      T sum = zero;
      for (int i = 0; i < segments; i++)
      {
        // Each segment adds both of its end values, so the inner points are counted twice and the
        // two ends once, as the trapezoidal weights require.
        double x = (i + 1) * step;
        sum = add(f(a + x), sum);
        x = i * step;
        sum = add(f(a + x), sum);
      }

      // The half factor completes the weights; e.g. f(x)=x on 0..2 with 2 segments gives sum
      // 0+1+1+2 = 4 and a result of 0.5*1*4 = 2.
      return multiply(0.5 * step, sum);
    }

    /// <summary>
    /// Given a function and it's range, this function will half the range until the remaining interval is no wider than the tolerance.
    /// </summary>
    /// <param name="xs">Start of range.</param>
    /// <param name="xe">End of range.</param>
    /// <param name="func">function.</param>
    /// <param name="tol">tolerance, when the remaining interval is within this width, it will stop narrowing the range down.</param>
    /// <returns>the x-value of the function that is the closest to 0 within tolerance.</returns>
    public static double IntervalHalving(double xs, double xe, Func<double, double> func, double tol)
    {
      // This assumes func changes sign once inside xs..xe; if there is no sign change the range
      // keeps moving toward xe and xe comes back.
      double fxs = func(xs);
      double midpoint = (xs + xe) / 2;
      double fxm = func(midpoint);

      double delta;
      do
      {
        // A product below zero means the root lies between xs and midpoint, so the upper end is
        // pulled in.
        if ((fxs * fxm) < 0)
        {
          xe = midpoint;
          midpoint = (xs + midpoint) / 2;
          delta = midpoint - xs;
        }
        else
        {
          // Otherwise the root is in the upper half, and f(xs) has to follow xs so later sign
          // tests compare against the new left end.
          fxs = fxm;
          xs = midpoint;
          midpoint = (midpoint + xe) / 2;
          delta = xe - midpoint;
        }

        fxm = func(midpoint);
      } while (Math.Abs(delta) > tol);

      return midpoint;
    }

    /// <summary>
    /// If x is close to lower bound or upper bound, correct x to be exactly at bound.
    /// </summary>
    /// <param name="x">Value to adjust.</param>
    /// <param name="lower">Lower bound.</param>
    /// <param name="upper">Upper bound.</param>
    /// <param name="tolerance">Maximum amount to change by; if -1, it will default to Tolerance.</param>
    public static void CorrectForRange(ref double x, double lower, double upper, double tolerance = -1)
    {
      // A negative tolerance, the default -1, selects the 1e-10 class Tolerance.
      if (tolerance < 0)
      {
        tolerance = Tolerance;
      }

      // Only values just outside a bound are snapped; values further out, or inside the range, are
      // returned unchanged.
      if (x > upper && x < (upper + tolerance))
      {
        x = upper;
      }
      else if (x < lower && x > (lower - tolerance))
      {
        x = lower;
      }
    }

    /// <summary>
    /// If x is close to lower bound or upper bound, correct x to be exactly at bound.
    /// </summary>
    /// <param name="x">Value to adjust.</param>
    /// <param name="lower">Lower bound.</param>
    /// <param name="upper">Upper bound.</param>
    /// <param name="tolerance">Maximum amount to change by.</param>
    /// <returns>Modified x.</returns>
    public static double CorrectForRange2(this double x, double lower, double upper, double tolerance = -1)
    {
      CorrectForRange(ref x, lower, upper, tolerance);
      return x;
    }

    /// <summary>
    /// If x is outside the bounds of lower or upper, bring x to the appropriate bound
    /// </summary>
    /// <param name="x">Value to adjust.</param>
    /// <param name="lower">Lower bound.</param>
    /// <param name="upper">Upper bound.</param>
    public static void CorrectForRangeAlways(ref double x, double lower, double upper)
    {
      // This clamps with no tolerance; if lower > upper, any x above upper becomes upper.
      if (x > upper)
      {
        x = upper;
      }
      else if (x < lower)
      {
        x = lower;
      }
    }

    /// <summary>
    /// Returns x, bounded by lower and upper values.
    /// </summary>
    /// <param name="x">Value to bound.</param>
    /// <param name="lower">Lower bound.</param>
    /// <param name="upper">Upper bound.</param>
    /// <returns>Bounded x.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static double Bound(double x, double lower, double upper)
    {
      // If lower > upper, the lower test runs first and wins.
      if (x < lower)
      {
        return lower;
      }

      if (x > upper)
      {
        return upper;
      }

      return x;
    }

    /// <summary>
    /// Convert an array of numbers into a 2d matrix.
    /// </summary>
    /// <param name="array">Array of numbers.</param>
    /// <param name="rowCount">Row count.</param>
    /// <param name="colCount">Column count.</param>
    /// <returns>MULTIDIM array.</returns>
    public static double[,] ArrayConverter(this double[] array, int rowCount, int colCount)
    {
      // This is only checked in debug builds; the same test below returns null in release builds.
      Debugging.AssertCondition(array != null && array.Length == (rowCount * colCount), "Error array dimnsions are incorrect.");

      if (array != null && array.Length == (rowCount * colCount))
      {
        // Rows are filled in row-major order, e.g. {1,2,3,4} with 2x2 gives rows {1,2} and {3,4}.
        double[,] rval = new double[rowCount, colCount];
        int currentRow = 0;
        for (int i = 0; i < rowCount; i++)
        {
          for (int j = 0; j < colCount; j++)
          {
            rval[i, j] = array[currentRow];
            currentRow++;
          }
        }

        return rval;
      }
      else
      {
        return null;
      }
    }

    /// <summary>
    /// Convert an 2d array of numbers into a 1D matrix.
    /// </summary>
    /// <param name="array">Array of numbers.</param>
    /// <param name="rowCount">Row count.</param>
    /// <param name="colCount">Column count.</param>
    /// <returns>1d flattened array.</returns>
    public static double[] VectorConverter(double[,] array, int rowCount, int colCount)
    {
      // The array's real shape is not checked, only its total length, so a 3x2 array passed as 2x3
      // is read in its own order.
      Debugging.AssertCondition(array != null && array.Length == (rowCount * colCount), "Error array dimnsions are incorrect.");
       
      if (array != null && array.Length == (rowCount * colCount))
      {
        double[] rval = new double[rowCount * colCount];
        int currentRow = 0;
        for (int i = 0; i < rowCount; i++)
        {
          for (int j = 0; j < colCount; j++)
          {
            // Flattening is row-major, the inverse of ArrayConverter.
            rval[currentRow] = array[i, j];
            currentRow++;
          }
        }

        return rval;
      }
      else
      {
        return null;
      }
    }

    /// <summary>
    /// Returns a generic comparer for doubles that used a specific tolerance for equality.
    /// </summary>
    /// <param name="tolerance">tolerance to use</param>
    /// <returns>equality compariosn</returns>
    public static IEqualityComparer<double> GetEqualComparer(this double tolerance)
    {
      return new EqualDoubles(tolerance);
    }

    /// <summary>
    /// Returns the generic comparer for doubles that uses the default tolerance for equality.
    /// </summary>
    /// <returns>equality compariosn</returns>
    public static IEqualityComparer<double> GetEqualComparer()
    {
      return EqualityComparer;
    }

    /// <summary>
    /// Returns a generic sorter for doubles that used a specific tolerance for equality.
    /// </summary>
    /// <param name="tolerance">tolerance to use</param>
    /// <returns>less than, more than compariosn</returns>
    public static IComparer<double> GetComparer(double tolerance)
    {
      return new CompareDoubles(tolerance);
    }

    /// <summary>
    /// Compares doubles by their magnitude.
    /// </summary>
    private class ExtremeDoubles : IComparer<double>
    {
      public static ExtremeDoubles Instance = new ExtremeDoubles();

      private ExtremeDoubles()
      {
      }

      /// <summary>
      /// Max based on absolute value.
      /// </summary>
      /// <param name="x">First value.</param>
      /// <param name="y">Second value.</param>
      /// <returns>Max value.</returns>
      public int Compare(double x, double y)
      {
        // Sorting by magnitude makes Max return the value farthest from zero, and the first such
        // value when magnitudes tie.
        return Math.Abs(x).CompareTo(Math.Abs(y));
      }
    }

    /// <summary>
    /// Equal doubles comparer, some tolerance defaults to DoubleUtility.hardTolerance.
    /// </summary>
    private class EqualDoubles : IEqualityComparer<double>
    {
      /// <summary>
      /// Tolerance to allow for difference between two doubles to still claim equality; null uses DoubleUtility.Equals(double,double) call.
      /// </summary>
      private readonly double? mToleranceOverride;

      /// <summary>
      /// Initializes a new instance of the <see cref="EqualDoubles" /> class.
      /// </summary>
      public EqualDoubles()
      {
        mToleranceOverride = null;
      }

      /// <summary>
      /// Initializes a new instance of the <see cref="EqualDoubles" /> class.
      /// </summary>
      /// <param name="toleranceOverride"> Tolerance to allow for difference between two doubles to still claim equality. </param>
      public EqualDoubles(double toleranceOverride)
      {
        Debugging.AssertCondition(toleranceOverride > 0, "EqualDoubles tolerance must be positive.");
        mToleranceOverride = toleranceOverride;
      }

      /// <summary>
      /// Returns true if x = y.
      /// </summary>
      /// <param name="x">First value.</param>
      /// <param name="y">Second value.</param>
      /// <returns>Value equality.</returns>
      public bool Equals(double x, double y)
      {
        // With no override this uses the combined 1e-10 absolute and relative test.
        if (!mToleranceOverride.HasValue)
        {
          return DoubleUtility.Equals(x, y);
        }
        else
        {
          return DoubleUtility.EqualsWithTolerance(x, y, mToleranceOverride.Value);
        }
      }

      /// <summary>
      /// Non-functional GetHashCode().
      /// </summary>
      /// <param name="obj">Object to hash.</param>
      /// <returns>0</returns>
      public int GetHashCode(double obj)
      {
        // A constant hash puts every value in the same bucket, so hash-based sets and Distinct
        // work with the tolerant equality but are linear per lookup.
        return 0;
      }
    }

    /// <summary>
    /// Double comparer.
    /// Empty basic constructor compares with the default equality comparer.
    /// Tolerance constructor compares with fixed tolerance.
    /// </summary>
    private class CompareDoubles : IComparer<double>
    {
      private readonly IEqualityComparer<double> mEqu;

      /// <summary>
      /// Initializes a new instance of the <see cref="CompareDoubles" /> class.
      /// </summary>
      public CompareDoubles()
      {
        mEqu = DoubleUtility.EqualityComparer;
      }

      /// <summary>
      /// Initializes a new instance of the <see cref="CompareDoubles" /> class.
      /// </summary>
      /// <param name="tol">Tolerance to allow for difference between two doubles to still claim equality.</param>
      public CompareDoubles(double tol)
      {
        mEqu = DoubleUtility.GetEqualComparer(tol);
      }

      /// <summary>
      /// Comparable uses EqualityComparer tolerance.
      /// </summary>
      /// <param name="x">First number.</param>
      /// <param name="y">Second number.</param>
      /// <returns>comparison result.</returns>
      public int Compare(double x, double y)
      {
        // Values within tolerance compare as 0, so this order is not transitive (0, 0.6e-10 and
        // 1.2e-10 with the default) and sorts may be inconsistent near ties.
        return !mEqu.Equals(x, y) ? x.CompareTo(y) : 0;
      }
    }
  }
}
