/*
 * Holds a view volume as near-plane bounds, near and far distances and an orthographic flag, and
 * turns it into 4x4 projection matrices. Bounds come from the constructors, from SetFoXY and its
 * single-angle wrappers, or are copied by Set, and the field-of-view and aspect properties are
 * recomputed from them on each read. ProjectionMatrix picks OrthogonalMatrix or FrustumMatrix by
 * the flag, and both perspective builders share FrustumCoefficients, which throws
 * DivideByZeroException when a quotient would exceed float range. The stereo helpers shift both
 * horizontal bounds by the same offset, one way for each eye.
 */
using System;
using System.Diagnostics;
using System.Drawing;

namespace melveLia.Math3D
{
	[DebuggerDisplay("Left:{Left} Top:{Top} Right:{Right} Bottom:{Bottom} Aspect:{Aspect} Fovx:{FovxDeg}° Fovy:{FovyDeg}°")]
	public struct Frustum
	{
		public float Near;
		public float Far;
		public float Left;   //minimum x viewing coordinate
		public float Right;  //maximum x viewing coordinate
		public float Bottom; //minimum y viewing coordinate//y board is top since apparently y is down in this rendering system
		public float Top;    //maximum y coordinate
		/// <summary>
		/// Only the int constructor sets this true; the other constructors and SetFoXY clear it,
		/// and Set leaves it unchanged.
		/// </summary>
		public bool Orthographic;

		/// <summary>
		/// The argument is ignored; the result is an orthographic unit square centred on the axis,
		/// with near 2 and far 1000.
		/// </summary>
		public Frustum(int dummy)
		{
			//default
			Near=+2f;
			Far=+1000f;
			Left=-0.5f;
			Right=+0.5f;
			Bottom=-0.5f;
			Top=+0.5f;
			Orthographic=true;
		}

		public Frustum(float left, float right, float bottom, float top, float znear, float zfar = 1e9f)
		{
			Near=znear;
			Far=zfar;
			Left=left;
			Right=right;
			Bottom=bottom;
			Top=top;
			Orthographic=false;
		}

		/// <summary>
		/// frustum with near plane appropriately centered and awnear=Abs(anear)
		/// this means zero skew! (not for stereo pairs)
		/// </summary>
		public Frustum(float width, float height, float znear, float zfar = 1e9f)
		{
			Near=znear;
			Far=zfar;
			Left=-(width)/2.0f;
			Right=(width)/2.0f;
			// Bottom takes +height/2 and Top -height/2, so width 640 and height 480 give Left
			// -320, Right 320, Bottom 240, Top -240, and Resolution returns 640 by 480.
			Bottom=(height)/2.0f;
			Top=-(height)/2.0f;
			Orthographic=false;
		}

		public SizeF Resolution
		{
			get
			{
				return new SizeF(Right-Left,Bottom-Top);
			}
		}

		public float Fovx
		{
			get
			{
				// With a positive Near, atan2(x, Near) is the angle of edge x seen from the eye,
				// so the difference spans both edges even when they are off-centre: Right 1, Left
				// -1, Near 1 gives π/4 + π/4 = π/2, or 90 degrees.
				return (float)(Math.Atan2(Right,Near)-Math.Atan2(Left,Near));
			}
		}
		public float Fovy
		{
			get
			{
				// Positive only when Top exceeds Bottom, so the bounds from the width-height
				// constructor give a negative angle.
				return (float)(Math.Atan2(Top,Near)-Math.Atan2(Bottom,Near));
			}
		}
		public float FovxDeg
		{
			get
			{
				return (float)(this.Fovx*180f/Math.PI);
			}
		}
		public float FovyDeg
		{
			get
			{
				return (float)(this.Fovy*180f/Math.PI);
			}
		}
		public float Aspect
		{
			get
			{
				var r=Right-Left;
				var t=Top-Bottom;
				// Throws when |r/t| would exceed float range, including t = 0 with a nonzero r;
				// when both are 0 the check passes and the division gives NaN. Left -2, Right 2,
				// Bottom -1, Top 1 gives 4/2 = 2.
				if(Math.Abs(t)<1.0f &&
					Math.Abs(r)>float.MaxValue*Math.Abs(t))
					throw new DivideByZeroException("Bad viewing frustum: aspect ratio cannot be computed.");
				return r/t;
			}
		}

