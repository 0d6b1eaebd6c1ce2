/*
 * Net punching demand for one factored combination, built from four resultants and fixed at
 * construction. Signed adds the applied load, pile force and bearing, then subtracts the footing
 * weight, and Vu is its magnitude. The controller uses the sign of Signed to pick the tension face
 * and passes Vu on to the capacity checks.
 */
using IXRARIX.Data.Load;
using System;
using IXRARIX.Core.Utility;

namespace IXRARIX.Design.Plates.Concrete.SlabDesign.Punching
{
    public class PunchingDemand
    {
        private readonly double m_fAppliedLoadResultant;
        private readonly double m_fPileForceResultant;
        private readonly double m_fBearingResultant;
        private readonly double m_fFootingWeight;
        private readonly FactoredCombinationInfo m_rInfo;

        /// <summary>
        /// Both values are computed on every read. For example, applied 100, pile 0, bearing -30
        /// and footing 10 give Signed = 60 and Vu = 60, while applied -50, bearing 20 and footing 5
        /// give Signed = -35 and Vu = 35.
        /// </summary>
        public double Vu => Math.Abs(Signed);
        public double Signed => AppliedLoadResultant + PileForceResultant + BearingResultant - FootingWeight;

        public double AppliedLoadResultant => m_fAppliedLoadResultant;

        public double PileForceResultant => m_fPileForceResultant;

        public double BearingResultant => m_fBearingResultant;

        public double FootingWeight => m_fFootingWeight;

        public FactoredCombinationInfo Info => m_rInfo;


        public PunchingDemand(
            double appliedLoad,
            double pileForce,
            double bearing,
            double footingwt,
            FactoredCombinationInfo info)
        {

            m_fAppliedLoadResultant = appliedLoad;
            m_fPileForceResultant = pileForce;
            m_fBearingResultant = bearing;
            m_fFootingWeight = footingwt;
            m_rInfo = info;
        }
    }
}
