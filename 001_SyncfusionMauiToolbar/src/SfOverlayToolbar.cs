/*
 * Runs a secondary toolbar inside an SfToolbar parent and adds a back icon whose tap calls
 * ToolbarHelper.ReturnMainToolbarVisibility. CreateBackIcon builds that icon once the handler
 * attaches and the parent is an SfToolbar, either as a built-in glyph or from BackIconTemplate,
 * and stores the same button on both this control and the parent. ArrangeContent reserves a
 * 56-unit strip for the icon at the start or end along the parent's orientation and gives the
 * scroll view and toolbar layout the rest, while OnDraw paints a divider between them. Pointer
 * input passed to OnTouchInteraction drives a popup-hosted tooltip, and detaching the handler
 * closes it and releases item views.
 */
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Layouts;
using Syncfusion.Maui.Core;
using Syncfusion.Maui.Core.Internals;
using Syncfusion.Maui.Graphics.Internals;
using Syncfusion.Maui.Popup;
using PointerEventArgs = Syncfusion.Maui.Core.Internals.PointerEventArgs;
using static Microsoft.Maui.Layouts.LayoutExtensions;

namespace Syncfusion.Maui.Toolbar
{
    /// <summary>
    /// Overlay toolbar serves as an alternative toolbar in SfToolbar used to expand its behavior according to the platform.
    /// The overlay toolbar renders according to the styles and tools added inside its toolbar items and its respective properties.
    /// In Mobile platform expands to single row above the main toolbar and in other devices it will be displayed next to the main toolbar.
    /// and the main toolbar is placed next to it.
    /// </summary>
    public class SfOverlayToolbar : ToolBarBase
    {
        #region Fields

        /// <summary>
        /// Set true when UpdatePopup shows the tooltip and false when it hides it, so repeated
        /// mouse moves over the icon do not rebuild and re-show a tooltip that is already open.
        /// </summary>
        internal bool IsTooltipOpen = false;
        /// <summary>
        /// Handed to ToolbarHelper.CreateTemplateView when a templated back icon is built; when the
        /// handler detaches, RemoveLayoutChildren releases its items' views and the list is set to
        /// null.
        /// </summary>
        internal IList<BaseToolbarItem> MainToolbarItems;
        /// <summary>
        /// Subtracted from the divider's cross-axis extent in OnDraw, with half of what remains
        /// used as the margin on each side; for a 56-high horizontal toolbar that is (56 - 28) / 2
        /// = 14, leaving a 28-long line.
        /// </summary>
        private const int SeparatorSize = 28;
        /// <summary>
        /// Width (horizontal) or height (vertical) of the strip ArrangeContent gives the back icon,
        /// and the offset OnDraw uses to place an end-aligned divider.
        /// </summary>
        private const int BackButtonAreaSize = 56;
        private SfPopup popup;
        private SfTooltip tooltip;
        private Label tooltipView;
        /// <summary>
        /// Records that a press began over the back icon so that a later release over the icon
        /// counts as a tap.
        /// </summary>
        private bool isPressed;
        #endregion

        #region Constructor

        public SfOverlayToolbar() : base()
        {
            // The initializers return the instances stored back into the fields, and each wraps
            // the previous one: the label feeds the tooltip and the tooltip feeds the popup, so
            // this order must be kept.
            this.popup = new SfPopup();
            this.tooltip = new SfTooltip();
            this.tooltipView = ToolbarHelper.InitializeToolTipView(this.tooltipView, this);
            this.tooltip = ToolbarHelper.InitializeTooltip(this.tooltip, this.tooltipView, this);
            this.popup = ToolbarHelper.InitializePopup(this.popup, this.tooltip, this);

            // OnDraw paints the divider only when there is no back icon template.
            if (this.BackIconTemplate == null)
                this.DrawingOrder = DrawingOrder.BelowContent;

            // Binds the color to the "SfToolbarBackIconColor" resource key, so a theme resource
            // with that key can replace the default color.
            this.SetDynamicResource(BackIconColorProperty, "SfToolbarBackIconColor");
        }

        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the overlay toolbar's back icon(navigation back icon) color. This is a bindable property.
        /// </summary>
        public Color BackIconColor
        {
            get { return (Color)this.GetValue(BackIconColorProperty); }
            set { this.SetValue(BackIconColorProperty, value); }
        }