		public void SetFoXY(float near, float far, float fovx, float fovy, float aspect)
		{
			// At most one angle may be nonzero; when both are zero the vertical branch runs with
			// angle 0 and all four bounds become 0.
			if(fovx!=0.0f && fovy!=0.0f)
				throw new Exception("fovx and fovy cannot both be non-zero.");
			if(fovx!=0.0f)
			{
				//fit to horizontal fov and aspect ratio
				Right=near*(float)Math.Tan(fovx/2.0);
				Left=-Right;
				// Height follows width over aspect: near 1, fovx π/2, aspect 2 gives Right 1, Left
				// -1, Top 0.5, Bottom -0.5.
				Top=(Right-Left)/aspect/2.0f;
				Bottom=-Top;
			}
			else
			{
				//fit to vertical fov and aspect ratio
				Top=near*(float)Math.Tan(fovy/2.0);
				Bottom=-Top;
				// Width is height times aspect: near 1, fovy π/2, aspect 2 gives Top 1, Bottom -1,
				// Right 2, Left -2.
				Right=((Top-Bottom)*aspect)/2.0f;
				Left=-Right;
			}
			Near=near;
			Far=far;
			this.Orthographic=false;
		}

		public void SetFoX(float fovx)
		{
			// Aspect is fixed at 1, so the frustum becomes square whatever its previous shape;
			// Near and Far are kept.
			SetFoXY(this.Near,this.Far,fovx,0.0f,1.0f);
		}
		public void SetFoY(float fovy)
		{
			SetFoXY(this.Near,this.Far,0.0f,fovy,1.0f);
		}

		public void Set(Frustum f)
		{
			this.Left=f.Left;
			this.Right=f.Right;
			this.Top=f.Top;
			this.Bottom=f.Bottom;
			this.Near=f.Near;
			this.Far=f.Far;
		}

		private static (float ax, float ay, float cx, float cy, float cz, float cw) FrustumCoefficients(float left, float right, float bottom, float top, float znear, float zfar = 1e9f)
		{
			// Each guard tests |numerator| > MaxValue·|denominator| only when |denominator| < 1,
			// the only case where the quotient can overflow.
			var sum_x=right+left;
			var diff_x=right-left;
			var sum_y=top+bottom;
			var diff_y=top-bottom;
			var sum_z=zfar+znear;
			var diff_z=zfar-znear;

			if((Math.Abs(diff_x)<1.0f && Math.Abs(sum_x)>float.MaxValue*Math.Abs(diff_x)) ||
				(Math.Abs(diff_y)<1.0f && Math.Abs(sum_y)>float.MaxValue*Math.Abs(diff_y)) ||
				(Math.Abs(diff_z)<1.0f && Math.Abs(sum_z)>float.MaxValue*Math.Abs(diff_z)))
				throw new DivideByZeroException("Bad viewing frustum: projection matrix cannot be computed.");

			//use float instead of double
			var cx=sum_x/diff_x;
			var cy=sum_y/diff_y;
			var cz=-sum_z/diff_z;
			// Left -1, right 1, bottom -1, top 1, near 1 and far 3 give cx 0, cy 0, cz -2, cw -3,
			// ax 1, ay 1.
			var cw=(-2.0f*zfar*znear);
			if(Math.Abs(diff_z)<1.0f && Math.Abs(cw)>float.MaxValue*Math.Abs(diff_z))
				throw new DivideByZeroException("Bad viewing frustum: projection matrix cannot be computed.");
			cw=cw/diff_z;
			var ax=(2.0f*znear)/diff_x;
			var ay=(2.0f*znear)/diff_y;
			// A zero width or height with a nonzero near makes |2·znear| exceed 0, so this throws
			// before the infinite ax or ay is returned.
			if((Math.Abs(diff_x)<1.0f && Math.Abs(2.0f*znear)>float.MaxValue*Math.Abs(diff_x)) ||
				(Math.Abs(diff_y)<1.0f && Math.Abs(2.0f*znear)>float.MaxValue*Math.Abs(diff_y)))
				throw new DivideByZeroException("Bad viewing frustum: projection matrix cannot be computed.");

			return (ax,ay,cx,cy,cz,cw);
		}

