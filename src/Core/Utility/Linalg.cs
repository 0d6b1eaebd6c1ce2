/*
 * Numeric helpers for flat shell elements: an in-place Gauss-Jordan inverse, the local axis frame
 * of a 3- or 4-node plate, 3x3 transpose and product, point location and signed area in a plate's
 * local plane, and a trace dump of a packed stiffness matrix. ShellTrans, ShellStressTrans and
 * IsPlateTransformationValid share one recipe: shift the nodes so node 0 is the origin, pick an
 * in-plane x axis, take z from a cross product with a second in-plane edge, then take y as z × x.
 * All results go into caller-supplied arrays, and no state is kept between calls.
 */
using System;
using System.Diagnostics;
using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;

namespace IXRARIX.Core.Utility
{
    public static class Linalg
    {
        /***********************************************************************
        * Subroutines (from Core libs)
        *                                                                      *
        * inverse..................This subroutine invert a matrix            *     
        *                           column pivoting.                           *
        *                                                                      *
        * Variables:                                                           *   
        * A.........................The input matrix                            *
        * N.........................The rank of the matrix                     *
        ***********************************************************************/

        public static void Inverse(double[,] A, Int32 nn, Int32 n, ref Int32 ideter)
        {
            // Inverts A in place by Gauss-Jordan elimination with full pivoting; ideter is set to
            // 0 on success and to 1 when the matrix is found singular. The bookkeeping arrays have
            // 50 slots, so n must be at most 50. The second index of A plays the row role, so
            // swaps and eliminations act on A[*, j] slices and the closing pass swaps A[i, *]
            // slices. Eliminating on the transpose still leaves A^-1 in A, because the inverse of
            // the transpose is the transpose of the inverse.
            Int32[,] ind = new Int32[2, 50];
            Int32[] itemp = new Int32[50];
            double det = 1.0;
            double[] arow = new double[50];
            double amax = 0.0;
            Int32 irow = 0, icol = 0, izero = 0, ipas = 0, itest = 0, jtest = 0;
            double save = 0.0, t = 0.0;

            //     zero the list of pivot element locations
            for(Int32 i = 1; i <= n; i++)
            {

                itemp[i - 1] = 0;
            }

            //     start the process of obtaining pivot elements
            for(Int32 i = 1; i <= n; i++)
            {
                amax = 0.0;
                //     find a pivot element
                for(Int32 j = 1; j <= n; j++)
                {
                    // itemp marks indices already used as pivots: 0 means free and 1 means used. A
                    // count above 1 means an index was picked twice, which is reported as
                    // singular.
                    if(itemp[j - 1] != 1)
                    {
                        for(Int32 k = 1; k <= n; k++)
                        {
                            if(itemp[k - 1] == 1)
                                continue;
                            if(itemp[k - 1] > 1)
                            {
                                ideter = 1;
                                return;
                            }

                            // Strict < keeps the first largest magnitude met in scan order.
                            // Example: for diag(2, 4), the first pass picks 4 at (2,2) and the
                            // second picks 2 at (1,1); no swap is needed and A ends as diag(0.5,
                            // 0.25).
                            if(System.Math.Abs(amax) < System.Math.Abs(A[k - 1, j - 1]))
                            {
                                icol = j;
                                irow = k;
                                amax = A[k - 1, j - 1] ;
                            }
                        }
                    }
                }

                // No nonzero entry remains among the free indices, so the matrix is singular; A is
                // left partly eliminated on this return.
                if(amax == 0.0)
                {
                    ideter = 1;
                    return;
                }
                itemp[irow - 1]++;

                //     interchange rows to put pivot element on diagonal
                if(icol != irow)
                {
                    // The swap moves the pivot from A[irow, icol] onto the diagonal at A[irow,
                    // irow].
                    det = -det;
                    for(Int32 l = 1; l <= n; l++)
                    {
                        save = A[l - 1, icol - 1] ;
                        A[l - 1, icol - 1] = A[l - 1, irow - 1];
                        A[l - 1, irow - 1] = save;
                    }
                }

                //     divide the pivot row by the pivot element located at irow and
                //     icol
                ind[0, i - 1] = icol;
                // Each pass stores its (icol, irow) pair so that the final loop can undo the
                // swaps.
                ind[1, i - 1] = irow;
                arow[i - 1] = A[irow - 1, irow - 1];
                det = det * arow[i - 1];     
                // The diagonal is set to 1 before the divide, so it ends as 1/pivot; this builds
                // the inverse inside A without a separate identity matrix.
                A[irow - 1, irow - 1] = 1.0;
                for(Int32 l = 1; l <= n; l++)
                {
                    A[l - 1, irow - 1] /= arow[i - 1];
                }

                //     subtract the pivot row from the remaining rows
                for(Int32 l1 = 1; l1 <= n; l1++)
                {
                    if(l1 == irow)
                        continue;
                    // The slot is zeroed before subtracting, so it ends as -t/pivot, which is the
                    // inverse's entry, again without extra storage.
                    t = A[irow - 1, l1 - 1];
                    A[irow - 1, l1 - 1] = 0.0;
                    for(Int32 l2 = 1; l2 <= n; l2++)
                    {
                        A[l2 - 1, l1 - 1] -= A[l2 - 1, irow - 1] * t;
                    }
                }
            }

            //     interchange columns
            //
            for(Int32 i = 1; i <= n; i++)
            {
                // Swaps are undone in reverse pass order, on the other index than the forward
                // swaps, which restores the original ordering of the inverse.
                Int32 i1 = n + 1 - i;
                if(ind[0, i1 - 1] != ind[1, i1 - 1])
                {
                    icol = ind[0, i1 - 1];
                    irow = ind[1, i1 - 1];
                    for(Int32 j = 1; j <= n; j++)
                    {
                        save = A[icol - 1, j - 1];
                        A[icol - 1, j - 1] = A[irow - 1, j - 1];
                        A[irow - 1, j - 1] = save;
                    }
                }
            }
            ideter = 0;
            return;
        }       //   SUBROUTINE INVERSE   ////
          /***********************************************************************
          * Subroutines (from Element libs)
          *                                                                      *
          * ShellTrans.........This function calculates the transformation       *
          *                    matrix for a shell element                        *
          *                                                                      *
          * Return Value:      0 no problem encountered.                         *
          *                    1 a local axis could not be normalized.           *
          *                                                                      *
          * Variables:                                                           *
          * xg........................V3 of global coordinates                  *
          * yg........................V3 of global coordinates                  *
          * zg........................V3 of global coordinates                  *
          * xl........................V3 of local coordinates                   *
          * yl........................V3 of local coordinates                   *
          * tr........................V3 transformation matrix                  *   
          * plate.....................string to identify plate in error messages *
          ***********************************************************************/

