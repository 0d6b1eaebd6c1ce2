using System;
using IXRARIX.Core.Engineering;
using IXRARIX.Core.Utility;

namespace IXRARIX.FEA.Engine
{
	public partial class AnalysisMember : EngineObject
	{
		/// <summary>
		/// Fixed-end forces for a load varying linearly from magnitudeStart at offsetStart to
		/// magnitudeEnd at offsetEnd, both measured from end 1. mf uses indices 0 to 5 for end 1
		/// and 6 to 11 for end 2.
		/// </summary>
		private void StandardBeamLinearFEF(GlobalDOF Direction, double offsetStart, double offsetEnd, double magnitudeStart, double magnitudeEnd)
		{
			// Cleared first, so the early return below leaves an all-zero load vector.
			ZeroLoadVector();
		
			double a = offsetStart;
			double b = offsetEnd;
			double c = magnitudeStart;
			double d = magnitudeEnd;
			double l = mlength;

			// A zero or reversed load span would divide by b - a.
			if ((b - a <= 0))
				return;

			switch (Direction)
			{
				// Check for a uniform load w over the full length (a = 0, b = l, c = d = w): mf[0]
				// = mf[6] = w*l/2.
				case GlobalDOF.DX:	//JShear 1 
					mf[0] = (-b * (2 * b * b * d + b * b * c - 3 * b * l * d - 3 * b * l * c - 3 * b * a * d + 6 * l * a * d) 
						/ l / (b - a) / 6.0 - a * (a * a * d + 2 * c * a * a - 3 * l * a * d - 3 * a * l * c - 3 * a * b * c + 6 * b * l * c) 
						/ l / (b - a) / 6.0);		// JShear End 1
					mf[6] = (b * b * (2 * b * d + c * b - 3 * a * d) / (b - a) / l / 6.0 - a * a * (-a * d - 2 * c * a + 3 * c * b) 
						/ (b - a) / l / 6.0);		// Jshear end 2
					break;
				case GlobalDOF.DY:
					mf[1] = (b * (8 * Math.Pow(b, 4) * d + 2 * Math.Pow(b, 4) * c - 15 * b * b * b * l * d - 5 * b * b * b * l * c 
						- 10 * b * b * b * a * d + 20 * b * b * l * a * d + 10 * b * l * l * l * d + 10 * b * l * l * l * c - 20 * a * l * l * l * d) 
						/ (l * l * l) / (b - a) / 20.0 - a * (-2 * Math.Pow(a, 4) * d - 8 * c * Math.Pow(a, 4) + 5 * l * a * a * a * d + 15 * a * a * a * l * c 
						+ 10 * a * a * a * c * b - 20 * a * a * l * c * b - 10 * a * l * l * l * d - 10 * c * l * l * l * a + 20 * b * l * l * l * c) 
						/ (l * l * l) / (b - a) / 20.0);	// Jbend End 1
					// For a uniform full-length load, mf[1] = w*l/2 and this term gives w*l²/12.
					mf[5] = (b * b * (12 * b * b * b * d + 3 * b * b * b * c - 30 * b * b * l * d - 10 * b * b * l * c - 15 * b * b * a * d + 20 * b * l * l * d 
						+ 10 * b * l * l * c + 40 * b * l * a * d - 30 * l * l * a * d) / (l * l) / (b - a) / 60.0	- a * a * (-3 * a * a * a * d - 12 * c * a * a * a 
						+ 10 * l * a * a * d + 30 * a * a * l * c + 15 * a * a * c * b - 10 * l * l * a * d - 20 * a * l * l * c - 40 * a * l * c * b + 30 * b * l * l * c) 
						/ (l * l) / (b - a) / 60.0);		// Jbend End 1
					mf[7] = (-b * b * b * (8 * b * b * d + 2 * b * b * c - 15 * b * l * d - 5 * b * l * c - 10 * b * a * d + 20 * l * a * d) 
						/ (l * l * l) / (b - a) / 20.0 - a * a * a * (2 * a * a * d + 8 * c * a * a - 5 * l * a * d - 15 * a * l * c 
						- 10 * a * b * c + 20 * b * l * c) / (l * l * l) / (b - a) / 20.0);	// Jbend End 2
					mf[11] = (b * b * b * (12 * b * b * d + 3 * b * b * c - 15 * b * l * d - 5 * b * l * c - 15 * b * a * d + 20 * l * a * d) 
						/ (l * l) / (b - a) / 60.0 +  a * a * a * (3 * a * a * d + 12 * c * a * a - 5 * l * a * d - 15 * a * l * c 
						- 15 * a * b * c + 20 * b * l * c) / (l * l) / (b - a) / 60.0);	// Jbend End 2
					break;
				case GlobalDOF.DZ:
					mf[2] = (b * (8 * Math.Pow(b, 4) * d + 2 * Math.Pow(b, 4) * c - 15 * b * b * b * l * d - 5 * b * b * b * l * c 
						- 10 * b * b * b * a * d + 20 * b * b * l * a * d + 10 * b * l * l * l * d + 10 * b * l * l * l * c - 20 * a * l * l * l * d) 
						/ (l * l * l) / (b - a) / 20.0 - a * (-2 * Math.Pow(a, 4) * d - 8 * c * Math.Pow(a, 4) + 5 * l * a * a * a * d + 15 * a * a * a * l * c 
						+ 10 * a * a * a * c * b - 20 * a * a * l * c * b - 10 * a * l * l * l * d - 10 * c * l * l * l * a + 20 * b * l * l * l * c) 
						/ (l * l * l) / (b - a) / 20.0);		// Jbend End 1
					// Same magnitudes as the DY case, with the end moments mf[4] and mf[10]
					// negated relative to mf[5] and mf[11].
					mf[4] = (-(b * b * (12 * b * b * b * d + 3 * b * b * b * c - 30 * b * b * l * d - 10 * b * b * l * c - 15 * b * b * a * d
						+ 20 * b * l * l * d + 10 * b * l * l * c + 40 * b * l * a * d - 30 * l * l * a * d) / (l * l) / (b - a) / 60.0 
						- a * a * (-3 * a * a * a * d - 12 * c * a * a * a + 10 * l * a * a * d + 30 * a * a * l * c + 15 * a * a * c * b 
						- 10 * l * l * a * d - 20 * a * l * l * c - 40 * a * l * c * b + 30 * b * l * l * c) / (l * l) / (b - a) / 60.0));	// Jbend End 1
					mf[8] = (-b * b * b * (8 * b * b * d + 2 * b * b * c - 15 * b * l * d - 5 * b * l * c - 10 * b * a * d + 20 * l * a * d) 
						/ (l * l * l) / (b - a) / 20.0 - a * a * a * (2 * a * a * d + 8 * c * a * a - 5 * l * a * d - 15 * a * l * c 
						- 10 * a * b * c + 20 * b * l * c) / (l * l * l) / (b - a) / 20.0);		// J bend end 2
					mf[10] = (-(b * b * b * (12 * b * b * d + 3 * b * b * c - 15 * b * l * d - 5 * b * l * c - 15 * b * a * d + 20 * l * a * d)	
						/ (l * l) / (b - a) / 60.0 + a * a * a * (3 * a * a * d + 12 * c * a * a - 5 * l * a * d - 15 * a * l * c - 15 * a * b * c 
						+ 20 * b * l * c) / (l * l) / (b - a) / 60.0));		// JbendEnd2
					break;
				case GlobalDOF.RX:	// Jtors
					// The bending-style formula is used only when a warping constant exists and at
					// least one end is warping-fixed. Otherwise control falls through to the
					// shear-type formula below.
					if (mCw.HasValue)	// Warping May Be Important 
					{
						if (member.Node1.IsWarpingFixed || member.Node2.IsWarpingFixed)
						{
							mf[3] = (b * (8 * Math.Pow(b, 4) * d + 2 * Math.Pow(b, 4) * c - 15 * b * b * b * l * d - 5 * b * b * b * l * c 
								- 10 * b * b * b * a * d + 20 * b * b * l * a * d + 10 * b * l * l * l * d + 10 * b * l * l * l * c - 20 * a * l * l * l * d) 
								/ (l * l * l) / (b - a) / 20.0 - a * (-2 * Math.Pow(a, 4) * d - 8 * c * Math.Pow(a, 4) + 5 * l * a * a * a * d + 15 * a * a * a * l * c 
								+ 10 * a * a * a * c * b - 20 * a * a * l * c * b - 10 * a * l * l * l * d - 10 * c * l * l * l * a + 20 * b * l * l * l * c) 
								/ (l * l * l) / (b - a) / 20.0);	// Jbend End 1
							mf[9] = (-b * b * b * (8 * b * b * d + 2 * b * b * c - 15 * b * l * d - 5 * b * l * c - 10 * b * a * d + 20 * l * a * d) 
								/ (l * l * l) / (b - a) / 20.0	- a * a * a * (2 * a * a * d + 8 * c * a * a - 5 * l * a * d 
								- 15 * a * l * c - 10 * a * b * c + 20 * b * l * c) / (l * l * l) / (b - a) / 20.0);	// Jbend End 2
							// This break leaves the switch, so the shear-type assignments are
							// skipped.
							break;
						}
					}
					// No warping restraint at either end: pure shear-type torsion
					mf[3] = (-b * (2 * b * b * d + b * b * c - 3 * b * l * d - 3 * b * l * c - 3 * b * a * d + 6 * l * a * d) / l / (b - a) / 6.0	
						- a * (a * a * d + 2 * c * a * a - 3 * l * a * d - 3 * a * l * c - 3 * a * b * c + 6 * b * l * c) / l / (b - a) / 6.0);	// Jshear End 1
					mf[9] = (b * b * (2 * b * d + c * b - 3 * a * d) / (b - a) / l / 6.0 - a * a * (-a * d - 2 * c * a + 3 * c * b) 
						/ (b - a) / l / 6.0);	// Jshear End 2
					break;
				case GlobalDOF.RY:	// J Rotation about Y Axis 
					// The RY and RZ cases handle a distributed moment, so the shears form a couple
					// and the end moments share the load.
					mf[2] = -(-b * b * (3 * b * b * d + b * b * c - 4 * b * l * d - 2 * b * l * c - 4 * b * a * d + 6 * l * a * d) 
						/ (l * l * l) / (-b + a) / 2.0 + a * a * (-a * a * d - 3 * a * a * c + 2 * l * a * d + 4 * a * l * c + 4 * a * c * b - 6 * b * l * c) 
						/ (l * l * l) / (-b + a) / 2.0);		// JRz End 1
					mf[4] = (b * (-9 * b * b * b * d - 3 * b * b * b * c + 16 * b * b * l * d + 8 * b * b * l * c + 12 * b * b * a * d - 6 * b * l * l * d 
						- 6 * b * l * l * c - 24 * b * l * a * d + 12 * l * l * a * d) / (l * l) / (-b + a) / 12.0 - a * (3 * a * a * a * d + 9 * a * a * a * c 
						- 8 * a * a * l * d - 16 * a * a * l * c - 12 * a * a * b * c + 6 * l * l * a * d + 6 * c * l * l * a + 24 * l * a * c * b 
						- 12 * b * l * l * c) / (l * l) / (-b + a) / 12.0);		// End 1
					mf[8] = (-(b * b * (3 * b * b * d + b * b * c - 4 * b * l * d - 2 * b * l * c - 4 * b * a * d + 6 * l * a * d) 
						/ (l * l * l) / (-b + a) / 2.0 - a * a * (-a * a * d - 3 * a * a * c + 2 * l * a * d + 4 * a * l * c + 4 * a * c * b - 6 * b * l * c) 
						/ (l * l * l) / (-b + a) / 2.0));		// JRz End 2
					mf[10] = (-b * b * (9 * b * b * d + 3 * b * b * c - 8 * b * l * d - 4 * b * l * c - 12 * b * a * d + 12 * l * a * d) 
						/ (l * l) / (-b + a) / 12.0 + a * a * (-3 * a * a * d - 9 * a * a * c + 4 * l * a * d + 8 * a * l * c + 12 * a * c * b - 12 * b * l * c) 
						/ (l * l) / (-b + a) / 12.0);	// End 2
					break;
				case GlobalDOF.RZ:	//	J Rotation about global Z Axis 
					mf[1] = (-b * b * (3 * b * b * d + b * b * c - 4 * b * l * d - 2 * b * l * c - 4 * b * a * d + 6 * l * a * d) 
						/ (l * l * l) / (-b + a) / 2.0 + a * a * (-a * a * d - 3 * a * a * c + 2 * l * a * d + 4 * a * l * c + 4 * a * c * b - 6 * b * l * c) 
						/ (l * l * l) / (-b + a) / 2.0);	// End 1
					mf[5] = (b * (-9 * b * b * b * d - 3 * b * b * b * c + 16 * b * b * l * d + 8 * b * b * l * c + 12 * b * b * a * d 
						- 6 * b * l * l * d - 6 * b * l * l * c - 24 * b * l * a * d + 12 * l * l * a * d) / (l * l) / (-b + a) / 12.0 - a * (3 * a * a * a * d 
						+ 9 * a * a * a * c - 8 * a * a * l * d - 16 * a * a * l * c - 12 * a * a * b * c + 6 * l * l * a * d + 6 * c * l * l * a 
						+ 24 * l * a * c * b - 12 * b * l * l * c) / (l * l) / (-b + a) / 12.0);	// End 1
					mf[7] = (b * b * (3 * b * b * d + b * b * c - 4 * b * l * d - 2 * b * l * c - 4 * b * a * d + 6 * l * a * d) 
						/ (l * l * l) / (-b + a) / 2.0 - a * a * (-a * a * d - 3 * a * a * c + 2 * l * a * d + 4 * a * l * c + 4 * a * c * b - 6 * b * l * c) 
						/ (l * l * l) / (-b + a) / 2.0);	// End 2
					mf[11] = (-b * b * (9 * b * b * d + 3 * b * b * c - 8 * b * l * d - 4 * b * l * c - 12 * b * a * d + 12 * l * a * d) 
						/ (l * l) / (-b + a) / 12.0 + a * a * (-3 * a * a * d - 9 * a * a * c + 4 * l * a * d + 8 * a * l * c + 12 * a * c * b - 12 * b * l * c) 
						/ (l * l) / (-b + a) / 12.0);		// End 2
					break;

				// Any other direction fails the check, with mf already cleared.
				default:
					Check.ConditionCheck(false);
					break;
			}
		}

