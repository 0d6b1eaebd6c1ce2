/*
 * Builds the stiffness of one two-node frame member for the analysis engine, with twelve DOFs held
 * as 78-entry packed upper triangles. The constructor reads section and material data from the
 * model member and picks the end DOFs to condense out, ordering them last in mReleaseIndex. It
 * also integrates end flexibility terms over a varying moment of inertia with a 12-point Gauss
 * rule that the static constructor builds once. CalculateLinearStiffness forms the local elastic
 * matrix, saves an unreleased copy, condenses releases or applies semi-rigid ends, rotates the
 * result into global K and widens running diagonal bounds that rigid links and drag struts read to
 * size themselves. CalculateGeometricStiffness must follow it: it adds force-dependent terms to
 * the saved copy, can reduce the section under the direct-analysis method, and leaves only the
 * change from the elastic matrix in Kg.
 */
namespace IXRARIX.FEA.Engine
{
	using System;
	using System.Linq;
	using IXRARIX.Core.Utility;
	using IXRARIX.Core.Engineering;

	public partial class AnalysisMember : EngineObject
	{
		/// <summary>
		/// Index of each diagonal term in a 78-entry packed upper triangle; entry (r, c) with r
		/// &lt;= c sits at mDiagLocs[r] + c - r, so row 1 column 5 is 12 + 4 = 16.
		/// </summary>
		private static int[] mDiagLocs;
		/// <summary>
		/// Gauss weights and abscissae on [-1, 1], filled by the static constructor and shared by
		/// every instance.
		/// </summary>
		private static double[] mIntegrationWeight;
		private static double[] mIntegrationLocations;

		/// <summary>
		/// The 12-point Gauss-Legendre rule on [-1, 1] used for the tapered-member integrals: the
		/// roots of P12 by Newton's method and their weights 2 / ((1 - x²)·P12'(x)²).
		/// </summary>
		static AnalysisMember()
		{
			// Packed position of each diagonal term of the 12x12 upper triangle, stored row by row.
			mDiagLocs = new int[12];
			// Row r holds 12 - r entries, so the diagonals fall at 0, 12, 23, 33, 42, 50, 57, 63,
			// 68, 72, 75 and 77, the last of the 78 slots.
			for (int i = 1; i < 12; i++)
				mDiagLocs[i] = mDiagLocs[i - 1] + (12 - (i - 1));

			const int n = 12;
			mIntegrationLocations = new double[n];
			mIntegrationWeight = new double[n];
			for (int i = 0; i < n; i++)
			{
				// Starting guess near the i-th root, counted from the largest, for Newton's
				// method.
				double x = System.Math.Cos(System.Math.PI * (i + 0.75) / (n + 0.5));
				double dp = 0.0;
				for (int iter = 0; iter < 100; iter++)
				{
					double p0 = 1.0, p1 = x;
					// Three-term recurrence; on exit p1 holds P12(x) and p0 holds P11(x).
					for (int k = 2; k <= n; k++)
					{
						double pk = ((2 * k - 1) * x * p1 - (k - 1) * p0) / k;
						p0 = p1;
						p1 = pk;
					}
					// Derivative from P12 and P11; the loop stops when the Newton step drops under
					// 1e-15 or after 100 passes.
					dp = n * (x * p1 - p0) / (x * x - 1.0);
					double dx = p1 / dp;
					x -= dx;
					if (System.Math.Abs(dx) < 1e-15)
						break;
				}
				mIntegrationLocations[i] = x;
				// dp comes from the last Newton pass, so the weight uses the derivative at the
				// converged root; the twelve weights sum to 2, the length of [-1, 1].
				mIntegrationWeight[i] = 2.0 / ((1.0 - x * x) * dp * dp);
			}
		}

		/// <summary>
		/// Order matters here: member and mReleaseIndex must exist before SetReleaseFlags, and
		/// mlength before SetupFEFconstants. Section fields are zeroed before SetMemberProperties,
		/// so members it skips keep zeros until CalculateLinearStiffness.
		/// </summary>
		public AnalysisMember(AnalysisEngine theEngine, Model.Member M) : base(theEngine)
		{
			mt = new double[3, 3];
			mf = new double[NUMPTDATA];
			mReleaseIndex = new int[NUMPTDATA];

			mOriginalF = new double[NUMPTDATA];
			mLambda = new double[NUMPTDATA];

			mFEFC = new double[4];
			mFEFCWeak = new double[4];
			// Local matrices are packed upper triangles of the 12x12, 12·13/2 = 78 entries.
			kLocal = new double[78];
			kGeo = new double[78];
			Check.NullCheck(M);
			member = M;
			mlength = M.Length;
			mUseCount = 0;
			mStiffnessPivots = null;
			mGeometricStiffnessPivots = null;
			mCondensationFactors = null;
			mReleaseCount = SetReleaseFlags();
			mKRec = null;
			mFactors = null;
			mCw = null;
			mAx = 0.0;
			mEM = 0.0;
			mGM = 0.0;
			mNU = 0.0;
			mJx = 0.0;
			mIzx = 0.0;
			mIyx = 0.0;
			mRho = 0.0;
			mbUseLumpedMass = true;
			mSemiRigidCorrection = null;
			mKUnreleased = new double[78];
			mNodeCount = 2;
			Kg = new double[78];
			K = new double[78];
			m = new double[78];
			lm = new int[12];
			m_AISCDAM_A_REDUCTION = 1.0;
			m_AISCDAM_I_REDUCTION = 1.0;
			SetMemberProperties();
			M.TransformationMatrix(mt);
			SetupFEFconstants();

			// Condensation storage exists only when some DOF is released; otherwise these fields
			// stay null.
			if(mReleaseCount > 0)
			{
				mCondensationFactors = new double[144];
				mStiffnessPivots = new double[12];
				mGeometricStiffnessPivots = new double[12];
			}
		}

