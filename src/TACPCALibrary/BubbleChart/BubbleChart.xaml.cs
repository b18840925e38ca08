/*
 * Hosts a WPF 3D bubble chart: Draw turns a rows-by-columns float matrix into one shape per row in
 * mainViewport, each tagged with a ModelVisualAttachment that links the visual back to its row
 * index, id and label. A 2D overlay canvas carries axis labels and other widgets; every camera,
 * size or camera-type change re-projects their 3D anchors onto the screen. Mouse handling is split
 * by the configured PCAMouseAction: Rotate, Pan and Zoom go to the view model's camera controller,
 * and Lasso draws an adorner path. Lasso selections, bubble clicks and hover tooltips are found by
 * hit-testing visuals for their attachment. The last Draw arguments are kept so that a shape-mode
 * change or UpdateSelection can work on them without the caller passing the data again.
 */
using Microsoft.VisualBasic;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Shapes;
using TACPCALibrary.Utilities3D;
using TACResources;

namespace TACPCALibrary.BubbleChart
{
    /// <summary>
    /// Interaction logic for BubbleChart.xaml
    /// </summary>
    public partial class BubbleChart : UserControl
    {
        /// <summary>
        /// Grid extents along x, recorded from the static grid-size event for this viewport only;
        /// they stay 0 until a grid is built.
        /// </summary>
        private double _xSize;

        private double _ySize;

        private double _zSize;

        #region Redraw - parameters

        /// <summary>
        /// Last matrix passed to Draw, before it is shifted; Redraw3DChart redraws only once this
        /// is non-null.
        /// </summary>
        private float[,] _redrawData;

        /// <summary>
        /// Last color indexes passed to Draw; -1 or a null map falls back to BubbleColor.
        /// </summary>
        private int[] _redrawColorsMap;

        /// <summary>
        /// Last shape codes passed to Draw; unlike the other maps, Draw does not check its length.
        /// </summary>
        private int[] _redrawShapesMap;

        /// <summary>
        /// Last selection flags; UpdateSelection replaces this too, so a later redraw keeps the
        /// newer selection.
        /// </summary>
        private bool[] _redrawSelectionMap;

        private string[] _redrawLabelsMap;

        /// <summary>
        /// Row ids passed to Draw; Draw requires its length to match the number of rows.
        /// </summary>
        private string[] _idsMap;

        #endregion

        /// <summary>
        /// Created in the constructor and used as the DataContext; it owns the camera, the camera
        /// controller and the bubble size settings.
        /// </summary>
        private ViewModel _viewModel;

        /// <summary>
        /// Side length, in screen units, of the square tested around each projected bubble in a
        /// lasso, and also the FillContains tolerance.
        /// </summary>
        private const double HIT_TEST_RECT = 10;

        #region Standard fields
        ///---------------------------------------------------------//---------------------------------------------------------
        //
        //              S T A N D  A R D  F I E L D S
        //
        ///---------------------------------------------------------//---------------------------------------------------------

        public static readonly Vector3D DefaultCameraPosition = new Vector3D(10, 10, 20);

        /// <summary>
        /// Changes are passed to the CLR Width below, which resizes mainViewport rather than the
        /// control itself.
        /// </summary>
        public static DependencyProperty WidthProperty = DependencyProperty.Register(
                "Width", typeof(double), typeof(BubbleChart),
                // Default value
                new PropertyMetadata(600.0, OnWidthChanged));

        public static DependencyProperty HeightProperty = DependencyProperty.Register(
                "Height", typeof(double), typeof(BubbleChart),
                new PropertyMetadata(600.0, OnHeightChanged));

        /// <summary>
        /// Nullable so that a null colour makes Draw use the first entry of
        /// ResourceUtils.SupportedColors2 instead.
        /// </summary>
        public static DependencyProperty BubbleColorProperty = DependencyProperty.Register(
                "BubbleColor", typeof(Color?), typeof(BubbleChart),
                new PropertyMetadata(Colors.Red, OnBubbleColorChanged));

        /// <summary>
        /// Passed on to ObjectsGenerator.MakeCoordinateGrid each time a grid is built; changing it
        /// does not trigger a redraw.
        /// </summary>
        public static DependencyProperty DrawGridsProperty = DependencyProperty.Register(
                "DrawGrids", typeof(bool), typeof(BubbleChart),
                new PropertyMetadata(false));

        /// <summary>
        /// Attached to each generated Visual3D so that hit tests can map a visual back to its data
        /// row; the owner type is Visual3D, not this control.
        /// </summary>
        public static readonly DependencyProperty DpModelVisualAttachment =
            DependencyProperty.Register("ModelVisualAttachment", typeof(ModelVisualAttachment), typeof(Visual3D));

        public static readonly DependencyProperty LeftMouseActionProperty =
            DependencyProperty.Register("LeftMouseAction", typeof(PCAMouseAction), typeof(BubbleChart),
                new PropertyMetadata(PCAMouseAction.Rotate));

        public static readonly DependencyProperty RightMouseActionProperty =
            DependencyProperty.Register("RightMouseAction", typeof(PCAMouseAction), typeof(BubbleChart),
                                        new PropertyMetadata(PCAMouseAction.Pan));

        /// <summary>
        /// Raised when a lasso drag ends; the list of selected row indexes travels as the event's
        /// Source.
        /// </summary>
        public static readonly RoutedEvent LassoCompletedEvent = EventManager.RegisterRoutedEvent(
            "LassoCompleted", RoutingStrategy.Bubble, typeof (RoutedEventHandler), typeof (BubbleChart));

        /// <summary>
        /// Raised when a bubble is clicked; the row index travels as the event's Source.
        /// </summary>
        public static readonly RoutedEvent ObjectClickedEvent = EventManager.RegisterRoutedEvent(
            "ObjectClicked", RoutingStrategy.Bubble, typeof (RoutedEventHandler), typeof (BubbleChart));

        public static readonly RoutedEvent ObjectMouseEnterEvent = EventManager.RegisterRoutedEvent(
            "ObjectMouseEnter", RoutingStrategy.Bubble, typeof (RoutedEventHandler), typeof (BubbleChart));

