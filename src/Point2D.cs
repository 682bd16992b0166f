using System;

namespace melveLia.Math3D
{
	/// <summary>
	/// Mutable 2D point or vector with float components; new Point2D() is the origin.
	/// </summary>
	[System.Diagnostics.DebuggerDisplay("X={X}; Y={Y}")]
	public struct Point2D
	{
		public float X;

		public float Y;

		public static readonly Point2D Origin = new Point2D(0f, 0f);

		public Point2D(float x, float y)
		{
			X = x;
			Y = y;
		}

		public static Point2D From(float x, float y)
		{
			return new Point2D(x, y);
		}

		/// <summary>
		/// X² + Y², without the square root.
		/// </summary>
		public float LengthSquared
		{
			get
			{
				return X * X + Y * Y;
			}
		}

		public static Point2D Abs(Point2D p)
		{
			return new Point2D(Math.Abs(p.X), Math.Abs(p.Y));
		}

		/// <summary>
		/// a.X·b.Y − a.Y·b.X; positive when b lies counter-clockwise of a in y-up coordinates.
		/// </summary>
		public static float Det(Point2D a, Point2D b)
		{
			return a.X * b.Y - a.Y * b.X;
		}

		/// <summary>
		/// Signed z of (b − a) × (c − b): positive for a left turn at b in y-up coordinates.
		/// </summary>
		public static float CrossLength(Point2D a, Point2D b, Point2D c)
		{
			return Det(b - a, c - b);
		}

		public static float Distance(Point2D a, Point2D b)
		{
			return (float)Math.Sqrt((a - b).LengthSquared);
		}

		public static void Swap(ref Point2D a, ref Point2D b)
		{
			Point2D t = a;
			a = b;
			b = t;
		}

		/// <summary>
		/// Same order, with Z = 0.
		/// </summary>
		public static Point3D[] ToXYZ(Point2D[] p)
		{
			var r = new Point3D[p.Length];
			for (int i = 0; i < p.Length; i++)
			{
				r[i] = new Point3D(p[i], 0f);
			}
			return r;
		}

		public override string ToString()
		{
			return string.Format("{0:e6}; {1:e6} ", X, Y);
		}

		public override int GetHashCode()
		{
			return X.GetHashCode() + Y.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			return obj is Point2D && this == (Point2D)obj;
		}

		public static bool operator ==(Point2D a, Point2D b)
		{
			return a.X == b.X && a.Y == b.Y;
		}

		public static bool operator !=(Point2D a, Point2D b)
		{
			return !(a == b);
		}

		public static Point2D operator +(Point2D a, Point2D b)
		{
			return new Point2D(a.X + b.X, a.Y + b.Y);
		}

		public static Point2D operator -(Point2D a, Point2D b)
		{
			return new Point2D(a.X - b.X, a.Y - b.Y);
		}

		public static Point2D operator *(Point2D a, Point2D b)
		{
			return new Point2D(a.X * b.X, a.Y * b.Y);
		}

		public static Point2D operator /(Point2D a, Point2D b)
		{
			return new Point2D(a.X / b.X, a.Y / b.Y);
		}

		public static Point2D operator /(Point2D a, float b)
		{
			return new Point2D(a.X / b, a.Y / b);
		}
	}
}
