/*
 * Interpolating cubic spline through points (px[i], py[i]) with x ascending. The constructor
 * solves a tridiagonal system for the slope at each knot, then stores two numbers a, b per
 * interval. Each interval follows q(t) = (1-t)·y0 + t·y1 + t(1-t)(a(1-t) + b·t) in local t = 0..1.
 * Y and dY find the interval by binary search and evaluate that form; the static helpers can also
 * be used on their own. The px and py arrays are kept by reference, not copied.
 */
using System;
using System.Linq;

namespace melveLia.Math3D
{
    public class CubicSpline
    {
        private float[]   a;
        private float[]   b;
        private float[]  px;
        private float[]  py;


        public CubicSpline()
        { }

        // X & Y must be ordered !
        public CubicSpline( float[] pX, float[] pY, float startSlope, float endSlope )
        {
            px = pX;
            py = pY;
            SolveAB( startSlope, endSlope );
        }

        public CubicSpline( float[] pX, float[] pY )
            : this( pX, pY, float.NaN, float.NaN )
        { }

        public float[] A
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return a; }
        }

        public float[] B
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return b; }
        }

        public float[] PX
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return px; }
        }

        public float[] PY
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return py; }
        }

        public int SegmCount
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { if (a != null) { return a.Length; } else { return 0; } }
        }

        /// <summary>
        /// Binary search for the i with px[i] ≤ x &lt; px[i+1]. For px = {0,1,3}, x = 2 exits with
        /// left = 2, and the final check steps back to 1. x below px[0] gives 0, and x at or beyond
        /// the last knot gives px.Length - 1.
        /// </summary>
        private int SegmIndexOfX( float x )
        {
            int left = 0;
            int right = px.Length;
            while (left < right) {
                int center = (left + right) / 2;
                if (x < px[center]) {
                    right = center;
                } else if (x > px[center]) {
                    left = center + 1;
                } else {
                    return center;
                }
            }
            // After the loop, left points at the first knot greater than x or past the end, so it
            // steps back one to the interval's start.
            if (left > 0 && (left == px.Length || x < px[left])) {
                left--;
            }
            return left;
        }

        /// <summary>
        /// Slopes k[i] come from the tridiagonal system in which row i couples k[i-1], k[i] and
        /// k[i+1] through A, B and C. Fewer than two points, or an infinite end slope, throws
        /// before anything is stored.
        /// </summary>
        private void SolveAB( float startSlope, float endSlope )
        {
            if (float.IsInfinity( startSlope ) || float.IsInfinity( endSlope )) {
                throw new System.Exception( "startSlope and endSlope cannot be infinity." );
            }

            if (px.Length < 2) {
                throw new System.Exception( "Min. (2) px/py points are required" );
            }

            int n = px.Length;
            float[] r = new float[n];

            // create the tridiagonal matrix

            TridiagonalMatrixSolverF M = new TridiagonalMatrixSolverF( n );
            float dX;
            float dY;

            // left most segment
            if (float.IsNaN( startSlope )) {
                // NaN start slope: this row sets the second derivative to zero at the first knot,
                // 2k0/dx + k1/dx = 3·dy/dx².
                dX = px[ 1 ] - px[ 0 ];
                M.C[0] = 1 / dX;
                M.B[0] = 2 * M.C[0];
                r[0] = 3 * (py[1] - py[0]) / (dX * dX);
            } else {
                // Given slope: the row reduces to k0 = startSlope as long as C[0] stays zero.
                M.B[0] = 1;  r[0] = startSlope;
            }

            // internal segments
            for(int i = 1; i < n-1; ++i) {
                dX = px[i] - px[i - 1];
                float dX2 = px[i + 1] - px[i];

                // Interior rows match second derivatives from both neighbouring intervals at knot
                // i, weighted by the inverse interval widths.
                M.A[i] = 1 / dX;
                M.C[i] = 1 / dX2;
                M.B[i] = 2 * (M.A[i] + M.C[i]);

                dY = py[i] - py[i-1];
                float dY1 = py[i + 1] - py[i];
                r[i] = 3 * (dY / (dX * dX) + dY1 / (dX2 * dX2));
            }

            // right most segment
            if (float.IsNaN( endSlope )) {
                dX = px[ n - 1] - px[ n - 2];
                dY = py[ n - 1] - py[ n - 2];
                M.A[ n - 1 ] = 1 / dX;
                M.B[ n - 1 ] = 2 * M.A[ n-1 ];
                r[ n - 1 ] = 3 * (dY / (dX * dX));
            } else {
                M.B[ n - 1 ] = 1; r[ n - 1 ] = endSlope;
            }


            // solves Ax=b with the Thomas algorithm (from Wikipedia)
            float[]  s = M.Solve( r );

            // calculate A & B
            a = new float[ n-1 ];
            b = new float[ n-1 ];

            // Converts knot slopes into the per-interval a and b: a uses the slope at the
            // interval's start and b the slope at its end, each taken relative to the chord dy.
            for(int i = 1; i < n; ++i) {
                dX = px[i] - px[i - 1];
                dY = py[i] - py[i-1];
                a[i-1] = s[i-1] * dX - dY;
                b[i-1] = -s[i] * dX + dY;
            }
        }

        public float Y( float x )
        {
            int segmIdx = SegmIndexOfX( x );
            int nextSegmIdx = segmIdx + 1;
            // At or past the last knot the search returns the final index, which is moved back so
            // the last interval is used, extrapolating its cubic.
            if (nextSegmIdx == px.Length) {
                segmIdx--;
                nextSegmIdx--;
            }
            return Y_x( x , px[segmIdx] , px[nextSegmIdx] , py[segmIdx] , py[nextSegmIdx] , a[segmIdx] , b[segmIdx] );
        }

        public float dY( float x )
        {
            int segmIdx = SegmIndexOfX( x );
            int nextSegmIdx = segmIdx + 1;
            if (nextSegmIdx == px.Length) {
                segmIdx--;
                nextSegmIdx--;
            }
            return dY_x( x , px[segmIdx] , px[nextSegmIdx] , py[segmIdx] , py[nextSegmIdx] , a[segmIdx] , b[segmIdx] );
        }

        public static float Y_x( float x , float x0 , float x1 , float y0 , float y1 , float a , float b )
        {
            float dx = (x1-x0);
            return Y_t( (x - x0) / dx , y0 , y1 , a , b );
        }

        /// <summary>
        /// At t = 0 this gives y0 and at t = 1 it gives y1, whatever a and b are, so the curve
        /// always passes through the knots.
        /// </summary>
        public static float Y_t( float t , float y0 , float y1 , float a, float b )
        {
           //     q(t) = (1 - t) * p0 + t * p1 + t * (1 - t) * ( a * (1 - t) + b * t)
           //     q(t) = (1 - t) * p0 + t * p1 + t * (1 - t) * (a + (b - a) * t)

            return (1-t) * y0 + t * y1 + t * (1 - t) * ( a * (1 - t) + b * t);
        }

        public static float dY_x( float x , float x0 , float x1 , float y0 , float y1 , float a , float b )
        {
            float dx = (x1 - x0);
            return dY_t( (x - x0) / dx , x0 , x1 , y0 , y1 , a , b );
        }

        /// <summary>
        /// Divides by dx so the result is dy/dx, not dy/dt.
        /// </summary>
        public static float dY_t( float t , float x0 , float x1 , float y0 , float y1 , float a , float b )
        {
            float dx = (x1 - x0);

            //     q(t) = (1 - t) * p0 + t * p1 + t * (1 - t) * ( a * (1 - t) + b * t)

            return (y1 - y0) / dx + (1 - 2 * t) * (a * (1-t)  + b * t) / dx + t * (1-t) * (b - a) / dx ;
        }

        public static float d2Y_x( float x, float x0, float x1, float a, float b )
        {
            float dx = (x1 - x0);
            return d2Y_t( (x - x0) / dx , x0 , x1 , a , b );
        }

        /// <summary>
        /// Second derivative in x; at t = 0 it is 2(b - 2a)/dx².
        /// </summary>
        public static float d2Y_t( float t , float x0 , float x1 , float a , float b )
        {
            float dx = (x1 - x0);

            //     q(t) = (1 - t) * p0 + t * p1 + t * (1 - t) * ( a * (1 - t) + b * t)

            return 2 * (b - 2*a + (a-b)*3*t)  / (dx * dx);
        }

    }
}
