using Newtonsoft.Json;
using PrinoVex.Models;

namespace PrinoVex.Core
{
    /// <summary>
    /// The platform, version, folders and user the main page's backup and restore name.
    /// </summary>
    internal partial class Engine
    {
        public static DevicePlatform GetDefaultOS => DeviceInfo.Platform;

        /// <summary>The platform's short name, under which a backup keeps its configuration.</summary>
        public static string GetPlatform =>
            DeviceInfo.Platform == DevicePlatform.WinUI ? "windows"
            : DeviceInfo.Platform == DevicePlatform.MacCatalyst || DeviceInfo.Platform == DevicePlatform.macOS ? "macos"
            : DeviceInfo.Platform.ToString().ToLowerInvariant();

        public static string GetVersion => App.Engine.CurrentVersion;

        public static string GetProgramFolder => AppContext.BaseDirectory;

        public static BackupSettings GetSettings => BackupSettings.Load();

        /// <summary>The member logged on, as the main page names its user.</summary>
        public static UserData GetCurrentUser => new(App.Engine.LoggedOnUser.E_Mail ?? string.Empty);

        public static UserData? GetUser => GetCurrentUser;

        public static T? Deserialize<T>(string json) => JsonConvert.DeserializeObject<T>(json);
    }
}
