namespace PrinoVex.Models;

public partial class Settings
{
    /// <summary>RowGuid of the setting that holds the RFID tag of the member who last asked for a weapon.</summary>
    public const string SettingLastWeaponRequestUserRFIDTag = "5d0f1c7a-3b2e-4c8d-9a61-7e4b2f0c1a01";

    /// <summary>RowGuid of the setting that holds the time of the last weapon request.</summary>
    public const string SettingLastWeaponRequestTime = "5d0f1c7a-3b2e-4c8d-9a61-7e4b2f0c1a02";
}