          public static int ShellTrans(double[] xg, double[] yg, double[] zg, double[] xl, double[] yl, double[,] tr, string plate) 
          {
            // Builds a plate's local frame from its first three nodes. tr receives the local x, y
            // and z axes as columns 0, 1 and 2 in global components, so tr maps local to global
            // and its transpose maps global to local. xl and yl receive the in-plane local
            // coordinates of the three nodes.
            Int32 iii = 0, info = 0;
            double[] xgo = new double[3];
            double[] ygo = new double[3];
            double[] zgo = new double[3];
            double[] xg2 = new double[3];
            double[] xg1 = new double[3];
            double[] yg1 = new double[3];
            double[] zg1 = new double[3];

            // Shifting by node 0 makes node 0 the origin, so the x axis is simply the edge from
            // node 0 to node 1.
            xg1[0] = 0.0;
            yg1[0] = 0.0;
            zg1[0] = 0.0;
            xg1[1] = xg[1] - xg[0];
            yg1[1] = yg[1] - yg[0];
            zg1[1] = zg[1] - zg[0];
            xg1[2] = xg[2] - xg[0];
            yg1[2] = yg[2] - yg[0];
            zg1[2] = zg[2] - zg[0];
            xgo[0] = xg1[1] - xg1[0];
            xgo[1] = yg1[1] - yg1[0];
            xgo[2] = zg1[1] - zg1[0];
            info = normalize(xgo,plate);
            tr[0, 0] = xgo[0];
            tr[1, 0] = xgo[1];
            tr[2, 0] = xgo[2];

            xg2[0] = xg1[2] - xg1[0];
            xg2[1] = yg1[2] - yg1[0];
            xg2[2] = zg1[2] - zg1[0];

              // z = x × (node 2 - node 0) is the plate normal; its sign follows the node order, so
              // reversing the nodes flips both z and y.
              crossprod(xgo,xg2,zgo, plate);
            info = normalize(zgo,plate);
            tr[0, 2] = zgo[0];
            tr[1, 2] = zgo[1];
            tr[2, 2] = zgo[2];

            // y = z × x completes a right-handed frame; with x and z unit and perpendicular, y is
            // already unit unless an earlier axis was zero.
            crossprod(zgo,xgo,ygo,plate);
            // info is overwritten by each normalize. A zero x or z axis also makes y zero, so the
            // final value still reports 1 whenever any axis had zero length.
            info = normalize(ygo,plate);
            tr[0, 1] = ygo[0];
            tr[1, 1] = ygo[1];
            tr[2, 1] = ygo[2];
            // Local coordinates are dot products of each shifted node with columns 0 and 1 of tr.
            // Example: nodes (0,0,0), (2,0,0), (0,3,0) give x=(1,0,0), z=(0,0,1), y=(0,1,0),
            // xl={0,2,0} and yl={0,0,3}.
            for(iii = 0;iii < 3;iii++)
            {
                xl[iii] = xg1[iii] * tr[0, 0] + yg1[iii] * tr[1, 0] + zg1[iii] * tr[2, 0];
                yl[iii] = xg1[iii] * tr[0, 1] + yg1[iii] * tr[1, 1] + zg1[iii] * tr[2, 1];
            }
            return info;
        }        //   SUBROUTINE SHTRANS   ////


