using CommunityToolkit.Mvvm.ComponentModel;

namespace PrinoVex.ViewModels;

// What the enrolment pages read from the view model under other names, and the photo path they keep.
public partial class IDScanPageViewModel
{
    /// <summary>The file the ID photo was saved to.</summary>
    [ObservableProperty]
    private string idPhotoFilePath;

    /// <summary>The document number under the name the ID scan code uses (the copy in Models/IDScanPage raises ID_Number for it).</summary>
    public string ID_Number { get => IdNumber; set => IdNumber = value; }

    /// <summary>A guest match shooter's entry is the member entry with a KNSA number (IsMemberDataValid).</summary>
    public bool IsMatchShooterDataValid() => IsMemberDataValid();
}
