/*
 * Checks the rotation types against known results. A quarter turn about Z must carry X onto Y
 * whatever representation holds it, and each conversion must round-trip. Quaternions are compared
 * through SameRotation, which accepts q or -q because both describe one rotation. Each Fact builds
 * its own values, so no state is shared between tests.
 */
using System;
using System.Drawing;
using melveLia.Math3D;
using Xunit;
using static melveLia.Math3D.Tests.TestHelpers;

namespace melveLia.Math3D.Tests
{
	public class RotationTests
	{
		const double HalfPi = Math.PI / 2;

		static void SameRotation(Quaternion expected, Quaternion actual)
		{
			// A dot product of magnitude near 1 means the two quaternions differ at most in sign,
			// within 1e-5.
			Assert.True(Math.Abs(Quaternion.Dot(expected, actual)) > 1 - 1e-5, $"expected {expected}, got {actual}");
		}

		// Rotations as quaternions.
		[Fact]
		public void Quaternion_RotatesConvertsAndInterpolates()
		{
			var q = Quaternion.FromAxisAngle(Point3D.UnitZ, HalfPi);
			Near(new Point3D(0, 1, 0), q * Point3D.UnitX);
			Near(new Point3D(0, 1, 0), Quaternion.Rotate(Point3D.UnitX, q));
			Near(new Point3D(0, 1, 0), q.ToRotationMatrix4().TransformPoint(Point3D.UnitX));
			SameRotation(q, Quaternion.FromRotationMatrix(q.ToRotationMatrix4()));
			q.ToAxes(out var x, out var y, out var z);
			SameRotation(q, Quaternion.FromAxes(x, y, z));
			SameRotation(q, Quaternion.FromRodrigues(new Rodrigues(new Point3D(0, 0, (float)HalfPi))));

			var q45 = Quaternion.FromAxisAngle(Point3D.UnitZ, HalfPi / 2);
			SameRotation(q45, Quaternion.Slerp(Quaternion.Identity, q, 0.5));
			SameRotation(q45, Quaternion.NLerp(Quaternion.Identity, q, 0.5f));
			// At t = 1, Squad must land exactly on its end quaternion.
			SameRotation(q, Quaternion.Squad(Quaternion.Identity, q45, q45, q, 1));
			SameRotation(q, q.Log().Exp());
			// A unit quaternion whose float dot product with itself rounds above 1.
			var r = new Quaternion(0.32757607f, 0.6561771f, 0.10341269f, 0.67188656f);
			// Even though the dot product rounds above 1, Slerp between r and itself must give
			// back r unchanged, since the test demands exact equality.
			Assert.Equal(r, Quaternion.Slerp(r, r, 0.5));
			Assert.True(r.Equals(r, 1e-3f));
			SameRotation(Quaternion.Identity, q * q.Inverse());

			var e = Quaternion.FromEulerAngles(0.2f, -0.7f, 0.4f).ToEulerAngles();
			Near(new Point3D(0.2f, -0.7f, 0.4f), e);
			q.GetAxisAngle(out var axis, out var angle);
			Near(Point3D.UnitZ, axis);
			Near((float)HalfPi, angle);

			// Pose composition: b first, then a.
			var a = new Vector3Quaternion(new Point3D(1, 0, 0), q);
			var b = new Vector3Quaternion(new Point3D(0, 1, 0), Quaternion.Identity);
			// b moves the point to (0,1,0), the quarter turn takes it to (-1,0,0), and a's (1,0,0)
			// brings it back to the origin.
			Near(Point3D.Origin, (a * b).Vector);
			SameRotation(q, (a * b).Rotation);
		}

		[Fact]
		public void EulerAngles_AtRollPoles_RebuildTheSameRotation()
		{
			// At roll ±90 the pitch and yaw may split differently, so only roll is checked
			// directly and the rest through matrices.
			foreach (var (pitch, yaw, roll) in new[] { (0f, 30f, 90f), (20f, -50f, -90f) })
			{
				var q = Quaternion.FromEulerAnglesInDeg(pitch, yaw, roll);
				q.GetEulerAnglesDeg(out var p2, out var y2, out var r2);
				Near(roll, r2, 1e-3f);
				Near(q.ToRotationMatrix4(), Quaternion.FromEulerAnglesInDeg(p2, y2, r2).ToRotationMatrix4(), 1e-3f);
				Near(q.ToRotationMatrix4(), Quaternion.FromEulerAnglesInDeg(q.PitchInDeg, q.YawInDeg, q.RollInDeg).ToRotationMatrix4(), 1e-3f);
			}
		}

		[Fact]
		public void Rodrigues_ZeroVector_IsIdentity()
		{
			SameRotation(Quaternion.Identity, Quaternion.FromRodrigues(new Rodrigues(Point3D.Origin)));
		}

		// A trackball drag turns the sphere point under the old location onto the new one.
		[Fact]
		public void Trackball_TurnsOldSpherePointOntoNew()
		{
			Point2D o = new Point2D(0.1f, 0.2f), n = new Point2D(0.3f, -0.1f);
			// |o|² = 0.01 + 0.04 = 0.05, so v0 lies on a sphere of radius 0.8; for n, |n|² = 0.10.
			var v0 = new Point3D(o, (float)Math.Sqrt(0.64 - 0.05));
			var v1 = new Point3D(n, (float)Math.Sqrt(0.64 - 0.10));
			Near(v1, TrackballAxisSimulation.RotationMatrix(o, n).TransformPoint(v0));
			Assert.True(TrackballAxisSimulation.RotationMatrix(o, o).IsIdentity);

			// From the centre of a 200×200 area, 50 pixels is half the half-width, so the test
			// expects normalized (0.5, 0).
			var pixels = TrackballAxisSimulation.TrackMatrix(new PointF(100, 100), new PointF(150, 100), new Size(200, 200));
			Near(TrackballAxisSimulation.RotationMatrix(Point2D.Origin, new Point2D(0.5f, 0)), pixels);
		}
	}
}
