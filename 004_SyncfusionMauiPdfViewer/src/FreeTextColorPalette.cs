/*
 * Builds and drives a three-tab color picker for free text annotations in the PDF viewer: a Text,
 * a Border and a Fill tab, each with its own ColorGrid, above one shared opacity slider. A swatch
 * tap or a No color tap reaches OnColorCommand, and a slider move reaches OnOpacityCommand. Both
 * write into the viewer's selected FreeTextAnnotation when there is one; otherwise they write into
 * the free text entries of AnnotationSettings while the viewer is in FreeText mode, and the
 * selected tab decides which color changes. In the other direction, showing the palette or
 * switching tabs makes CurrentSelectedColor ring the matching swatch, and SetSliderValues pushes
 * the current alpha into SelectedOpacity, which the slider is bound to. Theme colors are bindable
 * properties tied to dynamic resources, but they are copied into the controls once, when those
 * controls are built.
 */
namespace Syncfusion.Maui.PdfViewer
{
    using System;
    using System.Collections.Concurrent;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
    using Microsoft.Maui;
    using Microsoft.Maui.Controls;
    using Syncfusion.Maui.Buttons;
    using Syncfusion.Maui.Core.Internals;
    using Syncfusion.Maui.Sliders;
    using Syncfusion.Maui.Themes;
    using Syncfusion.Maui.TabView;
    using Microsoft.Maui;
    using Microsoft.Maui.Graphics;
    using Microsoft.Maui.Controls.Shapes;
    using System.Windows.Input;
    using PointerEventArgs = Syncfusion.Maui.Core.Internals.PointerEventArgs;

    /// <summary>
    /// Class FreeTextColorPalette.
    /// </summary>
    internal class FreeTextColorPalette : ContentView, INotifyPropertyChanged, IThemeElement
    {
        #region Fields

        /// <summary>
        /// Represent the annotation palette Grid.
        /// </summary>
        private Grid FillColorShapes;

        /// <summary>
        /// Represent the SfTab View.
        /// </summary>
        private SfTabView? sfTabView;

        /// <summary>
        /// Represent the Stroke Color Tab item.
        /// </summary>
        private SfTabItem? Stroke;

        /// <summary>
        /// Represent the Font Tab Item.
        /// </summary>
        private SfTabItem? Font;

        /// <summary>
        /// Hold the font grid.
        /// </summary>
        private Grid? fontGrid;

        /// <summary>
        /// Hold the font grid color grid.
        /// </summary>
        private ColorGrid? colorGrid2;

        /// <summary>
        /// Hold the border grid.
        /// </summary>
        private Grid? strokeGrid;

        /// <summary>
        /// Hold the border grid color grid.
        /// </summary>
        private ColorGrid? colorGrid;

        /// <summary>
        /// Hold the fill grid.
        /// </summary>
        private Grid? fillGrid;

        /// <summary>
        /// Hold the fill grid color grid.
        /// </summary>
        private ColorGrid? colorGrid1;

        /// <summary>
        /// Hold the color pallette border.
        /// </summary>
        private CustomBorder? colorPaletteBorder;

        /// <summary>
        /// Hold the inner font grid.
        /// </summary>
        private Grid? innerFillGrid;

        /// <summary>
        /// Represent the Fill Color Tab Item.
        /// </summary>
        private SfTabItem? Fill;

        /// <summary>
        /// Hold the inner border grid.
        /// </summary>
        private Grid? innerStrokeGrid;

        /// <summary>
        /// Hold the SfPdfViewer.
        /// </summary>
        private SfPdfViewer? pdfViewer;

        /// <summary>
        /// PDF viewer annotation pallete Grid.
        /// </summary>
        private Grid? colorPaletteGrid;

        /// <summary>
        /// Hold the Opacity Slider gird.
        /// </summary>
        private Grid? opacitySliderGrid;

        /// <summary>
        /// Hold the Opacity slider.
        /// </summary>
        private SfSlider? opacitySlider;

        /// <summary>
        /// Hold the font underline.
        /// </summary>
        private BoxView? fontLine;

        /// <summary>
        /// Hold the stroke underline.
        /// </summary>
        private BoxView? strokeLine;

        /// <summary>
        /// Hold the fill underline.
        /// </summary>
        private BoxView? fillLine;

        /// <summary>
        /// the selected opacity value.
        /// </summary>
        private float selectedOpacity = 1f;

        /// <summary>
        /// The color command.
        /// </summary>
        private ICommand? colorCommand;

        /// <summary>
        /// The opacity command.
        /// </summary>
        private ICommand? opacityCommand;

        #endregion

        #region Bindable Properties
        /// <summary>
        /// Get the selected opacity value.
        /// </summary>
        public float SelectedOpacity
        {
            // The backing field starts at 1, fully opaque. The slider's Value binding reads this
            // property, and the palette's own methods write it through the setter so that the
            // change notification fires.
            get
            {
                return selectedOpacity;
            }

            set
            {
                // Equal values are ignored, so storing the value the property already holds raises
                // no notification and leaves the slider alone.
                if (selectedOpacity != value)
                {
                    selectedOpacity = value;
                
                    // OnPropertyChanged receives the caller name, SelectedOpacity, which refreshes
                    // the slider binding. ColorPalette_PropertyChanged also gets this event but
                    // only reacts to IsVisible.
                    OnPropertyChanged();
                }
            }        
        }
        /// <summary>
        /// Gets the collection of commands associated with the color.
        /// </summary>
        public ICommand ColorCommand
        {
            get
            {
                // The command is created on first access and reused afterwards. MAUI's Command
                // hands the Execute argument to OnColorCommand, which ignores anything that is not
                // a Color.
                return colorCommand ?? (colorCommand = new Command(OnColorCommand));
            }
        }

        /// <summary>
        /// Gets the commands associated with the opacity.
        /// </summary>
        public ICommand OpacityCommand
        {
            get
            {
                // Uses the same lazy pattern. OpacitySliderChanged executes it with a boxed float,
                // and OnOpacityCommand only acts when the argument is a float, so a boxed double
                // passed here would change nothing.
                return opacityCommand ?? (opacityCommand = new Command(OnOpacityCommand));
            }
        }


        #region Color Palette Background Color properties
        /// <summary>
        /// Backing store for the <see cref="StrokeAndFillColorPaletteBackgroundColor"/>.
        /// </summary>
        private static readonly BindableProperty StrokeAndFillColorPaletteBackgroundColorProperty =
            BindableProperty.Create(
                nameof(StrokeAndFillColorPaletteBackgroundColor),
                typeof(Color),
                typeof(StrokeAndFillColorPalette),
                Color.FromArgb("#EEE8F4"),
                BindingMode.OneWay);

        /// <summary>
        /// Gets or sets the background color for the StrokeAndFillColorPalette.
        /// </summary>
        /// <value>
        /// Represents the color used for rendering the background of the StrokeAndFillColorPalette.
        /// </value>
        /// <remarks>
        /// <para>
        /// The default value is <see cref="Color.FromArgb("#EEE8F4")"/> (light purple).
        /// </para>
        /// <para>
        /// This property determines the background color of the entire color palette view.
        /// </para>
        /// </remarks>
        internal Color StrokeAndFillColorPaletteBackgroundColor
        {
            // The bindable default applies until the dynamic resource linked in
            // OnControlThemeChanged supplies a value. InitializeComponent copies this color into
            // the border once, and OnLiquidGlassEffectChanged reads it again when the glass look
            // is turned off.
            get => (Color)GetValue(StrokeAndFillColorPaletteBackgroundColorProperty);
            set => SetValue(StrokeAndFillColorPaletteBackgroundColorProperty, value);
        }
        #endregion
        #region Color Palette Text Color properties
        /// <summary>
        /// Backing store for the <see cref="StrokeAndFillColorPaletteTextColor"/>.
        /// </summary>
        private static readonly BindableProperty StrokeAndFillColorPaletteTextColorProperty =
            BindableProperty.Create(
                nameof(StrokeAndFillColorPaletteTextColor),
                typeof(Color),
                typeof(StrokeAndFillColorPalette),
                Color.FromArgb("#1C1B1F"),
                BindingMode.OneWay);

        /// <summary>
        /// Gets or sets the text color for the ColorDialogTextColor.
        /// </summary>
        /// <value>Represents the color used for rendering the text of the ColorDialogTextColor.
        /// </value>
        /// <remarks>
        /// <para>
        /// The default value is <see cref="Color.FromArgb("#1C1B1F")"/> (black).
        /// </para>
        /// <para>
        /// This property represents the color used for rendering the text of the ColorDialogTextColor.
        /// </para>
        /// </remarks>
        internal Color StrokeAndFillColorPaletteTextColor
        {
            // Copied at build time into the icon labels, the No color labels and the opacity
            // caption. Later changes to this property do not reach those labels, because nothing
            // reads it again.
            get => (Color)GetValue(StrokeAndFillColorPaletteTextColorProperty);
            set => SetValue(StrokeAndFillColorPaletteTextColorProperty, value);
        }
        #endregion
        #region Color Palette Line Color properties

