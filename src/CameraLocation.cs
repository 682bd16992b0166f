/*
 * Holds a camera's position and three axis angles as plain floats and raises change notifications
 * when any of them changes. Each setter writes its field only when the new value differs, then
 * calls its On…Changed method, which fires the property-specific event followed by the shared
 * PropertyChanged event. So a single PropertyChanged subscriber sees every change, including
 * AlternativeMatrix. GetMatrix reads the current values through the properties to build the camera
 * matrix on demand, so no cached matrix can go stale.
 */
using System;

namespace melveLia.Math3D
{
    public class CameraLocation
    {
        /// <summary>
        /// Backing fields; GetMatrix and Location read them through the properties, and writes
        /// should also go through the properties or no events fire.
        /// </summary>
        private float mXAxisAngle, mYAxisAngle, mZAxisAngle;
        private float mXLocation, mYLocation, mZLocation;

        /// <summary>
        /// Optional extra transform; while it is null, GetMatrix returns the gimbal matrix alone.
        /// </summary>
        private Matrix4 mAlternativeMatrix = null;

        public event EventHandler XAxisAngleChanged;
        public event EventHandler YAxisAngleChanged;
        public event EventHandler ZAxisAngleChanged;
        public event EventHandler XLocationChanged;
        public event EventHandler YLocationChanged;
        public event EventHandler ZLocationChanged;

        /// <summary>
        /// Catch-all notification, raised after each specific event and by AlternativeMatrix; it
        /// receives the same EventArgs instance the specific event got.
        /// </summary>
        public event EventHandler PropertyChanged;

        /// <summary>
        /// Virtual so a subclass can intercept; the null check skips invocation when nothing is
        /// subscribed.
        /// </summary>
        public virtual void OnPropertyChanged( EventArgs e )
        {
            if (PropertyChanged != null) {
                PropertyChanged( this, e );
            }
        }

        /// <summary>
        /// The specific event fires before PropertyChanged, so a handler on both sees them in that
        /// order for one change.
        /// </summary>
        public virtual void OnXAxisAngleChanged( EventArgs e )
        {
            if (XAxisAngleChanged != null) {
                XAxisAngleChanged( this, e );
            }
            OnPropertyChanged( e );
        }

        public virtual void OnYAxisAngleChanged( EventArgs e )
        {
            if (YAxisAngleChanged != null) {
                YAxisAngleChanged( this, e );
            }
            OnPropertyChanged( e );
        }

        public virtual void OnZAxisAngleChanged( EventArgs e )
        {
            if (ZAxisAngleChanged != null) {
                ZAxisAngleChanged( this, e );
            }
            OnPropertyChanged( e );
        }

        public virtual void OnXLocationChanged( EventArgs e )
        {
            if (XLocationChanged != null) {
                XLocationChanged( this, e );
            }
            OnPropertyChanged( e );
        }

        public virtual void OnYLocationChanged( EventArgs e )
        {
            if (YLocationChanged != null) {
                YLocationChanged( this, e );
            }
            OnPropertyChanged( e );
        }

        public virtual void OnZLocationChanged( EventArgs e )
        {
            if (ZLocationChanged != null) {
                ZLocationChanged( this, e );
            }
            OnPropertyChanged( e );
        }


        /// <summary>
        /// Category and Browsable group this in a property grid, and DefaultValue 0 matches the
        /// field's initial value, so the grid treats 0 as the default.
        /// </summary>
        [System.ComponentModel.Category("Angle")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.DefaultValue(typeof(float), "0")]
        public float XAxisAngle
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return mXAxisAngle; }
            set {
                // Equal values raise nothing, so a handler that writes back the value it just
                // received does not recurse.
                if (mXAxisAngle != value) {
                    mXAxisAngle = value;
                    OnXAxisAngleChanged( EventArgs.Empty );
                }
            }
        }

        [System.ComponentModel.Category("Angle")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.DefaultValue(typeof(float), "0")]
        public float YAxisAngle
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return mYAxisAngle; }
            set {
                if (mYAxisAngle != value) {
                    mYAxisAngle = value;
                    OnYAxisAngleChanged( EventArgs.Empty );
                }
            }
        }

        [System.ComponentModel.Category("Angle")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.DefaultValue(typeof(float), "0")]
        public float ZAxisAngle
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return mZAxisAngle; }
            set {
                if (mZAxisAngle != value) {
                    mZAxisAngle = value;
                    OnZAxisAngleChanged( EventArgs.Empty );
                }
            }
        }

        [System.ComponentModel.Category("Location")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.DefaultValue(typeof(float), "0")]
        public float XLocation
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return mXLocation; }
            set {
                if (mXLocation != value) {
                    mXLocation = value;
                    OnXLocationChanged( EventArgs.Empty );
                }
            }
        }

        [System.ComponentModel.Category("Location")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.DefaultValue(typeof(float), "0")]
        public float YLocation
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return mYLocation; }
            set {
                if (mYLocation != value) {
                    mYLocation = value;
                    OnYLocationChanged( EventArgs.Empty );
                }
            }
        }

        [System.ComponentModel.Category("Location")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.DefaultValue(typeof(float), "0")]
        public float ZLocation
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return mZLocation; }
            set {
                if (mZLocation != value) {
                    mZLocation = value;
                    OnZLocationChanged( EventArgs.Empty );
                }
            }
        }

        /// <summary>
        /// Builds a new Point3D on each read, so changing the returned point does not move the
        /// camera; assign the whole property instead.
        /// </summary>
        public Point3D Location
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return new Point3D( XLocation, YLocation, ZLocation ); }
            set
            {
                // Components are written one at a time, so listeners can get up to three
                // PropertyChanged events and see a half-updated location between them, for example
                // new X with old Y and Z.
                XLocation = value.X;
                YLocation = value.Y;
                ZLocation = value.Z;
            }
        }

        public Matrix4 AlternativeMatrix
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return mAlternativeMatrix; }
            set
            {
                // Assigning a matrix that != treats as equal raises no event.
                if (mAlternativeMatrix != value)
                {
                    mAlternativeMatrix = value;
                    OnPropertyChanged( EventArgs.Empty );
                }
            }
        }

        public Matrix4 GetMatrix()
        {
            // The angles and location are read fresh on every call; the alternative matrix, when
            // present, becomes the right operand of the multiplication.
            Matrix4 mt = Projection.GimbalCameraMatrix(Location, XAxisAngle, YAxisAngle, ZAxisAngle);
            if (AlternativeMatrix != null) {
                mt *= AlternativeMatrix;
            }
            return mt;
        }
    }

}
