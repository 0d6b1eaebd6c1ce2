/*
 * Holds the model's nodes, vertices, plates, foundations and springs, each in its own collection
 * type built on ModelCollection. Each Validate override compares two items and returns an error
 * message when they conflict, or null when they may coexist. DefaultPrefix supplies the name
 * prefix for each kind of object. Nodes and vertices share the model criteria's nodal tolerance,
 * while springs are compared without any tolerance.
 */
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.Data;

namespace IXRARIX.VisualAnalysis.Data.Structure;

public partial class VAModel : IReadonlyModel
{
    private class NodeCollection : ModelCollection<Node>
    {
        /// <summary>
        /// Read by both Validate and Find without a null check, which is why the constructor
        /// asserts it.
        /// </summary>
        private IModelCriteria mCriteria;

        public NodeCollection(IModelCriteria criteria)
            : base("Node")
        {
            Debugging.AssertObject(criteria, "criteria sent to NodeCollection");

            mCriteria = criteria;
        }

        /// <summary>
        /// A pair conflicts when the two nodes lie within the nodal tolerance of each other, and
        /// the message names both nodes.
        /// </summary>
        protected override string Validate(Node iObject, Node jObject)
        {
            if (iObject.IsClose(jObject, mCriteria.NodalTolerance))
            {
                return "Nodes " + iObject.Name + " and " + jObject.Name + " cannot be in the same location.";
            }

            return null;
        }

        protected override string DefaultPrefix => DefaultNodeNamePrefix.Text;

        /// <summary>
        /// Uses the same tolerance as Validate, so a point Validate would treat as coinciding with
        /// a node resolves to that node.
        /// </summary>
        public Node Find(IPoint3D pt)
        {
            return this.FirstAt(pt, mCriteria.NodalTolerance);
        }
    }

    private class VertexCollection : ModelCollection<Vertex>
    {
        private IModelCriteria mCriteria;

        public VertexCollection(IModelCriteria criteria)
            : base("Vertex")
        {
            Debugging.AssertObject(criteria, "criteria sent to VertexCollection");

            mCriteria = criteria;
        }

        /// <summary>
        /// Applies the same closeness rule as nodes but returns a message that names neither
        /// vertex.
        /// </summary>
        protected override string Validate(Vertex iVert, Vertex jVert)
        {
            if (iVert.IsClose(jVert, mCriteria.NodalTolerance))
            {
                return "Vertex locations must be unique.";
            }

            return null;
        }

        protected override string DefaultPrefix => "V";
    }

    private class PlateCollection : ModelCollection<Plate>
    {
        public PlateCollection()
            : base("Plate")
        {
        }

        /// <summary>
        /// Plates report no conflict from self-comparison.
        /// </summary>
        protected override string SelfCompare()
        {
            return null;
        }

        protected override string DefaultPrefix => DefaultPlateNamePrefix.Text;
    }

    private class FoundationCollection : ModelCollection<Foundation>
    {
        public FoundationCollection()
            : base("Foundation")
        {
        }

        /// <summary>
        /// Any two foundations are accepted.
        /// </summary>
        protected override string Validate(Foundation iObject, Foundation jObject)
        {
            return null;
        }

        protected override string DefaultPrefix => "F";
    }

    internal abstract class ModelCollection<T> : ManagingCollection<T>, IModelCollection where T : StructureObject, new()
    {
        public ModelCollection(string typeName)
            : base(typeName)
        {
        }

        /// <summary>
        /// Lists every item in the collection as a StructureObject, and subclasses may override it
        /// to expose a different set.
        /// </summary>
        public virtual IEnumerable<StructureObject> SelectableChildren => this.Skip(0);
    }

    private class SpringCollection : ModelCollection<Spring>
    {
        public SpringCollection()
            : base("Spring")
        {
        }

        /// <summary>
        /// The spring's own IsSameLocation decides the conflict, and no tolerance from the criteria
        /// is involved.
        /// </summary>
        protected override string Validate(Spring iSpring, Spring jSpring)
        {
            if (iSpring.IsSameLocation(jSpring))
            {
                return "There is already a spring at this location and in this direction.";
            }

            return null;
        }

        protected override string DefaultPrefix => DefaultSpringNamePrefix.Text;
    }
}
