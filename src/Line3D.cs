/*
 * Models a line as Origin plus a scalar times the direction D, read through the float indexer, and
 * finds its intersection parameter with a Plane3D.
 */
using System;

namespace melveLia.Math3D
{
	[Obsolete]
	public struct Line3D
	{
		public Point3D Origin;
		public Point3D D;

		public Line3D(int v)
		{
			this.Origin=new Point3D(v);
			this.D=new Point3D(v);
		}

		public Line3D(Point3D origin, Point3D direction)
		{
			this.Origin=origin;
			this.D=direction;
		}

		public Point3D this[float a]
		{
			get
			{
				return new Point3D(
							this.Origin.X+(a*this.D.X),
							this.Origin.Y+(a*this.D.Y),
							this.Origin.Z+(a*this.D.Z)
						);
			}
		}

		public bool Intersect(Plane3D plane,out float s)
		{
			var VxW=plane.VxW;
			var dot=Point3D.Dot(this.D,VxW);
			
			// A parallel line has no single intersection: false with s = 0.
			if(Math.Abs(dot)<=float.Epsilon) {s=0.0f; return false;}

			// s solves Dot(Origin + s·D - plane.Origin, VxW) = 0: Origin 0, D (0,0,1), plane
			// origin (0,0,5) and VxW (0,0,2) give s = 10/2 = 5.
			s=Point3D.Dot(plane.Origin-this.Origin,VxW)/dot;
			return true;
		}
	}
}
