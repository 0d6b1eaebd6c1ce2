/*
 * Models a two-node cable element whose end forces and stiffness come from a Newton iteration on
 * the elastic catenary equations. The public calculations all go through SetupCableParameters. It
 * adds the 12-entry end displacements to the node coordinates and solves for the end-1 force
 * components that make the catenary span match the deformed chord. It returns end forces plus a
 * 3x3 stiffness. CalculateInternalForceVector and CalculateNonlinearStiffness spread those results
 * into a 12-entry vector and a packed 78-entry matrix. RecoverStresses and RecoverDisplacements
 * fill the tension and shape slots of a result array holding 12 doubles per point.
 */
using System;
using IXRARIX.FEA.Model;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;

namespace IXRARIX.FEA.Engine
{
    /// <summary>
    /// Area, modulus and mass density are copied into fields by the constructor, while
    /// Material.Gamma and CatenaryLength are read from the cable on every solve, so changes to
    /// those two take effect on the next call.
    /// </summary>
    public class AnalysisCable : EngineObject
    {
        /// <summary>
        /// Counter exposed through UsageCount; it starts at zero and is changed only through that
        /// property.
        /// </summary>
        private int mUseCount;
        private Cable cable;
        /// <summary>
        /// Extra weight per unit length added to Area * Gamma in every weight calculation here; the
        /// constructor sets it to zero and nothing in this class changes it.
        /// </summary>
        private double m_addedCableWeight;
        /// <summary>
        /// Output of CalculateInternalForceVector, six values per end; the InternalForceVector
        /// property returns this same array, so callers see later updates.
        /// </summary>
        private double[] m_internalForceVector;

        /// <summary>
        /// Filled by Cable.TransformationMatrix in the constructor; SetupCableTransformation can
        /// overwrite it with a rotation about the vertical Y axis.
        /// </summary>
        private double[,] m_t = new double[3, 3]; // transform

        private double m_Ax; 
        private double m_EM; // classic nonlinear cable parameters
        private double m_rho;

        /// <summary>
        /// Doubles per node in the end-displacement and force vectors, and per point in the result
        /// arrays: slots 0-5 of each point belong to RecoverStresses and slots 6-11 to
        /// RecoverDisplacements.
        /// </summary>
        public const int NUMPTDATA = 12;

        // take the node locations from the member
        public AnalysisCable(AnalysisEngine theEngine, Cable c)
            : base(theEngine)
        {
            m_internalForceVector = new double[NUMPTDATA];
            cable = c;
            mUseCount = 0;
            // 78 is 12 * 13 / 2, the size of the upper triangle of a 12x12 symmetric matrix stored
            // row by row, the layout UncondenseK reads.
            Kg = new double[78];
            K = new double[78];
            m = new double[78];

            lm = new int[NUMPTDATA];

            for (int i = 0; i < NUMPTDATA; i++)
                m_internalForceVector[i] = 0.0;

            for (int i = 0; i < 78; i++)
                K[i] = 0.0;
            
            mNodeCount = 2;

            m_addedCableWeight = 0.0;

            m_Ax = cable.Area;      // sqin   
            m_EM = cable.Material.E;    // kip/in^2
            m_rho = cable.Material.Gamma / 386.4d;  // mass density    

            // Only SpaceFrame and SpaceTruss structures pass true to TransformationMatrix; every
            // other StructureType passes false.
            bool IS3D = (theEngine.theModel.StructureType == IXRARIX.FEA.Model.StructureType.SpaceFrame || theEngine.theModel.StructureType == IXRARIX.FEA.Model.StructureType.SpaceTruss);
            
            c.TransformationMatrix(ref m_t, IS3D);
        }

        public int UsageCount
        {
            get
            {
                return mUseCount;
            }
            set
            {
                mUseCount = value;
            }
        }

        public double[] InternalForceVector
        {
            get
            {
                return m_internalForceVector;
            }
        }

        // gets the local disp for this cable
        public void CalculateLocalDisp(double[] rDisp, double[] localDisp)
        {
            // not used for cables
        }       


        public void SetupCableMass()
        {
        }


        // stress in a catenary cable 
        // varies along the length
        // solves for the tension in the cable for given end displacements
        // divides the cable into numRsltPts and calculates the tension at each pt 