		private void StandardBeamTempFEF(double deltaTemp)
		{
			double a = ThermalCoefficient;
			ZeroLoadVector();
			// Restrained thermal expansion gives an axial force E*A*alpha*dT, equal and opposite
			// at the two ends.
			mf[0] = -a * mEM * mAx * deltaTemp;
			mf[6] = a * mEM * mAx * deltaTemp;
		}

		private void StandardBeamGradTempFEF(GlobalDOF dir, double deltaTemp)
		{
			double a = ThermalCoefficient;
			ZeroLoadVector();
			switch (dir)
			{
				case GlobalDOF.RY:
				{
					// The gradient is applied as an end moment pair of E*I*alpha*deltaTemp. The
					// signs about Y are the reverse of those about Z.
					mf[4] = -mEM * mIyx * a * deltaTemp;		// End 1
					mf[10] = mEM * mIyx * a * deltaTemp;		// End 2
					break;
				}

				case GlobalDOF.RZ:
				{
					mf[5] = mEM * mIzx * a * deltaTemp;		// End 1
					mf[11] = -mEM * mIzx * a * deltaTemp;		// End 2
					break;
				}

				default:
					Check.ConditionCheck(false);
					break;
			}
		}

		// Used by TaperedBeamDistributedFEF
		private double evalCubic(double x) // x between 0 and l
		{
			return a3 + b3 * x + c3 * x * x + d3 * x * x * x;
		}

