// Dialogs of the viewer: the sticky note's note (read, edit, save), the password asked for a
// protected document, and the desktop redaction properties dialog (the same editor as on mobile,
// shown as a dialog).
namespace Syncfusion.Maui.PdfViewer
{
    /// <summary>The note of a sticky note: its author and text; Edit makes the text editable, Save puts it into the note.</summary>
    internal class StickyNoteDialog : DialogBase
    {
        private readonly SfPdfViewer pdfViewer;
        private readonly Label authorLabel;
        private readonly MaterialTextButton saveButton;

        internal StickyNoteDialog(SfPdfViewer pdfViewer)
        {
            this.pdfViewer = pdfViewer;
            Title = SfPdfViewerResources.GetLocalizedString("StickyNote");
            authorLabel = new Label { FontSize = 12, TextColor = Colors.Gray };
            StickyNoteEditor = new Editor { AutoSize = EditorAutoSizeOption.TextChanges, MinimumHeightRequest = 80, IsEnabled = false };
            AddBody(new VerticalStackLayout { Spacing = 8, Children = { authorLabel, StickyNoteEditor } });
            EditButton = CreateTextButton(SfPdfViewerResources.GetLocalizedString("Edit"));
            saveButton = CreateTextButton(SfPdfViewerResources.GetLocalizedString("Save"));
            EditButton.Clicked += (_, _) => SetEditing(true);
            saveButton.Clicked += (_, _) => Save();
            CloseButton.Clicked += (_, _) => pdfViewer.CloseDialog(this);
            AddFooterOptions(new HorizontalStackLayout { Spacing = 8, Children = { EditButton, saveButton } }, new Thickness(16, 8));
        }

        /// <summary>The sticky note shown.</summary>
        internal StickyNoteAnnotation? StickyAnnotation { get; private set; }

        internal Editor StickyNoteEditor { get; }

        internal MaterialTextButton EditButton { get; }

        /// <summary>Shows the note; editing opens the text for typing, read-only hides Edit.</summary>
        internal void Show(StickyNoteAnnotation stickyNote, bool isEditing, bool isReadOnly)
        {
            StickyAnnotation = stickyNote;
            authorLabel.Text = $"{stickyNote.Author}  {stickyNote.ModifiedDate:g}";
            StickyNoteEditor.Text = stickyNote.Text;
            EditButton.IsVisible = !isEditing && !isReadOnly;
            SetEditing(isEditing && !isReadOnly);
        }

        private void SetEditing(bool editing)
        {
            StickyNoteEditor.IsEnabled = editing;
            saveButton.IsVisible = editing;
            EditButton.IsVisible = !editing && EditButton.IsVisible;
            if (editing)
                StickyNoteEditor.Focus();
        }

        private void Save()
        {
            if (StickyAnnotation is not null && StickyAnnotation.Text != StickyNoteEditor.Text)
                StickyAnnotation.Text = StickyNoteEditor.Text ?? string.Empty;
            pdfViewer.CloseDialog(this);
        }
    }

    /// <summary>Asks for the password of a protected document; Open raises Submitted with the password typed.</summary>
    internal class PasswordDialog : DialogBase
    {
        private readonly Entry passwordEntry;
        private readonly Label errorLabel;

        internal PasswordDialog()
        {
            Title = SfPdfViewerResources.GetLocalizedString("PasswordDialogTitle");
            passwordEntry = new Entry { IsPassword = true, Placeholder = SfPdfViewerResources.GetLocalizedString("Password") };
            errorLabel = new Label { Text = SfPdfViewerResources.GetLocalizedString("InvalidPassword"), TextColor = Colors.DarkRed, FontSize = 12, IsVisible = false };
            passwordEntry.Completed += (_, _) => Submit();
            AddBody(new VerticalStackLayout { Spacing = 8, Children = { passwordEntry, errorLabel } });
            var open = CreateTextButton(SfPdfViewerResources.GetLocalizedString("Open"));
            var cancel = CreateTextButton(SfPdfViewerResources.GetLocalizedString("Cancel"));
            open.Clicked += (_, _) => Submit();
            cancel.Clicked += (_, _) => Close();
            AddFooterOptions(new HorizontalStackLayout { Spacing = 8, Children = { cancel, open } }, new Thickness(16, 8));
        }

        internal event EventHandler? Submitted;

        internal string Password => passwordEntry.Text ?? string.Empty;

        /// <summary>The password was wrong: says so and lets the user try again.</summary>
        internal void NotifyInvalidPassword()
        {
            errorLabel.IsVisible = true;
            passwordEntry.Text = string.Empty;
            passwordEntry.Focus();
        }

        internal void Reset()
        {
            errorLabel.IsVisible = false;
            passwordEntry.Text = string.Empty;
        }

        /// <summary>Makes the dialog a little see-through (the liquid glass look) or solid.</summary>
        internal void SetLiquidGlassEffect(bool isEffectEnabled) => BackgroundContent.Opacity = isEffectEnabled ? 0.92 : 1;

        private void Submit()
        {
            if (!string.IsNullOrEmpty(passwordEntry.Text))
                Submitted?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>The desktop redaction properties dialog: the redaction editor, laid out in the middle of the viewer.</summary>
    internal class RedactionDialog : RedactionDialogMobile
    {
        internal RedactionDialog(SfPdfViewer viewer) : base(viewer)
        {
            HorizontalOptions = LayoutOptions.Center;
            VerticalOptions = LayoutOptions.Center;
            MaximumWidthRequest = 480;
        }

        internal void UpdateFlowDirection(FlowDirection flowDirection) => FlowDirection = flowDirection;
    }
}
