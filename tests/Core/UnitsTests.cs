/*
 * Starts the unit system once, in the static constructor, from the program's unit map and styles.
 * It then checks that typed values with units parse into internal units, that show writes values
 * in the current style, and that an unknown unit label is reported.
 */
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using Xunit;

namespace ConcreteBending.Tests.Core
{
	public class UnitsTests
	{
		/// <summary>
		/// The static constructor sets this once, so every test sees the same start-up errors.
		/// </summary>
		static readonly List<DataFileError> InitErrors;

		static UnitsTests()
		{
			// The program's own start step: reads the shipped unit map and styles.
			InitErrors = Unit.InitializeUnitsStystem();
		}

		[Fact]
		public void UnitSystemStartsFromTheShippedFiles()
		{
			Assert.DoesNotContain(InitErrors, e => e.ProgramNeedsToClose);
			Assert.Contains("USA (Mixed)", Unit.UnitStyleNames);
			Assert.Contains("Metric", Unit.UnitStyleNames);
		}

		[Theory]
		[InlineData(ETUnit.LENGTH_LARGE_UNIT, "3 m", 118.110236)]
		[InlineData(ETUnit.LENGTH_LARGE_UNIT, "10 ft", 120.0)]
		[InlineData(ETUnit.LENGTH_SMALL_UNIT, "254mm", 10.0)]
		[InlineData(ETUnit.FORCE_UNIT, "10 kN", 2.248089)]
		[InlineData(ETUnit.MOMENT_UNIT, "1 kN-m", 8.850746)]
		[InlineData(ETUnit.UNITLESS_UNIT, "2pi", 6.283185307)]
		public void ParseReadsTypedUnitsIntoInternalUnits(ETUnit unit, string text, double expected)
		{
			// The error starts at a value other than NO_UNIT_ERROR, so a pass shows that parse
			// reset it.
			var error = ETUnitError.LIMIT_UNIT_ERROR;
			Assert.Equal(expected, Unit.parse(unit, text, ref error), 5);
			Assert.Equal(ETUnitError.NO_UNIT_ERROR, error);
		}

		[Fact]
		public void ShowWritesInTheCurrentStyle()
		{
			// UnitStyle is static, so the style set here stays in effect after this line.
			Unit.UnitStyle = "Metric";
			// 10 kips is 44.482 kN.
			Assert.Equal("44.482 kN", Unit.show(ETUnit.FORCE_UNIT, 10.0, ETUnitFormat.NICE_UNIT, -1, ETShowUnit.SHOW_UNIT));
			// A bare number is read in the current style's unit: 1 kPa is 20.885 psf.
			Assert.Equal(20.885, Unit.parse(ETUnit.PRESSURE_UNIT, "1") * 144000, 3);
			Unit.UnitStyle = "USA (Mixed)";
			// 150 kip-in divided by 12 is 12.5 kip-ft.
			Assert.Equal("12.50 K-ft", Unit.show(ETUnit.MOMENT_UNIT, 150.0, ETUnitFormat.FIXED_UNIT, 2, ETShowUnit.SHOW_UNIT));
		}

		[Fact]
		public void ParseReportsAnUnknownUnit()
		{
			var error = ETUnitError.NO_UNIT_ERROR;
			Unit.parse(ETUnit.LENGTH_LARGE_UNIT, "3 parsecs", ref error);
			Assert.Equal(ETUnitError.LABEL_UNIT_ERROR, error);
			// The parse message for the unknown label mentions ft.
			Assert.Contains("ft", Unit.LastParseMessage);
		}
	}
}
