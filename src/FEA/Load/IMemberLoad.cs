/*
 * A load on a named member: its type, global direction, local and projected flags, start and end
 * magnitudes and offsets, and validation.
 */
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Interfaces;

namespace IXRARIX.FEA.Load
{
	public interface IMemberLoad
	{
		string MemberName { get; }
		ILine3D MemberLocation { get; }

		MemberLoadType LoadType { get; }
		GlobalDOF Direction { get; }

		bool IsLocal { get; }
		bool IsProjected { get; }

		double StartMagnitude { get; }
		double EndMagnitude { get; }

		bool IsFullLength { get; }
		double StartOffset { get; }
		double EndOffset { get; }

		string IsValid();
	}
}
