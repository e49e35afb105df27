// The form fields of a loaded document as the viewer shows and edits them: each field keeps its
// loaded PDF field, its value and its widgets (page and bounds); a change raises PropertyChanged
// with the old and new values, and Save writes the value back into the PDF field.
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Syncfusion.Maui.Core.Internals;
using Syncfusion.Pdf.Interactive;
using Syncfusion.Pdf.Parsing;

namespace Syncfusion.Maui.PdfViewer
{
    /// <summary>A form field of the document.</summary>
    public abstract class FormField : INotifyPropertyChanged
    {
        private bool readOnly;
        private bool isHidden;
        private bool flattenOnSave;

        private protected FormField(PdfLoadedField loadedField, int pageIndex)
        {
            LoadedField = loadedField;
            Name = loadedField.Name;
            PageNumber = pageIndex + 1;
            readOnly = loadedField.ReadOnly;
            Widgets = loadedField.WidgetPlacements.Select(CreateWidget).ToList();
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        internal event EventHandler<FormFieldFocusChangedEvenArgs>? FormFieldFocusChanged;

        /// <summary>The field's name in the document.</summary>
        public string Name { get; }

        /// <summary>The page of the field's first widget (1-based).</summary>
        public int PageNumber { get; }

        public bool ReadOnly { get => readOnly; set => Set(ref readOnly, value); }

        public bool IsHidden { get => isHidden; set => Set(ref isHidden, value); }

        /// <summary>The field is drawn into its page and dropped from the form when the document is saved.</summary>
        public bool FlattenOnSave { get => flattenOnSave; set => Set(ref flattenOnSave, value); }

        /// <summary>Data the application keeps with the field (read from the field's CustomData entry).</summary>
        public object? CustomData { get; set; }

        /// <summary>Where the field appears: one widget per place on a page (a redaction over a widget takes it away).</summary>
        public List<Widget> Widgets { get; }

        internal PdfLoadedField LoadedField { get; }

        internal bool HasFocus { get; private set; }

        private protected virtual Widget CreateWidget(PdfLoadedFieldWidget placement) => new(this, placement);

        internal void OnFocusChanged(bool hasFocus)
        {
            if (HasFocus == hasFocus)
                return;
            HasFocus = hasFocus;
            FormFieldFocusChanged?.Invoke(this, new FormFieldFocusChangedEvenArgs(this, hasFocus));
        }

        /// <summary>Writes the field's value and state into the loaded PDF field.</summary>
        internal virtual void Save()
        {
            LoadedField.ReadOnly = ReadOnly;
            LoadedField.Flatten = FlattenOnSave;
        }

        /// <summary>Reads the value again from the loaded PDF field (after form data was imported into it).</summary>
        internal abstract void UpdateImportedValue();

        private protected bool Set<T>(ref T field, T value, [CallerMemberName] string? name = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;
            T old = field;
            field = value;
            OnPropertyChanged(name!, old, value);
            return true;
        }

        private protected void OnPropertyChanged(string name, object? oldValue, object? newValue)
            => PropertyChanged?.Invoke(this, new FormFieldPropertyChangedEventArgs(name, oldValue, newValue));
    }

    /// <summary>One place where a field appears: its page and bounds (in page points from the top left).</summary>
    public class Widget : INotifyPropertyChanged
    {
        private Color backgroundColor = Color.FromArgb("#336750A4");
        private Color foregroundColor = Colors.Black;
        private Color borderColor = Colors.Transparent;
        private float borderWidth = 1f;
        private float fontSize = 12f;
        private TextAlignment textAlignment = TextAlignment.Start;

