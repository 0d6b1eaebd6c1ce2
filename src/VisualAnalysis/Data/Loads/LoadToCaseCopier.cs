/*
 * Holds a settable sequence of service cases alongside the scale factor inherited from LoadCopier,
 * which starts at 1.
 */
using System.Collections.Generic;
using IXRARIX.Core.Geometry;
using IXRARIX.VisualAnalysis.Data.Structure;
using IXRARIX.Core.Utility;

namespace IXRARIX.VisualAnalysis.Data.Loads
{
	public class LoadToCaseCopier : LoadCopier
	{
		// FIELDS
		IEnumerable<ServiceCase> mLoadCases;

		// PROPERTIES
		public IEnumerable<ServiceCase> LoadCases
		{
			get { return mLoadCases; }
			// Stores the given sequence as is, including null.
			set { mLoadCases = value; }
		}
	}
}
