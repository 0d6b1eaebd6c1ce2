/*
 * Provides display text and lazily built value lists for the NorthAxis and ShapeDialogSortType
 * enums. EnumHelpers builds each list once, on the first read of its property, and later reads
 * reuse it. Name and DisplayName map each value to a fixed string and throw for any value without
 * a case, so a newly added enum member needs a case here. ShapeDialogSortDisplay projects the sort
 * options into labels in the same order as ShapeDialogSortOptions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using IXRARIX.Core.Properties;
using IXRARIX.Core.Utility;

namespace IXRARIX.Data.UI
{
    public static class UIEnums
    {
        private static readonly Lazy<IReadOnlyList<NorthAxis>> mNorthAxisDirections = EnumHelpers.BuildLazyCollection<NorthAxis>();

        public static IReadOnlyList<NorthAxis> NorthAxisDirections => mNorthAxisDirections.Value;

        public static string Name(this NorthAxis north)
        {
            switch(north)
            {
                case NorthAxis.PlusX: return "+X";
                case NorthAxis.MinusX: return "-X";
                case NorthAxis.PlusY: return "+Y";
                case NorthAxis.MinusY: return "-Y";
                case NorthAxis.PlusZ: return "+Z";
                case NorthAxis.MinusZ: return "-Z";
                // A value with no case here, for example a member added later, ends up in this
                // throw.
                default: throw new ArgumentOutOfRangeException(nameof(north), north, Resources.AddedANewEnumValue);
            }
        }

        private static readonly Lazy<IReadOnlyList<ShapeDialogSortType>> mShapeSorting = EnumHelpers.BuildLazyCollection<ShapeDialogSortType>();

        public static IReadOnlyList<ShapeDialogSortType> ShapeDialogSortOptions => mShapeSorting.Value;

        /// <summary>
        /// Expression-bodied, so the projection runs again on every access; entry i is the label of
        /// ShapeDialogSortOptions[i].
        /// </summary>
        public static IReadOnlyList<string> ShapeDialogSortDisplay => mShapeSorting.Value.Select(i => i.DisplayName()).Execute();

        public static string DisplayName(this ShapeDialogSortType sort)
        {
            switch(sort)
            {
                case ShapeDialogSortType.DatabaseOrder: return "Database Order";
                case ShapeDialogSortType.DatabaseOrderReversed: return "Database Order - Reversed";
                case ShapeDialogSortType.AreaAscending: return "By Area - Ascending";
                case ShapeDialogSortType.AreaDescending: return "By Area - Descending";
                default: throw new ArgumentOutOfRangeException(nameof(sort), sort, Resources.AddedANewEnumValue);
            }
        }
    }
}
