using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace EvvaTo.Windows.Controls
{
    /// <summary>
    /// Represents a window that can be shown by a container and displays
    /// details of an object or a list.
    /// </summary>
    [TemplatePart(Name = "CloseDialogButton", Type = typeof(ButtonBase))]
    [TemplateVisualState(Name = "Closed", GroupName = "DialogStates")]
    [TemplateVisualState(Name = "Open", GroupName = "DialogStates")]
    public class DetailsWindow : ContentControl, IDetailsWindow
    {
        // Backing variable for the closed location X property.
        public static readonly DependencyProperty ClosedLocationXProperty =
            DependencyProperty.Register("ClosedLocationX",
            typeof(double), typeof(DetailsWindow), null);

        // Backing variable for the closed location Y property.
        public static readonly DependencyProperty ClosedLocationYProperty =
            DependencyProperty.Register("ClosedLocationY",
            typeof(double), typeof(DetailsWindow), null);

        // Backing variable for the transition duration property.
        public static readonly DependencyProperty TransitionDurationProperty =
            DependencyProperty.Register("TransitionDuration",
            typeof(TimeSpan), typeof(DetailsWindow), new PropertyMetadata(TimeSpan.FromMilliseconds(450)));

        // True if the window is open, false otherwise.
        private bool isOpen;

        // Backing variable for the close dialog button.
        private ButtonBase closeDialogButton;

        #region Events

        /// <summary>
        /// Gets called when the dialog is closing.
        /// </summary>
        public event EventHandler<CancelEventArgs> Closing;

        /// <summary>
        /// Gets called when the dialog has been closed.
        /// </summary>
        public event EventHandler Closed;

        #endregion

        /// <summary>
        /// Initializes a new instance of the DetailsWindow class.
        /// </summary>
        public DetailsWindow()
        {
            // Ties the control to its implicit style so the template holding the CloseDialogButton
            // part and the Open/Closed states gets applied; without it OnApplyTemplate finds no
            // parts.
            this.DefaultStyleKey = typeof(DetailsWindow);
        }

        #region Properties

        /// <summary>
        /// Gets or sets the default transition duration used when the
        /// window opens and closes.
        /// </summary>
        public TimeSpan TransitionDuration
        {
            get { return (TimeSpan)GetValue(TransitionDurationProperty); }
            set { SetValue(TransitionDurationProperty, value); }
        }

        /// <summary>
        /// Gets or sets the X coordinate to move the window to after it has
        /// been closed.
        /// </summary>
        public double ClosedLocationX
        {
            get { return (double)GetValue(ClosedLocationXProperty); }
            set { SetValue(ClosedLocationXProperty, value); }
        }

        /// <summary>
        /// Gets or sets the Y coordinate to move the window to after it has
        /// been closed.
        /// </summary>
        public double ClosedLocationY
        {
            get { return (double)GetValue(ClosedLocationYProperty); }
            set { SetValue(ClosedLocationYProperty, value); }
        }

        /// <summary>
        /// Gets the close dialog button template part.
        /// </summary>
        private ButtonBase CloseDialogButton
        {
            get { return this.closeDialogButton; }
            set
            {
                // Unhooks the old button before swapping, so a re-applied template does not leave
                // a stale button that still closes this window.
                if (this.closeDialogButton != null)
                {
                    this.closeDialogButton.Click -= OnCloseDialogButtonClick;
                }

                this.closeDialogButton = value;

                // GetTemplateChild yields null when the template has no such part; the window then
                // simply has no close button and can still be closed through Close().
                if (this.closeDialogButton != null)
                {
                    this.closeDialogButton.Click += OnCloseDialogButtonClick;
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Invoked when the control template is applied.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The template can be applied more than once, so the part is looked up again each time
            // and the setter moves the Click handler to the new button.
            this.CloseDialogButton = GetTemplateChild("CloseDialogButton") as ButtonBase;

            // Go to the proper visual state
            UpdateVisualState(false);
        }

        /// <summary>
        /// Opens the dialog.
        /// </summary>
        public void ShowDialog()
        {
            // The flag is set before the state change because UpdateVisualState reads it to choose
            // between Open and Closed.
            this.isOpen = true;
            this.UpdateVisualState(true);
        }

        /// <summary>
        /// Closes the dialog.
        /// </summary>
        public void Close()
        {
            // Raise the Closing event and get the result
            var e = new CancelEventArgs();
            // Listeners run before any state change, so a handler that sets Cancel leaves the
            // window open and in its current visual state.
            this.OnClosing(e);

            // Allow the operation to be cancelled
            if (e.Cancel)
            {
                // Cancelled close: isOpen stays unchanged and Closed is not raised.
                return;
            }

            // Close the window
            this.isOpen = false;
            // The Closed event follows the GoToState call at once and does not wait for the
            // transition animation to finish.
            this.UpdateVisualState(true);

            // Raise the Closed event
            this.OnClosed();
        }

        /// <summary>
        /// Raises the Closing event.
        /// </summary>
        /// <param name="e">Event arguments</param>
        protected virtual void OnClosing(CancelEventArgs e)
        {
            // A derived class that overrides this and calls base must pass real arguments, because
            // Close reads e.Cancel afterwards.
            if (e == null)
            {
                throw new ArgumentNullException("e");
            }

            // Raise the Closing event
            if (Closing != null)
            {
                // Every handler sees the same args, so a later handler can reset Cancel that an
                // earlier one set; the last value wins.
                Closing(this, e);
            }
        }

        /// <summary>
        /// Raises the Closed event.
        /// </summary>
        protected virtual void OnClosed()
        {
            // Raise the Closed event
            if (Closed != null)
            {
                Closed(this, new EventArgs());
            }
        }

        /// <summary>
        /// Method called to change visual state depending on the value of the isOpen property.
        /// </summary>
        /// <param name="useTransitions">Whether to use transitions</param>
        private void UpdateVisualState(bool useTransitions)
        {
            if (this.isOpen)
            {
                VisualStateManager.GoToState(this, "Open", useTransitions);
            }
            else
            {
                VisualStateManager.GoToState(this, "Closed", useTransitions);
            }
        }

        /// <summary>
        /// Called when the close dialog button is clicked.
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event arguments</param>
        private void OnCloseDialogButtonClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        #endregion

        #region IDetailsWindow Members

        /// <summary>
        /// Explicit implementation that forwards to ContentControl.Content, so callers of the
        /// interface and of the control share one value.
        /// </summary>
        object IDetailsWindow.Content
        {
            get { return base.Content; }
            set { base.Content = value; }
        }

        #endregion
    }
}
