/*
 * A homogeneous point of four floats in column form. It is built from components, from a 3D point
 * plus w, or from its row form, and equality compares the components exactly.
 */
namespace melveLia.Math3D
{
	/// <summary>
	/// Mutable homogeneous point (column form); TransposePoint4D is its row form.
	/// </summary>
	[System.Diagnostics.DebuggerDisplay("X={X}; Y={Y}; Z={Z}; W={W}")]
	public struct Point4D
	{
		public float X;

		public float Y;

		public float Z;

		public float W;

		public Point4D(float x, float y, float z, float w)
		{
			X = x;
			Y = y;
			Z = z;
			W = w;
		}

		public Point4D(Point3D p, float w)
		{
			X = p.X;
			Y = p.Y;
			Z = p.Z;
			W = w;
		}

		public Point4D(TransposePoint4D p)
		{
			X = p.X;
			Y = p.Y;
			Z = p.Z;
			W = p.W;
		}

		public override string ToString()
		{
			return string.Format("{0:e6}; {1:e6}; {2:e6}; {3:e6} ", X, Y, Z, W);
		}

		public override int GetHashCode()
		{
			return X.GetHashCode() + Y.GetHashCode() + Z.GetHashCode() + W.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			// A boxed value of any other type, TransposePoint4D included, is never equal to a
			// Point4D, even when its components match.
			return obj is Point4D && this == (Point4D)obj;
		}

		public static bool operator ==(Point4D a, Point4D b)
		{
			// Exact float comparison with no tolerance.
			return a.X == b.X && a.Y == b.Y && a.Z == b.Z && a.W == b.W;
		}

		public static bool operator !=(Point4D a, Point4D b)
		{
			return !(a == b);
		}
	}
}
