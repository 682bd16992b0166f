using System;
using System.Drawing;
using melveLia.Math3D;
using Xunit;
using static melveLia.Math3D.Tests.TestHelpers;

namespace melveLia.Math3D.Tests
{
	public class CameraProjectionTests
	{
		// A camera pose gives the view matrix and reports its changes.
		[Fact]
		public void CameraLocation_ViewMatrixAndEvents()
		{
			var cam = new CameraLocation();
			int xLoc = 0, any = 0;
			cam.XLocationChanged += (s, e) => xLoc++;
			cam.PropertyChanged += (s, e) => any++;
			cam.Location = new Point3D(1, 2, 3);
			cam.XLocation = 1;   // unchanged: no event
			Assert.Equal(1, xLoc);
			Assert.Equal(3, any);

			Near(Point3D.Origin, cam.GetMatrix().TransformPoint(new Point3D(1, 2, 3)));
			Near(new Point3D(0, 0, -1), cam.GetMatrix().TransformPoint(new Point3D(1, 2, 2)));
			cam.YAxisAngle = (float)(Math.PI / 2);   // now looking along −X
			Near(new Point3D(0, 0, -1), cam.GetMatrix().TransformPoint(new Point3D(0, 2, 3)));

			cam.AlternativeMatrix = Matrix4.TranslationMatrix(-1, 0, 0);
			Near(new Point3D(0, 0, -1), cam.GetMatrix().TransformPoint(new Point3D(1, 2, 3)));
			Assert.Equal(5, any);
		}

		// View and projection matrices map points to the viewport.
		[Fact]
		public void Projection_LookAtFrustumAndViewport()
		{
			var view = Projection.LookAtMatrix(new Point3D(0, 0, 5), Point3D.Origin, Point3D.UnitY);
			Near(new Point3D(0, 0, -5), view.TransformPoint(Point3D.Origin));

			var fr = new Frustum(-1, 1, -1, 1, 1, 100);
			Near(90f, fr.FovxDeg);
			var proj = fr.ProjectionMatrix();
			Near(new Point3D(1, 1, -1), proj.TransformPoint(new Point3D(1, 1, -1)));
			Near(1f, proj.TransformPoint(new Point3D(0, 0, -100)).Z);
			var (p, inverse) = Frustum.FrustumNIMatrix(-1, 1, -1, 1, 1, 100);
			Near(Matrix4.Identity, p * inverse);

			var vp = new Viewport { Windows = new RectangleF(0, 0, 640, 480), View = new RectangleF(0, 0, 640, 480) };
			Near(new Point3D(640, 480, 0), Projection.Object2Viewport(new Point3D(1, 1, 4), view, proj, vp));
			Near(new Point3D(320, 240, 0), Projection.Object2Viewport(Point3D.Origin, Matrix4.TranslationMatrix(0, 0, -1), proj, vp));

			var window = new Viewport { Windows = new RectangleF(0, 0, 2, 2), View = new RectangleF(100, 100, 200, 200) };
			window.TransformParameters(out var sx, out _, out var tx, out _);
			Assert.Equal((100f, 100f), (sx, tx));

			Near(new Point3D(0.5f, 1, 2), Assert.Single(Projection.ToPlane(2, new[] { new Point3D(2, 4, 8), new Point3D(1, 1, 0) })));
			Near(new Point3D(2, 2, 3), Projection.PointToPlane(1, 2, new Point3D(3, 3, 4)).Value);
			Assert.Null(Projection.PointToPlane(1, 2, new Point3D(3, 3, 1)));
		}