		private void SetMemberProperties()
		{
			// Rigid links, drag struts and members without material get unit E with nu 0.3 and G =
			// E / (2(1 + nu)) = 1/2.6; their section values come later from the running diagonal
			// bounds.
			if(!member.IsARigidLink && !member.IsADragStrut && member.Material != null)
			{
				mEM = member.Material.E * member.MaterialMultiplier;
				mGM = member.Material.ShearModulus * member.MaterialMultiplier;
				mNU = member.Material.Nu;
			}
			else
			{
				mEM = 1.0;
				mNU = 0.3;
				mGM = 1.0 / 2.6;
			}

			// Without a shape, or for links and struts, the section fields keep the constructor's
			// zeros and mCw stays null.
			if(!member.IsARigidLink && !member.IsADragStrut && member.Shape != null)
			{
				mAx = member.AdjA(0);
				mJx = member.AdjJ(0);
				mIzx = member.AdjIz(0);
				mIyx = member.AdjIy(0);
				mCw = member.Shape.Cw;
			}

			// Links, struts and material-less members get zero density and so add no mass through
			// mRho.
			if(member.IsARigidLink || member.IsADragStrut || member.Material == null)
			{
				mRho = 0.0;
			}
			else
				mRho = member.Material.Gamma / 386.4;
		}

		/// <summary>
		/// Maps ξ in [-1, 1] to x = L(ξ + 1)/2, so Fx·Fy/2 + Fx/2 is x and Fx/2 - Fx·Fy/2 is L - x.
		/// The four sums are the integrals of (L-x)/(I L), x/(I L), (L-x)x/(I L) and x²/(I L) over
		/// the length; the last loop applies the L/2 Jacobian.
		/// </summary>
		private void SetupFEFconstants()
		{
			double z, z1, zE, Fz, Fx, Fy;

			for(int j = 0; j < 4; j++)
			{
				mFEFC[j] = 0.0;
				mFEFCWeak[j] = 0.0;
			}

			// Strong-axis I(x) is the cubic through AdjIz(0..3) at x = 0, L/3, 2L/3 and L; at x =
			// L/3 the z, Fz and zE coefficients cancel and only z1 remains.
			z = member.AdjIz(0);
			z1 = member.AdjIz(1);
			zE = member.AdjIz(2);
			Fz = member.AdjIz(3);
			Fx = mlength;
			Fy = 0.0;

			for(int i = 0; i < 12; i++)
			{
				Fy = mIntegrationLocations[i];
				mFEFC[0] = mFEFC[0] + mIntegrationWeight[i] * ((Fx / 2.0 - Fx * Fy / 2.0) / (z + (2.0 * Fz - 11.0 * z + 18.0 * z1 - 9.0 * zE) / Fx * (Fx * Fy / 2.0 + Fx / 2.0) / 2.0 - 4.5 * (5.0 * z1 - 2.0 * z + Fz - 4.0 * zE) / (Fx * Fx) * Math.Pow(Fx * Fy / 2.0 + Fx / 2.0, 2.0) + 4.5 * (-3.0 * zE - z + Fz + 3.0 * z1) / (Fx * Fx * Fx) * Math.Pow(Fx * Fy / 2.0 + Fx / 2.0, 3.0)) / Fx);
				mFEFC[1] = mFEFC[1] + mIntegrationWeight[i] * ((Fx * Fy / 2.0 + Fx / 2.0) / (z + (2.0 * Fz - 11.0 * z + 18.0 * z1 - 9.0 * zE) / Fx * (Fx * Fy / 2.0 + Fx / 2.0) / 2.0 - 4.5 * (5.0 * z1 - 2.0 * z + Fz - 4.0 * zE) / (Fx * Fx) * Math.Pow(Fx * Fy / 2.0 + Fx / 2.0, 2.0) + 4.5 * (-3.0 * zE - z + Fz + 3.0 * z1) / (Fx * Fx * Fx) * Math.Pow(Fx * Fy / 2.0 + Fx / 2.0, 3.0)) / Fx);
				mFEFC[2] = mFEFC[2] + mIntegrationWeight[i] * ((Fx / 2.0 - Fx * Fy / 2.0) * (Fx * Fy / 2.0 + Fx / 2.0) / (z + (2.0 * Fz - 11.0 * z + 18.0 * z1 - 9.0 * zE) / Fx * (Fx * Fy / 2.0 + Fx / 2.0) / 2.0 - 4.5 * (5.0 * z1 - 2.0 * z + Fz - 4.0 * zE) / (Fx * Fx) * Math.Pow(Fx * Fy / 2.0 + Fx / 2.0, 2.0) + 4.5 * (-3.0 * zE - z + Fz + 3.0 * z1) / (Fx * Fx * Fx) * Math.Pow(Fx * Fy / 2.0 + Fx / 2.0, 3.0)) / Fx);
				mFEFC[3] = mFEFC[3] + mIntegrationWeight[i] * (Math.Pow(Fx * Fy / 2.0 + Fx / 2.0, 2.0) / (z + (2.0 * Fz - 11.0 * z + 18.0 * z1 - 9.0 * zE) / Fx * (Fx * Fy / 2.0 + Fx / 2.0) / 2.0 - 4.5 * (5.0 * z1 - 2.0 * z + Fz - 4.0 * zE) / (Fx * Fx) * Math.Pow(Fx * Fy / 2.0 + Fx / 2.0, 2.0) + 4.5 * (-3.0 * zE - z + Fz + 3.0 * z1) / (Fx * Fx * Fx) * Math.Pow(Fx * Fy / 2.0 + Fx / 2.0, 3.0)) / Fx);
			}

			// Weak-axis I(x) is linear from AdjIy(0) at x = 0 to AdjIy(3) at x = L.
			z = member.AdjIy(0);
			z1 = member.AdjIy(3);

			for(int i = 0; i < 12; i++)
			{
				Fy = mIntegrationLocations[i];
				mFEFCWeak[0] = mFEFCWeak[0] + mIntegrationWeight[i] * ((Fx / 2.0 - Fx * Fy / 2.0) / (z + (z1 - z) * (Fx * Fy / 2.0 + Fx / 2.0) / Fx) / Fx);
				mFEFCWeak[1] = mFEFCWeak[1] + mIntegrationWeight[i] * ((Fx * Fy / 2.0 + Fx / 2.0) / (z + (z1 - z) * (Fx * Fy / 2.0 + Fx / 2.0) / Fx) / Fx);
				mFEFCWeak[2] = mFEFCWeak[2] + mIntegrationWeight[i] * ((Fx / 2.0 - Fx * Fy / 2.0) * (Fx * Fy / 2.0 + Fx / 2.0) / (z + (z1 - z) * (Fx * Fy / 2.0 + Fx / 2.0) / Fx) / Fx);
				mFEFCWeak[3] = mFEFCWeak[3] + mIntegrationWeight[i] * (Math.Pow(Fx * Fy / 2.0 + Fx / 2.0, 2.0) / (z + (z1 - z) * (Fx * Fy / 2.0 + Fx / 2.0) / Fx) / Fx);
			}

			// Worked case: constant I = 100 and L = 120 give [0] = [1] = L/(2I) = 0.6, [2] =
			// L²/(6I) = 24 and [3] = L²/(3I) = 48, exact because the integrands are low-degree
			// polynomials.
			for(int j = 0; j < 4; j++)
			{
				mFEFC[j] = Fx / 2.0 * mFEFC[j];
				mFEFCWeak[j] = Fx / 2.0 * mFEFCWeak[j];
			}
		}

