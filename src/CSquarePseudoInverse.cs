/*
 * Computes the pseudo-inverse of a square float matrix through a singular value decomposition
 * written out by hand. PInv calls svd, which copies the input, seeds two identity matrices and
 * hands all three to SVD0. SVD0 reduces the copy to upper bidiagonal form with reflections, then
 * runs shifted QR sweeps built from GivensL and GivensR until the superdiagonal is negligible.
 * Every step keeps U·S·V equal to the input, so the orthogonal factors collect in the
 * accumulators. PInv inverts the large singular values and multiplies the factors back with
 * GemmTransposeAB.
 */
using System;
using System.Linq;

namespace melveLia.Math3D
{
	public static class CSquarePseudoInverse
	{
        public static int UniRows<T>(T[,] A)
		{
			return A.GetLength(0);
		}

        public static bool IsSquare<T>(T[,] A)
        {
            return A != null && A.GetLength(0) == A.GetLength(1);
        }

        public static T Get<T>(T[,] A, int row, int col) {
			return A[row, col];
		}

        public static void Set<T>(T[,] A, int row, int col, T value)
        {
            A[row, col] = value;
        }

        public static void Add(float[,] A, int row, int col, float value)
        {
            A[row, col] += value;
        }

        public static void Sub(float[,] A, int row, int col, float value)
        {
            A[row, col] -= value;
        }

        public static void Mul(float[,] A, int row, int col, float value)
        {
            A[row, col] *= value;
        }

        /// <summary>
        /// Writes r[j,i] = Σk a[i,k]·b[k,j], so r = (a·b)ᵀ, with every matrix taken as m×m for m
        /// the row count of r; r must be a separate array, because entries are overwritten while
        /// the sums still read a and b.
        /// </summary>
        private static void GemmTransposeAB(float[,] a, float[,] b, float[,] r)
        {
            int m = UniRows(r);
            for (int j = 0; j < m; j++)
            {
                for (int i = 0; i < m; i++) {
                    float sum = 0;
                    for (int k = 0; k < m; k++) {
                        sum += Get(a, i, k) * Get(b, k, j);
                    }
                    Set(r, j, i, sum);
                }
            }
        }

        /// <summary>
        /// Rows m and m+1 become c·row_m − s·row_(m+1) and s·row_m + c·row_(m+1), with c = a/r and
        /// s = −b/r, which turns a column holding (a, b) there into (r, 0): a = 3, b = 4 gives r =
        /// 5, c = 0.6, s = −0.8 and (5, 0). d0 and d1 are read before the Add calls change the row.
        /// </summary>
        private static void GivensL(float[,] S, int m, float a, float b)
        {
            float r = (float)Math.Sqrt(a * a + b * b);
            // With a = b = 0 there is nothing to rotate and c and s would divide by zero.
            if (r == 0)
                return;

            float c = a / r;
            float s = -b / r;

            for (int i = UniRows(S), j = 0; j < i; j++)
            {
                var d0 = Get<float>(S, m, j);
                var d1 = Get<float>(S, m + 1, j);

                Add(S, m, j, d0 * (c - 1));
                Add(S, m, j, d1 * (-s));

                Add(S, m + 1, j, d0 * s);
                Add(S, m + 1, j, d1 * (c - 1));
            }
        }

        /// <summary>
        /// Column form of GivensL: it computes S·G where GivensL computes Gᵀ·S for the same a and
        /// b, so applying one to S and the other to a neighbouring factor leaves their product
        /// unchanged.
        /// </summary>
        private static void GivensR(float[,] S, int m, float a, float b)
        {
            float r = (float)Math.Sqrt(a * a + b * b);
            if (r == 0)
                return;

            float c = a / r;
            float s = -b / r;

            var uniRows = UniRows(S);
            for (int i = 0; i < uniRows; i++)
            {
                float d0 = Get(S, i, m);
                float d1 = Get(S, i, m + 1);

                Add(S, i, m, d0 * (c - 1));
                Add(S, i, m, d1 * (-s));

                Add(S, i, (m + 1), d0 * s);
                Add(S, i, (m + 1), d1 * (c - 1));
            }
        }

