using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Syncfusion.Maui.Core;
using Syncfusion.Maui.Core.Internals;

namespace Syncfusion.Maui.RadialMenu
{
    /// <summary>
    /// A class that represents the menu item displayed within the <see cref="SfRadialMenu"/>.
    /// </summary>
    /// <remarks>
    /// <para>
    /// <b>Purpose:</b> <see cref="SfRadialMenuItem"/> is the content/leaf and container node in the radial menu tree.
    /// </para>
    /// <para>
    /// <b>Key Concepts:</b>
    /// <list type="bullet">
    ///   <item><description><b>Content Holder:</b> Inherits from <see cref="SfContentView"/>; place any MAUI view (<see cref="View"/>) or image/text.</description></item>
    ///   <item><description><b>Tree Member:</b> Belongs under a parent <c>SfRadialMenuItem</c> or directly under <see cref="SfRadialMenu.Items"/>.</description></item>
    /// </list>
    /// </para>
    /// 
    /// <para>
    /// <b>Common Features:</b>
    /// <list type="bullet">
    ///   <item><description><see cref="Image"/>/<see cref="View"/> → sets visual content; custom view takes precedence.</description></item>
    ///   <item><description><see cref="Text"/> → label rendered using <see cref="FontSize"/>, <see cref="FontFamily"/>, <see cref="FontAttributes"/>, <see cref="FontAutoScalingEnabled"/>, <see cref="TextColor"/>.</description></item>
    ///   <item><description><see cref="BackgroundColor"/> → background behind content; Transparent by default.</description></item>
    ///   <item><description><see cref="ItemHeight"/>/<see cref="ItemWidth"/> → per-child size override; negative resets to defaults (40×40).</description></item>
    ///   <item><description><see cref="IsEnabled"/> → enables/disables interaction and drawing with style based on <see cref="DisabledColor"/>.</description></item>
    ///   <item><description><see cref="Command"/>/<see cref="CommandParameter"/> → command is executed when the item is tapped and auto-disables the item when it cannot execute.</description></item>
    /// </list>
    /// </para>
    /// 
    /// <para>
    /// <b>XAML Example:</b>
    /// <code>
    /// &lt;syncfusion:SfRadialMenuItem Text="Initial State" 
    ///                           TextColor="White" 
    ///                           FontSize="14" 
    ///                           BackgroundColor="Blue" 
    ///                           ItemHeight="50" ItemWidth="50" /&gt;
    /// </code>
    /// </para>
    /// 
    /// <para>
    /// <b>C# Example:</b>
    /// <code>
    /// var root = new SfRadialMenuItem 
    /// { 
    ///     Text = "Main", 
    ///     Image = ImageSource.FromFile("main.png") 
    /// };
    /// 
    /// root.Items.Add(new SfRadialMenuItem(){ Text = "Edit", TextColor = Colors.Black });
    /// root.Items[0].Items.Add(new SfRadialMenuItem(){ Text = "Select All" });
    /// 
    /// var radialMenu = new SfRadialMenu { Items = { root } };
    /// </code>
    /// </para>
    /// </remarks>
    public class SfRadialMenuItem : SfContentView
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="SfRadialMenuItem" /> class.
        /// </summary>
        public SfRadialMenuItem()
        {
            // The caption painted in OnDraw is ordered above the child content, the image grid or
            // custom View.
            this.DrawingOrder = DrawingOrder.AboveContent;
            // Assigning a new collection raises OnItemsPropertyChanged, because the default is
            // null. That call builds SubItems and subscribes to changes.
            this.Items = new SubMenuItemsCollection();
            // A theme resource with this key overrides DisabledColor; without one, the declared
            // default colour applies.
            this.SetDynamicResource(SfRadialMenuItem.DisabledColorProperty, "SfRadialMenuDisabledItemColor");
        }

        #endregion

        #region Fields

        /// <summary>
        /// Holds sub-level menu items associated with this node.
        /// </summary>
        /// <value>An <see cref="ObservableCollection{T}"/> or <see langword="null"/> if no children.</value>
        internal ObservableCollection<SfRadialMenuItem> SubItems = null;
        /// <summary>
        /// These are the reference sizes for scaling: a 32×32 image inside a 40×40 item.
        /// GetImageAndTextSize scales the image by ItemWidth / 40 and ItemHeight / 40.
        /// </summary>
        private double actualImageWidth = 32, actualImageHeight = 32, actualItemWidth = 40, actualItemHeight = 40;
        private Microsoft.Maui.Controls.Grid imageViewGrid = new Microsoft.Maui.Controls.Grid();
        private TextProperties itemTextStyle = new TextProperties();
        private TextDrawingHelper? textHelper = null;
        private RearView? parent = null;
        /// <summary>
        /// The same padding is added between image and caption when measuring and is passed when
        /// positioning the caption, so both must change together.
        /// </summary>
        private double padding = 4;
        private double updatedImageHeight = 32;
        private double updatedImageWidth = 32;
        private Image imageView = new Image();
        internal bool isEmptyItem = false;
        internal bool isSelected = false;
        #endregion

