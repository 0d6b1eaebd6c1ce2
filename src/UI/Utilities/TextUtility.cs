/*
 * Copies font settings onto WPF text blocks from either an annotation or the application's own
 * font type. It also converts between that font type and System.Drawing.Font. Style conversion is
 * a plain numeric cast between the two style enums.
 */
using System.Windows.Controls;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Annotations;

namespace IXRARIX.UI.Utilities;

public static class TextUtility
{
    /// <summary>
    /// Weight and style are reset to Normal before the flags are applied, so a reused TextBlock
    /// does not keep bold or italic from earlier. Bold maps to ExtraBold, not Bold.
    /// </summary>
    public static void SetTextBlockFont(TextAnnotation a, TextBlock control)
    {
        control.FontFamily = new System.Windows.Media.FontFamily(a.FontFamily);
        control.FontSize = a.FontPointSize;
        control.FontWeight = System.Windows.FontWeights.Normal;
        if (a.IsBold)
        {
            control.FontWeight = System.Windows.FontWeights.ExtraBold;
        }
        control.FontStyle = System.Windows.FontStyles.Normal;
        if (a.IsItalic)
        {
            control.FontStyle = System.Windows.FontStyles.Italic;
        }
    }

    /// <summary>
    /// Follows the same reset-then-apply order as the annotation overload, and Bold again maps to
    /// ExtraBold.
    /// </summary>
    public static void SetTextBlockFont(IXRARIXFont a, TextBlock control)
    {
        control.FontFamily = new System.Windows.Media.FontFamily(a.Name);
        control.FontSize = a.Size;
        control.FontWeight = System.Windows.FontWeights.Normal;
        if (a.Bold)
        {
            control.FontWeight = System.Windows.FontWeights.ExtraBold;
        }
        control.FontStyle = System.Windows.FontStyles.Normal;
        if (a.Italic)
        {
            control.FontStyle = System.Windows.FontStyles.Italic;
        }
    }

    public static System.Drawing.Font ToDrawingFont(IXRARIXFont font)
    {
        return new System.Drawing.Font(font.Name, font.Size, ToDrawingStyle(font.Style));
    }

    public static IXRARIXFont ToIXRARIXFont(System.Drawing.Font font)
    {
        // SizeInPoints is used, so a Drawing font created in other units still converts to a point
        // size.
        return new IXRARIXFont(font.FontFamily.Name, font.SizeInPoints, ToIXRARIXStyle(font.Style));
    }

    public static System.Drawing.FontStyle ToDrawingStyle(IXRARIXFontStyle style)
    {
        // The cast keeps the underlying number, so the result is right only where the member
        // values of both enums match.
        return (System.Drawing.FontStyle)style;
    }

    public static IXRARIXFontStyle ToIXRARIXStyle(System.Drawing.FontStyle style)
    {
        return (IXRARIXFontStyle)style;
    }
}