        public static int ShellStressTrans(double[] xg,double[] yg,
        double[] zg,double[] xl,double[] yl,double[,] tr,Int32 nnod, string plate) 
        {
            // Builds the same frame as ShellTrans for 3 or 4 nodes, with an x axis that does not
            // follow any single edge. The scratch arrays hold four nodes, so nnod above 4
            // overflows them.
            Int32 iii=0,info=0;
            double[] xgo = new double[3];
            double[] ygo = new double[3];
            double[] zgo = new double[3];
            double[] xg2 = new double[3];
            double[] xg1 = new double[4];
            double[] yg1 = new double[4];
            double[] zg1 = new double[4];

            xg1[0] = 0.0;
            yg1[0] = 0.0;
            zg1[0] = 0.0;
            for (iii = 1; iii < nnod; iii++)
            {
                xg1[iii] = xg[iii] - xg[0];
                yg1[iii] = yg[iii] - yg[0];
                zg1[iii] = zg[iii] - zg[0];
            }
            // A triangle is treated as a quad whose fourth node repeats the third, so the midpoint
            // formulas below work unchanged.
            if(nnod==3)
            {
                xg1[3] = xg1[2];
                yg1[3] = yg1[2];
                zg1[3] = zg1[2];
            }
            // x runs from the midpoint of edge 3-0 to the midpoint of edge 1-2. Example: the unit
            // square (0,0),(1,0),(1,1),(0,1) gives (1,0.5) - (0,0.5) = (1,0,0). For a triangle, x
            // runs from the midpoint of nodes 0 and 2 to that of nodes 1 and 2.
            xgo[0] = (xg1[2] + xg1[1]) * 0.5 - (xg1[3] + xg1[0]) * 0.5;
            xgo[1] = (yg1[2] + yg1[1]) * 0.5 - (yg1[3] + yg1[0]) * 0.5;
            xgo[2] = (zg1[2] + zg1[1]) * 0.5 - (zg1[3] + zg1[0]) * 0.5;
            info = normalize(xgo,plate);
            tr[0, 0] = xgo[0];
            tr[1, 0] = xgo[1];
            tr[2, 0] = xgo[2];
            // The second in-plane vector runs from node 0 to node 3, or to node 2 for a triangle.
            // For the unit square it is (0,1,0), giving z=(0,0,1), y=(0,1,0), xl={0,1,1,0} and
            // yl={0,0,1,1}.
            xg2[0] = xg1[3]-xg1[0];
            xg2[1] = yg1[3]-yg1[0];
            xg2[2] = zg1[3]-zg1[0];
            crossprod(xgo,xg2,zgo,plate);
            info = normalize(zgo,plate);
            tr[0, 2] = zgo[0];
            tr[1, 2] = zgo[1];
            tr[2, 2] = zgo[2];
            crossprod(zgo,xgo,ygo,plate);
            info = normalize(ygo,plate);
            tr[0, 1] = ygo[0];
            tr[1, 1] = ygo[1];
            tr[2, 1] = ygo[2];
            for (iii = 0; iii < nnod; iii++)
            {
                xl[iii] = xg1[iii] * tr[0, 0] + yg1[iii] * tr[1, 0] + zg1[iii] * tr[2, 0];
                yl[iii] = xg1[iii] * tr[0, 1] + yg1[iii] * tr[1, 1] + zg1[iii] * tr[2, 1];
            }
            return info;
        }          //   ShellSTRESSTrans  //// 

