/*
 * Builds and runs the mobile redaction properties panel for an SfPdfViewer: a scrollable form
 * whose controls edit the fill color, overlay text options, font, outline and fill swatches and
 * opacity held in the Selected* properties of this view. Event handlers write each edit into those
 * properties, while the four color swatches share one color picker overlay and the two font
 * pickers share two lazily built list popups, all hosted in the viewer's ToolbarGridView rather
 * than inside this view. SetRedactionSettingsValue reloads the values from the viewer's selected
 * redaction mark, or from its RedactionSettings when none is selected, and both header buttons end
 * with that reload before raising CloseRequested. Create raises CreateRequested before the reload,
 * so its handlers still see the edited values. Theme colors come from bindable properties mapped
 * to dynamic resources, and Dispose detaches handlers, hosted popups and references in an order
 * where each step still needs fields the next one clears.
 */
namespace Syncfusion.Maui.PdfViewer
{
    using Microsoft.Maui.Controls.Shapes;
    using Microsoft.Maui.Layouts;
    using Syncfusion.Maui.Buttons;
    using Syncfusion.Maui.Core;
    using Syncfusion.Maui.Core.Hosting;
    using Syncfusion.Maui.Core.Internals;
    using Syncfusion.Maui.Sliders;
    using Syncfusion.Maui.Themes;
    using System;
    using System.ComponentModel;
    using System.Globalization;
    using System.Linq;
    using System.Windows.Input;

    /// <summary>
    /// The control that shows up when the redaction icon is clicked, containing options to customize markers before they are placed over page content.
    /// </summary>
    internal class RedactionDialogMobile : ContentView, INotifyPropertyChanged, IThemeElement
    {
        #region Fields

        /// <summary>
        /// The pdfViewer.
        /// </summary>
        private SfPdfViewer? pdfViewer;
        
        /// <summary>
        /// The color grid.
        /// </summary>
        private ColorGrid? colorGrid;
        /// <summary>
        /// The fill preview box.
        /// </summary>
        private BoxView? fillPreviewBox;
        /// <summary>
        /// The line preview box.
        /// </summary>
        private BoxView? linePreviewBox;
        /// <summary>
        /// The redact fill color button.
        /// </summary>
        private Button? redactFillColorButton;
        /// <summary>
        /// The font color button.
        /// </summary>
        private Button? fontColorButton;
        /// <summary>
        /// The use overlay check box.
        /// </summary>
        private SfCheckBox? useOverlayCheckBox;
        /// <summary>
        /// The repeat check box.
        /// </summary>
        private SfCheckBox? repeatCheckBox;
        /// <summary>
        /// The selected opacity.
        /// </summary>
        private double m_selectedOpacity = 1;
        /// <summary>
        /// The selected opacity text.
        /// </summary>
        private string m_selectedOpacityText = "100%";
        /// <summary>
        /// The custom entry.
        /// </summary>
        private SfTextInputLayout? customEntry;
        /// <summary>
        /// The opacity.
        /// </summary>
        private SfTextInputLayout? opacityEntry;
        /// <summary>
        /// The font picker.
        /// </summary>
        private ToolbarIconWithDropdownforZoomPercentage? fontPicker;
        /// <summary>
        /// The font family list view layout.
        /// </summary>
        private MoreOptionToolbarLayout? fontFamilyListViewLayout;
        /// <summary>
        /// The font size picker.
        /// </summary>
        private ToolbarIconWithDropdownforZoomPercentage? fontSizePicker;
        /// <summary>
        /// The opacity slider.
        /// </summary>
        private SfSlider? opacitySlider;
        /// <summary>
        /// The font color border.
        /// </summary>
        private Border? fontColorBorder;
        /// <summary>
        /// The font color label.
        /// </summary>
        private Label? fontColorLabel;
        /// <summary>
        /// The repeat label.
        /// </summary>
        private Label? repeatLabel;
        /// <summary>
        /// The custom label.
        /// </summary>
        private Label? customLabel;
        /// <summary>
        /// The font label.
        /// </summary>
        private Label? fontLabel;
        /// <summary>
        /// The font size label.
        /// </summary>
        private Label? fontSizeLabel;
        /// <summary>
        /// The font family list view.
        /// </summary>
        private FontFamilyListView? fontFamilyListView;
        /// <summary>
        /// The font size list view.
        /// </summary>
        private FontSizeListView? fontSizeListView;
        /// <summary>
        /// The font size list view layout.
        /// </summary>
        private MoreOptionToolbarLayout? fontSizeListViewLayout;
        /// <summary>
        /// The custom text entry.
        /// </summary>
        private CustomizedEntry? customTextEntry;
        /// <summary>
        /// The header.
        /// </summary>
        private Grid? header;
        /// <summary>
        /// The appearance grid.
        /// </summary>
        private Grid? appearanceGrid;
        /// <summary>
        /// The create button.
        /// </summary>
        private MaterialButton? createButton;
        /// <summary>
        /// The picker overlay.
        /// </summary>
        private Grid? pickerOverlay;
        /// <summary>
        /// The color command.
        /// </summary>
        private ICommand? colorCommand;
        /// <summary>
        /// The picker card.
        /// </summary>
        private Border? pickerCard;
        /// <summary>
        /// The active color target.
        /// </summary>
        private ColorTarget activeColorTarget;
        #endregion

        #region Events

        /// <summary>
        /// Occurs when the dialog requests to be closed.
        /// </summary>
        internal event EventHandler? CloseRequested;

        /// <summary>
        /// Occurs when the dialog requests the creation of redaction marks.
        /// </summary>
        internal event EventHandler? CreateRequested;

        #endregion

        #region Properties

        /// <summary>
        ///  Gets or sets the selected fill color.
        /// </summary>
        internal Color SelectedFillColor { get; private set; } = Colors.Black;

        /// <summary>
        /// Gets or sets the selected appearance fill color.
        /// </summary>
        internal Color SelectedAppearanceFillColor { get; private set; } = Colors.Transparent;

        /// <summary>
        /// Gets or sets the selected appearance line color.
        /// </summary>
        internal Color SelectedAppearanceLineColor { get; private set; } = Colors.Red;

        /// <summary>
        /// Gets or sets the selected font color.
        /// </summary>
        internal Color SelectedFontColor { get; private set; } = Colors.Red;

        /// <summary>
        /// Gets or sets the selected font family.
        /// </summary>
        internal string SelectedFontFamily { get; private set; } = "Helvetica";

