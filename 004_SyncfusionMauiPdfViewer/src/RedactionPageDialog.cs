/*
 * Builds a three-row dialog for choosing which pages of the viewer's document to mark. The header
 * holds a title and a close button, the body holds four radio options and a page-range entry, and
 * the footer holds Cancel and Save. OnRadioChecked records the choice in SelectedOption and shows
 * the range entry only for the specific-pages option. SaveButton_Clicked turns that choice into
 * numbers in PagesList, parsing typed ranges with TryParsePageList, then raises SaveRequested,
 * resets through ResetDialog and raises CloseRequested. Colors come from bindable properties fed
 * by theme resources, and ApplyDialogStyle copies them onto the controls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.Maui;
using Microsoft.Maui.Accessibility;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using Syncfusion.Maui.Buttons;
using Syncfusion.Maui.Core;
using Syncfusion.Maui.Themes;

namespace Syncfusion.Maui.PdfViewer
{
    /// <summary>
    /// Represents a redaction page dialog class.
    /// </summary>
   
	internal class RedactionPageDialog : Grid, IThemeElement
    {
        #region Private Members

        /// <summary>
        /// Caption shown beside the range entry. It stays hidden until the specific-pages option is
        /// chosen.
        /// </summary>
        private Label? pageRangeLabel;
        /// <summary>
        /// Text box where page ranges are typed. CreatePageRangeEntry creates it, Save reads it,
        /// and it is emptied whenever another option is picked or the dialog resets.
        /// </summary>
        private Entry? pageRangeEntry;
        /// <summary>
        /// Same instance as errorLabel: CreatePageRangeEntry returns errorLabel and BuildBody
        /// stores the result here. Visibility and error state set through either field therefore
        /// act on one control.
        /// </summary>
        private SfTextInputLayout? pageRangeBox;
        /// <summary>
        /// Error label instance
        /// </summary>
        private SfTextInputLayout? errorLabel;
        /// <summary>
        /// Body layout instance
        /// </summary>
        private StackLayout? bodyLayout;
        /// <summary>
        /// PDF viewer instance
        /// </summary>
        private SfPdfViewer pdfViewer;
        /// <summary>
        /// Provides the previously checked radio button instance.
        /// </summary>
        private SfRadioButton? previousRadioButton;
        /// <summary>
        /// Provides the current page radio button instance.
        /// </summary>
        private SfRadioButton? currentPageRadio;
        /// <summary>
        /// Title instance
        /// </summary>
        private Label? title;
        /// <summary>
        /// Odd page radio button instance
        /// </summary>
        private SfRadioButton? oddPageRadio;
        /// <summary>
        /// Even page radio button instance
        /// </summary>
        private SfRadioButton? evenPageRadio;
        /// <summary>
        /// specific pages radio button instance
        /// </summary>
        private SfRadioButton? specificPagesRadio;
        /// <summary>
        /// provides close button instance
        /// </summary>
        private MaterialButton? closeButton;
        /// <summary>
        /// Cancel button instance
        /// </summary>
        private MaterialButton? cancel;
        /// <summary>
        /// Save button instance
        /// </summary>
        private MaterialButton? saveButton;
        /// <summary>
        /// Header instance
        /// </summary>
        private Grid? header;

        /// <summary>
        /// Provides the label text color for the redaction page.
        /// </summary>
        private static readonly BindableProperty RedactionPageLabelTextColorProperty =
            BindableProperty.Create(nameof(RedactionPageLabelTextColor), typeof(Color), typeof(RedactionPageDialog), Color.FromArgb("#1C1B1F"));
        /// <summary>
        /// Read once when the title, radio buttons and page-range label are created. The value is
        /// copied rather than bound, so a later change, such as a theme switch, doesn't reach those
        /// controls.
        /// </summary>
        internal Color RedactionPageLabelTextColor { get => (Color)GetValue(RedactionPageLabelTextColorProperty); set => SetValue(RedactionPageLabelTextColorProperty, value); }
        /// <summary>
        /// Provides the error text color for the redaction page.
        /// </summary>
        private static readonly BindableProperty ErrorTextColorProperty =
            BindableProperty.Create(nameof(ErrorTextColor), typeof(Color), typeof(RedactionPageDialog), Color.FromArgb("#FFFF0000"));
        /// <summary>
        /// Copied into the error label style only when CreatePageRangeEntry runs.
        /// </summary>
        internal Color ErrorTextColor { get => (Color)GetValue(ErrorTextColorProperty); set => SetValue(ErrorTextColorProperty, value); }
        /// <summary>
        /// Provides the entry background color for the redaction page.
        /// </summary>
        private static readonly BindableProperty EntryBackgroundColorProperty =
            BindableProperty.Create(nameof(EntryBackgroundColor), typeof(Color), typeof(RedactionPageDialog), Color.FromArgb("#FFE7E0EC"));
        /// <summary>
        /// ApplyDialogStyle uses this for both the outlined container and the entry.
        /// ApplyLiquidGlassStyle makes both transparent instead.
        /// </summary>
        internal Color EntryBackgroundColor { get => (Color)GetValue(EntryBackgroundColorProperty); set => SetValue(EntryBackgroundColorProperty, value); }
        /// <summary>
        /// Provides the entry text color for the redaction page.
        /// </summary>
        private static readonly BindableProperty EntryTextColorProperty =
            BindableProperty.Create(nameof(EntryTextColor), typeof(Color), typeof(RedactionPageDialog), Color.FromArgb("#49454F"));
        /// <summary>
        /// ApplyDialogStyle applies this to both typed text and placeholder text.
        /// </summary>
        internal Color EntryTextColor { get => (Color)GetValue(EntryTextColorProperty); set => SetValue(EntryTextColorProperty, value); }
        /// <summary>
        /// Provides the text color for Save Button.
        /// </summary>
        private static readonly BindableProperty SaveButtonTextColorProperty =
            BindableProperty.Create(nameof(SaveButtonTextColor), typeof(Color), typeof(RedactionPageDialog), Color.FromArgb("#FFFFFF"));
        /// <summary>
        /// This and the other save, cancel and close button colors take effect only when
        /// ApplyDialogStyle copies them onto the buttons. The buttons hold copies, so changing a
        /// property later needs another ApplyDialogStyle call.
        /// </summary>
        internal Color SaveButtonTextColor { get => (Color)GetValue(SaveButtonTextColorProperty); set => SetValue(SaveButtonTextColorProperty, value); }
        /// <summary>
        /// Provides the hover foreground color for the save button.
        /// </summary>
        private static readonly BindableProperty SaveButtonHoverTextColorProperty =
            BindableProperty.Create(nameof(SaveButtonHoverTextColor), typeof(Color), typeof(RedactionPageDialog), Color.FromArgb("#FFFFFF"));
        internal Color SaveButtonHoverTextColor { get => (Color)GetValue(SaveButtonHoverTextColorProperty); set => SetValue(SaveButtonHoverTextColorProperty, value); }
        /// <summary>
        /// Provides the pressed foreground color for the save button.
        /// </summary>
        private static readonly BindableProperty SaveButtonPressedTextColorProperty =
            BindableProperty.Create(nameof(SaveButtonPressedTextColor), typeof(Color), typeof(RedactionPageDialog), Color.FromArgb("#FFFFFF"));
        internal Color SaveButtonPressedTextColor { get => (Color)GetValue(SaveButtonPressedTextColorProperty); set => SetValue(SaveButtonPressedTextColorProperty, value); }
        /// <summary>
        /// Provides the background color for save button
        /// </summary>
        private static readonly BindableProperty SaveButtonBackgroundColorProperty =
            BindableProperty.Create(nameof(SaveButtonBackgroundColor), typeof(Color), typeof(RedactionPageDialog), Color.FromArgb("#6750A4"));
        /// <summary>
        /// The only one of these colors written to a button's resting Background. Cancel and close
        /// get only hover and pressed backgrounds.
        /// </summary>
        internal Color SaveButtonBackgroundColor { get => (Color)GetValue(SaveButtonBackgroundColorProperty); set => SetValue(SaveButtonBackgroundColorProperty, value); }
        /// <summary>
        /// Provides the hover background color for the save button.
        /// </summary>
        private static readonly BindableProperty SaveButtonHoverBackgroundColorProperty =
            BindableProperty.Create(nameof(SaveButtonHoverBackgroundColor), typeof(Color), typeof(RedactionPageDialog), Color.FromRgba(73, 69, 79, 20));
        internal Color SaveButtonHoverBackgroundColor { get => (Color)GetValue(SaveButtonHoverBackgroundColorProperty); set => SetValue(SaveButtonHoverBackgroundColorProperty, value); }
        /// <summary>
        /// Provides the pressed background color for the save button.
        /// </summary>
        private static readonly BindableProperty SaveButtonPressedBackgroundColorProperty =
            BindableProperty.Create(nameof(SaveButtonPressedBackgroundColor), typeof(Color), typeof(RedactionPageDialog), Color.FromRgba(73, 69, 79, 31));
        internal Color SaveButtonPressedBackgroundColor { get => (Color)GetValue(SaveButtonPressedBackgroundColorProperty); set => SetValue(SaveButtonPressedBackgroundColorProperty, value); }
        /// <summary>
        /// Provides the cancel button's normal text color.
        /// </summary>
        private static readonly BindableProperty CancelButtonTextColorProperty =
            BindableProperty.Create(nameof(CancelButtonTextColor), typeof(Color), typeof(RedactionPageDialog), Color.FromArgb("#6750A4"));
        /// <summary>
        /// Cancel colors follow the same pattern as the save ones but leave the resting background
        /// unset.
        /// </summary>
        internal Color CancelButtonTextColor { get => (Color)GetValue(CancelButtonTextColorProperty); set => SetValue(CancelButtonTextColorProperty, value); }
        /// <summary>
        /// Provides the cancel button's hover text color.
        /// </summary>
        private static readonly BindableProperty CancelButtonHoverTextColorProperty =
            BindableProperty.Create(nameof(CancelButtonHoverTextColor), typeof(Color), typeof(RedactionPageDialog), Color.FromArgb("#6750A4"));
        internal Color CancelButtonHoverTextColor { get => (Color)GetValue(CancelButtonHoverTextColorProperty); set => SetValue(CancelButtonHoverTextColorProperty, value); }
        /// <summary>
        /// Provides the cancel button's pressed text color.
        /// </summary>
        private static readonly BindableProperty CancelButtonPressedTextColorProperty =
            BindableProperty.Create(nameof(CancelButtonPressedTextColor), typeof(Color), typeof(RedactionPageDialog), Color.FromArgb("#6750A4"));
        internal Color CancelButtonPressedTextColor { get => (Color)GetValue(CancelButtonPressedTextColorProperty); set => SetValue(CancelButtonPressedTextColorProperty, value); }
        /// <summary>
        /// Provides the cancel button's hover background color.
        /// </summary>
        private static readonly BindableProperty CancelButtonHoverBackgroundColorProperty =
            BindableProperty.Create(nameof(CancelButtonHoverBackgroundColor), typeof(Color), typeof(RedactionPageDialog), Color.FromRgba(103, 80, 164, 20));
        internal Color CancelButtonHoverBackgroundColor { get => (Color)GetValue(CancelButtonHoverBackgroundColorProperty); set => SetValue(CancelButtonHoverBackgroundColorProperty, value); }
        /// <summary>
        /// Provides the cancel button's pressed background color.
        /// </summary>
        private static readonly BindableProperty CancelButtonPressedBackgroundColorProperty =
            BindableProperty.Create(nameof(CancelButtonPressedBackgroundColor), typeof(Color), typeof(RedactionPageDialog), Color.FromRgba(103, 80, 164, 31));
        internal Color CancelButtonPressedBackgroundColor { get => (Color)GetValue(CancelButtonPressedBackgroundColorProperty); set => SetValue(CancelButtonPressedBackgroundColorProperty, value); }
        /// <summary>
        /// Provides the close button's normal text color.
        /// </summary>
        private static readonly BindableProperty CloseButtonTextColorProperty =
            BindableProperty.Create(nameof(CloseButtonTextColor), typeof(Color), typeof(RedactionPageDialog), Color.FromArgb("#49454F"));
        /// <summary>
        /// ApplyDialogStyle applies all close button colors in one block. ApplyLiquidGlassStyle
        /// leaves the close button unchanged.
        /// </summary>
        internal Color CloseButtonTextColor { get => (Color)GetValue(CloseButtonTextColorProperty); set => SetValue(CloseButtonTextColorProperty, value); }
        /// <summary>
        /// Provides the close button's hover text color.
        /// </summary>
        private static readonly BindableProperty CloseButtonHoverTextColorProperty =
            BindableProperty.Create(nameof(CloseButtonHoverTextColor), typeof(Color), typeof(RedactionPageDialog), Color.FromArgb("#49454F"));
        internal Color CloseButtonHoverTextColor { get => (Color)GetValue(CloseButtonHoverTextColorProperty); set => SetValue(CloseButtonHoverTextColorProperty, value); }

        /// <summary>
        /// Provides the close button's pressed text color.
        /// </summary>
        private static readonly BindableProperty CloseButtonPressedTextColorProperty =
            BindableProperty.Create(nameof(CloseButtonPressedTextColor), typeof(Color), typeof(RedactionPageDialog), Color.FromArgb("#49454F"));
        internal Color CloseButtonPressedTextColor { get => (Color)GetValue(CloseButtonPressedTextColorProperty); set => SetValue(CloseButtonPressedTextColorProperty, value); }

        /// <summary>
        /// Provides the close button's hover background color.
        /// </summary>
        private static readonly BindableProperty CloseButtonHoverBackgroundColorProperty =
            BindableProperty.Create(nameof(CloseButtonHoverBackgroundColor), typeof(Color), typeof(RedactionPageDialog), Color.FromRgba(73, 69, 79, 20));

        internal Color CloseButtonHoverBackgroundColor { get => (Color)GetValue(CloseButtonHoverBackgroundColorProperty); set => SetValue(CloseButtonHoverBackgroundColorProperty, value); }

        /// <summary>
        /// Provides the close button's pressed background color.
        /// </summary>
        private static readonly BindableProperty CloseButtonPressedBackgroundColorProperty =
            BindableProperty.Create(nameof(CloseButtonPressedBackgroundColor), typeof(Color), typeof(RedactionPageDialog), Color.FromRgba(73, 69, 79, 31));
        internal Color CloseButtonPressedBackgroundColor { get => (Color)GetValue(CloseButtonPressedBackgroundColorProperty); set => SetValue(CloseButtonPressedBackgroundColorProperty, value); }
        #endregion

        #region Internal Events
        /// <summary>
        /// Event triggered when the save button is clicked.
        /// </summary>
        internal event EventHandler? SaveRequested;

        /// <summary>
        /// Event triggered when the close button is clicked.
        /// </summary>
        internal event EventHandler? CloseRequested;
        #endregion

        #region Internal Properties

        /// <summary>
        /// Provides the list of pages
        /// </summary>
        internal List<int> PagesList { get; private set; } = new List<int>();

        /// <summary>
        /// Defaults to CurrentPage to match the radio checked at construction. OnRadioChecked
        /// updates it, and SaveButton_Clicked switches on it to fill PagesList. Setting it from
        /// outside doesn't change which radio is checked.
        /// </summary>
        internal RedactionOption SelectedOption { get; set; } = RedactionOption.CurrentPage;
        #endregion

        #region Constructor
        /// <summary>
        /// Order matters here: the viewer must be stored before BuildBody, because
        /// CreatePageRangeEntry reads its PageCount for the placeholder. ApplyDialogStyle must come
        /// after all build steps.
        /// </summary>
        internal RedactionPageDialog(SfPdfViewer viewer)
        {
            // Theme resources are set up before any build step reads the bindable color properties
            // into new controls.
            ApplyDynamicStyles();
            // The null-forgiving operator performs no null check. The viewer is first used when
            // CreatePageRangeEntry reads PageCount.
            pdfViewer = viewer!;

            // Header (row 0) and footer (row 2) are fixed at 70 units. Row 1 sizes to the body,
            // which grows when the range label and box become visible.
            RowDefinitions.Add(new RowDefinition { Height = 70 });
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            RowDefinitions.Add(new RowDefinition { Height = 70 });

            // Each builder adds its own child and sets its row. The order therefore decides only
            // the order of children in the grid, not their rows.
            BuildHeader();
            BuildBody();
            BuildFooter();
			
			// Runs last because it null-checks each control and would skip any radio, entry or
			// button not yet built.
			ApplyDialogStyle();
        }
        #endregion

        #region Initialization Methods
        /// <summary>
        /// Creates the header area with title and close button.
        /// </summary>
        private void BuildHeader()
        {
            // A single-cell grid: title and close button share one cell and are kept apart only by
            // their Start and End alignment.
            header = new Grid
            {
                Padding = new Thickness(15, 5, 15, 5)
            };

            // Falls back to the English text when the localized lookup returns null. The width
            // stays at 200 whatever the text length.
            title = new Label
            {
                Text = SfPdfViewerResources.GetLocalizedString("MarkPageRange") ?? "Mark page range",
                FontSize = 24,
                FontFamily = "MauiMaterialAssets",
                FontAutoScalingEnabled = false, // Disable to ensure fixed font size regardless of system settings.
                TextColor = RedactionPageLabelTextColor,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                WidthRequest = 200,
                Margin = new Thickness(5, 0, 0, 0)
            };
            // The heading level here is None. The next line then sets Level1 through
            // SemanticProperties directly.
            title.SetAccessibility("Mark page range dialog", "", SemanticHeadingLevel.None);
            SemanticProperties.SetHeadingLevel(title, SemanticHeadingLevel.Level1);
            // The caption is a glyph from an icon font rather than words, so the accessibility
            // call below supplies a readable name.
            closeButton = new MaterialIconButton
            {
                Text = "\xE70B",
                NormalFontSize = 24,
                FontAutoScalingEnabled = false, // Disable to ensure fixed font size regardless of system settings.
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                CornerRadius = 20,
                Margin = new Thickness(16, 0, 0, 0),
            };
            closeButton.SetAccessibility("Close page range dialog", "", SemanticHeadingLevel.None);
            // Closing from the header takes the same reset-then-CloseRequested path as Cancel,
            // with no SaveRequested.
            closeButton.Clicked += CloseButton_Clicked;

            // Added before the title, so the title comes later in the cell's child order and draws
            // above the button where they overlap.
            header.Children.Add(closeButton);
            header.Children.Add(title);

            Children.Add(header);
            Grid.SetRow(header, 0);
        }

        /// <summary>
        /// Event triggered when the close button is clicked.
        /// </summary>
       
		private void CloseButton_Clicked(object? sender, EventArgs e)
        {
            // Reset runs before CloseRequested, so the next time the dialog is shown it starts on
            // the current-page option with an empty entry and no error.
            ResetDialog();
			CloseRequested?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Applies only to the body and its four radios; the header and footer keep their own flow
        /// direction. Any field not yet built is skipped.
        /// </summary>
        internal void UpdateFlowDirection(FlowDirection flowDirection)
        {
            if (bodyLayout != null)
                bodyLayout.FlowDirection = flowDirection;

            if (currentPageRadio != null)
                currentPageRadio.FlowDirection = flowDirection;

            if (specificPagesRadio != null)
                specificPagesRadio.FlowDirection = flowDirection;

            if (oddPageRadio != null)
                oddPageRadio.FlowDirection = flowDirection;

            if (evenPageRadio != null)
                evenPageRadio.FlowDirection = flowDirection;
        }

        /// <summary>
        /// Resets the dialog state.
        /// </summary>
        private void ResetDialog()
        {
            // PagesList is cleared in place rather than replaced. Code still holding the list from
            // an earlier SaveRequested sees it emptied.
            if (this?.PagesList != null && PagesList.Count > 0)
            {
                PagesList.Clear();
            }
            // Selection state is restored through this radio's StateChanged handler,
            // OnRadioChecked, rather than by setting SelectedOption here.
            if (currentPageRadio != null)
                currentPageRadio.IsChecked = true;
            if (pageRangeEntry != null)
                pageRangeEntry.Text = "";
            // Removes any error left from a failed Save, so the reopened dialog shows no red
            // outline or message.
            SetError(null);
        }

        /// <summary>
        /// Creates the body area with page range entry and radio buttons.
        /// </summary>
        private void BuildBody()
        {
            // Side padding of 24 lines the body up with the footer, which uses the same left and
            // right padding.
            bodyLayout = new StackLayout { Padding = new Thickness(24, 5, 24, 5), Spacing = 8 };

            // Starts checked to match SelectedOption's default of CurrentPage.
            currentPageRadio = new SfRadioButton { Text = SfPdfViewerResources.GetLocalizedString("CurrentPage") ?? "Current page", TextColor = RedactionPageLabelTextColor, FontSize = 14, IsChecked = true };
            currentPageRadio?.SetAccessibility("Current page", "", SemanticHeadingLevel.None);
            // Seeds the tracking field, so the first change of selection can uncheck this radio in
            // OnRadioChecked.
            previousRadioButton = currentPageRadio;
            // All four radios share OnRadioChecked. No group key is set here, so that handler
            // unchecks the previous radio itself.
            currentPageRadio!.StateChanged += OnRadioChecked;

            oddPageRadio = new SfRadioButton { Text = SfPdfViewerResources.GetLocalizedString("OddPagesOnly") ?? "Odd pages only", TextColor = RedactionPageLabelTextColor, FontSize = 14 };
            oddPageRadio?.SetAccessibility("Odd pages only", "", SemanticHeadingLevel.None);
            oddPageRadio!.StateChanged += OnRadioChecked;

            evenPageRadio = new SfRadioButton { Text = SfPdfViewerResources.GetLocalizedString("EvenPagesOnly") ?? "Even pages only", TextColor = RedactionPageLabelTextColor, FontSize = 14 };
            evenPageRadio.StateChanged += OnRadioChecked;
            evenPageRadio?.SetAccessibility("Even pages only", "", SemanticHeadingLevel.None);

            specificPagesRadio = new SfRadioButton { Text = SfPdfViewerResources.GetLocalizedString("SpecificPage") ?? "Specific page", TextColor = RedactionPageLabelTextColor, FontSize = 14 };
            specificPagesRadio?.SetAccessibility("Specific page", "", SemanticHeadingLevel.None);
            specificPagesRadio!.StateChanged += OnRadioChecked;
            // Each radio sits in its own horizontal row wrapper inside the vertical body stack.
            bodyLayout.Children.Add(new HorizontalStackLayout { Children = { currentPageRadio } });
            bodyLayout.Children.Add(new HorizontalStackLayout { Children = { oddPageRadio } });
            bodyLayout.Children.Add(new HorizontalStackLayout { Children = { evenPageRadio! } });
            bodyLayout.Children.Add(new HorizontalStackLayout { Children = { specificPagesRadio } });

            // Hidden at first. OnRadioChecked shows it, together with pageRangeBox, only while
            // SpecificPages is selected.
            pageRangeLabel = new Label { Text = SfPdfViewerResources.GetLocalizedString("PageRange") ?? "Page range", FontSize = 14, TextColor = RedactionPageLabelTextColor, IsVisible = false, VerticalOptions = LayoutOptions.Start, Margin = new Thickness(0, 15, 0, 0) };
            pageRangeLabel?.SetAccessibility("", "", SemanticHeadingLevel.None);
            // Also assigns pageRangeEntry and errorLabel as side effects. The returned layout is
            // errorLabel itself.
            pageRangeBox = CreatePageRangeEntry();
            pageRangeBox?.SetAccessibility("Error text", "", SemanticHeadingLevel.None);
            // Label and input box sit side by side, 20 units apart, in the last body row.
            bodyLayout.Children.Add(new HorizontalStackLayout { Spacing = 20, Children = { pageRangeLabel!, pageRangeBox! } });

            Children.Add(bodyLayout);
            Grid.SetRow(bodyLayout, 1);
        }

        /// <summary>
        /// Builds the entry, wraps it in an outlined text input layout with per-state stroke
        /// colors, and returns that layout. It sets pageRangeEntry and errorLabel as side effects,
        /// so it must run before anything reads them, and pdfViewer must already be set.
        /// </summary>
        private SfTextInputLayout CreatePageRangeEntry()
        {
            // Shows the accepted syntax using the document's page count: for 5 pages it reads
            // 1,2,1-5, and with one page or none it is 1-1. It is set once, at construction, and
            // not refreshed if the page count changes.
            string placeholder = (pdfViewer.PageCount > 1) ? $"1,2,1-{pdfViewer.PageCount}" : "1-1";

            // A CustomizedEntry stored through an Entry-typed field, so later code uses only Entry
            // members on it.
            pageRangeEntry = new CustomizedEntry
            {
                Placeholder = placeholder,
                FontAutoScalingEnabled = false, // Disable to ensure fixed font size regardless of system settings.
                IsTextPredictionEnabled = false,
                IsVisible = true,
                WidthRequest = 150
            };

            // Starts hidden with a fixed error text. SetError later replaces ErrorText and toggles
            // HasError, and OnRadioChecked toggles visibility.
            errorLabel = new SfTextInputLayout
            {
                ContainerType = Syncfusion.Maui.Core.ContainerType.Outlined,
                Content = pageRangeEntry,
                ErrorText = "Invalid Format.",
                ShowHint = false,
                IsVisible = false,
                WidthRequest = 150,
                VerticalOptions = LayoutOptions.Center,
                ErrorLabelStyle = new Syncfusion.Maui.Core.LabelStyle
                {
                    TextColor = ErrorTextColor,
                    FontSize = 12
                }
            };

            errorLabel?.SetAccessibility("Error text", "", SemanticHeadingLevel.None);

            // Outline color per visual state: Normal, Focused and Error each set a different
            // stroke on the layout.
            var stateGroups = new VisualStateGroupList();
            var commonGroup = new VisualStateGroup { Name = "CommonStates" };

            var normalState = new VisualState
            {
                Name = "Normal",
                Setters =
                {
                    new Setter
                    {
                        Property = SfTextInputLayout.StrokeProperty,
                        Value = Color.FromArgb("#79747E")
                    }
                }
            };

            var focusedState = new VisualState
            {
                Name = "Focused",
                Setters =
                {
                    new Setter
                    {
                        Property = SfTextInputLayout.StrokeProperty,
                        Value = Color.FromArgb("#6750A4")
                    }
                }
            };

            var errorState = new VisualState
            {
                Name = "Error",
                Setters =
                {
                    new Setter
                    {
                        Property = SfTextInputLayout.StrokeProperty,
                        Value = Color.FromArgb("#B3261E")
                    }
                }
            };

            commonGroup.States.Add(normalState);
            commonGroup.States.Add(focusedState);
            commonGroup.States.Add(errorState);
            stateGroups.Add(commonGroup);

            // The visual state groups reach the layout through a style setter on
            // VisualStateGroupsProperty.
            var stateGroupSetter = new Setter
            {
                Property = VisualStateManager.VisualStateGroupsProperty,
                Value = stateGroups
            };

            var style = new Style(typeof(SfTextInputLayout));
            style.Setters.Add(stateGroupSetter);
            // Replaces the dialog's resource dictionary with one holding only this implicit
            // SfTextInputLayout style. The next line also assigns the style to the layout
            // explicitly.
            Resources = new ResourceDictionary { style };
            errorLabel!.Style = style;

            // Apply custom padding for errorLabel
            double padding = 6;

            // Keeps the control's left and right input padding and sets top and bottom to 6.
            var currentPadding = errorLabel.InputViewPadding;
            errorLabel.InputViewPadding = new Thickness(
                currentPadding.Left,
                padding,
                currentPadding.Right,
                padding
            );
            
            pageRangeEntry?.SetAccessibility("Page range input", "", SemanticHeadingLevel.None);
            // The hint repeats the placeholder. For a 5-page document it reads "Enter pages or
            // ranges, for example 1,2,1-5."
            SemanticProperties.SetHint(pageRangeEntry, "Enter pages or ranges, for example " + pageRangeEntry!.Placeholder + ".");


            // BuildBody stores this as pageRangeBox, so the returned layout and errorLabel are one
            // control.
            return errorLabel!;
        }

        /// <summary>
        /// On radio button checked
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">State changed event args</param>
        private void OnRadioChecked(object? sender, StateChangedEventArgs e)
        {
            // Unchecks the radio selected last, keeping a single radio checked without relying on
            // a shared group.
            if (previousRadioButton != null)
            {
                previousRadioButton.IsChecked = false;
            }
            // The block runs whenever the event carries a value, checked or unchecked, and the
            // sender is a radio button.
            if (e.IsChecked.HasValue && sender is SfRadioButton checkedRadio)
            {
                // Each radio is matched by instance and mapped to the English fallback text used
                // in BuildBody as its case key, so localized captions still reach their case. A
                // radio that matches no case falls to the default and selects the current page.
                switch (checkedRadio == currentPageRadio ? "Current page" : checkedRadio == oddPageRadio ? "Odd pages only" : checkedRadio == evenPageRadio ? "Even pages only" : checkedRadio == specificPagesRadio ? "Specific page" : checkedRadio.Text)
                {
                    // Choosing any option other than Specific page empties the entry and clears
                    // its error, so a stale range is not kept.
                    case "Current page":
                        SelectedOption = RedactionOption.CurrentPage;
                        SemanticScreenReader.Announce("Current page only");
                        if (pageRangeEntry != null)
                            pageRangeEntry.Text = "";
                        SetError(null);
                        break;

                    case "Odd pages only":
                        SelectedOption = RedactionOption.OddPages;
                        SemanticScreenReader.Announce("Odd pages only");
                        if (pageRangeEntry != null)
                            pageRangeEntry.Text = "";
                        SetError(null);
                        break;

                    case "Even pages only":
                        SelectedOption = RedactionOption.EvenPages;
                        SemanticScreenReader.Announce("Even pages only");
                        if (pageRangeEntry != null)
                            pageRangeEntry.Text = "";
                        SetError(null);
                        break;

                    // The entry text is kept here. Because every other option empties it, a typed
                    // range survives only while Specific page stays selected.
                    case "Specific page":
                        SelectedOption = RedactionOption.SpecificPages;
                        break;

                    // Reached only by a radio that is none of the four fields. It acts like
                    // Current page but makes no announcement.
                    default:
                        SelectedOption = RedactionOption.CurrentPage;
                        if (pageRangeEntry != null)
                            pageRangeEntry.Text = "";
                        SetError(null);
                        break;
                }

                // Update our tracked radio
                previousRadioButton = checkedRadio;
                // Announce entry box content only if this is SpecificPages
                if (SelectedOption == RedactionOption.SpecificPages)
                {
                    if (pageRangeEntry != null)
                    {
                        SemanticScreenReader.Announce("Enter specific page range");
                    }
                }

                // Visibility of the label and input box follows SelectedOption, so they hide as
                // soon as any other option applies.
                if (pageRangeLabel != null)
                    pageRangeLabel.IsVisible = SelectedOption == RedactionOption.SpecificPages;
                if (pageRangeBox != null)
                    pageRangeBox.IsVisible = SelectedOption == RedactionOption.SpecificPages;
            }

            // Raised on every StateChanged, including ones the block above skipped, so anything
            // bound to SelectedOption re-reads it.
            OnPropertyChanged(nameof(SelectedOption));

        }

        /// <summary>
        /// Copies the bindable color properties onto the controls already built and resets sizes.
        /// The controls hold copies, so call this again after those properties change. It also
        /// undoes what ApplyLiquidGlassStyle set on the radios, entry and buttons.
        /// </summary>
        internal void ApplyDialogStyle()
        {
            if (closeButton != null)
            {
                closeButton.TextColor = CloseButtonTextColor;
                closeButton.NormalTextColor = CloseButtonTextColor;
                closeButton.HoverTextColor = CloseButtonHoverTextColor;
                closeButton.PressedTextColor = CloseButtonPressedTextColor;
                closeButton.HoverBackgroundColor = CloseButtonHoverBackgroundColor;
                closeButton.PressedBackgroundColor = CloseButtonPressedBackgroundColor;
            }
            // The radios' checked color is a literal here rather than a bindable property, so
            // theme changes don't alter it.
            if (currentPageRadio != null)
                currentPageRadio.CheckedColor = Color.FromArgb("#6750A4");

            if (oddPageRadio != null)
                oddPageRadio.CheckedColor = Color.FromArgb("#6750A4");

            if (evenPageRadio != null)
                evenPageRadio.CheckedColor = Color.FromArgb("#6750A4");

            if (specificPagesRadio != null)
                specificPagesRadio.CheckedColor = Color.FromArgb("#6750A4");

            if (errorLabel != null)
            {
                // Restores the default look of the range box: a focused stroke of 1 and the entry
                // background color instead of transparent.
                errorLabel.FocusedStrokeThickness = 1;
                errorLabel.ContainerBackground = EntryBackgroundColor;
            }

            if (pageRangeEntry != null)
            {
                pageRangeEntry.TextColor = EntryTextColor;
                pageRangeEntry.PlaceholderColor = EntryTextColor;
                pageRangeEntry.Background = EntryBackgroundColor;
            }

            // Cancel button
            if (cancel != null)
            {
                // Font size 14 and width 74 pair with 16 and 117 in ApplyLiquidGlassStyle.
                // Switching styles moves between these values.
                cancel.NormalFontSize = 14;
                cancel.FontAutoScalingEnabled = false;
                cancel.TextColor = CancelButtonTextColor;
                cancel.NormalTextColor = CancelButtonTextColor;
                cancel.HoverTextColor = CancelButtonHoverTextColor;
                cancel.PressedTextColor = CancelButtonPressedTextColor;
                cancel.HoverBackgroundColor = CancelButtonHoverBackgroundColor;
                cancel.PressedBackgroundColor = CancelButtonPressedBackgroundColor;
                cancel.WidthRequest = 74;
            }

            if (saveButton != null)
            {
                saveButton.NormalFontSize = 14;
                saveButton.Background = SaveButtonBackgroundColor;
                saveButton.TextColor = SaveButtonTextColor;
                saveButton.NormalTextColor = SaveButtonTextColor;
                saveButton.HoverTextColor = SaveButtonHoverTextColor;
                saveButton.PressedTextColor = SaveButtonPressedTextColor;
                saveButton.HoverBackgroundColor = SaveButtonHoverBackgroundColor;
                saveButton.PressedBackgroundColor = SaveButtonPressedBackgroundColor;
                saveButton.WidthRequest = 74;
            }
        }

        /// <summary>
        /// An alternate look that takes colors from LiquidGlassConstants instead of the bindable
        /// properties, so theme changes through OnControlThemeChanged don't affect it. The title,
        /// range label and close button are left as they are, and controls not yet built are
        /// skipped.
        /// </summary>
        internal void ApplyLiquidGlassStyle()
        {
            if (currentPageRadio != null)
                currentPageRadio.CheckedColor = LiquidGlassConstants.CheckBoxCheckedColor;

            if (oddPageRadio != null)
                oddPageRadio.CheckedColor = LiquidGlassConstants.CheckBoxCheckedColor;

            if (evenPageRadio != null)
                evenPageRadio.CheckedColor = LiquidGlassConstants.CheckBoxCheckedColor;

            if (specificPagesRadio != null)
                specificPagesRadio.CheckedColor = LiquidGlassConstants.CheckBoxCheckedColor;

            if (errorLabel != null)
            {
                // Removes the focused stroke and makes the container transparent. The entry
                // background below is made transparent too.
                errorLabel.FocusedStrokeThickness = 0;
                errorLabel.ContainerBackground = Colors.Transparent;
            }

            if (pageRangeEntry != null)
            {
                pageRangeEntry.Background = Colors.Transparent;
            }

            // Cancel button
            if (cancel != null)
            {
                cancel.NormalFontSize = 16;
                cancel.FontAutoScalingEnabled = false;
                cancel.TextColor = LiquidGlassConstants.PrimaryFlatButtonTextColor;
                cancel.NormalTextColor = LiquidGlassConstants.PrimaryFlatButtonTextColor;
                cancel.HoverTextColor = LiquidGlassConstants.PrimaryFlatButtonTextColor;
                cancel.PressedTextColor = LiquidGlassConstants.PrimaryFlatButtonTextColor;
                cancel.HoverBackgroundColor = LiquidGlassConstants.PrimaryFlatButtonHoverColor;
                // For cancel, the pressed background uses the flat button background constant and
                // hover uses the hover constant.
                cancel.PressedBackgroundColor = LiquidGlassConstants.PrimaryFlatButtonBackgroundColor;
                cancel.WidthRequest = 117;
            }

            if (saveButton != null)
            {
                saveButton.NormalFontSize = 16;
                saveButton.Background = LiquidGlassConstants.PrimaryButtonBackgroundColor;
                saveButton.TextColor = LiquidGlassConstants.PrimaryButtonTextColor;
                saveButton.NormalTextColor = LiquidGlassConstants.PrimaryButtonTextColor;
                saveButton.HoverTextColor = LiquidGlassConstants.PrimaryButtonTextColor;
                saveButton.PressedTextColor = LiquidGlassConstants.PrimaryButtonTextColor;
                saveButton.HoverBackgroundColor = LiquidGlassConstants.PrimaryButtonHoverColor;
                saveButton.PressedBackgroundColor = LiquidGlassConstants.PrimaryButtonBackgroundColor;
                saveButton.WidthRequest = 117;
            }
        }

        /// <summary>
        /// Shows or clears the error on the range box. A null, empty or whitespace-only message
        /// clears it. Any other text becomes the error text, sets HasError (which drives the Error
        /// visual state), is announced to the screen reader and is set as the box's semantic
        /// description. Nothing happens before the box exists.
        /// </summary>
        private void SetError(string? message)
        {
            if (pageRangeBox == null)
                return;

            if (string.IsNullOrWhiteSpace(message))
            {
                pageRangeBox.ErrorText = "";
                pageRangeBox.HasError = false;
            }
            else
            {
                pageRangeBox.ErrorText = message;
                pageRangeBox.HasError = true;

                SemanticScreenReader.Announce(message);
                SemanticProperties.SetDescription(pageRangeBox, message);
            }
        }

        /// <summary>
        /// Creates the footer with Cancel and Save buttons.
        /// </summary>
        private void BuildFooter()
        {
            // Left and right padding of 24 matches the body above.
            var footer = new Grid { Padding = new Thickness(24, 15, 24, 20) };
            // Buttons are right-aligned, with Cancel placed before Save.
            var buttons = new HorizontalStackLayout { HorizontalOptions = LayoutOptions.End, Spacing = 10 };

            cancel = new MaterialTextButton { Text = SfPdfViewerResources.GetLocalizedString("Cancel") ?? "Cancel", HeightRequest = 40, Padding = new Thickness(0, 0, 0, 3) };
            cancel?.SetAccessibility("Cancel", "", SemanticHeadingLevel.None);
            cancel!.Clicked += Cancel_Clicked;

            // Save is also a text button. ApplyDialogStyle later gives it a background color that
            // sets it apart from Cancel.
            saveButton = new MaterialTextButton { Text = SfPdfViewerResources.GetLocalizedString("Save") ?? "Save", FontAutoScalingEnabled = false, HeightRequest = 40, Padding = new Thickness(0, 0, 0, 3) };
            saveButton?.SetAccessibility("Save", "", SemanticHeadingLevel.None);
            saveButton!.Clicked += SaveButton_Clicked;

            buttons.Add(cancel);
            buttons.Add(saveButton);

            footer.Children.Add(buttons);
            Children.Add(footer);
            Grid.SetRow(footer, 2);
        }


        /// <summary>
        /// Same path as the close button: reset, then CloseRequested, with no SaveRequested and no
        /// pages collected.
        /// </summary>
        private void Cancel_Clicked(object? sender, EventArgs e)
        {
            ResetDialog();
            CloseRequested?.Invoke(this, EventArgs.Empty);
        }
        /// <summary>
        /// Parses comma-separated page numbers and ranges into a set and rejects the whole input at
        /// the first bad token. Every failure sets the same message, Invalid Format. For example,
        /// "1, 2-4, 6" with pages 1 to 10 yields {1, 2, 3, 4, 6}, while "4-2", "0" and "11" each
        /// fail.
        /// </summary>
        private bool TryParsePageList(string? input, int minPage, int maxPage, out HashSet<int> pages, out string error)
                {
                    pages = new HashSet<int>();
                    error = string.Empty;

                    // Null, empty and whitespace-only input fails before any parsing.
                    if (string.IsNullOrWhiteSpace(input))
                    {
                        error = "Invalid Format.";
                        return false;
                    }

                    // We allow spaces around commas / hyphens: "1, 2-4, 6"
                    string normalized = input.Replace(" ", string.Empty);

                    if (normalized.Length == 0)
                    {
                        error = "Invalid Format.";
                        return false;
                    }

                    // Example: "1,2,1-10"
                    string[] tokens = normalized.Split(',', StringSplitOptions.RemoveEmptyEntries);

                    // Empty entries from doubled or trailing commas were dropped by
                    // RemoveEmptyEntries, so "1,,2," parses as 1 and 2.
                    foreach (string token in tokens)
                    {
                        if (string.IsNullOrWhiteSpace(token))
                        {
                            error = "Invalid Format.";
                            return false;
                        }

                        // Any token containing a dash is treated as a range. A plain number
                        // therefore never reaches the single-page path with a minus sign.
                        int dashIndex = token.IndexOf('-');

                        if (dashIndex >= 0)
                        {
                            // Range token: "a-b"
                            string[] parts = token.Split('-', StringSplitOptions.RemoveEmptyEntries);

                            // Requires exactly two non-empty parts: "1-2-3" gives three, and "-3"
                            // or "3-" give one, so all are rejected. Empty parts are dropped
                            // first, so "1--3" splits into 1 and 3 and is read as the range 1-3.
                            if (parts.Length != 2)
                            {
                                error = "Invalid Format.";
                                return false;
                            }

                            // Invariant culture keeps parsing independent of the device locale. A
                            // value beyond int range fails TryParse and is reported as bad format.
                            if (!int.TryParse(parts[0].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int start) ||
                                !int.TryParse(parts[1].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int end))
                            {
                                error = "Invalid Format.";
                                return false;
                            }

                            // A reversed range such as 5-2 is rejected rather than swapped.
                            if (start > end)
                            {
                                error = "Invalid Format.";
                                return false;
                            }

                            // Both ends must lie within minPage..maxPage. With maxPage 10, 1-10
                            // passes and 1-11 fails.
                            if (start < minPage || end > maxPage)
                            {
                                error = "Invalid Format.";
                                return false;
                            }

                            // Adds every page in the range, ends included. The set drops
                            // duplicates, so "1,2,1-3" yields {1, 2, 3}.
                            for (int p = start; p <= end; p++)
                                pages.Add(p);
                        }
                        else
                        {
                            // Single page token
                            if (!int.TryParse(token.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int p))
                            {
                                error = "Invalid Format.";
                                return false;
                            }

                            // Same bounds check as for ranges. At the call in SaveButton_Clicked
                            // minPage is 1, so 0 fails.
                            if (p < minPage || p > maxPage)
                            {
                                error = "Invalid Format.";
                                return false;
                            }

                            pages.Add(p);
                        }
                    }

                    // Reached only after every token has passed its checks.
                    return true;
                }


        /// <summary>
        /// Turns SelectedOption into page numbers appended to PagesList, then raises SaveRequested,
        /// resets and raises CloseRequested. An invalid range stops before any event and leaves the
        /// dialog open with the error shown. ResetDialog empties PagesList after each successful
        /// save.
        /// </summary>
        private void SaveButton_Clicked(object? sender, EventArgs e)
        {
            // With zero pages no case runs, but SaveRequested still fires with PagesList empty.
            if (pdfViewer.PageCount > 0)
            {
                switch (SelectedOption)
                {
                    case RedactionOption.CurrentPage:
                        // Uses the viewer's PageNumber at the moment of the click.
                        PagesList.Add(pdfViewer.PageNumber);
                        break;

                    case RedactionOption.OddPages:
                        // Pages are numbered from 1, so for 5 pages the odd loop gives 1, 3, 5 and
                        // the even loop gives 2, 4.
                        for (int i = 1; i <= pdfViewer.PageCount; i++)
                        {
                            if (i % 2 != 0)
                                PagesList.Add(i);
                        }
                        break;

                    case RedactionOption.EvenPages:
                        for (int i = 1; i <= pdfViewer.PageCount; i++)
                        {
                            if (i % 2 == 0)
                                PagesList.Add(i);
                        }
                        break;

                    case RedactionOption.SpecificPages:
                        // A missing entry passes null, which TryParsePageList rejects as bad
                        // format.
                        string? input = pageRangeEntry?.Text;
                            // Bounds are 1 to the viewer's page count, so with 5 pages "1-5"
                            // passes and "6" fails.
                            if (!TryParsePageList(input, 1, pdfViewer.PageCount, out HashSet<int> pages, out string error))
                            {
                                // Returns before SaveRequested, ResetDialog and CloseRequested, so
                                // the typed text and selection stay in place for correction.
                                SetError(string.IsNullOrWhiteSpace(error) ? "Invalid Format." : error);
                                return;
                            }
                            // Add parsed pages
                            List<int> sortedPages = pages.ToList();
                            // Appends the pages in the set's enumeration order. The set has
                            // already removed duplicates.
                            for (int i = 0; i < sortedPages.Count; i++)
                            {
                                PagesList.Add(sortedPages[i]);
                            }
                            // Clears an error shown by an earlier failed attempt before the dialog
                            // closes.
                            SetError(null);
                            break;
                }
            }

            // Handlers must read PagesList during this event, because ResetDialog on the next line
            // clears it.
            SaveRequested?.Invoke(this, EventArgs.Empty);
            ResetDialog();
            CloseRequested?.Invoke(this, EventArgs.Empty);
        }
    
        #endregion
		
			#region Theme Changed

        /// <summary>
        /// This method applies dynamic resources based on the current theme for various elements.
        /// </summary>
        private void ApplyDynamicStyles()
        {
            // Initialize theme resources for the element
            ThemeElement.InitializeThemeResources(this, "SfPdfViewerTheme");
        }

        /// <summary>
        /// Triggered when the selected theme is changed for this control.
        /// </summary>
        public void OnControlThemeChanged(string oldTheme, string newTheme)
        {
            // Points each color property at its theme resource key, so the value comes from the
            // active theme's resources. Controls pick up new values only where ApplyDialogStyle
            // copies them again. Label text colors are read only when the controls are built.
            SetDynamicResource(RedactionPageLabelTextColorProperty, "SfPdfViewerRedactionPageLabelTextColor");
            SetDynamicResource(SaveButtonTextColorProperty, "SfPdfViewerRedactionPageSaveButtonTextColor");
            SetDynamicResource(SaveButtonHoverTextColorProperty, "SfPdfViewerRedactionPageSaveButtonHoverTextColor");
            SetDynamicResource(SaveButtonPressedTextColorProperty, "SfPdfViewerRedactionPageSaveButtonPressedTextColor");
            SetDynamicResource(SaveButtonBackgroundColorProperty, "SfPdfViewerRedactionPageSaveButtonBackgroundColor");
            SetDynamicResource(SaveButtonHoverBackgroundColorProperty, "SfPdfViewerRedactionPageSaveButtonHoverBackgroundColor");
            SetDynamicResource(SaveButtonPressedBackgroundColorProperty, "SfPdfViewerRedactionPageSaveButtonPressedBackgroundColor");
            SetDynamicResource(CancelButtonTextColorProperty, "SfPdfViewerRedactionPageCancelButtonTextColor");
            SetDynamicResource(CancelButtonHoverTextColorProperty, "SfPdfViewerRedactionPageCancelButtonHoverTextColor");
            SetDynamicResource(CancelButtonPressedTextColorProperty, "SfPdfViewerRedactionPageCancelButtonPressedTextColor");
            SetDynamicResource(CancelButtonHoverBackgroundColorProperty, "SfPdfViewerRedactionPageCancelButtonHoverBackgroundColor");
            SetDynamicResource(CancelButtonPressedBackgroundColorProperty, "SfPdfViewerRedactionPageCancelButtonPressedBackgroundColor");
            SetDynamicResource(CloseButtonTextColorProperty, "SfPdfViewerRedactionPageCloseButtonTextColor");
            SetDynamicResource(CloseButtonHoverTextColorProperty, "SfPdfViewerRedactionPageCloseButtonHoverTextColor");
            SetDynamicResource(CloseButtonPressedTextColorProperty, "SfPdfViewerRedactionPageCloseButtonPressedTextColor");
            SetDynamicResource(CloseButtonHoverBackgroundColorProperty, "SfPdfViewerRedactionPageCloseButtonHoverBackgroundColor");
            SetDynamicResource(CloseButtonPressedBackgroundColorProperty, "SfPdfViewerRedactionPageCloseButtonPressedBackgroundColor");
            SetDynamicResource(EntryBackgroundColorProperty, "SfPdfViewerRedactionPageEntryBackgroundColor");
            SetDynamicResource(EntryTextColorProperty, "SfPdfViewerRedactionPageEntryTextColor");
            SetDynamicResource(ErrorTextColorProperty, "SfPdfViewerRedactionPageErrorTextColor");
        }

        /// <summary>
        /// Triggered when the selected theme is changed for the all Syncfusion controls.
        /// </summary>
        public void OnCommonThemeChanged(string oldTheme, string newTheme)
        {

        }

        internal void ApplyLiquidGlassEffect(bool isEffectEnable)
        {
        }
        #endregion

    }
}
