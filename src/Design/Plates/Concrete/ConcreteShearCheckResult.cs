/*
 * Records a shear check's result with its direction; the direction only picks the check, demand
 * and capacity titles, and MaxShearUnity in ConcretePlateCheck reads its unity ratio.
 */
namespace IXRARIX.Design.Plates.Concrete
{
	public class ConcreteShearCheckResult : Results.CheckResult
	{
		public bool IsXDirection { get; }

		public ConcreteShearCheckResult(Results.CheckPoint point, Design.Results.CheckUnity unity, bool isXDirection) : base(point, unity)
		{
			IsXDirection = isXDirection;
		}

		public override string CheckTitle => IsXDirection ? "Shear Check X" : "Shear Check Y";

		public override string DemandTitle => IsXDirection ? "Demand Shear X" : "Demand Shear Y";
		public override string CapacityTitle => IsXDirection ? "Capacity Shear X" : "Capacity Shear Y";
	}
}
