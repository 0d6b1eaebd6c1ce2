/*
 * Keeps typed option values beside their display names; the base holds names and selected index,
 * and Current maps that index back to a value.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using IXRARIX.Core.Utility;

namespace IXRARIX.Data.Preferences
{
	public class OptionPreference<T> : OptionPreference
	{
		public OptionPreference(string name, int index, IEnumerable<T> options, Func<T, string> optionName)
			: base(name, index, options.Select(optionName))
		{
			// Same order as the names, so indexes line up.
			mOptions = options.ToImmutableArray();
		}

		/// <summary>
		/// The currently selected item
		/// </summary>
		public T Current { get { return mOptions[CurrentOption]; } }

		private readonly ImmutableArray<T> mOptions;
	}
}
