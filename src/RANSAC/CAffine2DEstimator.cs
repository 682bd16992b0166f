/*
 * Fits a 2D affine transform between two paired point lists for the RANSAC engine.
 * CAffine2DTransfer solves its matrix from a set of point pairs, scores each pair by squared
 * residual distance, and can snapshot and restore its matrix so the search can come back to its
 * best candidate. The singleton provider creates these models and the paired-point data
 * containers. The estimator binds itself to that provider, sizes its sample buffer through
 * Initialize and raises the minimum support to six points.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace melveLia.Math3D.RANSAC
{
    public class CAffine2DTransfer : CDualModel<Point2D>
    {
        /// <summary>
        /// Three pairs are the minimal sample: a 2D affine map has six unknowns and each pair gives
        /// two equations.
        /// </summary>
        public override int DataSizeToSolve => 3;

        public override object Value
        {
            // CDualDataEstimator.ModelValue casts this object to R, which is Matrix4 for
            // CAffine2DEstimator.
            get { return M23; }
            set { throw new NotSupportedException(); }
        }

        public override bool SloveImpl(IList<Point2D> pa, IList<Point2D> pb)
        {
            // Whatever the estimator returns is accepted, so a sample is never rejected at this
            // level and only an exception stops it.
            var X = GeometricTransformEstimator.FindAffine2DTransform(pa, pb, GeometricTransformEstimator.Attr.All);
            M23 = X.ToMatrix2x3();
            return true;
        }


        private Matrix4 M23;
        /// <summary>
        /// Embeds the 2x3 matrix into a 3x4 layout in the order passed, with the third row
        /// (0,0,1,0) so z passes through unchanged.
        /// </summary>
        public Matrix4 M44 => Matrix4.Matrix3x4(M23[0,0], M23[0, 1], 0, M23[0, 2], M23[1, 0], M23[1, 1], 0, M23[1, 2],0,0,1,0) ;


        public override float ReprojectErrorImpl(Point2D pa, Point2D pb)
        {
            Point2D t1 = M23.TransformAffinePoint2D(pa);

            Point2D t2 = pb - t1;
            // Squared distance, so MaxError and MinError for this model are in squared units.
            // Example: pa maps to (1,1) and pb is (4,5), so the difference is (3,4) and the error
            // is 25.
            return t2.LengthSquared;
        }



        //
        #region SaveSolveState 
        public override IModelSolveState CreateSolveState()
        {
            ModelSolveState s = new ModelSolveState();
            // Cloned so the snapshot and the model never share one matrix object.
            s.M23 = M23.Clone();

            return s;
        }

        public override void ApplySolveState(IModelSolveState s)
        {
            // Throws InvalidCastException if the state was created by a different model type.
            ModelSolveState ss = (ModelSolveState)s;
            M23 = ss.M23.Clone();
        }


        public class ModelSolveState : IModelSolveState
        {
            public Matrix4 M23;
        }
        #endregion
    }


    public class CAffine2DTransferProvider : CBaseProvider<Point2D>
    {
        /// <summary>
        /// Shared instance returned as StaticProvider and used as the estimator's Provider.
        /// </summary>
        public static CAffine2DTransferProvider S = new CAffine2DTransferProvider();
        public override IData<Point2D> NewIData() => NewData();
        public override IModel<Point2D> NewITransfer() => NewTransfer();
        protected override IProvider<Point2D> StaticProvider => S;

        public CAffine2DTransfer NewTransfer()
        {
            return new CAffine2DTransfer();
        }


        public CDualDataPoint2D NewData()
        {
            return new CDualDataPoint2D();
        }

    }


    public class CAffine2DEstimator : CDualDataEstimator<Point2D, Matrix4>
    {
        public CAffine2DEstimator()
        {

            // Must run in the constructor: it builds SolveData and a three-slot sample kern from
            // the provider.
            Initialize();
            // The search context raises this to at least the kern size plus one (here 4), so 6 is
            // the value that applies.
            Config.MinDataPoints = 6; // fastere bei kleinen OffsetErrs
        }
        public override IProvider<Point2D> Provider => CAffine2DTransferProvider.S;        
    }
}
