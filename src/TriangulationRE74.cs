/*
 * Triangulates a polygon by ear clipping. Perform copies the input and then repeatedly takes a
 * vertex with its two cyclic successors. Such a triple is accepted when it does not turn clockwise
 * and contains no other vertex; it is emitted and its middle vertex removed, until three vertices
 * remain. The result is a flat array with three points per triangle. Pts and Length are the shared
 * working state, and only the first Length entries of Pts are live.
 */
using System;
using System.Collections.Generic;

namespace melveLia.Math3D
{
    // http://www.gamedev.net/topic/488993-triangulation-of-a-convex-polygon/
    public class TriangulationRE74
    {
        //-------------------------------------------------------------------------------
        // see http://www.gamedev.net/topic/488993-triangulation-of-a-convex-polygon/
        // solution fixing ear clipping algorithm
        // the original algorithm doesn't always form ears (the area [P0 - P1 - P2] formed might not
        // also be on the outside.
        //
        // The solution is to check the inside of the triangle with all other verticis in the polygon
        //-------------------------------------------------------------------------------
        private Point2D[] Pts;
        /// <summary>
        /// The live vertex count. RemovePoint lowers it instead of reallocating Pts.
        /// </summary>
        private int Length;
        private TriangulationRE74(Point2D[] p)
        {
            Pts = p;
            Length = p.Length;
        }
        //-------------------------------------------------------------------------------
        private void RemovePoint(int target)
        {
            if (target < 0 || target >= Length){
                throw new Exception();
            }

            if (target < (Length - 1)) {
                // Shifts the later vertices left by one to close the gap, keeping the polygon
                // order that FindEar relies on.
                Array.Copy(Pts, target + 1, Pts, target, Length - target - 1);
            }
            Length--;
        }
        //-------------------------------------------------------------------------------
        private bool FindEar(ref int A, ref int B, ref int C)
        {
            A = 0;
            while (A < Length)
            {
                B = (A + 1) % Length;
                // The modulo wraps around, so the last start indices pair with vertices 0 and 1.
                C = (B + 1) % Length;

                if (FormsEar(A, B, C)) {
                    return true;
                }
                A++;
            }
            // When no ear is found, 0,1,2 is reported with false. RemoveEar then still removes
            // vertex 1 without emitting a triangle, so each pass shrinks the polygon and the loop
            // in Perform ends.
            A = 0;
            B = 1;
            C = 2;
            return false;
        }
        //-------------------------------------------------------------------------------
        private bool FormsEar(int A, int B, int C)
        {
            // Triples that turn clockwise are rejected, while collinear ones (orientation 0) are
            // allowed.
            if (LineUtil.IntersectOrientation(Pts[A], Pts[B], Pts[C]) == 1/*Clockwise*/) {
                return false;
            }

            for (int j = 0; j < Length; j++) {
                if (j == A || j == B || j == C) {
                    continue;
                }
                // ContainsPoint counts boundary points, so a vertex lying on the candidate
                // triangle's edge also blocks the ear.
                if (TriangleUtil.ContainsPoint(Pts[A], Pts[B], Pts[C], Pts[j])) {
                    return false;
                }
            }

            return true;
        }
        //-------------------------------------------------------------------------------
        private void RemoveEar(List<Point2D> triangles)
        {
            int a = 0;
            int b = 0;
            int c = 0;
            if (FindEar(ref a, ref b, ref c)) {
                triangles.Add(Pts[a]);
                triangles.Add(Pts[b]);
                triangles.Add(Pts[c]);
            }
            RemovePoint(b);
        }
        //-------------------------------------------------------------------------------
        public static Point2D[] Perform(Point2D[] pts)
        {
            if (pts.Length < 3) {
                return new Point2D[0];
            }

            Point2D[] points = new Point2D[pts.Length];
            // Works on a copy, because RemovePoint shifts entries and would otherwise reorder the
            // caller's array.
            Array.Copy(pts, points, points.Length);

            TriangulationRE74 t = new TriangulationRE74(points);
            List<Point2D> triangles = new List<Point2D>();

            // Each pass drops one vertex. When every pass finds an ear, an n-vertex polygon yields
            // n-2 triangles, so 3*(n-2) points; a square gives 6.
            while (t.Length > 3) {
                t.RemoveEar(triangles);
            }
            // ErrorHandling
            triangles.Add(t.Pts[0]);
            triangles.Add(t.Pts[1]);
            triangles.Add(t.Pts[2]);

            return triangles.ToArray();
        }
        //-------------------------------------------------------------------------------
        // for 3D points
        public static Point3D[] Perform(Point3D[] pts)
        {
            // Runs the 2D triangulation on Point3D.ToXY of the points and converts the result back
            // with Point2D.ToXYZ.
            return Point2D.ToXYZ(TriangulationRE74.Perform(Point3D.ToXY(pts)));
        }
    }
}
