/*
 * Drives a four-node plate element used in cross-section shape analysis, leaving the element math
 * to TorsionCalculator with flag 5 for the torsion stage and 7 for the flexural stage. The
 * constructor stores the node X and Y coordinates. CalculateLinearStiffness packs the 4x4
 * stiffness and keeps a load vector in m. CalculateTorsionalLoadVector hands that vector over for
 * the first shape-analysis case or builds one from plate loads and section properties.
 * RecoverStresses runs stages 1 to 5, writes node results to a QuadBuilder and, on one element,
 * stores section properties for later stages.
 */
using IXRARIX.FEA.Model;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using IXRARIX.FEA.Load;
using IXRARIX.FEA.ShapeAnalysis;
using IXRARIX.FEA.Support;


namespace IXRARIX.FEA.Engine
{
    /// <summary>
    /// Plain container of section results: AnalysisTorsionalPlate fills A through It in stage 3 and
    /// the shear areas in stage 5, and reads A, Ix, Iy, Ixy, centroid and shear center for flexural
    /// loads and results.
    /// </summary>
    public class GruttmannSectionProperties
    {
        public double A;
        public double Sy;   // stat moment about Y
        public double Sx;   // stat moment about X
        public double Iy;
        public double Ix;
        public double Ixy;
        public double Iw;
        public double XCentroid;
        public double YCentroid;
        public double XShearCenter;
        public double YShearCenter;
        public double Cm;
        public double It;
        public double ShearAreaX;
        public double ShearAreaY;
    }

	
    public class AnalysisTorsionalPlate : EngineObject
    {
        /// <summary>
        /// m_iel and m_nel are passed unchanged to TorsionCalculator.Shearc; when they are equal,
        /// RecoverStresses also writes section properties into p.
        /// </summary>
        private readonly int m_iel;
        private readonly int m_nel;     
        /// <summary>
        /// GruttmannSectionProperties is a class, so p refers to the project's
        /// CrossSectionProperties object itself and values written here are seen through every
        /// reference to it.
        /// </summary>
        private GruttmannSectionProperties p;
        /// <summary>
        /// Row 0 holds node X and row 1 node Y coordinates, one column per node in the order
        /// pP.Node returns them.
        /// </summary>
        private readonly double[,] m_xx;
        private double mNue;
        Support.TorsionCalculator mTorsionCalculator;

        public AnalysisTorsionalPlate(AnalysisEngine theEngine, Plate pP, int iel, int _nel) :
           base(theEngine)
        {
            Debugging.AssertObject(pP, "plate sent to AnalysisTorsionalPlate");
            Debugging.AssertCondition(pP.Normal.Direction() == VectorDirection.PlusZ, "nodes should be numbered ccw");
            Debugging.AssertCondition(!pP.IsATriangle, "all AnalysisTorsionalPlates should be quads");
            mNodeCount = 4;
            p = theEngine.theProject.CrossSectionProperties;
            m_iel = iel;
            m_nel = _nel;
            mNue = pP.Material.Nu;

            // K holds 10 entries, the upper triangle of the 4x4 stiffness stored row by row; m
            // receives the vector from the stiffness stage, of which only the first four entries
            // are read.
            K = new double[10];
            Kg = null;

            m = new double[10];
            lm = new int[4];
            mDof = 0;

            mTorsionCalculator = new TorsionCalculator();

            m_xx = new double[2, 4];

            Node n1 = null;
            // A missing node copies node 0's coordinates, so with Node(3) null column 3 repeats
            // column 0; if node 0 itself is missing, later missing nodes get zeros.
            for (int j = 0; j < 4; j++)
            {
                Node n = pP.Node(j);
                if (j == 0)
                {
                    n1 = n;
                }
                if (n != null)
                {
                    m_xx[0, j] = n.X;
                    m_xx[1, j] = n.Y;
                }
                else if (n1 != null)
                {
                    m_xx[0, j] = n1.X;
                    m_xx[1, j] = n1.Y;
                }
                else
                {
                    // no nodes in this plate?
                    m_xx[0, j] = 0.0;
                    m_xx[1, j] = 0.0;
                }

            }
        }

        /// <summary>
        /// Runs the flag-5 stage, which fills the 4x4 s and also writes into the inherited m array,
        /// then packs s row by row. Entries (0,0) to (0,3) land in K[0..3], (1,1) in K[4] and (3,3)
        /// in K[9]. It must run before CalculateTorsionalLoadVector for the first shape-analysis
        /// case, which takes its loads from m.
        /// </summary>
        public void CalculateLinearStiffness()
        {
            double[,] s = new double[4, 4];
            CalculateStiffnessMatrix(s, m, m_xx);

            int l = 0;

            for (int j = 0; j < 4; j++)
            {
                for (int i = j; i < 4; i++)
                {

                    Debugging.AssertCondition(l < 10, "count must be less than 10");
                    K[l] = s[j, i];
                    l++;
                }
            }
        }

