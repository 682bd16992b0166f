/*
 * Fits a homography to 50 point pairs made with a known matrix, with every fifth target replaced
 * by a random point. It prints the fitted matrix beside the true one and the inlier count of the
 * first result, then turns a vector with a quaternion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Factorization;
using melveLia.Math3D;
using melveLia.Math3D.RANSAC;

class Program
{
	// The caller supplies the eigen solver: the eigenvector of the smallest eigenvalue.
	static IList<double> SmallestEigenvector(double[,] m)
	{
		// Math.NET's symmetric decomposition returns eigenvalues in ascending order, so column 0
		// holds the vector of the smallest one.
		return Matrix<double>.Build.DenseOfArray(m).Evd(Symmetricity.Symmetric).EigenVectors.Column(0).ToArray();
	}

	static void Main()
	{
		// The matrix is row-major, so the 3x3 bottom row is (0.002, 0.001, 1). That row makes w
		// vary with x and y, which makes the map a perspective one rather than an affine one.
		var truth = new Matrix4(1.1f, 0.1f, 3, 0, -0.05f, 0.95f, -2, 0, 0.002f, 0.001f, 1, 0, 0, 0, 0, 1);
		var rnd = new Random(1);
		var from = new List<Point2D>();
		var to = new List<Point2D>();
		for (int i = 0; i < 50; i++)
		{
			var p = new Point2D((float)rnd.NextDouble() * 100, (float)rnd.NextDouble() * 100);
			from.Add(p);
			// every fifth pair is an outlier
			to.Add(i % 5 == 4 ? new Point2D((float)rnd.NextDouble() * 100, (float)rnd.NextDouble() * 100) : truth.Transform3x3Point(p));
		}

		var estimator = new CHomographyEstimator(SmallestEigenvector);
		Matrix4 h = estimator.MLE(from, to);
		Console.WriteLine("Homography:" + h.ToString3x3());
		Console.WriteLine("Used to make the points:" + truth.ToString3x3());
		Console.WriteLine($"Inliers: {estimator.Results[0].Indices.Count} of {from.Count}");

		var q = Quaternion.FromAxisAngleInDeg(Point3D.UnitZ, 90);
		Point3D r = q * new Point3D(1, 0, 0);
		Console.WriteLine($"(1, 0, 0) turned 90° about Z: ({r.X:0.000}, {r.Y:0.000}, {r.Z:0.000})");
	}
}
