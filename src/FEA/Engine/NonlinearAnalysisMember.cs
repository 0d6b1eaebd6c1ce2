/*
 * Extends a frame member with a nonlinear end-connection path. CalculateNonlinearStiffness
 * rebuilds the local stiffness when the member has nonlinear semi-rigid ends. With semi-rigid ends
 * it also steps the end forces through 200 increments of a correction matrix, adds fixed-end
 * forces scaled by mLoadFactor, and stores the result in global axes. CalculateInternalForceVector
 * reuses that routine. RecoverStresses replays the displacement in 500 steps of 0.2%, recomputing
 * stiffness at each step and summing the base-class results.
 */
using System.Collections.Generic;
using IXRARIX.FEA.Model;
using IXRARIX.Core.Utility;
using IXRARIX.FEA.Load;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.FEA.ShapeAnalysis;

namespace IXRARIX.FEA.Engine
{
    public class NonlinearAnalysisMember : AnalysisMember
    {
        readonly StaticLoadCase mLoadCase;
        /// <summary>
        /// Multiplier on the load case's fixed-end forces; set by the constructor and overwritten
        /// by RecoverStresses, which leaves it at the last step's fraction 0.002 * 500.
        /// </summary>
        double mLoadFactor;
        /// <summary>
        /// 12 end forces in global axes, updated only on the semi-rigid path of
        /// CalculateNonlinearStiffness.
        /// </summary>
        double[] mInternalForceVector;
        
        // take the node locations from the member
        public NonlinearAnalysisMember(Member m, StaticLoadCase lc, double loadFactor, AnalysisEngine engine)
            : base(engine,  m)
        {
            mLoadCase = lc;
            mLoadFactor = loadFactor;
            mInternalForceVector = new double[12];
        }


