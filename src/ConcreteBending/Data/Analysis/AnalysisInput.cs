/*
 * Groups the model, load manager and criteria that one analysis run reads, held as read-only views
 * fixed when the object is built.
 */
using System.Collections.Immutable;
using IXRARIX.ConcreteBending.Data.Loads;
using IXRARIX.ConcreteBending.Data.Results;
using IXRARIX.ConcreteBending.Data.Structure;
using IXRARIX.ConcreteBending.Data.Structure.Model;
using IXRARIX.Core.Utility;


namespace IXRARIX.ConcreteBending.Data.Analysis
{
    internal class AnalysisInput
    {
        internal readonly IReadonlyModel Model;
        internal readonly IReadonlyLoadManager LoadManager;
        internal readonly Criteria Criteria;

        /// <summary>
        /// Each argument is passed to Debugging.AssertObject before it is stored, and the fields
        /// are readonly, so an input never points to a different model, manager or criteria after
        /// construction.
        /// </summary>
        internal AnalysisInput( IReadonlyModel model, IReadonlyLoadManager manager, Criteria criteria )
        {
            Debugging.AssertObject( model, "model sent to AnalysisInput" );
            Debugging.AssertObject( manager, "load manager sent to AnalysisInput" );
            Debugging.AssertObject( criteria, "criteria sent to AnalysisInput" );

            Model = model;
            LoadManager = manager;
            Criteria = criteria;
        }
    }
}