		public int UsageCount
		{
			get { return mUseCount; }
			set { mUseCount = value; }
		}

		public bool IsRigidLink
		{
			get
			{ return member.IsARigidLink; }
		}

		public bool IsDragStrut
		{
			get
			{ return member.IsADragStrut; }
		}

		private AnalysisCriteria Criteria
		{
			get
			{ return theEngine.theProject.Criteria; }
		}

		private double ThermalCoefficient
		{
			// Zero for rigid links, drag struts and members without material.
			get
			{
				double th = 0.0;

				if(!member.IsARigidLink && !member.IsADragStrut && member.Material != null)
				{
					th = member.Material.ThermalCoefficient;
				}
				return th;
			}
		}

		/// <summary>
		/// Returns the factors set by the last CalculateGeometricStiffness; both are 1.0 before it
		/// and outside the direct-analysis branch.
		/// </summary>
		public void GetDAMReductions(ref double areaReduction, ref double inertiaReduction)
		{
			areaReduction = m_AISCDAM_A_REDUCTION;
			inertiaReduction = m_AISCDAM_I_REDUCTION;
		}

		public virtual bool IsSameAs(Model.Member M)
		{
			return false; // only the derived classes can do this
		}

		/// <summary>
		/// Flags local DOFs to condense out (0-5 first end, 6-11 second, each DX, DY, DZ, RX, RY,
		/// RZ). Fills mReleaseIndex with kept DOFs first in ascending order and released ones from
		/// slot 11 downward, and returns the released count.
		/// </summary>
		private int SetReleaseFlags()
		{
			int[] rFlag = new int[12];
			int NR, outsideCount, insideCount;

			for(int i = 1; i <= 12; i++)
			{
				rFlag[i - 1] = 0;
			}

			NR = 0;

			// Structure type forces releases whatever the member data: plane frames release 5 and
			// 11, space trusses 4, 5, 10 and 11.
			if(theEngine.theModel.StructureType == Model.StructureType.PlaneFrame)
			{
				rFlag[5] = 1; NR = NR + 1;
				rFlag[11] = 1; NR = NR + 1;
			}
			else if(theEngine.theModel.StructureType == Model.StructureType.SpaceTruss)
			{
				rFlag[4] = 1; NR = NR + 1;
				rFlag[10] = 1; NR = NR + 1;
				rFlag[5] = 1; NR = NR + 1;
				rFlag[11] = 1; NR = NR + 1;
			}
		
			// One-way members release RX at the first end only, and RY and RZ at both ends,
			// wherever the model lets those rotations displace; per-end release settings are not
			// read.
			if(member.OneWayAction != OneWayAction.Normal)
			{
				if(theEngine.theModel.CanMembersDisplace(GlobalDOF.RX))
				{
					rFlag[3] = 1; NR++;
				}
				
				if(theEngine.theModel.CanMembersDisplace(GlobalDOF.RY))
				{
					rFlag[4] = 1; NR++;
					rFlag[10] = 1; NR++;
				}
				
				if(theEngine.theModel.CanMembersDisplace(GlobalDOF.RZ))
				{
					rFlag[5] = 1; NR++;
					rFlag[11] = 1; NR++;
				}
			}
			else
			{
				// Normal members release a DOF only when the model allows that direction and the
				// member end is released in it.
				if(theEngine.theModel.CanMembersDisplace(GlobalDOF.DX) && IsReleased(0, GlobalDOF.DX))
				{
					rFlag[0] = 1; NR = NR + 1;
				}
				
				if(theEngine.theModel.CanMembersDisplace(GlobalDOF.DY) && IsReleased(0, GlobalDOF.DY))
				{
					rFlag[1] = 1; NR = NR + 1;
				}
				
				if(theEngine.theModel.CanMembersDisplace(GlobalDOF.DZ) && IsReleased(0, GlobalDOF.DZ))
				{
					rFlag[2] = 1; NR = NR + 1;
				}
				
				if(theEngine.theModel.CanMembersDisplace(GlobalDOF.RX) && IsReleased(0, GlobalDOF.RX))
				{
					rFlag[3] = 1; NR = NR + 1;
				}
				
				if(theEngine.theModel.CanMembersDisplace(GlobalDOF.RY) && IsReleased(0, GlobalDOF.RY))
				{
					rFlag[4] = 1; NR = NR + 1;
				}
				
				if(theEngine.theModel.CanMembersDisplace(GlobalDOF.RZ) && IsReleased(0, GlobalDOF.RZ))
				{
					rFlag[5] = 1; NR = NR + 1;
				}
				
				if(theEngine.theModel.CanMembersDisplace(GlobalDOF.DX) && IsReleased(1, GlobalDOF.DX))
				{
					rFlag[6] = 1; NR = NR + 1;
				}
				
				if(theEngine.theModel.CanMembersDisplace(GlobalDOF.DY) && IsReleased(1, GlobalDOF.DY))
				{
					rFlag[7] = 1; NR = NR + 1;
				}
				
				if(theEngine.theModel.CanMembersDisplace(GlobalDOF.DZ) && IsReleased(1, GlobalDOF.DZ))
				{
					rFlag[8] = 1; NR = NR + 1;
				}
				
				if(theEngine.theModel.CanMembersDisplace(GlobalDOF.RX) && IsReleased(1, GlobalDOF.RX))
				{
					rFlag[9] = 1; NR = NR + 1;
				}
				
				if(theEngine.theModel.CanMembersDisplace(GlobalDOF.RY) && IsReleased(1, GlobalDOF.RY))
				{
					rFlag[10] = 1; NR = NR + 1;
				}
				
				if(theEngine.theModel.CanMembersDisplace(GlobalDOF.RZ) && IsReleased(1, GlobalDOF.RZ))
				{
					rFlag[11] = 1; NR = NR + 1;
				}
			}

			outsideCount = 0;
			insideCount = 0;
            
			// Example: with only 5 and 11 flagged, slots 0-9 hold 0, 1, 2, 3, 4, 6, 7, 8, 9, 10,
			// slot 11 holds 5 and slot 10 holds 11.
			for(int i = 0; i < NUMPTDATA; i++)
			{
				if(rFlag[i] == 1)
				{
					mReleaseIndex[(11 - outsideCount)] = i;
					outsideCount = outsideCount + 1;
				}
				else
				{
					mReleaseIndex[insideCount] = i;
					insideCount = insideCount + 1;
				}
			}
			// NR counts every flag setting, so the check holds only when no slot was flagged
			// twice.
			Check.ConditionCheck(outsideCount == NR);
			return NR;
		}
		
