using System.Collections.Generic;

namespace melveLia.Math3D
{
	/// <summary>
	/// Implements the performance of the Matrix 4 homography calculation
	/// </summary>
	public static class Homography
	{
		/// <summary>
		/// 4 point, solver from Matrix 4. Almost it is same as the Matrix 3, but the representation is a little different
		/// </summary>
		public static Matrix4 P4_M33(IList<Point2D> pa, IList<Point2D> pb)
		{
			// The elimination pivots on pa[0].X - pa[2].X; the pairs' order does not change the homography.
			if (pa[0].X == pa[2].X && pa[1].X != pa[2].X) return P4_M33(new[] { pa[1], pa[0], pa[2], pa[3] }, new[] { pb[1], pb[0], pb[2], pb[3] });
			double ax=pa[0].X;double ay=pa[0].Y;
			double bx=pa[1].X;double by=pa[1].Y;
			double cx=pa[2].X;double cy=pa[2].Y;
			double dx=pa[3].X;double dy=pa[3].Y;

			double ax2=pb[0].X;double ay2=pb[0].Y;
			double bx2=pb[1].X;double by2=pb[1].Y;
			double cx2=pb[2].X;double cy2=pb[2].Y;
			double dx2=pb[3].X;double dy2=pb[3].Y;

			double axax2 = ax*ax2;    double bxbx2 = bx*bx2;    double cxcx2 = cx*cx2;    double dxdx2 = dx*dx2;
			double axay2 = ax*ay2;    double bxby2 = bx*by2;    double cxcy2 = cx*cy2;    double dxdy2 = dx*dy2;
			double ayax2 = ay*ax2;    double bybx2 = by*bx2;    double cycx2 = cy*cx2;    double dydx2 = dy*dx2;
			double ayay2 = ay*ay2;    double byby2 = by*by2;    double cycy2 = cy*cy2;    double dydy2 = dy*dy2;

			// Coordinates are taken relative to point c, which reduces the system to 8 unknowns in
			// two blocks.
			double[,] aMaster = new double[2, 4] {{ax-cx,bx-cx,cx,dx-cx},{ay-cy,by-cy,cy,dy-cy}};
			double[,] bMaster = new double[3, 8] {{cxcx2-axax2,cxcx2-bxbx2,-cxcx2,cxcx2-dxdx2,cxcy2-axay2,cxcy2-bxby2,-cxcy2,cxcy2-dxdy2},
													{cycx2-ayax2,cycx2-bybx2,-cycx2,cycx2-dydx2,cycy2-ayay2,cycy2-byby2,-cycy2,cycy2-dydy2},
													{ax2-cx2,bx2-cx2,cx2,dx2-cx2,ay2-cy2,by2-cy2,cy2,dy2-cy2}
				};


			/********** start of LU decomposition ***********/
			double value1,value2;

			// Cross-multiplying avoids division until the pivots are known. Each row is scaled by
			// the pivot, so the later checks see the scaled values.
			value1=aMaster[0,0];
			value2=aMaster[0,1];
			aMaster[1,1]=aMaster[1,1]*value1-aMaster[1,0]*value2;
			bMaster[0,1]=bMaster[0,1]*value1-bMaster[0,0]*value2;
			bMaster[1,1]=bMaster[1,1]*value1-bMaster[1,0]*value2;
			bMaster[2,1]=bMaster[2,1]*value1-bMaster[2,0]*value2;
			bMaster[0,5]=bMaster[0,5]*value1-bMaster[0,4]*value2;
			bMaster[1,5]=bMaster[1,5]*value1-bMaster[1,4]*value2;
			bMaster[2,5]=bMaster[2,5]*value1-bMaster[2,4]*value2;
			value2=aMaster[0,3];
			aMaster[1,3]=aMaster[1,3]*value1-aMaster[1,0]*value2;
			bMaster[0,3]=bMaster[0,3]*value1-bMaster[0,0]*value2;
			bMaster[1,3]=bMaster[1,3]*value1-bMaster[1,0]*value2;
			bMaster[2,3]=bMaster[2,3]*value1-bMaster[2,0]*value2;
			bMaster[0,7]=bMaster[0,7]*value1-bMaster[0,4]*value2;
			bMaster[1,7]=bMaster[1,7]*value1-bMaster[1,4]*value2;
			bMaster[2,7]=bMaster[2,7]*value1-bMaster[2,4]*value2;
			
			value1=aMaster[1,1];
			value2=aMaster[1,3];
			bMaster[0,3]=bMaster[0,3]*value1-bMaster[0,1]*value2;
			bMaster[1,3]=bMaster[1,3]*value1-bMaster[1,1]*value2;
			bMaster[2,3]=bMaster[2,3]*value1-bMaster[2,1]*value2;
			bMaster[0,7]=bMaster[0,7]*value1-bMaster[0,5]*value2;
			bMaster[1,7]=bMaster[1,7]*value1-bMaster[1,5]*value2;
			bMaster[2,7]=bMaster[2,7]*value1-bMaster[2,5]*value2;
			value2=aMaster[1,0];
			aMaster[0,0]=aMaster[0,0]*value1;
			bMaster[0,0]=bMaster[0,0]*value1-bMaster[0,1]*value2;
			bMaster[1,0]=bMaster[1,0]*value1-bMaster[1,1]*value2;
			bMaster[2,0]=bMaster[2,0]*value1-bMaster[2,1]*value2;
			bMaster[0,4]=bMaster[0,4]*value1-bMaster[0,5]*value2;
			bMaster[1,4]=bMaster[1,4]*value1-bMaster[1,5]*value2;
			bMaster[2,4]=bMaster[2,4]*value1-bMaster[2,5]*value2;

			// The checks are on the pivot, before its reciprocal is taken.
			//this abends the singular matrix, here: the matrix constant
			if(System.Math.Abs(aMaster[0,0]) < 0.000000000001f) return null;

			value1=1.0f/aMaster[0,0];

			bMaster[0,0]*=value1;bMaster[1,0]*=value1;bMaster[2,0]*=value1;
			bMaster[0,4]*=value1;bMaster[1,4]*=value1;bMaster[2,4]*=value1;
			//this abends the singular matrix, here: the matrix constant
			if(System.Math.Abs(aMaster[1,1]) < 0.000000000001f) return null;

			value1=1.0f/aMaster[1,1];

			bMaster[0,1]*=value1;bMaster[1,1]*=value1;bMaster[2,1]*=value1;
			bMaster[0,5]*=value1;bMaster[1,5]*=value1;bMaster[2,5]*=value1;
			value1=aMaster[0,2];
			value2=aMaster[1,2];
			bMaster[0,2]-=(bMaster[0,0]*value1+bMaster[0,1]*value2);
			bMaster[1,2]-=(bMaster[1,0]*value1+bMaster[1,1]*value2);
			bMaster[2,2]-=(bMaster[2,0]*value1+bMaster[2,1]*value2);
			bMaster[0,6]-=(bMaster[0,4]*value1+bMaster[0,5]*value2);
			bMaster[1,6]-=(bMaster[1,4]*value1+bMaster[1,5]*value2);
			bMaster[2,6]-=(bMaster[2,4]*value1+bMaster[2,5]*value2);

			value1=bMaster[0,7];

			//this abends the singular matrix, here: the matrix constant
			if(System.Math.Abs(value1) < 0.000000000001f) return null;

			bMaster[1,7]/=value1;
			bMaster[2,7]/=value1;
			value1 = bMaster[0,0];
			bMaster[1,0]-= value1*bMaster[1,7];
			bMaster[2,0]-=value1*bMaster[2,7];
			value1 = bMaster[0,1];
			bMaster[1,1]-=value1*bMaster[1,7];
			bMaster[2,1]-=value1*bMaster[2,7];
			value1 = bMaster[0,2];
			bMaster[1,2]-=value1*bMaster[1,7];
			bMaster[2,2]-=value1*bMaster[2,7];
			value1 = bMaster[0,3];
			bMaster[1,3]-=value1*bMaster[1,7];
			bMaster[2,3]-=value1*bMaster[2,7];
			value1 = bMaster[0,4];
			bMaster[1,4]-=value1*bMaster[1,7];
			bMaster[2,4]-=value1*bMaster[2,7];
			value1 = bMaster[0,5];
			bMaster[1,5]-=value1*bMaster[1,7];
			bMaster[2,5]-=value1*bMaster[2,7];
			value1 = bMaster[0,6];
			bMaster[1,6]-=value1*bMaster[1,7];
			bMaster[2,6]-=value1*bMaster[2,7];

			value1 = bMaster[1,3];

			//this abends the singular matrix, here: the matrix constant
			if(System.Math.Abs(value1) < 0.000000000001f) return null;

			bMaster[2,3]/=value1;
			value1 = bMaster[1,0];
			bMaster[2,0]-=value1*bMaster[2,3];
			value1 = bMaster[1,1];
			bMaster[2,1]-=value1*bMaster[2,3];
			value1 = bMaster[1,2];
			bMaster[2,2]-=value1*bMaster[2,3];
			value1 = bMaster[1,4];
			bMaster[2,4]-=value1*bMaster[2,3];
			value1 = bMaster[1,5];
			bMaster[2,5]-=value1*bMaster[2,3];
			value1 = bMaster[1,6];
			bMaster[2,6]-=value1*bMaster[2,3];
			value1 = bMaster[1,7];
			bMaster[2,7]-=value1*bMaster[2,3];
			/****** end of LU decomposition ***********/

			return new Matrix4(
				(float)(bMaster[2,0]),(float)(bMaster[2,1]),(float)(bMaster[2,2]),0,
				(float)(bMaster[2,4]),(float)(bMaster[2,5]),(float)(bMaster[2,6]),0,
				(float)(bMaster[2,7]),(float)(bMaster[2,3]),1,0,
				0,0,0,1
				);
		}