		private double evalInverseI(double x, int pow) // x between 0 and l
		{
			double eval = evalCubic(x);
			// A nonpositive inertia asserts and contributes zero, so the integral silently drops
			// that point instead of dividing by it.
			if (eval <= 0)
			{
				Debugging.AssertCondition(false, "Inverse I failed");
				return 0;
			}
			else
			{
				// Only powers 0 to 2 are used, for the integrals of 1/I, x/I and x²/I.
				if (pow == 0) return (1 / eval);
				else if (pow == 1) return x / eval;
				else if (pow == 2) return x * x / eval;
				else
				{
					Debugging.AssertCondition(false, "Inverse I failed");
					return 0;
				}
			}
		}

		private void setupCubic(double i0, double i1, double i2, double i3, double l) // l: length
		{
			//set up cubic i
			a3 = i0;
			d3 = -4.5 * (3 * i2 + i0 - i3 - 3 * i1) / (l * l * l);
			c3 = 4.5 * (-5 * i1 + 2 * i0 - i3 + 4 * i2) / (l * l);
			b3 = -0.5 * (-2 * i3 + 11 * i0 - 18 * i1 + 9 * i2) / l;

			// setup Is
			I1 = 0;
			I2 = 0;
			I3 = 0;
			// Gauss-type quadrature maps each point from [-1, 1] onto [0, l]. The l/2 scaling
			// after the loop is the Jacobian of that map. I1, I2 and I3 end as the integrals of
			// 1/I, x/I and x²/I.
			for (int i = 0; i < NUMPTDATA; i++)
			{
				double temp = (locns12[i] + 1) * l / 2;
				double pt_i_i = evalInverseI(temp, 0);
				double pt_i_x_i = evalInverseI(temp, 1);
				double pt_i_x_x_i = evalInverseI(temp, 2);
				I1 = I1 + pt_i_i * weight12[i];
				I2 = I2 + pt_i_x_i * weight12[i];
				I3 = I3 + pt_i_x_x_i * weight12[i];
			}
			I1 = I1 * l / 2;
			I2 = I2 * l / 2;
			I3 = I3 * l / 2;
		}