		/// <summary>
		/// The two bounds are running values shared across members: ordinary members widen them
		/// with their global diagonals, and rigid links and drag struts read them to size
		/// themselves, so their stiffness depends on the members handled before them.
		/// </summary>
		public virtual void CalculateLinearStiffness(ref double maximumStiffnessDiagonal, ref double minimumStiffnessDiagonal)
		{
			double Asy;
			double Asz;
			double areaOfY;
			double areaOfZ;

			if(member.IsARigidLink || member.IsADragStrut)
			{
                // Rigid terms are 100 times the largest diagonal so far, or 100 if it is negative;
                // soft terms are 1/100 of the smallest, floored at 0.001. Example: max 5000 and
                // min 0.02 give 500000 and 0.001.
                double rigidDiag = 100 * maximumStiffnessDiagonal;

                if (rigidDiag < 0)
                {
                    rigidDiag = 100;
                }

                double smallDiag = minimumStiffnessDiagonal / 100;

                if (smallDiag < 0.001)
                {
                    smallDiag = 0.001;
                }

				// Section values are back-solved so EA/L and 12EI/L³ equal the target; with shear
				// areas of 1e20, k[12] reduces to 12EI/L³.
				mAx = rigidDiag * mlength / mEM;

				if(member.IsADragStrut)
				{
					// Drag struts are stiff only axially; bending gives 12EI/L³ = smallDiag, and
					// torsion reuses that inertia as J.
					mIzx = smallDiag * mlength * mlength * mlength / (12 * mEM);
					mIyx = mIzx;
					mJx = mIzx;
				}
				else
				{
					mIzx = rigidDiag * mlength * mlength * mlength / (12 * mEM);
					mIyx = mIzx;
					// For rigid links GJ/L equals rigidDiag.
					mJx = rigidDiag * mlength / mGM;
				}
				
				Asy = 1.0e20;
				Asz = 1.0e20;
				StandardBeamK(Asy, Asz, kLocal);
			}
			else if(member.IsTapered)
			{
				TaperedBeamK(kLocal);
			}
			else
			{
				// A missing or non-positive shear area becomes 1e20, which makes the shear terms
				// vanish.
				areaOfY = 1.0e20;
				areaOfZ = 1.0e20;

				if(member.Shape != null && member.Shape.Vay > 0.0)
				{
					areaOfY = member.Shape.Vay;
				}

				if(member.Shape != null && member.Shape.Vaz > 0.0)
				{
					areaOfZ = member.Shape.Vaz;
				}

				StandardBeamK(areaOfY, areaOfZ, kLocal);
			}
			for(int i = 0; i < 78; i++)
			{
				kGeo[i] = 0.0;
			}

			// This unreleased copy is what CalculateGeometricStiffness adds its terms to before
			// condensing again.
			for(int i = 0; i < 78; i++)
			{
				mKUnreleased[i] = kLocal[i];
			}
			
			// Releases are condensed only without semi-rigid ends; semi-rigid members take
			// ModifyKForSemiRigidEnds instead.
			if(!member.HasSemiRigidEnds)
				ReleasekModification(kLocal, kLocal, mStiffnessPivots, mCondensationFactors);

			// Clears geometric pivots so a difference from an earlier geometric pass does not
			// carry over.
			if(mGeometricStiffnessPivots != null)
			{
				for(int i = 0; i < NUMPTDATA; i++)
				{
					mGeometricStiffnessPivots[i] = 0.0;
				}
			}
			if(member.HasSemiRigidEnds)
				ModifyKForSemiRigidEnds(kLocal, ref kLocal, null);
			
			LocalKToGlobalK(kLocal, K);
			
			// Only ordinary members update the bounds, read at each global diagonal through
			// mDiagLocs after offsets are applied.
			if(!member.IsARigidLink && !member.IsADragStrut)
			{
				OffsetGlobalKMod(K, K);

				for(int i = 0; i < NUMPTDATA; i++)
				{
					maximumStiffnessDiagonal = Math.Max(maximumStiffnessDiagonal, K[mDiagLocs[i]]);
					minimumStiffnessDiagonal = Math.Min(minimumStiffnessDiagonal, K[mDiagLocs[i]]);
				}
			}
		}

