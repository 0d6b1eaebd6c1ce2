using IXRARIX.Core.Engineering;
using IXRARIX.Core.Engineering.Results;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.VisualAnalysis.Data.Structure;
using System;

namespace IXRARIX.VisualAnalysis.Data.Results
{
    /// <summary>
    /// A result object for a single node
    /// </summary>
    public class NodeResult : Result<Node>, INodeResult
    {
        /// <summary>
        /// Set by the graphics layer; when unset, no visual is made for node results.
        /// </summary>
        public static Action<NodeResult> GraphicsFactory;
        readonly ImmutableNodeResult mCore;
        /// <summary>
        /// Null for nodes without dynamic results; Velocity and Acceleration then return 0.
        /// </summary>
        readonly ImmutableDynamicNodeResult mDynamic;

        public NodeResult(string name, Node node, ImmutableNodeResult core, ImmutableDynamicNodeResult dynamic) : base(name, node)
        {
            Debugging.AssertObject(core, "core sent to NodeResult");
            mCore = core;
            // The dynamic part may be null, unlike the core, which is asserted.
            this.mDynamic = dynamic;
        }

        NodeResult(IReadReference project, NodeResult toClone) : base(project, toClone)
        {
            // The immutable core data is shared with the source rather than copied.
            mCore = toClone.mCore;
            mDynamic = toClone.mDynamic;
        }

        public NodeResult DeepClone(IReadReference project)
        {
            return new NodeResult(project, this);
        }

        /// <summary>
        /// Used by the store to make a visual representation, should not be needed elsewhere
        /// </summary>
        override protected void CreateVisual()
        {
            GraphicsFactory?.Invoke(this);
        }

        public string NodeName => mCore.NodeName;

        public IPoint3D UndisplacedLocation => mCore.UndisplacedLocation;

        /// <summary>
        /// provided for visual analysis, does no argument checking. There may be no data available for the given type of result, in which case this function will return 0
        /// </summary>
        public double this[NodeResults result] => mCore[result];


        /// <summary>
        /// Reports when the given result value occurred, as given by the core result.
        /// </summary>
        public IWhen When(NodeResults result) => mCore.When(result);

        /// <summary>
        /// The velocity of the node in the given direction
        /// </summary>
        public double Velocity(GlobalDOF dof) => mDynamic?.Velocity(dof) ?? 0.0;

        /// <summary>
        /// The acceleration of the node in the given direction
        /// </summary>
        public double Acceleration(GlobalDOF dof) => mDynamic?.Acceleration(dof) ?? 0.0;
    }
}