		[Fact]
		public void Frustum_FovAndStereo()
		{
			var fr = new Frustum(1);
			fr.SetFoXY(1, 100, (float)(Math.PI / 2), 0, 2);
			Assert.Equal((1f, 0.5f), (fr.Right, fr.Top));
			Near(2f, fr.Aspect);
			Assert.Throws<Exception>(() => fr.SetFoXY(1, 100, 1, 1, 1));

			// Separation 0.06 at near 1 and focal 2 shifts the window by 0.015.
			var left = fr.LeftEyeFrustum(0.06f, 2);
			Near(-0.985f, left.Left);
			Near(left.ProjectionMatrix(), fr.LeftEyeFrustumMatrix(0.06f, 2));
			Near(0.985f, fr.RightEyeFrustum(0.06f, 2).Right);
			Assert.Throws<ArgumentException>(() => fr.RightEyeFrustumMatrix(0, 2));

			// The left eye stands at −half the separation and looks parallel.
			var leftEye = Projection.LeftEyeLookAtMatrix(new Point3D(0, 0, 5), Point3D.Origin, Point3D.UnitY, 2);
			Near(Point3D.Origin, leftEye.TransformPoint(new Point3D(-1, 0, 5)));
			Near(new Point3D(0, 0, -5), Projection.RightEyeLookAtMatrix(new Point3D(0, 0, 5), Point3D.Origin, Point3D.UnitY, 2).TransformPoint(new Point3D(1, 0, 0)));
		}

		// A point seen by a moving rolling-shutter sensor lands on the row read at its own time.
		[Fact]
		public void RollingShutter_SolvesRowTimeFixedPoint()
		{
			// Moving up by 0.2 per frame, (0,0,−2) is seen at y = 0.1·t on the plane z = −1, rows −1..1:
			// t = (0.1·t + 1) / 2 gives t = 0.5 / 0.95.
			var rsd = CmosSensor.RollingShutterModelDistortion(null, null, -1, -1, 1, 1, new Point3D(0, 0, -2),
				new Point3D(0, 0.2f, 0), Quaternion.Identity, Point3D.Origin);
			Assert.True(rsd.Valid);
			Near(0.5f / 0.95f, rsd.LineLatency, 1e-5f);
			Near(new Point3D(0, 0.1f * 0.5f / 0.95f, -1), rsd.SensorPoint, 1e-5f);

			var many = CmosSensor.RollingShutterModelDistortion(null, null, -1, -1, 1, 1, new[] { new Point3D(0, 0, -2) },
				Matrix4.TranslationMatrix(0, 0.2f, 0), Point3D.Origin);
			Near(rsd.LineLatency, many[0].LineLatency, 1e-5f);

			// A caller's delegate may hand back one stored matrix: a sensor at rest sees (0,0,−2) at row 0.6.
			var still = Matrix4.Identity;
			var rest = CmosSensor.RollingShutterModelDistortion(t => still, null, Matrix4.TranslationMatrix(0.1f, 0.2f, 0), -2, -1, 1, new Point3D(0, 0, -2));
			Near(0.6f, rest.LineLatency, 1e-5f);
			Near(Matrix4.Identity, still);
		}

		[Fact]
		public void RollingShutter_MotionActsAboutAnchor()
		{
			var quarter = Quaternion.FromAxisAngle(Point3D.UnitZ, Math.PI / 2);
			var anchor = new Point3D(1, 0, -2);
			var m = new CmosSensor.RollingShutterMatrixAtTime(Point3D.Origin, quarter, anchor).MatrixAtTime(1);
			Near(anchor, m.TransformPoint(anchor));

			var rsd = new CmosSensor.RsDistortion();
			CmosSensor.RollingShutterModelDistortionTimeAtTime(rsd, 1, null, null, -1, -1, 1, 1, anchor, Point3D.Origin, quarter, anchor);
			Near(anchor, rsd.VirtualWorldPoint);

			// Half way through, the point 0.8 above the anchor has turned 45° about it.
			var half = anchor + new Point3D(-0.8f * MathF.Sqrt(0.5f), 0.8f * MathF.Sqrt(0.5f), 0);
			var above = anchor + new Point3D(0, 0.8f, 0);
			Near(half, new CmosSensor.RollingShutterMatrixAtTime(Point3D.Origin, quarter, anchor).MatrixAtTime(0.5f).TransformPoint(above));
			CmosSensor.RollingShutterModelDistortionTimeAtTime(rsd, 0.5f, null, null, -1, -1, 1, 1, above, Point3D.Origin, quarter, anchor);
			Near(half, rsd.VirtualWorldPoint);
		}
	}
}
