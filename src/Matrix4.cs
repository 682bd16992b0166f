/*
 * Represents a 4x4 float matrix used as a homogeneous transform, stored as M[row, column] with
 * translation in column 3 and points taken as column vectors, so TransformPoint computes M·p.
 * Static factories build translation, scale, rotation, skew and cross-product matrices, or fill
 * entries from arrays, rows and columns, with partial input laid over identity. Instance methods
 * compose in place: Append puts the new transform on the right, so it acts on points first, and
 * Prepend puts it on the left. Inverse uses Gauss-Jordan elimination with row pivoting. ToString
 * writes 16 invariant-culture numbers that TryParse reads back.
 */
using System;
using System.Drawing;
using System.Text;
using System.Globalization;
using System.Collections.Generic;


namespace melveLia.Math3D
{

    /// <summary>
    /// Equality, hashing and the operators work on the 16 entries rather than on the reference, yet
    /// the entries stay writable, so a matrix used as a dictionary or set key must not be changed
    /// while it is stored there.
    /// </summary>
    public class Matrix4
    {
        /// <summary>
        /// Row-major storage read as M[row, column]; the array must be at least 4x4.
        /// Multiply(Matrix4) and the Rotation methods that call it assign a new array, while Scale,
        /// Translate, the setters, the indexer and the scalar Multiply and Addition write into the
        /// existing one.
        /// </summary>
        private float[,] M;

        #region protected

        /// <summary>
        /// Copies the 16 entries one by one into an existing array, so dst keeps its identity and
        /// anyone holding that array sees the new values.
        /// </summary>
        private static void CopyArray(float[,] dst, float[,] src)
        {
            dst[0, 0] = src[0, 0];
            dst[0, 1] = src[0, 1];
            dst[0, 2] = src[0, 2];
            dst[0, 3] = src[0, 3];
            dst[1, 0] = src[1, 0];
            dst[1, 1] = src[1, 1];
            dst[1, 2] = src[1, 2];
            dst[1, 3] = src[1, 3];
            dst[2, 0] = src[2, 0];
            dst[2, 1] = src[2, 1];
            dst[2, 2] = src[2, 2];
            dst[2, 3] = src[2, 3];
            dst[3, 0] = src[3, 0];
            dst[3, 1] = src[3, 1];
            dst[3, 2] = src[3, 2];
            dst[3, 3] = src[3, 3];
        }
         
        /// <summary>
        /// Exchanges only the two array references, which lets Inverse reorder whole augmented rows
        /// without copying their eight entries.
        /// </summary>
        private static void Swap(ref float[] a, ref float[] b)
        {
            var temp = a;
            a = b;
            b = temp;
        }

        /// <summary>
        /// Returns a fresh array and writes neither operand, so M can be passed as one of them.
        /// Append yields a·b; any other order takes the second loop, where r[i,col] = Σk
        /// b[i,k]·a[k,col], that is b·a. Since points are column vectors, the right-hand factor
        /// acts on a point first.
        /// </summary>
        private static float[,] Multiply(float[,] a, float[,] b, Matrix4Order order)
        {
            float[,] r = new float[4, 4];
            if (order == Matrix4Order.Append)
            {
                // ------ row major -------
                for (int row = 0; row < 4; row++)
                {
                    float a0 = a[row, 0];
                    float a1 = a[row, 1];
                    float a2 = a[row, 2];
                    float a3 = a[row, 3];
                    r[row, 0] = a0 * b[0, 0] + a1 * b[1, 0] + a2 * b[2, 0] + a3 * b[3, 0];
                    r[row, 1] = a0 * b[0, 1] + a1 * b[1, 1] + a2 * b[2, 1] + a3 * b[3, 1];
                    r[row, 2] = a0 * b[0, 2] + a1 * b[1, 2] + a2 * b[2, 2] + a3 * b[3, 2];
                    r[row, 3] = a0 * b[0, 3] + a1 * b[1, 3] + a2 * b[2, 3] + a3 * b[3, 3];
                }
            }
            else
            {
                // ------ column major -------
                for (int col = 0; col < 4; col++)
                {
                    float a0 = a[0, col];
                    float a1 = a[1, col];
                    float a2 = a[2, col];
                    float a3 = a[3, col];
                    r[0, col] = a0 * b[0, 0] + a1 * b[0, 1] + a2 * b[0, 2] + a3 * b[0, 3];
                    r[1, col] = a0 * b[1, 0] + a1 * b[1, 1] + a2 * b[1, 2] + a3 * b[1, 3];
                    r[2, col] = a0 * b[2, 0] + a1 * b[2, 1] + a2 * b[2, 2] + a3 * b[2, 3];
                    r[3, col] = a0 * b[3, 0] + a1 * b[3, 1] + a2 * b[3, 2] + a3 * b[3, 3];
                }
            }
            return r;
        }

        /// <summary>
        /// Overwrites all 16 entries, so the array needs no clearing first; the block constructor
        /// and the row and column factories call it before filling only part of the matrix.
        /// </summary>
        private static void SetIdentity(float[,] M)
        {
            M[0, 0] = 1;
            M[0, 1] = 0;
            M[0, 2] = 0;
            M[0, 3] = 0;
            M[1, 0] = 0;
            M[1, 1] = 1;
            M[1, 2] = 0;
            M[1, 3] = 0;
            M[2, 0] = 0;
            M[2, 1] = 0;
            M[2, 2] = 1;
            M[2, 3] = 0;
            M[3, 0] = 0;
            M[3, 1] = 0;
            M[3, 2] = 0;
            M[3, 3] = 1;
        }

        #endregion

        #region constructor

        /// <summary>
        /// The new array is all zeros, not identity; use Identity or the int constructor when a
        /// neutral transform is needed.
        /// </summary>
        public Matrix4()
        {
            M = new float[4, 4];
        }

        /// <summary>
        /// Starts as the identity matrix; the Identity property builds its instances through this
        /// constructor.
        /// </summary>
        public Matrix4(int identityIfNot0)
        {
            M = new float[4, 4];

            SetIdentity();
        }

        /// <summary>
        /// Keeps the given array itself rather than copying it, so writes through either the array
        /// or this matrix are seen by both until something assigns a new array to M; a smaller
        /// array makes later indexing throw.
        /// </summary>
        public Matrix4(float[,] a)
        {
            M = a;
        }

        /// <summary>
        /// Arguments go in row-major order: aRC lands in M[R, C].
        /// </summary>
        public Matrix4(float a00, float a01, float a02, float a03, float a10, float a11, float a12, float a13, float a20, float a21, float a22, float a23, float a30, float a31, float a32, float a33)
        {
            M = new float[4, 4];
            M[0, 0] = a00;
            M[0, 1] = a01;
            M[0, 2] = a02;
            M[0, 3] = a03;
            M[1, 0] = a10;
            M[1, 1] = a11;
            M[1, 2] = a12;
            M[1, 3] = a13;
            M[2, 0] = a20;
            M[2, 1] = a21;
            M[2, 2] = a22;
            M[2, 3] = a23;
            M[3, 0] = a30;
            M[3, 1] = a31;
            M[3, 2] = a32;
            M[3, 3] = a33;
        }

        /// <summary>
        /// Copies the entries, so the new matrix shares no storage with a.
        /// </summary>
        public Matrix4(Matrix4 a)
        {
            M = new float[4, 4];
            CopyArray(M, a.M);
        }

        /// <summary>
        /// Reads 16 values in row-major order, a[4·row + column]; an array shorter than 16 throws
        /// IndexOutOfRangeException and extra values are ignored.
        /// </summary>
        public Matrix4(float[] a)
        {
            M = new float[4, 4];

            M[0, 0] = a[0];
            M[0, 1] = a[1];
            M[0, 2] = a[2];
            M[0, 3] = a[3];

            M[1, 0] = a[4];
            M[1, 1] = a[5];
            M[1, 2] = a[6];
            M[1, 3] = a[7];

            M[2, 0] = a[8];
            M[2, 1] = a[9];
            M[2, 2] = a[10];
            M[2, 3] = a[11];

            M[3, 0] = a[12];
            M[3, 1] = a[13];
            M[3, 2] = a[14];
            M[3, 3] = a[15];
        }

        /// <summary>
        /// Fills only the top-left rows×columns block from a row-major array with stride columns
        /// and keeps identity elsewhere. Example: rows 2, columns 3 and {1,2,3,4,5,6} give rows
        /// (1,2,3,0) and (4,5,6,0), with M[2,2] and M[3,3] still 1.
        /// </summary>
        public Matrix4(int rows, int columns, float[] a)
        {
            M = new float[4, 4];
            SetIdentity(M);

            for (int r = 0; r < rows; r++)
            {
                for (int c = 0; c < columns; c++)
                {
                    M[r, c] = a[c + r * columns];
                }
            }

        }

        #endregion 

        #region (constructor) static

        public static Matrix4 Matrix4x4(float a00, float a01, float a02, float a03, float a10, float a11, float a12, float a13, float a20, float a21, float a22, float a23, float a30, float a31, float a32, float a33)
        {
            return new Matrix4(a00, a01, a02, a03, a10, a11, a12, a13, a20, a21, a22, a23, a30, a31, a32, a33);
        }

        public static Matrix4 Matrix4x4(float[] a4x4)
        {
            return new Matrix4(a4x4);
        }

        /// <summary>
        /// The three given rows are completed with the bottom row (0,0,0,1), giving an affine 3D
        /// transform whose translation sits in column 3.
        /// </summary>
        public static Matrix4 Matrix3x4(float a00, float a01, float a02, float a03, float a10, float a11, float a12, float a13, float a20, float a21, float a22, float a23)
        {
            return new Matrix4(a00, a01, a02, a03, a10, a11, a12, a13, a20, a21, a22, a23, 0f, 0f, 0f, 1f);
        }

