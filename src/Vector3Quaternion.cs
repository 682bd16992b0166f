/*
 * Pairs a rotation quaternion with a translation point to form one rigid transform that can be
 * compared and chained. The * operator composes two transforms: it rotates the right operand's
 * vector by the left operand's rotation, adds the left operand's vector, and normalizes the
 * product of the two rotations.
 */
using System;
using System.Runtime.InteropServices;

namespace melveLia.Math3D
{
	[StructLayout(LayoutKind.Sequential)]
	[Serializable]
	public struct Vector3Quaternion
	{
		public Quaternion Rotation;
		public Point3D Vector;

		public readonly static Vector3Quaternion Zero = new Vector3Quaternion(0);

		/// <summary>
		/// The int argument is never read, so every call yields the identity rotation and the
		/// origin.
		/// </summary>
		public Vector3Quaternion(int v)
		{
			this.Rotation = Quaternion.Identity;
			this.Vector = Point3D.Origin;
		}

		public Vector3Quaternion(Point3D v, Quaternion q)
		{
			this.Rotation = q;
			this.Vector = v;
		}

		public Vector3Quaternion(float vx, float vy, float vz, float qw, float qx, float qy, float qz)
		{
			this.Rotation = new Quaternion(qw, qx, qy, qz);
			this.Vector = new Point3D(vx, vy, vz);
		}

		public static bool operator ==(Vector3Quaternion a, Vector3Quaternion b)
		{
			if (a.Rotation != b.Rotation)
			{
				return false;
			}
			return a.Vector == b.Vector;
		}

		public static bool operator !=(Vector3Quaternion a, Vector3Quaternion b)
		{
			if (a.Rotation != b.Rotation)
			{
				return true;
			}
			return a.Vector != b.Vector;
		}

		public override int GetHashCode()
		{
			return this.Rotation.GetHashCode() + this.Vector.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			// Uses the default struct comparison rather than the == operator defined above.
			return base.Equals(obj);
		}

		public static Vector3Quaternion operator *(Vector3Quaternion a, Vector3Quaternion b)
		{
			// The result applies b first and then a, so swapping the operands generally gives a
			// different transform.
			return new Vector3Quaternion(Quaternion.Rotate(b.Vector, a.Rotation) + a.Vector, (a.Rotation * b.Rotation).Normalized);
		}
	}
}
