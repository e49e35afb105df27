using Syncfusion.Maui.Themes;

namespace Syncfusion.Maui.PdfViewer
{
    /// <summary>
    /// Represents a content view that display the CustomStamp Dialog Mobile.
    /// </summary>
    internal class CustomStampDialogMobile : ContentView, IThemeElement
    {
        /// <summary>
        /// Defines the background color to be used for the custom stamp dialog
        /// </summary>
        private static readonly BindableProperty CustomStampDialogBackgroundColorProperty =
            BindableProperty.Create(nameof(CustomStampDialogBackgroundColor), typeof(Color), typeof(CustomStampDialogMobile), Color.FromArgb("#FFFFFF"));

        /// <summary>
        /// Defines the text color to be used for the apply button
        /// </summary>
        private static readonly BindableProperty CustomStampApplyButtonTextColorProperty =
            BindableProperty.Create(nameof(CustomStampApplyButtonTextColor), typeof(Color), typeof(CustomStampDialogMobile), Color.FromArgb("#49454F"));

        /// <summary>
        /// Defines the text color to be used for the back button
        /// </summary>
        private static readonly BindableProperty CustomStampBackButtonTextColorProperty =
            BindableProperty.Create(nameof(CustomStampBackButtonTextColor), typeof(Color), typeof(CustomStampDialogMobile), Color.FromArgb("#49454F"));

        /// <summary>
        /// Defines the color to be used for the CustomEntryTextColor
        /// </summary>
        private static readonly BindableProperty CustomStampDialogLayoutCustomEntryTextColorProperty =
            BindableProperty.Create(nameof(CustomStampDialogLayoutCustomEntryTextColor), typeof(Color), typeof(CustomStampDialogMobile), Color.FromArgb("#49454F"));

        /// <summary>
        /// Defines the color to be used for the SelectedColorButtonHighlightColor
        /// </summary>
        private static readonly BindableProperty CustomStampDialogLayoutSelectedColorButtonHighlightColorProperty =
            BindableProperty.Create(nameof(CustomStampDialogLayoutSelectedColorButtonHighlightColor), typeof(Color), typeof(CustomStampDialogMobile), Color.FromArgb("#49454F"));

        /// <summary>
        /// The apply button normal background color property
        /// </summary>
        private static readonly BindableProperty CustomStampApplyButtonNormalBackgroundColorProperty =
            BindableProperty.Create(nameof(CustomStampApplyButtonNormalBackgroundColor), typeof(Color), typeof(CustomStampDialogMobile), Color.FromArgb("#00000000"));

        /// <summary>
        /// The apply button pressed background color property
        /// </summary>
        private static readonly BindableProperty CustomStampApplyButtonPressedBackgroundColorProperty =
            BindableProperty.Create(nameof(CustomStampApplyButtonPressedBackgroundColor), typeof(Color), typeof(CustomStampDialogMobile), Color.FromArgb("#1FCAC4D0"));

        /// <summary>
        /// The apply button PressedTextColor property
        /// </summary>
        private static readonly BindableProperty CustomStampApplyPressedTextColorProperty =
            BindableProperty.Create(nameof(CustomStampApplyPressedTextColor), typeof(Color), typeof(CustomStampDialogMobile), Color.FromArgb("#49454F"));

        /// <summary>
        /// The back button normal background color property
        /// </summary>
        private static readonly BindableProperty CustomStampBackButtonNormalBackgroundColorProperty =
            BindableProperty.Create(nameof(CustomStampBackButtonNormalBackgroundColor), typeof(Color), typeof(CustomStampDialogMobile), Color.FromArgb("#00000000"));

        /// <summary>
        /// The back button pressed background color property
        /// </summary>
        private static readonly BindableProperty CustomStampBackButtonPressedBackgroundColorProperty =
            BindableProperty.Create(nameof(CustomStampBackButtonPressedBackgroundColor), typeof(Color), typeof(CustomStampDialogMobile), Color.FromArgb("#1FCAC4D0"));

        /// <summary>
        /// The back button PressedTextColor property
        /// </summary>
        private static readonly BindableProperty CustomStampBackButtonPressedTextColorProperty =
            BindableProperty.Create(nameof(CustomStampBackButtonPressedTextColor), typeof(Color), typeof(CustomStampDialogMobile), Color.FromArgb("#49454F"));

