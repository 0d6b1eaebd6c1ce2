using System.Linq;
using IXRARIX.Core.Engineering.Results;
using IXRARIX.Core.Units;
using Xunit;

namespace ConcreteBending.Tests.Core
{
	public class ResultRangeTests
	{
		[Fact]
		public void EnvelopeKeepsTheLargestMaximumAndSmallestMinimumWithTheirNames()
		{
			var ranges = new[]
			{
				new ResultRange(5.0, -1.0, ETUnit.MOMENT_UNIT, "P1"),
				new ResultRange(9.0, 2.0, ETUnit.MOMENT_UNIT, "P2"),
				new ResultRange(3.0, -7.0, ETUnit.MOMENT_UNIT, "P3"),
			};

			var envelope = ResultRange.Envelope(ranges);

			Assert.Equal(9.0, envelope.Max);
			Assert.Equal("P2", envelope.MaxID);
			Assert.Equal(-7.0, envelope.Min);
			Assert.Equal("P3", envelope.MinID);
			Assert.Equal(9.0, envelope.MostExtreme);
		}

		[Fact]
		public void AnEmptyEnvelopeIsAZeroRangeInTheUnitAsked()
		{
			var empty = ResultRange.EnvelopeOrEmpty(Enumerable.Empty<ResultRange>(), ETUnit.FORCE_UNIT);

			Assert.Equal(0.0, empty.Max);
			Assert.Equal(0.0, empty.Min);
			Assert.Equal(ETUnit.FORCE_UNIT, empty.Unit);
			Assert.Equal("empty", empty.MaxID);
		}

		[Fact]
		public void SummariesEnvelopeSlotBySlot()
		{
			var a = new SpringResultSummary(4.0, -2.0, "S1");
			var b = new SpringResultSummary(-6.0, 3.0, "S2");

			var both = new SpringResultSummary(new[] { a, b });

			Assert.Equal(4.0, both.F.Max);
			Assert.Equal("S1", both.F.MaxID);
			Assert.Equal(-6.0, both.F.Min);
			Assert.Equal(3.0, both.M.Max);
			Assert.Equal(-2.0, both.M.Min);
			Assert.Equal(ETUnit.MOMENT_UNIT, both.M.Unit);
		}

		[Fact]
		public void ADeferredRangeEnvelopesItsSourceOnlyWhenRead()
		{
			int reads = 0;
			var source = Enumerable.Range(1, 3).Select(i =>
			{
				reads++;
				return new ResultRange(i, ETUnit.FORCE_UNIT, "R" + i);
			});

			var deferred = new DeferredResultRange(source);
			Assert.Equal(0, reads);

			Assert.Equal(3.0, deferred.Max);
			Assert.Equal("R1", deferred.MinID);
			Assert.Equal(3, reads);
		}
	}
}
