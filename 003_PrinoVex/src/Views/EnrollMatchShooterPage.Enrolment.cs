using PrinoVex.ViewModels;

namespace PrinoVex.Views;

// Members of the match shooter enrolment that its pieces call and no file declares.
public partial class EnrollMatchShooterPage
{
    /// <summary>Raised with the KNSA number once a guest match shooter is enrolled (CompleteEnrollment).</summary>
    public event MatchShooterAdded? OnMatchShooterAdded;

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await StartCamera();
    }

    /// <summary>Asks for the ID photo (CaptureImage; the camera's picture is saved half a second later).</summary>
    private void OnTakePhotoClicked(object? sender, EventArgs e) => CaptureImage();

    /// <summary>The checks the page holds for a complete entry: name, ID type and number, city of residence and KNSA number.</summary>
    private bool ValidEntry()
    {
        return !string.IsNullOrWhiteSpace(_PageViewModel.GuestName) && HasIdType() && HasIdNumber() && !IsCityOfResidenceMissing() && IsKnsaNumberComplete();
    }

    /// <summary>The photo of the ID the camera saved: shown, kept for the record and the register button updated.</summary>
    private Task ProcessMedia(string path)
    {
        _PageViewModel.IdPhotoFilePath = path;
        _PageViewModel.IdPhotoImage = ImageSource.FromFile(path);
        _PageViewModel.GridIdPhotoIsVisible = true;
        UpdateRegisterButtonVisibility();
        return Task.CompletedTask;
    }

    /// <summary>Empties the entry for the next shooter.</summary>
    private void ResetState()
    {
        _PageViewModel.GuestName = string.Empty;
        _PageViewModel.CityOfResidence = string.Empty;
        _PageViewModel.IdNumber = string.Empty;
        _PageViewModel.KnsaNumber = 0;
        _PageViewModel.IdPhotoFilePath = string.Empty;
        _PageViewModel.GridIdPhotoIsVisible = false;
        UpdateRegisterButtonVisibility();
    }
}
