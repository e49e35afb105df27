/*
 * Builds a two-row editing panel for a free-text annotation. Row 0 is a fixed 60-unit header
 * holding a close icon button and an OK text button. Row 1 is a star-sized row holding a
 * multi-line editor inside an input layout whose own border and hint are switched off. The
 * constructor first initializes theme resources, then stores the annotation and builds the layout,
 * copying the bindable style properties onto the buttons, header and dialog as it goes. OK stores
 * the editor text in Text and raises OkClicked with it; close raises CancelClicked and then puts
 * the annotation's own text back into the editor. Once the dialog gets a parent it focuses the
 * editor after a short delay, and OnControlThemeChanged ties every bindable style property
 * declared here to a named theme resource key.
 */
using Syncfusion.Maui.Core;
using Syncfusion.Maui.Themes;

namespace Syncfusion.Maui.PdfViewer
{
    /// <summary>
    /// Implements IThemeElement so theme changes arrive through OnControlThemeChanged, which
    /// rebinds the style properties declared below to resource keys.
    /// </summary>
    internal class FreeTextDialog : DialogBase, IThemeElement
    {
        /// <summary>
        /// Source of the text put back into the editor on close; OnCancelClicked does nothing at
        /// all while this is null.
        /// </summary>
        private FreeTextAnnotation? freeTextAnnotation;

        /// <summary>
        /// The wrapper returned by CreateFreeTextBox and placed in row 1 of the dialog grid; it
        /// hosts FreeTextEditor as its content.
        /// </summary>
        private SfTextInputLayout? freeTextBox;
        /// <summary>
        /// Root grid, assigned as Content in InitializeComponents: row 0 holds the header, row 1
        /// holds the editor wrapper.
        /// </summary>
        private Grid? dialog;
        private MaterialButton? closeButton;
        private MaterialButton? saveButton;
        /// <summary>
        /// Header grid built in CreateHeader; ApplySaveButtonStyle also sets its background, so it
        /// must exist before that method runs for that step to apply.
        /// </summary>
        private Grid? titleBar;

        /// <summary>
        /// Null until OK is first pressed, because nothing else assigns it; afterwards it holds the
        /// editor text from the last OK. Close never changes it.
        /// </summary>
        internal string Text { get; private set; }

        /// <summary>
        /// Created in CreateFreeTextBox during construction; the OK and close handlers and the
        /// focus step in OnParentChanged all read it.
        /// </summary>
        internal CustomizedEditor FreeTextEditor { get; set; }

        /// <summary>
        /// Each style property below is a CLR wrapper over a bindable property. The getter casts
        /// the stored object, so any value set through SetValue or a dynamic resource must really
        /// be a Color here, or a double for the thickness and size properties, or the cast throws.
        /// </summary>
        internal Color DialogAnnotationTextEditTopPanelBackgroundColor
        {
            get => (Color)this.GetValue(DialogAnnotationTextEditTopPanelBackgroundColorProperty);
            set => this.SetValue(DialogAnnotationTextEditTopPanelBackgroundColorProperty, value);
        }

        /// <summary>
        /// Copied onto the dialog grid's background in ApplySaveButtonStyle, which CreateHeader
        /// calls once during construction.
        /// </summary>
        internal Color DialogAnnotationTextEditBackgroundColor
        {
            get => (Color)this.GetValue(DialogAnnotationTextEditBackgroundColorProperty);
            set => this.SetValue(DialogAnnotationTextEditBackgroundColorProperty, value);
        }

        /// <summary>
        /// Copied onto the editor's TextColor in CreateFreeTextBox; that is a one-time assignment,
        /// so a later change to this property does not reach the editor by itself.
        /// </summary>
        internal Color DialogAnnotationTextEditTextColor
        {
            get => (Color)this.GetValue(DialogAnnotationTextEditTextColorProperty);
            set => this.SetValue(DialogAnnotationTextEditTextColorProperty, value);
        }

        internal Color DialogAnnotationTextEditPlaceHolderColor
        {
            get => (Color)this.GetValue(DialogAnnotationTextEditPlaceHolderColorProperty);
            set => this.SetValue(DialogAnnotationTextEditPlaceHolderColorProperty, value);
        }

        /// <summary>
        /// ApplySaveButtonStyle copies the normal, hover and pressed variants of this group onto
        /// the MaterialTextButton, one property per visual state.
        /// </summary>
        internal Color SaveButtonTextColor
        {
            get => (Color)this.GetValue(SaveButtonTextColorProperty);
            set => this.SetValue(SaveButtonTextColorProperty, value);
        }

        internal Color SaveButtonHoverTextColor
        {
            get => (Color)this.GetValue(SaveButtonHoverTextColorProperty);
            set => this.SetValue(SaveButtonHoverTextColorProperty, value);
        }

        internal Color SaveButtonPressedTextColor
        {
            get => (Color)this.GetValue(SaveButtonPressedTextColorProperty);
            set => this.SetValue(SaveButtonPressedTextColorProperty, value);
        }

        internal Color SaveButtonDisabledTextColor
        {
            get => (Color)this.GetValue(SaveButtonDisabledTextColorProperty);
            set => this.SetValue(SaveButtonDisabledTextColorProperty, value);
        }

        internal Color SaveButtonBorderColor
        {
            get => (Color)this.GetValue(SaveButtonBorderColorProperty);
            set => this.SetValue(SaveButtonBorderColorProperty, value);
        }

        internal Color SaveButtonHoverBorderColor
        {
            get => (Color)this.GetValue(SaveButtonHoverBorderColorProperty);
            set => this.SetValue(SaveButtonHoverBorderColorProperty, value);
        }

        internal Color SaveButtonPressedBorderColor
        {
            get => (Color)this.GetValue(SaveButtonPressedBorderColorProperty);
            set => this.SetValue(SaveButtonPressedBorderColorProperty, value);
        }

