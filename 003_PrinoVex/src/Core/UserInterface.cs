using Microsoft.Extensions.Logging;
using PrinoVex.Helpers;

namespace PrinoVex.Core
{
    /// <summary>
    /// What the main page's view model asks of the screen: messages, the log, pages to show next,
    /// sharing the app and closing down.
    /// </summary>
    internal static class UserInterface
    {
        /// <summary>Set once the application is closing.</summary>
        public static bool ClosingDevice { get; set; }

        /// <summary>Pages waiting to be shown; DispatchPageStack shows them.</summary>
        public static Stack<Page> PageStack { get; } = new();

        /// <summary>The folder the configuration files (network.cfg, per platform sync.cfg) are kept in.</summary>
        public static string GetConfigFolder => Engine.GetBrivevioPath;

        public static Task DisplayError(string title, List<string> lines, Func<string, Task> showMessage) =>
            Display(LogLevel.Error, title, lines, showMessage);

        public static Task DisplayInformation(string title, List<string> lines, Func<string, Task> showMessage) =>
            Display(LogLevel.Information, title, lines, showMessage);

        private static async Task Display(LogLevel level, string title, List<string> lines, Func<string, Task> showMessage)
        {
            string message = string.Join(" ", lines.Where(l => !string.IsNullOrWhiteSpace(l)).Prepend(title));
            LogMessage(level, message);
            await showMessage(message);
        }

        public static void LogMessage(LogLevel level, string message) => App.Engine.Logger.Log(level, "{message}", message);

        /// <summary>Shows the waiting pages, the last one pushed on top.</summary>
        public static async void DispatchPageStack(bool animated)
        {
            foreach (Page page in PageStack.Reverse().ToList())
                await App.Page.Navigation.PushAsync(page, animated);
            PageStack.Clear();
        }

        public static void CloseDeviceWithNotification(bool notify) => App.Engine.ShutdownApplication().Forget();

        /// <summary>Offers the club's name and the app through the device's share sheet.</summary>
        public static void ShareOrConfigureLink() =>
            Share.Default.RequestAsync(new ShareTextRequest { Title = "PrinoVex", Text = App.Engine.ClubSettings.Name }).Forget();

        /// <summary>Whether the backup location for the purpose can be reached.</summary>
        public static Task<bool> ShowCommunicationPopup(bool silent, bool backupLocation, string purpose) =>
            new LaptopCommunication().Connect(silent, backupLocation, purpose);
    }
}
