using System;

namespace IXRARIX.FEA.Support
{
	/// <summary>
	/// The four-node element of the cross-section analysis (after Gruttmann and Wagner): one
	/// unknown per node, the St. Venant warping function (flag 5) or the flexural shear stress
	/// function (flag 7), both governed by the Laplacian. Shearkf gives the element matrix and
	/// load; Shearc the nodal shear stresses and, summed over the elements iel = 1..nel, the
	/// section properties, which the last element writes into xa.
	/// </summary>
	public class TorsionCalculator
	{
		private static readonly double[] GaussPoint = { -1.0 / Math.Sqrt(3.0), 1.0 / Math.Sqrt(3.0) };
		private static readonly double[] NodeXi = { -1, 1, 1, -1 };
		private static readonly double[] NodeEta = { -1, -1, 1, 1 };

		// Section sums over the elements of one pass: A, ∫x, ∫y, ∫x², ∫y², ∫xy, ∫ω, ∫ω², ∫xω,
		// ∫yω, ∫(x² + y² + xω,y − yω,x), ∫τx², ∫τy².
		private static readonly double[] sSums = new double[13];

		/// <summary>
		/// Shape function derivatives in x and y and the Jacobian determinant at (ξ, η).
		/// </summary>
		private static void Derivatives(double[,] xx, double xi, double eta, double[] n, double[,] dn, out double det)
		{
			var dxi = new double[4];
			var deta = new double[4];
			for (int i = 0; i < 4; i++)
			{
				n[i] = 0.25 * (1 + NodeXi[i] * xi) * (1 + NodeEta[i] * eta);
				dxi[i] = 0.25 * NodeXi[i] * (1 + NodeEta[i] * eta);
				deta[i] = 0.25 * NodeEta[i] * (1 + NodeXi[i] * xi);
			}
			double j11 = 0, j12 = 0, j21 = 0, j22 = 0;
			for (int i = 0; i < 4; i++)
			{
				j11 += dxi[i] * xx[0, i];
				j12 += dxi[i] * xx[1, i];
				j21 += deta[i] * xx[0, i];
				j22 += deta[i] * xx[1, i];
			}
			det = j11 * j22 - j12 * j21;
			for (int i = 0; i < 4; i++)
			{
				dn[0, i] = (j22 * dxi[i] - j12 * deta[i]) / det;
				dn[1, i] = (-j21 * dxi[i] + j11 * deta[i]) / det;
			}
		}

		/// <summary>
		/// The flexural load density −∂σz/∂z for shears qx, qy: the bending stress gradient about
		/// the centroid (xs, ys) with the section inertias ix = ∫y², iy = ∫x², ixy = ∫xy.
		/// </summary>
		private static double FlexuralLoad(double x, double y, double ix, double iy, double ixy, double xs, double ys, double qx, double qy)
		{
			double d = ix * iy - ixy * ixy;
			if (d <= 0)
				return 0.0;
			return -((qx * ix - qy * ixy) * (x - xs) + (qy * iy - qx * ixy) * (y - ys)) / d;
		}

		/// <summary>
		/// Element matrix s = ∫∇Nᵀ∇N dA and load p: for torsion (flag 5) ∫(N,x·y − N,y·x) dA, for
		/// flexure (flag 7) −∫N·f dA with the bending stress gradient f, so that τ = ∇φ carries
		/// the shears.
		/// </summary>
		public void Shearkf(double[,] s, double[] p, int[] ix, double[,] xx, int flag, double a, double ixx, double iy, double ixy,
			double xs, double ys, double qx, double qy, double nue, double xm, double ym)
		{
			Array.Clear(s, 0, s.Length);
			for (int i = 0; i < 4; i++)
				p[i] = 0.0;
			var n = new double[4];
			var dn = new double[2, 4];
			foreach (double xi in GaussPoint)
			{
				foreach (double eta in GaussPoint)
				{
					Derivatives(xx, xi, eta, n, dn, out double det);
					double x = 0, y = 0;
					for (int i = 0; i < 4; i++)
					{
						x += n[i] * xx[0, i];
						y += n[i] * xx[1, i];
					}
					for (int i = 0; i < 4; i++)
					{
						for (int j = 0; j < 4; j++)
							s[i, j] += (dn[0, i] * dn[0, j] + dn[1, i] * dn[1, j]) * det;
						if (flag == 5)
							p[i] += (dn[0, i] * y - dn[1, i] * x) * det;
						else if (flag == 7)
							p[i] -= n[i] * FlexuralLoad(x, y, ixx, iy, ixy, xs, ys, qx, qy) * det;
					}
				}
			}
		}