        public void RecoverStresses(int numRsltPts, double[] endDisp,double[] s,double scale,out double stretch)
        {
            Debugging.AssertCondition(numRsltPts > 1, "the nmber of result points must be greater than 1");
            Debugging.AssertCondition(endDisp != null, "displacement does not exist");
            Debugging.AssertCondition(s != null, "s is empty");
            
            stretch = 0.0;
            // The asserts only report; this check still returns with stretch zero and s untouched,
            // for example when numRsltPts is 1, which would make the point fraction i /
            // (numRsltPts - 1) a division by zero.
            if (!(numRsltPts > 1 && endDisp != null && s !=null))
                return;   
            
            double[,] localKReturn = null;
            double[] endForces = null;

            s[0] = 0.0;
            
            // When the catenary solve does not converge, slots 0-5 of each point are zeroed and
            // stretch stays zero; slots 6-11 are left as they were.
            if (!SetupCableParameters(endDisp, out localKReturn, out endForces))
            {
                // no cable stress?
                for (int i = 0; i < numRsltPts; i++)
                {
                    s[i * NUMPTDATA] = 0.0;
                    s[i * NUMPTDATA + 1] = 0.0;
                    s[i * NUMPTDATA + 2] = 0.0;
                    s[i * NUMPTDATA + 3] = 0.0;
                    s[i * NUMPTDATA + 4] = 0.0;
                    s[i * NUMPTDATA + 5] = 0.0;
                }
                return;
            }

            // fraction along the cable, get the x, y, z from the displacements, 
            // get the tension at that fraction
            double wLinear = m_Ax * cable.Material.Gamma + m_addedCableWeight;
            // endForces[0] and endForces[2] are the global X and Z components at end 1, so Hmag is
            // the horizontal tension, which stays the same along a cable loaded only by vertical
            // weight.
            double Hmag = Math.Sqrt(endForces[0] * endForces[0] + endForces[2] * endForces[2]);
            // For CatenaryLength 100 and 3 points ds is 33.33, and each point adds w * ds / (A *
            // E) to stretch.
            double ds = cable.CatenaryLength / numRsltPts;

            for (int i = 0; i < numRsltPts; i++)
            {
                // For numRsltPts = 3 the fractions are 0, 0.5 and 1, so the first and last points
                // sit at the two ends.
                double sloc = i / ((double)(numRsltPts - 1)); // the fraction along the cable

                // e is the vertical force at this point: the weight of cable between end 1 and the
                // point minus the end-1 vertical component endForces[1]; at sloc 0 it is just
                // -endForces[1].
                double e = wLinear * sloc * cable.CatenaryLength - endForces[1];

                // The tension combines the vertical and horizontal parts; e = 3 and Hmag = 4 give
                // w = 5.
                double w = Math.Sqrt(e * e + Hmag * Hmag);

                stretch += w * ds / m_Ax / m_EM;

                // Slot 0 of each 12-slot point record holds the tension, and slots 1-5 are
                // cleared.
                s[i * NUMPTDATA] = w;
                s[i * NUMPTDATA + 1] = 0;
                s[i * NUMPTDATA + 2] = 0;
                s[i * NUMPTDATA + 3] = 0;
                s[i * NUMPTDATA + 4] = 0;
                s[i * NUMPTDATA + 5] = 0;

            }
        }

