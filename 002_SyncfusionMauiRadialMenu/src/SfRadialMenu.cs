using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Syncfusion.Maui.Themes;
using System.Collections.Generic;
using Syncfusion.Maui.Core;
using System.Threading.Tasks;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace Syncfusion.Maui.RadialMenu
{
    /// <summary>
    /// Represents the control used for SfRadialMenu.
    /// </summary>
    public class SfRadialMenu : SfView, IParentThemeElement
    {
        #region Bindable Properties

        /// <summary>
        /// Identifies the <see cref="CenterButtonText"/> dependency property.
        /// </summary>
        public static readonly BindableProperty CenterButtonTextProperty =
            BindableProperty.Create(nameof(CenterButtonText), typeof(string), typeof(SfRadialMenu), "RadialMenu", BindingMode.Default, null, OnTextStylePropertyChanged);

        /// <summary>
        /// Identifies the <see cref="CenterButtonBackText"/> dependency property.
        /// </summary>
        public static readonly BindableProperty CenterButtonBackTextProperty =
            BindableProperty.Create(nameof(CenterButtonBackText), typeof(string), typeof(SfRadialMenu), "Sub Menu", BindingMode.Default, null, OnTextStylePropertyChanged);

        /// <summary>
        /// Identifies the <see cref="CenterButtonTextColor"/> dependency property.
        /// </summary>
        public static readonly BindableProperty CenterButtonTextColorProperty =
            BindableProperty.Create(nameof(CenterButtonTextColor), typeof(Color), typeof(SfRadialMenu), Color.FromArgb("#1C1B1F"), BindingMode.Default, null, OnTextStylePropertyChanged);

        /// <summary>
        /// Identifies the <see cref="CenterButtonBackTextColor"/> dependency property.
        /// </summary>
        public static readonly BindableProperty CenterButtonBackTextColorProperty =
            BindableProperty.Create(nameof(CenterButtonBackTextColor), typeof(Color), typeof(SfRadialMenu), Color.FromArgb("#1C1B1F"), BindingMode.Default, null, OnTextStylePropertyChanged);

        /// <summary>
        /// Identifies the <see cref="CenterButtonFontFamily"/> dependency property.
        /// </summary>
        public static readonly BindableProperty CenterButtonFontFamilyProperty =
            BindableProperty.Create(nameof(CenterButtonFontFamily), typeof(string), typeof(SfRadialMenu), default(string), BindingMode.Default, null, OnTextStylePropertyChanged);

        /// <summary>
        /// Identifies the <see cref="CenterButtonBackFontFamily"/> dependency property.
        /// </summary>
        public static readonly BindableProperty CenterButtonBackFontFamilyProperty =
            BindableProperty.Create(nameof(CenterButtonBackFontFamily), typeof(string), typeof(SfRadialMenu), default(string), BindingMode.Default, null, OnTextStylePropertyChanged);

        /// <summary>
        /// Identifies the <see cref="CenterButtonFontSize"/> dependency property.
        /// </summary>
        public static readonly BindableProperty CenterButtonFontSizeProperty =
            BindableProperty.Create(nameof(CenterButtonFontSize), typeof(double), typeof(SfRadialMenu), 14.0, BindingMode.Default, null, OnTextStylePropertyChanged);

        /// <summary>
        /// Identifies the <see cref="CenterButtonBackFontSize"/> dependency property.
        /// </summary>
        public static readonly BindableProperty CenterButtonBackFontSizeProperty =
            BindableProperty.Create(nameof(CenterButtonBackFontSize), typeof(double), typeof(SfRadialMenu), 14.0, BindingMode.Default, null, OnTextStylePropertyChanged);

        /// <summary>
        /// Identifies the <see cref="CenterButtonFontAttributes"/> dependency property.
        /// </summary>
        public static readonly BindableProperty CenterButtonFontAttributesProperty =
            BindableProperty.Create(nameof(CenterButtonFontAttributes), typeof(FontAttributes), typeof(SfRadialMenu), FontAttributes.None, BindingMode.Default, null, OnTextStylePropertyChanged);

        /// <summary>
        /// Identifies the <see cref="CenterButtonBackFontAttributes"/> dependency property.
        /// </summary>
        public static readonly BindableProperty CenterButtonBackFontAttributesProperty =
            BindableProperty.Create(nameof(CenterButtonBackFontAttributes), typeof(FontAttributes), typeof(SfRadialMenu), FontAttributes.None, BindingMode.Default, null, OnTextStylePropertyChanged);

        /// <summary>
        /// Identifies the <see cref="CenterButtonFontAutoScalingEnabled"/> dependency property.
        /// </summary>
        public static readonly BindableProperty CenterButtonFontAutoScalingEnabledProperty =
            BindableProperty.Create(nameof(CenterButtonFontAutoScalingEnabled), typeof(bool), typeof(SfRadialMenu), false, BindingMode.OneWay, null, OnTextStylePropertyChanged);

        /// <summary>
        /// Identifies the <see cref="CenterButtonBackgroundColor"/> dependency property.
        /// </summary>
        public static readonly BindableProperty CenterButtonBackgroundColorProperty =
            BindableProperty.Create(nameof(CenterButtonBackgroundColor), typeof(Color), typeof(SfRadialMenu), Color.FromArgb("#FFFBFE"), BindingMode.Default, null, OnCenterButtonBackgroundColorChanged);

        /// <summary>
        /// Identifies the <see cref="CenterButtonView"/> dependency property.
        /// </summary>
        public static readonly BindableProperty CenterButtonViewProperty =
            BindableProperty.Create(nameof(CenterButtonView), typeof(View), typeof(SfRadialMenu), default(View), BindingMode.Default, null, OnCenterButtonViewChanged);

        /// <summary>
        /// Identifies the <see cref="CenterButtonBackView"/> dependency property.
        /// </summary>
        public static readonly BindableProperty CenterButtonBackViewProperty =
            BindableProperty.Create(nameof(CenterButtonBackView), typeof(View), typeof(SfRadialMenu), default(View), BindingMode.Default, null, OnCenterButtonBackViewChanged);

        /// <summary>
        /// Identifies the <see cref="CenterButtonRadius"/> dependency property.
        /// </summary>
        public static readonly BindableProperty CenterButtonRadiusProperty =
            BindableProperty.Create(nameof(CenterButtonRadius), typeof(double), typeof(SfRadialMenu), (double)28, BindingMode.Default, null, OnCenterButtonRadiusPropertyChanged);

        /// <summary>
        /// Identifies the <see cref="EnableCenterButtonAnimation"/> dependency property.
        /// </summary>
        public static readonly BindableProperty EnableCenterButtonAnimationProperty =
            BindableProperty.Create(nameof(EnableCenterButtonAnimation), typeof(bool), typeof(SfRadialMenu), true);

        /// <summary>
        /// Identifies the <see cref="DisplayMemberPath"/> dependency property.
        /// </summary>
        public static readonly BindableProperty DisplayMemberPathProperty =
            BindableProperty.Create(nameof(DisplayMemberPath), typeof(string), typeof(SfRadialMenu), string.Empty, BindingMode.Default, null, OnDisplayMemberPathChanged);

        /// <summary>
        /// Identifies the <see cref="ItemsSource"/> dependency property.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable<object>), typeof(SfRadialMenu), default(IEnumerable<object>), BindingMode.Default, null, OnItemsSourcePropertyChanged);

        /// <summary>
        /// Identifies the <see cref="StartAngle"/> dependency property.
        /// </summary>
        public static readonly BindableProperty StartAngleProperty =
            BindableProperty.Create(nameof(StartAngle), typeof(double), typeof(SfRadialMenu), (double)0, BindingMode.Default, null, OnStartAnglePropertyChanged);

        /// <summary>
        /// Identifies the <see cref="RimRadius"/> dependency property.
        /// </summary>
        public static readonly BindableProperty RimRadiusProperty =
            BindableProperty.Create(nameof(RimRadius), typeof(double), typeof(SfRadialMenu), (double)300, BindingMode.Default, null, OnRimRadiusPropertyChanged);

        /// <summary>
        /// Identifies the <see cref="SelectionColor"/> dependency property.
        /// </summary>
        public static readonly BindableProperty SelectionColorProperty =
            BindableProperty.Create(nameof(SelectionColor), typeof(Color), typeof(SfRadialMenu), Color.FromArgb("#EADDFF"), BindingMode.Default, null, OnSelectionColorPropertyChanged);

        /// <summary>
        /// Identifies the <see cref="RimColor"/> dependency property.
        /// </summary>
        public static readonly BindableProperty RimColorProperty =
            BindableProperty.Create(nameof(RimColor), typeof(Color), typeof(SfRadialMenu), Color.FromArgb("#F3EDF7"), BindingMode.Default, null, OnRimColorPropertyChanged);

        /// <summary>
        /// Identifies the <see cref="SeparatorColor"/> dependency property.
        /// </summary>
        public static readonly BindableProperty SeparatorColorProperty =
            BindableProperty.Create(nameof(SeparatorColor), typeof(Color), typeof(SfRadialMenu), Colors.White, BindingMode.Default, null, OnSeparatorColorPropertyChanged);

        /// <summary>
        /// Identifies the <see cref="SeparatorThickness"/> dependency property.
        /// </summary>
        public static readonly BindableProperty SeparatorThicknessProperty =
            BindableProperty.Create(nameof(SeparatorThickness), typeof(double), typeof(SfRadialMenu), (double)2, BindingMode.Default, null, OnSeparatorThicknessPropertyChanged);

        /// <summary>
        /// Identifies the <see cref="Items"/> dependency property.
        /// </summary>
        public static readonly BindableProperty ItemsProperty =
            BindableProperty.Create(nameof(Items), typeof(RadialMenuItemsCollection), typeof(SfRadialMenu), default(RadialMenuItemsCollection), BindingMode.Default, null, OnItemsPropertyChanged);

        /// <summary>
        /// Identifies the <see cref="CenterButtonSize"/> dependency property.
        /// </summary>
        public static readonly BindableProperty CenterButtonSizeProperty =
            BindableProperty.Create(nameof(CenterButtonSize), typeof(double), typeof(SfRadialMenu), 56.0, BindingMode.Default, null, OnCenterButtonSizePropertyChanged);

        /// <summary>
        /// Identifies the <see cref="CenterButtonStroke"/> dependency property.
        /// </summary>
        public static readonly BindableProperty CenterButtonStrokeProperty =
            BindableProperty.Create(nameof(CenterButtonStroke), typeof(Brush), typeof(SfRadialMenu), new SolidColorBrush() { Color = Color.FromArgb("#6750A4") }, BindingMode.Default, null, OnStrokeColorPropertyChanged);

        /// <summary>
        /// Identifies the <see cref="CenterButtonStrokeThickness"/> dependency property.
        /// </summary>
        public static readonly BindableProperty CenterButtonStrokeThicknessProperty =
            BindableProperty.Create(nameof(CenterButtonStrokeThickness), typeof(double), typeof(SfRadialMenu), (double)2, BindingMode.Default, null, OnStrokeThicknessPropertyChanged);

        /// <summary>
        /// Identifies the <see cref="CenterButtonPlacement"/> dependency property.
        /// </summary>
        internal static readonly BindableProperty CenterButtonPlacementProperty =
            BindableProperty.Create(nameof(CenterButtonPlacement), typeof(CenterButtonPlacement), typeof(SfRadialMenu), CenterButtonPlacement.Center, BindingMode.Default, null, OnCenterButtonPlacementChanged);

        /// <summary>
        /// Identifies the <see cref="Point"/> dependency property.
        /// </summary>
        public static readonly BindableProperty PointProperty =
            BindableProperty.Create(nameof(Point), typeof(Point), typeof(SfRadialMenu), Point.Zero, BindingMode.Default, null, OnPointPropertyChanged);

        /// <summary>
        /// Identifies the <see cref="IsDragEnabled"/> dependency property.
        /// </summary>
        public static readonly BindableProperty IsDragEnabledProperty =
            BindableProperty.Create(nameof(IsDragEnabled), typeof(bool), typeof(SfRadialMenu), true, BindingMode.Default, null, OnDragEnabledPropertyChanged);

        /// <summary>
        /// Identifies the <see cref="IsOpen"/> dependency property.
        /// </summary>
        public static readonly BindableProperty IsOpenProperty =
            BindableProperty.Create(nameof(IsOpen), typeof(bool), typeof(SfRadialMenu), false, BindingMode.TwoWay, null, OnIsOpenPropertyChanged);

        /// <summary>
        /// Identifies the <see cref="VisibleSegmentsCount"/> dependency property.
        /// </summary>
        public static readonly BindableProperty VisibleSegmentsCountProperty =
            BindableProperty.Create(nameof(VisibleSegmentsCount), typeof(int), typeof(SfRadialMenu), 10, BindingMode.Default, null, OnVisibleSegmentsPropertyChanged);

        /// <summary>
        /// Identifies the <see cref="LayoutType"/> dependency property.
        /// </summary>
        public static readonly BindableProperty LayoutTypeProperty =
            BindableProperty.Create(nameof(LayoutType), typeof(LayoutType), typeof(SfRadialMenu), LayoutType.Default, BindingMode.Default, null, OnLayoutPropertyChanged);

        /// <summary>
        /// Identifies the <see cref="ItemTemplate"/> dependency property.
        /// </summary>
        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(SfRadialMenu), default(DataTemplate), BindingMode.Default, null, OnItemTemplatePropertyChanged);

        /// <summary>
        /// Identifies the <see cref="ItemHeight"/> dependency property.
        /// </summary>
        public static readonly BindableProperty ItemHeightProperty =
            BindableProperty.Create(nameof(ItemHeight), typeof(double), typeof(SfRadialMenu), (double)40, BindingMode.Default, null, OnItemHeightPropertyChanged);

        /// <summary>
        /// Identifies the <see cref="ItemWidth"/> dependency property.
        /// </summary>
        public static readonly BindableProperty ItemWidthProperty =
                    BindableProperty.Create(nameof(ItemWidth), typeof(double), typeof(SfRadialMenu), (double)40, BindingMode.Default, null, OnItemWidthPropertyChanged);

        /// <summary>
        /// Identifies the <see cref="AnimationDuration"/> dependency property.
        /// </summary>
        public static readonly BindableProperty AnimationDurationProperty =
                    BindableProperty.Create(nameof(AnimationDuration), typeof(int), typeof(SfRadialMenu), 200, BindingMode.Default, null, OnAnimationDurationPropertyChanged);

        /// <summary>
        /// Identifies the <see cref="EnableRotation"/> dependency property.
        /// </summary>
        public static readonly BindableProperty EnableRotationProperty =
                    BindableProperty.Create(nameof(EnableRotation), typeof(bool), typeof(SfRadialMenu), true);

        /// <summary>
        /// Identifies the <see cref="EndAngle"/> dependency property.
        /// </summary>
        internal static readonly BindableProperty EndAngleProperty =
                    BindableProperty.Create(nameof(EndAngle), typeof(double), typeof(SfRadialMenu), (double)360, BindingMode.Default, null, null);

        /// <summary>
        /// Identifies the <see cref="ImageMemberPath"/> dependency property.
        /// </summary>
        public static readonly BindableProperty ImageMemberPathProperty =
                    BindableProperty.Create(nameof(ImageMemberPath), typeof(string), typeof(SfRadialMenu), string.Empty, BindingMode.Default, null, null);

        /// <summary>
        /// Identifies the <see cref="IsEnabled"/> dependency property.
        /// </summary>
        public static readonly BindableProperty IsEnabledProperty =
                    BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(SfRadialMenu), true, BindingMode.Default, null, OnIsEnabledPropertyChanged);

        /// <summary>
        /// Identifies the <see cref="EnableLiquidGlassEffect"/> dependency property.
        /// </summary>
        public static readonly BindableProperty EnableLiquidGlassEffectProperty =
            BindableProperty.Create(nameof(EnableLiquidGlassEffect), typeof(bool), typeof(SfRadialMenu), false, BindingMode.OneWay, null, OnEnableLiquidGlassEffectChanged);

        #endregion Bindable Properties

        #region Private Fields

        private Size roundViewSize;
        internal RectF actualRoundRect;
        internal Rect actualRearViewRect;
        internal RearView circularRearView = null;
        private RoundButtonView centerButtonView = null;
        private const double defaultCenterButtonStrokeThickness = 2;
        private const int defaultAnimationDuration = 200;
        internal bool isDragged;
        private Point dragBeginPoint;
        private double positionX = 0;
        private double positionY = 0;
        private double animateCircle;
        const int resultByTwo = 2;

        /// <summary>
        /// A collection that holds radial menu items
        /// </summary>
        internal ObservableCollection<SfRadialMenuItem> RadialMenuItems = null;

        internal bool isBackCancelled;

        internal bool isOpen;

        #endregion Private Fields

        #region Constructor

        public SfRadialMenu()
        {
            // The license is checked and theme resources are loaded before the child views are
            // created.
            LicenseHelper.ValidateLicense(this, false, Syncfusion.Licensing.Platform.MAUI, "");
            ThemeElement.InitializeThemeResources(this, "SfRadialMenuTheme");
            InitializeMenuElements();
        }

        #endregion Constructor

        #region Events

        /// <summary>
        /// Occurs when the center button is dragged.
        /// </summary>
        public event EventHandler<DragBeginEventArgs> DragBegin;

        /// <summary>
        /// Occurs after the dragging of center button is ended.
        /// </summary>
        public event EventHandler<DragEndEventArgs> DragEnd;

        /// <summary>
        /// Occurs when the radial menu is opened.
        /// </summary>
        public event EventHandler<OpeningEventArgs> Opening;

        /// <summary>
        /// Occurs after the radial menu is opened.
        /// </summary>
        public event EventHandler<OpenedEventArgs> Opened;

        /// <summary>
        /// Occurs when the radial menu item is navigated.
        /// </summary>
        public event EventHandler<NavigatedEventArgs> Navigated;

        /// <summary>
        /// Occurs when the radial menu item is navigating.
        /// </summary>
        public event EventHandler<NavigatingEventArgs> Navigating;

        /// <summary>
        /// Occurs when the center back button is tapped.
        /// </summary>
        public event EventHandler<CenterButtonBackTappedEventArgs> CenterButtonBackTapped;

        /// <summary>
        /// Occurs when the radial menu is closed.
        /// </summary>
        public event EventHandler<ClosingEventArgs> Closing;

        /// <summary>
        /// Occurs after the radial menu is closed.
        /// </summary>
        public event EventHandler<ClosedEventArgs> Closed;

        internal void OnDragBegin()
        {
            // The drag start is the current button position, not the touch location. DragEnd
            // reports it as OldValue.
            dragBeginPoint = new Point(positionX, positionY);
            var DragBeginArgs = new DragBeginEventArgs() { Position = dragBeginPoint, Handled = false };

            // Triggers the dragBegin event.
            DragBegin?.Invoke(this, DragBeginArgs);
            // Setting Handled in DragBegin cancels the drag, because isDragged stays false.
            isDragged = !DragBeginArgs.Handled;
        }

        internal void OnDragEnd()
        {
            var DragEndArgs = new DragEndEventArgs() { OldValue = dragBeginPoint, NewValue = new Point(positionX, positionY), Handled = false };

            // Triggers the dragEnd event.
            DragEnd?.Invoke(this, DragEndArgs);
            // A handled DragEnd clears isDragged, and the button then snaps back to the start
            // point. An unhandled one keeps isDragged true, so the dropped position remains.
            isDragged = !DragEndArgs.Handled;
            if (!isDragged)
            {
                SetCenterButtonViewPosition();
            }
        }

        #endregion Events

        #region Overrides

        /// <inheritdoc/>
        protected override Size MeasureContent(double widthConstraint, double heightConstraint)
        {
            // An infinite constraint falls back to the minimum request, 300 by default, so the
            // control always has a finite size.
            var constrainedWidth = double.IsInfinity(widthConstraint) ? MinimumWidthRequest : widthConstraint;
            var constrainedHeight = double.IsInfinity(heightConstraint) ? MinimumHeightRequest : heightConstraint;

            foreach (var child in Children)
            {
                if (child is RoundButtonView)
                {
                    // The center button is always measured at CenterButtonSize in both directions,
                    // whatever constraint the control receives.
                    roundViewSize = child.Measure(CenterButtonSize, CenterButtonSize);
                }
                else if (child is RearView)
                {
                    child.Measure(constrainedWidth, constrainedHeight);
                }
            }
            return new Size(constrainedWidth, constrainedHeight);
        }

        /// <inheritdoc/>
        protected override Size ArrangeContent(Rect bounds)
        {
            foreach (var view in Children)
            {
                // Both rectangles are computed before either is applied, because the rear view is
                // placed relative to the button's rectangle.
                actualRoundRect = GetRoundButtonRect(roundViewSize, bounds);
                actualRearViewRect = GetRearViewRect(bounds);
                if (view is RoundButtonView)
                {
                    AbsoluteLayout.SetLayoutBounds(view, actualRoundRect);
                }
                if (view is RearView)
                {
                    AbsoluteLayout.SetLayoutBounds(view, actualRearViewRect);
                }
            }
            return base.ArrangeContent(bounds);
        }

        #endregion Overrides

        #region Public Properties
        /// <summary>
        /// Gets or sets a value that indicates the menu item's text for center button.
        /// This property is used for the center button text which is to be shown for the `Center` button placement.
        /// </summary>
        public string CenterButtonText
        {
            get { return (string)GetValue(CenterButtonTextProperty); }
            set { SetValue(CenterButtonTextProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value that indicates the text of the center button in the rear view.
        /// This property is used for the center button text which is to be shown for the `Rear` button placement.
        /// This property will be `Sub Menu` by default.
        /// </summary>
        public string CenterButtonBackText
        {
            get { return (string)GetValue(CenterButtonBackTextProperty); }
            set { SetValue(CenterButtonBackTextProperty, value); }
        }

        /// <summary>
        /// Gets or sets the center button text color.
        /// </summary>
        public Color CenterButtonTextColor
        {
            get { return (Color)GetValue(CenterButtonTextColorProperty); }
            set { SetValue(CenterButtonTextColorProperty, value); }
        }

        /// <summary>
        /// Gets or sets the center button text color in the rear view.
        /// </summary>
        public Color CenterButtonBackTextColor
        {
            get { return (Color)GetValue(CenterButtonBackTextColorProperty); }
            set { SetValue(CenterButtonBackTextColorProperty, value); }
        }

        /// <summary>
        /// Gets or sets the font attributes of the center button text view.
        /// </summary>
        public FontAttributes CenterButtonFontAttributes
        {
            get { return (FontAttributes)GetValue(CenterButtonFontAttributesProperty); }
            set { SetValue(CenterButtonFontAttributesProperty, value); }
        }

        /// <summary>
        /// Gets or sets the font attributes of the center button text in rear view.
        /// </summary>
        public FontAttributes CenterButtonBackFontAttributes
        {
            get { return (FontAttributes)GetValue(CenterButtonBackFontAttributesProperty); }
            set { SetValue(CenterButtonBackFontAttributesProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to automatically increase or decrease the center button font based on user settings.
        /// </summary>
        public bool CenterButtonFontAutoScalingEnabled
        {
            get { return (bool)GetValue(CenterButtonFontAutoScalingEnabledProperty); }
            set { SetValue(CenterButtonFontAutoScalingEnabledProperty, value); }
        }

        /// <summary>
        /// Gets or sets the font family of the center button text in rear view.
        /// </summary>
        public string CenterButtonBackFontFamily
        {
            get { return (string)GetValue(CenterButtonBackFontFamilyProperty); }
            set { SetValue(CenterButtonBackFontFamilyProperty, value); }
        }

        /// <summary>
        /// Gets or sets the font family of the center button text view.
        /// </summary>
        public string CenterButtonFontFamily
        {
            get { return (string)GetValue(CenterButtonFontFamilyProperty); }
            set { SetValue(CenterButtonFontFamilyProperty, value); }
        }

        /// <summary>
        /// Gets or sets the font size of the center button text in rear view.
        /// The default value is 14.
        /// </summary>
        [System.ComponentModel.TypeConverter(typeof(FontSizeConverter))]
        public double CenterButtonBackFontSize
        {
            get { return (double)GetValue(CenterButtonBackFontSizeProperty); }
            set { SetValue(CenterButtonBackFontSizeProperty, value); }
        }

        /// <summary>
        /// Gets or sets the font size of the center button text view.
        /// The default value is 14.
        /// </summary>
        [System.ComponentModel.TypeConverter(typeof(FontSizeConverter))]
        public double CenterButtonFontSize
        {
            get { return (double)GetValue(CenterButtonFontSizeProperty); }
            set { SetValue(CenterButtonFontSizeProperty, value); }
        }

        /// <summary>
        /// Gets or sets the diameter of the center button.
        /// </summary>
        public double CenterButtonSize
        {
            get { return (double)GetValue(CenterButtonSizeProperty); }
            set { SetValue(CenterButtonSizeProperty, value); }
        }

        /// <summary>
        /// Gets or sets the brush used to paint the border of a center button shape.
        /// </summary>
        public Brush CenterButtonStroke
        {
            get { return (Brush)GetValue(CenterButtonStrokeProperty); }
            set { SetValue(CenterButtonStrokeProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value that specifies the thickness of the radial menu center button's border.
        /// </summary>
        /// <value>A Double value that specifies the thickness of the menu button's border. The default value is 2.</value>
        public double CenterButtonStrokeThickness
        {
            get { return (double)GetValue(CenterButtonStrokeThicknessProperty); }
            set { SetValue(CenterButtonStrokeThicknessProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value that used to set color to the center button of the radial menu.
        /// </summary>
        /// <value>The default value is #FFFBFE.</value>
        public Color CenterButtonBackgroundColor
        {
            get { return (Color)GetValue(CenterButtonBackgroundColorProperty); }
            set { SetValue(CenterButtonBackgroundColorProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value that specifies whether animation should be applied to the center button when opening or closing the radial menu.
        /// </summary>
        /// <value>The default value is <c>true</c>.</value>
        public bool EnableCenterButtonAnimation
        {
            get { return (bool)GetValue(EnableCenterButtonAnimationProperty); }
            set { SetValue(EnableCenterButtonAnimationProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value that defines the height of the radial menu item.
        /// </summary>
        /// <value>The default value is 40.</value>
        public double ItemHeight
        {
            get { return (double)GetValue(ItemHeightProperty); }
            set { SetValue(ItemHeightProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value that defines the width of the radial menu item.
        /// </summary>
        /// <value>The default value is 40.</value>
        public double ItemWidth
        {
            get { return (double)GetValue(ItemWidthProperty); }
            set { SetValue(ItemWidthProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value that allows you to set a custom text view to the center button.
        /// </summary>
        /// <value>The default value is null.</value>
        /// <remarks>
        /// <para><b>Note:</b> The <see cref="CenterButtonView"/> property accepts a <see cref="View"/> control as its content.</para>
        /// </remarks>
        public View CenterButtonView
        {
            get
            {
                return (View)GetValue(CenterButtonViewProperty);
            }

            set
            {
                SetValue(CenterButtonViewProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a value that defines a radius of the rounded center button.
        /// </summary>
        /// <value>The default value is 28.</value>
        public double CenterButtonRadius
        {
            get { return (double)GetValue(CenterButtonRadiusProperty); }
            set { SetValue(CenterButtonRadiusProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value that defines the collection of custom radial menu items to be displayed in the radial menu.
        /// </summary>
        /// <value>The default value is null.</value>
        /// <remarks>
        /// <para><b> Note: </b> Ensure that the data source for the ItemsSource property is an IEnumerable or ObservableCollection to you get the optimal performance.</para>
        /// </remarks>
        public IEnumerable<object> ItemsSource
        {
            get { return (IEnumerable<object>)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value that defines the position, in degrees, where the first menu item will appear when the radial menu is opened.
        /// </summary>
        /// <value>The default value is 0.</value>
        /// <remarks><b>Note</b>: The final position of menu item depends on the value defined in <see cref="LayoutType"/> property.</remarks>
        public double StartAngle
        {
            get { return (double)GetValue(StartAngleProperty); }
            set { SetValue(StartAngleProperty, value); }
        }

        internal double EndAngle
        {
            get { return (double)GetValue(EndAngleProperty); }
            set { SetValue(EndAngleProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value that defines whether to rotate the radial menu items until the last item is aligned.
        /// </summary>
        /// <value>The default value is <c>true</c>.</value>
        public bool EnableRotation
        {
            get { return (bool)GetValue(EnableRotationProperty); }
            set { SetValue(EnableRotationProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value that defines whether to enable the liquid glass effect on the radial menu, creating a smooth, translucent animated blur that adds a polished floating appearance over the selection.
        /// </summary>
        /// <value>The default value is <c>false</c>.</value>
        public bool EnableLiquidGlassEffect
        {
            get { return (bool)GetValue(EnableLiquidGlassEffectProperty); }
            set { SetValue(EnableLiquidGlassEffectProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value of the color of selection indicator pie.
        /// </summary>
        /// <value>The default value is #EADDFF.</value>
        public Color SelectionColor
        {
            get { return (Color)GetValue(SelectionColorProperty); }
            set { SetValue(SelectionColorProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value the color of the rim.
        /// </summary>
        /// <value>The default value is #F3EDF7.</value>
        public Color RimColor
        {
            get { return (Color)GetValue(RimColorProperty); }
            set { SetValue(RimColorProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value the color of the separator between the radial menu items.
        /// </summary>
        /// <value>The default value is #FFFFFF.</value>
        public Color SeparatorColor
        {
            get { return (Color)GetValue(SeparatorColorProperty); }
            set { SetValue(SeparatorColorProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value that defines the thickness, in pixels, of the separator line between the radial menu items.
        /// </summary>
        /// <value>The default value is 2.</value>
        public double SeparatorThickness
        {
            get { return (double)GetValue(SeparatorThicknessProperty); }
            set { SetValue(SeparatorThicknessProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value that defines the rim radius.
        /// </summary>
        /// <value>The defaultvalue is 300.</value>
        public double RimRadius
        {
            get { return (double)GetValue(RimRadiusProperty); }
            set { SetValue(RimRadiusProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value that allows you to define a custom data template to customize the appearance of the radial menu items and association with radial menu item.
        /// </summary>
        /// <value>The default value is <b>null</b>.</value>
        /// <remarks> <b>Note:</b> This property is applicable when binding a collection of an object to the <see cref="ItemsSource"/> property.</remarks>
        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value that defines path for the text of radial menu item which is binded from the <see cref="ItemsSource"/>.
        /// </summary>
        /// <value>The default value is <b>string.Empty</b>.</value>
        /// <remarks><b>Note</b>: This property is to be set when the collection binded to the <see cref="ItemsSource"/> is of different type.</remarks>
        public string DisplayMemberPath
        {
            get { return (string)GetValue(DisplayMemberPathProperty); }
            set { SetValue(DisplayMemberPathProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value that defines path for the image of radial menu item which is binded from the <see cref="ItemsSource"/>.
        /// </summary>
        /// <value>The default value is <b>string.Empty</b>.</value>
        /// <remarks>
        /// <b>Note</b>: This property is to be set when the collection binded to the <see cref="ItemsSource"/> is of different type.
        /// The image source is to be defined as absolute path or relative path.
        /// </remarks>
        internal string ImageMemberPath
        {
            get { return (string)GetValue(ImageMemberPathProperty); }
            set { SetValue(ImageMemberPathProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value of the collection of radial menu items which are used to associate with radial menu item.
        /// </summary>
        /// <value>The default value is <c>null</c>.</value>
        /// <remarks>
        /// <b>Note</b>: Using this property only you can add radial menu items as child of <see cref="SfRadialMenu"/>
        /// and also initializing collection and adding radial menu item can be done in both ways in XAML & Code behind.
        /// </remarks>
        public RadialMenuItemsCollection Items
        {
            get { return (RadialMenuItemsCollection)GetValue(ItemsProperty); }
            set { SetValue(ItemsProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value that defines the placement of the center button.
        /// </summary>
        /// <value>The default value is <see cref="Syncfusion.Maui.RadialMenu.CenterButtonPlacement.Center"/>.</value>
        internal CenterButtonPlacement CenterButtonPlacement
        {
            get { return (CenterButtonPlacement)GetValue(CenterButtonPlacementProperty); }
            set { SetValue(CenterButtonPlacementProperty, value); }
        }

        /// <summary>
        /// Gets or sets the coordinates of the center button.
        /// </summary>
        /// <value>The default value is <c>Point.Zero</c>.</value>
        /// <example>
        /// <code lang="xaml">
        /// <![CDATA[
        ///<!-- Simple documentation example for Point property -->
        ///<radialMenu:SfRadialMenu Point="{Binding Point}"/>
        /// ]]>
        /// </code>
        /// </example>
        public Point Point
        {
            get { return (Point)GetValue(PointProperty); }
            set { SetValue(PointProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value that indicates whether the center button is draggable.
        /// </summary>
        /// <value>The default value is <c>true</c>.</value>
        public bool IsDragEnabled
        {
            get { return (bool)GetValue(IsDragEnabledProperty); }
            set { SetValue(IsDragEnabledProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value that indicates whether the radial menu should be opened during initialization.
        /// </summary>
        /// <value>The default value is <c>false</c>.</value>
        /// <example> <code lang="xaml">
        /// <![CDATA[
        ///<!-- Simple documentation example for IsOpen property -->
        ///<radialMenu:SfRadialMenu IsOpen="True"/>
        /// ]]>
        /// </code>
        /// </example>
        public bool IsOpen
        {
            get { return (bool)GetValue(IsOpenProperty); }
            set { SetValue(IsOpenProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value that indicates whether the user can interact with it.
        /// </summary>
        /// <value>The default value is <c>true</c>.</value>
        public new bool IsEnabled
        {
            get { return (bool)GetValue(IsEnabledProperty); }
            set { SetValue(IsEnabledProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value that allows you to set a custom back view to the center button.
        /// </summary>
        /// <value>The default value is null.</value>
        /// <remarks>
        /// <para><b>Note:</b> The <see cref="CenterButtonBackView"/> property accepts a <see cref="View"/> control as its content.</para>
        /// </remarks>
        public View CenterButtonBackView
        {
            get
            {
                return (View)GetValue(CenterButtonBackViewProperty);
            }

            set
            {
                SetValue(CenterButtonBackViewProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a value that specifies the duration of the animation.
        /// </summary>
        /// <value>The default value is 200.</value>
        public int AnimationDuration
        {
            get { return (int)GetValue(AnimationDurationProperty); }
            set { SetValue(AnimationDurationProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value that defines the number of radial menu items to be visible.
        /// </summary>
        /// <value>The default value is 10.</value>
        public int VisibleSegmentsCount
        {
            get { return (int)GetValue(VisibleSegmentsCountProperty); }
            set { SetValue(VisibleSegmentsCountProperty, value); }
        }

        /// <summary>
        /// Gets or sets the layout type of the radial menu.
        /// </summary>
        /// <value>The default value is <see cref="Syncfusion.Maui.RadialMenu.LayoutType.Default"/>.</value>
        public LayoutType LayoutType
        {
            get { return (LayoutType)GetValue(LayoutTypeProperty); }
            set { SetValue(LayoutTypeProperty, value); }
        }

        #endregion Public Properties

        #region Property Changed Methods

        private static void OnTextStylePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            SfRadialMenu? radialMenu = bindable as SfRadialMenu;
            if (radialMenu != null)
            {
                // Font sizes of zero or less are reset to the default of 14. That assignment
                // re-enters this handler once with valid values.
                if (radialMenu.CenterButtonFontSize <= 0.0)
                {
                    radialMenu.CenterButtonFontSize = 14;
                }
                
                if (radialMenu.CenterButtonBackFontSize <= 0.0)
                {
                    radialMenu.CenterButtonBackFontSize = 14;
                }

                radialMenu.CenterButtonInvalidate();
            }
        }

        private static void OnCenterButtonBackgroundColorChanged(BindableObject bindable, object oldValue, object newValue)
        {
            SfRadialMenu? radialMenu= bindable as SfRadialMenu;

            if(radialMenu != null)
            {
                radialMenu.CenterButtonInvalidate();
            }
        }

        private static void OnDragEnabledPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            SfRadialMenu? radialMenu = bindable as SfRadialMenu;
            if (radialMenu != null)
            {
                radialMenu.CenterButtonInvalidate();
            }
        }

        private static void OnCenterButtonViewChanged(BindableObject bindable, object oldValue, object newValue)
        {
            SfRadialMenu? radialMenu = bindable as SfRadialMenu;
            if (radialMenu != null)
            {
                radialMenu.centerButtonView?.UpdateCenterView((View)oldValue, (View)newValue);
                radialMenu.centerButtonView?.Invalidate();
            }
        }

        private static void OnCenterButtonBackViewChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var radialMenu = bindable as SfRadialMenu;
            if (radialMenu != null)
            {
                radialMenu.centerButtonView?.UpdateCenterView((View)oldValue, (View)newValue);
                radialMenu.centerButtonView?.Invalidate();
            }
        }

        private static void OnCenterButtonRadiusPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            SfRadialMenu? radialMenu = bindable as SfRadialMenu;
            if (radialMenu != null)
            {
                radialMenu.CenterButtonInvalidate();
            }
        }

        private static void OnStartAnglePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var radialMenu = (SfRadialMenu)bindable;
            // Nothing is re-laid out until the rear view exists, because a start angle set earlier
            // is read when the rear view is built.
            if (radialMenu.centerButtonView?.rearView != null)
            {
                radialMenu.InvalidateMeasure();
                radialMenu.centerButtonView?.rearView?.Invalidate();
            }
        }
        
        private static void OnDisplayMemberPathChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var radialMenu = bindable as SfRadialMenu;
            if (radialMenu != null)
            {
                radialMenu.UpdatePropertyChanged(radialMenu);
            }
        }
        
        private static void OnItemsPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var radialMenu = bindable as SfRadialMenu;
            if (radialMenu != null)
            {
                radialMenu.UpdateItems(radialMenu, oldValue, newValue);
            }
        }

        private static void OnItemsSourcePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var radialMenu = bindable as SfRadialMenu;

            if (radialMenu?.centerButtonView == null) { return; }

            // ItemsSource is used only when no explicit Items are present. Any items in
            // RadialMenuItems take priority, and ItemsSource changes are then ignored.
            if (radialMenu.RadialMenuItems?.Count == 0 || radialMenu.RadialMenuItems == null)
            {
                radialMenu.ResetCollectionChangedSubscription();
                // A first-time ItemsSource also builds the circular rear view. A replacement
                // source clears the old items and views first, then reloads.
                if (oldValue == null)
                {
                    radialMenu.centerButtonView.rearView?.InitializeRadialMenuItemsSource();
                    radialMenu.centerButtonView.InitializeCircularRearView();
                    radialMenu.centerButtonView.rearView?.Invalidate();
                }
                else
                {
                    radialMenu.centerButtonView.rearView?.ClearTotalItems();
                    radialMenu.centerButtonView.rearView?.ClearRadialItemsView();
                    radialMenu.centerButtonView.rearView?.InitializeRadialMenuItemsSource();
                    radialMenu.centerButtonView.rearView?.Invalidate();
                }
            }
        }

        private static void OnItemHeightPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var radialMenu = bindable as SfRadialMenu;
            if (radialMenu != null)
            {
                // Negative sizes are reset to 40, while zero is accepted.
                if (radialMenu.ItemHeight < 0)
                {
                    radialMenu.ItemHeight = 40;
                }
                radialMenu.centerButtonView?.rearView?.Invalidate();
                radialMenu.centerButtonView?.rearView?.InvalidateChildView();
            }
        }

		private static void OnItemWidthPropertyChanged(BindableObject bindable, object oldValue, object newValue)
		{
			var radialMenu = bindable as SfRadialMenu;
			if (radialMenu != null)
			{
				if (radialMenu.ItemWidth < 0)
				{
					radialMenu.ItemWidth = 40;
				}
				radialMenu.centerButtonView?.rearView?.Invalidate();
                radialMenu.centerButtonView?.rearView?.InvalidateChildView();
            }
		}

		private static void OnIsEnabledPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var radialMenu = bindable as SfRadialMenu;
            if (radialMenu != null)
            {
                radialMenu.OnEnabledPropertyChanged((bool)newValue, radialMenu);
            }
        }

        private static void OnCenterButtonPlacementChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var radialMenu = bindable as SfRadialMenu;
            if (radialMenu != null)
            {
                radialMenu.InvalidateMeasure();
                radialMenu.centerButtonView?.InvalidateDrawable();
            }
        }

        private static void OnPointPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var radialMenu = bindable as SfRadialMenu;
            if (radialMenu != null)
            {
                radialMenu.InvalidateMeasure();
                radialMenu.centerButtonView?.rearView?.InvalidateLayout();
            }
        }

        private static void OnIsOpenPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var radialMenu = bindable as SfRadialMenu;
            if (radialMenu != null)
            {
                // Any value other than true, including null, is treated as a close request.
                if (newValue is bool && (bool)newValue == true)
                {
                    radialMenu.ExpandView();
                }
                else
                {
                    radialMenu.CollapseView();
                }
            }
        }

        private static void OnCenterButtonSizePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var radialMenu = bindable as SfRadialMenu;
            if (radialMenu != null)
            {
                // A size of zero or less is reset to 56, and the assignment re-enters this
                // handler.
                if (radialMenu.CenterButtonSize <= 0)
                {
                    radialMenu.CenterButtonSize = 56;
                }
                radialMenu.InvalidateMeasure();
                radialMenu.CenterButtonInvalidate();
            }
        }

        private static void OnStrokeColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            SfRadialMenu? radialMenu= bindable as SfRadialMenu;

            if(radialMenu != null)
            {
                radialMenu.CenterButtonInvalidate();
            }
        }

        private static void OnStrokeThicknessPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            SfRadialMenu? radialMenu = bindable as SfRadialMenu;
            if (radialMenu != null)
            {
                // A negative stroke thickness is reset to the default of 2.
                if ((double)newValue < 0)
                {
                    radialMenu.CenterButtonStrokeThickness = defaultCenterButtonStrokeThickness;
                }
                radialMenu.CenterButtonInvalidate();
            }
        }

        private static void OnRimRadiusPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var radialMenu = bindable as SfRadialMenu;
            if (radialMenu != null)
            {
                // A negative rim radius is reset to 300.
                if(radialMenu.RimRadius < 0)
                {
                    radialMenu.RimRadius = 300;
                }
                radialMenu.centerButtonView?.rearView?.Invalidate();
            }
        }

        private static void OnSelectionColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            SfRadialMenu? radialMenu= bindable as SfRadialMenu;
            if(radialMenu != null)
            {
                radialMenu.centerButtonView?.rearView?.InvalidateDraw();
            }
        }

        private static void OnRimColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            SfRadialMenu? radialMenu = bindable as SfRadialMenu;
            if (radialMenu != null)
            {
                radialMenu.centerButtonView?.rearView?.InvalidateDraw();
            }
        }

        private static void OnSeparatorColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            SfRadialMenu? radialMenu = bindable as SfRadialMenu;
            if (radialMenu != null)
            {
                radialMenu.centerButtonView?.rearView?.InvalidateDraw();
            }
        }

        private static void OnSeparatorThicknessPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            SfRadialMenu? radialMenu = bindable as SfRadialMenu;
            if (radialMenu != null)
            {
                radialMenu.centerButtonView?.rearView?.InvalidateDraw();
            }
        }

        private static void OnItemTemplatePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            SfRadialMenu? radialMenu= bindable as SfRadialMenu;
            if (radialMenu != null)
            {
                radialMenu.UpdatePropertyChanged(radialMenu);
            }
        }

        private static void OnVisibleSegmentsPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            SfRadialMenu? radialMenu = bindable as SfRadialMenu;
            if (radialMenu != null)
            {
                // A change in the visible segment count only affects the Custom layout, so it is
                // ignored for other layouts.
                if (radialMenu.LayoutType == LayoutType.Custom)
                {
                    radialMenu.centerButtonView?.rearView?.UpdateLayoutAndVisibleSegments();
                }
            }
        }

        private static void OnLayoutPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            SfRadialMenu? radialMenu = bindable as SfRadialMenu;
            if (radialMenu != null)
            {
                radialMenu.centerButtonView?.rearView?.UpdateLayoutAndVisibleSegments();
            }
        }

        private static void OnAnimationDurationPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var radialMenu = bindable as SfRadialMenu;
            if (radialMenu != null)
            {
                // A negative duration is reset to 200. The value is cast to uint when animating,
                // so a negative value cannot be allowed to reach that cast.
                if ((int)newValue < 0)
                {
                    radialMenu.AnimationDuration = defaultAnimationDuration;
                }
            }
        }

        private static void OnEnableLiquidGlassEffectChanged(BindableObject bindable, object oldValue, object newValue)
        {
        }

        #endregion Property Changed Methods

        #region Internal Methods

        private void ResetCollectionChangedSubscription()
        {
            // Removing the handler before adding it avoids a double subscription when the same
            // source is reassigned.
            if (ItemsSource is INotifyCollectionChanged)
            {
                ((INotifyCollectionChanged)ItemsSource).CollectionChanged -= new NotifyCollectionChangedEventHandler(ItemsSource_CollectionChanged);
                ((INotifyCollectionChanged)ItemsSource).CollectionChanged += new NotifyCollectionChangedEventHandler(ItemsSource_CollectionChanged);
            }
        }

        private void ItemsSource_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            if (centerButtonView?.rearView != null)
            {
                if (e.Action == NotifyCollectionChangedAction.Add)
                {
                    if (e.NewItems != null)
                    {
                        foreach (object item in e.NewItems)
                        {
                            centerButtonView.rearView.AddCollectionItems(item);
                        }
                    }
                }
                else if (e.Action == NotifyCollectionChangedAction.Remove)
                {
                    if (e.OldItems != null)
                    {
                        foreach (object item in e.OldItems)
                        {
                            centerButtonView.rearView.RemoveCollectionItems(item);
                        }
                    }
                }
                else if (e.Action == NotifyCollectionChangedAction.Reset)
                {
                    centerButtonView.rearView.ClearTotalItems();
                    centerButtonView.rearView.ClearRadialItemsView();
                    centerButtonView.rearView.Invalidate();
                }
            }
        }

        private void UpdateItems(SfRadialMenu? radialMenu, object oldMenuItems, object newMenuItems)
        {
            // Old entries are cleared when the collection is set to null or replaced. The first
            // assignment, from null, skips the clear.
            if (newMenuItems == null || oldMenuItems != null)
            {
                radialMenu?.centerButtonView?.rearView?.ClearTotalItems();
                ClearItemsAndInvalidate(radialMenu);
            }

            if (Items == null)
            {
                return;
            }

            radialMenu?.InitializeRadialMenuItems();

            // Unsubscribing before subscribing keeps exactly one handler when the same collection
            // is assigned more than once.
            Items.CollectionChanged -= radialMenu!.ItemsCollectionChanged;
            Items.CollectionChanged += radialMenu.ItemsCollectionChanged;
        }

        private void ClearItemsAndInvalidate(SfRadialMenu radialMenu)
        {
            if (RadialMenuItems != null)
            {
                RadialMenuItems.Clear();
                RadialMenuItems = null;
                radialMenu.centerButtonView?.rearView?.ClearRadialItemsView();
                radialMenu.centerButtonView?.rearView?.Invalidate();
            }
        }

        private void UpdatePropertyChanged(SfRadialMenu radialMenu)
        {
            radialMenu.centerButtonView?.rearView?.ClearRadialItemsView();
            radialMenu.centerButtonView?.rearView?.InitializeRadialMenuItemsSource();
            radialMenu.centerButtonView?.rearView?.Invalidate();
        }

        internal void ItemsCollectionChanged(object? sender, NotifyCollectionChangedEventArgs eventArgs)
        {
            Items_CollectionChanged(eventArgs);
        }

        private void Items_CollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                if (e.NewItems != null)
                {
                    foreach (SfRadialMenuItem radialMenuItem in e.NewItems)
                    {
                        if (RadialMenuItems == null)
                        {
                            RadialMenuItems = new ObservableCollection<SfRadialMenuItem>();
                        }

                        if (centerButtonView?.rearView != null)
                        {
                            //adding radialMenuItem to collection
                            RadialMenuItems.Insert(e.NewStartingIndex, radialMenuItem);
                            //adding radialMenuItems using its parameter
                            centerButtonView.rearView.InitializeRadialMenuItems(radialMenuItem, e.NewStartingIndex);
                        }
                    }
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                if (e.OldItems != null)
                {
                    foreach (SfRadialMenuItem radialMenuItem in e.OldItems)
                    {
                        if (RadialMenuItems != null && RadialMenuItems.Contains(radialMenuItem) && centerButtonView != null && centerButtonView.rearView != null)
                        {
                            //removing the radialMenuItems from Items
                            RadialMenuItems.RemoveAt(e.OldStartingIndex);
                            //removing radialMenuItem using its region
                            centerButtonView.rearView.RemovePresentItems(radialMenuItem, e.OldStartingIndex);
                        }
                    }
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                if (centerButtonView != null && centerButtonView.rearView != null)
                {
                    centerButtonView.rearView.ClearTotalItems();
                    centerButtonView.rearView.ClearRadialItemsView();
                    // A Reset empties both the rear view's display state and its item list. The
                    // local RadialMenuItems list is not touched here.
                    centerButtonView.rearView.ClearRadialMenuItems();
                    centerButtonView.rearView.Invalidate();
                }
            }
        }

        /// <summary>
        /// The rear view takes the full control size, centered on the center button. For example, a
        /// 300 wide area with a 56 wide button at X 122 gives X = 122 - (150 - 28) = 0.
        /// </summary>
        private Rect GetRearViewRect(Rect actualBounds)
        {
            return new Rect()
            {
                X = actualRoundRect.X - ((actualBounds.Width / resultByTwo) - (actualRoundRect.Width / resultByTwo)),
                Y = actualRoundRect.Y - ((actualBounds.Height / resultByTwo) - (actualRoundRect.Height / resultByTwo)),
                Width = actualBounds.Width,
                Height = actualBounds.Height
            };
        }

        private Rect GetRoundButtonRect(Size actualSize, Rect actualBounds)
        {
            // While dragging, the layout pass keeps the dragged position and does not recompute it
            // from Point or the center.
            if (!isDragged)
            {
                // With Center placement, a Point that is not zero is an absolute position. A zero
                // Point means the button is centered.
                if (CenterButtonPlacement == CenterButtonPlacement.Center && (Point.X != 0 || Point.Y != 0))
                {
                    // Use the absolute position
                    positionX = Point.X;
                    positionY = Point.Y;
                }
                else
                {
                    // Calculate the center position
                    var centerX = ((float)(actualBounds.Width / resultByTwo)) - ((float)(actualSize.Width / resultByTwo));
                    var centerY = ((float)(actualBounds.Height / resultByTwo)) - ((float)(actualSize.Height / resultByTwo));

                    // Offset the position by the provided Point
                    positionX = Point.X != 0 ? Point.X : centerX;
                    positionY = Point.Y != 0 ? Point.Y : centerY;
                }
            }
            return new Rect()
            {
                X = positionX,
                Y = positionY,
                Height = actualSize.Height,
                Width = actualSize.Width
            };
        }

        internal void UpdateDragPosition(Point movement)
        {
            positionX += movement.X;
            positionY += movement.Y;
            SetCenterButtonViewPosition();
        }

        private void SetCenterButtonViewPosition()
        {
            if (centerButtonView == null) return;

            // When not dragging, the button is put back at the position where the drag began. This
            // undoes a drag that DragEnd marked as handled.
            positionX = isDragged ? positionX : dragBeginPoint.X;
            positionY = isDragged ? positionY : dragBeginPoint.Y;

            var bounds = new Rect(positionX, positionY, CenterButtonSize, CenterButtonSize);
            AbsoluteLayout.SetLayoutBounds(centerButtonView, bounds);
        }

        private void InitializeMenuElements()
        {
            // These minimums are also the fallback size when the control is measured with
            // unbounded space.
            MinimumHeightRequest = 300;
            MinimumWidthRequest = 300;
            centerButtonView = new RoundButtonView(this);
            // A non-null Items collection is set up from the start, which subscribes the
            // collection-changed handler through OnItemsPropertyChanged.
            Items = new RadialMenuItemsCollection();
            Children.Add(centerButtonView);
        }

        private void OnEnabledPropertyChanged(bool isEnabled, SfRadialMenu radialMenu)
        {
            // The base IsEnabled is hidden by this property, so the value is passed on here so the
            // framework also sees the control as disabled.
            base.IsEnabled = isEnabled;
            radialMenu.centerButtonView?.InvalidateDrawable();
            radialMenu.centerButtonView?.rearView?.InvalidateDraw();
            radialMenu.centerButtonView?.rearView?.InvalidateChildView();
        }

        private void CenterButtonInvalidate()
        {
            centerButtonView?.InvalidateDrawable();
        }
        internal async void ExpandView()
        {
            if (centerButtonView?.rearView != null)
            {
                // isOpen tracks the finished visual state and IsOpen the requested one. This guard
                // stops a repeated open request from replaying the animation and events.
                if (!isOpen)
                {
                    var openingArgs = new OpeningEventArgs()
                    {
                        Cancel = false
                    };
                    Opening?.Invoke(this, openingArgs);
                    if (!openingArgs.Cancel)
                    {
                        // Children[0] is taken to be the RearView and Children[1] the
                        // RoundButtonView. The constructor adds only the center button, so the
                        // rear view is expected to be inserted ahead of it elsewhere. A different
                        // child order makes these casts throw.
                        RearView rearView = (RearView)Children[0];
                        RoundButtonView roundButtonView = (RoundButtonView)Children[1];

                        // Opening first snaps the rear view to -180 degrees and zero scale, then
                        // animates it back to 0 degrees and full scale. The ring therefore spins
                        // in from collapsed, whatever state it was left in.
                        var rotateTask = rearView.RotateToAsync(-180, (uint)AnimationDuration, Easing.Linear);
                        var scaleOutTask = rearView.ScaleToAsync(0, (uint)AnimationDuration, Easing.Linear);

                        // The Task.WhenAll calls only run when both tasks are non-null. A missing
                        // animation task skips the wait instead of failing.
                        if (rotateTask != null && scaleOutTask != null)
                            await Task.WhenAll([rotateTask, scaleOutTask]);

                        // These tasks start at once, so the rear view's rotate-in and scale-in run
                        // alongside the center button pulse below. They are awaited only after
                        // that pulse finishes.
                        var rearRotateTask = rearView.RotateToAsync(0, (uint)AnimationDuration, Easing.Linear);
                        var rearScaleTask = rearView.ScaleToAsync(1, (uint)AnimationDuration, Easing.Linear);

                        if (EnableCenterButtonAnimation)
                        {
                            // Both ScaleToAsync calls are started together on the same view, so
                            // the 0.8 and 1 targets compete over the same duration rather than
                            // running in sequence.
                            var buttonScaleTask = roundButtonView.ScaleToAsync(0.8, (uint)AnimationDuration, Easing.Linear);
                            var buttonScaleResetTask = roundButtonView.ScaleToAsync(1, (uint)AnimationDuration, Easing.Linear);

                            if (buttonScaleTask != null && buttonScaleResetTask != null)
                                await Task.WhenAll([buttonScaleTask, buttonScaleResetTask]);
                        }

                        if (rearRotateTask != null && rearScaleTask != null)
                            await Task.WhenAll([rearRotateTask, rearScaleTask]);

                        var openedArgs = new OpenedEventArgs();
                        Opened?.Invoke(this, openedArgs);

                        // Touch handling is attached, and isOpen set, only after the animations
                        // and the Opened event. Taps during the animation are not routed to the
                        // rear view yet.
                        centerButtonView.rearView.AddTouchListener();
                        isOpen = true;
                    }
                    else
                    {
                        // A cancelled Opening pushes IsOpen back to false so the two-way bound
                        // value matches the still-closed state. isOpen stays false, so the
                        // re-entrant CollapseView call returns at its isOpen check.
                        IsOpen = false;
                    }
                }
            }
        }

        internal async void CollapseView()
        {
            if (centerButtonView?.rearView != null)
            {
                // The isOpen guard makes closing an already closed menu a no-op, with no Closing
                // event raised.
                if (isOpen)
                {
                    var closingEventArgs = new ClosingEventArgs()
                    {
                        Cancel = false
                    };
                    Closing?.Invoke(this, closingEventArgs);
                    if (!closingEventArgs.Cancel)
                    {
                        RearView rearView = (RearView)Children[0];
                        RoundButtonView roundButtonView = (RoundButtonView)Children[1];

                        // Animating to the current rotation and to scale 1 settles any animation
                        // still in flight before the close sequence begins.
                        var rotateTask = rearView.RotateToAsync(rearView.Rotation, (uint)AnimationDuration, Easing.Linear);
                        var scaleTask = rearView.ScaleToAsync(1, (uint)AnimationDuration, Easing.Linear);
                        await Task.WhenAll([scaleTask, rotateTask]);
                        var endRotation = 0.0;

                        // A rotation of exactly zero closes to -180. Otherwise the view turns a
                        // further 180 degrees from where it rests. For example, 30 degrees closes
                        // to -150.
                        if (Math.Abs(rearView.Rotation) < double.Epsilon)
                            endRotation = -180.0;
                        else
                            endRotation = rearView.Rotation - 180.0;

                        var rearRotateTask = rearView.RotateToAsync(endRotation, (uint)AnimationDuration, Easing.Linear);
                        var rearScaleTask = rearView.ScaleToAsync(0, (uint)AnimationDuration, Easing.Linear);

                        if (EnableCenterButtonAnimation)
                        {
                            var buttonRotateTask = roundButtonView.ScaleToAsync(1, (uint)AnimationDuration, Easing.Linear);
                            var buttonScaleTask = roundButtonView.ScaleToAsync(0.8, (uint)AnimationDuration, Easing.Linear);

                            if (buttonRotateTask != null && buttonScaleTask != null)
                                await Task.WhenAll([buttonRotateTask, buttonScaleTask]);
                        }

                        if (rearRotateTask != null && rearScaleTask != null)
                            await Task.WhenAll([rearRotateTask, rearScaleTask]);

                        //Clearing the rear view's selected state 
                        rearView.ClearSelectionState();
                        var closedEventArgs = new ClosedEventArgs();
                        Closed?.Invoke(this, closedEventArgs);

                        // Items, child rotation and the touch listener are reset only after
                        // Closed. Handlers still see the rear view contents as they were while
                        // open.
                        centerButtonView?.rearView?.ClearTotalItems();
                        centerButtonView?.rearView?.UpdateChildRotation();
                        centerButtonView?.rearView?.RemoveTouchListener();
                        isOpen = false;
                    }
                    else
                    {
                        // A cancelled Closing sets IsOpen back to true. Because isOpen is still
                        // true, the resulting ExpandView call returns without animating.
                        IsOpen = true;
                    }
                }
            }
        }

        /// <summary>
        /// Shared by forward and back navigation. Navigating can cancel the move, and Navigated
        /// fires only after the animation completes. The return value reports whether navigation
        /// happened.
        /// </summary>
        private async Task<bool> InvokeNavigationEventsAndScale(Func<Task> animationTaskFunc)
        {
            var navigatingArgs = new NavigatingEventArgs()
            {
                Cancel = false
            };

            Navigating?.Invoke(this, navigatingArgs);

            if (navigatingArgs.Cancel)
            {
                // isBackCancelled records the outcome of the last Navigating event and is reset to
                // false on every non-cancelled navigation.
                isBackCancelled = true;
                return false;
            }
            isBackCancelled = false;

            await animationTaskFunc.Invoke();

            var navigatedArgs = new NavigatedEventArgs();
            Navigated?.Invoke(this, navigatedArgs);
            return true;
        }

        private async Task AnimateScaleAsync(bool reverse)
        {
            // This assumes the rear view is the first child. If it is not, the method returns and
            // no animation runs.
            RearView? rearView = Children[0] as RearView;

            if (rearView == null) return;

            if (reverse)
            {
                // The back direction first starts the 1 to 0 center redraw animation, then shrinks
                // the ring to 0. The ring contents are rebuilt while invisible, and the ring is
                // then grown back to full size.
                ReverseScale();
                await rearView.ScaleToAsync(0, (uint)AnimationDuration, Easing.Linear);
                centerButtonView?.rearView?.ClearAndInitialize();
                await rearView.ScaleToAsync(1, (uint)AnimationDuration, Easing.Linear);
            }
            else
            {
                // AnimateScale only starts the animation, so animateCircle is read at whatever
                // value the running animation has reached. That value is then used as the target
                // scale for both forward ScaleToAsync calls.
                AnimateScale();
                await rearView.ScaleToAsync(animateCircle, (uint)AnimationDuration, Easing.Linear);
                // The submenu is built between the two scale steps, while the ring is at its
                // intermediate scale.
                centerButtonView?.rearView?.InitializeSubView();
                await rearView.ScaleToAsync(animateCircle, (uint)AnimationDuration, Easing.Linear);
            }
        }

        internal async void AnimateScaleView()
        {
            await InvokeNavigationEventsAndScale(async () =>
            {
                await AnimateScaleAsync(false);
            });
        }

        internal async void ReverseScaleView()
        {
            // CenterButtonBackTapped is raised before Navigating, so it fires even when navigation
            // is then cancelled.
            var backTappedEventArgs = new CenterButtonBackTappedEventArgs();
            CenterButtonBackTapped?.Invoke(this, backTappedEventArgs);

            await InvokeNavigationEventsAndScale(async () =>
            {
                await AnimateScaleAsync(true);
            });
        }

        private void AnimateScale()
        {
            // Runs under the handle name "Animation" from 0 to 1 at a 16 ms rate. Reusing the same
            // name as ReverseScale means starting one replaces a running one on this control.
            this.Animate("Animation", OnNavigateAnimation, 0, 1,16, (uint)AnimationDuration, Easing.Linear);
        }

        private void OnNavigateAnimation(double value)
        {
            // animateCircle holds the latest animation progress, between 0 and 1. The center
            // button is redrawn on each tick so it can use this value.
            animateCircle = value;
            centerButtonView?.Invalidate();
        }

        private void ReverseScale()
        {
            this.Animate("Animation", OnNavigateAnimation, 1, 0,16, (uint)AnimationDuration, Easing.Linear);
        }

        internal void InitializeRadialMenuItems()
        {
            if (RadialMenuItems == null)
                RadialMenuItems = new ObservableCollection<SfRadialMenuItem>();

            // Items are inserted at their own index, and ones already present are skipped. Running
            // this again after partial changes does not add duplicates.
            for (int i = 0; i < Items.Count; i++)
            {
                SfRadialMenuItem? radialMenuItem = Items[i];
                if (radialMenuItem != null && !RadialMenuItems.Contains(radialMenuItem))
                {
                    RadialMenuItems.Insert(i, radialMenuItem);
                    centerButtonView?.rearView?.InitializeRadialMenuItems(radialMenuItem, i);
                }
            }
        }

        /// <summary>
        /// Causes a control to redraw itself during the next layout pass.
        /// </summary>
        internal void Invalidate()
        {
            this.InvalidateMeasure();
        }

        #endregion Internal Methods

        #region IParentThemeElement
        ResourceDictionary IParentThemeElement.GetThemeDictionary()
        {
            return new SfRadialMenuStyle();
        }

        void IThemeElement.OnControlThemeChanged(string oldTheme, string newTheme)
        {
        }

        void IThemeElement.OnCommonThemeChanged(string oldTheme, string newTheme)
        {
        }
        #endregion
    }
}