		/// <summary>
		/// Fixed-end shears and moments for a tapered beam under a stepwise distributed load, using
		/// a cubic inertia profile. w must hold at least n entries, one load intensity per
		/// division. With n of 2 or less, a nonpositive length or a null w, all four outputs stay
		/// zero.
		/// </summary>
		private void taperedBendingDistributedFEF(int n, double l, double i0, double i1, double i2, double i3, double[] w,
			out double Ra, out double Rb, out double Ma, out double Mb)
		{
			Ra = Rb = Ma = Mb = 0;

			// n must be greater than 2, so the midpoint sums below cover at least three strips.
			if (n <= 2 || l <= 0 || w == null) return;

			setupCubic(i0, i1, i2, i3, l);

			// we need to check if the numbers are right first and make sure we don't have divide-by-zero,
			if (I3 == 0 || I2 == 0) return;
			// I1*I3 - I2*I2 is the determinant of the 2x2 flexibility system solved for Ma and Ra.
			// A zero determinant leaves every output at zero rather than dividing by it.
			if (-I2 * I2 + I1 * I3 == 0) return;

			// n is the number of divisions, l is the length of the beam, i0..i3
			// are the moment of inertias, i is the moment of inertia as a
			// function of the position between 0 and l, 
			// w is an array of the values of w, ie 
			// the uniformly distributed load at the ith divisions

			double[] q = new double[n + 1];
			double[] m = new double[n + 1];
			// q is the shear force and m is the bending moment 

			// the i'th node of the beam is at q(i) from the beginning, ie
			// q(0)=0 is at the first node (on the left); 
			// the q(n) is at the last node on the right.

			q[0] = 0;
			m[0] = 0;
			// n is the number of divisions

			double h = l / n;
			double temp1, temp2, x;
			// Despite the comment above, q[i] accumulates the static moment at the i'th division
			// and m[i] the total load up to it. Each step adds the new strip's load at its
			// centroid (V*h/2) plus the earlier load carried over h.
			for (int i = 1; i <= n; i++)
			{
				double V = w[i - 1] * h;	// i'th Distributed Load
				double m_i = V * h / 2 + m[i - 1] * h;		// i'th Distributed moment
				q[i] = q[i - 1] + m_i;
				m[i] = m[i - 1] + V;
			}

			// by energy methods 

			temp1 = 0;
			temp2 = 0;

			// Starting at -h/2 puts x at each strip's midpoint, (i - 0.5)*h, after the increment.
			// With l = 10 and n = 100, the points are 0.05, 0.15 and so on up to 9.95.
			x = -h / 2;
			for (int i = 1; i <= n; i++)
			{
				x = x + h;
				double temp = evalCubic(x);
				double y = (q[i - 1] + q[i]) / 2;
				temp1 = temp1 + y * h / temp;
				temp2 = temp2 + y * x * h / temp;
			}

			// Cramer's rule on [I1 I2; I2 I3] against (temp1, temp2) gives the redundant end
			// moment and reaction, so that the released end has zero rotation and deflection.
			Ma = (-I2 * temp2 + temp1 * I3) / (-I2 * I2 + I1 * I3);
			Ra = (I2 * temp1 - temp2 * I1) / (-I2 * I2 + I1 * I3);
			// Vertical equilibrium: the two reactions balance the total load m[n].
			Rb = -Ra - m[n];
			// Moment equilibrium about the far end fixes Mb once Ra and Ma are known.
			Mb = Ra * l - Ma + q[n];
		}

