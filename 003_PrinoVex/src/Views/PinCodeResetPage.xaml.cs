/*
 * Checks a pin-code reset code typed by the user and, if it decrypts, opens the pin-code editor.
 * The view model created in the constructor is the binding context, and DecodeResetCode reads the
 * entered code from it. The code is trimmed and passed to Encryption.Decrypt, and a valid result
 * pushes an EditPincodePage. Saving there pops the stack back to the root.
 */
using System;
using PrinoVex.Helpers;
using PrinoVex.Models;
using PrinoVex.ViewModels;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Controls;

namespace PrinoVex.Views
{
    public partial class PinCodeResetPage
    {
        private readonly ILogger<PinCodeResetPage> _Log;
        /// <summary>
        /// The same instance is the BindingContext, so the entry bound to PincodeResetBase64 is
        /// what DecodeResetCode reads.
        /// </summary>
        private readonly PinCodeResetPageViewModel PageViewModel;
        public PinCodeResetPage()
        {
            _Log = App.Logger.CreateLogger<PinCodeResetPage>();
            InitializeComponent();
            PageViewModel = new PinCodeResetPageViewModel();
            BindingContext = PageViewModel;
        }

        private void imageBackground_Clicked(object sender, EventArgs e)
        {
            if (_Log.IsEnabled(LogLevel.Information)) { _Log.LogInformation("Not implemented yet..."); }
        }

        private static string getEmailBody()
        {
            return "Geachte support, \r\n\r\nGaarne zou ik u willen verzoeken om een pincode reset aan te maken.\r\n\r\n################################################################\r\n### Gebruikersnaam: '??????'\r\n### BIG Code: ''\r\n################################################################\r\n\r\nMet vriendelijke groet,\r\n\r\n";
        }

        private async void buttonRequestEmail_Clicked(object sender, EventArgs e)
        {
            const string EmailAddress = "";

            if (string.IsNullOrWhiteSpace(EmailAddress))
            {
                await DisplayAlertAsync("Error", "Er is geen e-mail adres ingevuld in de gebruikers gegevens. Het is niet mogelijk om een pincode reste aan te vragen zonder e-mail adres.", "Okay");
                return;
            }

            await DisplayAlertAsync("Zie uw E-Mail", "Er is een e-mail verstuurd naar het door u opgegeven e-mailadres in de gebruikers settings. Controleer uw e-mail voor de herstelcode.", "Okay");
        }

        /// <summary>
        /// An invalid code only shows an alert and stays on this page, so the user can retry.
        /// </summary>
        private async void buttonAction_Clicked(object sender, EventArgs e)
        {
            if (!DecodeResetCode())
            {
                await DisplayAlertAsync("Ongeldige code", "Er is een ongeldige code ingevoerd. Als u niet vandaag een herstelcode heeft aangevraagd zal u deze opnieuw moeten aanvragen. De code is geldig to middernacht.", "Okay");
            }
            else
            {
                EditPincodePage EditPincodePage = new EditPincodePage();
                // The handler is attached before the push so that saving on the editor returns
                // navigation to the root.
                EditPincodePage.OnSaveData += EditPincodePage_OnSaveData;
                await Navigation.PushAsync(EditPincodePage);
            }
        }

        async void EditPincodePage_OnSaveData(EditPincodePageViewModel source, EventArgs args)
        {
            // PopToRootAsync removes both the editor and this reset page.
            await Navigation.PopToRootAsync();
        }

        /// <summary>
        /// Returns true only when Decrypt yields non-empty text. Empty input, an empty result or an
        /// ApplicationException all give false, and other exception types propagate to the caller.
        /// </summary>
        private bool DecodeResetCode()
        {
            if (string.IsNullOrEmpty(PageViewModel.PincodeResetBase64)) { return false; }

            try
            {
                var getTempCode = string.Empty;
                // Only space characters are trimmed, so "  X1 " becomes "X1", while tabs or line
                // breaks stay.
                getTempCode = Encryption.Decrypt(PageViewModel.PincodeResetBase64.TrimEnd(' ').TrimStart(' '));
                // Decrypt gives an empty string for a code that does not decode.
                if (string.IsNullOrEmpty(getTempCode)) { return false; }
            }
            catch (ApplicationException Ex)
            {
                // The exception message replaces the user's text in the entry.
                entryPincodeResetString.Text = Ex.Message;
                return false;
            }

            return true;
        }
    }
}
