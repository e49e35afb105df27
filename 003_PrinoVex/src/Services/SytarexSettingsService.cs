using System.Net;
using FluentFTP;
using PrinoVex.Core;
using PrinoVex.Database.Models;
using PrinoVex.Models;
using PrinoVex.Printers.Models;
using PrinoVex.SYTAREX.Models;
using SMBLibrary;
using SMBLibrary.Client;
using SQLite;

namespace PrinoVex.Services;

/// <summary>
/// The SYTAREX configuration the settings page exchanges with the NAS: a SQLite file
/// (<see cref="SytarexTypeModel.SytarexFileName"/>) in the data folder that holds the SYTAREX types.
/// SaveSYTAREXTypes writes the database's types into it, GetConfigurationFile fetches the copy in
/// the SYTAREX folder of the file server (the FTP settings), UsageSytarexConfigurationFile takes
/// its types into the database.
/// </summary>
internal static class SytarexSettingsService
{
    /// <summary>
    /// The address of the file server the configuration was last fetched from.
    /// </summary>
    public static string IpAddress { get; private set; } = string.Empty;

    internal static string LocalFilePath => Path.Combine(Engine.GetBrivevioPath, SytarexTypeModel.SytarexFileName);

    /// <summary>
    /// The log-in of the file server, from the FTP settings.
    /// </summary>
    public static Task GetUserNamePassWord(out string userName, out string password)
    {
        FtpSettings settings = new();
        Task.Run(settings.IsValidForSYTAREX).Wait();
        userName = settings.Username ?? string.Empty;
        password = settings.Password ?? string.Empty;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Writes the database's SYTAREX types into the configuration file; false when the database
    /// or the file can't be read or written.
    /// </summary>
    public static async Task<bool> SaveSYTAREXTypes()
    {
        try
        {
            List<SytarexTypes> sytarexTypes = await App.Engine.Database.GetSytarexTypes();
            using SqliteService db = SqliteService.GetDb();
            db.Save(sytarexTypes);
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Fetches the configuration file from the SYTAREX folder of the file server into the data
    /// folder.
    /// </summary>
    public static async Task<bool> GetConfigurationFile()
    {
        FtpSettings settings = new();
        if (!await settings.IsValidForSYTAREX())
            return false;

        IpAddress = settings.FtpServer!;
        return await SynCallFtpService.Instance.DownloadFile(LocalFilePath, settings.FtpSytarexLocation + SytarexTypeModel.SytarexFileName);
    }

    /// <summary>
    /// True when the configuration file holds the SYTAREX type with this key, whose calibres the
    /// lists then show.
    /// </summary>
    public static Task<bool> GetSytarexCalibers(int sytarexTypeID, SytarexStoreView sytarexStoreView)
    {
        using SqliteService db = SqliteService.GetDb();
        return Task.FromResult(db.GetSytarexTypes().Any(t => t.ID == sytarexTypeID));
    }

    /// <summary>
    /// Takes the configuration file's SYTAREX types into the database.
    /// </summary>
    public static async Task<bool> UsageSytarexConfigurationFile()
    {
        try
        {
            List<SytarexTypes> sytarexTypes;
            using (SqliteService db = SqliteService.GetDb())
                sytarexTypes = db.GetSytarexTypes();

            foreach (SytarexTypes sytarexType in sytarexTypes)
                await App.Engine.Database.SaveSytarexTypes(sytarexType, false);

            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }
}

/// <summary>
/// The SYTAREX configuration file, opened as a SQLite database.
/// </summary>
internal sealed class SqliteService : IDisposable
{
    readonly SQLiteConnection _Connection;

    SqliteService(string path)
    {
        _Connection = new SQLiteConnection(path);
        _Connection.CreateTable<SytarexTypes>();
        _Connection.CreateTable<SytarexCards>();
    }

    public static SqliteService GetDb() => new(SytarexSettingsService.LocalFilePath);

    public List<SytarexTypes> GetSytarexTypes() => _Connection.Table<SytarexTypes>().ToList();

    public void Save(IEnumerable<SytarexTypes> sytarexTypes)
    {
        foreach (SytarexTypes sytarexType in sytarexTypes)
            _Connection.InsertOrReplace(sytarexType);
    }

    /// <summary>
    /// The latest change of a SYTAREX type in the file.
    /// </summary>
    public DateTime GetTimeOfLastChange() =>
        _Connection.Table<SytarexTypes>().OrderByDescending(t => t.LastChangeDate).FirstOrDefault()?.LastChangeDate ?? DateTime.MinValue;

    /// <summary>
    /// The row of this table with this RowGuid, or null.
    /// </summary>
    public object? GetRecordFromGuid(Type table, Guid rowGuid)
    {
        TableMapping mapping = _Connection.GetMapping(table);
        return _Connection.Query(mapping, $"SELECT * FROM \"{mapping.TableName}\" WHERE RowGuid = ?", rowGuid).FirstOrDefault();
    }

    public void CloseDb() => _Connection.Close();

    public void Dispose() => _Connection.Dispose();
}

/// <summary>
/// Files to and from the file server of the FTP settings.
/// </summary>
internal sealed class SynCallFtpService
{
    public static SynCallFtpService Instance { get; } = new();

    public Task<bool> UploadFile(string localFilePath, string remoteFilePath) =>
        Transfer(async client => await client.UploadFile(localFilePath, remoteFilePath, FtpRemoteExists.Overwrite) == FtpStatus.Success);

    public Task<bool> DownloadFile(string localFilePath, string remoteFilePath) =>
        Transfer(async client => await client.DownloadFile(localFilePath, remoteFilePath) == FtpStatus.Success);

    static async Task<bool> Transfer(Func<AsyncFtpClient, Task<bool>> transfer)
    {
        FtpSettings settings = new();
        if (!await settings.IsValidForSYTAREX())
            return false;
        try
        {
            using AsyncFtpClient client = new(settings.FtpServer, settings.Username, settings.Password);
            await client.AutoConnect();
            return await transfer(client);
        }
        catch (Exception)
        {
            return false;
        }
    }
}

/// <summary>
/// The NAS share, reached over SMB.
/// </summary>
internal static class SmbShareController
{
    internal static class Windows
    {
        /// <summary>
        /// Logs in on the NAS and opens the share (the last part of the share path); true when
        /// both succeed.
        /// </summary>
        public static bool OpenNetworkShare(IPAddress nasIpAddress, string userName, string password, string sharePath)
        {
            SMB2Client client = new();
            if (!client.Connect(nasIpAddress, SMBTransportType.DirectTCPTransport))
                return false;
            try
            {
                if (client.Login(string.Empty, userName, password) != NTStatus.STATUS_SUCCESS)
                    return false;
                string shareName = sharePath.TrimEnd('\\', '/').Split('\\', '/').Last();
                ISMBFileStore share = client.TreeConnect(shareName, out NTStatus status);
                share?.Disconnect();
                client.Logoff();
                return status == NTStatus.STATUS_SUCCESS;
            }
            finally
            {
                client.Disconnect();
            }
        }
    }
}

internal enum PreferenceSetting
{
    SettingsFileNameChanged
}

/// <summary>
/// Values kept in the device's preferences, under the setting's name.
/// </summary>
internal sealed class PreferencesService
{
    public static PreferencesService Instance { get; } = new();

    public Task<T> GetSetting<T>(PreferenceSetting setting) => Task.FromResult(Preferences.Default.Get(setting.ToString(), default(T)!));
}

/// <summary>
/// The shooting data sheet: the token and serial number of the sheet being printed, and the
/// SYTAREX type recorded for each sheet.
/// </summary>
internal static class ShootingData
{
    public static string Tkn { get; set; } = string.Empty;
    public static string Ser { get; set; } = string.Empty;
    public static Dictionary<(string, string), int> SytarexTypeOfSheet { get; } = new();
}

/// <summary>
/// Prints the shooting data sheet of a member for a SYTAREX type on the label printer.
/// </summary>
internal sealed class BarcodeService : IDisposable
{
    public bool PrintShootingData(MemberData memberData, SytarexTypeModel sytarexType) =>
        App.Engine.PrintLabel(new PrintLabelData { MemberData = memberData, SytarexType = sytarexType });

    public void Dispose() { }
}
