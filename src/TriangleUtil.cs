/*
 * Computes triangle areas with the shoelace formula and tests whether a point lies in a triangle
 * from the signs of three cross products. The Point2D overloads only unpack coordinates into the
 * float versions.
 */
using System;

namespace melveLia.Math3D
{
    public static class TriangleUtil
    {
        //-------------------------------------------------------------------------------
        // https://www.geeksforgeeks.org/area-of-a-triangle/
        public static float Area(float x1, float y1, float x2, float y2, float x3, float y3)
        {
            // The absolute value makes the result independent of vertex order. For example,
            // (0,0),(4,0),(0,3) gives |0 + 12 + 0| / 2 = 6.
            return Math.Abs((x1 * (y2 - y3) + x2 * (y3 - y1) + x3 * (y1 - y2)) / 2.0f);
        }
        // with Point2D
        public static float Area(Point2D a, Point2D b, Point2D c)
        {
            return TriangleUtil.Area(a.X, a.Y, b.X, b.Y, c.X, c.Y);
        }
        //-------------------------------------------------------------------------------
        public static bool ContainsPoint(float x1, float y1, float x2, float y2, float x3, float y3, float x, float y)
        {
            float
                b10 = x3 - x2, a10 = y3 - y2,
                b20 = x1 - x3, a20 = y1 - y3,
                b30 = x2 - x1, a30 = y2 - y1,
                b0 = x - x1, a0 = y - y1,
                b1 = x - x2, a1 = y - y2,
                b2 = x - x3, a2 = y - y3;

            float
                aCalc = b10 * a1 - a10 * b1,
                bCalc = b30 * a0 - a30 * b0,
                cCalc = b20 * a2 - a20 * b2;

            // Each value is an edge crossed with the vector from that edge's start vertex to the
            // point, so all three being non-negative puts the point left of every edge. Points on
            // an edge count as inside. Only triangles listed counterclockwise in a y-up frame
            // report interior points, so a clockwise triangle returns false for them. For example,
            // with (0,0),(4,0),(0,3) and the point (1,1), bCalc = 4*1 - 0*1 = 4.
            return (aCalc >= 0) && (cCalc >= 0) && (bCalc >= 0);
        }
        // Point2D
        public static bool ContainsPoint(Point2D tri0, Point2D tri1, Point2D tri2, Point2D p)
        {
            return TriangleUtil.ContainsPoint(tri0.X, tri0.Y, tri1.X, tri1.Y, tri2.X, tri2.Y, p.X, p.Y);
        }
        //-------------------------------------------------------------------------------
    }
}
