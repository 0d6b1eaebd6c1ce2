/*
 * Ties a result to the structural object it describes: selection actions and the selected state go
 * to that object, DataObject returns it, and DefersSelection reports true.
 */
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.VisualAnalysis.Data.Structure;
using System.Collections.Immutable;

namespace IXRARIX.VisualAnalysis.Data.Results
{
    public abstract partial class Result<ModelType> : Result where ModelType : StructureObject
    {
        private ModelType mModelObject;

        protected Result(string name, ModelType modelObject) : base(name)
        {
            // A null model object is reported here, since selection and IsSelected dereference it
            // without checks.
            Debugging.AssertObject(modelObject, "modelObject sent to Result of T");
            mModelObject = modelObject;
        }

        /// <summary>
        /// A copy that refers to the model object with the same ID in the reference, so a cloned
        /// result points into the cloned model.
        /// </summary>
        protected Result(IReadReference reference, Result<ModelType> toClone) : base(toClone.Name)
        {
            mModelObject = reference.FindObjectByID<ModelType>(toClone.mModelObject.ID);
        }

        public override void PrivateProjectSelect(SelectAction action)
        {
            mModelObject.PrivateProjectSelect(action);
        }

        public override bool IsSelected => mModelObject.IsSelected;

        public override bool DefersSelection => true;

        public ModelType ModelObject
        {
            get => mModelObject;
            set
            {
                // CheckID runs before the new object is stored, so whatever it enforces is applied
                // with the old object still in place.
                CheckID();
                mModelObject = value;
            }
        }

        public override IXRARIX.Data.BaseData DataObject => ModelObject;
    }
}
