using System.Collections;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Microsoft.Maui.Controls.Shapes;
using Syncfusion.Maui.Toolbar;

namespace Syncfusion.Maui.PdfViewer
{
    /// <summary>
    /// One of the viewer's toolbars: its items, shown through a scrolling toolbar, and for some
    /// toolbars an overlay toolbar (with a back icon) or a fixed part that does not scroll.
    /// </summary>
    public abstract class Toolbar
    {
        protected Toolbar() => ScrollableToolbar = new SfToolbar();

        /// <summary>The toolbar's name, by which the viewer's Toolbars finds it.</summary>
        public string Name { get; internal set; } = string.Empty;

        /// <summary>The items an application may hide, show, add or remove.</summary>
        public ToolbarItemCollection? Items { get; internal set; }

        internal SfToolbar? ScrollableToolbar { get; set; }

        internal SfOverlayToolbar? OverlayToolbar { get; set; }

        internal SfToolbar? FixedToolbar { get; set; }

        internal View? FixedToolbarView { get; set; }

        /// <summary>Whether the toolbar's view has been put into the viewer's layout.</summary>
        internal bool IsAddedInView { get; set; }

        /// <summary>The layout the toolbar's view is in.</summary>
        internal Element? Parent => (FixedToolbarView ?? (View?)ScrollableToolbar ?? OverlayToolbar)?.Parent;

        internal bool IsVisible
        {
            get => (FixedToolbarView ?? (View?)ScrollableToolbar ?? OverlayToolbar)?.IsVisible ?? false;
            set
            {
                if (FixedToolbarView is not null)
                    FixedToolbarView.IsVisible = value;
                else if (ScrollableToolbar is not null)
                    ScrollableToolbar.IsVisible = value;
            }
        }

        /// <summary>Shows or hides the toolbar's own parts.</summary>
        internal virtual void ChangeVisibility(bool isVisible) => IsVisible = isVisible;

        /// <summary>Puts an item the application added into the toolbar's view at an index.</summary>
        internal virtual void AddItemInToolbar(ToolbarItem toolbarItem, int index)
        {
            if (ScrollableToolbar?.Items is not { } items)
                return;
            SfToolbarItem item = new() { View = toolbarItem.View, Name = toolbarItem.Name };
            if (index >= 0 && index <= items.Count)
                items.Insert(index, item);
            else
                items.Add(item);
        }

        /// <summary>Takes an item out of the toolbar's view.</summary>
        internal virtual void RemoveItemFromToolbar(ToolbarItem toolbarItem)
        {
            foreach (SfToolbar? toolbar in new[] { ScrollableToolbar, FixedToolbar })
                if (toolbar?.Items?.OfType<SfToolbarItem>().FirstOrDefault(i => i.Name == toolbarItem.Name) is { } item)
                    toolbar.Items.Remove(item);
        }
    }

    /// <summary>An item of a viewer toolbar: its view and its name.</summary>
    public class ToolbarItem
    {
        public ToolbarItem(View view, string name)
        {
            View = view;
            Name = name;
        }

        /// <summary>The item's view (let go of, set to null, when the toolbar is disposed).</summary>
        public View View { get; internal set; }

        public string Name { get; }

        /// <summary>Shows or hides the item.</summary>
        public bool IsVisible
        {
            get => View.IsVisible;
            set => View.IsVisible = value;
        }
    }

    /// <summary>The items of a viewer toolbar; adding or removing one changes the toolbar's view.</summary>
    public class ToolbarItemCollection : IEnumerable<ToolbarItem>
    {
        private readonly Toolbar owner;
        internal readonly List<ToolbarItem> toolbarItems = [];

        internal ToolbarItemCollection(Toolbar owner) => this.owner = owner;

        public int Count => toolbarItems.Count;

        public ToolbarItem this[int index] => toolbarItems[index];

        public ToolbarItem? GetByName(string name) => toolbarItems.FirstOrDefault(i => i.Name == name);

        public void Add(ToolbarItem item) => Insert(toolbarItems.Count, item);

        public void Insert(int index, ToolbarItem item)
        {
            toolbarItems.Insert(Math.Clamp(index, 0, toolbarItems.Count), item);
            owner.AddItemInToolbar(item, index);
        }

        public bool Remove(ToolbarItem item)
        {
            if (!toolbarItems.Remove(item))
                return false;
            owner.RemoveItemFromToolbar(item);
            return true;
        }

        public void Clear() => toolbarItems.Clear();

        /// <summary>Records an item the toolbar built itself, which is already in its view.</summary>
        internal void AddExistingItem(ToolbarItem item) => toolbarItems.Add(item);

        public IEnumerator<ToolbarItem> GetEnumerator() => toolbarItems.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>The viewer's toolbars.</summary>
    public class ToolbarCollection : IEnumerable<Toolbar>
    {
        private readonly List<Toolbar> toolbars = [];

        public int Count => toolbars.Count;

        /// <summary>The toolbar at the index; the viewer sets an entry to null as it lets go of its toolbars.</summary>
        public Toolbar this[int index]
        {
            get => toolbars[index];
            internal set => toolbars[index] = value;
        }

