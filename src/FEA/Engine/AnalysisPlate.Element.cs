using System;
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.FEA.Load;
using IXRARIX.FEA.Model;

namespace IXRARIX.FEA.Engine
{
	/// <summary>
	/// The element itself: the plate's geometry in its stress axes, the assembled stiffness (a
	/// quad is four triangles about its centroid, whose six centroid freedoms are condensed
	/// out), its lumped mass, and the recovery of membrane stresses, moments and transverse
	/// shears at the centroid and the nodes. Bending follows the discrete shear triangle (DST),
	/// membrane action Allman's triangle with drilling rotations.
	/// </summary>
	public partial class AnalysisPlate : EngineObject
	{
		private static double[] shelltp_locn1, shelltp_locn2, shelltp_locn3, shelltp_weig;
		private static int[] shelltp_imemb, shelltp_ibend;
		private static double[] shellPressure_weig, shellPressure_locn;
		private static int[] shellPressure_locn1, shellPressure_locn2, shellPressure_locn3;
		private static double[] calwei_weight, calwei_locns;

		private const double Gravity = 386.4;

		private readonly Plate plate;
		private readonly bool m_bTriangle;
		private readonly ETPlateBendingFormulation m_PlateBendingType;
		private readonly double[] m_x = new double[5], m_y = new double[5], m_z = new double[5], m_t = new double[5];
		private readonly double[] x_l = new double[4], y_l = new double[4], x_ls = new double[4], y_ls = new double[4];
		private readonly double[,] m_trs = new double[3, 3], m_tr = new double[3, 3];
		private readonly double[,] m_uncndLocalK = new double[30, 30];
		private readonly double[,] m_K5 = new double[6, 30];
		private double[] m_L5 = new double[6];
		private readonly double[,,] m_XuK = new double[4, 2, 11];
		private int mReleaseCount;
		private int[] mReleaseIndex = new int[24];
		private double[] mStiffnessPivots;
		private double[] mGeometricStiffnessPivots;
		private double[] mCondensationFactors;
		private double[] mOriginalF = new double[24];
		private double[] mLastDisplacements;
		private int mUsageCount;

		public AnalysisPlate(AnalysisEngine theEngine, Plate p) : base(theEngine)
		{
			Check.NullCheck(p);
			plate = p;
			m_bTriangle = p.IsATriangle;
			m_PlateBendingType = ETPlateBendingFormulation.THICK_DST;
			mNodeCount = m_bTriangle ? 3 : 4;
			lm = new int[6 * mNodeCount];
			GetGeometricData();
		}

		public int UsageCount { get => mUsageCount; set => mUsageCount = value; }

		public void IncrementUsageCount()
		{
			mUsageCount++;
		}

		/// <summary>
		/// Another plate can share this element when it has the same shape up to a translation,
		/// thickness, material and releases.
		/// </summary>
		public bool IsSameAs(Plate other)
		{
			if (other == null || other.NodeCount != plate.NodeCount || other.IsMembraneOnly != plate.IsMembraneOnly)
				return false;
			if (!DoubleUtility.Equals(other.Thickness, plate.Thickness) || !other.Material.Equals(plate.Material))
				return false;
			Node o0 = other.Node(0), p0 = plate.Node(0);
			for (int i = 0; i < plate.NodeCount; i++)
			{
				Node a = plate.Node(i), b = other.Node(i);
				if (!DoubleUtility.Equals(a.X - p0.X, b.X - o0.X) || !DoubleUtility.Equals(a.Y - p0.Y, b.Y - o0.Y) || !DoubleUtility.Equals(a.Z - p0.Z, b.Z - o0.Z))
					return false;
				if (plate.Releases(i) != other.Releases(i))
					return false;
			}
			return true;
		}

		private int TotalDof => m_bTriangle ? 18 : 24;