        #region Bindable Properties
        /// <summary>
        /// Identifies the <see cref="Image"/> bindable property.
        /// </summary>
        public static readonly BindableProperty ImageProperty =
            BindableProperty.Create(nameof(Image), typeof(ImageSource), typeof(SfRadialMenuItem), null, BindingMode.Default, null, OnImagePropertyChanged);

        /// <summary>
        /// Gets or sets the image source displayed as this item's visual content.
        /// </summary>
        /// <value>The <see cref="ImageSource"/> used to display the item's image. Defaults to <see langword="null"/>.</value>
        /// <remarks>
        /// <para><b>Purpose:</b> Image is the primary content for leaf items; ignored if <see cref="View"/> is set.</para>
        /// <para><b>Layout:</b> Image scales from <see cref="ItemWidth"/>/<see cref="ItemHeight"/> while preserving aspect ratio.</para>
        /// <para><b>XAML:</b> <c>&lt;syncfusion:SfRadialMenuItem Image="menu.png"/&gt;</c></para>
        /// </remarks>
        public ImageSource Image
        {
            get
            {
                return (ImageSource)GetValue(ImageProperty);
            }

            set
            {
                SetValue(ImageProperty, value);
            }
        }

        /// <summary>
        /// Identifies the <see cref="View"/> bindable property.
        /// </summary>
        public static readonly BindableProperty ViewProperty =
            BindableProperty.Create(nameof(View), typeof(View), typeof(SfRadialMenuItem), null, BindingMode.Default, null, OnViewPropertyChanged);

        /// <summary>
        /// Gets or sets a custom MAUI view displayed as this item's visual content.
        /// </summary>
        /// <value>A MAUI <see cref="View"/> to render (icon/panel/shape); takes precedence over <see cref="Image"/>.</value>
        /// <remarks>
        /// <para><b>Purpose:</b> Provide full layout/styling control (e.g., <c>Label</c>, <c>Button</c>, <c>Border</c>).</para>
        /// <para><b>Layout:</b> Measured using <see cref="ItemWidth"/>/<see cref="ItemHeight"/> or template size.</para>
        /// <para><b>XAML:</b>
        /// <code>&lt;syncfusion:SfRadialMenuItem&gt;
        ///   &lt;Image Source="settings.png"/&gt;
        /// &lt;/syncfusion:SfRadialMenuItem&gt;</code>
        /// </para>
        /// </remarks>
        public View View
        {
            get
            {
                return (View)GetValue(ViewProperty);
            }

            set
            {
                SetValue(ViewProperty, value);
            }
        }

        /// <summary>
        /// Identifies the <see cref="ItemHeight"/> bindable property.
        /// </summary>
        public static readonly BindableProperty ItemHeightProperty =
            BindableProperty.Create(nameof(ItemHeight), typeof(double), typeof(SfRadialMenuItem), (double)40, BindingMode.Default, null, OnItemHeightPropertyChanged);

        /// <summary>
        /// Gets or sets the height (in DIPs) for this item.
        /// </summary>
        /// <value>A <see cref="double"/> height; set to a negative value to apply defaults (40).</value>
        /// <remarks>
        /// <para><b>Purpose:</b> Per-item sizing; overrides <see cref="SfRadialMenu.ItemHeight"/> for this child only.</para>
        /// <para><b>Layout:</b> Default is 40 for both width and height; negative values reset to defaults.</para>
        /// <para><b>XAML:</b> <c>&lt;syncfusion:SfRadialMenuItem ItemHeight="50" /&gt;</c></para>
        /// </remarks>
        public double ItemHeight
        {
            get
            {
                return (double)GetValue(ItemHeightProperty);
            }

            set
            {
                SetValue(ItemHeightProperty, value);
            }
        }

        /// <summary>
        /// Identifies the <see cref="ItemWidth"/> bindable property.
        /// </summary>
        public static readonly BindableProperty ItemWidthProperty =
            BindableProperty.Create(nameof(ItemWidth), typeof(double), typeof(SfRadialMenuItem), (double)40, BindingMode.Default, null, OnItemWidthPropertyChanged);

        /// <summary>
        /// Gets or sets the width (in DIPs) for this item.
        /// </summary>
        /// <value>A <see cref="double"/> width; set to a negative value to apply defaults (40).</value>
        /// <remarks>
        /// <para><b>Purpose:</b> Per-item sizing; overrides <see cref="SfRadialMenu.ItemWidth"/> for this child only.</para>
        /// <para><b>Layout:</b> Default is 40 for both width and height; negative values reset to defaults.</para>
        /// <para><b>XAML:</b> <c>&lt;syncfusion:SfRadialMenuItem ItemWidth="50" /&gt;</c></para>
        /// </remarks>
        public double ItemWidth
        {
            get
            {
                return (double)GetValue(ItemWidthProperty);
            }

            set
            {
                SetValue(ItemWidthProperty, value);
            }
        }