        /// <param name="eps">Convergence tolerance; a negative value uses 64 times the machine epsilon.</param>
        private static bool SVD0(float[,] U, float[,] S, float[,] V, float eps = -1)
        {
            // Bidiagonalisation: for each i, H = I − w·wᵀ clears column i below the diagonal
            // (applied to the rows of S and the columns of U), then a second H clears row i right
            // of the superdiagonal (applied to the columns of S and the rows of V). Since H·H = I,
            // U·S·V keeps its starting value.
            for (int i = 0; i < UniRows(U); i++)
            {
                float p = Get(S, i, i);    // Reflection
                if (p < 0) p = -p;

                // Get sigma		
                float q = 0;
                for (int j = i; j < UniRows(U); j++) q += Get(S, j, i) * Get(S, j, i);
                if (q > 0) q = 1 / (float)Math.Sqrt(q);
                // Here q = 1/‖x‖ for x the column from row i down, and p = |x_i|, so ‖w‖² = r² +
                // s²(‖x‖² − p²) = (1 + p/‖x‖) + (1 − p/‖x‖) = 2, which makes I − w·wᵀ a
                // reflection. An all-zero column gets r = 0 and s = 0, so w is zero and H is the
                // identity.
                float r = (float)Math.Sqrt(1 + p * q);
                float s = q / r;

                if (q == 0) r = 0;

                float[] w = new float[UniRows(U)];
                w[i] = -r;

                for (int j = i + 1; j < UniRows(U); j++)
                	w[j] = -s * Get(S, j, i);

                if (Get(S, i, i) < 0)
                {
                    for (int j = i + 1; j < UniRows(U); j++)
                        w[j] = -w[j];
                }

                // Right-multiply by reflector
                for (int k = i; k < UniRows(U); k++)
                {
                	var temp = 0.0f;
                    // temp is wᵀ times column k, so subtracting temp·w applies H to that column;
                    // rows above i stay, since w is zero there.
                    for (int l = i; l < UniRows(U); l++) temp += Get(S, l, k) * w[l];
                    for (int l = i; l < UniRows(U); l++) Sub(S, l, k,temp * w[l]);
                }

                // Accumulate into the u matrix
                for (int j = 0; j < UniRows(U); j++)
                {
                	var temp = 0.0f;
                    for (int k = i; k < UniRows(U); k++) temp += Get(U, j, k) * w[k];
                    for (int k = i; k < UniRows(U); k++) Sub(U, j, k, temp * w[k]);
                }

                if (i < UniRows(U) - 1)
                {
                    p = Get(S, i, (i + 1));
                    if (p < 0) p = -p;

                    q = 0;
                    for (int j = i + 1; j < UniRows(U); j++) q += Get(S, i, j) * Get(S, i, j);
                    if (q > 0) q = 1 / (float)Math.Sqrt(q);
                    r = (float)Math.Sqrt(1 + p * q);
                    s = q / r;

                    if (q == 0) r = 0;

                    w[i + 1] = -r;
                    for (int j = i + 2; j < UniRows(U); j++)
                        w[j] = -s * Get(S, i, j);

                    if (Get(S, i, (i + 1)) < 0)
                    {
                        for (int j = i + 2; j < UniRows(U); j++)
                            w[j] = -w[j];
                    }

                    // Right-multiply by reflector
                    for (int j = i; j < UniRows(U); j++)
                    {
                    	var temp = 0.0f;
                        for (int k = i + 1; k < UniRows(U); k++) temp += Get(S, j, k) * w[k];
                        for (int k = i + 1; k < UniRows(U); k++) Sub(S, j, k, temp * w[k]);
                    }

                    // Accumulate into the v matrix
                    for (int j = 0; j < UniRows(U); j++)
                    {
                    	var temp = 0.0f;
                        for (int k = i + 1; k < UniRows(U); k++) temp += Get(V, k, j) * w[k];
                        for (int k = i + 1; k < UniRows(U); k++) Sub(V, k, j, temp * w[k]);
                    }
                }
            } // for i

            int j0 = 0;
            int k0 = 0;
            if (eps < 0)
            {
                eps = 1;
                while (eps + 1 > 1) 
                    eps *= 0.5f;
                eps *= 64;
            }

            // Each outer pass runs one QR sweep on the next unreduced block; k0 counts passes and
            // after five times the row count the method returns false with the matrices partly
            // reduced, so a 4×4 input gets at most 20 sweeps.
            while (j0 < UniRows(U) - 1)
            {
                k0++;
                if (k0 > UniRows(U) * 5)
                {
                    return false;
                }

                float max = 0;
                for (int i = 0; i < UniRows(U); i++)
                {
                    max = Math.Max(max, Math.Abs(Get(S, i, i)));
                }
                for (int i = 0; i < UniRows(U) - 1; i++)
                {
                    max = Math.Max(max, Math.Abs(Get(S, i, i + 1)));
                }
                while (j0 < UniRows(U) - 1)
                {
                    if (Math.Abs(Get(S, j0, j0 + 1)) <= eps * max) j0++;
                    else
                        break;
                }

                if (j0 != UniRows(U) - 1)
                {
                    // n ends one past the block: at the next negligible superdiagonal entry or at
                    // the row count. For a 5×5 matrix with superdiagonal (0, 5, 3, 0), j0 = 1 and
                    // n = 4, so the sweep covers rows and columns 1 to 3.
                    int n = j0 + 2;
                    for (; n < UniRows(U); n++)
                        if (Math.Abs(Get(S, n - 1, n)) > eps * max)
                        { }
                        else
                            break;

                    float c1, c2;
                    // c1 = 0, c2 = 1 makes the first rotation swap the two columns, one negated,
                    // instead of computing a shift from near-zero values.
                    if (n - j0 == 2 && Math.Abs(Get(S, j0, j0)) < eps * max && Math.Abs(Get(S, j0 + 1, j0 + 1)) < eps * max)
                    { // Shortcut for 2x2's
                        c1 = 0;
                        c2 = 1;
                    }
                    else
                    { // Wilkins Shift
                        // t1 and ds are the diagonal and t2 = t3 the off-diagonal entry of the
                        // trailing 2×2 block of SᵀS; ts is minus half its trace and det its
                        // determinant, so −ts ± √(ts² − det) are its eigenvalues, and the one
                        // nearer ds becomes the shift.
                        float t1 = Get(S, n - 2, n - 2) * Get(S, n - 2, n - 2);
                        if ((n - j0) > 2) t1 += Get(S, n - 3, n - 2) * Get(S, n - 3, n - 2);


                        var t2 = Get(S, n - 2, n - 2) * Get(S, n - 2, n - 1);
                        var t3 = Get(S, n - 2, n - 2) * Get(S, n - 2, n - 1);

                        var ds = Get(S, n - 1, n - 1) * Get(S, n - 1, n - 1) + Get(S, n - 2, n - 1) * Get(S, n - 2, n - 1);

                        var ts = -(t1 + ds) / 2;
                        var det = t1 * ds - t2 * t3;

                        float t1_;
                        if (ts * ts - det > 0)
                        {
                            t1_ = (float)Math.Sqrt(ts * ts - det);
                        }
                        else
                        {
                            // ts² − det equals ((t1 − ds)/2)² + t2·t3, so when rounding makes the
                            // first form non-positive it is recomputed in this form, and taken as
                            // 0 if that is not positive either.
                            t1 = (t1 - ds) / 2;
                            t2 = -t2 * t3;
                            if (t1 * t1 - t2 > 0)
                                t1_ = (float)Math.Sqrt(t1 * t1 - t2);
                            else
                                t1_ = 0;
                        }
                        var u = (-ts + t1_);
                        var v = (-ts - t1_);

                        t1 = u - ds;
                        if (t1 < 0) t1 = -t1;
                        t2 = v - ds;
                        if (t2 < 0) t2 = -t2;

                        var ds_ = (t1 < t2 ? u : v);

                        // The leading two entries of the first column of SᵀS minus the shift; the
                        // first rotation is chosen to zero the second.
                        c1 = Get(S, j0, j0) * Get(S, j0, j0) - ds_;
                        c2 = Get(S, j0, j0) * Get(S, j0, j0 + 1);
                    }

                    // Bulge chase: the right rotation on columns i, i+1 leaves an entry below the
                    // diagonal, the left rotation removes it and leaves one at (i, i+2), which the
                    // next pass's c1, c2 target, pushing it down until it leaves the block. U and
                    // V take the matching rotations.
                    for (int i = j0; i < n - 1; i++)
                    {
                        GivensR(S, i, c1, c2);
                        GivensL(V, i, c1, c2);
                        c1 = Get(S, i, i);
                        c2 = Get(S, i + 1, i);
                        GivensL(S, i, c1, c2);
                        GivensR(U, i, c1, c2);
                        if (i + 2 < n)
                        {
                            c1 = Get(S, i, i + 1);
                            c2 = Get(S, i, i + 2);
                        }
                    }

                    // Clean up what I've distrupted
                    for (int i = j0; i < n - 1; i++)     // Bulge
                        for (int x = 0; x < UniRows(U); x++)
                            if (i > x || i + 1 < x)
                                Set(S, i, x, 0);

                    // After the chase the block is bidiagonal up to rounding, so entries outside
                    // the diagonal and superdiagonal in the swept rows and columns are forced to
                    // zero; zeroed negligible superdiagonal entries then let the j0 and n scans
                    // split there.
                    for (int i = 0; i < UniRows(U); i++)   // Fringes
                        for (int x = j0; x < n - 1; x++)
                            if (i > x || i + 1 < x)
                                Set(S, i, x, 0);

                    for (int i = 0; i < UniRows(U) - 1; i++) // Elements below/above eps
                        if (Math.Abs(Get(S, i, i + 1)) <= eps * max)
                            Set(S, i, i + 1, 0);
                }
            }

            return true;
		}

