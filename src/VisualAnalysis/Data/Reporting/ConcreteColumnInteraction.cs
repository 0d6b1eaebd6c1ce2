/*
 * Builds a bitmap of a concrete column interaction diagram for a design group through a plotting
 * delegate that SetPlotter registers once for all instances. GetIt takes the diagram from the
 * first concrete column check in the group and the demands from all of those checks. It returns
 * null when no plotter is set or no diagram is found.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Imaging;
using IXRARIX.Core.Geometry;
using IXRARIX.Design.Members.Concrete.Column;
using IXRARIX.VisualAnalysis.Data.Design;
using IXRARIX.VisualAnalysis.Data.Reporting;

namespace IXRARIX.VisualAnalysis.Data.Reporting
{
    /// <summary>
    /// Table that Plots the Interaction Diagram for a Concrete Column
    /// </summary>
    public partial class ConcreteColumnInteraction : GraphicTable
    {
        /// <summary>
        /// Shared by every instance and stays null until SetPlotter is called, so GetIt returns
        /// null before then.
        /// </summary>
        private static PlottingFunc mPlotter;
        public static void SetPlotter(PlottingFunc function)
        {
            mPlotter = function;
        }

      private static BitmapSource GetIt(DesignGroup group)
      {
        if (mPlotter == null) return null;
        var diagram = GetDiagram(group);
        if (diagram == null) return null;

        var info = GetDemands(group);
        return mPlotter(null, diagram, info);
      }

      private static InteractionDiagramPair GetDiagram(DesignGroup group)
      {
            return ColumnChecks(group)
                .Select(c => c?.Interaction)
                .FirstOrDefault();
      }

      private static IReadOnlyList<InteractionDemand> GetDemands(DesignGroup group)
      {
            return ColumnChecks(group)
                .SelectMany(c => c.Demands())
                .ToList();
        }

        private static IEnumerable<ConcreteColumnCheck> ColumnChecks(DesignGroup group)
        {
            return group
                .Select(m => m.Check)
                .OfType<ConcreteColumnCheck>();
        }
    }
}