        public static readonly RoutedEvent ObjectMouseLeaveEvent = EventManager.RegisterRoutedEvent(
            "ObjectMouseLeave", RoutingStrategy.Bubble, typeof (RoutedEventHandler), typeof (BubbleChart));
        #endregion

        /// <summary>
        /// Overlay elements mapped to the 3D point each one tracks; RelocateCanvasElements
        /// reprojects them all. Static elements are not stored here.
        /// </summary>
        Dictionary<FrameworkElement, Point3D> _canvasElements = new Dictionary<FrameworkElement, Point3D>();
        /// <summary>
        /// Axis labels in x, y, z order; the grid-size handler updates them only while exactly
        /// three are held.
        /// </summary>
        List<TextBlock> _xyzLabels = new List<TextBlock>();
        /// <summary>
        /// (-1, -1) means no lasso button is down; a drag can only begin once Lasso_MouseDown has
        /// stored a real position.
        /// </summary>
        Point _dragStart = new Point(-1, -1);

        public BubbleChart()
        {
            InitializeComponent();
            _viewModel = new ViewModel(this);
            _viewModel.CameraTypeChanged += _viewModel_CameraTypeChanged;
            this.DataContext = _viewModel;
            // The event is static and shared by every chart, so the handler filters by viewport;
            // Loaded and Unloaded keep this subscription from piling up or outliving the chart.
            ObjectsGenerator.OnCoordinateGridSizeChanged +=
                new ObjectsGenerator.CoordinateGridSizeChangedHandler(
                    _objectsGenerator_OnCoordinateGridSizeChanged);
            _viewModel.CameraController.ParametersUpdated +=
                CameraController_ParametersUpdated;
            this.SizeChanged += BubbleChart_SizeChanged;

            if (mainViewport != null)
            {
                // StaysOpen keeps the hover tooltip up while the pointer moves across a bubble;
                // MouseOverToolTip opens and closes it by hand.
                _labelToolTip = new ToolTip { StaysOpen = true };
                //The tooltip template is defined in application
                Style baseStyle = TryFindResource(typeof(ToolTip)) as Style;
                Style toolTipStyle = new Style(typeof(ToolTip), baseStyle);
                // Collapses the tooltip whenever its content is null, so an empty tooltip never
                // shows.
                Trigger t = new Trigger
                {
                    Property = ContentControl.ContentProperty,
                    Value = null
                };
                t.Setters.Add(new Setter(VisibilityProperty, Visibility.Collapsed));
                toolTipStyle.Triggers.Add(t);
                _labelToolTip.Style = toolTipStyle;
                // Relative placement against this control lets mainViewport_MouseMove place the
                // tooltip at the pointer through HorizontalOffset and VerticalOffset.
                _labelToolTip.Placement = PlacementMode.Relative;
                _labelToolTip.PlacementTarget = this;
                mainViewport.ToolTip = _labelToolTip;
            }
        }

        /// <summary>
        /// A new camera changes the projection, so the overlay labels must be placed again.
        /// </summary>
        void _viewModel_CameraTypeChanged()
        {
            mainViewport.Camera = _viewModel.Camera;
            RelocateCanvasElements();
        }

        /// <summary>
        /// Places widgets that were added to the 2D canvas overlay. This 
        /// includes x, y and z axis lables (xLabel, etc) as well as optional
        /// comments that were added using the AddStaticElement function. These
        /// labels must cohese with the 3D viewport.
        /// </summary>
        private void RelocateCanvasElements()
        {
            foreach (var element in _canvasElements)
            {
                try
                {
                    // Projects the stored 3D anchor into viewport coordinates; any exception for
                    // one element is swallowed so the rest still get placed.
                    Point p = element.Value.Get2DPoint(mainViewport);
                    // Infinite coordinates are skipped, which leaves the element at its last
                    // position.
                    if (!Double.IsInfinity(p.X) && !Double.IsInfinity(p.Y))
                    {
                        // Shifts the element 15 units left and up from the projected point.
                        Canvas.SetLeft(element.Key, p.X - 15);
                        Canvas.SetTop(element.Key, p.Y - 15);
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Resizing the control changes the projection, so the overlay labels are placed again.
        /// </summary>
        private void BubbleChart_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            RelocateCanvasElements();
        }

        /// <summary>
        /// Handles the camera controller parameters updated event. This function
        /// intended to be called after camera controller parameter update, such 
        /// as: mouse wheel, mouse move, etc. It calls the function to place labels
        /// (*see*, RelocateCanvasElements())
        /// </summary>
        private void CameraController_ParametersUpdated()
        {
            // Keeps the overlay labels stuck to their 3D anchors while the camera moves.
            RelocateCanvasElements();
        }

        /// <summary>
        /// Handles the Load call back event. It builds an empty bubble chart on a
        /// startup.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing
        /// the event data.</param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Adds sample shapes and a grid so the designer has something to show; at run time
            // this block is skipped.
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                ObjectsGenerator.Cube(new Point3D(3, 5, 8), 1, Colors.Purple, 1, mainViewport);
                ObjectsGenerator.Cylinder(new Point3D(8, 5, 6), 2, 2, Colors.LightPink, 1, mainViewport);
                ObjectsGenerator.Cone(new Point3D(2, 2, 3), 2, 2, 25, Colors.Red, 1, mainViewport);
                ObjectsGenerator.Cone(new Point3D(2, 2, 3), 2, 2, 3, Colors.Red, 1, mainViewport);
                ObjectsGenerator.Sphere(new Point3D(9, 9, 1), 2, Colors.Red, 1, mainViewport);

                ObjectsGenerator.MakeCoordinateGrid(10, mainViewport, true);
            }
            if (mainViewport != null)
            {
                // Assigns the view model's camera on every load, since the viewport may have been
                // rebuilt.
                mainViewport.Camera = _viewModel.Camera;
            }
            // Removing before adding keeps exactly one subscription even when Loaded runs more
            // than once.
            ObjectsGenerator.OnCoordinateGridSizeChanged -= _objectsGenerator_OnCoordinateGridSizeChanged;
            ObjectsGenerator.OnCoordinateGridSizeChanged += _objectsGenerator_OnCoordinateGridSizeChanged;
            // DefaultView does nothing until the control has a positive actual size.
            DefaultView();
        }

        // the static event would keep an unloaded chart alive: Loaded subscribes again
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            ObjectsGenerator.OnCoordinateGridSizeChanged -= _objectsGenerator_OnCoordinateGridSizeChanged;
        }