        /// <summary>
        /// Gets or sets a value indicating whether is use overlay checked.
        /// </summary>
        internal bool IsUseOverlayChecked { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether is repeat checked.
        /// </summary>
        internal bool IsRepeatChecked { get; private set; }

        /// <summary>
        /// Gets or sets the opacity value.
        /// </summary>
        internal int OpacityValue { get; set; } = 100;

        /// <summary>
        /// Gets or sets the selected font size.
        /// </summary>
        internal double SelectedFontSize { get; private set; } = 12;

        /// <summary>
        /// Gets or sets the custom text.
        /// </summary>
        internal string CustomText { get; private set; } = string.Empty;

        /// <summary>
        ///  Gets or sets the selected opacity value.
        /// </summary>
        internal double SelectedOpacity
        {
            // Returns the stored fraction; it starts at 1, which matches the initial "100%" text,
            // and after any assignment through the setter below it lies between 0.1 and 1.0.
            get => m_selectedOpacity;
            // Private, so values come from the slider's ValueChangeEnd handler, the opacity
            // entry's completion handler and SetRedactionSettingsValue, each of which routes
            // through this clamp.
            private set
            {
                if (m_selectedOpacity != value)
                {
                    // Clamping keeps the value inside the same 0.1 to 1.0 range as the slider: an
                    // incoming 0.05 is stored as 0.1 and 1.4 as 1.0.
                    m_selectedOpacity = Math.Clamp(value, 0.1, 1.0);

                    // Raised right after the field changes so the slider's two-way binding sees
                    // the new fraction before the text is rebuilt.
                    OnPropertyChanged(nameof(SelectedOpacity));
                    // The text is rebuilt from the clamped value and rounded to a whole percent:
                    // 0.456 becomes "46%", and because Math.Round defaults to rounding half to
                    // even, 0.125 gives 12.5 and then "12%", not "13%".
                    SelectedOpacityText = $"{Math.Round(m_selectedOpacity * 100)}%";
                    // The SelectedOpacityText setter raises no notification of its own, so it is
                    // raised here to push the new text into the opacity entry through its two-way
                    // binding.
                    OnPropertyChanged(nameof(SelectedOpacityText));
                }
            }
        }

        /// <summary>
        /// Gets or sets the selected opacity text.
        /// </summary>
        internal string SelectedOpacityText
        {
            // Returns the percentage caption, "100%" until the first opacity change.
            get => m_selectedOpacityText;
            // Stores the string only; callers that need the bound opacity entry refreshed raise
            // the change notification themselves, as the SelectedOpacity setter and the opacity
            // entry's completion handler do.
            set
            {
                if (m_selectedOpacityText != value)
                {
                    m_selectedOpacityText = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the color command.
        /// </summary>
        public ICommand ColorCommand => colorCommand ??= new Command(OnColorCommand);

        /// <summary>
        /// Gets or sets the header background color.
        /// </summary>
        internal Color HeaderBackgroundColor
        {
            // Read once by BuildContent to paint the header bar; the header keeps that copied
            // brush, so a later theme change updates this property but not the existing header.
            get { return (Color)GetValue(HeaderBackgroundColorProperty); }
            set { SetValue(HeaderBackgroundColorProperty, value); }
        }

        /// <summary>
        /// Gets or sets the color of the title text.
        /// </summary>
        internal Color TitleTextColor
        {
            // Copied into the title label's TextColor when the header is built.
            get { return (Color)GetValue(TitleTextColorProperty); }
            set { SetValue(TitleTextColorProperty, value); }
        }

        /// <summary>
        /// Gets or sets the background of the body.
        /// </summary>
        internal Color BodyBackgroundColor
        {
            // Copied into the body grid's background under the header, read once at build time.
            get { return (Color)GetValue(BodyBackgroundColorProperty); }
            set { SetValue(BodyBackgroundColorProperty, value); }
        }

        /// <summary>
        /// Gets or sets the background of the picker.
        /// </summary>
        internal Color PickerBackgroundColor
        {
            // Background of both the font family and font size caption boxes, read when each
            // picker is created.
            get { return (Color)GetValue(PickerBackgroundColorProperty); }
            set { SetValue(PickerBackgroundColorProperty, value); }
        }

        /// <summary>
        /// Gets or sets the background border color.
        /// </summary>
        internal Color BorderBackgroundColor
        {
            // Fills the 36 by 40 frames around the fill color swatch and the font color swatch.
            get { return (Color)GetValue(BorderBackgroundColorProperty); }
            set { SetValue(BorderBackgroundColorProperty, value); }
        }

        /// <summary>
        /// Gets or sets the background color of entry.
        /// </summary>
        internal Color EntryBackgroundColor
        {
            // Used twice: as the BackgroundColor of both inner entries when they are created, and
            // as the ContainerBackground of both entry layouts whenever ApplyDialogStyle runs.
            get { return (Color)GetValue(EntryBackgroundColorProperty); }
            set { SetValue(EntryBackgroundColorProperty, value); }
        }

        /// <summary>
        /// Gets or sets the text color of entry.
        /// </summary>
        internal Color EntryTextColor
        {
            // Text color of both the custom overlay text entry and the opacity percentage entry,
            // read at creation.
            get { return (Color)GetValue(EntryTextColorProperty); }
            set { SetValue(EntryTextColorProperty, value); }
        }

        /// <summary>
        /// Gets or sets the background border color of row.
        /// </summary>
        internal Color RowBorderBackgroundColor
        {
            // Background of the two rounded groups that hold the outline and fill color previews
            // with their picker buttons.
            get { return (Color)GetValue(RowBorderBackgroundColorProperty); }
            set { SetValue(RowBorderBackgroundColorProperty, value); }
        }

        /// <summary>
        /// Gets or sets the text color of small size label.
        /// </summary>
        internal Color SmallSizeLabelTextColor
        {
            // Used for the smaller captions (Font, Font size, outline, fill, opacity), the bold
            // appearance heading and the normal text color of the two small picker buttons.
            get { return (Color)GetValue(SmallSizeLabelTextColorProperty); }
            set { SetValue(SmallSizeLabelTextColorProperty, value); }
        }

        /// <summary>
        /// Gets or sets the text color of medium size label.
        /// </summary>
        internal Color MediumSizeLabelTextColor
        {
            // Used for the medium captions, the caption text and outline of both font pickers, and
            // the 1-unit ring around the two round color previews.
            get { return (Color)GetValue(MediumSizeLabelTextColorProperty); }
            set { SetValue(MediumSizeLabelTextColorProperty, value); }
        }

        /// <summary>
        /// Gets or sets the color of the close button normal text. 
        /// </summary>
        internal Color CloseButtonNormalTextColor
        {
            // Normal and plain text color of the close button, both read when the header is built.
            get => (Color)GetValue(CloseButtonNormalTextColorProperty);
            set => SetValue(CloseButtonNormalTextColorProperty, value);
        }

        /// <summary>
        /// Gets or sets the color of the text close button hover text.
        /// </summary>
        internal Color CloseButtonHoverTextColor
        {
            // Hover text color of the close button, read once at build time.
            get => (Color)GetValue(CloseButtonHoverTextColorProperty);
            set => SetValue(CloseButtonHoverTextColorProperty, value);
        }

        /// <summary>
        /// Gets or sets the color of the close button pressed text.
        /// </summary>
        internal Color CloseButtonPressedTextColor
        {
            // Pressed text color of the close button, read once at build time.
            get => (Color)GetValue(CloseButtonPressedTextColorProperty);
            set => SetValue(CloseButtonPressedTextColorProperty, value);
        }
        /// <summary>
        /// Gets or sets the background color of the _create button pressed.
        /// </summary>
        internal Color CreateButtonPressedBackgroundColor
        {
            // Read by ApplyDialogStyle for the Create button's pressed background;
            // ApplyLiquidGlassStyle uses a LiquidGlassConstants value instead.
            get => (Color)GetValue(CreateButtonPressedBackgroundColorProperty);
            set => SetValue(CreateButtonPressedBackgroundColorProperty, value);
        }

        /// <summary>
        /// Gets or sets the color of the thin border.
        /// </summary>
        internal Color ThinBorderColor
        {
            // Color of the 1-unit divider line at the top of the body, read once when the body is
            // built.
            get => (Color)GetValue(ThinBorderColorProperty);
            set => SetValue(ThinBorderColorProperty, value);
        }

        /// <summary>
        /// Gets or sets the background color of the _create button hover.
        /// </summary>
        internal Color CreateButtonHoverBackgroundColor
        {
            // Read by ApplyDialogStyle for the Create button's hover background.
            get => (Color)GetValue(CreateButtonHoverBackgroundColorProperty);
            set => SetValue(CreateButtonHoverBackgroundColorProperty, value);
        }

        /// <summary>
        /// Gets or sets the color of the _create button text.
        /// </summary>
        internal Color CreateButtonTextColor
        {
            // Read by ApplyDialogStyle for both the TextColor and NormalTextColor of the Create
            // button.
            get => (Color)GetValue(CreateButtonTextColorProperty);
            set => SetValue(CreateButtonTextColorProperty, value);
        }

        /// <summary>
        /// Gets or sets the color of the _create button hover text.
        /// </summary>
        internal Color CreateButtonHoverTextColor
        {
            // Read by ApplyDialogStyle for the Create button's hover text.
            get => (Color)GetValue(CreateButtonHoverTextColorProperty);
            set => SetValue(CreateButtonHoverTextColorProperty, value);
        }

        /// <summary>
        /// Gets or sets the color of the _create button pressed text.
        /// </summary>
        internal Color CreateButtonPressedTextColor
        {
            // Read by ApplyDialogStyle for the Create button's pressed text.
            get => (Color)GetValue(CreateButtonPressedTextColorProperty);
            set => SetValue(CreateButtonPressedTextColorProperty, value);
        }

        /// <summary>
        /// Gets or sets the background color of picker card.
        /// </summary>
        internal Color PickerCardBackgroundColor
        {
            // Background of the color picker card, read once when EnsureOverlay first builds the
            // card.
            get { return (Color)GetValue(PickerCardBackgroundColorProperty); }
            set { SetValue(PickerCardBackgroundColorProperty, value); }
        }

        /// <summary>
        /// Gets or sets the active track fill color of slider.
        /// </summary>
        internal Color ActiveTrackFillColor
        {
            // Active track color of the opacity slider in ApplyDialogStyle only.
            get { return (Color)GetValue(ActiveTrackFillColorProperty); }
            set { SetValue(ActiveTrackFillColorProperty, value); }
        }

        /// <summary>
        /// Gets or sets the inactive track fill color of slider.
        /// </summary>
        internal Color InactiveTrackFillColor
        {
            // Inactive track color of the opacity slider, used by both ApplyDialogStyle and
            // ApplyLiquidGlassStyle.
            get { return (Color)GetValue(InactiveTrackFillColorProperty); }
            set { SetValue(InactiveTrackFillColorProperty, value); }
        }

        /// <summary>
        /// Gets or sets the thumb fill color of slider.
        /// </summary>
        internal Color ThumbFillColor
        {
            // Thumb fill of the opacity slider in ApplyDialogStyle.
            get { return (Color)GetValue(ThumbFillColorProperty); }
            set { SetValue(ThumbFillColorProperty, value); }
        }

        /// <summary>
        /// Gets or sets the thumb overlay fill color of slider.
        /// </summary>
        internal Color ThumbOverlayFillColor
        {
            // Fill of the highlight drawn around the slider thumb, set only by ApplyDialogStyle.
            get { return (Color)GetValue(ThumbOverlayFillColorProperty); }
            set { SetValue(ThumbOverlayFillColorProperty, value); }
        }

        /// <summary>
        /// Gets or sets the background color of checkbox.
        /// </summary>
        internal Color CheckboxBackgroundColor
        {
            // Background applied to both check boxes by ApplyDialogStyle; ApplyLiquidGlassStyle
            // leaves it unchanged.
            get { return (Color)GetValue(CheckboxBackgroundColorProperty); }
            set { SetValue(CheckboxBackgroundColorProperty, value); }
        }

        /// <summary>
        /// Gets or sets the color of checkbox.
        /// </summary>
        internal Color CheckboxColor
        {
            // Checked color applied to both check boxes by ApplyDialogStyle.
            get { return (Color)GetValue(CheckboxColorProperty); }
            set { SetValue(CheckboxColorProperty, value); }
        }

        /// <summary>
        /// Gets or sets the background color of create button.
        /// </summary>
        internal Color CreateButtonBackgroundColor
        {
            // Create button background in ApplyDialogStyle.
            get { return (Color)GetValue(CreateButtonBackgroundColorProperty); }
            set { SetValue(CreateButtonBackgroundColorProperty, value); }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="RedactionDialogMobile"/> class.
        /// </summary>
        /// <param name="viewer">The viewer.</param>
        internal RedactionDialogMobile(SfPdfViewer viewer)
        {
            // Theme resources are set up before anything is built, because BuildContent,
            // EnsureOverlay and ApplyDialogStyle read the theme-backed color properties once, at
            // the moment each control is created or styled.
            ApplyDyanamicStyles();

            // The dialog is its own binding context, and the slider binding, the opacity entry
            // binding and the color grid all refer to this same instance.
            BindingContext = this;
            // Stored before BuildContent runs, since the entry builders read the viewer's entry
            // stroke colors and EnsureOverlay, called from the settings grid builder, needs the
            // viewer to create the color grid and host the overlay.
            pdfViewer = viewer;

            // The size list is built here, while the family list waits for the first tap on its
            // picker; because the size list already exists, SetRedactionSettingsValue can update
            // its selection before the size picker is ever tapped.
            if (fontSizeListView == null)
            {
                fontSizeListView = new FontSizeListView(pdfViewer);
                // This subscription is removed again in UnsubscribeEventHandlers during Dispose.
                fontSizeListView.FontSizeSelected += FontSizeListView_FontSizeSelected;
            }

            // Content
            var scrollView = new ScrollView
            {
                Orientation = ScrollOrientation.Vertical,
                Content = BuildContent()
            };
            // The outer grid holds the vertical scroll view and fills the space the dialog is
            // given, so a settings form taller than that space scrolls instead of being cut off.
            var root = new Grid();
            root.Children.Add(scrollView);
            root.VerticalOptions = LayoutOptions.Fill;
            root.HorizontalOptions = LayoutOptions.Fill;
            Content = root;
            // Run after the content exists: ApplyDialogStyle skips every control field that is
            // still null, so calling it before BuildContent would style nothing.
            ApplyDialogStyle();
        }

        /// <summary>
        /// Builds the content.
        /// </summary>
        /// <returns>The desired result.</returns>
        private Grid BuildContent()
        {
            // Two rows: an auto-height header bar and a star row that takes the remaining height
            // for the settings body.
            var root = new Grid
            {
                Padding = new Thickness(0),
                VerticalOptions = LayoutOptions.Fill
            };

            // Row 0 sizes to the 70-unit header.
            root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            // Three columns: the close button and Create button take their own width and the title
            // fills the middle; the background is copied from HeaderBackgroundColor once.
            header = new Grid
            {
                HorizontalOptions = LayoutOptions.Fill,
                Margin = new Thickness(0),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto }, // Cancel
                    new ColumnDefinition { Width = GridLength.Star }, // Title
                    new ColumnDefinition { Width = GridLength.Auto }  // Create
                },
                HeightRequest = 70d,
                Background = HeaderBackgroundColor
            };

            // Cancel button
            var cancelButton = new MaterialIconButton
            {
                Text = "\xE70B",
                FontSize = 24,
                WidthRequest = 40,
                HeightRequest = 40,
                FontAutoScalingEnabled = false,
                NormalTextColor = CloseButtonNormalTextColor,
                TextColor = CloseButtonNormalTextColor,
                HoverTextColor = CloseButtonHoverTextColor,
                PressedTextColor = CloseButtonPressedTextColor,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                CornerRadius = 24,
                Margin = new Thickness(16, 0, 0, 0)

            };
            cancelButton.SetAccessibility("Close redaction properties", "");
            // Cancel discards edits, because its handler reloads the stored values before raising
            // CloseRequested.
            cancelButton.Clicked += CancelButton_Clicked;

            // When the localized resource lookup returns null the literal English text is used, a
            // fallback repeated for every caption in this view.
            var titleLabel = new Label
            {
                Text = SfPdfViewerResources.GetLocalizedString("RedactionProperties") ?? "Redaction properties",
                FontSize = 16,
                FontFamily = "MauiMaterialAssets",
                CharacterSpacing = 0.15,
                FontAttributes = FontAttributes.Bold,
                TextColor = TitleTextColor,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 0, 0),
                Padding = new Thickness(0, 0, 0, 3),
                FontAutoScalingEnabled = false
            };
            titleLabel.SetAccessibility("", "");
            // Marked as the top-level heading for screen readers; the appearance caption further
            // down is marked as level two.
            SemanticProperties.SetHeadingLevel(titleLabel, SemanticHeadingLevel.Level1);

            // Create button
            createButton = new MaterialTextButton
            {
                Text = SfPdfViewerResources.GetLocalizedString("Create") ?? "Create",
                FontSize = 14,
                FontAutoScalingEnabled = false,
                HeightRequest = 40,
                Padding = new Thickness(0, 0, 0, 3),
                Margin = new Thickness(0, 0, 16, 0),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End
            };
            // No colors or width are set in the initializer; ApplyDialogStyle gives the button a
            // width of 90 and 14-point text, ApplyLiquidGlassStyle a width of 127.5 and 16-point
            // text.
            createButton.SetAccessibility("Create redaction marks", "");
            // Clicking Create closes the font popups, raises CreateRequested, reloads values and
            // raises CloseRequested, in that order.
            createButton.Clicked += CreateButton_Clicked;

            // Each child is added and then given its column through the Grid attached property;
            // the attached value is read at layout time, so setting it after adding works.
            header.Children.Add(cancelButton);
            Grid.SetColumn(cancelButton, 0);

            header.Children.Add(titleLabel);
            Grid.SetColumn(titleLabel, 1);

            header.Children.Add(createButton);
            Grid.SetColumn(createButton, 2);
            // The header goes into the auto-height row 0 and the body into the star row 1.
            root.Children.Add(header);
            Grid.SetRow(header, 0);

            // The body's first row is 5 units high and carries the divider line; the second row
            // sizes to the settings grid, with 16 units of row spacing between them.
            var bodyContent = new Grid
            {
                VerticalOptions = LayoutOptions.Start,
                RowSpacing = 16,
                Margin = new Thickness(0),
                RowDefinitions =
                {
                    new RowDefinition { Height = 5 }, // Header content
                    new RowDefinition { Height = GridLength.Auto }, // White container
                }
            };
            // Copied once from BodyBackgroundColor.
            bodyContent.Background = BodyBackgroundColor;
            // A 1-unit-high strip across the full width, drawn in ThinBorderColor, separating
            // header from settings.
            var thinBorder = new Grid
            {
                BackgroundColor = ThinBorderColor,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Fill,
                HeightRequest = 1,
                Margin = new Thickness(0, 0, 0, 4)
            };
            bodyContent.Children.Add(thinBorder);
            Grid.SetRow(thinBorder, 0);

            // Holds the same grid that BuildAppearanceGrid also stores in the appearanceGrid
            // field, which RemoveFromParentContainers later clears.
            var appearanceGrid = BuildAppearanceGrid();
            bodyContent.Children.Add(appearanceGrid);
            Grid.SetRow(appearanceGrid, 1);

            root.Children.Add(bodyContent);
            Grid.SetRow(bodyContent, 1);

            // The caller wraps this grid in the scroll view.
            return root;
        }

        /// <summary>
        /// Provides handling for the CancelButton_Clicked event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void CancelButton_Clicked(object? sender, EventArgs e)
        {
            // Both font popups are hidden first; they are children of the viewer's toolbar grid,
            // not of this dialog.
            CloseRedactionOverlayDialogs();
            // Reloading from the selected mark or the viewer's RedactionSettings throws away any
            // unsaved edits, so the next time the dialog opens it shows the stored values.
            SetRedactionSettingsValue();
            // Subscribers decide how the dialog is closed; nothing here hides it.
            CloseRequested?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Provides handling for the CreateButton_Clicked event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void CreateButton_Clicked(object? sender, EventArgs e)
        {
            // Open font popups are hidden before the event so they do not remain over the viewer.
            CloseRedactionOverlayDialogs();
            // Raised before the reload so subscribers read the values edited in this dialog;
            // SetRedactionSettingsValue then overwrites every Selected* property with the stored
            // values.
            CreateRequested?.Invoke(this, EventArgs.Empty);
            // If the CreateRequested handlers stored the new values on the selected mark or in the
            // viewer's RedactionSettings, this reload shows them.
            SetRedactionSettingsValue();
            CloseRequested?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        #region Redaction 

        /// <summary>
        /// Builds the appearance grid.
        /// </summary>
        /// <returns>The desired result.</returns>
        private Grid BuildAppearanceGrid()
        {
            // Two columns, 190 units and the rest; ten rows, the first three fixed at 45, 30 and
            // 70 units and the rest sized to content. Rows hold in turn: fill color, overlay check
            // box, font family and size, font color, repeat check box, custom text, heading,
            // outline and fill swatches, opacity caption, and slider with entry.
            appearanceGrid = new Grid
            {
                Padding = new Thickness(16, 0, 16, 0),
                RowSpacing = 10,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = 190 },
                    new ColumnDefinition { Width = GridLength.Star }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = 45 },
                    new RowDefinition { Height = 30 },
                    new RowDefinition { Height = 70 },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                }
            };

            // Row 0 - Fill color
            var fillColorLabel = new Label
            {
                Text = SfPdfViewerResources.GetLocalizedString("RedactedAreaFillColor") ?? "Redacted area fill color",
                FontSize = 14,
                FontFamily = "MauiMaterialAssets",
                CharacterSpacing = 0.25,
                VerticalOptions = LayoutOptions.Center,
                TextColor = MediumSizeLabelTextColor,
                Padding = new Thickness(0, 0, 0, 1),
                FontAutoScalingEnabled = false
            };
            fillColorLabel.SetAccessibility("", "");

            // A 20 by 20 text-less button whose background shows SelectedFillColor; OnColorCommand
            // and SetRedactionSettingsValue repaint it through its Background.
            redactFillColorButton = new Button
            {
                Text = "",
                MinimumWidthRequest = 20,
                MinimumHeightRequest = 20,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Background = SelectedFillColor,
                WidthRequest = 20,
                HeightRequest = 20,
                CornerRadius = 4,
                FontAutoScalingEnabled = false
            };
            redactFillColorButton.SetAccessibility("Redacted area fill color", "");
            
            // The accessible description is the string form of the background brush as it is when
            // the grid is built.
            SemanticProperties.SetDescription(redactFillColorButton, $"{redactFillColorButton.Background}");

            // The 36 by 40 frame around the swatch is the grid child, giving a larger tinted
            // target around the small button.
            var buttonBorder = new Border
            {
                Stroke = Colors.Transparent,
                WidthRequest = 36,
                HeightRequest = 40,
                BackgroundColor = BorderBackgroundColor,
                StrokeShape = new RoundRectangle { CornerRadius = 4 },
                Content = redactFillColorButton,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 15, 0)
            };
            // Opens the shared color picker for the GeneralFill target.
            redactFillColorButton.Clicked += RedactFillColorButton_Clicked;

            appearanceGrid.Children.Add(fillColorLabel);
            Grid.SetRow(fillColorLabel, 0);
            Grid.SetColumn(fillColorLabel, 0);

            // The frame sits in column 1, to the right of the 190-unit caption column.
            appearanceGrid.Children.Add(buttonBorder);
            Grid.SetRow(buttonBorder, 0);
            Grid.SetColumn(buttonBorder, 1);

            // Row 1: Use overlay text
            useOverlayCheckBox = new SfCheckBox
            {
                VerticalOptions = LayoutOptions.Center,
                IsChecked = IsUseOverlayChecked
            };
            // Toggling this box turns the font, font size, font color, repeat and custom text
            // controls on or off through UpdateOverlayDependentControls.
            useOverlayCheckBox.SetAccessibility("Use overlay text", "");
            useOverlayCheckBox.StateChanged += UseOverlayCheckBox_StateChanged;

            var useOverlayLabel = new Label
            {
                Text = SfPdfViewerResources.GetLocalizedString("UseOverlayText") ?? "Use overlay text",
                FontSize = 14,
                FontFamily = "MauiMaterialAssets",
                TextColor = MediumSizeLabelTextColor,
                CharacterSpacing = 0.25,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 0, 0),
                Padding = new Thickness(0, 0, 0, 3),
                FontAutoScalingEnabled = false
            };
            useOverlayLabel.SetAccessibility("", "");

