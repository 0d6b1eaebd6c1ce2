/*
 * One check's unity and location, plus titles for its check, demand and capacity.
 */
namespace IXRARIX.Design.Results
{
	public interface ICheckResult
	{
		CheckUnity Unity { get; }
		ICheckPoint Point { get; }

		string CheckTitle { get; }
		string DemandTitle { get; }
		string CapacityTitle { get; }
	}
}
