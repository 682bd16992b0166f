/*
 * Checks the 2D and 3D geometry helpers against small hand-made shapes. These cover plane fitting,
 * projection and intersection, Plücker lines, segment intersection, convex hulls, polygon area,
 * orientation, containment and convexity. Triangles, circle intersections, bounding boxes, ellipse
 * points, masked statistics and ear-clipping triangulation are covered too. LShape is the shared
 * non-convex polygon.
 */
using System;
using System.Drawing;
using System.Linq;
using melveLia.Math3D;
using Xunit;
using static melveLia.Math3D.Tests.TestHelpers;

namespace melveLia.Math3D.Tests
{
	public class GeometryTests
	{
		static Point2D P(float x, float y) => new Point2D(x, y);

		// Counter-clockwise L shape of area 3.
		static readonly Point2D[] LShape = { P(0, 0), P(2, 0), P(2, 1), P(1, 1), P(1, 2), P(0, 2) };

		// Planes and lines in 3D.
		[Fact]
		public void Planes_FitIntersectAndProject()
		{
			// All five points lie at z = 2, so the normal is ±Z (hence the absolute value).
			// (5,5,7) is 5 away, and projection drops z to 2.
			var fit = HPlane3D.FromPoints(new[] { new Point3D(0, 0, 2), new Point3D(1, 0, 2), new Point3D(0, 1, 2), new Point3D(2, 3, 2), new Point3D(-1, 4, 2) }).Value;
			Near(1f, Math.Abs(fit.N.Z));
			Near(5f, fit.DistanceToPoint(new Point3D(5, 5, 7)));
			Near(new Point3D(3, 4, 2), fit.OrthogonalProjected(new Point3D(3, 4, 9)));
			// The three points span x + y + z = 0. (2,0,1) sits 3/√3 along the unit normal, and
			// stepping back by (1,1,1) lands on (1,−1,0).
			var tilted = HPlane3D.From3Points(new Point3D(1, -1, 0), new Point3D(0, 1, -1), new Point3D(1, 0, -1)).Value;
			Near(new Point3D(1, -1, 0), tilted.OrthogonalProjected(new Point3D(2, 0, 1)));

			var np = NormalPlane3D.FromPoints(new Point3D(0, 0, 1), new Point3D(1, 0, 1), new Point3D(0, 1, 1));
			var hit = np.GetIntersectionPoint(new Point3D(2, 3, 0), new Point3D(2, 3, 4)).Value;
			Near(new Point3D(2, 3, 1), hit);
			// This segment runs parallel to the plane z = 1, so there is no hit and the result is
			// null.
			Assert.Null(np.GetIntersectionPoint(new Point3D(0, 0, 0), new Point3D(1, 0, 0)));
			var uv = np.GetIntersectionUV(new Point3D(2, 3, 0), new Point3D(2, 3, 4)).Value;
			Near(hit, np.PointAtUV(uv));
			// The UV of the hit, taken as (u, v, 0) through the latitude matrix, gives the same
			// point as PointAtUV.
			Near(hit, np.ToLatitudeMatrix().TransformPoint(new Point3D(uv, 0)));
			Near(5f, np.OrthogonalSubjectDistance(new Point3D(3, 4, 6)));
			// A normal along -Z needs a half turn: the trackball matrix's Z axis is the normal.
			var down = new NormalPlane3D(new Point3D(1, 2, 3), new Point3D(0, 0, -1)).ToTrackballMatrix();
			// Here the Z axis points along (0,0,−1) from the origin (1,2,3).
			Near(new Point3D(1, 2, 2), down.TransformPoint(Point3D.UnitZ));

			var plane = new Plane3D(new Point3D(0, 0, 5), Point3D.UnitX, Point3D.UnitY);
			Assert.True(new Line3D(new Point3D(1, 1, 0), Point3D.UnitZ).Intersect(plane, out var s));
			Assert.True(plane.IsAtPlane(new Line3D(new Point3D(1, 1, 0), Point3D.UnitZ)[s]));

			// A line through two points of the plane z = 0 annihilates it; swapping the points negates L.
			var l = Pluecker.L_From(new Point4D(1, 2, 0, 1), new Point4D(3, -1, 0, 1));
			Assert.Equal(new Point4D(0, 0, 0, 0), l * new Point4D(0, 0, 1, 0));
			// The Point3D overload, given the points in swapped order, must equal −L, so it builds
			// the same matrix as the w = 1 form.
			Near(l, Pluecker.L_From(new Point3D(3, -1, 0), new Point3D(1, 2, 0)) * -1);
		}

		[Fact]
		public void Planes_DegenerateInput()
		{
			// Collinear points, or too few points, leave no plane, and null comes back.
			Assert.Null(HPlane3D.FromPoints(new[] { new Point3D(0, 0, 0), new Point3D(1, 1, 1), new Point3D(2, 2, 2), new Point3D(3, 3, 3) }));
			Assert.Null(HPlane3D.FromPoints(new[] { new Point3D(0, 0, 0), new Point3D(1, 0, 0) }));
			Assert.Null(HPlane3D.From3Points(new Point3D(0, 0, 0), new Point3D(1, 1, 1), new Point3D(2, 2, 2)));

			var plane = new Plane3D(new Point3D(0, 0, 5), Point3D.UnitX, Point3D.UnitY);
			// A line along X at z = 0 runs parallel to the plane z = 5.
			Assert.False(new Line3D(Point3D.Origin, Point3D.UnitX).Intersect(plane, out _));
		}