        // performs the reverse operation from RecoverStresses()
        // here we try to figure out the displacement from a stress
        public void RecoverDisplacements(double[] endDisp, int numRsltPts, double[] s, double stretch )
        {

            // The largest absolute end displacement decides whether any work is done; below 1e-20
            // the method returns and leaves s untouched, so an undisplaced cable keeps whatever
            // slots 6-11 held before.
            double aEndDisp = 0.0;
            for (int i = 0; i < NUMPTDATA; i++)
            {
                aEndDisp = Math.Max(aEndDisp, Math.Abs(endDisp[i]));
            }
            
            if (aEndDisp < 1e-20)
                return;
            
            double[,] localKReturn = null;
            double[] endForces = null;

            
            
            // On a failed catenary solve only slots 6-11 of each point are zeroed, matching how
            // RecoverStresses clears slots 0-5.
            if (!SetupCableParameters(endDisp, out localKReturn, out endForces))
            {
                // no cable stress?
                for (int i = 0; i < numRsltPts; i++)
                {
                    s[i * NUMPTDATA + 6] = 0.0;
                    s[i * NUMPTDATA + 7] = 0.0;
                    s[i * NUMPTDATA + 8] = 0.0;
                    s[i * NUMPTDATA + 9] = 0.0;
                    s[i * NUMPTDATA + 10] = 0.0;
                    s[i * NUMPTDATA + 11] = 0.0;
                }
                
                return;
            }



            Debugging.AssertCondition(cable.Node1 != null, "node 1 does not exist" );
          
            // Node 1 moves by endDisp[0..2] and node 2 by endDisp[6..8], the same indexing
            // setupCableParameters uses.
            double cx1 = cable.Node1.X + endDisp[0];
            double cy1 = cable.Node1.Y + endDisp[1];
            double cz1 = cable.Node1.Z + endDisp[2];

            Debugging.AssertCondition(cable.Node2 != null, "node 2 does not exist");

            double cx2 = cable.Node2.X + endDisp[6];
            double cy2 = cable.Node2.Y + endDisp[7];
            double cz2 = cable.Node2.Z + endDisp[8];



            // The deformed curve uses the displaced ends and an unstretched length grown by
            // stretch, such as the value RecoverStresses returns through its out parameter;
            // startInput uses the undisplaced nodes and the plain CatenaryLength.
            CatenaryLength.Input cableInput =
                new CatenaryLength.Input
                        (new Point3D(cx1, cy1, cz1),
                                        new Point3D(cx2, cy2, cz2),
                                        cable.CatenaryLength + stretch, m_EM, cable.Material.Gamma, m_Ax);

            CatenaryLength.Input startInput = new CatenaryLength.Input(cable.Node1, cable.Node2, cable.CatenaryLength, m_EM, cable.Material.Gamma, m_Ax);



            // Both Results objects are passed by ref to every CatenaryLocation call in the loop,
            // so each curve's Results object persists from one point to the next.
            CatenaryLength.Results newton = null;
            CatenaryLength.Results startNewton = null;
            for (int i = 0; i < numRsltPts; i++)
            {
                double sl = i / ((double)(numRsltPts - 1)); // the fraction along the cable

                double x1, y1, x2, y2;
                Point3D pLoc = CatenaryLength.CatenaryLocation(startInput, sl, ref startNewton, out x1, out x2);  // undeformed
                Point3D dLoc = CatenaryLength.CatenaryLocation(cableInput, sl, ref newton, out y1, out y2);        // deformed

                double xx2 = dLoc.X - pLoc.X;
                double yy2 = dLoc.Y - pLoc.Y;
                double zz2 = dLoc.Z - pLoc.Z;

                double xx1 = y1 - x1;
                double yy1 = y2 - x2;

                // Slots 9-11 get the change in 3D position of the point from the undeformed to the
                // deformed curve; slots 6 and 7 get the differences of the two extra out values
                // CatenaryLocation returns for each curve, and slot 8 is zero.
                s[i * NUMPTDATA + 9] = xx2;
                s[i * NUMPTDATA + 10] = yy2;
                s[i * NUMPTDATA + 11] = zz2;
                s[i * NUMPTDATA + 6] = xx1;
                s[i * NUMPTDATA + 7] = yy1;
                s[i * NUMPTDATA + 8] = 0;
            }
                

        }

        /// <summary>
        /// Returns false and leaves m_internalForceVector unchanged when the solve fails. On
        /// success end-1 forces go to slots 0-2 and end-2 forces to slots 6-8 in global X, Y, Z
        /// order, and the solver supplies nothing for slots 3-5 and 9-11, which are zeroed.
        /// </summary>
        public bool CalculateInternalForceVector(double[] endDisp)
        {
            double[,] localK = null;
            double[] endForces = null;
 
            if (!SetupCableParameters(endDisp, out localK, out endForces))
            {
                return false;
            }
            m_internalForceVector[0] = endForces[0];
            m_internalForceVector[1] = endForces[1];
            m_internalForceVector[2] = endForces[2];
            m_internalForceVector[3] = 0.0;
            m_internalForceVector[4] = 0.0;
            m_internalForceVector[5] = 0.0;
            m_internalForceVector[6] = endForces[3];
            m_internalForceVector[7] = endForces[4];
            m_internalForceVector[8] = endForces[5];
            m_internalForceVector[9] = 0.0;
            m_internalForceVector[10] = 0.0;
            m_internalForceVector[11] = 0.0;

            return true;
        }

