using Newtonsoft.Json;
using PrinoVex.Core;

namespace PrinoVex.Models;

/// <summary>
/// The settings a backup keeps with it: how many backups per day are kept. Stored as
/// Documents/Brivevio/backup.cfg; the default keeps one.
/// </summary>
public class BackupSettings
{
    public int backupKeep { get; set; } = 1;

    public string Serialize() => JsonConvert.SerializeObject(this);

    public static BackupSettings Load()
    {
        string file = Path.Combine(Engine.GetBrivevioPath, "backup.cfg");
        return File.Exists(file) ? JsonConvert.DeserializeObject<BackupSettings>(File.ReadAllText(file)) ?? new() : new();
    }
}