        /// <summary>
        /// Gets or sets the overlay toolbar's back icon(navigation back icon) position. This is a bindable property.
        /// </summary>
        public OverlayToolbarBackIconPosition BackIconAlignment
        {
            get { return (OverlayToolbarBackIconPosition)this.GetValue(BackIconAlignmentProperty); }
            set { this.SetValue(BackIconAlignmentProperty, value); }
        }

        /// <summary>
        /// Gets or sets the DataTemplate that provides user defined overlay toolbar's back icon 
        /// (navigation back icon) icon for representing navigating to previous overlay toolbar from overlay toolbar. 
        /// This is a bindable property.
        /// </summary>
        public DataTemplate BackIconTemplate
        {
            get { return (DataTemplate)this.GetValue(BackIconTemplateProperty); }
            set { this.SetValue(BackIconTemplateProperty, value); }
        }

        /// <summary>
        /// Gets or sets the tooltip text to be displayed when the overlay toolbar's back icon(navigation back icon) is hovered.
        /// </summary>
        public string BackIconToolTipText
        {
            get { return (string)this.GetValue(BackIconToolTipTextProperty); }
            set { this.SetValue(BackIconToolTipTextProperty, value); }
        }
        #endregion

        #region BindableProperty

        /// <summary>
        /// Identifies the <see cref="BackIconColorProperty"/> dependency property.
        /// </summary>
        public static readonly BindableProperty BackIconColorProperty = BindableProperty.Create(nameof(BackIconColor),
            typeof(Color), typeof(SfOverlayToolbar), null,
            defaultValueCreator: (bindable) => Color.FromArgb("#49454F"), propertyChanged: OnBackIconColorChanged);

        /// <summary>
        /// Identifies the <see cref="BackIconAlignmentProperty"/> dependency property.
        /// </summary>
        public static readonly BindableProperty BackIconAlignmentProperty = BindableProperty.Create(
            nameof(BackIconAlignment), typeof(OverlayToolbarBackIconPosition), typeof(SfToolbar),
            OverlayToolbarBackIconPosition.Start, propertyChanged: OnOverlayBackButtonPositionChanged);

        /// <summary>
        /// Identifies the <see cref="BackIconTemplateProperty"/> dependency property.
        /// </summary>
        public static readonly BindableProperty BackIconTemplateProperty = BindableProperty.Create(
            nameof(BackIconTemplate), typeof(DataTemplate), typeof(SfOverlayToolbar), default(DataTemplate),
            propertyChanged: OnOverlayBackIconTemplateChanged);

        /// <summary>
        /// Identifies the <see cref="BackIconToolTipTextProperty"/> dependency property.
        /// </summary>
        public static readonly BindableProperty BackIconToolTipTextProperty = BindableProperty.Create(nameof(BackIconToolTipText),
            typeof(string), typeof(SfOverlayToolbar), string.Empty);

        /// <summary>
        /// Pushes the new color into an existing icon; if the icon is not built yet, CreateBackIcon
        /// reads BackIconColor when it builds it, so nothing is lost.
        /// </summary>
        private static void OnBackIconColorChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is not SfOverlayToolbar overlayToolbar)
                return;