		// 2D/3D geometry utilities.
		[Fact]
		public void Utilities_2D3D()
		{
			Assert.True(LineUtil.Intersect(P(0, 0), P(2, 0), P(1, -1), P(1, 1), out var x));
			Near(P(1, 0), x);
			Assert.False(LineUtil.Intersect(P(0, 0), P(2, 0), P(0, 1), P(2, 1)));
			// The third argument acts as a spacing, not a count. Ten units give 4 points ending
			// exactly on the end point, while one unit gives just the two ends.
			var steps = LineUtil.ToPoints(Point3D.Origin, new Point3D(10, 0, 0), 3);
			Assert.Equal(4, steps.Length);
			Near(new Point3D(10, 0, 0), steps[3]);
			Assert.Equal(new[] { Point3D.Origin, Point3D.UnitX }, LineUtil.ToPoints(Point3D.Origin, Point3D.UnitX, 3));

			var hull = HullUtil.ConvexHull(new[] { P(0, 0), P(2, 0), P(1, 1), P(2, 2), P(0, 2) });
			Assert.Equal(4, hull.Length);
			Assert.DoesNotContain(P(1, 1), hull);
			// ConvexArea returns the shoelace sum without halving: 8 for this 2x2 hull, and 6 for
			// the L of area 3. Its sign follows the orientation.
			Assert.Equal(8f, Math.Abs(PolygonUtil.ConvexArea(hull)));
			// Unordered corners come back as a counter-clockwise path starting at (0,0).
			Assert.Equal(new[] { P(0, 0), P(2, 0), P(2, 2), P(0, 2) }, HullUtil.ClosedPath(new[] { P(2, 2), P(0, 2), P(2, 0), P(0, 0) }));
			Near(new Point3D(1, 1, 0), HullUtil.GetEdgeHalfAngleSlopes(new[] { new Point3D(0, 0, 0), new Point3D(1, 0, 0), new Point3D(1, 1, 0), new Point3D(0, 1, 0) })[2]);

			Assert.Equal(6f, PolygonUtil.ConvexArea(LShape));
			// The codes differ between helpers: this counter-clockwise L gives 1, while
			// HullUtil.ConvexHullOrientation gives 2 for a counter-clockwise triangle.
			Assert.Equal(1, PolygonUtil.ConvexOrientation(LShape));
			Assert.True(PolygonUtil.Contains(LShape, P(0.5f, 1.5f)));
			// (1.5, 1.5) lies in the notch of the L, outside it.
			Assert.False(PolygonUtil.Contains(LShape, P(1.5f, 1.5f)));
			// The ray to the right passes through the vertex (2,1), then along the edge (3,1)-(2,1).
			Assert.True(PolygonUtil.Contains(new[] { P(1, 0), P(2, 1), P(1, 2), P(0, 1) }, P(1, 1)));
			Assert.True(PolygonUtil.Contains(new[] { P(0, 0), P(4, 0), P(4, 1), P(3, 1), P(3, 3), P(0, 3) }, P(1, 1)));
			Assert.False(PolygonUtil.IsConvex(LShape));
			Assert.True(PolygonUtil.IsConvex(hull));
			Assert.Equal(new Point3D[] { Point3D.Origin, Point3D.UnitX, Point3D.Origin }, PolygonUtil.CloseContoure(new[] { Point3D.Origin, Point3D.UnitX }));

			// TriangleUtil.Area is the true area, 4·3/2, unlike ConvexArea.
			Assert.Equal(6f, TriangleUtil.Area(P(0, 0), P(4, 0), P(0, 3)));
			Assert.True(TriangleUtil.ContainsPoint(P(0, 0), P(4, 0), P(0, 3), P(1, 1)));
			// The same triangle listed clockwise no longer contains (1,1), so vertex order
			// matters.
			Assert.False(TriangleUtil.ContainsPoint(P(0, 0), P(0, 3), P(4, 0), P(1, 1)));
			// The centres are 8 apart with radii 5, so the half chord is 4 and the height is √(25
			// − 16) = 3.
			var cut = CircleUtil.CircleCircleIntersection(P(0, 0), 5, P(8, 0), 5);
			Near(P(4, 3), cut[0]);
			Near(P(4, -3), cut[1]);
			Assert.Null(CircleUtil.CircleCircleIntersection(P(0, 0), 1, P(8, 0), 1));
			Near(Point3D.UnitX, SphereUtil.Point3DFromPolarAnglesInDeg(0, 90));

			Assert.Equal(new RectangleF(0, 0, 2, 2), M2DUtil.GetBoundingRectangleF(LShape));
			// Corner 2 of a 1x2 rectangle at the origin is (1,2), the corner opposite its
			// location.
			Assert.Equal(P(1, 2), M2DUtil.CornerPoints(new RectangleF(0, 0, 1, 2))[2]);
			// Only the entry flagged true within the range 0..2, namely (3,0), enters the mean.
			Assert.Equal(new PointF(3, 0), M2DUtil.CenterOf(new[] { new PointF(1, 0), new PointF(3, 0) }, new[] { false, true }, 0, 2));
			var ellipse = M2DUtil.EllipsePoints(new PointF(0, 0), new PointF(4, 2), 4);
			// The result is consistent with an ellipse inscribed in the box from (0,0) to (4,2):
			// centre (2,1) and radii 2 and 1, giving (4,1) at angle 0.
			Assert.Equal(new PointF(4, 1), ellipse[0]);
			M3DUtil.MeanStdDev(new float[] { 1, 2, 3 }, null, out var mean, out var dev);
			Near(2f, mean);
			// Dividing by n, not n − 1: the squared deviations 1, 0, 1 sum to 2 and give √(2/3).
			Near((float)Math.Sqrt(2.0 / 3), dev);
			// Only index 0 is true in both arrays.
			Assert.Equal(1, M3DUtil.SumOf(new[] { true, false, true }, new[] { true, true, false }));
			Assert.Equal(3f, M3DUtil.MeanOf(new float[] { 1, 3 }, new[] { false, true }));
			Near(new Point3D(1, 0, 0), M3DUtil.TransformPoints(Matrix4.TranslationMatrix(1, 0, 0), new[] { Point3D.Origin })[0]);
			Assert.Equal(P(1, 2), M3DUtil.ToPoint2D(new[] { new Point3D(1, 2, 3) })[0]);
		}

