/*
 * Supplies shared numeric tables and geometric helpers for triangular plate elements. The static
 * constructor fills sample-point locations, weights and two DOF index lists. The area-coordinate
 * functions turn a point into its three barycentric weights from the vertex coordinates carried in
 * a TrianglePoint, and the rotational shape functions scale those weights by offsets from a
 * vertex. RecoverReleasedDisp and isAReleaseDof read the same tail slots of mReleaseIndex to
 * restore displacements at released DOFs after a solve.
 */
using IXRARIX.Core.Utility;
using IXRARIX.Core.Geometry;
using IXRARIX.Core;
using IXRARIX.FEA.Load;

using System.Runtime.InteropServices;
using IXRARIX.Core.Interfaces;
using IXRARIX.FEA.Model;

namespace IXRARIX.FEA.Engine
{
	public partial class AnalysisPlate : EngineObject
	{
		static AnalysisPlate()
		{
			// Column k of locn1, locn2 and locn3 gives the three area coordinates of sample point
			// k, and each column sums to one, e.g. 0.6 + 0.2 + 0.2.
			shelltp_locn1 = new double[] {
				0.3333333333333,
				0.6,
				0.2,
				0.2
			};
			shelltp_locn2 = new double[] {
				0.3333333333333,
				0.2,
				0.6,
				0.2
			};
			shelltp_locn3 = new double[] {
				0.3333333333333,
				0.2,
				0.2,
				0.6
			};
			// The four weights sum to one: -0.5625 + 3 × 0.520833 ≈ 1.0, so a constant integrand
			// is returned unchanged by the weighted sum.
			shelltp_weig = new double[] {
				-0.5625,
				0.520833333333,
				0.520833333333,
				0.520833333333
			};
			// In each group of six indices, positions 0, 1 and 5 go to this list and positions 2,
			// 3 and 4 go to shelltp_ibend, covering indices 0 to 17 over three groups.
			shelltp_imemb = new int[] {
				0,
				1,
				5,
				6,
				7,
				11,
				12,
				13,
				17
			};
			shelltp_ibend = new int[] {
				2,
				3,
				4,
				8,
				9,
				10,
				14,
				15,
				16
			};
			// The seven weights sum to about one: 0.225 + 3 × 0.125939 + 3 × 0.132394 ≈ 1.0.
			shellPressure_weig = new double[] {
				0.225000,
				0.125939180544827,
				0.125939180544827,
				0.125939180544827,
				0.132394152788506,
				0.132394152788506,
				0.132394152788506
			};
			shellPressure_locn = new double[] {
				0.33333333333333,
				0.797426985353087,
				0.101286507323456,
				0.101286507323456,
				0.470142064105115,
				0.470142064105115,
				0.0597158717897700
			};
			// These are one-based indices into shellPressure_locn. Point 2 takes entries 2, 3 and
			// 4, giving 0.797 + 0.101 + 0.101 ≈ 1, and the rotated lists in locn2 and locn3 supply
			// the other two coordinates.
			shellPressure_locn1 = new int[] {
				1,
				2,
				3,
				4,
				5,
				6,
				7
			};
			shellPressure_locn2 = new int[] {
				1,
				3,
				4,
				2,
				6,
				7,
				5
			};
			shellPressure_locn3 = new int[] {
				1,
				4,
				2,
				3,
				7,
				5,
				6
			};
			// The two locations are symmetric about zero and carry unit weights, so the weights
			// sum to two.
			calwei_weight = new double[] {
				1.0,
				1.0
			};
			calwei_locns = new double[] {
				-0.577350269189626,
				0.577350269189626
			};
		}
		
		
		/// <summary>
		/// Computes (x2*y3 - x3*y2 + (y2 - y3)*x + (x3 - x2)*y) / (2 * area). For vertices (0,0),
		/// (1,0), (0,1) with area 0.5, it gives 1 at (0,0) and 1/3 at (1/3,1/3). A zero area
		/// divides by zero.
		/// </summary>
		private static double AreaCoordinate1(ref AnalysisPlate.TrianglePoint a)
		{
			double b = AnalysisPlate.CrossTerm(2, 3, ref a);
			double c = AnalysisPlate.DeltaY(2, 3, ref a);
			double d = AnalysisPlate.DeltaX(3, 2, ref a);
			return (b + c * a.x + d * a.y) / (2 * a.area);
		}
		
		/// <summary>
		/// This is the same formula with the vertices cycled to 3 and 1, so it equals one at vertex
		/// 2 and zero on the edge joining vertices 3 and 1.
		/// </summary>
		private static double AreaCoordinate2(ref AnalysisPlate.TrianglePoint a)
		{
			double my = AnalysisPlate.CrossTerm(3, 1, ref a);
			double mx = AnalysisPlate.DeltaY(3, 1, ref a);
			double gy = AnalysisPlate.DeltaX(1, 3, ref a);
			return (my + mx * a.x + gy * a.y) / (2 * a.area);
		}
		
		private static double AreaCoordinate3(ref AnalysisPlate.TrianglePoint a)
		{
			double my = AnalysisPlate.CrossTerm(1, 2, ref a);
			double mx = AnalysisPlate.DeltaY(1, 2, ref a);
			double gy = AnalysisPlate.DeltaX(2, 1, ref a);
			return (my + mx * a.x + gy * a.y) / (2 * a.area);
		}
		
