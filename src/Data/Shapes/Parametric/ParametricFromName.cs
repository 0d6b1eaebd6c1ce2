/*
 * Turns shape names of the form display name, a space, then dimensions joined by " x " into
 * parametric shape objects, and builds such names back from numbers or property labels. Build
 * takes the first type derived from BaseParametricShape whose display name starts the input, then
 * passes the whole string to that type's registered builder. The builders come back through the
 * typed Parse overloads, which match a regex of prefix plus n dimension groups and read each group
 * as a positive small length. DetailedName and NameFormat work the other way, joining a name with
 * shown dimensions or property abbreviations using the same separators.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using IXRARIX.Core.Utility;
using System;
using IXRARIX.Core.Units;
using System.Collections;

namespace IXRARIX.Data.Shapes.Parametric {
   public class ParametricFromName {

      /// <summary>
      /// A type that FindType can return but that has no entry here makes Build return null.
      /// </summary>
      private static readonly Dictionary<System.Type, System.Func<string, BaseParametricShape>> mBuilders =
         new Dictionary<System.Type, System.Func<string, BaseParametricShape>> {
            {typeof(RectangleShape), RectangleShape.BuildFromName},
            {typeof(CircleShape), CircleShape.BuildFromName},
            {typeof(PipeShape), PipeShape.BuildFromName},
            {typeof(AngleShape), AngleShape.BuildFromName},
            {typeof(TeeShape), TeeShape.BuildFromName},
            {typeof(IShape), IShape.BuildFromName},
            {typeof(ChannelShape), ChannelShape.BuildFromName},
            {typeof(RectangularTubeShape), RectangularTubeShape.BuildFromName},
            {typeof(ZeeShape), ZeeShape.BuildFromName},
            {typeof(SpandrelShape), SpandrelShape.BuildFromName}
         };

      private static readonly Dictionary<System.Type, string> mFormats =
         new Dictionary<System.Type, string> {
            {typeof(RectangleShape), RectangleShape.NameFormat},
            {typeof(CircleShape), CircleShape.NameFormat},
            {typeof(PipeShape), PipeShape.NameFormat},
            {typeof(AngleShape), AngleShape.NameFormat},
            {typeof(TeeShape), TeeShape.NameFormat},
            {typeof(IShape), IShape.NameFormat},
            {typeof(ChannelShape), ChannelShape.NameFormat},
            {typeof(RectangularTubeShape), RectangularTubeShape.NameFormat},
            {typeof(ZeeShape), ZeeShape.NameFormat},
            {typeof(SpandrelShape), SpandrelShape.NameFormat}
         };

      /// <summary>
      /// Null comes back when no display name prefixes the input or the type has no builder;
      /// otherwise it is the builder's result, which can also be null when parsing fails.
      /// </summary>
      public static BaseParametricShape Build(string detailedName) {
         var type = FindType(detailedName);
         return (type != null && mBuilders.ContainsKey(type))
            ? mBuilders[type](detailedName)
            : null;
      }

      /// <summary>
      /// The first match in DerivedTypes order wins, so if one display name is a prefix of another,
      /// the type reached first claims names meant for either.
      /// </summary>
      private static System.Type FindType(string detailedName) =>
         ReflectionUtility<BaseParametricShape>.DerivedTypes()
            .FirstOrDefault(type => NameTypeMatch(ParametricShapeManager.DisplayName(type), detailedName));

      /// <summary>
      /// A null or blank string on either side never matches; the prefix test is case-sensitive,
      /// unlike the regex used later.
      /// </summary>
      private static bool NameTypeMatch(string simple, string detailed) =>
         !Nothing(simple) && !Nothing(detailed) && detailed.StartsWith(simple);

      private static bool Nothing(string s) => string.IsNullOrWhiteSpace(s);

      /// <summary>
      /// Each overload needs exactly its own number of dimensions: a null from ParseN gives
      /// default(T), which is null, and otherwise ctor's result is unwrapped through Item.
      /// </summary>
      internal static T Parse<T>(string prefix, string detailedName, Func<double, Return<T>> ctor)
            where T : BaseParametricShape {
         var d = ParseN(prefix, detailedName, 1);
         return d == null ? default(T) : ctor(d[0]).Item;
      }

      internal static T Parse<T>(string prefix, string detailedName, Func<double, double, Return<T>> ctor)
            where T : BaseParametricShape {
         var d = ParseN(prefix, detailedName, 2);
         return d == null ? default(T) : ctor(d[0], d[1]).Item;
      }

      internal static T Parse<T>(string prefix, string detailedName, Func<double, double, double, Return<T>> ctor)
            where T : BaseParametricShape {
         var d = ParseN(prefix, detailedName, 3);
         return d == null ? default(T) : ctor(d[0], d[1], d[2]).Item;
      }

      internal static T Parse<T>(string prefix, string detailedName, Func<double, double, double, double, Return<T>> ctor)
            where T : BaseParametricShape {
         var d = ParseN(prefix, detailedName, 4);
         return d == null ? default(T) : ctor(d[0], d[1], d[2], d[3]).Item;
      }

      /// <summary>
      /// For example, with n = 2 and "&lt;prefix&gt; 2 x 3", both groups parse and the result is
      /// [2, 3]. A group that fails to parse is dropped, so the count falls below n and null is
      /// returned.
      /// </summary>
      private static List<double> ParseN(string prefix, string detailedName, int n) {
         var pattern = GetPattern(prefix, n);
         var match = pattern.Match(detailedName);
         if (match.Success) {
            var dim = Dimensions(match.Groups);
            if (dim.Count == n)
               return dim;
         }
         return null;
      }

      /// <summary>
      /// The prefix goes in as regex syntax rather than as literal text, IgnoreCase lets it match
      /// in any case, and a new Regex is built on each call.
      /// </summary>
      private static Regex GetPattern(string prefix, int n) =>
         new Regex("^" + prefix + DimPattern(n), RegexOptions.IgnoreCase);

      /// <summary>
      /// For n = 3 this gives " (.+) x (.+) x (.+)$". The groups are greedy, so one group can take
      /// in a " x " when the input has more parts than n.
      /// </summary>
      private static string DimPattern(int n) =>
         " " + string.Join(" x ", Enumerable.Repeat("(.+)", n)) + "$";

      /// <summary>
      /// Skip(1) drops group 0, the whole match, and values that fail to parse are removed instead
      /// of failing the call.
      /// </summary>
      private static List<double> Dimensions(GroupCollection groups) =>
         ParseGroups(groups)
            .Skip(1)
            .Where(v => v != null)
            .Select(v => v.Value)
            .ToList();

      private static IEnumerable<double?> ParseGroups(GroupCollection groups) {
         foreach (Group g in groups)
            yield return TryParse(g.Value);
      }

      /// <summary>
      /// A null return covers every error that Unit.parse reports, including values outside the
      /// positive range.
      /// </summary>
      private static double? TryParse(string input) {
         var err = ETUnitError.NO_UNIT_ERROR;
         var u = Unit.parse(ETUnit.LENGTH_SMALL_UNIT, input, ref err, ETUnitRange.POSITIVE_VALUE);
         return err == ETUnitError.NO_UNIT_ERROR ? u : null;
      }

      /// <summary>
      /// Each number is shown as a small length with no unit suffix before it is formatted.
      /// </summary>
      internal static string DetailedName(string name, params double[] dimensions) {
         Debugging.AssertObject(dimensions, "dimensions sent to DetailedName");
         Debugging.AssertCondition(dimensions.Length > 0, "empty dimensions sent to DetailedName");
         return DetailedName(name, dimensions.Select(ShowDimension));
      }

      /// <summary>
      /// dimensions is enumerated three times (Any, Count, cons), so a lazy sequence is evaluated
      /// again each time. Example: "Pipe" with "2" and "0.25" uses format "{0} {1} x {2}" and gives
      /// "Pipe 2 x 0.25".
      /// </summary>
      internal static string DetailedName(string name, IEnumerable<string> dimensions) {
         Debugging.AssertString(name, "name sent to DetailedName");
         Debugging.AssertObject(dimensions, "dimensions sent to DetailedName");
         Debugging.AssertCondition(dimensions.Any(), "empty dimensions sent to DetailedName");
         var format = MakeFormat(dimensions.Count());
         var parms = MoreLinq.cons(name, dimensions).ToArray();
         return string.Format(format, parms);
      }

      private static string MakeFormat(int dimensions) =>
         "{0} " + string.Join(" x ", Enumerable.Range(1, dimensions)
                  .Select(iDim => "{" + iDim + "}"));

      private static string ShowDimension(double d) =>
         Unit.show(ETUnit.LENGTH_SMALL_UNIT, d, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.NO_UNIT);

      /// <summary>
      /// Types missing from mFormats get "?".
      /// </summary>
      public static string NameFormat(System.Type parametricType) =>
         mFormats.ContainsKey(parametricType) ? mFormats[parametricType] : "?";

      /// <summary>
      /// Builds a template name that has property labels where the numbers would go, in the same
      /// layout that Build parses.
      /// </summary>
      internal static string NameFormat(System.Type type, params string[] propertyNames) =>
         DetailedName(DisplayName(type), propertyNames.Select(prop => DisplayName(type, prop)));

      private static string DisplayName(System.Type type) => ReflectionUtility.DisplayName(type);

      /// <summary>
      /// Uses the property's Abbreviation attribute when there is one, and otherwise, or when no
      /// such property exists, the property's display name.
      /// </summary>
      private static string DisplayName(System.Type type, string propertyName) {
         var prop = type.GetProperty(propertyName);
         return prop == null
            ? ReflectionUtility.PropertyDisplayName(propertyName, type)
            : ReflectionUtility.FindAttribute<AbbreviationAttribute>(prop, true, true)?.Abbreviation
              ?? ReflectionUtility.PropertyDisplayName(propertyName, type);
      }

   }
}