        internal Color SaveButtonDisabledBorderColor
        {
            get => (Color)this.GetValue(SaveButtonDisabledBorderColorProperty);
            set => this.SetValue(SaveButtonDisabledBorderColorProperty, value);
        }

        /// <summary>
        /// Thickness values are stored boxed, and the getter unboxes with a (double) cast, so a
        /// boxed int stored here would throw on read.
        /// </summary>
        internal double SaveButtonBorderThickness
        {
            get => (double)this.GetValue(SaveButtonBorderThicknessProperty);
            set => this.SetValue(SaveButtonBorderThicknessProperty, value);
        }

        internal double SaveButtonHoverBorderThickness
        {
            get => (double)this.GetValue(SaveButtonHoverBorderThicknessProperty);
            set => this.SetValue(SaveButtonHoverBorderThicknessProperty, value);
        }

        internal double SaveButtonPressedBorderThickness
        {
            get => (double)this.GetValue(SaveButtonPressedBorderThicknessProperty);
            set => this.SetValue(SaveButtonPressedBorderThicknessProperty, value);
        }

        internal double SaveButtonDisabledBorderThickness
        {
            get => (double)this.GetValue(SaveButtonDisabledBorderThicknessProperty);
            set => this.SetValue(SaveButtonDisabledBorderThicknessProperty, value);
        }

        internal Color SaveButtonBackgroundColor
        {
            get => (Color)this.GetValue(SaveButtonBackgroundColorProperty);
            set => this.SetValue(SaveButtonBackgroundColorProperty, value);
        }

        internal Color SaveButtonHoverBackgroundColor
        {
            get => (Color)this.GetValue(SaveButtonHoverBackgroundColorProperty);
            set => this.SetValue(SaveButtonHoverBackgroundColorProperty, value);
        }

        internal Color SaveButtonPressedBackgroundColor
        {
            get => (Color)this.GetValue(SaveButtonPressedBackgroundColorProperty);
            set => this.SetValue(SaveButtonPressedBackgroundColorProperty, value);
        }

        internal Color SaveButtonDisabledBackgroundColor
        {
            get => (Color)this.GetValue(SaveButtonDisabledBackgroundColorProperty);
            set => this.SetValue(SaveButtonDisabledBackgroundColorProperty, value);
        }

        /// <summary>
        /// Copied to the save button's NormalFontSize in ApplySaveButtonStyle; the default is 14.
        /// </summary>
        internal double SaveButtonFontSize
        {
            get => (double)this.GetValue(SaveButtonFontSizeProperty);
            set => this.SetValue(SaveButtonFontSizeProperty, value);
        }

        internal double SaveButtonCornerRadius
        {
            get => (double)this.GetValue(SaveButtonCornerRadiusProperty);
            set => this.SetValue(SaveButtonCornerRadiusProperty, value);
        }


        /// <summary>
        /// CreateHeader copies the normal, hover and pressed variants of this close-button group
        /// onto the MaterialIconButton when the header is built.
        /// </summary>
        internal Color CloseButtonIconBorderColor
        {
            get => (Color)this.GetValue(CloseButtonIconBorderColorProperty);
            set => this.SetValue(CloseButtonIconBorderColorProperty, value);
        }

        internal Color CloseButtonHoverIconBorderColor
        {
            get => (Color)this.GetValue(CloseButtonHoverIconBorderColorProperty);
            set => this.SetValue(CloseButtonHoverIconBorderColorProperty, value);
        }

        internal Color CloseButtonPressedIconBorderColor
        {
            get => (Color)this.GetValue(CloseButtonPressedIconBorderColorProperty);
            set => this.SetValue(CloseButtonPressedIconBorderColorProperty, value);
        }

        internal double CloseButtonIconBorderThickness
        {
            get => (double)this.GetValue(CloseButtonIconBorderThicknessProperty);
            set => this.SetValue(CloseButtonIconBorderThicknessProperty, value);
        }

        internal double CloseButtonHoverIconBorderThickness
        {
            get => (double)this.GetValue(CloseButtonHoverIconBorderThicknessProperty);
            set => this.SetValue(CloseButtonHoverIconBorderThicknessProperty, value);
        }

        internal double CloseButtonPressedIconBorderThickness
        {
            get => (double)this.GetValue(CloseButtonPressedIconBorderThicknessProperty);
            set => this.SetValue(CloseButtonPressedIconBorderThicknessProperty, value);
        }

        internal Color CloseButtonBackgroundColor
        {
            get => (Color)this.GetValue(CloseButtonBackgroundColorProperty);
            set => this.SetValue(CloseButtonBackgroundColorProperty, value);
        }

        internal Color CloseButtonHoverBackgroundColor
        {
            get => (Color)this.GetValue(CloseButtonHoverBackgroundColorProperty);
            set => this.SetValue(CloseButtonHoverBackgroundColorProperty, value);
        }

        internal Color CloseButtonPressedBackgroundColor
        {
            get => (Color)this.GetValue(CloseButtonPressedBackgroundColorProperty);
            set => this.SetValue(CloseButtonPressedBackgroundColorProperty, value);
        }

        /// <summary>
        /// Copied to the close button's NormalFontSize in CreateHeader; its default of 24 differs
        /// from the FontSize of 20 given in CreateCloseButton's initializer.
        /// </summary>
        internal double CloseButtonFontSize
        {
            get => (double)this.GetValue(CloseButtonFontSizeProperty);
            set => this.SetValue(CloseButtonFontSizeProperty, value);
        }

        internal Color CloseButtonIconForegroundColor
        {
            get => (Color)this.GetValue(CloseButtonIconForegroundColorProperty);
            set => this.SetValue(CloseButtonIconForegroundColorProperty, value);
        }

