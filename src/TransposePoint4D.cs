/*
 * Holds a mutable four-float vector that can be built from Point2D, Point3D or Point4D values,
 * with any components not supplied set to zero. Every arithmetic operator works per component and
 * returns a new instance, leaving both operands unchanged. Length feeds ReciprocalLength, which
 * both Normalized and Normalizing scale by. Transposing and Transpose both pass the instance to a
 * Point4D constructor.
 */
using System;

namespace melveLia.Math3D
{
	/// <summary>
	/// The debugger evaluates Length and Normalized on each display, so it computes a square root
	/// and allocates a new instance every time.
	/// </summary>
	[System.Diagnostics.DebuggerDisplay("X={X}; Y={Y}; Z={Z}; W={W}  Length={Length} Normalized={Normalized}")]
	public class TransposePoint4D
	{
		public float X;

		public float Y;

		public float Z;

		public float W;

		/// <summary>
		/// All four components get the same value, so 2 gives (2, 2, 2, 2).
		/// </summary>
		public TransposePoint4D(int v)
		{
			X = (Y = (Z = (W = v)));
		}

		public TransposePoint4D(float x, float y, float z, float w)
		{
			X = x;
			Y = y;
			Z = z;
			W = w;
		}

		public TransposePoint4D(Point3D p, float w)
		{
			X = p.X;
			Y = p.Y;
			Z = p.Z;
			W = w;
		}

		/// <summary>
		/// W becomes 0 here, matching From(Point3D).
		/// </summary>
		public TransposePoint4D(Point3D p)
		{
			X = p.X;
			Y = p.Y;
			Z = p.Z;
			W = 0f;
		}

		public TransposePoint4D(Point2D p, float z, float w)
		{
			X = p.X;
			Y = p.Y;
			Z = z;
			W = w;
		}

		public TransposePoint4D(Point2D p, float z)
		{
			X = p.X;
			Y = p.Y;
			Z = z;
			W = 0f;
		}

		public TransposePoint4D(Point2D p)
		{
			X = p.X;
			Y = p.Y;
			Z = 0f;
			W = 0f;
		}

		public TransposePoint4D(Point4D p)
		{
			X = p.X;
			Y = p.Y;
			Z = p.Z;
			W = p.W;
		}

		/// <summary>
		/// These factories go through the four-float constructor and zero-fill in the same way as
		/// the matching constructors.
		/// </summary>
		public static TransposePoint4D From(float x, float y, float z, float w)
		{
			return new TransposePoint4D(x, y, z, w);
		}

		public static TransposePoint4D From(Point3D p, float w)
		{
			return new TransposePoint4D(p.X, p.Y, p.Z, w);
		}

		public static TransposePoint4D From(Point3D p)
		{
			return new TransposePoint4D(p.X, p.Y, p.Z, 0f);
		}

		public static TransposePoint4D From(Point2D p, float z, float w)
		{
			return new TransposePoint4D(p.X, p.Y, z, w);
		}

		public static TransposePoint4D From(Point2D p, float z)
		{
			return new TransposePoint4D(p.X, p.Y, z, 0f);
		}

		public static TransposePoint4D From(Point2D p)
		{
			return new TransposePoint4D(p.X, p.Y, 0f, 0f);
		}

		public float Length
		{
			get
			{
				// Worked example: (1, 2, 2, 4) gives 1 + 4 + 4 + 16 = 25, and the square root is
				// 5.
				return (float)Math.Sqrt(X * X + Y * Y + Z * Z + W * W);
			}
		}

		public float LengthSquared
		{
			get
			{
				return X * X + Y * Y + Z * Z + W * W;
			}
		}

		public Point4D Transposing
		{
			get
			{
				return new Point4D(this);
			}
		}

		public float ReciprocalLength
		{
			get
			{
				float num = Length;
				// A zero vector returns 0 instead of infinity, so normalizing a zero vector leaves
				// it at zero rather than producing NaN.
				if (num != 0f)
				{
					return 1f / num;
				}
				return 0f;
			}
		}

		public TransposePoint4D Normalized
		{
			get
			{
				float to = ReciprocalLength;
				// For (0, 3, 0, 4) the length is 5 and the factor is 0.2, which gives (0, 0.6, 0,
				// 0.8).
				return new TransposePoint4D(X * to, Y * to, Z * to, W * to);
			}
		}

