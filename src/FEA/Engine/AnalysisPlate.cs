using System.Xml.Serialization;
using IXRARIX.Core;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Units;
using IXRARIX.FEA.Engine;
using IXRARIX.Core.Utility;

namespace IXRARIX.FEA.Engine
{
    /// <summary>
    /// Represents a Plate element, it can be either a 3 or 4 node plate
    /// </summary>
    public partial class AnalysisPlate : EngineObject
    {
        /// <summary>
        /// This function creates the gravity load for the plate
        /// </summary>
        ///the load case being created
        /// <param name="pLC"></param>
        //[in,out]
        /// <param name="rLoadVector"></param> The load vector being created
        public void CreatePlateGravityLoads(IXRARIX.FEA.Load.StaticLoadCase pLC, double[] rLoadVector)
        {
            // The gravity loads use 386.4, in in/s^2, so the factors and mass terms are taken as
            // inch-based units.
            double grav = Gravity; //gravitational acceleration

            double gfx = pLC.GravityFactor(IXRARIX.Core.Interfaces.Cartesian.X);
            double gfy = pLC.GravityFactor(IXRARIX.Core.Interfaces.Cartesian.Y);
            double gfz = pLC.GravityFactor(IXRARIX.Core.Interfaces.Cartesian.Z);

            int elemNodeCount = 4;

            int i;

            // Entries of m read for each node's mass term; the triangle overrides the second and
            // third offsets because its m layout differs.
            int[] elemOffset = new int[4] { 0, 129, 222, 279 };
            int nCount;

            if (m_bTriangle) //if this is a triangle node
            {
                elemNodeCount = 3; //then node count should be three
                elemOffset[1] = 93;
                elemOffset[2] = 150;
            }

            for (int plateNodeIter = 0; plateNodeIter < elemNodeCount; plateNodeIter++)
            {
                // Six DOFs per node; only the three translations get a gravity force, and the
                // rotations are left as they were.
                nCount = 6 * plateNodeIter;

                for (i = 0; i < 6; i++)
                {
                    if (i == 0) //if this is the x force
                    {
                        rLoadVector[nCount] = gfx * m[elemOffset[plateNodeIter]] * grav;
                    }

                    if (i == 1) //if this is the y force
                    {
                        rLoadVector[nCount] = gfy * m[elemOffset[plateNodeIter]] * grav;
                    }

                    if (i == 2) //if this is the z force
                    {
                        rLoadVector[nCount] = gfz * m[elemOffset[plateNodeIter]] * grav;
                    }

                    nCount += 1;
                }
            }

            // Releases are applied in local axes, so the vector is rotated to local, modified, and
            // rotated back.
            if (mReleaseCount > 0) //if the plate has releases
            {
                int total_dof = 24;

                if (m_bTriangle)
                {
                    total_dof = 18;
                }

                this.GlobalToLocalVector(total_dof, rLoadVector);
                this.ReleasefModification(total_dof, rLoadVector);
                this.LocalToGlobalVector(total_dof, rLoadVector);
            }
        }

        /// <summary>
        /// This function creates the local load vector on the plate this is mainly a helper function
        /// </summary>
        /// <param name="pLd"></param>
        /// <returns> returns the local load vector on the plate</returns>
        private double[] CalculateLocalLoadVector(IXRARIX.FEA.Load.PlateLoad pLd)
        {
            Check.NullCheck(pLd);
            double temp = 0d;
            double dtemp = 0d;

            double[] press = new double[4]; //an array of pressures
            double[] dirProjet = new double[30]; //an array to project to local coordinate system
            double[] pressDirection = new double[3]; // a 3d vector indicating the pressure direction

            //now depending on the load type
            switch (pLd.LoadType)
            {
                case IXRARIX.FEA.Load.PlateLoadType.TemperatureChange:
                    {
                        temp = pLd.Magnitude(0);
                    }
                    break;

                case IXRARIX.FEA.Load.PlateLoadType.ThermalGradient:
                    {
                        dtemp = pLd.Magnitude(0);
                    }
                    break;

                case IXRARIX.FEA.Load.PlateLoadType.Uniform:
                case IXRARIX.FEA.Load.PlateLoadType.Linear:
                case IXRARIX.FEA.Load.PlateLoadType.Hydrostatic:
                case IXRARIX.FEA.Load.PlateLoadType.LinearMesh:
                    {
                        press[0] += pLd.Magnitude(0); //get the pressure at node 0
                        press[1] += pLd.Magnitude(1); //get the pressure at node 1
                        press[2] += pLd.Magnitude(2); //get the pressure at node 2

                        if (!plate.IsATriangle) //if this is not a triangle
                        {
                            press[3] += pLd.Magnitude(3); //get pressure at node 3
                        }
                    }

                    break;

                default:

                    Check.ConditionCheck(false); //do not know what to do
                    break;
            }

            double[] loadVector = new double[30]; //an array of 30 to reprsent the load vectors
            //now calculate the load vector
            OnCalculateLoadVector(press, pressDirection, temp, dtemp, loadVector);

            // Only quads have center DOFs to condense; a triangle's vector goes out as it is.
            if (!m_bTriangle)
            {
                CondenseLoadVector(loadVector);
            }

            return loadVector; //return the load vector
        }

