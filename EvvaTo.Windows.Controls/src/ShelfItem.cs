/*
 * Provides a templated content control that switches between the Normal and MouseOver visual
 * states as the pointer enters and leaves. It raises Click when the left button is pressed and
 * released at the same point with no move in between. The mouse overrides share three fields: the
 * hover flag drives UpdateVisualState, while the press flag and press position are set on button
 * down and checked on button up. Two double dependency properties hold positions named after the
 * layout states; this class only stores them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EvvaTo.Windows.Controls
{
    [TemplateVisualState(GroupName = "CommonStates", Name = "Normal")]
    [TemplateVisualState(GroupName = "CommonStates", Name = "MouseOver")]
    [TemplateVisualState(GroupName = "LayoutStates", Name = "BeforeLoaded")]
    [TemplateVisualState(GroupName = "LayoutStates", Name = "AfterLoaded")]
    [TemplateVisualState(GroupName = "LayoutStates", Name = "BeforeUnloaded")]
    public class ShelfItem : ContentControl
    {
        /// <summary>
        /// Drives UpdateVisualState; it is cleared on leave and also when a press turns into a
        /// drag.
        /// </summary>
        private bool isMouseOver;
        /// <summary>
        /// True from a left press until the next move or release, whichever comes first.
        /// </summary>
        private bool isMouseLeftButtonDown;
        private Point mouseDownPosition;

        public static readonly DependencyProperty BeforeLoadedPositionXProperty =
            DependencyProperty.Register("BeforeLoadedPositionX", typeof(double), typeof(ShelfItem), null);

        public static readonly DependencyProperty BeforeUnloadedPositionXProperty =
            DependencyProperty.Register("BeforeUnloadedPositionX", typeof(double), typeof(ShelfItem), null);

        public ShelfItem()
        {
            // Makes the control look up its default style keyed by ShelfItem rather than by
            // ContentControl.
            DefaultStyleKey = typeof(ShelfItem);
        }

        /// <summary>
        /// Called when the content is clicked.
        /// </summary>
        public event MouseEventHandler Click;

        public double BeforeLoadedPositionX
        {
            get
            {
                return (double)GetValue(BeforeLoadedPositionXProperty);
            }
            set
            {
                SetValue(BeforeLoadedPositionXProperty, value);
            }
        }

        public double BeforeUnloadedPositionX
        {
            get
            {
                return (double)GetValue(BeforeUnloadedPositionXProperty);
            }
            set
            {
                SetValue(BeforeUnloadedPositionXProperty, value);
            }
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            isMouseOver = true;
            UpdateVisualState(true);
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            isMouseOver = false;
            UpdateVisualState(true);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            // Any mouse move after a press cancels the pending click and drops the hover look, so
            // a drag never ends in a Click.
            if (isMouseLeftButtonDown)
            {
                isMouseLeftButtonDown = false;
                isMouseOver = false;
                UpdateVisualState(true);
            }
        }

        /// <summary>
        /// Responsible for correctly raising the click event.
        /// </summary>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (e == null)
                throw new ArgumentNullException("e");

            // The flag is read and then cleared, so a single press can lead to at most one click.
            bool wasPressed = isMouseLeftButtonDown;
            isMouseLeftButtonDown = false;

            var coord = e.GetPosition(this);

            // A click needs a press on this item, not cancelled as a drag, and release at exactly
            // the same point; even a one-pixel shift means no click.
            if (wasPressed && mouseDownPosition == coord)
            {
                OnClick(e);
            }
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (e == null)
                throw new ArgumentNullException("e");

            isMouseLeftButtonDown = true;
            mouseDownPosition = e.GetPosition(this);
        }

        /// <summary>
        /// Override point for subclasses; the base version requires non-null arguments and raises
        /// Click with this item as the sender.
        /// </summary>
        protected virtual void OnClick(MouseEventArgs e)
        {
            if (e == null)
                throw new ArgumentNullException("e");

            if (this.Click != null)
                this.Click(this, e);
        }

        /// <summary>
        /// Picks the CommonStates state from isMouseOver alone; this class never moves to any of
        /// the layout states.
        /// </summary>
        private void UpdateVisualState(bool useTransitions)
        {
            if (isMouseOver)
            {
                VisualStateManager.GoToState(this, "MouseOver", useTransitions);
            }
            else
            {
                VisualStateManager.GoToState(this, "Normal", useTransitions);
            }
        }
    }
}
