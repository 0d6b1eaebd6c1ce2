using IXRARIX.Core.Interfaces;

namespace IXRARIX.Data.TwoD
{
	/// <summary>
	/// A corner point that areas share; merging snaps new corners onto these.
	/// </summary>
	public interface IVertex : IPoint3D
	{
	}
}