        /// <summary>
        /// This function calculates the local load vector on the plate and is the 
        /// function called byb External users
        /// </summary>
        //[in]
        /// <param name="pLd"></param> the plate load
        //[in,out]
        /// <param name="rLoadVector"></param> the load vector
        public void CalculateLoadVector(IXRARIX.FEA.Load.PlateLoad pLd, double[] rLoadVector)
        {
            Check.NullCheck(rLoadVector);
            double[] loadVector = this.CalculateLocalLoadVector(pLd);

            int total_dof = 24;

            if (m_bTriangle)
            {
                total_dof = 18;
            }

            // Releases act on the local vector, before it is rotated to global axes.
            if (mReleaseCount > 0)
                this.ReleasefModification(total_dof, loadVector);

            this.LocalToGlobalVector(total_dof, loadVector);

            // Only the corner DOFs, 24 or 18, are copied out; the condensed center entries stay
            // internal.
            for (int i = 0; i < total_dof; i++)
            {
                rLoadVector[i] = loadVector[i];
            }
        }

        /// <summary>
        /// This function gets the basic geometric information of the plate ie nodal coordinates
        /// Also gets the transformation matrix which will be used 
        /// </summary>
        private void GetGeometricData()
        {
            int nDof = 0; //a counting variable

            //iterate through the 4 nodes of the plate
            for (int i = 0; i < 4; i++)
            {
                IXRARIX.FEA.Model.Node pNode = plate.Node(i); //get the plate node

                // A null fourth node marks a triangle, and nDof then counts 3; thickness is still
                // set for all four.
                if (pNode != null)
                {
                    m_x[i] = pNode.X; //get the x coordinate of node
                    m_y[i] = pNode.Y; //get the y coordinate
                    m_z[i] = pNode.Z; //get the z coordinate
                    nDof++; //increment the degree of freedom by one
                }

                m_t[i] = plate.Thickness; //get the plate thickness
            }

            // The centroid at index 4 only exists for a quad.
            if (nDof == 4) //if there are four nodes
            {
                m_x[4] = (m_x[0] + m_x[1] + m_x[2] + m_x[3]) * .25; //find the average x coordinate
                m_y[4] = (m_y[0] + m_y[1] + m_y[2] + m_y[3]) * .25; //find the average y coordinate
                m_z[4] = (m_z[0] + m_z[1] + m_z[2] + m_z[3]) * .25; //find the average z coordinate
                m_t[4] = plate.Thickness;
            }



            //now get the transformation matrix
            Linalg.ShellStressTrans(m_x, m_y, m_z, x_ls, y_ls, m_trs, nDof, plate.ProductID);

            if (m_bTriangle) //if this is a triangular element
            {
                Linalg.ShellTrans(m_x, m_y, m_z, x_l, y_l, m_tr,
                                  plate.ProductID); //get the local and transformation coordinates

                //make the last node same as the 3rd node

                x_l[3] = x_l[2];
                y_l[3] = y_l[2];
                x_ls[3] = x_ls[2];
                y_ls[3] = y_ls[2];
                m_t[3] = m_t[2];
            }
            else //if this is a four node element
            {
                // For a quad the element transform equals the stress transform.
                for (int i = 0; i < 3; i++)
                {
                    for (int j = 0; j < 3; j++)
                    {
                        m_tr[i, j] = m_trs[i, j]; //make the transformation matrix the same as the transformation sress matrix
                    }
                }
            }
        }