        /// <summary>
        /// Goes through the block constructor, so a needs 12 values and the bottom row comes from
        /// identity.
        /// </summary>
        public static Matrix4 Matrix3x4(float[] a3x4)
        {
            return new Matrix4(3, 4, a3x4);
        }

        /// <summary>
        /// The nine values become the linear part, with zero translation and M[3,3] = 1.
        /// </summary>
        public static Matrix4 Matrix3x3(float a00, float a01, float a02, float a10, float a11, float a12, float a20, float a21, float a22)
        {
            return new Matrix4(a00, a01, a02, 0f, a10, a11, a12, 0f, a20, a21, a22, 0f, 0f, 0f, 0f, 1f);
        }

        public static Matrix4 Matrix3x3(float[] a3x3)
        {
            return new Matrix4(3, 3, a3x3);
        }

        /// <summary>
        /// Builds a 2D affine map in the top-left 3x3 block with its translation in column 2, where
        /// Transform3x3Point and TransformAffinePoint2D read it; TransformPoint(PointF) passes z =
        /// 0 and reads column 3, so a02 and a12 have no effect there.
        /// </summary>
        public static Matrix4 Matrix2x3(float a00, float a01, float a02, float a10, float a11, float a12)
        {
            return new Matrix4(a00, a01, a02, 0f, a10, a11, a12, 0f, 0f, 0f, 1f, 0f, 0f, 0f, 0f, 1f);
        }

        /// <summary>
        /// Six values fill rows 0 and 1, columns 0 to 2; the rest stays identity.
        /// </summary>
        public static Matrix4 Matrix2x3(float[] a2x3)
        {
            return new Matrix4(2, 3, a2x3);
        }

        public static Matrix4 Matrix2x2(float a00, float a01, float a10, float a11)
        {
            return new Matrix4(a00, a01, 0f, 0f, a10, a11, 0f, 0f, 0f, 0f, 1f, 0f, 0f, 0f, 0f, 1f);
        }

        public static Matrix4 Matrix2x2(float[] a2x2)
        {
            return new Matrix4(2, 2, a2x2);
        }

        /// <summary>
        /// Each non-null row overwrites M[row, 0..Length-1] and leaves the rest of that row at
        /// identity, and a null row stays an identity row. Example: row0 = {2, 3} gives row 0 = (2,
        /// 3, 0, 0). A row longer than 4 throws IndexOutOfRangeException.
        /// </summary>
        public static Matrix4 MatrixFromRows(float[] row0, float[] row1, float[] row2, float[] row3)
        {
            float[,] M = new float[4, 4];
            SetIdentity(M);

            if (row0 != null)
            {
                for (int i = 0; i < row0.Length; i++)
                {
                    M[0, i] = row0[i];
                }
            }

            if (row1 != null)
            {
                for (int i = 0; i < row1.Length; i++)
                {
                    M[1, i] = row1[i];
                }
            }

            if (row2 != null)
            {
                for (int i = 0; i < row2.Length; i++)
                {
                    M[2, i] = row2[i];
                }
            }

            if (row3 != null)
            {
                for (int i = 0; i < row3.Length; i++)
                {
                    M[3, i] = row3[i];
                }
            }

            return new Matrix4(M);
        }

        /// <summary>
        /// Missing rows are passed as null and therefore stay identity rows.
        /// </summary>
        public static Matrix4 MatrixFromRows(float[] row0, float[] row1, float[] row2)
        {
            return MatrixFromRows(row0, row1, row2, null);
        }

        public static Matrix4 MatrixFromRows(float[] row0, float[] row1)
        {
            return MatrixFromRows(row0, row1, null, null);
        }

        public static Matrix4 MatrixFromRows(float[] row0)
        {
            return MatrixFromRows(row0, null, null, null);
        }

        /// <summary>
        /// Same rules as MatrixFromRows applied to columns: col0 = {5, 6, 7} sets M[0..2, 0] and
        /// leaves M[3, 0] at 0.
        /// </summary>
        public static Matrix4 MatrixFromColumns(float[] col0, float[] col1, float[] col2, float[] col3)
        {
            float[,] me = new float[4, 4];
            SetIdentity(me);

            if (col0 != null)
            {
                for (int i = 0; i < col0.Length; i++)
                {
                    me[i, 0] = col0[i];
                }
            }

            if (col1 != null)
            {
                for (int i = 0; i < col1.Length; i++)
                {
                    me[i, 1] = col1[i];
                }
            }

            if (col2 != null)
            {
                for (int i = 0; i < col2.Length; i++)
                {
                    me[i, 2] = col2[i];
                }
            }

            if (col3 != null)
            {
                for (int i = 0; i < col3.Length; i++)
                {
                    me[i, 3] = col3[i];
                }
            }

            return new Matrix4(me);
        }

        /// <summary>
        /// Missing columns are passed as null and therefore stay identity columns.
        /// </summary>
        public static Matrix4 MatrixFromColumns(float[] col0, float[] col1, float[] col2)
        {
            return MatrixFromColumns(col0, col1, col2, null);
        }

        public static Matrix4 MatrixFromColumns(float[] col0, float[] col1)
        {
            return MatrixFromColumns(col0, col1, null, null);
        }

        public static Matrix4 MatrixFromColumns(float[] col0)
        {
            return MatrixFromColumns(col0, null, null, null);
        }


        /// <summary>
        /// Sum of absolute entry differences, zero only when all 16 entries match, so it serves as
        /// a tolerance test where == demands exact equality. Example: identity against identity
        /// with M[0,3] = 0.5 gives 0.5.
        /// </summary>
        public static float SumElementDifference(Matrix4 a, Matrix4 b)
        {
            float sum = 0f;
            for (int r = 0; r < 4; r++)
            {
                for (int c = 0; c < 4; c++)
                {
                    sum = sum + System.Math.Abs(a[r, c] - b[r, c]);
                }
            }
            return sum;
        }

        public static Matrix4 Transposed(Matrix4 a)
        {
            return a.Transpose();
        }

        /// <summary>
        /// Throws the same exception as Inverse when a pivot is exactly zero.
        /// </summary>
        public static Matrix4 Invert(Matrix4 a)
        {
            return a.Inverse();
        }

        /// <summary>
        /// Built so that the linear part times p equals the cross product v × p, with zero
        /// translation. Example: v = (0,0,1) and p = (1,0,0) give (0,1,0).
        /// </summary>
        public static Matrix4 CrossMatrix(Point3D v)
        {
            return new Matrix4(0f, -v.Z, v.Y, 0f, v.Z, 0f, -v.X, 0f, -v.Y, v.X, 0f, 0f, 0f, 0f, 0f, 1f);
        }

        /// <summary>
        /// Each axis is skewed by the next one: x by y, y by z and z by x.
        /// </summary>
        public static Matrix4 SkewMatrix(float skewX, float skewY, float skewZ)
        {

            // Example: with skewX = 0.5, TransformPoint maps (0,2,0) to (1,2,0); the translation
            // column is zero.
            return new Matrix4(1f, skewX, 0f, 0f, 0f, 1f, skewY, 0f, skewZ, 0f, 1f, 0f, 0f, 0f, 0f, 1f);
        }

        /// <summary>
        /// Returns T(t)·m·T(−t), so m acts as though t were the origin, for instance rotating or
        /// scaling about the pivot t. Example: m scaling by 2 and t = (1,0,0) leave (1,0,0) fixed
        /// and send (2,0,0) to (3,0,0). The Prepend step equals a left multiplication by T(t) only
        /// when m's bottom row is (0,0,0,1).
        /// </summary>
        public static Matrix4 ShiftedOperation(Matrix4 m, Point3D t)
        {
            Matrix4 m2 = m.Clone();

            m2.Translate(t, Matrix4Order.Prepend);
            m2.Translate(-t, Matrix4Order.Append);

            return m2;
        }

        /// <summary>
        /// Returns t·m·t⁻¹: the clone is multiplied by t on the left, then by t's inverse on the
        /// right, so m is applied in the frame t describes. Throws when t has a zero pivot in
        /// Inverse.
        /// </summary>
        public static Matrix4 ShiftedOperation(Matrix4 m, Matrix4 t)
        {
            Matrix4 m2 = m.Clone();

            m2.Multiply(t, Matrix4Order.Prepend);
            m2.Multiply(t.Inverse(), Matrix4Order.Append);

            return m2;
        }

        /// <summary>
        /// Each point becomes one column, its components filling rows 0 to 3 in X, Y, Z, W order.
        /// </summary>
        public static Matrix4 FromColumns(Point4D c0, Point4D c1, Point4D c2, Point4D c3)
        {
            return new Matrix4(c0.X, c1.X, c2.X, c3.X, c0.Y, c1.Y, c2.Y, c3.Y, c0.Z, c1.Z, c2.Z, c3.Z, c0.W, c1.W, c2.W, c3.W);
        }

        /// <summary>
        /// The three points fill the linear part's columns; translation is zero and the bottom row
        /// is (0,0,0,1).
        /// </summary>
        public static Matrix4 FromColumns(Point3D c0, Point3D c1, Point3D c2)
        {
            return new Matrix4(c0.X, c1.X, c2.X, 0f, c0.Y, c1.Y, c2.Y, 0f, c0.Z, c1.Z, c2.Z, 0f, 0f, 0f, 0f, 1f);
        }

        public static Matrix4 FromColumns(PointF c0, PointF c1)
        {
            return new Matrix4(c0.X, c1.X, 0f, 0f, c0.Y, c1.Y, 0f, 0f, 0f, 0f, 1f, 0f, 0f, 0f, 0f, 1f);
        }


