using CommunityToolkit.Mvvm.ComponentModel;

namespace PrinoVex.SYTAREX.Models;

/// <summary>
/// The SYTAREX settings page's part of the type model: the files it exchanges with the NAS share
/// (the configuration database and the three files its menu steps upload), and the type's key in
/// the database.
/// </summary>
public partial class SytarexTypeModel
{
    public const string AcdFileName = "SYTAREX.acd";
    public const string EcpFileName = "SYTAREX.ecp";
    public const string ExeFileName = "SYTAREX.exe";
    public const string SytarexFileName = "SYTAREX.db3";

    [ObservableProperty]
    public partial int RowID { get; set; }
}
