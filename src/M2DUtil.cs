using System;
using System.Drawing;
using System.Linq;

namespace melveLia.Math3D
{
    /// <summary>
    /// Rectangle corners, ellipse outlines, bounding boxes and masked centres for 2D points.
    /// </summary>
    public static class M2DUtil
    {
        //-------------------------------------------------------------------------------
        // Emits a new array-objekt for Point2D[]
        public static Point2D[] CornerPoints(RectangleF r)
        {
            // The corners form a closed loop: top-left, top-right, bottom-right, bottom-left.
            return new Point2D[] {
				new Point2D(r.Left,r.Top), new Point2D(r.Right,r.Top),
				new Point2D(r.Right,r.Bottom), new Point2D(r.Left,r.Bottom)	};
        }
        //-------------------------------------------------------------------------------
        public static PointF[] EllipsePoints(PointF p0, PointF p1, int numOfPoints)
        {
            // At least two points are produced.
            int  n = Math.Max(2, numOfPoints);

            // p0 and p1 may be any two opposite corners of the ellipse's bounding box, so they are
            // normalized here.
            float
                left = Math.Min(p0.X, p1.X),
                top = Math.Min(p0.Y, p1.Y),
                right = Math.Max(p0.X, p1.X),
                bottom = Math.Max(p0.Y, p1.Y);

            float
                cx = (left + right) / 2.0f,
                cy = (top + bottom) / 2.0f,
                rx = (right - left) / 2.0f,
                ry = (bottom - top) / 2.0f;

            PointF[] p = new PointF[n];
            for (int index = 0; index < n; ++index) {
                // Dividing by n, not n-1, keeps the last point from repeating the first. Example:
                // n=4 gives angles 0°, 90°, 180° and 270°.
                float angle = 2.0f * (float)Math.PI * index / n;
                float sin = (float)Math.Sin(angle);
                float cos = (float)Math.Cos(angle);
                p[index] = new PointF(cx + cos * rx, cy + sin * ry);
            }
            return p;
        }
        //-------------------------------------------------------------------------------
        public static RectangleF GetBoundingRectangleF(Point2D[] p)
        {
            // An empty input gives a zero-size rectangle at the origin.
            if (p.Length == 0) {
                return new RectangleF(0, 0, 0, 0);
            }

            float left = p[0].X, top = p[0].Y;
            float right = left, bottom = top;
            int n = p.Length;

            // The loop stops before index 0 because that point seeded the bounds.
            while (--n > 0) {
                left = Math.Min(left, p[n].X);
                top = Math.Min(top, p[n].Y);
                right = Math.Max(right, p[n].X);
                bottom = Math.Max(bottom, p[n].Y);
            }
            // A single point gives zero width and height.
            return new RectangleF(left, top, right - left, bottom - top);
        }
        public static RectangleF GetBoundingRectangleF(PointF[] p)
        {
            if (p.Length == 0) {
                return new RectangleF(0, 0, 0, 0);
            }

            float left = p[0].X, top = p[0].Y;
            float right = left, bottom = top;
            int n = p.Length;

            while (--n > 0) {
                left = Math.Min(left, p[n].X);
                top = Math.Min(top, p[n].Y);
                right = Math.Max(right, p[n].X);
                bottom = Math.Max(bottom, p[n].Y);
            }
            return new RectangleF(left, top, right - left, bottom - top);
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
        public static PointF CenterOf(PointF[] data, bool[] mask, int startIndex, int count)
        {
            float
                sumx = 0,
                sumy = 0;

            int cnt = 0;
            int prevn = startIndex;
            int n = startIndex + count;

            while (--n >= prevn) {
                if ((mask == null) || mask[n]) {
                    sumx += data[n].X;
                    sumy += data[n].Y;
                    cnt++;
                }
            }

            if (cnt != 0) {
                return new PointF(sumx / cnt, sumy / cnt);
            }
            // Returns (0,0) when no item is selected, the same value as a real centre at the
            // origin.
            return PointF.Empty;
        }

        public static PointF CenterOf(PointF[] data)
        {
            return M2DUtil.CenterOf(data, null, 0, data.Length);
        }
        //-------------------------------------------------------------------------------
    }
}