        /// <summary>
        /// Returns false with K untouched when the solve fails. Otherwise the two diagonal 3x3 end
        /// blocks of K get -Kt and the end-1/end-2 coupling block gets +Kt, only rows and columns
        /// 0-2 and 6-8 are nonzero, and globalKReturn, when given, receives the full 12x12 form.
        /// </summary>
        public bool CalculateNonlinearStiffness(double[] rDisp, double[,] globalKReturn = null)
        {
            double[,] Kt;    // locally cond
            double[] endForces;    // locally cond

            if (!SetupCableParameters(rDisp, out Kt, out endForces))
            {
                return false;
            }


           // Only 21 entries are written below, so the other 57 must be cleared rather than keep
           // values from an earlier call.
           for (int i = 0; i < 78; i++)
                K[i] = 0.0;

            // Kt is symmetric 3x3
            double Kxx = Kt[0, 0];
            double Kxy = Kt[0, 1];
            double Kxz = Kt[0, 2];
            double Kyy = Kt[1, 1];
            double Kyz = Kt[1, 2];
            double Kzz = Kt[2, 2];

            // Row r of the packed array starts after 12 + 11 + ... entries, and entry (r, c) sits
            // c - r past that start: row 1 starts at 12 so K[17] is (1,6), row 2 at 23 so K[27] is
            // (2,6), row 6 at 57 and row 8 at 68.
            K[00] = -Kxx;
            K[01] = -Kxy;
            K[02] = -Kxz;
            K[06] = Kxx;
            K[07] = Kxy;
            K[08] = Kxz;
            K[12] = -Kyy; 
            K[13] = -Kyz;
            K[17] = Kxy;
            K[18] = Kyy;
            K[19] = Kyz;
            K[23] = -Kzz;
            K[27] = Kxz;
            K[28] = Kyz;
            K[29] = Kzz;
            K[57] = -Kxx;
            K[58] = -Kxy;
            K[59] = -Kxz;
            K[63] = -Kyy;
            K[64] = -Kyz;
            K[68] = -Kzz;
             
            if (globalKReturn != null)
            {
                UncondenseK(K, ref globalKReturn);
            }

            return true;
        }



        /// <summary>
        /// Walks the packed array in the same row-by-row upper-triangle order and writes each value
        /// to both (j,i) and (i,j). kfull must already be at least 12x12 and K must hold 78
        /// entries, since l reaches 77 at (11,11).
        /// </summary>
        protected void UncondenseK(double[] K, ref double[,] kfull)
        {
            int j, i;
            int l = 0;

            for (j = 0; j < 12; j++)
            { // row
                for (i = j; i < 12; i++)
                { // col
                    kfull[j, i] = K[l];
                    kfull[i, j] = K[l]; // is symmetric
                    l++;
                }
            }
        }


        // https://github.com/OpenSees/OpenSees/blob/master/SRC/element/truss/CatenaryCable.cpp
        // might refer here for the newton iteration
        // goes through all iterations after each load step
        private bool SetupCableParameters(double[] endDisp, out double[,] Kt, out double[] endForces)
        {
            // Settles the solver limits: a span mismatch within 1e-5 by either measure ends the
            // iteration, and 1000 Newton steps without that is a failure.
            double ACCEPTABLE_DELTA = 1e-5; // tolerance in newtons
            int MAXIMUM_ITERATIONS = 1000;
            double ACCEPTABLE_ABS_VALUE = 1e-5; // tolerance on difference between applied tensile loads and calculated forces

            return setupCableParameters(endDisp, out Kt, out endForces, ACCEPTABLE_DELTA, MAXIMUM_ITERATIONS, ACCEPTABLE_ABS_VALUE);

        }
        /// <summary>
        /// Builds a rotation about the vertical Y axis from the horizontal (x, z) projection of the
        /// chord. Ends differing by x = 3 and z = 4 give cos 0.6 and sin 0.8. When the ends are
        /// vertically aligned, cos and sin stay zero and only m_t[1,1] = 1 is set.
        /// </summary>
        private void SetupCableTransformation(double x1, double y1, double z1, double x2, double y2, double z2)
        {
            double xl = x2 - x1;
            double yl = y2 - y1;
            double zl = z2 - z1;

            double als = Math.Sqrt(xl * xl + zl * zl); // horizontal length

            double cos = 0.0;
            double sin = 0.0;
            if (als > 0)
            {
                double a = Math.Atan2(zl, xl);
                cos = Math.Cos(a);
                sin = Math.Sin(a);
            }
            m_t[0, 0] = cos;
            m_t[0, 1] = 0;
            m_t[0, 2] = sin;
            m_t[1, 0] = 0;
            m_t[1, 1] = 1.0;
            m_t[1, 2] = 0.0;
            m_t[2, 0] = -sin;
            m_t[2, 1] = 0;
            m_t[2, 2] = cos;


        }