        /// <summary>
        /// Ignores events for other charts' viewports and repeats of the same size, then moves the
        /// three axis labels past the end of each axis.
        /// </summary>
        private void _objectsGenerator_OnCoordinateGridSizeChanged(Viewport3D viewport, double xSize, double ySize, double zSize)
        {
            if (viewport == mainViewport && (_xSize != xSize || _ySize != ySize || _zSize != zSize))
            {
                _xSize = xSize;
                _ySize = ySize;
                _zSize = zSize;
                // Only the first three labels added are tracked; a second AddXYZLabels call makes
                // the count 6 and these updates stop.
                if (_xyzLabels.Count == 3)
                {
                    // Extents up to 1 count as 1; for example an x extent of 0.5 puts the label at
                    // x = 2, and 8 puts it at 9. The y label sits only 0.1 past its axis.
                    _canvasElements[_xyzLabels[0]] =
                        new Point3D((_xSize > 1 ? _xSize : 1) + 1, 0, 0);
                    _canvasElements[_xyzLabels[1]] =
                        new Point3D(0, (_ySize > 1 ? _ySize : 1) + 0.1, 0);
                    // The new anchors only show once RelocateCanvasElements next runs, for example
                    // from Draw or a camera move.
                    _canvasElements[_xyzLabels[2]] =
                        new Point3D(0, 0, (_zSize > 1 ? _zSize : 1) + 1);
                }
            }
        }

        /// <summary>
        /// Builds a cube-shaped grid with the same extent on all three axes.
        /// </summary>
        public void MakeCoordinateGrid(double MaxValue)
        {
            MakeCoordinateGrid(MaxValue, MaxValue, MaxValue);
        }

        public void MakeCoordinateGrid(double MaxXValue, double MaxYValue, double MaxZValue)
        {
            // The grid visuals are added to mainViewport; the extents reach this control only
            // through OnCoordinateGridSizeChanged.
            ObjectsGenerator.MakeCoordinateGrid(MaxXValue, MaxYValue, MaxZValue, mainViewport, DrawGrids);
        }

        public double XSize
        {
            get { return _xSize; }
        }

        public double YSize
        {
            get { return _ySize; }
        }

        public double ZSize
        {
            get { return _zSize; }
        }

        /// <summary>
        /// Places the element at fixed canvas coordinates; it is not tracked in _canvasElements and
        /// never moves with the camera. Clear(true) removes it.
        /// </summary>
        public void AddStaticElement(FrameworkElement Element, double X, double Y)
        {
            overheadCanvas.Children.Add(Element);
            Canvas.SetLeft(Element, X);
            Canvas.SetTop(Element, Y);
        }

        /// <summary>
        /// Dictionary.Add throws if the same element is added twice.
        /// </summary>
        private void AddDynamicElement(FrameworkElement Element, Point3D Position)
        {
            overheadCanvas.Children.Add(Element);
            _canvasElements.Add(Element, Position);
            RelocateCanvasElements();
        }

        /// <summary>
        /// Anchors use the current grid extents, with the same minimum of 1 and offsets as the
        /// grid-size handler; with no grid yet they start at (2,0,0), (0,1.1,0) and (0,0,2).
        /// </summary>
        public void AddXYZLabels(TextBlock XLabel, TextBlock YLabel, TextBlock ZLabel)
        {
            _xyzLabels.Add(XLabel);
            _xyzLabels.Add(YLabel);
            _xyzLabels.Add(ZLabel);
            AddDynamicElement(XLabel, new Point3D((_xSize > 1 ? _xSize : 1) + 1, 0, 0));
            AddDynamicElement(YLabel, new Point3D(0, (_ySize > 1 ? _ySize : 1) + 0.1, 0));
            AddDynamicElement(ZLabel, new Point3D(0, 0, (_zSize > 1 ? _zSize : 1) + 1));
            RelocateCanvasElements();
        }

        /// <summary>
        /// Clears the specified ClearElements. If ClearElements is set, all
        /// widgets will be cleared, including start up and shut down labels. 
        /// If ClearElements is not set [default], only the 3D viewport and 
        /// grid will be cleared
        /// </summary>
        /// <param name="ClearElements">if set to <c>true</c> [clear elements].</param>
        public void Clear(bool ClearElements)
        {
            // The first three children of the viewport are kept; everything added after them, such
            // as bubbles, crosses and grid visuals, is removed from the end backwards.
            while (mainViewport.Children.Count > 3)
            {
                mainViewport.Children.RemoveAt(mainViewport.Children.Count - 1);
            }
            if (ClearElements)
            {
                _canvasElements.Clear();
                _xyzLabels.Clear();
                // Removes every overlay widget, static ones included, so the axis labels must be
                // added again afterwards.
                overheadCanvas.Children.Clear();
            }
        }

        /// <summary>
        /// Replays the last Draw with clearElements false, which keeps the overlay labels.
        /// </summary>
        internal void Redraw3DChart()
        {
            if (_redrawData != null)
            {
                Draw(_redrawData, _idsMap,
                          _redrawColorsMap, _redrawShapesMap,
                          _redrawSelectionMap, _redrawLabelsMap, false);
            }
        }