		/// <summary>
		/// Needs CalculateLinearStiffness first, since it reads mKUnreleased, kLocal,
		/// mStiffnessPivots and K. Returns false when compression reaches Fy·A in the
		/// direct-analysis branch, or when any global diagonal of K + Kg falls below -100.
		/// </summary>
		public bool CalculateGeometricStiffness(double[] forces)
		{
			// call this with unreleased, axial tensile F1LocalX, %1 = i,2 = j
			// On output, kGeo contains the modified stiffness matrix
			double axialForce;
			double momentYY1;
			double momentZZ1;
			double torqueXX;
			double momentYY2;
			double momentZZ2;

			axialForce = forces[0];
			momentYY1 = forces[3];
			momentZZ1 = forces[4];
			torqueXX = forces[5];
			momentYY2 = forces[10];
			momentZZ2 = forces[11];

			// Reset so other analysis methods leave the section unscaled.
			m_AISCDAM_A_REDUCTION = 1.0;
			m_AISCDAM_I_REDUCTION = 1.0;

			if(StaticAnalysisMethod.AISCDirect == Criteria.AnalysisType)
			{
				double? Fy = null;

				if(member.Material != null)
				{
					Fy = member.Material.SteelFy;
				}

				if(Fy.HasValue)
				{
					double phiFy = Fy.Value * mAx;

					// Compression is -axialForce; at or above Fy·A the method returns at once,
					// leaving kGeo and Kg as they were.
					if(-axialForce >= phiFy)
					{
						return false;
					}

					if(-axialForce >= 0.0)
					{
						double fcrit;
						double R;

						fcrit = 1.0;
						// R is compression over Fy·A, and above 0.5 the factor is 4R(1 - R).
						// Example: Fy = 50 and A = 10 give 500, so 400 compression gives R = 0.8,
						// factor 0.64 and inertia reduction 0.8 × 0.64 = 0.512.
						R = -axialForce / phiFy;

						if(R > 0.5)
						{
							fcrit = 4.0 * R * (1.0 - R);
						}
						m_AISCDAM_I_REDUCTION = 0.8 * fcrit;
						m_AISCDAM_A_REDUCTION = 0.8;

						if(-axialForce < 0.0)
						{
							m_AISCDAM_A_REDUCTION = 1.0;
						}
					}
					else
					{
						// Tension uses 0.8 on both area and inertia.
						m_AISCDAM_A_REDUCTION = 0.8;
						m_AISCDAM_I_REDUCTION = 0.8;
					}
				}
			}
			// The section is scaled only around the StandardBeamkg call and divided back after it,
			// so later calls see the unreduced values.
			mAx = mAx * m_AISCDAM_A_REDUCTION;
			mIyx = mIyx * m_AISCDAM_I_REDUCTION;
			mIzx = mIzx * m_AISCDAM_I_REDUCTION;
			StandardBeamkg(axialForce, momentYY1, momentZZ1, torqueXX, momentYY2, momentZZ2, kGeo);
			mAx = mAx / m_AISCDAM_A_REDUCTION;
			mIyx = mIyx / m_AISCDAM_I_REDUCTION;
			mIzx = mIzx / m_AISCDAM_I_REDUCTION;

			// Geometric terms join the unreleased elastic matrix before condensing, so releases
			// act on the sum; subtracting kLocal then leaves only the increment.
			for(int i = 0; i < 78; i++)
			{
				kGeo[i] = kGeo[i] + mKUnreleased[i];
			}
			
			ReleasekModification(kGeo, kGeo, mGeometricStiffnessPivots, null);
			if(member.HasSemiRigidEnds)
				ModifyKForSemiRigidEnds(kGeo, ref kGeo, null);

			for(int i = 0; i < 78; i++)
			{
				kGeo[i] = kGeo[i] - kLocal[i];
			}

			// The stiffness lost to the reductions is folded into kGeo: entries classed Ax lose (1
			// - area factor)·kLocal, and Iz or Iy entries lose (1 - inertia factor)·kLocal.
			if((m_AISCDAM_A_REDUCTION < 1.0) || (m_AISCDAM_I_REDUCTION < 1.0))
			{
				for(int i = 0; i < 78; i++)
				{
					if(MatrixStiffnessType(i) == StiffnessType.Ax)
					{
						kGeo[i] = kGeo[i] - kLocal[i] * (1.0 - m_AISCDAM_A_REDUCTION);
					}
					else if(MatrixStiffnessType(i) == StiffnessType.Iz || MatrixStiffnessType(i) == StiffnessType.Iy)
					{
						kGeo[i] = kGeo[i] - kLocal[i] * (1.0 - m_AISCDAM_I_REDUCTION);
					}
				}
			}
			// Pivots are stored as the change from the elastic pivots, like kGeo.
			if(mGeometricStiffnessPivots != null && mStiffnessPivots != null)
			{
				for(int i = 0; i < NUMPTDATA; i++)
				{
					mGeometricStiffnessPivots[i] = mGeometricStiffnessPivots[i] - mStiffnessPivots[i];
				}
			}

			LocalKToGlobalK(kGeo, Kg);
			OffsetGlobalKMod(Kg, Kg);

			bool bReturn = true;
			for(int i = 0; i < NUMPTDATA; i++)
			{
				int j = mDiagLocs[i];
				if(K[j] + Kg[j] < -100.0)
					bReturn = false;
			}
			return bReturn;
		}