        /// <summary>
        /// pdfviewer to pass the viewer
        /// </summary>
        private SfPdfViewer? pdfViewer;

        /// <summary>
        /// To draw a back button
        /// </summary>
        internal MaterialIconButton backButton;

        /// <summary>
        /// Name for this class
        /// </summary>
        private string name;

        /// <summary>
        /// Stam layout containig all dialog element
        /// </summary>
        private Grid? StampLayout;

        /// <summary>
        /// Variable defining the main grid
        /// </summary>
        private CustomGrid mainGrid;

        /// <summary>
        /// The top bar holding the buttons
        /// </summary>
        private Grid? TopBar;

        /// <summary>
        /// To draw an apply button
        /// </summary>
        private MaterialIconButton applyButton;

        /// <summary>
        /// Custom ScrollView to make the dialog to scroll
        /// </summary>
        private ScrollView? scrollView;

        /// <summary>
        /// Defines the visibility of the custom stamp dialog.
        /// </summary>
        internal bool IsAddedInView { get; set; } = false;

        /// <summary>
        /// The custom stamp created.
        /// </summary>
        internal event EventHandler<CustomStampEventArgs>? CustomStampCreated;

        /// <summary>
        /// This handles the view of the custom stamp dialog.
        /// </summary>
        internal CustomStampDialogLayout customStampDialogLayout { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomStampDialogMobile"/> class.
        /// </summary>
        internal CustomStampDialogMobile(SfPdfViewer pdfviewer)
        {
            // Theme resources are initialized before any child view is built, so that the top bar
            // and the buttons read the themed color values when they are constructed instead of
            // the defaults.
            this.ApplyDynamicStyles();
            this.name = "CustomStampDialog";
            // The layout is created before BuildGrid runs, because BuildGrid asks it for the stamp
            // layout that fills the second row of the main grid.
            this.customStampDialogLayout = new CustomStampDialogLayout(this);
            this.Background = Colors.White;
            // The viewer is stored before BuildGrid so that BuildTopBar can read its flow
            // direction and rotate the back arrow for right-to-left layouts.
            this.pdfViewer = pdfviewer;
            this.BuildGrid();
            // The handler is attached last, so visibility changes made while the dialog is being
            // built do not trigger focusing or a reset of the layout.
            this.PropertyChanged += this.StampDialogPropertyChanged;
        }

        /// <summary>
        /// Handling of stamp dialog behaviour while its even changed
        /// </summary>
        /// <param name="sender">contains declarer of event.</param>
        /// <param name="e">contains property changed event args.</param>
        private async void StampDialogPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Becoming visible moves focus to the text entry. Becoming hidden resets the layout,
            // so the next time the dialog opens it starts from a fresh state.
            if (e.PropertyName == "IsVisible" && this.IsVisible)
            {
                // The short delay gives the view time to appear before focus is requested. The
                // method is async void because it is an event handler, so an exception thrown
                // after the await is not returned to any caller.
                await Task.Delay(250);
                this.customStampDialogLayout.CustomEntry?.Focus();
            }
            else if (e.PropertyName == "IsVisible" && !this.IsVisible)
            {
                // This reset runs on every hide, whether the back button or another caller set
                // IsVisible to false.
                this.customStampDialogLayout.InitializeDialog();
            }
        }

        /// <summary>
        /// To build the stamp dialog main grid
        /// </summary>
        private void BuildGrid()
        {
            // Both rows are sized to their content, so the grid's height is the 64-unit top bar
            // plus the stamp layout's height. The scroll view can then scroll whenever that total
            // is taller than the screen.
            this.mainGrid = new CustomGrid
            {
                RowDefinitions = 
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                },
            };
            this.TopBar = this.BuildTopBar();
            Grid.SetRow(this.TopBar, 0);
            // Rows are assigned before the children are added. Row 0 holds the top bar and row 1
            // holds the stamp editor.
            this.StampLayout = this.customStampDialogLayout.BuildStampLayout();
            Grid.SetRow(this.StampLayout, 1);
            this.mainGrid.Children.Add(this.TopBar);
            this.mainGrid.Children.Add(this.StampLayout);
            // The view scrolls in both directions but shows no scroll bars. Centering it keeps the
            // content in the middle when it is narrower than the screen.
            this.scrollView = new ScrollView
            {
                Orientation = ScrollOrientation.Both,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
                VerticalScrollBarVisibility = ScrollBarVisibility.Never,
                Content = this.mainGrid
            };
            this.Content = this.scrollView;
        }

