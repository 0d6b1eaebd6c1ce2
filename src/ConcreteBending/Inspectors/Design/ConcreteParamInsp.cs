using System.Collections.Generic;
using System.Linq;
using IXRARIX.ConcreteBending.Data.Design;
using static IXRARIX.ConcreteBending.Management.CB;

namespace IXRARIX.ConcreteBending.Inspectors.Design
{
    /// <summary>
    /// Inspector over the single concrete design settings object of the open project, built from
    /// the criteria and the model's concrete data.
    /// </summary>
    public class ConcreteParamInsp : BaseInspector<UISlabParameters>
    {
        /// <summary>
        /// Returns null when no project is open, so the selection inspector can skip this factory.
        /// </summary>
        public static ConcreteParamInsp TryConstruct()
            => Controller.IsProjectOpen
                   ? new ConcreteParamInsp(new UISlabParameters(Controller.Project.Criteria.ConcreteCriteria, Controller.Project.Model.Concrete))
                   : null;

        public ConcreteParamInsp(UISlabParameters settings) : base(settings)
        {
        }

        /// <summary>
        /// Yields exactly one fresh settings object per call while a project is open, and none
        /// otherwise.
        /// </summary>
        protected override IEnumerable<UISlabParameters> GetUIObjects()
            => Controller.IsProjectOpen
                   ? new[] {new UISlabParameters(Controller.Project.Criteria.ConcreteCriteria, Controller.Project.Model.Concrete)}
                   : Enumerable.Empty<UISlabParameters>();

        // If the first UI object's Template property is not null, modify the concrete parameters
        // with the data it contains.
        // Call ClearTemplate() on ALL of the objects to make sure the template is now null,
        // before calling the base.
        public override void OnObjectsModified()
        {
            // Only the first object's template is applied; templates on any other objects are
            // ignored but still cleared below.
            var firstObj = mObjects.FirstOrDefault();
            if (firstObj?.Template != null)
            {
                Controller.ModifyConcreteParameters(firstObj.Template);
            }
            // Clearing before the base call keeps a template from being applied a second time on
            // the next modification.
            mObjects.ForEach(o => o.ClearTemplate());
            base.OnObjectsModified();
        }
    }
}