        /// <summary>
        /// Each point becomes one row, so FromRows with four points equals the transpose of
        /// FromColumns with the same points.
        /// </summary>
        public static Matrix4 FromRows(Point4D r0, Point4D r1, Point4D r2, Point4D r3)
        {
            return new Matrix4(r0.X, r0.Y, r0.Z, r0.W, r1.X, r1.Y, r1.Z, r1.W, r2.X, r2.Y, r2.Z, r2.W, r3.X, r3.Y, r3.Z, r3.W);
        }

        public static Matrix4 FromRows(Point3D r0, Point3D r1, Point3D r2)
        {
            return new Matrix4(r0.X, r0.Y, r0.Z, 0f, r1.X, r1.Y, r1.Z, 0f, r2.X, r2.Y, r2.Z, 0f, 0f, 0f, 0f, 1f);
        }

        public static Matrix4 FromRows(PointF r0, PointF r1)
        {
            return new Matrix4(r0.X, r0.Y, 0f, 0f, r1.X, r1.Y, 0f, 0f, 0f, 0f, 1f, 0f, 0f, 0f, 0f, 1f);
        }

        /// <summary>
        /// Translation goes into column 3, which TransformPoint adds after the linear part: with t
        /// = (10,0,0), the point (1,2,3) becomes (11,2,3).
        /// </summary>
        public static Matrix4 TranslationMatrix(float tx, float ty, float tz)
        {
            return new Matrix4(1f, 0f, 0f, tx, 0f, 1f, 0f, ty, 0f, 0f, 1f, tz, 0f, 0f, 0f, 1f);
        }

        public static Matrix4 TranslationMatrix(Point3D t)
        {
            return TranslationMatrix(t.X, t.Y, t.Z);
        }

        /// <summary>
        /// The 2D offset also lands in column 3, which TransformPoint(PointF) and
        /// TransformPoint(Point2D) read; Transform3x3Point reads column 2 and does not see it.
        /// </summary>
        public static Matrix4 TranslationMatrix(Point2D t)
        {
            return TranslationMatrix(t.X, t.Y, 0f);
        }

        /// <summary>
        /// Builds an axis-angle rotation from a given sine and cosine after normalizing the axis;
        /// the pair is not checked to satisfy s² + c² = 1. The signs put ic·xy − z·s at [1,0], so
        /// with axis (0,0,1) and a 90° angle TransformPoint maps (1,0,0) to (0,−1,0), the opposite
        /// turn to RotationZ with the same angle.
        /// </summary>
        public static Matrix4 RotationMatrix(float sinV, float cosV, float x, float y, float z)
        {
            Matrix4 r = new Matrix4();
            r.SetIdentity();

            float length = (float)(System.Math.Sqrt(x * x + y * y + z * z));
            // A zero-length axis skips the fill and returns identity instead of dividing by zero.
            if (length > 0f)
            {
                x /= length;
                y /= length;
                z /= length;
                float xx, yy, zz, xy, yz, zx, xs, ys, zs, ic;
                float s = sinV;
                float c = cosV;

                xx = x * x; yy = y * y; zz = z * z;
                xy = x * y; yz = y * z; zx = z * x;
                xs = x * s; ys = y * s; zs = z * s;
                ic = 1f - c;
                // Only the 3x3 block is written; the translation column and bottom row keep their
                // identity values from SetIdentity.
                r[0, 0] = ic * xx + c;
                r[1, 0] = ic * xy - zs;
                r[2, 0] = ic * zx + ys;
                r[0, 1] = ic * xy + zs;
                r[1, 1] = ic * yy + c;
                r[2, 1] = ic * yz - xs;
                r[0, 2] = ic * zx - ys;
                r[1, 2] = ic * yz + xs;
                r[2, 2] = ic * zz + c;
            }
            return r;
        }

        public static Matrix4 RotationMatrix(float radAngle, float x, float y, float z)
        {
            // Sine and cosine are computed in double and narrowed to float before the shared
            // builder runs.
            return RotationMatrix((float)System.Math.Sin(radAngle), (float)System.Math.Cos(radAngle), x, y, z);
        }

        public static Matrix4 RotationMatrix(float radAngle, Point3D vec)
        {
            return RotationMatrix(radAngle, vec.X, vec.Y, vec.Z);
        }


        /// <summary>
        /// Converts degrees to radians with π/180 before delegating.
        /// </summary>
        public static Matrix4 RotationMatrixDeg(float degAngle, Point3D vec)
        {
            return RotationMatrix((float)(degAngle * System.Math.PI / 180.0), vec.X, vec.Y, vec.Z);
        }

        /// <summary>
        /// Returns the rotation that carries normSphereP0 onto normSphereP1 about the axis normal
        /// to both, with cosine = dot product and sine = √(1 − dot²), which holds for unit vectors.
        /// Example: P0 = (1,0,0), P1 = (0,1,0) give the cross product (0,0,−1), sine 1 and cosine
        /// 0, and TransformPoint sends P0 to (0,1,0). Equal or opposite points give a zero cross
        /// product and so identity.
        /// </summary>
        public static Matrix4 SphereRotationMatrix(Point3D normSphereP0, Point3D normSphereP1)
        {
            Matrix4 r = new Matrix4();
            r.SetIdentity();

            Point3D cross = Point3D.Cross(normSphereP1, normSphereP0);

            float dot = Point3D.Dot(normSphereP0, normSphereP1);
            float dot2 = dot * dot;
            // Rounding can push |dot| slightly above 1; clamping keeps the square-root argument at
            // zero or above and the cosine at ±1.
            if (dot2 > 1)
            {
                dot2 = 1;
                dot = System.Math.Sign(dot);
            }

            // The sine passed here is never negative, so the angle lies in [0°, 180°] and the
            // turning direction comes from the cross product's orientation.
            return RotationMatrix((float)System.Math.Sqrt(1f - dot2), dot, cross.X, cross.Y, cross.Z);
        }


        /// <summary>
        /// Scale factors sit on the diagonal; M[3,3] stays 1, so the divide in TransformPoint does
        /// not undo them.
        /// </summary>
        public static Matrix4 ScaleMatrix(float sx, float sy, float sz)
        {
            return new Matrix4(sx, 0f, 0f, 0f, 0f, sy, 0f, 0f, 0f, 0f, sz, 0f, 0f, 0f, 0f, 1f);
        }

        public static Matrix4 ScaleMatrix(Point3D s)
        {
            return ScaleMatrix(s.X, s.Y, s.Z);
        }

        /// <summary>
        /// The 2D form leaves z unscaled.
        /// </summary>
        public static Matrix4 ScaleMatrix(Point2D s)
        {
            return ScaleMatrix(s.X, s.Y, 1f);
        }

        public static Matrix4 ScaleMatrix(float s)
        {
            return ScaleMatrix(s, s, s);
        }
        #endregion

        #region public methode

        public void SetIdentity()
        {
            M[0, 0] = 1;
            M[0, 1] = 0;
            M[0, 2] = 0;
            M[0, 3] = 0;
            M[1, 0] = 0;
            M[1, 1] = 1;
            M[1, 2] = 0;
            M[1, 3] = 0;
            M[2, 0] = 0;
            M[2, 1] = 0;
            M[2, 2] = 1;
            M[2, 3] = 0;
            M[3, 0] = 0;
            M[3, 1] = 0;
            M[3, 2] = 0;
            M[3, 3] = 1;
        }

        /// <summary>
        /// An index outside 0 to 3 throws IndexOutOfRangeException from the array access.
        /// </summary>
        public void SetColumn(int column, Point4D v)
        {
            M[0, column] = v.X;
            M[1, column] = v.Y;
            M[2, column] = v.Z;
            M[3, column] = v.W;
        }

        /// <summary>
        /// Row 3 of the column is left as it was, so the bottom row keeps its value.
        /// </summary>
        public void SetColumn3D(int column, Point3D v)
        {
            M[0, column] = v.X;
            M[1, column] = v.Y;
            M[2, column] = v.Z;
        }

        public void SetRow(int row, Point4D v)
        {
            M[row, 0] = v.X;
            M[row, 1] = v.Y;
            M[row, 2] = v.Z;
            M[row, 3] = v.W;
        }

        /// <summary>
        /// Column 3 of the row is left as it was, so the translation entry keeps its value.
        /// </summary>
        public void SetRow3D(int row, Point3D v)
        {
            M[row, 0] = v.X;
            M[row, 1] = v.Y;
            M[row, 2] = v.Z;
        }

        /// <summary>
        /// GetColumn and GetColumn4D return the same values.
        /// </summary>
        public Point4D GetColumn(int column)
        {
            return new Point4D(M[0, column], M[1, column], M[2, column], M[3, column]);
        }

        public Point4D GetRow(int row)
        {
            return new Point4D(M[row, 0], M[row, 1], M[row, 2], M[row, 3]);
        }

        /// <summary>
        /// Append scales columns 0 to 2, which equals M·S and leaves the translation column as it
        /// was; Prepend scales rows 0 to 2 including their column-3 entries, which equals S·M and
        /// scales the translation too. Example: with translation (1,0,0), Scale(2, Prepend) gives
        /// (2,0,0) while Append keeps (1,0,0).
        /// </summary>
        public void Scale(float sx, float sy, float sz, Matrix4Order order)
        {
            if (order == Matrix4Order.Append)
            {
                M[0, 0] *= sx;
                M[1, 0] *= sx;
                M[2, 0] *= sx;
                M[3, 0] *= sx;
                M[0, 1] *= sy;
                M[1, 1] *= sy;
                M[2, 1] *= sy;
                M[3, 1] *= sy;
                M[0, 2] *= sz;
                M[1, 2] *= sz;
                M[2, 2] *= sz;
                M[3, 2] *= sz;
            }
            else
            {
                M[0, 0] *= sx;
                M[0, 1] *= sx;
                M[0, 2] *= sx;
                M[0, 3] *= sx;
                M[1, 0] *= sy;
                M[1, 1] *= sy;
                M[1, 2] *= sy;
                M[1, 3] *= sy;
                M[2, 0] *= sz;
                M[2, 1] *= sz;
                M[2, 2] *= sz;
                M[2, 3] *= sz;
            }
        }

