using System.Globalization;
using Azure;
using Azure.AI.Vision.ImageAnalysis;
using Microsoft.Extensions.Logging;
using PrinoVex.Controls;
using PrinoVex.Database.Models;
using PrinoVex.Helpers;
using PrinoVex.Models;
using PrinoVex.TrainingRegister.Controls;
using PrinoVex.ViewModels;

namespace PrinoVex.Views;

// The introducee enrolment's constructor, the member rules it applies to the member who brings the
// guest (moved from pieces 27 and 28), and the members its code calls that no file declares.
public partial class EnrollMemberIntroduceePage
{
    private readonly CancellationTokenSource _CtsMembersList = new();
    private CardMatchModel? _LastCardMatch;

    public EnrollMemberIntroduceePage()
    {
        InitializeComponent();

        _Log = App.Logger.CreateLogger<EnrollMemberIntroduceePage>();
        _PageViewModel = new IDScanPageViewModel { GridGetGuestDetailsIsVisible = false, RegisterMemberCtrlIsVisible = true };
        BindingContext = _PageViewModel;
        _IdentityDataModel = new IdentityDataModel();
        _countryCode = RegionInfo.CurrentRegion.ThreeLetterISORegionName;
        vision = new ImageAnalysisClient(new Uri("https://vision-service.example/"), new AzureKeyCredential("<AZURE_VISION_KEY>"));
        _Cts = new CancellationTokenSource();
        _CtsQwerty = new CancellationTokenSource();

        // The ID photo is read half a second after it was asked for (HideGridStatusMessage).
        _TriggerOnDelayCompleted = new TriggerOnDelayCompleted();
        _CaptureImageCompleted = new TriggerOnDelayCompleted();
        _CaptureImageCompleted.DelayCompleted += (_, _) => MainThread.BeginInvokeOnMainThread(CaptureIdPhoto);

        // The member who brings the guest identifies with card or member number.
        RegisterMemberCtrl.OnMemberIdSubmitted += memberId => OnMembersListChanged(RegisterMemberCtrl, memberId);
    }

    /// <summary>
    /// Returns false after telling an aspirant member they may not bring a guest, so the caller
    /// should stop enrolment; any other membership value is allowed.
    /// </summary>
    private async Task<bool> IsMemberAllowedToBringIntroduceeAsync(MemberData memberData)
    {
        // Ordinal-insensitive casing is not applied, so only the exact lowercase "aspirant" is
        // refused.
        if (memberData.S_Lid.CompareTo("aspirant") == 0)
        {
            await this.DisplayAlertAsync("Schutter niet geauthoriseerd.",
                "Als aspirant lid is het niet toegestaan om een introducee mee te nemen. Neem contact op met het bestuur.",
                "Okay");
            return false;
        }

        return true;
    }

    /// <summary>
    /// Returns false, after telling the user, when the member is flagged as a guest shooter, since
    /// guests may not bring a guest; every other member passes.
    /// </summary>
    private async Task<bool> CheckMemberMayBringIntroducee(MemberData memberData)
    {
        bool isAllowed = true;
        if (memberData.IsGuestMatchShooter)
        {
            await DisplayAlertAsync("Schutter niet geauthoriseerd.", "Deze schutter is zelf een 'introducee' en mag geen introducee meenemen. Neem contact op met het bestuur.", "Okay");
            isAllowed = false;
        }
        return isAllowed;
    }

