/*
 * Static helpers that convert between equirectangular angles, unit-sphere vectors and a flat
 * screen plane. Theta turns from +Z toward +X and phi tilts toward +Y. Screen points sit on the
 * plane z = 0.5, and SphereToScreen projects back onto it by dividing by 2z. ScreenToTexture
 * chains pixel normalisation, the sphere conversion and scaling by the covered angle range into
 * texture pixels. The parallax helpers shift theta by cos(theta) times a constant, and
 * SolveSphereThetaParallax inverts that shift.
 */
using System;
using System.Collections.Generic;

using melveLia.Math3D;

using System.Drawing;

public static class EquirectangularUtil
{

    /// <summary>
    /// returns Point2D{360,180}
    /// </summary>
    public static Point2D FullFisheyeRadians()
    {
        // Full sphere: 2π radians across and π radians top to bottom; FisheyeRadians(0.5) gives π
        // and π/2.
        return new Point2D( (float) Math.PI * 2 , (float) Math.PI );
    }

    /// <summary>
    /// returns Point2D{360*v,180*v}
    /// </summary>
    public static Point2D FisheyeRadians( float v )
    {
        return new Point2D( (float) Math.PI * 2 * v , (float) Math.PI * v );
    }

    /// <summary>
    /// Returns a unit vector; theta = 0, phi = 0 gives (0, 0, 1).
    /// </summary>
    public static Point3D SphereToCart3D( float theta , float phi )
    {
        float sinTheta = (float) Math.Sin( theta );
        float cosTheta = (float) Math.Cos( theta );
        float sinPhi = (float)Math.Sin(phi);
        float cosPhi = (float)Math.Cos(phi);

        float x = cosPhi * sinTheta;
        float z = cosPhi * cosTheta;
        float y = sinPhi;

        return new Point3D( x , y , z );
    }

    /// <param name="p">Point2D whith x=theta=0..2PI and y=phi=-PI/2..PI/2</param>
    public static Point3D SphereToCart3D( Point2D p )
    {
        return SphereToCart3D( p.X , p.Y );
    }

    /// <summary>
    /// Theta comes from Atan2, so it lies in -π..π, and phi in -π/2..π/2. Dividing by the length
    /// lets non-unit vectors work, while a zero vector yields NaN for phi.
    /// </summary>
    public static Point2D CartToSphere( Point3D p )
    {
        float len = p.Length ;

        float theta = (float) Math.Atan2( p.X , p.Z );
        float phi =  (float) Math.Asin( p.Y / len );
        return new Point2D( theta , phi );
    }

    /// <summary>
    /// The matrix is orthonormal, so TraceSphereLine120 inverts it with a transpose. Reading the
    /// arguments row by row, its last column equals SphereToCart3D(theta, phi).
    /// </summary>
    public static Matrix4 SphereToRotationMatrix( float theta, float phi )
    {
        float sinTheta = (float) Math.Sin( theta );
        float cosTheta = (float) Math.Cos( theta );
        float sinPhi = (float)Math.Sin(phi);
        float cosPhi = (float)Math.Cos(phi);

        return Matrix4.Matrix3x3(
            cosTheta,  -sinPhi*sinTheta,     cosPhi*sinTheta ,
            0.0f   ,    cosPhi     ,        sinPhi ,
            -sinTheta,   -sinPhi*cosTheta,    cosPhi*cosTheta );
    }

    public static Matrix4 SphereToRotationMatrix( Point2D p )
    {
        return SphereToRotationMatrix( p.X , p.Y );
    }

    /// <summary>
    /// Rotates both ends into a frame centred on their mean angles, projects them onto the plane z
    /// = 1 and interpolates linearly there. Straight lines on that plane map back to great-circle
    /// arcs. With segments = 5, the interior t values are 1/4, 2/4 and 3/4, giving 5 points in all;
    /// 2 or fewer gives only the two ends.
    /// </summary>
    public static void TraceSphereLine120( ICollection<Point2D> store , Point2D p0 , Point2D p1 , int segments )
    {
        store.Add( p0 );

        if (segments > 2) {
            Matrix4 m3 = SphereToRotationMatrix( (p0 + p1) / 2 );
            Matrix4 iv = m3.Transpose();

            Point3D lp0 = iv * SphereToCart3D( p0 );
            Point3D lp1 = iv * SphereToCart3D( p1 );

            // Division by Z puts both ends on the z = 1 plane, which requires each to lie in front
            // of the midpoint frame.
            lp0 /= lp0.Z;

            Point3D d = lp1 / lp1.Z - lp0;

            for(int i = 1; i < segments-1; i++) {
                float t = (float) i / (float)(segments - 1);

                Point3D p = lp0 + d * t;
                // The result is not unit length, but CartToSphere tolerates that.
                p = m3 * p;

                Point2D p3 = EquirectangularUtil.CartToSphere( p );
                store.Add( p3 );
            }
        }
        store.Add( p1 );
    }

    public static void TraceSphereLine120( ICollection<Point2D> store , float theta0 , float phi0 , float theta1 , float phi1 , int segments )
    {
        TraceSphereLine120( store , new Point2D( theta0 , phi0 ) , new Point2D( theta1 , phi1 ) , segments );
    }

    public static float SphereThetaParallax( float a , float c )
    {
        return a - (float) Math.Cos( a ) * c;
    }


