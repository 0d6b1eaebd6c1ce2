/*
 * Contracts shared by project data. Data items have an ID, a name, a selection state and an
 * IsValid that returns a string. Database items have a path. Visuals report visibility, snap
 * points and highlighting, and rebuild from their data. The property descriptor parses, displays
 * and sets values for editing, and exposes units, ranges, drop-down options, a category and
 * visibility.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility.Reflection;

namespace IXRARIX.Data
{
    /// <summary>
    /// Data states for data selected.
    /// IO in concert with DataSelect[XX] classes.
    /// Resolves modified state - only store modified text.
    /// Is not stored in database.
    /// </summary>
    public enum DataState
    {
        Unchanged,
        Modified,
        NeedsDelete,
        Invalid
    }

    public interface IBaseData : IID
    {
        string Name { get; }
        string IsValid();
        bool IsSelected { get; }
        void PrivateProjectAssignment(IBaseData data);
    }

    public interface IDatabaseItem
    {
        string Path { get; }
    }

    public interface IVisual
    {
        bool CurrentlyVisible { get; }
        List<IPoint3D> SnapPointLocations { get; }
        bool IsHighlighted { get; }
        /// <summary>
        /// Rebuilds the visual from its data object.
        /// </summary>
        void Update();
    }

    public interface IXRARIXPropertyInfo
    {
        bool IsDialogControl { get; }
        bool IsStringComboBox { get; }
        bool HasUnits { get; }
        /// <summary>
        /// The parsed number is returned, and any message comes back through the error out
        /// parameter.
        /// </summary>
        double Parse(string var, out string error);
        string UnitLabel { get; }
        IntValueRange IntRange { get; }
        Type PropertyType { get; }
        string ID { get; }
        bool IsSameProperty(IXRARIXPropertyInfo otherProp);
        string DisplayName { get; }
        string Description { get; }
        string Category { get; }
        bool IsPropertyReadOnly { get; }
        /// <summary>
        /// Drop-down choices come in two forms: keyed from display text to enum values, or as a
        /// plain list of strings.
        /// </summary>
        IReadOnlyDictionary<string, Enum> DropDownOptions { get; }
        IReadOnlyList<string> StringDropDownOptions { get; }
        bool IsVisible { get; }

        void ShowDialog();
        string DisplayBoolean();

        /// <summary>
        /// GetValue and GetRawValue both return object, and SetValue takes object, so callers must
        /// cast to PropertyType.
        /// </summary>
        object GetValue();
        object GetRawValue();
        void SetValue(object value);
    }
}
