/*
 * Bundles the model, load manager and criteria that StabilityCalculator.Run unpacks into a
 * calculator. The constructor asserts each argument through Debugging.AssertObject before storing
 * it. The values are read-only afterwards, so one input fixes the set of references used for a
 * run.
 */
namespace IXRARIX.ConcreteBending.Data.Stability
{
    using IXRARIX.Core.Utility;
    using IXRARIX.ConcreteBending.Data.Loads;
    using IXRARIX.ConcreteBending.Data.Structure.Model;
    public class StabilityInput
    {
        private readonly IReadonlyModel mModel;

        private readonly IReadonlyLoadManager mLoads;

        private readonly Criteria mCriteria;

        public IReadonlyModel Model
        {
            get
            {
                return mModel;
            }
        }

        public IReadonlyLoadManager Loads
        {
            get
            {
                return mLoads;
            }
        }

        public Criteria Criteria
        {
            get
            {
                return mCriteria;
            }
        }

        public StabilityInput(IReadonlyModel model, IReadonlyLoadManager loads, Criteria criteria)
        {
            // Each assertion message names the argument and the receiving class, so a failure can
            // be traced to this constructor.
            Debugging.AssertObject(model, nameof(model) + " sent to " + nameof(StabilityInput));
            Debugging.AssertObject(loads, nameof(loads) + " sent to StabiltyInput");
            Debugging.AssertObject(criteria, nameof(criteria) + " sent to StabiltyInput");

            mModel = model;
            mLoads = loads;
            mCriteria = criteria;
        }
    }
}
