// Stand-in for the vendor's combo box (Syncfusion.Maui.Inputs.SfComboBox), written from the app's
// callers: MAUI's own Picker whose Text follows the selected item (read through TextMemberPath)
// and selects the item whose text is set. A change of selection raises SelectionChanged with the
// item picked.
using System.Collections;
using Syncfusion.Maui.Inputs.DropDownControls;

namespace Syncfusion.Maui.Inputs.DropDownControls
{
    public class DropDownListBase : Picker
    {
    }
}

namespace Syncfusion.Maui.Inputs
{
    public class SelectionChangedEventArgs : EventArgs
    {
        public IList<object> AddedItems { get; init; } = [];
    }

    public class SfComboBox : DropDownListBase
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(SfComboBox), string.Empty, BindingMode.TwoWay,
            propertyChanged: (b, _, n) => ((SfComboBox)b).SelectByText((string?)n));
        public static readonly BindableProperty DisplayMemberPathProperty = BindableProperty.Create(nameof(DisplayMemberPath), typeof(string), typeof(SfComboBox),
            propertyChanged: (b, _, n) => ((Picker)b).ItemDisplayBinding = string.IsNullOrEmpty((string?)n) ? null : new Binding((string)n));
        public static readonly BindableProperty TextMemberPathProperty = BindableProperty.Create(nameof(TextMemberPath), typeof(string), typeof(SfComboBox));
        public static readonly BindableProperty DropDownBackgroundProperty = BindableProperty.Create(nameof(DropDownBackground), typeof(Brush), typeof(SfComboBox));
        public static readonly BindableProperty EnableLiquidGlassEffectProperty = BindableProperty.Create(nameof(EnableLiquidGlassEffect), typeof(bool), typeof(SfComboBox), false);

        public SfComboBox()
        {
            SelectedIndexChanged += (_, _) =>
            {
                if (SelectedItem != null)
                    Text = TextOf(SelectedItem);
                SelectionChanged?.Invoke(this, new SelectionChangedEventArgs { AddedItems = SelectedItem == null ? [] : [SelectedItem] });
            };
        }

        public event EventHandler<SelectionChangedEventArgs>? SelectionChanged;

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public string? DisplayMemberPath
        {
            get => (string?)GetValue(DisplayMemberPathProperty);
            set => SetValue(DisplayMemberPathProperty, value);
        }

        public string? TextMemberPath
        {
            get => (string?)GetValue(TextMemberPathProperty);
            set => SetValue(TextMemberPathProperty, value);
        }

        public Brush? DropDownBackground
        {
            get => (Brush?)GetValue(DropDownBackgroundProperty);
            set => SetValue(DropDownBackgroundProperty, value);
        }

        public bool EnableLiquidGlassEffect
        {
            get => (bool)GetValue(EnableLiquidGlassEffectProperty);
            set => SetValue(EnableLiquidGlassEffectProperty, value);
        }

        private string TextOf(object item)
        {
            var path = TextMemberPath ?? DisplayMemberPath;
            var value = string.IsNullOrEmpty(path) ? item : item.GetType().GetProperty(path)?.GetValue(item);
            return value?.ToString() ?? string.Empty;
        }

        private void SelectByText(string? text)
        {
            if (ItemsSource is not IList items || (SelectedItem != null && TextOf(SelectedItem) == text))
                return;
            for (var i = 0; i < items.Count; i++)
            {
                if (items[i] != null && TextOf(items[i]!) == text)
                {
                    SelectedIndex = i;
                    return;
                }
            }
        }
    }
}
