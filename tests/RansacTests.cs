/*
 * Checks the robust estimators for homographies, multi-set homographies, 2D similarities and
 * planes. Each runs in MAD, MLE, RANSAC and multi-model modes on 50 samples of which every fifth
 * is an outlier. The index-set, configuration and sampling helpers are checked as well. Pairs
 * makes seeded data, and Close compares a model with the truth on a 5x5 grid. CheckModes applies
 * the rules on which indices each mode may keep or leave unused.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using melveLia.Math3D;
using melveLia.Math3D.RANSAC;
using melveLia.pSystemClr.ContainerClr;
using Xunit;
using static melveLia.Math3D.Tests.TestHelpers;

namespace melveLia.Math3D.Tests
{
	public class RansacTests
	{
		static readonly string[] Modes = { "MAD", "MLE", "RANSAC", "MultiMLE" };
		// Every fifth of 50 points is an outlier.
		static readonly List<int> Inliers = Enumerable.Range(0, 50).Where(i => i % 5 != 4).ToList();
		/// <summary>
		/// A second homography, fitted together with H1 by the multi-set estimator.
		/// </summary>
		static readonly Matrix4 H2 = new Matrix4(0.9f, -0.1f, 1, 0, 0.05f, 1.05f, 4, 0, -0.0005f, 0.001f, 1, 0, 0, 0, 0, 1);

		static (List<Point2D> from, List<Point2D> to) Pairs(Func<Point2D, Point2D> map, int seed)
		{
			var rnd = new Random(seed);
			// The local function shares rnd, so the draws follow one sequence per seed.
			Point2D R() => new Point2D((float)rnd.NextDouble() * 100, (float)rnd.NextDouble() * 100);
			var from = new List<Point2D>();
			var to = new List<Point2D>();
			for (int i = 0; i < 50; i++)
			{
				from.Add(R());
				// Noise is drawn for every pair, outliers included, so the data depends only on
				// the seed.
				var noise = new Point2D((float)rnd.NextDouble() - 0.5f, (float)rnd.NextDouble() - 0.5f) / 100;
				to.Add(i % 5 == 4 ? R() : map(from[i]) + noise);
			}
			return (from, to);
		}

		static bool Close(Matrix4 truth, object model)
		{
			var m = (Matrix4)model;
			// Grid points at 0, 25, …, 100 on both axes must all lie within 0.3 of the truth.
			for (int x = 0; x <= 100; x += 25)
				for (int y = 0; y <= 100; y += 25)
					if (Point2D.Distance(truth.Transform3x3Point(new Point2D(x, y)), m.Transform3x3Point(new Point2D(x, y))) > 0.3f)
						return false;
			return true;
		}

		/// <summary>
		/// MLE and RANSAC keep exactly the inliers; MAD and the multi-model search, with their own
		/// thresholds, keep a subset of them; the outliers are always left unused.
		/// </summary>
		static void CheckModes<T>(Func<CBaseEstimator<T>> create, Func<CBaseEstimator<T>, string, object> run, Func<object, bool> modelOk)
		{
			foreach (var mode in Modes)
			{
				// A fresh estimator per mode keeps Results from carrying over between runs.
				var est = create();
				Assert.True(modelOk(run(est, mode)), mode);
				var found = est.Results[0].Indices;
				if (mode == "MLE" || mode == "RANSAC")
					Assert.Equal(Inliers, found);
				else
					Assert.All(est.Results.SelectMany(r => r.Indices), i => Assert.Contains(i, Inliers));
				// The results together must keep at least 25 of the 40 inliers.
				Assert.True(est.Results.Sum(r => r.Indices.Count) >= 25, mode);
				Assert.All(Enumerable.Range(0, 50).Except(Inliers), i => Assert.Contains(i, est.Results.UnsedIndices));
			}
		}

		/// <summary>
		/// Runs one mode of a point-pair estimator; the homography and affine tests share it.
		/// </summary>
		static object RunDual(CBaseEstimator<Point2D> e, string mode, List<Point2D> pa, List<Point2D> pb)
		{
			// A failed RANSAC gives null, which fails the unboxing in the model check. MultiMLE
			// returns a list, and only its first model is checked.
			var d = (CDualDataEstimator<Point2D, Matrix4>)e;
			return mode switch
			{
				"MAD" => d.MAD(pa, pb),
				"MLE" => d.MLE(pa, pb),
				"RANSAC" => d.RANSAC(pa, pb) ? d.Results[0].Model.Value : null,
				_ => d.MultiMLE(pa, pb)[0].Model.Value,
			};
		}

		// Each estimator recovers the model that made the data, and its inliers.
		[Fact]
		public void HomographyEstimator_AllModes_AndResultData()
		{
			var (pa, pb) = Pairs(H1.Transform3x3Point, 1);
			CheckModes(() => new CHomographyEstimator(Eigen), (e, mode) => RunDual(e, mode, pa, pb), m => Close(H1, m));

			var est = new CHomographyEstimator(Eigen);
			var model = est.MLE(pa, pb);
			// CreateData returns the kept pairs in index order, and CreateDataMask flags every
			// input pair.
			var (a, b) = est.CreateData(est.Results[0]);
			Assert.Equal(Inliers.Select(i => pa[i]), a);
			Assert.Equal(Inliers.Select(i => pb[i]), b);
			Assert.Equal(Enumerable.Range(0, 50).Select(Inliers.Contains), est.CreateDataMask());
			float mean = Inliers.Average(i => (pb[i] - model.Transform3x3Point(pa[i])).LengthSquared);
			// The average error is the mean squared distance over the kept pairs.
			Near(mean, est.AvgReprojectError(), 1e-6f);
			Assert.True(mean < 0.005f);
		}

		[Fact]
		public void Search_KeepsItsBestModel_WhenLaterSamplesFailToSolve()
		{
			var rnd = new Random(6);
			var pa = Enumerable.Range(0, 20).Select(i => new Point2D((float)rnd.NextDouble() * 100, (float)rnd.NextDouble() * 100)).ToList();
			var pb = pa.Select(H1.Transform3x3Point).ToList();
			// The first sample finds the model; the caller's eigen solver then fails for 100 samples.
			int calls = 0;
			// A null from the solver must not discard the model already found.
			var est = new CHomographyEstimator(m => ++calls >= 2 && calls <= 101 ? null : Eigen(m));
			Assert.True(Close(H1, est.MLE(pa, pb)));
		}

		[Fact]
		public void DeepHomographyEstimator_AllModes()
		{
			var (a0, b0) = Pairs(H1.Transform3x3Point, 2);
			var (a1, b1) = Pairs(H2.Transform3x3Point, 2);
			// Both sets use seed 2, so their sources and outlier positions are identical, and only
			// the targets differ.
			var deep = new List<Tuple<IList<Point2D>, IList<Point2D>>> { Tuple.Create<IList<Point2D>, IList<Point2D>>(a0, b0), Tuple.Create<IList<Point2D>, IList<Point2D>>(a1, b1) };
			CheckModes(() => new CDeepHomographyEstimator(Eigen), (e, mode) =>
			{
				var d = (CDeepHomographyEstimator)e;
				return mode switch
				{
					"MAD" => d.MAD(deep),
					"MLE" => d.MLE(deep),
					"RANSAC" => d.RANSAC(deep) ? d.Results[0].Model.Value : null,
					_ => d.MultiMLE(deep)[0].Model.Value,
				};
			}, v => v is IList<object> o ? Close(H1, o[0]) && Close(H2, o[1]) : Close(H1, ((Matrix4[])v)[0]) && Close(H2, ((Matrix4[])v)[1]));
		}

		[Fact]
		public void Affine2DEstimator_AllModes()
		{
			var truth = new GeometricTransformEstimator.Transform2D(new Point2D(5, -3), (float)(20 * Math.PI / 180), new Point2D(1.3f, 1.3f)).ToMatrix2x3();
			var (pa, pb) = Pairs(truth.TransformAffinePoint2D, 3);
			CheckModes(() => new CAffine2DEstimator(), (e, mode) => RunDual(e, mode, pa, pb), m => Close(truth, m));
		}

		[Fact]
		public void HPlane3DEstimator_AllModes()
		{
			var rnd = new Random(4);
			var pts = new List<Point3D>();
			for (int i = 0; i < 50; i++)
			{
				// The plane is z = 0.1x − 0.2y + 3. Inliers carry at most 0.01 of noise, and
				// outliers sit 5 to 25 above it.
				float x = (float)rnd.NextDouble() * 100, y = (float)rnd.NextDouble() * 100, z = 0.1f * x - 0.2f * y + 3;
				pts.Add(new Point3D(x, y, i % 5 == 4 ? z + 5 + (float)rnd.NextDouble() * 20 : z + ((float)rnd.NextDouble() - 0.5f) / 50));
			}
			CheckModes(() => new CHPlane3DEstimator(), (e, mode) =>
			{
				var p = (CHPlane3DEstimator)e;
				return mode switch
				{
					"MAD" => p.MAD(pts),
					"MLE" => p.MLE(pts),
					"RANSAC" => p.RANSAC(pts) ? p.Results[0].Model.Value : null,
					_ => p.MultiMLE(pts)[0].Model.Value,
				};
			}, v => ((HPlane3D)v).DistanceToPoint(new Point3D(0, 0, 3)) < 0.02f && ((HPlane3D)v).DistanceToPoint(new Point3D(50, 50, -2)) < 0.02f);
		}

		[Fact]
		public void MultiModel_FillsUnusedAndTotalError()
		{
			var (pa, pb) = Pairs(H1.Transform3x3Point, 5);
			foreach (var withMad in new[] { false, true })
			{
				var est = new CHomographyEstimator(Eigen);
				var results = withMad ? est.MultiMMLE(pa, pb) : est.MultiMLE(pa, pb);
				Assert.True(Close(H1, results[0].Model.Value));
				// Every index is either in exactly one result or unused.
				Assert.Equal(50, results.Sum(r => r.Indices.Count) + results.UnsedIndices.Count);
				Assert.All(Enumerable.Range(0, 50).Except(Inliers), i => Assert.Contains(i, results.UnsedIndices));
				Assert.True(results.TotalAvgError > 0);
				Assert.Equal(results.UnsedIndices.OrderBy(i => i), results.UnsedIndices);
			}
		}

		[Fact]
		public void Framework_IndexSetConfigAndSampling()
		{
			var all = CIndexSet.NewRange(6);
			var some = CIndexSet.FromSorted(new[] { 1, 4 });
			// Cut removes the second set from the first.
			Assert.Equal(new[] { 0, 2, 3, 5 }, CIndexSet.Cut(all, some));
			// HammingSum counts the symmetric difference: {0, 2, 3, 5} here, and {0, 4, 5} next.
			Assert.Equal(4, CIndexSet.HammingSum(all, some));
			Assert.Equal(3, CIndexSet.HammingSum(some, CIndexSet.FromSorted(new[] { 0, 1, 5 })));
			some.AddRange(CIndexSet.FromSorted(new[] { 0, 3, 9 }));
			some.Add(3);
			// AddRange merges in sorted order, and adding 3 again keeps a single 3.
			Assert.Equal(new[] { 0, 1, 3, 4, 9 }, some);

			var useable = CConfigParam.Useable(null, CConfigParam.Default);
			Assert.Equal(CConfigParam.Default.MaxError, useable.MaxError);
			Assert.False(useable.SelectMaxLength);
			var own = CConfigParam.Useable(new CConfigParam { MinDataPoints = 3, MaxError = -1 }, CConfigParam.Default);
			// A negative MaxError is not kept and comes back as 0.5, while MinDataPoints 3 is
			// kept.
			Assert.Equal((3, 0.5f), (own.MinDataPoints, own.MaxError));

			var kern = new CKern(3);
			var selector = new CKernSelector();
			// A 3-index sample cannot be drawn from 2 items. From exactly 3 it must be 0, 1, 2,
			// and from 5 it must be three distinct indices in range.
			Assert.False(selector.Next(ref kern, 2));
			Assert.True(selector.Next(ref kern, 3));
			Assert.Equal(new[] { 0, 1, 2 }, kern.Indices);
			Assert.True(selector.Next(ref kern, 5));
			Assert.Equal(3, kern.Indices.Distinct().Count(i => i >= 0 && i < 5));
			// 40 of 100 inliers and 3-point samples at 0.999 confidence need about 104 draws.
			Assert.Equal(104, CKernSolver<Point2D>.getK(0.999f, 40, 3, 100));
		}
	}
}
