using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using PrinoVex.Database.Models;
using PrinoVex.Models;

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

    // The introducee enrolment's reading of the ID document (EnrollMemberIntroduceePage).

    /// <summary>The ID card templates the read rows are matched against.</summary>
    public ObservableCollection<IdCardDataModel> ResultDataList { get; } = new();

    /// <summary>The template the read rows matched.</summary>
    public IdCardDataModel? IdCardDataModel { get; set; }

    [ObservableProperty] private string iDNummerLookupVal = string.Empty;
    [ObservableProperty] private string nationalityTextLookupVal = string.Empty;
    [ObservableProperty] private string countryTextLookupVal = string.Empty;
    [ObservableProperty] private string iD_CityOfResidence = string.Empty;
    [ObservableProperty] private int imageSliderPosition;
    [ObservableProperty] private ImageSource? photoCapturedImageSource;
    [ObservableProperty] private string photoCaptureImageSource = string.Empty;
    [ObservableProperty] private string photoCaptureText = string.Empty;
    [ObservableProperty] private ImageSource? photoCaptureImage;
    [ObservableProperty] private ImageSource? idCardCroppedImageSource;
    [ObservableProperty] private bool cameraTypeIsNonJav;
    [ObservableProperty] private string jsonExtractLayoutFileName = string.Empty;
    [ObservableProperty] private string cameraImageName14 = string.Empty;
    [ObservableProperty] private string cameraImageCroppedStreamName14 = string.Empty;
    [ObservableProperty] private string cameraImageName16 = string.Empty;
    [ObservableProperty] private string cameraImageCroppedStreamName16 = string.Empty;
    [ObservableProperty] private string idFrontPageFilePath = string.Empty;
    [ObservableProperty] private string idRearPageFilePath = string.Empty;

    public Stream? IdCardCroppedImageStream { get; set; }

    /// <summary>The details shown of an identity card read without template; null when none is shown.</summary>
    public IdDetails? NRICDetailsData { get; set; }

    public class IdDetails
    {
        public Label Content { get; } = new();
    }

    /// <summary>The members whose name holds the entered first names and surname, listed in the view; an empty list when nobody matches.</summary>
    public async Task ActivateListWithMatchingInBrivevioAdministratieAsync(CollectionView listView, CancellationToken token)
    {
        List<ShooterDataModel> members = string.IsNullOrWhiteSpace(Surname) ? [] : await App.Engine.Database.GetShooterData(Surname.Trim());
        token.ThrowIfCancellationRequested();
        listView.ItemsSource = members.Where(m => string.IsNullOrWhiteSpace(FirstName) || (m.Voornamen ?? string.Empty).Contains(FirstName.Trim(), StringComparison.OrdinalIgnoreCase)).Select(m => m.Naam).ToList();
    }
}