        /// <summary>
        /// Calculates the local uncondensed stiffnes matrix due to bending action
        /// This is a helper function to the local stiffness matrix calculation function
        /// </summary>
        //[in,out]
        /// <param name="uncndLocalK"></param>
        /// <returns></returns>
        private int BendingStiffness(double[,] uncndLocalK)
        {
            Check.ConditionCheck(!plate.IsMembraneOnly); //make sure this plate is a membrane and bending action element
            double e = plate.Material.E; //get the modulus of elasticity for the plate
            double nu = plate.Material.Nu; //get the poisson ratio for the plate

            int noe = 4; //assume for the time being that this is a 4 node plate
            int[] pNode_i = { 0, 1, 2, 3 };//nodes i
            int[] pNode_j = { 1, 2, 3, 0 };//nodes j
            int[] pNode_k = new int[4];//nodes k
            
            double[] x1 = new double[3];
            double[] y1 = new double[3];
            double[] z1 = new double[3];
            double[] t1 = new double[3];
            double[] l1 = new double[4];
            double[] l2 = new double[4];
            double[,] t2d = new double[3, 3];//a 2 d tansformation matrix

            double[,] m = new double[9, 9];
            double[,] df = new double[18, 18];
            if (m_bTriangle)
            {
                noe = 1;

            }
            // A quad is split into four triangles, each made from an edge (i,j) and the centroid,
            // stored as node index 4; a triangle is one element using nodes 0,1,2.
            if (noe == 4)//ifitisfournode
            {
                x1[2] = 0.25 * (m_x[0] + m_x[1] + m_x[2] + m_x[3]);
                y1[2] = 0.25 * (m_y[0] + m_y[1] + m_y[2] + m_y[3]);
                z1[2] = 0.25 * (m_z[0] + m_z[1] + m_z[2] + m_z[3]);
                t1[2] = 0.25 * (m_t[0] + m_t[1] + m_t[2] + m_t[3]);
                for (int k = 0; k < 4; k++)
                {
                    pNode_k[k] = 4;
                }
            }
            else
            {
                x1[2] = m_x[2];
                y1[2] = m_y[2];
                z1[2] = m_z[2];
                t1[2] = m_t[2];
                pNode_k[0] = 2;
            }

           
            // Scatter map from the 9x9 triangle bending matrix to the 18 DOFs of 3 nodes x 6: DOFs
            // 2,3,4 of each node.
            int[] il = {2, 3, 4, 8, 9, 10, 14, 15, 16};

            for (int i = 0; i < noe; i++) //for each of the triangle that make up this plate go to each node
            {
                x1[0] = m_x[pNode_i[i]];
                y1[0] = m_y[pNode_i[i]];
                z1[0] = m_z[pNode_i[i]];
                t1[0] = m_t[pNode_i[i]];
                x1[1] = m_x[pNode_j[i]];
                y1[1] = m_y[pNode_j[i]];
                z1[1] = m_z[pNode_j[i]];
                t1[1] = m_t[pNode_j[i]];

                // Any transformation failure stops assembly and returns 1, leaving uncndLocalK
                // partly filled.
                if (Linalg.ShellTrans(x1, y1, z1, l1, l2, t2d, plate.ProductID) != 0) //getting transformation matrices
                {
                    return 1; //unsucceful
                }

                double[,] t2 = new double[3, 3];
                int iidx = 0;
                for (iidx = 0; iidx < 3; iidx++)
                {
                    for (int j = 0; j < 3; j++)
                    {
                        // t2 = transpose(m_trs) * t2d, mapping the sub-triangle's own axes into
                        // the plate's stress axes.
                        t2[iidx, j] = m_trs[0, iidx] * t2d[0, j] + m_trs[1, iidx] * t2d[1, j] + m_trs[2, iidx] * t2d[2, j];
                    }
                }
                double p0rstyp = 0.0;

                double p0rstzp = 0.0;

                double Teta = (t1[0] + t1[1] + t1[2]) / 3.0; //the average thickness of the triangle
                // The default enum value is treated the same as THICK_XU, but only THICK_XU passes
                // true to BendTotalK.
                if (m_PlateBendingType == ETPlateBendingFormulation.THICK_XU || m_PlateBendingType == default(ETPlateBendingFormulation))         //get the total uncondensed stiffness
                {
                    double[,] Xu1 = new double[2, 11];
                    if (BendTotalK(l1, l2, t1, e, nu, m, ref p0rstzp, ref p0rstyp, (m_PlateBendingType == ETPlateBendingFormulation.THICK_XU), out Xu1) != 0)
                    {
                        return 1;
                    }
                    // The Xu results are kept per sub-triangle i, so m_XuK's first dimension must
                    // be at least noe.
                    for (int j = 0; j < m_XuK.GetLength(1); j++)
                    {
                        for (int k = 0; k < m_XuK.GetLength(2); k++)
                        {
                            m_XuK[i, j, k] = Xu1[j, k];
                        }
                    }

                }
                else
                {
                    double[] td_const = new double[18];
                    //if this is a triangle elements
                    DSTConstants(l1, l2, out td_const, e, nu, Teta);

                    if (BendTotalK(l1, l2, t1, e, nu, m, ref p0rstzp, ref p0rstyp) != 0)                //get the total uncondensed stiffness
                    {
                        return 1;
                    }
                }
                
                double[,] localKfp = new double[18, 18];

                iidx = 0;
                for (; iidx < 9; iidx++)
                {
                    for (int j = 0; j < 9; j++)
                    {
                        localKfp[il[iidx], il[j]] += m[iidx, j];
                    }
                }

                iidx = 0;
                // Each 3x3 block of the 18x18 matrix is rotated as t2 * K * transpose(t2); the 6
                // blocks per side are 3 nodes times translations and rotations.
                for (; iidx < 6; iidx++)    //transform the stiffness to the local coordinate system
                {
                    int ipp = 3 * iidx;
                    for (int j = 0; j < 6; j++)
                    {
                        int jj = 3 * j;
                        for (int k = 0; k < 3; k++)
                        {
                            for (int jjj = 0; jjj < 3; jjj++)
                            {
                                double x = 0.0;
                                for (int xx = 0; xx < 3; xx++)
                                {
                                    for (int yy = 0; yy < 3; yy++)
                                    {
                                        x = x + localKfp[ipp + xx, jj + yy] * t2[k, xx] * t2[jjj, yy];
                                    }
                                }
                                df[ipp + k, jj + jjj] = x;
                            }
                        }
                    }
                }
                iidx = 0;
                // Add the rotated 18x18 triangle matrix into the 30x30 element matrix at node
                // offsets 6*i, 6*j and 6*k; with a quad centroid k = 4, giving rows 24..29.
                for (int k = 0; k < 3; k++)
                {
                    int i2, i3;
                    if (k == 0)
                    {
                        i2 = i3 = 6 * pNode_i[i];

                    }
                    else if (k == 1)
                    {
                        i2 = i3 = 6 * pNode_j[i];
                    }
                    else
                    {
                        i2 = 6 * pNode_k[i];
                        i3 = 6 * pNode_k[i];
                    }
                    for (int jjj = 0; jjj < 6; jjj++)
                    {
                        // m2 walks df row-wise while iidx walks its columns, so the transposed
                        // block is added; symmetry of df keeps this equal to K.
                        int m2 = 0;
                        for (int oo = 0; oo < 3; oo++)
                        {
                            if (oo == 0)
                            {
                                i3 = 6 * pNode_i[i];
                            }
                            else if (oo == 1)
                            {
                                i3 = 6 * pNode_j[i];
                            }
                            else
                            {
                                i3 = 6 * pNode_k[i];
                            }


                            for (int j = 0; j < 6; j++)
                            {
                                uncndLocalK[i3 + j, i2 + jjj] += df[m2, iidx];  //add it to the basic containing matrix
                                m2++;
                            }
                        }

                        iidx += 1;
                    }
                }
            }
            // These indices are DOFs 0 and 1 of each of the five nodes; bending contributes
            // nothing there, so their rows and columns are zeroed across all 30 entries.
            int[] piEleNodes1 = { 0, 1, 6, 7, 12, 13, 18, 19, 24, 25 };

            for (int j = 0; j < 10; j++)
            {
                for (int k = 0; k < 30; k++)
                {
                    //zero out all reactive coupling directions
                    uncndLocalK[piEleNodes1[j], k] = 0.0; //make the stiffness zero
                    uncndLocalK[k, piEleNodes1[j]] = 0.0;
                }
            }


            return 0; //successful calculation of uncondensed bending stiffness
        }
		/// <summary>
		/// Calculates the local uncondensed stiffnes matrix due to Premebrane action
		/// This is a helper function to the local stiffness matrix calculation function
		/// </summary>
		//[in,out]
		/// <param name="uncndLocalK"></param>
		/// <returns></returns>
		private int MembraneStiffness(double[,] uncndLocalK)
		{
			double e = plate.Material.E; 
			double nu = plate.Material.Nu; 

			int noe = 4; //a four node element
			int[] pNode_i = { 0, 1, 2, 3 };//nodes i
			int[] pNode_j = { 1, 2, 3, 0 };//nodes j
			int[] pNode_k = new int[4];//nodes k
			//nodal coordinates
			double[] x1 = new double[3];
			double[] y1 = new double[3];
			double[] z1 = new double[3];
			double[] t1 = new double[3];
			double[] l1 = new double[4];
			double[] l2 = new double[4];
			double[,] t2d = new double[3, 3];//a 2 d tansformation matrix

			if (m_bTriangle)
			{
				noe = 1;
			}

			//ifitisfournode
			if (noe == 4)
			{
				x1[2] = 0.25 * (m_x[0] + m_x[1] + m_x[2] + m_x[3]);
				y1[2] = 0.25 * (m_y[0] + m_y[1] + m_y[2] + m_y[3]);
				z1[2] = 0.25 * (m_z[0] + m_z[1] + m_z[2] + m_z[3]);
				t1[2] = 0.25 * (m_t[0] + m_t[1] + m_t[2] + m_t[3]);
				for (int k = 0; k < 4; k++)
				{
					pNode_k[k] = 4;
				}
			}
			else
			{
				x1[2] = m_x[2];
				y1[2] = m_y[2];
				z1[2] = m_z[2];
				t1[2] = m_t[2];
				pNode_k[0] = 2;
			}

			// Scatter map for membrane stiffness: DOFs 0,1 and 5 of each node, the complement of
			// the bending map.
			int[] il = {0,1, 5, 6, 7, 11, 12, 13, 17}; 

			for (int i = 0; i < noe; i++) //for each of the triangle that make up this plate go to each node
			{
				x1[0] = m_x[pNode_i[i]];
				y1[0] = m_y[pNode_i[i]];
				z1[0] = m_z[pNode_i[i]];
				t1[0] = m_t[pNode_i[i]];
				x1[1] = m_x[pNode_j[i]];
				y1[1] = m_y[pNode_j[i]];
				z1[1] = m_z[pNode_j[i]];
				t1[1] = m_t[pNode_j[i]];

				//get transformation matrices
				if (Linalg.ShellTrans(x1, y1, z1, l1, l2, t2d, plate.ProductID) != 0) 
				{
					return 1; 
				}

				double[,] df = new double[3, 3]; //shell transformation matrix

				//premultiply tr matrix from stress (trs) with local shell tr matrix
				int iidx = 0;
				for (iidx = 0; iidx < 3; iidx++)
				{
					for (int j = 0; j < 3; j++)
					{
						df[iidx, j] = m_trs[0, iidx] * t2d[0, j] + m_trs[1, iidx] * t2d[1, j] + m_trs[2, iidx] * t2d[2, j];
					}
				}
				//get membrane stiffness of the triangle

				double[,] m20_full = new double[9, 9];
				if (MembraneTriangleK(l1, l2, t1, e, nu, m20_full) != 0)
				{
					return 1;
				}

				//assign contents of m20 to m10 - to get rows in right place and of right size in array used to build up uncnd Membrane stiffness
				double[,] m_10_small = new double[18, 18];
				iidx = 0;
				for (; iidx < 9; iidx++)
				{
					for (int j = 0; j < 9; j++)
					{
						m_10_small[il[iidx], il[j]] += m20_full[iidx, j];
					}
				}

				double[,] m20 = new double[18, 18];  //transformation of membrane stiffness to local shell coordinates
				iidx = 0;
				for (; iidx < 6; iidx++)
				{
					int ipp = 3 * iidx;
					for (int j = 0; j < 6; j++)
					{
						int jj = 3 * j;
						for (int k = 0; k < 3; k++)
						{
							for (int jjj = 0; jjj < 3; jjj++)
							{
								double x = 0.0;
								for (int xx = 0; xx < 3; xx++)
								{
									for (int yy = 0; yy < 3; yy++)
									{
										x += m_10_small[ipp + xx, jj + yy] * df[k, xx] * df[jjj, yy];
									}
								}
								m20[ipp + k, jj + jjj] = x;
							}
						}
					}

				}
				iidx = 0;
				int ii, i2 = 0;
				for (int k = 0; k < 3; k++)
				{
					
					if (k == 0)
					{
						i2 = 6 * pNode_i[i];

					}
					else if (k == 1)
					{
						i2 = 6 * pNode_j[i];
					}
					else
					{
						i2 = 6 * pNode_k[i];
					}
					for (int jjj = 0; jjj < 6; jjj++)
					{
						int m2 = 0;
						for (int oo = 0; oo < 3; oo++)
						{
							if (oo == 0)
							{
								ii = 6 * pNode_i[i];
							}
							else if (oo == 1)
							{
								ii = 6 * pNode_j[i];
							}
							else
							{
								ii = 6 * pNode_k[i];
							}


							for (int j = 0; j < 6; j++)
							{
								uncndLocalK[ii + j, i2 + jjj] += m20[m2, iidx];  //add it to the basic containing matrix
								m2++;
							}
						}
						iidx += 1;
					}
				}

			}
			return 0; //successful calculation of uncondensed membrane stiffness
		}
		/// <summary>
		/// This function condenses the local tiffness matrix using the rotas about the axis perpendicular to the plate
		/// </summary>
		/// <param name="uncndLocalK"></param>
		private void CondenseStiffness(double[,] uncndLocalK)
        {
            //the number of rows that uncndLocalK has should be the same as that of m_uncndLocalK

            Check.ConditionCheck(m_uncndLocalK.GetLength(0) == uncndLocalK.GetLength(0));

            //the number of columns that uncndLocalK has should be the same as that of the m_uncndLocalK
            Check.ConditionCheck(m_uncndLocalK.GetLength(1) == uncndLocalK.GetLength(1));
            int i;
            //set the correct values to umcndLocalK to the older member variable
            for (int iIndex = 0; iIndex < uncndLocalK.GetLength(0); iIndex++)
            {
                for (int jIndex = 0; jIndex < uncndLocalK.GetLength(1); jIndex++)
                {
                    m_uncndLocalK[iIndex, jIndex] = uncndLocalK[iIndex, jIndex];
                }
            }

            // Condense the six center DOFs (indices 24..29) one at a time from the last, each a
            // Gaussian sweep over the lower triangle of the rows above it; the 30x30 layout holds
            // 4 corner nodes x 6 DOF plus 6 center DOF.
            for (int j = 1; j <= 6; j++)
            {
                // For j = 1, jaz = 29 and the pivot is row/column 29 (kaz - 1); for j = 6, the
                // pivot is index 24 and 24 rows are swept.
                int jaz = 30 - j; //the number of rows that we wish to sweep
                int kaz = jaz + 1; //the rotation col that we wish to remove
                //if this is a non zero cell then we can work on it
                if (uncndLocalK[kaz - 1, kaz - 1] > 0.0)
                {
                    for (int i1 = 1; i1 <= jaz; i1++)
                    {
                        double factor = uncndLocalK[kaz - 1, i1 - 1] / uncndLocalK[kaz - 1, kaz - 1];
                        // Only the lower triangle (i <= i1) is updated here; the upper triangle is
                        // rebuilt from it by the mirroring loop below.
                        for (i = 1; i <= i1; i++)
                        {
                            uncndLocalK[i1 - 1, i - 1] -= (uncndLocalK[kaz - 1, i - 1] * factor);
                        }
                    }
                }
                else //if this is a zero column
                {
                    for (int k = 1; k <= kaz; k++)
                    {
                        if (!DoubleUtility.IsZero(uncndLocalK[k - 1, kaz - 1]))
                        {
                            uncndLocalK[k - 1, kaz - 1] = 0.0;
                        }
                    }
                }
            }

            //this will now symetrise the stiffness
            i = 1;
            for (;i<=30 ;i++)
            {
                for (int j=1;j<=i;j++)
                {
                    uncndLocalK[j - 1, i - 1] = uncndLocalK[i - 1, j - 1];
                }
            }

            //this is fr the coupling
            i = 0; //take only the top six rows of the local stiffness matrix
            for (; i < 6; i++)
            {
                for (int j = 0; j < 30; j++)
                {
                    m_K5[i, j] = uncndLocalK[i + 24, j];
                }
            }
        }

