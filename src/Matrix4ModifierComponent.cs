/*
 * Holds a Matrix4 and edits it through decomposed parameters: translation in 3D, 2D or per axis,
 * Euler angles in radians or degrees, scale, and a rotation anchor that rotations act about. Each
 * setter clones the current matrix into a new MatrixValues, changes one parameter and swaps it in
 * through Values. That swap raises MatrixChanged, then the specific events whose derived values
 * differ. Notifications are suppressed between BeginInit and EndInit, or while DisableNotifyCount
 * is not zero. The matrix's translation column holds the reported translation plus the offset that
 * rotating about the anchor adds.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Diagnostics;

namespace melveLia.Math3D
{
	public class Matrix4ModifierComponent : Component, ISupportInitialize
	{
		/// <summary>
		/// Nesting counter; each DisableNotify needs a matching EnableNotify, and events fire only
		/// at exactly zero.
		/// </summary>
		private int DisableNotifyCount = 0;
		private bool Initializing;

		private const float RadDeg = 57.295776f;
		private const float DegRad = 0.017453292f;

		/// <summary>
		/// RotationTranslation is the offset A − R·A that rotating about anchor A adds to the
		/// translation column; it is cached and recomputed lazily once RotationTranslationValid is
		/// cleared.
		/// </summary>
		class MatrixValues
		{
			Point3D mRotationTranslation;
			bool RotationTranslationValid;

			Point3D mRotationAnchor;

			void UpdateRotationTranslation() {
				if(RotationAnchor == Point3D.Origin) {
					mRotationTranslation = Point3D.Origin;
				}
				else {
					// E.g. anchor (1,0,0) with a 90° rotation about Z: R·A=(0,1,0), so the offset
					// is (1,−1,0).
					mRotationTranslation = RotationAnchor - Matrix.RotationMatrix() * RotationAnchor;
				}
				RotationTranslationValid = true;
			}


			public Matrix4 Matrix { get; set; }

			public MatrixValues(Matrix4 m, Point3D rotAnchor) {
				Matrix = m;
				RotationAnchor = rotAnchor;
				UpdateRotationTranslation();
			}

			public Point3D RotationAnchor {
				[DebuggerStepThrough]
				get { return mRotationAnchor; }
				set {
					if(mRotationAnchor != value) {
						mRotationAnchor = value;
						// Only invalidates; the offset is recomputed from the current matrix on
						// the next read of RotationTranslation.
						RotationTranslationValid = false;
					}
				}
			}

			public Point3D RotationTranslation {
				[DebuggerStepThrough]
				get {
					if(!RotationTranslationValid) {
						UpdateRotationTranslation();
					}
					return mRotationTranslation;
				}
			}

			/// set and return 3D translation
			public Point3D Translation3D {
				[DebuggerStepThrough]
				get { 
					// The anchor offset is removed on read and added back on write, so callers see
					// translation without the rotation's contribution.
					return Point3D.From(Matrix[0, 3], Matrix[1, 3], Matrix[2, 3]) - RotationTranslation;
				}
				set {
					value += RotationTranslation;
					Matrix[0, 3] = value.X;
					Matrix[1, 3] = value.Y;
					Matrix[2, 3] = value.Z;
				}
			}

			/// set and return 2D translation
			public Point2D Translation2D {
				[DebuggerStepThrough]
				get { return new Point2D(Matrix[0, 3] - RotationTranslation.X, Matrix[1, 3] - RotationTranslation.Y); }
				set {
					Matrix[0, 3] = value.X + RotationTranslation.X;
					Matrix[1, 3] = value.Y + RotationTranslation.Y;
				}
			}

			/// set and return X translation
			public float TranslationX {
				[DebuggerStepThrough]
				get {
					return Matrix[0, 3] - RotationTranslation.X;
				}
				set {
					Matrix[0, 3] = value + RotationTranslation.X;
				}
			}

			/// set and return Y translation
			public float TranslationY {
				[DebuggerStepThrough]
				get {
					return Matrix[1, 3] - RotationTranslation.Y;
				}
				set {
					Matrix[1, 3] = value + RotationTranslation.Y;
				}
			}

			/// set and return Z translation
			public float TranslationZ {
				[DebuggerStepThrough]
				get {
					return Matrix[2, 3] - RotationTranslation.Z;
				}
				set {
					Matrix[2, 3] = value + RotationTranslation.Z;
				}
			}

			///<sumary>
			/// Scale
			/// </summary
			public Point3D Scale3D {
				[DebuggerStepThrough]
				get {
					return Matrix.S3D;
				}
				set {
					Matrix.S3D = value;
				}
			}

			///<sumary>
			/// Euler angles
			/// </summary
			public Point3D EulerAngles {
				[DebuggerStepThrough]
				get {
					var q = Quaternion.FromRotationMatrix(Matrix);
					return q.ToEulerAngles();
				}
				set {
					Quaternion q = Quaternion.FromEulerAngles(value.X, value.Y, value.Z);
					Matrix4 qm = q.ToRotationMatrix4();
					// Read before the rotation columns change, so the offset still reflects the
					// old rotation; the translation is then moved by the new offset qm.T3D minus
					// the old one.
					var oldRotationTranslation = RotationTranslation;
					qm = Matrix4.ShiftedOperation(qm, RotationAnchor);
					Matrix.SetColumn(0, qm.GetColumn4D(0));
					Matrix.SetColumn(1, qm.GetColumn4D(1));
					Matrix.SetColumn(2, qm.GetColumn4D(2));
					Matrix.Translate(qm.T3D - oldRotationTranslation, Matrix4Order.Prepend);
					// The new rotation changes the anchor offset, so it is recomputed on next read.
					RotationTranslationValid = false;
				}
			}

			///<sumary>
			/// Euler angles in degrees
			/// </summary
			public Point3D EulerAnglesDeg {
				get {
					// RadDeg and DegRad are 180/π and π/180.
					return EulerAngles * RadDeg;
				}
				set {
					EulerAngles = value * DegRad;
				}
			}
		}


		public event EventHandler MatrixChanged;
		public event EventHandler Translation3DChanged;
		public event EventHandler Translation2DChanged;
		public event EventHandler EulerAnglesChanged;
		public event EventHandler EulerAnglesDegChanged;

		public virtual void OnEulerAnglesDegChanged(EventArgs e) {
			EulerAnglesDegChanged?.Invoke(this, e);
		}

		public virtual void OnEulerAnglesChanged(EventArgs e) {
			EulerAnglesChanged?.Invoke(this, e);
		}

		public virtual void OnTranslation2DChanged(EventArgs e) {
			Translation2DChanged?.Invoke(this, e);
		}

		public virtual void OnTranslation3DChanged(EventArgs e) {
			Translation3DChanged?.Invoke(this, e);
		}

		public virtual void OnMatrixChanged(EventArgs e) {
			MatrixChanged?.Invoke(this, e);
		}

		MatrixValues mValues;

		/// <summary>
		/// Compares instances by reference, so MatrixChanged fires on every swap to a new object
		/// even when its contents are equal. The other events compare derived values and are
		/// skipped when there was no previous value. EulerAnglesDegChanged always accompanies
		/// EulerAnglesChanged.
		/// </summary>
		private MatrixValues Values {
			get { return mValues; }
			set {
				if(mValues != value) {
					var oldValue = mValues;
					mValues = value;
					if(!Initializing && DisableNotifyCount == 0) {
						OnMatrixChanged(EventArgs.Empty);
						if(oldValue != null) {
							if(oldValue.Translation3D != value.Translation3D)
								OnTranslation3DChanged(EventArgs.Empty);
							if(oldValue.Translation2D != value.Translation2D)
								OnTranslation2DChanged(EventArgs.Empty);
							if(oldValue.EulerAngles != value.EulerAngles) {
								OnEulerAnglesChanged(EventArgs.Empty);
								OnEulerAnglesDegChanged(EventArgs.Empty);
							}
						}
					}
				}
			}
		}

		public Matrix4ModifierComponent() {
			InitializeComponent();
			Init();
		}

		public Matrix4ModifierComponent(IContainer container) {
			// Registers with the container, which disposes the component with it.
			container.Add(this);
			InitializeComponent();
			Init();
		}

		private void Init() {
			// Assigns the field directly, so no change events fire during construction.
			mValues = new MatrixValues(Matrix4.Identity, Point3D.Origin);
		}

		public void BeginInit() {
			Initializing = true;
		}

		public void EndInit() {
			Initializing = false;
		}


		// Properties

		///<sumary>
		/// Matrix
		/// </summary
		[Category("Edit")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Matrix4 Matrix {
			get { 
				// Returns the stored matrix itself, so edits made through it bypass every change
				// event.
				if(Values != null)
					return Values.Matrix;
				else
					return null;
			}
		}

		///<sumary>
		/// 3D translation
		/// </summary
		[Category("Edit")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Point3D Translation3D {
			get { return Values.Translation3D; }
			set { SetTransition(value); }
		}

		///<sumary>
		/// 2D translation
		/// </summary
		[Category("Edit")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Point2D Translation2D {
			get { return Values.Translation2D; }
			set { SetTransition(value); }
		}

		///<sumary>
		/// X translation
		/// </summary
		[Category("Edit")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public float TranslationX {
			get { return Values.TranslationX; }
			// Goes through the 2D translation so the Z entry is left as it is; TranslationZ goes
			// through the 3D one.
			set {
				var tmp = Translation2D;
				tmp.X = value;
				SetTransition(tmp);
			}
		}

		///<sumary>
		/// Y translation
		/// </summary
		[Category("Edit")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public float TranslationY {
			get { return Values.TranslationY; }
			set {
				var tmp = Translation2D;
				tmp.Y = value;
				SetTransition(tmp);
			}
		}

		///<sumary>
		/// Z translation
		/// </summary
		[Category("Edit")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public float TranslationZ {
			get { return Values.TranslationZ; }
			set {
				var tmp = Translation3D;
				tmp.Z = value;
				SetTransition(tmp);
			}
		}

		///<sumary>
		/// Euler angles
		/// </summary
		[Category("Edit")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Point3D EulerAngles {
			get { return Values.EulerAngles; }
			set { SetEulerAngles(value); }
		}

		///<sumary>
		/// Euler angles in degrees
		/// </summary
		[Category("Edit")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Point3D EulerAnglesDeg {
			get { return Values.EulerAnglesDeg;}
			set { 
				SetEulerAngles(value * DegRad);
			}
		}

		///<sumary>
		/// Rotation anchor
		/// </summary
		[Category("Edit")]
		public Point3D RotationAnchor {
			get { return Values.RotationAnchor; }
			set { SetRotationAnchor(value); }
		}
		
		///<sumary>
		/// Scale
		/// </summary
		[Category("Edit")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Point3D Scale3D {
			get { return Values.Scale3D; }
			set { SetScale(value); }
		}



		MatrixValues NewValue() {
			// The clone keeps the previous MatrixValues unchanged, which the Values setter needs
			// for its old/new comparisons.
			return new MatrixValues(Matrix.Clone(), RotationAnchor);
		}

		public void DisableNotify() {
			DisableNotifyCount++;
		}

		public void EnableNotify() {
			DisableNotifyCount--;
		}

		public void SetMatrix(Matrix4 matrix) {
			if(matrix == null) throw new ArgumentNullException("matrix");
			// The passed matrix is stored without cloning and keeps the current anchor; the anchor
			// offset is then derived from this matrix's rotation.
			Values = new MatrixValues(matrix, RotationAnchor);
		}

		public void SetScale(Point3D value) {
			// Equal values return early, with no allocation and no events.
			if(Values.Scale3D != value) {
				var tmp = NewValue();
				tmp.Scale3D = value;
				Values = tmp;
			}
		}

		public void SetTransition(Point3D value) {
			if(Values.Translation3D != value) {
				var tmp = NewValue();
				tmp.Translation3D = value;
				Values = tmp;
			}
		}

		public void SetTransition(Point2D value) {
			if(Values.Translation2D != value) {
				var tmp = NewValue();
				tmp.Translation2D = value;
				Values = tmp;
			}
		}

		public void SetEulerAngles(Point3D value) {
			if(Values.EulerAngles != value) {
				var tmp = NewValue();
				tmp.EulerAngles = value;
				Values = tmp;
			}
		}

		public void SetRotationAnchor(Point3D value) {
			if(Values.RotationAnchor != value) {
				var tmp = NewValue();
				// Traced through the Translation3D accessors, this line shifts the matrix
				// translation by −old offset and the add below shifts it by +new offset. Net: the
				// matrix translation changes by (new − old) offset while the reported
				// Translation3D stays the same.
				tmp.Translation3D -= tmp.RotationTranslation;
				tmp.RotationAnchor = value;
				tmp.Translation3D += tmp.RotationTranslation;
				Values = tmp;
			}
		}

		public void MultiplyMatrix(Matrix4 n, Matrix4Order order) {
			var m = Matrix.Clone();
			// n is placed between translations by +RotationAnchor and −RotationAnchor so it acts
			// about the anchor: m·T(A)·n·T(−A) or T(A)·n·T(−A)·m. Any order other than Append is
			// treated as Prepend.
			switch(order) {
				case Matrix4Order.Append:
					m.Translate(RotationAnchor, Matrix4Order.Append);
					m.Multiply(n, Matrix4Order.Append);
					m.Translate(-RotationAnchor, Matrix4Order.Append);
					break;
				default:
					m.Translate(-RotationAnchor, Matrix4Order.Prepend);
					m.Multiply(n, Matrix4Order.Prepend);
					m.Translate(RotationAnchor, Matrix4Order.Prepend);
					break;
			}
			// The clone goes through SetMatrix, so the usual change events fire.
			SetMatrix(m);
		}






		#region Component Designer generated code

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		/// <summary>
		/// Required method for Designer support
		/// </summary>
		private void InitializeComponent() {
			components = new System.ComponentModel.Container();
		}

		#endregion

		#endregion

	}
}
