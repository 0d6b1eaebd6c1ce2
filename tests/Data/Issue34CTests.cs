using IXRARIX.Core.Units;
using IXRARIX.Core.Utility;
using IXRARIX.Data.Shapes.Parametric;
using Xunit;

namespace ConcreteBending.Tests.Data
{
	public class Issue34CTests
	{
		[Fact]
		public void PipeDiameterToThicknessRatioIsUnitless()
		{
			Assert.Equal(ETUnit.UNITLESS_UNIT, ReflectionUtility.GetETUnit(typeof(PipeShape).GetProperty(nameof(PipeShape.D_t))));
		}
	}
}