        /// <summary>
        /// This function will give a global Stiffness matrix that would be suitable for a doing
        /// static condensation to remove internal degrees of fredom gives a full global stifness matrix
        /// </summary>
        /// <param name="localK">The local Stiffness matrix that we wish to transform to a global equivalent</param>
        /// <param name="globalK">The global equivalent full stiffness matrix</param>
        private void GlobalStiffnessCoords(double[,] localK, double[,] globalK)
        {
            //now transform the six undesirable coordinates back to the global coordinates

            int j, k;
            double[,] tK = new double[30, 30];

            //first symmetrise the local stiffness matrix
            for (j = 1; j < 24; j++)
            {
                for (k = j; k < 24; k++)
                {
                    localK[k, j] = localK[j, k];
                }
            }

            //node 1 of the plate
            uint[] nod = new uint[10] { 0, 3, 6, 9, 12, 15, 18, 21, 24, 27 };

            for (j = 0; j < 9; j++)
            {
                for (k = 0; k < 9; k++)
                {
                    for (int d1 = 0; d1 < 3; d1++)
                    {
                        for (int d2 = 0; d2 < 3; d2++)
                        {
                            double x = 0.0;
                            for (int i1 = 0; i1 < 3; i1++)
                            {
                                for (int j1 = 0; j1 < 3; j1++)
                                {
                                    // Block rotation transpose(trs)*K*trs expressed with explicit
                                    // indices.
                                    x += m_trs[d2, j1]*localK[nod[j] + i1, nod[k] + j1]*m_trs[d1, i1];
                                }
                            }

                            tK[nod[j] + d1, nod[k] + d2] = x;
                        }
                    }
                }
            }

            j = 0;
            // Only the 24 corner DOFs are copied out to globalK.
            for (; j < 24; j++)
            {
                k = 0;
                for (; k < 24; k++)
                {
                    globalK[j, k] = tK[j, k];
                }
            }
        }

