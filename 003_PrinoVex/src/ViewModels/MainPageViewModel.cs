using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Extensions.Logging;
using PrinoVex.Core;
using PrinoVex.Models;
using System.IO.Compression;

namespace PrinoVex.ViewModels;

/// <summary>
/// ViewModel for the MainPage.
/// </summary>
internal partial class MainPageViewModel : ObservableObject
{
    #region IVariables
    private readonly ILogger<MainPageViewModel> _Log;

    [ObservableProperty]
    public bool previousVersionRestore;

    [ObservableProperty]
    public bool isVisibleBackupRestore;

    [ObservableProperty]
    public bool pinCodeEntryControlVisible;

    [ObservableProperty]
    public bool isVisibleFaceID;

    [ObservableProperty]
    public bool isVisibleMemberPage;

    [ObservableProperty]
    public bool backupVisible;

    [ObservableProperty]
    public string pinCode;

    public ObservableCollection<SearchType> PreviousVersions { get; set; }

    [ObservableProperty]
    public int previousVersionsSelectedIndex;

    [ObservableProperty]
    public string previousVersionName;

    [ObservableProperty]
    public ImageSource backgroundImage;

    /// <summary>What the page's buttons do now: log in, or back up or restore the database.</summary>
    public Functionalities CurrentFunctionality { get; set; } = Functionalities.Inloggen;

    public Plugin.Maui.Biometric.IBiometricAuthentication Authenticator => Plugin.Maui.Biometric.BiometricAuthenticationService.Default;

    public bool IsUsingBiomtericAuthentication => IsVisibleFaceID;
    #endregion IVariables

    /// <summary>
    /// Initializes the MainPageViewModel.
    /// </summary>
    public MainPageViewModel()
    {
        _Log = App.Logger.CreateLogger<MainPageViewModel>();
        // The page opens before anyone has logged on (its PIN opens the login): the PIN entry, the
        // backup box and the way back from a backup or restore to the login show from the start.
        IsVisibleBackupRestore = true;
        PinCodeEntryControlVisible = IsVisibleBackupRestore;
        IsVisibleMemberPage = IsVisibleBackupRestore;
        if (PinCodeEntryControlVisible && (Engine.GetDefaultOS == DevicePlatform.Android || Engine.GetDefaultOS == DevicePlatform.iOS || Engine.GetDefaultOS == DevicePlatform.MacCatalyst))
        {
            var biometric = Plugin.Maui.Biometric.BiometricAuthenticationService.Default;
            IsVisibleFaceID = biometric.IsBiometricHardwareAvailable;
            if (IsVisibleFaceID)
            {
                IsVisibleMemberPage = true;
            }
        }
        BackupVisible = true;
        PinCode = String.Empty;
        PreviousVersions = new ObservableCollection<SearchType>();
        PopulatePreviousVersionsDefault();
        _ = PopulatePreviousVersionsBackup();
        PreviousVersionsSelectedIndex = 0;
        PreviousVersionName = $"Versie: {Engine.GetVersion}";
#if RELEASE
        if (Engine.GetUser?.email == "gebruiker@mail.example")
        {
            NewRelic.MAUI.Api.RecordCustomEvent("Hier kan je aanwezigheid van de administratie bijhouden.",
                new Dictionary<string, object?>() { { "UserLogin", $"{Engine.GetUser?.email}" } });
        }
        else
        {
            NewRelic.MAUI.Api.RecordCustomEvent($"Administratie is zojuist geopend.",
                new Dictionary<string, object?>() { { "UserLogin", $"{Engine.GetUser?.email}" } });
        }
#endif
    }

    /// <summary>The backup and restore buttons give way to the list of previous versions.</summary>
    partial void OnPreviousVersionRestoreChanged(bool value) => BackupVisible = !value;

    /// <summary>
    /// Populates the PreviousVersions collection with default items.
    /// </summary>
    private void PopulatePreviousVersionsDefault()
    {
        PreviousVersions.Clear();
        PreviousVersions.Add(new SearchType() { ID = 0, Name = "Niets geselecteerd" });
    }

