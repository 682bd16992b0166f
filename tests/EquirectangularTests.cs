/*
 * Runs one set of checks against two equirectangular helper classes that have the same static
 * members: the global one or the one in melveLia.Math3D, chosen by the theory's flag. Every check
 * calls through delegates bound to the chosen class, so both classes must pass identical round
 * trips, projections, great-circle tracing, parallax, texture mapping and pupil offsets.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using melveLia.Math3D;
using Xunit;
using static melveLia.Math3D.Tests.TestHelpers;
using Equi = melveLia.Math3D.EquirectangularUtil;

namespace melveLia.Math3D.Tests
{
	public class EquirectangularTests
	{
		// Both EquirectangularUtil classes, the global one and the one in melveLia.Math3D.
		[Theory, InlineData(true), InlineData(false)]
		public void Equirectangular_MapsSphereScreenAndTexture(bool globalClass)
		{
			// Each branch of the conditional must convert to the declared delegate type, so both
			// classes need matching signatures.
			Func<float, float, Point3D> toCart = globalClass ? global::EquirectangularUtil.SphereToCart3D : Equi.SphereToCart3D;
			Func<Point3D, Point2D> toSphere = globalClass ? global::EquirectangularUtil.CartToSphere : Equi.CartToSphere;
			Func<float, float, Matrix4> rotation = globalClass ? global::EquirectangularUtil.SphereToRotationMatrix : Equi.SphereToRotationMatrix;
			Func<Point2D, Matrix4, Point2D> toScreen = globalClass ? global::EquirectangularUtil.SphereToScreen : Equi.SphereToScreen;
			Func<Point2D, Matrix4, Point2D> fromScreen = globalClass ? global::EquirectangularUtil.ScreenToSphere : Equi.ScreenToSphere;
			Action<ICollection<Point2D>, Point2D, Point2D, int> trace = globalClass ? global::EquirectangularUtil.TraceSphereLine120 : Equi.TraceSphereLine120;
			Func<float, float, float> parallax = globalClass ? global::EquirectangularUtil.SphereThetaParallax : Equi.SphereThetaParallax;
			Func<float, float, float> solveParallax = globalClass ? global::EquirectangularUtil.SolveSphereThetaParallax : Equi.SolveSphereThetaParallax;
			Func<Point2D, SizeF, SizeF, Point2D> toTexture = globalClass ? global::EquirectangularUtil.ScreenToTexture : Equi.ScreenToTexture;
			Func<float, float, float> pupil = globalClass ? global::EquirectangularUtil.PupilThetaDepthAngleOffset : Equi.PupilThetaDepthAngleOffset;

			Near(Point3D.UnitX, toCart((float)(Math.PI / 2), 0));
			var sp = new Point2D(0.3f, 0.2f);
			Near(sp, toSphere(toCart(sp.X, sp.Y)));
			var rm = rotation(0.4f, -0.1f);
			// The matrix for a pair of angles carries +Z onto the Cartesian direction of those
			// same angles.
			Near(toCart(0.4f, -0.1f), rm.TransformPoint(Point3D.UnitZ));
			// For a rotation the transpose is the inverse, so projecting with rm and back with its
			// transpose returns sp.
			Near(sp, fromScreen(toScreen(sp, rm), rm.Transpose()));
			Near(new Point2D(0.5f, 0), toScreen(new Point2D((float)(Math.PI / 4), 0), Matrix4.Identity));

			var line = new List<Point2D>();
			trace(line, new Point2D(-0.5f, 0.3f), new Point2D(0.6f, -0.2f), 5);
			Assert.Equal(5, line.Count);
			// Every traced point must be orthogonal to the normal of the great circle through both
			// end points.
			var greatCircle = Point3D.Cross(toCart(-0.5f, 0.3f), toCart(0.6f, -0.2f));
			foreach (var p in line)
				Near(0f, Point3D.Dot(greatCircle, toCart(p.X, p.Y)));

			Near(0.7f, solveParallax(parallax(0.7f, 0.1f), 0.1f));
			// The result is consistent with scaling each axis by texture size over screen size:
			// 320·400/640 = 200 and 240·200/480 = 100.
			Near(new Point2D(200, 100), toTexture(new Point2D(320, 240), new SizeF(640, 480), new SizeF(400, 200)));
			// The expected value is −atan(0.064 / 2 / 1), which is half the first argument divided
			// by the second.
			Near(-(float)Math.Atan(0.032), pupil(0.064f, 1), 1e-5f);
		}
	}
}
