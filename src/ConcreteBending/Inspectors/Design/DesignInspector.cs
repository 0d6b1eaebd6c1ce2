/*
 * Gives the selection inspector a fixed list of inspector factories under the Design category:
 * beam design, design point and concrete parameters. ConcreteParamInsp.TryConstruct returns null
 * when no project is open.
 */
using System;
using System.Collections.Generic;
using IXRARIX.ConcreteBending.Data.Design;

namespace IXRARIX.ConcreteBending.Inspectors.Design
{
    public class DesignInspector : Controls.SelectionInspector
    {
        protected override string DisplayName => "Modify";
        protected override string Category => "Design";
        protected override string Description => "Select a subset of the graphically selected design objects you would like to modify in the Project Manager";

        /// <summary>
        /// Static, so every DesignInspector shares the one list; the factories are stored as
        /// delegates and are not called here.
        /// </summary>
        private static IEnumerable<Func<BaseInspector>> smInspectorFactories
            = new List<Func<BaseInspector>> {
                // Design object types
                BeamDesignInsp.TryConstruct,
                DesignPointInspector.TryConstruct,

                // Concrete parameters type
                ConcreteParamInsp.TryConstruct,
            };

        protected override IEnumerable<Func<BaseInspector>> InspectorFactories => smInspectorFactories;
    }
}