        /// <summary>
        /// This function gets all displacements through out the plate after the analysis has been carried out
        /// </summary>
        //[in,out] the vector containing the elemental displacements.
        /// <param name="disp"></param>
        public void GetCenterDisplacements(double[] disp)
        {
            int i;
            double[] d0 = new double[30];
            //first transform all the 4(3) node displacements back to coordinate descriptions via transform matrix
            for (i = 0; i < 4; i++)
            {
                d0[i*6] = disp[6*i]*m_trs[0, 0] + disp[6*i + 1]*m_trs[1, 0] + disp[6*i + 2]*m_trs[2, 0];
                d0[i*6 + 1] = disp[6*i]*m_trs[0, 1] + disp[6*i + 1]*m_trs[1, 1] + disp[6*i + 2]*m_trs[2, 1];
                d0[i*6 + 2] = disp[6*i]*m_trs[0, 2] + disp[6*i + 1]*m_trs[1, 2] + disp[6*i + 2]*m_trs[2, 2];
                d0[i*6 + 3] = disp[6*i + 3]*m_trs[0, 0] + (disp[6*i + 4]*m_trs[1, 0]) + (disp[6*i + 5]*m_trs[2, 0]);
                d0[i*6 + 4] = disp[6*i + 3]*m_trs[0, 1] + (disp[6*i + 4]*m_trs[1, 1]) + (disp[6*i + 5]*m_trs[2, 1]);
                d0[i*6 + 5] = disp[6*i + 3]*m_trs[0, 2] + (disp[6*i + 4]*m_trs[1, 2]) + (disp[6*i + 5]*m_trs[2, 2]);
            }

            // Back-substitute each center DOF k = 25..30 from row k-1 of m_K5: d = (L - sum of K
            // times earlier d) / K_diag, so d0[24..29] are solved in order and each uses those
            // already found.
            for (int j = 1; j <= 6; j++)
            {
                //this is the main crux for the analysis, calculate the coupling matrix
                int k = 24 + j; //the row in question.
                double sum = 0.0;
                for (int l = k - 1, i1 = 1; i1 <= l; i1++)
                {
                    sum = sum + (m_K5[j - 1, i1 - 1]*d0[i1 - 1]);
                }
                // A zero diagonal leaves that center displacement at zero, matching the column
                // cleared during condensation.
                if (!DoubleUtility.IsZero(m_K5[j - 1, k - 1]))
                {
                    d0[j - 1 + 24] = ((m_L5[j - 1] - sum)/m_K5[j - 1, k - 1]);
                }
            }

            //transform the global rotation back onto the local system
            disp[24] = d0[24]*m_trs[0, 0] + d0[25]*m_trs[0, 1] + d0[26]*m_trs[0, 2];
            disp[25] = d0[24]*m_trs[1, 0] + d0[25]*m_trs[1, 1] + d0[26]*m_trs[1, 2];
            disp[26] = d0[24]*m_trs[2, 0] + d0[25]*m_trs[2, 1] + d0[26]*m_trs[2, 2];
            disp[27] = d0[27]*m_trs[0, 0] + d0[28]*m_trs[0, 1] + d0[29]*m_trs[0, 2];
            disp[28] = d0[27]*m_trs[1, 0] + d0[28]*m_trs[1, 1] + d0[29]*m_trs[1, 2];
            disp[29] = d0[27]*m_trs[2, 0] + d0[28]*m_trs[2, 1] + d0[29]*m_trs[2, 2];
        }

