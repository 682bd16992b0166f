namespace melveLia.Math3D
{
    /// <summary>
    /// Tridiagonal system of n rows: A[i]·x[i−1] + B[i]·x[i] + C[i]·x[i+1] = r[i]. A[0] and
    /// C[n−1] are not used.
    /// </summary>
    public class TridiagonalMatrixSolverF
    {
        public float[] A;
        public float[] B;
        public float[] C;

        public TridiagonalMatrixSolverF( int n )
        {
            A = new float[n];
            B = new float[n];
            C = new float[n];
        }

        /// <summary>
        /// Thomas algorithm: forward elimination, then back substitution. No pivoting, so it
        /// needs a diagonally dominant system such as the spline's.
        /// </summary>
        public float[] Solve( float[] r )
        {
            int n = B.Length;
            float[] c = new float[n];
            float[] x = new float[n];

            c[0] = C[0] / B[0];
            x[0] = r[0] / B[0];
            for(int i = 1; i < n; ++i) {
                float m = B[i] - A[i] * c[i - 1];
                c[i] = C[i] / m;
                x[i] = (r[i] - A[i] * x[i - 1]) / m;
            }
            for(int i = n - 2; i >= 0; --i) {
                x[i] -= c[i] * x[i + 1];
            }
            return x;
        }
    }
}
