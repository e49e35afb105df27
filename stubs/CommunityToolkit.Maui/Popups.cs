// Stand-in for CommunityToolkit.Maui's popups: a popup is shown as a modal page over the page that
// opens it, and its task ends with the result it was closed with (null when it is just popped).
using CommunityToolkit.Maui.Views;

namespace CommunityToolkit.Maui.Views
{
    public class Popup : ContentView
    {
        internal TaskCompletionSource<object?>? Closing;

        public event EventHandler? Opened;

        internal void RaiseOpened() => Opened?.Invoke(this, EventArgs.Empty);

        public void Close(object? result = null) => Closing?.TrySetResult(result);

        public Task CloseAsync(object? result = null, CancellationToken token = default)
        {
            Close(result);
            return Task.CompletedTask;
        }
    }

    public class PopupResult
    {
        public object? Result { get; init; }
    }
}

namespace CommunityToolkit.Maui.Extensions
{
    public static class PopupExtensions
    {
        public static void ShowPopup(this Element owner, Element popup) => _ = owner.ShowPopupAsync(popup);

        public static async Task<PopupResult> ShowPopupAsync(this Element owner, Element popup, CancellationToken token = default)
        {
            var navigation = (owner as VisualElement)?.Navigation
                ?? Application.Current?.Windows.FirstOrDefault()?.Page?.Navigation
                ?? throw new InvalidOperationException("There is no page to show the popup on.");
            var page = popup as Page ?? new ContentPage { Content = (View)popup };
            var closing = new TaskCompletionSource<object?>();
            if (popup is Popup p)
                p.Closing = closing;
            page.Disappearing += (_, _) => closing.TrySetResult(null);
            await navigation.PushModalAsync(page);
            (popup as Popup)?.RaiseOpened();
            using (token.Register(() => closing.TrySetCanceled(token)))
            {
                try
                {
                    return new PopupResult { Result = await closing.Task };
                }
                finally
                {
                    if (navigation.ModalStack.Contains(page))
                        await navigation.PopModalAsync();
                }
            }
        }
    }
}

namespace CommunityToolkit.Maui.Storage
{
    // The app names this namespace; it calls none of the toolkit's file pickers or savers.
    internal static class StorageNamespace
    {
    }
}
