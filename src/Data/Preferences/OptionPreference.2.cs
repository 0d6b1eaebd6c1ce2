using System.Collections.Immutable;
using IXRARIX.Core.Utility;

namespace IXRARIX.Data.Preferences
{
	/// <summary>
	/// This adds a typed value for each option, read at the same index as CurrentOption.
	/// </summary>
	public class OptionPreference<T> : OptionPreference
	{
		/// <summary>
		/// The currently selected item
		/// </summary>
		public T Current { get { return mOptions[CurrentOption]; } }

		private readonly ImmutableArray<T> mOptions;
	}
}
