/*
 * Ties a result to the StructureObject it was computed for and hands selection to that object:
 * selecting a result selects its model object, and IsSelected reports the model object's state.
 * DataObject exposes the same object to code that only knows the base Result.
 */
using IXRARIX.ConcreteBending.Data.Structure;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;

namespace IXRARIX.ConcreteBending.Data.Results
{
    public abstract class Result<ModelType> : Result
        where ModelType : StructureObject
    {
        private ModelType mModelObject;

        protected Result(string name, ModelType modelObject)
            : base(name)
        {
            // The model object is checked with AssertObject, since selection and DataObject both
            // read it.
            modelObject.AssertObject("modelObject sent to Result of T");
            mModelObject = modelObject;
        }

        /// <summary>
        /// The copy for a copied project: its model object is the one with the same ID there.
        /// </summary>
        protected Result(IReadReference reference, Result<ModelType> toClone)
            : base(toClone)
        {
            mModelObject = reference.FindObjectByID<ModelType>(toClone.mModelObject.ID);
        }

        public override void PrivateProjectSelect(IXRARIX.Data.BaseData.SelectAction action)
        {
            mModelObject.PrivateProjectSelect(action);
        }

        public override bool IsSelected
        {
            get
            {
                return mModelObject.IsSelected;
            }
        }

        /// <summary>
        /// Always true for this type, marking that selection is passed on to the model object.
        /// </summary>
        public override bool DefersSelection
        {
            get
            {
                return true;
            }
        }

        public ModelType ModelObject
        {
            get
            {
                return mModelObject;
            }
            set
            {
                CheckID();
                mModelObject = value;
            }
        }
        public override IXRARIX.Data.BaseData DataObject
        {
            get
            {
                return ModelObject;
            }
        }
    }
}
