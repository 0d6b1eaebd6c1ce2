using System.Collections.Generic;
using System.Windows.Media.Imaging;
using IXRARIX.Design.Members.Concrete.Column;

namespace IXRARIX.VisualAnalysis.Data.Reporting
{
    /// <summary>
    /// Draws a concrete column interaction diagram with the demands on it, as a picture for a
    /// report table.
    /// </summary>
    public delegate BitmapSource PlottingFunc(string title, InteractionDiagramPair diagram, IReadOnlyList<InteractionDemand> demands);
}
