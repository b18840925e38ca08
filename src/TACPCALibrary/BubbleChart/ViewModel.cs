/*
 * Binding source for the bubble chart. It wraps an orbital camera controller and republishes its
 * position, target and zoom as bindable properties, one per component. It also holds the
 * visibility of the extra controls, three bindable point lights and the bubble size scale. The
 * controller's ParametersUpdated event makes all seven camera properties raise change
 * notifications. Changing BubbleSizeScale rescales every scaleable visual in the chart's viewport
 * around its own position and moves its selection cross.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace TACPCALibrary.BubbleChart
{
    public class ViewModel : INotifyPropertyChanged
    {
        #region DATA ==========================================================

        /// <summary>
        /// Chart whose viewport children Scale walks and whose MoveCross it calls; set once in the
        /// constructor.
        /// </summary>
        private BubbleChart _bubbleChart;

        #region camera ------------------------------------------------------------------------------
        private TACPCALibrary.Utilities3D.OrbitalCameraController _cameraController;
        /// <summary>
        /// Raises no change notification of its own; a switch of camera type is signalled through
        /// CameraTypeChanged instead.
        /// </summary>
        public Camera Camera { get { return _cameraController.Camera; } }

        public bool UsePerspectiveCamera
        {
            get { return _cameraController.UsePerspectiveCamera; }
            set
            {
                // The equality check keeps an unchanged value from firing the event and the
                // notification again; CameraTypeChanged fires before the property notification.
                if (_cameraController.UsePerspectiveCamera != value)
                {
                    _cameraController.UsePerspectiveCamera = value;
                    CameraTypeChanged();
                    OnPropertyChanged("UsePerspectiveCamera");
                }
            }
        }
        /// <summary>
        /// Starting with an empty delegate lets the setter invoke the event without a null check.
        /// </summary>
        public event CameraTypeChangedHandler CameraTypeChanged = delegate { };
        public delegate void CameraTypeChangedHandler();

        /// <summary>
        /// Has no equality check, so every assignment raises all three component notifications, but
        /// never one for CameraPosition itself.
        /// </summary>
        public Vector3D CameraPosition
        {
            get { return _cameraController.CameraPosition; }
            set
            {
                _cameraController.CameraPosition = value;
                OnPropertyChanged("CameraXPosition");
                OnPropertyChanged("CameraYPosition");
                OnPropertyChanged("CameraZPosition");
            }
        }
        public double CameraXPosition
        {
            get { return _cameraController.CameraPosition.X; }
            set
            {
                // Vector3D is a struct, so one component cannot be set in place through the
                // property; a whole new vector is built instead. Example: position (1, 2, 3) with
                // X set to 4 becomes (4, 2, 3).
                if (_cameraController.CameraPosition.X != value)
                {
                    _cameraController.CameraPosition = new Vector3D(value, _cameraController.CameraPosition.Y, _cameraController.CameraPosition.Z);
                    OnPropertyChanged("CameraXPosition");
                }
            }
        }
        public double CameraYPosition
        {
            get { return _cameraController.CameraPosition.Y; }
            set
            {
                if (_cameraController.CameraPosition.Y != value)
                {
                    _cameraController.CameraPosition = new Vector3D(_cameraController.CameraPosition.X, value, _cameraController.CameraPosition.Z);
                    OnPropertyChanged("CameraYPosition");
                }
            }
        }
        public double CameraZPosition
        {
            get { return _cameraController.CameraPosition.Z; }
            set
            {
                if (_cameraController.CameraPosition.Z != value)
                {
                    _cameraController.CameraPosition = new Vector3D(_cameraController.CameraPosition.X, _cameraController.CameraPosition.Y, value);
                    OnPropertyChanged("CameraZPosition");
                }
            }
        }

        /// <summary>
        /// Same pattern as CameraPosition: no equality check, and only the three component names
        /// are announced.
        /// </summary>
        public Vector3D Target
        {
            get { return _cameraController.Target; }
            set
            {
                _cameraController.Target = value;
                OnPropertyChanged("TargetX");
                OnPropertyChanged("TargetY");
                OnPropertyChanged("TargetZ");
            }
        }
        public double TargetX
        {
            get { return _cameraController.Target.X; }
            set
            {
                if (_cameraController.Target.X != value)
                {
                    _cameraController.Target = new Vector3D(value, _cameraController.Target.Y, _cameraController.Target.Z);
                    OnPropertyChanged("TargetX");
                }
            }
        }
        public double TargetY
        {
            get { return _cameraController.Target.Y; }
            set
            {
                if (_cameraController.Target.Y != value)
                {
                    _cameraController.Target = new Vector3D(_cameraController.Target.X, value, _cameraController.Target.Z);
                    OnPropertyChanged("TargetY");
                }
            }
        }
        public double TargetZ
        {
            get { return _cameraController.Target.Z; }
            set
            {
                if (_cameraController.Target.Z != value)
                {
                    _cameraController.Target = new Vector3D(_cameraController.Target.X, _cameraController.Target.Y, value);
                    OnPropertyChanged("TargetZ");
                }
            }
        }

        /// <summary>
        /// Passes straight through to the controller and notifies only on a real change.
        /// </summary>
        public double Zoom
        {
            get { return _cameraController.Zoom; }
            set
            {
                if (_cameraController.Zoom != value)
                {
                    _cameraController.Zoom = value;
                    OnPropertyChanged("Zoom");
                }
            }
        }

        /// <summary>
        /// Exposes the controller itself; calls made on it bypass the notifying setters of this
        /// class.
        /// </summary>
        public TACPCALibrary.Utilities3D.OrbitalCameraController CameraController
        {
            get { return _cameraController; }
        }
        #endregion

        #region visibility of controls --------------------------------------------------------------
        /// <summary>
        /// Starts collapsed, so the extra controls are hidden until ShowControls or this property
        /// is set.
        /// </summary>
        private Visibility _additionalControlsVisibility = Visibility.Collapsed;
        #endregion

        #region bubble size -------------------------------------------------------------------------
        internal double BubbleSize = 0.5;
        /// <summary>
        /// Starts at DEFAULT_BUBBLE_SIZE_SCALE, 0.6, so bubbles are drawn at 60% of their model
        /// size.
        /// </summary>
        private double _bubbleSizeScale = DEFAULT_BUBBLE_SIZE_SCALE;
        #endregion

        #endregion ==================================================================================

        #region CONSTRUCTOR ====================================================
        public ViewModel(BubbleChart BubbleChart)
        {
            this._bubbleChart = BubbleChart;

            //--- light 1 ---
            L1 = new Utilities3D.PointLightToBind(new PointLight(Colors.White, new Point3D(20, 20, 1)), 1.2, 0, 300);

            //--- light 2 ---
            L2 = new Utilities3D.PointLightToBind(new PointLight(Colors.White, new Point3D(1, 20, 20)), 1.2, 0, 300);

            //--- light 3 ---
            L3 = new Utilities3D.PointLightToBind(new PointLight(Colors.White, new Point3D(20, 1, 20)), 1.2, 0, 300);

            // The target is fixed at (5, 5, 5). The handler is attached only after the controller
            // is built, so nothing the controller raises during its own construction reaches it.
            this._cameraController = new Utilities3D.OrbitalCameraController(BubbleChart.DefaultCameraPosition, new Vector3D(5, 5, 5), false);
            this._cameraController.ParametersUpdated += new Utilities3D.OrbitalCameraController.ParametersUpdatedHandler(_cameraController_ParametersUpdated);
        }
        #endregion

        #region EVENT HANDLER -------------------------------------------------
        /// <summary>
        /// Announces every camera component and zoom on each update whatever actually changed,
        /// because the event carries no detail.
        /// </summary>
        private void _cameraController_ParametersUpdated()
        {
            OnPropertyChanged("CameraXPosition");
            OnPropertyChanged("CameraYPosition");
            OnPropertyChanged("CameraZPosition");

            OnPropertyChanged("TargetX");
            OnPropertyChanged("TargetY");
            OnPropertyChanged("TargetZ");

            OnPropertyChanged("Zoom");
        }
        #endregion

        #region PROPERTIES ====================================================

        #region visibility --------------------------------------------------------------------------
        public Visibility AdditionalControlsVisibility
        {
            get { return _additionalControlsVisibility; }
            set
            {
                if (_additionalControlsVisibility != value)
                {
                    _additionalControlsVisibility = value;
                    OnPropertyChanged("AdditionalControlsVisibility");
                }
            }
        }

        /// <summary>
        /// Scale runs before the notification, so bound views read the new value only after the
        /// visuals are already rescaled.
        /// </summary>
        public double BubbleSizeScale { get { return _bubbleSizeScale; } set { if (_bubbleSizeScale != value) { _bubbleSizeScale = value; Scale(); OnPropertyChanged("BubbleSizeScale"); } } }

        internal const double DEFAULT_BUBBLE_SIZE_SCALE = 0.6;

        /// <summary>
        /// Visuals without an attachment, or with Scaleable false, are skipped. Each transform is
        /// replaced, not combined, so any earlier Transform on a child is lost. Example: scale 0.6
        /// with Position (2, 3, 4) shrinks the bubble to 60% about (2, 3, 4), so its centre stays
        /// put.
        /// </summary>
        internal void Scale()
        {
            foreach (Visual3D Child in _bubbleChart.mainViewport.Children)
            {
                ModelVisualAttachment Attachment = (ModelVisualAttachment)Child.GetValue(BubbleChart.DpModelVisualAttachment);
                if (Attachment != null && Attachment.Scaleable)
                {
                    Child.Transform = new ScaleTransform3D(BubbleSizeScale, BubbleSizeScale, BubbleSizeScale, Attachment.Position.X, Attachment.Position.Y, Attachment.Position.Z);
                    // The cross is moved after the transform is set, and the current selected
                    // state is passed along with it.
                    _bubbleChart.MoveCross(Attachment, Attachment.Selected);
                }
            }
        }
        #endregion

        #region extra controls ----------------------------------------------------------------------
        /// <summary>
        /// Only Visible reads as true, so Hidden counts as false. Setting false while the value is
        /// Hidden changes nothing: it stays Hidden rather than becoming Collapsed.
        /// </summary>
        public bool ShowControls
        {
            get
            {
                if (_additionalControlsVisibility == Visibility.Visible) return true;
                return false;
            }
            set
            {
                if (value != Visible(_additionalControlsVisibility))
                {
                    if (value == true)
                    {
                        AdditionalControlsVisibility = Visibility.Visible;
                    }
                    else
                    {
                        AdditionalControlsVisibility = Visibility.Collapsed;
                    }                    
                }
            }
        }

        private bool Visible(Visibility V)
        {
            if (V == Visibility.Visible) return true;
            return false;
        }
        #endregion

        #region LIGHTING ----------------------------------------------------------------------------

        /// <summary>
        /// The constructor creates three white lights at (20, 20, 1), (1, 20, 20) and (20, 1, 20),
        /// one near each axis pair.
        /// </summary>
        public Utilities3D.PointLightToBind L1 { get; set; }

        public Utilities3D.PointLightToBind L2 { get; set; }

        public Utilities3D.PointLightToBind L3 { get; set; }
        #endregion
        #endregion

        #region EVENTS =========================================================

        #region INotifyPropertyChanged --------------------------------------------------------------
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Both overloads raise PropertyChanged only when a handler is subscribed; the string
        /// overload is the one every setter here uses.
        /// </summary>
        protected void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
                PropertyChanged.Invoke(this, e);
        }
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
        #endregion
    }
}
