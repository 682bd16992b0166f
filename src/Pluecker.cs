/*
 * Builds the 4x4 Plücker matrix of the line through two points as L = A·Bᵀ − B·Aᵀ, from
 * homogeneous points or from 3D points taken with w = 1. L is antisymmetric with a zero diagonal,
 * and swapping the points negates it.
 */
namespace melveLia.Math3D
{
	public static class Pluecker
	{
		public static Matrix4 L_From(Point4D lineA, Point4D lineB) {
			return new Matrix4(0,
								lineA.X * lineB.Y - lineB.X * lineA.Y,
								lineA.X * lineB.Z - lineB.X * lineA.Z,
								lineB.W * lineA.X - lineA.W * lineB.X,

								lineB.X * lineA.Y - lineA.X * lineB.Y,
								0,
								lineA.Y * lineB.Z - lineB.Y * lineA.Z,
								lineB.W * lineA.Y - lineA.W * lineB.Y,

								lineB.X * lineA.Z - lineA.X * lineB.Z,
								lineB.Y * lineA.Z - lineA.Y * lineB.Z,
								0,
								lineB.W * lineA.Z - lineA.W * lineB.Z,
								
								lineA.W * lineB.X - lineB.W * lineA.X,
								lineA.W * lineB.Y - lineB.W * lineA.Y,
								lineA.W * lineB.Z - lineB.W * lineA.Z, 0);
		}

		/// <summary>
		/// E.g. A=(0,0,0), B=(1,0,0): only entry (0,3)=−1 and entry (3,0)=1 are non-zero.
		/// </summary>
		public static Matrix4 L_From(Point3D lineA, Point3D lineB) {
			return new Matrix4(0,
								lineA.X * lineB.Y - lineA.Y * lineB.X,
								lineA.X * lineB.Z - lineA.Z * lineB.X,
								lineA.X - lineB.X,

								lineA.Y * lineB.X - lineA.X * lineB.Y,
								0,
								lineA.Y * lineB.Z - lineA.Z * lineB.Y,
								lineA.Y - lineB.Y,

								lineA.Z * lineB.X - lineA.X * lineB.Z,
								lineA.Z * lineB.Y - lineA.Y * lineB.Z,
								0,
								lineA.Z - lineB.Z,
								
								lineB.X - lineA.X,
								lineB.Y - lineA.Y,
								lineB.Z - lineA.Z, 0);
		}
	}
}
