using Gigasoft.ProEssentials.Enums;
using System.Windows.Media.Imaging;

namespace IXRARIX.UI.Graphics.Plotting
{
    /// <summary>
    /// Provides an interface for plot controls that will be
    /// usable by the DrawableChartWindow.
    /// </summary>
    public interface IPlotBase
    {
        /// <summary>
        /// Gets or sets if visible the data annotations.
        /// </summary>
        bool Annotations { get; set; }

        /// <summary>
        /// Gets or sets if visible data points.
        /// </summary>
        bool DataPoints { get; set; }

        /// <summary>
        /// Gets or sets the grid lines style.
        /// </summary>
        GridStyle GridLines { get; set; }

        /// <summary>
        /// Gets or sets the shadow style.
        /// </summary>
        DataShadows Shadows { get; set; }

        /// <summary>
        /// Displays the customize dialog window.
        /// </summary>
        void DoCustomizeDialog();

        /// <summary>
        /// Gets if the control is visible.  This is used to determine if the dialog
        /// should show the controll or disable it.
        /// </summary>
        bool IsVisible { get; }

        /// <summary>
        /// Gets an image of the chart information.
        /// </summary>
        /// <returns></returns>
        BitmapSource GetImage();
    }
}