		/// <param name="aM">IN</param>
		/// <param name="S">OUT</param>
		/// <param name="uM">OUT</param>
		/// <param name="vtM">OUT</param>
		private static bool svd(float[,] aM, float[] S, float[,] uM, float[,] vtM)
		{
            // Works on a copy of the rows×rows block, with u and v seeded as identity so SVD0's
            // invariant reads aM = u·a·v.
            var uniRows = UniRows(aM);
			float[,] u = new float[uniRows, uniRows];
			float[,] v = new float[uniRows, uniRows];
			float[,] a = new float[uniRows, uniRows];

			for (int i = 0; i < uniRows; i++)
			{
				for (int j = 0; j < uniRows; j++)
				{
					Set(a, i, j, Get(aM, i, j));
				}
			}

			for (int i = 0; i < uniRows; i++)
			{
				Set(u, i, i, 1);
				Set(v, i, i, 1);
			}
			if (!SVD0(u, a, v))
				return false;
			for (int i = 0; i < uniRows; i++)
				S[i] = Get(a, i, i);
			for (int i = 0; i < uniRows; i++)
			{
				for (int j = 0; j < uniRows; j++)
				{
					// Afterwards aM = vtM·diag(|S|)·uM: the sign of each S[i] moves into row i of
					// uM, so S[1] = −2 flips row 1 of v and is stored as 2.
					Set(uM, i, j, Get(v, i, j) * (S[i] < 0 ? -1f : +1f));
					Set(vtM, i, j, Get(u, i, j));
				}
			}
			for (int i = 0; i < uniRows; i++)
				S[i] = Math.Abs(S[i]);

			return true;
		}