        /// <summary>
        /// This function multiplies the displacements with the K matrix to get
        /// f - a helper function
        /// </summary>
        //[in]
        /// <param name="d"></param> the displacement vectors
        /// <param name="K"></param> the stiffness matrix in a single dimentional array format
        //[out]
        /// <param name="f"></param> the output vector
        private void MultiplyKD(double[] d, double[] K, double[] f)
        {
            //this array will contain all the row start indexes for all the diferrent rows
            int[] iRows = new int[24];


            int iTotalDofs = 24; //number of degrees of freedom is 24 for a four node plate

            if (m_bTriangle) //if this is a triangle then only 18 dof is present
            {
                iTotalDofs = 18;
            }

            int iModSz = 0; //a modifying index

            // Packed upper-triangular storage: row i starts after the lengths of earlier rows; for
            // 24 DOF row 1 starts at 24 and row 2 at 47.
            for (int i=0;i<iTotalDofs;i++) //get first the indexes to the row array
            {
                iRows[i] = iModSz;
                iModSz += (iTotalDofs-i);
            }
            //now take all the rows and then do the multiplication
            for (int i = 0; i < iTotalDofs; i++)
            {
                double sum = 0.0; //the total sum
                for (int j=0;j<iTotalDofs;j++)
                {
                    int p = 0; //a temporary variable
                    
                    // Symmetry lets a lower-triangle entry (i,j) be read from the stored (j,i).
                    if (j>=i) //if this is the upper rght of the matrix or the diagonal that we are working with
                    {
                        p = iRows[i] + (j - i); //this row contains the element we need to multiply the disp with
                    }
                    else
                    {
                        //if this is the lower left triangular area 
                        p = iRows[j] + (i - j); //this will get us to the required element numbers
                    }
                    Check.ConditionCheck((p >= 0));
                    sum += (K[p]*d[j]); //now add to the sum
                }
                // f is added to, not overwritten, so the caller must clear it first.
                f[i] += sum; //the end product to be returned
            }
        }