        /// <summary>
        /// Backing store for the <see cref="StrokeAndFillColorPaletteLineColor"/>.
        /// </summary>
        private static readonly BindableProperty StrokeAndFillColorPaletteLineColorProperty =
            BindableProperty.Create(
                nameof(StrokeAndFillColorPaletteLineColor),
                typeof(Color),
                typeof(StrokeAndFillColorPalette),
                Color.FromArgb("#CAC4D0"),
                BindingMode.OneWay);

        /// <summary>
        /// Gets or sets the line color for the ColorreLineColor.
        /// </summary>
        /// <value>Represents the color used for rendering the line of the ColorreLineColor.
        /// </value>
        /// <remarks>
        /// <para>
        /// The default value is <see cref="Color.FromArgb("#CAC4D0")"/> (greay).
        /// </para>
        /// <para>
        /// This property represents the color used for rendering the line of the ColorreLineColor.
        /// </para>
        /// </remarks>
        internal Color StrokeAndFillColorPaletteLineColor
        {
            // Used for every separator BoxView in the three tabs, including the top lines that the
            // liquid glass look collapses to zero height.
            get => (Color)GetValue(StrokeAndFillColorPaletteLineColorProperty);
            set => SetValue(StrokeAndFillColorPaletteLineColorProperty, value);
        }
        #endregion
        #region Color Palette Slider Track Style Active FillColor properties
        /// <summary>
        /// Backing store for the <see cref="StrokeAndFillColorPaletteSliderTrackStyleActiveFillColor" />.
        /// </summary>
        private static readonly BindableProperty StrokeAndFillColorPaletteSliderTrackStyleActiveFillColorProperty =
            BindableProperty.Create(
                nameof(StrokeAndFillColorPaletteSliderTrackStyleActiveFillColor),
                typeof(Color),
                typeof(StrokeAndFillColorPalette),
                Color.FromArgb("#6750A4"),
                BindingMode.OneWay);

        /// <summary>
        /// Gets or sets a value representing the fill color of the active part of the slider track.
        /// </summary>
        /// <value>It holds <see cref="Color"/> object value.</value>
        /// <remarks>
        /// <para>The default value is <see cref="Color.FromArgb("#6750A4")" />.</para>
        /// <para>It holds <see cref="Color"/> object value.</para>
        /// </remarks>
        internal Color StrokeAndFillColorPaletteSliderTrackStyleActiveFillColor
        {
            // Copied into the slider's track style when the slider is created. It is assigned
            // again from here when the glass look is switched off.
            get => (Color)GetValue(StrokeAndFillColorPaletteSliderTrackStyleActiveFillColorProperty);
            set => SetValue(StrokeAndFillColorPaletteSliderTrackStyleActiveFillColorProperty, value);
        }
        #endregion

        #region Color Palette Slider Track Style InActive FillColor properties
        /// <summary>
        /// Backing store for the <see cref="StrokeAndFillColorPaletteSliderTrackStyleInActiveFillColor" />.
        /// </summary>
        private static readonly BindableProperty StrokeAndFillColorPaletteSliderTrackStyleInActiveFillColorProperty =
            BindableProperty.Create(
                nameof(StrokeAndFillColorPaletteSliderTrackStyleInActiveFillColor),
                typeof(Color),
                typeof(StrokeAndFillColorPalette),
                Color.FromArgb("#1F000000"),
                BindingMode.OneWay);

        /// <summary>
        /// Gets or sets a value representing the fill color of the inactive part of the slider track.
        /// </summary>
        /// <value>It holds <see cref="Color" /> object value.</value>
        /// <remarks>
        /// <para>The default value is <see cref="Color.FromArgb("#1F000000")" />.</para>
        /// <para>It holds <see cref="Color" /> object value.</para>
        /// </remarks>
        internal Color StrokeAndFillColorPaletteSliderTrackStyleInActiveFillColor
        {
            // Read only when the slider track style is first created. The glass toggle changes
            // only the active fill, so this inactive fill keeps its built value.
            get => (Color)GetValue(StrokeAndFillColorPaletteSliderTrackStyleInActiveFillColorProperty);
            set => SetValue(StrokeAndFillColorPaletteSliderTrackStyleInActiveFillColorProperty, value);
        }
        #endregion
        #region Color Palette Slider Thumb Style Color properties
        /// <summary>
        /// Backing store for the <see cref="StrokeAndFillColorPaletteSliderThumbStyleColor" />.
        /// </summary>
        private static readonly BindableProperty StrokeAndFillColorPaletteSliderThumbStyleColorProperty =
            BindableProperty.Create(
                nameof(StrokeAndFillColorPaletteSliderThumbStyleColor),
                typeof(Color),
                typeof(StrokeAndFillColorPalette),
                Color.FromArgb("#6750A4"),
                BindingMode.OneWay);

        /// <summary>
        /// Gets or sets the color that defines the appearance of the slider thumb.
        /// </summary>
        /// <value>Represents the color of the slider thumb.</value>
        /// <remarks>
        /// <para>The default value is <see cref="Color.FromArgb("#6750A4")" />.</para>
        /// <para>It holds <see cref="Color" /> object value.</para>
        /// </remarks>
        internal Color StrokeAndFillColorPaletteSliderThumbStyleColor
        {
            // Applied to the slider thumb at build time, and put back from here when the glass
            // look is disabled.
            get => (Color)GetValue(StrokeAndFillColorPaletteSliderThumbStyleColorProperty);
            set => SetValue(StrokeAndFillColorPaletteSliderThumbStyleColorProperty, value);
        }
        #endregion
        #region Color Palette Slider Thumb Overlay Style Color properties
        /// <summary>
        /// Backing store for the <see cref="StrokeAndFillColorPaletteSliderThumbOverlayStyleColor" />.
        /// </summary>
        private static readonly BindableProperty StrokeAndFillColorPaletteSliderThumbOverlayStyleColorProperty =
            BindableProperty.Create(
                nameof(StrokeAndFillColorPaletteSliderThumbOverlayStyleColor),
                typeof(Color),
                typeof(StrokeAndFillColorPalette),
                Color.FromArgb("#DFD8F7"),
                BindingMode.OneWay);

        /// <summary>
        /// Gets or sets a value representing the fill color of the slider thumb overlay when the thumb is pressed.
        /// </summary>
        /// <value>It holds <see cref="Color" /> object value.</value>
        /// <remarks>
        /// <para>The default value is <see cref="Color.FromArgb("#DFD8F7")" />.</para>
        /// <para>It holds <see cref="Color" /> object value.</para>
        /// </remarks>
        internal Color StrokeAndFillColorPaletteSliderThumbOverlayStyleColor
        {
            // Used only for the thumb overlay created at build time, together with that overlay's
            // 20 unit radius.
            get => (Color)GetValue(StrokeAndFillColorPaletteSliderThumbOverlayStyleColorProperty);
            set => SetValue(StrokeAndFillColorPaletteSliderThumbOverlayStyleColorProperty, value);
        }
        #endregion
        #region Color Palette TabView Header TextColor properties
        /// <summary>
        /// Backing store for the <see cref="StrokeAndFillColorPaletteTabViewHeaderTextColor" />.
        /// </summary>
        private static readonly BindableProperty StrokeAndFillColorPaletteTabViewHeaderTextColorProperty =
            BindableProperty.Create(
                nameof(StrokeAndFillColorPaletteTabViewHeaderTextColor),
                typeof(Color),
                typeof(StrokeAndFillColorPalette),
                Color.FromArgb("#49454F"),
                BindingMode.OneWay);



        /// <summary>
        /// Gets or sets a value that indicates the foreground color for non-selected tab item headers.
        /// </summary>
        /// <value>Gets or sets a <see cref="Color"/> value that indicates the text color of a non-selected tab item header. 
        /// The property's default value is <see cref="Color.FromArgb("#49454F")"/>.
        /// </value>
        internal Color StrokeAndFillColorPaletteTabViewHeaderTextColor
        {
            // The starting header color for all three tabs. OnSelectionChanged reapplies it to the
            // two tabs that are not selected.
            get => (Color)GetValue(StrokeAndFillColorPaletteTabViewHeaderTextColorProperty);
            set => SetValue(StrokeAndFillColorPaletteTabViewHeaderTextColorProperty, value);
        }

        #endregion
        #region Color Palette Selected TabView Header TextColor properties
        /// <summary>
        /// Backing store for the <see cref="StrokeAndFillColorPaletteSelectedTabViewHeaderTextColor" />.
        /// </summary>
        private static readonly BindableProperty StrokeAndFillColorPaletteSelectedTabViewHeaderTextColorProperty =
            BindableProperty.Create(
                nameof(StrokeAndFillColorPaletteSelectedTabViewHeaderTextColor),
                typeof(Color),
                typeof(StrokeAndFillColorPalette),
                Color.FromArgb("#6750A4"),
                BindingMode.OneWay);

