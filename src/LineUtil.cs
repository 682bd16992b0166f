using System;
using System.Collections.Generic;
//-------------------------------------------------------------------------------
// From http://www.geeksforgeeks.org/check-if-two-given-line-segments-intersect/
// Given three colinear points p, q, r, the function checks if 
// point q lies on line segment 'pr' 
//-------------------------------------------------------------------------------
namespace melveLia.Math3D
{
    /// <summary>
    /// Static helpers for 2D segment tests and for splitting polylines into evenly spaced points.
    /// </summary>
    public static class LineUtil
    {
        //-------------------------------------------------------------------------------
        // Given three colinear points p, q, r, the function checks if 
        // point q lies on line segment 'pr' 
        public static bool IsIntersectSegment(Point2D p, Point2D q, Point2D r)
        {
            // This is only a bounding-box test, so it means "q is on segment pr" only when the
            // caller already knows the three points are colinear. The bounds are inclusive, so
            // endpoints count as lying on the segment.
            if (q.X <= Math.Max(p.X, r.X) && q.X >= Math.Min(p.X, r.X) &&
                q.Y <= Math.Max(p.Y, r.Y) && q.Y >= Math.Min(p.Y, r.Y))
            {
                return true;
            }
            return false;
        }
        //-------------------------------------------------------------------------------
        // INTERNAL USE ONLY: Return : 0 --> p, q and r are colinear 
        //                             1 --> Clockwise 
        //                             2 --> Counterclockwise 
        public static int IntersectOrientation(Point2D p, Point2D q, Point2D r)
        {
            // Cross product of (q - p) and (r - q). Example: p=(0,0), q=(1,0), r=(1,1) gives 0*0 -
            // 1*1 = -1, so the result is 2.
            float val = (q.Y - p.Y) * (r.X - q.X) - (q.X - p.X) * (r.Y - q.Y);

            // With integer or moderate coordinates, val is exact, so this works almost like a test
            // for exact zero.
            if (Math.Abs(val) < 1.0e-9f) {
                return 0; // colinear 
            }
            return (val > 0) ? 1 : 2; // clock or counterclock wise 
        }
        //-------------------------------------------------------------------------------
        // The main function that returns true if line segment 'a0a1' 
        // and 'b0b1' intersect. 
        public static bool Intersect(
            Point2D a0, Point2D a1,
            Point2D b0, Point2D b1
            )
        {
            // Find the four orientations needed for general and special cases 
            int o1 = IntersectOrientation(a0, a1, b0);
            int o2 = IntersectOrientation(a0, a1, b1);
            int o3 = IntersectOrientation(b0, b1, a0);
            int o4 = IntersectOrientation(b0, b1, a1);

            // General case 
            if (o1 != o2 && o3 != o4)
            {
                return true;
            }
            // Special Cases 
            // a0, a1 and b0 are colinear and b0 lies on segment a0a1 
            if (o1.Equals(0) && IsIntersectSegment(a0, b0, a1)) {
                return true;
            }
            // a0, a1 and b1 are colinear and b1 lies on segment a0a1 
            if (o2.Equals(0) && IsIntersectSegment(a0, b1, a1)) {
                return true;
            }
            // b0, b1 and a0 are colinear and a0 lies on segment b0b1 
            if (o3.Equals(0) && IsIntersectSegment(b0, a0, b1)) {
                return true;
            }
            // b0, b1 and a1 are colinear and a1 lies on segment b0b1 
            if (o4.Equals(0) && IsIntersectSegment(b0, a1, b1)) {
                return true;
            }
            return false; // Doesn't fall in any of the above cases 
        }
        //-------------------------------------------------------------------------------
        // Errorhandling segment edges
        // Calculate intersection point p
        // from https://www.swtestacademy.com/intersection-convex-polygons-algorithm/
        public static bool Intersect(
            Point2D a0, Point2D a1,
            Point2D b0, Point2D b1,
            out Point2D p
            )
        {
            // Unlike the four-argument overload, parallel and colinear segments always return
            // false here, even when they overlap.
            const float esp = 1.0e-9f;
            float
                ax = a1.X - a0.X,
                ay = a1.Y - a0.Y,
                bx = b1.X - b0.X,
                by = b1.Y - b0.Y,
                asx = a0.X - b0.X,
                asy = a0.Y - b0.Y;

            // The out value must be set before the early returns, so callers get Origin whenever
            // the result is false.
            p = Point2D.Origin;
            // Calculation
            float c = ax * by - bx * ay;
            if (Math.Abs(c) < esp)
            {
                // No intersection point
                return false;
            }
            // Comparing against 0 and c in the direction of c's sign keeps both parameters,
            // aCalc/c (along b) and bCalc/c (along a), inside [0, 1] without dividing first.
            bool plus = c > 0;
            // Calculation
            float aCalc = ax * asy - ay * asx;
            if ((aCalc < 0) == plus)
            {
                // No intersection point
                return false;
            }
            float bCalc = bx * asy - by * asx;
            if ((bCalc < 0) == plus)
            {
                // No intersection point
                return false;
            }
            // '>' binds tighter than '==', so this rejects a parameter beyond 1 on either segment.
            if ((aCalc > c == plus) || (bCalc > c == plus))
            {
                // No intersection point
                return false;
            }
            // Example: a0=(0,0), a1=(2,0), b0=(1,-1), b1=(1,1) gives c=4 and bCalc=2, so t=0.5 and
            // p=(1,0).
            float t = bCalc / c;
            // Intersection point P(x,y)
            p = new Point2D(a0.X + t * ax, a0.Y + t * ay);
            // Edges intersect at point P(x,y)
            return true;
        }
        //-------------------------------------------------------------------------------
        // Gerade zwischen p0 und p1 wird an Stellen an denen ihre Laenge groesser als
        // segmLen ist in Punkte zerlegt. Inklusive der beiden Endpunkte von denen aus
        // nocht nichts zerlegt wird...
        public static Point3D[] ToPoints(Point3D p0, Point3D p1, float segmLen)
        {
            return LineUtil.ToPoints(new Point3D[] { p0, p1 }, segmLen);
        }
        //-------------------------------------------------------------------------------
        // Like funciton above but multiple points
        public static Point3D[] ToPoints(IEnumerable<Point3D> p, float segmLen)
        {
            var lst = new List<Point3D>();
            using (IEnumerator<Point3D> e = p.GetEnumerator()) {
                // Empty or single-point input returns an empty array.
                if (e.MoveNext()) {
                    Point3D p0 = e.Current;
                    while (e.MoveNext()) {
                        Point3D p1 = e.Current;
                        Point3D v = p1 - p0;
                        float l = v.Length;
                        // Zero-length steps, such as repeated points, add nothing.
                        if (l > 0) {
                            // Example: l=10 and segmLen=3 give steps=4. That adds p0, then points
                            // at 1/3, 2/3 and 3/3 of v, the last being p1. The next segment starts
                            // from that point without adding it again.
                            int steps = 1 + (int)(l / segmLen);
                            if (lst.Count == 0)
                                lst.Add(p0);
                            if (steps > 1) { // 1 -> no additional points
                                for (int i = 1; i < steps; i++) {
                                    lst.Add(p0 + v * (float)i / (float)(steps - 1));
                                }
                            } else {
                                lst.Add(p1);
                            }
                        }
                        p0 = p1;
                    }
                }
            }
            return lst.ToArray();
        }
    }
}
