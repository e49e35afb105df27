/*
 * Handles the add-introducee button: it checks that the page's view model holds a member and every
 * required introducee field, then builds an IntroduceeRegister record linked to that member.
 * Chosen ID images are read from disk and stored as Base64 strings. Two database checks run in
 * order, first whether the person is already registered today and then whether the yearly visit
 * limit is reached, and either one stops the save and closes the page. Only when both pass is the
 * record saved, with the progress bar shown while this work runs.
 */
using PrinoVex.Database.Models;
using PrinoVex.Helpers;
using Microsoft.Extensions.Logging;

namespace PrinoVex.Views;

public partial class EnrollMemberIntroduceePage : ContentPage
{
    private async void AddIntroduceeButton_Clicked(object sender, EventArgs e)
    {
        // Any missing field, or an IdType still at its default value, shows a dialog and returns
        // before anything is logged, built or saved.
        if (_PageViewModel.MemberData is null ||
            string.IsNullOrWhiteSpace(_PageViewModel.Surname) ||
            string.IsNullOrWhiteSpace(_PageViewModel.FirstName) ||
            string.IsNullOrWhiteSpace(_PageViewModel.Initials) ||
            string.IsNullOrWhiteSpace(_PageViewModel.CityOfResidence) ||
            _PageViewModel.IdType == default ||
            string.IsNullOrWhiteSpace(_PageViewModel.IdNumber) ||
            string.IsNullOrWhiteSpace(_PageViewModel.IdPhotoFilePath))
        {
            await DisplayAlertAsync(LanguageResources.EnrollMemberIntorduceePage_Dialog_MissinData_DialogTitle_Text, LanguageResources.EnrollMemberIntorduceePage_Dialog_MissinData_DialogContent_Text, LanguageResources.EnrollMemberIntorduceePage_Dialog_MissinData_Accept_Button_Text);
            return;
        }

        App.Engine.Logger.LogInformation($"{LanguageResources.EnrollMemberIntorduceePage_Log_1_Text} {_PageViewModel.IdNumber}");
        this.ProgressBar.IsVisible = true;
        // The record gets a new RowGuid and the local time, and links to the member through the
        // member's RowGuid.
        IntroduceeRegister introduceRegister = new()
        {
            RowGuid = Guid.NewGuid(),
            EntryDate = DateTime.Now,
            SurName = this._PageViewModel.Surname,
            FirstName = this._PageViewModel.FirstName,
            Initials = this._PageViewModel.Initials,
            CityOfResidence = this._PageViewModel.CityOfResidence,
            IdType = this._PageViewModel.IdTypeString,
            IdNumber = this._PageViewModel.IdNumber,
            MemberRowGuid = this._PageViewModel.MemberData.RowGuid,
        };
        if (!string.IsNullOrWhiteSpace(this._PageViewModel.IdPhotoFilePath))
        {
            introduceRegister.IdFrontPage = ImageToBase64(this._PageViewModel.IdPhotoFilePath);
        }
        // This runs after the photo step, so a set front-page file replaces any IdFrontPage taken
        // from the photo.
        if (!string.IsNullOrWhiteSpace(this._PageViewModel.IdFrontPageFilePath))
        {
            MemoryStream frontStream = new(File.ReadAllBytes(this._PageViewModel.IdFrontPageFilePath));
            introduceRegister.IdFrontPage = ConversionHelper.ConvertStreamToBase64String(frontStream);
        }
        if (!string.IsNullOrWhiteSpace(this._PageViewModel.IdRearPageFilePath))
        {
            MemoryStream stream = new(File.ReadAllBytes(this._PageViewModel.IdRearPageFilePath));
            introduceRegister.IdBackPage = ConversionHelper.ConvertStreamToBase64String(stream);
        }
        // Both duplicate checks receive the fully built record, images included.
        bool alreadyRegisteredToday = await App.Engine.Database.AlreadyRegistered(introduceRegister);
        if (alreadyRegisteredToday)
        {
            await DisplayAlertAsync("Introducee al geregistreerd", "Deze introducee is al geregistreerd voor vandaag.", "Okay");
            ProgressBar.IsVisible = false;
            await Close();
            return;
        }
        // The window passed is 365 days back from now.
        bool registeredTooOften = await App.Engine.Database.VisitLimitReached(TimeSpan.FromDays(365), introduceRegister);
        if (registeredTooOften)
        {
            await DisplayAlertAsync("Introducee al te vaak geweest", "Deze introducee is al geregistreerd geweest voor >= 3x in de afgelopen 365 dagen.", "Okay");
            ProgressBar.IsVisible = false;
            await Close();
            return;
        }
        IntroduceeRegister record = await App.Engine.Database.SaveIntroduceeRegister(introduceRegister, false);
        ProgressBar.IsVisible = false;
        // A null result leaves the page open; the progress bar was already hidden.
        if (record is null)
        {
            return;
        }
        // Closing happens only after a non-null save result.
        await Close();
    }
}
