/*
 * Models a sensor whose rows are exposed at different times while the scene moves: for each point
 * it finds the time, taken as the fraction of the way from the plane's top to its bottom, at which
 * the moving point lands on that same row. Motion is a function from time to matrix, built by
 * RollingShutterMatrixAtTime from a rotation, translation and anchor. The core overload evaluates
 * it, projects onto the plane z = sensorPlaneZ and converts the projected y back to a time until
 * the value settles; the other overloads convert their inputs and call it per point.
 */
using System;

namespace melveLia.Math3D
{
	public static class CmosSensor
	{
        /// <summary>
        /// Result for one point: LineLatency is the settled time, Valid tells whether it lies in
        /// [0, 1], and VelocityMatrix is the motion at that time without worldToSensorMatrix.
        /// </summary>
        public class RsDistortion
        {
            public bool Valid;

            public Point3D WorldPoint;

            public Point3D VirtualWorldPoint;

            public Point3D SensorPoint;

            public float LineLatency;

            public Matrix4 VelocityMatrix;
        }

		/// <summary>
		/// Time0 and M0 stay 0 and null unless set; Time0 offsets the weight and M0 is appended
		/// after the motion.
		/// </summary>
		public class RollingShutterMatrixAtTime
        {
			public Point3D VelocityTranslation;

			public Quaternion VelocityRotation;

			public Point3D VelocityAnchor;

            public float SensorSpeed;

			public float Time0;

			public Matrix4 M0;

            public RollingShutterMatrixAtTime(Point3D velocityTranslation, Quaternion velocityRotation, Point3D velocityAnchor, float sensorSpeed = 1f)
            {
				VelocityTranslation = velocityTranslation;
                VelocityRotation = velocityRotation;
                VelocityAnchor = velocityAnchor;
                SensorSpeed = sensorSpeed;
            }

            public Matrix4 MatrixAtTime(float time)
            {
                Matrix4 velocityMatrix = Matrix4.Identity;
                // Input time is clamped to [0, 1], divided by SensorSpeed and clamped again:
                // SensorSpeed 0.5 turns 0.3 into 0.6 and 0.8 into 1.6, then 1, so the full motion
                // is reached halfway down. With |SensorSpeed| ≤ 0.001 the weight is Time0 alone.
                if (time < 0)
                {
                    time = 0;
                }
                if (time > 1)
                {
                    time = 1;
                }
                float time2 = Time0;
                if (Math.Abs(SensorSpeed) > 0.001f)
                {
                    time2 += Math.Max(0, Math.Min(1, (time / SensorSpeed)));
                }
                velocityMatrix = Quaternion.Slerp(Quaternion.Identity, VelocityRotation, time2).ToRotationMatrix4();
                velocityMatrix.Translate(VelocityTranslation * time2, Matrix4Order.Append);

                // Prepending +anchor and appending −anchor, T(A)·V·T(−A), makes the motion act
                // about VelocityAnchor rather than the origin.
                velocityMatrix.Translate(VelocityAnchor, Matrix4Order.Prepend);
				velocityMatrix.Translate(-VelocityAnchor, Matrix4Order.Append);

                if (M0 != null)
                {
                    velocityMatrix.Multiply(M0, Matrix4Order.Append);
                }

                return velocityMatrix;
			}
		}

        public delegate Matrix4 MatrixAtTime(float time);

        /// <summary>
        /// One step of the core iteration for a chosen time: fills rsd and returns the fraction at
        /// which the moved point lands. time/sensorSpeed is not clamped here, and time 0 means no
        /// motion.
        /// </summary>
        public static float RollingShutterModelDistortionTimeAtTime(RsDistortion rsd, float time, Matrix4 modelToWorldMatrix, Matrix4 worldToSensorMatrix, float sensorPlaneZ, float sensorPlaneTop, float sensorPlaneBottom, float sensorSpeed, Point3D modelPoint, Point3D velocityTranslation, Quaternion velocityRotation, Point3D velocityAnchor)
        {
            if (modelToWorldMatrix != null)
            {
                rsd.WorldPoint = modelToWorldMatrix * modelPoint;
            }
            else
            {
                rsd.WorldPoint = modelPoint;
            }

            Matrix4 velocityMatrix;
            if (time == 0)
            {
                velocityMatrix = Matrix4.Identity;
            }
            else
            {
                float timeWeight = time / sensorSpeed;
                velocityMatrix = Quaternion.Slerp(Quaternion.Identity, velocityRotation, timeWeight).ToRotationMatrix4();
                velocityMatrix.Translate(velocityTranslation * timeWeight, Matrix4Order.Append);
                velocityMatrix.Translate(velocityAnchor, Matrix4Order.Prepend);
                velocityMatrix.Translate(-velocityAnchor, Matrix4Order.Append);
            }

            if (worldToSensorMatrix != null)
            {
                velocityMatrix.Multiply(worldToSensorMatrix, Matrix4Order.Append);
            }

            rsd.VirtualWorldPoint = velocityMatrix * rsd.WorldPoint;
            rsd.SensorPoint = rsd.VirtualWorldPoint * (sensorPlaneZ / rsd.VirtualWorldPoint.Z);

            // 0 at sensorPlaneTop, 1 at sensorPlaneBottom. With z = −2, top −1, bottom 1, the
            // point (1, 0.5, −4) scales by 0.5 to (0.5, 0.25, −2) and gives (0.25 + 1)/2 = 0.625.
            return (rsd.SensorPoint.Y - sensorPlaneTop) / (sensorPlaneBottom - sensorPlaneTop);
        }