        /// <summary>
        /// result must be rows×rows. Singular values below eps times the largest one are cleared;
        /// the default is 64·2⁻²⁴, the tolerance SVD0 converges to.
        /// </summary>
        public static bool PInv(float[,] aM, float[,] result, float eps = 64f / 16777216f)
        {
            // Only the rows×rows block of aM is read, so aM needs at least as many columns as
            // rows. The result is (vtM·diag(1/s)·uM)ᵀ = uMᵀ·diag(1/s)·vtMᵀ, the pseudo-inverse
            // since both factors are orthogonal. On failure result is left unchanged.
            int rows = UniRows(aM);
            float[] s = new float[rows];
            float[,] u = new float[rows, rows];
            float[,] v = new float[rows, rows];

            if (!svd(aM, s, u, v))
            {
                return false;
            }

            // Values below eps times the largest singular value become zero instead of being
            // inverted, which drops those directions from the result. SVD0 does not sort them.
            var dif = s.Max() * eps;
            // Calculate reciprocal values (small values will be cleared)
            for (int i = 0; i < rows; i++)
            {
                // Example: s = (4, 0.5, 1e−6) with the default eps ≈ 3.8e−6 gives dif ≈ 1.5e−5 and
                // s becomes (0.25, 2, 0). All-zero s gives an all-zero result; with zero rows s is
                // empty and Max throws.
                if (s[i] <= dif)
                {
                    s[i] = 0;
                }
                else
                {

                    s[i] = 1f / s[i];
                }
            }

            // Put reciprocal on diagonal
            for (int i = 0; i < rows; i++)
                for (int j = 0; j < rows; j++)
                    Mul(u, j, i, s[j]);

            GemmTransposeAB(v, u, result);
            return true;
        }

        /// <summary>
        /// Returns a new rows×rows array, or null when SVD0 does not converge.
        /// </summary>
        public static float[,] SquarePseudoInverse(this float[,] aM)
        {
            var rows = UniRows(aM);
            var result = new float[rows, rows];
            if (!PInv(aM, result))
            {
                return null;
            };
            return result;
        }
    }
}
