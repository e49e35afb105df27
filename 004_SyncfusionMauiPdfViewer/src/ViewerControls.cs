using System.Collections.ObjectModel;
using Microsoft.Maui.Controls.Shapes;

namespace Syncfusion.Maui.PdfViewer
{
    /// <summary>A button that takes its background, text and border colours from its state: normal, hovered or pressed.</summary>
    internal class MaterialButton : Button
    {
        private bool hovered, pressed;

        internal MaterialButton()
        {
            PointerGestureRecognizer pointer = new();
            pointer.PointerEntered += (_, _) => { hovered = true; ApplyState(); };
            pointer.PointerExited += (_, _) => { hovered = pressed = false; ApplyState(); };
            GestureRecognizers.Add(pointer);
            Pressed += (_, _) => { pressed = true; ApplyState(); };
            Released += (_, _) => { pressed = false; ApplyState(); };
        }

        internal Color? NormalBackgroundColor { get; set; }
        internal Color? HoverBackgroundColor { get; set; }
        internal Color? PressedBackgroundColor { get; set; }
        internal Color? NormalTextColor { get; set; }
        internal Color? HoverTextColor { get; set; }
        internal Color? PressedTextColor { get; set; }
        internal Color? NormalBorderColor { get; set; }
        internal Color? HoverBorderColor { get; set; }
        internal Color? PressedBorderColor { get; set; }
        internal double NormalBorderThickness { get; set; }
        internal double HoverBorderThickness { get; set; }
        internal double PressedBorderThickness { get; set; }

        internal double NormalFontSize
        {
            get => FontSize;
            set => FontSize = value;
        }

        /// <summary>Puts the button back in its normal look, as when the pointer has gone.</summary>
        internal void ResetStyleOnDisappearing()
        {
            hovered = pressed = false;
            ApplyState();
        }

        protected void ApplyState()
        {
            Color? background = pressed ? PressedBackgroundColor : hovered ? HoverBackgroundColor : NormalBackgroundColor;
            Color? text = pressed ? PressedTextColor : hovered ? HoverTextColor : NormalTextColor;
            Color? border = pressed ? PressedBorderColor : hovered ? HoverBorderColor : NormalBorderColor;
            if (background is not null)
                BackgroundColor = background;
            if (text is not null)
                TextColor = text;
            if (border is not null)
                BorderColor = border;
            BorderWidth = pressed ? PressedBorderThickness : hovered ? HoverBorderThickness : NormalBorderThickness;
        }
    }

    internal class MaterialIconButton : MaterialButton
    {
    }