        /// <summary>
        /// The unknowns cx, cy, cz are the end-1 force components. Each step compares the span
        /// those forces give a cable of unstretched length CatenaryLength and weight wt per length
        /// with the deformed chord. The solver's x, y, z axes are global Z, X, Y with its z
        /// vertical, so zl is matched to lx, xl to ly and yl to lz, and results are reordered on
        /// exit. Returns false with Kt and endForces null after MAXIMUM_ITERATIONS steps or on a
        /// zero determinant.
        /// </summary>
        private bool setupCableParameters(double[] endDisp,
            out double[,] Kt, out double[] endForces,
            double ACCEPTABLE_DELTA, int MAXIMUM_ITERATIONS, double ACCEPTABLE_ABS_VALUE)
        {

            Debugging.AssertCondition(cable.Node1 != null, "node 1 does not exist");

            double cx1 = cable.Node1.X + endDisp[0];
            double cy1 = cable.Node1.Y + endDisp[1];
            double cz1 = cable.Node1.Z + endDisp[2];

            Debugging.AssertCondition(cable.Node2 != null, "node 2 does not exist");

            double cx2 = cable.Node2.X + endDisp[6];
            double cy2 = cable.Node2.Y + endDisp[7];
            double cz2 = cable.Node2.Z + endDisp[8];

            double xl = cx2 - cx1;
            double yl = cy2 - cy1;
            double zl = cz2 - cz1;

            double ax = m_Ax;
            double emodulus = m_EM;
            double wt = ax * cable.Material.Gamma;
            wt += m_addedCableWeight;

            double cur_len = cable.CatenaryLength;


            // initial guess cable tension
            double lambda;
            // The starting shape parameter is 1e6 when the ends are vertically aligned and 0.2
            // when the cable is no longer than the chord. Otherwise it comes from the
            // length-to-span ratio: length 12, xl 10 and zl, yl 0 give sqrt(3 * (144 / 100 - 1)) =
            // 1.149.
            if (DoubleUtility.IsZero(zl * zl + xl * xl))
            {
                lambda = 1e6;
            }
            else if (cur_len * cur_len <= zl * zl + xl * xl + yl * yl)
            {
                lambda = 0.2;
            }
            else
            {
                lambda = Math.Sqrt(3.0 * ((cur_len * cur_len - yl * yl) / (zl * zl + xl * xl) - 1.0));
            }

            // The horizontal parts of the starting end-1 force shrink as lambda grows, and with
            // level ends (yl = 0) cz is half the total weight. With wt 0.01, length 12, xl 10 and
            // lambda 1.149, cy = -0.0435 and cz = 0.06.
            double cx = -wt * zl / (2.0 * lambda);
            double cy = -wt * xl / (2.0 * lambda);
            double cz = wt / 2.0 * (-yl * Math.Cosh(lambda) / Math.Sinh(lambda) + cur_len);

            double j22 = 0.0;
            double j13 = 0.0;
            double j33 = 0.0;
            double j11 = 0.0;
            double j12 = 0.0;
            double j23 = 0.0;
            // Kt and endForces stay null unless the loop converges.
            Kt = null;
            endForces = null;

            int iter = 0;
            while (true)
            {   // iterate till done

                iter++;
                if (iter > MAXIMUM_ITERATIONS)
                {
                    return false;
                }

                // tmpT and tmpTzero are the force magnitudes at end 2 and end 1; the end-2
                // vertical part is the total weight wt * cur_len minus cz.
                double tmpT = Math.Sqrt(cx * cx + cy * cy + (wt * cur_len - cz) * (wt * cur_len - cz));
                double tmpTzero = Math.Sqrt(cx * cx + cy * cy + cz * cz);

                // Each span is an elastic stretch term using E * A plus the catenary geometry
                // term, and lz also carries the self-weight stretch wt * L^2 / (2 * E * A).
                double lx = -cx * cur_len / (emodulus * ax) - cx / wt * (Math.Log(tmpT + wt * cur_len - cz) - Math.Log(tmpTzero - cz));
                double ly = -cy * cur_len / (emodulus * ax) - cy / wt * (Math.Log(tmpT + wt * cur_len - cz) - Math.Log(tmpTzero - cz));
                double lz = -cz * cur_len / (emodulus * ax) + wt * cur_len * cur_len / (2.0 * emodulus * ax) + 1.0 / wt * (tmpT - tmpTzero);

                // The mismatches between the deformed chord and those spans also form the
                // right-hand side of the Newton step below.
                double ex = zl - lx;
                double ey = xl - ly;
                double ez = yl - lz;

                // check convergence based on deltas
                double deltaZl = Math.Sqrt(ex * ex + ey * ey + ez * ez);
                double deltaZlXYZ = Math.Abs(ex) + Math.Abs(ey) + Math.Abs(ez);

                // check tensile force (total the thing vs only the change).
                double x = -cx;
                double y = -cy;
                double z = -cz + (wt * cur_len);

                // x, y, z are the end-2 force components, so forceTolerance is the end-2 force
                // magnitude and dforceTolerance the end-1 magnitude, the same values as tmpT and
                // tmpTzero.
                double forceTolerance = Math.Sqrt(x * x + y * y + z * z);

                double dforceTolerance = Math.Sqrt(cx * cx + cy * cy + cz * cz);

                // endForces is reordered from solver axes to global X, Y, Z: slots 0-2 hold end 1
                // (cy, cz, cx) and slots 3-5 hold end 2 (y, z, x). Kt is the inverse Jacobian from
                // the previous pass, remapped the same way, so it is all zero if the first pass
                // already meets the tolerance.
                if (deltaZl <= ACCEPTABLE_DELTA || deltaZlXYZ <= ACCEPTABLE_ABS_VALUE)
                {
                    // have arrived at a solution for cx, cy, cz
                    endForces = new double[6];
                    endForces[0] = cy;
                    endForces[1] = cz;
                    endForces[2] = cx;
                    endForces[3] = y;
                    endForces[4] = z;
                    endForces[5] = x;

                    Kt = new double[3, 3];

                    Kt[2, 2] = j11;  // local force and local displacements
                    Kt[0, 2] = j12;
                    Kt[2, 0] = j12;
                    Kt[1, 2] = j13;
                    Kt[2, 1] = j13;
                    Kt[0, 0] = j33;
                    Kt[1, 0] = j23;
                    Kt[0, 1] = j23;
                    Kt[1, 1] = j22;

                    return true;
                }
                else
                {
                    // continue iterations
                    // calculate Jacobian J into above dummy vars
                    double tmp1 = 1.0 / (dforceTolerance * (dforceTolerance - cz)) - 1.0 / (forceTolerance * (forceTolerance + z));

                    // J holds the derivatives of the spans lx, ly, lz with respect to cx, cy, cz;
                    // it is symmetric, so only six entries are formed.
                    double J11 = -(cur_len / (emodulus * ax) + 1.0 / wt * Math.Log((forceTolerance + z) / (dforceTolerance - cz))) + cx * cx / wt * tmp1;
                    double J12 = cx * cy / wt * tmp1;
                    double J13 = cx / wt * (1.0 / forceTolerance - 1.0 / dforceTolerance);
                    double J22 = -(cur_len / (emodulus * ax) + 1.0 / wt * Math.Log((forceTolerance + z) / (dforceTolerance - cz))) + cy * cy / wt * tmp1;
                    double J23 = cy / wt * (1.0 / forceTolerance - 1.0 / dforceTolerance);
                    double J33 = -cur_len / (emodulus * ax) - 1.0 / wt * (z / forceTolerance + cz / dforceTolerance);

                    double n = J11 * J22 * J33
                    - J11 * J23 * J23
                    - J12 * J12 * J33
                    + 2.0 * J12 * J13 * J23
                    - J13 * J13 * J22; // J is symmetric

                    // A zero determinant ends the solve with false instead of dividing by it.
                    if (n == 0)
                        return false;

                    // n is the determinant of J
                    j11 = (J22 * J33 - J23 * J23) / n;
                    j12 = -(J12 * J33 - J13 * J23) / n;
                    j13 = (J12 * J23 - J13 * J22) / n;
                    j33 = (J11 * J33 - J13 * J13) / n;
                    j23 = -(J11 * J23 - J12 * J13) / n;
                    j22 = (J11 * J22 - J12 * J12) / n;

                    // The force correction is the inverse of J times the span mismatch, added to
                    // the current end-1 forces.
                    double drx = j11 * ex + j12 * ey + j13 * ez;
                    double dry = j12 * ex + j33 * ey + j23 * ez;
                    double drz = j13 * ex + j23 * ey + j22 * ez;

                    cx += drx;
                    cy += dry;
                    cz += drz;
                }
            }
        }

