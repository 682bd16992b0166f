using System.Drawing;
using System;
using System.Collections.Generic;

namespace melveLia.Math3D {

	/// <summary>Utility class for 360-related calculations
	/// </summary>
	public static class EquirectangularUtil {

		#region framework

		/// <summary>Gets full (360) horizontal/vertical FOV in radians
		/// </summary>
		public static Point2D FullFisheyeRadians() {
			// A full 360 by 180 degree equirectangular span.
			return new Point2D((float)Math.PI * 2, (float)Math.PI);
		}

		/// <summary>Calculates fisheye FOV in radians from relative FOV value
		/// </summary>
		/// <param name="v">relative fov value, with 1 being full</param>
		/// <returns>horizontal/vertical FOV in radians</returns>
		public static Point2D FisheyeRadians(float v) {
			return new Point2D(v * (float)Math.PI * 2, v * (float)Math.PI);
		}

		#endregion

		#region equirectangular / xyz

		/// <summary>Converts equirectangular point to unit xyz
		/// </summary>
		/// <param name="theta">horizontal angle, 0 being view direction</param>
		/// <param name="phi">vertical angle, 0 being horizontal</param>
		/// <returns>xyz vector</returns>
		/// <remarks>
		/// https://gamedev.stackexchange.com/questions/75517/how-to-calculate-vertices-sphere
		/// https://math.stackexchange.com/questions/1817654/get-a-point-on-sphere-with-two-angular-coordinates-and-fully-stretch-image-over
		/// </remarks>
		public static Point3D SphereToCart3D(float theta, float phi) {
			float sinTheta = (float)Math.Sin(theta);
			float cosTheta = (float)Math.Cos(theta);
			float sinPhi = (float)Math.Sin(phi);
			float cosPhi = (float)Math.Cos(phi);
			// theta = 0, phi = 0 gives (0, 0, 1): forward is +Z, and theta = pi/2 gives +X.
			// CartToSphere uses Atan2(X, Z) to undo exactly this layout.
			float x = sinTheta * cosPhi;
			float z = cosTheta * cosPhi;
			float y = sinPhi;
			return new Point3D(x, y, z);
		}

		public static Point3D SphereToCart3D(Point2D p) { return SphereToCart3D(p.X, p.Y); }

		/// <summary>Converts unit xyz to equirectangular spherical coordinate
		/// </summary>
		/// <param name="p">xyz vector</param>
		/// <returns>theta (horizontal), phi (vertical) in radians</returns>
		public static Point2D CartToSphere(Point3D p) {
			float len = p.Length;
			float theta = (float)Math.Atan2(p.X, p.Z);
			// Dividing by the length allows non-unit input. A zero vector gives NaN.
			float phi = (float)Math.Asin(p.Y / len);
			return new Point2D(theta, phi);
		}

		/// <summary>Calculates rotation matrix that points towards given equicrectangular azimuth.
		/// </summary>
		/// <param name="theta">horizontal angle</param>
		/// <param name="phi">vertical angle</param>
		/// <returns>rotation matrix</returns>
		/// <remarks>
		/// based on 
		/// https://stackoverflow.com/a/27231298/4835821
		/// https://en.wikipedia.org/wiki/Rotation_matrix#In_three_dimensions
		/// </remarks>
		public static Matrix4 SphereToRotationMatrix(float theta, float phi) {
			float sinTheta = (float)Math.Sin(theta);
			float cosTheta = (float)Math.Cos(theta);
			float sinPhi = (float)Math.Sin(phi);
			float cosPhi = (float)Math.Cos(phi);
			// note: we have to go from unit/sphere space (-1..1) back to geometry/render space
			// we are looking at -z, so invert 'em
			// Math_(unity): invert z, invert x, swap x/z
			return Matrix4.Matrix3x3(
				/* right */   cosTheta, -sinPhi * sinTheta, cosPhi * sinTheta,
				/* top */     0f, cosPhi, sinPhi,
				/* forward */ -sinTheta, -sinPhi * cosTheta, cosPhi * cosTheta
			);
		}

		public static Matrix4 SphereToRotationMatrix(Point2D p) { return SphereToRotationMatrix(p.X, p.Y); }
		#endregion

