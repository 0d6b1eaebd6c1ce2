/*
 * Declares a wood material contract that exposes only whether it is southern pine.
 */
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Core.Units;
using IXRARIX.Data.Report;

namespace IXRARIX.Data.Materials
{
	public interface IWood : IMaterial, IMeshMaterial
	{
		#region Properties

		bool IsSouthernPine { get; }

		#endregion
	}
}
