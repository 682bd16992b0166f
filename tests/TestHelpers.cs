using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Factorization;
using melveLia.Math3D;
using Xunit;

namespace melveLia.Math3D.Tests
{
	static class TestHelpers
	{
		/// <summary>
		/// A homography with mild perspective; the estimation tests map points with it.
		/// </summary>
		public static readonly Matrix4 H1 = new Matrix4(1.1f, 0.1f, 3, 0, -0.05f, 0.95f, -2, 0, 0.001f, 0.0005f, 1, 0, 0, 0, 0, 1);

		/// <summary>
		/// The caller-supplied eigen solver: eigenvector of the smallest eigenvalue of a symmetric
		/// matrix (MathNet sorts the eigenvalues ascending).
		/// </summary>
		public static IList<double> Eigen(double[,] m)
		{
			return Matrix<double>.Build.DenseOfArray(m).Evd(Symmetricity.Symmetric).EigenVectors.Column(0).ToArray();
		}

		public static void Near(float expected, float actual, float tol = 1e-4f)
		{
			Assert.True(System.Math.Abs(expected - actual) <= tol, $"expected {expected}, got {actual}");
		}

		public static void Near(Point2D expected, Point2D actual, float tol = 1e-4f)
		{
			Assert.True(Point2D.Distance(expected, actual) <= tol, $"expected {expected}, got {actual}");
		}

		public static void Near(Point3D expected, Point3D actual, float tol = 1e-4f)
		{
			Assert.True(Point3D.Distance(expected, actual) <= tol, $"expected {expected}, got {actual}");
		}

		public static void Near(Matrix4 expected, Matrix4 actual, float tol = 1e-4f)
		{
			Assert.True(Matrix4.SumElementDifference(expected, actual) <= tol, $"expected {expected.ToString4x4()}, got {actual.ToString4x4()}");
		}
	}
}
