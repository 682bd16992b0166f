/*
 * Computes where two circles in the plane cross. The point on the centre line where the common
 * chord crosses it is found first, and then that point is offset both ways along the
 * perpendicular. The result is null when the circles are apart, when one lies strictly inside the
 * other, or when the centres coincide.
 */
using System;

namespace melveLia.Math3D
{
    public static class CircleUtil
    {
        //----------------------------------------------------------------------------
        // https://math.stackexchange.com/questions/256100/how-can-i-find-the-points-at-which-two-circles-intersect
        // r0: radius c0
        // r1: radius c1
        public static Point2D[] CircleCircleIntersection(Point2D c0, float r0, Point2D c1, float r1)
        {
            
            float d2 = (c0.X - c1.X) * (c0.X - c1.X) + (c0.Y - c1.Y) * (c0.Y - c1.Y);
            float d = (float)Math.Sqrt(d2);
            
            // Touching circles, where d equals r0 + r1 or |r0 - r1|, pass this test and yield two
            // equal points.
            if ((d - (r0 + r1)) > 0f || d < Math.Abs(r0 - r1) || d <= float.Epsilon) {
                return null;
            }

            // Heron's formula gives a, the area of the triangle formed by the two centres and one
            // crossing point. For example, c0=(0,0), r0=5, c1=(8,0), r1=5 gives d=8 and
            // a=0.25*sqrt(18*8*8*2)=12.
            float a = 0.25f * (float)Math.Sqrt((d + r0 + r1) * (d + r0 - r1) * (d - r0 + r1) * (r0 + r1 - d));
            float cx = (c0.X + c1.X) / 2f + (c1.X - c0.X) * (r0 * r0 - r1 * r1) / (2f * d2);
            float cx0, cy0, cx1, cy1;
            float c = 2f * (c0.Y - c1.Y) / d2 * a;
            cx0 = cx + c;
            cx1 = cx - c;
            float cy = (c0.Y + c1.Y) / 2f + (c1.Y - c0.Y) * (r0 * r0 - r1 * r1) / (2f * d2);
            c = 2f * (c0.X - c1.X) / d2 * a;
            cy0 = cy - c;
            cy1 = cy + c;
            // Continuing the example, cx=4 and cy=0, and the offsets are 0 in x and 3 in y, so the
            // result is (4,3) and (4,-3).
            return new Point2D[] { new Point2D(cx0, cy0), new Point2D(cx1, cy1) };
        }
        //----------------------------------------------------------------------------
    }
}
