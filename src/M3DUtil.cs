using System;
using System.Collections;
using System.Collections.Generic;

namespace melveLia.Math3D
{
    /// <summary>
    /// Point transforms, 2D projection, and masked mean, deviation and count over arrays.
    /// </summary>
    public static class M3DUtil
    {
        //-------------------------------------------------------------------------------
        // Return : Points
        public static Point3D[] TransformPoints(Matrix4 m, IEnumerable<Point3D> points)
        {
            ArrayList res = new ArrayList();
            // A null or identity matrix copies the points without multiplying them.
            if ((m == null) || m.IsIdentity) {
                // Copy points
                foreach (Point3D p in points) {
                    res.Add(p);
                }
            }
            else {
                foreach (Point3D p in points) {
                    res.Add(m * p);
                }
            }
            return (Point3D[])res.ToArray(typeof(Point3D));
        }
        //-------------------------------------------------------------------------------
        // Emits a new array-objekt for Point2D[]!
        public static Point2D[] ToPoint2D(IEnumerable<Point3D> points)
        {
            ArrayList res = new ArrayList();
            foreach (Point3D p in points) {
                // Z is dropped.
                res.Add(Point2D.From(p.X, p.Y));
            }
            return (Point2D[])res.ToArray(typeof(Point2D));
        }
        //-------------------------------------------------------------------------------
        /// <summary>
        /// Calculates the mean and standard deviation for a given range in the data array. The method is quite fast due to no allocations, etc.
        /// </summary>
        /// <param name="data">The source data array containing the data values stored as float.</param>
        /// <param name="mask">Optional mask array. If given only those data items in the source data are processed if the matching mask item is true.</param>
        /// <param name="startIndex">Data item index to start with.</param>
        /// <param name="count">Number of data items available.</param>
        /// <param name="mean">Returns the mean value of the specified data amount.</param>
        /// <param name="dev">Returns the standard deviation of the specified data amount.</param>
        public static void MeanStdDev(float[] data, bool[] mask, int startIndex, int count, out float mean, out float dev)
        {
            // Only an empty data array is caught here. A count of 0 or a fully masked range also
            // ends with mean 0 and dev 0, because of the cnt checks.
            if (data.Length == 0) {
                mean = 0;
                dev = 0;
                return;
            }

            // Calculate mean
            float avg = 0;
            float variance = 0;

            int cnt = 0;
            int prevn = startIndex;
            // Walks from startIndex+count-1 down to startIndex. mask is indexed at the same
            // positions as data, so it must be at least as long as the range end.
            int n = startIndex + count;

            if (mask == null) {
                while (--n >= prevn) {
                    avg += data[n];
                    cnt++;
                }
            }
            else {
                while (--n >= prevn) {
                    if (mask[n]) {
                        avg += data[n];
                        cnt++;
                    }
                }
            }

            if (cnt > 0) {
                avg /= cnt;
            }

            // Calculate variance
            n = startIndex + count;
            // A second pass uses the finished mean. The result is the population variance (divided
            // by cnt, not cnt-1). Example: {1,2,3} gives mean 2, variance 2/3 and dev ≈ 0.816.
            if (mask == null) {
                while (--n >= prevn) {
                    variance += (avg - data[n]) * (avg - data[n]);
                }
            }
            else {
                while (--n >= prevn) {
                    if (mask[n]) {
                        variance += (avg - data[n]) * (avg - data[n]);
                    }
                }
            }

            if (cnt > 0) {
                variance /= cnt;
            }

            mean = avg;
            dev = (float)Math.Sqrt(variance);
        }

        public static void MeanStdDev(float[] data, bool[] mask, out float mean, out float dev)
        {
            M3DUtil.MeanStdDev(data, mask, 0, data.Length, out mean, out dev);
        }
        //-------------------------------------------------------------------------------
        /// <summary>
        /// Calculates the mean for a given range in the data array. The method is quite fast due to no allocations, etc.
        /// </summary>
        /// <param name="data">The source data array containing the data values stored as float.</param>
        /// <param name="mask">Optional mask array. If given only those data items in the source data are processed if the matching mask item is true.</param>
        /// <param name="startIndex">Data item index to start with.</param>
        /// <param name="count">Number of data items available.</param>
        /// <returns>Returns the mean value of the specified data amount.</returns>
        public static float MeanOf(float[] data, bool[] mask, int startIndex, int count)
        {
            float sum = 0;

            int cnt = 0;
            int prevn = startIndex;
            int n = startIndex + count;

            while (--n >= prevn) {
                if ((mask == null) || mask[n]) {
                    sum += data[n];
                    cnt++;
                }
            }

            if (cnt != 0) {
                return sum / cnt;
            }
            // Returns 0 when no item was selected, which cannot be told apart from a true mean of
            // 0.
            return 0;
        }

        public static float MeanOf(float[] data, bool[] mask)
        {
            return M3DUtil.MeanOf(data, mask, 0, data.Length);
        }
        //-------------------------------------------------------------------------------
        /// <summary>
        /// Counts all true-flankes in boolean array.
        /// </summary>
        /// <param name="data">The source data array containing the data values stored as boolean.</param>
        /// <param name="mask">Optional mask array. If given only those data items in the source data are processed if the matching mask item is true.</param>
        /// <param name="startIndex">Data item index to start with.</param>
        /// <param name="count">Number of data items available.</param>
        /// <returns>Returns the Number of data items that are set to true.</returns>
        public static int SumOf(bool[] data, bool[] mask, int startIndex, int count)
        {
            int sum = 0;

            int prevn = startIndex;
            int n = startIndex + count;

            while (--n >= prevn) {
                if ((mask == null) || mask[n]) {
                    // Counts items that are true in data and also selected by mask. Example: data
                    // {T,F,T} with mask {T,T,F} gives 1.
                    if (data[n]) {
                        sum++;
                    }
                }
            }

            return sum;
        }

        public static int SumOf(bool[] data, bool[] mask)
        {
            return M3DUtil.SumOf(data, mask, 0, data.Length);
        }
        //-------------------------------------------------------------------------------
    }
}
