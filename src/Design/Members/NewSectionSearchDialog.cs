/*
 * Check depth levels, a design process that returns a member check, and the kinds of deflection
 * limit.
 */
using IXRARIX.Core.Utility;
using IXRARIX.Data.Shapes;

namespace IXRARIX.Design.Members
{
	public enum CheckLevel { ToFailure, EachLimitState, All }

	public interface IDesignProcess
	{
		Results.MemberCheck CalculateUnity();
	}

	public enum DeflectionType
	{
		MemberSpanRatio,
		MemberDeflection,
		TotalSpanRatio,
		TotalDeflection
	}
}
