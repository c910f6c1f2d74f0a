/*
 * Shelf is an ItemsControl that wraps every item in a ShelfItem, subscribing to each container's
 * Click as it is prepared and unsubscribing when it is cleared, so one ShelfItemClicked event on
 * the shelf covers all its items. Label, LabelStyle, LabelTemplate and LabelDisplayMemberPath all
 * lead through OnLabelChanged into UpdateLabel, which pushes them onto the ShelfLabel template
 * part. Values set before the template exists are applied by the UpdateLabel call in
 * OnApplyTemplate. IsVisible is mapped onto Visibility, and ItemActualWidth measures the first
 * generated container.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EvvaTo.Windows.Controls
{
    /// <summary>
    /// One category of a Cabinet: a label and the category's items, each shown in a ShelfItem. The
    /// label shows Label through LabelDisplayMemberPath or LabelTemplate, never both. Clicks on the
    /// items are passed on as ShelfItemClicked.
    /// </summary>
    [TemplatePart(Name = "ShelfLabel", Type = typeof(ShelfLabel))]
    [StyleTypedProperty(Property = "LabelStyle", StyleTargetType = typeof(ShelfLabel))]
    [StyleTypedProperty(Property = "ItemContainerStyle", StyleTargetType = typeof(ShelfItem))]
    public class Shelf : ItemsControl
    {
        /// <summary>
        /// Label, LabelStyle, LabelTemplate and LabelDisplayMemberPath share OnLabelChanged, so
        /// changing any one of them rebuilds the label's style, template and content together.
        /// </summary>
        public static readonly DependencyProperty LabelProperty =
            DependencyProperty.Register(
                "Label",
                typeof(object),
                typeof(Shelf),
                new PropertyMetadata(OnLabelChanged));

        public static readonly DependencyProperty LabelStyleProperty =
            DependencyProperty.Register(
                "LabelStyle",
                typeof(Style),
                typeof(Shelf),
                new PropertyMetadata(OnLabelChanged));

        public static readonly DependencyProperty LabelTemplateProperty =
            DependencyProperty.Register(
                "LabelTemplate",
                typeof(DataTemplate),
                typeof(Shelf),
                new PropertyMetadata(OnLabelChanged));

        public static readonly DependencyProperty LabelDisplayMemberPathProperty =
            DependencyProperty.Register(
                "LabelDisplayMemberPath",
                typeof(string),
                typeof(Shelf),
                new PropertyMetadata(OnLabelChanged));

        /// <summary>
        /// Shows the shelf when true and collapses it when false.
        /// </summary>
        public static readonly DependencyProperty IsVisibleProperty =
            DependencyProperty.Register(
                "IsVisible",
                typeof(bool),
                typeof(Shelf),
                new PropertyMetadata(true, OnIsVisibleChanged));

        /// <summary>
        /// There is no change callback here: a new style reaches only containers prepared
        /// afterwards, while ShelfItems already prepared keep the style they were given.
        /// </summary>
        public static readonly DependencyProperty ItemContainerStyleProperty =
            DependencyProperty.Register(
                "ItemContainerStyle",
                typeof(Style),
                typeof(Shelf),
                null);

        /// <summary>
        /// One converter per shelf, reused by every UpdateLabel call.
        /// </summary>
        private readonly DataVisualStructureConverter labelConverter = new DataVisualStructureConverter();
        /// <summary>
        /// Null until the template is applied, or when the template has no ShelfLabel part;
        /// UpdateLabel then does nothing.
        /// </summary>
        private ShelfLabel shelfLabel;

        public Shelf()
        {
            DefaultStyleKey = typeof(Shelf);
        }

        /// <summary>
        /// The sender is the shelf; the clicked ShelfItem and the mouse arguments travel in the
        /// event args.
        /// </summary>
        public event EventHandler<ShelfItemClickedEventArgs> ShelfItemClicked;

        public object Label
        {
            get { return GetValue(LabelProperty); }
            set { this.SetValue(LabelProperty, value); }
        }

        public Style LabelStyle
        {
            get { return (Style)GetValue(LabelStyleProperty); }
            set { this.SetValue(LabelStyleProperty, value); }
        }

        public DataTemplate LabelTemplate
        {
            get { return (DataTemplate)GetValue(LabelTemplateProperty); }
            set { this.SetValue(LabelTemplateProperty, value); }
        }

        public string LabelDisplayMemberPath
        {
            get { return (string)GetValue(LabelDisplayMemberPathProperty); }
            set { this.SetValue(LabelDisplayMemberPathProperty, value); }
        }

        public bool IsVisible
        {
            get { return (bool)GetValue(IsVisibleProperty); }
            set { this.SetValue(IsVisibleProperty, value); }
        }

        public Style ItemContainerStyle
        {
            get { return (Style)GetValue(ItemContainerStyleProperty); }
            set { this.SetValue(ItemContainerStyleProperty, value); }
        }

        /// <summary>
        /// Width of the first item container plus its horizontal margins. Returns 0 when the shelf
        /// has no container yet.
        /// </summary>
        public double ItemActualWidth
        {
            get
            {
                // ContainerFromIndex(0) gives null while the shelf is empty or its first container
                // has not been generated yet, which is the case that returns 0.
                var firstItem = ItemContainerGenerator.ContainerFromIndex(0) as ShelfItem;
                if (firstItem != null)
                {
                    // Example: a container 120 wide with margins 4 on the left and 6 on the right
                    // gives 120 + 4 + 6 = 130.
                    return firstItem.ActualWidth + firstItem.Margin.Left + firstItem.Margin.Right;
                }

                return 0;
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Read again on every template application, so a new template's label part replaces
            // the old one.
            this.shelfLabel = GetTemplateChild("ShelfLabel") as ShelfLabel;
            // UpdateLabel ignored the label properties while shelfLabel was null; this call
            // applies whatever was set before the template.
            UpdateLabel();
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            // Every generated container is a ShelfItem, which is what the casts in
            // PrepareContainerForItemOverride and ClearContainerForItemOverride rely on.
            return new ShelfItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            // An item that is already a ShelfItem serves as its own container, gets no wrapper,
            // but is still prepared and hooked for clicks.
            return item is ShelfItem;
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);

            var shelfItem = (ShelfItem)element;
            // The style is applied only when one is set, so a null ItemContainerStyle leaves the
            // container's own default style in place.
            if (ItemContainerStyle != null)
            {
                shelfItem.Style = ItemContainerStyle;
            }

            shelfItem.Click += this.OnShelfItemClick;
        }

        /// <summary>
        /// Removes the Click handler added during preparation, so a container that is prepared
        /// again does not end up with two handlers and raise ShelfItemClicked twice per click.
        /// </summary>
        protected override void ClearContainerForItemOverride(DependencyObject element, object item)
        {
            base.ClearContainerForItemOverride(element, item);

            ((ShelfItem)element).Click -= this.OnShelfItemClick;
        }

        /// <summary>
        /// Overriding this without calling the base keeps ShelfItemClicked from being raised.
        /// </summary>
        protected virtual void OnShelfItemClicked(ShelfItemClickedEventArgs e)
        {
            if (this.ShelfItemClicked != null)
            {
                this.ShelfItemClicked(this, e);
            }
        }

        private static void OnLabelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((Shelf)d).UpdateLabel();
        }

        /// <summary>
        /// With the default of true this callback does not run at first, so the shelf starts with
        /// its existing Visibility; setting Visibility directly is not reflected back into
        /// IsVisible.
        /// </summary>
        private static void OnIsVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((Shelf)d).Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed;
        }

        private void OnShelfItemClick(object sender, MouseEventArgs e)
        {
            // The sender is the ShelfItem whose Click fired, since this handler is attached only
            // to ShelfItem containers.
            OnShelfItemClicked(new ShelfItemClickedEventArgs((ShelfItem)sender, e));
        }

        /// <summary>
        /// Puts Label into the template's ShelfLabel, as text by the display member path or as
        /// data for the label template.
        /// </summary>
        private void UpdateLabel()
        {
            if (this.shelfLabel == null)
            {
                return;
            }

            // A null LabelStyle also resets the label's Style to null.
            this.shelfLabel.Style = LabelStyle;
            this.shelfLabel.ContentTemplate = LabelTemplate;
            // The converter is given Label, the display member path and whether a LabelTemplate is
            // set; its result becomes the content that ContentTemplate renders.
            this.shelfLabel.Content = this.labelConverter.Convert(
                Label,
                typeof(object),
                new DataVisualInfo(LabelDisplayMemberPath, LabelTemplate != null),
                CultureInfo.CurrentCulture);
        }
    }
}