    /// <summary>
    /// Populates the PreviousVersions collection with backup items read from the Backup directory.
    /// </summary>
    internal async Task PopulatePreviousVersionsBackup()
    {
        try
        {
            PopulatePreviousVersionsDefault();

            string path = Path.Combine(Engine.GetBrivevioPath, "Backup");
            if (!Directory.Exists(path))
            {
                return;
            }

            foreach (string backupPath in Directory.EnumerateFiles(path, "*.zip"))
            {
                // BackupCreate names a version by its time alone (yyyyMMddHHmmssfff.zip).
                string date = Path.GetFileName(backupPath).Replace(".zip", "");
                if (date.Length != 17)
                {
                    continue;
                }
                DateTime dateParsed = DateTime.ParseExact(date, "yyyyMMddHHmmssfff", null);
                PreviousVersions.Add(new SearchType() { ID = PreviousVersions.Count, ExtraInformation = backupPath, Name = dateParsed.ToString("yyyy-MM-dd HH:mm") });
            }
            return;
        }
        catch (Exception ex)
        {
            if (_Log.IsEnabled(LogLevel.Error))
            {
                _Log.LogError(ex, "");
            }
            return;
        }
    }
    #region Events
    #region Button and CheckBox event handlers
    public async void Exit()
    {
        await UserInterface.DisplayError("Afsluiten van de BRIVEVIO Basisadministratie.", [], async (Msg) => { await MainWindowViewModel.ShowToast(Msg); });
        UserInterface.CloseDeviceWithNotification(false);
        UserInterface.ClosingDevice = true;
    }

    public void ShareLink()
    {
        UserInterface.ShareOrConfigureLink();
    }

    public void ShareQrCode()
    {
        UserInterface.PageStack.Push(new Pages.QrCodePage());
    }

    /// <summary>
    /// Logging in with the PIN opens the login of the areas. The PIN must be the one stored in a
    /// user's settings (at first install the system administrator's password); another PIN, or no
    /// database to check it against, leaves the page as it is.
    /// </summary>
    public async void AttemptLogin()
    {
        List<Database.Models.UserSettings> users = App.Engine.Database is { } database ? await database.GetAllUserSettingsAsync() : [];
        if (!users.Any(u => u.PinCode == PinCode))
            return;

        PinCode = string.Empty;
        UserInterface.PageStack.Push(new Views.LoginPage());
        UserInterface.DispatchPageStack(true);
    }

    public async void AttemptBackupAndResore()
    {
        if (CurrentFunctionality == Functionalities.BackupDatabase)
            await BackupCreate();
        else if (CurrentFunctionality == Functionalities.RestoreDatabase)
            await BackupRestore();
    }