		#region quad stitching

		/// <summary>adds a polyline, calculated by 3D sphere-stitching, to an ICollection store
		/// </summary>
		/// <param name="store">a ICollection store such as List&lt;Point2D&gt; or Collection&lt;Point2D&gt; to add polyline points to</param>
		/// <param name="p0">startpt of line</param>
		/// <param name="p1">endpt of line</param>
		/// <param name="segments">total number of segments, at least 2</param>
		public static void TraceSphereLine120(ICollection<Point2D> store, Point2D p0, Point2D p1, int segments) {
			store.Add(p0);
			if (segments > 2) {
				// The rotation points the local +Z axis at the average of the two angle pairs. Its
				// transpose is its inverse because the matrix is orthonormal, so rmt brings world
				// directions into that local frame and rm takes them back.
				Matrix4 rm = SphereToRotationMatrix((p0 + p1) / 2f);
				Matrix4 rmt = rm.Transpose();
				Point3D q0 = rmt * SphereToCart3D(p0);
				Point3D q1 = rmt * SphereToCart3D(p1);
				// Project both endpoints onto the plane Z = 1 of the frame centred between them. A
				// straight segment on that plane maps back to a great-circle arc, so linear steps
				// here follow the sphere's shortest path. Both endpoints need a positive Z in this
				// frame, or the division flips or blows up.
				q0 /= q0.Z; // scale to InvRho(p0)
				Point3D d = (q1 / q1.Z) - q0; // rebase and normalize distance
				// The count includes both endpoints: p0, then segments - 2 inner points, then p1.
				// For example, segments = 4 adds interior points at f = 1/3 and 2/3. With segments
				// of 2 or less, only the two endpoints are added.
				for (int i = 1; i < segments - 1; i++) {
					float f = (float)i / (segments - 1);
					Point3D n = q0 + d * f;
					// The point on the plane is not unit length. CartToSphere divides Y by the
					// length, so normalising first is not needed.
					n = rm * n;
					store.Add(CartToSphere(n));
				}
			}
			store.Add(p1);
		}

		/// <summary>adds a polyline, calculated by 3D sphere-stitching, to an ICollection store
		/// </summary>
		/// <param name="store">a ICollection store such as List&lt;Point2D&gt; or Collection&lt;Point2D&gt; to add polyline points to</param>
		/// <param name="theta0">startpt of line, horizontal angle</param>
		/// <param name="phi0">startpt of line, vertical angle</param>
		/// <param name="theta1">endpt of line, horizontal angle</param>
		/// <param name="phi1">endpt of line, vertical angle</param>
		/// <param name="segments">total number of segments, at least 2</param>
		public static void TraceSphereLine120(ICollection<Point2D> store, float theta0, float phi0, float theta1, float phi1, int segments) {
			TraceSphereLine120(store, new Point2D(theta0, phi0), new Point2D(theta1, phi1), segments);
		}

		#endregion

		#region screen/texture translations

		/// <summary>moves y (sphere y, in radians) towards the screen - via origin/sphere-origin distance and theta/effective depth
		/// </summary>
		/// <param name="a">denoting y, radians</param>
		/// <param name="c">depth X (origin vs. sphere origin)</param>
		/// <returns>y with already shifted parallax</returns>
		public static float SphereThetaParallax(float a, float c) {
			return a - (float)Math.Cos(a) * c;
		}
		
		/// <summary>
		/// resolves theta (sphere/cylindrical theta) to match/insert a given y (sphere y, in radians)
		/// </summary>
		/// <remarks>
		/// y = theta - cos(theta) * c
		/// theta = y + cos(theta) * c
		/// </remarks>
		public static float SolveSphereThetaParallax(float y, float c) {
			float theta = y;
			// Fixed-point iteration of theta = y + cos(theta) * c, run five times (i = 4 down to
			// 0). Each step shrinks the error by at most |c|, so it settles only for |c| < 1. For
			// example, with c = 0 the result is y.
			for (int i = 5; --i >= 0; ) theta = y + (float)Math.Cos(theta) * c;
			return theta;
		}