        /// <summary>
        /// To set the liquid glass effect on the custom stamp dialog
        /// </summary>
        internal void SetLiquidGalssEffect(bool isEffectEnable)
        {
        }

        /// <summary>
        /// Builds the custom stamp dialog top bar with the back and apply buttons
        /// </summary>
        private Grid BuildTopBar()
        {
            // The top bar has a single row with a fixed height of 64. Its background color is read
            // once, here, so a later theme change does not update this grid.
            Grid mainLayout = new()
            {
                RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition { Height = new GridLength(64) }
                },
                BackgroundColor = CustomStampDialogBackgroundColor,
            };

            // The five star columns add up to 10 parts: 0.5, 1, 7, 1 and 0.5. On a 400-unit-wide
            // bar this gives each button column 40 units, with 20-unit margins at both edges and
            // 280 units between the two buttons.
            mainLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) });
            mainLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            mainLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(7, GridUnitType.Star) });
            mainLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            mainLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) });

            // The button colors are copied from the bindable properties at construction time. They
            // are not bound, so changing a property later does not restyle a button that already
            // exists.
            this.backButton = new MaterialIconButton
            {
                FontSize = 20,
                FontAutoScalingEnabled = false,
                FontAttributes = FontAttributes.Bold,
                NormalTextColor = CustomStampBackButtonTextColor,
                NormalBackgroundColor = CustomStampBackButtonNormalBackgroundColor,
                PressedBackgroundColor = CustomStampBackButtonPressedBackgroundColor,
                PressedTextColor = CustomStampBackButtonPressedTextColor,
                BorderColor = Colors.Transparent,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                BackgroundColor = Colors.Transparent,
                Text = "\uE72D",
                AutomationId = this.CreateAutomationId("BackButton"),
            };
            this.backButton.Clicked += this.BackButton_Clicked;

            // The flow direction is checked only once, when the bar is built, so changing it at
            // runtime does not rotate the arrow again.
            if (this.pdfViewer != null && this.pdfViewer.FlowDirection == FlowDirection.RightToLeft)
                this.backButton.Rotation = 180;

            // The back button sits in column 1 and the apply button in column 3. Columns 0, 2 and
            // 4 stay empty as spacing.
            Grid.SetColumn(this.backButton, 1);

            this.applyButton = new MaterialIconButton()
            {
                FontSize = 20,
                FontAutoScalingEnabled = false,
                FontAttributes = FontAttributes.Bold,
                NormalTextColor = CustomStampApplyButtonTextColor,
                NormalBackgroundColor = CustomStampApplyButtonNormalBackgroundColor,
                PressedBackgroundColor = CustomStampApplyButtonPressedBackgroundColor,
                PressedTextColor = CustomStampApplyPressedTextColor,
                BorderColor = Colors.Transparent,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                BackgroundColor = Colors.Transparent,
                Text = "\uE70C",
                AutomationId = this.CreateAutomationId("ApplyButton"),
            };
            this.applyButton.Clicked += this.ApplyButton_Clicked;
            Grid.SetColumn(this.applyButton, 3);

            mainLayout.Children.Add(this.backButton);
            mainLayout.Children.Add(this.applyButton);

            return mainLayout;
        }

        /// <summary>
        /// Event receiver while click on apply button
        /// </summary>
        /// <param name="sender">contains declarer of the event</param>
        /// <param name="e">contains event argumnets</param>
        private void ApplyButton_Clicked(object? sender, EventArgs e)
        {
            // Setting the annotation mode to None first means the viewer leaves any active
            // annotation mode before it receives the new stamp.
            if (this.pdfViewer != null)
                this.pdfViewer.AnnotationMode = AnnotationMode.None;
            // Removing focus from the entry closes the on-screen keyboard before the stamp is
            // handed off.
            this.customStampDialogLayout.CustomEntry?.Unfocus();

            // The arguments carry the layout's border and label instances themselves, not copies
            // of them. Both are null-forgiven here, so they are expected to exist once the stamp
            // layout has been built.
            var customStampArgs = new CustomStampEventArgs(this.customStampDialogLayout.CustomStampBorder!, customStampDialogLayout.CustomStampLabel!);
            // If nothing has subscribed, the click still resets the mode and removes focus, but no
            // stamp is reported.
            this.CustomStampCreated?.Invoke(this, customStampArgs);
        }

        /// <summary>
        /// Event receiver while click on back button
        /// </summary>
        /// <param name="sender">contains declarer of the event</param>
        /// <param name="e">contains event argumnets</param>
        private void BackButton_Clicked(object? sender, EventArgs e)
        {
            if (this.pdfViewer != null)
                this.pdfViewer.AnnotationMode = AnnotationMode.None;
            this.customStampDialogLayout.CustomEntry?.Unfocus();
            // The viewer is notified before the dialog is hidden. Hiding it then triggers the
            // layout reset in the visibility handler.
            this.pdfViewer?.OnCustomStampModalViewDisappearing(EventArgs.Empty);
            this.IsVisible = false;
            // Going back brings the stamp picker back into view, but only when the viewer already
            // has one.
            if (this.pdfViewer != null && this.pdfViewer.StampViewDialogMobile != null)
                this.pdfViewer.StampViewDialogMobile.IsVisible = true;
        }

        /// <summary>
        /// Used to get or set the background color to the CustomstampDialog
        /// </summary>
        internal Color CustomStampDialogBackgroundColor
        {
            get => (Color)GetValue(CustomStampDialogBackgroundColorProperty);
            set => SetValue(CustomStampDialogBackgroundColorProperty, value);
        }

        /// <summary>
        /// Used to get or set the text color of the back button
        /// </summary>
        internal Color CustomStampBackButtonTextColor
        {
            get => (Color)GetValue(CustomStampBackButtonTextColorProperty);
            set => SetValue(CustomStampBackButtonTextColorProperty, value);
        }

        /// <summary>
        /// Used to get or set the text color of the apply button
        /// </summary>
        internal Color CustomStampApplyButtonTextColor
        {
            get => (Color)GetValue(CustomStampApplyButtonTextColorProperty);
            set => SetValue(CustomStampApplyButtonTextColorProperty, value);
        }

        /// <summary>
        /// Used to get or set the color to the CustomEntryTextColor
        /// </summary>
        internal Color CustomStampDialogLayoutCustomEntryTextColor
        {
            get => (Color)GetValue(CustomStampDialogLayoutCustomEntryTextColorProperty);
            set => SetValue(CustomStampDialogLayoutCustomEntryTextColorProperty, value);
        }

        /// <summary>
        /// Used to get or set the highlight color of the selected color button
        /// </summary>
        internal Color CustomStampDialogLayoutSelectedColorButtonHighlightColor
        {
            get => (Color)GetValue(CustomStampDialogLayoutSelectedColorButtonHighlightColorProperty);
            set => SetValue(CustomStampDialogLayoutSelectedColorButtonHighlightColorProperty, value);
        }

        /// <summary>
        /// Gets or sets the apply button normal background color.
        /// </summary>
        internal Color CustomStampApplyButtonNormalBackgroundColor
        {
            get => (Color)GetValue(CustomStampApplyButtonNormalBackgroundColorProperty);
            set => SetValue(CustomStampApplyButtonNormalBackgroundColorProperty, value);
        }

        /// <summary>
        /// Gets or sets the apply button pressed background color.
        /// </summary>
        internal Color CustomStampApplyButtonPressedBackgroundColor
        {
            get => (Color)GetValue(CustomStampApplyButtonPressedBackgroundColorProperty);
            set => SetValue(CustomStampApplyButtonPressedBackgroundColorProperty, value);
        }

        /// <summary>
        /// Gets or sets the value CustomStampApplyPressedTextColor property
        /// </summary>
        internal Color CustomStampApplyPressedTextColor
        {
            get => (Color)GetValue(CustomStampApplyPressedTextColorProperty);
            set => SetValue(CustomStampApplyPressedTextColorProperty, value);
        }

        /// <summary>
        /// Gets or sets the back button normal background color.
        /// </summary>
        internal Color CustomStampBackButtonNormalBackgroundColor
        {
            get => (Color)GetValue(CustomStampBackButtonNormalBackgroundColorProperty);
            set => SetValue(CustomStampBackButtonNormalBackgroundColorProperty, value);
        }

        /// <summary>
        /// Gets or sets the back button pressed background color.
        /// </summary>
        internal Color CustomStampBackButtonPressedBackgroundColor
        {
            get => (Color)GetValue(CustomStampBackButtonPressedBackgroundColorProperty);
            set => SetValue(CustomStampBackButtonPressedBackgroundColorProperty, value);
        }

        /// <summary>
        /// Gets or sets the value CustomStampBackButtonPressedTextColor property
        /// </summary>
        internal Color CustomStampBackButtonPressedTextColor
        {
            get => (Color)GetValue(CustomStampBackButtonPressedTextColorProperty);
            set => SetValue(CustomStampBackButtonPressedTextColorProperty, value);
        }

        /// <summary>
        /// Applies the Core theme
        /// </summary>
        private void ApplyDynamicStyles()
        {
            // Registers this element with the theme system under the viewer's theme key, which
            // allows OnControlThemeChanged to be called.
            ThemeElement.InitializeThemeResources(this, "SfPdfViewerTheme");
        }

        /// <summary>
        /// To handle changes to theme resources at runtime
        /// </summary>
        /// <param name="oldTheme">Theme of previous</param>
        /// <param name="newTheme">Theme of current</param>
        public void OnControlThemeChanged(string oldTheme, string newTheme)
        {
            // Each property is linked to a dynamic resource, so its value follows that resource
            // key when the theme changes. Buttons that were already built keep the colors they
            // copied when they were created.
            this.SetDynamicResource(CustomStampDialogBackgroundColorProperty, "SfPdfViewerCustomStampDialogBackgroundColor");
            this.SetDynamicResource(CustomStampBackButtonTextColorProperty, "SfPdfViewerCustomStampBackButtonTextColor");
            this.SetDynamicResource(CustomStampApplyButtonTextColorProperty, "SfPdfViewerCustomStampApplyButtonTextColor");
            this.SetDynamicResource(CustomStampDialogLayoutCustomEntryTextColorProperty, "SfPdfViewerCustomStampDialogTextColor");
            this.SetDynamicResource(CustomStampDialogLayoutSelectedColorButtonHighlightColorProperty, "SfPdfViewerCustomStampSelectedColorButtonHighlightColor");
            this.SetDynamicResource(CustomStampApplyButtonNormalBackgroundColorProperty, "SfPdfViewerCustomStampApplyButtonNormalBackgroundColor");
            this.SetDynamicResource(CustomStampApplyButtonPressedBackgroundColorProperty, "SfPdfViewerCustomStampApplyButtonPressedBackgroundColor");
            this.SetDynamicResource(CustomStampApplyPressedTextColorProperty, "SfPdfViewerCustomStampApplyPressedTextColor");
            this.SetDynamicResource(CustomStampBackButtonNormalBackgroundColorProperty, "SfPdfViewerCustomStampBackButtonNormalBackgroundColor");
            this.SetDynamicResource(CustomStampBackButtonPressedBackgroundColorProperty, "SfPdfViewerCustomStampBackButtonPressedBackgroundColor");
            this.SetDynamicResource(CustomStampBackButtonPressedTextColorProperty, "SfPdfViewerCustomStampBackButtonPressedTextColor");
        }

        /// <summary>
        /// Automation id for view.
        /// </summary>
        /// <param name="viewName">
        /// Indicates the view name.
        /// </param>
        /// <returns>
        /// Automation id.
        /// </returns>
        private string CreateAutomationId(string viewName)
        {
            // Spaces are removed so the automation id is a single token. For example,
            // "CustomStampDialog" + "BackButton" gives "CustomStampDialogBackButton".
            return (this.name + viewName).Replace(" ", "");
        }

        /// <summary>
        /// To handle changes to theme resources at runtime
        /// </summary>
        /// <param name="oldTheme">Theme of previous</param>
        /// <param name="newTheme">Theme of current</param>
        public void OnCommonThemeChanged(string oldTheme, string newTheme)
        {
        }
    }
}