		/// <summary>
		/// Nodal results of element iel of nel from its nodal values disp: for torsion (flag 5) the
		/// St. Venant stresses per unit twist ω,x − y and ω,y + x and the warping function; for
		/// flexure (flag 7) the shear stresses φ,x and φ,y. The section sums restart at the first
		/// element; the last one turns them into the properties in xa: 0 A, 1 Sy, 2 Sx, 3 Iy,
		/// 4 Ix, 5 Ixy (about the centroid), 6 Iw, 9 Cm, 10 It, 11/12 shear center, 13/14
		/// centroid, 15/16 shear area factors.
		/// </summary>
		public void Shearc(int iel, int nel, int[] ix, double[,] xx, double[] disp, int flag, double[] xa, double a, double ixx, double iy, double ixy,
			double xs, double ys, double qx, double qy, double nue, double xm, double ym, double[,] stress)
		{
			if (iel == 1)
				Array.Clear(sSums, 0, sSums.Length);

			var n = new double[4];
			var dn = new double[2, 4];
			for (int k = 0; k < 4; k++)
			{
				Derivatives(xx, NodeXi[k], NodeEta[k], n, dn, out double _);
				double gx = 0, gy = 0;
				for (int i = 0; i < 4; i++)
				{
					gx += dn[0, i] * disp[i];
					gy += dn[1, i] * disp[i];
				}
				if (flag == 5)
				{
					stress[k, 0] = gx - xx[1, k];
					stress[k, 1] = gy + xx[0, k];
				}
				else
				{
					stress[k, 0] = gx;
					stress[k, 1] = gy;
				}
				stress[k, 3] = disp[k];
			}

			foreach (double xi in GaussPoint)
			{
				foreach (double eta in GaussPoint)
				{
					Derivatives(xx, xi, eta, n, dn, out double det);
					double x = 0, y = 0, w = 0, wx = 0, wy = 0;
					for (int i = 0; i < 4; i++)
					{
						x += n[i] * xx[0, i];
						y += n[i] * xx[1, i];
						w += n[i] * disp[i];
						wx += dn[0, i] * disp[i];
						wy += dn[1, i] * disp[i];
					}
					sSums[0] += det;
					sSums[1] += x * det;
					sSums[2] += y * det;
					sSums[3] += x * x * det;
					sSums[4] += y * y * det;
					sSums[5] += x * y * det;
					sSums[6] += w * det;
					sSums[7] += w * w * det;
					sSums[8] += x * w * det;
					sSums[9] += y * w * det;
					sSums[10] += (x * x + y * y + x * wy - y * wx) * det;
					sSums[11] += wx * wx * det;
					sSums[12] += wy * wy * det;
				}
			}

			if (iel != nel)
				return;

			double area = sSums[0];
			if (area <= 0)
				return;
			double xc = sSums[1] / area, yc = sSums[2] / area;
			double iyc = sSums[3] - area * xc * xc;
			double ixc = sSums[4] - area * yc * yc;
			double ixyc = sSums[5] - area * xc * yc;
			xa[0] = area;
			xa[1] = sSums[1];
			xa[2] = sSums[2];
			xa[3] = iyc;
			xa[4] = ixc;
			xa[5] = ixyc;
			xa[13] = xc;
			xa[14] = yc;
			if (flag == 5)
			{
				// Warping products about the centroid give the shear center (Trefftz); the
				// warping constant is ∫ω² of the warping normalised to zero mean and to the shear
				// center.
				double wMean = sSums[6] / area;
				double ixw = sSums[9] - yc * sSums[6];
				double iyw = sSums[8] - xc * sSums[6];
				double d = ixc * iyc - ixyc * ixyc;
				double xsc = d > 0 ? xc + (ixc * ixw - ixyc * iyw) / d : xc;
				double ysc = d > 0 ? yc - (iyc * iyw - ixyc * ixw) / d : yc;
				double iw = sSums[7] - area * wMean * wMean;
				if (d > 0)
					iw -= ((ixc * ixw - ixyc * iyw) * ixw + (iyc * iyw - ixyc * ixw) * iyw) / d;
				xa[6] = Math.Max(iw, 0.0);
				xa[9] = xa[6];
				xa[10] = sSums[10];
				xa[11] = xsc;
				xa[12] = ysc;
			}
			else if (flag == 7)
			{
				// Shear area factors: the area that carries the shear at the same complementary
				// energy as the computed stresses, over the gross area.
				xa[15] = sSums[11] > 0 ? qx * qx / (area * sSums[11]) : 0.0;
				xa[16] = sSums[12] > 0 ? qy * qy / (area * sSums[12]) : 0.0;
			}
		}
	}
}