        public void Scale(Point3D s, Matrix4Order order)
        {
            Scale(s.X, s.Y, s.Z, order);
        }

        public void Scale(float s, Matrix4Order order)
        {
            Scale(s, s, s, order);
        }

        /// <summary>
        /// The overloads without an order use Append, so the scale acts on points before the
        /// existing transform.
        /// </summary>
        public void Scale(Point3D s)
        {
            Scale(s.X, s.Y, s.Z, Matrix4Order.Append);
        }

        public void Scale(float s)
        {
            Scale(s, s, s, Matrix4Order.Append);
        }

        /// <summary>
        /// Append replaces column 3 with M·(tx,ty,tz,1), that is M·T, so the offset passes through
        /// the existing linear part; Prepend adds the offset directly to rows 0 to 2 of column 3,
        /// which equals T·M when the bottom row is (0,0,0,1). Example: for a scale-by-2 matrix and
        /// tx = 1, Append gives M[0,3] = 2 and Prepend gives 1.
        /// </summary>
        public void Translate(float tx, float ty, float tz, Matrix4Order order)
        {
            if (order == Matrix4Order.Append)
            {
                M[0, 3] = (M[0, 0] * tx + M[0, 1] * ty + M[0, 2] * tz + M[0, 3]);
                M[1, 3] = (M[1, 0] * tx + M[1, 1] * ty + M[1, 2] * tz + M[1, 3]);
                M[2, 3] = (M[2, 0] * tx + M[2, 1] * ty + M[2, 2] * tz + M[2, 3]);
                M[3, 3] = (M[3, 0] * tx + M[3, 1] * ty + M[3, 2] * tz + M[3, 3]);
            }
            else
            {
                M[0, 3] += tx;
                M[1, 3] += ty;
                M[2, 3] += tz;
            }
        }

        /// <summary>
        /// Same as the three-component form with tw as the fourth homogeneous coordinate: Append
        /// sets column 3 to M·(tx,ty,tz,tw), and Prepend also adds tw to M[3,3].
        /// </summary>
        public void Translate(float tx, float ty, float tz, float tw, Matrix4Order order)
        {
            if (order == Matrix4Order.Append)
            {
                M[0, 3] = (M[0, 0] * tx + M[0, 1] * ty + M[0, 2] * tz + tw * M[0, 3]);
                M[1, 3] = (M[1, 0] * tx + M[1, 1] * ty + M[1, 2] * tz + tw * M[1, 3]);
                M[2, 3] = (M[2, 0] * tx + M[2, 1] * ty + M[2, 2] * tz + tw * M[2, 3]);
                M[3, 3] = (M[3, 0] * tx + M[3, 1] * ty + M[3, 2] * tz + tw * M[3, 3]);
            }
            else
            {
                M[0, 3] += tx;
                M[1, 3] += ty;
                M[2, 3] += tz;
                M[3, 3] += tw;
            }
        }

        /// <summary>
        /// Without an order the offset is appended, so it passes through the current linear part.
        /// </summary>
        public void Translate(float tx, float ty, float tz)
        {
            Translate(tx, ty, tz, Matrix4Order.Append);
        }

        public void Translate(Point3D t, Matrix4Order order)
        {
            Translate(t.X, t.Y, t.Z, order);
        }

        public void Translate(Point3D t)
        {
            Translate(t.X, t.Y, t.Z, Matrix4Order.Append);
        }

        /// <summary>
        /// Builds the usual rotation about z, under which TransformPoint maps (1,0,0) to (cosValue,
        /// sinValue, 0), and composes it through Multiply, so M receives a new array.
        /// </summary>
        public void RotationZ(float sinValue, float cosValue, Matrix4Order order)
        {
            Matrix4 rot = new Matrix4();
            rot.SetIdentity();
            rot[0, 0] = cosValue;
            rot[1, 1] = cosValue;
            rot[1, 0] = sinValue;
            rot[0, 1] = -sinValue;

            Multiply(rot, order);
        }

        public void RotationZ(float sinValue, float cosValue)
        {
            RotationZ(sinValue, cosValue, Matrix4Order.Append);
        }

        /// <summary>
        /// Under this rotation TransformPoint maps (0,1,0) to (0, cosValue, sinValue).
        /// </summary>
        public void RotationX(float sinValue, float cosValue, Matrix4Order order)
        {
            Matrix4 rot = new Matrix4();
            rot.SetIdentity();
            rot[1, 1] = cosValue;
            rot[2, 2] = cosValue;
            rot[2, 1] = sinValue;
            rot[1, 2] = -sinValue;

            Multiply(rot, order);
        }

        /// <summary>
        /// Under this rotation TransformPoint maps (0,0,1) to (sinValue, 0, cosValue).
        /// </summary>
        public void RotationY(float sinValue, float cosValue, Matrix4Order order)
        {
            Matrix4 rot = new Matrix4();
            rot.SetIdentity();
            rot[0, 0] = cosValue;
            rot[2, 2] = cosValue;
            rot[2, 0] = -sinValue;
            rot[0, 2] = sinValue;

            Multiply(rot, order);
        }

        /// <summary>
        /// The radian overloads compute sine and cosine in double and narrow them to float.
        /// </summary>
        public void RotationZ(float rad, Matrix4Order order)
        {
            RotationZ((float)System.Math.Sin(rad), (float)System.Math.Cos(rad), order);
        }

        public void RotationZ(float rad)
        {
            RotationZ(rad, Matrix4Order.Append);
        }

        public void RotationX(float rad, Matrix4Order order)
        {
            RotationX((float)System.Math.Sin(rad), (float)System.Math.Cos(rad), order);
        }

        public void RotationX(float rad)
        {
            RotationX(rad, Matrix4Order.Append);
        }

        public void RotationY(float rad, Matrix4Order order)
        {
            RotationY((float)System.Math.Sin(rad), (float)System.Math.Cos(rad), order);
        }

        public void RotationY(float rad)
        {
            RotationY(rad, Matrix4Order.Append);
        }

        /// <summary>
        /// Assigns a new array to M, so an array obtained earlier from Internal or passed to the
        /// float[,] constructor is no longer linked to this matrix. Without an order the product is
        /// M·b.
        /// </summary>
        public void Multiply(Matrix4 b)
        {
            M = Multiply(M, b.M, Matrix4Order.Append);
        }
        /// <summary>
        /// Append gives M·b and Prepend gives b·M.
        /// </summary>
        public void Multiply(Matrix4 b, Matrix4Order order)
        {
            M = Multiply(M, b.M, order);
        }

