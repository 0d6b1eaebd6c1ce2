using System.Windows;

namespace IXRARIX.UI.Controls
{
    /// <summary>
    /// Anchors a control at a point of its own box: the control's position (its render
    /// transform in a canvas) then names where that point lies, and the control is shifted
    /// by its margin whenever its size changes.
    /// </summary>
    public static class ControlPlacement
    {
        public enum Location
        {
            Top_Left,
            Top_Center,
            Center_Right,
        }

        public static readonly DependencyProperty ControlLocationProperty = DependencyProperty.RegisterAttached(
            "ControlLocation", typeof(Location), typeof(ControlPlacement), new PropertyMetadata(Location.Top_Left, OnControlLocationChanged));

        public static void SetControlLocation(FrameworkElement element, Location value)
        {
            element.SetValue(ControlLocationProperty, value);
        }

        public static Location GetControlLocation(FrameworkElement element)
        {
            return (Location)element.GetValue(ControlLocationProperty);
        }

        private static void OnControlLocationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is FrameworkElement element)
            {
                // Removing the handler before adding it keeps one handler however often the
                // location changes.
                element.SizeChanged -= OnSizeChanged;
                element.SizeChanged += OnSizeChanged;
                Place(element);
            }
        }

        private static void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            Place((FrameworkElement)sender);
        }

        private static void Place(FrameworkElement element)
        {
            // Both sizes are 0 before layout. The margin is then zero until SizeChanged places the
            // control again.
            double width = element.ActualWidth;
            double height = element.ActualHeight;
            switch (GetControlLocation(element))
            {
                case Location.Top_Center:
                    // Shifts left by half the width, so the position names the top centre. A width
                    // of 80 gives a left margin of -40.
                    element.Margin = new Thickness(-width / 2, 0, 0, 0);
                    break;
                case Location.Center_Right:
                    // Shifts by the full width and half the height, so the position names the
                    // middle of the right edge. A size of 80 by 20 gives (-80, -10).
                    element.Margin = new Thickness(-width, -height / 2, 0, 0);
                    break;
                // Top_Left and any other value get no shift.
                default:
                    element.Margin = new Thickness(0);
                    break;
            }
        }
    }
}