        /// <summary>
        /// Identifies the <see cref="Items"/> bindable property.
        /// </summary>
        public static readonly BindableProperty ItemsProperty =
            BindableProperty.Create(nameof(Items), typeof(SubMenuItemsCollection), typeof(SfRadialMenuItem), null, BindingMode.Default, null, OnItemsPropertyChanged);

        /// <summary>
        /// Gets or sets the child menu items shown when this node is expanded.
        /// </summary>
        /// <value>A <see cref="SubMenuItemsCollection"/> or <see langword="null"/> when there are no children.</value>
        /// <remarks>
        /// <para><b>Purpose:</b> Child nodes rendered via calculated arc placement by <see cref="RearView"/>.</para>
        /// <para><b>Collection changes:</b> Additions and removals are tracked through <see cref="INotifyCollectionChanged"/>.</para>
        /// </remarks>
        public SubMenuItemsCollection Items
        {
            get
            {
                return (SubMenuItemsCollection)GetValue(ItemsProperty);
            }

            set
            {
                SetValue(ItemsProperty, value);
            }
        }

        /// <summary>
        /// Identifies the <see cref="Text"/> bindable property.
        /// </summary>
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(SfRadialMenuItem), string.Empty, BindingMode.Default, null, OnTextPropertyChanged);

        /// <summary>
        /// Gets or sets the label rendered beneath the content.
        /// </summary>
        /// <value>The item's caption.</value>
        /// <remarks>
        /// <para><b>Purpose:</b> Add a small caption/label under the shape/icon.</para>
        /// <para><b>XAML:</b> <c>Text="Initial State"</c></para>
        /// </remarks>
        public string Text
        {
            get
            {
                return (string)GetValue(TextProperty);
            }

            set
            {
                SetValue(TextProperty, value);
            }
        }

        /// <summary>
        /// Identifies the <see cref="TextColor"/> bindable property.
        /// </summary>
        public static readonly BindableProperty TextColorProperty =
            BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(SfRadialMenuItem), Color.FromArgb("#1C1B1F"), BindingMode.Default, null, OnTextColorPropertyChanged);

        /// <summary>
        /// Gets or sets the caption text color.
        /// </summary>
        /// <value>A <see cref="Color"/> for the caption; single color per item. Defaults to #1C1B1F.</value>
        /// <remarks>
        /// <para><b>XAML:</b> <c>TextColor="Black"</c></para>
        /// </remarks>
        public Color TextColor
        {
            get
            {
                return (Color)GetValue(TextColorProperty);
            }

            set
            {
                SetValue(TextColorProperty, value);
            }
        }

        /// <summary>
        /// Identifies the <see cref="FontSize"/> bindable property.
        /// </summary>
        public static readonly BindableProperty FontSizeProperty =
            BindableProperty.Create(nameof(FontSize), typeof(double), typeof(SfRadialMenuItem), 14d, BindingMode.Default, null, OnFontSizePropertyChanged);

        /// <summary>
        /// Gets or sets the font size (in DIPs) of the caption.
        /// </summary>
        /// <value>A <see cref="double"/> size; invalid values (&lt;= 0) reset to 14.</value>
        /// <remarks>
        /// <para><b>XAML:</b> <c>FontSize="14"</c></para>
        /// </remarks>
        [TypeConverter(typeof(FontSizeConverter))]
        public double FontSize
        {
            get
            {
                return (double)GetValue(FontSizeProperty);
            }

            set
            {
                SetValue(FontSizeProperty, value);
            }
        }

        /// <summary>
        /// Identifies the <see cref="FontFamily"/> bindable property.
        /// </summary>
        public static readonly BindableProperty FontFamilyProperty =
            BindableProperty.Create(nameof(FontFamily), typeof(string), typeof(SfRadialMenuItem), string.Empty, BindingMode.Default, null, OnFontFamilyPropertyChanged);

        /// <summary>
        /// Gets or sets the font family used for the caption.
        /// </summary>
        /// <value>A font family name or <see cref="string.Empty"/> for platform default.</value>
        public string FontFamily
        {
            get
            {
                return (string)GetValue(FontFamilyProperty);
            }

            set
            {
                SetValue(FontFamilyProperty, value);
            }
        }

        /// <summary>
        /// Identifies the <see cref="FontAttributes"/> bindable property.
        /// </summary>
        public static readonly BindableProperty FontAttributesProperty =
            BindableProperty.Create(nameof(FontAttributes), typeof(FontAttributes), typeof(SfRadialMenuItem), FontAttributes.None, BindingMode.Default, null, OnFontAttributesPropertyChanged);

        /// <summary>
        /// Gets or sets the font attributes for the caption.
        /// </summary>
        /// <value>A combination of <see cref="FontAttributes.Bold"/> and/or <see cref="FontAttributes.Italic"/>.</value>
        public FontAttributes FontAttributes
        {
            get
            {
                return (FontAttributes)GetValue(FontAttributesProperty);
            }

            set
            {
                SetValue(FontAttributesProperty, value);
            }
        }

        /// <summary>
        /// Defines the <see cref="FontAutoScalingEnabled"/> bindable property.
        /// </summary>
        public static readonly BindableProperty FontAutoScalingEnabledProperty =
            BindableProperty.Create(nameof(FontAutoScalingEnabled), typeof(bool), typeof(SfRadialMenuItem), false, BindingMode.TwoWay, null, OnFontAutoScalingEnabledChanged);

        /// <summary>
        /// Gets or sets a value that indicates whether the caption's text size will be changed based by the platform font scaling value.
        /// </summary>
        /// <value>
        ///   <c>true</c> if the caption should be auto-scaled based on the platform's setting; otherwise, <c>false</c>.
        /// </value>
        public bool FontAutoScalingEnabled
        {
            get
            {
                return (bool)GetValue(FontAutoScalingEnabledProperty);
            }

            set
            {
                SetValue(FontAutoScalingEnabledProperty, value);
            }
        }

        /// <summary>
        /// Identifies the <see cref="Command"/> bindable property.
        /// </summary>
        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(SfRadialMenuItem), null, BindingMode.TwoWay, null, OnCommandPropertyChanged);

        /// <summary>
        /// Gets or sets the <see cref="ICommand"/> to execute when the item is tapped.
        /// </summary>
        /// <value>An <see cref="ICommand"/> or <c>null</c> when nothing should execute.</value>
        /// <remarks>
        /// <para><b>Binding:</b> Uses <see cref="BindingMode.TwoWay"/> by default.</para>
        /// <para><b>Behavior:</b> The item disables when <see cref="ICommand.CanExecute"/> returns <c>false</c>.</para>
        /// <para><b>XAML:</b> <c>Command="{Binding Path=SaveCommand}"</c>.</para>
        /// </remarks>
        public ICommand Command
        {
            get
            {
                return (ICommand)GetValue(CommandProperty);
            }

            set
            {
                SetValue(CommandProperty, value);
            }
        }

        /// <summary>
        /// Identifies the <see cref="CommandParameter"/> bindable property.
        /// </summary>
        public static readonly BindableProperty CommandParameterProperty =
            BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(SfRadialMenuItem), null, BindingMode.TwoWay, null, OnCommandParameterPropertyChanged);

        /// <summary>
        /// Gets or sets a parameter sent to <see cref="Command"/>.
        /// </summary>
        /// <value>The parameter passed to <see cref="Command"/>.</value>
        /// <remarks>
        /// <para><b>Binding:</b> Supports <see cref="BindingMode.TwoWay"/>.</para>
        /// <para><b>Behavior:</b> The item disables when <see cref="ICommand.CanExecute"/> returns <c>false</c>.</para>
        /// <para><b>XAML:</b> <c>CommandParameter="{Binding Path=MenuItemId}"</c></para>
        /// </remarks>
        public object CommandParameter
        {
            get
            {
                return (object)GetValue(CommandParameterProperty);
            }

            set
            {
                SetValue(CommandParameterProperty, value);
            }
        }

        /// <summary>
        /// Identifies the <see cref="IsEnabled"/> bindable property.
        /// </summary>
        public static readonly new BindableProperty IsEnabledProperty =
            BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(SfRadialMenuItem), true, BindingMode.Default, null, OnIsEnabledPropertyChanged);

        /// <summary>
        /// Gets or sets a value indicating whether this item participates in hit-testing and receives touch input.
        /// </summary>
        /// <value><c>true</c> to enable interaction; <c>false</c> to disable and render with <see cref="DisabledColor"/> styling.</value>
        public new bool IsEnabled
        {
            get
            {
                return (bool)GetValue(IsEnabledProperty);
            }

            set
            {
                SetValue(IsEnabledProperty, value);
            }
        }

        /// <summary>
        /// Identifies the <see cref="SegmentIndex"/> bindable property.
        /// </summary>
        public static readonly BindableProperty SegmentIndexProperty =
            BindableProperty.Create(nameof(SegmentIndex), typeof(int), typeof(SfRadialMenuItem), -1, BindingMode.Default, null, OnSegmentIndexPropertyChanged);

        /// <summary>
        /// Gets or sets the zero-based segment position at which this child is rendered within the parent arc.
        /// </summary>
        /// <value>The slot index in the segment pool. Defaults to -1 (unassigned).</value>
        /// <remarks>
        /// <para><b>Purpose:</b> Controls child positioning when items are reordered or inserted.</para>
        /// <para><b>XAML:</b> <c>SegmentIndex="0"</c></para>
        /// </remarks>
        public int SegmentIndex
        {
            get
            {
                return (int)GetValue(SegmentIndexProperty);
            }

            set
            {
                SetValue(SegmentIndexProperty, value);
            }
        }

        /// <summary>
        /// Identifies the <see cref="VisibleSegmentsCount"/> bindable property.
        /// </summary>
        public static readonly BindableProperty VisibleSegmentsCountProperty =
            BindableProperty.Create(nameof(VisibleSegmentsCount), typeof(int), typeof(SfRadialMenuItem), 10, BindingMode.Default, null, OnVisibleSegmentPropertyChanged);

        /// <summary>
        /// Gets or sets the number of visible segment slots in the pool.
        /// </summary>
        /// <value>An <see cref="int"/> slot count. Defaults to 10.</value>
        public int VisibleSegmentsCount
        {
            get
            {
                return (int)GetValue(VisibleSegmentsCountProperty);
            }

            set
            {
                SetValue(VisibleSegmentsCountProperty, value);
            }
        }

        /// <summary>
        /// Identifies the <see cref="BackgroundColor"/> bindable property.
        /// </summary>
        public static readonly BindableProperty BackgroundColorProperty =
            BindableProperty.Create(nameof(BackgroundColor), typeof(Color), typeof(SfRadialMenuItem), Colors.Transparent, BindingMode.Default, null, OnBackgroundColorPropertyChanged);

        /// <summary>
        /// Gets or sets the background color for this menu child.
        /// </summary>
        /// <value>The <see cref="Color"/> to paint behind the content. Defaults to Transparent.</value>
        public Color BackgroundColor
        {
            get
            {
                return (Color)GetValue(BackgroundColorProperty);
            }

            set
            {
                SetValue(BackgroundColorProperty, value);
            }
        }

        /// <summary>
        /// Identifies the <see cref="DisabledColor"/> internal bindable property.
        /// </summary>
        internal static readonly BindableProperty DisabledColorProperty =
            BindableProperty.Create(nameof(DisabledColor), typeof(Color), typeof(SfRadialMenuItem), Color.FromRgba(0.28, 0.27, 0.31, 0.38), BindingMode.TwoWay);

        /// <summary>
        /// Gets or sets the color used when <see cref="IsEnabled"/> is <c>false</c>, to visually indicate a disabled state.
        /// </summary>
        internal Color DisabledColor
        {
            get
            {
                return (Color)GetValue(DisabledColorProperty);
            }

            set
            {
                SetValue(DisabledColorProperty, value);
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Occurs when this item is tapped (single gesture).
        /// </summary>
        public event EventHandler<ItemTappedEventArgs>? ItemTapped;

        /// <summary>
        /// Occurs when a finger presses down on this item.
        /// </summary>
        public event EventHandler<RadialMenuItemEventArgs>? TouchDown;

        /// <summary>
        /// Occurs when a finger lifts from this item.
        /// </summary>
        public event EventHandler<RadialMenuItemEventArgs>? TouchUP;

        #endregion

        #region Override Methods
        protected override void OnDraw(ICanvas canvas, RectF dirtyRect)
        {
            // The caption is drawn first, then the base drawing runs.
            this.DrawItemText(canvas, dirtyRect);
            base.OnDraw(canvas, dirtyRect);
        }

        /// <inheritdoc/>
        protected override Size MeasureContent(double widthConstraint, double heightConstraint)
        {
            double widthMeasure = widthConstraint;
            double heightMeasure = heightConstraint;
            // The parent and text helper are cached only here, and only when Parent is a RearView.
            // Otherwise the previous values stay. Drawing and the segment callbacks read these
            // cached fields, so they see nothing until a measure has run under a RearView.
            GetParentAndTextHelper();

            // Sizes are computed only when both constraints are finite. Otherwise the constraints
            // are returned as given.
            if (double.IsFinite(widthConstraint) && double.IsFinite(heightConstraint))
            {
                // The combined image-plus-caption layout applies only when there is an image and a
                // non-empty caption and no custom View.
                if (Image != null && !string.IsNullOrEmpty(Text) && View == null)
                {
                    var size = GetImageAndTextSize();
                    widthMeasure = size.Width;
                    heightMeasure = size.Height;
                }
                else
                {
                    // The null-conditional chain makes the comparison false when the parent, the
                    // menu or its Items is missing, so the `!` branch is reached only when that
                    // whole chain is non-null. While the menu's own Items list is empty, the
                    // menu-level size wins over this item's ItemWidth and ItemHeight.
                    widthMeasure = (parent?.sfRadialMenu?.Items?.Count == 0) ?
                        parent!.sfRadialMenu!.ItemWidth : ItemWidth;
                    heightMeasure = (parent?.sfRadialMenu?.Items?.Count == 0)
                        ? parent!.sfRadialMenu!.ItemHeight : ItemHeight;
                }
            }

            return new Size(widthMeasure, heightMeasure);
        }

        /// <inheritdoc/>
        protected override Size ArrangeContent(Rect bounds)
        {
            if (this.Children.Count > 0)
            {
                foreach (var child in this.Children)
                {
                    if (parent is not null && parent.sfRadialMenu is not null)
                    {
                        // When the menu has an ItemTemplate, every child is measured, not just the
                        // image grid.
                        bool isNotTemplateMode = parent.sfRadialMenu.ItemTemplate == null;

                        // The image grid is sized from the scaled image size stored by
                        // GetImageAndTextSize, not from the arrange bounds.
                        if (child == imageViewGrid && isNotTemplateMode)
                        {
                            imageView.HeightRequest = updatedImageHeight;
                            imageView.WidthRequest = updatedImageWidth;
                            imageViewGrid.Measure(updatedImageWidth, updatedImageHeight);
                        }
                        else if (!isNotTemplateMode || View != null)
                        {
                            child.Measure(bounds.Width, bounds.Height);
                        }
                    }
                }
            }

            return base.ArrangeContent(bounds);
        }

        #endregion

        #region Methods

        private void GetParentAndTextHelper()
        {
            if (this.Parent is RearView rootMenu)
            {
                parent = rootMenu;
                textHelper = rootMenu.textDrawingHelper;
            }
        }

        private Size GetImageAndTextSize()
        {
            Size textSize = new Size();
            if (textHelper != null)
            {
                textSize = textHelper.MeasureText(Text, FontSize, FontAttributes, FontFamily);
            }

            // Uses the same rule as MeasureContent: the menu-level size applies only while the
            // menu's Items count is zero.
            var itemHeight = (parent?.sfRadialMenu?.Items?.Count == 0) ? parent!.sfRadialMenu!.ItemHeight : ItemHeight;
            var itemWidth = (parent?.sfRadialMenu?.Items?.Count == 0) ? parent!.sfRadialMenu!.ItemWidth : ItemWidth;
            // The image is scaled by how far the item size departs from the 40×40 reference. For
            // example, ItemHeight 50 gives 50 / 40 = 1.25, so the image height is 32 × 1.25 = 40.
            var checkHeight = itemHeight / actualItemHeight;
            var checkWidth = itemWidth / actualItemWidth;

            // These fields are a side effect that ArrangeContent reads to size the image. Until
            // this method runs they keep their initial 32×32.
            updatedImageWidth = actualImageWidth * checkWidth;
            updatedImageHeight = actualImageHeight * checkHeight;

            // Total height is the image, then the caption, then the padding. For example, an image
            // height of 40, a caption height of 17 and padding of 4 give 61. The width stays the
            // item width. Without a text helper the caption adds 0.
            var height = updatedImageHeight + textSize.Height + this.padding;
            var width = itemWidth;

            return new Size() { Height = height, Width = width };
        }

        private void InitializeImageView()
        {
            // A fresh Image is built on each change. Top alignment keeps room for the caption
            // below, and AspectFit preserves the image's aspect ratio.
            this.imageView = new Image() { Source = this.Image, VerticalOptions = LayoutOptions.Start, Aspect = Aspect.AspectFit };
            this.imageViewGrid.Children.Clear();
            this.imageViewGrid.Add(this.imageView);

            // The grid is removed before it is added again, so it is never a child twice and
            // always ends up as the last child.
            if (this.Children.Contains(this.imageViewGrid))
            {
                this.Remove(this.imageViewGrid);
            }

            this.Children.Add(this.imageViewGrid);
        }

        private void InitializeItemView(View oldView, View newView)
        {
            // Children are changed only when a new view is given. The old view is swapped out only
            // in that case.
            if (newView != null)
            {
                if (oldView != null && this.Children.Contains(oldView))
                {
                    this.Children.Remove(oldView);
                }

                if (!this.Children.Contains(newView))
                {
                    this.Children.Add(newView);
                }
            }
        }

        private void DrawItemText(ICanvas canvas, RectF dirtyRect)
        {
            // A custom View replaces the caption entirely; nothing is drawn here when one is set.
            if (this.View == null)
            {
                canvas.SaveState();
                // The caption uses TextColor only when both this item and the owning menu are
                // enabled. With no parent RearView or menu yet, the comparison is not true, so
                // DisabledColor is used.
                Color fontColor = parent?.sfRadialMenu?.IsEnabled == true && IsEnabled ? TextColor : DisabledColor;
                if (textHelper != null)
                {
                    itemTextStyle = textHelper.ApplyTextAttributes(Text, FontSize, fontColor, FontFamily, FontAttributes, FontAutoScalingEnabled);
                    // With no image the caption is centred vertically. With an image it is
                    // bottom-aligned so it sits under the top-aligned image.
                    bool isVerticalCenter = Image is null;
                    textHelper.MeasureText(Text, FontSize, FontAttributes, FontFamily);
                    var textBounds = textHelper.GetItemTextPosition(dirtyRect, isVerticalCenter, padding);
                    // Only captions made entirely of characters at or below 255 are trimmed to the
                    // item width. Any caption with a higher character is drawn whole, untrimmed,
                    // from Text.
                    var text = !ContainsUnicodeCharacter(Text) ? textHelper.TrimToWidth(itemTextStyle.Text, dirtyRect.Width, itemTextStyle) : Text;
                    textHelper.DrawText(canvas, text, (RectF)textBounds, HorizontalAlignment.Center, isVerticalCenter ? VerticalAlignment.Center : VerticalAlignment.Bottom, itemTextStyle);
                }

                canvas.RestoreState();
            }
        }

        private bool ContainsUnicodeCharacter(string input)
        {
            // Compares UTF-16 code units against 255, so any character outside the Latin-1 range,
            // including each half of a surrogate pair, counts. For example, "Café" returns false,
            // while a caption with any CJK character returns true. An empty string returns false.
            return input.Any(c => c > 255);
        }

        internal void OnTouchDown(RadialMenuItemEventArgs args)
        {
            TouchDown?.Invoke(this, args);
        }

        internal void OnTouchUp(RadialMenuItemEventArgs args)
        {
            TouchUP?.Invoke(this, args);
        }

        internal void OnItemTapped(ItemTappedEventArgs args)
        {
            // The command runs only while the item is enabled. CanExecute is not re-queried here;
            // the check relies on IsEnabled already tracking it.
            if (IsEnabled && (Command != null))
            {
                Command?.Execute(CommandParameter);
            }

            // ItemTapped is raised on every tap, enabled or not, and always after the command has
            // run.
            ItemTapped?.Invoke(this, args);
        }

        private void UpdateItems(SfRadialMenuItem radialMenuItem)
        {
            int itemIndex = -1;
            if (this.Items != null)
            {
                // SubItems is rebuilt from scratch and stays null when Items is empty or holds
                // only nulls.
                this.SubItems = null;

                foreach (var item in this.Items)
                {
                    if (item is not null)
                    {
                        if (this.SubItems is null)
                        {
                            this.SubItems = new ObservableCollection<SfRadialMenuItem>();
                        }

                        // The index counts only non-null entries, so each insert lands at the end.
                        // When Items contains nulls, SubItems positions no longer match Items
                        // positions.
                        itemIndex++;
                        this.SubItems.Insert(itemIndex, item);
                    }
                }

                // Removing first keeps exactly one handler on the collection when it is
                // reassigned.
                this.Items.CollectionChanged -= radialMenuItem.SubMenuItemsCollectionChanged;
                this.Items.CollectionChanged += radialMenuItem.SubMenuItemsCollectionChanged;
            }
            else
            {
                // When Items is set to null, the mirror is emptied and dropped.
                if (this.SubItems != null)
                {
                    this.SubItems.Clear();
                    this.SubItems = null;
                }
            }
        }

        internal void SubMenuItemsCollectionChanged(object? sender, NotifyCollectionChangedEventArgs eventArgs)
        {
            this.Items_CollectionChanged(eventArgs);
        }

        internal void InvalidateView()
        {
            this.InvalidateMeasure();
            this.InvalidateDrawable();
        }

        /// <summary>
        /// Only Add and Remove are mirrored into SubItems; other actions leave it as it is. Items
        /// already present are not inserted twice.
        /// </summary>
        private void Items_CollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // SubItems is created on demand here, even for a Remove.
            if (this.SubItems is null)
            {
                this.SubItems = new ObservableCollection<SfRadialMenuItem>();
            }

            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                if (e.NewItems != null)
                {
                    foreach (SfRadialMenuItem? menuItem in e.NewItems)
                    {
                        if (!this.SubItems.Contains(menuItem))
                        {
                            this.SubItems.Insert(e.NewStartingIndex, menuItem);
                        }
                    }
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                if (e.OldItems != null)
                {
                    foreach (SfRadialMenuItem? menuItem in e.OldItems)
                    {
                        if (this.SubItems.Contains(menuItem))
                        {
                            // Removal is by the event's starting index, not by item. This holds
                            // only while SubItems positions match Items positions.
                            this.SubItems.RemoveAt(e.OldStartingIndex);
                        }
                    }
                }
            }
        }

        private static void OnTextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is SfRadialMenuItem menuItem)
            {
                // A caption change only redraws and refreshes the parent; no remeasure is
                // requested here.
                menuItem.InvalidateDrawable();
                PropertyValueChanged(menuItem);
            }
        }

        private static void OnBackgroundColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is SfRadialMenuItem menuItem)
            {
                menuItem.InvalidateDrawable();
                PropertyValueChanged(menuItem);
            }
        }

        private static void OnImagePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is SfRadialMenuItem menuItem)
            {
                // The image view is rebuilt before remeasuring, because the measured size depends
                // on whether an image is present.
                menuItem.InitializeImageView();
                menuItem.InvalidateMeasure();
                PropertyValueChanged(menuItem);
            }
        }

        private static void OnViewPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is SfRadialMenuItem menuItem)
            {
                // The old view is passed so it can be swapped out of Children.
                menuItem.InitializeItemView(oldValue as View, newValue as View);
                menuItem.InvalidateMeasure();
                PropertyValueChanged(menuItem);
            }
        }

        private static void OnItemsPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is SfRadialMenuItem radialMenuItem)
            {
                radialMenuItem.UpdateItems(radialMenuItem);
            }
        }

        private static void OnTextColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is SfRadialMenuItem menuItem)
            {
                menuItem.InvalidateDrawable();
                PropertyValueChanged(menuItem);
            }
        }

        private static void OnCommandPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is SfRadialMenuItem menuItem)
            {
                menuItem.OnCommandPropertyChanged();
            }
        }

        private static void OnCommandParameterPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is SfRadialMenuItem menuItem)
            {
                menuItem.OnCommandParameterPropertyChanged();
            }
        }

        private static void OnItemHeightPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is SfRadialMenuItem menuItem)
            {
                // A negative height resets to 40. The reassignment re-enters this callback, which
                // then passes. Zero is kept as given.
                if (menuItem.ItemHeight < 0)
                {
                    menuItem.ItemHeight = 40;
                }

                menuItem.InvalidateMeasure();
                PropertyValueChanged(menuItem);
            }
        }

        private static void OnItemWidthPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is SfRadialMenuItem menuItem)
            {
                // A negative width resets to 40, which re-enters this callback once. Zero is kept
                // as given.
                if (menuItem.ItemWidth < 0)
                {
                    menuItem.ItemWidth = 40;
                }

                menuItem.InvalidateMeasure();
                PropertyValueChanged(menuItem);
            }
        }

        private static void OnFontSizePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is SfRadialMenuItem menuItem)
            {
                // Zero or negative sizes reset to 14, which re-enters this callback once with a
                // valid value.
                if (menuItem.FontSize <= 0)
                {
                    menuItem.FontSize = 14;
                }

                menuItem.InvalidateDrawable();
                PropertyValueChanged(menuItem);
            }
        }

        private static void OnFontAttributesPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is SfRadialMenuItem menuItem)
            {
                menuItem.InvalidateDrawable();
                PropertyValueChanged(menuItem);
            }
        }

        private static void OnFontAutoScalingEnabledChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is SfRadialMenuItem menuItem)
            {
                menuItem.InvalidateDrawable();
                PropertyValueChanged(menuItem);
            }
        }

        private static void OnFontFamilyPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is SfRadialMenuItem menuItem)
            {
                menuItem.InvalidateDrawable();
                PropertyValueChanged(menuItem);
            }
        }

        private static void OnIsEnabledPropertyChanged(BindableObject bindable, Object oldValue, Object newValue)
        {
            if (bindable is SfRadialMenuItem menuItem)
            {
                // The new value is passed on so the base IsEnabled can be kept in step.
                menuItem.OnEnabledPropertyChanged((bool)newValue, menuItem);
            }
        }

        private static void OnSegmentIndexPropertyChanged(BindableObject bindable, Object oldValue, Object newValue)
        {
            if (bindable is SfRadialMenuItem item)
            {
                // Does nothing until a measure under a RearView has cached the parent.
                item.parent?.UpdateLayoutAndVisibleSegments();
            }
        }

        private static void OnVisibleSegmentPropertyChanged(BindableObject bindable, Object oldValue, Object newValue)
        {
            if (bindable is SfRadialMenuItem item)
            {
                // Does nothing until a measure under a RearView has cached the parent.
                item.parent?.UpdateLayoutAndVisibleSegments();
            }
        }

        private void OnCommandPropertyChanged()
        {
            if (Command != null)
            {
                // Removing before adding keeps a single subscription when the same command is
                // assigned again.
                Command.CanExecuteChanged -= OnCommandCanExecuteChanged;
                Command.CanExecuteChanged += OnCommandCanExecuteChanged;

                // This only ever disables. A command that can execute leaves IsEnabled as it was,
                // so an item disabled earlier is re-enabled only through CanExecuteChanged or a
                // CommandParameter change.
                if (!Command.CanExecute(CommandParameter))
                {
                    IsEnabled = false;
                }
            }
        }

        private void OnCommandCanExecuteChanged(object? sender, EventArgs eventArgs)
        {
            var command = Command;
            if (command != null)
            {
                // IsEnabled follows CanExecute in both directions, overwriting any value that was
                // set directly.
                IsEnabled = command.CanExecute(CommandParameter);
            }
        }

        private void OnCommandParameterPropertyChanged()
        {
            // Need to call OnCommandCanExecuteChanged to make sure the state is up to date.
            OnCommandCanExecuteChanged(this, EventArgs.Empty);
        }

        private static void PropertyValueChanged(SfRadialMenuItem menuItem)
        {
            // Items not hosted in a RearView have no parent to refresh.
            if (menuItem.Parent is RearView item)
            {
                item.Invalidate();
            }
        }

        private void OnEnabledPropertyChanged(bool isEnabled, SfRadialMenuItem menuItem)
        {
            // IsEnabled hides the base property with `new`, so the base value is set as well to
            // keep the view's own enabled state matching.
            base.IsEnabled = isEnabled;
            // Redraws happen only when hosted in a RearView. Elsewhere only the base state
            // changes.
            if (menuItem.Parent is RearView item)
            {
                item.Invalidate();
                this.InvalidateDrawable();
            }
        }
        #endregion
    }
}
