/*
 * Lazily builds read-only lists of the values of four concrete design enums, and maps splice and
 * confinement reinforcement values to display text. Each list comes from
 * EnumHelpers.BuildLazyCollection. Name and Description throw IXRARIXException for any value
 * without a case.
 */
using System.Collections.Generic;

namespace IXRARIX.Design.Members.Concrete
{
    public static class ConcreteEnums
	{
		private static readonly System.Lazy<IReadOnlyList<SpliceType>> mSpliceTypes = Core.Utility.EnumHelpers.BuildLazyCollection<SpliceType>();
		public static IReadOnlyList<SpliceType> SpliceTypes => mSpliceTypes.Value;

		public static string Name(this SpliceType spliceType)
		{
			switch (spliceType)
			{
				case SpliceType.Normal:
					return "Normal Lap Splice";
				case SpliceType.Tangential:
					return "Tangential Lap Splice";
				case SpliceType.Bearing:
					return "Bearing Splice";
				case SpliceType.Mechanical:
					return "Mechanical Splice";
				default:
					// Any value outside the four named cases lands here, such as an integer cast
					// to SpliceType, so a new enum member fails until it gets a case.
					throw new Core.Utility.IXRARIXException("Added a new SpliceType?");
			}
		}

		private static readonly System.Lazy<IReadOnlyList<BeamBarLocation>> mLocations = Core.Utility.EnumHelpers.BuildLazyCollection<BeamBarLocation>();
		public static IEnumerable<BeamBarLocation> BeamBarLocations => mLocations.Value;
		private static readonly System.Lazy<IReadOnlyList<BeamRegion>> mRegions = Core.Utility.EnumHelpers.BuildLazyCollection<BeamRegion>();
		public static IEnumerable<BeamRegion> BeamRegions => mRegions.Value;

		private static readonly System.Lazy<IReadOnlyList<ConfinementReinfType>> mTransverseReinf = Core.Utility.EnumHelpers.BuildLazyCollection<ConfinementReinfType>();
		/// <summary>
		/// Unlike the properties above, this field reads Value during static initialization, so
		/// this list is built when the class is first used.
		/// </summary>
		public static readonly IReadOnlyList<ConfinementReinfType> TransverseReinfs = mTransverseReinf.Value;
		public static string Description(this ConfinementReinfType transverse)
		{
			switch (transverse)
			{
				case ConfinementReinfType.Ties:
					return "Ties";
				case ConfinementReinfType.Spiral:
					return "Spirals";
				case ConfinementReinfType.Other:
					return "Other";
				default:
					throw new Core.Utility.IXRARIXException("Added a new ConfinementReinfType?");
			}
		}
    }
}
