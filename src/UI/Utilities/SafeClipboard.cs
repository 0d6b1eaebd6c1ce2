using System;
using System.Windows;
using System.Windows.Media.Imaging;

namespace IXRARIX.UI.Utilities
{
    public static class SafeClipboard
    {
        /// <summary>
        /// Returns null on any exception. With no text on the clipboard, GetText returns an empty
        /// string, so callers can see either one.
        /// </summary>
        public static string GetText()
        {
            try
            {
                return Clipboard.GetText();
            }
            catch (Exception)
            {
                // Clipboard is struck in the bin so no internal log message.
                // Get Text throws a ThreadStateException if something else is on the clipboard, such as a MS word orange selector.  If we get this exception, we just return
                return null;
            }
        }

        /// <summary>
        /// Get an image from the clipboard
        /// </summary>
        /// <returns></returns>
        public static BitmapSource GetImage()
        {
            // Null covers both a failed read and a clipboard that holds no image.
            try
            {
                return Clipboard.GetImage();
            }
            catch (Exception)
            {
                // Clipboard is struck in the bin so no internal log message.
                // Get Text throws a ThreadStateException if something else is on the clipboard, such as a MS word orange selector.  If we get this exception, we just return null
                return null;
            }
        }
    }
}