        internal Color CloseButtonHoverIconForegroundColor
        {
            get => (Color)this.GetValue(CloseButtonHoverIconForegroundColorProperty);
            set => this.SetValue(CloseButtonHoverIconForegroundColorProperty, value);
        }

        internal Color CloseButtonPressedIconForegroundColor
        {
            get => (Color)this.GetValue(CloseButtonPressedIconForegroundColorProperty);
            set => this.SetValue(CloseButtonPressedIconForegroundColorProperty, value);
        }

        /// <summary>
        /// Raised by OnOkClicked with the editor's current text as the argument, right after Text
        /// has been set to that same string.
        /// </summary>
        internal event EventHandler<string>? OkClicked;

        /// <summary>
        /// Raised by OnCancelClicked before the editor text is reset, so handlers still see the
        /// edited, unsaved text in FreeTextEditor.
        /// </summary>
        internal event EventHandler? CancelClicked;

        /// <summary>
        /// The order matters: theme resources are initialized first, then the annotation is stored,
        /// then the layout is built from the current style property values.
        /// </summary>
        internal FreeTextDialog(FreeTextAnnotation freeText)
        {
            // Runs before the layout is built because the build reads each style property only
            // once, so whatever values theme initialization establishes must already be in place
            // when the buttons and editor copy them.
            ApplyDynamicStyles();
            this.freeTextAnnotation = freeText;
            InitializeComponents();
        }

        /// <summary>
        /// Builds the grid in a fixed order: CreateDialog adds row 0 and the header, the star row
        /// becomes row 1, and AddBody places the editor wrapper into row 1. Adding the body before
        /// row 1 existed would leave it in a row the grid does not define.
        /// </summary>
        private void InitializeComponents()
        {
            CreateDialog();               // Step 1: creates `dialog` and adds header row
            // Star height lets row 1 take all height left after the 60-unit header row, so the
            // editor grows with the dialog.
            this.dialog?.AddRowDefinition(new RowDefinition { Height = GridLength.Star }); // Step 2
            this.Content = dialog;        // Step 3: assign dialog as content

            var freeTextBox = CreateFreeTextBox(); // Step 4
            AddBody(freeTextBox);
        }
        /// <summary>
        /// Configures the editor and wraps it in an SfTextInputLayout; both are stored in fields as
        /// well as returned, so the handlers and the focus step can reach the editor later.
        /// </summary>
        private SfTextInputLayout CreateFreeTextBox()
        {
            FreeTextEditor = new CustomizedEditor();
            FreeTextEditor.VerticalTextAlignment = TextAlignment.Start;
            // The placeholder is looked up by resource key, so its text follows the localized
            // resources rather than a literal in this file.
            FreeTextEditor.Placeholder = SfPdfViewerResources.GetLocalizedString("FreeTextEditorPlaceHolder");
            // Colors are read from the bindable properties at this moment; the editor keeps these
            // values even if the properties change later.
            FreeTextEditor.PlaceholderColor = this.DialogAnnotationTextEditPlaceHolderColor;
            // CreateAutomationId prefixes the dialog's Name and strips spaces, so a Name of "Free
            // Text" yields "FreeTextEditor".
            FreeTextEditor.AutomationId = CreateAutomationId("Editor");
            FreeTextEditor.TextColor = this.DialogAnnotationTextEditTextColor;
            // Text prediction is turned off for the editor so typed annotation text is not altered
            // by suggestions.
            FreeTextEditor.IsTextPredictionEnabled = false;

            // With ContainerType None, transparent stroke and container, zero focused and
            // unfocused stroke thickness and no hint, the layout draws no chrome of its own; only
            // the editor shows, inset by 8 units on the left and right.
            this.freeTextBox = new SfTextInputLayout
            {
                Padding = new Thickness(8, 0, 8, 0),
                Content = FreeTextEditor,
                ContainerBackground = Colors.Transparent,
                ContainerType = ContainerType.None,
                Stroke = Colors.Transparent,
                ShowHint = false,
                FocusedStrokeThickness = 0,
                UnfocusedStrokeThickness = 0,
            };
            return this.freeTextBox;
        }
        /// <summary>
        /// Places a view into row 1, first removing whatever already sits there, so calling it
        /// again replaces the body instead of stacking two views. A null view or a null dialog
        /// makes it do nothing.
        /// </summary>
        private void AddBody(View view)
        {
            if (view != null)
            {
                if (dialog != null)
                {
                    // On the first call from InitializeComponents row 1 is still empty, so this
                    // removes nothing.
                    RemoveChildAtRow(1);
                    // Fill stretches the body over the whole star row rather than sizing it to
                    // content.
                    view.VerticalOptions = LayoutOptions.Fill;
                    Grid.SetRow(view, 1);
                    dialog.Children.Add(view);
                }
            }
        }