		private void taperedBendingConcentratedForceFEF(double l, double i0, double i1, double i2, double i3, double magnitude, double offset, out double Ra, out double Rb, out double Ma, out double Mb)
		{
			Ra = Rb = Ma = Mb = 0;

			if (l <= 0) return;

			setupCubic(i0, i1, i2, i3, l);

			// we need to check if the numbers are right first and make sure we don't have divide-by-zero,
			if (I3 == 0 || I2 == 0) return;
			if (-I2 * I2 + I1 * I3 == 0) return;

			// n is the number of divisions, l is the length of the beam, i0..i3
			// are the moment of inertias, i is the moment of inertia as a
			// function of the position between 0 and l, 

			int n = 101;

			double[] q = new double[n + 1];
			double[] m = new double[n + 1];
			// q is the shear force and m is the bending moment 

			// the i'th node of the beam is at q(i) from the beginning, ie
			// q(0)=0 is at the first node (on the left); 
			// the q(n) is at the last node on the right.

			q[0] = 0;
			m[0] = 0;
			// n is the number of divisions

			double h = l / n;
			double temp1, temp2, x;

			x = -h / 2;	// so x = first node position
			for (int i = 1; i <= n; i++)
			{
				x = x + h;
				// The moment of a point load P grows as P*(x - offset) past the load and is zero
				// before it. Evaluation happens at strip midpoints, not at nodes.
				if (x <= offset)
				{
					q[i] = 0;
					m[i] = 0;
				}
				else
				{
					q[i] = magnitude * (x - offset);		// at h!
					m[i] = magnitude;
				}
			}
			temp1 = 0;
			temp2 = 0;

			// by energy methods 
			x = -h / 2;
			for (int i = 1; i <= n; i++)
			{
				x = x + h;
				double temp = evalCubic(x);
				double y = (q[i - 1] + q[i]) / 2;
				temp1 = temp1 + y * h / temp;
				temp2 = temp2 + y * x * h / temp;
			}
			Ma = (-I2 * temp2 + temp1 * I3) / (-I2 * I2 + I1 * I3);
			Ra = (I2 * temp1 - temp2 * I1) / (-I2 * I2 + I1 * I3);
			Rb = -Ra - m[n];
			Mb = Ra * l - Ma + q[n];
		}

