using System;

namespace melveLia.Math3D
{
    /// <summary>
    /// Converts spherical angles into points on the unit sphere.
    /// </summary>
    public static class SphereUtil
    {
        //----------------------------------------------------------------------------
        // Berechnet ausgehend vom Winkel phi (Grad) zwischen der Projektion des 
        // Vektors p in die (Weltkoordinaten) x-y-Ebene und der x-Achse und theta (Grad) 
        // zwischen dem Vektor p und der z-Achse einen normalisierten Punkt auf einer
        // Einheitskugel als Vektor.
        public static Point3D Point3DFromPolarAnglesInDeg(float phi, float theta)
        {
            // Degrees are converted to radians before the radian overload is called.
            return SphereUtil.Point3DFromPolarAngles(SphereUtil.Deg2Rad(phi), SphereUtil.Deg2Rad(theta));
        }
        //----------------------------------------------------------------------------
        private static float Rad2Deg(float rad)
        {
            return rad * (180.0f / (float)Math.PI);
        }
        private static double Rad2Deg(double rad)
        {
            return rad * (180.0 / Math.PI);
        }
        private static float Deg2Rad(float deg)
        {
            return deg * ((float)Math.PI / 180.0f);
        }
        private static double Deg2Rad(double deg)
        {
            return deg * (Math.PI / 180.0);
        }
        //----------------------------------------------------------------------------
        // Berechnet ausgehend vom Winkel phi ((RAD)) zwischen der Projektion des 
        // Vektors p (im Weltkoordinaten) x-y-Ebene und der x-Achse (Azimuth) 
        // und theta ((RAD))
        // zwischen dem Vektor p und der z-Achse einen normalisierten Punkt auf 
        // einer Einheitskugel als Vektor.
        // From Iteration 4 of http://forum.doom9.org/showthread.php?t=105814
        public static Point3D Point3DFromPolarAngles(float phi, float theta)
        {
            // theta is measured from +z and phi from +x in the x-y plane. Examples: theta=90°,
            // phi=0 gives (1,0,0); theta=0 gives (0,0,1) for any phi. The length is 1 up to float
            // rounding.
            return new Point3D(
                (float)(Math.Sin(theta) * Math.Cos(phi)),
                (float)(Math.Sin(theta) * Math.Sin(phi)),
                (float)Math.Cos(theta)
                );
        }
        //----------------------------------------------------------------------------
    }
}