        public bool CalculateNonlinearStiffness(double[] endDisp, double[,] globalKReturn = null)
        {

            // kGeo and Kg are cleared on every call, even when the member has no nonlinear
            // semi-rigid ends and the method returns false.
            for (int i = 0; i < 78; i++)
            {
                kGeo[i] = 0.0;
                Kg[i] = 0.0;
            }

            if (member.HasNonlinearSemiRigidEnds)
            {
                if (member.IsTapered)
                {
                    TaperedBeamK(kLocal);
                }
                else
                {
                    // A Vay or Vaz value of zero or less is replaced by 1e20, so StandardBeamK
                    // never receives a nonpositive value.
                    double raz = member.Shape.Vay;	//Stiffness aZ !!!!If connection with A exists
                    if (raz <= 0.0) raz = 1e20;
                    double rbz = member.Shape.Vaz;	//Stiffness aZ !!!!If connection with B exists	
                    if (rbz <= 0.0) rbz = 1e20;

                    StandardBeamK(raz, rbz, kLocal);
                }
                // performed every iteration of the SemiRigid model...

                if (!member.HasSemiRigidEnds)
                {
                    // Members without HasSemiRigidEnds take the release modification instead of
                    // the force iteration below.
                    ReleasekModification(kLocal, kLocal, mStiffnessPivots, mCondensationFactors);
                }
                if (member.HasSemiRigidEnds)
                {   // conditionally modifies for the release of the end forces

                    double[] srforces = new double[12];
                    double[] endDispLocal = new double[12];
                    double[] fef = new double[12];

                    // endDispLocal receives endDisp expressed in member axes; fef stays zero when
                    // there is no load case.
                    GlobalFEFtolocalFEF(endDisp, endDispLocal);

                    if (mLoadCase != null)
                    {
                        CalculateElementFEF(fef);
                    }
                    else
                    {
                        for (int i = 0; i < 12; i++)
                            fef[i] = 0.0;
                    }

                    // On failure the local and global stiffness and the internal forces are all
                    // zeroed before false is returned, so no partial state remains.
                    if (!CalculateSemiRigidEndForces(kLocal, endDispLocal, fef, srforces))
                    {
                        // can't find the internal forces?
                        for (int i = 0; i < 78; i++)
                            kLocal[i] = K[i] = 0.0;
                        for (int i = 0; i < 12; i++)
                            mInternalForceVector[i] = 0;
                        return false;
                    }

                    // add to internal forces (they are from the above call)
                    ModifyKForSemiRigidEnds(kLocal, ref kLocal, srforces);

                    // member end forces
                    for (int i = 0; i < 12; i++)
                        srforces[i] += fef[i];

                    // The end forces are the connection forces plus the factored fixed-end forces,
                    // converted back to global axes.
                    LocalFEFtoGlobalFEF(mInternalForceVector, srforces);
                }
                
                // K is converted to global axes and modified in place by OffsetGlobalKMod;
                // globalKReturn, when given, receives its 12x12 form.
                LocalKToGlobalK(kLocal, K);

                OffsetGlobalKMod(K, K);
                
                if (globalKReturn != null)
                {
                    UncondenseK(K, ref globalKReturn);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reruns the whole stiffness routine, so stiffness and internal forces are recomputed
        /// together; members lacking nonlinear semi-rigid ends get false without any work.
        /// </summary>
        public bool CalculateInternalForceVector(double[] endDisp)
        {
            if (member.HasNonlinearSemiRigidEnds)
            {
                return CalculateNonlinearStiffness(endDisp);
            }
            return false;
        }

        
        /// <summary>
        /// Returns the field itself, so the caller sees later updates.
        /// </summary>
        public double[] InternalForceVector()
        {
            return mInternalForceVector;
        }

        /// <summary>
        /// Does nothing for members without nonlinear semi-rigid ends. Otherwise s, of 12 *
        /// numRsltPts entries, is cleared and rebuilt as the sum of 500 base results. Each result
        /// is for a 0.2% slice of disp and is taken after stiffness and end forces are recomputed
        /// at the cumulative fraction; step i = 249 recomputes at 50% of disp and load.
        /// </summary>
        public override void RecoverStresses(int numRsltPts, double[] disp,
                                    double[] s,
                                    List<MemberLoad> loads,
                                    double scale, bool includeGeoK)
        {
            if (member.HasNonlinearSemiRigidEnds)
            {
                // simple - trying to see the stress after 0.2%
                for (int i = 0; i < 12 * numRsltPts; i++)
                {
                    s[i] = 0;
                }

                double scale1 = .002;

                double[] disp1 = new double[12];

                for (int j = 0; j < 12; j++)
                {
                    disp1[j] = disp[j] * scale1;
                }

                double[] s2 = new double[12 * numRsltPts];

                for (int i = 0; i < 500; i++)
                {

                    double[] disp2 = new double[12];

                    for (int j = 0; j < 12; j++)
                    {
                        // disp2 and mLoadFactor reach 100% of disp and load on the last step, i =
                        // 499.
                        disp2[j] = disp[j] * scale1 * (i + 1);
                    }

                    mLoadFactor = scale1 * (i + 1);

                    CalculateNonlinearStiffness(disp2);
                    // The base call always receives the same increment disp1 and scale1; what
                    // changes between steps is the state CalculateNonlinearStiffness left behind.
                    base.RecoverStresses(numRsltPts, disp1, s2, loads, scale1, includeGeoK);

                    for (int j = 0; j < 12 * numRsltPts; j++)
                    {
                        s[j] = s[j] + s2[j];
                    }
                }
            }
        }

        /// <summary>
        /// Builds the total force change deltaF from -fef combined by MultiplyKD with k and d, then
        /// applies it in 200 equal parts, so a deltaF entry of 10 is fed in as 0.05 per step.
        /// Before each part, SetupSemiRigidEndMatrix refreshes mSemiRigidCorrection for the forces
        /// reached so far, and f grows by that matrix times the part.
        /// </summary>
        bool CalculateSemiRigidEndForces(double[] k, double[] d, double[] fef, double[] f)
        {
            for (int i = 0; i < 12; i++)
                f[i] = 0;

            // set up constant change in force vectors:
            double[] deltaF = new double[12];
            bool[] converging = new bool[12];
            for (int i = 0; i < 12; i++)
            {
                deltaF[i] = -fef[i];
                converging[i] = false;
            }

            MultiplyKD(d, k, ref deltaF, 1.0);

            //Newton iterative function to calculate the end slips
            for (int i = 0; i < 12; i++)
            {
                f[i] = 0;
            }

            double[] deltaFp = new double[12];

            for (int i = 0; i < 12; i++)
            {
                deltaFp[i] = deltaF[i] / 200.0;
            }

            for (int i = 0; i < 200; i++)
            {

                SetupSemiRigidEndMatrix(k, f, null);

                double[] dtemp = new double[12];
                for (int l = 0; l < 12; l++)
                {
                    double t = 0;
                    for (int j = 0; j < 12; j++)
                    {
                        // Row l, column j of the 12x12 correction matrix sits at index j + l * 12.
                        t += mSemiRigidCorrection[j + l * 12] * deltaFp[j];
                    }
                    dtemp[l] = t;
                }

                for (int l = 0; l < 12; l++)
                {
                    f[l] += dtemp[l];
                }


            }

            return true;
        }

        /// <summary>
        /// Sums the fixed-end forces of this load case's member loads whose Member is this exact
        /// member object, each scaled by mLoadFactor; returns zeros when there is no load case or
        /// the factor is zero.
        /// </summary>
        private void CalculateElementFEF(double[] fef)
        {
            for (int i = 0; i < 12; i++)
                fef[i] = 0;

            if (mLoadCase == null || DoubleUtility.IsZero(mLoadFactor)) return;


            if (mLoadCase == null) return;

            foreach (MemberLoad mload in mLoadCase.MemberLoads)
            {
                if (ReferenceEquals(mload.Member, member))
                {
                    double[] action = CalculateFEF(mload, false);
                    for (int i = 0; i < 12; i++)
                        fef[i] += action[i] * mLoadFactor;
                }
            }
        }

    }
}