		[Fact]
		public void Hull_OrientationAndTiedStart()
		{
			Assert.Equal(2, HullUtil.ConvexHullOrientation(P(0, 0), P(1, 0), P(0, 1)));
			Assert.Equal(2, HullUtil.ConvexHullOrientation(new[] { new PointF(0, 0), new PointF(1, 0), new PointF(0, 1) }));
			Assert.Equal(1, HullUtil.ConvexHullOrientation(new[] { new PointF(0, 0), new PointF(0, 1), new PointF(1, 0) }));

			// Several points share the smallest X; (0,1) lies on the hull edge, not at a vertex.
			Assert.Equal(new[] { P(0, 0), P(1, 2), P(0, 2) }, HullUtil.ConvexHull(new[] { P(1, 2), P(0, 1), P(0, 2), P(0, 0) }));
			var square = HullUtil.ConvexHull(new[] { P(0, 1), P(0, 0), P(1, 0), P(2, 0), P(2, 2), P(0, 2), P(1, 1) });
			Assert.Equal(4, square.Length);
			// The 3D overload works in the XY plane: z comes back as 0, and the set is sorted
			// before comparing.
			Assert.Equal(new[] { new Point3D(0, 0, 0), new Point3D(2, 0, 0), new Point3D(0, 2, 0) },
				HullUtil.ConvexHull(new[] { new Point3D(0, 2, 5), new Point3D(0, 0, 5), new Point3D(2, 0, 5) }).OrderBy(p => p.X + 3 * p.Y));
		}

		[Fact]
		public void LineIntersect_CollinearOverlap()
		{
			// The four-point test accepts overlapping collinear segments; the point-returning one does not.
			Assert.True(LineUtil.Intersect(P(0, 0), P(2, 0), P(1, 0), P(3, 0)));
			Assert.False(LineUtil.Intersect(P(0, 0), P(2, 0), P(1, 0), P(3, 0), out var p));
			// When the point-returning test fails, the out point is the origin.
			Assert.Equal(Point2D.Origin, p);
			Assert.False(LineUtil.Intersect(P(0, 0), P(2, 0), P(3, 0), P(4, 0)));
		}

		// Ear clipping of a counter-clockwise polygon.
		[Fact]
		public void Triangulation_CoversPolygon()
		{
			var tri = TriangulationRE74.Perform(LShape);
			// An n-gon clips into n − 2 triangles of 3 points each, which is 12 points for LShape.
			Assert.Equal(3 * (LShape.Length - 2), tri.Length);
			float area = 0;
			for (int i = 0; i < tri.Length; i += 3)
			{
				area += TriangleUtil.Area(tri[i], tri[i + 1], tri[i + 2]);
				// A positive ConvexArea means each triangle keeps the polygon's counter-clockwise
				// order.
				Assert.True(PolygonUtil.ConvexArea(new[] { tri[i], tri[i + 1], tri[i + 2] }) > 0);
			}
			Near(3f, area);
			Assert.All(TriangulationRE74.Perform(Point2D.ToXYZ(LShape)), p => Assert.Equal(0f, p.Z));
			// Two points form no polygon, so no triangles come back.
			Assert.Empty(TriangulationRE74.Perform(new[] { P(0, 0), P(1, 0) }));
		}
	}
}