            // Check box and caption share a two-column cell so the caption sits beside the box;
            // with no column set, the cell goes in column 0.
            var overlayCell = new Grid
            {
                ColumnSpacing = 8,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };
            overlayCell.Children.Add(useOverlayCheckBox);
            Grid.SetColumn(useOverlayCheckBox, 0);
            overlayCell.Children.Add(useOverlayLabel);
            Grid.SetColumn(useOverlayLabel, 1);

            appearanceGrid.Children.Add(overlayCell);
            // Row 1 has a fixed height of 30 units.
            Grid.SetRow(overlayCell, 1);

            // Row 2: Font
            var fontGrid = new Grid
            {
                VerticalOptions = LayoutOptions.Start,
                RowSpacing = 4,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                }
            };

            // Kept in a field so UpdateOverlayDependentControls can dim it together with the font
            // picker.
            fontLabel = new Label
            {
                Text = SfPdfViewerResources.GetLocalizedString("Font") ?? "Font",
                FontSize = 12,
                FontFamily = "MauiMaterialAssets",
                CharacterSpacing = 0.4,                
                TextColor = SmallSizeLabelTextColor,
                FontAutoScalingEnabled = false
            };
            fontLabel.SetAccessibility("", "");
            fontGrid.Children.Add(fontLabel);
            Grid.SetRow(fontLabel, 0);

            // The caption starts as SelectedFontFamily ("Helvetica" by default) and is rewritten
            // by FontFamilyListView_FontFamilySelected and SetRedactionSettingsValue; it is 184
            // units wide, the same width as the family popup.
            fontPicker = new ToolbarIconWithDropdownforZoomPercentage(SelectedFontFamily, true)
            {
                HorizontalOptions = LayoutOptions.Start,
                WidthRequest = 184,
                HeightRequest = 40,
                Background = PickerBackgroundColor
            };
            // Caption styling is set on the picker's TextLabel after construction, using
            // MediumSizeLabelTextColor read at this moment.
            fontPicker.TextLabel.Margin = new Thickness(0, 0, 0, 4);
            fontPicker.TextLabel.TextColor = MediumSizeLabelTextColor;
            fontPicker.TextLabel.CharacterSpacing = 0.4;
            fontPicker.Stroke = new SolidColorBrush(MediumSizeLabelTextColor);
            fontPicker.StrokeThickness = 1;
            // Tapping the picker toggles the family popup; Dispose removes the handler and then
            // clears the picker's recognizer list.
            var fontTap = new TapGestureRecognizer();
            fontTap.Tapped += FontFamilyTapGesture_Tapped;
            fontPicker.GestureRecognizers.Add(fontTap);
            fontPicker.SetAccessibility("Overlay font family", "");

            fontGrid.Children.Add(fontPicker);
            Grid.SetRow(fontPicker, 1);

            // The family cell takes column 0 of the 70-unit row 2.
            appearanceGrid.Children.Add(fontGrid);
            Grid.SetRow(fontGrid, 2);
            Grid.SetColumn(fontGrid, 0);

