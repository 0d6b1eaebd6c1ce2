/*
 * Checks FeetInchesFraction parsing of typed feet, inches and fractions into inches, its refusal
 * of text without units, and its display rounded to sixteenths.
 */
using IXRARIX.Core.Units.Support;
using Xunit;

namespace ConcreteBending.Tests.Core
{
	public class UnitInputTests
	{
		[Theory]
		[InlineData("5' 6 1/2\"", 66.5)]
		[InlineData("3 1/2 in", 3.5)]
		[InlineData("-5' 6\"", -66.0)]
		[InlineData("2 ft", 24.0)]
		public void FeetInchesFractionReadsWhatAUserTypes(string input, double inches)
		{
			double value = 0;
			Assert.True(FeetInchesFraction.Instance.Parse(input, ref value));
			Assert.Equal(inches, value, 6);
		}

		[Fact]
		public void FeetInchesFractionRejectsTextWithoutUnitsAndKeepsTheValue()
		{
			double value = 7;
			Assert.False(FeetInchesFraction.Instance.Parse("five feet", ref value));
			// A failed parse leaves the ref value untouched.
			Assert.Equal(7, value);
		}

		[Fact]
		public void DisplayRoundsToSixteenthsAndReduces()
		{
			// 66.75 inches is 5' 6 12/16", reduced to 3/4.
			Assert.Equal("5' 6 3/4\"", FeetInchesFraction.Display(66.75));
			Assert.Equal("-0 1/2\"", FeetInchesFraction.Display(-0.5));
		}
	}
}
