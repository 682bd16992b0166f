using System;
using System.Diagnostics;

namespace melveLia.Math3D
{
	/// <summary>
	/// Origin-Normal Plane
	/// origin point and normalized vector
	/// </summary>
	[DebuggerDisplay("Origin:{Origin.ToString()}    Normal:{Normal.ToString()}")]
	public struct NormalPlane3D
	{
		public Point3D Origin;
		public Point3D Normal;

		public NormalPlane3D(Point3D Origin, Point3D Normal)
		{
			this.Origin=Origin;
			this.Normal=Normal;
		}
	
		public static NormalPlane3D FromNormal(Point3D Origin, Point3D Normal)
		{
			return new NormalPlane3D(Origin,Normal);
		}

		/// <summary>
		/// The normal is (p1-origin)×(p2-origin), so swapping p1 and p2 flips its sign. Collinear
		/// points give a zero cross product to Normalized.
		/// </summary>
		public static NormalPlane3D FromPoints(Point3D origin, Point3D p1, Point3D p2)
		{
			return new NormalPlane3D(origin,Point3D.Cross((p1-origin),(p2-origin)).Normalized);
		}

		public Point3D? GetIntersectionPoint(Point3D lineP1,Point3D lineP2)
		{
			// Treats the line as infinite. u may fall outside [0,1], so the hit can lie beyond
			// either point.
			var dir=lineP2-lineP1;                   //the dirrection of the line
			var dot=Point3D.Dot(this.Normal, dir);  //cosinus of both vector (normal/dir)
			// Exact zero only. Near-parallel lines still return a very distant point.
			if(dot == 0.0f) return null;                   //the vector are perpendicular, no intersection possible (eather line and plane are parallel or line lies at the plane)
			// Signed distance along Normal. It gives the true distance only when Normal is unit
			// length.
			var dist=Point3D.Dot(this.Normal,(this.Origin-lineP1));//the length of the difference from a point on the plane to the directional vector of the line (regardless of the length of the sight vektor)
			// Example: dist 2 and dot 4 give u = 0.5, the midpoint of P1 and P2.
			var u=dist/dot;                //enlarges the sight vector to fit the intersection point
			return lineP1+u*dir;
		}
		public Point2D? GetIntersectionUV(Point3D lineP1,Point3D lineP2)
		{
			var intPnt=GetIntersectionPoint(lineP1,lineP2);
			if(intPnt==null) return null;

			var vector=GetLatitudeUVVectors();
			var u=vector.u;
			var v=vector.v;

			Point3D vecPU=(Point3D)intPnt - Origin; //at[->shifted to zero]
			// Dividing by u·u keeps the coordinates correct even if u were not unit length.
			var uvX=Point3D.Dot(vecPU,u)/Point3D.Dot(u,u);
			var uvY=Point3D.Dot(vecPU,v)/Point3D.Dot(v,v);
			return new Point2D(uvX,uvY);
		}

		public (Point3D u, Point3D v) GetLatitudeUVVectors()
		{
			/*latitude base matrix. range independent for normal
			 *  RotateRange  | Y  | Z  |
			 *  ---------------------------------
			 *  X       step:360 | U1 | U2 |
			 *  X deviated       | U1 | U2 | 変わらないので無視できる
			 *  Z       step:180 | U2 | 不変 |
			 *  Z deviated       | U2 | 不変 | 基準自体を動かしてしまうので無視できない
			 */
			/*latitude base matrix. "U1-U2" range independent for normal
			 *  RotateRange  | U1 | U2 |
			 *  ---------------------------------
			 *  X & Z    step:360 | Y  | 不変 |
			 *  X & Z deviated2  | Y  | 不変 |  変わらないので無視できる
			 */

			var u1=Point3D.Cross(Point3D.UnitNY,Normal);
			// A normal parallel to the Y axis makes the first cross product vanish, so the X axis
			// is used as the fallback reference.
			if(u1.Length<0.000001f)
				u1=Point3D.Cross(Point3D.UnitNX,Normal);
			u1=u1.Normalized;
			// This is unit length only when Normal itself is unit length.
			var u2=Point3D.Cross(Normal,u1);
			return (u1,u2);
		}
		public (Point3D u, Point3D v) GetTrackballUVVectors()
		{
			/*trackball base matrix. range dependent for normal
			 *  RotateRange  | Y  | Z  |
			 *  ---------------------------------
			 *  X       step:360 | U1 | U2 |
			 *  X deviated       | U1 | U2 | Keeps the same, so it can be ignored
			 *  Z       step:180 | U2 | same |
			 *  Z deviated       | U2 | same | Since it moves the standard itself, it cannot be ignored 
			 */
			/*trackball base matrix. "U1-U2" range dependent for normal
			 *  RotateRange  | U1 | U2 |
			 *  -------------------------------------
			 *  X & Z    step:360 | Y  | same |
			 *  X & Z deviated2  | Y  | same | Keeps the same, so it can be ignored
			 */

			/*trackball base matrix. range dependent for normal
			 *  RotateRange  | Y    | Z   |
			 *  ---------------------------------
			 *  X       step:360 | U1   | U2  |
			 *  X deviated       | U1   | U2  | Keeps the same, so it can be ignored
			 *  Z       step:180 | U2   | same|
			 *  Z deviated       | Dev2 | same| Since it moves the standard itself, it cannot be ignored 
			 *  
			 *  (Dev2 Center is not actually center, so Dev is largely different from U2)
			 */

			//At 1.0f always products the identity plane(the normalized vector(0.0f,0.0f,1.0f) can interpret as z=1.0f-plane)
			var u1=Point3D.Cross(Point3D.UnitZ,Normal);//the result also the rotation axis, never becomes the x-unit-vector is initial
			if(u1.Length<0.000001f)
				return Normal.Z<0?(Point3D.UnitX,-Point3D.UnitY):(Point3D.UnitX,Point3D.UnitY); //no rotation, return the initial vectors; along -Z, the half turn about X
			// For unit vectors, the chord length |N-Z| equals 2·sin(θ/2), so θ = 2·asin(d).
			// Example: N = X gives a chord of √2, d ≈ 0.707 and θ = 90°.
			var d=Point3D.Distance(Normal,Point3D.UnitZ)/2.0f;   //the rotation axis must be seen as a center, therefore the division with 2
			var rotVecMat=Matrix4.RotationMatrix((float)(2.0*Math.Asin(d)),u1);
			// Rows 0 and 1 of the rotation are taken as the rotated u and v.
			return (new Point3D(rotVecMat[0,0],rotVecMat[0,1],rotVecMat[0,2]),new Point3D(rotVecMat[1,0],rotVecMat[1,1],rotVecMat[1,2]));
		}

