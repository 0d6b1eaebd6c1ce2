/*
 * Defines an area load by its boundary polygon, direction, and one-way or two-way span. Callers
 * can hit-test a global point against the boundary and get the load magnitude there under given
 * load criteria. The MagnitudeAtPoint overload that takes an ETAreaHit lets a caller pass a
 * HitTest result it already has.
 */
using IXRARIX.Core.Utility.Reflection;
using IXRARIX.FEA.LoadGeneration;

namespace IXRARIX.FEA.LoadGeneration
{
	public enum AreaLoadDirection
	{
		PERPENDICULAR_TO_PLANE,	
		GLOBAL_X,				
		GLOBAL_Y,				
		GLOBAL_Z,				
		GLOBAL_X_PROJ,			
		GLOBAL_Y_PROJ,			
		GLOBAL_Z_PROJ    
	}

	public interface IAreaLoad
	{
		bool LoadPlates { get; }

		bool IsTwoWaySpan { get; }
		IXRARIX.Core.Interfaces.IVector3D OneWaySpanDirection { get; }

		AreaLoadDirection Direction { get; }

		double MagnitudeAtPoint(IXRARIX.Core.Interfaces.IPoint3D global, ILoadCriteria criteria);
		double MagnitudeAtPoint(IXRARIX.Core.Interfaces.IPoint3D global, IXRARIX.Core.Geometry.ETAreaHit hitResult, ILoadCriteria criteria);

		double CalculateResultant(ILoadCriteria criteria);

		string AreaName { get; }

		string LoadCaseName { get; }

		int ID { get; }

		IXRARIX.Core.Interfaces.IPolygon3D Boundary { get; }

		IXRARIX.Core.Geometry.ETAreaHit HitTest(IXRARIX.Core.Interfaces.IPoint3D global, double? toleranceOverride);
	}

	public enum Performance
	{
		Auto, Fast, Normal, Academic
	}
}