        /// <summary>
        /// Draws the 3D bubble chart. 
        /// </summary>
        /// <param name="data">
        /// Floating point data: number of elements x number of variables dimensions
        /// </param>
        /// <param name="idsMap">
        /// The elements' ids.
        /// </param>
        /// <param name="colorsMap">
        /// Element colors -- must be null or an array of length equal to the number
        /// of Entities (rows in the data)
        /// </param>
        /// <param name="shapesMap">
        /// Element shapes -- must be null or an array of length equal to the number
        /// of Entities (rows in the data)
        /// </param>
        /// <param name="selectionMap">
        /// true for selected, false otherwise -- must be null or an array of length equal to the number
        /// of Entities (rows in the data)
        /// </param>
        /// <param name="labelsMap">
        /// Labels that go along with each object
        /// </param>
        /// <param name="clearElements">
        /// If set clear all elemetns including x, y, z labels, that carry information
        /// on start up, such as: left-down something [X] right-down something [Y] 
        /// wheel in-out something [Z] notation.
        /// </param>
        public void Draw(float[,] data, string[] idsMap, int[] colorsMap, int[] shapesMap, bool[] selectionMap, string[] labelsMap, bool clearElements)
        {
            // The arguments are stored before any check, so a call that fails validation still
            // becomes what Redraw3DChart replays.
            _redrawData = data;
            _idsMap = idsMap;
            _redrawColorsMap = colorsMap;
            _redrawShapesMap = shapesMap;
            _redrawSelectionMap = selectionMap;
            _redrawLabelsMap = labelsMap;

            // The viewport is cleared before validation, so a call with mismatched lengths leaves
            // an empty chart.
            Clear(clearElements);
            // The number of rows is the number of bubbles; colour, selection and label maps must
            // be null or exactly this long, and ids must be exactly this long.
            int numElements = data.GetLength(0);
            if (numElements != idsMap.Length)
            {
                return;
            }
            if (colorsMap != null && colorsMap.Length != numElements)
            {
                return;
            }
            if (selectionMap != null && selectionMap.Length != numElements)
            {
                return;
            }
            if (labelsMap != null && labelsMap.Length != numElements)
            {
                return;
            }
            int numValues = data.GetLength(1);
            // Only the first three columns give coordinates; extra columns are ignored.
            int qnt = numValues;
            if (qnt > 3)
            {
                qnt = 3;
            }

            // The shifted matrix replaces the local reference only; the stored _redrawData keeps
            // the caller's values.
            data = BubbleChartHelper.ShiftToPositiveCorner(data, qnt);

            // The largest value overall and per axis; both start at 0, so negative values never
            // raise them.
            float max = 0;
            float[] valuesMax = new float[3]; //max x, y, z
            for (int i = 0; i < numElements; i++)
            {
                for (int j = 0; j < qnt; j++)
                {
                    float value = data[i, j];
                    if (value > max)
                        max = value;
                    if (value > valuesMax[j])
                        valuesMax[j] = value;
                }
            }

            double[] xyzRec;
            double step;
            // Scales so the largest coordinate maps to 10. For example, maxima of x 4, y 2, z 1
            // give max 4, step 2.5 and grid extents 10, 5 and 2.5.
            if (max > 0)
            {
                xyzRec = new double[]
                    {
                       valuesMax[0]*10/max,
                       valuesMax[1]*10/max,
                       valuesMax[2]*10/max
                    };
                step = 10/max;
            }
            else
            {
                // With no positive values, coordinates stay unscaled and the grid is a 10-unit
                // cube.
                xyzRec = new[] { 10.0, 10, 10 };
                step = 1.0;
            }

            // Shape mode 1 moves each extent halfway to 10; extents 10, 5 and 2.5 become 10, 7.5
            // and 6.25.
            if (cBoxGraphShape.SelectedIndex == 1)
            {
                for (var i = 0; i < xyzRec.Length; i++)
                {
                    xyzRec[i] += (10 - xyzRec[i])/2;
                }
                
            }

            // Used for rows whose colour index is -1 or that have no colour map.
            Color BaseColor = BubbleColor ?? ResourceUtils.SupportedColors2[0];

            for (int i = 0; i < numElements; i++)
            {
                int idx;
                if (colorsMap == null || i >= colorsMap.Length)
                {
                    idx = -1;
                }
                else
                {
                    idx = colorsMap[i];
                }
                Color elementColor = idx == -1 ?
                    BaseColor :
                    ResourceUtils.IndexToColor2(idx);
                // The length check above makes indexing safe whenever the map is not null.
                bool elementSelection = selectionMap != null && selectionMap[i];

                // Missing y and z columns put the bubble on 0 along that axis; with step 2.5 a row
                // (4, 2, 1) lands at (10, 5, 2.5).
                double x = data[i, 0]*step;
                double y = 0;
                if (numValues > 1)
                {
                    y = data[i, 1]*step;
                }
                double z = 0;
                if (numValues > 2)
                {
                    z = data[i, 2]*step;
                }
                var location = new Point3D(x, y, z);
                double opacity = 0.8;
                // The attachment's index is the row number, which is what lasso, click and
                // UpdateSelection report and match against.
                ModelVisualAttachment attachment = new ModelVisualAttachment(i) {ID = idsMap[i], Label = labelsMap != null ? labelsMap[i] : null};
                attachment.Position = location;
                attachment.Selected = elementSelection;
                //The cross is always drawn
                ModelVisualAttachment crossAttachment = new ModelVisualAttachment(-1);
                crossAttachment.Position = location;
                attachment.SelectionCross = ObjectsGenerator.Cross(
                            location, _viewModel.BubbleSize*1.4,
                            Colors.Magenta, 1,
                            mainViewport, DpModelVisualAttachment, crossAttachment);
                // Unselected crosses are moved 555 units away on each axis rather than removed, so
                // MoveCross can later show them with a new transform.
                if (!attachment.Selected)
                {
                    //Outside the viewing area
                    attachment.SelectionCross.Transform =
                        new TranslateTransform3D(555, 555, 555);
                }
                // With no shape map every row is drawn as a sphere.
                if (shapesMap == null)
                {
                    //Default shape is sphere
                    ObjectsGenerator.Sphere(location, _viewModel.BubbleSize, elementColor,
                        opacity, mainViewport, DpModelVisualAttachment, attachment);
                    continue;
                }
                // Codes 0 to 4 pick sphere, cube, cylinder, a 25-segment cone or a 3-segment cone.
                // Codes of 5 or more, and rows past the end of the map, fall to the 3-segment
                // cone. A negative code matches no case, so that row gets only its cross.
                if(shapesMap.Length > i && shapesMap[i] < 5)
                {
                    switch (shapesMap[i])
                    {
                        case 0:
                            ObjectsGenerator.Sphere(location, _viewModel.BubbleSize, elementColor,
                                opacity, mainViewport, DpModelVisualAttachment, attachment);
                            break;
                        case 1:
                            ObjectsGenerator.Cube(location, _viewModel.BubbleSize / 1.1, elementColor,
                                    opacity, mainViewport, DpModelVisualAttachment, attachment);
                            break;
                        case 2:
                            ObjectsGenerator.Cylinder(location, _viewModel.BubbleSize, _viewModel.BubbleSize,
                                    elementColor, opacity, mainViewport, DpModelVisualAttachment, attachment);
                            break;
                        case 3:
                            ObjectsGenerator.Cone(location, _viewModel.BubbleSize, _viewModel.BubbleSize * 1.3, 25,
                                    elementColor, opacity, mainViewport, DpModelVisualAttachment, attachment);
                            break;
                        case 4:
                            ObjectsGenerator.Cone(location, _viewModel.BubbleSize, _viewModel.BubbleSize * 1.3, 3,
                                    elementColor, opacity, mainViewport, DpModelVisualAttachment, attachment);
                            break;
                    }
                }
                else
                {
                    ObjectsGenerator.Cone(location, _viewModel.BubbleSize, _viewModel.BubbleSize * 1.3, 3,
                              elementColor, opacity, mainViewport, DpModelVisualAttachment, attachment);
                }
            }

            // Modes 0 and 1 fit the grid to the data extents, and only a full clear recentres the
            // camera target on that grid. Mode 2 always uses a 10-unit cube.
            switch (cBoxGraphShape.SelectedIndex)
            {
                case 0:
                case 1:
                    MakeCoordinateGrid(xyzRec[0], xyzRec[1], xyzRec[2]);
                    if (clearElements)
                        _viewModel.Target = new Vector3D(XSize/2, YSize/2, ZSize/2);
                    break;
                case 2:
                    MakeCoordinateGrid(10);
                    break;
            }

            // Scale is only requested when the bubble scale differs from 1.
            if (_viewModel.BubbleSizeScale != 1)
            {
                _viewModel.Scale();
            }

            // New grid extents and data move the label anchors, so the overlay is placed again.
            RelocateCanvasElements();
        }