            // Only an icon that is an SfIconButton is recolored here; a template-based icon keeps
            // the colors its template defines.
            if (overlayToolbar.BackIcon is SfIconButton icon && icon != null && newValue is Color color)
            {
                icon.UpdateIconColor(color);
            }
        }

        /// <summary>
        /// ArrangeContent and OnDraw read BackIconAlignment on every pass, so a relayout and redraw
        /// are all that a position change needs.
        /// </summary>
        private static void OnOverlayBackButtonPositionChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is not SfOverlayToolbar overlayToolbar)
                return;

            overlayToolbar.TriggerInvalidateMeasure();
        }

        /// <summary>
        /// The old button is taken out of this control and out of the parent, and both references
        /// are cleared so the built-in path in CreateBackIcon does not return early on the stale
        /// button.
        /// </summary>
        private static void OnOverlayBackIconTemplateChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is not SfOverlayToolbar overlayToolbar)
                return;

            if (overlayToolbar.BackIcon != null)
            {
                overlayToolbar.Children.Remove(overlayToolbar.BackIcon);
                overlayToolbar.BackIcon = null;
                // CreateBackIcon stores the same button in the parent's BackIcon, so the parent
                // must drop it too or it would keep showing the old icon.
                if (overlayToolbar.Parent is SfToolbar toolbar && toolbar.BackIcon != null)
                {
                    toolbar.Children.Remove(toolbar.BackIcon);
                    toolbar.BackIcon = null;
                }

            }

            // Without an SfToolbar parent, CreateBackIcon returns at once and the icon stays null
            // until OnHandlerChanged runs with a parent.
            overlayToolbar.CreateBackIcon();
            overlayToolbar.TriggerInvalidateMeasure();
        }

        #endregion;

        #region Override method

        /// <summary>
        /// The parent is invalidated first because it sizes and places this overlay; the overlay's
        /// own measure and drawable follow because both the child area and the divider depend on
        /// the icon.
        /// </summary>
        private void TriggerInvalidateMeasure()
        {
            if (this.Parent is SfToolbar parent)
            {
                parent.InvalidateMeasure();
            }

            this.InvalidateMeasure();
            this.InvalidateDrawable();
        }

        /// <summary>
        /// Builds the back button either from the built-in icon set or from BackIconTemplate, and
        /// assigns it to both this control and the parent toolbar.
        /// </summary>
        private void CreateBackIcon()
        {
            if (this.Parent is not SfToolbar toolbar)
                return;

            // Horizontal toolbars get a back arrow; any other orientation gets a close glyph.
            bool isOrientationHorizontal = toolbar.Orientation == ToolbarOrientation.Horizontal;

            if (this.BackIconTemplate == null)
            {
                // Keeps the built-in path to one button: later handler changes reuse the existing
                // icon instead of adding another.
                if (this.BackIcon != null)
                    return;

                var iconColor = this.BackIconColor;

                ITextElement labelStyle = new TextStyle
                {
                    TextColor = iconColor,
                    FontSize = 24
                };

                SfIcon iconType = isOrientationHorizontal ? SfIcon.Back : SfIcon.Close;
                // The semantics node gives accessibility activation the same tap handler that
                // pointer input uses.
                var backButtonNode = new SemanticsNode
                {
                    Id = 0,
                    Text = "Backward",
                    IsTouchEnabled = true,
                    OnClick = (backwardButtonNode) => { this.OnBackIconTapped(); }
                };

                var returnBackIconView = new SfIconView(
                    iconType, labelStyle,
                    string.Empty,
                    iconColor,
                    iconColor, isTemplate: false,
                    isIconAnimate: false,
                    semanticNode: backButtonNode)
                {
                    SelectionCornerRadius = 24
                };

                // The built-in button is fixed at 40 by 40, so it fits inside the 56-unit strip
                // reserved in ArrangeContent.
                var iconButton = new ToolbarIconButton(returnBackIconView, "OverlayButton", this, isRTL:true, enablePointerEvents:true, true)
                {
                    WidthRequest = 40,
                    HeightRequest = 40
                };

                // Both references point to the same button, which is why template changes must
                // clear it from both places.
                this.BackIcon = iconButton;
                toolbar.BackIcon = iconButton;
            }
            else
            {
                var itemView = ToolbarHelper.CreateTemplateView(this.BackIconTemplate, this.MainToolbarItems);

                // Requested sizes are capped at the strip size: an 80-wide template becomes 56 and
                // a 30-wide one stays 30, and an unset request of -1 is left unchanged.
                itemView.WidthRequest = itemView.WidthRequest > 56 ? 56 : itemView.WidthRequest;
                itemView.HeightRequest = itemView.HeightRequest > 56 ? 56 : itemView.HeightRequest;

                // The wrapping button fills the whole 56 by 56 strip, unlike the 40-unit built-in
                // button.
                var iconButton = new ToolbarIconButton(itemView, "OverlayButton", this, isRTL: true, enablePointerEvents: true, true)
                {
                    WidthRequest = 56,
                    HeightRequest = 56
                };

                this.BackIcon = iconButton;
                toolbar.BackIcon = iconButton;
            }
        }

        /// <summary>
        /// Hit-tests the pointer against the back icon's bounds in this control's coordinates, then
        /// handles the tooltip and tap state from that one result.
        /// </summary>
        internal void OnTouchInteraction(PointerEventArgs e)
        {
            if (this.BackIcon is null)
                return;

            Point pt = new Point(e.TouchPoint.X, e.TouchPoint.Y);
            bool canShowTooltip = this.BackIcon.Bounds.Contains(pt);

            // For handling pointer released not occuring for press action when it done in same point.
            if ((e.Action == PointerActions.Pressed) && canShowTooltip)
            {
                isPressed = true;
            }

            // Only mouse pointers hover: moving or entering over the icon asks for the tooltip,
            // and moving off it hides it.
            if (e.PointerDeviceType == PointerDeviceType.Mouse)
            {
                if (e.Action == PointerActions.Moved || e.Action == PointerActions.Entered)
                {
                    this.UpdatePopup(canShowTooltip);
                }
            }

            // Entered, Exited and Released all end with the tooltip hidden, so on a mouse Entered
            // event the tooltip opened just above is closed again and returns on the next Moved
            // over the icon.
            if (e.Action == PointerActions.Entered || e.Action == PointerActions.Exited || e.Action == PointerActions.Released)
            {
                // A tap needs both a press and a release over the icon; the flag is then cleared
                // so one press gives one tap.
                if (((e.Action == PointerActions.Released) && isPressed) && canShowTooltip)
                {
                    this.OnBackIconTapped();
                    isPressed = false;
                }

                this.UpdatePopup(false);
            }
        }

        /// <summary>
        /// Passing false always closes the tooltip and popup; passing true opens it only when it is
        /// not already open, every part exists and BackIconToolTipText is not empty.
        /// </summary>
        internal void UpdatePopup(bool canShowTooltip)
        {
            if (this.tooltip != null && this.popup != null && !canShowTooltip)
            {
                this.tooltip.Hide(false);
                this.popup.IsOpen = false;
                this.IsTooltipOpen = false;
            }
            else if (this.popup != null && !this.IsTooltipOpen &&
                    this.tooltipView != null && this.tooltip != null && this.ToolbarLayout != null && this.BackIcon != null &&
                    !string.IsNullOrEmpty(this.BackIconToolTipText))
            {
                // Position and styling are copied from ToolTipSettings each time the tooltip
                // opens, so settings changed while it is closed take effect on the next show.
                this.tooltip.Position = ToolbarHelper.GetTooltipPosition(this);
                this.tooltip.Background = this.ToolTipSettings.Background;
                this.tooltipView.TextColor = this.ToolTipSettings.TextStyle.TextColor;
                this.tooltipView.FontSize = this.ToolTipSettings.TextStyle.FontSize;
                this.tooltipView.FontFamily = this.ToolTipSettings.TextStyle.FontFamily;
                this.tooltipView.FontAttributes = this.ToolTipSettings.TextStyle.FontAttributes;
                this.tooltipView.FontAutoScalingEnabled = this.ToolTipSettings.TextStyle.FontAutoScalingEnabled;
                var toolTipText = this.BackIconToolTipText;
                this.tooltipView.Text = toolTipText;
                ToolbarHelper.ShowTooltip(toolTipText, this.tooltip, this.popup, this.BackIcon, this, false, 0);
                this.IsTooltipOpen = true;
            }
        }

        /// <summary>
        /// Measures the visual area to be covered by all the child elements inside 
        /// overlay toolbar and accordingly, specify the desired area to be covered by overlay toolbar.  
        /// </summary>
        /// <param name="widthConstraint">Specifies the current width available inside the overlay toolbar.</param>
        /// <param name="heightConstraint">Specifies the current height available inside the overlay toolbar.</param>
        /// <returns>Specifies the desired area to be covered by the overlay toolbar.</returns>
        protected override Size MeasureContent(double widthConstraint, double heightConstraint)
        {
            //  For measuring the items inside the scroll view
            double measureWidth = widthConstraint;
            // Scroll and layout children are measured with these values; the back icon is skipped
            // because ArrangeContent gives it a fixed strip.
            double measureHeight = heightConstraint;

            foreach (var child in this.Children)
            {
                if (child == null || !((View)child).IsVisible || child == this.BackIcon) continue;

                if (child is SfInteractiveScrollView or SfToolbarLayout)
                {
                    child.Measure(measureWidth, measureHeight);
                }
                else
                {
                    child.Measure(widthConstraint, heightConstraint);
                }
            }

            // The overlay asks for exactly the space it is offered, whatever its children
            // measured.
            return new Size(widthConstraint, heightConstraint);
        }

        /// <summary>
        /// Measures the visual area to be covered by all the child elements inside 
        /// overlay toolbar and accordingly, specify the desired area to be covered by overlay toolbar.  
        /// </summary>
        /// <param name="bounds">Specifies the rectangle area available for the Main toolbar to place child elements inside it.</param>
        /// <returns>Specifies the size before rendering the child elements inside the overlay toolbar.</returns>
        protected override Size ArrangeContent(Rect bounds)
        {
            // The divider thickness, used as the gap between the back strip and the child area.
            var height = this.DividedLineStrokeThickness;
            bool flag;
            // True only for a horizontal SfToolbar parent; with no such parent the vertical layout
            // is used.
            flag = this.Parent is SfToolbar tool && tool.Orientation == ToolbarOrientation.Horizontal;

            if (this.BackIcon != null && this.BackIcon.IsVisible)
            {
                Rect? backButtonArea, childAreaLayout;
                if (flag)
                {
                    if (this.BackIconAlignment == OverlayToolbarBackIconPosition.Start)
                    {
                        // The child area starts offset from bounds.X by the divider thickness, and
                        // its width excludes the strip and the thickness.
                        backButtonArea = new Rect(bounds.X, bounds.Y, BackButtonAreaSize, bounds.Height);
                        var x = bounds.X + height;
                        childAreaLayout = new Rect(x, bounds.Y, bounds.Width - BackButtonAreaSize - height, bounds.Height);
                    }
                    else
                    {
                        // Child area first, icon at the far edge: with bounds 400 wide, X 0 and
                        // thickness 1, the child area is (0, 0, 343, h) and the back strip is
                        // (344, 0, 56, h).
                        var width = bounds.Width - BackButtonAreaSize - height;
                        childAreaLayout = new Rect(bounds.X, bounds.Y, width, bounds.Height);
                        backButtonArea = new Rect(bounds.X + bounds.Width - BackButtonAreaSize, bounds.Y, BackButtonAreaSize, bounds.Height);
                    }
                }
                else
                {
                    if (this.BackIconAlignment == OverlayToolbarBackIconPosition.Start)
                    {
                        // Vertical layout uses the same rules as the horizontal case, with the
                        // strip taken from the top or bottom.
                        backButtonArea = new Rect(bounds.X, bounds.Y, bounds.Width, BackButtonAreaSize);
                        var y = bounds.Y + height;
                        childAreaLayout = new Rect(bounds.X, y, bounds.Width, bounds.Height - height - BackButtonAreaSize);
                    }
                    else
                    {
                        var height2 = bounds.Height - height - BackButtonAreaSize;
                        childAreaLayout = new Rect(bounds.X, bounds.Y, bounds.Width, height2);
                        backButtonArea = new Rect(bounds.X, bounds.Y + bounds.Height - BackButtonAreaSize, bounds.Width, BackButtonAreaSize);
                    }
                }

                // Every branch above assigns both rectangles, so reading Value is safe here.
                this.BackIcon.Arrange(backButtonArea.Value);

                foreach (var child in this.Children)
                {
                    if (child == null || !((View)child).IsVisible || child == this.BackIcon) continue;
                    if (child is SfInteractiveScrollView or SfToolbarLayout)
                    {
                        child.Arrange(childAreaLayout.Value);
                    }
                    else
                    {
                        // Children other than the scroll view and toolbar layout still receive the
                        // full bounds.
                        child.Arrange(bounds);
                    }
                }
            }
            else
            {
                // With no visible back icon there is no strip, so every visible child fills the
                // full bounds.
                foreach (var child in this.Children)
                {
                    if (child == null || !((View)child).IsVisible) continue;
                    child.Arrange(bounds);
                }
            }

            return bounds.Size;
        }

        /// <summary>
        /// Draws the border and active shape for the overlay toolbar.
        /// </summary>
        /// <param name="canvas">Specify the canvas used to draw border and active shape.</param>
        /// <param name="dirtyRect">Specify the area inside the overlay toolbar to draw a shape.</param>
        protected override void OnDraw(ICanvas canvas, RectF dirtyRect)
        {
            // OnDraw returns early when there is no built-in icon, so the divider is painted only
            // beside the built-in icon.
            canvas.SaveState();

            if (this.BackIcon == null || this.BackIconTemplate != null)
                return;

            bool flag;
            flag = this.Parent is SfToolbar tool && tool.Orientation == ToolbarOrientation.Horizontal;

            // The divider runs across the toolbar's thickness, which is the height when horizontal
            // and the width otherwise; the computed margin is clamped at zero when that thickness
            // is under 28.
            var height = (flag ? dirtyRect.Height : dirtyRect.Width) - SeparatorSize;
            height = height < 0 ? 0 : height / 2;
            canvas.FillColor = this.DividedLineStroke;
            var width = (float)DividedLineStrokeThickness;

            if (flag)
            {
                // In RTL, horizontal layouts mirror the divider: a start-aligned line goes at the
                // right edge minus the thickness, and an end-aligned line at X + 56.
                var isRTL = ((IToolbarView)this).IsRTL;
                if (this.BackIconAlignment == OverlayToolbarBackIconPosition.Start)
                {
                    canvas.FillRectangle(isRTL ? dirtyRect.Width - width : dirtyRect.X, dirtyRect.Y + height, width,
                        (dirtyRect.Height - (2 * height)));
                }
                else
                {
                    canvas.FillRectangle(isRTL ? dirtyRect.X + BackButtonAreaSize : dirtyRect.Width - BackButtonAreaSize - width, dirtyRect.Y + height, width,
                        (dirtyRect.Height - (2 * height)));
                }
            }
            else
            {
                // In vertical layouts the divider is a horizontal line, either at the top edge or
                // just above the bottom 56-unit strip.
                if (this.BackIconAlignment == OverlayToolbarBackIconPosition.Start)
                {
                    canvas.FillRectangle(dirtyRect.X + height, dirtyRect.Y, (dirtyRect.Width - (2 * height)),
                        width);
                }
                else
                {
                    canvas.FillRectangle(dirtyRect.X + height, dirtyRect.Height - BackButtonAreaSize - width, (dirtyRect.Width - (2 * height)),
                        width);
                }
            }

            canvas.RestoreState();
        }

        /// <summary>
        /// Its get called whenver the change made on the bindable properties.
        /// </summary>
        /// <param name="propertyName">Specify the changed bindable property.</param>
        protected override void OnPropertyChanged(string propertyName = null)
        {
            // Flow direction changes the RTL flag that OnDraw uses to place the divider, so the
            // control must redraw.
            if (propertyName == "FlowDirection")
            {
                this.InvalidateDrawable();
            }

            base.OnPropertyChanged(propertyName);
        }

        ///<inheritdoc/>
        protected override void OnHandlerChanged()
        {
            // Outside an SfToolbar neither the base handling nor icon creation runs.
            if (this.Parent is not SfToolbar)
                return;

            base.OnHandlerChanged();
            // Runs on every handler change; on the built-in path it returns early once the icon
            // exists.
            this.CreateBackIcon();

            // A null handler means the control is detaching, so the touch listener, popup,
            // tooltip, label and item views are released in turn and their fields cleared.
            if (this.Handler == null)
            {
                this.RemoveTouchListener(this);

                if (this.popup != null)
                {
                    this.popup.IsOpen = false;
                    // The popup's template is replaced with one that yields no content before the
                    // field is dropped.
                    this.popup.ContentTemplate = new DataTemplate(() => null);
                    this.popup = null;
                }

                if (this.tooltip != null)
                {
                    this.tooltip.Hide(false);
                    this.tooltip = null;
                }

                if (this.tooltipView != null)
                {
                    this.tooltipView.Handler?.DisconnectHandler();
                    this.tooltipView = null;
                }

                if (this.MainToolbarItems != null)
                {
                    // Views belonging to the main toolbar items are released before the list
                    // reference is cleared.
                    this.RemoveLayoutChildren(this.MainToolbarItems);
                    this.MainToolbarItems = null;
                }
            }
        }

        /// <summary>
        /// Triggers when the back icon(navigation back icon) is tapped.
        /// </summary>
        private void OnBackIconTapped()
        {
            // Shared by pointer taps in OnTouchInteraction and by the accessibility node's click.
            ToolbarHelper.ReturnMainToolbarVisibility(this);
        }

        /// <summary>
        /// Removes all children from overlay toolbar.
        /// </summary>
        private void RemoveLayoutChildren(IEnumerable<BaseToolbarItem> items)
        {
            // Only SfToolbarItem and SeparatorToolbarItem entries are handled; other item types
            // are passed over.
            foreach (var child in items)
            {
                if (child is SfToolbarItem toolbarItem)
                {
                    toolbarItem.DisposeToolBarItem();

                    // An item's own View is handled only while it is a child here: its handler is
                    // disconnected if it has a platform view, and the reference is cleared.
                    if (toolbarItem.View != null && this.Children.Contains(toolbarItem.View))
                    {
                        if (toolbarItem.View.Handler != null && toolbarItem.View.Handler.PlatformView != null)
                        {
                            toolbarItem.View.Handler.DisconnectHandler();
                        }

                        toolbarItem.View = null;
                    }
                    else
                    {
                        // Otherwise the view from ToolbarHelper.GetView is disposed according to
                        // its concrete type, removed from Children, and then has its handler
                        // disconnected.
                        var view = ToolbarHelper.GetView(toolbarItem);

                        if (view != null && this.Children.Contains(view))
                        {
                            if (view is CustomToolbarItemView customView)
                            {
                                customView.Dispose();
                            }
                            else if (view is DefaultToolbarItemView defaultView)
                            {
                                defaultView.Dispose();
                            }

                            this.Remove(view);

                            if (view.Handler != null && view.Handler.PlatformView != null)
                            {
                                view.Handler.DisconnectHandler();
                            }
                        }
                    }

                    // The overflow view gets the same dispose, remove and disconnect steps, but
                    // only if it is a child of this control.
                    var moreItemView = toolbarItem.MoreItemView;

                    if (moreItemView != null)
                    {
                        if (this.Children.Contains(moreItemView))
                        {
                            if (moreItemView is MoreItemView itemView)
                            {
                                itemView.Dispose();
                            }

                            this.Remove(moreItemView);
                            if (moreItemView.Handler != null && moreItemView.Handler.PlatformView != null)
                            {
                                moreItemView.Handler.DisconnectHandler();
                            }
                        }

                        // The item's overflow reference is cleared even when the view belonged to
                        // another parent.
                        if (toolbarItem.MoreItemView != null)
                        {
                            toolbarItem.MoreItemView = null;
                        }
                    }
                }
                else if (child is SeparatorToolbarItem separator)
                {
                    // A separator's default view is released the same way, and the reference is
                    // cleared either way.
                    var view = separator.DefaultView;

                    if (view != null && this.Children.Contains(view))
                    {
                        if (view is SeparatorView itemView)
                        {
                            itemView.Dispose();
                        }

                        this.Remove(view);

                        if (view.Handler != null && view.Handler.PlatformView != null)
                        {
                            view.Handler.DisconnectHandler();
                        }
                    }

                    if (separator.DefaultView != null)
                    {
                        separator.DefaultView = null;
                    }
                }
            }
        }

        #endregion
    }
}