          /***********************************************************************
          * Subroutines (from Solver libs)
          *                                                                      *
          * mat3x3_transpose...This subroutine takes the transpose of a 3x3      *
          *                    matrix.                                           *
          *                                                                      *
          * Variables:                                                           *
          * matrix...................Input matrix, 3x3                           *
          * transposematrix..........Output transpose of matrix, 3x3             *
          ***********************************************************************/

        public static void Transpose3x3(double[,] matrix, double[,] transposeMatrix) 
        {
              Int32 i = 0;
              Int32 j = 0;

            // transposeMatrix is written while matrix is still being read, so the two must be
            // different arrays; passing one array for both copies the lower triangle over the
            // upper.
            for (i = 0; i <= 2; i++) 
            {
                for (j = 0; j <= 2; j++) 
                {
                    transposeMatrix[i, j] = matrix[j, i];
                }
            }
          }       //   SOLVER SUBROUTINE: mat3x3_transpose   //// 

          /***********************************************************************
          * Subroutines (from Solver libs)
          *                                                                      *
          * mat3x3_mult........This subroutine multiples two 3x3 matrices        *                     *
          *                                                                      *
          * Variables:                                                           *
          * matrixA....................Matrix to multiple from left               *
          * matrixB....................Matrix to multiple from right              *
          * result.....................Result matrix [A][B], must be sized 3x3    *
          ***********************************************************************/

        public static void MatrixMult3x3(double[,] matrixA, double[,] matrixB, double[,] result) 
        {
            Int32 i = 0, j = 0, k = 0;
            double Sum = 0;

            // result[i, j] is the dot product of row i of matrixA and column j of matrixB; result
            // must not be the same array as either input, since inputs are still read after writes
            // begin.
            for(i = 0; i <= 2; i++) 
            {
                for (j = 0; j <= 2; j++) 
                {
                    Sum = 0;
                    for(k = 0; k <= 2; k++) 
                    {
                        Sum += matrixA[i, k] * matrixB[k, j];
                    }
                    result[i, j] = Sum;
                }
            }
        }       //   SOLVER SUBROUTINE: mat3x3_mult   //// 

        /**********************************************************************
        * PointInTriangle      evaluates if a point is within a shell element *
        *                      where the element could be defined using       *
        *                      either three or four nodes                     *
        *                                                                     *
        * Return Value         index of the triangle containing the point,    *
        *                      -1 if the point is not within the element      *
        *************************************************************************/