		private void taperedBendingConcentratedMomentFEF(double l, double i0, double i1, double i2, double i3, double magnitude, double offset, out double Ra, out double Rb, out double Ma, out double Mb)
		{
			Ra = Rb = Ma = Mb = 0;

			if (l <= 0) return;

			setupCubic(i0, i1, i2, i3, l);

			// we need to check if the numbers are right first and make sure we don't have divide-by-zero,
			if (I3 == 0 || I2 == 0) return;
			if (-I2 * I2 + I1 * I3 == 0) return;

			// n is the number of divisions, l is the length of the beam, i0..i3
			// are the moment of inertias, i is the moment of inertia as a
			// function of the position between 0 and l, 

			int n = 101;

			double[] q = new double[n + 1];
			double[] m = new double[n + 1];
			// q is the shear force and m is the bending moment 

			// the i'th node of the beam is at q(i) from the beginning, ie
			// q(0)=0 is at the first node (on the left); 
			// the q(n) is at the last node on the right.

			q[0] = 0;
			m[0] = 0;
			// n is the number of divisions

			double h = l / n;
			double temp1, temp2, x;

			x = -h / 2;	// so x = first node position
			for (int i = 1; i <= n; i++)
			{
				x = x + h;
				if (x <= offset)
				{
					q[i] = 0;
					m[i] = 0;
				}
				else
				{
					// A concentrated moment adds a constant -magnitude to the moment diagram past
					// its offset and no shear, so m stays zero and Rb comes out as -Ra.
					q[i] = -magnitude;		// at h!
					m[i] = 0;
				}
			}
			temp1 = 0;
			temp2 = 0;

			// by energy methods 
			x = -h / 2;
			for (int i = 1; i <= n; i++)
			{
				x = x + h;
				double temp = evalCubic(x);
				double y = (q[i - 1] + q[i]) / 2;
				temp1 = temp1 + y * h / temp;
				temp2 = temp2 + y * x * h / temp;
			}
			Ma = (-I2 * temp2 + temp1 * I3) / (-I2 * I2 + I1 * I3);
			Ra = (I2 * temp1 - temp2 * I1) / (-I2 * I2 + I1 * I3);
			Rb = -Ra - m[n];
			Mb = Ra * l - Ma + q[n];
		}

