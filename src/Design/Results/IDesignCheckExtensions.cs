/*
 * Provides query helpers over a design check's results: picking the worst result, filtering
 * results by title, by load case or by predicate, testing for errors or warnings, and merging
 * messages. Every WorstCheck overload first narrows the results through a Checks overload and then
 * ranks them with FindWorst. FindWorst uses CheckUnityComparer, so a result carrying an error
 * outranks any without one, and a higher ratio outranks a lower one. WorstUnity builds on
 * WorstCheck, and the message helpers combine caller-supplied lines with those found on each
 * result's unity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.Utility;
using IXRARIX.Design.Model;

namespace IXRARIX.Design.Results
{
    // MoreLinq's MaxBy, MinBy, Max and Min rather than System.Linq's
    using IXRARIX.Core.Utility;
    public static class IDesignCheckExtensions
    {
        /// <summary>
        /// Reports the worst result's ratio. With no results it falls back to 10 when the check has
        /// errors and 0 otherwise, so an empty check with one error reads as 10.
        /// </summary>
        public static double WorstUnity<T>(this IDesignCheck<T> check) where T : class, ICheckResult
        {
            var worst = check.WorstCheck();
            return worst == null
                ? (check.HasError() ? 10d : 0d)
                : worst.Unity.Ratio;
        }

        public static T WorstCheck<T>(this IDesignCheck<T> check) where T : class, ICheckResult =>
            check.Checks.FindWorst();

        public static T WorstCheck<T>(this IDesignCheck<T> check, string title) where T : class, ICheckResult =>
            check.Checks(title).FindWorst();

        public static T WorstCheck<T>(this IDesignCheck<T> check, Func<DemandParent, bool> caseFilter)
            where T : class, ICheckResult => check.Checks(caseFilter).FindWorst();

        public static T WorstCheck<T>(this IDesignCheck<T> check, string title, Func<DemandParent, bool> caseFilter)
            where T : class, ICheckResult =>
            check.Checks(title, caseFilter).FindWorst();

        public static T WorstCheck<T>(this IDesignCheck<T> check, Func<T, bool> predicate) where T : class, ICheckResult
            => check.Checks(predicate).FindWorst();

        /// <summary>
        /// Any is checked first so an empty sequence yields null without reaching MaxBy. A filtered
        /// input therefore runs its filter on both passes.
        /// </summary>
        private static T FindWorst<T>(this IEnumerable<T> checks) where T : class, ICheckResult =>
            checks.Any() ? checks.MaxBy(cr => cr.Unity, CheckUnityComparer.Instance) : default(T);

        /// <summary>
        /// Title matching ignores case under the invariant culture, so "Shear" selects results
        /// titled "SHEAR".
        /// </summary>
        public static IEnumerable<T> Checks<T>(this IDesignCheck<T> check, string title) where T : class, ICheckResult =>
            check.Checks(c => EqualTitle(c.CheckTitle, title));

        public static IEnumerable<T> Checks<T>(this IDesignCheck<T> check, Func<DemandParent, bool> caseFilter)
            where T : class, ICheckResult => check.Checks(c => IncludeCase(c, caseFilter));

        public static IEnumerable<T> Checks<T>(this IDesignCheck<T> check, string title, Func<DemandParent, bool> caseFilter)
            where T : class, ICheckResult => check.Checks(c => EqualTitle(c.CheckTitle, title) && IncludeCase(c, caseFilter));

        public static IEnumerable<T> Checks<T>(this IDesignCheck<T> check, Func<T, bool> predicate)
            where T : class, ICheckResult => check.Checks.Where(c => predicate(c));

        public static bool EqualTitle(string resultTitle, string desired) =>
            string.Equals(resultTitle, desired, StringComparison.InvariantCultureIgnoreCase);
        
        /// <summary>
        /// A result with no Point has no load case to test, so it passes any filter; otherwise the
        /// filter sees the point's Parent.
        /// </summary>
        public static bool IncludeCase(ICheckResult result, Func<DemandParent, bool> filter) =>
            result.Point == null || filter(result.Point.Parent);

        /// <summary>
        /// A null check counts as having no errors instead of throwing; HasWarning treats null the
        /// same way, which makes HasErrorOrWarning null-tolerant too.
        /// </summary>
        public static bool HasError(this IDesignCheck check) => check != null && check.Errors.Any();

        public static bool HasWarning(this IDesignCheck check) => check != null && check.Warnings.Any();

        public static bool HasErrorOrWarning(this IDesignCheck check) => check.HasError() || check.HasWarning();

        public static IReadOnlyList<string> ConcatErrors<T>(this IDesignCheck<T> check,
            IEnumerable<string> topLevelErrors) where T : class, ICheckResult =>
            check.ConcatMessages(topLevelErrors, c => c?.Unity?.Error);

        public static IReadOnlyList<string> ConcatWarnings<T>(this IDesignCheck<T> check,
            IEnumerable<string> topLevelWarnings) where T : class, ICheckResult =>
            check.ConcatMessages(topLevelWarnings, c => c?.Unity?.Warning);

        /// <summary>
        /// The caller's lines come first, then each result's message. Null messages are dropped and
        /// repeated text is kept once, so top-level "A" plus results giving "A", null and "B"
        /// yields A and B.
        /// </summary>
        private static IReadOnlyList<string> ConcatMessages<T>(this IDesignCheck<T> check, IEnumerable<string> topLevel,
            Func<T, string> getMessage) where T : class, ICheckResult =>
            topLevel.Concat(check.Checks.Select(c => getMessage(c))).Where(e => e != null).Distinct().ToList();
    }
}