		/// <summary>
		/// Shear-flexible beam terms, with each bending term carrying 12EI / (12EI + L²GAs) · GAs.
		/// As the shear area grows, k[12] tends to 12EI/L³, k[42] to 4EI/L and k[48] to 2EI/L.
		/// </summary>
		protected void StandardBeamK(double Asy, double Asz, double[] k)
		{
			// This is stiffness with respect to the member coordinate system.
			k[0] = 1.0 / mlength * mAx * mEM;
			k[1] = 0.0;
			k[2] = 0.0;
			k[3] = 0.0;
			k[4] = 0.0;
            k[5] = 0.0;
			k[6] = -1.0 / mlength * mAx * mEM;
			k[7] = 0.0;
			k[8] = 0.0;
			k[9] = 0.0;
			k[10] = 0.0;
			k[11] = 0.0;

			// Row 1 pairs Izx with Asz and couples to rotation 5 (k[16]); row 2 pairs Iyx with Asy
			// and couples to rotation 4 (k[25]).
			k[12] = 12.0 / mlength * mEM * mIzx / (12.0 * mEM * mIzx + mlength * mlength * mGM * Asz) * mGM * Asz;
			k[13] = 0.0;
			k[14] = 0.0;
			k[15] = 0.0;
			k[16] = 6.0 * mEM * mIzx / (12.0 * mEM * mIzx + mlength * mlength * mGM * Asz) * mGM * Asz;
			k[17] = 0.0;
			k[18] = -12.0 / mlength * mEM * mIzx / (12.0 * mEM * mIzx + mlength * mlength * mGM * Asz) * mGM * Asz;
			k[19] = 0.0;
			k[20] = 0.0;
			k[21] = 0.0;
			k[22] = 6.0 * mEM * mIzx / (12.0 * mEM * mIzx + mlength * mlength * mGM * Asz) * mGM * Asz;

			k[23] = 12.0 / mlength * mEM * mIyx / (12.0 * mEM * mIyx + mlength * mlength * mGM * Asy) * mGM * Asy;
			k[24] = 0.0;
			k[25] = -6.0 * mEM * mIyx / (12.0 * mEM * mIyx + mlength * mlength * mGM * Asy) * mGM * Asy;
			k[26] = 0.0;
			k[27] = 0.0;
			k[28] = 0.0;
			k[29] = -12.0 / mlength * mEM * mIyx / (12.0 * mEM * mIyx + mlength * mlength * mGM * Asy) * mGM * Asy;
			k[30] = 0.0;
			k[31] = -6.0 * mEM * mIyx / (12.0 * mEM * mIyx + mlength * mlength * mGM * Asy) * mGM * Asy;
			k[32] = 0.0;

			// Torsion row 3 is GJ/L, with no warping.
			k[33] = 1.0 / mlength * mGM * mJx;
			k[34] = 0.0;
			k[35] = 0.0;
			k[36] = 0.0;
			k[37] = 0.0;
			k[38] = 0.0;
			k[39] = -1.0 / mlength * mGM * mJx;
			k[40] = 0.0;
			k[41] = 0.0;

			k[42] = 4.0 / mlength * (3.0 * mEM * mIyx + mlength * mlength * mGM * Asy) * mEM * mIyx / (12.0 * mEM * mIyx + mlength * mlength * mGM * Asy);
			k[43] = 0.0;
			k[44] = 0.0;
			k[45] = 0.0;
			k[46] = 6.0 * mEM * mIyx / (12.0 * mEM * mIyx + mlength * mlength * mGM * Asy) * mGM * Asy;
			k[47] = 0.0;
			k[48] = 2.0 / mlength * (-6.0 * mEM * mIyx + mlength * mlength * mGM * Asy) * mEM * mIyx / (12.0 * mEM * mIyx + mlength * mlength * mGM * Asy);
			k[49] = 0.0;

			k[50] = 4.0 / mlength * (3.0 * mEM * mIzx + mlength * mlength * mGM * Asz) * mEM * mIzx / (12.0 * mEM * mIzx + mlength * mlength * mGM * Asz);
			k[51] = 0.0;
			k[52] = -6.0 * mEM * mIzx / (12.0 * mEM * mIzx + mlength * mlength * mGM * Asz) * mGM * Asz;
			k[53] = 0.0;
			k[54] = 0.0;
			k[55] = 0.0;
			k[56] = 2.0 / mlength * (-6.0 * mEM * mIzx + mlength * mlength * mGM * Asz) * mEM * mIzx / (12.0 * mEM * mIzx + mlength * mlength * mGM * Asz);
			k[57] = 1.0 / mlength * mAx * mEM;
			k[58] = 0.0;
			k[59] = 0.0;
			k[60] = 0.0;
			k[61] = 0.0;
			k[62] = 0.0;
			k[63] = 12.0 / mlength * mEM * mIzx / (12.0 * mEM * mIzx + mlength * mlength * mGM * Asz) * mGM * Asz;
			k[64] = 0.0;
			k[65] = 0.0;
			k[66] = 0.0;
			k[67] = -6.0 * mEM * mIzx / (12.0 * mEM * mIzx + mlength * mlength * mGM * Asz) * mGM * Asz;
			k[68] = 12.0 / mlength * mEM * mIyx / (12.0 * mEM * mIyx + mlength * mlength * mGM * Asy) * mGM * Asy;
			k[69] = 0.0;
			k[70] = 6.0 * mEM * mIyx / (12.0 * mEM * mIyx + mlength * mlength * mGM * Asy) * mGM * Asy;
			k[71] = 0.0;
			k[72] = 1.0 / mlength * mGM * mJx;
			k[73] = 0.0;
			k[74] = 0.0;
			k[75] = 4.0 / mlength * (3.0 * mEM * mIyx + mlength * mlength * mGM * Asy) * mEM * mIyx / (12.0 * mEM * mIyx + mlength * mlength * mGM * Asy);
			k[76] = 0.0;
			k[77] = 4.0 / mlength * (3.0 * mEM * mIzx + mlength * mlength * mGM * Asz) * mEM * mIzx / (12.0 * mEM * mIzx + mlength * mlength * mGM * Asz);
		}

