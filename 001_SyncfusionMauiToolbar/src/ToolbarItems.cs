using Syncfusion.Maui.Core;

namespace Syncfusion.Maui.Toolbar
{
    /// <summary>An entry of a toolbar: an item or a separator, in one of the three sections.</summary>
    public abstract class BaseToolbarItem : Element
    {
        public static readonly BindableProperty AlignmentProperty =
            BindableProperty.Create(nameof(Alignment), typeof(ToolbarItemAlignment), typeof(BaseToolbarItem), ToolbarItemAlignment.Center);

        /// <summary>The section the item sits in. The default is the center section.</summary>
        public ToolbarItemAlignment Alignment
        {
            get => (ToolbarItemAlignment)GetValue(AlignmentProperty);
            set => SetValue(AlignmentProperty, value);
        }
    }

    /// <summary>
    /// A toolbar item: either a custom <see cref="View"/>, or a default view showing its icon and
    /// text. An item with an <see cref="OverlayToolbar"/> opens that toolbar when tapped.
    /// </summary>
    public class SfToolbarItem : BaseToolbarItem
    {
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(SfToolbarItem), string.Empty, propertyChanged: OnAppearanceChanged);

        public static readonly BindableProperty IconProperty =
            BindableProperty.Create(nameof(Icon), typeof(ImageSource), typeof(SfToolbarItem), null, propertyChanged: OnAppearanceChanged);

        public static readonly BindableProperty ToolTipTextProperty =
            BindableProperty.Create(nameof(ToolTipText), typeof(string), typeof(SfToolbarItem), string.Empty);

        public static readonly BindableProperty ViewProperty =
            BindableProperty.Create(nameof(View), typeof(View), typeof(SfToolbarItem), null);

        public static readonly BindableProperty OverlayToolbarProperty =
            BindableProperty.Create(nameof(OverlayToolbar), typeof(SfOverlayToolbar), typeof(SfToolbarItem), null);

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }

        public ImageSource? Icon { get => (ImageSource?)GetValue(IconProperty); set => SetValue(IconProperty, value); }

        public string ToolTipText { get => (string)GetValue(ToolTipTextProperty); set => SetValue(ToolTipTextProperty, value); }

        /// <summary>A name that identifies the item.</summary>
        public string Name { get; set; } = string.Empty;

        /// <summary>A custom view shown instead of the icon and text.</summary>
        public View? View { get => (View?)GetValue(ViewProperty); set => SetValue(ViewProperty, value); }

        public SfOverlayToolbar? OverlayToolbar { get => (SfOverlayToolbar?)GetValue(OverlayToolbarProperty); set => SetValue(OverlayToolbarProperty, value); }

        /// <summary>The view the toolbar made for the item: its default view or the wrapper of its custom view.</summary>
        internal View? DefaultView { get; set; }

        /// <summary>The view that shows the item among the more items.</summary>
        internal View? MoreItemView { get; set; }

        /// <summary>Lets go of the views the toolbar made for the item.</summary>
        internal void DisposeToolBarItem()
        {
            (DefaultView as DefaultToolbarItemView)?.Dispose();
            (DefaultView as CustomToolbarItemView)?.Dispose();
            DefaultView = null;
        }

        private static void OnAppearanceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (((SfToolbarItem)bindable).DefaultView is DefaultToolbarItemView view)
            {
                view.InvalidateMeasure();
                view.InvalidateDrawable();
            }
        }
    }

    /// <summary>A line between items.</summary>
    public class SeparatorToolbarItem : BaseToolbarItem
    {
        public static readonly BindableProperty StrokeProperty =
            BindableProperty.Create(nameof(Stroke), typeof(Color), typeof(SeparatorToolbarItem), Color.FromArgb("#CAC4D0"));

        public static readonly BindableProperty StrokeThicknessProperty =
            BindableProperty.Create(nameof(StrokeThickness), typeof(double), typeof(SeparatorToolbarItem), 1.0, propertyChanged: OnStrokeThicknessChanged);

        public Color Stroke { get => (Color)GetValue(StrokeProperty); set => SetValue(StrokeProperty, value); }

        public double StrokeThickness { get => (double)GetValue(StrokeThicknessProperty); set => SetValue(StrokeThicknessProperty, value); }

        internal SeparatorView? DefaultView { get; set; }

        private static void OnStrokeThicknessChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (((SeparatorToolbarItem)bindable).DefaultView is { } view)
                ToolbarHelper.UpdateSeparatorView(view, (double)newValue);
        }
    }

    public class ToolbarTextStyle
    {
        public Color TextColor { get; set; } = Colors.White;

        public double FontSize { get; set; } = 14;

        public string? FontFamily { get; set; }

        public FontAttributes FontAttributes { get; set; }

        public bool FontAutoScalingEnabled { get; set; } = true;
    }

    /// <summary>Where the item tooltips show and how they look.</summary>
    public class ToolbarToolTipSettings
    {
        public ToolbarRelativePosition ToolTipPosition { get; set; } = ToolbarRelativePosition.Auto;

        public Brush Background { get; set; } = Color.FromArgb("#1C1B1F");

        public ToolbarTextStyle TextStyle { get; set; } = new();
    }
}
