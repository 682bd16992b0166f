/*
 * Checks natural and clamped cubic splines, cubic Bezier evaluation, derivatives, bounds, search
 * and splitting, and the quadratic and cubic root solvers against values worked out by hand.
 */
using System;
using System.Linq;
using melveLia.Math3D;
using Xunit;
using static melveLia.Math3D.Tests.TestHelpers;

namespace melveLia.Math3D.Tests
{
	public class CurveAndRootTests
	{
		static readonly float[] X = { 0, 1, 2, 3 }, Y = { 0, 1, 0, 1 };

		// Natural and clamped splines; values worked out from the second-derivative form
		// (natural: M1 = −4, M2 = 4) and from Hermite segments (clamped: slopes 2, −0.6, 0.4, −1).
		[Fact]
		public void CubicSpline_NaturalAndClamped()
		{
			var natural = new CubicSpline(X, Y);
			for (int i = 0; i < X.Length; i++)
				Near(Y[i], natural.Y(X[i]));
			// On segment [0,1] with M0 = 0 and M1 = −4, t = 0.5 gives 0.5 − (1/6)·0.25·1.5·M1 =
			// 0.5 + 0.25 = 0.75.
			Near(0.75f, natural.Y(0.5f));
			Near(0.5f, natural.Y(1.5f));
			Near(-4f / 3, natural.dY(1.5f));
			// This is the natural end condition: the second derivative is zero at the first knot,
			// read from the first segment's A and B.
			Near(0f, CubicSpline.d2Y_x(0, 0, 1, natural.A[0], natural.B[0]));

			var clamped = new CubicSpline(X, Y, 2, -1);
			Near(2f, clamped.dY(0));
			Near(-1f, clamped.dY(3));
			// The Hermite form at t = 0.5 with slopes 2 and −0.6 gives 0.5 + 0.125·2 + 0.125·0.6 =
			// 0.825.
			Near(0.825f, clamped.Y(0.5f));
			Near(1f, clamped.Y(3));
		}

		[Fact]
		public void CubicSpline_RejectsBadInput()
		{
			// Assert.Throws accepts only the exact type Exception, not a subclass. A single knot,
			// or an infinite end slope, must therefore throw that type.
			Assert.Throws<Exception>(() => new CubicSpline(new float[] { 0 }, new float[] { 0 }));
			Assert.Throws<Exception>(() => new CubicSpline(X, Y, float.PositiveInfinity, 0));
		}

		// Bezier points, derivatives, split and search.
		[Fact]
		public void CubicBezier_EvaluateSplitAndSearch()
		{
			Point3D p0 = Point3D.Origin, c0 = new Point3D(1, 2, 0), c1 = new Point3D(3, 2, 0), p1 = new Point3D(4, 0, 0);
			var curve = new CubicBezier3D(p0, c0, c1, p1);
			// (p0 + 3c0 + 3c1 + p1) / 8 = (16, 12) / 8 = (2, 1.5).
			Near(new Point3D(2, 1.5f, 0), curve.P(0.5f));
			// 3·[0.25·(c0 − p0) + 0.5·(c1 − c0) + 0.25·(p1 − c1)] = 3·(1.5, 0).
			Near(new Point3D(4.5f, 0, 0), CubicBezier3D.dP_t(0.5f, p0, c0, c1, p1));
			// 6·(p0 − 2c0 + c1) = 6·(1, −2).
			Near(new Point3D(6, -12, 0), CubicBezier3D.d2P_t(0, p0, c0, c1, p1));
			// The box bounds the curve, whose y peaks at 1.5, and not the control points, which
			// reach y = 2.
			Assert.Equal(new System.Drawing.RectangleF(0, 0, 4, 1.5f), curve.GetXYBoundingBox());

			var target = curve.P(0.3f);
			Near(0f, curve.ClosestSegment(target, out int seg, out float t), 1e-6f);
			Near(target, curve.P(seg, t), 1e-3f);

			// Splitting at 0.5 leaves two segments on a parameter running 0..2. The left half's
			// controls are (0,0), (0.5,1), (1.25,1.5) and (2,1.5), and its midpoint (0.90625,
			// 1.125) is the old curve at t = 0.25.
			curve.InsertPoint(0, 0.5f);
			Assert.Equal(2, curve.Segments);
			Near(new Point3D(2, 1.5f, 0), curve.P(1f));
			Near(new Point3D(0.90625f, 1.125f, 0), curve.P(0.5f));
			Near(p1, curve.P(2f));
		}

		// Polynomial roots.
		[Fact]
		public void Roots_QuadraticAndCubic()
		{
			var f = new float[2];
			Assert.True(Util.SolveQuadratic(ref f, 1, -3, 2));
			// The roots come back larger first. x² + 1 has no real roots, so the next call returns
			// false.
			Assert.Equal(new[] { 2f, 1f }, f);
			Assert.False(Util.SolveQuadratic(ref f, 1, 0, 1));
			var d = new double[3];
			Assert.True(Util.SolveQuadratic(ref d, 2, 0, -8));
			Assert.Equal(new[] { 2.0, -2.0 }, d.Take(2));

			// x³ − 8 has one real root, and 2 is expected in all three slots. A zero leading
			// coefficient leaves x² − 3x + 2, with 0 expected in the third slot.
			foreach (var (coef, roots) in new[] {
				(new double[] { 1, -6, 11, -6 }, new double[] { 1, 2, 3 }),
				(new double[] { 2, -4, -22, 24 }, new double[] { -3, 1, 4 }),
				(new double[] { 1, -3, 2, 0 }, new double[] { 0, 1, 2 }),
				(new double[] { 1, 0, 0, -8 }, new double[] { 2, 2, 2 }),
				(new double[] { 0, 1, -3, 2 }, new double[] { 1, 2, 0 }) })
			{
				var x = new double[3];
				Assert.True(Util.SolveCubic(ref x, coef[0], coef[1], coef[2], coef[3]));
				Assert.Equal(roots.OrderBy(r => r), x.OrderBy(r => r), (a, b) => Math.Abs(a - b) < 1e-9);
			}
		}
	}
}