		public override string ToString()
		{
			// Prints each component in scientific notation with six decimal places, and the text
			// ends with a trailing space.
			return string.Format("{0:e6}; {1:e6}; {2:e6}; {3:e6} ", X, Y, Z, W);
		}

		public override int GetHashCode()
		{
			// Adding the hashes makes permuted vectors such as (1, 2, 0, 0) and (2, 1, 0, 0) hash
			// alike, while equal components still hash equal.
			return X.GetHashCode() + Y.GetHashCode() + Z.GetHashCode() + W.GetHashCode();
		}

		public static bool operator ==(TransposePoint4D a, TransposePoint4D b)
		{
			// Exact float comparison with no tolerance, so a NaN component makes the vectors
			// unequal even to themselves. A null side is equal only to another null.
			if ((object)a == null || (object)b == null)
				return (object)a == (object)b;
			if (a.X == b.X && a.Y == b.Y && a.Z == b.Z)
			{
				return a.W == b.W;
			}
			return false;
		}

		public static bool operator !=(TransposePoint4D a, TransposePoint4D b)
		{
			if ((object)a == null || (object)b == null)
				return (object)a != (object)b;
			// Any differing component returns true, so a NaN makes this true, which agrees with ==
			// returning false.
			if (a.X != b.X || a.Y != b.Y || a.Z != b.Z)
			{
				return true;
			}
			return a.W != b.W;
		}

		public override bool Equals(object obj)
		{
			// Because this delegates to ==, an instance holding a NaN is not Equal to itself.
			return obj is TransposePoint4D && this == (TransposePoint4D)obj;
		}

		public static TransposePoint4D operator *(TransposePoint4D a, float b)
		{
			return new TransposePoint4D(a.X * b, a.Y * b, a.Z * b, a.W * b);
		}

		/// <summary>
		/// This multiplies component by component and is not a dot product.
		/// </summary>
		public static TransposePoint4D operator *(TransposePoint4D a, TransposePoint4D b)
		{
			return new TransposePoint4D(a.X * b.X, a.Y * b.Y, a.Z * b.Z, a.W * b.W);
		}

		public static TransposePoint4D operator /(TransposePoint4D a, float b)
		{
			return new TransposePoint4D(a.X / b, a.Y / b, a.Z / b, a.W / b);
		}

		public static TransposePoint4D operator /(TransposePoint4D a, TransposePoint4D b)
		{
			// A zero component in b gives infinity or NaN in that slot, following float division
			// rules.
			return new TransposePoint4D(a.X / b.X, a.Y / b.Y, a.Z / b.Z, a.W / b.W);
		}

		public static TransposePoint4D operator +(TransposePoint4D a, TransposePoint4D b)
		{
			return new TransposePoint4D(a.X + b.X, a.Y + b.Y, a.Z + b.Z, a.W + b.W);
		}

		public static TransposePoint4D operator -(TransposePoint4D a, TransposePoint4D b)
		{
			return new TransposePoint4D(a.X - b.X, a.Y - b.Y, a.Z - b.Z, a.W - b.W);
		}

		/// <summary>
		/// The scalar is added to W as well as to X, Y and Z.
		/// </summary>
		public static TransposePoint4D operator +(TransposePoint4D a, float b)
		{
			return new TransposePoint4D(a.X + b, a.Y + b, a.Z + b, a.W + b);
		}

		public static TransposePoint4D operator -(TransposePoint4D a, float b)
		{
			return new TransposePoint4D(a.X - b, a.Y - b, a.Z - b, a.W - b);
		}

		public static TransposePoint4D operator -(TransposePoint4D a)
		{
			return new TransposePoint4D(0f - a.X, 0f - a.Y, 0f - a.Z, 0f - a.W);
		}

		public Point4D Transpose()
		{
			return new Point4D(this);
		}

		/// <summary>
		/// This scales the instance in place, whereas Normalized returns a new instance.
		/// </summary>
		public void Normalizing()
		{
			float to = ReciprocalLength;
			X *= to;
			Y *= to;
			Z *= to;
			W *= to;
		}
	}
}
