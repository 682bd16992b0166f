using System;
using System.Diagnostics;  // for DebuggerDisplay

namespace melveLia.Math3D
{
    /// <summary>
    /// A quaternion with float components.
    /// 
    /// Use quaternions to represent rotation, which consists of an angle and an axis.
    /// When representing axis-angle rotation, imagine your fingers denoting a twist
    /// around a tube, with your right thumb parallel to the center line of the tube.
    /// Your thumb denotes the 4th dimension of the quaternion, and your fingers
    /// denote the 3-d (Imaginary) axis that holds the other 3 dimensions of the quaternion.
    /// The angle of rotation is represented by the distance (angle) you’ve twisted around the tube,
    /// and the axis of rotation (Point3D) is represented by the parallel thumb.
    /// 
    /// The imaginary part of the quaternion (axis of rotation) has three orthonogal
    /// dimensions, but it is often convenient (and sensible) to consider these
    /// dimensions in terms of rotation about consistent orthonormal axes (X, Y, Z)
    /// instead - this is why you will see references to pitch, yaw, and roll in the class
    /// </summary>
    [DebuggerDisplay("W={W:0.000} X={X} Y={Y} Z={Z} Pitch={PitchInDeg}° Yaw={YawInDeg}° Roll={RollInDeg}° Angle={AngleInDeg}° Axis={Axis}")]
    public struct Quaternion
    {
        #region Fields ////////////////////////////////////////////////////////////////////////////

        /// <summary>
        /// Threshold on X*Y + Z*W, where roll = asin(2 * test). At 0.5 the asin argument reaches 1,
        /// which is a roll of ±90°. There yaw and pitch can no longer be told apart, so the Euler
        /// code takes a separate branch. Example: a pure roll r gives Z*W = sin(r)/2, so r = 90°
        /// gives 0.5, which float rounding may leave at 0.49999994; the threshold lies just below
        /// 0.5, so that a roll within about 2.6° of ±90° falls in the singular band.
        /// </summary>
        private const float Singularity = 0.499f;

        /// <summary>
        /// Representation of the real (angular) part.
        /// </summary>
        public float W;

        /// <summary>
        /// First component of the imaginary (axis) part.
        /// </summary>
        public float X;

        /// <summary>
        /// Second component of the imaginary (axis) part.
        /// </summary>
        public float Y;

        /// <summary>
        /// Third component of the imaginary (axis) part.
        /// </summary>
        public float Z;

        #endregion

        #region Statics ///////////////////////////////////////////////////////////////////////////

        /// <summary>
        /// Predefined Quaternion with all components set to zero.
        /// </summary>
        public static readonly Quaternion Zero = new Quaternion(0);

        /// <summary>
        /// Predefined Quaternion representing an Identity transform, whose
        /// transform has zero rotation and is the multiplicitive identity.
        /// </summary>
        public static readonly Quaternion Identity = new Quaternion(1, 0, 0, 0);

        #endregion

        #region Constructors //////////////////////////////////////////////////////////////////////

        /// <summary>
        /// Initializes a new instance of the Quaternion struct.
        /// </summary>
        /// <param name="v">The value that will initialize every component of the quaternion.</param>
        public Quaternion(int v) : this()
        {
            // The int is widened to float, so all four components hold the same value. Zero is
            // built with this constructor.
            W = X = Y = Z = v;
        }

