using PrinoVex.Controls;
using PrinoVex.Database.Models;
using PrinoVex.Helpers;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using System;
using System.IO;
using System.Threading.Tasks;

namespace PrinoVex.Views;

/// <summary>
/// Code Behind for the EnrollMatch Shooter Page.
/// </summary>
public partial class EnrollMatchShooterPage : ContentPage
{
    #region Invalid KNSA Number

    /// <summary>
    /// Tells the user that the scanned KNSA number is not valid and flushes
    /// the barcode reader data afterwards.
    /// </summary>
    /// <param name="source">The barcode reader that read the KNSA number.</param>
    private async void OnInvalidKnsaNumberRead(BarcodeReaderControl source)
    {
        // The alert is awaited, so the scanned data is only cleared after the user closes it.
        await DisplayAlertAsync("KNSA nummer opgeldig",
                                "U dient een geldig KNSA pasje te hebben en deze te scannen bij de barcode reader. Als u geen KNSA pas heeft, meld u zich dan bij het bestuur of de beheerder.",
                                "Okay");

        // This is our version of flushing the barcode reader data. We reset
        // the barcode reader.
        source.BarcodeData = string.Empty;
    }
    #endregion Invalid KNSA Number

    #region Close

    /// <summary>
    /// Stops the camera and leaves this page.
    /// </summary>
    public async Task Close()
    {
        // Stop the camera.
        await CameraViewCtrl.StopCameraAsync();
        // The camera is stopped before the page is popped, so it is no longer running once the
        // page is gone.
        await Navigation.PopAsync();
    }
    #endregion Close

    #region Event Handlers

    /// <summary>
    /// Call back method that executes when the ok button is clicked. When the entry is valid,
    /// a new guest match shooter is saved.
    /// </summary>
    /// <param name="sender">An Object type instance.</param>
    /// <param name="eventArgs">An EventArgs type instance.</param>
    private async void OnOkButtonClick(object? sender, EventArgs eventArgs)
    {
        // Nothing is saved when the entry is invalid, and no message is shown here.
        if (ValidEntry())
        {
            // The ID photo file is read fully into memory before the record is built; if the path
            // is empty or the file is missing, File.ReadAllBytes throws and nothing is saved.
            using (MemoryStream stream = new MemoryStream(File.ReadAllBytes(_PageViewModel.IdPhotoFilePath)))
            {
                // Instantiate a new shooter database record.
                ShooterDataModel? shooter = new ShooterDataModel()
                {
                    RowGuid = Guid.NewGuid(),
                    Lid_NR = Convert.ToInt32(_PageViewModel.KnsaNumber),
                    IsGuestMatchShooter = true,
                    Adres = string.Empty,
                    Afbeelding = ConversionHelper.ConvertStreamToBase64String(stream),
                    Datum_van_afgifte = string.Empty,
                    Gem_v_Afgifte = string.Empty,
                    Hoofdlid_KNSA_bij = string.Empty,
                    KNSA_NR = _PageViewModel.KnsaNumber
                };
                // The enrolment date is stored as text in day-month-year form, e.g. 07-03-2025.
                shooter.Datum_inschrijven = DateTime.Now.ToString("dd-MM-yyyy");
                shooter.Eigen_Wapen = false;
                shooter.E_Mail = "guest@shootingclub.example";
                // The birth date is set to the current moment, not to an entered date.
                shooter.Geb_Dat = DateTime.Now;
                shooter.Geb_PL = string.Empty;
                shooter.IsDeleted = false;
                shooter.Geslacht = string.Empty;
                shooter.Mobiel = string.Empty;
                shooter.Naam = _PageViewModel.GuestName;
                shooter.Nummer_ID = _PageViewModel.IdNumber;
                shooter.Opmerking = string.Empty;
                shooter.Paspoort_ID_kaart_Rijbewijs = _PageViewModel.IdTypeString;
                shooter.PC = string.Empty;
                shooter.Roepnaam = string.Empty;
                shooter.Tel_Prive = string.Empty;
                shooter.Tussenvoegsel = string.Empty;
                shooter.Verlof_NR = string.Empty;
                shooter.VL = _PageViewModel.Initials;
                shooter.Voornamen = _PageViewModel.FirstName;
                shooter.Woonplaats = _PageViewModel.CityOfResidence;

                // The second argument is passed as false for every guest record.
                await App.Engine.Database.SaveMember(shooter, false);
            }
        }

        // Runs whether or not the entry was valid or the save happened, so the page state is reset
        // after every OK click; it is queued on the main thread because the await above may resume
        // elsewhere.
        MainThread.BeginInvokeOnMainThread(ResetState);
    }

    /// <summary>
    /// Raised when the user clicks on this button to cancel the entry.
    /// </summary>
    /// <param name="sender">An Object type instance.</param>
    /// <param name="eventArgs">An EventArgs type instance.</param>
    private async void OnCancelButtonClick(object? sender, EventArgs eventArgs)
    {
        // Any exception from stopping the camera or navigating surfaces in this async void
        // handler.
        await Close();
    }
    #endregion Event Handlers
}
