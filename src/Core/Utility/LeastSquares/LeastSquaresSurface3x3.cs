namespace IXRARIX.Core.Utility.LeastSquares
{
    // 3x3 Matrix Model
    // f(x,y)= Ax^2y^2 + Bx^2y + Cxy^2 + Dx^2 + Ey^2 + Fxy + Gx + Hy + i
    // Each unknown must appear at least once (3x3 minimum number of points) to obtain a unique solution. 
    public class LeastSquaresSurface3x3
    {

        /// <summary>
        /// Static, so every instance shares these counts and each constructor resets them to 9.
        /// </summary>
        static int M, N;
       
        //Define Arrays
double[,] FMatrix;
        double[] C, Y, W;

        int num_int_points;
        //Constructor

        public LeastSquaresSurface3x3(ref double[] x, ref double[] y, ref double[] z)
        {

            M = 9;	//Number of unknowns 
            // Only the first nine entries of x, y and z are read, so each array must hold at least
            // nine values.
            N = 9;	//Number of data points 

            //Declare and initialize the arrays of floats 
            FMatrix = new double[N, M];
            C = new double[N];

            Y = new double[N];
            W = new double[N];

            // Grid cells per side, so each integral makes 10,000 Evaluate calls.
            num_int_points = 100;

            //Build the F matrix (M by N)
            //Fij = Ci(Xj) 
            //Ci=C[i] function chosen
            //Xj=x[j] data abscissa of point j 

            

            for (int i = 0; i < N; i++)
            {
                //C1(x)=1  constant function 
                FMatrix[i, 0] = 1.0;
                //C2(x)=x  linear function  
                FMatrix[i, 1] = x[i];
                //C2(x)=y  linear function  
                FMatrix[i, 2] = y[i];
                //C3(x)=xy
                FMatrix[i, 3] = x[i] * y[i];
                //C2(x)=x^2  quadratic function  
                FMatrix[i, 4] = x[i] * x[i];
                //C2(x)=y^2  quadratic function  
                FMatrix[i, 5] = y[i] * y[i];
                //C2(x)=x^2y
                FMatrix[i, 6] = x[i] * x[i] * y[i];
                //C2(x)=xy^2
                FMatrix[i, 7] = x[i] * y[i] * y[i];
                //C2(x)=x^2 y^2
                FMatrix[i, 8] = x[i] * x[i] * y[i] * y[i];

                //Build the Y (y[N])
                //Yj= data value at Xj
                Y[i] = z[i];

                // Equal weights give every point the same influence on the fit.
                W[i] = 1;
            }


            //Make the call to solve the least squares problem      
            leastsquares.buildgeneralleastsquares(ref Y, ref W, ref FMatrix, N, M, ref C);            

        }

        public double Evaluate(double x, double y)
        {
            // Coefficient order must match the FMatrix columns: 1, x, y, xy, x^2, y^2, x^2y, xy^2,
            // x^2y^2.
            return (C[0] + C[1] * x + C[2] * y + C[3] * x * y + C[4] * x * x + C[5] * y * y + 
                C[6] * x * x * y + C[7] * x * y * y + C[8] * x * x * y * y);
        }

        //Circle assumed at the origin
        public double IntegrateCircle(double x, double y, double radius)
        {
            double xs = -radius;

            double ys = -radius;

            // For radius 0.5, dx = dy = 0.01 and each cell adds area 0.0001.
            double dx = (2.0*radius)/ (double)num_int_points;
            double dy = dx;

            double radSQ = radius * radius;

            double int_da = dx * dy;

            double value = 0.0;

            for (int i = 0; i < num_int_points; i++)
            {
                for (int j = 0; j < num_int_points; j++)
                {
                    
                    // Offsets are measured from the centre (x, y), and each cell is sampled at its
                    // lower-left corner.
                    if ((xs * xs + ys * ys)<=radSQ)
                        value = value + (Evaluate(xs+x, ys+y) * int_da);
                    ys = ys + dy;
                }
                // Restart the column at the bottom edge for the next x step.
                ys = -radius;
                xs = xs + dx;
            }

            return value;
        }

        public double IntegrateRectangle(double x, double y, double x_w, double y_w)
        {
            double xs = -x_w / 2.0;

            double ys = -y_w / 2.0;

            // For x_w = 2 and y_w = 1, dx = 0.02, dy = 0.01 and cell area 0.0002.
            double dx = (x_w) / (double)num_int_points;
            double dy = (y_w) / (double)num_int_points;

            double int_da = dx * dy;

            double value = 0.0;

            for (int i = 0; i < num_int_points; i++)
            {
                if (xs <= x_w / 2 && xs >= -x_w / 2)
                {
                    for (int j = 0; j < num_int_points; j++)
                    {
                        if (ys <= y_w / 2 && ys >= -y_w / 2)
                        {
                            value = value + (Evaluate(xs + x, ys + y) * int_da);
                            ys = ys + dy;
                        }
                    }
                }
                ys = -y_w / 2.0;
                xs = xs + dx;
            }

            return value;
        }

    } 

}