		public static Matrix4 LS_M33(IList<Point2D> a, IList<Point2D> b, LA.EigenLSVector eigenSolver)
		{
			//enhance the accuracy of the pixel value(1/2 pixel error) by normalization
			Matrix4 returnMatrix=null;
			var pntCount=a.Count;
			Point2D translatea=Point2D.Origin, translateb=Point2D.Origin;
			Point2D scalea=Point2D.Origin, scaleb=Point2D.Origin;

			for(int i=0;i<pntCount;i++)
			{
				translatea+=a[i];
				translateb+=b[i];
			}
			translatea/=pntCount;
			translateb/=pntCount;

			//These scaling parameters is necesarry, because the numbers might be very big (pixel positions) or minute (fractions).
			for(int i=0;i<pntCount;i++)
			{
				scalea+=Point2D.Abs(a[i]-translatea);
				scaleb+=Point2D.Abs(b[i]-translateb);
			}
			// Returns null when all the points share an x or a y value, because the scale would
			// divide by zero.
			if(scalea.X<0.000000001f || scalea.Y<0.000000001f || scaleb.X<0.000000001f || scaleb.Y<0.000000001f)
				return null;

			//The result is the same, since 1/pntCount in all matrices cancels in the end, so it is omitted
			scalea=new Point2D(pntCount,pntCount)/scalea;
			scaleb=new Point2D(pntCount,pntCount)/scaleb;

			var eigenMat=new double[9,9];
			for(int i=0;i<pntCount;i++)
			{
				double ax=(a[i].X-translatea.X)*scalea.X;
				double ay=(a[i].Y-translatea.Y)*scalea.Y;
				double bx=(b[i].X-translateb.X)*scaleb.X;
				double by=(b[i].Y-translateb.Y)*scaleb.Y;

				// Standard DLT rows, two per correspondence. Only the upper triangle is
				// accumulated, and it is mirrored below.
				var row1=new[]{ax,ay,       1.0,    0.0,    0.0,    0.0,-ax*bx,-ay*bx,-bx};
				var row2=new[]{  0.0,  0.0,       0.0,ax,ay,       1.0,-ax*by,-ay*by,-by};

				for(int j1=0;j1<9;j1++)
				{
					for(int j2=j1;j2<9;j2++)
					{
						eigenMat[j1,j2] +=       row1[j1] * row1[j2]   + 
						                         row2[j1] * row2[j2];
					}
				}
			}

			for(int k1=0;k1<9;k1++)
			{
				for(int k2=0;k2<k1;k2++)
				{
					eigenMat[k1,k2]=eigenMat[k2,k1];
				}
			}

			// The solver must return the 9-vector for the smallest eigenvalue, or null.
			var lastRow=eigenSolver(eigenMat);

			if(lastRow==null)
				return null;

			//Input code to produce the right matrix
			returnMatrix=new Matrix4(
				(float)lastRow[0],(float)lastRow[1],(float)lastRow[2],0,
				(float)lastRow[3],(float)lastRow[4],(float)lastRow[5],0,
				(float)lastRow[6],(float)lastRow[7],(float)lastRow[8],0,
				0,0,0,1);

			var translateMatrix=new Matrix4(1.0f/scaleb.X,0,translateb.X,0,
				0,1.0f/scaleb.Y,translateb.Y,0,
				0,0,1.0f,0,
				0,0,0,1.0f);

			var scaleMatrix=new Matrix4(scalea.X,0,-translatea.X*scalea.X,0,
				0,scalea.Y,-translatea.Y*scalea.Y,0,
				0,0,1.0f,0,
				0,0,0,1.0f);

			// Undoes the normalization. The source side is normalized before H, and the target is
			// denormalized after it.
			returnMatrix.Multiply(scaleMatrix,Matrix4Order.Append);
			returnMatrix.Multiply(translateMatrix,Matrix4Order.Prepend);

			// Rescales so that [2,2] is 1. An H with h33 near 0 gives infinite entries.
			returnMatrix=(returnMatrix * (1.0f/returnMatrix[2,2]));

			return returnMatrix;
		}