    /// <summary>A text button, with colours for its disabled state too.</summary>
    internal class MaterialTextButton : MaterialButton
    {
        internal MaterialTextButton() => PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(IsEnabled))
            {
                if (!IsEnabled)
                {
                    BackgroundColor = DisabledBackgroundColor ?? BackgroundColor;
                    TextColor = DisabledTextColor ?? TextColor;
                    BorderColor = DisabledBorderColor ?? BorderColor;
                    BorderWidth = DisabledBorderThickness;
                }
                else
                    ApplyState();
            }
        };

        internal Color? DisabledBackgroundColor { get; set; }
        internal Color? DisabledTextColor { get; set; }
        internal Color? DisabledBorderColor { get; set; }
        internal double DisabledBorderThickness { get; set; }

        internal double NormalCornerRadius
        {
            get => CornerRadius;
            set => CornerRadius = (int)Math.Round(value);
        }
    }

    internal class CustomBorder : Border
    {
    }

    internal class CustomGrid : Grid
    {
        internal void AddRowDefinition(RowDefinition row) => RowDefinitions.Add(row);
    }

    internal class CustomStackLayout : StackLayout
    {
    }

    /// <summary>An editor that can select its whole text when it gets the focus.</summary>
    internal class CustomizedEditor : Editor
    {
        internal CustomizedEditor() => Focused += (_, _) =>
        {
            if (SelectAllOnFocus && Text is { Length: > 0 } text)
            {
                CursorPosition = 0;
                SelectionLength = text.Length;
            }
        };

        internal bool SelectAllOnFocus { get; set; } = true;
    }

    internal class CustomizedEntry : Entry
    {
    }

    /// <summary>Shows a busy spinner over a page while its image is made.</summary>
    internal class BusyIndicator : ActivityIndicator
    {
        internal BusyIndicator()
        {
            HorizontalOptions = LayoutOptions.Center;
            VerticalOptions = LayoutOptions.Center;
            IsVisible = false;
        }

        internal void CanShowBusy(bool show)
        {
            IsRunning = show;
            IsVisible = show;
        }
    }

    /// <summary>
    /// The frame of the viewer's dialogs: a bordered card with a title, a close button, a body and
    /// a row of buttons, shown over the viewer until closed.
    /// </summary>
    internal class DialogBase : ContentView
    {
        private static int openCount;
        private readonly VerticalStackLayout body = new() { Spacing = 12 };

        /// <summary>Whether any of the viewer's dialogs is showing.</summary>
        internal static bool IsAnyDialogOpen => openCount > 0;

        internal DialogBase()
        {
            TitleLabel = new Label { FontSize = 20, LineBreakMode = LineBreakMode.TailTruncation };
            CloseButton = new MaterialIconButton { Text = ToolbarMaterialFontName.Close, BackgroundColor = Colors.Transparent, HorizontalOptions = LayoutOptions.End };
            CloseButton.Clicked += (_, _) => Close();
            Grid header = new() { ColumnDefinitions = [new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto)] };
            header.Add(TitleLabel, 0);
            header.Add(CloseButton, 1);
            Dialog = new Grid { Padding = new Thickness(24), RowSpacing = 16, RowDefinitions = [new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Star), new RowDefinition(GridLength.Auto)] };
            Dialog.Add(header, 0, 0);
            Dialog.Add(body, 0, 1);
            BackgroundContent = new Border { StrokeShape = new RoundRectangle { CornerRadius = 28 }, Content = Dialog, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
            Content = BackgroundContent;
        }

        internal Border BackgroundContent { get; }

        internal Grid Dialog { get; }

        internal Label TitleLabel { get; }

        internal MaterialIconButton CloseButton { get; }

        /// <summary>The row of buttons at the bottom, once given.</summary>
        internal HorizontalStackLayout? stackLayout;

        internal string Title
        {
            get => TitleLabel.Text;
            set => TitleLabel.Text = value;
        }

        internal bool IsOpen { get; private set; }

        internal event EventHandler<EventArgs>? Closed;

        /// <summary>The dialog closed itself (its close, OK or cancel button); the viewer then takes it off the screen.</summary>
        internal event EventHandler? CloseRequested;

        /// <summary>The dialog's name, the start of its parts' automation ids.</summary>
        internal string Name { get; set; } = string.Empty;

        internal void AddBody(View view) => body.Add(view);

        /// <summary>Puts the buttons in a row at the bottom, ending at the right.</summary>
        internal void AddFooterOptions(IEnumerable<View> buttons, Thickness margin)
        {
            var row = new HorizontalStackLayout { Spacing = 8, HorizontalOptions = LayoutOptions.End };
            foreach (View button in buttons)
                row.Add(button);
            AddFooterOptions(row, margin);
        }

        internal void AddFooterOptions(View options, Thickness margin)
        {
            options.Margin = margin;
            if (options is HorizontalStackLayout row)
                stackLayout = row;
            Dialog.Add(options, 0, 2);
        }

        internal MaterialTextButton CreateTextButton(string? text) => new() { Text = text ?? string.Empty, HeightRequest = 40, BackgroundColor = Colors.Transparent };

        internal void ResetButtonStyleOnClose(object? sender) => (sender as MaterialButton)?.ResetStyleOnDisappearing();

        /// <summary>Marks the dialog as showing; the viewer puts it on screen.</summary>
        internal void Open()
        {
            if (IsOpen)
                return;
            IsOpen = true;
            openCount++;
            IsVisible = true;
        }

        internal void Close()
        {
            if (IsOpen)
            {
                IsOpen = false;
                openCount--;
            }
            IsVisible = false;
            OnClose();
            Closed?.Invoke(this, EventArgs.Empty);
            CloseRequested?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnClose()
        {
        }
    }

    /// <summary>A panel that slides up from the bottom of the viewer on phones; a downward swipe on its handle hides it.</summary>
    internal class SwipeUpView : Grid
    {
        internal SwipeUpView() => VerticalOptions = LayoutOptions.End;

        /// <summary>Shows the content under a drag handle; swiping the handle down hides the host (the panel's owner).</summary>
        internal void AddContent(View content, View host)
        {
            var handle = new BoxView { HeightRequest = 4, WidthRequest = 32, CornerRadius = 2, Color = Colors.Gray, HorizontalOptions = LayoutOptions.Center, Margin = new Thickness(0, 8) };
            var swipe = new SwipeGestureRecognizer { Direction = SwipeDirection.Down };
            swipe.Swiped += (_, _) => host.IsVisible = false;
            handle.GestureRecognizers.Add(swipe);
            Children.Add(new VerticalStackLayout { Children = { handle, content } });
        }
    }

    /// <summary>The grid of colour swatches of a colour palette; a tap runs the binding context's ColorCommand with the swatch's colour.</summary>
    internal class ColorGrid : Grid
    {
        internal static readonly Color[] Swatches =
        [
            Colors.Black, Color.FromArgb("#FFFFFF"), Color.FromArgb("#FF0000"), Color.FromArgb("#FF8000"), Color.FromArgb("#FFFF00"), Color.FromArgb("#00FF00"), Color.FromArgb("#00FFFF"),
            Color.FromArgb("#0000FF"), Color.FromArgb("#8000FF"), Color.FromArgb("#FF00FF"), Color.FromArgb("#808080"), Color.FromArgb("#804000"), Color.FromArgb("#008000"), Color.FromArgb("#000080"),
        ];

        internal ColorGrid(SfPdfViewer pdfViewer)
        {
            const int columns = 7;
            for (int c = 0; c < columns; c++)
                ColumnDefinitions.Add(new ColumnDefinition(new GridLength(40)));
            for (int r = 0; r < (Swatches.Length + columns - 1) / columns; r++)
                RowDefinitions.Add(new RowDefinition(new GridLength(40)));
            for (int i = 0; i < Swatches.Length; i++)
            {
                Border swatch = new() { BackgroundColor = Swatches[i], WidthRequest = 32, HeightRequest = 32, StrokeShape = new RoundRectangle { CornerRadius = 20 } };
                TapGestureRecognizer tap = new() { CommandParameter = Swatches[i] };
                tap.SetBinding(TapGestureRecognizer.CommandProperty, "ColorCommand");
                swatch.GestureRecognizers.Add(tap);
                this.Add(swatch, i % columns, i / columns);
            }
            ColorPaletteSelectedButtonStrokeColor = pdfViewer.ToolbarBorderColor;
        }

        /// <summary>The swatch shown as chosen (shrunk inside the highlight ring).</summary>
        internal Border? PreButton { get; set; }

        internal Ellipse? SelectedColorButtonHighlight { get; set; }

        internal Color ColorPaletteSelectedButtonStrokeColor { get; set; }
    }

    /// <summary>A thin line between toolbar items, in the viewer's own namespace (the toolbar package has a separator of its own).</summary>
    internal class SeparatorView : Syncfusion.Maui.Core.Internals.SeparatorView
    {
        internal SeparatorView(bool isVertical) : base(isVertical)
        {
        }
    }
}