        internal Widget(FormField field, PdfLoadedFieldWidget placement)
        {
            Field = field;
            PageIndex = placement.PageIndex;
            Bounds = new RectF(placement.Bounds.X, placement.Bounds.Y, placement.Bounds.Width, placement.Bounds.Height);
            fontSize = Math.Clamp(Bounds.Height * 0.6f, 6f, 14f);
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        public FormField Field { get; }

        /// <summary>The page the widget is on (0-based).</summary>
        public int PageIndex { get; }

        public RectF Bounds { get; }

        public Color BackgroundColor { get => backgroundColor; set => Set(ref backgroundColor, value); }

        public Color ForegroundColor { get => foregroundColor; set => Set(ref foregroundColor, value); }

        public Color BorderColor { get => borderColor; set => Set(ref borderColor, value); }

        public float BorderWidth { get => borderWidth; set => Set(ref borderWidth, value); }

        public float FontSize { get => fontSize; set => Set(ref fontSize, value); }

        public TextAlignment TextAlignment { get => textAlignment; set => Set(ref textAlignment, value); }

        private protected void Set<T>(ref T field, T value, [CallerMemberName] string? name = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return;
            T old = field;
            field = value;
            PropertyChanged?.Invoke(this, new FormFieldPropertyChangedEventArgs(name!, old, value));
        }
    }

    /// <summary>A radio button widget: the field is set to its export value when it is picked.</summary>
    public class RadioButtonWidget : Widget
    {
        internal RadioButtonWidget(RadioButtonFormField field, PdfLoadedFieldWidget placement) : base(field, placement)
            => ExportValue = placement.ExportValue;

        public string ExportValue { get; }

        public bool IsChecked => ((RadioButtonFormField)Field).SelectedItem == ExportValue;
    }

    public class TextFormField : FormField
    {
        private string text;

        internal TextFormField(PdfLoadedTextBoxField field, int pageIndex, double multiplier, CancellationToken cancellationToken) : base(field, pageIndex)
        {
            text = field.Text ?? string.Empty;
            MaxLength = field.MaxLength;
            IsMultiline = field.Multiline;
            IsPassword = field.Password;
        }

        public string Text { get => text; set => Set(ref text, value ?? string.Empty); }

        /// <summary>The most characters the field takes (0: no limit).</summary>
        public int MaxLength { get; }

        public bool IsMultiline { get; }

        public bool IsPassword { get; }

        internal override void Save()
        {
            base.Save();
            ((PdfLoadedTextBoxField)LoadedField).Text = Text;
        }

        internal override void UpdateImportedValue() => Text = ((PdfLoadedTextBoxField)LoadedField).Text ?? string.Empty;
    }

    public class CheckboxFormField : FormField
    {
        private bool isChecked;

        internal CheckboxFormField(PdfLoadedCheckBoxField field, int pageIndex, double multiplier, CancellationToken cancellationToken) : base(field, pageIndex)
            => isChecked = field.Checked;

        public bool IsChecked
        {
            get => isChecked;
            set
            {
                int oldIndex = CheckedIndex;
                if (Set(ref isChecked, value) && oldIndex != CheckedIndex)
                    OnPropertyChanged(nameof(CheckedIndex), oldIndex, CheckedIndex);
            }
        }

        /// <summary>The checked widget of a group of check boxes sharing the name (-1: none); one widget: 0 when checked.</summary>
        public int CheckedIndex
        {
            get => isChecked ? 0 : -1;
            set => IsChecked = value >= 0 && value < Widgets.Count;
        }

        internal override void Save()
        {
            base.Save();
            ((PdfLoadedCheckBoxField)LoadedField).Checked = IsChecked;
        }

        internal override void UpdateImportedValue() => IsChecked = ((PdfLoadedCheckBoxField)LoadedField).Checked;
    }

    public class RadioButtonFormField : FormField
    {
        private string selectedItem;

        internal RadioButtonFormField(PdfLoadedRadioButtonListField field, int pageIndex, double multiplier, CancellationToken cancellationToken) : base(field, pageIndex)
        {
            Items = field.Items;
            selectedItem = field.SelectedIndex >= 0 ? Items[field.SelectedIndex] : string.Empty;
        }

        /// <summary>The export values of the buttons, in widget order.</summary>
        public string[] Items { get; }

        public string SelectedItem { get => selectedItem; set => Set(ref selectedItem, value ?? string.Empty); }

        private protected override Widget CreateWidget(PdfLoadedFieldWidget placement) => new RadioButtonWidget(this, placement);

        internal override void Save()
        {
            base.Save();
            ((PdfLoadedRadioButtonListField)LoadedField).SelectedValue = SelectedItem;
        }