        public static int IsPointInTriangle(double[] xls, double[] yls, double xlsLoc, double ylsLoc, Int32 nnodes)
        {
            // A 4-node element is split into four triangles, each joining one edge (0-1, 1-2, 2-3
            // or 3-0) to the point at index 4, so xls and yls need five entries. For any other
            // count only triangle 0 is tested, and its apex becomes node 2.
            int nTriangles = 1; 
            int[] index1 = { 0, 1, 2, 3 };
            int[] index2 = { 1, 2, 3, 0 };
            int[] index3 = { 4, 4, 4, 4 };
            if(nnodes == 4)
            {
                nTriangles = 4;
            }
            else
            {
                index3[0] = 2;
            }

            Point3D searchPt = new Point3D(xlsLoc, ylsLoc); 

            for(int i = 0; i < nTriangles; ++i)
            {
                Point3D p1 = new Point3D(xls[index1[i]], yls[index1[i]]);
                Point3D p2 = new Point3D(xls[index2[i]], yls[index2[i]]);
                Point3D p3 = new Point3D(xls[index3[i]], yls[index3[i]]);

                Polygon3D triangle = new Polygon3D();
                triangle.AddCorner(p1, false);
                triangle.AddCorner(p2, false);
                triangle.AddCorner(p3, true);
                if(triangle.IsPointContained(searchPt, true, null))
                {
                    return i;
                }
            }
            // Fallback: a point still counts as in triangle i when it lies within one hundredth of
            // that triangle's longest side from one of its corners. Example: with a longest side
            // of 10, a point within 0.1 of a corner is accepted.
            for(int i = 0; i < nTriangles; ++i)
            {
                Point3D p1 = new Point3D(xls[index1[i]], yls[index1[i]]);
                Point3D p2 = new Point3D(xls[index2[i]], yls[index2[i]]);
                Point3D p3 = new Point3D(xls[index3[i]], yls[index3[i]]);

                double maxDist = Math.Max(Math.Max(p1.DistanceTo(p2), p2.DistanceTo(p3)), p1.DistanceTo(p3));
                if ( DoubleUtility.IsZeroWithTolerance(p1.DistanceTo(searchPt), maxDist / 100.0) || 
                     DoubleUtility.IsZeroWithTolerance(p2.DistanceTo(searchPt), maxDist / 100.0) ||
                     DoubleUtility.IsZeroWithTolerance(p3.DistanceTo(searchPt), maxDist / 100.0) )
                 {
                        return i;
                 }
            }
        return -1;
        }
        /**********************************************************************
        * TriangleArea            evaluates the area of a triangle             *
        *                                                                      *
        * Return Value            area => returns a signed value               *
        ***********************************************************************/
        public static double TriangleArea(double[] xl, double[] yl)
        {
            Debugging.AssertCondition(xl.Length > 2, "TriangleArea");
            Debugging.AssertCondition(yl.Length > 2, "TriangleArea");

            // Returns half the 2D cross product of edges 0-1 and 0-2, which is positive for
            // counterclockwise nodes. Example: (0,0),(1,0),(0,1) gives (1*1 - 0*0)*0.5 = 0.5, and
            // swapping the last two nodes gives -0.5.
            double x21 = xl[1] - xl[0];
            double x31 = xl[2] - xl[0];
            double y21 = yl[1] - yl[0];
            double y31 = yl[2] - yl[0];

            return ( x21 * y31 - x31 * y21)* 0.5;
        }

        /**********************************************************************
        * SHnTwsOp.trace             Iterates over the entire upper triangular *
        *                            matrix and writes it 1 line at a time    *
        *                            to the trace listener                    *
        *                                                                     *
        * Variables                                                           *
        * k   ........................ the representation of the upper       *
        *                              triangular stiffness matrix            *
        * dimension................... the number of columns and rows        *
        *                              in the matrical representation         *
        ***********************************************************************/
        public static void TraceUpperTriangle(double[] k, int dimension)
        {
            // k holds the upper triangle packed row by row, with row i contributing dimension - i
            // values, so it needs dimension*(dimension+1)/2 entries. For dimension 3, row 0 reads
            // k[0..2], row 1 reads k[3..4] and row 2 reads k[5].
            int offset = 0;
            string ss1 = "";
            for (int iRow = 0; iRow < dimension; iRow++)
            {
                for (int jCol = 0; jCol < dimension; jCol++)
                {
                    if (jCol >= iRow)
                    {
                        ss1 += k[offset++].ToString("E3");
                        ss1 += "\t";
                    }
                    else
                    {
                        // Ten spaces match the width of a non-negative E3 value such as
                        // 1.234E+003, which keeps the columns aligned.
                        ss1 += "          ";
                        ss1 += "\t";
                    }
                }
                ss1 += "\n";
            }
            Trace.Write(ss1);
        }   //   SUBROUTINE: SHnTwsOp.trace  ////
        private static int normalize(double[] v,string plate)
        {
            double vlength = 0.0;
            double oneoverlength = 0.0;

            // Scales v to unit length in place and returns 0; a zero-length vector is left as it
            // is and 1 is returned. The plate name is used only in the assertion text.
            vlength = Math.Sqrt(v[0] * v[0] + v[1] * v[1] + v[2] * v[2]);
            if (vlength <= 0.0)
            {
                return (1);
            }
            oneoverlength = 1.0 / vlength;
            Debugging.AssertCondition(oneoverlength > 0.0, plate + " has an invalid normal direction and should be fixed or removed");
            if(oneoverlength <= 0.0)
            {
                return(1);
            }
            v[0] *= oneoverlength;
            v[1] *= oneoverlength;
            v[2] *= oneoverlength;
            return (0);
        }        //   SUBROUTINE normalize  ////


