using Syncfusion.Maui.Core;
using Syncfusion.Maui.Core.Internals;
using PointerEventArgs = Syncfusion.Maui.Core.Internals.PointerEventArgs;

namespace Syncfusion.Maui.Toolbar
{
    /// <summary>
    /// The view of an item without a custom view: its icon, then its text (mirrored right to
    /// left), over an effects view; it paints its selection and hover state behind them.
    /// </summary>
    internal class DefaultToolbarItemView : SfView
    {
        private const double Padding = 8, IconSize = 24, Gap = 4, MinimumSize = 40, FontSize = 14;
        private static readonly Color SelectionColor = Color.FromArgb("#E8DEF8");
        private static readonly Color HoverColor = Color.FromRgba(0.11, 0.11, 0.12, 0.08);
        private readonly TextDrawingHelper textHelper = new();
        private readonly Image icon = new() { WidthRequest = IconSize, HeightRequest = IconSize };
        private SfToolbarItem? item;
        private IToolbarView? toolbar;
        private Rect iconBounds, textBounds;

        internal DefaultToolbarItemView(SfToolbarItem item, IToolbarView toolbar)
        {
            this.item = item;
            this.toolbar = toolbar;
            DrawingOrder = DrawingOrder.BelowContent;
            EffectsView = new SfEffectsView();
            Children.Add(EffectsView);
            icon.SetBinding(Image.SourceProperty, new Binding(nameof(SfToolbarItem.Icon), source: item));
            Children.Add(icon);
            UpdateTextAndIconPosition();
        }

        internal SfEffectsView? EffectsView { get; private set; }

        internal bool IsSelected { get; set; }

        internal bool IsHovered { get; private set; }

        internal void UpdateSelection() => SetState(selected: true, IsHovered);

        internal void ClearSelection() => SetState(selected: false, IsHovered);

        internal void UpdateHover() => SetState(IsSelected, hovered: true);

        internal void ClearHover() => SetState(IsSelected, hovered: false);

        /// <summary>Puts the icon before the text in the toolbar's reading direction.</summary>
        internal void UpdateTextAndIconPosition()
        {
            FlowDirection = toolbar?.IsRTL == true ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            InvalidateMeasure();
        }

        internal void Dispose()
        {
            icon.RemoveBinding(Image.SourceProperty);
            Children.Clear();
            EffectsView = null;
            item = null;
            toolbar = null;
        }

        protected override Size MeasureContent(double widthConstraint, double heightConstraint)
        {
            bool hasIcon = item?.Icon != null;
            icon.IsVisible = hasIcon;
            var text = textHelper.MeasureText(item?.Text ?? string.Empty, FontSize, FontAttributes.None, null);
            double width = Padding * 2 + (hasIcon ? IconSize : 0) + (hasIcon && text.Width > 0 ? Gap : 0) + text.Width;
            double height = Math.Max(IconSize, text.Height) + Padding * 2;
            return new Size(Math.Max(MinimumSize, width), Math.Max(MinimumSize, height));
        }

        protected override Size ArrangeContent(Rect bounds)
        {
            bool rtl = FlowDirection == FlowDirection.RightToLeft;
            bool hasIcon = item?.Icon != null;
            var text = textHelper.MeasureText(item?.Text ?? string.Empty, FontSize, FontAttributes.None, null);
            double content = (hasIcon ? IconSize : 0) + (hasIcon && text.Width > 0 ? Gap : 0) + text.Width;
            double start = bounds.X + Math.Max(0, (bounds.Width - content) / 2);
            double iconX = rtl ? start + content - (hasIcon ? IconSize : 0) : start;
            double textX = rtl ? start : start + content - text.Width;
            iconBounds = new Rect(iconX, bounds.Y + (bounds.Height - IconSize) / 2, hasIcon ? IconSize : 0, IconSize);
            textBounds = new Rect(textX, bounds.Y + (bounds.Height - text.Height) / 2, text.Width, text.Height);
            EffectsView?.Arrange(bounds);
            icon.Arrange(iconBounds);
            return bounds.Size;
        }

