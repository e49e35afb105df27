using Microsoft.Maui.Storage;

namespace PrinoVex.Core;

/// <summary>
/// The file types the weapons management offers when a weapon photo is picked
/// (GunCage/Controls/WeaponsManagementControl.xaml.cs).
/// </summary>
partial class Engine
{
    public static FilePickerFileType MediaFileTypes => FilePickerFileType.Images;
}
