// Stand-in for Syncfusion.Maui.Core (not served here): busy indicator and text input layout as
// the app's XAML and code use them, built from MAUI's own ActivityIndicator, Label and layouts.
namespace Syncfusion.Maui.Core
{
    public enum AnimationType
    {
        Cupertino,
    }

    public enum BusyIndicatorTitlePlacement
    {
        Bottom,
        Top,
        None,
    }

    public enum ContainerType
    {
        Filled,
        Outlined,
        None,
    }

    /// <summary>Text settings of one of the text input layout's labels.</summary>
    public class LabelStyle : BindableObject
    {
        public Color TextColor { get; set; } = Colors.Black;

        public double FontSize { get; set; } = 12;

        public string FontFamily { get; set; } = string.Empty;

        public FontAttributes FontAttributes { get; set; }
    }

    /// <summary>An activity indicator with a title above or below it.</summary>
    public class SfBusyIndicator : ContentView
    {
        public static readonly BindableProperty IsRunningProperty = BindableProperty.Create(nameof(IsRunning), typeof(bool), typeof(SfBusyIndicator), false);
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(SfBusyIndicator), string.Empty);
        public static readonly BindableProperty TitlePlacementProperty = BindableProperty.Create(nameof(TitlePlacement), typeof(BusyIndicatorTitlePlacement), typeof(SfBusyIndicator), BusyIndicatorTitlePlacement.Bottom, propertyChanged: (b, o, n) => ((SfBusyIndicator)b).PlaceTitle());
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(SfBusyIndicator), Colors.Black);
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(double), typeof(SfBusyIndicator), 14.0);
        public static readonly BindableProperty IndicatorColorProperty = BindableProperty.Create(nameof(IndicatorColor), typeof(Color), typeof(SfBusyIndicator), Colors.Black);
        public static readonly BindableProperty SizeFactorProperty = BindableProperty.Create(nameof(SizeFactor), typeof(double), typeof(SfBusyIndicator), 0.5);
        public static readonly BindableProperty DurationFactorProperty = BindableProperty.Create(nameof(DurationFactor), typeof(double), typeof(SfBusyIndicator), 0.5);
        public static readonly BindableProperty AnimationTypeProperty = BindableProperty.Create(nameof(AnimationType), typeof(AnimationType), typeof(SfBusyIndicator), AnimationType.Cupertino);
        public static readonly BindableProperty OverlayFillProperty = BindableProperty.Create(nameof(OverlayFill), typeof(Brush), typeof(SfBusyIndicator), null, propertyChanged: (b, o, n) => ((SfBusyIndicator)b).Background = (Brush)n);

        private readonly ActivityIndicator indicator = new();
        private readonly Label title = new() { HorizontalTextAlignment = TextAlignment.Center };
        private readonly VerticalStackLayout stack = new() { VerticalOptions = LayoutOptions.Center };

        public SfBusyIndicator()
        {
            indicator.SetBinding(ActivityIndicator.IsRunningProperty, new Binding(nameof(IsRunning), source: this));
            indicator.SetBinding(ActivityIndicator.ColorProperty, new Binding(nameof(IndicatorColor), source: this));
            indicator.SetBinding(ScaleProperty, new Binding(nameof(SizeFactor), source: this, converter: new SizeFactorConverter()));
            title.SetBinding(Label.TextProperty, new Binding(nameof(Title), source: this));
            title.SetBinding(Label.TextColorProperty, new Binding(nameof(TextColor), source: this));
            title.SetBinding(Label.FontSizeProperty, new Binding(nameof(FontSize), source: this));
            PlaceTitle();
            Content = stack;
        }

        public bool IsRunning { get => (bool)GetValue(IsRunningProperty); set => SetValue(IsRunningProperty, value); }

        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }

        public BusyIndicatorTitlePlacement TitlePlacement { get => (BusyIndicatorTitlePlacement)GetValue(TitlePlacementProperty); set => SetValue(TitlePlacementProperty, value); }

        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }

        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }

        public Color IndicatorColor { get => (Color)GetValue(IndicatorColorProperty); set => SetValue(IndicatorColorProperty, value); }

        public double SizeFactor { get => (double)GetValue(SizeFactorProperty); set => SetValue(SizeFactorProperty, value); }

        /// <summary>Speed of the indicator's animation, which the platform's indicator runs.</summary>
        public double DurationFactor { get => (double)GetValue(DurationFactorProperty); set => SetValue(DurationFactorProperty, value); }

        public AnimationType AnimationType { get => (AnimationType)GetValue(AnimationTypeProperty); set => SetValue(AnimationTypeProperty, value); }

        public Brush OverlayFill { get => (Brush)GetValue(OverlayFillProperty); set => SetValue(OverlayFillProperty, value); }

        private void PlaceTitle()
        {
            stack.Clear();
            if (TitlePlacement == BusyIndicatorTitlePlacement.Top)
                stack.Add(title);
            stack.Add(indicator);
            if (TitlePlacement == BusyIndicatorTitlePlacement.Bottom)
                stack.Add(title);
        }

        // SizeFactor 0.5 is the indicator's own size.
        private sealed class SizeFactorConverter : IValueConverter
        {
            public object Convert(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture) => value is double factor && factor > 0 ? factor * 2 : 1.0;

            public object ConvertBack(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture) => throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Wraps an input view with a hint, a helper or error line and a container stroke; it moves
    /// between the Normal, Focused and Error visual states as its input gains focus or an error.
    /// </summary>
    [ContentProperty(nameof(Content))]
    public class SfTextInputLayout : ContentView
    {
        public static readonly BindableProperty HintProperty = BindableProperty.Create(nameof(Hint), typeof(string), typeof(SfTextInputLayout), string.Empty);
        public static readonly BindableProperty HelperTextProperty = BindableProperty.Create(nameof(HelperText), typeof(string), typeof(SfTextInputLayout), string.Empty);
        public static readonly BindableProperty ErrorTextProperty = BindableProperty.Create(nameof(ErrorText), typeof(string), typeof(SfTextInputLayout), string.Empty);
        public static readonly BindableProperty HasErrorProperty = BindableProperty.Create(nameof(HasError), typeof(bool), typeof(SfTextInputLayout), false, propertyChanged: (b, o, n) => ((SfTextInputLayout)b).UpdateState());
        public static readonly BindableProperty ShowHintProperty = BindableProperty.Create(nameof(ShowHint), typeof(bool), typeof(SfTextInputLayout), true);
        public static readonly BindableProperty ShowHelperTextProperty = BindableProperty.Create(nameof(ShowHelperText), typeof(bool), typeof(SfTextInputLayout), true);
        public static readonly BindableProperty ShowTrailingViewProperty = BindableProperty.Create(nameof(ShowTrailingView), typeof(bool), typeof(SfTextInputLayout), true);
        public static readonly BindableProperty ReserveSpaceForAssistiveLabelsProperty = BindableProperty.Create(nameof(ReserveSpaceForAssistiveLabels), typeof(bool), typeof(SfTextInputLayout), true);
        public static readonly BindableProperty EnablePasswordVisibilityToggleProperty = BindableProperty.Create(nameof(EnablePasswordVisibilityToggle), typeof(bool), typeof(SfTextInputLayout), false);
        public static readonly BindableProperty InputViewPaddingProperty = BindableProperty.Create(nameof(InputViewPadding), typeof(Thickness), typeof(SfTextInputLayout), new Thickness(-1));
        public static readonly BindableProperty ContainerTypeProperty = BindableProperty.Create(nameof(ContainerType), typeof(ContainerType), typeof(SfTextInputLayout), ContainerType.Filled);
        public static readonly BindableProperty ContainerBackgroundProperty = BindableProperty.Create(nameof(ContainerBackground), typeof(Brush), typeof(SfTextInputLayout), null);
        public static readonly BindableProperty StrokeProperty = BindableProperty.Create(nameof(Stroke), typeof(Color), typeof(SfTextInputLayout), Colors.Gray);
        public static readonly BindableProperty FocusedStrokeThicknessProperty = BindableProperty.Create(nameof(FocusedStrokeThickness), typeof(double), typeof(SfTextInputLayout), 2.0);
        public static readonly BindableProperty UnfocusedStrokeThicknessProperty = BindableProperty.Create(nameof(UnfocusedStrokeThickness), typeof(double), typeof(SfTextInputLayout), 1.0);
        public static readonly BindableProperty OutlineCornerRadiusProperty = BindableProperty.Create(nameof(OutlineCornerRadius), typeof(double), typeof(SfTextInputLayout), 4.0);
        public static readonly BindableProperty HintLabelStyleProperty = BindableProperty.Create(nameof(HintLabelStyle), typeof(LabelStyle), typeof(SfTextInputLayout), null);
        public static readonly BindableProperty HelperLabelStyleProperty = BindableProperty.Create(nameof(HelperLabelStyle), typeof(LabelStyle), typeof(SfTextInputLayout), null);
        public static readonly BindableProperty ErrorLabelStyleProperty = BindableProperty.Create(nameof(ErrorLabelStyle), typeof(LabelStyle), typeof(SfTextInputLayout), null);

        public string Hint { get => (string)GetValue(HintProperty); set => SetValue(HintProperty, value); }

        public string HelperText { get => (string)GetValue(HelperTextProperty); set => SetValue(HelperTextProperty, value); }

        public string ErrorText { get => (string)GetValue(ErrorTextProperty); set => SetValue(ErrorTextProperty, value); }

        public bool HasError { get => (bool)GetValue(HasErrorProperty); set => SetValue(HasErrorProperty, value); }

        public bool ShowHint { get => (bool)GetValue(ShowHintProperty); set => SetValue(ShowHintProperty, value); }

        public bool ShowHelperText { get => (bool)GetValue(ShowHelperTextProperty); set => SetValue(ShowHelperTextProperty, value); }

        public bool ShowTrailingView { get => (bool)GetValue(ShowTrailingViewProperty); set => SetValue(ShowTrailingViewProperty, value); }

        public bool ReserveSpaceForAssistiveLabels { get => (bool)GetValue(ReserveSpaceForAssistiveLabelsProperty); set => SetValue(ReserveSpaceForAssistiveLabelsProperty, value); }

        public bool EnablePasswordVisibilityToggle { get => (bool)GetValue(EnablePasswordVisibilityToggleProperty); set => SetValue(EnablePasswordVisibilityToggleProperty, value); }

        public Thickness InputViewPadding { get => (Thickness)GetValue(InputViewPaddingProperty); set => SetValue(InputViewPaddingProperty, value); }

        public ContainerType ContainerType { get => (ContainerType)GetValue(ContainerTypeProperty); set => SetValue(ContainerTypeProperty, value); }

        public Brush ContainerBackground { get => (Brush)GetValue(ContainerBackgroundProperty); set => SetValue(ContainerBackgroundProperty, value); }

        public Color Stroke { get => (Color)GetValue(StrokeProperty); set => SetValue(StrokeProperty, value); }

        public double FocusedStrokeThickness { get => (double)GetValue(FocusedStrokeThicknessProperty); set => SetValue(FocusedStrokeThicknessProperty, value); }

        public double UnfocusedStrokeThickness { get => (double)GetValue(UnfocusedStrokeThicknessProperty); set => SetValue(UnfocusedStrokeThicknessProperty, value); }

        public double OutlineCornerRadius { get => (double)GetValue(OutlineCornerRadiusProperty); set => SetValue(OutlineCornerRadiusProperty, value); }

        public LabelStyle HintLabelStyle { get => (LabelStyle)GetValue(HintLabelStyleProperty); set => SetValue(HintLabelStyleProperty, value); }

        public LabelStyle HelperLabelStyle { get => (LabelStyle)GetValue(HelperLabelStyleProperty); set => SetValue(HelperLabelStyleProperty, value); }

        public LabelStyle ErrorLabelStyle { get => (LabelStyle)GetValue(ErrorLabelStyleProperty); set => SetValue(ErrorLabelStyleProperty, value); }

        protected override void OnPropertyChanging(string? propertyName = null)
        {
            if (propertyName == ContentProperty.PropertyName && Content is { } old)
            {
                old.Focused -= OnInputFocusChanged;
                old.Unfocused -= OnInputFocusChanged;
            }
            base.OnPropertyChanging(propertyName);
        }

        protected override void OnPropertyChanged(string? propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == ContentProperty.PropertyName && Content is { } input)
            {
                input.Focused += OnInputFocusChanged;
                input.Unfocused += OnInputFocusChanged;
            }
        }

        private void OnInputFocusChanged(object? sender, FocusEventArgs e) => UpdateState();

        private void UpdateState() => VisualStateManager.GoToState(this, HasError ? "Error" : Content?.IsFocused == true ? "Focused" : "Normal");
    }
}

namespace Syncfusion.Maui.Core.Hosting
{
    public static class AppHostBuilderExtensions
    {
        /// <summary>
        /// Sets the app up for the Syncfusion controls. The stand-in's views are MAUI layouts and
        /// content views, which MAUI's own handlers already serve, so nothing more is registered.
        /// </summary>
        public static MauiAppBuilder ConfigureSyncfusionCore(this MauiAppBuilder builder) => builder;
    }
}
