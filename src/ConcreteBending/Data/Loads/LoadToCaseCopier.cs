/*
 * Adds to LoadCopier a sequence of ServiceCase targets, stored as given, and null until set.
 */
using System.Collections.Generic;

namespace IXRARIX.ConcreteBending.Data.Loads
{
	public class LoadToCaseCopier : LoadCopier
	{
		#region Fields

		private IEnumerable<ServiceCase> mLoadCases;

		#endregion Fields

		#region Properties

		public IEnumerable<ServiceCase> LoadCases
		{
			get
			{
				return mLoadCases;
			}
			set
			{
				mLoadCases = value;
			}
		}
		#endregion Properties
	}
}
