/*
 * RANSAC model plugins for two fits: a 3x3 homography from paired 2D points, and a 3D plane from
 * points. Each model solves from a sample, scores each datum with a reprojection error, and can
 * snapshot and restore its solved parameters as a solve state. Providers create matching models
 * and data containers, and estimators bind a provider and set a minimum data count. The deep
 * variants reuse the same homography model through CDeepDualModel2 and deep data containers.
 */
using System;
using System.Collections.Generic;
using static melveLia.Math3D.LA;
using melveLia.Math3D;


namespace melveLia.Math3D.RANSAC {
	public class CHomographyTransfer : CDualModel<Point2D> {
		/// <summary>
		/// Passed to Homography.LS_M33 for the least-squares solve.
		/// </summary>
		private EigenLSVector EigenSolver;
		/// <summary>
		/// Null until a solve succeeds or a state is applied; ReprojectErrorImpl and
		/// CreateSolveState dereference it, so one of those must come first.
		/// </summary>
		public Matrix4 M33 = null;

		public CHomographyTransfer (EigenLSVector s) {
			EigenSolver = s;
		}

		public override int DataSizeToSolve {
			get {
				// A homography has eight degrees of freedom and each point pair gives two
				// equations, so four pairs is the minimum.
				return 4;
			}
		}

		public override Object Value {
			get {
				return M33;
			}

			set {
				throw new System.NotImplementedException ();
			}
		}


		/// <summary>
		/// pa[i] is paired with pb[i]; if LS_M33 returns null, M33 keeps its earlier value and
		/// false is returned.
		/// </summary>
		public override bool SloveImpl (IList<Point2D> pa, IList<Point2D> pb) {
			Matrix4 res = Homography.LS_M33 (pa, pb, EigenSolver);

			if (res == null)
				return false;

			M33 = res;
			return true;
		}

		public override float ReprojectErrorImpl (Point2D pa, Point2D pb) {
			// Squared distance, not square-rooted: if pa maps to (3,4) and pb is (0,0), the error
			// is 25.
			return (pb - M33.Transform3x3Point (pa)).LengthSquared;
		}

		public override IModelSolveState CreateSolveState () {
			// The clone keeps the snapshot separate from the live M33 object.
			return new ModelSolveState { M33 = M33.Clone () };
		}

		public override void ApplySolveState (IModelSolveState s) {
			var state = (ModelSolveState)s;

			// Cloned again so the stored state stays intact and can be applied more than once.
			M33 = state.M33.Clone ();
		}


		public class ModelSolveState : IModelSolveState {
			public Matrix4 M33;

		}
	}

	public class CDeepHomographyTransfer : CDeepDualModel2<Point2D> {
		private EigenLSVector EigenSolver;

		public CDeepHomographyTransfer (EigenLSVector s) {
			EigenSolver = s;
		}

		/// <summary>
		/// The deep model builds its inner models here, each sharing this solver.
		/// </summary>
		public override CDualModel<Point2D> NewModel () {
			return new CHomographyTransfer (EigenSolver);
		}

	}

	public class CHomographyTransferProvider : CBaseProvider<Point2D> {

		public CHomographyTransferProvider (EigenLSVector s) {

			EigenLSVector = s;
		}

		public EigenLSVector EigenLSVector { get; set; }


		public override IData<Point2D> NewIData () {
			return NewData ();
		}
		public override IModel<Point2D> NewITransfer () {
			return NewTransfer ();
		}
		/// <summary>
		/// Returns this instance, whereas the plane provider returns its shared static S.
		/// </summary>
		protected override IProvider<Point2D> StaticProvider {
			get {
				return this;
			}
		}


		public CHomographyTransfer NewTransfer () {			
			return new CHomographyTransfer (EigenLSVector);
		}

		public CDualDataPoint2D NewData () {
			return new CDualDataPoint2D ();
		}
	}

	public class CDeepHomographyTransferProvider : CBaseProvider<Point2D> {

		public CDeepHomographyTransferProvider (EigenLSVector s) {

			EigenLSVector = s;
		}

		public EigenLSVector EigenLSVector { get; set; }


		public override IData<Point2D> NewIData () {
			return NewData ();
		}
		public override IModel<Point2D> NewITransfer () {
			return NewTransfer ();
		}
		protected override IProvider<Point2D> StaticProvider {
			get {
				return this;
			}

		}


