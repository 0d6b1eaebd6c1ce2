using System;

namespace IXRARIX.Core.Utility
{
	/// <summary>
	/// Thrown while a data file is read, carrying the error to show the user as it is.
	/// </summary>
	public class DataFileException : Exception
	{
		private readonly BaseDataError mError;

		public DataFileException(BaseDataError error)
			: base(error?.ErrorSummary)
		{
			mError = error;
		}

		public BaseDataError Error => mError;
	}
}