    public async Task BackupCreate()
    {
        try
        {
            if (IsVisibleBackupRestore)
            {
                IsVisibleBackupRestore = false;

                string pathProgramData = Engine.GetBrivevioPath;
                string pathBackup = Path.Combine(Engine.GetBrivevioPath, "Backup");
                if (!Directory.Exists(pathBackup))
                {
                    Directory.CreateDirectory(pathBackup);
                }

                int dayPerWeek = (int)DayOfWeek.Tuesday + 1;
                for (int i = 0; i < dayPerWeek; i++)
                {
                    if (Directory.EnumerateFiles(pathBackup, "*.zip").Count() < dayPerWeek * Engine.GetSettings.backupKeep)
                    {
                        break;
                    }
                    DateTime newestZipDate = DateTime.Now;
                    string? newestZip = null;
                    foreach (string backupFile in Directory.EnumerateFiles(pathBackup, "*.zip"))
                    {
                        // Named as below: yyyyMMddHHmmssfff.zip.
                        string date = Path.GetFileName(backupFile).Replace(".zip", "");
                        if (date.Length != 17)
                        {
                            continue;
                        }
                        _ = DateTime.TryParseExact(date, "yyyyMMddHHmmssfff", null, System.Globalization.DateTimeStyles.None, out DateTime dateParsed);
                        if (dateParsed < newestZipDate)
                        {
                            newestZipDate = dateParsed;
                            newestZip = backupFile;
                        }
                    }
                    if (newestZip is null)
                    {
                        continue;
                    }
                    File.Delete(newestZip);
                }
                string file = $"{Guid.NewGuid()}";
                string platformFolder = Engine.GetPlatform switch
                {
                    "macos" => "Mac OS X",
                    "ios" => "iOS",
                    "android" => "Android",
                    "windows" => "Windows (MAUI)",
                    _ => $"{Engine.GetPlatform}"
                };

                LaptopCommunication lc = new LaptopCommunication();
                bool connectionAvailable = await lc.Connect(false, true, "backup");
                await UserInterface.DisplayInformation("Maak back-up", new List<string>() {
                    $"Er wordt een back-up gemaakt."},
                        async (Msg) => { await MainWindowViewModel.ShowToast(Msg); });
                try
                {
                    string backupDate = DateTime.Now.ToString("yyyyMMddHHmmssfff");
                    string pathZip = Path.Combine(pathProgramData, "Backup", $"{backupDate}.zip");
                    UserInterface.LogMessage(LogLevel.Information, $"{nameof(pathBackup)}: {pathZip}");
                    using (ZipArchive archiveBackup = ZipFile.Open(pathZip, ZipArchiveMode.Create))
                    {
                        if (Directory.Exists(Path.Combine(pathProgramData, "Files")))
                        {
                            foreach (string path in Directory.EnumerateFiles(Path.Combine(pathProgramData, "Files"), "*", SearchOption.AllDirectories))
                            {
                                string name = path.Replace(Path.Combine(pathProgramData, "Files"), "");
                                archiveBackup.CreateEntryFromFile(path, $"Files{name}");
                            }
                        }

                        File.WriteAllText(Path.Combine(Engine.GetBrivevioPath, $@"{Engine.GetPlatform}.cfg"), Engine.GetSettings.Serialize());
                        foreach (string path in Directory.EnumerateFiles(Engine.GetBrivevioPath, "*.cfg"))
                        {
                            string name = path.Replace(Engine.GetBrivevioPath, "");
                            archiveBackup.CreateEntryFromFile(path, $"Configuration{name}");
                        }

                        bool http = false;
                        string? server = null;
                        string path1 = UserInterface.GetConfigFolder;
                        string file1 = Path.Combine(path1, "network.cfg");
                        if (File.Exists(file1))
                        {
                            string[] option = File.ReadAllLines(file1);
                            string? directory = option.Where(f => f.Contains(@$"{platformFolder}=")).FirstOrDefault()?.Split('=')[1];

                            UserInterface.LogMessage(LogLevel.Information, $"{nameof(directory)}: {directory}");
                            if (directory is not null && directory.StartsWith("http"))
                            {
                                http = true;
                            }
                            else
                            {
                                server = directory;
                            }
                        }

                        string syncSettingsPath = Path.Combine(UserInterface.GetConfigFolder, Engine.GetPlatform, "sync.cfg");
                        if (Directory.Exists(pathProgramData) && ((http || Engine.GetPlatform == "macos") || (server is not null
                                                                             && Directory.Exists(server) && File.Exists(syncSettingsPath))))
                        {
                            await UserInterface.DisplayInformation("Maak back-up", new List<string>() {
                                    $"Er wordt een back-up gemaakt.",
                                    "Bestanden naar server kopiëren"}, async (Msg) => { await MainWindowViewModel.ShowToast(Msg); });

                            Dictionary<string, SyncSettings> syncSettings;
                            string syncSettingsContent = File.Exists(syncSettingsPath) ? File.ReadAllText(syncSettingsPath) : string.Empty;
                            if (syncSettingsContent is null || syncSettingsContent.Length == 0)
                            {
                                syncSettings = new Dictionary<string, SyncSettings>();
                            }
                            else
                            {
                                var converted = Engine.Deserialize<SyncSettings[]>(syncSettingsContent) ?? Array.Empty<SyncSettings>();
                                syncSettings = converted.ToDictionary(d => d.ID, d => d);
                            }

                            string path2 = Directory.EnumerateDirectories(path1).FirstOrDefault(r => r.EndsWith(Engine.GetPlatform));
                            if (syncSettings.ContainsKey("Settings") && syncSettings["Settings"].Backup)
                            {
                                string configDestinationFolder = "Configuration";
                                UserInterface.LogMessage(LogLevel.Information, $"Zip-configuration: {configDestinationFolder}");

                                foreach (string path in Directory.EnumerateFiles(path2, "*.cfg"))
                                {
                                    string name = path.Replace($@"{path2}{Path.DirectorySeparatorChar}", "");
                                    archiveBackup.CreateEntryFromFile(path, $"{configDestinationFolder}/{name}");
                                }
                            }

                            if (syncSettings.ContainsKey("ProjectLijsten") && syncSettings["ProjectLijsten"].Backup)
                            {
                                string projectListsDestinationFolder = "ProjectLists";
                                UserInterface.LogMessage(LogLevel.Information, $"Zip-projectlists: {projectListsDestinationFolder}");

                                string pathProgram = Path.Combine(Engine.GetProgramFolder, "Data");
                                if (Directory.Exists(pathProgram))
                                {
                                    foreach (string path in Directory.EnumerateFiles(pathProgram))
                                    {
                                        string name = path.Replace($@"{pathProgram}{Path.DirectorySeparatorChar}", "");
                                        archiveBackup.CreateEntryFromFile(path, $"{projectListsDestinationFolder}/{name}");
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    await UserInterface.DisplayError("Maak back-up", new List<string>() {
                    $"Het maken van de back-up is mislukt.",
                    "",
                    ex.Message}, async (Msg) => { await MainWindowViewModel.ShowToast(Msg); });
                }
                IsVisibleBackupRestore = true;
            }
        }
        catch (Exception ex)
        {
            await UserInterface.DisplayError("Maak back-up", new List<string>() {
                    $"Het maken van de back-up is mislukt.",
                    "",
                    ex.Message}, async (Msg) => { await MainWindowViewModel.ShowToast(Msg); });
            _Log.LogError(ex, "");
            IsVisibleBackupRestore = true;
        }
    }

    public async Task BackupRestore()
    {
        try
        {
            if (IsVisibleBackupRestore && PreviousVersionsSelectedIndex > 0)
            {
                SearchType sel = PreviousVersions.Where(f => f.ID == PreviousVersionsSelectedIndex).First();
                if (!File.Exists(sel.ExtraInformation))
                {
                    await UserInterface.DisplayError("Herstel van back-up", [
                        "", $"De back-up kon niet worden teruggezet."
                        ], async (Msg) => { await MainWindowViewModel.ShowToast(Msg); });
                    return;
                }

                IsVisibleBackupRestore = false;
                bool connectionAvailable = await UserInterface.ShowCommunicationPopup(true, true, "backup");

                if (connectionAvailable)
                {
                    string pathBackup = Path.Combine(Engine.GetBrivevioPath, "Backup");

                    string pathTemp = Path.Combine(Engine.GetBrivevioPath, "Temp");
                    if (!Directory.Exists(pathTemp))
                    {
                        Directory.CreateDirectory(pathTemp);
                    }
                    foreach (string file in Directory.EnumerateFiles(pathTemp))
                    {
                        File.Delete(file);
                    }
                    ZipFile.ExtractToDirectory(sel.ExtraInformation, pathTemp, true);

                    if (Directory.Exists(Path.Combine(Engine.GetBrivevioPath, "Files")))
                    {
                        Directory.Move(Path.Combine(Engine.GetBrivevioPath, "Files"), Path.Combine(pathTemp, $"Files-{Guid.NewGuid()}"));
                    }
                    if (Directory.Exists(Path.Combine(pathTemp, "Files")))
                    {
                        Directory.Move(Path.Combine(pathTemp, "Files"), Path.Combine(Engine.GetBrivevioPath, "Files"));
                    }

                    if (Directory.Exists(Path.Combine(pathTemp, "Configuration")))
                    {
                        foreach (string file in Directory.EnumerateFiles(Path.Combine(pathTemp, "Configuration"), "*.cfg"))
                        {
                            string name = file.Replace(Path.Combine(pathTemp, "Configuration"), "").TrimStart(Path.DirectorySeparatorChar);
                            File.Copy(file, Path.Combine(Engine.GetBrivevioPath, name), true);
                        }
                    }

                    if (Directory.Exists(Path.Combine(pathTemp, "Configuration")))
                    {
                        foreach (string file in Directory.EnumerateFiles(Path.Combine(pathTemp, "Configuration"), "*.cfg"))
                        {
                            string name = file.Replace(Path.Combine(pathTemp, "Configuration"), "").TrimStart(Path.DirectorySeparatorChar);
                            File.Copy(file, Path.Combine(Engine.GetBrivevioPath, "Files", name), true);
                        }
                    }

                    if (Directory.Exists(Path.Combine(pathTemp, "ProjectLists")))
                    {
                        foreach (string file in Directory.EnumerateFiles(Path.Combine(pathTemp, "ProjectLists"), "*"))
                        {
                            string name = file.Replace(Path.Combine(pathTemp, "ProjectLists"), "").TrimStart(Path.DirectorySeparatorChar);
                            File.Copy(file, Path.Combine(Engine.GetProgramFolder, "Data", name), true);
                        }
                    }

                    IsVisibleBackupRestore = true;
                    await UserInterface.DisplayInformation("Herstel van back-up", ["", $"De back-up is succesvol teruggezet uit {Path.GetFileName(sel.ExtraInformation)}."], async (Msg) => { await MainWindowViewModel.ShowToast(Msg); });
                    UserInterface.DispatchPageStack(false);
                    return;
                }
            }
            await UserInterface.DisplayError("Herstel van back-up", [
                "", $"De back-up kon niet worden teruggezet.", $"Controleer of je de back-up kunt bereiken."
                ], async (Msg) => { await MainWindowViewModel.ShowToast(Msg); });
            IsVisibleBackupRestore = true;
        }
        catch (Exception ex)
        {
            await UserInterface.DisplayError("Herstel van back-up", new List<string>() {
                    $"Het herstellen van de back-up is mislukt.",
                    "",
                    ex.Message}, async (Msg) => { await MainWindowViewModel.ShowToast(Msg); });
            _Log.LogError(ex, "");
            IsVisibleBackupRestore = true;
        }
    }
    #endregion Button and CheckBox event handlers
    #endregion Events
}

public enum Functionalities
{
    Inloggen,
    BackupDatabase,
    RestoreDatabase
}