		/// <summary>
		/// Bending and membrane stiffness in the plate's axes, the centroid condensed out, the
		/// releases condensed, turned to global axes and packed row by row (upper triangle).
		/// </summary>
		public void CalculateLinearStiffness(ref double maximumStiffnessDiagonal, ref double minimumStiffnessDiagonal)
		{
			double[,] uncnd = new double[30, 30];
			if (!plate.IsMembraneOnly && BendingStiffness(uncnd) != 0)
				throw new FEAStopException("The stiffness of plate " + plate.ProductID + " could not be formed; check its shape.", ETTaskError.BAD_MODEL, plate);
			if (MembraneStiffness(uncnd) != 0)
				throw new FEAStopException("The membrane stiffness of plate " + plate.ProductID + " could not be formed; check its shape.", ETTaskError.BAD_MODEL, plate);
			CondenseStiffness(uncnd);

			mReleaseCount = SetReleaseFlags();
			if (mReleaseCount > 0)
			{
				var local = new double[24, 24];
				for (int i = 0; i < 24; i++)
					for (int j = 0; j < 24; j++)
						local[i, j] = uncnd[i, j];
				mStiffnessPivots = new double[mReleaseCount];
				mGeometricStiffnessPivots = new double[mReleaseCount];
				mCondensationFactors = new double[mReleaseCount * 24];
				ReleasekModification(24, local, mStiffnessPivots, mCondensationFactors);
				for (int i = 0; i < 24; i++)
					for (int j = 0; j < 24; j++)
						uncnd[i, j] = local[i, j];
			}

			double[,] global = new double[24, 24];
			GlobalStiffnessCoords(uncnd, global);
			int n = TotalDof;
			K = new double[n * (n + 1) / 2];
			int idx = 0;
			for (int i = 0; i < n; i++)
			{
				for (int j = i; j < n; j++)
					K[idx++] = global[i, j];
				double d = global[i, i];
				if (d > 0)
				{
					maximumStiffnessDiagonal = Math.Max(maximumStiffnessDiagonal, d);
					minimumStiffnessDiagonal = minimumStiffnessDiagonal > 0 ? Math.Min(minimumStiffnessDiagonal, d) : d;
				}
			}
		}

		/// <summary>
		/// The weight of the plate over g, lumped on the translations of each node in proportion
		/// to its tributary area.
		/// </summary>
		public void CalculateMass()
		{
			int n = TotalDof;
			m = new double[n * (n + 1) / 2];
			CalculateTributaryAreas(plate.Nodes, out double[] areas, plate.ProductID);
			double perArea = plate.Material.Gamma * plate.Thickness / Gravity;
			int row = 0;
			for (int i = 0; i < n; i++)
			{
				int node = i / 6;
				if (i % 6 < 3 && node < areas.Length)
					m[row] = perArea * areas[node];
				row += n - i;
			}
		}

