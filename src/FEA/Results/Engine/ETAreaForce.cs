namespace IXRARIX.FEA.Results.Engine
{
	public enum ETAreaForce
	{
		AREA_INPLANE_SHEAR, //mVxy      Vx, mVy - shear force parallel to a side
		/// <summary>
		/// Gives the total resultant axial force, not a stress.
		/// </summary>
		AREA_INPLANE_AXIAL, //mPx, mPy		Tension, Compression - total resultant tensile or compressive forces in the area in the xyz local dir.
		AREA_FLEXURAL_SHEAR,    //mVxz		Vz - shear force perpendicular to the plane
		AREA_FLEXURAL_MOMENT,   //mMx,mMy	Mx, My - moment about the x, y axis
		/// <summary>
		/// Twisting moment about the local z axis.
		/// </summary>
		AREA_OVERTURNING_MOMENT,    //mMxy - Mxy - twisting moment - moment about the z axis
	}
}
