/*
 * Checks that CombinedMemberResult joins piece results handed over out of order into one member
 * result ordered from the member start, with a location and an offset for every piece end and the
 * piece's moment at each location.
 */
using IXRARIX.Core.Engineering.Results;
using IXRARIX.Core.Geometry;
using Xunit;

namespace ConcreteBending.Tests.Core
{
	public class CombinedMemberResultTests
	{
		static ImmutableMemberResult Piece(double x0, double x1, double m0, double m1)
		{
			var b = new ImmutableMemberResult.Builder("piece", 2, new Line3D(new Point3D(x0, 0), new Point3D(x1, 0)));
			b[MemberForce.Mz, 0] = m0;
			b[MemberForce.Mz, 1] = m1;
			return b.ToImmutable();
		}

		[Fact]
		public void PiecesFollowOneAnotherFromTheMemberStart()
		{
			var beam = new Line3D(new Point3D(0, 0), new Point3D(10, 0));
			// the analysis hands the pieces back in any order
			var combined = new CombinedMemberResult(new[] { Piece(4, 10, 7, 0), Piece(0, 4, 0, 7) }, beam, "B1");

			Assert.Equal(4, combined.Locations);
			Assert.Equal(10.0, combined.Length, 9);
			// The pieces meet at x = 4, so the offset 4 appears twice: once as the end of the
			// first piece and once as the start of the second.
			Assert.Equal(new[] { 0.0, 4.0, 4.0, 10.0 }, new[] { combined.Offset(0), combined.Offset(1), combined.Offset(2), combined.Offset(3) });
			// Location 1 is the end of the 0 to 4 piece, where its moment rises to 7.
			Assert.Equal(7.0, combined[MemberForce.Mz, 1], 9);
			Assert.Equal(0.0, combined[MemberForce.Mz, 3], 9);
		}
	}
}