		/// <summary>
		/// From the element's global displacements (24, a triangle uses 18): the displacements of
		/// the centroid and nodes (pDisps, global translations, centroid first) and the forces,
		/// eight per location in the result's order (centroid, node 1 ...): membrane stresses
		/// σx, σy, τxy, moments Mx, My, Mxy and shears Qx, Qy in the plate's axes.
		/// </summary>
		public void RecoverStressesAndDisplacements(double[] disp, double[] forces, List<PlateLoad> loads, double scale, out double[] pDisps)
		{
			int nodes = m_bTriangle ? 3 : 4;
			double[] d = new double[30];
			Array.Copy(disp, d, Math.Min(disp.Length, 24));
			mLastDisplacements = (double[])d.Clone();

			if (!m_bTriangle)
			{
				// The centroid moves with the loads that act inside the element.
				var l5 = new double[6];
				foreach (PlateLoad pl in loads ?? Enumerable.Empty<PlateLoad>())
				{
					CalculateLocalLoadVector(pl);
					for (int i = 0; i < 6; i++)
						l5[i] += m_L5[i] * scale;
				}
				m_L5 = l5;
				GetCenterDisplacements(d);
			}

			// Node and centroid displacements in the plate's axes.
			int points = m_bTriangle ? 3 : 5;
			var local = new double[points, 6];
			for (int p = 0; p < points; p++)
			{
				for (int a = 0; a < 3; a++)
				{
					double t = 0.0, r = 0.0;
					for (int g = 0; g < 3; g++)
					{
						t += d[p * 6 + g] * m_trs[g, a];
						r += d[p * 6 + 3 + g] * m_trs[g, a];
					}
					local[p, a] = t;
					local[p, 3 + a] = r;
				}
			}
			for (int i = 0; i < nodes && mReleaseCount > 0; i++)
				RecoverReleasedDisp(24, d);

			double e = plate.Material.E, nu = plate.Material.Nu;
			var moments = new double[5, 3];
			var shears = new double[5, 2];
			var counts = new int[5];
			double xc = Enumerable.Range(0, nodes).Average(i => x_ls[i]);
			double yc = Enumerable.Range(0, nodes).Average(i => y_ls[i]);
			int[][] triangles = m_bTriangle ? new[] { new[] { 0, 1, 2 } } : new[] { new[] { 0, 1, 4 }, new[] { 1, 2, 4 }, new[] { 2, 3, 4 }, new[] { 3, 0, 4 } };
			if (!plate.IsMembraneOnly)
			{
				foreach (int[] tri in triangles)
				{
					double[] xt = tri.Select(i => i == 4 ? xc : x_ls[i]).ToArray();
					double[] yt = tri.Select(i => i == 4 ? yc : y_ls[i]).ToArray();
					double[] tt = tri.Select(i => m_t[i]).ToArray();
					var bend = new double[9];
					for (int k = 0; k < 3; k++)
					{
						bend[k * 3] = local[tri[k], 2];
						bend[k * 3 + 1] = local[tri[k], 3];
						bend[k * 3 + 2] = local[tri[k], 4];
					}
					var mom = new double[9];
					ShellMoments(xt, yt, tt, e, nu, bend, mom, m_PlateBendingType, new double[2, 11]);
					var shear = new double[6];
					ShellShears(xt, yt, tt, e, nu, bend, shear, m_PlateBendingType, new double[2, 11]);
					for (int k = 0; k < 3; k++)
					{
						int at = tri[k];
						for (int c = 0; c < 3; c++)
							moments[at, c] += mom[k * 3 + c];
						shears[at, 0] += shear[0];
						shears[at, 1] += shear[1];
						counts[at]++;
					}
				}
			}

			// Membrane stresses at the nodes; the centroid takes their mean.
			var membrane = new double[12];
			var md = new double[15];
			for (int p = 0; p < points; p++)
			{
				md[p * 3] = local[p, 0];
				md[p * 3 + 1] = local[p, 1];
				md[p * 3 + 2] = local[p, 5];
			}
			MembraneStresses(x_ls, y_ls, e, nu, md, membrane, nodes);

			Array.Clear(forces, 0, forces.Length);
			for (int loc = 0; loc <= nodes; loc++)
			{
				// loc 0 is the centroid, loc k node k-1.
				int at = loc == 0 ? (m_bTriangle ? -1 : 4) : loc - 1;
				double[] values = new double[8];
				if (loc == 0)
				{
					for (int c = 0; c < 3; c++)
						values[c] = Enumerable.Range(0, nodes).Average(i => membrane[i * 3 + c]);
				}
				else
				{
					for (int c = 0; c < 3; c++)
						values[c] = membrane[at * 3 + c];
				}
				if (at >= 0 && counts[at] > 0)
				{
					for (int c = 0; c < 3; c++)
						values[3 + c] = moments[at, c] / counts[at];
					values[6] = shears[at, 0] / counts[at];
					values[7] = shears[at, 1] / counts[at];
				}
				else if (at < 0)
				{
					for (int c = 0; c < 3; c++)
						values[3 + c] = Enumerable.Range(0, nodes).Average(i => counts[i] > 0 ? moments[i, c] / counts[i] : 0.0);
					values[6] = Enumerable.Range(0, nodes).Average(i => counts[i] > 0 ? shears[i, 0] / counts[i] : 0.0);
					values[7] = Enumerable.Range(0, nodes).Average(i => counts[i] > 0 ? shears[i, 1] / counts[i] : 0.0);
				}
				Array.Copy(values, 0, forces, loc * 8, 8);
			}

			pDisps = new double[3 * (nodes + 1)];
			for (int g = 0; g < 3; g++)
			{
				pDisps[g] = m_bTriangle ? Enumerable.Range(0, 3).Average(i => d[i * 6 + g]) : d[24 + g];
				for (int i = 0; i < nodes; i++)
					pDisps[(i + 1) * 3 + g] = d[i * 6 + g];
			}
		}