    /// <summary>
    /// Fixed-point iteration a = y + cos(a)·c, run exactly five times from a = y. It converges when
    /// |c| &lt; 1, since the update then changes by less than the change in a.
    /// </summary>
    public static float SolveSphereThetaParallax( float y , float c )
    {
        // interate for inverted parallax

        float a = y;

        int iteration = 5;
        while (--iteration >= 0) {
            a = y + (float) Math.Cos( a ) * c;
        }

        return a;
    }


    public static Point2D CartToShpereParallax( Matrix4 rm , Point3D p , float pupilTheta )
    {
        Point2D sp = CartToSphere( rm * p );
        // Same shift as SphereThetaParallax, applied with pupilTheta as c after rotation by rm.
        sp.X =  sp.X - (float)Math.Cos( sp.X ) * pupilTheta;

        return sp;
    }

    public static Point2D SphereToScreen( float theta, float phi, Matrix4  rm )
    {
        Point3D p0 = SphereToCart3D( theta, phi );

        // rotate
        p0 = rm * p0;

        // Dividing x and y by 2z projects the point along its ray onto z = 0.5, undoing
        // ScreenToSphere; for z = 0 they are left unscaled.
        float cm = p0.Z * 2;
        if (cm != 0) {
            p0.X /= cm;
            p0.Y /= cm;
        }

        return new Point2D( p0.X, p0.Y  );
    }

    public static Point2D SphereToScreen( float theta , float phi )
    {
        Point3D p0 = SphereToCart3D( theta , phi );
        float cm = p0.Z*2;
        if (cm != 0) {
            p0.X /= cm;
            p0.Y /= cm;
        }

        return new Point2D( p0.X , p0.Y );
    }

    public static Point2D SphereToScreen( Point2D p , Matrix4 rm )
    {
        return SphereToScreen( p.X , p.Y , rm );
    }

    public static Point2D SphereToScreen( Point2D p )
    {
        return SphereToScreen( p.X, p.Y );
    }


    public static Point2D ScreenToSphere( Point2D texturePoint , Matrix4 rm )
    {
        // Places the 2D point on the plane z = 0.5, one unit wide from -0.5 to 0.5, before
        // rotating it.
        Point3D p = new Point3D( texturePoint, 0.5f );

        // counter-rotate
        p = rm * p;
        return CartToSphere( p );
    }

    public static Point2D ScreenToSphere( float x, float y )
    {
        Point3D p = new Point3D( x, y, 0.5f  );
        return CartToSphere( p );
    }

    /// <summary>
    /// Pixel coordinates are first mapped to -0.5..0.5, then angles are divided by the covered
    /// range and shifted by 0.5. Example: the screen centre gives (0, 0, 0.5), so theta = 0 and phi
    /// = 0, which lands at the texture centre (W/2, H/2).
    /// </summary>
    public static Point2D ScreenToTexture( Point2D p , Matrix4 rm, SizeF screenSize, SizeF textureSize, Point2D fisheyeRadians )
    {
        float xn = p.X / (float)screenSize.Width - 0.5f;
        float yn = p.Y / (float)screenSize.Height - 0.5f;

        Point2D  p0 = ScreenToSphere( new Point2D( xn , yn ) , rm );

        p0.X = (p0.X / fisheyeRadians.X + 0.5f) * textureSize.Width;
        p0.Y = (p0.Y / fisheyeRadians.Y + 0.5f) * textureSize.Height;

        return p0;
    }

    public static Point2D ScreenToTexture( Point2D p , SizeF screenSize , SizeF textureSize , Point2D fisheyeRadians )
    {
        float xn = p.X / (float) screenSize.Width - 0.5f;
        float yn = p.Y / (float) screenSize.Height - 0.5f;

        Point2D p0 = ScreenToSphere( xn , yn );

        p0.X = (p0.X / fisheyeRadians.X + 0.5f) * textureSize.Width;
        p0.Y = (p0.Y / fisheyeRadians.Y + 0.5f) * textureSize.Height;

        return p0;
    }


    public static Point2D ScreenToTexture( Point2D p, Matrix4 rm, SizeF screenSize, SizeF textureSize  )
    {
        return ScreenToTexture( p , rm , screenSize , textureSize , FullFisheyeRadians() );
    }

    public static Point2D ScreenToTexture( Point2D p, SizeF screenSize, SizeF textureSize)
    {
        return ScreenToTexture( p , screenSize , textureSize , FullFisheyeRadians() );
    }

    /// <summary>
    /// Angle in radians between the eye's ray straight ahead to the screen plane and its ray to the
    /// figure at (0, 0, figureDepth); Acos of the unit-vector dot product gives 0..π. An eye on +X
    /// gets the negated angle, and an eye at the origin looking at positive depth gets 0.
    /// </summary>
    public static float PupilThetaDepthAngleOffset( Point3D eyeOrigin , float figureDepth )
    {
        Point3D p = new Point3D( eyeOrigin.X , eyeOrigin.Y, 0.5f );
        Point3D q = new Point3D( 0f , 0f , figureDepth );

        Point3D vp = p - eyeOrigin;
        Point3D vq = q - eyeOrigin;

        vp.Normalizing();
        vq.Normalizing();

        float d = (float) Math.Acos( Point3D.Dot( vp , vq ) );
        if (eyeOrigin.X > 0.0f) {
            d = -d;
        }
        return d;
    }

    public static float PupilThetaDepthAngleOffset( float pupilDistance , float figureDepth )
    {
        // Each eye sits half the pupil distance off the centre line; this overload places it on
        // +X, so its result is never positive.
        return PupilThetaDepthAngleOffset( new Point3D( pupilDistance * 0.5f , 0.0f , 0.0f ) , figureDepth );
    }
}