        /// <summary>
        /// Removes the first child of the dialog grid whose row matches rowIndex; if no child
        /// matches, the grid is left unchanged.
        /// </summary>
        private void RemoveChildAtRow(int rowIndex)
        {
            if (dialog != null)
            {
                foreach (var child in dialog.Children)
                {
                    // Grid.GetRow returns 0 for a child with no row set, so the header in row 0 is
                    // never matched when rowIndex is 1. The cast requires every child to be a
                    // BindableObject.
                    if (Grid.GetRow((BindableObject)child) == rowIndex)
                    {
                        dialog.Remove(child);
                        // Besides stopping after one removal, the break ends the enumeration right
                        // after Remove, so the loop never keeps walking a collection it has just
                        // changed.
                        break; // Assuming only one child per row
                    }
                }
            }
        }
        /// <summary>
        /// Creates the root grid with its fixed header row and the header itself. `dialog` is
        /// assigned before CreateHeader runs, which lets ApplySaveButtonStyle set the dialog
        /// background during header construction.
        /// </summary>
        private void CreateDialog()
        {
            dialog = new Grid();
            // 60 matches the header's HeightRequest in CreateHeader, so the header fills the row
            // exactly.
            dialog?.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60) });
            Grid header = CreateHeader();
            // Row 0 is also the default, so this call only makes the placement explicit.
            Grid.SetRow(header, 0);
            dialog?.Children.Add(header);
        }

        internal void SetLiquidGlassEffect(bool isEffectEnable)
        {

        }

        /// <summary>
        /// Declared async void because it overrides a void method; it runs only its attach branch,
        /// and detaching (Parent null) does nothing here.
        /// </summary>
        protected override async void OnParentChanged()
        {
            base.OnParentChanged();
            if (this.Parent != null)
            {
                // Waiting 50 ms defers the focus request past the parent change itself instead of
                // calling Focus from inside the notification. The null-conditional covers an
                // editor that is not there.
                await Task.Delay(50);
                this.FreeTextEditor?.Focus();
            }
        }

        /// <summary>
        /// Builds the header grid with the close button on the left and the OK button on the right.
        /// All style values come from the bindable properties at call time and are copied once as
        /// plain assignments.
        /// </summary>
        internal Grid CreateHeader()
        {
            this.titleBar = new Grid()
            {
                BackgroundColor = this.DialogAnnotationTextEditTopPanelBackgroundColor,
                HeightRequest = 60,
            };
            // Close button
            this.closeButton = CreateCloseButton();
            // CreateCloseButton sets HorizontalOptions End; the Start assignment just below
            // overrides it, so the close button ends up on the left, offset by a 10-unit left
            // margin.
            this.closeButton.Margin = new Thickness(10, 0, 0, 0);
            this.closeButton.VerticalOptions = LayoutOptions.Center;
            this.closeButton.HorizontalOptions = LayoutOptions.Start;
            // Only closing goes through OnCancelClicked; wiring happens once here, so recreating
            // the header would need the handler attached to the new button.
            this.closeButton.Clicked += OnCancelClicked;
            // Turning off font auto-scaling keeps the icon glyph at the set size whatever the
            // system font-size setting is.
            this.closeButton.FontAutoScalingEnabled = false;

            // CreateCloseButton always builds a MaterialIconButton, so this pattern match succeeds
            // for the button made just above; it only guards the state-specific properties that
            // belong to that subtype.
            if (this.closeButton is MaterialIconButton icon)
            {
                // Normal, hover and pressed states each get their own background, border color,
                // border thickness and text color from the matching close-button style property.
                icon.NormalBackgroundColor = CloseButtonBackgroundColor;
                icon.HoverBackgroundColor = CloseButtonHoverBackgroundColor;
                icon.PressedBackgroundColor = CloseButtonPressedBackgroundColor;

                icon.NormalBorderColor = CloseButtonIconBorderColor;
                icon.HoverBorderColor = CloseButtonHoverIconBorderColor;
                icon.PressedBorderColor = CloseButtonPressedIconBorderColor;

                icon.NormalBorderThickness = CloseButtonIconBorderThickness;
                icon.HoverBorderThickness = CloseButtonHoverIconBorderThickness;
                icon.PressedBorderThickness = CloseButtonPressedIconBorderThickness;

                icon.NormalTextColor = CloseButtonIconForegroundColor;
                icon.HoverTextColor = CloseButtonHoverIconForegroundColor;
                icon.PressedTextColor = CloseButtonPressedIconForegroundColor;

                icon.NormalFontSize = CloseButtonFontSize;
            }

            // The title bar defines no columns, so both buttons share one cell; their Start and
            // End horizontal options keep them apart on the left and right.
            titleBar.Children.Add(this.closeButton);

            // Save button
            this.saveButton = CreateSaveButton();
            // The Clicked handler is attached before styling, but it fires only on user input, so
            // this order has no visible effect.
            this.saveButton.Clicked += OnOkClicked;
            // A 10-unit right margin mirrors the close button's 10-unit left margin.
            this.saveButton.Margin = new Thickness(0, 0, 10, 0);
            this.saveButton.VerticalOptions = LayoutOptions.Center;
            this.saveButton.FontAutoScalingEnabled = false;
            // Besides styling the save button, this call sets the dialog and title bar
            // backgrounds, which is why it runs only after both buttons and the title bar exist.
            ApplySaveButtonStyle();

            titleBar.Children.Add(this.saveButton);

            return titleBar;
        }

        /// <summary>
        /// Copies the save-button style properties onto the MaterialTextButton by state, then
        /// applies the dialog and title bar background colors. Every assignment is a one-time copy;
        /// later property changes need this method to run again to take effect.
        /// </summary>
        private void ApplySaveButtonStyle()
        {
            // CreateSaveButton always builds a MaterialTextButton, so this branch runs when called
            // from CreateHeader.
            if (this.saveButton is MaterialTextButton textButton)
            {
                textButton.NormalBackgroundColor = SaveButtonBackgroundColor;
                textButton.HoverBackgroundColor = SaveButtonHoverBackgroundColor;
                textButton.PressedBackgroundColor = SaveButtonPressedBackgroundColor;

                textButton.NormalBorderColor = SaveButtonBorderColor;
                textButton.HoverBorderColor = SaveButtonHoverBorderColor;
                textButton.PressedBorderColor = SaveButtonPressedBorderColor;

                textButton.NormalBorderThickness = SaveButtonBorderThickness;
                textButton.HoverBorderThickness = SaveButtonHoverBorderThickness;
                textButton.PressedBorderThickness = SaveButtonPressedBorderThickness;

                textButton.NormalTextColor = SaveButtonTextColor;
                textButton.HoverTextColor = SaveButtonHoverTextColor;
                textButton.PressedTextColor = SaveButtonPressedTextColor;

                textButton.NormalFontSize = SaveButtonFontSize;
            }

            if (this.closeButton is not null)
            {
            }
            // The dialog grid's background is assigned only here; during construction `dialog` is
            // already set because CreateDialog assigns it before building the header.
            if (this.dialog != null)
                this.dialog.BackgroundColor = this.DialogAnnotationTextEditBackgroundColor;
            // Re-applies the top panel color already given in CreateHeader's initializer, so both
            // places end with the same value.
            if (this.titleBar != null)
                this.titleBar.BackgroundColor = this.DialogAnnotationTextEditTopPanelBackgroundColor;
        }


        /// <summary>
        /// Styles the save button from fixed LiquidGlassConstants values instead of the theme-bound
        /// properties; all three states share the same border color, border thickness and text
        /// color, and the normal and pressed states share one background.
        /// </summary>
        private void ApplySaveButtonLiquidGlassStyle()
        {
            if (this.saveButton is MaterialTextButton textButton)
            {
                textButton.NormalBackgroundColor = LiquidGlassConstants.PrimaryFlatButtonBackgroundColor;
                textButton.HoverBackgroundColor = LiquidGlassConstants.PrimaryFlatButtonHoverColor;
                textButton.PressedBackgroundColor = LiquidGlassConstants.PrimaryFlatButtonBackgroundColor;

                textButton.NormalBorderColor = LiquidGlassConstants.ButtonStrokeColor;
                textButton.HoverBorderColor = LiquidGlassConstants.ButtonStrokeColor;
                textButton.PressedBorderColor = LiquidGlassConstants.ButtonStrokeColor;

                textButton.NormalBorderThickness = LiquidGlassConstants.ButtonStrokeThickness;
                textButton.HoverBorderThickness = LiquidGlassConstants.ButtonStrokeThickness;
                textButton.PressedBorderThickness = LiquidGlassConstants.ButtonStrokeThickness;

                textButton.NormalTextColor = LiquidGlassConstants.PrimaryFlatButtonTextColor;
                textButton.HoverTextColor = LiquidGlassConstants.PrimaryFlatButtonTextColor;
                textButton.PressedTextColor = LiquidGlassConstants.PrimaryFlatButtonTextColor;

                textButton.NormalFontSize = LiquidGlassConstants.ButtonFontSize;
            }

            if (this.closeButton is not null)
            {
            }
        }

        /// <summary>
        /// Builds the close icon button; the glyph is chosen by a fixed character code, and
        /// CreateHeader overrides the horizontal position and copies the state colors and font size
        /// on top of these values.
        /// </summary>
        private MaterialButton CreateCloseButton()
        {
            MaterialButton closeButton = new MaterialIconButton
            {
                Text = "\uE70B",
                HorizontalOptions = LayoutOptions.End,
                FontSize = 20,
                TextColor = Color.FromArgb("#49454F"),
                AutomationId = CreateAutomationId("CloseButton")
            };
            return closeButton;
        }

        /// <summary>
        /// Joins the dialog's Name with the view name and removes space characters only, not tabs
        /// or other whitespace. If Name is null, string concatenation yields just viewName, for
        /// example "CloseButton".
        /// </summary>
        private string CreateAutomationId(string viewName)
        {
            return (this.Name + viewName).Replace(" ", "");
        }

        /// <summary>
        /// Builds the OK button with localized text; its End alignment puts it on the right of the
        /// shared header cell.
        /// </summary>
        private MaterialButton CreateSaveButton()
        {
            MaterialButton saveButton = new MaterialTextButton
            {
                Text = SfPdfViewerResources.GetLocalizedString("Ok"),
                HorizontalOptions = LayoutOptions.End,
                AutomationId = CreateAutomationId("OkButton")
            };
            return saveButton;
        }

        /// <summary>
        /// Raises CancelClicked, then restores the annotation's stored text into the editor so the
        /// discarded edits are gone the next time the editor is shown. Both the editor and the
        /// annotation must be non-null, or neither step happens.
        /// </summary>
        private void OnCancelClicked(object? sender, EventArgs e)
        {
            if (this.FreeTextEditor != null && this.freeTextAnnotation != null)
            {
                CancelClicked?.Invoke(this, EventArgs.Empty);
                // This resets only the editor; Text keeps the value from the last OK, or null if
                // OK was never pressed.
                this.FreeTextEditor.Text = this.freeTextAnnotation.Text;
            }
        }

        /// <summary>
        /// Records the editor text in Text and passes the same string to OkClicked subscribers.
        /// This handler does not change the annotation or the dialog's visibility; that is left to
        /// whoever handles the event.
        /// </summary>
        private void OnOkClicked(object? sender, EventArgs e)
        {
            if (this.FreeTextEditor != null)
            {
                this.Text = this.FreeTextEditor.Text;
                // The null-forgiving operator is redundant here because the enclosing check
                // already proved the editor non-null.
                OkClicked?.Invoke(this, this.FreeTextEditor!.Text);
            }
        }

        /// <summary>
        /// Called first in the constructor so theme resource resolution is set up before any style
        /// property is read.
        /// </summary>
        private void ApplyDynamicStyles()
        {
            // Ensure theme-assigned resources (explicit or in merged dictionaries) participate
            // in dynamic resource resolution for this dialog element.
            ThemeElement.InitializeThemeResources(this, "SfPdfViewerTheme");
        }

        #region Binidng Properties

        /// <summary>
        /// These bindable properties use OneWay binding and keep their defaults until
        /// OnControlThemeChanged binds them to theme resource keys or a value is set directly.
        /// </summary>
        private static readonly BindableProperty DialogAnnotationTextEditTopPanelBackgroundColorProperty = BindableProperty.Create(
            "DialogTopPanelBackgroundColor",
            typeof(Color),
            typeof(StickyNoteDialog),
            Color.FromArgb("#F3EDF7"),
            BindingMode.OneWay);

        /// <summary>
        /// Defaults are hexadecimal color strings parsed by Color.FromArgb.
        /// </summary>
        private static readonly BindableProperty DialogAnnotationTextEditBackgroundColorProperty = BindableProperty.Create(
            "DialogAnnotationTextEditBackgroundColor",
            typeof(Color),
            typeof(StickyNoteDialog),
            Color.FromArgb("#FFFBFE"),
        BindingMode.OneWay);

        private static readonly BindableProperty DialogAnnotationTextEditTextColorProperty = BindableProperty.Create(
            "DialogAnnotationTextEditTextColor",
            typeof(Color),
            typeof(StickyNoteDialog),
            Color.FromArgb("#000000"),
        BindingMode.OneWay);

        private static readonly BindableProperty DialogAnnotationTextEditPlaceHolderColorProperty = BindableProperty.Create(
            "DialogAnnotationTextEditPlaceHolderColor",
            typeof(Color),
            typeof(StickyNoteDialog),
            Color.FromArgb("#49454F"),
        BindingMode.OneWay);