        internal override void UpdateImportedValue()
        {
            var field = (PdfLoadedRadioButtonListField)LoadedField;
            SelectedItem = field.SelectedIndex >= 0 ? Items[field.SelectedIndex] : string.Empty;
        }
    }

    public class ComboBoxFormField : FormField
    {
        private string selectedItem;

        internal ComboBoxFormField(PdfLoadedComboBoxField field, int pageIndex, double multiplier, CancellationToken cancellationToken) : base(field, pageIndex)
        {
            Items = field.Values;
            selectedItem = field.SelectedValue ?? string.Empty;
            IsEditable = field.Editable;
        }

        public string[] Items { get; }

        public string SelectedItem { get => selectedItem; set => Set(ref selectedItem, value ?? string.Empty); }

        /// <summary>Text other than the items may be typed in.</summary>
        public bool IsEditable { get; }

        internal override void Save()
        {
            base.Save();
            ((PdfLoadedComboBoxField)LoadedField).SelectedValue = SelectedItem;
        }

        internal override void UpdateImportedValue() => SelectedItem = ((PdfLoadedComboBoxField)LoadedField).SelectedValue ?? string.Empty;
    }

    public class ListBoxFormField : FormField
    {
        private ObservableCollection<string> selectedItems;

        internal ListBoxFormField(PdfLoadedListBoxField field, int pageIndex, double multiplier, CancellationToken cancellationToken) : base(field, pageIndex)
        {
            Items = field.Values;
            IsMultiSelect = field.MultiSelect;
            selectedItems = new ObservableCollection<string>(Selected(field));
        }

        internal event EventHandler<KeyEventArgs>? KeyDown;

        internal event EventHandler<KeyEventArgs>? KeyUp;

        public string[] Items { get; }

        public bool IsMultiSelect { get; }

        public ObservableCollection<string> SelectedItems { get => selectedItems; set => Set(ref selectedItems, value ?? new ObservableCollection<string>()); }

        /// <summary>The list is open for choosing (desktop: Control picks more than one).</summary>
        internal bool IsInEditMode { get; set; }

        internal void OnKeyDown(KeyEventArgs e) => KeyDown?.Invoke(this, e);

        internal void OnKeyUp(KeyEventArgs e) => KeyUp?.Invoke(this, e);

        private IEnumerable<string> Selected(PdfLoadedListBoxField field)
            => field.SelectedIndex.Where(i => i >= 0 && i < Items.Length).Select(i => Items[i]);

        internal override void Save()
        {
            base.Save();
            ((PdfLoadedListBoxField)LoadedField).SelectedIndex = SelectedItems.Select(s => Array.IndexOf(Items, s)).Where(i => i >= 0).ToArray();
        }

        internal override void UpdateImportedValue() => SelectedItems = new ObservableCollection<string>(Selected((PdfLoadedListBoxField)LoadedField));
    }

    public class SignatureFormField : FormField
    {
        private Annotation? signature;

        internal SignatureFormField(PdfLoadedSignatureField field, int pageIndex, double multiplier, CancellationToken cancellationToken) : base(field, pageIndex)
            => IsSigned = field.IsSigned;

        /// <summary>The signature annotation put on the field (null: not signed in the viewer).</summary>
        public Annotation? Signature
        {
            get => signature;
            set
            {
                if (value is not null)
                {
                    FitIntoWidget(value);
                    AssociatedSignature = value;
                }
                Set(ref signature, value);
            }
        }

