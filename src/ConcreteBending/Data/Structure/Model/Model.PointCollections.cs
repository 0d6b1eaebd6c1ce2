/*
 * Adds the Model's load-point and point-support collections. Each rejects an object placed within
 * the nodal tolerance of another object in the same collection, using the criteria given at
 * construction. New names use a fixed prefix rather than a preference.
 */
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using ReadWrite = IXRARIX.Core.Interfaces.ReadFile;

namespace IXRARIX.ConcreteBending.Data.Structure.Model
{
    partial class Model
    {
        /// <summary>
        /// The tolerance in the criteria is the only setting this collection needs.
        /// </summary>
        private class LoadPointCollection : ModelCollection<LoadPoint>
        {
            //used to check loadpt location validity, probably shouldn't be there..
            private IModelCriteria mCriteria;

            public LoadPointCollection(IModelCriteria criteria)
                : base("Load Point")
            {
                Debugging.AssertObject(criteria, "criteria sent to LoadPointCollection");
                mCriteria = criteria;
            }

            /// <summary>
            /// Two load points conflict only by location; names and other properties are not
            /// compared.
            /// </summary>
            protected override string Validate(LoadPoint iCol, LoadPoint jCol)
            {
                if (iCol.IsClose(jCol, mCriteria.NodalTolerance))
                    return "Load point locations must be unique.";
                return null;
            }

            protected override string DefaultPrefix { get { return "LP"; } }
        }

        /// <summary>
        /// Same rule as load points, applied to point supports.
        /// </summary>
        private class PointSupportCollection : ModelCollection<PointSupport>
        {
            //used to check load location validity, probably shouldn't be there..
            private IModelCriteria mCriteria;

            public PointSupportCollection(IModelCriteria criteria)
                : base("Point Support")
            {
                Debugging.AssertObject(criteria, "criteria sent to PointSupportCollection");
                mCriteria = criteria;
            }

            /// <summary>
            /// Conflict is decided only by location within the nodal tolerance.
            /// </summary>
            protected override string Validate(PointSupport iPointSupport, PointSupport jPointSupport)
            {
                if (iPointSupport.IsClose(jPointSupport, mCriteria.NodalTolerance))
                    return "Point support locations must be unique.";
                return null;
            }

            protected override string DefaultPrefix { get { return "P"; } }
        }
    }
}