		/// <summary>transforms cartesian 3d xyz to 2d angle under a given shift, applying parallax-factor c
		/// </summary>
		/// <param name="rm">renderer parallax matrix / rotation matrix</param>
		/// <param name="p">point</param>
		/// <param name="pupilTheta">pupil angle (horizontal) offset</param>
		/// <returns>theta/phi equirectangular 2D point</returns>
		public static Point2D CartToShpereParallax(Matrix4 rm, Point3D p, float pupilTheta) {
			Point2D pp = CartToSphere(rm * p);
			// This is the same shift as SphereThetaParallax, applied after rotation. It is largest
			// at theta = 0 and vanishes at plus or minus pi/2.
			pp.X -= (float)Math.Cos(pp.X) * pupilTheta;
			return pp;
		}

		/// <summary>transform sphere coordinates (theta,phi) into screen coordinates
		/// </summary>
		/// <param name="theta">sphere coordinate theta, not corrected, in radians</param>
		/// <param name="phi">sphere coordinate phi, not corrected, in radians</param>
		/// <param name="rm">the renderer rotation/parallax matrix</param>
		/// <returns>x/y/remaining z, like 0.5/0.5/0.5 (midscreen/halfway depth)</returns>
		public static Point2D SphereToScreen(float theta, float phi, Matrix4 rm) {
			Point3D v = SphereToCart3D(theta, phi);
			v = rm * v;
			// Perspective divide by 2z, which the 0.5 depth in ScreenToSphere undoes. A direction
			// straight ahead maps to (0, 0), and 45 degrees to the side maps to x = 0.5. When z =
			// 0, the unscaled X and Y are returned. Directions behind the viewer (z < 0) come out
			// mirrored.
			float z = v.Z * 2;
			if (z != 0) {
				v.X /= z;
				v.Y /= z;
			}
			return new Point2D(v.X, v.Y);
		}


		/// <summary>transform sphere coordinates (theta,phi) into screen coordinates (not corrected, no parallax)
		/// </summary>
		/// <param name="theta">sphere coordinate theta, not corrected, in radians</param>
		/// <param name="phi">sphere coordinate phi, not corrected, in radians</param>
		/// <returns>x/y/remaining z, like 0.5/0.5/0.5 (midscreen/halfway depth)</returns>
		public static Point2D SphereToScreen(float theta, float phi) {
			Point3D v = SphereToCart3D(theta, phi);
			float z = v.Z * 2;
			if (z != 0) {
				v.X /= z;
				v.Y /= z;
			}
			return new Point2D(v.X, v.Y);
		}

		/// <summary>transform sphere coordinates (theta,phi) into screen coordinates
		/// </summary>
		/// <param name="p">polar/point coordinate theta/phi, in radians, not corrected</param>
		/// <param name="rm">the renderer rotation/parallax matrix</param>
		/// <returns>x/y/remaining z, like 0.5/0.5/0.5 (midscreen/halfway depth)</returns>
		public static Point2D SphereToScreen(Point2D p, Matrix4 rm) { return SphereToScreen(p.X, p.Y, rm); }

		/// <summary>transform sphere coordinates (theta,phi) into screen coordinates (not corrected, no parallax)
		/// </summary>
		/// <param name="p">polar/point coordinate theta/phi, in radians, not corrected</param>
		/// <returns>x/y/remaining z, like 0.5/0.5/0.5 (midscreen/halfway depth)</returns>
		public static Point2D SphereToScreen(Point2D p) { return SphereToScreen(p.X, p.Y); }

		/// <summary>transform screen point at knowledge of depth to a WORLD space sphere coordinate (theta,phi)
		/// </summary>
		/// <param name="texturePoint">point within the texture, from 0,0 to 1,1</param>
		/// <param name="rm">the renderer rotation/parallax matrix</param>
		/// <returns>polar/point coordinate theta/phi, in radians</returns>
		public static Point2D ScreenToSphere(Point2D texturePoint, Matrix4 rm) {
			// Depth 0.5 pairs with the 2z divide in SphereToScreen, so a screen point reverses to
			// the same direction.
			Point3D p = new Point3D(texturePoint, 0.5f);
			p = rm * p;
			return CartToSphere(p);
		}