        /// <summary>
        /// Updates the selection on the chart, comparing the selected ids to the
        /// ones already listed on the chart. Performs the move operation if the two 
        /// ids lists don't match
        /// </summary>
        /// <param name="selectionMap">Selection map in place of selectedids, so
        /// no need to recreate selection map between the two calls
        /// </param>
         public void UpdateSelection(bool[] selectionMap)
        {
            // Stored so that a later redraw keeps this selection without another call.
            _redrawSelectionMap = selectionMap;
              foreach (Visual3D visual in mainViewport.Children)
              {
                  ModelVisualAttachment attachment = visual.GetValue(DpModelVisualAttachment) as ModelVisualAttachment;

                  // Skips visuals without an attachment, crosses with index -1, and rows past the
                  // end of the map.
                  if (attachment != null && attachment.Index >= 0 && attachment.Index < selectionMap.Length)
                  {
                      attachment.Selected = selectionMap[attachment.Index];
                      MoveCross(attachment, attachment.Selected);
                  }
              }
        }

        public void DefaultView()
        {
            // Returns early before layout, while the actual size is still NaN or 0.
            double actualWidth = this.ActualWidth;
            double actualHeight = this.ActualHeight;
            if (_viewModel == null ||
                double.IsNaN(actualWidth) ||
                double.IsNaN(actualHeight) ||
                actualWidth <= 0 ||
                actualHeight <= 0)
            {
                return;
            }
            // Wide views move the camera back in proportion; for a 900 by 600 control the factor
            // is 1.5 and the camera goes to (15, 15, 30). Tall views keep factor 1.
            double factor = Math.Max(actualWidth/actualHeight, 1);
            _viewModel.CameraPosition =
                DefaultCameraPosition*factor;
            // Aims at the centre of the default 10-unit grid and resets the bubble scale.
            _viewModel.Target = new Vector3D(5, 5, 5);
            _viewModel.BubbleSizeScale = ViewModel.DEFAULT_BUBBLE_SIZE_SCALE;
        }

        public void XYPlaneView()
        {
            // Looks straight down the z axis at the grid centre from 28 units out.
            _viewModel.CameraPosition = new Vector3D(5, 5, 28);
            _viewModel.Target = new Vector3D(5, 5, 5);
        }

        public void YZPlaneView()
        {
            _viewModel.CameraPosition = new Vector3D(28, 5, 5);
            _viewModel.Target = new Vector3D(5, 5, 5);
        }

        public void XZPlaneView()
        {
            _viewModel.CameraPosition = new Vector3D(5.01, 28.02, 5.02);
            _viewModel.Target = new Vector3D(5, 5, 5);
        }

        /// <summary>
        /// A new shape mode needs a full redraw from the stored data; before the first Draw this
        /// does nothing.
        /// </summary>
        private void GraphShape_SelectionChanged(object sender,
            SelectionChangedEventArgs e)
        {
            Redraw3DChart();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Opens a separate window that shares the view model, so its controls act on this
            // chart directly; it is not modal.
            var extendedControlsWindow = new ExtendedControlsWindow();
            extendedControlsWindow.DataContext = _viewModel;
            extendedControlsWindow.Show();
        }

        private void btnDefaultView_Click(object sender, RoutedEventArgs e)
        {
            DefaultView();
        }

        private void btnXYPlaneView_Click(object sender, RoutedEventArgs e)
        {
            XYPlaneView();
        }

        private void btnYZPlaneView_Click(object sender, RoutedEventArgs e)
        {
            YZPlaneView();
        }

        private void btnXZPlaneView_Click(object sender, RoutedEventArgs e)
        {
            XZPlaneView();
        }

