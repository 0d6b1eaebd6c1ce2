using System.Collections.Generic;
using IXRARIX.Core.Interfaces;

namespace IXRARIX.Core.Engineering.Results
{
	/// <summary>
	/// Results at a number of locations along a line; Offset(i) is the distance of location i
	/// from the start, rising to Length at the last location.
	/// </summary>
	public interface ILineResult
	{
		double Length { get; }
		int Locations { get; }
		double Offset(int location);
	}

	/// <summary>
	/// One family of values along a line, indexed by type and location, each with the case that
	/// governs it.
	/// </summary>
	public interface ILineResult<TResult> : ILineResult
	{
		double this[TResult type, int location] { get; }
		IWhen When(TResult type, int location);
	}

	public interface IMemberResult : ILineResult<MemberDisplacement>, ILineResult<MemberForce>, ILineResult<MemberStress>
	{
		string MemberName { get; }
		ILine3D UndisplacedLocation { get; }
	}

	public enum CableResults
	{
		Force, Stress, GlobalDX, GlobalDY, GlobalDZ, LocalDX, LocalDY, LocalDZ
	}

	public interface ICableResult : ILineResult<CableResults>
	{
		string CableName { get; }
	}

	public interface IBasicSideResult
	{
		string SideName { get; }
		/// <summary>
		/// The unit results at points along the side.
		/// </summary>
		IReadOnlyList<ISideResultLocation> UnitResults { get; }
	}
}