		public CDeepHomographyTransfer NewTransfer () {
			return new CDeepHomographyTransfer (EigenLSVector);
		}

		public CDeepDualDataPoint2D NewData () {
			return new CDeepDualDataPoint2D ();
		}
	}


	public class CHomographyEstimator : CDualDataEstimator<Point2D, Matrix4> {

		CHomographyTransferProvider mProvider;
		public CHomographyEstimator (CHomographyTransferProvider p) {
			mProvider = p;
			Initialize ();
			// Twelve is three times the four pairs needed for one solve.
			Config.MinDataPoints = 12;
		}

		public CHomographyEstimator (EigenLSVector s)
			: this (new CHomographyTransferProvider (s)) {

		}


		public override IProvider<Point2D> Provider {
			get {
				return mProvider;
			}
		}
	}

	public class CDeepHomographyEstimator : CDeepDualDataEstimator<Point2D, Matrix4> {

		CDeepHomographyTransferProvider mProvider;

		public CDeepHomographyEstimator (CDeepHomographyTransferProvider p) {
			mProvider = p;
			Initialize ();
			Config.MinDataPoints = 12;
		}

		public CDeepHomographyEstimator (EigenLSVector s)
			: this (new CDeepHomographyTransferProvider (s)) {

		}


		public override IProvider<Point2D> Provider {
			get {
				return mProvider;
			}
		}
	}

	public class CHPlane3DTransfer : CSingleModel<Point3D> {
		public HPlane3D Plane;

		public override int DataSizeToSolve {
			get {
				// Three non-collinear points define a plane.
				return 3;
			}
		}

		public override Object Value {
			get {
				return Plane;
			}

			set {
				Plane = (HPlane3D)value;
			}
		}


		/// <summary>
		/// Exactly three points build the plane from p[0] and two edge vectors; e.g. (0,0,0),
		/// (1,0,0), (0,1,0) give vectors (1,0,0) and (0,1,0). Any other count goes to
		/// UpdateFromPoints with every point.
		/// </summary>
		public override bool SloveImpl (IList<Point3D> p) {
			bool f;

			if (p.Count == DataSizeToSolve) {
				var p3d = p[0];
				var p3d1 = p[1];
				var p3d2 = p[2];
				f = Plane.UpdateFromVec (p3d, p3d1 - p3d, p3d2 - p3d);
			} else {
				f = Plane.UpdateFromPoints (p);
			}
			return f;
		}

		public override float ReprojectErrorImpl (Point3D p) {
			// A plain distance, unlike the squared error of the homography model, so thresholds
			// differ between the two.
			return Plane.DistanceToPoint (p);
		}





		public override IModelSolveState CreateSolveState () {
			// Stores Plane as is, with no Clone as the homography state uses.
			return new ModelSolveState { Plane = Plane };
		}

		public override void ApplySolveState (IModelSolveState s) {
			var state = (ModelSolveState)s;
			Plane = state.Plane;
		}


		public class ModelSolveState : IModelSolveState {
			public HPlane3D Plane;
		}
	}

	public class CHPlane3DTransferProvider : CBaseProvider<Point3D> {
		/// <summary>
		/// One shared instance, also returned by StaticProvider and by CHPlane3DEstimator.Provider.
		/// </summary>
		public static CHPlane3DTransferProvider S = new CHPlane3DTransferProvider ();

		public override IData<Point3D> NewIData () {
			return NewData ();
		}
		public override IModel<Point3D> NewITransfer () {
			return NewTransfer ();
		}
		protected override IProvider<Point3D> StaticProvider {
			get {
				return S;
			}
		}


		public CHPlane3DTransfer NewTransfer () {
			return new CHPlane3DTransfer ();
		}

		public CSingleDataPoint3D NewData () {
			return new CSingleDataPoint3D ();
		}
	}


	public class CHPlane3DEstimator : CSingleDataEstimator<Point3D, HPlane3D> {

		public CHPlane3DEstimator () {
			Initialize ();
			// Set on MinDataPoints directly, whereas the homography estimators set
			// Config.MinDataPoints.
			MinDataPoints = 16;
		}

		public override IProvider<Point3D> Provider {
			get {
				return CHPlane3DTransferProvider.S;
			}
		}
	}

}