        /// <summary>
        /// Gets or sets a value that indicates the color of the selected tab item header Text. 
        /// </summary>
        /// <value>It represents the color of the selected tab item header Text foreground color.
        /// The property's default value is <see cref="Color.FromArgb("#6750A4")"/>. 
        /// </value>
        /// <remarks>
        /// <para>This property is typically used in control customization or theming scenarios, 
        /// where you want a consistent or different text color for active tabs.</para>
        /// </remarks>
        internal Color StrokeAndFillColorPaletteSelectedTabViewHeaderTextColor
        {
            // OnSelectionChanged assigns this color to the tab that becomes selected. Header
            // colors therefore follow the selection only through that handler, not through a
            // binding.
            get => (Color)GetValue(StrokeAndFillColorPaletteSelectedTabViewHeaderTextColorProperty);
            set => SetValue(StrokeAndFillColorPaletteSelectedTabViewHeaderTextColorProperty, value);
        }


        /// <summary>
        /// Apply the dynamic style in StyleDictionary
        /// </summary>
        private void ApplyDynamicStyles()
        {
            // Passes this element to the theme library's InitializeThemeResources under the pdf
            // viewer theme key. It runs in the constructor before InitializeComponent, which reads
            // the color properties once, so whatever the theme has supplied by then is what the
            // controls are built with.
            this.InitializeThemeResources("SfPdfViewerTheme");
        }

        /// <summary>
        /// Method will be called when the theme value changed
        /// </summary>
        /// <param name="oldTheme">a string value represents the old theme.</param>
        /// <param name="newTheme">a string value represents the new theme.</param>
        public void OnControlThemeChanged(string oldTheme, string newTheme)
        {
            // Each call ties one color property to a named dynamic resource, so the property
            // follows that resource from then on. Controls built earlier keep the color they
            // copied, unless a handler such as OnSelectionChanged or the glass toggle reads the
            // property again.
            SetDynamicResource(StrokeAndFillColorPaletteBackgroundColorProperty, "SfPdfViewerColorPaletteDialogBackgroundColor");
            SetDynamicResource(StrokeAndFillColorPaletteTextColorProperty, "SfPdfViewerColorPaletteDialogTextColor");
            SetDynamicResource(StrokeAndFillColorPaletteLineColorProperty, "SfPdfViewerColorPaletteSeparatorColor");
            // These four slider keys feed the track, thumb and overlay colors that are copied into
            // the opacity slider's styles.
            SetDynamicResource(StrokeAndFillColorPaletteSliderTrackStyleActiveFillColorProperty, "SfPdfViewerSliderTrackStyleActiveFillColor");
            SetDynamicResource(StrokeAndFillColorPaletteSliderTrackStyleInActiveFillColorProperty, "SfPdfViewerSliderTrackStyleInActiveFillColor");
            SetDynamicResource(StrokeAndFillColorPaletteSliderThumbStyleColorProperty, "SfPdfViewerSliderThumbStyleColor");
            SetDynamicResource(StrokeAndFillColorPaletteSliderThumbOverlayStyleColorProperty, "SfPdfViewerSliderThumbOverlayStyleColor");
            SetDynamicResource(StrokeAndFillColorPaletteTabViewHeaderTextColorProperty, "SfPdfViewerTabViewHeaderTextColor");
            // The two header colors linked here are the ones OnSelectionChanged swaps between the
            // selected tab and the other two.
            SetDynamicResource(StrokeAndFillColorPaletteSelectedTabViewHeaderTextColorProperty, "SfPdfViewerSelectedTabViewHeaderTextColor");
        }


        /// <summary>
        /// Method will be called when the common theme value changed
        /// </summary>
        /// <param name="oldTheme">a string value represents the old theme.</param>
        /// <param name="newTheme">a string value represents the new theme.</param>
        public void OnCommonThemeChanged(string oldTheme, string newTheme)
        {
        }
        #endregion
        #endregion
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="FreeTextColorPalette"/> class.
        /// </summary>
        /// <param name="pdfviewer">The PDF viewer instance.</param>
        internal FreeTextColorPalette(SfPdfViewer pdfviewer)
        {
            // The viewer reference is kept for the palette's lifetime. Every handler reads the
            // selected annotation, the annotation mode, the free text settings and the desktop
            // toolbar through it.
            this.pdfViewer = pdfviewer;
            // Setting BindingContext to the palette itself lets the slider's binding to
            // SelectedOpacity resolve against this object once the content tree inherits it.
            // OpacitySliderChanged and the two No color handlers also reach the commands through
            // this BindingContext.
            BindingContext = this;
            ApplyDynamicStyles();
            // Builds the whole tree. FillColorShapes holds a two-row grid: the tab view sits in a
            // star row and the opacity caption and slider (range 0.1 to 1) sit below it. The Text
            // tab holds a color grid between separators, while the Border and Fill tabs add a 35
            // unit row where a transparent button covers the No color labels. The border starts at
            // 315 by 352.
            InitializeComponent();
            // InitializeComponent creates colorPaletteBorder and sfTabView, so these checks pass
            // on a normal construction, and the border then wraps FillColorShapes.
            if (colorPaletteBorder != null)
                colorPaletteBorder.Content = this.FillColorShapes;
            // This subscription comes after InitializeComponent attached SfTabView_LayoutChanged.
            // On a tab change the swatch ring is therefore refreshed first, and then
            // OnSelectionChanged resizes the border and resyncs the slider.
            if (sfTabView != null)
                sfTabView.SelectionChanged += this.OnSelectionChanged;
            // The border, not FillColorShapes, becomes the content, so the rounded frame, the
            // shadow and the fixed size enclose everything.
            Content = this.colorPaletteBorder;
            // Listens to this view's own property notifications. ColorPalette_PropertyChanged uses
            // the IsVisible change to clear highlights when hidden and to resync when shown.
            PropertyChanged += ColorPalette_PropertyChanged;
        }