		/// <summary>
		/// Returns the point for uv which lies at this plane
		/// </summary>
		public Point3D PointAtUV(Point3D u, Point3D v, Point2D uvFactor)
		{
			var newPos=this.Origin+(uvFactor.X*u)+(uvFactor.Y*v);
			return newPos;
		}
		public Point3D PointAtUV(Point2D uvFactor)
		{
			var (u,v)=GetLatitudeUVVectors();
			return PointAtUV(u,v,uvFactor);
		}

		public Matrix4 ToTrackballMatrix()
		{
			Matrix4 mat;

			// The order of the cross product here is the reverse of GetTrackballUVVectors, so the
			// rotation axis has the opposite sign.
			var axis=Point3D.Cross(this.Normal,Point3D.UnitZ);
			// Along -Z the axis vanishes too, but the normal needs a half turn, taken about X.
			if(axis.Length<0.000001f)
				mat=this.Normal.Z<0?Matrix4.RotationMatrix((float)Math.PI,Point3D.UnitX):Matrix4.Identity;  //無回転の場合は、回転軸ベクトルの長さは限りなく0になる
			else
			{
				var dist=Point3D.Distance(this.Normal,Point3D.UnitZ)/2.0f;
				mat=Matrix4.RotationMatrix((float)(2.0*Math.Asin(dist)),axis);
			}
			// Sets the translation part after the rotation has been chosen.
			mat.T3D=this.Origin;
			return mat;
		}
		public Matrix4 ToLatitudeMatrix()
		{
			/*latitude base matrix. range independent for normal
			 *  RotateRange  | Y  | Z  |
			 *  ---------------------------------
			 *  X       step:360 | U1 | U2 |
			 *  X deviated       | U1 | U2 |
			 *  Z       step:180 | U2 | same |
			 *  Z deviated       | U2 | same | Since it moves the standard itself, it cannot be ignored
			 */

			var w=this.Normal;
			var (u,v)=GetLatitudeUVVectors();
			// Columns are u, v, Normal and Origin, so this maps plane-local coordinates to world
			// coordinates.
			return new Matrix4(
					u.X, v.X, w.X, this.Origin.X,
					u.Y, v.Y, w.Y, this.Origin.Y,
					u.Z, v.Z, w.Z, this.Origin.Z,
					0, 0, 0, 1
				);
		}

		/// <summary>
		/// Calculates the orthogonal direction to the subject origin
		/// and output the intersection between the axis to the subject and the plane
		/// </summary>
		public float OrthogonalSubjectDistance(Point3D subjectOrigin)
		{
			// Equals a signed dot of Normal with the offset. A subject at Origin normalizes a zero
			// vector.
			var hypotenuse=Point3D.Distance(Origin,subjectOrigin);
			var cos=Point3D.Dot(Normal,((subjectOrigin-Origin).Normalized));
			return hypotenuse*cos;
		}

		public override string ToString()=>$"Origin:{Origin.ToString()}    Normal:{Normal.ToString()}";
	}
}
