/*
 * Semi-rigid release models, plus plate release flags that combine as bit values.
 */
using System;

namespace IXRARIX.FEA.Model
{
	public enum SemiRigid
	{
		Constant, 
		Bilinear, 
		PowerModel,
	}

	[System.Flags]
	public enum PlateReleases
	{
		None        = 0,
		Dx			= 1,
		Dy			= 2,
		Dz			= 4,

		Rx			= 8,
		Ry			= 16,
		Rz			= 32,
	}
}
