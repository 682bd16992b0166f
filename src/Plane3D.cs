/*
 * Describes a plane spanned from Origin by V and W: the two-float indexer returns Origin + a·V +
 * b·W, and VxW is an unnormalized normal used by the on-plane test.
 */
using System;

namespace melveLia.Math3D
{
	[Obsolete]
	public struct Plane3D
	{
		public Point3D Origin;
		public Point3D V,W;

		public Plane3D(int v)
		{
			this.Origin=new Point3D(v);
			this.V=new Point3D(v);
			this.W=new Point3D(v);
		}

		public Plane3D(Point3D origin, Point3D v, Point3D w)
		{
			this.Origin=origin;
			this.V=v;
			this.W=w;
		}

		public Point3D VxW
		{
			get
			{
				return Point3D.Cross(this.V,this.W);
			}
		}

		public bool IsAtPlane(Point3D p,float epsilon)
		{
			// A point passes when its distance from the plane times |V×W| is within epsilon, so
			// longer V and W make the test stricter.
			return Math.Abs(Point3D.Dot(p-Origin,this.VxW))<=epsilon;
		}
		public bool IsAtPlane(Point3D p)
		{
			return IsAtPlane(p,0.00001f); // defined value, there is no clear reason
		}

		public Point3D this[float a, float b]
		{
			get
			{
				return new Point3D(
							this.Origin.X+(a*this.V.X)+(b*this.W.X),
							this.Origin.Y+(a*this.V.Y)+(b*this.W.Y),
							this.Origin.Z+(a*this.V.Z)+(b*this.W.Z)
						);
			}
		}
	}
}
