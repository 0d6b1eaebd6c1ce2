/*
 * Two enums: which maximum or minimum values are included, and which plate plane is reported.
 */
namespace IXRARIX.Data.Report
{
	public enum Included { MaxAndMin, Max, Min, MaxAndMinIfSignChanges, Extreme };
	public enum PlaneFilter  { MidPlane, TopFace, BottomFace, AllPlanes };
}