        /// <summary>
        /// Calculates the element load vector due to  a pressure, temp, dtemp. 
        /// A contribution from the shrinkage strains, creep strains and mechanical 
        /// strains is not included.
        /// A pressure is assummed with a direction.A plate typically plates have 4 nodes that
        /// introduce a factor of 4 pressures.And only has one pressure.give 4 press coefficients that
        /// can input 1.0 for 4th coefficient to indicate 3 node element and give the direction of which
        /// the plate is hit.
        /// </summary>
        //[in]
        /// <param name="press"></param> a vector of 4(?3) pressures
        /// <param name="pressDir"></param> pressidir(3): 3 comp. of unit pressure vector in local coordinates.
        /// <param name="temp"></param> a temperature load
        /// <param name="dtemp"></param>the differential temperature across the two faces
        //[out]
        /// <param name="loadVectors"></param>an array of 30 containing the converted load vectors for all the 30 dof
        /// <returns></returns>
        private int OnCalculateLoadVector(double[] press, double[] pressDir, double temp, double dtemp,double[] loadVectors)
        {
			double e = plate.Material.E;				//get my modulus of elasticity
			double nu = plate.Material.Nu;                 //get the poissin ratio

			double coeexp = plate.Material.ThermalCoefficient;         //the cofficient of thermal expansion
            int noe = 4; //assume first that this is a four node element
            int[] pNode_i = { 0, 1, 2, 3 };//nodes i
            int[] pNode_j = { 1, 2, 3, 0 };//nodes j
            int[] pNode_k = new int[4];//nodes k

            int i;//an index for membership of nodes
            int j;
            int k;

            //nodal coordinates
            double[] x1 = new double[3];
            double[] y1 = new double[3];
            double[] z1 = new double[3];
            double[] t1 = new double[3];
            double[] l1 = new double[4];
            double[] l2 = new double[4];
            double[,] t2d = new double[3, 3];//a 2 d tansformation matrix

            double[] ldefp = new double[18]; //local deformation
            double[] tempTraction  = new double[18]; /* traction on a triangle element node */
            double[] membPress = new double[18]; // an array to store membrane and bending stiffness of a direction
            double[] totalTraction = new double[18]; // the sum of the pressure and temperature tractions

            if (m_bTriangle) //if this is a triangle element
            {
                noe = 1; //then make only one triangle of it.
            }


            if (noe == 4) //if this is a four node plate
            {
                x1[2] = 0.25 * (m_x[0] + m_x[1] + m_x[2] + m_x[3]); //find out the average x coordinate
                y1[2] = 0.25 * (m_y[0] + m_y[1] + m_y[2] + m_y[3]); //find out the average y coordinate
                z1[2] = 0.25 * (m_z[0] + m_z[1] + m_z[2] + m_z[3]); //find out the average z coordinate
                t1[2] = 0.25 * (m_t[0] + m_t[1] + m_t[2] + m_t[3]); //find the average thickness

                for (i = 0; i < 4; i++)
                {
                    pNode_k[i] = 4; //all the three nodes are the same = 4
                }
            }
            else
            {
                //the coordinates of the node 2 are the coordinates of node 3
                x1[2] = m_x[2];
                y1[2] = m_y[2];
                z1[2] = m_z[2];
                t1[2] = m_t[2];
                pNode_k[0] = 2;
            }

            // Load scatter map: DOFs 3,4,5 of each triangle node.
            int[] il = { 3, 4, 5, 9, 10, 11, 15, 16, 17 };
           

            //with the coordinates of the triangular elements we get
            //calculate now the pressures and get the transformation matrices
            for (i = 0; i < noe; i++) //for each triangle that we have
            {
                //set up the three nodes that form a triangle
                x1[0] = m_x[pNode_i[i]];
                y1[0] = m_y[pNode_i[i]];
                z1[0] = m_z[pNode_i[i]];
                t1[0] = m_t[pNode_i[i]];
                x1[1] = m_x[pNode_j[i]];
                y1[1] = m_y[pNode_j[i]];
                z1[1] = m_z[pNode_j[i]];
                t1[1] = m_t[pNode_j[i]];
                if (Linalg.ShellTrans(x1, y1, z1, l1, l2, t2d, plate.ProductID) != 0)    //get the local coordinates and the transformation array
                {
                    return 1; //this is unsuccessful
                }
                double[,] t2 = new double[3, 3];
                for (j = 0; j < 3; j++)   //transform the trs into local coordinate system
                {
                    for (k = 0; k < 3; k++)
                    {
                        t2[j, k] = m_trs[0, j] * t2d[0, k] + m_trs[1, j] * t2d[1, k] + m_trs[2, j] * t2d[2, k];
                    }
                }
                IXRARIX.Core.Geometry.Vector3D pDir = new IXRARIX.Core.Geometry.Vector3D(pressDir[0], pressDir[1], pressDir[2]);

                double[] PressDir = new double[3];
                for (j = 0; j < 3; j++)//46a- transformation from global to local shell
                {
                    PressDir[j] = t2d[0, j] * pDir.X + t2d[1, j] * pDir.Y + t2d[2, j] * pDir.Z;
                }
                bool DirF = true;

                // A zero-length direction falls back to pressure normal to the plate and turns off
                // the in-plane part.
                if (DoubleUtility.IsZero(pDir.Length))
                {
                    PressDir[0] = 0;
                    PressDir[1] = 0;
                    PressDir[2] = 1;
                    DirF = false;

                }

                if (DoubleUtility.IsZero(PressDir[0]) && DoubleUtility.IsZero(PressDir[1]))
                {
                    DirF = false;
                }

                double[] press_z = new double[3];

                press_z[0] = press[pNode_i[i]];
                press_z[1] = press[pNode_j[i]];
                // The centroid pressure of a quad is the average of the four corner pressures; for
                // a triangle node 2 is used.
                if (noe == 4) //if a four node element
                {
                    //average the fourth node
                    press_z[2] = 0.25 * (press[0] + press[1] + press[2] + press[3]);
                }
                else
                {
                    press_z[2] = press[2]; //take the node 3 pressure as the node 2 pressure
                }

                double[] gv1 = new double[3];
                for (j = 0; j < 3; j++)
                {
                    gv1[j] = press_z[j] * PressDir[2];
                }

                const int memb_side_length = 9;
                const int whole_member_size = 18;
                //now for each triangle calculate the respective load vectors
                ShellPressure(l1, l2, gv1, il, membPress, m_PlateBendingType);
                // tempTraction is only filled when a temperature load is present; otherwise it
                // stays zero and adds nothing.
                if (!DoubleUtility.IsZero(temp) || !DoubleUtility.IsZero(dtemp))
                {
                    Shelltp(l1, l2, t1, tempTraction, temp, dtemp, coeexp, e, nu);
                }

                for (k = 0; k < whole_member_size; k++)
                {
                    totalTraction[k] = membPress[k] + tempTraction[k];
                }

                // In-plane pressure components are applied only once per element on the first
                // sub-triangle, so a quad's four triangles do not add them four times.
                if (DirF && i == 0) //only for the first triangle
                {
                    double[] gv5 = new double[4];
                    double[] gv6 = new double[4];
                    for (k = 0; k < 4; k++)
                    {
                        gv5[k] = press[k] * PressDir[0];
                        gv6[k] = press[k] * PressDir[1];
                    }
                    double[] vecLoads1 = new double[30];

                    // Shelltraction writes into this copy, not into loadVectors.
                    for (int ikk = 0; ikk < loadVectors.Length; ikk++)
                    {
                        vecLoads1[ikk] = loadVectors[ikk];
                    }
                    Shelltraction(x_ls, y_ls, m_bTriangle, gv5, gv6, vecLoads1);

                    for (int ikk = 0; ikk < loadVectors.Length; ikk++)
                    {
                        loadVectors[ikk] = vecLoads1[ikk];
                    }
                }

                for (k = 0; k < 6; k++)
                {
                    // k * 9 / 3 gives 0,3,6,...,15, the start of each 3-component block.
                    int pp1 = k * memb_side_length / 3; //this effectively takes a value 0,3,6,9...
                    for (j = 0; j < 3; j++)//transformation back to global
                    {
                        double xX = 0.0;
                        for (int n = 0; n < 3; n++)
                        {
                            xX += totalTraction[pp1 + n]* t2[j, n];
                        }

                        ldefp[pp1 + j] = xX;
                    }
                }

                j = 0;
                for (k = 0; k < 3; k++)
                {
                    // Triangle nodes map to element nodes i, j and k; for a quad k is the
                    // centroid, so center loads land in entries 24..29.
                    if (k == 0)
                    {
                        j = 6 * pNode_i[i];
                    }
                    else if (k == 1)
                    {
                        j = 6 * pNode_j[i];
                    }
                    else
                    {
                        j = 6 * pNode_k[i];
                    }
                    for (int p1 = 0; p1 < 6; p1++)
                    {
                        loadVectors[j + p1] += ldefp[6 * k + p1]; //accumulate the value by adding to the values
                    }
                }
            }
            return 0; //successful calculation of the load vector
        }