        /// <summary>
        /// Creates a quaternion from four scalars.
        /// </summary>
        /// <param name="w">The real (scalar) component</param>
        /// <param name="x">The first component of the axial part</param>
        /// <param name="y">The second component of the axial part</param>
        /// <param name="z">The third component of the axial part</param>
        /// <remarks>
        /// Requires normalized inputs, but this is not explicitly checked.
        /// If abs(<i>w</i>,<i>x</i>,<i>y</i>,<i>z</i>) is greater than one, this may
        /// yield unexpected results.
        /// </remarks>
        public Quaternion(float w, float x, float y, float z)
        {
            W = w;
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>
        /// Creates a quaternion from a point. This constructor is mainly for
        /// type conversion conveniences.
        /// </summary>
        /// <param name="v">point representing the axial part</param>
        /// <remarks>new quaternion is [0, <b>v.X</b>, <b>v.Y</b>, <b>v.Z</b>]</remarks>
        public Quaternion(Point3D v)
            : this()
        {
            // W = 0 makes a pure quaternion, so a point can be fed to Rotate(Quaternion,
            // Quaternion) as rotation * p * conjugate.
            W = 0;
            X = v.X;
            Y = v.Y;
            Z = v.Z;
        }

        #endregion

        #region Properties ////////////////////////////////////////////////////////////////////////

        /// <summary>
        /// Predicate to indicate if this quaternion is normalized.
        /// </summary>
        public bool IsNormalized
        {
            // Norm is the squared length, but for values near 1 the squared and plain lengths
            // differ by about a factor of two, so the 1e-6 band still works as a unit-length test.
            get { return Math.Abs((Norm - 1.0f)) < 1e-06f; }
        }

        /// <summary>
        /// The length of this quaternion.
        /// </summary>
        public float Length
        {
            get { return (float)Math.Sqrt(X * X + Y * Y + Z * Z + W * W); }
        }

        /// <summary>
        /// The quaternion norm squared
        /// </summary>
        public float Norm
        {
            get { return X * X + Y * Y + Z * Z + W * W; }
        }

        /// <summary>
        /// The reciprocal of the quaternion length.
        /// </summary>
        public float ReciprocalLength
        {
            get
            {
                float n = this.Length; 
                // A zero-length quaternion yields 0 instead of infinity, so normalizing Zero gives
                // Zero rather than NaN components.
                return n != 0.0f ? 1.0f / n : 0.0f;
            }
        }

        /// <summary>
        /// Quaternion with normalized axial component
        /// </summary>
        public Quaternion Normalized
        {
            get
            {
                float p = this.ReciprocalLength;
                return new Quaternion(W * p, X * p, Y * p, Z * p);
            }
        }

        /// <summary>
        /// Conjugate of this quaternion.
        /// </summary>
        public Quaternion Conjugate
        {
            get
            {
                return new Quaternion(W, -X, -Y, -Z);
            }
        }

        /// <summary>
        /// Return, as a Point3D, the X axis of the frame that this quaternion defines.
        /// </summary>
        /// <remarks>
        /// Faster than full conversion to Rotation Matrix
        /// </remarks>
        public Point3D XAxis
        {
            get
            {
                // These values are the first column of the matrix built by ToRotationMatrix4,
                // computed without the other six entries. For Identity this gives (1, 0, 0). The
                // result is only a unit vector when the quaternion is normalized.
                float fTy = 2F * Y;
                float fTz = 2F * Z;
                float fTwy = fTy * W;
                float fTwz = fTz * W;
                float fTxy = fTy * X;
                float fTxz = fTz * X;
                float fTyy = fTy * Y;
                float fTzz = fTz * Z;

                return new Point3D(1-(fTyy+fTzz), fTxy+fTwz, fTxz-fTwy);
            }
        }

        /// <summary>
        /// Return, as a Point3D, the Y axis of the frame that this quaternion defines.
        /// </summary>
        /// <remarks>
        /// Faster than full conversion to Rotation Matrix
        /// </remarks>
        public Point3D YAxis
        {
            get
            {
                // These values are the second column of ToRotationMatrix4. For Identity this gives
                // (0, 1, 0).
                float fTx = 2F * X;
                float fTy = 2F * Y;
                float fTz = 2F * Z;
                float fTwx = fTx * W;
                float fTwz = fTz * W;
                float fTxx = fTx * X;
                float fTxy = fTy * X;
                float fTyz = fTz * Y;
                float fTzz = fTz * Z;

                return new Point3D(fTxy-fTwz, 1-(fTxx+fTzz), fTyz+fTwx);
            }
        }

        /// <summary>
        /// Return, as a Point3D, the Z axis of the frame that this quaternion defines.
        /// </summary>
        /// <remarks>
        /// Faster than full conversion to Rotation Matrix
        /// </remarks>
        public Point3D ZAxis
        {
            get
            {
                // These values are the third column of ToRotationMatrix4. For Identity this gives
                // (0, 0, 1).
                float fTx = 2F * X;
                float fTy = 2F * Y;
                float fTz = 2F * Z;
                float fTwy = fTy * W;
                float fTwx = fTx * W;
                float fTxx = fTx * X;
                float fTxz = fTz * X;
                float fTyy = fTy * Y;
                float fTyz = fTz * Y;

                return new Point3D(fTxz+fTwy, fTyz-fTwx, 1-(fTxx+fTyy));
            } 
        }

        /// <summary>
        /// Gets or sets the pitch angle, in radians, defined from this quaternion.
        /// </summary>
        public float Pitch
        {
            get
            {
                // Inside the singular band the pitch cannot be separated from the yaw, so 0 is
                // reported and the whole twist is given to Yaw. This matches GetEulerAngles.
                float checkSingularity = X * Y + Z * W;
                if (Math.Abs(checkSingularity) >= Singularity)
                    return 0;

                return (float)Math.Atan2(2 * X * W - 2 * Y * Z, 1 -2 * X * X - 2 * Z * Z);
            }
            set
            {
                float yaw;
                float pitch;
                float roll;
                // The setter decomposes the current rotation, replaces one angle and rebuilds it.
                // Inside the singular band the read pitch is 0, so the rebuilt rotation can differ
                // from the old one by more than the angle that was changed.
                GetEulerAngles(out pitch, out yaw, out roll);
                this = FromEulerAngles(value, yaw, roll);
            }
        }
 
        /// <summary>
        /// Gets or sets the yaw angle, in radians, defined from this quaternion.
        /// </summary>
        public float Yaw
        {
            get
            {
                float checkSingularity = X * Y + Z * W;

                // At the poles yaw takes the whole twist, 2*atan2(X, W), with its sign following
                // the pole. This matches GetEulerAngles.
                if (Math.Abs(checkSingularity) >= Singularity)
                    return (Math.Sign(checkSingularity) * 2) * (float)Math.Atan2(X, W);

                return (float)Math.Atan2(2 * Y * W - 2 * X * Z, 1 - 2 * Y * Y - 2 * Z * Z);
            }
            set
            {
                float yaw;
                float pitch;
                float roll;
                // Same round trip as the Pitch setter; only yaw is replaced.
                GetEulerAngles(out pitch, out yaw, out roll);
                this = FromEulerAngles(pitch, value, roll);
            }
        }

        /// <summary>
        /// Gets or sets the roll angle, in radians, defined from this quaternion.
        /// </summary>
        public float Roll
        {
            get
            {
                float checkSingularity = X * Y + Z * W;
                // At the poles roll is clamped to exactly ±PI/2, because 2 * test may exceed 1 and
                // asin would return NaN.
                if (Math.Abs(checkSingularity) >= Singularity)
                    return Math.Sign(checkSingularity) * (float)Math.PI / 2.0f;

                return (float)Math.Asin(2 * checkSingularity);
            }
            set
            {
                float pitch;
                float yaw;
                float roll;
                // Same round trip as the Pitch setter; only roll is replaced.
                GetEulerAngles(out pitch, out yaw, out roll);
                this = FromEulerAngles(pitch, yaw, value);
            }
        }

        /// <summary>
        /// Gets or sets the pitch angle, in degrees, defined from this quaternion.
        /// </summary>
        public float PitchInDeg
        {
            get { return Rad2Deg(Pitch); }
            set { Pitch = Deg2Rad(value); }
        }

        /// <summary>
        /// Gets or sets the yaw angle, in degrees, defined from this quaternion.
        /// </summary>
        public float YawInDeg
        {
            get { return Rad2Deg(Yaw); }
            set { Yaw = Deg2Rad(value); }
        }

        /// <summary>
        /// Gets or sets the roll angle, in degrees, defined from this quaternion.
        /// </summary>
        public float RollInDeg
        {
            get { return Rad2Deg(Roll); }
            set { Roll = Deg2Rad(value); }
        }

        /// <summary>
        /// Angle of rotation represented by this quaternion
        /// </summary>
        public double Angle
        {
            get
            {
                // Acos requires W in [-1, 1]. A non-normalized quaternion with |W| > 1 yields NaN.
                // When there is no imaginary part, the angle is 0 regardless of W.
                if (X * X + Y * Y + Z * Z > 0.0f)
                    return 2.0 * Math.Acos(W);
                else
                    return 0.0;
            }
        }

        /// <summary>
        /// Angle of rotation in degrees represented by this quaternion
        /// </summary>
        public double AngleInDeg
        {
            get { return Rad2Deg(Angle); }
        }

        /// <summary>
        /// Axis of rotation represented by this quaternion
        /// </summary>
        public Point3D Axis
        {
            get
            {
                // The sum is taken in float and only then widened. A zero imaginary part has no
                // direction, so UnitX is returned as a placeholder axis.
                double n = X * X + Y * Y + Z * Z;
                if (n > 0.0)
                {
                    double p = 1.0 / Math.Sqrt(n);
                    return new Point3D((float)(X * p), (float)(Y * p), (float)(Z * p));
                }
                else
                    return Point3D.UnitX;
            }
        }

        #endregion

        #region Public Methods ////////////////////////////////////////////////////////////////////

        /// <summary>
        /// Compute dot product of two quaternions.
        /// </summary>
        /// <param name="a">First quaternion operant.</param>
        /// <param name="b">Second quaternion operant.</param>
        /// <returns>Dot product of two quaternions (a.W * b.W + a.X * b.X + a.Y * b.Y + a.Z * b.Z).</returns>
        public static float Dot(Quaternion a, Quaternion b)
        {
            return a.W * b.W + a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        }

        /// <summary>
        /// Create a normalized quaternion.
        /// </summary>
        /// <param name="a">quaternion to normalize.</param>
        /// <returns>quaternion with normalized components.</returns>
        public static Quaternion Normalize(Quaternion a)
        {
            float num = a.ReciprocalLength;
            return new Quaternion(a.W * num, a.X * num, a.Y * num, a.Z * num);
        }
        /// <summary>
        /// Interpolate between two quaternions using spherical linear interpolation.
        /// 
        /// Note that this method does not conform to the normal 'result = a + s * (b - a)'
        /// formula of lerps.
        /// </summary>
        /// <param name="quatA">quaternion to interpolate from at <b>t</b> = 0.</param>
        /// <param name="quatB">quaternion to interpolate to at <b>t</b> = 1.</param>
        /// <param name="scale">t-ratio.</param>
        /// <param name="useShortestPath">True to use shortest path.</param>
        /// <returns>quaternion interpolated between <b>quatA</b> and <b>quatB</b>. </returns>
        public static Quaternion Slerp(Quaternion quatA, Quaternion quatB, double scale, bool useShortestPath)
        {
            // Both inputs are assumed to be unit length. Rounding can still leave the dot product
            // just outside [-1, 1], so Acos takes it clamped instead of returning NaN.
            float cos = Dot(quatA, quatB);//cos of angle (scalar product, since normalized)
            double sinScaleAngle, sinAngle;
            double angle = Math.Acos(Math.Clamp(cos, -1f, 1f));
            // For almost-equal inputs sin(angle) is near zero and the weights below would divide
            // by it, so quatA is returned as is.
            if (Math.Abs(angle) < 0.000001)
                return quatA;
            else
            {
                sinAngle = Math.Sin(angle);
                double inverseSinAngle = 1.0 / sinAngle;
                // Standard slerp weights are sin((1-t)θ)/sinθ and sin(tθ)/sinθ. Example: θ = 90°,
                // t = 0.5 gives 0.7071 for each weight.
                sinScaleAngle = Math.Sin((1 - scale) * angle) * inverseSinAngle;

                double scaledSinAngle = Math.Sin(scale * angle) * inverseSinAngle;
                // A negative dot means the inputs lie more than 90° apart in 4D. Only this branch
                // renormalizes the result.
                if (useShortestPath && cos < 0.0f)
                {
                    sinScaleAngle = -sinScaleAngle;
                    Quaternion tmp = (float)sinScaleAngle * quatA + (float)scaledSinAngle * quatB;
                    tmp.Normalizing();
                    return tmp;
                }
                return (float)sinScaleAngle * quatA + (float)scaledSinAngle * quatB;
            }
        }

        public static Quaternion Slerp(Quaternion quatA, Quaternion quatB, double scale)
        {
            return Slerp(quatA, quatB, scale, false);
        }

        /// <summary>
        /// Interpolate between two quaternions using normalized linear interpolation.
        /// 
        /// Note that this method does not conform to the normal 'result = a + s * (b - a)'
        /// formula of lerps.
        /// </summary>
        /// <param name="a">quaternion to interpolate from at s = 0.</param>
        /// <param name="b">quaternion to interpolate to at s = 1.</param>
        /// <param name="scale">t-ratio.</param>
        /// <param name="shortestPath">True to use shortest path.</param>
        /// <returns>quaternion interpolated between a and b.</returns>
        public static Quaternion NLerp(Quaternion a, Quaternion b, float scale, bool shortestPath)
        {
            Quaternion result;
            // With shortestPath set and a negative dot, b is negated. -b describes the same
            // rotation but lies on the nearer side of the 4D sphere. The bitwise & evaluates both
            // operands, which is harmless here.
            if ((Dot(a, b) < 0f) & shortestPath)
            {
                result = a + scale * (-b - a);
            }
            else
            {
                result = a + scale * (b - a);
            }
            // The linear blend shrinks toward the origin between the ends, so it is rescaled to
            // unit length. Example: blending (1,0,0,0) and (0,1,0,0) at 0.5 gives length 0.707
            // before normalizing.
            result.Normalizing();
            return result;
        }

        public static Quaternion NLerp(Quaternion a, Quaternion b, float scale)
        {
            return NLerp(a, b, scale, false);
        }


        /// <summary>
        /// Creates a quaternion from an axis of rotation and an angle about that axis.
        /// </summary>
        /// <param name="axis">axis of rotation.</param>
        /// <param name="angle">angle of rotation (in radians).</param>
        /// <returns>quaternion representing axis of rotation and angle of rotation.</returns>
        public static Quaternion FromAxisAngle(Point3D axis, double angle)
        {
            // The quaternion stores half the rotation angle. Example: 90° about Z gives W = cos
            // 45° = 0.707 and Z = sin 45° = 0.707. The axis is not normalized here, so a non-unit
            // axis gives a non-unit quaternion.
            double halfAngle = 0.5 * angle;

            double sin = Math.Sin(halfAngle);
            return new Quaternion((float)Math.Cos(halfAngle), (float)(sin * axis.X),
                                (float)(sin * axis.Y), (float)(sin * axis.Z));
        }

        public static Quaternion FromAxisAngleInDeg(Point3D axis, double angleDeg)
        {
            return FromAxisAngle(axis, Deg2Rad(angleDeg));
        }

        /// <summary>
        /// Creates a quaternion from 3 euler angles
        /// </summary>
        /// <param name="pitch">pitch angle, in radians</param>
        /// <param name="yaw">yaw angle, in radians</param>
        /// <param name="roll">roll angle, in radians</param>
        /// <returns>quaternion representing the pitch, yaw and roll.</returns>
        /// <remarks>
        /// heading is yaw, attitude is roll, and bank is pitch
        /// </remarks>
        public static Quaternion FromEulerAngles(float pitch, float yaw, float roll)
        {
            // A yaw alone gives (cos, 0, sin, 0), which is a rotation about Y. A pitch alone
            // rotates about X, and a roll alone about Z.
            float cy = (float)Math.Cos(yaw / 2.0f);
            float sy = (float)Math.Sin(yaw / 2.0f);
            float cz = (float)Math.Cos(roll / 2.0f);
            float sz = (float)Math.Sin(roll / 2.0f);
            float cx = (float)Math.Cos(pitch / 2.0f);
            float sx = (float)Math.Sin(pitch / 2.0f);

            // These product terms fix the composition order of the three rotations. GetEulerAngles
            // inverts this same order, so both must be changed together.
            float w = cy * cz * cx - sy * sz * sx;
            float x = sy * sz * cx + cy * cz * sx;
            float y = sy * cz * cx + cy * sz * sx;
            float z = cy * sz * cx - sy * cz * sx;
            
            return new Quaternion(w, x, y, z);
        }

        /// <summary>
        /// Creates a quaternion from 3 euler angles
        /// </summary>
        /// <param name="angles">Euler representation of rotation, as Point3D (where: X=pitch, Y=yaw, Z=roll)</param>
        /// <returns>quaternion representing the pitch, yaw and roll.</returns>
        public static Quaternion FromEulerAngles(Point3D angles)
        {
            return FromEulerAngles(angles.X, angles.Y, angles.Z);
        }

        /// <summary>
        /// Creates a quaternion from 3 euler angles
        /// </summary>
        /// <param name="pitch">pitch angle, in degrees</param>
        /// <param name="yaw">yaw angle, in degrees</param>
        /// <param name="roll">roll angle, in degrees</param>
        /// <returns>quaternion representing the pitch, yaw and roll.</returns>
        /// <remarks>
        /// heading is yaw, attitude is roll, and bank is pitch
        /// </remarks>
        public static Quaternion FromEulerAnglesInDeg(float pitch, float yaw, float roll)
        {
            return FromEulerAngles(Deg2Rad(pitch), Deg2Rad(yaw), Deg2Rad(roll));
        }

        /// <summary>
        /// Creates a quaternion from Rodrigues rotation vector
        /// </summary>
        /// <param name="r">Rodrigues object, that stores rotation as a rotation vector</param>
        /// <returns>quaternion representing the raw rotation</returns>
        public static Quaternion FromRodrigues(Rodrigues r)
        {
            Point3D axis;
            float angle;
            // The rotation vector is split into axis and angle and rebuilt with FromAxisAngle. The
            // angle is in radians.
            r.GetAxisAngle(out axis, out angle);
            return FromAxisAngle(axis, angle);
        }

        /// <summary>
        /// Create a quaternion from axis vectors.
        /// </summary>
        /// <param name="xAxis">X axis vector.</param>
        /// <param name="yAxis">Y axis vector.</param>
        /// <param name="zAxis">Z axis vector.</param>
        /// <returns>quaternion representing the axis vectors.</returns>
        public static Quaternion FromAxes(Point3D xAxis, Point3D yAxis, Point3D zAxis)
        {
            Matrix4 m = new Matrix4();
            // Each axis vector becomes a column, matching the column layout that ToRotationMatrix4
            // and ToAxes use. Only the upper 3x3 block is read.
            m[0, 0] = xAxis.X;
            m[1, 0] = xAxis.Y;
            m[2, 0] = xAxis.Z;
            m[0, 1] = yAxis.X;
            m[1, 1] = yAxis.Y;
            m[2, 1] = yAxis.Z;
            m[0, 2] = zAxis.X;
            m[1, 2] = zAxis.Y;
            m[2, 2] = zAxis.Z;
            return FromRotationMatrix(m);
        }

        /// <summary>
        /// Create a quaternion from a rotation matrix
        /// </summary>
        /// <param name="matrix">4x4 matrix representing a rotation.</param>
        /// <returns>quaternion representing the rotation matrix.</returns>
        public static Quaternion FromRotationMatrix(Matrix4 matrix)
        {

            // The trace of a rotation matrix equals 4W² - 1. A positive trace means |W| > 0.5, so
            // W can be taken directly without losing precision. Example: Identity has trace 3,
            // scale = sqrt(4) = 2, W = 1, and X, Y and Z are 0.
            double s = matrix[0, 0] + matrix[1, 1] + matrix[2, 2];

            float w, x, y, z;
            double scale = 0.0;
            if (s > 0.0)
            {
                scale = Math.Sqrt(s + 1);
                double t = 0.5 * scale; // positive value

                scale = 0.5 / scale;
                x = (float)((matrix[2, 1] - matrix[1, 2]) * scale);
                y = (float)((matrix[0, 2] - matrix[2, 0]) * scale);
                z = (float)((matrix[1, 0] - matrix[0, 1]) * scale);
                w = (float)t;
            }
            else
            {
                // When the trace is not positive, the largest diagonal entry is used instead. This
                // keeps the square root and the divisor away from zero.
                Quaternion quat = new Quaternion();

                // diagonal is negative
                int i = 0;

                if (matrix[1, 1] > matrix[0, 0])
                {
                    i = 1;
                }

                if (matrix[2, 2] > matrix[i, i])
                {
                    i = 2;
                }

                // NextIndex cycles 0→1→2→0, so for i = 2 it gives j = 0 and k = 1. This keeps the
                // cyclic order that the off-diagonal differences depend on.
                int j = NextIndex[i];
                int k = NextIndex[j];

                // Example: a 180° turn about X has diagonal (1, -1, -1) and trace -1. Then i = 0,
                // sqrt(1 + 1 + 1 + 1) = 2, X = 1 and W = 0.
                scale = (float)Math.Sqrt(matrix[i, i] - matrix[j, j] - matrix[k, k] + 1);
                quat[i] = (float)(0.5 * scale);
                scale = (float)(0.5 / scale);

                quat.W = (float)((matrix[k, j] - matrix[j, k]) * scale);
                quat[j] = (float)((matrix[j, i] + matrix[i, j]) * scale);
                quat[k] = (float)((matrix[k, i] + matrix[i, k]) * scale);
                return quat;
            }
            return new Quaternion(w, x, y, z);
        }

        /// <summary>
        /// Spherical quadratic interpolation between two quaternions.
        /// </summary>
        /// <param name="p">Starting quaternion to interpolate from at t=0.</param>
        /// <param name="a">Starting control point quaternion.</param>
        /// <param name="b">Ending control point quaternion.</param>
        /// <param name="q">Ending quaternion to interpolate to at t=1.</param>
        /// <param name="scale">Ratio.</param>
        /// <param name="useShortestPath">True to use shortest path in interpolation.</param>
        /// <returns>Interpolated quaternion from quaternions <b>p</b> to <b>q</b> with control points <b>a</b> and <b>b</b>.</returns>
        /// <remarks>
        /// http://graphics.stanford.edu/courses/cs348a-17-winter/Papers/quaternion.pdf
        /// </remarks>
        public static Quaternion Squad(Quaternion p, Quaternion a, Quaternion b, Quaternion q, double scale, bool useShortestPath)
        {
            // This weight is 0 at both ends and peaks at 0.5 when scale = 0.5. As a result, the
            // output equals p at scale 0 and q at scale 1 whatever the control points are.
            double weight = 2.0 * scale * (1.0 - scale);
            Quaternion slerp1 = Slerp(p, q, scale, useShortestPath);
            Quaternion slerp2 = Slerp(a, b, scale);
            return Slerp(slerp1, slerp2, weight);
        }

        public static Quaternion Squad(Quaternion p, Quaternion a, Quaternion b, Quaternion q, double scale)
        {
            return Squad(p, a, b, q, scale, false);
        }

        /// <summary>
        /// Rotates point by the quaternion rotation.
        /// </summary>
        /// <param name="point">Point to rotate.</param>
        /// <param name="rotation">Rotation to use in rotation.</param>
        /// <returns>Rotated quaternion.</returns>
        public static Quaternion Rotate(Quaternion point, Quaternion rotation)
        {
            // This is the sandwich product. The conjugate stands in for the inverse, so the
            // rotation must be unit length, and the point should be a pure quaternion with W = 0.
            return rotation * point * rotation.Conjugate;
        }

        /// <summary>
        /// Rotates the vector with this quaternion.
        /// </summary>
        /// <param name="vector">3-d vector on which to operate.</param>
        /// <param name="rotation">quaternion holding rotation.</param>
        /// <returns>Point3D representing rotation of vector by rotation.</returns>
        public static Point3D Rotate(Point3D vector, Quaternion rotation)
        {
            return rotation * vector;
        }


        /// <summary>
        /// Normalize this quaternion.
        /// </summary>
        public void Normalizing()
        {
            // Scales by the reciprocal length, which is 0 for a zero quaternion. A zero quaternion
            // therefore stays zero.
            float length = ReciprocalLength;
            W *= length;
            X *= length;
            Y *= length;
            Z *= length;
        }

        /// <summary>
        /// Invert this quaternion.
        /// </summary>
        /// <returns></returns>
        /// <remarks>If the quaternion is zero, returns 0</remarks>
        public Quaternion Inverse()
        {
            // Dividing the conjugate by the squared norm gives the true inverse. For unit
            // quaternions the result equals Conjugate.
            float norm = Norm;
            if (norm > 0.0)
            {
                float len = 1.0f / norm;
                return new Quaternion(W * len, -X * len, -Y * len, -Z * len);
            }
            else
            {
                return Zero;
            }
        }

        /// <summary>
        /// Gets this quaternion as euler angles (roll, pitch, yaw)
        /// </summary>
        /// <param name="pitch">Angle about the axis perpendicular to the screen.  For this, the world Z axis, this would
        /// be words an animal is facing is pitching its head up or down. The range of this value is -PI to PI.</param>
        /// <param name="yaw">Angle about the axis horizontal to the screen.  For this, the world Y axis.  Analogous to
        /// turning ones head left or right. The range of this value is -PI to PI.</param>
        /// <param name="roll">Angle about the axis horizontal to the screen. For this, the world X axis. Analogous to a
        /// ball rolling around the horizontal axis on the the screen. The range of the value is -PI/2 to PI/2.</param>
        /// <remarks>
        /// these are mathed correctly with respect to world and this quaternion
        /// </remarks>
        public void GetEulerAngles(out float pitch, out float yaw, out float roll)
        {
            float HALF_PI = (float)Math.PI / 2.0f;
            // Each branch has to match FromEulerAngles. The extraction assumes a unit quaternion.
            float test = X * Y + Z * W;

            // Given the way this implementation actually goes about extractng Euler angles,
            // singularities exist as Pi/2 and -Pi/2 for Roll, regardless of Yaw and Pitch.
            if (test >= Singularity)
            {
                // singularity at north pole
                yaw = 2.0f * (float)Math.Atan2(X, W);
                // At the poles roll is ±90°, and yaw and pitch act about the same axis. The whole
                // twist is therefore given to yaw and pitch is set to 0.
                roll = HALF_PI;
                pitch = 0;
            }
            else if (test <= -Singularity)
            {
                // singularity at south pole
                yaw = -2.0f * (float)Math.Atan2(X, W);
                roll = -HALF_PI;
                pitch = 0;
            }
            else
            {
                float sqx = X * X;
                float sqy = Y * Y;
                float sqz = Z * Z;

                yaw = (float)Math.Atan2(2 * Y * W - 2 * X * Z, 1 - 2 * sqy - 2 * sqz);
                // Here |2 * test| is below 1, so asin stays defined and roll lies strictly between
                // -PI/2 and PI/2.
                roll = (float)Math.Asin(2 * test);
                pitch = (float)Math.Atan2(2 * X * W - 2 * Y * Z, 1 - 2 * sqx - 2 * sqz);
            }

            // prevent tiny numbers, set to 0
            if (Math.Abs(pitch) <= float.Epsilon)
                pitch = 0;
            // float.Epsilon is the smallest positive float, so these checks only clear zeros and
            // the tiniest denormals. For example, -0 becomes 0.
            if (Math.Abs(yaw) <= float.Epsilon)
                yaw = 0;
            if (Math.Abs(roll) <= float.Epsilon)
                roll = 0;
        }

        /// <summary>
        /// Gets this quaternion as euler angles (roll, pitch, yaw)
        /// </summary>
        /// <param name="pitch">Angle about the axis perpendicular to the screen.  For this, the world Z axis, this would
        /// be words an animal is facing is pitching its head up or down. The range of this value is -180 to 180.</param>
        /// <param name="yaw">Angle about the axis horizontal to the screen.  For this, the world Y axis.  Analogous to
        /// turning ones head left or right. The range of this value is -180 to 180.</param>
        /// <param name="roll">Angle about the axis horizontal to the screen. For this, the world X axis. Analogous to a
        /// ball rolling around the horizontal axis on the the screen. The range of the value is -90 to 90.</param>
        /// <remarks>
        /// these are mathed correctly with respect to world and this quaternion
        /// </remarks>
        public void GetEulerAnglesDeg(out float pitch, out float yaw, out float roll)
        {
            // Converts the radian result, so the singular-band handling is the same as in
            // GetEulerAngles.
            GetEulerAngles(out pitch, out yaw, out roll);
            pitch = Rad2Deg(pitch);
            yaw = Rad2Deg(yaw);
            roll = Rad2Deg(roll);
        }

        /// <summary>
        /// Gets this quaternion as euler angles (roll, pitch, yaw)
        /// </summary>
        /// <returns>Point3D of euler angles where X=pitch, Y=yaw, Z=roll, in radians</returns> 
        public Point3D ToEulerAngles()
        {
            float pitch;
            float yaw;
            float roll;
            GetEulerAngles(out pitch, out yaw, out roll);
            return new Point3D(pitch, yaw, roll);
        }

        /// <summary>
        /// Gets this quaternion as euler angles (roll, pitch, yaw), in degrees
        /// </summary>
        /// <returns>Point3D of euler angles where X=pitch, Y=yaw, Z=roll, presented in degrees</returns>
        public Point3D ToEulerAnglesDeg()
        {
            float pitch;
            float yaw;
            float roll;
            GetEulerAnglesDeg(out pitch, out yaw, out roll);
            return new Point3D(pitch, yaw, roll);
        }

        /// <summary>
        /// Gets the axis and angle
        /// </summary>
        /// <param name="axis">output for axis, reference</param>
        /// <param name="angle">output for angle, reference</param>
        public void GetAxisAngle(out Point3D axis, out float angle)
        {
            double scale = X * X + Y * Y + Z * Z;
            if (scale > 0.0f)
            {
                // As with Angle, W must lie in [-1, 1] or Acos returns NaN. A zero imaginary part
                // gives angle 0 with UnitX as the placeholder axis.
                angle = 2.0f * (float)Math.Acos(W);
                double invscale = 1.0 / Math.Sqrt(scale);
                axis = new Point3D((float)(X * invscale), (float)(Y * invscale), (float)(Z * invscale));
            }
            else
            {
                angle = 0.0f;
                axis = Point3D.UnitX;
            }
        }

        /// <summary>
        /// Get the log of this quaternion.
        /// </summary>
        /// <returns></returns>
        public Quaternion Log()
        {
            Quaternion dest = Zero;
            // For |W| ≥ 1 the quaternion is treated as the identity and its log is Zero. The W of
            // the result is always 0.
            if (Math.Abs(W) < 1.0f)
            {
                double a = Math.Acos(W);

                double sina = Math.Sin(a);
                // Near a = 0, a / sin(a) tends to 1, so the imaginary part is copied unchanged
                // instead of dividing by a tiny sine.
                if (Math.Abs(sina) >= 1e-05)
                {
                    float f = (float)(a / sina);
                    dest.X = f * X;
                    dest.Y = f * Y;
                    dest.Z = f * Z;
                }
                else
                {
                    dest.X = X;
                    dest.Y = Y;
                    dest.Z = Z;
                }
            }
            return dest;
        }

        /// <summary>
        /// Get the exp of this quaternion.
        /// </summary>
        /// <returns></returns>
        public Quaternion Exp()
        {
            // The result has W = cos|v| and a direction scaled by sin|v|/|v|. This inverts Log for
            // unit quaternions. Example: v = (π/4, 0, 0) gives (0.707, 0.707, 0, 0).
            double a = Math.Sqrt(X * X + Y * Y + Z * Z);
            double sina = Math.Sin(a);

            Quaternion dest = Zero;
            dest.W = (float)Math.Cos(a);
            // As |v| goes to 0, sin(a)/a tends to 1, so the components are copied directly. A zero
            // input gives Identity.
            if (Math.Abs(sina) >= 1e-05)
            {
                float f = (float)(sina / a);
                dest.X = f * X;
                dest.Y = f * Y;
                dest.Z = f * Z;
            }
            else
            {
                dest.X = X;
                dest.Y = Y;
                dest.Z = Z;
            }
            return dest;
        }

        /// <summary>
        /// Get the rotation matrix from this quaternion.
        /// </summary>
        /// <returns>Rotation matrix from quaternion.</returns>
        public Matrix4 ToRotationMatrix4()
        {
            Matrix4 r = new Matrix4();

            // Doubled products shared by the nine entries. The upper 3x3 block is a pure rotation
            // only for unit quaternions.
            float fTx = 2 * X;
            float fTy = 2 * Y;
            float fTz = 2 * Z;
            float fTwz = fTz * W;
            float fTwy = fTy * W;
            float fTwx = fTx * W;
            float fTxx = fTx * X;
            float fTxy = fTy * X;
            float fTxz = fTz * X;
            float fTyy = fTy * Y;
            float fTyz = fTz * Y;
            float fTzz = fTz * Z;

            r[0, 0] = 1f - (fTyy + fTzz);
            r[0, 1] = fTxy - fTwz;
            r[0, 2] = fTxz + fTwy;
            r[1, 0] = fTxy + fTwz;
            r[1, 1] = 1f - (fTxx + fTzz);
            r[1, 2] = fTyz - fTwx;
            r[2, 0] = fTxz - fTwy;
            r[2, 1] = fTyz + fTwx;
            r[2, 2] = 1f - (fTxx + fTyy);
            // The last row and column are set to those of an identity matrix, so the result
            // carries no translation.
            r[3, 0] = 0f;
            r[3, 1] = 0f;
            r[3, 2] = 0f;
            r[0, 3] = 0f;
            r[1, 3] = 0f;
            r[2, 3] = 0f;
            r[3, 3] = 1f;
            return r;
        }


        /// <summary>
        /// Get the axis-vectors from this quaternion.
        /// </summary>
        /// <param name="xAxis">X axis vector.</param>
        /// <param name="yAxis">Y axis vector.</param>
        /// <param name="zAxis">Z axis vector.</param>
        public void ToAxes(out Point3D xAxis, out Point3D yAxis, out Point3D zAxis)
        {
            xAxis = new Point3D();
            yAxis = new Point3D();
            zAxis = new Point3D();

            // Columns 0, 1 and 2 are the images of the X, Y and Z axes. This is the inverse of
            // FromAxes.
            Matrix4 m = ToRotationMatrix4();
            xAxis.X = m[0, 0];
            xAxis.Y = m[1, 0];
            xAxis.Z = m[2, 0];

            yAxis.X = m[0, 1];
            yAxis.Y = m[1, 1];
            yAxis.Z = m[2, 1];

            zAxis.X = m[0, 2];
            zAxis.Y = m[1, 2];
            zAxis.Z = m[2, 2];
        }

        /// <summary>
        /// Accesses the 3 imaginary components (axis of rotation) of the quaternion.
        /// </summary>
        /// <value>Value of the specified axis component: [0] is the same as the X property, [1] the same as Y, and [2] Z.</value>
        /// <exception cref="ArgumentOutOfRangeException">
        /// If an argument other than 0 to 2 is passed for the axis.
        /// </exception>
        /// <param name="i">Axis to get or set (0=X, 1=Y, 2=Z).</param>
        public float this[int i]
        {
            get
            {
                // Only the imaginary part is indexed; W has no index. The three components are
                // copied into a new array on every read.
                return new float[] { X, Y, Z }[i];
            }

            set
            {
                // Any index other than 0, 1 or 2 throws before a component is touched.
                switch (i)
                {
                    default: throw new ArgumentOutOfRangeException();
                    case 0: X = value; break;
                    case 1: Y = value; break;
                    case 2: Z = value; break;
                }
            }
        }

        #endregion

        #region Overloaded Operators

        /// <summary>
        /// Checks for equality between two quaternions.
        /// </summary>
        /// <param name="a">First operand.</param>
        /// <param name="b">Second operand.</param>
        /// <returns>True if <b>a</b> is is equal to <b>b</b>.</returns>
        public static bool operator ==(Quaternion a, Quaternion b)
        {
            // Exact component comparison. Q and -Q describe the same rotation but compare unequal.
            return a.X == b.X && a.Y == b.Y && a.Z == b.Z && a.W == b.W;
        }

        /// <summary>
        /// Checks for inequality between two quaternions.
        /// </summary>
        /// <param name="a">First operand.</param>
        /// <param name="b">Second operand.</param>
        /// <returns>True if <b>a</b> is is not equal to <b>b</b>.</returns>
        public static bool operator !=(Quaternion a, Quaternion b)
        {
            return !(a.X == b.X && a.Y == b.Y && a.Z == b.Z && a.W == b.W);
        }

        /// <summary>
        /// Scale this quaternion by a scalar.
        /// </summary>
        /// <param name="a">quaternion.</param>
        /// <param name="b">Scalar to scale by.</param>
        /// <returns>Result of scaling <b>a</b> by <b>b</b>.</returns>
        public static Quaternion operator *(Quaternion a, float b)
        {
            return new Quaternion(a.W * b, a.X * b, a.Y * b, a.Z * b);
        }

        public static Quaternion operator *(float b, Quaternion a)
        {
            return new Quaternion(a.W * b, a.X * b, a.Y * b, a.Z * b);
        }

        /// <summary>
        /// Multiply two quaternions.
        /// </summary>
        /// <param name="a">First operand.</param>
        /// <param name="b">Second operand.</param>
        /// <returns>Product of multiplying <b>a</b> by <b>b</b>.</returns>
        /// <remarks>
        /// Note that Quaternion multiplication is NOT commutative,
        /// that is a*b != b*a.
        /// </remarks>
        public static Quaternion operator *(Quaternion a, Quaternion b)
        {
            // This is the Hamilton product. a*b applies b first, then a, when both are used as
            // rotations on a point.
            return new Quaternion(
                a.W * b.W - a.X * b.X - a.Y * b.Y - a.Z * b.Z,
                a.W * b.X + a.X * b.W + a.Y * b.Z - a.Z * b.Y,
                a.W * b.Y + a.Y * b.W + a.Z * b.X - a.X * b.Z,
                a.W * b.Z + a.Z * b.W + a.X * b.Y - a.Y * b.X);
        }
        
        /// <summary>
        /// Gets the product of a Quaternion and Point3D,
        /// effectively applying the Quaternioned rotation
        /// to the vector.
        /// </summary>
        /// <param name="quat"></param>
        /// <param name="vector"></param>
        /// <returns></returns>
        public static Point3D operator *(Quaternion quat, Point3D vector)
        {
            // Uses v + 2w(q×v) + 2 q×(q×v), which avoids a full sandwich product and is valid for
            // unit quaternions. Example: 90° about Z with s = w = 0.707 maps (1, 0, 0) to (1 -
            // 2s², 2ws, 0) = (0, 1, 0).
            Point3D cross1, cross2;
            Point3D qVector = new Point3D(quat.X, quat.Y, quat.Z);
            cross1 = Point3D.Cross(qVector, vector);
            cross2 = Point3D.Cross(qVector, cross1);
            cross1 *= (2.0f * quat.W);
            cross2 *= 2.0f;
            return vector + cross1 + cross2;
        }

        /// <summary>
        /// Divide a quaternion by a scalar.
        /// </summary>
        /// <param name="a">quaternion.</param>
        /// <param name="b">Scalar to divide by.</param>
        /// <returns>Result of scaling <b>a</b> by 1/<b>b</b>.</returns>
        public static Quaternion operator /(Quaternion a, float b)
        {
            // There is no guard, so dividing by 0 gives infinities or NaN as float division
            // dictates.
            return new Quaternion(a.W / b, a.X / b, a.Y / b, a.Z / b);
        }

        /// <summary>
        /// Add two quaternions.
        /// </summary>
        /// <param name="a">First operand.</param>
        /// <param name="b">Second operand.</param>
        /// <returns>result of adding <b>a</b> to <b>b</b>.</returns>
        public static Quaternion operator +(Quaternion a, Quaternion b)
        {
            return new Quaternion(a.W + b.W, a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        }

        /// <summary>
        /// Subtract one quaternion from another.
        /// </summary>
        /// <param name="a">First operand.</param>
        /// <param name="b">Second operand.</param>
        /// <returns>result of subtracting <b>b</b> from <b>a</b>.</returns>
        public static Quaternion operator -(Quaternion a, Quaternion b)
        {
            return new Quaternion(a.W - b.W, a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        }

        /// <summary>
        /// Negate a quaternion.
        /// </summary>
        /// <param name="a">quaternion to negate.</param>
        /// <returns>result of negation.</returns>
        public static Quaternion operator -(Quaternion a)
        {
            return new Quaternion(-a.W, -a.X, -a.Y, -a.Z);
        }

        /// <summary>
        /// Returns an explicit Point3D from a Quaternion
        /// </summary>
        /// <param name="v">the Quaternion to convert</param>
        /// <returns>the point</returns>
        public static explicit operator Point3D(Quaternion v)
        {
            // Drops W and keeps only the imaginary part.
            return new Point3D(v.X, v.Y, v.Z);
        }

        #endregion

        #region Private Statics ///////////////////////////////////////////////////////////////////

        /// <summary>
        /// Cyclic successor of an axis index, used by FromRotationMatrix to find the other two
        /// indices.
        /// </summary>
        private static readonly int[] NextIndex = new int[] { 1, 2, 0 };

        #endregion

        #region Private Methods ///////////////////////////////////////////////////////////////////

        // radian deg conversions
        private static float Rad2Deg(float rad) 
        { 
            // The constant is computed in float, so a round trip with Deg2Rad may differ in the
            // last bits.
            return rad * (180.0f / (float)Math.PI); 
        }
        private static double Rad2Deg(double rad) 
        { 
            return rad * (180.0 / Math.PI); 
        }
        private static float Deg2Rad(float deg) 
        { 
            return deg * ((float)Math.PI / 180.0f); 
        }
        private static double Deg2Rad(double deg) 
        { 
            return deg * (Math.PI / 180.0); 
        }

        /// <summary>
        /// Get a string representation of this quaternion.
        /// </summary>
        /// <returns>String representation of this quaternion.</returns>
        public override string ToString()
        {
            // Also evaluates the Euler and axis-angle properties, so a non-normalized value can
            // print NaN angles.
            return string.Format("Quaternion: W={0:0.000} X={1:0.000} Y={2:0.000} Z={3:0.000} : Pitch={4:0.000}° Yaw={5:0.000}° Roll={6:0.000}° : Angle={7:0.000}° Axis=[{8}] ", 
                                    W, X, Y, Z, PitchInDeg, YawInDeg, RollInDeg, AngleInDeg, Axis);
        }

        /// <summary>
        /// Provide the hash code for this quaternion type.
        /// </summary>
        /// <returns>Hash code for this quaternion.</returns>
        public override int GetHashCode()
        {
            // Equal quaternions always hash alike. Because the component hashes are summed,
            // swapping components yields the same hash.
            return X.GetHashCode() + Y.GetHashCode() + Z.GetHashCode() + W.GetHashCode();
        }

        /// <summary>
        /// Check equality with another object.
        /// </summary>
        /// <param name="obj">Object to check equality with.</param>
        /// <returns>True if object is a quaternion and is equal to this one.</returns>
        public override bool Equals(object obj)
        {
            if (!(obj is Quaternion))
                return false;
            var other = (Quaternion)obj;
            // Matches operator == exactly, so Equals and == agree.
            return other.W == W && other.X == X && other.Y == Y && other.Z == Z;
        }

        /// <summary>
        /// Check to see if another quaternion is withing the specified angular tolerance of this quaternion.
        /// </summary>
        /// <param name="rhs">Quaternion to compare to.</param>
        /// <param name="toleranceAngle">Angle in radians to check tolerance.</param>
        /// <returns>
        /// True if <b>rhs</b> is within <b>tolerance</b> distance from this quaternion.
        /// </returns>
        public bool Equals(Quaternion rhs, float toleranceAngle)
        {
            // The angle compared is the half-angle between the two rotations as 4D vectors, and
            // both must be unit length. The dot product is clamped to [-1, 1], as rounding can
            // leave it just outside, where Acos would return NaN.
            return Math.Abs(Math.Acos(Math.Clamp(Dot(this, rhs), -1f, 1f))) <= toleranceAngle;
        }

        #endregion
    }
}