        // just like setupCableParameters above, but for a prestressed cable
        private bool setupPrestressedCable(double[] endDisp,
            out double[,] Kt, out double[] endForces)
        {

            // This straight-cable form allocates Kt and endForces before any check, so its false
            // return hands back zero-filled arrays rather than null.
            Debugging.AssertCondition(cable.Node1 != null, "node 1 does not exist");
            double cx1 = cable.Node1.X + endDisp[0];
            double cy1 = cable.Node1.Y + endDisp[1];
            double cz1 = cable.Node1.Z + endDisp[2];

            Debugging.AssertCondition(cable.Node2 != null, "node 2 does not exist");
            double cx2 = cable.Node2.X + endDisp[6];
            double cy2 = cable.Node2.Y + endDisp[7];
            double cz2 = cable.Node2.Z + endDisp[8];

            double dx = cx2 - cx1;
            double dy = cy2 - cy1;
            double dz = cz2 - cz1;

            // dist is the length of the deformed chord between the displaced ends.
            double dist = Math.Sqrt(dx * dx + dy * dy + dz * dz);

            double ax = m_Ax;
            double emodulus = m_EM;
            double l = cable.CatenaryLength;

            // cable direction is d
            double[] R = new double[] { dx / dist, dy / l, dz / dist };

            Kt = new double[3, 3];

            endForces = new double[6];

            // A cable whose unstretched length exceeds the chord gets no forces or stiffness.
            if (l > dist)
            {
                return false;
            }

            // formulation with respect to the deformed configuration
            double kc = ax * emodulus / l; //Constant term

            //*********Nonlinear stiffness matrix in the deformed configuration*************
            for (int i = 0; i < 3; i++)
            {
                // Kt is -kc times the outer product of R with itself; a cable lying along X gives
                // the single nonzero entry Kt[0,0] = -kc.
                for (int j = 0; j < 3; j++)
                    Kt[i, j] = -kc * R[i] * R[j];
            }


            //********Nonlinear internal force vector for the deformed configuration*******
            double pp = ax * cable.Material.Gamma;
            pp += m_addedCableWeight; 

            // The axial force comes from elongation: l = 100, dist = 100.5, A = 1 and E = 29000
            // give kc = 290 and Pp = 145.
            double Pp = (dist - l) * kc;
            double fnlx = -Pp * R[0];
            // Each end's Y force also subtracts pp * l / 2, so the two ends share the cable's
            // weight equally.
            double fnly = -Pp * R[1] - pp * l / 2.0;
            double fnlz = -Pp * R[2];

            endForces[0] = fnlx;
            endForces[1] = fnly;
            endForces[2] = fnlz;
            endForces[3] = -fnlx;
            endForces[4] = Pp * R[1] - pp * l / 2.0;
            endForces[5] = -fnlz;


            return true;
        }

        /// <summary>
        /// Returns the 12-entry lm array allocated in the constructor, not a copy.
        /// </summary>
        public int[] LmVector
        {
            get
            {
                return lm;
            }
        }
    }
}