        protected override void OnDraw(ICanvas canvas, RectF dirtyRect)
        {
            float radius = (float)(toolbar?.SelectionCornerRadius ?? 4);
            if (IsSelected || IsHovered)
            {
                canvas.FillColor = IsSelected ? SelectionColor : HoverColor;
                canvas.FillRoundedRectangle(dirtyRect, radius);
            }
            if (item != null && !string.IsNullOrEmpty(item.Text))
            {
                var style = textHelper.ApplyTextAttributes(item.Text, FontSize, IsEnabled ? Color.FromArgb("#49454F") : Color.FromArgb("#611C1B1F"), null, FontAttributes.None, false);
                textHelper.DrawText(canvas, item.Text, (RectF)textBounds, HorizontalAlignment.Center, VerticalAlignment.Center, style);
            }
        }

        private void SetState(bool selected, bool hovered)
        {
            IsSelected = selected;
            IsHovered = hovered;
            InvalidateDrawable();
        }
    }

    /// <summary>Holds an item's custom view that cannot take part in touches itself (a label, image or progress bar).</summary>
    internal class CustomToolbarItemView : SfContentView
    {
        internal CustomToolbarItemView(SfToolbarItem item, IToolbarView toolbar)
        {
            Content = item.View;
        }

        internal void Dispose() => Content = null!;

        protected override Size MeasureContent(double widthConstraint, double heightConstraint)
            => Content?.Measure(widthConstraint, heightConstraint) ?? Size.Zero;
    }

    /// <summary>A separator's line, across the toolbar, in the separator's stroke and thickness.</summary>
    internal class SeparatorView : Syncfusion.Maui.Core.Internals.SeparatorView
    {
        private SeparatorToolbarItem? item;

        internal SeparatorView(SeparatorToolbarItem item, IToolbarView toolbar, bool isDefaultView)
            : base(toolbar.Orientation == ToolbarOrientation.Horizontal)
        {
            this.item = item;
            Toolbar = toolbar;
            Color = item.Stroke;
            item.PropertyChanged += OnItemPropertyChanged;
        }

        internal IToolbarView? Toolbar { get; private set; }

        protected override double Thickness => item?.StrokeThickness ?? 1;

        internal void Dispose()
        {
            if (item != null)
                item.PropertyChanged -= OnItemPropertyChanged;
            item = null;
            Toolbar = null;
        }

        private void OnItemPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == SeparatorToolbarItem.StrokeProperty.PropertyName && item != null)
            {
                Color = item.Stroke;
                InvalidateDrawable();
            }
        }
    }

    /// <summary>The view of an item in a list of more items.</summary>
    internal class MoreItemView : SfContentView
    {
        internal void Dispose() => Content = null!;
    }

    /// <summary>
    /// A button of the toolbar itself (back icon of an overlay, navigation and extend buttons).
    /// With pointer events on, a press shows the ripple and a release on the button raises Clicked.
    /// </summary>
    internal class ToolbarIconButton : SfIconButton, ITouchListener
    {
        private bool isPressed;

        internal ToolbarIconButton(View content, string name, IToolbarView toolbar, bool isRTL, bool enablePointerEvents, bool showTouchEffect)
            : base(content)
        {
            StyleId = name;
            FlowDirection = isRTL && toolbar.IsRTL ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            ShowTouchEffect = showTouchEffect;
            if (enablePointerEvents)
                this.AddTouchListener(this);
        }

        internal event EventHandler? Clicked;

        public void OnTouch(PointerEventArgs e)
        {
            if (!IsEnabled)
                return;
            if (e.Action == PointerActions.Pressed)
            {
                isPressed = true;
                if (ShowTouchEffect)
                    EffectsView.ApplyEffects(SfEffects.Ripple, RippleStartPosition.Center, e.TouchPoint, false);
            }
            else if (e.Action == PointerActions.Released && isPressed)
            {
                isPressed = false;
                EffectsView.Reset();
                if (new Rect(0, 0, Width, Height).Contains(e.TouchPoint))
                    Clicked?.Invoke(this, EventArgs.Empty);
            }
            else if (e.Action is PointerActions.Cancelled or PointerActions.Exited)
            {
                isPressed = false;
                EffectsView.Reset();
            }
        }
    }
}