		/// <summary>
		/// Return the Matrix for the orthographic function. 
		/// </summary>
		public static Matrix4 OrthogonalMatrix(float left, float right, float bottom, float top, float znear, float zfar)
		{
			//description: this is the same matrix as glOrtho
			//use row=1, column=0 <- indexer
			//use float instead of double
			var sum_x=right+left;
			var diff_x=right-left;
			var sum_y=top+bottom;
			var diff_y=top-bottom;
			var sum_z=zfar+znear;
			var diff_z=zfar-znear;

			if((Math.Abs(diff_x)<1.0f && Math.Abs(sum_x)>float.MaxValue*Math.Abs(diff_x)) ||
				(Math.Abs(diff_y)<1.0f && Math.Abs(sum_y)>float.MaxValue*Math.Abs(diff_y)) ||
				(Math.Abs(diff_z)<1.0f && Math.Abs(sum_z)>float.MaxValue*Math.Abs(diff_z)))
				throw new DivideByZeroException("Bad viewing frustum: projection matrix cannot be computed.");

			var tx=-sum_x/diff_x;
			var ty=-sum_y/diff_y;
			var tz=-sum_z/diff_z;
			if((Math.Abs(diff_x)<1.0f && Math.Abs(2.0f)>float.MaxValue*Math.Abs(diff_x)) ||
				(Math.Abs(diff_y)<1.0f && Math.Abs(2.0f)>float.MaxValue*Math.Abs(diff_y)) ||
				(Math.Abs(diff_z)<1.0f && Math.Abs(2.0f)>float.MaxValue*Math.Abs(diff_z)))
				throw new DivideByZeroException("Bad viewing frustum: projection matrix cannot be computed.");
			// These map [left, right] onto [-1, 1]: the default bounds ±0.5 give sx 2 and tx 0,
			// and near 2 with far 1000 gives sz -2/998 and tz -1002/998.
			var sx=2.0f/diff_x;
			var sy=2.0f/diff_y;
			var sz=-2.0f/diff_z;

			Matrix4 m=new Matrix4(
				sx,  0f,   0f,   tx,
				0f,  sy,   0f,   ty,
				0f,  0f,   sz,   tz,
				0f,  0f,   0f,   1f
			);
			return m;
		}
		/// <summary>
		/// Return the Matrix for the frustum function.
		/// </summary>
		public static Matrix4 FrustumMatrix(float left, float right, float bottom, float top, float znear, float zfar = 1e9f)
		{
			//description: this is the same matrix as glFrustum
			(float ax, float ay, float cx, float cy, float cz, float cw)=FrustumCoefficients(left,right,bottom,top,znear,zfar);

			// The bottom row copies -z into w, so the later divide by w gives the perspective
			// foreshortening.
			Matrix4 m=new Matrix4(
				ax,  0f,   cx,   0f,
				0f,  ay,   cy,   0f,
				0f,  0f,   cz,   cw,
				0f,  0f,   -1f,  0f
			);
			return m;
		}
		/// <summary>
		/// Return the Matrix for the frustum function and also it's inverse.
		/// For Non-Inertial Frames
		/// </summary>
		public static (Matrix4 projection, Matrix4 nonInertial) FrustumNIMatrix(float left, float right, float bottom, float top, float znear, float zfar = 1e9f)
		{
			//description: this is the same matrix as glFrustum
			(float ax, float ay, float cx, float cy, float cz, float cw)=FrustumCoefficients(left,right,bottom,top,znear,zfar);

			// im is the exact inverse of fm; for example, row 2 of fm times column 3 of im is
			// cz·(-1) + cw·(cz/cw) = 0. Both znear and zfar must be nonzero, since cw =
			// -2·zfar·znear/(zfar-znear) is a divisor.
			Matrix4 fm=new Matrix4(
				ax,  0f,   cx,   0f,
				0f,  ay,   cy,   0f,
				0f,  0f,   cz,   cw,
				0f,  0f,   -1f,  0f
			);
			Matrix4 im=new Matrix4( // ax and ay can't be zero here
				1f/ax,  0f,    0f,    cx/ax,
				0f,  1f/ay,    0f,    cy/ay,
				0f,  0f,    0f,    -1f,
				0f,  0f,   1.0f/cw,  cz/cw
			);
			return (fm,im);
		}

		public static Matrix4 FrustumFocalLengthMatrix(float focalLength, float direction = -1.0f)
		{
			// Halving direction gives bounds of ±0.5. With the default -1, left and bottom are
			// +0.5 and right and top are -0.5, so focalLength 2 gives near 1 and ax = ay = -2.
			direction*=0.5f;
			return FrustumMatrix(-direction,direction,-direction,direction,focalLength/2.0f);
		}