            // Row 2: FontSize
            var fontSizeGrid = new Grid
            {
                VerticalOptions = LayoutOptions.Start,
                RowSpacing = 4,
                Margin = new Thickness(10, 0, 0, 0),
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                }
            };

            // Kept in a field so it can be dimmed with the size picker when overlay text is off.
            fontSizeLabel = new Label
            {
                Text = SfPdfViewerResources.GetLocalizedString("FontSize") ?? "Font size",
                FontSize = 12,
                FontFamily = "MauiMaterialAssets",
                CharacterSpacing = 0.4,
                TextColor = SmallSizeLabelTextColor,
                FontAutoScalingEnabled = false
            };
            fontSizeLabel.SetAccessibility("", "");
            fontSizeGrid.Children.Add(fontSizeLabel);
            Grid.SetRow(fontSizeLabel, 0);

            // The caption is the size followed by px: the default 12 shows as "12px", and 10.5 as
            // "10.5px" where the current culture uses a dot as decimal separator.
            fontSizePicker = new ToolbarIconWithDropdownforZoomPercentage($"{SelectedFontSize}px", true)    
            { 
                Background = PickerBackgroundColor,
                HorizontalOptions = LayoutOptions.Start,
                WidthRequest = 120,
                HeightRequest = 40
            };
            fontSizePicker.TextLabel.Margin = new Thickness(0, 0, 0, 4);
            fontSizePicker.TextLabel.TextColor = MediumSizeLabelTextColor;
            fontSizePicker.TextLabel.CharacterSpacing = 0.4;
            fontSizePicker.Stroke = new SolidColorBrush(MediumSizeLabelTextColor);
            fontSizePicker.StrokeThickness = 1;
            // Tapping toggles the size popup built in FontSizeTapGesture_Tapped.
            var fontSizeTap = new TapGestureRecognizer();
            fontSizeTap.Tapped += FontSizeTapGesture_Tapped;
            fontSizePicker.GestureRecognizers.Add(fontSizeTap);
            fontSizePicker.SetAccessibility("Overlay font size", "");

            fontSizeGrid.Children.Add(fontSizePicker);
            Grid.SetRow(fontSizePicker, 1);

            // Column 1 starts after the 190-unit first column; with its 10-unit left margin the
            // size cell begins 200 units from the grid's content edge.
            appearanceGrid.Children.Add(fontSizeGrid);
            Grid.SetRow(fontSizeGrid, 2);
            Grid.SetColumn(fontSizeGrid, 1);

            // Row 3: Font color
            fontColorLabel = new Label
            {
                Text = SfPdfViewerResources.GetLocalizedString("FontColor") ?? "Font color",
                FontSize = 14,
                CharacterSpacing = 0.25,
                FontFamily = "MauiMaterialAssets",
                TextColor = MediumSizeLabelTextColor,
                VerticalOptions = LayoutOptions.Center,
                FontAutoScalingEnabled = false
            };
            fontColorLabel.SetAccessibility("", "");


            // Unlike the fill swatch, this swatch's color lives in BackgroundColor, which
            // OnColorCommand and SetRedactionSettingsValue also use for it.
            fontColorButton = new Button
            {
                Text = "",
                MinimumHeightRequest = 20,
                MinimumWidthRequest = 20,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = SelectedFontColor,
                WidthRequest = 20,
                HeightRequest = 20,
                CornerRadius = 4,
                FontAutoScalingEnabled = false
            };
            fontColorButton.SetAccessibility("Overlay font color", "");
            
            SemanticProperties.SetDescription(fontColorButton, $"{fontColorButton.BackgroundColor}");
            
            // Kept in a field so the whole font color swatch can be dimmed and made input
            // transparent when overlay text is off.
            fontColorBorder = new Border
            {
                Stroke = Colors.Transparent,
                WidthRequest = 36,
                HeightRequest = 40,
                BackgroundColor = BorderBackgroundColor,
                StrokeShape = new RoundRectangle { CornerRadius = 4 },
                Content = fontColorButton,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 45, 0)
            };
            // Opens the shared picker for the FontColor target.
            fontColorButton.Clicked += FontColorButton_Clicked;

            appearanceGrid.Children.Add(fontColorLabel);
            Grid.SetRow(fontColorLabel, 3);
            Grid.SetColumn(fontColorLabel, 0);

            // Caption and swatch share column 0 of row 3; the swatch is aligned to the end of the
            // 190-unit column with a 45-unit right margin, to the right of the caption text.
            appearanceGrid.Children.Add(fontColorBorder);
            Grid.SetRow(fontColorBorder, 3);
            Grid.SetColumn(fontColorBorder, 0);

            // Row 4: Repeat overlay text
            repeatCheckBox = new SfCheckBox
            {
                VerticalOptions = LayoutOptions.Center,
                IsChecked = IsRepeatChecked
            };
            // The repeat option is grouped with the overlay controls and is disabled when overlay
            // text is off.
            repeatCheckBox.SetAccessibility("Repeat overlay text", "");
            // The handler stores the checked state in IsRepeatChecked.
            repeatCheckBox.StateChanged += RepeatCheckBox_StateChanged;

            repeatLabel = new Label
            {
                Text = SfPdfViewerResources.GetLocalizedString("RepeatOverlayText") ?? "Repeat overlay text",
                FontSize = 14,
                FontFamily = "MauiMaterialAssets",
                TextColor = MediumSizeLabelTextColor,
                CharacterSpacing = 0.25,

                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 0, 0),
                Padding = new Thickness(0, 0, 0, 3),
                FontAutoScalingEnabled = false
            };
            repeatLabel.SetAccessibility("", "");

            // Same two-column layout as the overlay cell, placed in column 0 of row 4.
            var repeatCell = new Grid
            {
                ColumnSpacing = 8,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };
            repeatCell.Children.Add(repeatCheckBox);
            Grid.SetColumn(repeatCheckBox, 0);
            repeatCell.Children.Add(repeatLabel);
            Grid.SetColumn(repeatLabel, 1);

            appearanceGrid.Children.Add(repeatCell);
            Grid.SetRow(repeatCell, 4);

            // Row 5: Custom text
            customLabel = new Label
            {
                Text = SfPdfViewerResources.GetLocalizedString("CustomText") ?? "Custom text",
                FontSize = 14,
                CharacterSpacing = 0.25,
                TextColor = MediumSizeLabelTextColor,
                VerticalOptions = LayoutOptions.Center,
                FontAutoScalingEnabled = false
            };
            customLabel.SetAccessibility("", "");

            // GetCustomTextEntryLayout stores the inner entry in customTextEntry; customEntry
            // holds the outer layout, which is what gets dimmed, styled and placed in the grid.
            customEntry = GetCustomTextEntryLayout();
            customEntry.HorizontalOptions = LayoutOptions.Start;

            customEntry.SetAccessibility("Custom overlay text", "");

            appearanceGrid.Children.Add(customLabel);
            Grid.SetRow(customLabel, 5);
            Grid.SetColumn(customLabel, 0);

            // The entry sits in column 1, next to its caption in column 0.
            appearanceGrid.Children.Add(customEntry);
            Grid.SetRow(customEntry, 5);
            Grid.SetColumn(customEntry, 1);

            // Row 6: Redaction mark appearance
            var appearanceLabel = new Label
            {
                Text = SfPdfViewerResources.GetLocalizedString("RedactionMarkAppearance") ?? "Redaction mark appearance",
                FontSize = 14,
                FontFamily = "MauiMaterialAssets",
                FontAttributes = FontAttributes.Bold,
                TextColor = SmallSizeLabelTextColor,
                CharacterSpacing = 0.1,
                Padding = new Thickness(0, 0, 0, 3),
                FontAutoScalingEnabled = false
            };
            appearanceLabel.SetAccessibility("", "");
            // Second-level heading for screen readers, under the dialog title.
            SemanticProperties.SetHeadingLevel(appearanceLabel, SemanticHeadingLevel.Level2);

            appearanceGrid.Children.Add(appearanceLabel);
            Grid.SetRow(appearanceLabel, 6);
            // The heading spans both columns of row 6.
            Grid.SetColumnSpan(appearanceLabel, 2);

            // Row 7: Outline & fill grid + opacity
            var outlineLabel = new Label
            {
                Text = SfPdfViewerResources.GetLocalizedString("OutlineColor") ?? "Outline color",
                FontSize = 12,
                CharacterSpacing = 0.4,
                FontFamily = "MauiMaterialAssets",
                TextColor = SmallSizeLabelTextColor,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                FontAutoScalingEnabled = false
            };
            outlineLabel.SetAccessibility("", "");

            appearanceGrid.Children.Add(outlineLabel);
            Grid.SetRow(outlineLabel, 7);
            Grid.SetColumn(outlineLabel, 0);

            // A 68 by 32 row pairing a round preview of the outline color with a small button that
            // opens the picker.
            var outlineRow = new Grid
            {
                ColumnSpacing = 8,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Auto }
                },
                WidthRequest = 68,
                HeightRequest = 32,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                Margin = new Thickness(0),
            };
            // A 23-unit round preview filled with SelectedAppearanceLineColor; OnColorCommand and
            // SetRedactionSettingsValue update its Color.
            linePreviewBox = new BoxView
            {
                HeightRequest = 23,
                WidthRequest = 23,
                CornerRadius = 16,
                Color = SelectedAppearanceLineColor,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Colors.Transparent,
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(0.5, 0, 0, 0)
            };

            // The 26-unit bordered circle frames the 23-unit preview with a 1-unit ring in the
            // medium caption color.
            var bb1 = new Border
            {
                Stroke = new SolidColorBrush(MediumSizeLabelTextColor),
                HeightRequest = 26,
                WidthRequest = 26,
                StrokeThickness = 1,
                StrokeShape = new RoundRectangle { CornerRadius = 14 },
                Content = linePreviewBox,
                BackgroundColor = Colors.Transparent,
                Margin = new Thickness(5, 0, 0, 1)
            };
            linePreviewBox.SetAccessibility("Redaction mark outline color preview", "");
            // The description is the preview color's string form at build time.
            SemanticProperties.SetDescription(linePreviewBox, $"{linePreviewBox.Color}");
            outlineRow.Children.Add(bb1);
            Grid.SetColumn(bb1, 0);

            var lineTap = new MaterialIconButton
            {
                Text = "\xE701",
                FontSize = 14,
                FontAutoScalingEnabled = false,
                NormalTextColor = SmallSizeLabelTextColor,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(0, 0, 0, 0),
                WidthRequest = 32,
                HeightRequest = 32
            };
            lineTap.SetAccessibility("Change redaction mark outline color", "");

            // Opens the shared picker for the AppearanceLine target.
            lineTap.Clicked += LineDropButton_Clicked;
            outlineRow.Children.Add(lineTap);
            Grid.SetColumn(lineTap, 1);

            // A 72 by 32 rounded group aligned to the end of column 0 with a 34-unit right margin,
            // so it shares column 0 of row 7 with the outline caption.
            var outlineGroup = new Border
            {
                Content = outlineRow,
                Background = RowBorderBackgroundColor,
                StrokeShape = new RoundRectangle { CornerRadius = 6 },
                Stroke = Colors.Transparent,
                WidthRequest = 72,
                HeightRequest = 32,
                Margin = new Thickness(0, 0, 34, 0),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End
            };

            appearanceGrid.Children.Add(outlineGroup);
            Grid.SetRow(outlineGroup, 7);
            Grid.SetColumn(outlineGroup, 0);

            var fillLabel = new Label
            {
                Text = SfPdfViewerResources.GetLocalizedString("FillColor") ?? "Fill color",
                FontSize = 12,
                CharacterSpacing = 0.4,
                FontFamily = "MauiMaterialAssets",
                TextColor = SmallSizeLabelTextColor,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(0, 0, 0, 0),
                FontAutoScalingEnabled = false
            };
            fillLabel.SetAccessibility("", "");

            // The fill caption sits in column 1 of row 7.
            appearanceGrid.Children.Add(fillLabel);
            Grid.SetRow(fillLabel, 7);
            Grid.SetColumn(fillLabel, 1);

            var fillRow = new Grid
            {
                ColumnSpacing = 8,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Auto }
                },
                WidthRequest = 68,
                HeightRequest = 32,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                Margin = new Thickness(0),
            };

            // Round preview of SelectedAppearanceFillColor, which is Transparent until a color is
            // picked or loaded.
            fillPreviewBox = new BoxView
            {
                HeightRequest = 23,
                WidthRequest = 23,
                CornerRadius = 16,
                Color = SelectedAppearanceFillColor,
                BackgroundColor = Colors.Transparent,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(0.5, 0, 0 ,0)
            };

            // Same 26-unit ring as the outline preview.
            var bb2 = new Border
            {
                Stroke = new SolidColorBrush(MediumSizeLabelTextColor),
                HeightRequest = 26,
                WidthRequest = 26,
                StrokeThickness = 1,
                StrokeShape = new RoundRectangle { CornerRadius = 14 },
                Content = fillPreviewBox,
                BackgroundColor = Colors.Transparent,
                Margin = new Thickness(5, 0, 0, 1)
            };
            fillPreviewBox.SetAccessibility("Redaction mark fill color preview", "");
            SemanticProperties.SetDescription(fillPreviewBox, $"{fillPreviewBox.Color}");
            fillRow.Children.Add(bb2);
            Grid.SetColumn(bb2, 0);

            var fillTap = new MaterialIconButton
            {
                Text = "\xE701",
                FontSize = 14,
                FontAutoScalingEnabled = false,
                NormalTextColor = SmallSizeLabelTextColor,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(0, 0, 0, 0),
                WidthRequest = 32,
                HeightRequest = 32,
            };
            fillTap.SetAccessibility("Change redaction mark fill color", "");
            
            // Opens the shared picker for the AppearanceFill target.
            fillTap.Clicked += FillDropButton_Clicked;

            fillRow.Children.Add(fillTap);
            Grid.SetColumn(fillTap, 1);

            var fillGroup = new Border
            {
                Content = fillRow,
                Background = RowBorderBackgroundColor,
                StrokeShape = new RoundRectangle { CornerRadius = 6 },
                Stroke = Colors.Transparent,
                WidthRequest = 72,
                HeightRequest = 32,
                Margin = new Thickness(60, 0, 0, 0),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start
            };

            appearanceGrid.Children.Add(fillGroup);
            Grid.SetRow(fillGroup, 7);
            Grid.SetColumn(fillGroup, 2);

            // Opacity label
            var opacityLabel = new Label
            {
                Text = SfPdfViewerResources.GetLocalizedString("FillOpacity") ?? "Fill opacity",
                FontSize = 12,
                CharacterSpacing = 0.4,
                FontFamily = "MauiMaterialAssets",
                TextColor = SmallSizeLabelTextColor,
                Padding = new Thickness(0, 0, 0, 2),
                FontAutoScalingEnabled = false
            };
            opacityLabel.SetAccessibility("", "");

            // Minimum and maximum match the clamp range of SelectedOpacity, so every slider value
            // passes through the setter unchanged.
            opacitySlider = new SfSlider
            {
                Minimum = 0.1,
                Maximum = 1.0,
                Margin = new Thickness(0, 0, 0, 0),
                WidthRequest = 223,
                HorizontalOptions = LayoutOptions.Start
            };
            opacitySlider.SetAccessibility("Fill opacity", "");

            // The description uses the rounded percentage, for example 0.456 gives "Current
            // opacity 46 percent"; OpacitySlider_ValueChangeEnd rewrites it after each drag.
            SemanticProperties.SetDescription(opacitySlider, $"Current opacity {Math.Round(SelectedOpacity * 100)} percent");
        
            // Two-way binding between the slider's Value and SelectedOpacity on this dialog, which
            // raises the change notifications the binding listens for.
            opacitySlider.SetBinding(SfSlider.ValueProperty, BindingHelper.CreateBinding<RedactionDialogMobile, double>(nameof(SelectedOpacity), viewModel => viewModel.SelectedOpacity, null, BindingMode.TwoWay, null, null, this));
            // Also assigned directly, so the slider holds the current opacity from the moment it
            // is built.
            opacitySlider.Value = SelectedOpacity;
            // The end of a drag, not each intermediate value, commits the opacity through the
            // clamping setter.
            opacitySlider.ValueChangeEnd += OpacitySlider_ValueChangeEnd;

            appearanceGrid.Children.Add(opacityLabel);
            Grid.SetRow(opacityLabel, 8);
            Grid.SetColumn(opacityLabel, 0);

            appearanceGrid.Children.Add(opacitySlider);
            // The slider fills column 0 of row 9 and the percentage entry sits beside it in column
            // 1.
            Grid.SetRow(opacitySlider, 9);
            Grid.SetColumn(opacitySlider, 0);

            // GetOpacityValueEntryLayout returns the outer layout; the inner entry is reachable
            // only through that layout's Content.
            opacityEntry = GetOpacityValueEntryLayout();
            opacityEntry.SetAccessibility("Fill opacity percentage", "");
            appearanceGrid.Children.Add(opacityEntry);
            Grid.SetRow(opacityEntry, 9);
            Grid.SetColumn(opacityEntry, 1);

            // The color picker overlay is built up front; ShowColorOverlay calls EnsureOverlay
            // again, which returns at once when both overlay and card exist.
            EnsureOverlay();
            // Applies the starting enabled state: IsUseOverlayChecked is false unless a value was
            // loaded earlier, in which case the font, repeat and custom text controls start
            // dimmed.
            UpdateOverlayDependentControls(IsUseOverlayChecked);

            return appearanceGrid;
        }

        /// <summary>
        /// Applies the style of the liquid glass.
        /// </summary>
        internal void ApplyLiquidGlassStyle()
        {
            // Overrides the Create button colors with LiquidGlassConstants values, widens it to
            // 127.5 and uses 16-point text, against 90 and 14 in ApplyDialogStyle.
            if (createButton != null)
            {
                createButton.Background = LiquidGlassConstants.PrimaryButtonBackgroundColor;
                createButton.TextColor = LiquidGlassConstants.PrimaryButtonTextColor;
                createButton.NormalTextColor = LiquidGlassConstants.PrimaryButtonTextColor;
                createButton.HoverTextColor = LiquidGlassConstants.PrimaryButtonTextColor;
                createButton.PressedTextColor = LiquidGlassConstants.PrimaryButtonTextColor;
                createButton.HoverBackgroundColor = LiquidGlassConstants.PrimaryButtonHoverColor;
                createButton.PressedBackgroundColor = LiquidGlassConstants.PrimaryButtonBackgroundColor;
                createButton.WidthRequest = 127.5;
                createButton.NormalFontSize = 16;
            }

            // Only the checked color changes; the check box backgrounds that ApplyDialogStyle set
            // stay as they were.
            if (useOverlayCheckBox != null)
            {
                useOverlayCheckBox.CheckedColor = LiquidGlassConstants.CheckBoxCheckedColor;
            }

            if (repeatCheckBox != null)
            {
                repeatCheckBox.CheckedColor = LiquidGlassConstants.CheckBoxCheckedColor;
            }

            // The inactive track keeps the theme's InactiveTrackFillColor, and the thumb overlay
            // style is left as ApplyDialogStyle set it.
            if (opacitySlider != null)
            {    
                opacitySlider.TrackStyle = new SliderTrackStyle
                {
                    ActiveFill = LiquidGlassConstants.SliderTrackColor,
                    InactiveFill = InactiveTrackFillColor
                };
                opacitySlider.ThumbStyle = new SliderThumbStyle
                {
                    Fill = LiquidGlassConstants.SliderThumbColor,
                };               
            }
        }

        /// <summary>
        /// Applies the style of the dialog.
        /// </summary>
        internal void ApplyDialogStyle()
        {
            // Called at the end of the constructor; each block is skipped while its control is
            // null, which includes every control once Dispose has cleared the fields.
            if (createButton != null)
            {
                createButton.Background = CreateButtonBackgroundColor;
                createButton.TextColor = CreateButtonTextColor;
                createButton.NormalTextColor = CreateButtonTextColor;
                createButton.HoverTextColor = CreateButtonHoverTextColor;
                createButton.PressedTextColor = CreateButtonPressedTextColor;
                createButton.HoverBackgroundColor = CreateButtonHoverBackgroundColor;
                createButton.PressedBackgroundColor = CreateButtonPressedBackgroundColor;
                // Width 90 and 14-point text replace any values a previous ApplyLiquidGlassStyle
                // call set.
                createButton.WidthRequest = 90;
                createButton.NormalFontSize = 14;
            }

            if (useOverlayCheckBox != null)
            {
                useOverlayCheckBox.CheckedColor = CheckboxColor;
                useOverlayCheckBox.Background = CheckboxBackgroundColor;
            }

            if (repeatCheckBox != null)
            {
                repeatCheckBox.CheckedColor = CheckboxColor;
                repeatCheckBox.Background = CheckboxBackgroundColor;
            }

            // New style objects are created on each call, so the slider takes the current theme
            // colors every time this runs.
            if (opacitySlider != null)
            {    
                opacitySlider.TrackStyle = new SliderTrackStyle
                {
                    ActiveFill = ActiveTrackFillColor,
                    InactiveFill = InactiveTrackFillColor   
                };
                opacitySlider.ThumbStyle = new SliderThumbStyle
                {
                    Fill = ThumbFillColor
                };
                // Radius 20 sets the size of the highlight drawn around the thumb.
                opacitySlider.ThumbOverlayStyle = new SliderThumbOverlayStyle
                {
                    Fill = ThumbOverlayFillColor,
                    Radius = 20
                };
            }

            // Both entry layouts get the same container background, 4-unit corners and a 1-unit
            // stroke in focused and unfocused states, with a fixed stroke color that uses the same
            // string as the EntryTextColor default.
            if (customEntry != null)
            {
                customEntry.ContainerBackground = EntryBackgroundColor;
                customEntry.OutlineCornerRadius = 4;
                customEntry.FocusedStrokeThickness = 1;
                customEntry.Stroke = Color.FromRgba("#49454F");
                customEntry.UnfocusedStrokeThickness = 1;
            }

            if (opacityEntry != null)
            {
                opacityEntry.ContainerBackground = EntryBackgroundColor;
                opacityEntry.OutlineCornerRadius = 4;
                opacityEntry.FocusedStrokeThickness = 1;
                opacityEntry.Stroke = Color.FromRgba("#49454F");
                opacityEntry.UnfocusedStrokeThickness = 1;
            }          
        }

        /// <summary>
        /// Sets the liquid glass effect.
        /// </summary>
        /// <param name="enableEffect">If set to <c>true</c> [enable effect].</param>
        internal void SetLiquidGlassEffect(bool enableEffect)
        {
            
        }

        #region Event 

        /// <summary>
        /// Provides handling for the RepeatCheckBox_StateChanged event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void RepeatCheckBox_StateChanged(object? sender, StateChangedEventArgs e)
        {
            // Any open font popup is hidden first, as in most input handlers of this view.
            CloseRedactionOverlayDialogs();
            // The nullable IsChecked is compared with true, so an indeterminate state counts as
            // unchecked.
            IsRepeatChecked = e.IsChecked == true;
        }

        /// <summary>
        /// Provides handling for the UseOverlayCheckBox_StateChanged event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void UseOverlayCheckBox_StateChanged(object? sender, StateChangedEventArgs e)
        {
            CloseRedactionOverlayDialogs();
            // Same null-to-false rule as the repeat box.
            IsUseOverlayChecked = e.IsChecked == true;
            // The dependent controls follow the box immediately, without waiting for Create.
            UpdateOverlayDependentControls(IsUseOverlayChecked);
        }

        /// <summary>
        /// Provides handling for the OpacitySlider_ValueChangeEnd event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void OpacitySlider_ValueChangeEnd(object? sender, EventArgs e)
        {
            CloseRedactionOverlayDialogs();
            if (opacitySlider != null)
            {
                // Goes through the clamping setter; a release at 0.456 stores 0.456 and sets the
                // text to "46%", which the bound entry then shows.
                SelectedOpacity = opacitySlider.Value;

                // Keeps the accessible description in step with the value just committed.
                SemanticProperties.SetDescription(opacitySlider, $"Current opacity {Math.Round(opacitySlider.Value * 100)} percent");
            }
        }

        /// <summary>
        /// Provides handling for the FillDropButton_Clicked event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void FillDropButton_Clicked(object? sender, EventArgs e)
        {
            CloseRedactionOverlayDialogs();
            // Each swatch handler passes its own target, which ShowColorOverlay records so
            // OnColorCommand knows which property and swatch to update.
            ShowColorOverlay(ColorTarget.AppearanceFill);
        }

        /// <summary>
        /// Provides handling for the LineDropButton_Clicked event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void LineDropButton_Clicked(object? sender, EventArgs e)
        {
            CloseRedactionOverlayDialogs();
            // Target for the outline preview.
            ShowColorOverlay(ColorTarget.AppearanceLine);
        }

        /// <summary>
        /// Provides handling for the FontColorButton_Clicked event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void FontColorButton_Clicked(object? sender, EventArgs e)
        {
            CloseRedactionOverlayDialogs();
            // Target for the overlay font color swatch.
            ShowColorOverlay(ColorTarget.FontColor);
        }

        /// <summary>
        /// Provides handling for the RedactFillColorButton_Clicked event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void RedactFillColorButton_Clicked(object? sender, EventArgs e)
        {
            CloseRedactionOverlayDialogs();
            // Target for the redacted area fill swatch.
            ShowColorOverlay(ColorTarget.GeneralFill);
        }

        /// <summary>
        /// Provides handling for the FontSizeTapGesture_Tapped event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void FontSizeTapGesture_Tapped(object? sender, TappedEventArgs e)
        {
            // The constructor already builds the size list, so this creates it only if it is null
            // at tap time.
            if (fontSizeListView == null && pdfViewer != null)
            {
                fontSizeListView = new FontSizeListView(pdfViewer);
                fontSizeListView.FontSizeSelected += FontSizeListView_FontSizeSelected;
            }

            // On the first tap the popup is built, hosted in the viewer's toolbar grid above other
            // content, shown and synced with the current size; later taps take the toggle branch.
            if (fontSizeListViewLayout == null && pdfViewer != null && fontSizeListView != null)
            {
                fontSizeListViewLayout = new MoreOptionToolbarLayout();

                // The popup reuses the viewer's list background color.
                fontSizeListViewLayout.Background = pdfViewer.PageSizeListViewBackgroundColor;
                
                // 216 equals the settings grid's 16-unit left padding plus the 190-unit first
                // column plus the size cell's 10-unit margin, the size picker's horizontal offset
                // in the settings grid; the popup is also 120 wide like the picker.
                double left = 216.0;
                double top = 245.0;

                fontSizeListViewLayout.Margin = new Thickness(left, top, 0, 0);
                fontSizeListViewLayout.WidthRequest = 120;
                fontSizeListViewLayout.HeightRequest = 296;
                fontSizeListViewLayout.VerticalOptions = LayoutOptions.Start;
                fontSizeListViewLayout.HorizontalOptions = LayoutOptions.Start;
                fontSizeListViewLayout.ZIndex = 10;

                fontSizeListViewLayout.Content = fontSizeListView.ScrollableToolbar;
                // Added to the viewer's toolbar grid, outside this dialog's tree, so
                // RemoveFromParentContainers must take it out explicitly.
                pdfViewer?.ToolbarGridView?.Children.Add(fontSizeListViewLayout);
                // Spans three rows and columns of the toolbar grid, with ZIndex 10 keeping it
                // above the other children.
                Grid.SetRowSpan(fontSizeListViewLayout, 3);
                Grid.SetColumnSpan(fontSizeListViewLayout, 3);
                fontSizeListViewLayout.IsVisible = true;
                // The list highlights the current size once the popup is visible.
                fontSizeListView.UpdateSelectedItem();

                // Hide the secondary toolbar
                if (fontFamilyListViewLayout != null && fontFamilyListViewLayout.IsVisible == true)
                    fontFamilyListViewLayout.IsVisible = false;
            }
            else
            {
                // Later taps toggle: a visible popup is hidden, while a hidden one is shown after
                // the family popup is hidden, so the two never show together from this path.
                if (fontSizeListViewLayout != null && fontSizeListViewLayout.IsVisible == true)
                {
                    fontSizeListViewLayout.IsVisible = false;
                }
                else
                {
                    // Hide the secondary toolbar
                    if (fontFamilyListViewLayout != null && fontFamilyListViewLayout.IsVisible == true)
                        fontFamilyListViewLayout.IsVisible = false;

                    if (fontSizeListViewLayout != null)
                        fontSizeListViewLayout.IsVisible = true;

                    // The highlight is refreshed on every reopen, since SetRedactionSettingsValue
                    // or a pick may have changed the size.
                    fontSizeListView?.UpdateSelectedItem();
                }
            }
        }

        /// <summary>
        /// Provides handling for the FontSizeListView_FontSizeSelected event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="fontSize">Indicates the font size.</param>
        private void FontSizeListView_FontSizeSelected(object? sender, double fontSize)
        {
            // The caption shows the chosen size with a px suffix, for example 16 becomes "16px".
            if (fontSizePicker != null)
                fontSizePicker.TextLabel.Text = $"{fontSize}px";

            // The value read by CreateRequested handlers.
            SelectedFontSize = fontSize;

            // Picking a size closes the popup.
            if (fontSizeListViewLayout != null && fontSizeListViewLayout.IsVisible == true)
                fontSizeListViewLayout.IsVisible = false;
        }

        /// <summary>
        /// Close the redaction overlay dialogs.
        /// </summary>
        private void CloseRedactionOverlayDialogs()
        {
            // Hides only the two font popups; the color picker overlay is hidden by its own tap
            // handler and by OnColorCommand.
            if (fontSizeListViewLayout != null && fontSizeListViewLayout.IsVisible == true)
                fontSizeListViewLayout.IsVisible = false;

            if (fontFamilyListViewLayout != null && fontFamilyListViewLayout.IsVisible == true)
                fontFamilyListViewLayout.IsVisible = false;
        }

        /// <summary>
        /// Provides handling for the FontFamilyTapGesture_Tapped event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void FontFamilyTapGesture_Tapped(object? sender, TappedEventArgs e)
        {
            // Nothing happens without a viewer, since the list is built from it and the popup is
            // hosted in it.
            if (pdfViewer != null)
            {
                // Created and subscribed on the first tap; later taps reuse the same list.
                if (fontFamilyListView == null)
                {
                    fontFamilyListView = new FontFamilyListView(pdfViewer);
                    fontFamilyListView.FontFamilySelected += FontFamilyListView_FontFamilySelected;
                }

                if (fontFamilyListViewLayout == null)
                {
                    fontFamilyListViewLayout = new MoreOptionToolbarLayout();

                    fontFamilyListViewLayout.Background = pdfViewer.PageSizeListViewBackgroundColor;

                    // Left 16 equals the settings grid's left padding, and the popup is 184 wide,
                    // the same width as the font picker.
                    double left = 16.0;
                    double top = 245.0;

                    fontFamilyListViewLayout.Margin = new Thickness(left, top, 0, 0);
                    fontFamilyListViewLayout.WidthRequest = 184;
                    fontFamilyListViewLayout.HeightRequest = 178;
                    fontFamilyListViewLayout.VerticalOptions = LayoutOptions.Start;
                    fontFamilyListViewLayout.HorizontalOptions = LayoutOptions.Start;
                    fontFamilyListViewLayout.ZIndex = 10;

                    fontFamilyListViewLayout.Content = fontFamilyListView.ScrollableToolbar;
                    // Hosted in the viewer's toolbar grid like the size popup, so it too must be
                    // removed there on Dispose.
                    pdfViewer?.ToolbarGridView?.Children.Add(fontFamilyListViewLayout);
                    Grid.SetRowSpan(fontFamilyListViewLayout, 3);
                    Grid.SetColumnSpan(fontFamilyListViewLayout, 3);
                    // The first tap shows the popup straight away, then the list highlights the
                    // current family.
                    fontFamilyListViewLayout.IsVisible = true;
                    fontFamilyListView.UpdateSelectedItem();

                    // Hide the secondary toolbar
                    if (fontSizeListViewLayout != null && fontSizeListViewLayout.IsVisible == true)
                        fontSizeListViewLayout.IsVisible = false;
                }
                else
                {
                    // Later taps toggle the popup.
                    if (fontFamilyListViewLayout.IsVisible == true)
                    {
                        fontFamilyListViewLayout.IsVisible = false;
                    }
                    else
                    {
                        // Hide the secondary toolbar
                        if (fontSizeListViewLayout != null && fontSizeListViewLayout.IsVisible == true)
                            fontSizeListViewLayout.IsVisible = false;

                        // To reopen, the content is detached, the selection updated, the content
                        // attached again and the popup shown, followed by a second selection
                        // update once it is visible.
                        fontFamilyListViewLayout.Content = null;
                        fontFamilyListView.UpdateSelectedItem();
                        fontFamilyListViewLayout.Content = fontFamilyListView.ScrollableToolbar;
                        fontFamilyListViewLayout.IsVisible = true;
                        fontFamilyListView.UpdateSelectedItem();
                    }
                }
            }
        }

        #region Redaction Settings
        /// <summary>
        /// Sets the redaction settings value.
        /// </summary>
        internal void SetRedactionSettingsValue()
        {
            // Each value comes from the viewer's selected redaction mark when there is one,
            // otherwise from its RedactionSettings; with no viewer nothing changes.
            if (pdfViewer != null)
            {
                RedactionMark? selectedMark = pdfViewer.SelectedRedactionMark;
                // The properties are set first and the controls showing them afterwards, because
                // these auto-properties raise no notifications and do not repaint any control.
                SelectedFillColor = selectedMark != null ? selectedMark.FillColor : pdfViewer.RedactionSettings.FillColor;
                SelectedFontColor = selectedMark != null ? selectedMark.FontColor : pdfViewer.RedactionSettings.FontColor;
                SelectedFontFamily = selectedMark != null ? selectedMark.FontFamily : pdfViewer.RedactionSettings.FontFamily;
                SelectedFontSize = selectedMark != null ? selectedMark.FontSize : pdfViewer.RedactionSettings.FontSize;
                IsUseOverlayChecked = selectedMark != null ? selectedMark.IsOverlay : pdfViewer.RedactionSettings.IsOverlay;
                CustomText = selectedMark != null ? selectedMark.OverlayText : pdfViewer.RedactionSettings.OverlayText;
                IsRepeatChecked = selectedMark != null ? selectedMark.IsRepeat : pdfViewer.RedactionSettings.IsRepeat;
                // Goes through the clamping setter: a stored 0.05 becomes 0.1 with the text "10%",
                // and the text is rebuilt only when the incoming value differs from the current
                // one.
                SelectedOpacity = selectedMark != null ? selectedMark.MarkerOpacity : pdfViewer.RedactionSettings.MarkerOpacity;
                SelectedAppearanceFillColor = selectedMark != null ? selectedMark.MarkerFillColor : pdfViewer.RedactionSettings.MarkerFillColor;
                SelectedAppearanceLineColor = selectedMark != null ? selectedMark.MarkerBorderColor : pdfViewer.RedactionSettings.MarkerBorderColor;

                // The preview and swatch controls below receive the same source values as the
                // properties above.
                if (fillPreviewBox != null)
                    fillPreviewBox.Color = selectedMark != null ? selectedMark.MarkerFillColor : pdfViewer.RedactionSettings.MarkerFillColor;

                if (fontColorButton != null)
                    fontColorButton.BackgroundColor = selectedMark != null ? selectedMark.FontColor : pdfViewer.RedactionSettings.FontColor;

                if (redactFillColorButton != null)
                    redactFillColorButton.Background = (selectedMark != null ? selectedMark.FillColor : pdfViewer.RedactionSettings.FillColor);

                if (linePreviewBox != null)
                    linePreviewBox.Color = selectedMark != null ? selectedMark.MarkerBorderColor : pdfViewer.RedactionSettings.MarkerBorderColor;

                if (useOverlayCheckBox != null)
                    useOverlayCheckBox.IsChecked = selectedMark != null ? selectedMark.IsOverlay : pdfViewer.RedactionSettings.IsOverlay;

                // Writing the entry's Text raises CustomEntry_TextChanged when the text differs,
                // which stores the same value into CustomText again.
                if (customTextEntry != null)
                    customTextEntry.Text = selectedMark != null ? selectedMark.OverlayText : pdfViewer.RedactionSettings.OverlayText;

                if (repeatCheckBox != null)
                    repeatCheckBox.IsChecked = selectedMark != null ? selectedMark.IsRepeat : pdfViewer.RedactionSettings.IsRepeat;

                // The family picker caption is always refreshed here. The family list selection
                // is refreshed only once the list exists, which is after the first tap on the
                // picker.
                if (fontPicker != null)
                {
                    if (fontFamilyListView != null)
                    {
                        fontFamilyListView.SelectedFontFamily = selectedMark != null ? selectedMark.FontFamily : pdfViewer.RedactionSettings.FontFamily;
                        fontFamilyListView.UpdateSelectedItem();
                    }
                    fontPicker.TextLabel.Text = selectedMark != null ? selectedMark.FontFamily : pdfViewer.RedactionSettings.FontFamily;
                }

                // The size list exists from construction, so this block runs once the size picker
                // is built; the caption is rewritten with the px suffix, for example "14px".
                if (fontSizeListView != null && fontSizePicker != null)
                {
                    fontSizeListView.SelectedFontSize = selectedMark != null ? selectedMark.FontSize : pdfViewer.RedactionSettings.FontSize;
                    fontSizeListView.UpdateSelectedItem();
                    fontSizePicker.TextLabel.Text = $"{(selectedMark != null ? selectedMark.FontSize : pdfViewer.RedactionSettings.FontSize)}px";
                }

                // The slider treats any stored opacity outside 0.1 to 1 as 1, so 1.5 and 0.05 both
                // show as full opacity, while 0.6 shows as 0.6.
                var opacity = selectedMark != null ? selectedMark.MarkerOpacity : pdfViewer.RedactionSettings.MarkerOpacity;
                if (opacitySlider != null)
                    opacitySlider.Value = opacity > 1 || opacity < 0.1 ? 1 : opacity;
            }
        }
        #endregion

        /// <summary>
        /// Provides handling for the FontFamilyListView_FontFamilySelected event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="fontFamily">Indicates the font family.</param>
        private void FontFamilyListView_FontFamilySelected(object? sender, string fontFamily)
        {
            // The caption becomes the chosen family name.
            if (fontPicker != null)
                fontPicker.TextLabel.Text = fontFamily;

            // The value read by CreateRequested handlers.
            SelectedFontFamily = fontFamily;

            // Picking a family closes the popup.
            if (fontFamilyListViewLayout != null && fontFamilyListViewLayout.IsVisible == true)
                fontFamilyListViewLayout.IsVisible = false;
        }

        /// <summary>
        /// Gets the custom text entry layout.
        /// </summary>
        /// <returns>The desired result.</returns>
        private SfTextInputLayout GetCustomTextEntryLayout()
        {
            // A filled input layout 40 units high, at most 45, with no space reserved for helper
            // or error text below it.
            var entryContainer = new SfTextInputLayout();
            entryContainer.MaximumHeightRequest = 45;
            entryContainer.MinimumHeightRequest = 40;
            entryContainer.HeightRequest = 40;
            entryContainer.ReserveSpaceForAssistiveLabels = false;
            entryContainer.Padding = new Thickness(5, 0, 0, 0);
            entryContainer.InputViewPadding = new Thickness(5, 0, 5, 0);
            entryContainer.ContainerType = ContainerType.Filled;
            entryContainer.Margin = new Thickness(0, 0, 0, 0);

            // The visual states swap the stroke between the viewer's normal and focused entry
            // colors and set half opacity when disabled; the stroke setters are added only with a
            // viewer, which the constructor assigns before building.
            var commonStates = new VisualStateGroup() { Name = "CommonStates" };
            var normalState = new VisualState() { Name = "Normal" };
            if (pdfViewer != null)
                normalState.Setters.Add(new Setter() { Property = SfTextInputLayout.StrokeProperty, Value = pdfViewer.PrimaryToolbarViewDesktopEntryViewTextColor });
            normalState.Setters.Add(new Setter() { Property = OpacityProperty, Value = 1.0 });
            var focusedState = new VisualState() { Name = "Focused" };
            if (pdfViewer != null)
                focusedState.Setters.Add(new Setter() { Property = SfTextInputLayout.StrokeProperty, Value = pdfViewer.PrimaryToolbarViewDesktopEntryViewFocusedColor });
            var disabledState = new VisualState() { Name = "Disabled" };
            disabledState.Setters.Add(new Setter() { Property = OpacityProperty, Value = 0.5 });
            commonStates.States.Add(normalState);
            commonStates.States.Add(focusedState);
            commonStates.States.Add(disabledState);
            // The state group is attached to the outer layout, not to the inner entry.
            VisualStateManager.SetVisualStateGroups(entryContainer, new VisualStateGroupList() { commonStates });

            // The inner entry is kept in customTextEntry so SetRedactionSettingsValue can write
            // the stored overlay text into it and Dispose can detach its handlers.
            customTextEntry = new CustomizedEntry()
            {
                WidthRequest = 220,
                FontSize = 16,
                FontAutoScalingEnabled = false,
                TextColor = EntryTextColor,
                BackgroundColor = EntryBackgroundColor,
                HorizontalTextAlignment = TextAlignment.Start
            };

            // Every keystroke updates CustomText.
            customTextEntry.TextChanged += CustomEntry_TextChanged;
            // Focusing the entry hides any open font popup.
            customTextEntry.Focused += Entry_Focused;

            // Set the CustomTextEntry as the content of SfTextInputLayout
            entryContainer.Content = customTextEntry;
            // The caller places the outer layout in row 5 and dims it with the other overlay
            // controls.
            return entryContainer;
        }

        /// <summary>
        /// Provides handling for the Entry_Focused event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void Entry_Focused(object? sender, FocusEventArgs e)
        {
            // Keeps popups from staying open over the keyboard-focused entry.
            CloseRedactionOverlayDialogs();
        }

        /// <summary>
        /// Gets the opacity value entry layout.
        /// </summary>
        /// <returns>The desired result.</returns>
        private SfTextInputLayout GetOpacityValueEntryLayout()
        {
            // A 76-unit-wide filled layout with a 60-unit left margin, placed beside the slider in
            // row 9, with a top padding of -2.
            var entryContainer = new SfTextInputLayout();
            entryContainer.WidthRequest = 76;
            entryContainer.MaximumHeightRequest = 35;
            entryContainer.MinimumHeightRequest = 30;
            entryContainer.HeightRequest = 35;
            entryContainer.ReserveSpaceForAssistiveLabels = false;
            entryContainer.Padding = new Thickness(0, -2, 0, 0);
            entryContainer.InputViewPadding = new Thickness(5, 0, 5, 0);
            entryContainer.ContainerType = ContainerType.Filled;
            entryContainer.HorizontalOptions = LayoutOptions.Start;
            entryContainer.Margin = new Thickness(60, 0, 0, 0);

            // Same three-state group as the custom text entry.
            var commonStates = new VisualStateGroup() { Name = "CommonStates" };
            var normalState = new VisualState() { Name = "Normal" };
            if (pdfViewer != null)
                normalState.Setters.Add(new Setter() { Property = SfTextInputLayout.StrokeProperty, Value = pdfViewer.PrimaryToolbarViewDesktopEntryViewTextColor });
            normalState.Setters.Add(new Setter() { Property = OpacityProperty, Value = 1.0 });
            var focusedState = new VisualState() { Name = "Focused" };
            if (pdfViewer != null)
                focusedState.Setters.Add(new Setter() { Property = SfTextInputLayout.StrokeProperty, Value = pdfViewer.PrimaryToolbarViewDesktopEntryViewFocusedColor });
            var disabledState = new VisualState() { Name = "Disabled" };
            disabledState.Setters.Add(new Setter() { Property = OpacityProperty, Value = 0.5 });
            commonStates.States.Add(normalState);
            commonStates.States.Add(focusedState);
            commonStates.States.Add(disabledState);
            VisualStateManager.SetVisualStateGroups(entryContainer, new VisualStateGroupList() { commonStates });

            // Kept only as the layout's Content, not in a field; UnsubscribeEventHandlers reaches
            // it through that property.
            var customTextEntry = new CustomizedEntry()
            {
                WidthRequest = 76,
                FontSize = 16,
                FontAutoScalingEnabled = false,
                TextColor = EntryTextColor,
                BackgroundColor = EntryBackgroundColor,
                Text = SelectedOpacityText,
                Keyboard = Microsoft.Maui.Keyboard.Numeric,
                HorizontalTextAlignment = TextAlignment.Center
            };

            // Bind the text property of the entry
            customTextEntry.SetBinding(Entry.TextProperty, BindingHelper.CreateBinding<RedactionDialogMobile, string>(nameof(SelectedOpacityText), viewModel => viewModel.SelectedOpacityText, null, BindingMode.TwoWay, null, null, this));
            // TextChanged only parses and records OpacityValue; the value is applied when editing
            // completes or the entry loses focus.
            customTextEntry.TextChanged += OpacityEntry_TextChanged;
            customTextEntry.Completed += OpacityEntry_Completed;
            // Leaving the field commits the value in the same way as pressing return.
            customTextEntry.Unfocused += OpacityEntry_Completed;
            // Focusing the entry hides any open font popup.
            customTextEntry.Focused += CustomizedEntry_Focused;

            // Set the CustomTextEntry as the content of SfTextInputLayout
            entryContainer.Content = customTextEntry;
            return entryContainer;
        }

        /// <summary>
        /// Provides handling for the CustomizedEntry_Focused event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void CustomizedEntry_Focused(object? sender, FocusEventArgs e)
        {
            // Shared by the opacity entry, same effect as Entry_Focused.
            CloseRedactionOverlayDialogs();
        }

        /// <summary>
        /// Provides handling for the OpacityEntry_Completed event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void OpacityEntry_Completed(object? sender, EventArgs e)
        {
            // Commits the last parsed percentage: typing "45" left OpacityValue at 45, so the text
            // becomes "45%", SelectedOpacity 0.45 and the slider 0.45, while "5" or "abc" left it
            // at 100, so the entry returns to "100%" and full opacity.
            SelectedOpacityText = $"{OpacityValue}%";
            // Raised here because the SelectedOpacityText setter does not notify; the two-way
            // binding then writes "45%" back into the entry, whose TextChanged parses it to the
            // same 45.
            OnPropertyChanged(nameof(SelectedOpacityText));
            // Dividing by 100.0 keeps the result fractional; integer division would give 0 for
            // every value below 100.
            SelectedOpacity = OpacityValue / 100.0;
            OnPropertyChanged(nameof(SelectedOpacity));
            // Set directly so the slider moves even when the fraction equals the current one and
            // the setter raises nothing.
            if (opacitySlider != null)
                opacitySlider.Value = SelectedOpacity;
        }

        /// <summary>
        /// Provides handling for the OpacityEntry_TextChanged event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void OpacityEntry_TextChanged(object? sender, TextChangedEventArgs e)
        {
            // Trailing percent signs are stripped before parsing, so "45%", "45%%" and "45" all
            // read as 45.
            string opacityText = e.NewTextValue.TrimEnd('%');
            // Parsed with the invariant culture and NumberStyles.Number, which accepts surrounding
            // spaces, a sign, thousands separators and a zero fraction, so "45.0" reads as 45
            // while "45.5" fails to parse.
            if (int.TryParse(opacityText, NumberStyles.Number, CultureInfo.InvariantCulture, out int result))
            {
                // Only 10 to 100 is kept, the percentage form of the slider range; 9 or 101 become
                // 100, so an out-of-range entry returns to full opacity rather than to the nearest
                // limit.
                if (result >= 10 && result <= 100)
                    OpacityValue = result;
                else
                    OpacityValue = 100;
            }
            else
            {
                // Unparseable text, including an empty field, also falls back to 100.
                OpacityValue = 100;
            }
        }

        /// <summary>
        /// Provides handling for the CustomEntry_TextChanged event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void CustomEntry_TextChanged(object? sender, TextChangedEventArgs e)
        {
            // Stored on every change, so clearing the field leaves CustomText empty.
            CustomText = e.NewTextValue;
        }

        /// <summary>
        /// Updates the overlay dependent controls.
        /// </summary>
        /// <param name="enabled">If set to <c>true</c> [enabled].</param>
        private void UpdateOverlayDependentControls(bool enabled)
        {
            // Each control gets three settings together: IsEnabled, half opacity when disabled,
            // and InputTransparent so taps pass through it; the overlay check box itself and the
            // fill, outline and opacity controls are left alone.
            if (fontPicker != null)
            {
                fontPicker.IsEnabled = enabled;
                fontPicker.Opacity = enabled ? 1.0 : 0.5;
                fontPicker.InputTransparent = !enabled;
            }

            if (fontSizePicker != null)
            {
                fontSizePicker.IsEnabled = enabled;
                fontSizePicker.Opacity = enabled ? 1.0 : 0.5;
                fontSizePicker.InputTransparent = !enabled;
            }

            if (fontColorLabel != null)
            {
                fontColorLabel.IsEnabled = enabled;
                fontColorLabel.Opacity = enabled ? 1.0 : 0.5;
                fontColorLabel.InputTransparent = !enabled;
            }

            if (fontLabel != null)
            {
                fontLabel.IsEnabled = enabled;
                fontLabel.Opacity = enabled ? 1.0 : 0.5;
                fontLabel.InputTransparent = !enabled;
            }

            if (fontSizeLabel != null)
            {
                fontSizeLabel.IsEnabled = enabled;
                fontSizeLabel.Opacity = enabled ? 1.0 : 0.5;
                fontSizeLabel.InputTransparent = !enabled;
            }

            if (repeatLabel != null)
            {
                repeatLabel.IsEnabled = enabled;
                repeatLabel.Opacity = enabled ? 1.0 : 0.5;
                repeatLabel.InputTransparent = !enabled;
            }

            if (customLabel != null)
            {
                customLabel.IsEnabled = enabled;
                customLabel.Opacity = enabled ? 1.0 : 0.5;
                customLabel.InputTransparent = !enabled;
            }

            // Dimming the frame also covers the font color button inside it.
            if (fontColorBorder != null)
            {
                fontColorBorder.IsEnabled = enabled;
                fontColorBorder.Opacity = enabled ? 1.0 : 0.5;
                fontColorBorder.InputTransparent = !enabled;
            }

            if (repeatCheckBox != null)
            {
                repeatCheckBox.IsEnabled = enabled;
                repeatCheckBox.Opacity = enabled ? 1.0 : 0.5;
                repeatCheckBox.InputTransparent = !enabled;
            }

            // customEntry is the outer layout, whose Disabled visual state also sets opacity 0.5.
            if (customEntry != null)
            {
                customEntry.IsEnabled = enabled;
                customEntry.Opacity = enabled ? 1.0 : 0.5;
                customEntry.InputTransparent = !enabled;
            }
        }

        /// <summary>
        /// Ensures the overlay.
        /// </summary>
        private void EnsureOverlay()
        {
            // Returns early once both overlay and card exist, so the overlay is built and hosted
            // only once however many times this is called.
            if (pickerOverlay != null && pickerCard != null) return;

            // A full-area grid tinted with black at 0.2 alpha, hidden until a swatch is tapped and
            // drawn above other toolbar content with ZIndex 10.
            pickerOverlay = new Grid
            {
                BackgroundColor = Colors.Black.WithAlpha(0.2f),
                IsVisible = false,
                InputTransparent = false,
                ZIndex = 10
            };
            SemanticProperties.SetDescription(pickerOverlay, "Color picker overlay");

            // Tap outside to close
            var overlayTap = new TapGestureRecognizer();
            // Tapping the tinted area hides the overlay without changing any color; the lambda is
            // not kept in a field, so Dispose removes it by clearing the recognizer list.
            overlayTap.Tapped += (s, e) => pickerOverlay!.IsVisible = false;
            pickerOverlay.GestureRecognizers.Add(overlayTap);

            // A centered 300 by 194 card with rounded corners, a thin outline and a shadow,
            // holding the color grid.
            pickerCard = new Border
            {   
                BackgroundColor = PickerCardBackgroundColor,
                Stroke = Color.FromArgb("#26000000"),
                StrokeThickness = 1,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(12) },
                Shadow = new Shadow
                {
                    Offset = new Point(-1, 0),
                    Brush = Color.FromRgba("#000000"),
                    Radius = 8,
                    Opacity = 0.5f,
                },
                HeightRequest = 194,
                WidthRequest = 300,
                Padding = new Thickness(0, 6, 0, 0),
            };
            pickerCard.SetAccessibility("Color picker", "");

            // The color grid is built from the viewer; without one the card stays empty.
            if (pdfViewer != null)
                colorGrid = new ColorGrid(pdfViewer);

            if (colorGrid != null)
            {
                // The grid's binding context is this dialog, which exposes ColorCommand;
                // OnColorCommand applies any Color it receives to the active target.
                colorGrid.BindingContext = this;
                pickerCard.Content = colorGrid;
            }

            pickerOverlay.Children.Add(pickerCard);

            // Hosted in the viewer's toolbar grid spanning three rows and columns, so
            // RemoveFromParentContainers must take it out explicitly.
            pdfViewer?.ToolbarGridView?.Children.Add(pickerOverlay);

            Grid.SetRowSpan(pickerOverlay, 3);
            Grid.SetColumnSpan(pickerOverlay, 3);
        }

        /// <summary>
        /// Gets the current color.
        /// </summary>
        /// <param name="target">The target.</param>
        /// <returns>The desired result.</returns>
        private Color GetCurrentColor(ColorTarget target)
        {
            // Maps a picker target to the property it edits; FontColor, for example, returns
            // SelectedFontColor, red by default, and any unlisted target gives Transparent.
            return target switch
            {
                ColorTarget.AppearanceFill => SelectedAppearanceFillColor,
                ColorTarget.AppearanceLine => SelectedAppearanceLineColor,
                ColorTarget.FontColor => SelectedFontColor,
                ColorTarget.GeneralFill => SelectedFillColor,
                _ => Colors.Transparent
            };
        }

        /// <summary>
        /// Colors the equal.
        /// </summary>
        /// <param name="a">The Color a.</param>
        /// <param name="b">The Color b.</param>
        /// <returns>The desired result.</returns>
        private bool ColorsEqual(Color a, Color b)
        {
            // Compares the four float components exactly: two opaque reds match, while red at
            // alpha 0.5 does not match opaque red.
            return a.Red == b.Red && a.Green == b.Green && a.Blue == b.Blue && a.Alpha == b.Alpha;
        }

        /// <summary>
        /// Preselects the color in color grid.
        /// </summary>
        /// <param name="target">The target.</param>
        private void PreselectColorInColorGrid(Color target)
        {
            // Without a grid there is nothing to mark.
            if (colorGrid == null) return;

            // Reset the previous button selection 
            if (colorGrid.PreButton != null)
            {
                // The previously selected swatch returns to the 32-unit unselected size with round
                // corners before a new match is sought.
                colorGrid.PreButton.HeightRequest = 32;
                colorGrid.PreButton.WidthRequest = 32;
                colorGrid.PreButton.StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(20) };
                colorGrid.PreButton.HorizontalOptions = LayoutOptions.Center;
                colorGrid.PreButton.VerticalOptions = LayoutOptions.Center;
            }

            // Find the matching color button in the grid
            Border? match = null;
            // Scans the grid's children in order and keeps the first Border whose BackgroundColor
            // equals the target; the highlight ring is an Ellipse, not a Border, so it never
            // matches.
            foreach (var child in colorGrid.Children)
            {
                if (child is Border border &&
                    ColorsEqual(border.BackgroundColor, target))
                {
                    match = border;
                    break;
                }
            }

            // A color not in the palette leaves no swatch marked: the ring is removed and cleared,
            // and PreButton keeps pointing at the swatch just reset.
            if (match == null)
            {
                if (colorGrid.SelectedColorButtonHighlight != null)
                {
                    colorGrid.Remove(colorGrid.SelectedColorButtonHighlight);
                    colorGrid.SelectedColorButtonHighlight = null;
                }

                return;
            }

            // Remembered so the next call can reset this swatch's size.
            colorGrid.PreButton = match;

            if (colorGrid.SelectedColorButtonHighlight == null)
            {
                // The highlight ring is created once, 32 units wide with a 2-unit stroke in the
                // grid's selected-stroke color, and reused for later selections.
                colorGrid.SelectedColorButtonHighlight = new Ellipse
                {
                    WidthRequest = 32,
                    HeightRequest = 32,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    Stroke = colorGrid.ColorPaletteSelectedButtonStrokeColor,
                    StrokeThickness = 2
                };
            }

            // The matched swatch shrinks to 24 units, leaving 4 units on each side inside the
            // 32-unit ring.
            match.HeightRequest = 24;
            match.WidthRequest = 24;
            match.StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(20) };
            match.HorizontalOptions = LayoutOptions.Center;
            match.VerticalOptions = LayoutOptions.Center;
     

            // The ring moves into the swatch's row and column, and is added to the grid only when
            // it has no parent yet, so repeated selections do not add it twice.
            Grid.SetColumn(colorGrid.SelectedColorButtonHighlight, Grid.GetColumn(match));
            Grid.SetRow(colorGrid.SelectedColorButtonHighlight, Grid.GetRow(match));   

            // Attach if not already attached
            if (colorGrid.SelectedColorButtonHighlight.Parent == null)
                colorGrid.Add(colorGrid.SelectedColorButtonHighlight);
        }

        /// <summary>
        /// Shows the color overlay.
        /// </summary>
        /// <param name="colorTarget">The color target.</param>
        private void ShowColorOverlay(ColorTarget colorTarget)
        {
            // The target is recorded before the overlay opens because OnColorCommand reads it when
            // a color is picked.
            activeColorTarget = colorTarget;
            EnsureOverlay();

            var current = GetCurrentColor(colorTarget);
            // Marks the swatch matching the target's current color, or none when the color is not
            // in the palette.
            PreselectColorInColorGrid(current);

            // The overlay becomes visible only after the selection is marked.
            if (pickerOverlay != null)
                pickerOverlay.IsVisible = true;
        }

        /// <summary>
        /// Executes the color command.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        private void OnColorCommand(object? parameter)
        {
            // Parameters that are not a Color are ignored, and the overlay stays open.
            if (parameter is Color color)
            {
                // Each case updates the property and its on-screen swatch: the outline and fill
                // previews through BoxView.Color, the fill button through Background and the font
                // color button through BackgroundColor.
                switch (activeColorTarget)
                {
                    case ColorTarget.AppearanceFill:
                        SelectedAppearanceFillColor = color;
                        if (fillPreviewBox != null)
                            fillPreviewBox.Color = color;
                        break;
                    case ColorTarget.GeneralFill:
                        SelectedFillColor = color;
                        if (redactFillColorButton != null)
                            redactFillColorButton.Background = color;
                        break;
                    case ColorTarget.FontColor:
                        SelectedFontColor = color;
                        if (fontColorButton != null)
                            fontColorButton.BackgroundColor = color;
                        break;
                    case ColorTarget.AppearanceLine:
                        SelectedAppearanceLineColor = color;
                        if (linePreviewBox != null)
                            linePreviewBox.Color = color;
                        break;
                }

                // Closing after a pick means a single tap both selects and dismisses.
                if (pickerOverlay != null && pickerOverlay.IsVisible == true)
                    pickerOverlay.IsVisible = false;
            }
        }

        #endregion
        #endregion

        #region Dispose

        /// <summary>
        /// Disposes this instance.
        /// Public method that coordinates the disposal process.
        /// </summary>
        internal void Dispose()
        {
            // Unsubscribe from all events first to prevent memory leaks
            UnsubscribeEventHandlers();
            
            // Dispose child controls and managed resources
            DisposeChildControls();
            
            // Remove from parent containers
            RemoveFromParentContainers();
            
            // Clear all references and properties
            ClearReferences();
        }

        /// <summary>
        /// Unsubscribes all event handlers.
        /// </summary>
        private void UnsubscribeEventHandlers()
        {
            // Button event handlers
            if (createButton != null)
                createButton.Clicked -= CreateButton_Clicked;
            // Each removal is guarded, so controls that were never built, such as a list not yet
            // opened, are skipped.
            if (redactFillColorButton != null)
                redactFillColorButton.Clicked -= RedactFillColorButton_Clicked;
            if (fontColorButton != null)
                fontColorButton.Clicked -= FontColorButton_Clicked;

            // CheckBox event handlers
            if (useOverlayCheckBox != null)
                useOverlayCheckBox.StateChanged -= UseOverlayCheckBox_StateChanged;
            if (repeatCheckBox != null)
                repeatCheckBox.StateChanged -= RepeatCheckBox_StateChanged;

            // Slider event handlers
            if (opacitySlider != null)
                opacitySlider.ValueChangeEnd -= OpacitySlider_ValueChangeEnd;

            // Custom entry event handlers
            if (customTextEntry != null)
            {
                customTextEntry.TextChanged -= CustomEntry_TextChanged;
                customTextEntry.Focused -= Entry_Focused;
            }

            // The opacity entry is not kept in a field, so it is reached through the layout's
            // Content; this has to run before DisposeChildControls sets opacityEntry to null.
            if (opacityEntry?.Content is CustomizedEntry opacityEntryControl)
            {
                opacityEntryControl.TextChanged -= OpacityEntry_TextChanged;
                opacityEntryControl.Completed -= OpacityEntry_Completed;
                opacityEntryControl.Unfocused -= OpacityEntry_Completed;
                opacityEntryControl.Focused -= CustomizedEntry_Focused;
            }

            // Picker event handlers
            if (fontPicker != null && fontPicker.GestureRecognizers.Count > 0)
            {
                // Handlers are detached from each tap recognizer before the recognizer list is
                // cleared.
                foreach (var recognizer in fontPicker.GestureRecognizers)
                {
                    // Pattern matching skips any recognizer that is not a tap recognizer; Clear
                    // then removes them all.
                    if (recognizer is TapGestureRecognizer tapRecognizer)
                        tapRecognizer.Tapped -= FontFamilyTapGesture_Tapped;
                }
                fontPicker.GestureRecognizers.Clear();
            }
            if (fontSizePicker != null && fontSizePicker.GestureRecognizers.Count > 0)
            {
                foreach (var recognizer in fontSizePicker.GestureRecognizers)
                {
                    if (recognizer is TapGestureRecognizer tapRecognizer)
                        tapRecognizer.Tapped -= FontSizeTapGesture_Tapped;
                }
                fontSizePicker.GestureRecognizers.Clear();
            }

            // Overlay gesture handler
            if (pickerOverlay != null && pickerOverlay.GestureRecognizers.Count > 0)
                pickerOverlay.GestureRecognizers.Clear();

            // List view event handlers
            if (fontFamilyListView != null)
                fontFamilyListView.FontFamilySelected -= FontFamilyListView_FontFamilySelected;
            // Detached before DisposeChildControls disposes and drops both lists.
            if (fontSizeListView != null)
                fontSizeListView.FontSizeSelected -= FontSizeListView_FontSizeSelected;
        }

        /// <summary>
        /// Disposes child controls and managed resources.
        /// </summary>
        private void DisposeChildControls()
        {
            // Clear ColorGrid content but don't dispose
            if (colorGrid != null)
            {
                // The color grid reference is dropped without disposing it; the grid stays in the
                // picker card until the card's content is cleared below.
                colorGrid = null;
            }

            // Dispose FontFamilyListView if it exists
            if (fontFamilyListView != null)
            {
                // DisposeItem is called on each list before its reference is dropped.
                fontFamilyListView.DisposeItem();
                fontFamilyListView = null;
            }

            // Dispose FontSizeListView if it exists
            if (fontSizeListView != null)
            {
                fontSizeListView.DisposeItem();
                fontSizeListView = null;
            }
            
            // Clear list view layout content
            if (fontFamilyListViewLayout != null)
            {
                // Detaching the content leaves the empty popup layouts, which
                // RemoveFromParentContainers then takes out of the viewer's toolbar grid.
                if (fontFamilyListViewLayout.Content != null)
                    fontFamilyListViewLayout.Content = null;
            }

            if (fontSizeListViewLayout != null)
            {
                if (fontSizeListViewLayout.Content != null)
                    fontSizeListViewLayout.Content = null;
            }

            // Clear card content
            if (pickerCard != null)
            {
                // The card is emptied and dropped; the overlay that held it is removed next.
                pickerCard.Content = null;
                pickerCard = null;
            }

            // Clear custom entries
            if (customEntry != null)
            {
                // Only the references are dropped here; the layouts stay children of the settings
                // grid until it is cleared.
                customEntry = null;
            }
            if (opacityEntry != null)
            {
                opacityEntry = null;
            }
        }

        /// <summary>
        /// Removes the from parent containers.
        /// </summary>
        private void RemoveFromParentContainers()
        {
            // Remove picker overlay from toolbar grid view
            if (pickerOverlay != null)
            {
                // Runs before ClearReferences, which sets pdfViewer and the overlay and popup
                // fields to null; in the other order nothing could be found to remove.
                if (pdfViewer?.ToolbarGridView != null)
                {
                    // Contains is checked first so a view already removed elsewhere is skipped.
                    if (pdfViewer.ToolbarGridView.Contains(pickerOverlay))
                        pdfViewer.ToolbarGridView.Children.Remove(pickerOverlay);
                }
            }

            // Remove list view layouts from toolbar grid view
            if (fontFamilyListViewLayout != null)
            {
                if (pdfViewer?.ToolbarGridView != null)
                {
                    if (pdfViewer.ToolbarGridView.Contains(fontFamilyListViewLayout))
                        pdfViewer.ToolbarGridView.Children.Remove(fontFamilyListViewLayout);
                }
            }
            
            if (fontSizeListViewLayout != null)
            {
                if (pdfViewer?.ToolbarGridView != null)
                {
                    if (pdfViewer.ToolbarGridView.Contains(fontSizeListViewLayout))
                        pdfViewer.ToolbarGridView.Children.Remove(fontSizeListViewLayout);
                }
            }
   
            // Clear the dialog's main content grid
            if (appearanceGrid != null)
            {
                // Clearing the settings grid removes all its rows of controls before the field is
                // dropped.
                appearanceGrid.Children.Clear();
                appearanceGrid = null;
            }
            
            if (header != null)
            {
                // Clears the close button, title and Create button from the header.
                header.Children.Clear();
                header = null;
            }
        }

        /// <summary>
        /// Clears all references and properties.
        /// </summary>
        private void ClearReferences()
        {
            // Clear UI element references
            fillPreviewBox = null;
            // Nulls the remaining control fields so the dialog holds no references to its former
            // controls.
            linePreviewBox = null;
            redactFillColorButton = null;
            fontColorButton = null;
            useOverlayCheckBox = null;
            repeatCheckBox = null;
            customTextEntry = null;
            fontPicker = null;
            fontSizePicker = null;
            opacitySlider = null;
            fontColorBorder = null;
            fontColorLabel = null;
            repeatLabel = null;
            customLabel = null;
            fontLabel = null;
            fontSizeLabel = null;
            createButton = null;
            pickerOverlay = null;
            // With the cached command gone, a later read of ColorCommand would build a new
            // command.
            colorCommand = null;
            
            // Clear list view layout references
            fontFamilyListViewLayout = null;
            fontSizeListViewLayout = null;
            
            // Clear binding context and content
            BindingContext = null;
            // Clearing BindingContext and Content detaches the scroll view and everything in it
            // from this view.
            Content = null;
            
            // Clear reference to parent viewer
            pdfViewer = null;
        }

        #endregion

        #region IThemeElement

        /// <summary>
        /// Called first in the constructor, before any theme-backed color property is read.
        /// </summary>
        internal void ApplyDyanamicStyles()
        {
            this.InitializeThemeResources("SfPdfViewerTheme");
        }

        public void OnCommonThemeChanged(string oldTheme, string newTheme)
        {

        }

        /// <summary>
        /// Maps each theme color property declared below to a resource key with the
        /// SfPdfViewerRedactionDialogMobile prefix, so a resource change updates the property;
        /// controls that copied a value at build time keep it unless restyled, as ApplyDialogStyle
        /// does for the Create button, check boxes, slider and entries.
        /// </summary>
        public void OnControlThemeChanged(string oldTheme, string newTheme)
        {
            this.SetDynamicResource(HeaderBackgroundColorProperty, "SfPdfViewerRedactionDialogMobileHeaderBackgroundColor");
            this.SetDynamicResource(TitleTextColorProperty, "SfPdfViewerRedactionDialogMobileTitleTextColor");
            this.SetDynamicResource(BodyBackgroundColorProperty, "SfPdfViewerRedactionDialogMobileBodyBackgroundColor");
            this.SetDynamicResource(PickerBackgroundColorProperty, "SfPdfViewerRedactionDialogMobilePickerBackgroundColor");
            this.SetDynamicResource(BorderBackgroundColorProperty, "SfPdfViewerRedactionDialogMobileBorderBackgroundColor");
            this.SetDynamicResource(EntryTextColorProperty, "SfPdfViewerRedactionDialogMobileEntryTextColor");
            this.SetDynamicResource(EntryBackgroundColorProperty, "SfPdfViewerRedactionDialogMobileEntryBackgroundColor");
            this.SetDynamicResource(RowBorderBackgroundColorProperty, "SfPdfViewerRedactionDialogMobileRowBorderBackgroundColor");
            this.SetDynamicResource(SmallSizeLabelTextColorProperty, "SfPdfViewerRedactionDialogMobileSmallSizeLabelTextColor");
            this.SetDynamicResource(MediumSizeLabelTextColorProperty, "SfPdfViewerRedactionDialogMobileMediumSizeLabelTextColor");
            this.SetDynamicResource(PickerCardBackgroundColorProperty, "SfPdfViewerRedactionDialogMobilePickerCardBackgroundColor");
            this.SetDynamicResource(ActiveTrackFillColorProperty, "SfPdfViewerRedactionDialogMobileActiveTrackFillColor");
            this.SetDynamicResource(InactiveTrackFillColorProperty, "SfPdfViewerRedactionDialogMobileInactiveTrackFillColor");
            this.SetDynamicResource(ThumbFillColorProperty, "SfPdfViewerRedactionDialogMobileThumbFillColor");
            this.SetDynamicResource(ThumbOverlayFillColorProperty, "SfPdfViewerRedactionDialogMobileThumbOverlayFillColor");
            this.SetDynamicResource(CheckboxBackgroundColorProperty, "SfPdfViewerRedactionDialogMobileCheckboxBackgroundColor");
            this.SetDynamicResource(CheckboxColorProperty, "SfPdfViewerRedactionDialogMobileCheckboxColor");
            this.SetDynamicResource(CreateButtonBackgroundColorProperty, "SfPdfViewerRedactionDialogMobileCreateButtonBackgroundColor");
            this.SetDynamicResource(CreateButtonTextColorProperty, "SfPdfViewerRedactionDialogMobileCreateButtonTextColor");
            this.SetDynamicResource(CreateButtonHoverBackgroundColorProperty, "SfPdfViewerRedactionDialogMobileCreateButtonHoverBackgroundColor");
            this.SetDynamicResource(CreateButtonPressedBackgroundColorProperty, "SfPdfViewerRedactionDialogMobileCreateButtonPressedBackgroundColor");
            this.SetDynamicResource(CreateButtonPressedTextColorProperty, "SfPdfViewerRedactionDialogMobileCreateButtonPressedTextColor");
            this.SetDynamicResource(CreateButtonHoverTextColorProperty, "SfPdfViewerRedactionDialogMobileCreateButtonHoverTextColor");
            this.SetDynamicResource(CloseButtonNormalTextColorProperty, "SfPdfViewerRedactionDialogMobileCloseButtonNormalTextColor");
            this.SetDynamicResource(CloseButtonHoverTextColorProperty, "SfPdfViewerRedactionDialogMobileCloseButtonHoverTextColor");
            this.SetDynamicResource(CloseButtonPressedTextColorProperty, "SfPdfViewerRedactionDialogMobileCloseButtonPressedTextColor");
            this.SetDynamicResource(ThinBorderColorProperty, "SfPdfViewerRedactionDialogMobileThinBorderColor");
        }

        /// <summary>
        /// The defaults apply until a theme resource resolves; each property is private and
        /// one-way, exposed through the internal wrappers above.
        /// </summary>
        private static readonly BindableProperty HeaderBackgroundColorProperty = BindableProperty.Create(nameof(HeaderBackgroundColor), typeof(Color), typeof(RedactionDialogMobile), Color.FromArgb("#F7F2FB"), BindingMode.OneWay);
        private static readonly BindableProperty TitleTextColorProperty = BindableProperty.Create(nameof(TitleTextColor), typeof(Color), typeof(RedactionDialogMobile), Color.FromArgb("#1C1B1F"), BindingMode.OneWay);
        private static readonly BindableProperty BodyBackgroundColorProperty = BindableProperty.Create(nameof(BodyBackgroundColor), typeof(Color), typeof(RedactionDialogMobile), Color.FromArgb("#EEE8F4"), BindingMode.OneWay);
        private static readonly BindableProperty ThinBorderColorProperty = BindableProperty.Create(nameof(ThinBorderColor), typeof(Color), typeof(RedactionDialogMobile), Color.FromArgb("#CAC4D0"), BindingMode.OneWay);
        private static readonly BindableProperty PickerBackgroundColorProperty = BindableProperty.Create(nameof(PickerBackgroundColor), typeof(Color), typeof(RedactionDialogMobile), Color.FromArgb("#FFE7E0EC"), BindingMode.OneWay);
        private static readonly BindableProperty BorderBackgroundColorProperty = BindableProperty.Create(nameof(BorderBackgroundColor), typeof(Color), typeof(RedactionDialogMobile), Color.FromArgb("#FFE7E0EC"), BindingMode.OneWay);
        private static readonly BindableProperty EntryBackgroundColorProperty = BindableProperty.Create(nameof(EntryBackgroundColor), typeof(Color), typeof(RedactionDialogMobile), Color.FromArgb("#FFE7E0EC"), BindingMode.OneWay);
        private static readonly BindableProperty EntryTextColorProperty = BindableProperty.Create(nameof(EntryTextColor), typeof(Color), typeof(RedactionDialogMobile), Color.FromArgb("#49454F"), BindingMode.OneWay);
        private static readonly BindableProperty RowBorderBackgroundColorProperty = BindableProperty.Create(nameof(RowBorderBackgroundColor), typeof(Color), typeof(RedactionDialogMobile), Color.FromArgb("#F7F2FB"), BindingMode.OneWay);
        private static readonly BindableProperty MediumSizeLabelTextColorProperty = BindableProperty.Create(nameof(MediumSizeLabelTextColor), typeof(Color), typeof(RedactionDialogMobile), Color.FromArgb("#1C1B1F"), BindingMode.OneWay);
        private static readonly BindableProperty SmallSizeLabelTextColorProperty = BindableProperty.Create(nameof(SmallSizeLabelTextColor), typeof(Color), typeof(RedactionDialogMobile), Color.FromArgb("#49454F"), BindingMode.OneWay);
        private static readonly BindableProperty PickerCardBackgroundColorProperty = BindableProperty.Create(nameof(PickerCardBackgroundColor), typeof(Color), typeof(RedactionDialogMobile), Color.FromArgb("#EEE8F4"), BindingMode.OneWay);
        private static readonly BindableProperty ActiveTrackFillColorProperty = BindableProperty.Create(nameof(ActiveTrackFillColor), typeof(Color), typeof(RedactionDialogMobile), Color.FromArgb("#6750A4"), BindingMode.OneWay);
        /// <summary>
        /// An eight-digit string passed to FromArgb carries the alpha component first, followed by
        /// red, green and blue.
        /// </summary>
        private static readonly BindableProperty InactiveTrackFillColorProperty = BindableProperty.Create(nameof(InactiveTrackFillColor), typeof(Color), typeof(RedactionDialogMobile), Color.FromArgb("#1F000000"), BindingMode.OneWay);
        private static readonly BindableProperty ThumbFillColorProperty = BindableProperty.Create(nameof(ThumbFillColor), typeof(Color), typeof(RedactionDialogMobile), Color.FromArgb("#6750A4"), BindingMode.OneWay);
        private static readonly BindableProperty ThumbOverlayFillColorProperty = BindableProperty.Create(nameof(ThumbOverlayFillColor), typeof(Color), typeof(RedactionDialogMobile), Color.FromArgb("#DFD8F7"), BindingMode.OneWay);
        /// <summary>
        /// FromRgba with four integers takes each component on a 0 to 255 scale.
        /// </summary>
        private static readonly BindableProperty CheckboxBackgroundColorProperty = BindableProperty.Create(nameof(CheckboxBackgroundColor), typeof(Color), typeof(RedactionDialogMobile), Color.FromRgba(0, 0, 0, 3), BindingMode.OneWay);
        private static readonly BindableProperty CheckboxColorProperty = BindableProperty.Create(nameof(CheckboxColor), typeof(Color), typeof(RedactionDialogMobile), Color.FromRgba("#49454F"), BindingMode.OneWay);
        private static readonly BindableProperty CreateButtonBackgroundColorProperty = BindableProperty.Create(nameof(CreateButtonBackgroundColor), typeof(Color), typeof(RedactionDialogMobile), Color.FromArgb("#6750A4"), BindingMode.OneWay);
        private static readonly BindableProperty CreateButtonTextColorProperty = BindableProperty.Create(nameof(CreateButtonTextColor), typeof(Color), typeof(RedactionDialogMobile), Color.FromArgb("#FFFFFF"), BindingMode.OneWay);
        private static readonly BindableProperty CreateButtonPressedTextColorProperty = BindableProperty.Create(nameof(CreateButtonPressedTextColor), typeof(Color), typeof(RedactionDialogMobile), Color.FromArgb("#FFFFFF"), BindingMode.OneWay);
        private static readonly BindableProperty CreateButtonHoverTextColorProperty = BindableProperty.Create(nameof(CreateButtonHoverTextColor), typeof(Color), typeof(RedactionDialogMobile), Color.FromArgb("#FFFFFF"), BindingMode.OneWay);
        /// <summary>
        /// The hover and pressed backgrounds share the same red, green and blue values and differ
        /// only in alpha, 20 for hover and 31 for pressed.
        /// </summary>
        private static readonly BindableProperty CreateButtonHoverBackgroundColorProperty = BindableProperty.Create(nameof(CreateButtonHoverBackgroundColor), typeof(Color), typeof(RedactionDialogMobile), Color.FromRgba(73, 69, 79, 20), BindingMode.OneWay);
        private static readonly BindableProperty CreateButtonPressedBackgroundColorProperty = BindableProperty.Create(nameof(CreateButtonPressedBackgroundColor), typeof(Color), typeof(RedactionDialogMobile), Color.FromRgba(73, 69, 79, 31), BindingMode.OneWay);
        private static readonly BindableProperty CloseButtonNormalTextColorProperty = BindableProperty.Create(nameof(CloseButtonNormalTextColor), typeof(Color), typeof(RedactionDialogMobile), Color.FromArgb("#49454F"), BindingMode.OneWay);
        private static readonly BindableProperty CloseButtonHoverTextColorProperty = BindableProperty.Create(nameof(CloseButtonHoverTextColor), typeof(Color), typeof(RedactionDialogMobile), Color.FromArgb("#49454F"), BindingMode.OneWay);
        private static readonly BindableProperty CloseButtonPressedTextColorProperty = BindableProperty.Create(nameof(CloseButtonPressedTextColor), typeof(Color), typeof(RedactionDialogMobile), Color.FromArgb("#49454F"), BindingMode.OneWay);

        #endregion
    }
}
