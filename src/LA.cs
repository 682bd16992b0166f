/*
 * Provides extension helpers and products for one- and two-dimensional arrays used as vectors and
 * matrices: element-wise copies, sub-block extraction, transposition, largest absolute value,
 * float/double conversion, and matrix–matrix and matrix–vector multiplication. Each method works
 * only on the arrays passed in and keeps no shared state, so calls can come in any order. The
 * allocating matrix–vector overloads size a fresh result and hand off to the in-place overloads,
 * which do the checking and the arithmetic.
 */
using System;
using System.Collections.Generic;

namespace melveLia.Math3D
{
    public static class LA
    {
        /// <summary>
        /// Shallow copy: elements are assigned one by one, so for reference types the copy and the
        /// source share the same objects. An empty array yields a new empty array.
        /// </summary>
        public static T[] Clone<T>(this T[] v)
        {
            T[] res = new T[v.Length];
            for (int x = 0; x < v.Length; x++)
            {
                res[x] = v[x];
            }
            return res;
        }

        /// <summary>
        /// Same shallow copy for a rectangular array, keeping both dimensions; a 2×3 input gives a
        /// new 2×3 array with identical entries.
        /// </summary>
        public static T[,] Clone<T>(this T[,] matrix)
        {
            T[,] res = new T[matrix.GetLength(0), matrix.GetLength(1)];
            for (int x = 0; x < matrix.GetLength(0); x++)
            {
                for (int a = 0; a < matrix.GetLength(1); a++)
                {
                    res[x, a] = matrix[x, a];
                }
            }
            return res;
        }

        /// <summary>
        /// The target's length decides how many elements are read. With tar of length 3 and
        /// srcStartIndex 2, src[2], src[3] and src[4] land in tar[0..2]. src must hold at least
        /// srcStartIndex + tar.Length elements, or the indexer throws IndexOutOfRangeException
        /// after the earlier entries are already written.
        /// </summary>
        public static void CopyTo<T>(this T[] src, int srcStartIndex, T[] tar)
        {
            for (int x = 0; x < tar.Length; x++)
            {
                tar[x] = src[x + srcStartIndex];
            }
        }

        /// <summary>
        /// Extracts a sub-block whose size comes from tar: a 2×2 tar with start (1,1) receives
        /// src[1,1], src[1,2], src[2,1] and src[2,2]. The block must fit inside src, or an
        /// IndexOutOfRangeException stops the copy part-way.
        /// </summary>
        public static void CopyTo<T>(this T[,] src, int srcStartRowIndex, int srcStartColIndex, T[,] tar)
        {
            int rows = tar.GetLength(0);
            int cols = tar.GetLength(1);
            for (int x = 0; x < rows; x++)
            {
                for (int a = 0; a < cols; a++)
                {
                    tar[x, a] = src[x + srcStartRowIndex, a + srcStartColIndex];
                }
            }
        }

        /// <summary>
        /// Builds a new array with the dimensions swapped. A 2×3 input returns a 3×2 array where
        /// res[col,row] = matrix[row,col], and the input is left unchanged.
        /// </summary>
        public static T[,] Transpose<T>(this T[,] matrix)
        {
            T[,] res = new T[matrix.GetLength(1), matrix.GetLength(0)];

            for (int row = 0; row < matrix.GetLength(0); row++)
            {
                for (int col = 0; col < matrix.GetLength(1); col++)
                {
                    res[col, row] = matrix[row, col];
                }
            }

            return res;
        }

        public static float AbsMax(this float[,] matrix)
        {
            // Starting from float.MinValue means an empty matrix returns float.MinValue rather
            // than zero. Because NaN > res is false, NaN entries never replace the running
            // maximum.
            float res = float.MinValue;
            for (int row = 0; row < matrix.GetLength(0); row++)
            {
                for (int col = 0; col < matrix.GetLength(1); col++)
                {
                    float val = matrix[row, col];
                    val = Math.Abs(val);
                    if (val > res)
                        res = val;
                }
            }

            return res;
        }
        /// <summary>
        /// Double counterpart of the float overload, with the same empty-input result of
        /// double.MinValue and the same skipping of NaN entries.
        /// </summary>
        public static double AbsMax(this double[,] matrix)
        {
            double res = double.MinValue;
            for (int row = 0; row < matrix.GetLength(0); row++)
            {
                for (int col = 0; col < matrix.GetLength(1); col++)
                {
                    double val = matrix[row, col];
                    val = Math.Abs(val);
                    if (val > res)
                        res = val;
                }
            }

            return res;
        }

        /// <summary>
        /// Vector form: for {-3, 2} the absolute values 3 and 2 give 3. GetLength(0) on a
        /// one-dimensional array equals its Length.
        /// </summary>
        public static float AbsMax(this float[] matrix)
        {
            float res = float.MinValue;
            for (int row = 0; row < matrix.GetLength(0); row++)
            {
                float val = matrix[row];
                val = Math.Abs(val);
                if (val > res)
                    res = val;
            }

            return res;
        }
        /// <summary>
        /// Double vector form; an empty array returns double.MinValue.
        /// </summary>
        public static double AbsMax(this double[] matrix)
        {
            double res = double.MinValue;
            for (int row = 0; row < matrix.GetLength(0); row++)
            {
                double val = matrix[row];
                val = Math.Abs(val);
                if (val > res)
                    res = val;
            }

            return res;
        }

