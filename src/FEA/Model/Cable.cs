using IXRARIX.Core.Geometry;
using IXRARIX.Core.Interfaces;
using IXRARIX.Core.Utility;
using System;

namespace IXRARIX.FEA.Model
{
    /// <summary>
    /// This serves as a reduced finite element model for a cable spanning between two nodes.  Since 
    /// we are not simulating self weight deflecting the cable, it is modeled as a linear spring with 
    /// a stiffness (K) equal to
    /// 
    ///      K = AE/X
    /// 
    /// Where A is the area of the cable, E is the modulus of elasticity of the cable, and X is the 
    /// unstretched catenary length of the cable.
    /// </summary>
    public class Cable : FEAData
    {
        private Node mNode1;
        private Node mNode2;
        private double mCatenaryLength;
        private double mStraightLength;
        private Material mMaterial;
        private readonly double mArea;
        private readonly double mSectionModulus;
        // This is used to remember the results from the last time we called g_Catenary_Length, in case 
        // we immediately go back and call Location() with the same mX, mY, mA, mW, and mE.
        private CatenaryLength.Results mLastResults;

        /// <summary>
        /// Construct a cable specified by two nodes, a material, a diameter and a sag length
        /// </summary>
        public Cable(string id, Node n1, Node n2, Material m, double diameter, double sagLength)
          : base(id)
        {
            Debugging.AssertCondition(n1 != null, "node 1 does not exist");
            Debugging.AssertCondition(n2 != null, "node 2 does not exist");
            Debugging.AssertCondition(n1 != n2, "node 1 and node 2 cannot be the same");
            Debugging.AssertCondition(m != null, "material does not exist");
            Debugging.AssertCondition(diameter > 0.0, "diameter must be positive");
            Debugging.AssertCondition(sagLength > 0.0, "sag length must be positive");
            mNode1 = n1;
            mNode2 = n2;
            // The straight length is fixed when the cable is built, so later node moves do not
            // change it or the transformation matrix.
            mStraightLength = n1.DistanceTo(n2);
            mMaterial = m;
            // Solid circular section: area is pi d squared over 4, so d = 2 gives about 3.1416.
            mArea = System.Math.PI * diameter * diameter / 4.0;
            // Section modulus of a solid circle is pi d cubed over 32; d = 2 gives about 0.785.
            mSectionModulus = System.Math.PI * diameter * diameter * diameter / 32.0;
            mCatenaryLength = sagLength;
            mLastResults = null;
        }
        /// <summary>
        /// The first node of the cable
        /// </summary>
        public Node Node1
        {
            get
            {
                return mNode1;
            }
        }

        /// <summary>
        /// The second node of the cable
        /// </summary>
        public Node Node2
        {
            get
            {
                return mNode2;
            }
        }

        /// <summary>
        /// The catenary length of the cable
        /// </summary>
        public double CatenaryLength
        {
            get
            {
                return mCatenaryLength;
            }
        }

        /// <summary>
        /// The straight length of the cable
        /// </summary>
        public double StraightLength
        {
            get
            {
                return mStraightLength;
            }
        }

        /// <summary>
        /// The material of the cable
        /// </summary>
        public Material Material
        {
            get
            {
                return mMaterial;
            }
        }

        public double Area
        {
            get
            {
                return mArea;
            }
        }
        /// <summary>
        /// The total weight of the cable
        /// </summary>
        public double Weight
        {
            get
            {
                // Weight uses the catenary length rather than the straight length, since the
                // sagging cable is longer than the chord.
                return mMaterial.Gamma * mArea * mCatenaryLength;
            }
        }

        /// <summary>
        /// Use the catenary cable parameters to find the location of the cable at the 
        /// desired fraction along the cable length
        /// </summary>
        /// <param name="fraction">The decimal fraction 0 (node 1) to 1 (node 2) along the cable for evaluation</param>
        /// <param name="lx_out">The horizontal distance along the sag plane from node 1 of the cable (out)</param>
        /// <param name="ly_out">The vertical distance along the sag plane from node 1 of the cable (out)</param>
        public Point3D CatenaryLocation(double fraction, ref double lx_out, ref double ly_out)
        {
            // The cached results are passed by reference so a repeated call with the same inputs
            // can reuse them.
            return IXRARIX.FEA.Model.CatenaryLength.CatenaryLocation(new CatenaryLength.Input(mNode1, mNode2, mCatenaryLength, mMaterial.E, mMaterial.Gamma, mArea), fraction, ref mLastResults, out lx_out, out ly_out);
        }

