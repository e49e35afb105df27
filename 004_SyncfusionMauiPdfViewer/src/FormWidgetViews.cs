// The views laid over a page for form field widgets: a text box, a combo box with its drop-down
// list, a list box, check boxes, radio buttons, signature fields and push buttons. Each shows its
// field's value, changes it when tapped or typed in, and follows changes made elsewhere.
using System.ComponentModel;

namespace Syncfusion.Maui.PdfViewer
{
    /// <summary>The view of one widget of a form field.</summary>
    internal abstract class FormWidgetView : ContentView, IDisposable
    {
        private bool isInEditMode;

        protected FormWidgetView(Widget widget)
        {
            Widget = widget;
            BackgroundColor = widget.BackgroundColor;
            IsVisible = !widget.Field.IsHidden;
            widget.PropertyChanged += Widget_PropertyChanged;
            widget.Field.PropertyChanged += Field_PropertyChanged;
        }

        internal Widget Widget { get; }

        internal event EventHandler? EditModeChanged;

        /// <summary>The widget is being edited (a list is open, a text box has the caret).</summary>
        internal bool IsInEditMode
        {
            get => isInEditMode;
            set
            {
                if (isInEditMode == value)
                    return;
                isInEditMode = value;
                OnEditModeChanged();
                EditModeChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        protected ViewportManager? ViewportManager { get; private set; }

        /// <summary>Page points to view units (before zoom).</summary>
        protected double Multiplier => ViewportManager?.PageSizeMultiplier ?? AnnotationConstants.PageSizeMultiplier;

        protected double ViewFontSize => Math.Max(1, Widget.FontSize * Multiplier);

        internal void AssignViewportManager(ViewportManager manager)
        {
            ViewportManager = manager;
            Refresh();
        }

        /// <summary>A tap at a point in the widget's own coordinates.</summary>
        internal virtual void OnTap(Point point) { }

        protected virtual void OnEditModeChanged() => Widget.Field.OnFocusChanged(IsInEditMode);

        /// <summary>Shows the field's current value.</summary>
        protected abstract void Refresh();

        protected Label CreateLabel(string text, TextAlignment alignment = TextAlignment.Start) => new()
        {
            Text = text,
            TextColor = Widget.ForegroundColor,
            FontSize = ViewFontSize,
            HorizontalTextAlignment = alignment,
            VerticalTextAlignment = TextAlignment.Center,
            LineBreakMode = LineBreakMode.TailTruncation,
            Padding = new Thickness(2, 0),
        };

        private void Widget_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            BackgroundColor = Widget.BackgroundColor;
            DispatcherUtils.Dispatch(this, Refresh);
        }

        private void Field_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(FormField.IsHidden))
            {
                IsVisible = !Widget.Field.IsHidden;
                if (Widget.Field.IsHidden)
                    IsInEditMode = false;
            }
            DispatcherUtils.Dispatch(this, Refresh);
        }

