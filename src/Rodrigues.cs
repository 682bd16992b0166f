using System;

namespace melveLia.Math3D
{
    /// <summary>
    /// Rotation stored as a rotation vector r = θ·k: its direction is the axis k, its length the
    /// angle θ in radians.
    /// </summary>
    public class Rodrigues
    {
        private readonly Point3D R;

        public Rodrigues(Point3D rotationVector)
        {
            R = rotationVector;
        }

        /// <summary>
        /// Unit axis and angle in radians. A zero vector gives angle 0 with UnitX as the
        /// placeholder axis, as Quaternion.GetAxisAngle does.
        /// </summary>
        public void GetAxisAngle(out Point3D axis, out float angle)
        {
            angle = R.Length;
            axis = angle > 0f ? R / angle : Point3D.UnitX;
        }
    }
}
