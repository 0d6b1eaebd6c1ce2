/*
 * Internal states for the education and free-trial license flows, a license lookup status, and
 * suite product tiers.
 */
namespace IXRARIX.Licensing
{
	internal enum EduState
	{
		NotStarted,
		Registered,
		Unlocked,
		Expired,
		Disabled
	}

	internal enum FreeTrialState
	{
		NotStarted,
		Registered,
		Unlocked,
		Expired,
		Disabled
	}

	internal enum SoloStatus
	{
		NoLicense,
		OutOfNetworkSeats,
		NetworkLicenseMissing,
		HaveResult
	}

	internal enum SoloSuiteProduct
	{
		None,
		Total,
		Building,
		Quick
	}
}
