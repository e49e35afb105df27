using Newtonsoft.Json;

namespace PrinoVex.Database.Models;

/// <summary>
/// Holds two flags: whether a record was found, and whether it is newer.
/// </summary>
public class IsNewerRecordResponse
{
    private bool _isNewerRecord;
    private bool _recordFound;

    public bool RecordExists
    {
        get => _recordFound;
        set => _recordFound = value;
    }

    public bool IsNewerRecord
    {
        get => _isNewerRecord;
        set => _isNewerRecord = value;
    }

    /// <summary>
    /// The key of the local copy, when there is one.
    /// </summary>
    public int LocalID { get; set; }

    /// <summary>
    /// The local wallet, when a received wallet is older than it (SaveWallet returns it).
    /// </summary>
    public Wallet Wallet { get; set; }

    public bool IsNewer => IsNewerRecord;
    public bool IsNewRecord => !RecordExists;

    /// <summary>
    /// The answer when the local copy is the newer one, so the received record is not stored.
    /// </summary>
    public sealed class Older : IsNewerRecordResponse
    {
        public Older()
        {
            RecordExists = true;
        }
    }
}