        private static void crossprod(double[] v1,double[] v2,double[] v3, string plate) 
        {
            // Writes v1 × v2 into v3 and asserts when the result has zero length; it returns no
            // status, so a zero result flows on to the next normalize.
            v3[0] = v1[1] * v2[2] - v1[2] * v2[1];
            v3[1] = -v1[0] * v2[2] + v1[2] * v2[0];
            v3[2] = v1[0] * v2[1] - v1[1] * v2[0];
            Debugging.AssertCondition((Math.Sqrt(v3[0] * v3[0] + v3[1] * v3[1] + v3[2] * v3[2]) > 0.0), plate + " has an invalid transformation and should be fixed or removed");
        }        //   SUBROUTINE crossprod  ////

        /**********************************************************************
         * Evaluate if the Plate entity is well-defined such that local axes
         * can be established 
         */
        public static bool IsPlateTransformationValid(double[] xg, double[] yg, double[] zg, int nnod)
        {
            // Repeats the ShellStressTrans construction without writing any output, and returns
            // false at the first vector whose length is zero or counts as zero by
            // DoubleUtility.IsZero; nnod must be 3 or 4.
            int iii = 0;
            double[] xgo = new double[3];
            double[] ygo = new double[3];
            double[] zgo = new double[3];
            double[] xg2 = new double[3];
            double[] xg1 = new double[4];
            double[] yg1 = new double[4];
            double[] zg1 = new double[4];

            xg1[0] = 0.0;
            yg1[0] = 0.0;
            zg1[0] = 0.0;
            for (iii = 1; iii < nnod; iii++)
            {
                xg1[iii] = xg[iii] - xg[0];
                yg1[iii] = yg[iii] - yg[0];
                zg1[iii] = zg[iii] - zg[0];
            }
            if (nnod == 3)
            {
                xg1[3] = xg1[2];
                yg1[3] = yg1[2];
                zg1[3] = zg1[2];
            }
            xgo[0] = (xg1[2] + xg1[1]) * 0.5 - (xg1[3] + xg1[0]) * 0.5;
            xgo[1] = (yg1[2] + yg1[1]) * 0.5 - (yg1[3] + yg1[0]) * 0.5;
            xgo[2] = (zg1[2] + zg1[1]) * 0.5 - (zg1[3] + zg1[0]) * 0.5;

            // normalizeyn tests but does not scale, so the cross products below use raw edge
            // vectors and their zero tests see unscaled lengths.
            if(!normalizeyn(xgo))
            {
                return false;
            }

            xg2[0]   = xg1[3] - xg1[0];
            xg2[1]   = yg1[3] - yg1[0];
            xg2[2]   = zg1[3] - zg1[0];

            if(!crossprodyn(xgo, xg2, zgo))
            {
                return false;
            }

            if(!normalizeyn(zgo))
            {
                return false;
            }

            if(!crossprodyn(zgo, xgo, ygo))
            {
                return false;
            }

            if(!normalizeyn(ygo))
            {
                return false;
            }

            //if it has four nodes then test to see if it can be broken into 2 triangles
            //if it has three nodes then it has passed all prior tests
            if(nnod == 4)
            {
                // A quad must also pass as the triangle of its first three nodes. The call with
                // nnod 3 copies node 2 into slot 3 and cannot recurse again.
                return IsPlateTransformationValid(xg, yg, zg, 3);
            }

            return true;
        }        

        //checks whether the vector can be normalized, without changing it
        //port of normalize function from above
        internal static bool normalizeyn(double[] v)
        {
            // v is never modified; the result is false when the length, or its reciprocal, is zero
            // or counts as zero.
            double vlength = Math.Sqrt(v[0] * v[0] + v[1] * v[1] + v[2] * v[2]);
            if(vlength <= 0.0 || DoubleUtility.IsZero(vlength))
            {
                return false;
            }
            double oneoverlength = 1.0 / vlength;
            if(oneoverlength <= 0.0 || DoubleUtility.IsZero(oneoverlength))
            {
                return false;
            }
            return true;
        }

        //port of crossprod function from above
        internal static bool crossprodyn(double[] v1, double[] v2, double[] v3)
        {
            // v3 receives v1 × v2, which the caller uses as the next axis; the result is false
            // when its length is zero or counts as zero.
            v3[0] = v1[1] * v2[2] - v1[2] * v2[1];
            v3[1] = -v1[0] * v2[2] + v1[2] * v2[0];
            v3[2] = v1[0] * v2[1] - v1[1] * v2[0];
            double vlength = Math.Sqrt(v3[0] * v3[0] + v3[1] * v3[1] + v3[2] * v3[2]);
            if (vlength <= 0.0 || DoubleUtility.IsZero(vlength))
            {
                return false;
            }
            return true;
        }
    }
}