		/// <summary>transform screen point at knowledge of depth to a WORLD space sphere coordinate (theta,phi)
		/// </summary>
		/// <param name="x">horizontal screen position</param>
		/// <param name="y">vertical screen position</param>
		/// <returns>polar/point coordinate theta/phi, in radians</returns>
		public static Point2D ScreenToSphere(float x, float y) {
			return CartToSphere(new Point3D(x, y, 0.5f));
		}

		public static Point2D ScreenToTexture(Point2D p, Matrix4 rm, SizeF screenSize, SizeF textureSize, Point2D fisheyeRadians) {
			// Pixel positions are recentred to -0.5..0.5, with the screen centre at 0.
			Point2D screenSpace = new Point2D(p.X / screenSize.Width - 0.5f, p.Y / screenSize.Height - 0.5f);
			Point2D tex = ScreenToSphere(screenSpace, rm);
			// Angle 0 lands at the texture centre. For example, theta = pi with a full 2 pi FOV
			// gives (0.5 + 0.5) * Width, the right edge.
			tex.X = (tex.X / fisheyeRadians.X + 0.5f) * textureSize.Width;
			tex.Y = (tex.Y / fisheyeRadians.Y + 0.5f) * textureSize.Height;
			return tex;
		}
		public static Point2D ScreenToTexture(Point2D p, SizeF screenSize, SizeF textureSize, Point2D fisheyeRadians) {
			Point2D screenSpace = new Point2D(p.X / screenSize.Width - 0.5f, p.Y / screenSize.Height - 0.5f);
			Point2D tex = ScreenToSphere(screenSpace.X, screenSpace.Y);
			tex.X = (tex.X / fisheyeRadians.X + 0.5f) * textureSize.Width;
			tex.Y = (tex.Y / fisheyeRadians.Y + 0.5f) * textureSize.Height;
			return tex;
		}
		public static Point2D ScreenToTexture(Point2D p, Matrix4 rm, SizeF screenSize, SizeF textureSize) {
			return ScreenToTexture(p, rm, screenSize, textureSize, FullFisheyeRadians());
		}
		public static Point2D ScreenToTexture(Point2D p, SizeF screenSize, SizeF textureSize) {
			return ScreenToTexture(p, screenSize, textureSize, FullFisheyeRadians());
		}
		#endregion

		#region parallax

		/// <summary>calculate angular parallax offset (approx.)
		/// </summary>
		/// <param name="eyeOrigin">the origin point of the eye sphere (origin offset, pupil distance)</param>
		/// <param name="figureDepth">the equalization depth point (=center of object)</param>
		/// <returns>horizontal pupil shift, in radians</returns>
		public static float PupilThetaDepthAngleOffset(Point3D eyeOrigin, float figureDepth) {
			// The target shares the eye's X and Y, so ahead is the eye's straight-ahead direction.
			// Only its direction matters; the 0.5 depth does not.
			Point3D target = new Point3D(eyeOrigin.X, eyeOrigin.Y, 0.5f);
			Point3D subject = new Point3D(0, 0, figureDepth);
			Point3D ahead = target - eyeOrigin;
			Point3D toSubject = subject - eyeOrigin;
			ahead.Normalizing();
			toSubject.Normalizing();
			// This is the angle between looking straight ahead and looking at the object centred
			// at (0, 0, figureDepth). For example, pupil distance 0.064 and depth 1 give an eye X
			// of 0.032 and a shift of about 0.032 rad.
			float shift = (float)(Math.Acos(Point3D.Dot(ahead, toSubject)));
			// An eye on the +X side gets a negative shift, so the two eyes turn in opposite
			// directions.
			if (eyeOrigin.X > 0) shift = -shift;
			return shift;
		}

		public static float PupilThetaDepthAngleOffset(float pupilDistance, float figureDepth) {
			// Each eye sits half the pupil distance from the centre, on the +X side here.
			return PupilThetaDepthAngleOffset(new Point3D(pupilDistance * 0.5f, 0, 0), figureDepth);
		}

		#endregion
	}
}
