/*
 * Camera helpers: Object2Viewport maps a model point through model and projection matrices to
 * window coordinates, LookAtMatrix builds a view matrix that the gimbal and stereo variants reuse
 * after choosing eye, center and up, and the plane functions scale points along rays onto a plane
 * of fixed z.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace melveLia.Math3D
{
	public static class Projection
    {
        /// <summary>
        /// Do forward projection calculation and w-viewport transformation,
        /// transform the point from model space to viewport.
        /// </summary>
        public static Point3D Object2Viewport(Point3D p, Matrix4 modelMatrix, Matrix4 projMatrix, Viewport vp)
        {
            Point4D EyePos = modelMatrix * new Point4D(p, 1f);
            Point4D ProjPoint = projMatrix * EyePos;

            // A zero W would make the divide below undefined, so it throws.
            if (ProjPoint.W == 0.0)
            {
                throw new DivideByZeroException("ProjPoint.W == 0");
            }
            float d = 1 / (ProjPoint.W);
            ProjPoint.X *= d;
            ProjPoint.Y *= d;
            ProjPoint.Z *= d;

            // After the divide, −1 to 1 on each axis maps across the window: X = −1 gives
            // Windows.Left, X = 1 gives Left + Width, and z goes to [0, 1].
            float x = vp.Windows.Left + (1 + ProjPoint.X) * vp.Windows.Width / 2;
            float y = vp.Windows.Top + (1 + ProjPoint.Y) * vp.Windows.Height / 2;
            float z = (1 + ProjPoint.Z) / 2;
            return new Point3D(x, y, z);
        }

        public static Matrix4 LookAtMatrix(Point3D eye, Point3D center, Point3D up)
        {
            // f points from center back to eye, so the view looks along −f; s = up × f is the
            // right axis and u = f × s the corrected up. up parallel to eye − center gives a zero
            // cross product. The last column −(axis·eye) moves the eye to the origin.
            Point3D f = (eye - center).Normalized;
            Point3D s = Point3D.Cross(up, f).Normalized;
            Point3D u = Point3D.Cross(f, s).Normalized;

            return new Matrix4()
            {
                [0, 0] = s.X,
                [0, 1] = s.Y,
                [0, 2] = s.Z,
                [0, 3] = -Point3D.Dot(s, eye),

                [1, 0] = u.X,
                [1, 1] = u.Y,
                [1, 2] = u.Z,
                [1, 3] = -Point3D.Dot(u, eye),

                [2, 0] = f.X,
                [2, 1] = f.Y,
                [2, 2] = f.Z,
                [2, 3] = -Point3D.Dot(f, eye),

                [3, 0] = 0,
                [3, 1] = 0,
                [3, 2] = 0,
                [3, 3] = 1,
            };
        }

        public static Matrix4 GimbalCameraMatrix(Point3D eye, float xAxisAngle, float yAxisAngle, float zAxisAngle)
        {
            // zAxisAngle tilts the up vector in the xy-plane: 0 gives (0, 1, 0), π/2 gives (1, 0,
            // 0).
            Point3D virtualTarget = Quaternion.Rotate(Point3D.UnitNZ, Quaternion.FromEulerAngles(xAxisAngle, yAxisAngle, 0));
            Point3D up = new Point3D((float)Math.Sin(zAxisAngle), (float)Math.Cos(zAxisAngle), 0);
            return LookAtMatrix(eye, eye + virtualTarget, up);
        }

        public static Matrix4 LeftEyeLookAtMatrix(Point3D eye, Point3D center, Point3D up, float eyeSeparation)
        {
            if (eyeSeparation <= 0)
                throw new ArgumentException("eyeSeparation must be greater 0.0");

            // e points along minus LookAtMatrix's right axis with length half the separation times
            // the sine of the angle between f and up; shifting eye and center together moves the
            // camera sideways without turning it. Separation 0.064 with perpendicular up moves
            // each eye 0.032.
            Point3D f = eye - center;
            Point3D e = Point3D.Cross(f.Normalized, up.Normalized);
            e *= .5f * eyeSeparation;
            return LookAtMatrix(eye + e, center + e, up);
        }

        public static Matrix4 RightEyeLookAtMatrix(Point3D eye, Point3D center, Point3D up, float eyeSeparation)
        {
            if (eyeSeparation <= 0)
                throw new ArgumentException("eyeSeparation must be greater 0.0");

            Point3D f = eye - center;
            Point3D e = Point3D.Cross(f.Normalized, up.Normalized);
            e *= .5f * eyeSeparation;
            return LookAtMatrix(eye - e, center - e, up);
        }

        public static Matrix4 LeftEyeLookAtMatrix(Point3D eye, Point3D center, Point3D up, float eyeSeparation, Matrix4 cameraMatrix)
        {
            // cameraMatrix is shifted by half the separation along −x here and +x for the right
            // eye.
            return LeftEyeLookAtMatrix(eye, center, up, eyeSeparation) * Matrix4.ShiftedOperation(cameraMatrix, new Point3D(-.5f * eyeSeparation, 0, 0));
        }

        public static Matrix4 RightEyeLookAtMatrix(Point3D eye, Point3D center, Point3D up, float eyeSeparation, Matrix4 cameraMatrix)
        {
            return RightEyeLookAtMatrix(eye, center, up, eyeSeparation) * Matrix4.ShiftedOperation(cameraMatrix, new Point3D(.5f * eyeSeparation, 0, 0));
        }

        public static Point3D[] ToPlane(float nearPlaneZ, IEnumerable<Point3D> points)
        {
            var list = new ArrayList();
            foreach (var p in points)
            {
                // Points at z = 0 are dropped, so the result can be shorter; others are scaled
                // about the origin, e.g. (2, 4, −8) with nearPlaneZ −2 gives (0.5, 1, −2).
                if (p.Z == 0) continue;
                var f = nearPlaneZ / p.Z;
                list.Add(Point3D.From(p.X * f, p.Y * f, nearPlaneZ));
            }
            return (Point3D[])list.ToArray(typeof(Point3D));
        }

        static public Point3D? PointToPlane(float cameraZ, float nearPlaneZ, Point3D P)
        {
            // Only depth is measured from cameraZ; x and y scale as they stand, placing the camera
            // at (0, 0, cameraZ). A point at that depth gives null.
            float _Z = P.Z - cameraZ;
            if (_Z == 0)
            {
                return null;
            }
            float _F = nearPlaneZ / _Z;
            return Point3D.From(P.X * _F, P.Y * _F, cameraZ + nearPlaneZ);
        }

        /// <summary>
        /// Lazy; points at the camera's depth are skipped.
        /// </summary>
        static public IEnumerable<Point3D> PointsToPlane(float cameraZ, float nearPlaneZ, IEnumerable<Point3D> points)
        {
            foreach (var p in points)
            {
                var _p = PointToPlane(cameraZ, nearPlaneZ, p);
                if (_p != null) yield return _p.Value;
            }
        }

        static public IEnumerable<KeyValuePair<Point3D, Point3D>> PointsToPlanePairs(float cameraZ, float nearPlaneZ, IEnumerable<Point3D> points)
        {
            foreach (var p in points)
            {
                var _p = PointToPlane(cameraZ, nearPlaneZ, p);
                if (_p != null) yield return new KeyValuePair<Point3D, Point3D>(p, _p.Value);
            }
        }
    }
}
