using System;
using System.Collections.Generic;
using System.Linq;

namespace melveLia.Math3D
{
    public static class HullUtil
    {
        /// <summary>
        /// To find orientation of ordered surpasses triplet (p, q, r).
        /// The function returns following values
        /// 0--> p, q and r are coliniar
        /// 1--> Clockwise
        /// 2--> Counterclockwise
        /// </summary>
        public static int   ConvexHullOrientation ( Point2D p, Point2D q, Point2D r )
        {
            float   val = (q.Y - p.Y) * (r.X  - q.X) - (q.X  - p.X) * (r.Y  - q.Y);
        
            if (val == 0) return 0;  // coliniar
            return (val > 0)? 1: 2; // clock or counterclock wise
        }

        public static int   ConvexHullOrientation ( System.Drawing.PointF p, System.Drawing.PointF q, System.Drawing.PointF r )
        {
            float   val = (q.Y - p.Y) * (r.X  - q.X) - (q.X  - p.X) * (r.Y  - q.Y);
        
            if (val == 0) return 0;  // coliniar
            return (val > 0)? 1: 2; // clock or counterclock wise
        }

        /// <summary>
        /// Sign of the doubled shoelace area: in y-up coordinates a counterclockwise polygon gives
        /// a positive value, so it returns 2, as the three-point overloads do.
        /// </summary>
        public static int   ConvexHullOrientation ( System.Drawing.PointF[] p )
        {
            float       val = Area(p);
        
            if (val == 0) return 0;  // coliniar
            return (val > 0)? 2: 1; // counterclock or clock wise
        }

        /// <summary>
        /// http://www.wikiwand.com/en/Shoelace_formula
        /// </summary>
        public static float Area ( System.Drawing.PointF[] p )
        {
            float       result = 0;

            for ( int i = 0; i < p.Length; i ++ )
            {
                int     j = (i + 1) % p.Length;

                result += p[i].X * p[j].Y;
                result -= p[j].X * p[i].Y;
            }

            return result;
        }

        /// <summary>
        /// Returns set of points the form convex hull
        /// </summary>
        public static Point2D[] ConvexHull ( Point2D[] points )
        {
            var         convexPoints = new System.Collections.ArrayList();
            
            if ( points.Length >= 3 )
            {
                int  pl = 0; // get most left idx, the lowest of them on a tie, which is a hull vertex

                for ( int i = 1; i < points.Length; i ++ )
                    if ( points[i].X < points[pl].X || (points[i].X == points[pl].X && points[i].Y < points[pl].Y) )
                        pl = i;

                // start from most left, try to wrap counter-clockwise around our set until we get back to the most left
                int  p  = pl;
                int  q;
                
                do
                {
                    convexPoints.Add(points[p]);
                    q = (p + 1) % points.Length;

                    // Any point counterclockwise of p→q replaces q, so q ends as the most extreme
                    // turn; of collinear candidates the farther one is taken.
                    for ( int i = 0; i < points.Length; i++ )
                    {
                        int o = ConvexHullOrientation(points[p], points[i], points[q]);
                        if ( o == 2 || (o == 0 && Point2D.Distance(points[p], points[i]) > Point2D.Distance(points[p], points[q])) )
                            q = i;
                    }

                    p = q;
                } while ( points[p] != points[pl] ); // wrap around

            }

            return (Point2D[])convexPoints.ToArray(typeof(Point2D));
        }

        /// <summary>
        /// Returns set of points the form convex hull
        /// </summary>
        public static Point3D[] ConvexHull ( Point3D[] points )
        {
            return Point2D.ToXYZ(ConvexHull(Point3D.ToXY(points)));
        }

        /// <summary>
        /// Calculate edge half angle slopes
        /// </summary>
        public static Point3D[] GetEdgeHalfAngleSlopes ( Point3D[] Pts )
        {
            var result = new Point3D[Pts.Length];

            for ( int i = 1; i <= Pts.Length; i ++ )
            {
                int     pi = i % Pts.Length;
                Point3D x = Pts[pi] - Pts[i-1];
                Point3D y = Pts[(i+1) % Pts.Length] - Pts[pi];

                Point3D xn = Point3D.RotationZAxisClockwise90Deg(x).Normalized;
                Point3D yn = Point3D.RotationZAxisClockwise90Deg(y).Normalized;

                float   dot = Point3D.Dot(xn, yn);
                Point3D halfSlope = (xn + yn).Normalized * (dot < -0.9999f? 1 : 1/(float)Math.Sqrt((1+dot)/2));

                result[pi] = halfSlope;
            }

            return result;
        }

        /// <summary>
        /// Creates a closed path out of the set of point
        /// </summary>
        public static Point2D[] ClosedPath ( Point2D[] points )
        {
            Point2D[]       hull = new Point2D[points.Length];

            System.Array.Copy(points, hull, points.Length);

            float   ymin = points[0].Y;
            int     min  = 0;

            for ( int i = 1; i < points.Length; i++ )
            {
                float   y = points[i].Y;

                // Pick the bottom-most or chose the left most point in case of tie
                if ( y < ymin || (ymin == y && points[i].X < points[min].X) )
                {
                    ymin = points[i].Y;
                    min  = i;
                }
            }

            // Place the bottom-most point at first position
            Point2D.Swap(ref hull[0], ref hull[min]);

            // Sort n-1 points with respect to the first point.
            // A point p1 comes before p2 in sorted ouput if p2 has larger polar angle (in counterclockwise direction) than p1
            System.Array.Sort<Point2D>(hull, 1, hull.Length - 1, new ClosedPathCompater(hull[0]));

            return hull;
        }

        /// <summary>
        /// Creates a closed path out of the set of point
        /// </summary>
        public static Point3D[] ClosedPath ( Point3D[] points )
        {
            return Point2D.ToXYZ(ClosedPath(Point3D.ToXY(points)));
        }

        class   ClosedPathCompater : IComparer<Point2D>
        {
            private Point2D   P0;

            public              ClosedPathCompater ( Point2D p )
            {
                P0 = p;
            }

            public int      Compare ( Point2D a, Point2D b )
            {
                int     o = orientation(P0, a, b);

                if (o == 0)
                {
                    // When collinear with P0, the farther point sorts first.
                    float   c = Point2D.Distance(P0, b) - Point2D.Distance(P0, a);

                    if (c > 0.0f)
                        return -1;
                    else
                    if (c < 0.0f)
                        return  1;
                    else
                        return  0;
                }

                return  (o == 2) ? -1 : 1;
            }

            private static int  orientation ( Point2D p, Point2D q, Point2D r )
            {
                float   val = (q.Y - p.Y) * (r.X  - q.X) - (q.X  - p.X) * (r.Y  - q.Y);
        
                if (val == 0) return 0;  // coliniar
                return (val > 0)? 1: 2; // clock or counterclock wise
            }
        }
    }
}
