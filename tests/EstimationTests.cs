/*
 * Checks exact four-point and eigen-based least-squares homographies, and the similarity fit of
 * GeometricTransformEstimator. The fit is tried on known inliers and through its median- and
 * RANSAC-style robust searches, whose inlier masks are compared with the truth. The median helpers
 * and the small dense linear-algebra routines, including the square pseudo-inverse and its size
 * checks, are checked as well.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using melveLia.Math3D;
using Xunit;
using static melveLia.Math3D.Tests.TestHelpers;
using G = melveLia.Math3D.GeometricTransformEstimator;

namespace melveLia.Math3D.Tests
{
	public class EstimationTests
	{
		static Point2D P(float x, float y) => new Point2D(x, y);

		/// <summary>
		/// Every pair is mapped through the perspective 3x3 transform, so homographies and 2x3
		/// affine matrices are checked the same way.
		/// </summary>
		static void Maps(Matrix4 h, IList<Point2D> from, IList<Point2D> to, float tol = 1e-3f)
		{
			for (int i = 0; i < from.Count; i++)
				Near(to[i], h.Transform3x3Point(from[i]), tol);
		}

		// Four-point and least-squares homographies, and the similarity fit with its robust variants.
		[Fact]
		public void Homography_FourPointAndLeastSquares()
		{
			var pa = new[] { P(0, 0), P(4, 1), P(5, 5), P(-1, 3) };
			var pb = new[] { P(1, 2), P(6, 1), P(7, 8), P(0, 5) };
			// Four pairs in general position are exactly enough to fix a homography, so all four
			// must land on their targets.
			var h = Homography.P4_M33(pa, pb);
			Maps(h, pa, pb);

			var rnd = new Random(3);
			var a = Enumerable.Range(0, 10).Select(i => P((float)rnd.NextDouble() * 100, (float)rnd.NextDouble() * 100)).ToArray();
			var b = a.Select(H1.Transform3x3Point).ToArray();
			var ls = Homography.LS_M33(a, b, Eigen);
			Maps(ls, a, b, 1e-2f);
			// A homography times any nonzero factor maps points identically. Comparing one entry
			// therefore also checks that ls comes back at H1's scale.
			Near(H1[2, 0], ls[2, 0], 1e-5f);
		}

		[Fact]
		public void Homography_P4_PivotGuards()
		{
			// Three collinear source points leave no homography.
			Assert.Null(Homography.P4_M33(new[] { P(0, 0), P(1, 1), P(2, 2), P(0, 5) }, new[] { P(1, 2), P(6, 1), P(7, 8), P(0, 5) }));
			// A large square is not singular: large pivots are fine.
			var big = new[] { P(0, 0), P(20000, 0), P(20000, 20000), P(0, 20000) };
			// Coordinates near 20000 are checked with a looser 0.1 tolerance.
			Maps(Homography.P4_M33(big, big), big, big, 1e-1f);
			// A first diagonal that stands vertical (pa[0].X == pa[2].X) is still a valid quad.
			var diamond = new[] { P(5, 0), P(10, 5), P(5, 10), P(0, 5) };
			var moved = diamond.Select(H1.Transform3x3Point).ToArray();
			Maps(Homography.P4_M33(diamond, moved), diamond, moved);
		}

		[Fact]
		public void SimilarityFit_ExactAndRobust()
		{
			var truth = new G.Transform2D(P(5, -3), (float)(20 * Math.PI / 180), P(1.3f, 1.3f));
			var m = truth.ToMatrix2x3();
			var rnd = new Random(2);
			var from = new Point2D[12];
			var to = new Point2D[12];
			for (int i = 0; i < 12; i++)
			{
				from[i] = P((float)rnd.NextDouble() * 20, (float)rnd.NextDouble() * 20);
				var noise = P((float)rnd.NextDouble() - 0.5f, (float)rnd.NextDouble() - 0.5f) / 100;
				// Pairs 3, 7 and 11 get random targets, and the rest carry noise of at most 0.005
				// per axis.
				to[i] = i % 4 == 3 ? P((float)rnd.NextDouble() * 20, (float)rnd.NextDouble() * 20) : m.TransformAffinePoint2D(from[i]) + noise;
			}
			bool[] inliers = Enumerable.Range(0, 12).Select(i => i % 4 != 3).ToArray();

			// Rotation must be within 0.05°, scale within 0.005 and translation within tol.
			void Close(G.Transform2D t, float tol)
			{
				Near(20f, t.RotationDeg, 0.05f);
				Near(1.3f, t.Scale.X, 0.005f);
				Near(truth.Translate, t.Translate, tol);
			}

			// FilterOutPoints keeps the entries flagged true, so this fit sees only the nine
			// inliers.
			var exact = G.FindAffine2DTransform(G.FilterOutPoints(from, inliers), G.FilterOutPoints(to, inliers));
			Close(exact, 0.005f);
			Assert.True(exact.ReprojectError(from, to, inliers) < 1e-4f);

			// Here the robust fits must find the outliers themselves, and the mask they return
			// must equal the true flags.
			Close(G.FindAffine2DTransformLMedS(from, to, G.Attr.All, out var mask), 0.005f);
			Assert.Equal(inliers, mask);
			Close(G.FindAffine2DTransformRANSAC(from, to, G.Attr.All, 0.01f, out mask), 0.005f);
			Assert.Equal(inliers, mask);
			// The stricter variants keep a subset of the inliers.
			Close(G.FindAffine2DTransformLLMedS(from, to, G.Attr.All, out mask), 0.05f);
			Assert.All(Enumerable.Range(0, 12).Where(i => mask[i]), i => Assert.True(inliers[i]));
			Close(G.FindAffine2DTransformRANSACmE(from, to, G.Attr.All, out mask), 0.05f);
			Assert.All(Enumerable.Range(0, 12).Where(i => mask[i]), i => Assert.True(inliers[i]));
			// Only the first 8 pairs take part.
			Close(G.FindAffine2DTransformLMedS(from, to, 8, G.Attr.All, out mask), 0.005f);
			Assert.Equal(inliers.Take(8), mask);
		}

		[Fact]
		public void SimilarityFit_ScaleAboutOwnCentroids()
		{
			var sq = new[] { P(10, 10), P(12, 10), P(10, 12), P(12, 12) };
			// Doubling every coordinate about the origin comes out as scale (2,2) with zero
			// translation.
			var t = G.FindAffine2DTransform(sq, sq.Select(p => new Point2D(p.X * 2, p.Y * 2)).ToArray());
			Near(P(2, 2), t.Scale);
			Near(Point2D.Origin, t.Translate);

			// Only translation: the centroid shift.
			var shift = G.FindAffine2DTransform(sq, sq.Select(p => p + P(3, 1)).ToArray(), G.Attr.Translate);
			Near(P(3, 1), shift.Translate);
			Assert.Equal(0f, shift.Rotation);
		}

		[Fact]
		public void Medians()
		{
			// With an even count, Median averages the middle two, (2 + 3) / 2, while MedianLess
			// takes the lower one, 2.
			Assert.Equal(2.5f, G.Median(new float[] { 4, 1, 3, 2 }));
			Assert.Equal(2f, G.MedianLess(new float[] { 4, 1, 3, 2 }));
			// The median is 3 and the absolute deviations are 2, 1, 0, 1, 7, whose median is 1. An
			// empty array gives 0.
			Assert.Equal(1f, G.MedianMAD(new float[] { 1, 2, 3, 4, 10 }));
			Assert.Equal(0f, G.Median(new float[0]));
		}

		// Pseudo-inverse of square matrices, singular ones included.
		[Fact]
		public void PseudoInverse_RegularAndSingular()
		{
			// The matrix is symmetric and invertible, so its pseudo-inverse is its inverse and the
			// product is the identity.
			var a = new float[,] { { 2, 1, 0 }, { 1, 3, 1 }, { 0, 1, 4 } };
			var identity = LA.Multiply(a, a.SquarePseudoInverse());
			for (int r = 0; r < 3; r++)
				for (int c = 0; c < 3; c++)
					Near(r == c ? 1f : 0f, identity[r, c]);

			// The matrix has rank one: A = v·vᵀ with v = (1,2) and |v|² = 5. Its pseudo-inverse is
			// A / 25.
			var rank1 = CSquarePseudoInverse.SquarePseudoInverse(new float[,] { { 1, 2 }, { 2, 4 } });
			Assert.Equal(new[] { 0.04f, 0.08f, 0.08f, 0.16f }, rank1.Cast<float>(), (x, y) => Math.Abs(x - y) < 1e-5f);
			var diag = new float[2, 2];
			// A zero pivot yields a zero entry rather than a failure. Even the all-zero matrix
			// returns true with an all-zero result.
			Assert.True(CSquarePseudoInverse.PInv(new float[,] { { 0, 0 }, { 0, 1 } }, diag));
			Assert.Equal(new float[,] { { 0, 0 }, { 0, 1 } }, diag);
			Assert.True(CSquarePseudoInverse.PInv(new float[2, 2], diag));
			Assert.Equal(new float[2, 2], diag);

			var t = LA.Transpose(new float[,] { { 1, 2, 3 }, { 4, 5, 6 } });
			Assert.Equal(new float[,] { { 1, 4 }, { 2, 5 }, { 3, 6 } }, t);
			Assert.Equal(new double[] { 5, 11 }, LA.Multiply(new double[,] { { 1, 2 }, { 3, 4 } }, new double[] { 1, 2 }));
			Assert.Equal(6f, LA.AbsMax(new float[] { 1, -6, 3 }));
			// The inner sizes, 3 columns against 2 rows, disagree.
			Assert.Throws<ArgumentException>(() => LA.Multiply(new float[2, 3], new float[2, 3]));
			// A wrong-length vector is refused even when Result is longer than a's row count.
			Assert.Throws<ArgumentException>(() => LA.Multiply(new float[2, 2], new float[3], new float[3]));
			Assert.Throws<ArgumentException>(() => LA.Multiply(new double[2, 2], new double[1], new double[3]));
		}
	}
}