		public static (Matrix4 projection, Matrix4 nonInertial) FrustumFocalLengthNIMatrix(float focalLength, float direction = -1.0f)
		{
			direction*=0.5f;
			return FrustumNIMatrix(-direction,direction,-direction,direction,focalLength/2.0f);
		}

		public static Matrix4 LeftEyeFrustumMatrix(float left, float right, float bottom, float top, float znear, float zfar, float eyeSeparation, float focalLength)
		{
			if(eyeSeparation <= 0.0f) throw new ArgumentException("eyeSeparation must be greater 0.0");
			if(focalLength <= 0.0f) throw new ArgumentException("focalLength must be greater 0.0");

			// Half the eye separation, scaled from the focal distance back to the near plane:
			// separation 0.064, near 0.1 and focal 2 give 0.0016, added to both x bounds here and
			// subtracted for the right eye.
			var offset=0.5f*eyeSeparation*znear/focalLength;
			return FrustumMatrix(left+offset,right+offset,bottom,top,znear,zfar);
		}
		/// <summary>
		/// Always perspective, whatever Orthographic holds.
		/// </summary>
		public Matrix4 LeftEyeFrustumMatrix(float eyeSeparation, float focalLength)
		{
			return LeftEyeFrustumMatrix(this.Left, this.Right, this.Bottom, this.Top, this.Near, this.Far, eyeSeparation, focalLength);
		}

		public static Matrix4 RightEyeFrustumMatrix(float left, float right, float bottom, float top, float znear, float zfar, float eyeSeparation, float focalLength)
		{
			if(eyeSeparation <= 0.0f) throw new ArgumentException("eyeSeparation must be greater 0.0");
			if(focalLength <= 0.0f) throw new ArgumentException("focalLength must be greater 0.0");

			var offset=0.5f*eyeSeparation*znear/focalLength;
			return FrustumMatrix(left-offset,right-offset,bottom,top,znear,zfar);
		}
		public Matrix4 RightEyeFrustumMatrix(float eyeSeparation,float focalLength)
		{
			return RightEyeFrustumMatrix(this.Left,this.Right,this.Bottom,this.Top,this.Near,this.Far,eyeSeparation,focalLength);
		}

		public Matrix4 ProjectionMatrix()
		{
			if(Orthographic)
			{
				return OrthogonalMatrix(this.Left,this.Right,this.Bottom,this.Top,this.Near,this.Far);
			}
			else
			{
				return FrustumMatrix(this.Left,this.Right,this.Bottom,this.Top,this.Near,this.Far);
			}
		}

		public static Frustum LeftEyeFrustum(float left, float right, float bottom, float top, float znear, float zfar, float eyeSeparation, float focalLength)
		{
			if(eyeSeparation<=0.0f) throw new ArgumentException("eyeSeparation must be greater 0.0");
			if(focalLength<=0.0f) throw new ArgumentException("focalLength must be greater 0.0");

			var offset=0.5f*eyeSeparation*znear/focalLength;
			return new Frustum(left+offset,right+offset,bottom,top,znear,zfar);
		}
		public Frustum LeftEyeFrustum(float eyeSeparation, float focalLength)
		{
			return LeftEyeFrustum(this.Left,this.Right,this.Bottom,this.Top,this.Near,this.Far,eyeSeparation,focalLength);
		}

		public static Frustum RightEyeFrustum(float left, float right, float bottom, float top, float znear, float zfar, float eyeSeparation, float focalLength)
		{
			if(eyeSeparation <= 0.0f) throw new ArgumentException("eyeSeparation must be greater 0.0");
			if(focalLength <= 0.0f) throw new ArgumentException("focalLength must be greater 0.0");

			var offset=0.5f*eyeSeparation*znear/focalLength;
			return new Frustum(left-offset,right-offset,bottom,top,znear,zfar);
		}
		public Frustum RightEyeFrustum(float eyeSeparation, float focalLength)
		{
			return RightEyeFrustum(this.Left,this.Right,this.Bottom,this.Top,this.Near,this.Far,eyeSeparation,focalLength);
		}

		public static Frustum FrustumFocalLength(float focalLength, float direction = -1.0f)
		{
			// Uses the same bounds as FrustumFocalLengthMatrix, as a perspective Frustum with far
			// 1e9.
			direction*=0.5f;
			return new Frustum(-direction,direction,-direction,direction,focalLength/2.0f);
		}
	}


}
