/*
 * Declares the view filter settings: color mode, drawing quality, highlight mode and fly-by tips.
 * Visible gives a show-or-hide answer for each data object, and PropertyChanged signals when these
 * settings change.
 */
using IXRARIX.Data;
using System.ComponentModel;

namespace IXRARIX.UI.Filters
{
    public enum ColorMode
    {
        Default_Colors,
        Name_Colors,
        Material_Colors
    }

    public enum GraphicQuality
    {
        PICTURE_VIEW,
        LINE_VIEW,
    }
    public interface IBaseFilter
    {
        event PropertyChangedEventHandler PropertyChanged;
        GraphicQuality DrawingQuality { get; }
        bool HighLightViewMode { get; }
        bool FlyByTips { get; }
        ColorMode ColorMode { get; }
        bool Visible(IBaseData obj);
    }
}