        /// <summary>Puts the signature on the field's page, scaled into the first widget's bounds (keeping its shape).</summary>
        private void FitIntoWidget(Annotation annotation)
        {
            if (Widgets.Count == 0)
                return;
            Widget widget = Widgets[0];
            RectF box = widget.Bounds;
            annotation.PageNumber = widget.PageIndex + 1;
            if (annotation is InkAnnotation signatureInk)
            {
                signatureInk.IsFormFieldSignature = true;
                signatureInk.IsOnReadOnlySignatureField = ReadOnly;
            }
            if (annotation is InkAnnotation ink && ink.PointsCollection.Count > 0 && ink.PointsCollection.Any(s => s.Count > 1))
            {
                var xs = ink.PointsCollection.SelectMany(s => s.Where((_, i) => i % 2 == 0)).ToList();
                var ys = ink.PointsCollection.SelectMany(s => s.Where((_, i) => i % 2 == 1)).ToList();
                float minX = xs.Min(), minY = ys.Min();
                float width = Math.Max(1, xs.Max() - minX), height = Math.Max(1, ys.Max() - minY);
                float scale = Math.Min(box.Width / width, box.Height / height);
                float offsetX = box.X + (box.Width - width * scale) / 2, offsetY = box.Y + (box.Height - height * scale) / 2;
                ink.PointsCollection = ink.PointsCollection
                    .Select(stroke => stroke.Select((v, i) => i % 2 == 0 ? offsetX + (v - minX) * scale : offsetY + (v - minY) * scale).ToList())
                    .ToList();
            }
            else if (annotation is StampAnnotation stamp)
            {
                stamp.IsFormFieldSignature = true;
                stamp.IsOnReadOnlySignatureField = ReadOnly;
                stamp.SignatureBounds = box;
            }
            else
                annotation.SetBounds(box);
        }

        /// <summary>The field carries a digital signature in the document.</summary>
        internal bool IsSigned { get; }

        /// <summary>The last signature put on the field, kept after it is cleared so that its annotation can be taken off.</summary>
        internal Annotation? AssociatedSignature { get; private set; }

        /// <summary>Links a signature annotation read from the document, without raising a change.</summary>
        internal void SetSignature(Annotation annotation)
        {
            signature = annotation;
            AssociatedSignature = annotation;
        }

        internal override void UpdateImportedValue() { }
    }

    public class ButtonFormField : FormField
    {
        internal ButtonFormField(PdfLoadedButtonField field, int pageIndex, double multiplier, CancellationToken cancellationToken) : base(field, pageIndex)
            => Destination = field.Destination;

        /// <summary>Where the button's GoTo action leads (null: the button has none).</summary>
        internal PdfDestination? Destination { get; }

        internal override void UpdateImportedValue() { }
    }

    /// <summary>A change the viewer can undo and redo.</summary>
    internal interface IChangeCommand
    {
        void Undo();

        void Redo();
    }

    /// <summary>Undoes and redoes a change of a widget's property (colour, font size …), by the property's name.</summary>
    internal class FormWidgetEditCommand : IChangeCommand
    {
        private readonly FormWidgetChangeRecord record;

        internal FormWidgetEditCommand(FormWidgetChangeRecord record) => this.record = record;

        public void Undo() => Apply(record.OldValue);

        public void Redo() => Apply(record.NewValue);

        private void Apply(object? value)
        {
            var property = record.FieldWidget.GetType().GetProperty(record.PropertyName);
            if (property is { CanWrite: true } && (value is null || property.PropertyType.IsInstanceOfType(value)))
                property.SetValue(record.FieldWidget, value);
        }
    }

    /// <summary>Undoes and redoes one press-and-release of the ink eraser: the strokes before and after.</summary>
    internal class InkErasedCommand : IChangeCommand
    {
        private readonly List<InkAnnotation> annotations;
        private readonly List<List<List<float>>> before;
        private readonly List<List<List<float>>> after;
        private readonly Action<Annotation> add;
        private readonly Action<Annotation> remove;

        internal InkErasedCommand(List<InkAnnotation> annotations, List<List<List<float>>> before, List<List<List<float>>> after, Action<Annotation> add, Action<Annotation> remove)
        {
            this.annotations = annotations;
            this.before = before;
            this.after = after;
            this.add = add;
            this.remove = remove;
        }

        public void Undo() => Apply(before, after);

        public void Redo() => Apply(after, before);

        /// <summary>Gives each stroke its points; a stroke emptied by the eraser was removed and comes back, one emptied now goes.</summary>
        private void Apply(List<List<List<float>>> target, List<List<List<float>>> current)
        {
            for (int i = 0; i < annotations.Count; i++)
            {
                bool wasRemoved = current[i].Count == 0;
                annotations[i].PointsCollection = target[i];
                if (target[i].Count == 0)
                    remove(annotations[i]);
                else if (wasRemoved)
                    add(annotations[i]);
            }
        }
    }
}