		/// <summary>
		/// The global forces the element puts on its nodes under the last recovered
		/// displacements, K·d, six per node.
		/// </summary>
		public void GetNodalForces(double[,] nodalForces)
		{
			if (mLastDisplacements == null || K == null)
				return;
			var f = new double[24];
			MultiplyKD(mLastDisplacements, K, f);
			int nodes = m_bTriangle ? 3 : 4;
			for (int i = 0; i < nodes; i++)
				for (int j = 0; j < 6; j++)
					nodalForces[i, j] = f[i * 6 + j];
		}

		#region bending element matrices

		/// <summary>
		/// Bending stiffness of a DST triangle, ∫ Bbᵀ·Db·Bb dA by the three-point rule that is
		/// exact for the linear curvature field.
		/// </summary>
		private int DSTBendK(double[] x, double[] y, double[] t, double e, double nu, double[,] k, double[] constants, ref double totare, ref double totvol)
		{
			double area = TriangleArea(x, y);
			if (area <= 0)
				return 1;
			double h = (t[0] + t[1] + t[2]) / 3.0;
			double dd = e * h * h * h / (12.0 * (1.0 - nu * nu));
			double[,] db = { { dd, nu * dd, 0 }, { nu * dd, dd, 0 }, { 0, 0, dd * (1 - nu) / 2 } };
			double[][] points = { new[] { 2.0 / 3, 1.0 / 6, 1.0 / 6 }, new[] { 1.0 / 6, 2.0 / 3, 1.0 / 6 }, new[] { 1.0 / 6, 1.0 / 6, 2.0 / 3 } };
			foreach (double[] p in points)
			{
				var b = new double[3, 9];
				DSTBbMatrix(b, x, y, p[0], p[1], p[2], constants, nu, h);
				AddBtDB(k, b, db, 3, 9, area / 3.0);
			}
			totare = area;
			totvol = area * h;
			return 0;
		}

		/// <summary>
		/// Transverse shear stiffness of a DST triangle, Bsᵀ·Ds·Bs·A with Ds = (5/6)·G·h.
		/// </summary>
		private int DSTShearK(double[] x, double[] y, double[] t, double e, double nu, double[,] k, double[] constants)
		{
			double area = TriangleArea(x, y);
			if (area <= 0)
				return 1;
			double h = (t[0] + t[1] + t[2]) / 3.0;
			double ds = 5.0 / 6.0 * e / (2.0 * (1.0 + nu)) * h;
			var b = new double[2, 9];
			DSTBsMatrix(b, x, y, constants, nu, h);
			AddBtDB(k, b, new double[,] { { ds, 0 }, { 0, ds } }, 2, 9, area);
			return 0;
		}