    /// <summary>The page opens asking for the member who brings the guest (the prompt goes once the member identified), with the ID-card layouts loaded.</summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        RequestGuarantorScan();
        await LoadIdCards(_countryCode);
    }

    /// <summary>
    /// The member who brings the guest: the member of that number, when the rules let them bring a
    /// guest; the guest's entry opens then.
    /// </summary>
    private async Task RetrieveInfoFromMembersListAsync(int memberId)
    {
        ShooterDataModel? shooter = await App.Engine.Database.GetMemberData(memberId, false);
        if (shooter == null)
        {
            AlertMessageCtrl.Show("Geen lid gevonden met nummer " + memberId);
            return;
        }

        MemberData member = await MemberData.Convert(shooter);
        if (!await IsMemberAllowedToBringIntroduceeAsync(member) || !await CheckMemberMayBringIntroducee(member))
            return;

        _PageViewModel.MemberData = member;
        RegisterMemberCtrl.MemberFullName = shooter.Naam;
        _PageViewModel.GridGetGuestDetailsIsVisible = true;
        _PageViewModel.IdCardSelectorCtrlIsVisible = true;
    }

    /// <summary>Saves the camera's picture of the ID and reads it (ProcessCapturedImage); the photo is kept for the record.</summary>
    private async void CaptureIdPhoto()
    {
        string path = Path.Combine(Core.Engine.GetBrivevioPath, "introducee_id.jpg");
        if (!await CameraViewCtrl.SaveSnapShot(Camera.MAUI.ImageFormat.JPEG, path))
            return;
        _PageViewModel.IdPhotoFilePath = path;
        _PageViewModel.IdPhotoImage = ImageSource.FromFile(path);
        _PageViewModel.GridIdPhotoIsVisible = true;
        await ProcessCapturedImage(path);
    }

    /// <summary>Asks for the ID photo: the status message goes and the photo is taken half a second later (CaptureIdPhoto).</summary>
    private Task CaptureAvatar()
    {
        HideGridStatusMessage();
        return Task.CompletedTask;
    }

    /// <summary>Another kind of document was chosen: the number of the one read before no longer applies.</summary>
    private void ResetIdCardDataEntries() => _PageViewModel.IdNumber = string.Empty;

    private async void OnBackClicked(object? sender, EventArgs e) => await Close();

    private void OnQwertyKeyboardEnter(QwertyKeyboardControl source, EventArgs e) => OnQwertyKeyboardToggled(source);

    /// <summary>The last ID row read and the template it matched.</summary>
    private void SaveCardMatch(CardMatchModel model)
    {
        _LastCardMatch = model;
        _Log.LogInformation("ID row {row} matched {country}", model.ExtractedId, model.Country);
    }

    /// <summary>The birth date read from the document is shown as found.</summary>
    private Task ActivateDOBSearchFeature()
    {
        MemberOverviewCtrl.DateBirthIsValid = _IdentityDataModel.Dob != DateTime.MinValue;
        UpdateMemberNameAndOverview();
        return Task.CompletedTask;
    }

    /// <summary>The names of the members whose name holds the text; null when none does.</summary>
    private async Task<string?> GetAllMembersMatchingName(string? name)
    {
        if (string.IsNullOrWhiteSpace(name))
            return null;
        List<ShooterDataModel> members = await App.Engine.Database.GetShooterData(name.Trim());
        return members.Count == 0 ? null : string.Join(", ", members.Select(m => m.Naam));
    }

    /// <summary>The names of the members whose ID document number stands in the read row; null when none.</summary>
    private async Task<string?> GetMembersMatchingName(string? idRow)
    {
        if (string.IsNullOrWhiteSpace(idRow) || idRow.Length < 9)
            return null;
        string documentNumber = idRow.Substring(0, 9);
        List<ShooterDataModel> members = (await App.Engine.Database.GetShooters()).Where(m => !string.IsNullOrEmpty(m.Nummer_ID) && m.Nummer_ID.Replace(" ", "") == documentNumber).ToList();
        return members.Count == 0 ? null : string.Join(", ", members.Select(m => m.Naam));
    }

    /// <summary>Back to the camera: the captured picture is hidden.</summary>
    private Task SwitchValidationModeToCamera()
    {
        _PageViewModel.CapturedImageIsVisible = false;
        return Task.CompletedTask;
    }

    /// <summary>The captured picture is shown in place of the camera.</summary>
    private Task SwitchValidationModeToImage()
    {
        _PageViewModel.CapturedImageIsVisible = true;
        return Task.CompletedTask;
    }

    private MemberImage GetMemberImageRowCtrl() => MemberImageCtrl;

    private MemberImage GetCurrentMemberImage() => MemberImageCtrl;

    private static string ImageToBase64(string path) => Convert.ToBase64String(File.ReadAllBytes(path));

    /// <summary>Stops the camera and leaves the page.</summary>
    public async Task Close()
    {
        await CameraViewCtrl.StopCameraAsync();
        await Navigation.PopAsync();
    }
}
