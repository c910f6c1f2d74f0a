/*
 * The template's buttons are found by name in OnApplyTemplate and hooked for left-button press and
 * release, while keys go through RaiseForKey from OnKeyDown and OnKeyUp. Each event is raised with
 * a null sender and EventArgs.Empty, so a listener cannot tell which controller raised it. The Can
 * properties gate key-driven starts and zooms in RaiseForKey; the mouse handlers hooked by
 * HookButton raise their events without reading them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EvvaTo.Windows.Controls
{
    /// <summary>
    /// The buttons that move and zoom a ZoomableBox. Pressing a move button starts a move and
    /// releasing it ends the move; the arrow keys do the same while the controller has focus, and
    /// the + and - keys zoom. The box sets the Can properties, which the template's buttons follow.
    /// </summary>
    [TemplatePart(Name = "MoveLeftButton", Type = typeof(UIElement))]
    [TemplatePart(Name = "MoveUpButton", Type = typeof(UIElement))]
    [TemplatePart(Name = "MoveRightButton", Type = typeof(UIElement))]
    [TemplatePart(Name = "MoveDownButton", Type = typeof(UIElement))]
    [TemplatePart(Name = "ZoomInButton", Type = typeof(UIElement))]
    [TemplatePart(Name = "ZoomOutButton", Type = typeof(UIElement))]
    public class ZoomableBoxController : Control
    {
        /// <summary>
        /// All six default to true, so every move and zoom is allowed until the box sets them.
        /// </summary>
        public static readonly DependencyProperty CanMoveLeftProperty = DependencyProperty.Register("CanMoveLeft", typeof(bool), typeof(ZoomableBoxController), new PropertyMetadata(true));
        public static readonly DependencyProperty CanMoveUpProperty = DependencyProperty.Register("CanMoveUp", typeof(bool), typeof(ZoomableBoxController), new PropertyMetadata(true));
        public static readonly DependencyProperty CanMoveRightProperty = DependencyProperty.Register("CanMoveRight", typeof(bool), typeof(ZoomableBoxController), new PropertyMetadata(true));
        public static readonly DependencyProperty CanMoveDownProperty = DependencyProperty.Register("CanMoveDown", typeof(bool), typeof(ZoomableBoxController), new PropertyMetadata(true));
        public static readonly DependencyProperty CanZoomInProperty = DependencyProperty.Register("CanZoomIn", typeof(bool), typeof(ZoomableBoxController), new PropertyMetadata(true));
        public static readonly DependencyProperty CanZoomOutProperty = DependencyProperty.Register("CanZoomOut", typeof(bool), typeof(ZoomableBoxController), new PropertyMetadata(true));

        public ZoomableBoxController()
        {
            this.DefaultStyleKey = typeof(ZoomableBoxController);
        }

        /// <summary>
        /// Moves come in Started and Ended pairs; each zoom is a single event, raised on a button's
        /// release or on a key press.
        /// </summary>
        public event EventHandler MoveLeftStarted;
        public event EventHandler MoveLeftEnded;
        public event EventHandler MoveUpStarted;
        public event EventHandler MoveUpEnded;
        public event EventHandler MoveRightStarted;
        public event EventHandler MoveRightEnded;
        public event EventHandler MoveDownStarted;
        public event EventHandler MoveDownEnded;
        public event EventHandler ZoomIn;
        public event EventHandler ZoomOut;

        public bool CanMoveLeft
        {
            get { return (bool)GetValue(CanMoveLeftProperty); }
            set { SetValue(CanMoveLeftProperty, value); }
        }

        public bool CanMoveUp
        {
            get { return (bool)GetValue(CanMoveUpProperty); }
            set { SetValue(CanMoveUpProperty, value); }
        }

        public bool CanMoveRight
        {
            get { return (bool)GetValue(CanMoveRightProperty); }
            set { SetValue(CanMoveRightProperty, value); }
        }

        public bool CanMoveDown
        {
            get { return (bool)GetValue(CanMoveDownProperty); }
            set { SetValue(CanMoveDownProperty, value); }
        }

        public bool CanZoomIn
        {
            get { return (bool)GetValue(CanZoomInProperty); }
            set { SetValue(CanZoomInProperty, value); }
        }

        public bool CanZoomOut
        {
            get { return (bool)GetValue(CanZoomOutProperty); }
            set { SetValue(CanZoomOutProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The lambdas read the event fields when a button is used, not when it is hooked, so
            // handlers added after the template was applied are still raised.
            this.HookButton("MoveLeftButton", () => Raise(this.MoveLeftStarted), () => Raise(this.MoveLeftEnded));
            this.HookButton("MoveUpButton", () => Raise(this.MoveUpStarted), () => Raise(this.MoveUpEnded));
            this.HookButton("MoveRightButton", () => Raise(this.MoveRightStarted), () => Raise(this.MoveRightEnded));
            this.HookButton("MoveDownButton", () => Raise(this.MoveDownStarted), () => Raise(this.MoveDownEnded));
            // Zoom buttons pass no press action, so zooming happens when the button is released
            // rather than when it is pressed.
            this.HookButton("ZoomInButton", null, () => Raise(this.ZoomIn));
            this.HookButton("ZoomOutButton", null, () => Raise(this.ZoomOut));
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e == null)
            {
                throw new ArgumentNullException("e");
            }

            // A held key repeats KeyDown, and each repeat starts the move again from where the child is.
            e.Handled = this.RaiseForKey(e.Key, true);
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            if (e == null)
            {
                throw new ArgumentNullException("e");
            }

            // Key releases never check the Can properties, so a started move always gets its Ended
            // event even if its Can property turned false in between.
            e.Handled = this.RaiseForKey(e.Key, false);
        }

        /// <summary>
        /// Passing null skips the call, which is how RaiseForKey suppresses a disallowed action.
        /// </summary>
        private static void Raise(EventHandler handler)
        {
            if (handler != null)
            {
                handler(null, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Raises the event that a key gives: arrows start a move when pressed and end it when
        /// released, + and - zoom when pressed. Returns whether the key was one of them.
        /// </summary>
        private bool RaiseForKey(Key key, bool pressed)
        {
            switch (key)
            {
                case Key.Left:
                    // Example: Left pressed while CanMoveLeft is false passes null, so nothing is
                    // raised, yet true is still returned and the key is marked handled.
                    Raise(pressed ? (this.CanMoveLeft ? this.MoveLeftStarted : null) : this.MoveLeftEnded);
                    return true;
                case Key.Up:
                    Raise(pressed ? (this.CanMoveUp ? this.MoveUpStarted : null) : this.MoveUpEnded);
                    return true;
                case Key.Right:
                    Raise(pressed ? (this.CanMoveRight ? this.MoveRightStarted : null) : this.MoveRightEnded);
                    return true;
                case Key.Down:
                    Raise(pressed ? (this.CanMoveDown ? this.MoveDownStarted : null) : this.MoveDownEnded);
                    return true;
                case Key.Add:
                    // Releasing + or - raises nothing but still returns true, so the key-up is
                    // marked handled as well.
                    Raise(pressed && this.CanZoomIn ? this.ZoomIn : null);
                    return true;
                case Key.Subtract:
                    Raise(pressed && this.CanZoomOut ? this.ZoomOut : null);
                    return true;
                default:
                    // Any other key is left unhandled so it can keep routing to other elements.
                    return false;
            }
        }

        /// <summary>
        /// Buttons mark the mouse press as handled, so the press and the release are listened to
        /// with handled events too.
        /// </summary>
        private void HookButton(string partName, Action pressed, Action released)
        {
            var button = GetTemplateChild(partName) as UIElement;
            // A template without this part, or with a part that is not a UIElement, just leaves
            // that action without a mouse trigger.
            if (button == null)
            {
                return;
            }

            if (pressed != null)
            {
                // The true argument asks for handled events too, which is what lets the press be
                // seen after the button has marked it handled.
                button.AddHandler(MouseLeftButtonDownEvent, new MouseButtonEventHandler((sender, e) => pressed()), true);
            }

            // The release action is hooked for every part and invoked without a null check, so
            // callers must always pass one.
            button.AddHandler(MouseLeftButtonUpEvent, new MouseButtonEventHandler((sender, e) => released()), true);
        }
    }
}
