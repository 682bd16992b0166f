/*
 * Closed-form solvers for quadratic equations (float and double) and cubic equations. The roots
 * are written into the caller's array, which needs two elements for a quadratic and three for a
 * cubic. The return value is false when no real root is reported. SolveCubic hands a near-zero
 * leading coefficient to the double quadratic solver; otherwise it reduces the cubic to x^3 + px +
 * q and chooses the trigonometric or Cardano form from the discriminant.
 */
using System;

namespace melveLia.Math3D
{
    public static class Util
    {
        //-------------------------------------------------------------------------------
        public static bool SolveQuadratic(ref float[] x, float a, float b, float c)
        {
            float d;
            if (Math.Abs(a) < float.Epsilon) {
                if (Math.Abs(c) < float.Epsilon) {
                    // With a and c both zero, the roots are reported as 0 and 0 even when b is
                    // also zero.
                    x[0] = 0;
                    x[1] = 0;
                }
                else {
                    if (Math.Abs(b) < float.Epsilon) {
                        return false;
                    }
                    // The equation is linear, bx + c = 0, and its single root fills both slots.
                    d = -c / b;
                    x[0] = d;
                    x[1] = d;
                }
            }
            else if (System.Math.Abs(c) < float.Epsilon) {
                x[0] = 0;
                // A zero c lets the equation factor as x(ax + b), giving 0 and -b/a.
                x[1] = -b / a;
            }
            else if (Math.Abs(b) < float.Epsilon) {
                // A zero b leaves x^2 = -c/a. For example, a=1 and c=-4 give ±2, while a positive
                // -c/a... is not the case when -c/a is negative, which has no real root.
                d = -c / a;
                if (d < 0) { return false; }
                d = (float)Math.Sqrt(d);
                x[0] = d;
                x[1] = -d;
            }
            else {
                d = b * b - 4f * a * c;
                if (d < 0) { return false; }
                d = (float)Math.Sqrt(d);
                float frac = 0.5f / a;
                // For example, a=1, b=-3, c=2 gives a discriminant of 1 and frac=0.5, so the roots
                // are 2 and 1.
                x[0] = (-b + d) * frac;
                x[1] = (-b - d) * frac;
            }
            return true;
        }
        //-------------------------------------------------------------------------------
        // from https://de.wikipedia.org/wiki/Quadratische_Gleichung
        public static bool SolveQuadratic(ref double[] x, double a, double b, double c)
        {
            double d;
            // The same branch structure as the float overload, with double.Epsilon as the zero
            // threshold.
            if (Math.Abs(a) < double.Epsilon) {
                if (Math.Abs(c) < double.Epsilon) {
                    x[0] = 0;
                    x[1] = 0;
                }
                else {
                    if (Math.Abs(b) < double.Epsilon) {
                        return false;
                    }
                    d = -c / b;
                    x[0] = d;
                    x[1] = d;
                }
            }
            else if (System.Math.Abs(c) < double.Epsilon) {
                x[0] = 0;
                x[1] = -b / a;
            }
            else if (Math.Abs(b) < double.Epsilon) {
                d = -c / a;
                if (d < 0) { return false; }
                d = Math.Sqrt(d);
                x[0] = d;
                x[1] = -d;
            }
            else {
                d = b * b - 4.0 * a * c;
                if (d < 0) { return false; }
                d = Math.Sqrt(d);
                double frac = 0.5 / a;
                x[0] = (-b + d) * frac;
                x[1] = (-b - d) * frac;
            }
            return true;
        }
        //-------------------------------------------------------------------------------
        // Cubic solver..
        public static bool SolveCubic(ref double[] x, double a, double b, double c, double d)
        {
            if (Math.Abs(a) < double.Epsilon) {
                // Only x[0] and x[1] are written on this path, and x[2] keeps its previous value.
                return Util.SolveQuadratic(ref x, b, c, d);
            }

            // Normalize by the leading coefficient: x^3 + a x^2 + b x + c = 0
            double lead = a;
            // a is overwritten first, so the original leading coefficient is kept in lead, and b,
            // c, d are read before they change.
            a = b / lead;
            b = c / lead;
            c = d / lead;

            // substitute x = y - A/3 to eliminate quadric term: 
            // x^3 + px + q = 0
            double sq_A = a * a;
            double p = (3.0 * b - sq_A) / 3.0;
            double frac_p3 = p / 3.0;
            // q and p are the coefficients of the depressed cubic y^3 + py + q after substituting
            // x = y - a/3.
            double q = (2.0 * a * a * a - 9.0 * a * b + 27.0 * c) / 27.0;
            double frac_q2 = q / 2.0;

            // Calculate discriminant (i.e. expression in square root)
            double discriminant = frac_q2 * frac_q2 + frac_p3 * frac_p3 * frac_p3;

            if (discriminant < 0.0) {
                // 3 real roots
                double mp3 = -p / 3.0;
                double mp33 = mp3 * mp3 * mp3;
                if (mp3 < 0) {
                    return false;
                }

                double sqrt_mp33 = Math.Sqrt(mp33);
                double cos_phi = -q / (2.0 * sqrt_mp33);
                // Clamped to [-1,1] because rounding can push the value slightly outside Acos's
                // domain, which would give NaN.
                double phi = Math.Acos(cos_phi < -1.0 ? -1.0 : (cos_phi > 1.0 ? 1.0 : cos_phi));
                // t = cuberoot(sqrt(mp3^3)) equals sqrt(-p/3).
                double t = cuberoot(sqrt_mp33);
                double t2 = 2.0 * t;
                x[0] = t2 * Math.Cos(phi / 3.0) - a / 3.0;
                x[1] = t2 * Math.Cos((phi + 2.0 * Math.PI) / 3.0) - a / 3.0;
                // The three roots are spaced 120 degrees apart and shifted back by a/3. For
                // example, x^3 - 6x^2 + 11x - 6 gives p=-1, q=0 and phi=pi/2, so t2 is about
                // 1.1547 and the roots are 3, 1 and 2.
                x[2] = t2 * Math.Cos((phi + 4.0 * Math.PI) / 3.0) - a / 3.0;
            }
            else if (Math.Abs(discriminant) < double.Epsilon) {
                // 2 real roots
                double temp = frac_q2 < 0 ? cuberoot(-frac_q2) : -cuberoot(frac_q2);
                x[0] = 2 * temp - a / 3.0;
                x[1] = -temp - a / 3.0;
                // A zero discriminant gives a single root 2u and a double root -u, where u is the
                // cube root of -q/2.
                x[2] = x[1];
            }
            else {
                // 1 real root (+ 2 conjugates)
                double sqrt_discriminant = Math.Sqrt(discriminant);
                double temp1 = cuberoot(sqrt_discriminant - frac_q2);
                double temp2 = cuberoot(sqrt_discriminant + frac_q2);
                // This is Cardano's formula. The single real root fills all three slots.
                x[0] = temp1 - temp2 - a / 3.0;
                x[1] = x[0];
                x[2] = x[0];
                return true;
            }
            return true;
        }

        private static double cuberoot(double v)
        {
            if (v < 0.0) {
                // Math.Pow returns NaN for a negative base with a fractional exponent, so the sign
                // is handled here and the root taken of the magnitude.
                return -Math.Pow(-v, 1.0 / 3.0);
            }
            return Math.Pow(v, 1.0 / 3.0);
        }
        //-------------------------------------------------------------------------------
    }
}
