// Stand-in for Syncfusion.Maui.Popup (not served here): a popup written from the app's and the
// toolbar's calls. It shows in place, as a content view that is visible while open: a header
// (title and close button), then the content made from ContentTemplate, or a message.
namespace Syncfusion.Maui.Popup
{
    public enum PopupAnimationMode
    {
        Fade,
        None,
    }

    public enum PopupRelativePosition
    {
        AlignTop,
        AlignBottom,
        AlignToLeftOf,
        AlignToRightOf,
        AlignBottomRight,
    }

    /// <summary>Event data of a change of the popup's visibility (the app names the type).</summary>
    public class VisibilityChangedEventArgs : EventArgs
    {
    }

    public class PopupStyle
    {
        public double CornerRadius { get; set; } = 4;

        public Brush PopupBackground { get; set; } = Colors.White;

        public Brush MessageBackground { get; set; } = Colors.White;
    }

    public class SfPopup : ContentView
    {
        public static readonly BindableProperty IsOpenProperty =
            BindableProperty.Create(nameof(IsOpen), typeof(bool), typeof(SfPopup), false, BindingMode.TwoWay, propertyChanged: OnIsOpenChanged);

        public static readonly BindableProperty ContentTemplateProperty =
            BindableProperty.Create(nameof(ContentTemplate), typeof(DataTemplate), typeof(SfPopup), null);

        public static readonly BindableProperty HeaderTitleProperty =
            BindableProperty.Create(nameof(HeaderTitle), typeof(string), typeof(SfPopup), string.Empty);

        public static readonly BindableProperty MessageProperty =
            BindableProperty.Create(nameof(Message), typeof(string), typeof(SfPopup), string.Empty);

        private TaskCompletionSource? closedSource;

        public SfPopup()
        {
            IsVisible = false;
        }

        public event EventHandler? Opened;

        public event EventHandler? Closed;

        public bool IsOpen { get => (bool)GetValue(IsOpenProperty); set => SetValue(IsOpenProperty, value); }

        public DataTemplate ContentTemplate { get => (DataTemplate)GetValue(ContentTemplateProperty); set => SetValue(ContentTemplateProperty, value); }

        public string HeaderTitle { get => (string)GetValue(HeaderTitleProperty); set => SetValue(HeaderTitleProperty, value); }

        public string Message { get => (string)GetValue(MessageProperty); set => SetValue(MessageProperty, value); }

        public bool StaysOpen { get; set; }

        public bool ShowCloseButton { get; set; }

        public bool ShowHeader { get; set; } = true;

        public bool ShowFooter { get; set; }

        public bool ShowOverlayAlways { get; set; } = true;

        public PopupAnimationMode AnimationMode { get; set; }

        public PopupStyle PopupStyle { get; } = new();

        /// <summary>The view that holds the popup while it shows: here the popup itself.</summary>
        public View PopupOverlayContainer => this;

        /// <summary>The view the popup was last shown beside, with its position and offsets.</summary>
        public View? RelativeView { get; private set; }

        public PopupRelativePosition RelativePosition { get; private set; }

        public Point RelativeOffset { get; private set; }

        public void Show(bool isFullScreen = false) => IsOpen = true;

        public void ShowRelativeToView(View relative, PopupRelativePosition position, double absoluteX = double.NaN, double absoluteY = double.NaN)
        {
            RelativeView = relative;
            RelativePosition = position;
            RelativeOffset = new Point(double.IsNaN(absoluteX) ? 0 : absoluteX, double.IsNaN(absoluteY) ? 0 : absoluteY);
            IsOpen = true;
        }

        /// <summary>Shows a title and a message; the task ends when the popup closes.</summary>
        public Task ShowMessageBox(string title, string message)
        {
            HeaderTitle = title;
            Message = message;
            ShowCloseButton = true;
            closedSource = new TaskCompletionSource();
            Show();
            return closedSource.Task;
        }

        public void Dismiss() => IsOpen = false;

        /// <summary>Builds the content again, so that a changed template or title shows.</summary>
        public void Refresh()
        {
            if (IsOpen)
                Content = BuildContent();
        }

        private View BuildContent()
        {
            var layout = new VerticalStackLayout { Background = PopupStyle.PopupBackground };
            if (ShowHeader && (!string.IsNullOrEmpty(HeaderTitle) || ShowCloseButton))
            {
                var header = new Grid { ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto) } };
                header.Add(new Label { Text = HeaderTitle, FontAttributes = FontAttributes.Bold });
                if (ShowCloseButton)
                {
                    var close = new Button { Text = "X" };
                    close.Clicked += (s, e) => Dismiss();
                    header.Add(close, 1, 0);
                }
                layout.Add(header);
            }
            if (ContentTemplate?.CreateContent() is View content)
                layout.Add(content);
            else if (!string.IsNullOrEmpty(Message))
                layout.Add(new Label { Text = Message, Background = PopupStyle.MessageBackground });
            return layout;
        }

        private static void OnIsOpenChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var popup = (SfPopup)bindable;
            if ((bool)newValue)
            {
                popup.Content = popup.BuildContent();
                popup.IsVisible = true;
                popup.Opened?.Invoke(popup, EventArgs.Empty);
            }
            else
            {
                popup.IsVisible = false;
                popup.Closed?.Invoke(popup, EventArgs.Empty);
                popup.closedSource?.TrySetResult();
                popup.closedSource = null;
            }
        }
    }
}
