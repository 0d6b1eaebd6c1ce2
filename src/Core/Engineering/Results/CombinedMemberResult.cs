using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;

namespace IXRARIX.Core.Engineering.Results
{
	/// <summary>
	/// The results of a member that the analysis took in pieces, as one result along the whole
	/// member: the pieces' locations one after another from the member's start, each at its
	/// distance from that start. Where two pieces meet, both pieces' values are kept.
	/// </summary>
	public class CombinedMemberResult : IMemberResult
	{
		readonly IReadOnlyList<IMemberResult> mPieces;
		readonly IReadOnlyList<double> mPieceStarts;
		// for each combined location: which piece and which of its locations
		readonly IReadOnlyList<(int Piece, int Location)> mIndex;

		public CombinedMemberResult(IEnumerable<IMemberResult> pieces, ILine3D member, string memberName)
		{
			Debugging.AssertObject(pieces, "pieces sent to CombinedMemberResult");
			Debugging.AssertObject(member, "member sent to CombinedMemberResult");
			UndisplacedLocation = member;
			MemberName = memberName;
			mPieces = pieces.OrderBy(p => member.StartPoint.DistanceTo(p.UndisplacedLocation.StartPoint)).ToList();
			mPieceStarts = mPieces.Select(p => member.StartPoint.DistanceTo(p.UndisplacedLocation.StartPoint)).ToList();
			mIndex = mPieces.SelectMany((p, i) => Enumerable.Range(0, p.Locations).Select(l => (i, l))).ToList();
		}

		public string MemberName { get; }
		public ILine3D UndisplacedLocation { get; }
		public double Length => UndisplacedLocation.Length;
		public int Locations => mIndex.Count;

		public double Offset(int location)
		{
			var (piece, local) = mIndex[location];
			return mPieceStarts[piece] + mPieces[piece].Offset(local);
		}

		public double this[MemberDisplacement type, int location] => mPieces[mIndex[location].Piece][type, mIndex[location].Location];
		public double this[MemberForce type, int location] => mPieces[mIndex[location].Piece][type, mIndex[location].Location];
		public double this[MemberStress type, int location] => mPieces[mIndex[location].Piece][type, mIndex[location].Location];

		public IWhen When(MemberDisplacement type, int location) => mPieces[mIndex[location].Piece].When(type, mIndex[location].Location);
		public IWhen When(MemberForce type, int location) => mPieces[mIndex[location].Piece].When(type, mIndex[location].Location);
		public IWhen When(MemberStress type, int location) => mPieces[mIndex[location].Piece].When(type, mIndex[location].Location);
	}
}