        public void CalculateTorsionalLoadVector(StaticLoadCase lc, double[] rLoadVector)
        {
            double qx, qy;
            // lci is the 1-based shape-analysis position of lc; only position 1 takes the stored
            // load vector.
            int lci = theEngine.theProject.ShapeAnalysisIndex(lc) + 1;

            if (lci == 1)
            {
                // The four values are moved out of m and m is zeroed, so a second call for the
                // first case returns zeros until the stiffness is computed again.
                for (int i = 0; i < 4; i++)
                {
                    rLoadVector[i] = m[i];
                    m[i] = 0.0;
                }
            }
            else
            {
                Debugging.AssertCondition(lc != null, "load case does not exist");
                // Only the first plate load of the case is used, with its magnitudes 0 and 1 as qx
                // and qy.
                PlateLoad pL = lc.PlateLoads[0];
                Debugging.AssertCondition(pL != null, "plate load does not exist");
                qx = pL.Magnitude(0);    // kip/in^2
                qy = pL.Magnitude(1);    // kip/in^2

                // Centroid coordinates go into the xs and ys parameters and shear-center
                // coordinates into xm and ym; all come from p, so they hold whatever the last
                // stage-3 and stage-5 calls stored.
                CalculateLoadVector(rLoadVector, m_xx, p.A, p.Ix, p.Iy, p.Ixy, p.XCentroid, p.YCentroid, qx, qy, mNue, p.XShearCenter, p.YShearCenter);
            }
        }

        // get th stresses in this plate
        public void RecoverStresses(int callCount, double[] disp, QuadBuilder results)
        {

            // Stage 1 writes St. Venant shear stresses from result columns 0 and 1. Stage 2 runs
            // the torsion stage without storing output. Stage 3 writes the warping function from
            // column 3 and section properties. Stages 4 and 5 run the flexural stage, and only 5
            // writes its shear stresses and shear areas.
            switch (callCount)
            {
                case 1:
                    {
                        double[] xa;
                        double[,] rShearTorsionStress = CalculateTorsionResults(m_iel, m_nel, m_xx, disp, out xa);
						for (int i = 0; i < 4; i++)
							results.Set(AdvResult.StVenantTauXZ, i, rShearTorsionStress[i, 0]);
						for (int i = 0; i < 4; i++)
							results.Set(AdvResult.StVenantTauYZ, i, rShearTorsionStress[i, 1]);
                    }
                    break;
                case 2:
                    {
                        double[] xt;
                        CalculateTorsionResults(m_iel, m_nel, m_xx, disp, out xt);
                        
                    }
                    break;
                case 3:
                    {
                        double[] xt;
                        double[,] rWarpingFunction = CalculateTorsionResults(m_iel, m_nel, m_xx, disp, out xt);
	                    for (int i = 0; i < 4; i++)
		                    results.Set(AdvResult.WarpingFunction, i, rWarpingFunction[i, 3]);

                        // xt is read at fixed positions: 0-6 for area, static and second moments,
                        // 9 and 10 for Cm and It, 11-12 for the shear center and 13-14 for the
                        // centroid.
                        if (m_iel == m_nel)  // calculate section properties
                        {
                            p.A = xt[0];
                            p.Sy = xt[1];
                            p.Sx = xt[2];
                            p.Iy = xt[3];
                            p.Ix = xt[4];
                            p.Ixy = xt[5];
                            p.Iw = xt[6];
                            p.XCentroid = xt[13];
                            p.YCentroid = xt[14];
                            p.XShearCenter = xt[11];
                            p.YShearCenter = xt[12];
                            p.Cm = xt[9];
                            p.It = xt[10];
                        }
                    }
                    break;
                case 4:
                case 5:
                    {
                        // calculate the internal flexural ray   
                        int lcf = 2;
                        // Stages 4 and 5 always take their loads from the second static load case
                        // (index lcf - 1 = 1) and its first plate load.
                        StaticLoadCase slc = theEngine.theProject.StaticLoadCases[lcf - 1];
                        Debugging.AssertCondition(slc != null, "static load case does not exist");
                        PlateLoad pL = slc.PlateLoads[0];
                        Debugging.AssertCondition(pL != null, "plate load does not exist");
                        double qx = pL.Magnitude(0);    // kip/in^2
                        double qy = pL.Magnitude(1);    // kip/in^2


                        double[] xa;
                        // The section properties come from p, so stage 3 on the property-writing
                        // element must already have run for them to be set.
                        double[,] rFlexuralShearStress = CalculateFlexuralResults(m_iel, m_nel, m_xx, disp, p.A, p.Ix, p.Iy, p.Ixy, p.XCentroid, p.YCentroid, qx, qy, mNue , p.XShearCenter, p.YShearCenter, out xa );

                        if (callCount == 5)
                        {
							for (int i = 0; i < 4; i++)
								results.Set(AdvResult.FlexuralShearStressXZ, i, rFlexuralShearStress[i, 0]);
							for (int i = 0; i < 4; i++)
								results.Set(AdvResult.FlexuralShearStressYZ, i, rFlexuralShearStress[i, 1]);
							
							// Shear areas default to A and are scaled by xa[15] or xa[16] only
							// when that factor is positive; xa[15] = 0.8 and A = 10 give
							// ShearAreaX = 8.
							if (m_iel == m_nel)
							{
								// shear area X
								p.ShearAreaX = p.A;
								if (xa[15] > 0)
									p.ShearAreaX = xa[15] * p.A;

								p.ShearAreaY = p.A;
								if (xa[16] > 0)
									p.ShearAreaY = xa[16] * p.A;
							}
						}
                    }
                    break;
                default:
                    Debugging.AssertCondition(false, "bad callCount in AnalysisTorsionalPlate::RecoverStresses");
                    break;
            }
        }

