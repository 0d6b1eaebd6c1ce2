/*
 * Supplies the report enums with cached lists of their values and with display names. Each list is
 * built once, through a Lazy, on first access. Each Name extension maps every known value either
 * to EnumHelpers.GetNiceName or to a fixed string, and throws IXRARIXException for any value
 * without a case. Adding an enum member without a matching case therefore fails only when that
 * member is named. TableHeader combines Included.LowerName with the scope to label tables of
 * extreme rows.
 */
using System.Collections.Generic;
using System;
using IXRARIX.Core.Utility;

namespace IXRARIX.Data.Report
{
    public static class ReportEnumHelper
    {
        /// <summary>
        /// Lazy defers building the list until TableGroups is first read and reuses the same list
        /// afterwards.
        /// </summary>
        private static readonly Lazy<IReadOnlyList<TableGroup>> mTableGroups = EnumHelpers.BuildLazyCollection<TableGroup>();
        public static IReadOnlyList<TableGroup> TableGroups { get { return mTableGroups.Value; } }
        public static string Name(this TableGroup tg)
        {
            switch (tg)
            {
                case TableGroup.Model:
                case TableGroup.Loads:
                case TableGroup.Project:
                case TableGroup.Results:
                case TableGroup.Design:
                case TableGroup.Graphic:
                    // All listed groups share the generic nice name; only unlisted values reach
                    // the throw.
                    return EnumHelpers.GetNiceName(tg);
                default:
                    throw new IXRARIXException("Added a new TableGroup");
            }
        }

        private static readonly Lazy<IReadOnlyList<ColumnSortOrder>> mColumnSortOrders = EnumHelpers.BuildLazyCollection<ColumnSortOrder>();
        public static IReadOnlyList<ColumnSortOrder> ColumnSortOrders { get { return mColumnSortOrders.Value; } }
        public static string Name(this ColumnSortOrder cso)
        {
            switch (cso)
            {
                case ColumnSortOrder.Ascending:
                case ColumnSortOrder.Descending:
                    // Same pattern as TableGroup: a new ColumnSortOrder member must be added to
                    // the case list or Name throws.
                    return EnumHelpers.GetNiceName(cso);
                default:
                    throw new IXRARIXException("Added a new ColumnSortOrder.");
            }
        }

        private static readonly Lazy<IReadOnlyList<TableWidthType>> mTableWidthTypes = EnumHelpers.BuildLazyCollection<TableWidthType>();
        public static IReadOnlyList<TableWidthType> TableWidthTypes { get { return mTableWidthTypes.Value; } }
        public static string Name(this TableWidthType twt)
        {
            switch (twt)
            {
                case TableWidthType.Full:
                case TableWidthType.Half:
                    return EnumHelpers.GetNiceName(twt);
                // Third and TwoThirds get hand-written, hyphenated names instead of the generic
                // nice name.
                case TableWidthType.Third:
                    return "One-Third";
                case TableWidthType.TwoThirds:
                    return "Two-Thirds";
                default:
                    throw new Core.Utility.IXRARIXException("Added a new TableWidthType.");
            }
        }

        private static readonly Lazy<IReadOnlyList<Conciseness>> mConcisenesses = EnumHelpers.BuildLazyCollection<Conciseness>();
        public static IReadOnlyList<Conciseness> Concisenesses { get { return mConcisenesses.Value; } }
        public static string Name(this Conciseness c)
        {
            switch (c)
            {
                case Conciseness.Summary:
                case Conciseness.Typical:
                case Conciseness.Verbose:
                    // Each Conciseness member listed here uses the generic nice name.
                    return EnumHelpers.GetNiceName(c);
                default:
                    throw new IXRARIXException("Added a new Conciseness.");
            }
        }

        private static readonly Lazy<IReadOnlyList<PlaneFilter>> mPlaneFilters = EnumHelpers.BuildLazyCollection<PlaneFilter>();
        public static IReadOnlyList<PlaneFilter> PlaneFilters { get { return mPlaneFilters.Value; } }
        public static string Name(this PlaneFilter pf)
        {
            switch (pf)
            {
                case PlaneFilter.MidPlane:
                case PlaneFilter.TopFace:
                case PlaneFilter.BottomFace:
                case PlaneFilter.AllPlanes:
                    // A new PlaneFilter member must be added to this case list or Name throws for
                    // it.
                    return EnumHelpers.GetNiceName(pf);
                default:
                    throw new IXRARIXException("Added a new PlaneFilter.");
            }
        }

        private static readonly Lazy<IReadOnlyList<Included>> mIncludedTypes = EnumHelpers.BuildLazyCollection<Included>();
        public static IReadOnlyList<Included> IncludedTypes { get { return mIncludedTypes.Value; } }
        /// <summary>
        /// Every Included value has a fixed label rather than the generic nice name; these labels
        /// also feed LowerName and table headers.
        /// </summary>
        public static string Name(this Included included)
        {
            switch (included)
            {
                case Included.MaxAndMin:
                    return "Max and Min";
                case Included.Max:
                    return "Max";
                case Included.Min:
                    return "Min";
                case Included.MaxAndMinIfSignChanges:
                    return "Max/Min (when opposite sign)";
                case Included.Extreme:
                    return "Extreme";
                default:
                    throw new IXRARIXException("added a new Included type.");
            }
        }
        /// <summary>
        /// Strips the parentheses and lowercases the rest, e.g. "Max/Min (when opposite sign)"
        /// becomes "max/min when opposite sign".
        /// </summary>
        public static string LowerName(this Included included) => Name(included).Remove(new string[] { "(", ")" }).ToLower();

        private static readonly Lazy<IReadOnlyList<Scope>> mScopes = EnumHelpers.BuildLazyCollection<Scope>();
        public static IReadOnlyList<Scope> ScopeTypes { get { return mScopes.Value; } }
        
        /// <summary>
        /// A table-wide scope adds no suffix; any other scope is appended, e.g. "(extreme rows:
        /// max, by object)" for ByObject.
        /// </summary>
        public static string TableHeader(ExtremeFilter filter)
        {
            // For Extreme with TableWide the header reads "(extreme rows: extreme)".
            var spacer = filter.ScopeType == Scope.TableWide ? "" : ", " + EnumHelpers.GetNiceName(filter.ScopeType).ToLower();
            
            return $"(extreme rows: {filter.IncludedRows.LowerName()}{spacer})";
        }

        private static readonly Lazy<IReadOnlyList<Justification>> mJustifications = EnumHelpers.BuildLazyCollection<Justification>();
        public static IReadOnlyList<Justification> Justifications { get { return mJustifications.Value; } }
    }
}
