/*
 * Defines the bar-spacing and flexure results that ConcretePlateCheck filters by moment sign and
 * direction. Bar-spacing results carry no check point and override only the check title. Flexure
 * results take their sign and direction from FlexureDetails, whose AsFlexRequired feeds
 * AsRequiredForFlexure.
 */
namespace IXRARIX.Design.Plates.Concrete
{
	public class BarSpacingCheckResult : Results.CheckResult
	{
		public bool IsPositiveM { get; }

		public bool IsXDirection { get; }

		/// <summary>
		/// Passes null as the check point, so bar-spacing results are tied to no point on the
		/// plate.
		/// </summary>
		public BarSpacingCheckResult(Design.Results.CheckUnity unity, bool isPositive, bool isXDirection) : base(null, unity)
		{
			IsPositiveM = isPositive;
			IsXDirection = isXDirection;
		}

		public override string CheckTitle => IsPositiveM
			? (IsXDirection ? "+X Bar Spacing" : "+Y Bar Spacing")
			: (IsXDirection ? "-X Bar Spacing" : "-Y Bar Spacing");
	}

    public class ConcreteFlexureCheckResult : Results.CheckResult
    {
		private readonly FlexureDetails details;

		/// <summary>
		/// Read through the details rather than stored separately, so the sign and direction cannot
		/// disagree with the FlexureDetails that AsRequiredForFlexure matches on.
		/// </summary>
		public bool IsPositiveM => Details.IsPositiveMoment;

		public bool IsXDirection => Details.IsXDirection;

		public FlexureDetails Details => details;

		public ConcreteFlexureCheckResult(Results.CheckPoint point, Design.Results.CheckUnity unity, FlexureDetails details) : base(point, unity)
		{
			this.details = details;
		}

		public override string CheckTitle => IsPositiveM
			? (IsXDirection ? "+Mx Flexure" : "+My Flexure")
			: (IsXDirection ? "-Mx Flexure" : "-My Flexure");
		public override string DemandTitle => IsPositiveM
			? (IsXDirection ? "Demand +Mx" : "Demand +My")
			: (IsXDirection ? "Demand -Mx" : "Demand -My");
		public override string CapacityTitle => IsPositiveM
			? (IsXDirection ? "Capacity +Mx" : "Capacity +My")
			: (IsXDirection ? "Capacity -Mx" : "Capacity -My");
	}
}
