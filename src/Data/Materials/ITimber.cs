/*
 * Extends the solid wood stress contract with read-only species, grade and size text that identify
 * a specific timber.
 */
using System.ComponentModel;
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.Core.Units;
using IXRARIX.Data.Report;

namespace IXRARIX.Data.Materials
{
	public interface ITimber : ISolidWood
	{
		#region Properties

		string Species { get; }
		string Grade { get; }
		[DisplayName("Timber Size")]
		string TimberSize { get; }

		#endregion
	}
}