        public virtual void Dispose()
        {
            Widget.PropertyChanged -= Widget_PropertyChanged;
            Widget.Field.PropertyChanged -= Field_PropertyChanged;
            EditModeChanged = null;
        }
    }

    /// <summary>A text field: an entry (an editor when the field is multi-line) bound to the field's text.</summary>
    internal class TextBoxWidgetView : FormWidgetView
    {
        private readonly InputView input;

        internal TextBoxWidgetView(Widget widget) : base(widget)
        {
            var field = (TextFormField)widget.Field;
            input = field.IsMultiline
                ? new Editor { BackgroundColor = Colors.Transparent }
                : new Entry { BackgroundColor = Colors.Transparent, IsPassword = field.IsPassword };
            if (field.MaxLength > 0)
                input.MaxLength = field.MaxLength;
            input.Text = field.Text;
            input.IsReadOnly = field.ReadOnly;
            input.TextChanged += Input_TextChanged;
            input.Focused += (_, _) => IsInEditMode = true;
            input.Unfocused += (_, _) => IsInEditMode = false;
            Content = input;
            Refresh();
        }

        internal void RemoveFocus()
        {
            input.Unfocus();
            IsInEditMode = false;
        }

        internal override void OnTap(Point point)
        {
            IsInEditMode = true;
            input.Focus();
        }

        private void Input_TextChanged(object? sender, TextChangedEventArgs e)
        {
            var field = (TextFormField)Widget.Field;
            if (!field.ReadOnly && field.Text != (e.NewTextValue ?? string.Empty))
                field.Text = e.NewTextValue ?? string.Empty;
        }

        protected override void Refresh()
        {
            var field = (TextFormField)Widget.Field;
            if (input.Text != field.Text)
                input.Text = field.Text;
            input.IsReadOnly = field.ReadOnly;
            input.FontSize = ViewFontSize;
            input.TextColor = Widget.ForegroundColor;
        }

        public override void Dispose()
        {
            input.TextChanged -= Input_TextChanged;
            base.Dispose();
        }
    }

    /// <summary>A combo box: the chosen item and an arrow; a tap opens or closes its drop-down list.</summary>
    internal class ComboBoxWidgetView : FormWidgetView
    {
        private readonly Label label;

        internal ComboBoxWidgetView(Widget widget) : base(widget)
        {
            label = CreateLabel(string.Empty);
            var arrow = CreateLabel("▾", TextAlignment.End);
            var grid = new Grid { ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto) } };
            grid.Add(label, 0);
            grid.Add(arrow, 1);
            Content = grid;
            Refresh();
        }

        internal override void OnTap(Point point) => IsInEditMode = !IsInEditMode;

        protected override void Refresh()
        {
            label.Text = ((ComboBoxFormField)Widget.Field).SelectedItem;
            label.FontSize = ViewFontSize;
        }
    }

    /// <summary>The drop-down list of a combo box, a sibling view below (or above) it; shown while the combo box is in edit mode.</summary>
    internal class ComboBoxListView : ContentView, IDisposable
    {
        internal const double ItemHeight = 25;

        private readonly ComboBoxWidgetView owner;
        private readonly VerticalStackLayout items = new();

        internal ComboBoxListView(ComboBoxWidgetView owner)
        {
            this.owner = owner;
            BackgroundColor = Colors.White;
            Content = new ScrollView { Content = items };
            IsVisible = false;
            owner.EditModeChanged += Owner_EditModeChanged;
            owner.Widget.Field.PropertyChanged += Field_PropertyChanged;
            Fill();
        }

        internal bool IsInEditMode => owner.IsInEditMode;

        /// <summary>Picks the item at the point (in the list's own coordinates) and closes the list.</summary>
        internal void OnTap(Point point)
        {
            var field = (ComboBoxFormField)owner.Widget.Field;
            int index = (int)(point.Y / ItemHeight);
            if (index >= 0 && index < field.Items.Length && !field.ReadOnly)
                field.SelectedItem = field.Items[index];
            owner.IsInEditMode = false;
        }

        private void Fill()
        {
            var field = (ComboBoxFormField)owner.Widget.Field;
            items.Children.Clear();
            foreach (string item in field.Items)
            {
                items.Children.Add(new Label
                {
                    Text = item,
                    HeightRequest = ItemHeight,
                    VerticalTextAlignment = TextAlignment.Center,
                    Padding = new Thickness(4, 0),
                    TextColor = Colors.Black,
                    BackgroundColor = item == field.SelectedItem ? Color.FromArgb("#E8DEF8") : Colors.Transparent,
                });
            }
        }

        private void Owner_EditModeChanged(object? sender, EventArgs e) => IsVisible = owner.IsInEditMode;

        private void Field_PropertyChanged(object? sender, PropertyChangedEventArgs e) => DispatcherUtils.Dispatch(this, Fill);

        public void Dispose()
        {
            owner.EditModeChanged -= Owner_EditModeChanged;
            owner.Widget.Field.PropertyChanged -= Field_PropertyChanged;
        }
    }

    /// <summary>A list box: the items, the chosen ones marked; a tap chooses the item under it (toggles it in a multi-select list).</summary>
    internal class ListBoxWidgetView : FormWidgetView
    {
        private readonly VerticalStackLayout items = new();

        internal ListBoxWidgetView(Widget widget) : base(widget)
        {
            Content = new ScrollView { Content = items };
            Refresh();
        }

        private double ItemHeight => ViewFontSize * 1.3;

        internal override void OnTap(Point point)
        {
            IsInEditMode = true;
            var field = (ListBoxFormField)Widget.Field;
            int index = (int)(point.Y / ItemHeight);
            if (field.ReadOnly || index < 0 || index >= field.Items.Length)
                return;
            string item = field.Items[index];
            var selected = new System.Collections.ObjectModel.ObservableCollection<string>(field.IsMultiSelect ? field.SelectedItems : Enumerable.Empty<string>());
            if (field.IsMultiSelect && selected.Contains(item))
                selected.Remove(item);
            else
                selected.Add(item);
            field.SelectedItems = selected;
        }

        protected override void OnEditModeChanged()
        {
            ((ListBoxFormField)Widget.Field).IsInEditMode = IsInEditMode;
            base.OnEditModeChanged();
        }

        protected override void Refresh()
        {
            var field = (ListBoxFormField)Widget.Field;
            items.Children.Clear();
            foreach (string item in field.Items)
            {
                var label = CreateLabel(item);
                label.HeightRequest = ItemHeight;
                label.BackgroundColor = field.SelectedItems.Contains(item) ? Color.FromArgb("#996750A4") : Colors.Transparent;
                items.Children.Add(label);
            }
        }
    }

    /// <summary>A widget shown as a sign (a tick, a dot) when it is chosen.</summary>
    internal abstract class MarkWidgetView : FormWidgetView
    {
        private readonly Label mark;

        protected MarkWidgetView(Widget widget) : base(widget)
        {
            mark = CreateLabel(string.Empty, TextAlignment.Center);
            Content = mark;
            Refresh();
        }

        protected abstract bool IsMarked { get; }

        protected abstract string Sign { get; }

        protected override void Refresh()
        {
            mark.Text = IsMarked ? Sign : string.Empty;
            mark.FontSize = ViewFontSize;
        }
    }

    /// <summary>A check box: a tick when checked; a tap checks or clears it.</summary>
    internal class CheckboxWidgetView : MarkWidgetView
    {
        internal CheckboxWidgetView(Widget widget) : base(widget)
        {
        }

        protected override bool IsMarked => ((CheckboxFormField)Widget.Field).IsChecked;

        protected override string Sign => "✔";

        internal override void OnTap(Point point)
        {
            var field = (CheckboxFormField)Widget.Field;
            if (!field.ReadOnly)
                field.IsChecked = !field.IsChecked;
        }
    }

    /// <summary>A radio button: a dot when its export value is the field's; a tap picks it.</summary>
    internal class RadioButtonWidgetView : MarkWidgetView
    {
        internal RadioButtonWidgetView(RadioButtonWidget widget) : base(widget)
        {
        }

        protected override bool IsMarked => ((RadioButtonWidget)Widget).IsChecked;

        protected override string Sign => "●";

        internal override void OnTap(Point point)
        {
            var widget = (RadioButtonWidget)Widget;
            if (!widget.Field.ReadOnly)
                ((RadioButtonFormField)widget.Field).SelectedItem = widget.ExportValue;
        }
    }

    /// <summary>A signature field: marked as the place to sign until a signature is put on it (the viewer opens the signature dialog on a tap).</summary>
    internal class SignatureWidgetView : FormWidgetView
    {
        private readonly Label label;

        internal SignatureWidgetView(Widget widget) : base(widget)
        {
            label = CreateLabel(string.Empty);
            Content = label;
            Refresh();
        }

        protected override void Refresh()
        {
            var field = (SignatureFormField)Widget.Field;
            label.Text = field.Signature is null && !field.IsSigned ? "✎" : string.Empty;
            label.FontSize = ViewFontSize;
        }
    }

    /// <summary>A push button: the page shows its face; the view takes the tap (the viewer follows the button's destination).</summary>
    internal class ButtonItemView : FormWidgetView
    {
        internal ButtonItemView(Widget widget) : base(widget)
        {
            BackgroundColor = Colors.Transparent;
        }

        protected override void Refresh() => BackgroundColor = Colors.Transparent;
    }
}