        private void CondenseLoadVector(double[] loadvector)
        {
            double temp = 0d;

            // Mirrors CondenseStiffness: pivots 29 down to 24 and the same positive-diagonal test,
            // so a load vector is condensed consistently with the stiffness; uses the saved
            // uncondensed matrix.
            for (int j = 30; j >= 25; j--)
            {

                if (m_uncndLocalK[j - 1, j - 1] > 0.0)
                {
                    for (int k = 1; k < j; k++)
                    {
                        temp = -m_uncndLocalK[j - 1, k - 1] / m_uncndLocalK[j - 1, j - 1];
                        loadvector[k - 1] = loadvector[k - 1] + temp * loadvector[j - 1];
                    }
                }
            }

            // The condensed center loads are kept in m_L5 for back-substitution in
            // GetCenterDisplacements; the vector therefore must be condensed before displacements
            // are recovered.
            for (int j = 0; j < 6; j++)
            {
                m_L5[j] = loadvector[j + 24];
            }
        }

        /// <summary>
        /// Converts a local load vector to a global vector
        /// </summary>
        /// <param name="ndof"></param>
        /// <param name="loadvector"></param>
        private void LocalToGlobalVector(int ndof, double[] loadvector)
        {
            int ind, i, j;
            double[] dummLoadVector = new double[ndof];

            int index = 0;
            while (index < ndof)
            {
                dummLoadVector[index] = loadvector[index];
                index += 1;
            }

            index = 0;
            // ndof/3 blocks of three, translations and rotations alike, each rotated by m_trs.
            while (index < ndof / 3)
            {
                ind = 3 * index;
                for (i = 0; i < 3; i++)
                {
                    double loadCol = 0.0;
                    for (j = 0; j < 3; j++)
                    {
                        loadCol += dummLoadVector[ind + j] * m_trs[i, j];

                    }
                    loadvector[ind + i] = loadCol;
                }
                index += 1;
            }
        }

        /// <summary>
        /// This function creates a vector of loads in local coordinate system from a vector that is in the global
        /// with applied forces
        /// </summary>
        //[in]
        /// <param name="ndof"></param> the number of degrees of freedom incorporated in the force vector
        //[in,out]
        /// <param name="loadvector"></param> the force vector
        private void GlobalToLocalVector(int ndof, double[] loadvector)
        {
            int ind;
            int i, j;
            double[] dummLoadVector = new double[ndof];

            int index = 0;
            while (index < ndof)
            {
                dummLoadVector[index] = loadvector[index];
                index += 1;
            }

            index = 0;
            while (index < ndof / 3)
            {
                ind = 3 * index;
                for (i = 0; i < 3; i++)
                {
                    double loadCol = 0.0;
                    for (j = 0; j < 3; j++)
                    {
                        // Uses the transpose of m_trs, the inverse of LocalToGlobalVector for
                        // orthonormal axes.
                        loadCol += dummLoadVector[ind + j] * m_trs[j, i];

                    }
                    loadvector[ind + i] = loadCol;
                }
                index += 1;
            }
        }

    }
}
