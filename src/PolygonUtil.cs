using System.Collections.Generic;
using System.Linq;

namespace melveLia.Math3D
{
    /// <summary>
    /// http://www.wikiwand.com/en/Shoelace_formula
    /// </summary>
    public static class PolygonUtil
    {
        /// <summary>
        /// Twice the signed area of the polygon in the given order. It is 0 for fewer than 2
        /// points.
        /// </summary>
        public static float   ConvexArea ( Point2D[] pts )
        {
            float   result = 0;

            if ( pts.Length > 1 )
            {
                for ( int i = 0; i < pts.Length-1; i ++ )
                    result += Point2D.Det(pts[i], pts[i+1]);

                result += Point2D.Det(pts[pts.Length-1], pts[0]);
            }

            return result;
        }

        /// <summary>
        /// The turn at the bottom-most vertex, whose corner is always convex, gives the winding: 1
        /// or -1, or 0 when degenerate.
        /// </summary>
        public static int     ConvexOrientation ( Point2D[] pts )
        {
            if ( pts.Length > 2 )
            {
                int     a = 0; // get bottom-most idx

                for ( int i = 1; i < pts.Length; i ++ )
                    if ( pts[i].Y < pts[a].Y || (pts[i].Y == pts[a].Y && pts[i].X <= pts[a].X) )
                        a = i;

                int     b = (a - 1 + pts.Length) % pts.Length;
                int     c = a;
                int     d = (a + 1) % pts.Length;
                float   o = (pts[c].X - pts[b].X) * (pts[d].Y - pts[b].Y)
                          - (pts[d].X - pts[b].X) * (pts[c].Y - pts[b].Y);

                if ( o < 0 ) // reverse?
                    return -1;

                if ( o > 0 )
                    return 1;
            }

            return 0; // can't am sure
        }

        public static bool   Contains ( Point2D[] polygon, Point2D p )
        {
            if ( polygon.Length < 3 )
                return false;

            // Create a point for line segment from p to infinite
            Point2D extreme = new Point2D(1e30f, p.Y);

            // Count intersections of the above line with sides of polygon
            int count = 0, i = 0;
            do
            {
                int next = (i + 1) % polygon.Length;

                // Check if the line segment from 'p' to 'extreme' intersects
                // with the line segment from 'polygon[i]' to 'polygon[next]'
                if (LineUtil.Intersect(polygon[i], polygon[next], p, extreme))
                {
                    // If the point 'p' is colinear with line segment 'i-next',
                    // then check if it lies on segment. If it lies, return true
                    if (LineUtil.IntersectOrientation(polygon[i], p, polygon[next]) == 0 && LineUtil.IsIntersectSegment(polygon[i], p, polygon[next]))
                        return true;
                    // An edge counts only if exactly one end lies above the ray, so a vertex on
                    // the ray is crossed once and an edge along the ray not at all.
                    if ((polygon[i].Y > p.Y) != (polygon[next].Y > p.Y))
                        count++;
                }
                i = next;
            } while (i != 0);

            // Return true if count is odd, false otherwise
            return ((count & 1) != 0);  // Same as (count%2 == 1)
        }

        // Returns true if all turns of the polygon go the same way
        public static bool    IsConvex ( Point2D[] polygon )
        {
            bool    isLeft  = false;
            bool    isRight = false;
            int     count   = polygon.Length;

            if ( count > 2 )
            {
                for ( int i = 0, j, k; i < count; i ++ )
                {
                    j = (i + 1) % count;
                    k = (j + 1) % count;
                
                    float   z = Point2D.CrossLength(polygon[i], polygon[j], polygon[k]);

                    if ( z < 0.0f )
                        isLeft  = true;
                    else
                    if ( z > 0.0f )
                        isRight = true;

                    if ( isLeft && isRight )
                        return  false;
                }
            }

            return  true;
        }

        // creates contour from a set of points without testing if something closed the contour!
        public static Point3D[]     CloseContoure ( IEnumerable<Point3D> p )
        {
            var     result = new List<Point3D>();

            using ( var enumerator = p.GetEnumerator() )
            {
                if ( enumerator.MoveNext() )
                {
                    Point3D     last  = enumerator.Current;
                    Point3D     first = last;

                    result.Add(last);

                    while ( enumerator.MoveNext() )
                    {
                        last = enumerator.Current;
                        result.Add(last);
                    }

                    // The first point is appended only when the path is not already closed, so a
                    // single point stays a single point.
                    if ( first != last ) 
                        result.Add(first);
                }
            }

            return  result.ToArray();
        }
    }
}