        /// <summary>
        /// Scales all 16 entries including M[3,3], so TransformPoint, which divides by the last
        /// row, returns the same points for any nonzero b, while the affine transforms do scale.
        /// Example: identity times 2 maps (1,1,1) through TransformPoint to (2,2,2)/2 = (1,1,1).
        /// </summary>
        public void Multiply(float b)
        {
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    M[i, j] *= b;
                }
            }
        }

        /// <summary>
        /// Leaves a unchanged and returns a new matrix; operators * and / with a float delegate
        /// here.
        /// </summary>
        public static Matrix4 Multiply(Matrix4 a, float b)
        {
            Matrix4 r = new Matrix4();
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    r[i, j] = a[i, j] * b;
                }
            }

            return r;
        }

        /// <summary>
        /// Adds b to each of the 16 entries, not only to the diagonal.
        /// </summary>
        public void Addition(float b)
        {
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    M[i, j] += b;
                }
            }
        }


        public static Matrix4 Addition(Matrix4 a, float b)
        {
            Matrix4 r = new Matrix4();
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    r.M[i, j] = a[i, j] + b;
                }
            }

            return r;
        }

        /// <summary>
        /// Entry-wise a + b·scaleB into a new matrix; operator − uses scaleB = −1.
        /// </summary>
        public static Matrix4 Addition(Matrix4 a, Matrix4 b, float scaleB)
        {
            Matrix4 r = new Matrix4();
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    r.M[i, j] = a[i, j] + b[i, j] * scaleB;
                }
            }

            return r;
        }

        public static Matrix4 Addition(Matrix4 a, Matrix4 b)
        {
            return Addition(a, b, 1);
        }

        /// <summary>
        /// Inverts by elimination on four augmented rows, each a matrix row followed by the
        /// matching identity row, with partial pivoting on each column in turn, then
        /// back-substitution; the right halves end up as the inverse. Only a pivot that is exactly
        /// zero throws; a tiny nonzero pivot goes ahead.
        /// </summary>
        public Matrix4 Inverse()
        {
            float[] mRow0, mRow1, mRow2, mRow3;
            float f, fScale;
            float fSqrtInv;
            Matrix4 r = new Matrix4();

            {
                // Each row holds four matrix entries and then one identity row, so every row
                // operation on the left half is repeated on the right half.
                mRow0 = new float[8];
                mRow1 = new float[8];
                mRow2 = new float[8];
                mRow3 = new float[8];

                mRow0[0] = M[0, 0];
                mRow0[1] = M[0, 1];
                mRow0[2] = M[0, 2];
                mRow0[3] = M[0, 3];
                mRow0[4] = 1f;
                mRow0[5] = 0f;
                mRow0[6] = 0f;
                mRow0[7] = 0f;
                mRow1[0] = M[1, 0];
                mRow1[1] = M[1, 1];
                mRow1[2] = M[1, 2];
                mRow1[3] = M[1, 3];
                mRow1[4] = 0f;
                mRow1[5] = 1f;
                mRow1[6] = 0f;
                mRow1[7] = 0f;
                mRow2[0] = M[2, 0];
                mRow2[1] = M[2, 1];
                mRow2[2] = M[2, 2];
                mRow2[3] = M[2, 3];
                mRow2[4] = 0f;
                mRow2[5] = 0f;
                mRow2[6] = 1f;
                mRow2[7] = 0f;
                mRow3[0] = M[3, 0];
                mRow3[1] = M[3, 1];
                mRow3[2] = M[3, 2];
                mRow3[3] = M[3, 3];
                mRow3[4] = 0f;
                mRow3[5] = 0f;
                mRow3[6] = 0f;
                mRow3[7] = 1f;

                // The three compare-and-swap steps carry the largest |value| in column 0 up to row
                // 0, from the bottom up, so the divisions below use the biggest pivot available.
                if (System.Math.Abs(mRow3[0]) > System.Math.Abs(mRow2[0]))
                    Swap(ref mRow3, ref mRow2);
                if (System.Math.Abs(mRow2[0]) > System.Math.Abs(mRow1[0]))
                    Swap(ref mRow2, ref mRow1);
                if (System.Math.Abs(mRow1[0]) > System.Math.Abs(mRow0[0]))
                    Swap(ref mRow1, ref mRow0);
                // When the largest |value| in the column is zero, the whole column is zero and the
                // matrix is singular.
                if (0f == mRow0[0])
                {
                    throw new Exception("Inverse of matrix failed");
                }

                // fScale, f and fSqrtInv hold the multipliers for rows 1, 2 and 3; subtracting
                // multiplier times row 0 clears column 0 below the pivot. Column 0 of the lower
                // rows is not zeroed in memory because later steps never read it.
                fScale = mRow1[0] / mRow0[0];
                f = mRow2[0] / mRow0[0];
                fSqrtInv = mRow3[0] / mRow0[0];
                float m00 = mRow0[1];
                mRow1[1] -= fScale * m00;
                mRow2[1] -= f * m00;
                mRow3[1] -= fSqrtInv * m00;
                m00 = mRow0[2];
                mRow1[2] -= fScale * m00;
                mRow2[2] -= f * m00;
                mRow3[2] -= fSqrtInv * m00;
                m00 = mRow0[3];
                mRow1[3] -= fScale * m00;
                mRow2[3] -= f * m00;
                mRow3[3] -= fSqrtInv * m00;
                // The identity half starts mostly zero, so zero entries of the pivot row are
                // skipped; subtracting them would change nothing.
                m00 = mRow0[4];
                if (0f != m00)
                {
                    mRow1[4] -= fScale * m00;
                    mRow2[4] -= f * m00;
                    mRow3[4] -= fSqrtInv * m00;
                }
                m00 = mRow0[5];
                if (0f != m00)
                {
                    mRow1[5] -= fScale * m00;
                    mRow2[5] -= f * m00;
                    mRow3[5] -= fSqrtInv * m00;
                }
                m00 = mRow0[6];
                if (0f != m00)
                {
                    mRow1[6] -= fScale * m00;
                    mRow2[6] -= f * m00;
                    mRow3[6] -= fSqrtInv * m00;
                }
                m00 = mRow0[7];
                if (0f != m00)
                {
                    mRow1[7] -= fScale * m00;
                    mRow2[7] -= f * m00;
                    mRow3[7] -= fSqrtInv * m00;
                }

                // Row 0 is fixed now; pivoting for column 1 looks only at rows 1 to 3.
                if (System.Math.Abs(mRow3[1]) > System.Math.Abs(mRow2[1]))
                    Swap(ref mRow3, ref mRow2);
                if (System.Math.Abs(mRow2[1]) > System.Math.Abs(mRow1[1]))
                    Swap(ref mRow2, ref mRow1);
                if (0 == mRow1[1])
                {
                    throw new Exception("Inverse of matrix failed");
                }

                f = mRow2[1] / mRow1[1];
                fSqrtInv = mRow3[1] / mRow1[1];
                mRow2[2] -= f * mRow1[2];
                mRow3[2] -= fSqrtInv * mRow1[2];
                mRow2[3] -= f * mRow1[3];
                mRow3[3] -= fSqrtInv * mRow1[3];
                m00 = mRow1[4];
                if (0f != m00)
                {
                    mRow2[4] -= f * m00;
                    mRow3[4] -= fSqrtInv * m00;
                }
                m00 = mRow1[5];
                if (0f != m00)
                {
                    mRow2[5] -= f * m00;
                    mRow3[5] -= fSqrtInv * m00;
                }
                m00 = mRow1[6];
                if (0f != m00)
                {
                    mRow2[6] -= f * m00;
                    mRow3[6] -= fSqrtInv * m00;
                }
                m00 = mRow1[7];
                if (0f != m00)
                {
                    mRow2[7] -= f * m00;
                    mRow3[7] -= fSqrtInv * m00;
                }

                // Column 2 pivots between rows 2 and 3 only.
                if (System.Math.Abs(mRow3[2]) > System.Math.Abs(mRow2[2]))
                    Swap(ref mRow3, ref mRow2);
                if (0f == mRow2[2])
                {
                    throw new Exception("Inverse of matrix failed");
                }

                // After this step the entries that back-substitution reads form an upper triangle.
                fSqrtInv = mRow3[2] / mRow2[2];
                mRow3[3] -= fSqrtInv * mRow2[3];
                mRow3[4] -= fSqrtInv * mRow2[4];
                mRow3[5] -= fSqrtInv * mRow2[5];
                mRow3[6] -= fSqrtInv * mRow2[6];
                mRow3[7] -= fSqrtInv * mRow2[7];

                if (0f == mRow3[3])
                {
                    throw new Exception("Inverse of matrix failed");
                }

                // Back-substitution starts: dividing row 3 by its pivot gives the last row of the
                // inverse.
                fScale = 1f / mRow3[3];
                mRow3[4] *= fScale;
                mRow3[5] *= fScale;
                mRow3[6] *= fScale;
                mRow3[7] *= fScale;

                // Row 2 removes its column-3 part using the finished row 3 and divides by its
                // pivot; rows 1 and 0 then drop their column-3 parts, and the same pattern repeats
                // for columns 2 and 1.
                f = mRow2[3];
                fScale = 1f / mRow2[2];
                mRow2[4] = fScale * (mRow2[4] - mRow3[4] * f);
                mRow2[5] = fScale * (mRow2[5] - mRow3[5] * f);
                mRow2[6] = fScale * (mRow2[6] - mRow3[6] * f);
                mRow2[7] = fScale * (mRow2[7] - mRow3[7] * f);

                fScale = mRow1[3];
                mRow1[4] -= mRow3[4] * fScale;
                mRow1[5] -= mRow3[5] * fScale;
                mRow1[6] -= mRow3[6] * fScale;
                mRow1[7] -= mRow3[7] * fScale;

                fScale = mRow0[3];
                mRow0[4] -= mRow3[4] * fScale;
                mRow0[5] -= mRow3[5] * fScale;
                mRow0[6] -= mRow3[6] * fScale;
                mRow0[7] -= mRow3[7] * fScale;

                f = mRow1[2];
                fScale = 1f / mRow1[1];
                mRow1[4] = fScale * (mRow1[4] - mRow2[4] * f);
                mRow1[5] = fScale * (mRow1[5] - mRow2[5] * f);
                mRow1[6] = fScale * (mRow1[6] - mRow2[6] * f);
                mRow1[7] = fScale * (mRow1[7] - mRow2[7] * f);

                fScale = mRow0[2];
                mRow0[4] -= mRow2[4] * fScale;
                mRow0[5] -= mRow2[5] * fScale;
                mRow0[6] -= mRow2[6] * fScale;
                mRow0[7] -= mRow2[7] * fScale;

                fScale = mRow0[1];
                fSqrtInv = 1f / mRow0[0];
                mRow0[4] = fSqrtInv * (mRow0[4] - mRow1[4] * fScale);
                mRow0[5] = fSqrtInv * (mRow0[5] - mRow1[5] * fScale);
                mRow0[6] = fSqrtInv * (mRow0[6] - mRow1[6] * fScale);
                mRow0[7] = fSqrtInv * (mRow0[7] - mRow1[7] * fScale);

                // Row swaps moved whole augmented rows, so the right halves already form the
                // inverse in the original order and need no reordering.
                r[0, 0] = mRow0[4];
                r[0, 1] = mRow0[5];
                r[0, 2] = mRow0[6];
                r[0, 3] = mRow0[7];
                r[1, 0] = mRow1[4];
                r[1, 1] = mRow1[5];
                r[1, 2] = mRow1[6];
                r[1, 3] = mRow1[7];
                r[2, 0] = mRow2[4];
                r[2, 1] = mRow2[5];
                r[2, 2] = mRow2[6];
                r[2, 3] = mRow2[7];
                r[3, 0] = mRow3[4];
                r[3, 1] = mRow3[5];
                r[3, 2] = mRow3[6];
                r[3, 3] = mRow3[7];
            }
                return r;

        }

        /// <summary>
        /// Returns a new matrix; for a pure rotation the transpose is also its inverse, without the
        /// cost or exceptions of Inverse.
        /// </summary>
        public Matrix4 Transpose()
        {
            return new Matrix4(M[0, 0], M[1, 0], M[2, 0], M[3, 0], M[0, 1], M[1, 1], M[2, 1], M[3, 1], M[0, 2], M[1, 2], M[2, 2], M[3, 2], M[0, 3], M[1, 3], M[2, 3], M[3, 3]);
        }

        /// <summary>
        /// Rebuilds the matrix from the quaternion that Quaternion.FromRotationMatrix derives from
        /// this one and then adds this matrix's translation column, so the result carries only that
        /// rotation and the position.
        /// </summary>
        public Matrix4 OrthogonalMatrix()
        {
            // ensure, that the structure is clean
            Quaternion q = Quaternion.FromRotationMatrix(this);
            Point3D p = T3D;

            Matrix4 m = q.ToRotationMatrix4();

            m.Translate(p, Matrix4Order.Prepend);

            return m;
        }

        /// <summary>
        /// Unlike OrthogonalMatrix, no translation is added here.
        /// </summary>
        public Matrix4 RotationMatrix()
        {
            return Quaternion.FromRotationMatrix(this).ToRotationMatrix4();
        }

        /// <summary>
        /// Identity with this matrix's translation column and nothing else.
        /// </summary>
        public Matrix4 TranslationMatrix()
        {
            return TranslationMatrix(this.T3D);
        }

        /// <summary>
        /// New array with copied entries, so changes to the clone never reach this matrix.
        /// </summary>
        public Matrix4 Clone()
        {
            Matrix4 r = new Matrix4();
            CopyArray(r.M, this.M);
            return r;
        }
        /// <summary>
        /// Writes into dst's existing array, so references to that array, such as one from
        /// Internal, see the new values.
        /// </summary>
        public void CopyTo(Matrix4 dst)
        {
            CopyArray(dst.M, this.M);
        }

        public void CopyTo(float[,] tar, int startRow = 0, int startCol = 0)
        {
            LA.CopyTo(M, startRow, startCol, tar);
        }

        /// <summary>
        /// Equals S·M·S with S = diag(1,1,−1,1): an entry is negated exactly when one of its two
        /// indices is 2, so M[2,2] keeps its sign. The result expresses the same transform in a
        /// frame whose z axis is mirrored.
        /// </summary>
        public Matrix4 NegateZAxis()
        {
            return new Matrix4(M[0, 0], M[0, 1], -M[0, 2], M[0, 3], M[1, 0], M[1, 1], -M[1, 2], M[1, 3], -M[2, 0], -M[2, 1], M[2, 2], -M[2, 3], M[3, 0], M[3, 1], -M[3, 2], M[3, 3]);
        }

        /// <summary>
        /// Determinant of the top-left 2x2 block only.
        /// </summary>
        public float Det2x2()
        {
            return M[0, 0] * M[1, 1] - M[1, 0] * M[0, 1];
        }

        /// <summary>
        /// Cofactor expansion along row 0 of the top-left 3x3 block, the linear part; a negative
        /// value means that part mirrors.
        /// </summary>
        public float Det3x3()
        {
            return M[0, 0] * (M[1, 1] * M[2, 2] - M[1, 2] * M[2, 1])
                - M[0, 1] * (M[1, 0] * M[2, 2] - M[1, 2] * M[2, 0])
                + M[0, 2] * (M[1, 0] * M[2, 1] - M[1, 1] * M[2, 0]);
        }


        public Point4D GetColumn4D(int c)
        {
            return new Point4D(M[0, c], M[1, c], M[2, c], M[3, c]);
        }

        public Point3D GetColumn3D(int c)
        {
            return new Point3D(M[0, c], M[1, c], M[2, c]);
        }

        public PointF GetColumn2D(int c)
        {
            return new PointF(M[0, c], M[1, c]);
        }

        public Point4D GetRow4D(int r)
        {
            return new Point4D(M[r, 0], M[r, 1], M[r, 2], M[r, 3]);
        }

        public Point3D GetRow3D(int r)
        {
            return new Point3D(M[r, 0], M[r, 1], M[r, 2]);
        }

        public PointF GetRow2D(int r)
        {
            return new PointF(M[r, 0], M[r, 1]);
        }



        #endregion

        #region operators

        /// <summary>
        /// Null cases come first: two nulls are equal, one null is not. Entries are then compared
        /// exactly, so values that differ only by rounding are unequal; SumElementDifference gives
        /// a tolerance measure instead.
        /// </summary>
        public static bool operator ==(Matrix4 a, Matrix4 b)
        {
            bool an = ((object)a == null);
            bool bn = ((object)b == null);
            if (an && bn)
            {
                return true;
            }
            if (an || bn)
            {
                return false;
            }


            for (int r = 0; r < 4; r++)
            {
                for (int c = 0; c < 4; c++)
                {
                    if (a.M[r, c] != b.M[r, c])
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Follows the same steps as == with each result inverted.
        /// </summary>
        public static bool operator !=(Matrix4 a, Matrix4 b)
        {
            bool an = ((object)a == null);
            bool bn = ((object)b == null);
            if (an && bn)
            {
                return false;
            }
            if (an || bn)
            {
                return true;
            }

            for (int r = 0; r < 4; r++)
            {
                for (int c = 0; c < 4; c++)
                {
                    if (a.M[r, c] != b.M[r, c])
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Built from the elements, as Equals compares them.
        /// </summary>
        public override int GetHashCode()
        {
            // A plain sum ignores positions, so a matrix and its transpose hash alike.
            int hash = 0;
            foreach (float v in M)
                hash += v.GetHashCode();
            return hash;
        }

        /// <summary>
        /// A non-Matrix4 argument, null included, falls through to object.Equals and compares
        /// references, which gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is Matrix4)
            {
                return (this == ((Matrix4)obj));
            }

            return base.Equals(obj);
        }

        /// <summary>
        /// Returns a new matrix a·b and changes neither operand; with column vectors, (a*b)*p
        /// applies b first.
        /// </summary>
        public static Matrix4 operator *(Matrix4 a, Matrix4 b)
        {
            return new Matrix4(Multiply(a.M, b.M, Matrix4Order.Append));
        }

        public static Matrix4 operator *(Matrix4 a, float b)
        {
            return Multiply(a, b);
        }

        /// <summary>
        /// Multiplies by 1/b; b = 0 raises no exception, and the entries become infinite or NaN.
        /// </summary>
        public static Matrix4 operator /(Matrix4 a, float b)
        {
            return Multiply(a, 1 / b);
        }

        public static Matrix4 operator +(Matrix4 a, Matrix4 b)
        {
            return Addition(a, b);
        }

        /// <summary>
        /// Entry-wise a − b through Addition with scale −1.
        /// </summary>
        public static Matrix4 operator -(Matrix4 a, Matrix4 b)
        {
            return Addition(a, b, -1);
        }

        public static Matrix4 operator +(Matrix4 a, float b)
        {
            return Addition(a, b);
        }

        /// <summary>
        /// Subtracts b from each of the 16 entries.
        /// </summary>
        public static Matrix4 operator -(Matrix4 a, float b)
        {
            return Addition(a, -b);
        }

        /// <summary>
        /// Goes through TransformPoint, so the result is divided by the homogeneous row.
        /// </summary>
        public static Point3D operator *(Matrix4 a, Point3D p)
        {
            return a.TransformPoint(p);
        }

        /// <summary>
        /// Plain column-vector product m·p with no divide.
        /// </summary>
        public static Point4D operator *(Matrix4 m, Point4D p)
        {
            return (Point4D)m.MultiplyPoint(p.X, p.Y, p.Z, p.W, Matrix4Order.Prepend, false);
        }

        /// <summary>
        /// Treats p as a row vector and returns the 4x4 product of m's column 0 with p, element
        /// [i,j] = m[i,0]·p_j.
        /// </summary>
        public static Matrix4 operator *(Matrix4 m, TransposePoint4D p)
        {
            return (Matrix4)m.MultiplyPoint(p.X, p.Y, p.Z, p.W, Matrix4Order.Prepend, true);
        }

        /// <summary>
        /// Row vector times matrix, pᵀ·m, giving another row vector.
        /// </summary>
        public static TransposePoint4D operator *(TransposePoint4D p, Matrix4 m)
        {
            return (TransposePoint4D)m.MultiplyPoint(p.X, p.Y, p.Z, p.W, Matrix4Order.Append, true);
        }

        /// <summary>
        /// Returns the product of p as a column with m's row 0: element [i,j] = p_i·m[0,j].
        /// </summary>
        public static Matrix4 operator *(Point4D p, Matrix4 m)
        {
            return (Matrix4)m.MultiplyPoint(p.X, p.Y, p.Z, p.W, Matrix4Order.Append, false);
        }
        #endregion


        /// <summary>
        /// Formats with three decimals and pads on the left to 10 characters when the text is 5 to
        /// 10 long; longer text stays as it is and shifts later columns. Example: 1.5 becomes
        /// "1.500" with five leading spaces, −12.25 becomes "-12.250" with three.
        /// </summary>
        private string ValueToString(float value)
        {
            string str = value.ToString("0.000", CultureInfo.InvariantCulture);
            if (str.Length >= 5 && str.Length <= 10)
            {
                str = "     ".Substring(str.Length - 5) + str;
            }

            return str;
        }

        /// <summary>
        /// Formats the top-left nr×nc block, starting with an empty line and ending each row with a
        /// line break; nr or nc above 4 throws IndexOutOfRangeException.
        /// </summary>
        public string ToString(int nr, int nc)
        {
            StringBuilder str = new StringBuilder(1000);
            str.AppendLine();
            for (int r = 0; r < nr; r++)
            {
                for (int c = 0; c < nc; c++)
                {
                    str.Append(ValueToString(M[r, c]));
                }

                str.AppendLine();
            }
            return str.ToString();
        }

        public string ToString4x4()
        {
            return ToString(4, 4);
        }

        public string ToString3x3()
        {
            return ToString(3, 3);
        }

        public string ToString2x2()
        {
            return ToString(2, 2);
        }

        public string ToString3x4()
        {
            return ToString(3, 4);
        }

        public string ToString2x3()
        {
            return ToString(2, 3);
        }

        /// <summary>
        /// Writes the 16 entries row by row, separated by "; ", in exponent format with six
        /// decimals, so 1 becomes "1.000000e+000".
        /// </summary>
        public override string ToString() // for saving and loading ( invariant culture)
        {
            StringBuilder str = new StringBuilder();
            for (int r = 0; r < 4; r++)
            {
                for (int c = 0; c < 4; c++)
                {
                    if (r != 0 || c != 0)
                    {
                        str.Append("; ");
                    }

                    str.Append(M[r, c].ToString("e6", CultureInfo.InvariantCulture));
                }
            }

            return str.ToString();
        }

        /// <summary>
        /// Splits on both ';' and ',' and fills a fresh identity matrix in row-major order. Fewer
        /// than 16 numbers leave the rest at identity, pieces after the 16th are ignored, and a
        /// piece that is not a number returns false with m partly filled. Since ',' separates,
        /// numbers must use '.' as the decimal point.
        /// </summary>
        public static bool TryParse(string txt, out Matrix4 m)
        {
            string[] arr = txt.Split(new char[] { ';', ',' });
            m = Identity;
            int i = 0;
            foreach (var a in arr)
            {
                var sa = a.Trim();
                if (!string.IsNullOrEmpty(sa))
                {
                    float ff;
                    // NumberStyles.Float accepts the exponent form that ToString writes, along
                    // with signs and surrounding spaces.
                    if (float.TryParse(sa, NumberStyles.Float, CultureInfo.InvariantCulture, out ff))
                    {
                        m.M[i / 4, i % 4] = ff;
                    }
                    else
                    {
                        return false;
                    }
                }

                // Empty pieces still advance the index, so "1;;2" puts 2 at M[0,2] and leaves
                // M[0,1] at its identity value 0.
                ++i;
                if (i >= 16)
                {
                    break;
                }
            }
            return true;
        }

        /// <summary>
        /// Treats the point as (px,py,pz,1), multiplies by M and divides x, y and z by the
        /// resulting w. Example: with row 3 set to (0,0,1,0) and identity elsewhere, the point
        /// (2,4,2) gives w = 2 and maps to (1,2,1).
        /// </summary>
        public Point3D TransformPoint(float px, float py, float pz)
        {
            float x = px * M[0, 0] + py * M[0, 1] + pz * M[0, 2] + M[0, 3];
            float y = px * M[1, 0] + py * M[1, 1] + pz * M[1, 2] + M[1, 3];
            float z = px * M[2, 0] + py * M[2, 1] + pz * M[2, 2] + M[2, 3];

            float o = px * M[3, 0] + py * M[3, 1] + pz * M[3, 2] + M[3, 3];
            // A w of exactly zero skips the divide and returns the undivided result.
            if (o == 0f)
            {
                o = 1;
            }
            else
            {
                o = 1 / o;
            }
            return new Point3D(x * o, y * o, z * o);
        }

        /// <summary>
        /// Full four-component product without a divide; the caller handles w.
        /// </summary>
        public Point4D TransformPoint(float px, float py, float pz, float pw)
        {


            float x = px * M[0, 0] + py * M[0, 1] + pz * M[0, 2] + pw * M[0, 3];
            float y = px * M[1, 0] + py * M[1, 1] + pz * M[1, 2] + pw * M[1, 3];
            float z = px * M[2, 0] + py * M[2, 1] + pz * M[2, 2] + pw * M[2, 3];
            float w = px * M[3, 0] + py * M[3, 1] + pz * M[3, 2] + pw * M[3, 3];
            return new Point4D(x, y, z, w);
        }

        /// <summary>
        /// Takes z as 0 and drops the resulting z; the translation comes from column 3.
        /// </summary>
        public PointF TransformPoint(PointF p)
        {
            Point3D p3 = TransformPoint(p.X, p.Y, 0f);
            return new PointF(p3.X, p3.Y);
        }

        public Point2D TransformPoint(Point2D p)
        {
            Point3D p3 = TransformPoint(p.X, p.Y, 0f);
            return new Point2D(p3.X, p3.Y);
        }

        public Point3D TransformPoint(Point3D p)
        {
            return TransformPoint(p.X, p.Y, p.Z);
        }

        public Point4D TransformPoint(Point4D p)
        {
            return TransformPoint(p.X, p.Y, p.Z, p.W);
        }

        /// <summary>
        /// Overwrites each array element with its transformed point; the loop order does not matter
        /// because each point is handled on its own.
        /// </summary>
        public void TransformPoints(Point3D[] pts)
        {
            int i = pts.Length;
            while (--i >= 0)
            {
                pts[i] = TransformPoint(pts[i]);
            }
        }

        /// <summary>
        /// Uses the top-left 3x3 block as a 2D homogeneous transform: column 2 is the translation
        /// and row 2 gives the divisor, with the same zero guard as TransformPoint. Example: with
        /// M[0,2] = 5 and identity elsewhere, (1,1) maps to (6,1).
        /// </summary>
        public Point2D Transform3x3Point(float px, float py)
        {
            float x = px * M[0, 0] + py * M[0, 1] + M[0, 2];
            float y = px * M[1, 0] + py * M[1, 1] + M[1, 2];

            float o = px * M[2, 0] + py * M[2, 1] + M[2, 2];
            if (o == 0f)
            {
                o = 1;
            }
            else
            {
                o = 1 / o;
            }
            return new Point2D(x * o, y * o);
        }

        public PointF Transform3x3Point(PointF p)
        {
            Point2D p2 = Transform3x3Point(p.X, p.Y);
            return new PointF(p2.X, p2.Y);
        }

        public Point2D Transform3x3Point(Point2D p)
        {
            return Transform3x3Point(p.X, p.Y);
        }

        public void Transform3x3Points(IList<PointF> pts)
        {
            int i = pts.Count;
            while (--i >= 0)
            {
                pts[i] = Transform3x3Point(pts[i]);
            }
        }

        public void Transform3x3Points(IList<Point2D> pts)
        {
            int i = pts.Count;
            while (--i >= 0)
            {
                pts[i] = Transform3x3Point(pts[i]);
            }
        }
        /// <summary>
        /// Maps X and Y through Transform3x3Point and carries Z over unchanged.
        /// </summary>
        public void Transform3x3Points(IList<Point3D> pts)
        {
            int i = pts.Count;
            while (--i >= 0)
            {
                pts[i] = new Point3D(Transform3x3Point(pts[i].ToXY()), pts[i].Z);
            }
        }

        /// <summary>
        /// Affine 2D map from rows 0 and 1, columns 0 to 2, with no divide, so a projective row 2
        /// is ignored.
        /// </summary>
        public PointF TransformAffinePoint2D(PointF p)
        {
            float x = p.X * M[0, 0] + p.Y * M[0, 1] + M[0, 2];
            float y = p.X * M[1, 0] + p.Y * M[1, 1] + M[1, 2];

            return new PointF(x, y);
        }

        public Point2D TransformAffinePoint2D(Point2D p)
        {
            float x = p.X * M[0, 0] + p.Y * M[0, 1] + M[0, 2];
            float y = p.X * M[1, 0] + p.Y * M[1, 1] + M[1, 2];
            return new Point2D(x, y);
        }

        /// <summary>
        /// Applies only the linear 3x3 part without translation, which suits direction vectors: a
        /// pure translation matrix leaves (1,0,0) as it is.
        /// </summary>
        public Point3D Transform3x3AffinePoint3D(Point3D p)
        {
            float x = p.X * M[0, 0] + p.Y * M[0, 1] + p.Z * M[0, 2];
            float y = p.X * M[1, 0] + p.Y * M[1, 1] + p.Z * M[1, 2];
            float z = p.X * M[2, 0] + p.Y * M[2, 1] + p.Z * M[2, 2];

            return new Point3D(x, y, z);
        }

        /// <summary>
        /// Affine 3D map from rows 0 to 2; row 3 is not read and no divide is done, so it matches
        /// TransformPoint only when row 3 is (0,0,0,1).
        /// </summary>
        public Point3D TransformAffinePoint3D(Point3D p)
        {
            float x = p.X * M[0, 0] + p.Y * M[0, 1] + p.Z * M[0, 2] + M[0, 3];
            float y = p.X * M[1, 0] + p.Y * M[1, 1] + p.Z * M[1, 2] + M[1, 3];
            float z = p.X * M[2, 0] + p.Y * M[2, 1] + p.Z * M[2, 2] + M[2, 3];

            return new Point3D(x, y, z);
        }

        /// <summary>
        /// Transforms in place, each element replaced by its mapped point.
        /// </summary>
        public void TransformAffinePoints(PointF[] pts)
        {
            int i = pts.Length;
            while (--i >= 0)
            {
                pts[i] = TransformAffinePoint2D(pts[i]);
            }
        }

        public void TransformAffinePoints(Point2D[] pts)
        {
            int i = pts.Length;
            while (--i >= 0)
            {
                pts[i] = TransformAffinePoint2D(pts[i]);
            }
        }

        public void TransformAffinePoints(Point3D[] pts)
        {
            int i = pts.Length;
            while (--i >= 0)
            {
                pts[i] = TransformAffinePoint3D(pts[i]);
            }
        }

        /// <summary>
        /// Append puts the point on the left of M and Prepend on the right; transposedPoint marks
        /// it as a row vector. The two cases that give a vector return Point4D or TransposePoint4D,
        /// and the other two build a 4x4 outer product from one row or column of M, so callers cast
        /// the object to the type their case produces.
        /// </summary>
        public object MultiplyPoint(float px, float py, float pz, float pw, Matrix4Order order, bool transposedPoint)
        {
            switch (order)
            {
                case Matrix4Order.Append:
                    {
                        if (transposedPoint)
                        {
                            return new TransposePoint4D(px * M[0, 0] + py * M[1, 0] + pz * M[2, 0] + pw * M[3, 0],
                                                        px * M[0, 1] + py * M[1, 1] + pz * M[2, 1] + pw * M[3, 1],
                                                        px * M[0, 2] + py * M[1, 2] + pz * M[2, 2] + pw * M[3, 2],
                                                        px * M[0, 3] + py * M[1, 3] + pz * M[2, 3] + pw * M[3, 3]);
                        }

                        return new Matrix4(M[0, 0] * px, M[0, 1] * px, M[0, 2] * px, M[0, 3] * px,
                                           M[0, 0] * py, M[0, 1] * py, M[0, 2] * py, M[0, 3] * py,
                                           M[0, 0] * pz, M[0, 1] * pz, M[0, 2] * pz, M[0, 3] * pz,
                                           M[0, 0] * pw, M[0, 1] * pw, M[0, 2] * pw, M[0, 3] * pw);
                    }
                case Matrix4Order.Prepend:
                    {
                        if (transposedPoint)
                            return new Matrix4(M[0, 0] * px, M[0, 0] * py, M[0, 0] * pz, M[0, 0] * pw,
                                               M[1, 0] * px, M[1, 0] * py, M[1, 0] * pz, M[1, 0] * pw,
                                               M[2, 0] * px, M[2, 0] * py, M[2, 0] * pz, M[2, 0] * pw,
                                               M[3, 0] * px, M[3, 0] * py, M[3, 0] * pz, M[3, 0] * pw);

                        float x = px * M[0, 0] + py * M[0, 1] + pz * M[0, 2] + pw * M[0, 3];
                        float y = px * M[1, 0] + py * M[1, 1] + pz * M[1, 2] + pw * M[1, 3];
                        float z = px * M[2, 0] + py * M[2, 1] + pz * M[2, 2] + pw * M[2, 3];
                        float w = px * M[3, 0] + py * M[3, 1] + pz * M[3, 2] + pw * M[3, 3];
                        return new Point4D(x, y, z, w);
                    }
            }
            // An order value other than Append and Prepend reaches this throw.
            throw new NotSupportedException("order");
        }

        // --  Properties ------

        public bool IsIdentity
        {
            // Allows 1e-5 deviation per entry, so matrices that differ from identity only by
            // rounding still count as identity, which == would reject.
            get
            {
                for (int r = 0; r < 4; r++)
                {
                    for (int c = 0; c < 4; c++)
                    {
                        if (r == c)
                        {
                            if (System.Math.Abs(M[r, c] - 1f) > 0.00001f)
                            {
                                return false;
                            }
                        }
                        else
                        {
                            if (0.00001f < System.Math.Abs(M[r, c]))
                            {
                                return false;
                            }
                        }
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Sums all four diagonal entries; for a rotation by θ with bottom row (0,0,0,1) this is 2
        /// + 2cos θ.
        /// </summary>
        public float Trace
        {
            get
            {
                return M[0, 0] + M[1, 1] + M[2, 2] + M[3, 3];
            }
        }

        /// <summary>
        /// Builds a multi-line report: the matrix, the Euler angles, axis and angle of the
        /// quaternion derived from it, and mr, this matrix multiplied on the right by the transpose
        /// of that quaternion's rotation matrix, whose diagonal is printed as the scale. Each read
        /// calls into Quaternion again.
        /// </summary>
        public string DebugString
        {
            get
            {
                var q = Quaternion.FromRotationMatrix(this);
                Matrix4 rr = q.ToRotationMatrix4();
                var mr = Clone();
                mr.Multiply(rr.Transpose(), Matrix4Order.Append);
                Point3D s = new Point3D(mr[0, 0], mr[1, 1], mr[2, 2]);

                return string.Format("{0}\r\nRotation X/Y/Z: [{1}]°   Axis: [{2}]   Angle: {3:0.000}°   Scale: [{4}]\r\nDet 2x2: {6}   3x3: {7}\r\nMatrix ohne Rotation [4x4] : MnR = R^T * M\r\n{5}\r\n",
                    this.ToString4x4(),
                    q.ToEulerAnglesDeg(),
                    q.Axis,
                    q.AngleInDeg,
                    s,
                    mr.ToString4x4(),
                    this.Det2x2(),
                    this.Det3x3()
                    );
            }
        }

        /// <summary>
        /// Exposes the live array, not a copy: writes through it change this matrix, but once
        /// Multiply or a Rotation method assigns a new array, the reference no longer tracks it.
        /// </summary>
        public float[,] Internal
        {
            get => M;
        }

        /// <summary>
        /// TX, TY and TZ read and write the translation column, rows 0 to 2.
        /// </summary>
        public float TX
        {
            get { return M[0, 3]; }
            set { M[0, 3] = value; }
        }

        public float TY
        {
            get { return M[1, 3]; }
            set { M[1, 3] = value; }
        }

        public float TZ
        {
            get { return M[2, 3]; }
            set { M[2, 3] = value; }
        }

        /// <summary>
        /// Setting leaves M[3,3] and the rest of the matrix untouched.
        /// </summary>
        public Point3D T3D
        {
            get
            {
                return new Point3D(M[0, 3], M[1, 3], M[2, 3]);
            }
            set
            {
                M[0, 3] = value.X;
                M[1, 3] = value.Y;
                M[2, 3] = value.Z;
            }
        }

        /// <summary>
        /// Also column 3, the column TransformPoint(Point2D) reads; Transform3x3Point reads column
        /// 2 instead.
        /// </summary>
        public Point2D T2D
        {
            get
            {
                return new Point2D(M[0, 3], M[1, 3]);
            }
            set
            {
                M[0, 3] = value.X;
                M[1, 3] = value.Y;
            }
        }

        /// <summary>
        /// Goes through the quaternion, whereas the DecomposeAngles properties read the entries
        /// directly.
        /// </summary>
        public Point3D EulerAngles
        {
            get
            {
                return Quaternion.FromRotationMatrix(this).ToEulerAngles();
            }
        }

        public Point3D EulerAnglesDeg
        {
            get
            {
                return Quaternion.FromRotationMatrix(this).ToEulerAnglesDeg();
            }
        }

        /// <summary>
        /// Radian angles for M = Rz(bZ)·Ry(bY)·Rx(bX), read from M[2,0] = −sin bY, the ratio
        /// M[2,1]/M[2,2] for bX and M[1,0]/M[0,0] for bZ; uniform scale cancels in these ratios. bY
        /// stays in [−90°, 90°]; near ±90° those four entries approach zero and bX and bZ can no
        /// longer be separated.
        /// </summary>
        public Point3D DecomposeAnglesZYX
        {
            get
            {
                double bY = System.Math.Atan2(-M[2, 0], System.Math.Sqrt(M[0, 0] * M[0, 0] + M[1, 0] * M[1, 0]));
                double bX = System.Math.Atan2(M[2, 1], M[2, 2]);
                double bZ = System.Math.Atan2(M[1, 0], M[0, 0]);

                return new Point3D((float)bX, (float)bY, (float)bZ);
            }
        }
        public Point3D DecomposeAnglesZYX_DEG
        {
            get
            {
                // 57.2957795 is 180/π, turning each radian angle into degrees.
                return DecomposeAnglesZYX * 57.2957795F;
            }
        }

        /// <summary>
        /// Radian angles for M = Rx(bX)·Ry(bY)·Rz(bZ), using M[0,2] = sin bY and the ratios in row
        /// 0 and column 2; bY has the same ±90° limit as in DecomposeAnglesZYX.
        /// </summary>
        public Point3D DecomposeAnglesXYZ
        {
            get
            {
                double bY = System.Math.Atan2(M[0, 2], System.Math.Sqrt(M[0, 0] * M[0, 0] + M[0, 1] * M[0, 1]));
                double bX = System.Math.Atan2(-M[1, 2], M[2, 2]);
                double bZ = System.Math.Atan2(-M[0, 1], M[0, 0]);

                return new Point3D((float)bX, (float)bY, (float)bZ);
            }
        }
        public Point3D DecomposeAnglesXYZ_DEG
        {
            get
            {
                return DecomposeAnglesXYZ * 57.2957795F; // 180.0 / PI
            }
        }

        /// <summary>
        /// Reads and writes only the diagonal; these are the scale factors only when the linear
        /// part has no rotation or shear.
        /// </summary>
        public Point3D S3D
        {
            get
            {
                return new Point3D(M[0, 0], M[1, 1], M[2, 2]);
            }
            set
            {
                M[0, 0] = value.X;
                M[1, 1] = value.Y;
                M[2, 2] = value.Z;
            }
        }

        public Point2D S2D
        {
            get
            {
                return new Point2D(M[0, 0], M[1, 1]);
            }
            set
            {
                M[0, 0] = value.X;
                M[1, 1] = value.Y;
            }
        }

        /// <summary>
        /// Builds a new wrapper on each read, bound to this instance.
        /// </summary>
        public Matrix4Column4Collection Columns
        {
            get
            {
                return new Matrix4Column4Collection(this);
            }
        }

        public Matrix4Row4Collection Rows
        {
            get
            {
                return new Matrix4Row4Collection(this);
            }
        }


        /// <summary>
        /// Returns a new matrix on each read, so callers may modify the result without affecting
        /// anyone else.
        /// </summary>
        public static Matrix4 Identity
        {
            get
            {
                return new Matrix4(0);
            }
        }

        /// <summary>
        /// Indexes as [row, column] into M with no extra checks; indices outside 0 to 3 throw
        /// IndexOutOfRangeException.
        /// </summary>
        public float this[int row, int column]
        {
            get
            {
                return M[row, column];
            }
            set
            {
                M[row, column] = value;
            }
        }
    }
}
