using PrinoVex.Helper;
using Newtonsoft.Json;

namespace PrinoVex.Database.Models;

/// <summary>
/// Holds two flags: whether a record was found, and whether it is newer.
/// </summary>
public class IsNewerRecordResponse
{
    private bool _isNewerRecord;
    private bool _recordFound;
}
