using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace IXRARIX.UI.Controls
{
    /// <summary>
    /// A line at the top of a dialog that shows an error message in red; hidden while it has none.
    /// </summary>
    public class ErrorPane : ContentControl
    {
        public ErrorPane()
        {
            Foreground = Brushes.Red;
            Visibility = Visibility.Collapsed;
        }

        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);
            Visibility = string.IsNullOrEmpty(newContent?.ToString()) ? Visibility.Collapsed : Visibility.Visible;
        }
    }
}
