/*
 * A Border that zooms and pans its single child and passes floor-plan mouse input on as events.
 * Setting Child gives the element a scale-then-translate TransformGroup and hooks the mouse
 * handlers on the border. The wheel zooms around the last known pointer position in child
 * coordinates, and a right press resets zoom and pan. A left drag pans the child by moving it with
 * the pointer, unless the view model reports a hit marker or calibration mode, in which case moves
 * and releases are raised as events instead. Wheel, press, move and zoom calls do nothing while
 * the project or its floor plan image path is missing.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using log4net;
using WiFiScanner.SurveyTab.Windows;

namespace WiFiScanner.SurveyTab
{
    public class ZoomBorder : Border
    {
        private UIElement child = null;
        /// <summary>
        /// Translate offset of the child when the left button went down; panning adds the pointer's
        /// travel to it.
        /// </summary>
        private Point origin;
        /// <summary>
        /// Press point in border coordinates, used both as the pan reference and to tell a click
        /// from a drag on release.
        /// </summary>
        private Point start;
        /// <summary>
        /// Holds ScaleX after each zoom step; it is 0 at start and after Reset, even though the
        /// scale is then 1.
        /// </summary>
        private double zoomLevel = 0;
        private bool isDragging;
        /// <summary>
        /// Point in child coordinates that zoom steps keep fixed on screen; set by the wheel and by
        /// each left release.
        /// </summary>
        private Point LastMouseUpPoint;
        /// <summary>
        /// Time of day of the last left press, used to hold back move handling for 500 ms.
        /// </summary>
        private TimeSpan mouseDownTime;
        public delegate void DidReceiveMouseDownOnFloorPlan(Point point,double zoomLevel);
        public event DidReceiveMouseDownOnFloorPlan DidReceiveMouseDownOnFloorPlanEvent = (Point a, double b) => {};

        public delegate void DidReceiveMouseMoveOnFloorPlan(Point point);
        public event DidReceiveMouseMoveOnFloorPlan DidReceiveMouseMoveOnFloorPlanEvent = (Point a) => { };

        public delegate void DidReceiveMouseUpOnFloorPlan(Point point,double zoomLevel);
        public event DidReceiveMouseUpOnFloorPlan DidReceiveMouseUpOnFloorPlanEvent = (Point a, double b) => { };
        public double ZoomScale => zoomLevel;
        public Canvas ImageWrapperCanvas { get; set; }

        /// <summary>
        /// Works only after Initialize has set the TransformGroup; the cast or First throws if the
        /// group or the transform is missing.
        /// </summary>
        private TranslateTransform GetTranslateTransform(UIElement element)
        {
            return (TranslateTransform)((TransformGroup)element.RenderTransform)
            .Children.First(tr => tr is TranslateTransform);
        }

        private ScaleTransform GetScaleTransform(UIElement element)
        {
            return (ScaleTransform)((TransformGroup)element.RenderTransform)
            .Children.First(tr => tr is ScaleTransform);
        }

        public override UIElement Child
        {
            get { return base.Child; }
            set
            {
                // Initialize runs only for a new non-null element, so assigning the same child
                // again keeps its current zoom and pan.
                if (value != null && value != this.Child)
                {
                    this.Initialize(value);
                }

                base.Child = value;
            }
        }

        public void Initialize(UIElement element)
        {
            this.child = element;
            if (child != null)
            {
                // Scale comes before translate, so a child point p appears at p*scale + translate,
                // which is the mapping ChangeZoomLevel relies on.
                TransformGroup group = new TransformGroup();
                ScaleTransform st1 = new ScaleTransform();
                group.Children.Add(st1);
                TranslateTransform tt = new TranslateTransform();
                group.Children.Add(tt);
                child.RenderTransform = group;
                // A top-left origin keeps the scale free of any extra offset, so the formula above
                // holds exactly.
                child.RenderTransformOrigin = new Point(0, 0);
                // Handlers are removed before being added, so each new child keeps a single set and
                // one wheel turn zooms once.
                this.MouseWheel -= child_MouseWheel;
                this.MouseLeftButtonDown -= child_MouseLeftButtonDown;
                this.MouseLeftButtonUp -= child_MouseLeftButtonUp;
                this.MouseMove -= child_MouseMove;
                this.PreviewMouseRightButtonDown -= child_PreviewMouseRightButtonDown;
                this.MouseWheel += child_MouseWheel;
                this.MouseLeftButtonDown += child_MouseLeftButtonDown;
                this.MouseLeftButtonUp += child_MouseLeftButtonUp;
                this.MouseMove += child_MouseMove;
                this.PreviewMouseRightButtonDown += child_PreviewMouseRightButtonDown;
            }
        }

        public void Reset()
        {
            if (child != null)
            {
                // reset zoom
                var st = GetScaleTransform(child);
                st.ScaleX = 1.0;
                st.ScaleY = 1.0;

                // reset pan
                var tt = GetTranslateTransform(child);
                tt.X = 0.0;
                tt.Y = 0.0;

                // Set to 0 and not 1, matching the field's starting value.
                zoomLevel = 0;
            }
        }

        #region Child Events
       readonly static ILog logger = LogManager.GetLogger(typeof(ZoomBorder));

        private void child_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (SurveyTabViewModel.Instance.Project == null || string.IsNullOrEmpty(SurveyTabViewModel.Instance.Project.FloorPlanImagePath))
            {
                return;
            }
            if (child != null)
            {
                // Every wheel event is one fixed step: a delta of 120 or 240 both zoom in by 0.2.
                double newZoom = e.Delta > 0 ? 0.2 : -0.2;

                Point point = e.GetPosition(child);
                LastMouseUpPoint = point;
                ChangeZoomLevel(newZoom);
                isDragging = true;
            }
        }
        public void ChangeZoomLevel(double newZoom)
        {
            if (SurveyTabViewModel.Instance.Project == null || string.IsNullOrEmpty(SurveyTabViewModel.Instance.Project.FloorPlanImagePath))
            {
                return;
            }
            if (child != null)
            {
                var st = GetScaleTransform(child);
                var tt = GetTranslateTransform(child);
                double zoom = newZoom;
                // Zooming out stops once either scale is below 0.4: from 1.0 the steps go to 0.8,
                // 0.6, 0.4 and about 0.2, and further shrinking is refused.
                if (!(zoom > 0) && (st.ScaleX < 0.4 || st.ScaleY < 0.4))
                {
                    return;
                }
                // Before any wheel or release, LastMouseUpPoint is (0,0), so zoom anchors on the
                // child's top-left.
                Point relative = new Point(0, 0);

                if (LastMouseUpPoint != null)
                    relative = LastMouseUpPoint;

                double absoluteX;
                double absoluteY;

                // Screen position of the anchor before scaling; the translate is then solved so
                // that the anchor stays there. With anchor (100,50), scale 1 and translate 0, a
                // step to 1.2 gives translate (-20,-10).
                absoluteX = relative.X * st.ScaleX + tt.X;
                absoluteY = relative.Y * st.ScaleY + tt.Y;

                st.ScaleX += zoom;
                st.ScaleY += zoom;

                tt.X = absoluteX - relative.X * st.ScaleX;
                tt.Y = absoluteY - relative.Y * st.ScaleY;
                zoomLevel = st.ScaleX;
                // The view model receives the new ScaleX after every step.
                SurveyTabViewModel.Instance.ZoomLevelChanged(zoomLevel);

            }
        }
        private void child_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (SurveyTabViewModel.Instance.Project == null || string.IsNullOrEmpty(SurveyTabViewModel.Instance.Project.FloorPlanImagePath))
            {
                return;
            }
            // Stored before the child check so that the move handler's 500 ms delay counts from
            // every press.
            mouseDownTime = DateTime.Now.TimeOfDay;
            if (child != null)
            {
                var tt = GetTranslateTransform(child);
                start = e.GetPosition(this);
                origin = new Point(tt.X, tt.Y);
                var st = GetScaleTransform(child);
                this.Cursor = Cursors.Hand;
                // Capture keeps mouse events routed through the child while dragging, so moves and
                // the release still reach this border's handlers.
                child.CaptureMouse();
                var point = e.GetPosition(ImageWrapperCanvas);

                this.DidReceiveMouseDownOnFloorPlanEvent(point, zoomLevel);
            }
        }

        private void child_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (child != null)
            {
                child.ReleaseMouseCapture();

                var canvasPoint = e.GetPosition(this);
                this.LastMouseUpPoint = e.GetPosition(child);
                var imageChildPoint = e.GetPosition(ImageWrapperCanvas);
                // Only an exact match counts as a click, reported with zoom -1; any movement makes
                // it a drag end, which is raised only for a hit marker or calibration mode, so a
                // plain pan raises nothing.
                if (start.Equals(canvasPoint))
                {
                    this.DidReceiveMouseUpOnFloorPlanEvent(imageChildPoint, -1);
                }
                else if((SurveyTabViewModel.Instance.FoundExistingMarkerOnClick || SurveyTabViewModel.Instance.ProjectMode == SurveyProjectMode.Calibration))
                {
                    this.DidReceiveMouseUpOnFloorPlanEvent(imageChildPoint, zoomLevel);
                }
                this.Cursor = Cursors.Arrow;
            }
        }
        private void child_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            Reset();
        }
        private void child_MouseMove(object sender, MouseEventArgs e)
        {
            if (SurveyTabViewModel.Instance.Project == null || string.IsNullOrEmpty(SurveyTabViewModel.Instance.Project.FloorPlanImagePath))
            {
                return;
            }
            TimeSpan mouseMoveTime = DateTime.Now.TimeOfDay;
            var diff = mouseMoveTime - mouseDownTime;
            var milliSeconds = (int)diff.TotalMilliseconds;

            // Moves within 500 ms of the last press are ignored, so early jitter neither pans nor
            // drags a marker.
            if (milliSeconds < 500)
            {
                return;
            }
            // In these modes every move after the delay is forwarded in canvas coordinates,
            // whether or not a button is held.
            if (SurveyTabViewModel.Instance.FoundExistingMarkerOnClick || SurveyTabViewModel.Instance.ProjectMode == SurveyProjectMode.Calibration)
            {
                var point = e.GetPosition(ImageWrapperCanvas);
                this.DidReceiveMouseMoveOnFloorPlanEvent(point);
            }
            else if (child != null)
            {
                if (child.IsMouseCaptured)
                {
                    var tt = GetTranslateTransform(child);
                    var v = start - e.GetPosition(this);
                    
                    // The child moves with the pointer: origin 10, press at 100 and pointer at 130
                    // give v = -30 and translate 40.
                    tt.X = origin.X - v.X; tt.Y = origin.Y - v.Y;
                    Console.WriteLine("child_MouseMove called with x as: " + tt.X.ToString());

                }
            }
        }
        #endregion
    }
}
