using System;

namespace melveLia.Math3D
{
	/// <summary>
	/// Mutable 3D point or vector with float components; new Point3D() is the origin.
	/// </summary>
	[System.Diagnostics.DebuggerDisplay("X={X}; Y={Y}; Z={Z}  Length={Length}")]
	public struct Point3D
	{
		public float X;

		public float Y;

		public float Z;

		public static readonly Point3D Origin = new Point3D(0f, 0f, 0f);

		public static readonly Point3D UnitX = new Point3D(1f, 0f, 0f);

		public static readonly Point3D UnitY = new Point3D(0f, 1f, 0f);

		public static readonly Point3D UnitZ = new Point3D(0f, 0f, 1f);

		public static readonly Point3D UnitNX = new Point3D(-1f, 0f, 0f);

		public static readonly Point3D UnitNY = new Point3D(0f, -1f, 0f);

		public static readonly Point3D UnitNZ = new Point3D(0f, 0f, -1f);

		public Point3D(int v)
		{
			X = (Y = (Z = v));
		}

		public Point3D(float x, float y, float z)
		{
			X = x;
			Y = y;
			Z = z;
		}

		public Point3D(Point2D p, float z)
		{
			X = p.X;
			Y = p.Y;
			Z = z;
		}

		public static Point3D From(float x, float y, float z)
		{
			return new Point3D(x, y, z);
		}

		public float Length
		{
			get
			{
				return (float)Math.Sqrt(X * X + Y * Y + Z * Z);
			}
		}

		public float LengthSquared
		{
			get
			{
				return X * X + Y * Y + Z * Z;
			}
		}

		/// <summary>
		/// A unit copy; a zero vector stays zero instead of giving NaN.
		/// </summary>
		public Point3D Normalized
		{
			get
			{
				Point3D r = this;
				r.Normalizing();
				return r;
			}
		}

		/// <summary>
		/// Scales this instance in place to unit length.
		/// </summary>
		public void Normalizing()
		{
			float num = Length;
			if (num != 0f)
			{
				X /= num;
				Y /= num;
				Z /= num;
			}
		}

		public Point2D ToXY()
		{
			return new Point2D(X, Y);
		}

		public static Point2D[] ToXY(Point3D[] p)
		{
			var r = new Point2D[p.Length];
			for (int i = 0; i < p.Length; i++)
			{
				r[i] = p[i].ToXY();
			}
			return r;
		}

		public static float Dot(Point3D a, Point3D b)
		{
			return a.X * b.X + a.Y * b.Y + a.Z * b.Z;
		}

		/// <summary>
		/// Right-handed a × b, not normalized.
		/// </summary>
		public static Point3D Cross(Point3D a, Point3D b)
		{
			return new Point3D(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
		}

		public static float Distance(Point3D a, Point3D b)
		{
			return (a - b).Length;
		}

		/// <summary>
		/// (v.Y, −v.X, v.Z): a quarter turn clockwise about Z in y-up coordinates.
		/// </summary>
		public static Point3D RotationZAxisClockwise90Deg(Point3D v)
		{
			return new Point3D(v.Y, -v.X, v.Z);
		}

		/// <summary>
		/// Two vectors perpendicular to n and to each other, not normalized. The axis least
		/// aligned with n seeds the first one, so neither vanishes for a non-zero n.
		/// </summary>
		public static (Point3D t1, Point3D t2) VectorsForNormal(Point3D n)
		{
			float ax = Math.Abs(n.X), ay = Math.Abs(n.Y), az = Math.Abs(n.Z);
			Point3D axis = (ax <= ay && ax <= az) ? UnitX : (ay <= az ? UnitY : UnitZ);
			Point3D t1 = Cross(n, axis);
			return (t1, Cross(n, t1));
		}

		public override string ToString()
		{
			return string.Format("{0:e6}; {1:e6}; {2:e6} ", X, Y, Z);
		}

		public override int GetHashCode()
		{
			return X.GetHashCode() + Y.GetHashCode() + Z.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			return obj is Point3D && this == (Point3D)obj;
		}

		public static bool operator ==(Point3D a, Point3D b)
		{
			return a.X == b.X && a.Y == b.Y && a.Z == b.Z;
		}

		public static bool operator !=(Point3D a, Point3D b)
		{
			return !(a == b);
		}

		public static Point3D operator +(Point3D a, Point3D b)
		{
			return new Point3D(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
		}

		public static Point3D operator -(Point3D a, Point3D b)
		{
			return new Point3D(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
		}

		public static Point3D operator -(Point3D a)
		{
			return new Point3D(-a.X, -a.Y, -a.Z);
		}

		public static Point3D operator *(Point3D a, float b)
		{
			return new Point3D(a.X * b, a.Y * b, a.Z * b);
		}

		public static Point3D operator *(float b, Point3D a)
		{
			return new Point3D(a.X * b, a.Y * b, a.Z * b);
		}

		public static Point3D operator /(Point3D a, float b)
		{
			return new Point3D(a.X / b, a.Y / b, a.Z / b);
		}
	}
}
