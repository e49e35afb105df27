namespace PrinoVex.Models;

/// <summary>
/// One entry of a platform's sync.cfg: which part (ID) is copied with a backup.
/// </summary>
public class SyncSettings
{
    public string ID { get; set; } = string.Empty;
    public bool Backup { get; set; }
}
