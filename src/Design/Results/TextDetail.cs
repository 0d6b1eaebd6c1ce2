/*
 * Wraps a fixed piece of text as a Detail whose Display is that text, with equality and hashing
 * based on the text.
 */
using System;
using IXRARIX.Core.Utility;

#nullable disable
namespace IXRARIX.Design.Results;

public sealed class TextDetail : Detail
{
    private readonly string mValue;

    public TextDetail(string? text)
    {
        Debugging.AssertString(text, "text sent to TextDetail");
        mValue = text;
    }

    public override string /*?*/ Display => mValue;

    public override bool Equals(object? obj) => Equals(obj as TextDetail);

    /// <summary>
    /// Hash and Equals both use Display, so equal details always hash alike.
    /// </summary>
    public override int GetHashCode() => Display.GetHashCode();

    public bool Equals(TextDetail? other) => other is not null && Display == other.Display;

    public static bool operator ==(TextDetail /*?*/ a, TextDetail /*?*/ b)
    {
        if (a is null) return b is null;
        if (b is null) return false;
        return a.Equals(b);
    }

    public static bool operator !=(TextDetail /*?*/ a, TextDetail /*?*/ b) => !(a == b);
}
