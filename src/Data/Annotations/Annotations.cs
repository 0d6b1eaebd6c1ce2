/*
 * Resolves a dimension target to a point. IXRARIXFontStyle is a flags enum whose bits combine, so
 * Bold | Italic is 3.
 */
using System;
using IXRARIX.Core.Interfaces;

namespace IXRARIX.Data.Annotations
{
    public interface IDimensionTargetResolver
    {
        IPoint3D GetTargetLocation(DimensionTarget target);
    }

    [Flags]
    public enum IXRARIXFontStyle
    {
        Regular = 0,
        Bold = 1,
        Italic = 2,
        Underline = 4,
        Strikeout = 8,
    }
}
