/*
 * Represents a plane as a point P on it and a normal N. Planes are built either from a point and
 * two spanning vectors, where N is the normalized cross product, or by fitting a least-squares
 * plane through a list of points. Both builders return a success flag and fall back to the origin
 * with a +Z normal. The nullable factories turn a failure into null, while the Update methods
 * store the fallback and return false.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace melveLia.Math3D
{
	///<summary>
	/// Homogeneous 3D plane
	/// </summary>
	[DebuggerDisplay("p:{P.X};{P.Y};{P.Z}   n:{N.X};{N.Y};{N.Z}")]
	public struct HPlane3D
	{
		private const float MinNormalLength = 1e-6f;

		public HPlane3D(Point3D p, Point3D n) {
			P = p;
			N = n;
		}

		/// <summary>
		/// Null when fitting fails, for example with fewer than 3 points or collinear points.
		/// </summary>
		static public HPlane3D? FromPoints(IList<Point3D> points) {
			var (success, p, n) = ParametersFromPoints(points);
			if(!success)
				return null;
			return new HPlane3D(p, n);
		}

		static public HPlane3D? From3Points(Point3D p0, Point3D p1, Point3D p2) {
			return FromVec(p0, p1 - p0, p2 - p0);
		}

		static public HPlane3D? FromVec(Point3D p, Point3D v0, Point3D v1) {
			var (success, p2, n2) = ParametersFromVec(p, v0, v1);
			if(!success)
				return null;
			return new HPlane3D(p2, n2);
		}


		public Point3D N { get; set; }

		public Point3D P { get; set; }



		/// <summary>
		/// The absolute dot product equals the Euclidean distance only while N has unit length, as
		/// the builders ensure; a constructor-given N is used unscaled.
		/// </summary>
		public float DistanceToPoint(Point3D p) {
			return Math.Abs(Point3D.Dot(p - P, N));
		}

		/// <summary>
		/// Orthogonal projection of the point to this plane.
		/// </summary>
		public Point3D OrthogonalProjected(Point3D x) {
			// Keeps only the components of x − P along t1 and t2 and drops the rest, so the result
			// is an orthogonal projection only if t1 and t2 are perpendicular to N and to each
			// other.
			var (t1, t2) = Point3D.VectorsForNormal(N);

			t1.Normalizing();
			t2.Normalizing();

			x -= P;

			float c1 = Point3D.Dot(x, t1);
			float c2 = Point3D.Dot(x, t2);

			return P + c1 * t1 + c2 * t2;
		}

		/// <summary>
		/// P and N are overwritten even when fitting fails.
		/// </summary>
		public bool UpdateFromPoints(IList<Point3D> points) {
			var (success, pt, nt) = ParametersFromPoints(points);
			P = pt;
			N = nt;
			return success;
		}

		public bool UpdateFromVec(Point3D p, Point3D v0, Point3D v1) {
			var (success, pt, nt) = ParametersFromVec(p, v0, v1);
			P = pt;
			N = nt;
			return success;
		}

		static public (bool success, Point3D p, Point3D n) ParametersFromVec(Point3D p, Point3D v0, Point3D v1) {
			var n = Point3D.Cross(v0, v1);
			float nlen = n.Length;
			// Parallel or zero vectors fail here, e.g. v0=(1,0,0), v1=(2,0,0) give a cross product
			// of (0,0,0).
			if(nlen < MinNormalLength) {
				return (false, Point3D.Origin, Point3D.UnitZ);
			}
			n /= nlen;
			return (true, p, n);
		}

		static public (bool success, Point3D p, Point3D n) ParametersFromPoints(IList<Point3D> points) {
			int pn = points.Count;
			if(pn < 3) {
				return (false, Point3D.Origin, Point3D.UnitZ);
			}
			Point3D center = Point3D.Origin;
			foreach(Point3D t in points) {
				center += t;
			}
			center /= pn;

			// covariance matrix
			float xx = 0, xy = 0, xz = 0;
			float yy = 0, yz = 0, zz = 0;
			foreach(Point3D v in points) {
				Point3D mc = v - center;
				xx += mc.X * mc.X;
				xy += mc.X * mc.Y;
				xz += mc.X * mc.Z;
				yy += mc.Y * mc.Y;
				yz += mc.Y * mc.Z;
				zz += mc.Z * mc.Z;
			}

			// Determinants of the covariance's 2x2 minors with the X, Y or Z row and column
			// removed; the largest picks the axis used to build the normal.
			float detX = yy * zz - yz * yz;
			float detY = xx * zz - xz * xz;
			float detZ = xx * yy - xy * xy;

			Point3D normalt;
			int systemtype = 0;
			if(detZ > detX) {
				if(detZ > detY) {
					systemtype = 2;
				}
				else {
					systemtype = 1;
				}
			}
			else if(detY > detX) {
				systemtype = 1;
			}
			else if(detX <= 0) {
				systemtype = -1;
			}

			switch(systemtype) {
				case 0:
					// Each case is the cofactor row of the covariance for the chosen axis; for
					// exactly coplanar points it is parallel to the normal. E.g.
					// (0,0,0),(2,0,0),(0,2,0): center (2/3,2/3,0), xx=yy=24/9, xy=−12/9, z terms
					// 0, detZ=432/81, case 2 gives (0,0,432/81), normalized to (0,0,1).
					normalt = new Point3D(detX, xz * yz - xy * zz, xy * yz - xz * yy);
					break;
				case 1:
					normalt = new Point3D(xz * yz - xy * zz, detY, xy * xz - yz * xx);
					break;
				case 2:
					normalt = new Point3D(xy * yz - xz * yy, xy * xz - yz * xx, detZ);
					break;
				default:
					return (false, Point3D.Origin, Point3D.UnitZ);
			}
			float nlen = normalt.Length;
			if(nlen < MinNormalLength) {
				return (false, Point3D.Origin, Point3D.UnitZ);
			}

			normalt /= nlen;
			return (true, center, normalt);
		}
	}
}
