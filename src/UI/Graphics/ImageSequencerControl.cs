using System.Windows.Controls;

namespace IXRARIX.UI.Graphics
{
    /// <summary>
    /// The image that a graphics view shows on its animation canvas, one frame at a time.
    /// </summary>
    public class ImageSequencerControl : Image
    {
    }
}