// Save Button
        private static readonly BindableProperty SaveButtonTextColorProperty = BindableProperty.Create(
            nameof(SaveButtonTextColor),
            typeof(Color),
            typeof(FreeTextDialog),
            Color.FromRgb(103, 80, 164),
            BindingMode.OneWay);

        /// <summary>
        /// Color.FromRgb with integer arguments takes channels in the 0–255 range.
        /// </summary>
        private static readonly BindableProperty SaveButtonHoverTextColorProperty = BindableProperty.Create(nameof(SaveButtonHoverTextColor),
            typeof(Color),
            typeof(FreeTextDialog),
            Color.FromRgb(103, 80, 164),
            BindingMode.OneWay);

        private static readonly BindableProperty SaveButtonPressedTextColorProperty = BindableProperty.Create(nameof(SaveButtonPressedTextColor),
            typeof(Color),
            typeof(FreeTextDialog),
            Color.FromRgb(103, 80, 164),
            BindingMode.OneWay);

        private static readonly BindableProperty SaveButtonDisabledTextColorProperty = BindableProperty.Create(nameof(SaveButtonDisabledTextColor),
            typeof(Color),
            typeof(FreeTextDialog),
            Color.FromRgb(103, 80, 164),
            BindingMode.OneWay);

        private static readonly BindableProperty SaveButtonBorderColorProperty = BindableProperty.Create(nameof(SaveButtonBorderColor),
            typeof(Color),
            typeof(FreeTextDialog),
            Colors.Transparent,
            BindingMode.OneWay);

        private static readonly BindableProperty SaveButtonHoverBorderColorProperty = BindableProperty.Create("SaveButtonHoverBorder",
            typeof(Color),
            typeof(FreeTextDialog),
            Colors.Transparent,
            BindingMode.OneWay);

        private static readonly BindableProperty SaveButtonPressedBorderColorProperty = BindableProperty.Create(nameof(SaveButtonPressedBorderColor),
            typeof(Color),
            typeof(FreeTextDialog),
            Colors.Transparent,
            BindingMode.OneWay);

        private static readonly BindableProperty SaveButtonDisabledBorderColorProperty = BindableProperty.Create(nameof(SaveButtonDisabledBorderColor),
            typeof(Color),
            typeof(FreeTextDialog),
            Colors.Transparent,
            BindingMode.OneWay);

        /// <summary>
        /// The d suffix keeps each default a double, matching typeof(double) and the (double)
        /// unboxing cast in the wrapper's getter.
        /// </summary>
        private static readonly BindableProperty SaveButtonBorderThicknessProperty = BindableProperty.Create(nameof(SaveButtonBorderThickness),
            typeof(double),
            typeof(FreeTextDialog),
            0d,
            BindingMode.OneWay);

        private static readonly BindableProperty SaveButtonHoverBorderThicknessProperty = BindableProperty.Create(nameof(SaveButtonHoverBorderThickness),
            typeof(double),
            typeof(FreeTextDialog),
            0d,
            BindingMode.OneWay);

        private static readonly BindableProperty SaveButtonPressedBorderThicknessProperty = BindableProperty.Create(nameof(SaveButtonPressedBorderThickness),
            typeof(double),
            typeof(FreeTextDialog),
            0d,
           BindingMode.OneWay);

        private static readonly BindableProperty SaveButtonDisabledBorderThicknessProperty = BindableProperty.Create(nameof(SaveButtonDisabledBorderThickness),
            typeof(double),
            typeof(FreeTextDialog),
            0d,
            BindingMode.OneWay);

        private static readonly BindableProperty SaveButtonBackgroundColorProperty = BindableProperty.Create(nameof(SaveButtonBackgroundColor),
            typeof(Color),
            typeof(FreeTextDialog),
            Colors.Transparent,
            BindingMode.OneWay);

        /// <summary>
        /// Color.FromRgba with integers uses a 0–255 alpha, so 20 gives about 8% opacity (20/255 ≈
        /// 0.078); the pressed default of 31 gives about 12%.
        /// </summary>
        private static readonly BindableProperty SaveButtonHoverBackgroundColorProperty = BindableProperty.Create(nameof(SaveButtonHoverBackgroundColor),
            typeof(Color),
            typeof(FreeTextDialog),
            Color.FromRgba(73, 69, 79, 20),
            BindingMode.OneWay);

        private static readonly BindableProperty SaveButtonPressedBackgroundColorProperty = BindableProperty.Create(nameof(SaveButtonPressedBackgroundColor),
            typeof(Color),
            typeof(FreeTextDialog),
            Color.FromRgba(73, 69, 79, 31),
            BindingMode.OneWay);

        private static readonly BindableProperty SaveButtonDisabledBackgroundColorProperty = BindableProperty.Create(nameof(SaveButtonDisabledBackgroundColor),
            typeof(Color),
            typeof(FreeTextDialog),
            Colors.Transparent,
            BindingMode.OneWay);

        /// <summary>
        /// Default save button font size of 14, copied to NormalFontSize in ApplySaveButtonStyle.
        /// </summary>
        private static readonly BindableProperty SaveButtonFontSizeProperty = BindableProperty.Create(nameof(SaveButtonFontSize),
            typeof(double),
            typeof(FreeTextDialog),
            14d,
            BindingMode.OneWay);

        /// <summary>
        /// Default of 20; it is also given a resource key in OnControlThemeChanged.
        /// </summary>
        private static readonly BindableProperty SaveButtonCornerRadiusProperty = BindableProperty.Create(nameof(SaveButtonCornerRadius),
            typeof(double),
            typeof(FreeTextDialog),
            20d,
            BindingMode.OneWay);

        // Close Button
        private static readonly BindableProperty CloseButtonIconBorderColorProperty = BindableProperty.Create(nameof(CloseButtonIconBorderColor),
            typeof(Color),
            typeof(FreeTextDialog),
            Colors.Transparent,
            BindingMode.OneWay);

        private static readonly BindableProperty CloseButtonHoverIconBorderColorProperty = BindableProperty.Create("CloseButtonHoverIconBorder",
            typeof(Color),
            typeof(FreeTextDialog),
            Colors.Transparent,
            BindingMode.OneWay);

        private static readonly BindableProperty CloseButtonPressedIconBorderColorProperty = BindableProperty.Create(nameof(CloseButtonPressedIconBorderColor),
            typeof(Color),
            typeof(FreeTextDialog),
            Colors.Transparent,
            BindingMode.OneWay);

        private static readonly BindableProperty CloseButtonIconBorderThicknessProperty = BindableProperty.Create(nameof(CloseButtonIconBorderThickness),
            typeof(double),
            typeof(FreeTextDialog),
            0d,
            BindingMode.OneWay);

        private static readonly BindableProperty CloseButtonHoverIconBorderThicknessProperty = BindableProperty.Create(nameof(CloseButtonHoverIconBorderThickness),
            typeof(double),
            typeof(FreeTextDialog),
            0d,
            BindingMode.OneWay);

        private static readonly BindableProperty CloseButtonPressedIconBorderThicknessProperty = BindableProperty.Create(nameof(CloseButtonPressedIconBorderThickness),
            typeof(double),
            typeof(FreeTextDialog),
            0d,
            BindingMode.OneWay);

        private static readonly BindableProperty CloseButtonBackgroundColorProperty = BindableProperty.Create(nameof(CloseButtonBackgroundColor),
            typeof(Color),
            typeof(FreeTextDialog),
            Colors.Transparent,
            BindingMode.OneWay);

        /// <summary>
        /// Same translucent defaults as the save button's hover and pressed backgrounds: alpha 20
        /// and 31 out of 255.
        /// </summary>
        private static readonly BindableProperty CloseButtonHoverBackgroundColorProperty = BindableProperty.Create(nameof(CloseButtonHoverBackgroundColor),
            typeof(Color),
            typeof(FreeTextDialog),
            Color.FromRgba(73, 69, 79, 20),
            BindingMode.OneWay);

        private static readonly BindableProperty CloseButtonPressedBackgroundColorProperty = BindableProperty.Create(nameof(CloseButtonPressedBackgroundColor),
            typeof(Color),
            typeof(FreeTextDialog),
            Color.FromRgba(73, 69, 79, 31),
            BindingMode.OneWay);

        /// <summary>
        /// Default of 24, copied to the close button's NormalFontSize in CreateHeader.
        /// </summary>
        private static readonly BindableProperty CloseButtonFontSizeProperty = BindableProperty.Create(nameof(CloseButtonFontSize),
            typeof(double),
            typeof(FreeTextDialog),
            24d,
            BindingMode.OneWay);

        /// <summary>
        /// Same hexadecimal value as the TextColor set in CreateCloseButton's initializer, so both
        /// agree before any theme resource applies.
        /// </summary>
        private static readonly BindableProperty CloseButtonIconForegroundColorProperty = BindableProperty.Create(nameof(CloseButtonIconForegroundColor),
            typeof(Color),
            typeof(FreeTextDialog),
            Color.FromArgb("#49454F"),
            BindingMode.OneWay);

        private static readonly BindableProperty CloseButtonHoverIconForegroundColorProperty = BindableProperty.Create(nameof(CloseButtonHoverIconForegroundColor),
            typeof(Color),
            typeof(FreeTextDialog),
            Color.FromArgb("#49454F"),
            BindingMode.OneWay);
        private static readonly BindableProperty CloseButtonPressedIconForegroundColorProperty = BindableProperty.Create(nameof(CloseButtonPressedIconForegroundColor),
            typeof(Color),
            typeof(FreeTextDialog),
            Color.FromArgb("#49454F"),
            BindingMode.OneWay);


        #endregion

        #region IThemeElement

        /// <summary>
        /// Binds each bindable style property declared in this class to a theme resource key, so
        /// those properties follow the resource values from now on. It only rebinds the properties:
        /// it does not re-run ApplySaveButtonStyle or the close-button assignments in CreateHeader,
        /// so buttons built earlier keep the values copied at that time.
        /// </summary>
        public void OnControlThemeChanged(string oldTheme, string newTheme)
        {
            // Keys follow a pattern of prefix, visual state (Normal, Hover, Pressed, Disabled),
            // then the dialog part and attribute, for example the normal save button text color.
            SetDynamicResource(FreeTextDialog.SaveButtonTextColorProperty, "SfPdfViewerNormalDialogSaveButtonTextColor");
            SetDynamicResource(FreeTextDialog.SaveButtonHoverTextColorProperty, "SfPdfViewerHoverDialogSaveButtonTextColor");
            SetDynamicResource(FreeTextDialog.SaveButtonPressedTextColorProperty, "SfPdfViewerPressedDialogSaveButtonTextColor");
            SetDynamicResource(FreeTextDialog.SaveButtonDisabledTextColorProperty, "SfPdfViewerDisabledDialogSaveButtonTextColor");

            SetDynamicResource(FreeTextDialog.SaveButtonBackgroundColorProperty, "SfPdfViewerNormalDialogSaveButtonBackgroundColor");
            SetDynamicResource(FreeTextDialog.SaveButtonHoverBackgroundColorProperty, "SfPdfViewerHoverDialogSaveButtonBackgroundColor");
            SetDynamicResource(FreeTextDialog.SaveButtonPressedBackgroundColorProperty, "SfPdfViewerPressedDialogSaveButtonBackgroundColor");
            SetDynamicResource(FreeTextDialog.SaveButtonDisabledBackgroundColorProperty, "SfPdfViewerDisabledDialogSaveButtonBackgroundColor");
            SetDynamicResource(FreeTextDialog.SaveButtonBorderColorProperty, "SfPdfViewerNormalDialogSaveButtonBorderColor");
            SetDynamicResource(FreeTextDialog.SaveButtonHoverBorderColorProperty, "SfPdfViewerHoverDialogSaveButtonBorderColor");
            SetDynamicResource(FreeTextDialog.SaveButtonPressedBorderColorProperty, "SfPdfViewerPressedDialogSaveButtonBorderColor");
            SetDynamicResource(FreeTextDialog.SaveButtonDisabledBorderColorProperty, "SfPdfViewerDisabledDialogSaveButtonBorderColor");
            SetDynamicResource(FreeTextDialog.SaveButtonBorderThicknessProperty, "SfPdfViewerNormalDialogSaveButtonBorderThickness");
            SetDynamicResource(FreeTextDialog.SaveButtonHoverBorderThicknessProperty, "SfPdfViewerHoverDialogSaveButtonBorderThickness");
            SetDynamicResource(FreeTextDialog.SaveButtonPressedBorderThicknessProperty, "SfPdfViewerPressedDialogSaveButtonBorderThickness");
            SetDynamicResource(FreeTextDialog.SaveButtonDisabledBorderThicknessProperty, "SfPdfViewerDisabledDialogSaveButtonBorderThickness");
            SetDynamicResource(FreeTextDialog.SaveButtonFontSizeProperty, "SfPdfViewerNormalDialogSaveButtonFontSize");
            SetDynamicResource(FreeTextDialog.SaveButtonCornerRadiusProperty, "SfPdfViewerNormalDialogSaveButtonCornerRadius");

            // Close-button keys cover only the normal, hover and pressed states, matching the
            // three states its properties define.
            SetDynamicResource(FreeTextDialog.CloseButtonBackgroundColorProperty, "SfPdfViewerNormalDialogCloseButtonBackgroundColor");
            SetDynamicResource(FreeTextDialog.CloseButtonHoverBackgroundColorProperty, "SfPdfViewerHoverDialogCloseButtonBackgroundColor");
            SetDynamicResource(FreeTextDialog.CloseButtonPressedBackgroundColorProperty, "SfPdfViewerPressedDialogCloseButtonBackgroundColor");

            SetDynamicResource(FreeTextDialog.CloseButtonIconBorderColorProperty, "SfPdfViewerNormalDialogCloseButtonIconBorderColor");
            SetDynamicResource(FreeTextDialog.CloseButtonHoverIconBorderColorProperty, "SfPdfViewerHoverDialogCloseButtonIconBorderColor");
            SetDynamicResource(FreeTextDialog.CloseButtonPressedIconBorderColorProperty, "SfPdfViewerPressedDialogCloseButtonIconBorderColor");
            SetDynamicResource(FreeTextDialog.CloseButtonIconBorderThicknessProperty, "SfPdfViewerNormalDialogCloseButtonIconBorderThickness");
            SetDynamicResource(FreeTextDialog.CloseButtonHoverIconBorderThicknessProperty, "SfPdfViewerHoverDialogCloseButtonIconBorderThickness");
            SetDynamicResource(FreeTextDialog.CloseButtonPressedIconBorderThicknessProperty, "SfPdfViewerPressedDialogCloseButtonIconBorderThickness");
            SetDynamicResource(FreeTextDialog.CloseButtonFontSizeProperty, "SfPdfViewerNormalDialogCloseButtonFontSize");


            SetDynamicResource(FreeTextDialog.CloseButtonIconForegroundColorProperty, "SfPdfViewerNormalDialogCloseButtonIconForegroundColor");
            SetDynamicResource(FreeTextDialog.CloseButtonHoverIconForegroundColorProperty, "SfPdfViewerHoverDialogCloseButtonIconForegroundColor");
            SetDynamicResource(FreeTextDialog.CloseButtonPressedIconForegroundColorProperty, "SfPdfViewerPressedDialogCloseButtonIconForegroundColor");

            // The dialog-level keys feed the header background, dialog background, editor text and
            // placeholder colors, which were copied during construction.
            SetDynamicResource(FreeTextDialog.DialogAnnotationTextEditTopPanelBackgroundColorProperty, "SfPdfViewerNormalDialogAnnotationTextEditTopPanelBackgroundColor");
            SetDynamicResource(FreeTextDialog.DialogAnnotationTextEditBackgroundColorProperty, "SfPdfViewerNormalDialogAnnotationTextEditBackgroundColor");
            SetDynamicResource(FreeTextDialog.DialogAnnotationTextEditTextColorProperty, "SfPdfViewerNormalDialogAnnotationTextEditTextColor");
            SetDynamicResource(FreeTextDialog.DialogAnnotationTextEditPlaceHolderColorProperty, "SfPdfViewerNormalDialogAnnotationTextEditPlaceHolderColor");
        }

        public void OnCommonThemeChanged(string oldTheme, string newTheme)
        {

        }

        #endregion
    }
}
