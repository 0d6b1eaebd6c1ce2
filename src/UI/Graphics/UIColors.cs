/*
 * Holds two reassignable static colours for contour borders, white normally and red while
 * dragging.
 */
using System.Windows.Media;

namespace IXRARIX.UI.Graphics
{
    public static class UIColors
    {
        public static Color ContourBorder = Colors.White;
        public static Color ContourDragBorder = Colors.Red;
    }
}
