/*
 * Stores a piecewise cubic Bezier curve as one flat point list p0, c0, c1, p1, c0, c1, p2, …,
 * where neighbouring segments share an end point. Segment k therefore uses Pts[3k] to Pts[3k+3],
 * and n segments need 3n+1 points. Evaluation, nearest-point search, splitting and the XY bounding
 * box all walk this layout. The static helpers give both the Bernstein form (P_t) and power-basis
 * coefficients a0..a3 that F_Y and F_dY evaluate as plain polynomials. The parameterless
 * constructor leaves Pts null; Segments then returns 0, and the other members need points first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

namespace melveLia.Math3D
{
    public class CubicBezier3D
    {
        /// <summary>
        /// Kept by reference when given a List, so InsertPoint edits the caller's list in place.
        /// </summary>
        private List<Point3D> Pts;

        public CubicBezier3D()
        { }

        public CubicBezier3D( Point3D p0, Point3D c0, Point3D c1, Point3D p1 )
        {
            Pts = new List<Point3D>();
            Pts.Add( p0 );
            Pts.Add( c0 );
            Pts.Add( c1 );
            Pts.Add( p1 );
        }

        public CubicBezier3D( List<Point3D> p )
        {
            Pts = p;
        }

        public CubicBezier3D( IEnumerable<Point3D> e )
            : this( new List<Point3D>( e ) )
        { }

        /// <summary>
        /// Integer division: 7 points give (7-1)/3 = 2 segments, and 4 points give 1.
        /// </summary>
        public int Segments
        {
            get {
                if (Pts != null) {
                    return (Pts.Count - 1) / 3;
                } else {
                    return 0;
                }
            }
        }

        /// <summary>
        /// The whole part of t picks the segment and the fraction is the local parameter; for
        /// example t = 1.25 gives start = 1 and i = 3, which evaluates 0.25 along Pts[3..6]. Values
        /// at or below 0 return the first point, and a t past the last segment start (t = 2.0 with
        /// 7 points gives i = 6) returns the final point.
        /// </summary>
        public Point3D P( float t )
        {
            if (t <= 0) {
                return Pts[0];
            }
            float start = (float) Math.Floor( t );
            int i = (int) start * 3;

            if (i + 1 >= Pts.Count) {
                return Pts[Pts.Count - 1];
            }

            return P_t( t - start, Pts[i], Pts[i + 1], Pts[i + 2], Pts[i + 3] );
        }

        /// <summary>
        /// No clamping: t outside 0..1 extrapolates the segment's cubic.
        /// </summary>
        public Point3D P( int segmIdx, float t )
        {
            segmIdx *= 3;
            return P_t( t, Pts[segmIdx], Pts[segmIdx + 1], Pts[segmIdx + 2], Pts[segmIdx + 3] );
        }

        /// <summary>
        /// Returns the squared distance, not the distance, together with the segment index and the
        /// local t in 0..1. With no complete segment the loop never runs, and the results stay
        /// float.MaxValue, 0 and 0.
        /// </summary>
        public float ClosestSegment( Point3D p , out int segmIdx , out float t )
        {
            float len = float.MaxValue;
            float bt = 0;
            int bi = 0;
            for(int i = 0; i < Pts.Count - 1; i += 3) {
                Point3D p0 = Pts[i];
                Point3D c0 = Pts[i + 1];
                Point3D c1 = Pts[i + 2];
                Point3D p1 = Pts[i + 3];

                Point3D a0 = F_a0( p0 , c0 , c1 , p1 );
                Point3D a1 = F_a1( p0 , c0 , c1 , p1 );
                Point3D a2 = F_a2( p0 , c0 , c1 , p1 );
                Point3D a3 = F_a3( p0 , c0 , c1 , p1 );


                // Each segment is scanned in ten sub-intervals of t, so a local minimum in one
                // does not hide a closer one elsewhere.
                float step = .1f;
                for(float ct=0; ct < 1; ct += step) {
                    float sct = ct;
                    float ect = ct + step;

                    Point3D y;
                    float st = sct;
                    // Up to two Newton-style steps on the dot product of (p - y) and the tangent:
                    // the first moves half of the Gauss-Newton step, the second a full one. A
                    // near-zero tangent ends the search at the current t.
                    for (int iteration = 0; iteration < 2; iteration++) {
                        y = F_Y( st , a0 , a1 , a2 , a3 );
                        Point3D dy = F_dY( st , a0 , a1 , a2 , a3 );
                        float dylen = dy.LengthSquared;
                        if (dylen < 0.000001) {
                            break;
                        }
                        // dX / dt: -> close to 0 if ct matches w. closest Point.
                        float nt = Point3D.Dot( p - y , dy ) * (iteration+1) / (dylen * 2);
                        // nt is represents/emulates d2X/(dt*dt)
                        if (Math.Abs( nt ) < 0.000000001) {
                            break;
                        }
                        st += nt;
                        // Clamping keeps each search inside its own sub-interval, so steps cannot
                        // jump to another part of the curve.
                        st = Math.Max( st , sct );
                        st = Math.Min( st , ect );
                    }

                    y = F_Y( st , a0 , a1 , a2 , a3 );
                    // The candidate is re-evaluated after the loop because the last step changed
                    // st without updating y.
                    float refLen = (p - y).LengthSquared;
                    if (refLen < len) {
                        bi = i;
                        len = refLen;
                        bt = st;
                    }
                }
            }

            // bi holds the list index of the segment's start point, so dividing by 3 gives the
            // segment number.
            segmIdx = bi / 3;
            t = bt;
            return len;
        }

        public Point3D[] Subst( int segmIdx, float t )
        {
            return Subst_t( t , Pts[segmIdx * 3] , Pts[segmIdx * 3 + 1] , Pts[segmIdx * 3 + 2] , Pts[segmIdx * 3 + 3] );
        }

        /// <summary>
        /// segmIdx is the segment after the split one, as InsertPoint passes it. For split segment
        /// 0, ii = 2, [p0,c0,c1,p1] becomes [p0,ab,cd,p1] and then [p0,ab,abc,abcd,bcd,cd,p1]. The
        /// three inserts all go at ii, each pushing the earlier one right, hence the reversed order
        /// 4, 3, 2.
        /// </summary>
        public void InsertSubst( int segmIdx, Point3D[] subst )
        {
            int ii = segmIdx * 3 - 1;
            Pts[ii - 1] = subst[1];
            Pts[ii] = subst[5];
            Pts.Insert( ii , subst[4] );
            Pts.Insert( ii , subst[3] );
            Pts.Insert( ii , subst[2] );
        }

        public void InsertPoint( int segmIdx, float t )
        {
            InsertSubst( segmIdx + 1 , Subst( segmIdx , t ) );
        }

        public RectangleF GetXYBoundingBox()
        {
            float[] X = new float[2];
            float x0 = float.MaxValue;
            float y0 = float.MaxValue;
            float x1 = float.MinValue;
            float y1 = float.MinValue;

            for(int i = 0; i < Pts.Count - 1; i += 3) {
                Point3D p0 = Pts[i];
                Point3D c0 = Pts[i + 1];
                Point3D c1 = Pts[i + 2];
                Point3D p1 = Pts[i + 3];

                Point3D a0 = F_a0( p0 , c0 , c1 , p1 );
                Point3D a1 = F_a1( p0 , c0 , c1 , p1 );
                Point3D a2 = F_a2( p0 , c0 , c1 , p1 );
                Point3D a3 = F_a3( p0 , c0 , c1 , p1 );

                x0 = Math.Min( x0 , p0.X );
                x1 = Math.Max( x1 , p0.X );
                y0 = Math.Min( y0 , p0.Y );
                y1 = Math.Max( y1 , p0.Y );

                x0 = Math.Min( x0 , p1.X );
                x1 = Math.Max( x1 , p1.X );
                y0 = Math.Min( y0 , p1.Y );
                y1 = Math.Max( y1 , p1.Y );

                // Roots of the x derivative 3·a3·t² + 2·a2·t + a1 (see F_dY) mark where the x
                // extent can peak between the end points.
                if (Util.SolveQuadratic( ref X , a3.X * 3 , a2.X * 2 , a1.X )) {
                    for(int k = 0; k < 2; k++) {
                        // Roots are clamped to 0..1; a root outside the segment thus evaluates an
                        // end point, which is already counted.
                        Point3D pt = F_Y( Math.Max(0,Math.Min(1,X[k])) , a0 , a1 , a2 , a3 );
                        x0 = Math.Min( x0 , pt.X );
                        x1 = Math.Max( x1 , pt.X );
                        y0 = Math.Min( y0 , pt.Y );
                        y1 = Math.Max( y1 , pt.Y );
                    }
                }
                if (Util.SolveQuadratic( ref X , a3.Y * 3 , a2.Y * 2 , a1.Y )) {
                    for (int k = 0; k < 2; k++) {
                        Point3D pt = F_Y( Math.Max(0,Math.Min(1,X[k])) , a0 , a1 , a2 , a3 );
                        x0 = Math.Min( x0 , pt.X );
                        x1 = Math.Max( x1 , pt.X );
                        y0 = Math.Min( y0 , pt.Y );
                        y1 = Math.Max( y1 , pt.Y );
                    }
                }
            }
            // Only X and Y are measured; Z never affects the box.
            return new RectangleF( x0 , y0 , (x1-x0) , (y1-y0) );
        }

        /// <summary>
        /// Bernstein form: at t = 0.5 the weights are 1/8, 3/8, 3/8, 1/8.
        /// </summary>
        public static Point3D P_t( float t, Point3D p0, Point3D c0, Point3D c1, Point3D p1 )
        {
            float tsq = t * t;
            float tcu = tsq * t;

            float k = 1.0f - t;
            float ksq = k * k;
            float kcu = ksq * k;

            return p0 * kcu + c0 * (3 * t * ksq) + c1 * (3 * tsq * k) + p1 * tcu;
        }

        /// <summary>
        /// First derivative of P_t expanded in powers of t; at t = 0 it is 3·(c0 - p0), the start
        /// tangent.
        /// </summary>
        public static Point3D dP_t( float t, Point3D p0, Point3D c0, Point3D c1, Point3D p1 )
        {
            return ((p1-p0) * 3 - (c1-c0) * 9) * t*t
                + ((p0+c1) * 6 - c0 * 12) * t
                + (c0-p0) * 3  ;
        }

        public static Point3D d2P_t( float t, Point3D p0, Point3D c0, Point3D c1, Point3D p1 )
        {
            return ((p1-p0) * 6 - (c1-c0) * 18) * t + (p0+c1) * 6 - c0 * 12  ;
        }

        /// <summary>
        /// De Casteljau split at t: indices 0–3 are the first half and 3–6 the second, both sharing
        /// the curve point abcd at index 3.
        /// </summary>
        public static Point3D[] Subst_t( float t, Point3D p0, Point3D c0, Point3D c1, Point3D p1 )
        {
            float k = 1.0f - t;

            Point3D a = p0;
            Point3D b = c0;
            Point3D c = c1;
            Point3D d = p1;

            Point3D ab = k * a + t * b;
            Point3D bc = k * b  + t * c;
            Point3D cd = k * c  + t * d;
            Point3D abc = k * ab + t * bc;
            Point3D bcd = k * bc + t * cd;
            Point3D abcd = k * abc + t * bcd;

            return new Point3D[] { 
                    a,ab,abc,abcd,      // index 0-3
                    bcd,cd,d,           // index 4-6
                    };

        }
        /// <summary>
        /// These four give power-basis coefficients with F_Y(t) = P_t(t); they share one signature
        /// even where a point is unused.
        /// </summary>
        private static Point3D F_a0( Point3D p0, Point3D c0, Point3D c1, Point3D p1 )
        {
            return p0;
        }
        private static Point3D F_a1( Point3D p0, Point3D c0, Point3D c1, Point3D p1 )
        {
            return (c0-p0) * 3;
        }
        private static Point3D F_a2( Point3D p0, Point3D c0, Point3D c1, Point3D p1 )
        {
            return (p0 + c1) * 3 - c0 * 6;
        }
        private static Point3D F_a3( Point3D p0, Point3D c0, Point3D c1, Point3D p1 )
        {
            return p1 - p0 + (c0 - c1) * 3;
        }

        private static Point3D F_Y( float t , Point3D a0 , Point3D a1 , Point3D a2 , Point3D a3 )
        {
            float t2 = t * t;
            float t3 = t2 * t;
            return a3 * t3 + a2 * t2 + a1 * t + a0;
        }

        private static Point3D F_dY( float t , Point3D a0 , Point3D a1 , Point3D a2 , Point3D a3 )
        {
            return a3 * 3 * t * t + a2 * 2 * t + a1  ;
        }

        private static Point3D F_d2Y( float t , Point3D a0, Point3D a1, Point3D a2, Point3D a3 )
        {
            return a3 * 6 * t + a2 * 2 ;
        }
    }

}
