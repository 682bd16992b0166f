/*
 * Estimates a 2D similarity transform that maps one point set onto another: one rotation, a
 * uniform scale and a translation. Robust variants first pick the inlier points.
 * FindAffine2DTransform is the closed-form core. The LMedS, LLMedS, RANSAC and RANSACmE entry
 * points each fit candidate pairs with it and score every point by squared reprojection error
 * through Transform2D. Each then chooses an inlier set and refits the core on those points alone.
 * The two point arrays are paired by index, and count limits the work to the first count pairs.
 * Pairs are enumerated exhaustively up to 12 points and drawn with an unseeded Random beyond that,
 * so results on larger sets can differ between calls.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace melveLia.Math3D
{
    // algorithms for affine transformation estimation grabbed from OpenCV
    // http://docs.opencv.org/modules/imgproc/doc/geometric_transformations.html#estimateaffine3d


    public static class GeometricTransformEstimator
    {

        #region Classes

        /// <summary>
        /// Holds a rotation in radians, a per-axis scale and a translation. The matrix builders map
        /// a point p to R·(Scale∘p)+Translate: scale each axis, apply the standard rotation matrix,
        /// then shift.
        /// </summary>
        [DebuggerDisplay("Translate:{Translate} Rotation:{RotationDeg}° Scale:{Scale}")]
        public class Transform2D
        {
            public Point2D    Translate;
            public Point2D    Scale;
            public float      Rotation;

            public        Transform2D () { }
            public        Transform2D ( Point2D translate, float rad, Point2D scale )
            {
                Translate   = translate;
                Scale       = scale;
                Rotation    = rad;
            }

            public float  RotationDeg
            {
                [DebuggerStepThrough] get { return (float)(Rotation * 180 / Math.PI); }
            }

            /// <summary>
            /// This 3D form treats x and y exactly as ToMatrix2x3 does and passes z through
            /// unchanged and unshifted, for use with Point3D data.
            /// </summary>
            public Matrix4 ToMatrix ()
            {
                float   sinF = (float)Math.Sin(Rotation);
                float   cosF = (float)Math.Cos(Rotation);
                float   sx   = Scale.X;
                float   sy   = Scale.Y;

                return Matrix4.Matrix3x4(cosF*sx, -sinF*sy, 0,  Translate.X,
                                         sinF*sx,  cosF*sy, 0,  Translate.Y,
                                         0,        0,       1,  0);
            }

            public Matrix4 ToMatrix2x3 ()
            {
                float   sinF = (float)Math.Sin(Rotation);
                float   cosF = (float)Math.Cos(Rotation);
                float   sx   = Scale.X;
                float   sy   = Scale.Y;

                return Matrix4.Matrix2x3(cosF*sx, -sinF*sy,  Translate.X,
                                         sinF*sx,  cosF*sy,  Translate.Y);
            }

            /// <summary>
            /// Returns the mean squared distance between toPoints[i] and the transformed
            /// fromPoints[i] over the entries whose mask is true. toPoints and pointMask must be at
            /// least as long as fromPoints. It returns 0 when the input is empty or the mask
            /// excludes everything, so 0 alone does not prove a perfect fit. Example: two masked
            /// points with errors 1 and 4 give 2.5.
            /// </summary>
            public float  ReprojectError ( Point2D[] fromPoints, Point2D[] toPoints, bool[] pointMask = null )
            {
                if ( fromPoints.Length == 0 )
                    return 0;

                float   error = 0;
                int     count = 0;
                Matrix4 mat   = ToMatrix2x3 ();

                for ( int i = fromPoints.Length; --i >= 0; )
                    if ( pointMask == null || pointMask[i] )
                    {
                        error += (toPoints[i] - mat.TransformAffinePoint2D(fromPoints[i])).LengthSquared;
                        count ++;
                    }

                if ( count != 0 )
                    return error / count;

                return 0;
            }
            /// <summary>
            /// Unmasked 3D variant: the squared distances are summed and divided by the full length
            /// of fromPoints.
            /// </summary>
            public float  ReprojectError ( Point3D[] fromPoints, Point3D[] toPoints )
            {
                if ( fromPoints.Length == 0 )
                    return 0;

                float   error = 0;
                Matrix4 mat   = ToMatrix ();

                for ( int i = fromPoints.Length; --i >= 0; )
                    error += (toPoints[i] - mat.TransformAffinePoint3D(fromPoints[i])).LengthSquared;

                return error / fromPoints.Length;
            }

            /// <summary>
            /// Fills one squared distance per fromPoints element instead of averaging them. Any
            /// threshold later compared against these values is therefore in squared-distance
            /// units.
            /// </summary>
            public void   ReprojectError ( Point2D[] fromPoints, Point2D[] toPoints, out float[] error )
            {
                error = new float[fromPoints.Length];

                if ( fromPoints.Length == 0 )
                    return;

                Matrix4 mat = ToMatrix2x3 ();

                for ( int i = fromPoints.Length; --i >= 0; )
                    error[i] = (toPoints[i] - mat.TransformAffinePoint2D(fromPoints[i])).LengthSquared;
            }
            /// <summary>
            /// Covers only the first count pairs, so the array is exactly count long and error[i]
            /// belongs to point i. The LMedS and RANSAC helpers depend on that indexing.
            /// </summary>
            public void   ReprojectError ( Point2D[] fromPoints, Point2D[] toPoints, int count, out float[] error )
            {
                error = new float[count];

                if ( count == 0 )
                    return;

                Matrix4 mat = ToMatrix2x3 ();

                for ( int i = count; --i >= 0; )
                    error[i] = (toPoints[i] - mat.TransformAffinePoint2D(fromPoints[i])).LengthSquared;
            }

            public override string ToString ()
            {
                return string.Format("R:{0:0.000}°  T:{1:0.0000}; {2:0.0000}  S:{3:0.0000}; {4:0.0000}",
                                      Rotation*180/Math.PI, Translate.X, Translate.Y, Scale.X, Scale.Y);
            }
        }

        /// <summary>
        /// Bit flags for FindAffine2DTransform. Only the Rotation and Scale bits are tested there,
        /// and translation is computed whatever the flags hold.
        /// </summary>
        [Flags]
        public enum Attr
        {
            None        = 0,
            Translate   = 1<<0,
            Rotation    = 1<<1,
            Scale       = 1<<2,
            All         = Translate | Rotation | Scale,
        }

        #endregion

        #region Affine3DEstimator

        /// <summary>
        /// Rotates p about the origin by the angle whose sine and cosine are given, with the same
        /// matrix as Transform2D. With sinF 0 and cosF 1 it returns p unchanged.
        /// </summary>
        private static Point2D    RotatePoint ( float sinF, float cosF, Point2D p )
        {
            return new Point2D(cosF*p.X - sinF*p.Y, cosF*p.Y + sinF*p.X);
        }

        /// <summary>
        /// Closed-form fit on the first count pairs in three steps: centroids, then a rotation from
        /// Det and length products of centred vectors, then a uniform scale from the ratio of
        /// spreads. Each step keeps translate such that the source centroid lands on the target
        /// centroid. count must be positive because the centroids divide by it. Two distinct pairs
        /// are enough to fix a similarity, which is why the robust estimators call this on pairs.
        /// </summary>
        public static Transform2D   FindAffine2DTransform ( IList<Point2D> fromPoints, IList<Point2D> toPoints, int count, Attr attr = Attr.All )
        {
            Point2D     translate = Point2D.Origin;
            Point2D     scale     = new Point2D (1, 1);

            Point2D     mean_src    = Point2D.Origin;
            Point2D     mean_dst    = Point2D.Origin;
            float       rotation    = 0;
            float       sinF        = 0;
            float       cosF        = 1;

            // center of mass of both point sets
            for ( int i = 0;  i < count;  ++ i )
            {
                mean_src += fromPoints[i];
                mean_dst += toPoints[i];
            }
            mean_src /= count;
            mean_dst /= count;

            // This pure-translation result is returned as is when neither Rotation nor Scale is
            // requested, or when both stages skip on degenerate input.
            translate = mean_dst - mean_src;

            if ( (attr & Attr.Rotation) != 0 )
            {
                // rotate to match point directions
                float   rotateNum   = 0;
                float   rotateDenom = 0;

                for ( int i = 0;  i < count;  ++ i )
                {
                    Point2D     p1  = fromPoints[i] - mean_src;
                    Point2D     p2  = toPoints[i] - mean_dst;

                    rotateNum   += Point2D.Det (p1, p2);
                    // The denominator is the sum of |p1|·|p2|, so the ratio is a length-weighted
                    // average of the per-pair Det over lengths.
                    rotateDenom += (float)Math.Sqrt(p2.LengthSquared * p1.LengthSquared);
                }

                // If every centred vector has zero length, as when all points coincide, rotation
                // stays 0 with sinF 0 and cosF 1.
                if ( rotateDenom > float.Epsilon )
                {
                    sinF        = rotateNum / rotateDenom;
                    // Taking the nonnegative root for cos keeps the result of Atan2 within -90° to
                    // +90°.
                    cosF        = (float)Math.Sqrt(1 - sinF*sinF);
                    rotation    = (float)Math.Atan2 (sinF, cosF);

                    // Adds mean_src − R·mean_src, making translate equal mean_dst − R·mean_src.
                    // The rotation then turns about the source centroid and the centroids still
                    // match.
                    translate  += new Point2D((1 - cosF)*mean_src.X + sinF*mean_src.Y,
                                              (1 - cosF)*mean_src.Y - sinF*mean_src.X);
                }
            }
            if ( (attr & Attr.Scale) != 0 )
            {
                float   sumDist = 0;
                float   sumTo   = 0;
                Point2D sumRotated = Point2D.Origin;
                // meanRotated is R·mean_src. R is the identity whenever the rotation step was
                // skipped or found no usable vectors.
                Point2D meanRotated = RotatePoint(sinF, cosF, mean_src);

                for ( int i = 0; i < count; ++ i )
                {
                    Point2D     fromRotated = RotatePoint(sinF, cosF, fromPoints[i]);
                    // At this point translate equals mean_dst − R·mean_src in every case, because
                    // without rotation R is the identity.
                    Point2D     toShifted   = toPoints[i] - translate;

                    sumRotated += fromRotated;
                    // Each spread is measured about its own centroid: toShifted - meanRotated is
                    // toPoints[i] - mean_dst. Scale is the square root of the ratio: a spread of 4
                    // against 1 gives 2.
                    fromRotated -= meanRotated;
                    toShifted   -= meanRotated;

                    sumDist += fromRotated.LengthSquared;
                    sumTo   += toShifted.LengthSquared;
                }

                // If either set has no spread, scale stays (1, 1) and translate keeps its value
                // from the rotation step.
                if ( sumDist > float.Epsilon  && sumTo > float.Epsilon )
                {
                    // Example with Attr.Scale only, from (0,0),(1,0) to (0,0),(2,0): the centred
                    // spreads are 0.5 and 2, the ratio is 4 and the scale is 2. Translate then
                    // becomes (1,0) − (0.5,0)·2 = (0,0), so x maps to 2x.
                    float   sa  = (float) Math.Sqrt(sumTo/sumDist);
                    scale.X     = sa;
                    scale.Y     = sa;

                    // adjust translate for scale
                    translate   = mean_dst - (sumRotated / count) * scale;
                }
            }

            return new Transform2D (translate, rotation, scale);
        }
        /// <summary>
        /// Uses every element of fromPoints; toPoints must be at least as long.
        /// </summary>
        public static Transform2D   FindAffine2DTransform ( IList<Point2D> fromPoints, IList<Point2D> toPoints, Attr attr = Attr.All )
        {
            return FindAffine2DTransform (fromPoints, toPoints, fromPoints.Count, attr);
        }
        /// <summary>
        /// Least median of squares with mode 0. Points whose squared error is at most a noise
        /// threshold derived from the best median are kept, and the core fit is redone on them.
        /// pointMask has count entries.
        /// </summary>
        public static Transform2D   FindAffine2DTransformLMedS ( Point2D[] fromPoints, Point2D[] toPoints, int count, Attr attr, out bool[] pointMask )
        {
            float[] reprojError;

            EstimateLMedS(fromPoints, toPoints, count, attr, 0, out pointMask, out reprojError);

            var     srcInliers  = FilterOutPoints (fromPoints, pointMask);
            var     dstInliers  = FilterOutPoints (toPoints, pointMask);

            return FindAffine2DTransform (srcInliers, dstInliers, attr);
        }
        public static Transform2D   FindAffine2DTransformLMedS ( Point2D[] fromPoints, Point2D[] toPoints, Attr attr, out bool[] pointMask )
        {
            return FindAffine2DTransformLMedS (fromPoints, toPoints, fromPoints.Length, attr, out pointMask);
        }
        public static Transform2D   FindAffine2DTransformLMedS ( Point2D[] fromPoints, Point2D[] toPoints, Attr attr = Attr.All )
        {
            bool[]  pointMask;

            return FindAffine2DTransformLMedS (fromPoints, toPoints, fromPoints.Length, attr, out pointMask);
        }

        /// <summary>
        /// Mode 1: the threshold is the best lower median itself, so roughly the better half of the
        /// first count points is kept before the refit.
        /// </summary>
        public static Transform2D   FindAffine2DTransformLLMedS ( Point2D[] fromPoints, Point2D[] toPoints, int count, Attr attr, out bool[] pointMask )
        {
            float[] reprojError;

            EstimateLMedS(fromPoints, toPoints, count, attr, 1, out pointMask, out reprojError);

            var     srcInliers = FilterOutPoints (fromPoints, pointMask);
            var     dstInliers = FilterOutPoints (toPoints, pointMask);

            return FindAffine2DTransform (srcInliers, dstInliers, attr);
        }
        public static Transform2D   FindAffine2DTransformLLMedS ( Point2D[] fromPoints, Point2D[] toPoints, Attr attr, out bool[] pointMask )
        {
            return FindAffine2DTransformLLMedS (fromPoints, toPoints, fromPoints.Length, attr, out pointMask);
        }
        public static Transform2D   FindAffine2DTransformLLMedS ( Point2D[] fromPoints, Point2D[] toPoints, Attr attr )
        {
            bool[] pointMask;
            return FindAffine2DTransformLLMedS (fromPoints, toPoints, fromPoints.Length, attr, out pointMask);
        }

        /// <summary>
        /// maxError is compared against squared distances from the pair fits. The set with the most
        /// inliers is refit, with ties going to the lower mean error. pointMask marks the inlier
        /// indexes among count entries.
        /// </summary>
        public static Transform2D   FindAffine2DTransformRANSAC ( Point2D[] fromPoints, Point2D[] toPoints, int count, Attr attr, float maxError, out bool[] pointMask )
        {
            float[]     reprojError;
            int[]       pointIndex;

            RANSACFindBestCollection(fromPoints, toPoints, count, attr, maxError, 0, out pointIndex, out reprojError);

            var     srcInliers = SelectPoints (fromPoints, pointIndex);
            var     dstInliers = SelectPoints (toPoints, pointIndex);

            pointMask   = MaskBySelectedIndex (count, pointIndex);

            return FindAffine2DTransform (srcInliers, dstInliers, attr);
        }
        public static Transform2D   FindAffine2DTransformRANSAC ( Point2D[] fromPoints, Point2D[] toPoints, int count, Attr attr, float maxError )
        {
            float[]     reprojError;
            int[]       pointIndex;

            RANSACFindBestCollection(fromPoints, toPoints, count, attr, maxError, 0, out pointIndex, out reprojError);

            var     srcInliers = SelectPoints (fromPoints, pointIndex);
            var     dstInliers = SelectPoints (toPoints, pointIndex);

            return FindAffine2DTransform (srcInliers, dstInliers, attr);
        }
        public static Transform2D   FindAffine2DTransformRANSAC ( Point2D[] fromPoints, Point2D[] toPoints, Attr attr, float maxError, out bool[] pointMask )
        {
            return FindAffine2DTransformRANSAC (fromPoints, toPoints, fromPoints.Length, attr, maxError, out pointMask);
        }
        public static Transform2D   FindAffine2DTransformRANSAC ( Point2D[] fromPoints, Point2D[] toPoints, Attr attr, float maxError )
        {
            return FindAffine2DTransformRANSAC (fromPoints, toPoints, fromPoints.Length, attr, maxError);
        }

        /// <summary>
        /// (count+2)/3 is count/3 rounded up; 10 points need 4. RANSACmE keeps tightening its
        /// threshold only while at least that many inliers remain.
        /// </summary>
        public static Transform2D   FindAffine2DTransformRANSACmE ( Point2D[] fromPoints, Point2D[] toPoints, int count, Attr attr, out bool[] pointMask )
        {
            int[] pointIndex;

            RANSACmE(fromPoints, toPoints, count, (count+2)/3, attr, out pointIndex);

            var     srcInliers = SelectPoints (fromPoints, pointIndex);
            var     dstInliers = SelectPoints (toPoints, pointIndex);

            pointMask   = MaskBySelectedIndex (count, pointIndex);

            return FindAffine2DTransform (srcInliers, dstInliers, attr);
        }
        public static Transform2D   FindAffine2DTransformRANSACmE ( Point2D[] fromPoints, Point2D[] toPoints, int count, Attr attr = Attr.All )
        {
            int[]   pointIndex;

            RANSACmE(fromPoints, toPoints, count, (count+2)/3, attr, out pointIndex);

            var     srcInliers = SelectPoints (fromPoints, pointIndex);
            var     dstInliers = SelectPoints (toPoints, pointIndex);

            return FindAffine2DTransform (srcInliers, dstInliers, attr);
        }
        public static Transform2D   FindAffine2DTransformRANSACmE ( Point2D[] fromPoints, Point2D[] toPoints, Attr attr, out bool[] pointMask )
        {
            return FindAffine2DTransformRANSACmE (fromPoints, toPoints, fromPoints.Length, attr, out pointMask);
        }
        public static Transform2D   FindAffine2DTransformRANSACmE ( Point2D[] fromPoints, Point2D[] toPoints, Attr attr = Attr.All )
        {
            return FindAffine2DTransformRANSACmE (fromPoints, toPoints, fromPoints.Length, attr);
        }

        #endregion


        #region Utils

        /// <summary>
        /// Points past the end of pointMask are left out, as the least-median fits mask only the
        /// first count points.
        /// </summary>
        public static Point2D[] FilterOutPoints ( Point2D[] points, bool[] pointMask )
        {
            // Two passes: the first counts the set mask entries so the result is sized exactly,
            // and the second copies those points in their original order.
            int count = 0;
            int length = Math.Min(points.Length, pointMask.Length);

            for ( int i = 0; i < length; ++ i )
                if ( pointMask[i] )
                    count ++;

            var points2 = new Point2D[count];

            count = 0;
            for ( int i = 0; i < length; ++ i )
                if ( pointMask[i] )
                    points2[count++] = points[i];

            return points2;
        }
        /// <summary>
        /// Copies points in the order of pointIndex. Each index must lie within points, and a
        /// repeated index gives a repeated entry.
        /// </summary>
        public static Point2D[] SelectPoints ( Point2D[] points, int[] pointIndex )
        {
            var     sel = new Point2D[pointIndex.Length];

            for ( int i = 0;  i < sel.Length;  ++ i )
                sel[i] = points[pointIndex[i]];

            return sel;
        }
        /// <summary>
        /// Builds a mask of pointCount entries that is true at each listed index. Every index must
        /// be below pointCount.
        /// </summary>
        public static bool[]    MaskBySelectedIndex ( int pointCount, int[] pointIndex )
        {
            var     mask = new bool[pointCount];

            for ( int i = 0;  i < pointIndex.Length;  ++ i )
                 mask[pointIndex[i]] = true;

            return mask;
        }

        /// <summary>
        /// Sorts v in place, so a caller that needs the original order must pass a copy. An even
        /// length averages the two middle values: {1,2,3,10} gives 2.5. An empty array gives 0.
        /// </summary>
        public static float Median ( float[] v )
        {
            if ( v.Length == 0 )
                return 0;

            if ( v.Length == 1 )
                return v[0];

            Array.Sort(v);

            if ( (v.Length & 1) != 0 )
                return v[v.Length/2];
            else
                return (v[v.Length/2] + v[v.Length/2 - 1]) * 0.5f;
        }

        /// <summary>
        /// Same as Median, but an even length takes the lower middle value: {1,2,3,10} gives 2. It
        /// also sorts v in place.
        /// </summary>
        public static float MedianLess (float[] v)
        {
            if ( v.Length == 0 )
                return 0;

            if ( v.Length == 1 )
                return v[0];

            Array.Sort(v);

            if ( (v.Length & 1) != 0 )
                return v[v.Length/2];
            else
                return v[v.Length/2 - 1];
        }

        /// <summary>
        /// Median absolute deviation from the median. The first Median call sorts v in place, and
        /// one or zero elements give 0.
        /// </summary>
        public static float MedianMAD (float[] v)
        {
            if ( v.Length == 0 )
                return 0;

            if ( v.Length == 1 )
                return 0;

            float   median = Median(v);
            var     v2     = new float[v.Length];

            for ( int i = 0; i < v2.Length; ++ i )
                v2[i] = Math.Abs(median - v[i]);

            return Median(v2);
        }

        #endregion

        #region Math algo utils

        /// <summary>
        /// Probability target passed to getK by both random-sampling loops.
        /// </summary>
        static float          Confidence = 0.995f;

        static float          getK ( float probability, float inliners, float selection, float size )
        {
            /* ln(1-P) / ln(1 - (W / M)^n)
                P = probability of success
                W = the probability that a selected data point is an inlier
                M = number of points
                n = nuber of points requires to fit model
            */
            double  ln_nom = Math.Log(1 - probability);
            // Example with inlier ratio 0.45 and selection 2: 0.45² = 0.2025, ln(0.7975) ≈ −0.226
            // and ln(0.005) ≈ −5.298, which gives about 23.
            double  ln_den = inliners / size;
            
                   ln_den  = Math.Pow(ln_den, selection);
                   ln_den  = 1 - ln_den;
                   // The clamps keep the log finite and nonzero. With every point an inlier the
                   // result is about 0.29, which casts to 0. With no inliers it is about 5e8,
                   // which callers cap at ITMAX.
                   ln_den  = Math.Min(ln_den, 0.99999999);
                   ln_den  = Math.Max(ln_den, 0.00000001);
                   ln_den  = Math.Log(ln_den);

            return (float) (ln_nom/ln_den);
        }

        static float          getGaussianNoiseMedian ( float size, float median )
        {
            // 1.4826 turns a median into a normal standard-deviation estimate, and (1 + 5/size)
            // enlarges it for small sets. Example: size 20 and median 0.04 give 1.4826 × 1.25 ×
            // 0.04 ≈ 0.0741.
            return 1.4826f * (1.0f + 5.0f/size) * median;
        }

        static float[]        CloneArray ( float[] v )
        {
            var     w = new float[v.Length];
            Array.Copy(v, w, v.Length);
            return w;
        }

        #endregion

        #region LMedS

        /// <summary>
        /// Fits a transform to the single pair aIndex, bIndex and returns the squared error of each
        /// of the first count points under it, indexed by point.
        /// </summary>
        static void           EvaluatePoints ( Point2D[] fromPoints, Point2D[] toPoints, int count, Attr attr, 
                                               int aIndex, int bIndex, out float[] reprjError )
        {
            var     from = new Point2D[2] { fromPoints[aIndex], fromPoints[bIndex] };
            var     to   = new Point2D[2] { toPoints[aIndex],   toPoints[bIndex] };

            var     T = FindAffine2DTransform(from, to, attr);

            T.ReprojectError (fromPoints, toPoints, count, out reprjError);
        }

        /// <summary>
        /// Finds the pair fit whose lower-median squared error is smallest, then marks the points
        /// at or under a threshold. Mode 0 uses 2.5 times the robust noise estimate of that median,
        /// and any other mode uses the median itself. Returns that threshold. count must be at
        /// least 2, because without a pair bestReprjError is never set.
        /// </summary>
        static float          EstimateLMedS ( Point2D[] fromPoints, Point2D[] toPoints, int count, Attr attr, int mode, 
                                              out bool[] pointMask, out float[] reprjError )
        {
            const int   ITMAX       = 1000;
            const float outlierRate = 0.55f;
            float       selected    = 2;

            float   bestMed         = 1e12f;
            float[] bestReprjError  = null;

            // count*(count-1)/2 is the number of distinct pairs. It is at most 66 exactly when
            // count ≤ 12, and then every pair is tried once.
            if ( count * (count - 1) / 2 <= 66 )
            {
                float[] tempReprjError;

                for (int p0 = 0; p0 < count; p0++)
                    for (int p1 = p0 + 1; p1 < count; p1++)
                    {
                        EvaluatePoints (fromPoints, toPoints, count, attr, p0, p1, out tempReprjError);

                        // The copy is sorted, while tempReprjError keeps per-point order, which
                        // the mask below needs when it is stored as bestReprjError.
                        float   temp = MedianLess(CloneArray(tempReprjError)); // clone array to edit it!

                        if (temp < bestMed)
                        {
                            bestMed          = temp;
                            bestReprjError   = tempReprjError;
                        }
                    }
            }
            else
            {
                float[] tempReprjError;
                // Stores only the latest partner for each lower index. A draw is skipped only when
                // it repeats that last pair, and skipped draws do not advance it.
                var     usedPairs = new int[count]; // indicies of paired points, index + 1, cause 0 is our null value
                Random  random    = new Random();
                // (1−0.55)·count/count is 0.45 for any count, so this yields about 23 iterations
                // (see getK), far below ITMAX.
                int     iterations = (int)getK(Confidence, (1 - outlierRate) * count, selected, count);

                iterations = Math.Min(iterations, ITMAX);

                for (int it = 0; it < iterations; )
                {
                    int index1 = random.Next(count);
                    int index2 = random.Next(count);

                    // try to find new random pair if we got exactly the same
                    while (index2 == index1)
                        index1 = random.Next(count);

                    // swap so index2 < index1
                    if (index1 < index2)
                    {
                        // Orders the pair so index2 is the lower index, which is the key that
                        // usedPairs uses.
                        int tmp = index2; index2 = index1; index1 = tmp;
                    }

                    if (usedPairs[index2] == (index1 + 1)) 
                    {
                        // already checked this paired data before
                        continue;
                    }
                    else 
                        usedPairs[index2] = index1 + 1;

                    EvaluatePoints (fromPoints, toPoints, count, attr, index2, index1, out tempReprjError);
 
                    float   temp = MedianLess(CloneArray(tempReprjError)); // clone array to edit it!

                    if (temp < bestMed)
                    {
                        bestMed          = temp;
                        bestReprjError   = tempReprjError;
                    }

                    it++;
                }
            }

            if (mode == 0)
            {
                // Example: count 20 and bestMed 0.04 give a threshold of about 0.185, in
                // squared-distance units like the errors it is compared against.
                float   sigma = getGaussianNoiseMedian(count, bestMed) * 2.5f;

                bestMed = sigma;
            }

            pointMask   = new bool[count];

            // The comparison uses ≤, so points exactly at the threshold, including the median
            // point in mode 1, count as inliers.
            for (int i = 0; i < count; i++)
                pointMask[i] = bestReprjError[i] <= bestMed;

            reprjError = bestReprjError;

            return bestMed;
        }

        #endregion

        #region RANSAC

        /// <summary>
        /// Fits the pair, then collects the ascending indexes and errors of the points whose
        /// squared error is at most maxError. Returns the mean of those errors, or 0 when there are
        /// no inliers.
        /// </summary>
        static float          RANSACCollectPoints ( Point2D[] fromPoints, Point2D[] toPoints, int count, Attr attr, float maxError, 
                                                    int aIndex, int bIndex, out int[] selectedIndicies, out float[] reprjError )
        {
            int     ninliers    = 0;
            var     inliers     = new int[count];
            float   inlierError = 0;

            // evaluate points
            float[]             tempReprjError;

            EvaluatePoints (fromPoints, toPoints, count, attr, aIndex, bIndex, out tempReprjError);

            for (int i = 0; i < count; i++)
            {
                if (tempReprjError[i] <= maxError)
                {
                    inlierError += tempReprjError[i];
                    inliers[ninliers] = i;
                    ninliers++;
                }
            }

            // With a single inlier the sum already equals the mean, and with none it stays 0.
            if (ninliers > 1)
                inlierError /= ninliers;

            selectedIndicies = new int[ninliers];
            reprjError       = new float[ninliers];

            Array.Copy(inliers, selectedIndicies, ninliers);

            for (int i = 0; i < ninliers; i++)
                reprjError[i] = tempReprjError[inliers[i]];

            return inlierError; // average inliers error
        }

        /// <summary>
        /// Keeps the pair fit with the most inliers, breaking ties by lower mean error; a fit with
        /// zero inliers never wins on error. Mode 1 divides the error by √(1+n). Because errors are
        /// compared only between sets of equal size, that changes the returned value but not which
        /// set is chosen.
        /// </summary>
        static float          RANSACFindBestCollection ( Point2D[] fromPoints, Point2D[] toPoints, int count, Attr attr, float maxError, int mode,
                                                         out int[] selectedIndicies, out float[] reprjError )
        {
            const int   ITMAX       = 1000;
                
            float[]     bestReprjError = null;
            int[]       bestInliers    = null;

            // when to stop
            int         iterationPairs = ITMAX;
            int         npoints        = count;
            int[]       tempInliers;
            float[]     tempReprjError;
            float       bestInliersError = 1000000000;

            if ( npoints*(npoints-1)/2 <= 66 )
            {
                for (int p0 = 0; p0 < npoints; p0++)
                    for (int p1 = p0 + 1; p1 < npoints; p1++)
                    {
                        float   inlierError = RANSACCollectPoints(fromPoints, toPoints, count, attr, maxError, p0, p1, out tempInliers, out tempReprjError);

                        if (mode == 1)        
                            inlierError /= (float)Math.Sqrt(1 + tempInliers.Length);
                        
                        if (bestInliers == null || (tempInliers.Length > bestInliers.Length) || (tempInliers.Length!=0 && tempInliers.Length == bestInliers.Length && inlierError < bestInliersError)) 
                        {
                            bestInliers      = tempInliers;
                            bestInliersError = inlierError;
                            bestReprjError   = tempReprjError;
                        }
                    }
            }
            else
            {
                var     usedPairs = new int[npoints]; // indicies of paired points, index + 1, cause 0 is our null value
                Random  random    = new Random();
                
                for (int it = 0; it < iterationPairs; )
                {
                    int index1 = random.Next(npoints);
                    int index2 = random.Next(npoints);

                    // try to find new random pair if we got exactly the same
                    while (index2 == index1)
                        index1 = random.Next(npoints);

                    // swap so index2 < index1
                    if (index1 < index2)
                    {
                        int temp = index2; index2 = index1; index1 = temp;
                    }

                    if (usedPairs[index2] == (index1 + 1)) // already checked this pair before
                    {
                        continue;
                    }
                    else 
                        usedPairs[index2] = index1 + 1;

                    float   inlierError = RANSACCollectPoints(fromPoints, toPoints, count, attr, maxError, index2, index1, out tempInliers, out tempReprjError);

                    if (mode == 1)
                        inlierError /= (float)Math.Sqrt(1 + tempInliers.Length);
                    
                    if (bestInliers == null || (tempInliers.Length > bestInliers.Length) || (tempInliers.Length!=0 && tempInliers.Length == bestInliers.Length && inlierError < bestInliersError)) 
                    {
                        bestInliers      = tempInliers;
                        bestInliersError = inlierError;
                        bestReprjError   = tempReprjError;

                        // The sample count adapts to the best inlier ratio so far, plus half
                        // again. Example: 60 of 100 inliers give ln(0.005)/ln(0.64) ≈ 11.9,
                        // truncated to 11, plus 5 gives 16. With every point an inlier it drops to
                        // 0 and the loop ends.
                        iterationPairs = (int)getK(Confidence, tempInliers.Length, 2, npoints);
                        iterationPairs += iterationPairs >> 1;
                        iterationPairs = Math.Min(iterationPairs, ITMAX);
                    }

                    // it counts only pairs not skipped as repeats. Since iterationPairs can shrink
                    // below it, the loop may end right after an improvement.
                    it ++;
                }
            }
            
            selectedIndicies = bestInliers;
            reprjError       = bestReprjError;

            return bestInliersError;
        }

        /// <summary>
        /// Repeats the RANSAC search with a shrinking squared-error threshold, starting at 10, for
        /// at most 20 rounds while at least requiredCount inliers remain. The indexes returned come
        /// from a last pass at 1.2 times the last accepted threshold. If the first round already
        /// falls short, that threshold is 1.2e9, which admits effectively every point.
        /// </summary>
        static void           RANSACmE ( Point2D[] fromPoints, Point2D[] toPoints, int count, int requiredCount, Attr attr, 
                                         out int[] selectedIndicies )
        {
            const int   ITMAX       = 20;
                
            float       bestReprojection = 1000000000;
            float[]     reprjErrors;
            float       maxError = 10; // 10 pixels away! That is a lot!

            selectedIndicies = null;

            for (int iteration = 0; iteration < ITMAX; iteration ++)
            {
                int[]       tempInliers;
                float       inlierError = RANSACFindBestCollection(fromPoints, toPoints, count, attr, maxError, 0, out tempInliers, out reprjErrors);
                float       median; 

                // A small set uses the averaging median, and a larger one takes the lower middle
                // value.
                if (tempInliers.Length <= requiredCount)
                    median = Median(reprjErrors);
                else
                    median = MedianLess(reprjErrors);

                if (selectedIndicies == null)
                    selectedIndicies = tempInliers;

                // A near-zero threshold or mean error ends the search early if enough inliers
                // remain, and this threshold is recorded as the last accepted one.
                if (maxError < 0.00000000001f || inlierError < 0.0000000000000001f)
                {
                    if (tempInliers.Length >= requiredCount)
                    {
                        selectedIndicies   = tempInliers;
                        bestReprojection   = maxError;
                        break;
                    }
                }

                // Too few inliers at this threshold ends the search, and the previous accepted
                // threshold stands.
                if (tempInliers.Length < requiredCount)
                    break;
                
                selectedIndicies = tempInliers;
                bestReprojection = maxError;

                // When the median already equals the threshold, the median alone would not shrink
                // it, so it is cut to 67 percent to keep tightening.
                if (Math.Abs(maxError - median) < 0.000001f)
                    maxError = median * 0.67f;
                else
                    maxError = median;
            }

            maxError = 1.2f * bestReprojection;

            // This final pass overwrites selectedIndicies, so the returned indexes are always
            // those it finds.
            RANSACFindBestCollection(fromPoints, toPoints, count, attr, maxError, 0, out selectedIndicies, out reprjErrors);
        }

        #endregion
    }
}