		/// <summary>
		/// The thin-plate (DKT) stiffness of a triangle, the Kirchhoff limit of Xu's element; its
		/// two internal freedoms vanish in that limit, so xu stays zero.
		/// </summary>
		private int BendTotalK(double[] x, double[] y, double[] t, double e, double nu, double[,] s, ref double totare, ref double totvol, bool thick, out double[,] xu)
		{
			xu = new double[2, 11];
			double area = TriangleArea(x, y);
			if (area <= 0)
				return 1;
			double h = (t[0] + t[1] + t[2]) / 3.0;
			double dd = e * h * h * h / (12.0 * (1.0 - nu * nu));
			double[,] db = { { dd, nu * dd, 0 }, { nu * dd, dd, 0 }, { 0, 0, dd * (1 - nu) / 2 } };
			var k = new double[9, 9];
			double[][] points = { new[] { 2.0 / 3, 1.0 / 6, 1.0 / 6 }, new[] { 1.0 / 6, 2.0 / 3, 1.0 / 6 }, new[] { 1.0 / 6, 1.0 / 6, 2.0 / 3 } };
			foreach (double[] p in points)
			{
				var b = new double[3, 9];
				ShellB(b, x, y, p[0], p[1], p[2]);
				AddBtDB(k, b, db, 3, 9, area / 3.0);
			}
			for (int i = 0; i < 9; i++)
				for (int j = 0; j < 9; j++)
					s[i, j] = k[i, j];
			totare = area;
			totvol = area * h;
			return 0;
		}

		private static void AddBtDB(double[,] k, double[,] b, double[,] d, int rows, int cols, double weight)
		{
			for (int i = 0; i < cols; i++)
			{
				for (int j = 0; j < cols; j++)
				{
					double sum = 0.0;
					for (int p = 0; p < rows; p++)
						for (int q = 0; q < rows; q++)
							sum += b[p, i] * d[p, q] * b[q, j];
					k[i, j] += sum * weight;
				}
			}
		}

		private static double TriangleArea(double[] x, double[] y)
		{
			return 0.5 * ((x[1] - x[0]) * (y[2] - y[0]) - (x[2] - x[0]) * (y[1] - y[0]));
		}

		/// <summary>
		/// Curvatures of the discrete Kirchhoff triangle (Batoz, Bathe and Ho, 1980) at area
		/// coordinates L1..L3 from the nine freedoms w, θx, θy of each node, with θx = ∂w/∂y and
		/// θy = −∂w/∂x: rows κx, κy, κxy.
		/// </summary>
		private static void ShellB(double[,] b, double[] x, double[] y, double L1, double L2, double L3)
		{
			double xi = L2, eta = L3;
			double x12 = x[0] - x[1], x23 = x[1] - x[2], x31 = x[2] - x[0];
			double y12 = y[0] - y[1], y23 = y[1] - y[2], y31 = y[2] - y[0];
			double twoA = x31 * y12 - x12 * y31;
			// Edge coefficients, k = 4, 5, 6 for the edges 23, 31, 12.
			double[] xe = { x23, x31, x12 }, ye = { y23, y31, y12 };
			var P = new double[3]; var q = new double[3]; var r = new double[3]; var t = new double[3];
			for (int k = 0; k < 3; k++)
			{
				double l2 = xe[k] * xe[k] + ye[k] * ye[k];
				P[k] = -6.0 * xe[k] / l2;
				q[k] = 3.0 * xe[k] * ye[k] / l2;
				r[k] = 3.0 * ye[k] * ye[k] / l2;
				t[k] = -6.0 * ye[k] / l2;
			}
			double P4 = P[0], P5 = P[1], P6 = P[2], q4 = q[0], q5 = q[1], q6 = q[2];
			double r4 = r[0], r5 = r[1], r6 = r[2], t4 = t[0], t5 = t[1], t6 = t[2];
			double a = 1 - 2 * xi, c = 1 - 2 * eta;

			double[] hxXi = { P6 * a + (P5 - P6) * eta, q6 * a - (q5 + q6) * eta, -4 + 6 * (xi + eta) + r6 * a - eta * (r5 + r6),
				-P6 * a + eta * (P4 + P6), q6 * a - eta * (q6 - q4), -2 + 6 * xi + r6 * a + eta * (r4 - r6),
				-eta * (P5 + P4), eta * (q4 - q5), -eta * (r5 - r4) };
			double[] hyXi = { t6 * a + eta * (t5 - t6), 1 + r6 * a - eta * (r5 + r6), -q6 * a + eta * (q5 + q6),
				-t6 * a + eta * (t4 + t6), -1 + r6 * a + eta * (r4 - r6), -q6 * a - eta * (q4 - q6),
				-eta * (t4 + t5), eta * (r4 - r5), -eta * (q4 - q5) };
			double[] hxEta = { -P5 * c - xi * (P6 - P5), q5 * c - xi * (q5 + q6), -4 + 6 * (xi + eta) + r5 * c - xi * (r5 + r6),
				xi * (P4 + P6), xi * (q4 - q6), -xi * (r6 - r4),
				P5 * c - xi * (P4 + P5), q5 * c + xi * (q4 - q5), -2 + 6 * eta + r5 * c + xi * (r4 - r5) };
			double[] hyEta = { -t5 * c - xi * (t6 - t5), 1 + r5 * c - xi * (r5 + r6), -q5 * c + xi * (q5 + q6),
				xi * (t4 + t6), xi * (r4 - r6), -xi * (q4 - q6),
				t5 * c - xi * (t4 + t5), -1 + r5 * c + xi * (r4 - r5), -q5 * c - xi * (q4 - q5) };

			for (int i = 0; i < 9; i++)
			{
				b[0, i] = (y31 * hxXi[i] + y12 * hxEta[i]) / twoA;
				b[1, i] = (-x31 * hyXi[i] - x12 * hyEta[i]) / twoA;
				b[2, i] = (-x31 * hxXi[i] - x12 * hxEta[i] + y31 * hyXi[i] + y12 * hyEta[i]) / twoA;
			}
		}