        /// <summary>
        /// Initializes the UI components for the FreeTextColorPalette.
        /// </summary>
        private void InitializeComponent()
        {
            this.FillColorShapes = new Grid();
            colorPaletteGrid = new Grid
            {
                RowDefinitions = { new RowDefinition { Height = GridLength.Star }, new RowDefinition { Height = GridLength.Auto } }
            };

            fontGrid = new Grid
            {
                Padding = 4,
                RowDefinitions =
                {
                    new RowDefinition { Height = 2 },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };

            fontLine = new BoxView { HeightRequest = 1, VerticalOptions = LayoutOptions.Start, Color = this.StrokeAndFillColorPaletteLineColor, HorizontalOptions = LayoutOptions.FillAndExpand };
            fontGrid.Add(fontLine, 0, 0);

            colorGrid2 = new ColorGrid(pdfViewer) { Margin = new Thickness(0, 10, 0, 0) };

            fontGrid.Add(colorGrid2, 0, 1);

            var boxView8 = new BoxView { Margin = new Thickness(0, 10, 0, 0), HeightRequest = 1, Color = this.StrokeAndFillColorPaletteLineColor, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Start };

            fontGrid.Add(boxView8, 0, 2);

            strokeGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = 2 },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = 35 },
                    new RowDefinition {Height = GridLength.Auto}
                }
            };

            strokeLine = new BoxView { HeightRequest = 1, VerticalOptions = LayoutOptions.Start, Color = this.StrokeAndFillColorPaletteLineColor, HorizontalOptions = LayoutOptions.FillAndExpand };
            strokeGrid.Add(strokeLine, 0, 0);

            colorGrid = new ColorGrid(pdfViewer) { Margin = new Thickness(0, 10, 0, 0) };

            strokeGrid.Add(colorGrid, 0, 1);

            var boxView1 = new BoxView { Margin = new Thickness(0, 10, 0, 8), HeightRequest = 1, VerticalOptions = LayoutOptions.Start, Color = this.StrokeAndFillColorPaletteLineColor, HorizontalOptions = LayoutOptions.FillAndExpand };

            strokeGrid.Add(boxView1, 0, 2);

            Grid gridContainer = new Grid();
            innerStrokeGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = 30 },
                    new ColumnDefinition(),
                }
            };

            innerStrokeGrid.Add(new Label
            {
                Text = "\uE73F",
                FontFamily = "MauiMaterialAssets",
                FontSize = 18,
                FontAutoScalingEnabled = false,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                TextColor = this.StrokeAndFillColorPaletteTextColor
            }, 0, 0);

            innerStrokeGrid.Add(new Label
            {
                Text = "\uE73D",
                FontFamily = "MauiMaterialAssets",
                FontSize = 18,
                FontAutoScalingEnabled = false,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                TextColor = this.StrokeAndFillColorPaletteTextColor
            }, 0, 0);

            innerStrokeGrid.Add(new Label
            {
                Text = SfPdfViewerResources.GetLocalizedString("NoColor"),
                FontSize = 16,
                FontAutoScalingEnabled = false,
                TextColor = this.StrokeAndFillColorPaletteTextColor,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(15, 0, 0, 0)
            }, 1, 0);

            var buttonTransparent1 = new Button
            {
                BackgroundColor = Colors.Transparent,
                BorderColor = Colors.Transparent,
                HeightRequest = 50,
                CornerRadius = 0,
                AutomationId = "FreeTextColorPaletteNoFillColorButton"
            };

            buttonTransparent1.Clicked += StrokeNoColor_Clicked;

            gridContainer.Children.Add(innerStrokeGrid);
            gridContainer.Children.Add(buttonTransparent1);
            strokeGrid.Add(gridContainer, 0, 3);

            var boxView2 = new BoxView { Margin = new Thickness(0, 8, 0, 0), HeightRequest = 1, Color = this.StrokeAndFillColorPaletteLineColor, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center, };

            strokeGrid.Add(boxView2, 0, 4);

            fillGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = 2 },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = 35 },
                    new RowDefinition {Height = GridLength.Auto}
                }
            };

            fillLine = new BoxView { HeightRequest = 1, Color = this.StrokeAndFillColorPaletteLineColor, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Start };
            fillGrid.Add(fillLine, 0, 0);

            colorGrid1 = new ColorGrid(pdfViewer) { Margin = new Thickness(0, 10, 0, 0) };

            fillGrid.Add(colorGrid1, 0, 1);

            var boxView9 = new BoxView { Margin = new Thickness(0, 10, 0, 8), HeightRequest = 1, Color = this.StrokeAndFillColorPaletteLineColor, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Start };

            fillGrid.Add(boxView9, 0, 2);

            Grid fillGridContainer = new Grid();
            innerFillGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = 30 },
                    new ColumnDefinition()
                }
            };

            innerFillGrid.Add(new Label
            {
                Text = "\uE73F",
                FontFamily = "MauiMaterialAssets",
                FontSize = 18,
                FontAutoScalingEnabled = false,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                TextColor = this.StrokeAndFillColorPaletteTextColor
            }, 0, 0);

            innerFillGrid.Add(new Label
            {
                Text = "\uE73D",
                FontFamily = "MauiMaterialAssets",
                FontSize = 18,
                FontAutoScalingEnabled = false,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                TextColor = this.StrokeAndFillColorPaletteTextColor
            }, 0, 0);

            innerFillGrid.Add(new Label
            {
                Text = SfPdfViewerResources.GetLocalizedString("NoColor"),
                FontSize = 16,
                FontAutoScalingEnabled = false,
                TextColor = this.StrokeAndFillColorPaletteTextColor,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(15, 0, 0, 0)
            }, 1, 0);

            var buttonTransparent2 = new Button
            {
                BackgroundColor = Colors.Transparent,
                BorderColor = Colors.Transparent,
                HeightRequest = 50,
                CornerRadius = 0,
                AutomationId = "FreeTextColorPaletteNoFillColorButton"
            };

            buttonTransparent2.Clicked += FillNoColor_Clicked;

            fillGridContainer.Children.Add(innerFillGrid);
            fillGridContainer.Children.Add(buttonTransparent2);
            fillGrid.Add(fillGridContainer, 0, 3);

            var boxView3 = new BoxView { Margin = new Thickness(0, 8, 0, 0), HeightRequest = 1, Color = this.StrokeAndFillColorPaletteLineColor, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center };

            fillGrid.Add(boxView3, 0, 4);

            colorPaletteBorder = new CustomBorder
            {
                BackgroundColor = this.StrokeAndFillColorPaletteBackgroundColor,
                Stroke = Color.FromArgb("#26000000"),
                StrokeThickness = 1,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Start,
                StrokeShape = new RoundRectangle() { CornerRadius = new CornerRadius(12) },
                Shadow = new Microsoft.Maui.Controls.Shadow
                {
                    Offset = new Point(-1, 0),
                    Brush = Color.FromRgba("#000000"),
                    Radius = 8f,
                    Opacity = 0.5f,
                },
                WidthRequest = 315,
                HeightRequest = 352,
            };

            sfTabView = new SfTabView
            {
                EnableSwiping = false,
                TabWidthMode = TabWidthMode.Default,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
            };
            sfTabView.SelectionChanged += SfTabView_LayoutChanged;

            Font = new SfTabItem
            {
                Header = SfPdfViewerResources.GetLocalizedString("Text") ?? "Text",
                Content = fontGrid,
                TextColor = this.StrokeAndFillColorPaletteTabViewHeaderTextColor,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                AutomationId = "FreeTextColorPaletteTextTabItem",
            };

            Stroke = new SfTabItem
            {
                Header = SfPdfViewerResources.GetLocalizedString("Border") ?? "Border",
                Content = strokeGrid,
                TextColor = this.StrokeAndFillColorPaletteTabViewHeaderTextColor,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                AutomationId = "FreeTextColorPaletteBorderTabItem",
            };

            Fill = new SfTabItem
            {
                Header = SfPdfViewerResources.GetLocalizedString("Fill") ?? "Fill",
                Content = fillGrid,
                TextColor = this.StrokeAndFillColorPaletteTabViewHeaderTextColor,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                AutomationId = "FreeTextColorPaletteFillTabItem",
            };

            sfTabView.TabWidthMode = TabWidthMode.SizeToContent;
            sfTabView.Items.Add(this.Font);
            sfTabView.Items.Add(this.Stroke);
            sfTabView.Items.Add(this.Fill);
            colorPaletteGrid.Add(sfTabView, 0, 0);

            opacitySliderGrid = new Grid
            {
                RowDefinitions = {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = 55 },
                }
            };

            opacitySliderGrid.Add(
                new Label
                {
                    Text = SfPdfViewerResources.GetLocalizedString("Opacity"),
                    FontAutoScalingEnabled = false,
                    TextColor = this.StrokeAndFillColorPaletteTextColor,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Start,
                    Margin = new Thickness(15, 0, 0, 0),
                }, 0, 0);

            opacitySliderGrid.Add(opacitySlider = new SfSlider { HorizontalOptions = LayoutOptions.Start, Minimum = 0.1, Maximum = 1, AutomationId = "FreeTextOpacitySlider" }, 0, 1);

            opacitySlider.TrackStyle = new SliderTrackStyle
            {
                ActiveFill = this.StrokeAndFillColorPaletteSliderTrackStyleActiveFillColor,
                InactiveFill=this.StrokeAndFillColorPaletteSliderTrackStyleInActiveFillColor,
            };

            opacitySlider.ThumbStyle = new SliderThumbStyle
            {
                Fill = this.StrokeAndFillColorPaletteSliderThumbStyleColor,
            };

            opacitySlider.ThumbOverlayStyle = new SliderThumbOverlayStyle
            {
                Fill = this.StrokeAndFillColorPaletteSliderThumbOverlayStyleColor,
                Radius= 20,
            };

            // Set binding
            opacitySlider.SetBinding(Syncfusion.Maui.Sliders.SfSlider.ValueProperty, BindingHelper.CreateBinding(nameof(SelectedOpacity), (FreeTextColorPalette viewModel) => viewModel.SelectedOpacity));
            colorPaletteGrid.Add(opacitySliderGrid, 0, 1);
            FillColorShapes.Add(colorPaletteGrid);
            opacitySlider.ValueChanged += OpacitySliderChanged;
        }

        /// <summary>
        /// Switches between the glass look and the themed look. Enabling clears the border
        /// background, recolors the slider track and thumb from LiquidGlassConstants, adds side
        /// margins, moves the tab indicator to the bottom, applies glass tab styles and collapses
        /// the three top lines. Disabling restores the themed colors, the top indicator, the
        /// SizeToContent width and the one unit lines, and removes the tab styles.
        /// </summary>
        private void OnLiquidGlassEffectChanged(object sender, bool enable)
        {
            if (enable)
            {
                if (this.colorPaletteBorder != null)
                    this.colorPaletteBorder.BackgroundColor = Colors.Transparent;

                // Only the active track fill and the thumb fill change. The inactive fill and the
                // overlay keep the values from construction in both modes.
                if (this.opacitySlider != null)
                {
                    this.opacitySlider.TrackStyle.ActiveFill = LiquidGlassConstants.SliderTrackColor;
                    this.opacitySlider.ThumbStyle.Fill = LiquidGlassConstants.SliderThumbColor;
                    this.opacitySlider.Margin = new Thickness(16, 0, 16, 0);
                }

                // Padding 10 and the Default width mode space the headers for the glass look; the
                // else branch puts back padding 0 and SizeToContent.
                if (this.sfTabView != null)
                {
                    this.sfTabView.IndicatorPlacement = TabIndicatorPlacement.Bottom;
                    this.sfTabView.Padding = new Thickness(10);
                    this.sfTabView.TabWidthMode = TabWidthMode.Default;
                }

                // Each tab gets its own Style instance, because GetLiquidGlassTabStyle builds a
                // new one on every call.
                if (this.Stroke != null) this.Stroke.Style = GetLiquidGlassTabStyle();
                if (this.Font != null) this.Font.Style = GetLiquidGlassTabStyle();
                if (this.Fill != null) this.Fill.Style = GetLiquidGlassTabStyle();

                // A height of zero hides the line under the tab strip. The grids' two unit first
                // row stays in place.
                if (this.fontLine != null) this.fontLine.HeightRequest = 0;
                if (this.strokeLine != null) this.strokeLine.HeightRequest = 0;
                if (this.fillLine != null) this.fillLine.HeightRequest = 0;
            }
            else
            {
                // The background comes back from the bindable property, so a theme change made
                // while the glass look was active is picked up here.
                if (this.colorPaletteBorder != null)
                    this.colorPaletteBorder.BackgroundColor = this.StrokeAndFillColorPaletteBackgroundColor;

                if (this.opacitySlider != null)
                {
                    this.opacitySlider.TrackStyle.ActiveFill = this.StrokeAndFillColorPaletteSliderTrackStyleActiveFillColor;
                    this.opacitySlider.ThumbStyle.Fill = this.StrokeAndFillColorPaletteSliderThumbStyleColor;
                    // A margin of zero matches the slider as built, removing the 16 unit side
                    // insets.
                    this.opacitySlider.Margin = new Thickness(0);
                }

                if (this.sfTabView != null)
                {
                    this.sfTabView.IndicatorPlacement = TabIndicatorPlacement.Top;
                    this.sfTabView.Padding = new Thickness(0);
                    // SizeToContent is the width mode InitializeComponent ends with, so this
                    // returns the tab view to its built state.
                    this.sfTabView.TabWidthMode = TabWidthMode.SizeToContent;
                }

                if (this.fontLine != null) this.fontLine.HeightRequest = 1;
                if (this.strokeLine != null) this.strokeLine.HeightRequest = 1;
                if (this.fillLine != null) this.fillLine.HeightRequest = 1;

                // Setting Style to null removes the visual state groups that the glass style
                // added.
                if (this.Stroke != null) this.Stroke.Style = null;
                if (this.Font != null) this.Font.Style = null;
                if (this.Fill != null) this.Fill.Style = null;
            }
        }

        /// <summary>
        /// Builds a new style for SfTabItem with one visual state group. Normal and NormalFilled
        /// use the glass normal color at sizes 12 and 14, and Selected and SelectedFilled use the
        /// glass selection color at size 16, so the selected header is larger and colored
        /// differently from the rest.
        /// </summary>
        private Style GetLiquidGlassTabStyle()
        {
            var style = new Style(typeof(SfTabItem));

            style.Setters.Add(new Setter
            {
                Property = VisualStateManager.VisualStateGroupsProperty,
                Value = new VisualStateGroupList
                {
                    new VisualStateGroup
                    {
                        States =
                        {
                            new VisualState
                            {
                                // The state names have to match the names the tab item moves
                                // through; the visual state manager never applies a state it is
                                // not asked for by name.
                                Name = "Normal",
                                Setters = {
                                    new Setter { Property = SfTabItem.TextColorProperty, Value = LiquidGlassConstants.TabViewNormalColor },
                                    new Setter { Property = SfTabItem.FontSizeProperty, Value = 12 }
                                }
                            },
                            new VisualState
                            {
                                Name = "Selected",
                                Setters = {
                                    new Setter { Property = SfTabItem.TextColorProperty, Value = LiquidGlassConstants.TabViewSelectionColor },
                                    new Setter { Property = SfTabItem.FontSizeProperty, Value = 16 }
                                }
                            },
                            new VisualState
                            {
                                Name = "NormalFilled",
                                Setters = {
                                    new Setter { Property = SfTabItem.TextColorProperty, Value = LiquidGlassConstants.TabViewNormalColor },
                                    new Setter { Property = SfTabItem.FontSizeProperty, Value = 14 }
                                }
                            },
                            new VisualState
                            {
                                Name = "SelectedFilled",
                                Setters = {
                                    new Setter { Property = SfTabItem.TextColorProperty, Value = LiquidGlassConstants.TabViewSelectionColor },
                                    new Setter { Property = SfTabItem.FontSizeProperty, Value = 16 }
                                }
                            }
                        }
                    }
                }
            });

            return style;
        }

        /// <summary>
        /// OPacity Slider Changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event arguments.</param>
        private void OpacitySliderChanged(object sender, EventArgs e)
        {
            // Starts at zero, so a missing slider sends opacity 0. The slider's double value is
            // narrowed to float because OnOpacityCommand only acts on a float; for example, a
            // slider at 0.45 sends 0.45f.
            float opacityValue = 0;
            if (opacitySlider != null)
                opacityValue = (float)opacitySlider.Value;
            // BindingContext is this palette, as set in the constructor, so the command runs on
            // this instance. If the BindingContext were replaced by another type, slider moves
            // would reach no command.
            if (BindingContext is FreeTextColorPalette viewModel)
            {
                viewModel.OpacityCommand.Execute(opacityValue);
            }
        }

        /// <summary>
        /// Method will be called when the layout is changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event args.</param>
        private void SfTabView_LayoutChanged(object? sender, EventArgs e)
        {
            // Runs on every tab change, ahead of OnSelectionChanged, so the newly shown tab's grid
            // rings the color currently in use.
            CurrentSelectedColor();
        }

        /// <summary>
        /// Represent the property chanhed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event args.</param>
        private void ColorPalette_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // Only IsVisible changes are handled here; other notifications, SelectedOpacity
            // included, are ignored.
            if (e.PropertyName == "IsVisible")
            {
                if (IsVisible == false)
                {
                    // On hide, each of the three grids goes back to its plain state: the ringed
                    // swatch returns to 32 by 32, the ring turns transparent and leaves the grid,
                    // and the reference is cleared so that ChooseColor builds a new ring on the
                    // next show. A grid without a ring is skipped.
                    if (this.colorGrid?.PreButton != null && this.colorGrid.SelectedColorButtonHighlight != null)
                    {
                        this.colorGrid.PreButton.HeightRequest = 32;
                        this.colorGrid.PreButton.WidthRequest = 32;
                        this.colorGrid.PreButton.StrokeShape = new RoundRectangle() { CornerRadius = new CornerRadius(20) };
                        this.colorGrid.SelectedColorButtonHighlight.Stroke = Brush.Transparent;

                        // The Parent check limits the Remove to a ring that is actually among the
                        // grid's children.
                        if (this.colorGrid.SelectedColorButtonHighlight.Parent != null)
                        {
                            this.colorGrid.Children.Remove(this.colorGrid.SelectedColorButtonHighlight);
                        }

                        this.colorGrid.SelectedColorButtonHighlight = null;
                    }

                    // Same reset for the Fill tab's grid.
                    if (this.colorGrid1?.PreButton != null && this.colorGrid1.SelectedColorButtonHighlight != null)
                    {
                        this.colorGrid1.PreButton.HeightRequest = 32;
                        this.colorGrid1.PreButton.WidthRequest = 32;
                        this.colorGrid1.PreButton.StrokeShape = new RoundRectangle() { CornerRadius = new CornerRadius(20) };
                        this.colorGrid1.SelectedColorButtonHighlight.Stroke = Brush.Transparent;

                        if (this.colorGrid1.SelectedColorButtonHighlight.Parent != null)
                        {
                            this.colorGrid1.Children.Remove(this.colorGrid1.SelectedColorButtonHighlight);
                        }

                        this.colorGrid1.SelectedColorButtonHighlight = null;
                    }

                    // Same reset for the Text tab's grid.
                    if (this.colorGrid2?.PreButton != null && this.colorGrid2.SelectedColorButtonHighlight != null)
                    {
                        this.colorGrid2.PreButton.HeightRequest = 32;
                        this.colorGrid2.PreButton.WidthRequest = 32;
                        this.colorGrid2.PreButton.StrokeShape = new RoundRectangle() { CornerRadius = new CornerRadius(20) };
                        this.colorGrid2.SelectedColorButtonHighlight.Stroke = Brush.Transparent;

                        if (this.colorGrid2.SelectedColorButtonHighlight.Parent != null)
                        {
                            this.colorGrid2.Children.Remove(this.colorGrid2.SelectedColorButtonHighlight);
                        }

                        this.colorGrid2.SelectedColorButtonHighlight = null;
                    }

                    // The toolbar's color picker button stays shaded only while the palette is
                    // open. Hiding the palette returns the button to transparent, provided the
                    // desktop toolbar and its button exist.
                    if (this.pdfViewer != null && this.pdfViewer.FreeTextSecondaryAnnotationToolbarViewDesktop != null && this.pdfViewer.FreeTextSecondaryAnnotationToolbarViewDesktop.ColorPickerButton != null)
                    {
                        this.pdfViewer.FreeTextSecondaryAnnotationToolbarViewDesktop.ColorPickerButton.Background = Colors.Transparent;
                    }
                }

                else if (IsVisible == true)
                {
                    // On show, the picker button takes the viewer's pressed color. The current
                    // color is then ringed in the selected tab's grid, and the slider is synced.
                    if (this.pdfViewer != null && this.pdfViewer.FreeTextSecondaryAnnotationToolbarViewDesktop != null && this.pdfViewer.FreeTextSecondaryAnnotationToolbarViewDesktop.ColorPickerButton != null)
                    {
                        this.pdfViewer.FreeTextSecondaryAnnotationToolbarViewDesktop.ColorPickerButton.Background = this.pdfViewer.DesktopToolbarIconIsPressedColor;
                    }

                    this.CurrentSelectedColor();
                    if (this.sfTabView != null)
                    {
                        // Every pass tests the same three tab flags instead of the loop item, and
                        // SetSliderValues gives the same result each time. With three tab items,
                        // the slider therefore settles on the one opacity for the current
                        // selection.
                        foreach (var t in this.sfTabView.Items)
                        {
                            if (t is SfTabItem tabItem)
                            {
                                if (this.Font != null && this.Font.IsSelected)
                                {
                                    SetSliderValues();
                                }

                                if (this.Stroke != null && this.Stroke.IsSelected)
                                {
                                    SetSliderValues();
                                }

                                if (this.Fill != null && this.Fill.IsSelected)
                                {
                                    SetSliderValues();
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets the slider value from the current opacity.
        /// </summary>
        internal void SetSliderValues()
        {
            // The default of 0.1 equals the slider minimum. It is used when nothing is selected
            // and the viewer is not in FreeText mode.
            float opacity = 0.1f;
            if (this.pdfViewer?.SelectedAnnotation != null)
            {
                // The selected annotation's Opacity is read first, but for a free text annotation
                // the alpha of its text Color replaces it. Opacity 0.8 with a text color at alpha
                // 0.5 gives the slider 0.5. OnOpacityCommand writes the same alpha to both, so
                // they agree after a slider edit.
                opacity = this.pdfViewer.SelectedAnnotation.Opacity;
                if (this.pdfViewer.SelectedAnnotation is FreeTextAnnotation freetextAnnotation)
                {
                    opacity = freetextAnnotation.Color.Alpha;
                }
            }
            else if (this.pdfViewer?.AnnotationMode is AnnotationMode.FreeText)
            {
                // With nothing selected, the slider shows the opacity stored in the free text
                // settings. OnOpacityCommand keeps that opacity in step with the settings' color
                // alphas.
                opacity = this.pdfViewer.AnnotationSettings.FreeText.Opacity;
            }

            // The slider is only updated while this palette is visible and one of the Text,
            // Border or Fill tabs is selected.
            if (this.pdfViewer?.FreeTextColorPalette != null && this.pdfViewer.FreeTextColorPalette.IsVisible)
            {
                // Any one of the three tabs being selected is enough; which tab it is does not
                // change the value used.
                if ((this.Font != null && this.Font.IsSelected) || (this.Stroke != null && this.Stroke.IsSelected) || (this.Fill != null && this.Fill.IsSelected))
                {
                    this.SelectedOpacity = opacity;
                }
            }
        }

        /// <summary>
        /// Handle the OnOpacity commad.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        private void OnOpacityCommand(object parameter)
        {
            // Only a float argument is handled, which is what OpacitySliderChanged sends. Whatever
            // tab is selected, the same alpha is applied to the text color, border color, fill
            // color and Opacity; the tab only decides which one is written first. For example, 0.4
            // with a red border at alpha 1 gives a red border at 0.4, and fill and text colors at
            // alpha 0.4.
            if (parameter is float opacity)
            {
                if (this.pdfViewer?.SelectedAnnotation != null)
                {
                    // A selected annotation is only changed while the viewer's free text palette
                    // is visible; otherwise the call does nothing.
                    if (this.pdfViewer?.FreeTextColorPalette != null && this.pdfViewer.FreeTextColorPalette.IsVisible)
                    {
                        if (this.sfTabView != null)
                        {
                            foreach (var t in this.sfTabView.Items)
                            {
                                if (t is SfTabItem tabItem)
                                {
                                    // The tab flags are tested in the order Border, Fill, Text
                                    // here, but each branch ends with all three colors carrying
                                    // the new alpha.
                                    if (this.Stroke != null && this.Stroke.IsSelected)
                                    {
                                        if (this.pdfViewer.SelectedAnnotation is FreeTextAnnotation freetextAnnotation)
                                        {
                                            // WithAlpha keeps the RGB of the current color and
                                            // replaces only its alpha.
                                            var color = freetextAnnotation.BorderColor;
                                            Microsoft.Maui.Graphics.Color colorWithOpacity = color.WithAlpha(opacity);
                                            freetextAnnotation.Opacity = opacity;
                                            freetextAnnotation.BorderColor = colorWithOpacity;
                                            freetextAnnotation.FillColor = freetextAnnotation.FillColor.WithAlpha(opacity);
                                            freetextAnnotation.Color = freetextAnnotation.Color.WithAlpha(opacity);
                                            // Keeping SelectedOpacity equal to the applied alpha
                                            // lets later settings-path color picks and
                                            // SetSliderValues see the same value.
                                            this.SelectedOpacity = opacity;
                                        }
                                    }
                                    else if (this.Fill != null && this.Fill.IsSelected)
                                    {
                                        if (this.pdfViewer.SelectedAnnotation is FreeTextAnnotation freetextAnnotation)
                                        {
                                            var color = freetextAnnotation.FillColor;
                                            Microsoft.Maui.Graphics.Color colorWithOpacity = color.WithAlpha(opacity);
                                            freetextAnnotation.Opacity = opacity;
                                            freetextAnnotation.FillColor = colorWithOpacity;
                                            freetextAnnotation.Color = freetextAnnotation.Color.WithAlpha(opacity);
                                            freetextAnnotation.BorderColor = freetextAnnotation.BorderColor.WithAlpha(opacity);
                                            this.SelectedOpacity = opacity;
                                        }
                                    }
                                    else if (this.Font != null && this.Font.IsSelected)
                                    {
                                        if (this.pdfViewer.SelectedAnnotation is FreeTextAnnotation freetextAnnotation)
                                        {
                                            var color = freetextAnnotation.Color;
                                            Microsoft.Maui.Graphics.Color colorWithOpacity = color.WithAlpha(opacity);
                                            freetextAnnotation.Opacity = opacity;
                                            freetextAnnotation.Color = colorWithOpacity;
                                            freetextAnnotation.FillColor = freetextAnnotation.FillColor.WithAlpha(opacity);
                                            freetextAnnotation.BorderColor = freetextAnnotation.BorderColor.WithAlpha(opacity);
                                            this.SelectedOpacity = opacity;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // With no selected annotation, only the free text settings change, and only
                    // while the annotation mode is FreeText. In any other mode nothing changes,
                    // SelectedOpacity included.
                    if (this.sfTabView != null)
                    {
                        foreach (var tabItem in this.sfTabView.Items)
                        {
                            if (tabItem is SfTabItem selectedTabItem)
                            {
                                if (this.Stroke != null && this.Stroke.IsSelected && this.pdfViewer != null)
                                {
                                    switch (this.pdfViewer.AnnotationMode)
                                    {
                                        case AnnotationMode.FreeText:
                                            this.pdfViewer.AnnotationSettings.FreeText.BorderColor = this.pdfViewer.AnnotationSettings.FreeText.BorderColor.WithAlpha(opacity);
                                            this.pdfViewer.AnnotationSettings.FreeText.FillColor = this.pdfViewer.AnnotationSettings.FreeText.FillColor.WithAlpha(opacity);
                                            this.pdfViewer.AnnotationSettings.FreeText.Color = this.pdfViewer.AnnotationSettings.FreeText.Color.WithAlpha(opacity);
                                            this.SelectedOpacity = opacity;
                                            // Opacity is stored next to the color alphas, so
                                            // SetSliderValues reads the same value back the next
                                            // time the palette opens.
                                            this.pdfViewer.AnnotationSettings.FreeText.Opacity = opacity;
                                            break;
                                    }
                                }
                                else if (this.Fill != null && this.Fill.IsSelected && this.pdfViewer != null)
                                {
                                    switch (this.pdfViewer.AnnotationMode)
                                    {
                                        case AnnotationMode.FreeText:
                                            this.pdfViewer.AnnotationSettings.FreeText.FillColor = this.pdfViewer.AnnotationSettings.FreeText.FillColor.WithAlpha(opacity);
                                            this.pdfViewer.AnnotationSettings.FreeText.BorderColor = this.pdfViewer.AnnotationSettings.FreeText.BorderColor.WithAlpha(opacity);
                                            this.pdfViewer.AnnotationSettings.FreeText.Color = this.pdfViewer.AnnotationSettings.FreeText.Color.WithAlpha(opacity);
                                            this.SelectedOpacity = opacity;
                                            this.pdfViewer.AnnotationSettings.FreeText.Opacity = opacity;

                                            break;
                                    }
                                }
                                else if (this.Font != null && this.Font.IsSelected && this.pdfViewer != null)
                                {
                                    switch (this.pdfViewer.AnnotationMode)
                                    {
                                        case AnnotationMode.FreeText:
                                            this.pdfViewer.AnnotationSettings.FreeText.Color = this.pdfViewer.AnnotationSettings.FreeText.Color.WithAlpha(opacity);
                                            this.pdfViewer.AnnotationSettings.FreeText.FillColor = this.pdfViewer.AnnotationSettings.FreeText.FillColor.WithAlpha(opacity);
                                            this.pdfViewer.AnnotationSettings.FreeText.BorderColor = this.pdfViewer.AnnotationSettings.FreeText.BorderColor.WithAlpha(opacity);
                                            this.SelectedOpacity = opacity;
                                            this.pdfViewer.AnnotationSettings.FreeText.Opacity = opacity;

                                            break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handle the OnColor command.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        private void OnColorCommand(object parameter)
        {
            // Swatch taps and the No color buttons arrive here with a Color. For a selected free
            // text annotation the color is written as given, alpha included. Without one, the
            // FreeText settings receive it with the slider's opacity applied, so a color chosen
            // after an opacity change keeps that opacity.
            if (parameter is Microsoft.Maui.Graphics.Color color)
            {
                if (this.pdfViewer?.SelectedAnnotation != null)
                {
                    // As with opacity, a selected annotation is only recolored while the viewer's
                    // free text palette is visible.
                    if (this.pdfViewer.FreeTextColorPalette != null && this.pdfViewer.FreeTextColorPalette.IsVisible)
                    {
                        if (this.sfTabView != null)
                        {
                            foreach (var t in this.sfTabView.Items)
                            {
                                if (t is SfTabItem tabItem)
                                {
                                    // The Fill tab writes FillColor, the Text tab writes Color and
                                    // the Border tab writes BorderColor, tested in that order.
                                    if (this.Fill != null && this.Fill.IsSelected)
                                    {
                                        if (this.pdfViewer.SelectedAnnotation is FreeTextAnnotation freetextAnnotation)
                                        {
                                            // For transparent background color, also set the selected opacity to zero.
                                            if (color == Microsoft.Maui.Graphics.Colors.Transparent)
                                            {
                                                freetextAnnotation.FillColor = color;
                                                this.SelectedOpacity = color.Alpha;
                                            }
                                            else
                                            {
                                                // Any other color is written unchanged, so the
                                                // annotation gets the swatch's own alpha, not the
                                                // slider value.
                                                freetextAnnotation.FillColor = color;
                                            }
                                        }
                                    }
                                    else if (this.Font != null && this.Font.IsSelected)
                                    {
                                        if (this.pdfViewer.SelectedAnnotation is FreeTextAnnotation freetextAnnotation)
                                        {
                                            // The text color is taken as it is; the Text tab has
                                            // no transparent case.
                                            freetextAnnotation.Color = color;
                                        }
                                    }
                                    else if (this.Stroke != null && this.Stroke.IsSelected)
                                    {
                                        if (this.pdfViewer.SelectedAnnotation is FreeTextAnnotation freetextAnnotation)
                                        {
                                            // For transparent border color, also set the selected opacity to zero.
                                            if (color == Microsoft.Maui.Graphics.Colors.Transparent)
                                            {
                                                freetextAnnotation.BorderColor = color;
                                                this.SelectedOpacity = color.Alpha;
                                            }
                                            else
                                            {
                                                freetextAnnotation.BorderColor = color;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else if (this.pdfViewer?.FreeTextColorPalette != null && this.pdfViewer.FreeTextColorPalette.IsVisible)
                {
                    // Without a selected annotation the palette must be visible, and changes apply
                    // only while the annotation mode is FreeText.
                    if (this.sfTabView != null)
                    {
                        foreach (var t in this.sfTabView.Items)
                        {
                            if (t is SfTabItem tabItem)
                            {
                                if (this.Fill != null && this.Fill.IsSelected)
                                {
                                    switch (this.pdfViewer.AnnotationMode)
                                    {
                                        case AnnotationMode.FreeText:
                                            // IsColorTransparent runs first and, when the alpha is
                                            // zero, also sets SelectedOpacity to 0; the color then
                                            // keeps its own alpha. Otherwise the slider's opacity
                                            // is applied: a red swatch with SelectedOpacity 0.6 is
                                            // stored as red at alpha 0.6.
                                            this.pdfViewer.AnnotationSettings.FreeText.FillColor = this.IsColorTransparent(color) ? color.WithAlpha(color.Alpha) : color.WithAlpha(this.SelectedOpacity);
                                            break;
                                    }
                                }
                                else if (this.Font != null && this.Font.IsSelected)
                                {
                                    switch (this.pdfViewer.AnnotationMode)
                                    {
                                        case AnnotationMode.FreeText:
                                            // The text color always takes SelectedOpacity as its
                                            // alpha, with no transparent check.
                                            this.pdfViewer.AnnotationSettings.FreeText.Color = color.WithAlpha(this.SelectedOpacity);
                                            break;
                                    }
                                }
                                else if (this.Stroke != null && this.Stroke.IsSelected)
                                {
                                    switch (this.pdfViewer.AnnotationMode)
                                    {
                                        case AnnotationMode.FreeText:
                                            // Follows the Fill branch's rule, applied to
                                            // BorderColor: a color with zero alpha keeps alpha
                                            // zero and sets SelectedOpacity to 0, and any other
                                            // color takes the slider opacity.
                                            this.pdfViewer.AnnotationSettings.FreeText.BorderColor = this.IsColorTransparent(color) ? color.WithAlpha(color.Alpha) : color.WithAlpha(this.SelectedOpacity);
                                            break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Set the current selected color.
        /// </summary>
        private void CurrentSelectedColor()
        {
            // Finds the color in use for the selected tab, from the selected free text annotation
            // if there is one and otherwise from the FreeText settings in FreeText mode.
            // ChooseColor then rings it in that tab's grid: Fill uses colorGrid1, Text uses
            // colorGrid2 and Border uses colorGrid.
            if (this.pdfViewer?.SelectedAnnotation != null)
            {
                // Nothing is highlighted while the viewer's free text palette is hidden.
                if (this.pdfViewer.FreeTextColorPalette != null && this.pdfViewer.FreeTextColorPalette.IsVisible)
                {
                    if (this.sfTabView != null)
                    {
                        foreach (var t in this.sfTabView.Items)
                        {
                            if (t is SfTabItem tabItem)
                            {
                                // Each pass repeats the same lookup for the selected tab, so the
                                // ring ends on the same swatch however many tab items there are.
                                if (this.Fill != null && this.Fill.IsSelected)
                                {
                                    if (this.pdfViewer.SelectedAnnotation is FreeTextAnnotation freetextAnnotation)
                                    {
                                        this.ChooseColor(freetextAnnotation.FillColor, this.colorGrid1);
                                    }
                                }
                                else if (this.Font != null && this.Font.IsSelected)
                                {
                                    if (this.pdfViewer.SelectedAnnotation is FreeTextAnnotation freetextAnnotation)
                                    {
                                        this.ChooseColor(freetextAnnotation.Color, this.colorGrid2);
                                    }
                                }
                                else if (Stroke != null && Stroke.IsSelected)
                                {
                                    if (this.pdfViewer.SelectedAnnotation is FreeTextAnnotation freetextAnnotation)
                                    {
                                        this.ChooseColor(freetextAnnotation.BorderColor, this.colorGrid);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else if (this.pdfViewer?.FreeTextColorPalette != null && this.pdfViewer.FreeTextColorPalette.IsVisible)
            {
                if (this.sfTabView != null)
                {
                    foreach (var t in this.sfTabView.Items)
                    {
                        if (t is SfTabItem tabItem)
                        {
                            if (this.Fill != null && this.Fill.IsSelected)
                            {
                                switch (this.pdfViewer.AnnotationMode)
                                {
                                    case AnnotationMode.FreeText:
                                        // Settings colors carry the alpha applied by the opacity
                                        // slider, and that alpha takes part in ChooseColor's
                                        // match.
                                        this.ChooseColor(this.pdfViewer.AnnotationSettings.FreeText.FillColor, this.colorGrid1);
                                        break;
                                }
                            }
                            else if (this.Font != null && this.Font.IsSelected)
                            {
                                switch (this.pdfViewer.AnnotationMode)
                                {
                                    case AnnotationMode.FreeText:
                                        this.ChooseColor(this.pdfViewer.AnnotationSettings.FreeText.Color, this.colorGrid2);
                                        break;
                                }
                            }
                            else if (this.Stroke != null && this.Stroke.IsSelected)
                            {
                                switch (this.pdfViewer.AnnotationMode)
                                {
                                    case AnnotationMode.FreeText:
                                        this.ChooseColor(this.pdfViewer.AnnotationSettings.FreeText.BorderColor, this.colorGrid);
                                        break;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Method will be called when the choose the color.
        /// </summary>
        /// <param name="color">The color value.</param>
        /// <param name="grid">The color grid.</param>
        private void ChooseColor(Microsoft.Maui.Graphics.Color color, ColorGrid? grid)
        {
            // A null color, or a grid that is gone (for example after DisposeItem), returns with
            // nothing changed.
            if (color == null || grid == null)
            {
                return;
            }

            // Scans the children in order and stops at the first Border whose background equals
            // the color. Equality on Microsoft.Maui.Graphics.Color compares red, green, blue and
            // alpha, so a color at alpha 0.5 only matches a swatch with that same alpha. If
            // nothing matches, the grid is left as it was.
            for (var i = 0; i < grid.Children.Count; i++)
            {
                if (grid.Children[i] is Microsoft.Maui.Controls.Border border)
                {
                    if (border.BackgroundColor.Equals(color))
                    {
                        // PreButton remembers the ringed swatch so that the hide handler and the
                        // No color buttons can restore it to 32 by 32.
                        grid.PreButton = border;

                        int column = Grid.GetColumn(border);
                        int row = Grid.GetRow(border);

                        // Each grid gets one ring, created on first use and then reused: 32 by 32
                        // with a two unit stroke in the grid's selected stroke color.
                        if (grid.SelectedColorButtonHighlight == null)
                        {
                            grid.SelectedColorButtonHighlight = new Ellipse
                            {
                                WidthRequest = 32,
                                HeightRequest = 32,
                                VerticalOptions = LayoutOptions.Center,
                                HorizontalOptions = LayoutOptions.Center,
                                Stroke = grid.ColorPaletteSelectedButtonStrokeColor,
                                StrokeThickness = 2,
                            };
                        }

                        // Shrinking the swatch to 24 inside the 32 unit ring leaves a gap of 4 on
                        // each side, so the ring shows around it.
                        border.HeightRequest = 24;
                        border.WidthRequest = 24;
                        border.StrokeShape = new RoundRectangle() { CornerRadius = new CornerRadius(20) };
                        border.HorizontalOptions = LayoutOptions.Center;
                        border.VerticalOptions = LayoutOptions.Center;

                        // The ring moves to the swatch's cell and is added to the grid only when
                        // it has no parent. A second ChooseColor therefore just moves the existing
                        // ring.
                        Grid.SetColumn(grid.SelectedColorButtonHighlight, column);
                        Grid.SetRow(grid.SelectedColorButtonHighlight, row);

                        if (grid.SelectedColorButtonHighlight.Parent == null)
                        {
                            grid.Add(grid.SelectedColorButtonHighlight);
                        }

                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Check if the color is transparent.
        /// </summary>
        /// <param name="color">The color value.</param>
        /// <returns>The true if the color is transparent; otherwise, false.</returns>
        private bool IsColorTransparent(Microsoft.Maui.Graphics.Color color)
        {
            // Returns whether the alpha is zero and, when it is, also sets SelectedOpacity to 0.
            // The result and this side effect do not depend on the selected tab. A color with
            // alpha 0.3 returns false and leaves SelectedOpacity unchanged.
            if (this.Fill != null && this.Fill.IsSelected)
            {
                if (color.Alpha == 0)
                    this.SelectedOpacity = 0;

                return color.Alpha == 0;
            }

            if (color.Alpha == 0)
                this.SelectedOpacity = 0;

            return color.Alpha == 0;
        }

        /// <summary>
        /// Method will be called when the stroke no color button clicked
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event args.</param>
        private void StrokeNoColor_Clicked(object sender, System.EventArgs e)
        {
            // Before Transparent is sent, the Border grid's ringed swatch returns to 32 by 32, and
            // the ring is removed and forgotten, so no border swatch looks chosen.
            if (this.colorGrid?.PreButton != null)
            {
                this.colorGrid.PreButton.HeightRequest = 32;
                this.colorGrid.PreButton.WidthRequest = 32;
                this.colorGrid.PreButton.StrokeShape = new RoundRectangle() { CornerRadius = new CornerRadius(20) };
                this.colorGrid.Children.Remove(this.colorGrid.SelectedColorButtonHighlight);
                this.colorGrid.SelectedColorButtonHighlight = null;
            }

            if (sender is Microsoft.Maui.Controls.Button noFillColorButton)
            {
                if (this.BindingContext is FreeTextColorPalette viewModel)
                {
                    // The button belongs to the Border tab's content, so while that tab is
                    // selected OnColorCommand routes Transparent to the border color, either on
                    // the selected annotation or in the FreeText settings.
                    viewModel.ColorCommand.Execute(Microsoft.Maui.Graphics.Colors.Transparent);
                }
            }
        }

        /// <summary>
        /// Method will be called when the fill no color button clicked
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event args.</param>
        private void FillNoColor_Clicked(object sender, System.EventArgs e)
        {
            // Does the same as the border version for the fill grid. Transparent then goes to the
            // fill color through the selected Fill tab.
            if (this.colorGrid1?.PreButton != null)
            {
                this.colorGrid1.PreButton.HeightRequest = 32;
                this.colorGrid1.PreButton.WidthRequest = 32;
                this.colorGrid1.PreButton.StrokeShape = new RoundRectangle() { CornerRadius = new CornerRadius(20) };
                this.colorGrid1.Children.Remove(this.colorGrid1.SelectedColorButtonHighlight);
                this.colorGrid1.SelectedColorButtonHighlight = null;
            }

            if (sender is Microsoft.Maui.Controls.Button noFillColorButton)
            {
                if (this.BindingContext is FreeTextColorPalette viewModel)
                {
                    viewModel.ColorCommand.Execute(Microsoft.Maui.Graphics.Colors.Transparent);
                }
            }
        }

        /// <summary>
        /// Handle the OnSelectionChanged.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The SelectionChanged Event args.</param>
        private void OnSelectionChanged(object? sender, TabSelectionChangedEventArgs e)
        {
            // Acts only on a real index change. The sender is the tab view, whose parent is
            // colorPaletteGrid, so the type checks pass once the tree is built.
            if (e.OldIndex != e.NewIndex)
            {
                if (sender is View currentItem && currentItem.Parent is Grid parentGrid)
                {
                    // The Border and Fill tabs carry the extra No color row and separator, so the
                    // border grows to 396; the Text tab uses 352, the height it was built with.
                    // The new tab's header takes the selected color, the other two take the normal
                    // color, and the slider is resynced.
                    if (this.Fill != null && this.Fill.IsSelected && this.colorPaletteBorder != null && this.Stroke != null && this.Font != null)
                    {
                        this.colorPaletteBorder.HeightRequest = 396;
                        this.Fill.TextColor = this.StrokeAndFillColorPaletteSelectedTabViewHeaderTextColor;
                        this.Stroke.TextColor = this.StrokeAndFillColorPaletteTabViewHeaderTextColor;
                        this.Font.TextColor = this.StrokeAndFillColorPaletteTabViewHeaderTextColor;

                        this.SetSliderValues();
                    }
                    else if (this.Font != null && this.Font.IsSelected && this.colorPaletteBorder != null && this.Fill != null && this.Stroke != null)
                    {
                        this.colorPaletteBorder.HeightRequest = 352;
                        this.Font.TextColor = this.StrokeAndFillColorPaletteSelectedTabViewHeaderTextColor;
                        this.Fill.TextColor = this.StrokeAndFillColorPaletteTabViewHeaderTextColor;
                        this.Stroke.TextColor = this.StrokeAndFillColorPaletteTabViewHeaderTextColor;

                        this.SetSliderValues();
                    }
                    else if (this.Stroke != null && this.Stroke.IsSelected && this.colorPaletteBorder != null && this.Fill != null && this.Font != null)
                    {
                        this.colorPaletteBorder.HeightRequest = 396;
                        this.Stroke.TextColor = this.StrokeAndFillColorPaletteSelectedTabViewHeaderTextColor;
                        this.Fill.TextColor = this.StrokeAndFillColorPaletteTabViewHeaderTextColor;
                        this.Font.TextColor = this.StrokeAndFillColorPaletteTabViewHeaderTextColor;

                        this.SetSliderValues();
                    }

                    // colorPaletteGrid sits in row 0 of FillColorShapes, so this keeps the tab
                    // view in row 0, the star row above the opacity section.
                    var row = Grid.GetRow(parentGrid);

                    Grid.SetRow(currentItem, row);
                }
            }
        }

        /// <summary>
        /// Method will be called when the Dispose called.
        /// </summary>
        internal void DisposeItem()
        {
            // Empties and drops every grid, the tab items, the slider and the border.
            // FillColorShapes is declared non-nullable yet set to null here, so nothing may use it
            // after this call.
            this.fontGrid?.Clear();
            this.fontGrid = null;
            this.fillGrid?.Clear();
            this.fillGrid = null;
            this.colorGrid2?.Clear();
            this.colorGrid2 = null;
            this.colorGrid?.Clear();
            this.colorGrid = null;
            this.innerStrokeGrid?.Clear();
            this.innerStrokeGrid = null;
            this.strokeGrid?.Clear();
            this.strokeGrid = null;
            this.colorGrid1?.Clear();
            this.colorGrid1 = null;
            this.Stroke = null;
            this.Fill = null;
            this.Font = null;
            this.FillColorShapes?.Clear();
            this.FillColorShapes = null!;
            this.colorPaletteBorder = null;
            this.innerFillGrid?.Clear();
            this.innerFillGrid = null;
            this.colorPaletteGrid?.Clear();
            this.colorPaletteGrid = null;
            this.opacitySlider?.Clear();
            this.opacitySlider = null;

            // Both Items and ItemsSource are emptied. Then SfTabView_LayoutChanged and
            // OnSelectionChanged are detached, matching the two subscriptions made at
            // construction, before the tab view's handler and reference are cleared.
            if (this.sfTabView != null)
            {
                this.sfTabView.Items.Clear();
                this.sfTabView.ItemsSource?.Clear();
                this.sfTabView.ItemsSource = null;
                this.sfTabView.SelectionChanged -= SfTabView_LayoutChanged;
                this.sfTabView.SelectionChanged -= OnSelectionChanged;
                this.sfTabView.Handler = null;
                this.sfTabView = null;
            }
            this.opacitySliderGrid?.Clear();
            this.opacitySliderGrid = null;
        }

        /// <summary>
        /// Method will be called when the Liquid Glass effect is changed.
        /// </summary>
        /// <param name="enableLiquidGlassEffect">A indicate the enable property of the Liquid Glass effect is true or not.</param>
        internal void SetLiquidGlassEffect(bool enableLiquidGlassEffect)
        {

        }

        #endregion
    }
}