		/// <summary>
		/// Builds a 14-DOF matrix with warping DOFs at indices 12 and 13 and condenses it into the
		/// 12-DOF packed form.
		/// </summary>
		private void TorsionWarpingBeamK(double[] k, double cw)
		{
			double[] k_14 = new double[105];

			FillTorsionK(k_14, cw);
			WarpingKCondensation(k_14, k);
		}

		/// <summary>
		/// Packed 14x14 upper triangle (105 entries) with diagonals at 0, 14, 27, 39, 50, 60, 69,
		/// 77, 84, 90, 95, 99, 102 and 104; the bending terms here carry no shear correction.
		/// </summary>
		private void FillTorsionK(double[] k_14, double CW)
		{
			double z, z2, z3, Ax, Em, Gm, Izx, Iyx, Jx;

			for(int i = 0; i < 105; i++)
			{
				k_14[i] = 0.0;
			}

			z = mlength;
			z2 = z * z;
			z3 = z * z2;
			Ax = mAx;
			Em = mEM;
			Gm = mGM;
			Izx = mIzx;
			Iyx = mIyx;
			Jx = mJx;

			k_14[0] = 1.0 / z * Ax * Em;
			k_14[6] = -1.0 / z * Ax * Em;
			k_14[14] = 12.0 / z3 * Em * Izx;
			k_14[18] = 6.0 / z2 * Em * Izx;
			k_14[20] = -12.0 / z3 * Em * Izx;
			k_14[24] = 6.0 / z2 * Em * Izx;
			k_14[27] = 12.0 / z3 * Em * Iyx;
			k_14[29] = -6.0 / z2 * Em * Iyx;
			k_14[33] = -12.0 / z3 * Em * Iyx;
			k_14[35] = -6.0 / z2 * Em * Iyx;
			// Torsion diagonal is 1.2GJ/L + 12E·CW/L³; entries 48 and 49 couple row 3 to warping
			// columns 12 and 13.
			k_14[39] = 1.2 / z * Gm * Jx + 12.0 / z3 * Em * CW;
			k_14[45] = -1.2 / z * Gm * Jx - 12.0 / z3 * Em * CW;
			k_14[48] = Gm * Jx / 10.0 + 6.0 / z2 * Em * CW;
			k_14[49] = Gm * Jx / 10.0 + 6.0 / z2 * Em * CW;
			k_14[50] = 4 / z * Em * Iyx;
			k_14[54] = 6 / z2 * Em * Iyx;
			k_14[56] = 2 / z * Em * Iyx;
			k_14[60] = 4 / z * Em * Izx;
			k_14[62] = -6 / z2 * Em * Izx;
			k_14[66] = 2 / z * Em * Izx;
			k_14[69] = 1 / z * Ax * Em;
			k_14[77] = 12.0 / z3 * Em * Izx;
			k_14[81] = -6 / z2 * Em * Izx;
			k_14[84] = 12.0 / z3 * Em * Iyx;
			k_14[86] = 6 / z2 * Em * Iyx;
			k_14[90] = 1.2 / z * Gm * Jx + 12.0 / z3 * Em * CW;
			k_14[93] = -Gm * Jx / 10.0 - 6.0 / z2 * Em * CW;
			k_14[94] = -Gm * Jx / 10.0 - 6.0 / z2 * Em * CW;
			k_14[95] = 4 / z * Em * Iyx;
			k_14[99] = 4 / z * Em * Izx;
			// Warping diagonals are 2L·GJ/15 + 4E·CW/L; entry 103 couples 12 and 13 as -L·GJ/30 +
			// 2E·CW/L.
			k_14[102] = 0.13333333333333333 * z * Gm * Jx + 4 / z * Em * CW;
			k_14[103] = -z * Gm * Jx / 30.0 + 2 / z * Em * CW;
			k_14[104] = 0.13333333333333333 * z * Gm * Jx + 4 / z * Em * CW;
		}

