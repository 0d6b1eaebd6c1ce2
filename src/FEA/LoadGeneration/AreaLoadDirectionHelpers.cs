using System.Collections.Generic;
using System.Linq;
using System;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IVector = IXRARIX.Core.Interfaces.IVector3D;

namespace IXRARIX.FEA.LoadGeneration
{
	/// <summary>
	/// For UI binding purposes, AreaLoadDirection has
	/// DisplayName and Description attributes
	/// that are not applicable here, so different 
	/// functionality is needed for nonUI projects.
	/// </summary>
	public static class AreaLoadDirectionHelpers
	{
		/// <summary>
		/// Built once on first access and shared by every caller.
		/// </summary>
		private static Lazy<IReadOnlyList<AreaLoadDirection>> mDirections
			= EnumHelpers.BuildLazyCollection<AreaLoadDirection>();

		/// <summary>
		/// Get all the AreaLoadDirection values
		/// </summary>
		public static IEnumerable<AreaLoadDirection> Directions
			=> mDirections.Value;


		/// <summary>
		/// Convert the direction enum to a vector.
		/// </summary>
		public static IVector ConvertToVector(AreaLoadDirection dir, IVector areaNormal)
		{
			// PERPENDICULAR_TO_PLANE returns the given normal itself, so areaNormal only matters
			// for that case; the projected and unprojected forms of an axis give the same vector.
			switch( dir )
			{
				case AreaLoadDirection.PERPENDICULAR_TO_PLANE:
					return areaNormal;
				case AreaLoadDirection.GLOBAL_X:
				case AreaLoadDirection.GLOBAL_X_PROJ:
					return Vector3D.GlobalX;
				case AreaLoadDirection.GLOBAL_Y:
				case AreaLoadDirection.GLOBAL_Y_PROJ:
					return Vector3D.GlobalY;
				case AreaLoadDirection.GLOBAL_Z:
				case AreaLoadDirection.GLOBAL_Z_PROJ:
					return Vector3D.GlobalZ;
				default:
					throw new IXRARIXException( "Add new AreaLoadDirection" );
			}
		}


		/// <summary>
		/// If the direction is horizontal, load is divided by vertical projection.
		/// </summary>
		public static bool IsProjected( AreaLoadDirection dir )
		{
			// Every enum value must appear here and in ConvertToVector, or it throws at run time.
			switch( dir )
			{
				case AreaLoadDirection.PERPENDICULAR_TO_PLANE:
				case AreaLoadDirection.GLOBAL_X:
				case AreaLoadDirection.GLOBAL_Y:
				case AreaLoadDirection.GLOBAL_Z:
					return false;
				case AreaLoadDirection.GLOBAL_X_PROJ:
				case AreaLoadDirection.GLOBAL_Y_PROJ:
				case AreaLoadDirection.GLOBAL_Z_PROJ:
					return true;
				default:
					throw new IXRARIXException( "Add new AreaLoadDirection" );
			}
		}

		/// <summary>
		/// For use when displaying member loads.
		/// </summary>
		/// <param name="areaNormal">Normal of the area that the pressure applies to.</param>
		public static string Print( AreaLoadDirection dir, IVector areaNormal )
		{
			// Two decimals, so a skewed normal prints rounded and cannot be read back exactly.
			var print = PrintDirection( ConvertToVector( dir, areaNormal ), 2 );
			// The prefixes added here must match the strings Parse looks for, or the text will not
			// read back.
			if( dir == AreaLoadDirection.PERPENDICULAR_TO_PLANE )
				return "Normal: " + print;
			else if( IsProjected( dir ) )
				return "Projected " + print;
			else
				return print;
		}


		/// <summary>
		/// Get an AreaLoadDirection from its string value,
		/// while compensating for the additional "Projected" and "Normal" string.
		/// </summary>
		public static AreaLoadDirection Parse( string value )
		{
			// Any text holding the normal prefix maps back to PERPENDICULAR_TO_PLANE whatever
			// vector follows, because the normal is not stored in the enum.
			if( value.Contains( "Normal: " ) )
				return AreaLoadDirection.PERPENDICULAR_TO_PLANE;

			bool isProj = value.Contains( "Projected " );
			// The prefix is stripped before the vector text is parsed, so the direction parser
			// only ever sees the bare vector part.
			value = value.Replace( "Projected ", "" );
			return FromVectorDirection( value.ParseDirection(), isProj );
		}


		/// <summary>
		/// Convert vector direction to normal/global direction.
		/// </summary>
		/// <param name="dir"></param>
		/// <param name="isProjected"></param>
		private static AreaLoadDirection FromVectorDirection( VectorDirection dir, bool isProjected )
		{
			switch( dir )
			{
				case VectorDirection.PlusX:
					if( !isProjected )
						return AreaLoadDirection.GLOBAL_X;
					else
						return AreaLoadDirection.GLOBAL_X_PROJ;
				case VectorDirection.PlusY:
					if( !isProjected )
						return AreaLoadDirection.GLOBAL_Y;
					else
						return AreaLoadDirection.GLOBAL_Y_PROJ;
				case VectorDirection.PlusZ:
					if( !isProjected )
						return AreaLoadDirection.GLOBAL_Z;
					else
						return AreaLoadDirection.GLOBAL_Z_PROJ;
				// Only positive global axes map back; a skewed or negative direction throws, so
				// Print output for such a normal without the prefix cannot be parsed.
				case VectorDirection.Skewed:
				default:
					throw new IXRARIXException( "couldn't convert VectorDirection to AreaLoadDirection" );
			}
		}


		/// <summary>
		/// Either gets a direction from global vectors, else prints out the vector.
		/// </summary>
		/// <param name="vector"></param>
		/// <param name="decimals">Decimal place to round to. Negative numbers print the exact vector.</param>
		private static string PrintDirection( this IVector vector, int decimals = -1 )
		{
			Debugging.AssertObject( vector, "vector sent to IVector3DExtensions.PrintDirection" );
			// Axis-aligned vectors print as a direction name; any other vector prints its
			// components.
			var dir = vector.Direction();

			if( dir == VectorDirection.Skewed )
				return vector.PrintVector( decimals );
			else
				return dir.PrintDirection();
		}
	}
}