		/// <summary>
		/// The result vanishes at vertex 1, where a.y equals that vertex's y, and along the
		/// opposite edge, where the first area coordinate is zero. The Y variants use x offsets
		/// with a positive sign.
		/// </summary>
		private static double RotationalShapeX1(ref AnalysisPlate.TrianglePoint a)
		{
			double h = AnalysisPlate.Vertex(1, ref a).Y;
			return -AnalysisPlate.AreaCoordinate1(ref a) * (a.y - h) / 2;
		}
		
		private static double RotationalShapeX2(ref AnalysisPlate.TrianglePoint a)
		{
			double h = AnalysisPlate.Vertex(2, ref a).Y;
			return -AnalysisPlate.AreaCoordinate2(ref a) * (a.y - h) / 2;
		}
		
		private static double RotationalShapeX3(ref AnalysisPlate.TrianglePoint a)
		{
			double h = AnalysisPlate.Vertex(3, ref a).Y;
			return -AnalysisPlate.AreaCoordinate3(ref a) * (a.y - h) / 2;
		}
		
		private static double RotationalShapeY1(ref AnalysisPlate.TrianglePoint a)
		{
			double x = AnalysisPlate.Vertex(1, ref a).X;
			return AnalysisPlate.AreaCoordinate1(ref a) * (a.x - x) / 2;
		}
		
		private static double RotationalShapeY2(ref AnalysisPlate.TrianglePoint a)
		{
			double x = AnalysisPlate.Vertex(2, ref a).X;
			return AnalysisPlate.AreaCoordinate2(ref a) * (a.x - x) / 2;
		}
		
		private static double RotationalShapeY3(ref AnalysisPlate.TrianglePoint a)
		{
			double x = AnalysisPlate.Vertex(3, ref a).X;
			return AnalysisPlate.AreaCoordinate3(ref a) * (a.x - x) / 2;
		}
		
		private static double CrossTerm(int i, int j, ref AnalysisPlate.TrianglePoint a)
		{
			IPoint3D ipoint3D = AnalysisPlate.Vertex(i, ref a);
			IPoint3D ipoint3D2 = AnalysisPlate.Vertex(j, ref a);
			return ipoint3D.X * ipoint3D2.Y - ipoint3D2.X * ipoint3D.Y;
		}
		
		private static double DeltaY(int i, int j, ref AnalysisPlate.TrianglePoint a)
		{
			IPoint3D ipoint3D = AnalysisPlate.Vertex(i, ref a);
			IPoint3D ipoint3D2 = AnalysisPlate.Vertex(j, ref a);
			return ipoint3D.Y - ipoint3D2.Y;
		}
		
		private static double DeltaX(int i, int j, ref AnalysisPlate.TrianglePoint a)
		{
			IPoint3D ipoint3D = AnalysisPlate.Vertex(i, ref a);
			IPoint3D ipoint3D2 = AnalysisPlate.Vertex(j, ref a);
			return ipoint3D.X - ipoint3D2.X;
		}
		
		/// <summary>
		/// Vertex numbers are one-based, so plate must hold at least three points to serve indices
		/// 1 to 3.
		/// </summary>
		private static IPoint3D Vertex(int i, ref AnalysisPlate.TrianglePoint a)
		{
			return a.plate[i - 1];
		}
		
		/// <summary>
		/// Works in local axes. Released entries are first set to zero so they add nothing to the
		/// coupling sums. Each is then rebuilt in reverse release order as (mOriginalF - sum of
		/// mCondensationFactors × pivot × disp) / pivot, where the pivot combines the stiffness and
		/// geometric pivots. A pivot that tests as zero leaves that displacement at zero.
		/// </summary>
		private void RecoverReleasedDisp(int ndof, double[] disp)
		{
			if (this.mReleaseCount == 0)
			{
				return;
			}
			Check.NullCheck(this.mStiffnessPivots);
			Check.NullCheck(this.mGeometricStiffnessPivots);
			this.GlobalToLocalVector(ndof, disp);
			for (int i = 0; i < this.mReleaseCount; i++)
			{
				// Released DOF numbers are stored from the end of mReleaseIndex backwards, with
				// release i at slot ndof - 1 - i.
				int slot = ndof - 1 - i;
				int releasedDof = this.mReleaseIndex[slot];
				disp[releasedDof] = 0.0;
			}
			for (int j = this.mReleaseCount - 1; j >= 0; j--)
			{
				int slot = ndof - 1 - j;
				int releasedDof = this.mReleaseIndex[slot];
				double coupling = 0.0;
				double pivot = this.mStiffnessPivots[j] + this.mGeometricStiffnessPivots[j];
				if (!DoubleUtility.IsZero(pivot))
				{
					for (int k = 0; k <= ndof - 1; k++)
					{
						double stiffness = this.mCondensationFactors[j * ndof + k] * pivot;
						coupling += stiffness * disp[k];
					}
					disp[releasedDof] = (this.mOriginalF[releasedDof] - coupling) / pivot;
				}
			}
			this.LocalToGlobalVector(ndof, disp);
		}
		
		/// <summary>
		/// Scans linearly over the same tail slots that RecoverReleasedDisp uses.
		/// </summary>
		private bool isAReleaseDof(int dof, int nDof)
		{
			for (int i = 0; i < this.mReleaseCount; i++)
			{
				int slot = nDof - 1 - i;
				if (this.mReleaseIndex[slot] == dof)
				{
					return true;
				}
			}
			return false;
		}
		
		/// <summary>
		/// Holds a point (x, y) in the triangle's plane, the triangle's area, and the vertices that
		/// Vertex reads.
		/// </summary>
		[StructLayout(LayoutKind.Auto)]
		private struct TrianglePoint
		{
			public double x;
			
			public double y;
			
			public double area;
			
			public Point3D[] plate;
		}
	}
}