		/// <summary>
		/// Unpacks to a full symmetric array, removes the warping DOF of each free end by Gaussian
		/// elimination on the lower triangle, and repacks the leading 12x12; the warping DOF of a
		/// fixed end is simply left out.
		/// </summary>
		private bool WarpingKCondensation(double[] k_14, double[] k_12)
		{
			Model.Node N1 = member.Node1;
			Model.Node N2 = member.Node2;
			double[,] k_x_14x14 = new double[14, 14];
			int k = 0;

			for(int j = 0; j < 14; j++)
			{
				for(int i = j; i < 14; i++)
				{
					k_x_14x14[i, j] = k_14[k];
					k_x_14x14[j, i] = k_14[k];
					k = k + 1;
				}
			}
			int LOOP1 = 1;
			int[] LOCA = new int[]{0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13};

			Check.NullCheck(N1);
			Check.NullCheck(N2);
            
			if(N1.IsWarpingFixed || N2.IsWarpingFixed)
			{
				// Both ends fixed: the leading 12x12 is copied out, leaving mFactors and mKRec as
				// they were.
				if(N1.IsWarpingFixed && N2.IsWarpingFixed)
				{
					k = 0;
					for(int i = 0; i < 12; i++)
					{
						for(int j = i; j < 12; j++)
						{
							k_x_14x14[i, j] = k_x_14x14[j, i];
							k_12[k] = k_x_14x14[j, i];
							k = k + 1;
						}
					}
					return true;
				}
				else if(!N1.IsWarpingFixed)
				{
					// Only N2 fixed: the swap makes index 12 the eliminated one; with only N1
					// fixed, index 13 is eliminated.
					LOCA[12] = 13;
					LOCA[13] = 12;
				}
			}
			else
			{
				// Neither end fixed: two passes remove index 13, then 12.
				LOOP1 = 2;
			}

			mFactors = new double[LOOP1 * 14];
			k = 0;

			for(int j = 0; j < LOOP1; j++)
			{
				int m = 13 - j;

				// Row m is eliminated from each lower row n, updating only columns up to LOCA[n],
				// since only the lower triangle is read back.
				for(int n = 0; n < 13 - j; n++)
				{
					// A zero pivot fails the check and returns false before k_12 is written.
					if(DoubleUtility.IsZero(k_x_14x14[LOCA[m], LOCA[m]]))
					{
						Check.ConditionCheck(false);
						return false;
					}
					double fac = k_x_14x14[LOCA[m], LOCA[n]] / k_x_14x14[LOCA[m], LOCA[m]];
					mFactors[k] = fac;
					k = k + 1;

					for(int i = 0; i <= LOCA[n]; i++)
					{
						k_x_14x14[LOCA[n], i] = k_x_14x14[LOCA[n], i] - fac * k_x_14x14[LOCA[m], i];
					}
				}
			}

			k = 0;

			// Repacks the first 12 rows row by row, the layout kLocal uses.
			for(int j = 0; j < NUMPTDATA; j++)
			{
				for(int i = j; i < NUMPTDATA; i++)
				{
					k_x_14x14[j, i] = k_x_14x14[i, j];
					k_12[k] = k_x_14x14[i, j];
					k = k + 1;
				}
			}
			// Keeps each eliminated DOF's row after elimination, 14 values each, the first
			// eliminated first.
			mKRec = new double[LOOP1 * 14];

			for(int i = 0; i < LOOP1; i++)
			{
				for(int j = 0; j < 14; j++)
				{
					mKRec[i * 14 + j] = k_x_14x14[LOCA[13 - i], j];
				}
			}
			return true;
		}

		/// <summary>
		/// One-way members are judged by du[6] - du[0]: tension-only drops out when it is negative,
		/// compression-only when positive. Zero keeps either active, and normal members are always
		/// active.
		/// </summary>
		public bool IsActive(double[] rDisp)
		{
			double[] du = new double[12];
			double delta;

			if(member.OneWayAction == OneWayAction.Normal)
				return true;

			CalculateLocalDisp(rDisp, du);
			delta = du[6] - du[0];
			if(member.OneWayAction == OneWayAction.TensionOnly && delta < 0.0)
			{
				return false;
			}

			if(member.OneWayAction == OneWayAction.CompressionOnly && delta > 0.0)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// 3x3 transformation filled by M.TransformationMatrix in the constructor.
		/// </summary>
		private double[,] mt;
		private double[] mf;
		/// <summary>
		/// Local DOF order with kept DOFs first and released ones at the tail.
		/// </summary>
		private int[] mReleaseIndex;
		private double[] mGeometricStiffnessPivots;
		private double[] mOriginalF;
		private double[] mLambda;
		private int mReleaseCount;
		protected Model.Member member;
		/// <summary>
		/// Local stiffness after release condensation or semi-rigid correction.
		/// </summary>
		protected double[] kLocal;
		/// <summary>
		/// Local geometric increment, measured from kLocal.
		/// </summary>
		protected double[] kGeo;
		protected int mUseCount;
		protected double[] mStiffnessPivots;
		protected double[] mCondensationFactors;
		private double[] mKRec;
		private double[] mFactors;
		/// <summary>
		/// Warping constant from the shape; null without a shape.
		/// </summary>
		private double? mCw;
		private double mRho;
		protected double mlength;
		protected double mAx;
		protected double mEM;
		protected double mGM;
		protected double mNU;
		protected double mJx;
		protected double mIzx;
		protected double mIyx;
		/// <summary>
		/// Twelve DOFs per member, six at each end.
		/// </summary>
		public const int NUMPTDATA = 12;
		private double a3, b3, c3, d3, I1, I2, I3;
		protected double[] mSemiRigidCorrection;
		/// <summary>
		/// End flexibility integrals from SetupFEFconstants: strong axis from AdjIz, weak axis from
		/// AdjIy.
		/// </summary>
		private double[] mFEFC;
		private double[] mFEFCWeak;

		private static double[] weight12 = new double[NUMPTDATA] {
			.2491470458134029, .2491470458134029, .2334925365383535, .2334925365383535,
			.2031674267230660, .2031674267230660, .1600783285433464, .1600783285433464,
			.1069393259953185, .1069393259953185, .0471753363865118, .0471753363865118};
       
		private static double[] locns12 = new double[NUMPTDATA] {
			-.1252334085114693, .1252334085114693, -.3678314989981802, .3678314989981802,
			-.5873179542866174, .5873179542866174, -.7699026741943047, .7699026741943047,
			-.9041172563704749, .9041172563704749, -.9815606342467192, .9815606342467192};

		private bool mbUseLumpedMass;
		/// <summary>
		/// Local stiffness before releases, saved by CalculateLinearStiffness.
		/// </summary>
		private double[] mKUnreleased;
		/// <summary>
		/// Area and inertia factors from the last geometric pass; 1.0 by default.
		/// </summary>
		private double m_AISCDAM_A_REDUCTION;
		private double m_AISCDAM_I_REDUCTION;
	}
}