        /// <summary>
        /// Forwards the dependency property value to the CLR Width, which resizes mainViewport; any
        /// exception is shown in a message box.
        /// </summary>
        private static void OnWidthChanged(DependencyObject DependencyObjParam,
            DependencyPropertyChangedEventArgs e)
        {
            try
            {
                ((BubbleChart)DependencyObjParam).Width = (double)e.NewValue;
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message);
            }
        }

        private static void OnHeightChanged(DependencyObject DependencyObjParam,
            DependencyPropertyChangedEventArgs e)
        {
            try
            {
                ((BubbleChart)DependencyObjParam).Height = (double)e.NewValue;
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message);
            }
        }

        private static void OnBubbleColorChanged(DependencyObject DependencyObjParam,
            DependencyPropertyChangedEventArgs e)
        {
            try
            {
                ((BubbleChart)DependencyObjParam).BubbleColor = (Color?)e.NewValue;
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message);
            }
        }

        /// <summary>
        /// Hides the inherited Width and reads and writes the viewport's size, not this control's
        /// layout width.
        /// </summary>
        public double Width
        {
            get
            {
                return mainViewport.Width;
            }
            set
            {
                // Reprojects labels only when the size really changes, since the projection
                // depends on it.
                if (mainViewport.Width != value)
                {
                    mainViewport.Width = value;
                    RelocateCanvasElements();
                }
            }
        }

        public double Height
        {
            get
            {
                return mainViewport.Height;
            }
            set
            {
                if (mainViewport.Height != value)
                {
                    mainViewport.Height = value;
                    RelocateCanvasElements();
                }
            }
        }

        public Color? BubbleColor
        {
            get { return (Color?)GetValue(BubbleColorProperty); }
            set { SetValue(BubbleColorProperty, value); }
        }

        public bool DrawGrids
        {
            get { return (bool)GetValue(DrawGridsProperty); }
            set { SetValue(DrawGridsProperty, value); }
        }

        public PCAMouseAction LeftMouseAction
        {
            get { return (PCAMouseAction)GetValue(LeftMouseActionProperty); }
            set { SetValue(LeftMouseActionProperty, value); }
        }

        public PCAMouseAction RightMouseAction
        {
            get { return (PCAMouseAction)GetValue(RightMouseActionProperty); }
            set { SetValue(RightMouseActionProperty, value); }
        }

        #region RoutedEvents
        // Provide CLR accessors for the event 
        public event RoutedEventHandler LassoCompleted
        {
            add { AddHandler(LassoCompletedEvent, value); }
            remove { RemoveHandler(LassoCompletedEvent, value); }
        }

        // Provide CLR accessors for the event 
        public event RoutedEventHandler ObjectClicked
        {
            add { AddHandler(ObjectClickedEvent, value); }
            remove { RemoveHandler(ObjectClickedEvent, value); }
        }

        public event RoutedEventHandler ObjectMouseEnter
        {
            add { AddHandler(ObjectMouseEnterEvent, value); }
            remove { RemoveHandler(ObjectMouseEnterEvent, value); }
        }

        public event RoutedEventHandler ObjectMouseLeave
        {
            add { AddHandler(ObjectMouseLeaveEvent, value); }
            remove { RemoveHandler(ObjectMouseLeaveEvent, value); }
        }
        #endregion

        #region " Lasso "

        bool _isDragging;
        private LassoAdorner _lasso;
        bool _isRotatingOrPanning;

        /// <summary>
        /// Marks every left press as handled, whatever action is set; a press only starts a lasso
        /// when the left action is Lasso.
        /// </summary>
        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            if (LeftMouseAction == PCAMouseAction.Lasso)
            {
                Lasso_MouseDown(e);
            }
        }

        private void Border_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            if (LeftMouseAction == PCAMouseAction.Lasso)
            {
                Lasso_MouseUp(e);
            }
        }

        /// <summary>
        /// The lasso grows while the lasso button is held; any other move ends an active drag.
        /// </summary>
        private void Border_MouseMove(object sender, MouseEventArgs e)
        {
            e.Handled = true;
            if (LeftMouseAction == PCAMouseAction.Lasso &&
                e.LeftButton == MouseButtonState.Pressed)
            {
                Lasso_MouseMove(true, e);
            }
            else if (RightMouseAction == PCAMouseAction.Lasso &&
                e.RightButton == MouseButtonState.Pressed)
            {
                Lasso_MouseMove(true, e);
            }
            else
            {
                Lasso_MouseMove(false, e);
            }
        }

        private void Border_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            if (RightMouseAction == PCAMouseAction.Lasso)
            {
                Lasso_MouseDown(e);
            }
        }

        private void Border_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            if (RightMouseAction == PCAMouseAction.Lasso)
            {
                Lasso_MouseUp(e);
            }
        }        

        /// <summary>
        /// Positions are relative to mainBorder, the same element the adorner and mouse capture
        /// use.
        /// </summary>
        private void Lasso_MouseDown(MouseButtonEventArgs e)
        {
            _dragStart = e.GetPosition(mainBorder);
        }

        /// <summary>
        /// Draws a solid blue rectangle on the overlay at the given bounds.
        /// </summary>
        void DrawRect(Rect r)
        {
            var mRect = new Rectangle
            {
                Width = r.Width,
                Height = r.Height,
                Fill = Brushes.Blue
            };
            mRect.SetValue(Canvas.LeftProperty, r.Left);
            mRect.SetValue(Canvas.TopProperty, r.Top);
            overheadCanvas.Children.Add(mRect);
        }

        /// <summary>
        /// After a drag, a bubble is selected when it passes both a cheap bounds test and a precise
        /// inside-path test. Without a drag, the release counts as a click on whatever bubble lies
        /// under the pointer.
        /// </summary>
        private void Lasso_MouseUp(MouseButtonEventArgs e)
        {
            if (_isDragging)
            {
                if (Lasso != null)
                {
                    //Determine what's inside the rect
                    PathGeometry geom = Lasso.GetPath();
                    // The pen used for rendering is included, so the bounds cover the stroke as
                    // well.
                    Rect r = geom.GetRenderBounds(LassoAdorner.LassoPen);
                    var selections = new List<int>();
                    foreach (Visual3D visual in mainViewport.Children)
                    {
                        ModelVisualAttachment attachment = visual.GetValue(DpModelVisualAttachment) as ModelVisualAttachment;

                        if (attachment != null && attachment.Index != -1)
                        {
                            Point point = attachment.Position.Get2DPoint(mainViewport);//so these are the actual 2D locations
                            // A HIT_TEST_RECT square centred on the projected bubble centre; the
                            // -5 offset is half its side.
                            Rect rect = new Rect(point.X-5, point.Y-5, BubbleChart.HIT_TEST_RECT, BubbleChart.HIT_TEST_RECT);

                            // FillContains uses a 10-unit absolute tolerance, so points just
                            // outside the path still count.
                            if (Intersects(rect, r) && geom.FillContains(point, BubbleChart.HIT_TEST_RECT, ToleranceType.Absolute))
                            {
                                selections.Add(attachment.Index);
                            }
                        }
                    }

                    // Raised even when nothing is inside the path, with an empty list as Source.
                    RaiseEvent(new RoutedEventArgs(BubbleChart.LassoCompletedEvent, selections));

                }
                _isDragging = false;
                _dragStart = new Point(-1, -1);
                // Setting Lasso to null also removes its adorner from the layer.
                Lasso = null;
                mainBorder.ReleaseMouseCapture();
            }
            else
            {
                /*
                 * the if statement is to allow end-user to click on the stuff
                 * */

                Point p = e.GetPosition(mainViewport);
                HitTestResult result = VisualTreeHelper.HitTest(mainViewport, p);
                if (result != null)
                {
                    var rayMeshHit = result as RayHitTestResult;
                    if (rayMeshHit != null && rayMeshHit.VisualHit != null)
                    {
                        var attachment = rayMeshHit.VisualHit.GetValue(DpModelVisualAttachment) as ModelVisualAttachment;

                        if (attachment != null && attachment.Index != -1)
                        {
                            RaiseEvent(
                            new RoutedEventArgs(BubbleChart.ObjectClickedEvent, attachment.Index));
                        }
                    }
                }
                _dragStart = new Point(-1, -1);
            }
        }

        /// <summary>
        /// Strict comparisons, so rectangles that only share an edge do not intersect; for example
        /// (0,0,10,10) and (10,0,5,5) give false.
        /// </summary>
        bool Intersects(Rect r, Rect rect)
        {
            return (rect.X < r.X + r.Width) && (r.X < rect.X + rect.Width) && (rect.Y < r.Y + r.Height) && (r.Y < rect.Y + rect.Height);
        }

        /// <summary>
        /// A drag starts only after the pointer has moved the system's minimum drag distance from a
        /// recorded press, and only if mainBorder takes the mouse capture. Later moves add points
        /// to the path.
        /// </summary>
        private void Lasso_MouseMove(bool isPressed, MouseEventArgs e)
        {
            if (isPressed)
            {
                //If was a click, now it is not
                Point mp = e.GetPosition(mainBorder);
                if (!_isDragging)
                {
                    if (
                        _dragStart.X != -1 && _dragStart.Y != -1 &&
                        ((Math.Abs(mp.X - _dragStart.X) >= SystemParameters.MinimumHorizontalDragDistance) ||
                        (Math.Abs(mp.Y - _dragStart.Y) >= SystemParameters.MinimumVerticalDragDistance)) &&
                        mainBorder.CaptureMouse())
                    {
                        _isDragging = true;
                        Lasso = new LassoAdorner(mainBorder);
                        Lasso.AddPoint(_dragStart);
                        Lasso.AddPoint(mp);
                    }
                }
                else
                {
                    if (Lasso != null)
                    {
                        Lasso.AddPoint(mp);
                    }
                }
            }
            else if (_isDragging)
            {
                // Button released outside the normal up handler: the drag is dropped and no
                // LassoCompleted event is raised.
                _isDragging = false;
                _dragStart = new Point(-1, -1);
                Lasso = null;
                mainBorder.ReleaseMouseCapture();
            }
        }

        /// <summary>
        /// Swaps adorners: the old one is removed from and the new one added to this control's
        /// adorner layer, when that layer exists.
        /// </summary>
        LassoAdorner Lasso
        {
            get
            {
                return _lasso;
            }
            set
            {
                if (_lasso != null)
                {
                    var layer = System.Windows.Documents.AdornerLayer.GetAdornerLayer(this);
                    if (layer != null)
                    {
                        layer.Remove(_lasso);
                    }
                }

                _lasso = value;

                if (_lasso != null)
                {
                    var layer = System.Windows.Documents.AdornerLayer.GetAdornerLayer(this);
                    if (layer != null)
                    {
                        layer.Add(_lasso);
                    }
                }
            }
        }

        #endregion

        #region 3D chart

        /// <summary>
        /// Shows or hides the selection cross through a new transform group: a zero or 555-unit
        /// shift, then the view model's bubble scale about the bubble's position.
        /// </summary>
        internal void MoveCross(ModelVisualAttachment Attachment, bool Selected)
        {
            if (Attachment == null) return;

            Attachment.Selected = Selected;

            //Only moves the cross around
            if (Attachment.SelectionCross != null)
            {
                var group = new Transform3DGroup();
                if (Selected)
                {
                    group.Children.Add(new TranslateTransform3D(0, 0, 0));
                }
                else
                {
                    //Not visible at all - outside of the visual box
                    group.Children.Add(new TranslateTransform3D(555, 555, 555));
                }
                group.Children.Add(new ScaleTransform3D(
                                       _viewModel.BubbleSizeScale,
                                       _viewModel.BubbleSizeScale,
                                       _viewModel.BubbleSizeScale,
                                       Attachment.Position.X, Attachment.Position.Y, Attachment.Position.Z));
                Attachment.SelectionCross.Transform = group;
            }
        }

        #region Device independent panning and rotation
        
        #region MouseDown
        /// <summary>
        /// Left has priority over right, and the middle button always pans.
        /// </summary>
        private void mainViewport_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                Viewport_MouseDown(LeftMouseAction, e);
            }
            else if (e.RightButton == MouseButtonState.Pressed)
            {
                Viewport_MouseDown(RightMouseAction, e);
            }
            else if (e.MiddleButton == MouseButtonState.Pressed)
            {
                Viewport_MouseDown(PCAMouseAction.Pan, e);
            }
        }

        /// <summary>
        /// Only Rotate and Pan capture the mouse and set the flag that mainViewport_MouseMove needs
        /// before it moves the camera.
        /// </summary>
        private void Viewport_MouseDown(PCAMouseAction action, MouseButtonEventArgs e)
        {
            if (action == PCAMouseAction.Rotate || action == PCAMouseAction.Pan)
            {
                _isRotatingOrPanning = true;
                mainViewport.CaptureMouse();
            }
        }
        #endregion

        #region MouseUp

        private void mainViewport_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Viewport_MouseUp(LeftMouseAction, e);
        }

        private void mainViewport_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            Viewport_MouseUp(RightMouseAction, e);
        }

        /// <summary>
        /// Releasing a rotate or pan button over a bubble raises ObjectClicked even if the camera
        /// moved during the press, then ends the camera drag.
        /// </summary>
        private void Viewport_MouseUp(PCAMouseAction action, MouseButtonEventArgs e)
        {
            e.Handled = true;
            if (action == PCAMouseAction.Rotate || action == PCAMouseAction.Pan)
            {
                Point p = e.GetPosition(mainViewport);
                HitTestResult result = VisualTreeHelper.HitTest(mainViewport, p);
                if (result != null)
                {
                    var rayMeshHit = result as RayHitTestResult;
                    if (rayMeshHit != null && rayMeshHit.VisualHit != null)
                    {
                        var attachment = rayMeshHit.VisualHit.GetValue(DpModelVisualAttachment) as ModelVisualAttachment;

                        if (attachment != null && attachment.Index != -1)
                        {
                            RaiseEvent(
                            new RoutedEventArgs(BubbleChart.ObjectClickedEvent, attachment.Index));
                        }
                    }
                }
                _isRotatingOrPanning = false;
                mainViewport.ReleaseMouseCapture();
            }

        }
        #endregion

        /// <summary>
        /// Chooses the camera action from the buttons held; left and right together zoom. Nothing
        /// moves unless a rotate or pan press started the drag.
        /// </summary>
        private void mainViewport_MouseMove(object sender, MouseEventArgs e)
        {
            PCAMouseAction m;
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (e.RightButton == MouseButtonState.Pressed)
                {
                    //zoom
                    m = PCAMouseAction.Zoom;
                }
                else
                {
                    m = LeftMouseAction;
                }
            }
            else if (e.RightButton == MouseButtonState.Pressed)
            {
                m = RightMouseAction;
            }
            else if (e.MiddleButton == MouseButtonState.Pressed)
            {
                m = PCAMouseAction.Pan;
            }
            else
            {
                //2nd charance to release mouse capture
                m = PCAMouseAction.None;
            }
            if (!_isRotatingOrPanning)
            {
                m = PCAMouseAction.None;
            }
            // Called on every move, with None when no camera drag is active.
            _viewModel.CameraController.Update(m, e);
            // Ends a camera drag whose button release was not seen by the up handlers.
            if (m == PCAMouseAction.None && _isRotatingOrPanning)
            {
                _isRotatingOrPanning = false;
                mainViewport.ReleaseMouseCapture();
            }

            // The tooltip text is the bubble's label when it is not empty, otherwise its id; over
            // empty space or a cross it is null.
            Point mp = e.GetPosition((UIElement)sender);
            string toolTipText = null;
            HitTestResult result = VisualTreeHelper.HitTest(mainViewport, mp);
            if (result != null)
            {
                var rayMeshHit = result as RayHitTestResult;
                if (rayMeshHit != null && rayMeshHit.VisualHit != null)
                {
                    ModelVisualAttachment attachment = (ModelVisualAttachment)rayMeshHit.VisualHit.GetValue(DpModelVisualAttachment);

                    if (attachment != null && attachment.Index != -1)
                    {
                        if (!String.IsNullOrEmpty(attachment.Label))
                        {
                            toolTipText = attachment.Label;
                        }
                        else
                        {
                            toolTipText = attachment.ID;
                        }
                    }
                }

            }
            MouseOverToolTip = toolTipText;
            if (MouseOverToolTip != null)
            {
                // Places the tooltip 20 units below the pointer, relative to this control.
                _labelToolTip.HorizontalOffset = mp.X;
                _labelToolTip.VerticalOffset = mp.Y + 20;
            }
        }
        // MouseOver ToolTip
        #region " Label ToolTip "

        ToolTip _labelToolTip;

        string _mouseOverToolTip = null;

        /// <summary>
        /// Opens the tooltip only when going from null to text; moving between bubbles just swaps
        /// content, and going back to null closes it.
        /// </summary>
        string MouseOverToolTip
        {
            get
            {
                return _mouseOverToolTip;
            }
            set
            {
                if (_mouseOverToolTip != value)
                {
                    if (_mouseOverToolTip == null)
                    {
                        _mouseOverToolTip = value;
                        if (_mouseOverToolTip != null)
                        {
                            _labelToolTip.Content = _mouseOverToolTip;
                            _labelToolTip.IsOpen = true;
                        }
                    }
                    else
                    {
                        _mouseOverToolTip = value;
                        if (value == null)
                        {
                            _labelToolTip.IsOpen = false;
                        }

                        _labelToolTip.Content = _mouseOverToolTip;
                    }
                }
            }
        }
        #endregion

        #region MouseWheel
        /// <summary>
        /// Wheel zoom goes straight to the camera controller, whatever mouse actions are set.
        /// </summary>
        private void Border_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            _viewModel.CameraController.UpdateOnWheel(e);
        }

        #endregion

        #endregion
        #endregion
    }
}