		/// <summary>
		/// Value to compensate for perspective error.<br/>
		/// This value should be multiplied by the plane size.<br/>
		/// "subject2CameraPlaneDistance" is the eigenVector.
		/// </summary>
		public static float Homogeneous2WorldCoordinateCorrectionFactor(float cameraFocalLength, float subject2CameraPlaneDistance)
		{
			//If Distance == 0.0f, returns the plane size as it is
			if(subject2CameraPlaneDistance == 0.0f) return 1.0f;

			// Example: focal 50 and distance 200 give 1.25.
			return (1.0f + cameraFocalLength/subject2CameraPlaneDistance);
		}

		/// <summary>
		/// Value to compensate for perspective error.<br/>
		/// This value should be multiplied by the plane size.<br/>
		/// "subjectOrigin" is used for calculate "subject2CameraPlaneDistance" by "cameraPlane".
		/// </summary>
		public static float Homogeneous2WorldCoordinateCorrectionFactor(float cameraFocalLength, NormalPlane3D cameraPlane, Point3D subjectOrigin)
		{
			var subject2CameraPlaneDistance=cameraPlane.OrthogonalSubjectDistance(subjectOrigin);
			return Homogeneous2WorldCoordinateCorrectionFactor(cameraFocalLength,subject2CameraPlaneDistance);
		}

		/// <summary>
		/// The new source matrix for transform between the two camera planes.
		/// </summary>
		public static Matrix4 Source2TargetCameraPlaneMatrix(Matrix4 sourceCameraPlane2World, float sourceCameraCorrectionFactor, Matrix4 world2TargetCameraPlane)
		{
			// Cloned so that the caller's matrix is not modified by the in-place Scale and
			// Multiply.
			var m=sourceCameraPlane2World.Clone();

			m.Scale(sourceCameraCorrectionFactor,Matrix4Order.Append);
			m.Multiply(world2TargetCameraPlane,Matrix4Order.Prepend);


			return m;
		}
	}
}
