using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace EvvaTo.Windows.Controls
{
    /// <summary>
    /// A custom control that allows to zoom and move its child object.
    /// </summary>
    [TemplatePart(Name = "ChildPresenter", Type = typeof(FrameworkElement))]
    [TemplatePart(Name = "CanvasContainer", Type = typeof(Canvas))]
    [StyleTypedProperty(Property = "ControllerStyle", StyleTargetType = typeof(ZoomableBoxController))]
    [TemplatePart(Name = "ZoomableBoxController", Type = typeof(ZoomableBoxController))]
    [ContentProperty("Child")]
    public class ZoomableBox : Control, IZoomableBox
    {
        #region PUBLIC PROPERTIES

        /// <summary>
        /// Identifies the <see cref="P:Child"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ChildProperty = DependencyProperty.Register("Child", typeof(UIElement), typeof(ZoomableBox), null);

        /// <summary>
        /// Identifies the <see cref="P:ControllerStyle"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ControllerStyleProperty = DependencyProperty.Register("ControllerStyle", typeof(Style), typeof(ZoomableBox), null);

        /// <summary>
        /// Identifies the <see cref="P:ControllerVerticalAlignment"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ControllerVerticalAlignmentProperty = DependencyProperty.Register("ControllerVerticalAlignment", typeof(VerticalAlignment), typeof(ZoomableBox), new PropertyMetadata(VerticalAlignment.Top));

        /// <summary>
        /// Identifies the <see cref="P:ControllerHorizontalAlignment"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ControllerHorizontalAlignmentProperty = DependencyProperty.Register("ControllerHorizontalAlignment", typeof(HorizontalAlignment), typeof(ZoomableBox), new PropertyMetadata(HorizontalAlignment.Right));

        /// <summary>
        /// Identifies the <see cref="P:MoveAnimationDuration"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty MoveAnimationDurationProperty = DependencyProperty.Register("MoveAnimationDuration", typeof(Duration), typeof(ZoomableBox), new PropertyMetadata(new Duration(TimeSpan.FromMilliseconds(400))));

        /// <summary>
        /// Identifies the <see cref="P:ZoomAnimationDuration"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ZoomAnimationDurationProperty = DependencyProperty.Register("ZoomAnimationDuration", typeof(Duration), typeof(ZoomableBox), new PropertyMetadata(new Duration(TimeSpan.FromMilliseconds(200))));

        /// <summary>
        /// Identifies the <see cref="P:DeltaX"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty DeltaXProperty = DependencyProperty.Register("DeltaX", typeof(double), typeof(ZoomableBox), new PropertyMetadata(50.0));

        /// <summary>
        /// Identifies the <see cref="P:DeltaY"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty DeltaYProperty = DependencyProperty.Register("DeltaY", typeof(double), typeof(ZoomableBox), new PropertyMetadata(50.0));

        /// <summary>
        /// Identifies the <see cref="P:MaxZoomLevel"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty MaxZoomLevelProperty = DependencyProperty.Register("MaxZoomLevel", typeof(double), typeof(ZoomableBox), new PropertyMetadata(2.0));

        /// <summary>
        /// Identifies the <see cref="P:MinZoomLevel"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty MinZoomLevelProperty = DependencyProperty.Register("MinZoomLevel", typeof(double), typeof(ZoomableBox), new PropertyMetadata(0.5));

        /// <summary>
        /// Identifies the <see cref="P:ZoomFactor"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ZoomFactorProperty = DependencyProperty.Register("ZoomFactor", typeof(double), typeof(ZoomableBox), new PropertyMetadata(1.2));

        /// <summary>
        /// The content of this control.
        /// </summary>
        public UIElement Child
        {
            get { return (UIElement)GetValue(ChildProperty); }
            set { SetValue(ChildProperty, value); }
        }

        /// <summary>
        /// The style of the internal controller.
        /// </summary>
        public Style ControllerStyle
        {
            get { return (Style)GetValue(ControllerStyleProperty); }
            set { SetValue(ControllerStyleProperty, value); }
        }

        /// <summary>
        /// Gets or sets the vertical alignment of the controller within the
        /// <see cref="T:ZoomableBox"/>
        /// </summary>
        public VerticalAlignment ControllerVerticalAlignment
        {
            get { return (VerticalAlignment)GetValue(ControllerVerticalAlignmentProperty); }
            set { SetValue(ControllerVerticalAlignmentProperty, value); }
        }

        /// <summary>
        /// Gets or sets the horizontal alignment of the controller within the
        /// <see cref="T:ZoomableBox"/>
        /// </summary>
        public HorizontalAlignment ControllerHorizontalAlignment
        {
            get { return (HorizontalAlignment)GetValue(ControllerHorizontalAlignmentProperty); }
            set { SetValue(ControllerHorizontalAlignmentProperty, value); }
        }

        /// <summary>
        /// The duration of the animation of moving the child object without zooming.
        /// </summary>
        public Duration MoveAnimationDuration
        {
            get { return (Duration)GetValue(MoveAnimationDurationProperty); }
            set { SetValue(MoveAnimationDurationProperty, value); }
        }

        /// <summary>
        /// The duration of the animation of moving or zooming the child object.
        /// </summary>
        public Duration ZoomAnimationDuration
        {
            get { return (Duration)GetValue(ZoomAnimationDurationProperty); }
            set { SetValue(ZoomAnimationDurationProperty, value); }
        }

        /// <summary>
        /// The movement on the X axis the child object will make when the user presses the left or right arrows (at 100% zoom).
        /// </summary>
        public double DeltaX
        {
            get { return (double)GetValue(DeltaXProperty); }
            set { SetValue(DeltaXProperty, value); }
        }

        /// <summary>
        /// The movement on the Y axis the child object will make when the user presses the up or down arrows (at 100% zoom).
        /// </summary>
        public double DeltaY
        {
            get { return (double)GetValue(DeltaYProperty); }
            set { SetValue(DeltaYProperty, value); }
        }

        /// <summary>
        /// The maximum allowed zoom level for the child element.
        /// </summary>
        public double MaxZoomLevel
        {
            get { return (double)GetValue(MaxZoomLevelProperty); }
            set { SetValue(MaxZoomLevelProperty, value); }
        }

        /// <summary>
        /// The minimum allowed zoom level for the child element.
        /// </summary>
        public double MinZoomLevel
        {
            get { return (double)GetValue(MinZoomLevelProperty); }
            set { SetValue(MinZoomLevelProperty, value); }
        }

        /// <summary>
        /// The factor by which the current zoom level is multiplied/divided
        /// when the user wants to zoom in/out the child element.
        /// </summary>
        public double ZoomFactor
        {
            get { return (double)GetValue(ZoomFactorProperty); }
            set { SetValue(ZoomFactorProperty, value); }
        }

        /// <summary>
        /// The current zoom level of the child element.
        /// </summary>
        public double CurrentZoomLevel
        {
            get { return currentZoomLevel; }
        }

        #endregion PUBLIC PROPERTIES

        #region INTERNAL PROPERTIES

        static readonly IEasingFunction cubicInOut;
        static readonly IEasingFunction cubicOut;
        
        ZoomableBoxController controller;
        FrameworkElement childPresenter;

        Point dragMoveInitialChildPosition;
        Point dragMoveInitialMousePosition;
        bool isDragMoving;
        bool hasMouseCapture;
        double currentZoomLevel;
        readonly System.Collections.Generic.List<Storyboard> runningZoomStoryboards = new System.Collections.Generic.List<Storyboard>();
        double initialZoomLevel = 1;

        ZoomableBoxController Controller
        {
            get { return this.controller; }
            set
            {
                // Handlers are detached from the old controller first, so a reapplied template
                // does not leave two controllers driving one box.
                if (this.controller != null)
                {
                    this.controller.MoveLeftStarted      -= this.OnMoveLeftStarted;
                    this.controller.MoveLeftEnded        -= this.OnMoveLeftEnded;
                    this.controller.MoveUpStarted        -= this.OnMoveUpStarted;
                    this.controller.MoveUpEnded          -= this.OnMoveUpEnded;
                    this.controller.MoveRightStarted     -= this.OnMoveRightStarted;
                    this.controller.MoveRightEnded       -= this.OnMoveRightEnded;
                    this.controller.MoveDownStarted      -= this.OnMoveDownStarted;
                    this.controller.MoveDownEnded        -= this.OnMoveDownEnded;
                    this.controller.ZoomIn               -= this.OnZoomIn;
                    this.controller.ZoomOut              -= this.OnZoomOut;
                }

                this.controller = value;

                if (this.controller != null)
                {
                    this.controller.MoveLeftStarted      += this.OnMoveLeftStarted;
                    this.controller.MoveLeftEnded        += this.OnMoveLeftEnded;
                    this.controller.MoveUpStarted        += this.OnMoveUpStarted;
                    this.controller.MoveUpEnded          += this.OnMoveUpEnded;
                    this.controller.MoveRightStarted     += this.OnMoveRightStarted;
                    this.controller.MoveRightEnded       += this.OnMoveRightEnded;
                    this.controller.MoveDownStarted      += this.OnMoveDownStarted;
                    this.controller.MoveDownEnded        += this.OnMoveDownEnded;
                    this.controller.ZoomIn               += this.OnZoomIn;
                    this.controller.ZoomOut              += this.OnZoomOut;
                }
            }
        }

        FrameworkElement ChildPresenter
        {
            get { return this.childPresenter; }
            set
            {
                // SizeChanged is moved to the new presenter, so position coercion follows
                // whichever presenter is current.
                if (this.childPresenter != null)
                {
                    this.childPresenter.SizeChanged -= this.ChildPresenterSizeChanged;
                }

                this.childPresenter = value;

                if (this.childPresenter != null)
                {
                    this.childPresenter.SizeChanged += this.ChildPresenterSizeChanged;
                }
            }
        }

        #endregion INTERNAL PROPERTIES

        #region CONSTRUCTION

        static ZoomableBox()
        {
            cubicInOut = new CubicEase() { EasingMode = EasingMode.EaseInOut };
            cubicOut = new CubicEase() { EasingMode = EasingMode.EaseOut };
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:ZoomableBox"/> class.
        /// </summary>
        public ZoomableBox()
        {
            this.DefaultStyleKey = typeof(ZoomableBox);
        }

        #endregion CONSTRUCTION

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            this.Controller = this.GetTemplateChild("ZoomableBoxController") as ZoomableBoxController;
            this.ChildPresenter = this.GetTemplateChild("ChildPresenter") as FrameworkElement;

            if (this.ChildPresenter != null)
            {
                // The presenter may not be measured yet, so the fill/limit checks in
                // CoerceZoomLevel use whatever sizes it has at this point.
                double initialZoomToUse = this.CoerceZoomLevel(initialZoomLevel);

                this.GetScaleTransform().ScaleX = initialZoomToUse;
                this.GetScaleTransform().ScaleY = initialZoomToUse;

                this.currentZoomLevel = initialZoomToUse;
            }
        }

        /// <summary>
        /// Move the child element.
        /// </summary>
        /// <param name="newPosition">
        /// The position to move to in terms as shown by the viewport.
        /// This value does not account for the zoom level.
        /// </param>
        public void Move(Point newPosition)
        {
            if (this.ChildPresenter == null)
            {
                return;
            }

            Point internalPosition = TranslateToInternal(newPosition, currentZoomLevel);

            Storyboard childDisplacementStoryboard = this.CreateMoveStoryboard(internalPosition, null);

            childDisplacementStoryboard.Begin();
        }

        /// <summary>
        /// Zoom the child element.
        /// </summary>
        /// <param name="zoomOrigin">
        /// The point at which the zoom is centered,
        /// relative to this <see cref="T:ZoomableBox"/>.
        /// </param>
        /// <param name="newZoomLevel">
        /// The zoom level.
        /// </param>
        public void Zoom(Point zoomOrigin, double newZoomLevel)
        {
            if (this.ChildPresenter == null)
            {
                // Before the template is applied, the level is only stored. OnApplyTemplate
                // coerces and applies it, and the origin is ignored.
                this.initialZoomLevel = newZoomLevel;
                return;
            }

            double coercedZoomLevel = this.CoerceZoomLevel(newZoomLevel);
            Point internalOrigin = this.TransformToVisual(this.ChildPresenter).Transform(zoomOrigin);

            this.ZoomInternal(internalOrigin, coercedZoomLevel);
        }

        /// <summary>
        /// Move the child element and zoom it at the same time.
        /// </summary>
        /// <param name="newPosition">
        /// The position to move to in terms as shown by the viewport.
        /// This value does not account for the zoom level.
        /// </param>
        /// <param name="newZoomLevel">
        /// The zoom level.
        /// </param>
        public void NavigateToPoint(Point newPosition, double newZoomLevel)
        {
            if (this.ChildPresenter == null)
            {
                return;
            }

            Storyboard storyboard = new Storyboard();

            double coercedZoomLevel = CoerceZoomLevel(newZoomLevel);

            // The scale is animated only when the level really changes. The move is clamped
            // against the new level, because currentZoomLevel is set first.
            if (!CompareDouble(coercedZoomLevel, currentZoomLevel, 0.001))
            {
                currentZoomLevel = coercedZoomLevel;

                ScaleTransform scaleTransform = GetScaleTransform();

                storyboard.AddAnimation(scaleTransform, ScaleTransform.ScaleXProperty, MoveAnimationDuration, toValue: coercedZoomLevel);
                storyboard.AddAnimation(scaleTransform, ScaleTransform.ScaleYProperty, MoveAnimationDuration, toValue: coercedZoomLevel);
            }

            Point internalPosition = TranslateToInternal(newPosition, coercedZoomLevel);

            this.AddMoveAnimation(storyboard, internalPosition, null);

            storyboard.Completed += OnZoomStoryboardCompleted;

            runningZoomStoryboards.Add(storyboard);

            storyboard.Begin();
        }

        /// <summary>
        /// Fix the size of the child element so that its size is at least
        /// that of the control's.
        /// </summary>
        /// <remarks>
        /// This method shouldn't be used more than once per <see cref="T:ZoomableBox"/>.
        /// The child element is resized within limits on every zoom operation
        /// so there is no need to fix the size again afterwards.
        /// Resizing the child element more than once might cause the layout
        /// of this <see cref="T:ZoomableBox"/> to be faulty.
        /// </remarks>
        public void FixChildSize()
        {
            if (this.ChildPresenter != null)
            {
                // Dividing by min(level, 1) makes the unscaled child at least viewport-sized, and
                // larger when zoomed out. Example: viewport 400 at 0.5 → MinWidth 800.
                this.ChildPresenter.MinWidth = this.ActualWidth / Math.Min(this.currentZoomLevel, 1.0);
                this.ChildPresenter.MinHeight = this.ActualHeight / Math.Min(this.currentZoomLevel, 1.0);
            }
        }

        #region CONTROL EVENTS COUNTERPARTS

        protected virtual void OnMoveLeftStarted()
        {
            // Step sizes scale with the zoom, so one button press covers the same content distance
            // at any level.
            double correctedDeltaX = this.DeltaX * this.currentZoomLevel;

            this.ControllerStartMove(p => new Point(p.X + correctedDeltaX, p.Y));
        }

        protected virtual void OnMoveLeftEnded()
        {
            if (ChildPresenter == null)
            {
                return;
            }

            Point currentChildPostion = this.GetChildPostion();
            double correctedDeltaX = this.DeltaX * this.currentZoomLevel;

            // Floor snaps to the next grid step of correctedDeltaX to the left of the current
            // position. Example: delta 60, X = -150 → multiplier 2.5 → 2 → X = -120.
            double xMutliplierDouble = -1 * currentChildPostion.X / correctedDeltaX;
            int xMultiplierInt = (int)Math.Floor(xMutliplierDouble);

            // A multiplier that is already whole (within 0.001) steps one further, so the release
            // still moves a full step instead of staying put.
            if (CompareDouble(xMultiplierInt, xMutliplierDouble, 0.001))
            {
                // In some cases, Math.Floor might return a value that is one less than
                // the preceding one because the zoom level was computed in a slightly
                // different way. This extra check makes sure that this doesn't happen,
                // so that the "ideal" move storyboard will not have to be run (because
                // the navigation would already be complete).
                xMultiplierInt--;
            }

            Point newChildPosition = new Point((-1 * xMultiplierInt) * correctedDeltaX, currentChildPostion.Y);

            Storyboard storyboard = this.CreateMoveStoryboard(newChildPosition, cubicInOut);

            storyboard.Begin();
        }

        protected virtual void OnMoveUpStarted()
        {
            double correctedDeltaY = this.DeltaY * this.currentZoomLevel;

            this.ControllerStartMove(p => new Point(p.X, p.Y + correctedDeltaY));
        }

        protected virtual void OnMoveUpEnded()
        {
            if (ChildPresenter == null)
            {
                return;
            }

            Point currentChildPostion = this.GetChildPostion();
            double correctedDeltaY = this.DeltaY * this.currentZoomLevel;

            double yMutliplierDouble = -1 * currentChildPostion.Y / correctedDeltaY;
            int yMultiplierInt = (int)Math.Floor(yMutliplierDouble);

            if (CompareDouble(yMultiplierInt, yMutliplierDouble, 0.001))
            {
                // In some cases, Math.Floor might return a value that is one less than
                // the preceding one because the zoom level was computed in a slightly
                // different way. This extra check makes sure that this doesn't happen,
                // so that the "ideal" move storyboard will not have to be run (because
                // the navigation would already be complete).
                yMultiplierInt--;
            }

            Point newChildPosition = new Point(currentChildPostion.X, (-1 * yMultiplierInt) * correctedDeltaY);

            Storyboard storyboard = this.CreateMoveStoryboard(newChildPosition, cubicInOut);

            storyboard.Begin();
        }

        protected virtual void OnMoveRightStarted()
        {
            double correctedDeltaX = this.DeltaX * this.currentZoomLevel;

            this.ControllerStartMove(p => new Point(p.X - correctedDeltaX, p.Y));
        }

        protected virtual void OnMoveRightEnded()
        {
            if (ChildPresenter == null)
            {
                return;
            }

            Point currentChildPostion = this.GetChildPostion();
            double correctedDeltaX = this.DeltaX * this.currentZoomLevel;

            double xMutliplierDouble = -1 * currentChildPostion.X / correctedDeltaX;
            // Ceiling snaps to the next grid step to the right. Example: delta 60, X = -150 → 2.5
            // → 3 → X = -180.
            int xMultiplierInt = (int)Math.Ceiling(xMutliplierDouble);

            if (CompareDouble(xMultiplierInt, xMutliplierDouble, 0.001))
            {
                // In some cases, Math.Ceiling might return a value that is one more than
                // the following one because the zoom level was computed in a slightly
                // different way. This extra check makes sure that this doesn't happen,
                // so that the "ideal" move storyboard will not have to be run (because
                // the navigation would already be complete).
                xMultiplierInt++;
            }

            Point newChildPosition = new Point((-1 * xMultiplierInt) * correctedDeltaX, currentChildPostion.Y);

            Storyboard storyboard = this.CreateMoveStoryboard(newChildPosition, cubicInOut);

            storyboard.Begin();
        }

        protected virtual void OnMoveDownStarted()
        {
            double correctedDeltaY = this.DeltaY * this.currentZoomLevel;

            this.ControllerStartMove(p => new Point(p.X, p.Y - correctedDeltaY));
        }

        protected virtual void OnMoveDownEnded()
        {
            if (ChildPresenter == null)
            {
                return;
            }

            Point currentChildPostion = this.GetChildPostion();
            double correctedDeltaY = this.DeltaY * this.currentZoomLevel;


            double yMutliplierDouble = -1 * currentChildPostion.Y / correctedDeltaY;
            int yMultiplierInt = (int)Math.Ceiling(yMutliplierDouble);

            if (CompareDouble(yMultiplierInt, yMutliplierDouble, 0.001))
            {
                // In some cases, Math.Ceiling might return a value that is one more than
                // the following one because the zoom level was computed in a slightly
                // different way. This extra check makes sure that this doesn't happen,
                // so that the "ideal" move storyboard will not have to be run (because
                // the navigation would already be complete).
                yMultiplierInt++;
            }

            Point newChildPosition = new Point(currentChildPostion.X, (-1 * yMultiplierInt) * correctedDeltaY);

            Storyboard storyboard = this.CreateMoveStoryboard(newChildPosition, cubicInOut);

            storyboard.Begin();
        }

        protected virtual void OnControllerZoomIn()
        {
            if (this.ChildPresenter != null)
            {
                double coercedZoomLevel = this.CoerceZoomLevel(this.currentZoomLevel * this.ZoomFactor);
                
                this.ZoomInternal(this.GetChildPostionAtCenter(), coercedZoomLevel);
            }
        }

        protected virtual void OnControllerZoomOut()
        {
            if (this.ChildPresenter != null)
            {
                double coercedZoomLevel = this.CoerceZoomLevel(this.currentZoomLevel / this.ZoomFactor);
                
                this.ZoomInternal(this.GetChildPostionAtCenter(), coercedZoomLevel);
            }
        }

        #endregion CONTROL EVENTS COUNTERPARTS

        #region INPUT EVENT OVERRIDES

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);

            if (e == null)
            {
                throw new ArgumentNullException("e");
            }

            // The wheel is always marked handled, even without a presenter, so the host never
            // scrolls while the pointer is over this control.
            e.Handled = true;

            if (this.ChildPresenter != null)
            {
                bool zoomIn = e.Delta > 0;
                double newZoomLevel = zoomIn
                    ? this.currentZoomLevel * this.ZoomFactor
                    : this.currentZoomLevel / this.ZoomFactor;

                double coercedZoomLevel = this.CoerceZoomLevel(newZoomLevel);

                // The zoom centers on the pointer, in child-presenter coordinates.
                this.ZoomInternal(e.GetPosition(this.ChildPresenter), coercedZoomLevel);
            }
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);

            if (e == null)
            {
                throw new ArgumentNullException("e");
            }

            if (this.Controller != null)
            {
                this.Controller.Focus();
            }

            if (this.ChildPresenter != null)
            {
                this.dragMoveInitialChildPosition = GetChildPostion();
                this.dragMoveInitialMousePosition = e.GetPosition(this);

                this.isDragMoving = true;
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            if (e == null)
            {
                throw new ArgumentNullException("e");
            }

            if (this.isDragMoving && this.ChildPresenter != null)
            {
                if (!this.hasMouseCapture)
                {
                    // Capture is requested only on the first move, so a click with no drag never
                    // takes the mouse. The result is kept so that this is tried only until it
                    // succeeds.
                    this.hasMouseCapture = this.CaptureMouse();
                }

                Point currentMousePosition = e.GetPosition(this);

                double xDelta = currentMousePosition.X - this.dragMoveInitialMousePosition.X;
                double yDelta = currentMousePosition.Y - this.dragMoveInitialMousePosition.Y;

                // Each mouse pixel moves the child by two, measured from the position when the
                // button went down, so no error builds up across moves.
                Point newChildPosition = new Point(
                    this.dragMoveInitialChildPosition.X + 2 * xDelta,
                    this.dragMoveInitialChildPosition.Y + 2 * yDelta);

                Storyboard storyboard = this.CreateMoveStoryboard(newChildPosition, null);

                storyboard.Begin();
            }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);

            this.ReleaseMouseCapture();
            this.hasMouseCapture = false;
            this.isDragMoving = false;
        }

        protected override void OnMouseRightButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseRightButtonUp(e);

            this.ReleaseMouseCapture();
            this.hasMouseCapture = false;
            this.isDragMoving = false;
        }

        #endregion INPUT EVENT OVERRIDES

        #region LAYOUT OVERRIDES

        protected override Size ArrangeOverride(Size finalSize)
        {
            var finalSizeUsed = base.ArrangeOverride(finalSize);

            // Since there is no built in way to scale an image keeping its aspect ratio
            // without fitting it completely into its container, we need to clip manually
            // so that the first scaling on the child image (which is fitting completely, though)
            // doesn't expand the ZoomableBox to its largest size possible, forcing another layout pass.
            // This also avoids that the child image overflows the ZoomableBox bounds.
            RectangleGeometry clip = new RectangleGeometry();
            clip.Rect = new Rect(new Point(), finalSizeUsed);
            this.Clip = clip;

            if (ChildPresenter != null)
            {
                // The minimum size is set again on every arrange, so the scaled child covers the
                // clipped viewport exactly.
                this.ChildPresenter.MinWidth = finalSizeUsed.Width / this.currentZoomLevel;
                this.ChildPresenter.MinHeight = finalSizeUsed.Height / this.currentZoomLevel;
            }

            return finalSizeUsed;
        }
        
        #endregion LAYOUT OVERRIDES

        #region UTILS

        private static Point CoercePoint(Point point, double minX, double maxX, double minY, double maxY)
        {
            double coercedX = CoerceNumber(point.X, minX, maxX);
            double coercedY = CoerceNumber(point.Y, minY, maxY);

            Point coercedPoint = new Point(coercedX, coercedY);

            return coercedPoint;
        }

        private static Point TranslateToInternal(Point point, double zoomLevel)
        {
            // Viewport coordinates map to negated Canvas offsets scaled by the level. Example:
            // (100, 50) at zoom 2 → (-200, -100).
            return new Point(-point.X * zoomLevel, -point.Y * zoomLevel);
        }

        /// <summary>
        /// Make sure the number's value is within an allowed range.
        /// </summary>
        /// <param name="number">
        /// The number to coerce.
        /// </param>
        /// <param name="min">
        /// The minimum amount allowed for this number.
        /// </param>
        /// <param name="max">
        /// The maximum amount allowed for this number.
        /// </param>
        /// <returns>
        /// The number coerced to be in this range or at the range's boundary if needed.
        /// </returns>
        private static double CoerceNumber(double number, double min, double max)
        {
            return Math.Min(Math.Max(number, min), max);
        }

        /// <summary>
        /// The tolerance is inclusive, so a difference of exactly 0.001 counts as equal.
        /// </summary>
        private static bool CompareDouble(double x, double y, double precision = 0.001)
        {
            double diff = Math.Abs(x - y);
            return diff <= precision;
        }

        private void OnMoveLeftStarted(object sender, EventArgs e)
        {
            this.OnMoveLeftStarted();
        }

        private void OnMoveLeftEnded(object sender, EventArgs e)
        {
            this.OnMoveLeftEnded();
        }

        private void OnMoveUpStarted(object sender, EventArgs e)
        {
            this.OnMoveUpStarted();
        }

        private void OnMoveUpEnded(object sender, EventArgs e)
        {
            this.OnMoveUpEnded();
        }

        private void OnMoveRightStarted(object sender, EventArgs e)
        {
            this.OnMoveRightStarted();
        }

        private void OnMoveRightEnded(object sender, EventArgs e)
        {
            this.OnMoveRightEnded();
        }

        private void OnMoveDownStarted(object sender, EventArgs e)
        {
            this.OnMoveDownStarted();
        }

        private void OnMoveDownEnded(object sender, EventArgs e)
        {
            this.OnMoveDownEnded();
        }

        private void OnZoomIn(object sender, EventArgs e)
        {
            this.OnControllerZoomIn();
        }

        private void OnZoomOut(object sender, EventArgs e)
        {
            this.OnControllerZoomOut();
        }

        /// <summary>
        /// Get the child presenter's current position relative to the canvas container.
        /// </summary>
        /// <returns>
        /// The child presenter's position relative to the canvans container.
        /// </returns>
        private Point GetChildPostion()
        {
            return new Point(Canvas.GetLeft(this.ChildPresenter), Canvas.GetTop(this.ChildPresenter));
        }

        /// <summary>
        /// Get the point at the center of the <see cref="T:ZoomableBox"/>,
        /// transformed into a position relative to the child presenter.
        /// </summary>
        /// <returns>
        /// The position at the center of the <see cref="T:ZoomableBox"/>,
        /// transformed into a position relative to the child presenter.
        /// </returns>
        private Point GetChildPostionAtCenter()
        {
            Point center = new Point(this.ActualWidth / 2, this.ActualHeight / 2);
            
            return this.TransformToVisual(this.ChildPresenter).Transform(center);
        }

        private Point CoerceChildPosition(Point point, double zoomLevel)
        {
            // Allowed offsets run from 0 (child's left/top edge at the viewport edge) down to
            // viewport size minus scaled child size. Example: viewport 400 and child 800 at zoom 1
            // → X in [-400, 0].
            double minX = this.ActualWidth - (this.ChildPresenter.ActualWidth * zoomLevel);
            double minY = this.ActualHeight - (this.ChildPresenter.ActualHeight * zoomLevel);

            // When the scaled child is smaller than the viewport, min is above 0, and
            // CoerceNumber's Min-then-Max order makes 0 win.
            return CoercePoint(point, minX, 0, minY, 0);
        }

        private double CoerceZoomLevel(double zoomLevel)
        {
            double coercedZoomLevel = CoerceNumber(zoomLevel, this.MinZoomLevel, this.MaxZoomLevel);

            // Shrinking below the viewport raises the level to the smallest one that still fills
            // both dimensions, capped at MaxZoomLevel. Example: viewport 400×300, child 800×400 →
            // max(0.5, 0.75) = 0.75.
            if (coercedZoomLevel < currentZoomLevel)
            {
                // When we are shrinking the content,
                // make sure that the minimum zoom level is high enough
                // to make the content fill the draw area.
                // This will only be done if the content is about to be
                // shrunk below the size of the draw area.
                if (this.ChildPresenter.ActualWidth * coercedZoomLevel < this.ActualWidth
                    || this.ChildPresenter.ActualHeight * coercedZoomLevel < this.ActualHeight)
                {
                    // This divides by the child's size, so a child with zero actual width or
                    // height gives an infinite level here.
                    double minZoomLevel = Math.Max(this.ActualWidth / this.ChildPresenter.ActualWidth, this.ActualHeight / this.ChildPresenter.ActualHeight);
                    coercedZoomLevel = Math.Min(minZoomLevel, this.MaxZoomLevel);
                }
            }
            else
            {
                // When we are expanding the content, there is a limitation on transform.
                // We have to make sure that no part of the content will be clipped because
                // of that limitation.
                // These limits are: width: 32766, height: 1048550.85
                // In other words, we need to make sure that the width is never over
                // the first limit and that the height is never over the height limit.
                if (this.ChildPresenter.ActualWidth * coercedZoomLevel > 32766
                    || this.ChildPresenter.ActualHeight * coercedZoomLevel >= 1048550.85)
                {
                    // The cap uses the width limit and a height limit rounded down. Example: a
                    // 1000-wide child caps the level at 32.766, and MinZoomLevel still wins when
                    // it is higher.
                    double maxZoomLevel = Math.Min(32766 / this.ChildPresenter.ActualWidth, 1048550 / this.ChildPresenter.ActualHeight);
                    coercedZoomLevel = Math.Max(maxZoomLevel, this.MinZoomLevel);
                }
            }

            return coercedZoomLevel;
        }

        /// <summary>
        /// Create a storyboard that will move the content to the specified position.
        /// </summary>
        /// <param name="internalPosition">
        /// The position to move to, in internal terms.
        /// This means that it is relative to the child presenter and
        /// that it doesn't account for the current zoom level of the child.
        /// </param>
        /// <param name="easingFunction">
        /// An easing function to control the animation.
        /// May be null.
        /// </param>
        /// <returns>
        /// The storyboard.
        /// </returns>
        private Storyboard CreateMoveStoryboard(Point internalPosition, IEasingFunction easingFunction)
        {
            // Any running zoom is skipped to its end and forgotten first, so its Canvas.Left/Top
            // animation does not keep fighting the new move, and its scale reaches the level that
            // currentZoomLevel already holds.
            if (runningZoomStoryboards.Count > 0)
            {
                foreach (Storyboard storyboard in runningZoomStoryboards.ToArray())
                {
                    // The Completed handler is removed before skipping, so a skipped zoom never runs
                    // its size and state cleanup.
                    storyboard.Completed -= OnZoomStoryboardCompleted;

                    runningZoomStoryboards.Remove(storyboard);

                    storyboard.SkipToFill();
                }
            }

            Storyboard childDisplacementStoryboard = new Storyboard();

            this.AddMoveAnimation(
                childDisplacementStoryboard,
                internalPosition,
                easingFunction);

            // State is refreshed only after the move finishes, because the position can stop short
            // of a bound when it was interrupted.
            childDisplacementStoryboard.Completed += (s, e) =>
            {
                // When the user attempts to move the image without zooming
                // during an animation, it might not end at the boundary.
                // Update the state to make sure the panning buttons are enabled properly.
                this.UpdateControllerState();
            };

            return childDisplacementStoryboard;
        }

        /// <summary>
        /// Add an animation for moving the child element
        /// to the specified storyboard, if needed.
        /// </summary>
        /// <param name="storyboard">
        /// The storyboard to add the animation to.
        /// </param>
        /// <param name="internalPosition">
        /// The position to move to, in internal terms.
        /// This means that it is relative to the child presenter and
        /// that it doesn't account for the current zoom level of the child.
        /// </param>
        /// <param name="easingFunction">
        /// An easing function to control the animation.
        /// May be null.
        /// </param>
        private void AddMoveAnimation(Storyboard storyboard, Point internalPosition, IEasingFunction easingFunction)
        {
            // The target is clamped against the level already committed, which for a running zoom
            // is its final level.
            Point finalPosition = this.CoerceChildPosition(internalPosition, currentZoomLevel);
            Point currentPosition = this.GetChildPostion();

            // An axis already within 0.001 of the target gets no animation, so that a move along
            // one axis does not restart the other.
            if (!CompareDouble(finalPosition.X, currentPosition.X, 0.001))
            {
                storyboard.AddAnimation(
                    ChildPresenter,
                    Canvas.LeftProperty,
                    MoveAnimationDuration,
                    toValue: finalPosition.X,
                    easingFunction: easingFunction);
            }


            if (!CompareDouble(finalPosition.Y, currentPosition.Y, 0.001))
            {
                storyboard.AddAnimation(
                    ChildPresenter,
                    Canvas.TopProperty,
                    MoveAnimationDuration,
                    toValue: finalPosition.Y,
                    easingFunction: easingFunction);
            }
        }

        /// <summary>
        /// Zoom the child element.
        /// </summary>
        /// <param name="internalOrigin">
        /// The position on the child element around which we'll be zooming, in internal terms.
        /// This means that it is relative to the child presenter and
        /// that it doesn't account for the current zoom level of the child.
        /// </param>
        /// <param name="coercedZoomLevel">
        /// The final zoom level to use.
        /// </param>
        private void ZoomInternal(Point internalOrigin, double coercedZoomLevel)
        {
            // Zooming during a drag is ignored, because the drag keeps moving the child from the
            // position stored when the button went down.
            if (this.isDragMoving)
            {
                return;
            }

            // A zoom request that lands within 0.001 of the current level is dropped; this also
            // ends repeated clicks at a bound without starting animations.
            if (CompareDouble(coercedZoomLevel, currentZoomLevel, 0.001))
            {
                // Offer a little bit of precision tolerance so that we don't
                // endlessly zoom in/out when the buttons as clicked repeatadly at the bounds.
                return;
            }

            bool isZoomingIn = currentZoomLevel < coercedZoomLevel;
            // The level is committed before the animation runs, so every later calculation
            // (deltas, coercion, controller state) already uses the target level.
            currentZoomLevel = coercedZoomLevel;


            Storyboard storyboard = new Storyboard();

            ScaleTransform scaleTransform = this.GetScaleTransform();

            storyboard.AddAnimation(scaleTransform, ScaleTransform.ScaleXProperty, ZoomAnimationDuration, toValue: coercedZoomLevel, easingFunction: cubicOut);
            storyboard.AddAnimation(scaleTransform, ScaleTransform.ScaleYProperty, ZoomAnimationDuration, toValue: coercedZoomLevel, easingFunction: cubicOut);


            Point currentChildPosition = GetChildPostion();

            // The offset uses the scale's current animated value rather than the old level, so a
            // zoom that interrupts another zoom still keeps the origin point fixed on screen.
            // Example: at scale 1.0 zooming to 1.2 around internal point (100, 50) shifts the
            // child by (-20, -10).
            double zoomLevelDifference = coercedZoomLevel - scaleTransform.ScaleX;
            // Moving the child by -origin × Δscale keeps the content point under the origin at the
            // same screen position while the scale changes.
            Point computedChildPosition = new Point(
                currentChildPosition.X - internalOrigin.X * zoomLevelDifference,
                currentChildPosition.Y - internalOrigin.Y * zoomLevelDifference);
            // The zoom-corrected position may still push an edge inside the viewport, so it is
            // clamped against the size at the new level.
            var correctedChildPosition = this.CoerceChildPosition(computedChildPosition, coercedZoomLevel);

            storyboard.AddAnimation(this.ChildPresenter, Canvas.LeftProperty, ZoomAnimationDuration, toValue: correctedChildPosition.X, easingFunction: cubicOut);
            storyboard.AddAnimation(this.ChildPresenter, Canvas.TopProperty, ZoomAnimationDuration, toValue: correctedChildPosition.Y, easingFunction: cubicOut);


            storyboard.Completed += OnZoomStoryboardCompleted;

            // Zoom storyboards are tracked so a later move can skip them to their end and take
            // over Canvas.Left/Top.
            runningZoomStoryboards.Add(storyboard);

            storyboard.Begin();

            // Minimum size is grown at once only when shrinking; when zooming in it is left alone,
            // since very large scaled sizes run into the transform limit.
            if (!isZoomingIn)
            {
                // The element's size needs to be updated right after
                // its zoom level is updated because the Canvas's constraints
                // don't seem to be updated prior to the first render cycle.
                // Only do this when shrinking the content because there is a
                // limitation on transform that may clip the content when it
                // is scaled beyond a certain size. Performing this operation
                // when zooming in would reactualize the actual size of this element.
                this.ChildPresenter.MinWidth = this.ActualWidth / Math.Min(this.currentZoomLevel, 1.0);
                this.ChildPresenter.MinHeight = this.ActualHeight / Math.Min(this.currentZoomLevel, 1.0);
            }

            this.UpdateControllerState();
        }

        private void OnZoomStoryboardCompleted(object sender, EventArgs e)
        {
            // Only storyboards subscribed by this class reach this handler, so the cast holds.
            Storyboard storyboard = (Storyboard)sender;
            
            storyboard.Completed -= OnZoomStoryboardCompleted;

            runningZoomStoryboards.Remove(storyboard);

            // Changing the zoom might have left a gap when we got smaller than the drawing area. In that case, rescale the drawing area.
            this.ChildPresenter.MinWidth = Math.Min(this.ActualWidth / Math.Min(this.currentZoomLevel, 1.0), this.ChildPresenter.MinWidth);
            this.ChildPresenter.MinHeight = Math.Min(this.ActualHeight / Math.Min(this.currentZoomLevel, 1.0), this.ChildPresenter.MinHeight);

            this.UpdateControllerState();
        }

        private ScaleTransform GetScaleTransform()
        {
            ScaleTransform result = this.ChildPresenter.RenderTransform as ScaleTransform;

            // The child element's transform already is a scale transform.
            if (result != null)
            {
                return result;
            }

            // With no transform a new ScaleTransform is installed, so later calls find it
            // directly.
            if (this.ChildPresenter.RenderTransform == null)
            {
                result = new ScaleTransform();

                this.ChildPresenter.RenderTransform = result;

                return result;
            }

            TransformGroup resultAsTransformGroup = this.ChildPresenter.RenderTransform as TransformGroup;

            // This is a transform group, which may not hold a scale transform yet.
            if (resultAsTransformGroup != null)
            {
                // The first ScaleTransform in an existing group is reused, and other transforms in
                // the group are kept.
                foreach (var transform in resultAsTransformGroup.Children)
                {
                    result = transform as ScaleTransform;
                    if (result != null)
                    {
                        return result;
                    }
                }

                result = new ScaleTransform();
                resultAsTransformGroup.Children.Add(result);

                return result;
            }
            else
            {
                // This is a transform but it isn't a transform group.
                // We need to rebuild the transform stack, encapsulated in a transform
                // group, with a scale transform as the transform used to scale the content.
                resultAsTransformGroup = new TransformGroup();

                result = new ScaleTransform();
                resultAsTransformGroup.Children.Add(result);

                resultAsTransformGroup.Children.Add(this.ChildPresenter.RenderTransform);
                
                this.ChildPresenter.RenderTransform = resultAsTransformGroup;

                return result;
            }
        }

        /// <summary>
        /// Update the state of the child element controller
        /// with regards to the different navigation options available.
        /// </summary>
        private void UpdateControllerState()
        {
            if (this.Controller == null)
            {
                return;
            }

            if (this.ChildPresenter == null)
            {
                // This just disables everything until the content is loaded
                // and/or created.
                this.Controller.CanMoveLeft = false;
                this.Controller.CanMoveRight = false;
                this.Controller.CanMoveUp = false;
                this.Controller.CanMoveDown = false;
                this.Controller.CanZoomIn = false;
                this.Controller.CanZoomOut = false;

                return;
            }

            Point childPosition = this.GetChildPostion();

            // These are the lowest allowed offsets, the same ones CoerceChildPosition uses. A
            // child at that bound cannot move right or down.
            double maxHorizontalDeplacement = this.ActualWidth - (this.ChildPresenter.ActualWidth * this.currentZoomLevel);
            double maxVerticalDeplacement = this.ActualHeight - (this.ChildPresenter.ActualHeight * this.currentZoomLevel);

            this.Controller.CanMoveLeft = !CompareDouble(childPosition.X, 0, 0.001);
            this.Controller.CanMoveRight = !CompareDouble(childPosition.X - maxHorizontalDeplacement, 0, 0.001);
            this.Controller.CanMoveUp = !CompareDouble(childPosition.Y, 0, 0.001);
            this.Controller.CanMoveDown = !CompareDouble(childPosition.Y - maxVerticalDeplacement, 0, 0.001);

            // The smallest level at which the child still fills the box, so zoom-out is disabled
            // once the level reaches the larger of this and MinZoomLevel.
            double fillZoomLevel = Math.Max(this.ActualWidth / this.ChildPresenter.ActualWidth, this.ActualHeight / this.ChildPresenter.ActualHeight);
            // This is derived from MaxWidth/MaxHeight, which are infinite by default, in which
            // case MaxZoomLevel alone limits zoom-in.
            double maxSizeZoomLevel = Math.Min((this.MaxWidth - 1) / this.ChildPresenter.ActualWidth, (this.MaxHeight - 1) / this.ChildPresenter.ActualHeight);

            this.Controller.CanZoomIn = !CompareDouble(Math.Min(this.MaxZoomLevel, maxSizeZoomLevel) - currentZoomLevel, 0);
            this.Controller.CanZoomOut = !CompareDouble(Math.Max(this.MinZoomLevel, fillZoomLevel) - this.currentZoomLevel, 0);
        }

        private void ChildPresenterSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The child presenter has just resized.
            // This might mean that the boundaries are now exceeded.
            // Set the position of the child presenter to a coerced
            // position to make sure it doesn't.
            if (e.PreviousSize.Width > e.NewSize.Width)
            {
                Point childPosition = GetChildPostion();
                Point coercedChildPosition = CoerceChildPosition(childPosition, this.currentZoomLevel);
                Canvas.SetLeft(this.ChildPresenter, coercedChildPosition.X);
            }

            if (e.PreviousSize.Height > e.NewSize.Height)
            {
                Point childPosition = GetChildPostion();
                Point coercedChildPosition = CoerceChildPosition(childPosition, this.currentZoomLevel);
                Canvas.SetTop(this.ChildPresenter, coercedChildPosition.Y);
            }

            this.UpdateControllerState();
        }

        /// <summary>
        /// The step is applied to the current position, not the animation's target, so presses
        /// during a move add up from wherever the child is at that moment.
        /// </summary>
        private void ControllerStartMove(Func<Point, Point> transformPoint)
        {
            if (this.ChildPresenter == null)
            {
                return;
            }

            Point currentChildPosition = this.GetChildPostion();

            Point newChildPosition = transformPoint(currentChildPosition);

            Storyboard storyboard = this.CreateMoveStoryboard(newChildPosition, null);

            storyboard.Begin();
        }

        #endregion UTILS
    }
}