        public Toolbar? GetByName(string name) => toolbars.FirstOrDefault(t => t.Name == name);

        internal void Add(Toolbar toolbar)
        {
            if (!toolbars.Contains(toolbar))
                toolbars.Add(toolbar);
        }

        internal void Clear() => toolbars.Clear();

        public IEnumerator<Toolbar> GetEnumerator() => toolbars.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>The colours the colour buttons of the annotation toolbars show.</summary>
    internal class SecondaryAnnotationToolbarViewModel : INotifyPropertyChanged
    {
        private Color color = Colors.Black;
        private Color fillColor = Colors.Transparent;

        public event PropertyChangedEventHandler? PropertyChanged;

        public Color Color { get => color; set { color = value; OnPropertyChanged(); } }

        public Color FillColor { get => fillColor; set { fillColor = value; OnPropertyChanged(); } }

        private void OnPropertyChanged([CallerMemberName] string name = "") => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }

    /// <summary>A toolbar button: an icon, and a label or a colour swatch beside it.</summary>
    internal class ToolbarButtonIcon : Border
    {
        internal ToolbarButtonIcon(string icon) : this(icon, (string?)null)
        {
        }

        internal ToolbarButtonIcon(string icon, string? label)
        {
            Stroke = Colors.Transparent;
            StrokeShape = new RoundRectangle { CornerRadius = 4 };
            IconLabel = new Label { Text = icon, FontSize = 20, HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center };
            IconNameLabel = new Label { Text = label ?? string.Empty, IsVisible = !string.IsNullOrEmpty(label), VerticalTextAlignment = TextAlignment.Center };
            Content = new HorizontalStackLayout { Spacing = 8, Children = { IconLabel, IconNameLabel } };
        }

        /// <summary>An icon with a colour swatch under it, which follows the view model's colour when given.</summary>
        internal ToolbarButtonIcon(string icon, Color? color, SecondaryAnnotationToolbarViewModel? viewModel = null) : this(icon, (string?)null)
        {
            BoxView swatch = new() { HeightRequest = 4, WidthRequest = 20, Color = color ?? Colors.Transparent };
            if (viewModel is not null)
            {
                swatch.BindingContext = viewModel;
                swatch.SetBinding(BoxView.ColorProperty, IconLabel.Text == ToolbarMaterialFontName.StokeColor ? nameof(SecondaryAnnotationToolbarViewModel.Color) : nameof(SecondaryAnnotationToolbarViewModel.FillColor));
            }
            Content = new VerticalStackLayout { HorizontalOptions = LayoutOptions.Center, Children = { IconLabel, swatch } };
        }

        /// <summary>A labelled toolbar button of a fixed width, with margins for the icon and the label.</summary>
        internal ToolbarButtonIcon(string icon, string label, double width, Thickness iconMargin, Thickness labelMargin, bool isLabelVisible) : this(icon, label)
        {
            IconLabel.Margin = iconMargin;
            IconNameLabel.Margin = labelMargin;
            IconNameLabel.IsVisible = isLabelVisible;
            WidthRequest = width;
        }

        /// <summary>A list row: the icon and its label, at a given width and 40 high (the mobile pop-up panels add up their rows' heights).</summary>
        internal ToolbarButtonIcon(string icon, string label, bool isLabelVisible, double width, double labelWidth) : this(icon, label)
        {
            IconNameLabel.IsVisible = isLabelVisible;
            IconNameLabel.WidthRequest = labelWidth;
            WidthRequest = width;
            HeightRequest = 40;
        }

        internal Label IconLabel { get; }

        internal Label IconNameLabel { get; }
    }

    /// <summary>A colour swatch of a colour toolbar, ringed when chosen.</summary>
    internal class ToolbarColorIcon : Grid
    {
        internal ToolbarColorIcon(Color color)
        {
            Color = color;
            FillEllipse = new Ellipse { Fill = color, WidthRequest = 32, HeightRequest = 32, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
            SelectionStroke = new Ellipse { Stroke = Colors.Gray, StrokeThickness = 2, WidthRequest = 36, HeightRequest = 36, IsVisible = false, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
            Children.Add(SelectionStroke);
            Children.Add(FillEllipse);
        }

        internal Color Color { get; }

        internal Ellipse FillEllipse { get; }

        internal Ellipse SelectionStroke { get; }
    }

    /// <summary>A drop-down field: its current text and a drop-down arrow (the zoom percentage, a font, a size).</summary>
    internal class ToolbarIconWithDropdownforZoomPercentage : Border
    {
        internal ToolbarIconWithDropdownforZoomPercentage(string text) : this(text, false)
        {
        }

        internal ToolbarIconWithDropdownforZoomPercentage(string text, bool isField)
        {
            StrokeShape = new RoundRectangle { CornerRadius = 4 };
            Stroke = isField ? Colors.Gray : Colors.Transparent;
            TextLabel = new Label { Text = text, VerticalTextAlignment = TextAlignment.Center };
            Content = new HorizontalStackLayout { Spacing = 4, Padding = new Thickness(8, 0), Children = { TextLabel, new Label { Text = "\u25BE", VerticalTextAlignment = TextAlignment.Center } } };
        }

        internal Label TextLabel { get; }
    }
}