		/// <summary>
		/// The bending and shear strains of Xu's element in its Kirchhoff limit: the DKT
		/// curvatures of the nine nodal freedoms, no transverse shear, and nothing from the two
		/// internal freedoms.
		/// </summary>
		private static void ShellB(double[,] bh, double[,] bs, double area, double[] x, double[] y, double L1, double L2, double L3, bool centroid)
		{
			var b = new double[3, 9];
			ShellB(b, x, y, L1, L2, L3);
			for (int i = 0; i < 3; i++)
				for (int j = 0; j < 11; j++)
					bh[i, j] = j < 9 ? b[i, j] : 0.0;
			for (int i = 0; i < 2; i++)
				for (int j = 0; j < 11; j++)
					bs[i, j] = 0.0;
		}

		#endregion

		#region Allman shape functions

		private static TrianglePoint At(Point3D[] plate, double x, double y, double area)
		{
			return new TrianglePoint { x = x, y = y, area = area, plate = plate };
		}

		private static double AllmanN1(Point3D[] plate, double x, double y, double area) { var a = At(plate, x, y, area); return AreaCoordinate1(ref a); }

		private static double AllmanN2(Point3D[] plate, double x, double y, double area) { var a = At(plate, x, y, area); return AreaCoordinate2(ref a); }

		private static double AllmanN3(Point3D[] plate, double x, double y, double area) { var a = At(plate, x, y, area); return AreaCoordinate3(ref a); }

		private static double AllmanN1wX(Point3D[] plate, double x, double y, double area) { var a = At(plate, x, y, area); return RotationalShapeX1(ref a); }

		private static double AllmanN2wX(Point3D[] plate, double x, double y, double area) { var a = At(plate, x, y, area); return RotationalShapeX2(ref a); }

		private static double AllmanN3wX(Point3D[] plate, double x, double y, double area) { var a = At(plate, x, y, area); return RotationalShapeX3(ref a); }

		private static double AllmanN1wY(Point3D[] plate, double x, double y, double area) { var a = At(plate, x, y, area); return RotationalShapeY1(ref a); }

		private static double AllmanN2wY(Point3D[] plate, double x, double y, double area) { var a = At(plate, x, y, area); return RotationalShapeY2(ref a); }

		private static double AllmanN3wY(Point3D[] plate, double x, double y, double area) { var a = At(plate, x, y, area); return RotationalShapeY3(ref a); }

		#endregion
	}
}