        /// <summary>
        /// Widening float to double is exact, so each entry keeps its value.
        /// </summary>
        public static double[,] ToDouble(this float[,] matrix)
        {
            double[,] Res = new double[matrix.GetLength(0), matrix.GetLength(1)];
            for (int a = 0; a < matrix.GetLength(0); a++)
            {
                for (int b = 0; b < matrix.GetLength(1); b++)
                {
                    Res[a, b] = matrix[a, b];
                }
            }
            return Res;
        }

        public static double[] ToDouble(this float[] vector)
        {
            double[] Res = new double[vector.Length];
            for (int a = 0; a < vector.Length; a++)
            {
                Res[a] = vector[a];
            }
            return Res;
        }

        /// <summary>
        /// Narrowing to float rounds each entry to the nearest float, and magnitudes beyond the
        /// float range become infinity.
        /// </summary>
        public static float[,] ToFloat(this double[,] matrix) 
        {
            float[,] Res = new float[matrix.GetLength(0), matrix.GetLength(1)];
            for (int a = 0; a < matrix.GetLength(0); a++)
            {
                for (int b = 0; b < matrix.GetLength(1); b++)
                {
                    Res[a, b] =(float) matrix[a, b];
                }
            }
            return Res;
        }

        public static float[] ToFloat(this double[] vector) 
        {
            float[] Res = new float[vector.Length];
            for (int a = 0; a < vector.Length; a++)
            {
                Res[a] = (float)vector[a];
            }
            return Res;
        }

        /// <summary>
        /// Row-by-column product: an m×n matrix times an n×p matrix gives an m×p matrix, each entry
        /// being the sum over x of a[row,x]*b[x,col]. For [[1,2]] times [[3],[4]] the single entry
        /// is 1*3 + 2*4 = 11. Mismatched inner dimensions throw before anything is allocated.
        /// </summary>
        public static float[,] Multiply(float[,] a, float[,] b)
        {
            if (a.GetLength(1) != b.GetLength(0))
                throw new ArgumentException("Dimensions of matrix do not match.");

            int rows = a.GetLength(0);
            int cols = b.GetLength(1);
            int iter = a.GetLength(1);
            float[,] Result = new float[rows, b.GetLength(1)];

            for (int row = 0; row < rows; row++)
            {
                for (int col = 0; col < cols; col++)
                {
                    float tmp = 0;
                    for (int x = 0; x < iter; x++)
                    {
                        tmp += a[row, x] * b[x, col];
                    }
                    Result[row, col] = tmp;
                }
            }
            return Result;
        }

        /// <summary>
        /// Double-precision version of the same product, with the same dimension check.
        /// </summary>
        public static double[,] Multiply(double[,] a, double[,] b)
        {
            if (a.GetLength(1) != b.GetLength(0))
                throw new ArgumentException("Dimensions of matrix do not match.");

            int rows = a.GetLength(0);
            int cols = b.GetLength(1);
            int iter = a.GetLength(1);
            double[,] Result = new double[rows, b.GetLength(1)];

            for (int row = 0; row < rows; row++)
            {
                for (int col = 0; col < cols; col++)
                {
                    double tmp = 0;
                    for (int x = 0; x < iter; x++)
                    {
                        tmp += a[row, x] * b[x, col];
                    }
                    Result[row, col] = tmp;
                }
            }
            return Result;
        }

        /// <summary>
        /// Allocates a result with one entry per row of a and lets the in-place overload validate
        /// and fill it.
        /// </summary>
        public static float[] Multiply(float[,] a, float[] b)
        {
            float[] Result = new float[a.GetLength(0)];
            Multiply(a, b, Result);
            return Result;
        }

        /// <summary>
        /// Result is written row by row while b is still being read. Passing the same array as b
        /// and Result would feed overwritten entries into later rows. b needs as many elements as a
        /// has columns and Result at least as many as a has rows, or ArgumentException is thrown.
        /// </summary>
        public static void Multiply(float[,] a, float[] b, float[] Result)
        {
            // Result may be longer than a's row count; entries at index ra and beyond keep
            // whatever they held before.
            if (a.GetLength(1) != b.Length || Result.Length < a.GetLength(0))
                throw new ArgumentException("Dimensions of matrix and vector do not match.");

            int ra = a.GetLength(0);
            int ca = a.GetLength(1);

            for (int ai = 0; ai < ra; ai++)
            {
                float tmp = 0;
                for (int x = 0; x < ca; x++)
                {
                    tmp += a[ai, x] * b[x];
                }
                Result[ai] = tmp;
            }
        }

        public static double[] Multiply(double[,] a, double[] b)
        {
            double[] Result = new double[a.GetLength(0)];
            Multiply(a, b, Result);
            return Result;
        }

        /// <summary>
        /// Double counterpart of the float in-place product, with the same size checks and the same
        /// row-by-row writes into Result.
        /// </summary>
        public static void Multiply(double[,] a, double[] b, double[] Result)
        {
            if (a.GetLength(1) != b.Length || Result.Length < a.GetLength(0))
                throw new ArgumentException("Dimensions of matrix and vector do not match.");

            int ra = a.GetLength(0);
            int ca = a.GetLength(1);

            for (int ai = 0; ai < ra; ai++)
            {
                double tmp = 0;
                for (int x = 0; x < ca; x++)
                {
                    tmp += a[ai, x] * b[x];
                }
                Result[ai] = tmp;
            }
        }

        /// <summary>
        /// Delegate type for a method that takes a rectangular double array and returns a list of
        /// doubles.
        /// </summary>
        public delegate IList<double> EigenLSVector(double[,] m);
    }
}
