/*
 * Wraps an interaction demand in a check result: type, point and unity go to the base CheckResult,
 * and the demand is kept for read-only access through Demand.
 */
using IXRARIX.Design.Members.Results;
using IXRARIX.Core.Utility;
using IXRARIX.Design.Results;

namespace IXRARIX.Design.Members.Concrete.Column
{
    public class InteractionCheckResult : IXRARIX.Design.Members.Results.CheckResult
    {
        #region Constructors
        private readonly InteractionDemand m_Demand;
        public InteractionDemand Demand
        {
            get { return m_Demand; }
        }
        public InteractionCheckResult(CheckType type, CheckPoint point, CheckUnity unity,
            InteractionDemand demand)
            : base(type, point, unity)
        {
            // Debugging.AssertObject checks the demand before it goes into the readonly field,
            // which only this constructor assigns.
            Debugging.AssertObject(demand, "demand sent to InteractionCheckResult");
            this.m_Demand = demand;
        }

        #endregion
    }
}
