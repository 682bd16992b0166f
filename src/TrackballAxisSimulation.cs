/*
 * Turns a drag between two positions into a rotation: each position is normalised, lifted onto a
 * virtual ball, and the rotation from one lifted point to the other becomes the matrix. The public
 * overloads normalise pixel positions or supply radius 0.8 and scale 1.
 */
using System;
using System.Drawing;

namespace melveLia.Math3D
{
    /// <summary>
    /// Simulates the 'Track Ball' effect.
    /// </summary>
    public static class TrackballAxisSimulation
    {
        /// <summary>
        /// Generates a rotation matrix from the difference between two viewport locations.
        /// </summary>
        public static Matrix4 RotationMatrix(Point2D normOldLocation, Point2D normNewLocation, float trackballRadius)
        {
            return TrackMatrix(normOldLocation, normNewLocation, trackballRadius);
        }

        /// <summary>
        /// Generates a rotation matrix from the difference between two viewport locations.
        /// </summary>
        public static Matrix4 RotationMatrix(Point2D normOldLocation, Point2D normNewLocation)
        {
            return RotationMatrix(normOldLocation, normNewLocation, 0.8f);
        }

        public static Matrix4 TrackMatrix(PointF oldLocation, PointF newLocation, SizeF size, PointF scale, float trackballRadius)
        {
            // (2x − width)/width maps 0 to −1, the center to 0 and width to 1, then scales; y is
            // treated alike, not flipped.
            return TrackMatrix(
                new Point2D(scale.X * (2.0f * oldLocation.X - size.Width) / size.Width, scale.Y * (2.0f * oldLocation.Y - size.Height) / size.Height),
                new Point2D(scale.X * (2.0f * newLocation.X - size.Width) / size.Width, scale.Y * (2.0f * newLocation.Y - size.Height) / size.Height),
            trackballRadius);
        }

        public static Matrix4 TrackMatrix(PointF oldLocation, PointF newLocation, SizeF size, PointF scale)
        {
            return TrackMatrix(oldLocation, newLocation, size, scale, 0.8f);
        }

        public static Matrix4 TrackMatrix(PointF oldLocation, PointF newLocation, Size size)
        {
            return TrackMatrix(oldLocation, newLocation, size, new PointF(1, 1));
        }

        private static Matrix4 TrackMatrix(Point2D normOldLocation, Point2D normNewLocation, float trackballRadius)
        {
            // Equal positions return identity, avoiding a zero axis. The angle is
            // 2·asin(chord/2r), with the ratio capped at 1 for Asin.
            if (normOldLocation != normNewLocation)
            {
                Point3D v0 = new Point3D(normOldLocation, Projektion2Sphere(normOldLocation, trackballRadius));
                Point3D v1 = new Point3D(normNewLocation, Projektion2Sphere(normNewLocation, trackballRadius));

                Point3D n = Point3D.Cross(v1, v0);
                float l = Point3D.Distance(v1, v0) / (2 * trackballRadius);
                return Matrix4.RotationMatrix((float)(2 * Math.Asin(Math.Min(1, l))), n);
            }
            return Matrix4.Identity;
        }

        private static float Projektion2Sphere(Point2D normLocation, float trackballRadius)
        {
            double d = Math.Sqrt(normLocation.X * normLocation.X + normLocation.Y * normLocation.Y);
            double z;
            // Within r/√2 the point lies on the sphere of radius r, beyond it on z = r²/(2d); both
            // give r/√2 at d = r/√2, about 0.566 for r = 0.8.
            if (d < trackballRadius * System.Math.Sqrt(.5))
            {
                z = Math.Sqrt(trackballRadius * trackballRadius - d * d);
            }
            else
            {
                double t = trackballRadius / System.Math.Sqrt(2.0);
                z = t * t / d;
            }
            return (float)z;
        }
    }
}