        public static RsDistortion RollingShutterModelDistortion(Matrix4 modelToWorldMatrix, Matrix4 worldToSensorMatrix, float sensorPlaneZ, float sensorPlaneTop, float sensorPlaneBottom, float sensorSpeed, Point3D modelPoint, Point3D velocityTranslation, Quaternion velocityRotation, Point3D velocityAnchor)
        {
            return RollingShutterModelDistortion(new MatrixAtTime(new RollingShutterMatrixAtTime(velocityTranslation, velocityRotation, velocityAnchor, sensorSpeed).MatrixAtTime), modelToWorldMatrix, worldToSensorMatrix, sensorPlaneZ, sensorPlaneTop, sensorPlaneBottom, modelPoint);
        }

        /// <summary>
        /// Fixed-point iteration on time starting at 0: each step projects the point under the
        /// motion at the current time and takes the resulting fraction as the next time.
        /// </summary>
        public static RsDistortion RollingShutterModelDistortion(MatrixAtTime matrixAtTime, Matrix4 modelToWorldMatrix, Matrix4 worldToSensorMatrix, float sensorPlaneZ, float sensorPlaneTop, float sensorPlaneBottom, Point3D modelPoint)
        {
            RsDistortion rsd = new RsDistortion();
            float time = 0;

            if (modelToWorldMatrix != null)
            {
                rsd.WorldPoint = modelToWorldMatrix * modelPoint;
            }
            else
            {
                rsd.WorldPoint = modelPoint;
            }

            int i = 0;
            
            while (true)
            {
                // Multiply changes workMat in place, so the clone keeps the delegate's matrix free
                // of worldToSensorMatrix.
                var workMat = matrixAtTime(time).Clone();
                if (worldToSensorMatrix != null)
                {
                    workMat.Multiply(worldToSensorMatrix, Matrix4Order.Append);
                }
                Point3D projValue = workMat * rsd.WorldPoint;
                projValue *= (sensorPlaneZ / projValue.Z);
                float newTime = (projValue.Y - sensorPlaneTop) / (sensorPlaneBottom - sensorPlaneTop);

                // Stops once time moves by at most 1e−7. The first three steps jump straight to
                // newTime; later ones go 60% of the way, so time 0.4 and newTime 0.5 give 0.46.
                if (Math.Abs(time - newTime) <= 0.0000001f)
                {
                    break;
                }
                time = (i < 3 ? newTime : (time + (newTime - time) * 0.6f));

                // After 100 steps the last time is used without convergence.
                if (++i >= 100)
                {
                    break;
                }
            }
            // vm is cloned before Multiply so rsd.VelocityMatrix keeps only the motion.
            rsd.VelocityMatrix = matrixAtTime(time);
            var vm = rsd.VelocityMatrix;
            if (worldToSensorMatrix != null)
            {
				vm = vm.Clone();
                vm.Multiply(worldToSensorMatrix, Matrix4Order.Append);
            }
            rsd.VirtualWorldPoint = vm * rsd.WorldPoint;
            rsd.SensorPoint = rsd.VirtualWorldPoint * (sensorPlaneZ / rsd.VirtualWorldPoint.Z);
            rsd.LineLatency = time;

            // Times outside [0, 1] mean the point lands outside the span from sensorPlaneTop to
            // sensorPlaneBottom.
            rsd.Valid = (rsd.LineLatency >= 0f && rsd.LineLatency <= 1f);

            return rsd;
        }

        public static RsDistortion[] RollingShutterModelDistortion(Matrix4 modelToWorldMatrix, Matrix4 worldToSensorMatrix, float sensorPlaneZ, float sensorPlaneTop, float sensorPlaneBottom, float sensorSpeed, Point3D[] modelPoint, Point3D velocityTranslation, Quaternion velocityRotation, Point3D velocityAnchor)
        {
            // Points are solved independently, last to first, each stored at its own index.
            RsDistortion[] output = new RsDistortion[modelPoint.Length];
            int i = modelPoint.Length;
            while (--i >= 0)
            {
                output[i] = RollingShutterModelDistortion(modelToWorldMatrix, worldToSensorMatrix, sensorPlaneZ, sensorPlaneTop, sensorPlaneBottom, sensorSpeed, modelPoint[i], velocityTranslation, velocityRotation, velocityAnchor);
            }

            return output;
        }

        public static RsDistortion[] RollingShutterModelDistortion(Matrix4 modelToWorldMatrix, Matrix4 worldToSensorMatrix, float sensorPlaneZ, float sensorPlaneTop, float sensorPlaneBottom, float sensorSpeed, Point3D[] modelPoint, Matrix4 velocityMatrix, Point3D velocityAnchor)
        {
            return RollingShutterModelDistortion(modelToWorldMatrix, worldToSensorMatrix, sensorPlaneZ, sensorPlaneTop, sensorPlaneBottom, sensorSpeed, modelPoint, velocityMatrix.T3D, Quaternion.FromRotationMatrix(velocityMatrix), velocityAnchor);
        }

        public static RsDistortion[] RollingShutterModelDistortion(Matrix4 modelToWorldMatrix, Matrix4 worldToSensorMatrix, Frustum frustum, float sensorSpeed, Point3D[] modelPoint, Matrix4 velocityMatrix, Point3D velocityAnchor)
        {
            // The negated frustum near value becomes the plane z, and the negated top and bottom
            // become the row limits.
            return RollingShutterModelDistortion(modelToWorldMatrix, worldToSensorMatrix, -frustum.Near, -frustum.Top, -frustum.Bottom, sensorSpeed, modelPoint, velocityMatrix.T3D, Quaternion.FromRotationMatrix(velocityMatrix), velocityAnchor);
        }

        public class SensorMetric
        {
            public float Z = -2, Top = -1, Bottom = +1;
        }
	}
}