        /// <summary>
        /// Stage 5 needs no section or load data, so every such argument is zero; s receives the
        /// stiffness and m the accompanying vector.
        /// </summary>
        private void CalculateStiffnessMatrix(double[,] s, double[] m, double[,] xx)
        {
            int flag = 5;

            double qx = 0;
            double qy = 0;
            double xs = 0;
            double xm = 0;
            double ym = 0;
            double nue = 0;
            double a = 0;
            double ix = 0;
            double iy = 0;
            double ixy = 0;
            double ys = 0;

            mTorsionCalculator.Shearkf(s, m, s_ix, xx, flag, a, ix, iy, ixy, xs, ys, qx, qy, nue, xm, ym);
        }


        /// <summary>
        /// Stage 7 with real section properties and loads; the local s matrix is filled and then
        /// discarded, and only rLoadVector is kept.
        /// </summary>
        private void CalculateLoadVector(double[] rLoadVector,
                                                  double[,] xx,
                                                  double a,
                                                  double ix,
                                                  double iy,
                                                  double ixy,
                                                  double xs,
                                                  double ys,
                                                  double qx,
                                                  double qy,
                                                  double nue,
                                                  double xm,
                                                  double ym)
        {
            // Load = 7
            int flag = 7;

            double[,] s = new double[4, 4];
            mTorsionCalculator.Shearkf(s, rLoadVector, s_ix, xx, flag, a, ix, iy, ixy, xs, ys, qx, qy, nue, xm, ym);
        }



        /// <summary>
        /// Runs stage 7 through Shearc and returns a new 4x4 result plus a new 19-entry xa array,
        /// whose entries 15 and 16 RecoverStresses uses for the shear areas.
        /// </summary>
        private double[,] CalculateFlexuralResults(int m_iel,
                                                     int m_nel,
                                                     double[,] m_xx,
                                                     double[] disp,
                                                     double a, double ix, double iy, double ixy,
                                                     double xs, double ys, double qx, double qy,
                                                     double nue, double xm, double ym, out double[] xa)
        {
            int flag = 7;

            double[,] rFlexuralShearStress = new double[4, 4];
            xa = new double[19];


            mTorsionCalculator.Shearc(m_iel, m_nel, s_ix, m_xx, disp, flag, xa, a, ix, iy, ixy, xs, ys, qx, qy, nue, xm, ym, rFlexuralShearStress);

            return rFlexuralShearStress;
        }

        /// <summary>
        /// Runs stage 5 through Shearc with zero section and load inputs and returns a new 4x4
        /// result plus a 19-entry array; callers read columns 0, 1 and 3 of the result.
        /// </summary>
        private double[,] CalculateTorsionResults(int m_iel,
                                                   int m_nel,
                                                   double[,] m_xx,
                                                   double[] disp, out double[] xa)
        {
            // called with flag = 5 during prelim stage and for output
            int flag = 5;

            // avoid calculating A for efficiency
            double a = 0;
            double ix = 0;
            double iy = 0;
            double ixy = 0;
            double xs = 0;
            double ys = 0;
            double qx = 0;
            double qy = 0;
            double nue = 0;
            double xm = 0;
            double ym = 0;

            double[,] rShearTorsionStress = new double[4, 4];
            xa = new double[19];

            mTorsionCalculator.Shearc(m_iel, m_nel, s_ix, m_xx, disp, flag, xa, a, ix, iy, ixy, xs, ys, qx, qy, nue, xm, ym, rShearTorsionStress);

            return rShearTorsionStress;
        }



        /// <summary>
        /// A new {1, 2, 3, 4} array is built on each access and passed to every Shearkf and Shearc
        /// call.
        /// </summary>
        private static int[] s_ix
        {
            get
            {
                return new int[] { 1, 2, 3, 4 };
            }
        }

    }
	
}