		private void TaperedBeamConcentratedFEF(GlobalDOF direction, double magnitude, double offset)
		{
			double m = magnitude;
			// This l is the relative position offset/mlength, in [0, 1], not a length.
			double l = offset / mlength;

			double A1 = member.AdjA(0);
			double A2 = member.AdjA(3);
			double J1 = member.AdjJ(0);
			double J2 = member.AdjJ(3);

			ZeroLoadVector();
			switch (direction)
			{

				case GlobalDOF.DX:
					// Axial load shared by a logarithmic rule for varying area. At l = 0, all of
					// it goes to end 1; at l = 1, all to end 2. Equal end areas make the
					// denominator Log(1) = 0.
					mf[0] = m * (1 - Math.Log(1 + l * (A2 / A1 - 1)) / Math.Log(A2 / A1));		// shear, ie perp to beam axis
					mf[6] = m * Math.Log(1 + l * (A2 / A1 - 1)) / Math.Log(A2 / A1);
					break;
				case GlobalDOF.DY:
				{
					double f1 = member.AdjIz(0);
					double f2 = member.AdjIz(1);
					double f3 = member.AdjIz(2);
					double f4 = member.AdjIz(3);
					double Ra, Rb, Ma, Mb;
					taperedBendingConcentratedForceFEF(mlength, f1, f2, f3, f4, magnitude, offset, out Ra, out Rb, out Ma, out Mb);
					double M2 = -Ma;
					double M4 = -Mb;
					double R1 = -Ra;
					// Vertical equilibrium gives the end-2 shear from the total load. Rb from the
					// helper is not used.
					double R2 = m - R1;

					// Values within the DoubleUtility tolerance are stored as exact zero.
					mf[1] = DoubleUtility.IsZero(R1) ? 0.0 : R1;					// bending deformation about the beam cross-section's major axis, (i.e. with respect to the weak axis in its cross section)
					mf[5] = DoubleUtility.IsZero(M2) ? 0.0 : M2;								// rotation deformation...
					mf[7] = DoubleUtility.IsZero(R2) ? 0.0 : R2;
					mf[11] = DoubleUtility.IsZero(M4) ? 0.0 : M4;    
				}
				break;
				case GlobalDOF.DZ:
				{
					double f1 = member.AdjIy(0);
					double f2 = member.AdjIy(1);
					double f3 = member.AdjIy(2);
					double f4 = member.AdjIy(3);
					double Ra, Rb, Ma, Mb;
					taperedBendingConcentratedForceFEF(mlength, f1, f2, f3, f4, magnitude, offset, out Ra, out Rb, out Ma, out Mb);
					// The moments keep the helper's signs here, while the DY case negates them.
					// This matches the opposite Y and Z sign convention above.
					double M3 = Ma;
					double M5 = Mb;
					double R1 = -Ra;
					double R2 = m - R1;

					mf[2] = DoubleUtility.IsZero(R1) ? 0.0 : R1;    // bending deformation about beam cross-section's major axes,(with respect respect to its strong axis in its cross-section) 
					mf[4] = DoubleUtility.IsZero(M3) ? 0.0 : M3;    // rotational deformation
					mf[8] = DoubleUtility.IsZero(R2) ? 0.0 : R2;
					mf[10] = DoubleUtility.IsZero(M5) ? 0.0 : M5;
				}
				break;
				case GlobalDOF.RX:  //torsion
					// Same logarithmic split as the axial case, using J1 and J2. Equal end values
					// again make the denominator zero.
					mf[3] = m * (-Math.Log(J2) + Math.Log(J1 + l * J2 - l * J1)) / (Math.Log(J1) - Math.Log(J2));       // rotational term, with torsional moment around the beam's longitudinal axis
					mf[9] = m * (-Math.Log(J1 + l * J2 - l * J1) + Math.Log(J1)) / (Math.Log(J1) - Math.Log(J2));
					break;
				case GlobalDOF.RY:
				{
					double f1 = member.AdjIy(0);
					double f2 = member.AdjIy(1);
					double f3 = member.AdjIy(2);
					double f4 = member.AdjIy(3);
					double Ra, Rb, Ma, Mb;
					taperedBendingConcentratedMomentFEF(mlength, f1, f2, f3, f4, magnitude, offset, out Ra, out Rb, out Ma, out Mb);

					// The helper's end moments are swapped and negated when mapped into mf.
					double M2 = -Mb;
					double M4 = -Ma;
					double R1 = Ra;
					double M3 = Rb;

					mf[2] = DoubleUtility.IsZero(R1) ? 0.0 : R1;    // bending deformation about beam cross-section's major axes,(with respect respect to its strong axis in its cross-section)    
					mf[4] = DoubleUtility.IsZero(M2) ? 0.0 : M2;     // rotation deformation...
					mf[8] = DoubleUtility.IsZero(M3) ? 0.0 : M3;
					mf[10] = DoubleUtility.IsZero(M4) ? 0.0 : M4;
				}
				break;
				case GlobalDOF.RZ:
				{
					double f1 = member.AdjIz(0);
					double f2 = member.AdjIz(1);
					double f3 = member.AdjIz(2);
					double f4 = member.AdjIz(3);
					double Ra, Rb, Ma, Mb;
					taperedBendingConcentratedMomentFEF(mlength, f1, f2, f3, f4, magnitude, offset, out Ra, out Rb, out Ma, out Mb);

					double M2 = -Mb;
					double M4 = -Ma;
					double R1 = -Ra;
					double R2 = -Rb;

					mf[1] = DoubleUtility.IsZero(R1) ? 0.0 : R1;    // bending deformation about the beam cross-section's major axis, (i.e. with respect to the weak axis in its cross section)
					mf[5] = DoubleUtility.IsZero(M2) ? 0.0 : M2;     // rotational deformation
					mf[7] = DoubleUtility.IsZero(R2) ? 0.0 : R2;
					mf[11] = DoubleUtility.IsZero(M4) ? 0.0 : M4;
				}
				break;
				default:
					// Only the six GlobalDOF directions are handled. Any other value asserts and
					// leaves the vector zeroed.
					Debugging.AssertCondition(false, "beam taper failed");
					break;
			} //switch
		}
	}
}