        public void TransformationMatrix(ref double[,] t, bool isSpaceStructure)
        {
            // A new matrix is always allocated, so if the length or a node check fails the caller
            // receives all zeros.
            t = new double[3, 3];
            double L = mStraightLength;
            Debugging.AssertCondition(L > 0.0, "Straight length must be positive");
            Debugging.AssertCondition(Node1 != null, "Node 1 does not exist");
            Debugging.AssertCondition(Node2 != null, "Node 2 does not exist");
            if (L > 0.0 && Node1 != null && Node2 != null)
            {
                for (int i = 0; i <= 2; i++)
                {
                    for (int j = 0; j <= 2; j++)
                    {
                        t[i, j] = 0.0;
                    }
                }
                double x1 = Node1.X;
                double y1 = Node1.Y;
                double z1 = Node1.Z;

                double x2 = Node2.X;
                double y2 = Node2.Y;
                double z2 = Node2.Z;

                // Row 0 holds the direction cosines of the local axis from node 1 to node 2; for
                // nodes (0,0,0) and (3,4,0) with L = 5 it is (0.6, 0.8, 0).
                t[0, 0] = (x2 - x1) / L;
                t[0, 1] = (y2 - y1) / L;
                t[0, 2] = (z2 - z1) / L;

                double psi = 0.0; // this code assumes there is no element roll

                if (isSpaceStructure)
                {
                    double Sn = System.Math.Sin(psi);
                    double Cn = System.Math.Cos(psi);
                    // This is the length of the chord's projection onto the global X-Z plane, so
                    // Xnorm is the cosine of the angle between the chord and that plane.
                    double normt00 = t[0, 0] * L * (t[0, 0] * L) + t[0, 2] * L * (t[0, 2] * L);
                    normt00 = System.Math.Sqrt(normt00);
                    double t20_over_normt00;
                    double Xnorm = normt00 / L;
                    // Below 0.01 the chord is nearly along Y and dividing by its X-Z projection
                    // loses accuracy, so the vertical branch is used instead.
                    if (Xnorm > 0.01)
                    {
                        t20_over_normt00 = t[0, 2] * L / normt00;
                        double t01 = t[0, 1];
                        double t00_dev_normt00 = t[0, 0] * L / normt00;
                        t[1, 0] = -t20_over_normt00 * Sn - t00_dev_normt00 * t01 * Cn;
                        t[1, 1] = Xnorm * Cn;
                        t[1, 2] = t00_dev_normt00 * Sn - t20_over_normt00 * t01 * Cn;
                        // Row 2 is the cross product of rows 0 and 1, which completes a
                        // right-handed orthogonal set.
                        t[2, 0] = t[0, 1] * t[1, 2] - t[0, 2] * t[1, 1];
                        t[2, 1] = t[0, 2] * t[1, 0] - t[0, 0] * t[1, 2];
                        t[2, 2] = t[0, 0] * t[1, 1] - t[0, 1] * t[1, 0];
                    }
                    else // Cable is vertical
                    {
                        // This yields +1 or -1 depending on whether the cable runs up or down
                        // along Y; here t[0, 1] cannot be zero because the X-Z projection is
                        // almost zero.
                        double t01Sign = System.Math.Abs(t[0, 1]) / t[0, 1];
                        t[1, 0] = -Cn * t01Sign;
                        t[1, 1] = 0.0;
                        t[1, 2] = Sn;
                        t[2, 0] = Sn * t01Sign;
                        t[2, 1] = 0.0;
                        t[2, 2] = Cn;
                    }
                }
                else // 2D code
                {
                    t[2, 0] = 0.0;
                    t[2, 1] = 0.0;
                    t[2, 2] = 1.0;
                    // In 2D the local y axis is the chord direction turned 90 degrees in the
                    // plane, and local z stays the global Z.
                    t[1, 0] = -t[0, 1];
                    t[1, 1] = t[0, 0];
                    t[1, 2] = 0.0;
                };
            }
        }
    }
}
