/*
 * Reads a scanned defence card from its text lines. It fills the ID card model with the country
 * code, a formatted ID number and the birth date, then copies the model's fields to the page view
 * model. CheckDefenceCardAsync ignores the reader's true/false result, so the ID type is set even
 * when the card is rejected.
 */
using PrinoVex.Enums;
using PrinoVex.Models;
using Microsoft.Extensions.Logging;

namespace PrinoVex.Views;

public partial class EnrollMatchShooterPage : ContentPage
{
    #region Code behind for the window to enter a new match shooter, get it enrolled in the system if qualified and save it.

    private async Task<bool> CheckDefenceCardAsync()
    {
        // List.Contains compares whole lines, so "defensiepas" must be a line on its own.
        if (!_PageViewModel.ID_DetailsList.Contains("defensiepas"))
            return false;

        await ReadDefenceCardDetailsAsync();

        _PageViewModel.IdType = GlobalDefaults.eIdTypes.dod_card_back;

        return true;
    }

    private async Task<bool> ReadDefenceCardDetailsAsync()
    {
        string mrzLine1 = _PageViewModel.ID_DetailsList.Count > 0 ? _PageViewModel.ID_DetailsList[0] : "";
        string mrzLine2 = _PageViewModel.ID_DetailsList.Count > 1 ? _PageViewModel.ID_DetailsList[1] : "";

        // confidenceFactor is a field that is not reset here, so earlier increments carry over; a
        // total under 2 rejects the card.
        if (_PageViewModel.ID_ImageDetailsList.Count(m => !String.IsNullOrEmpty(m)) == 2) confidenceFactor++;  //  two rows used vs. 1 row used for a driving licence

        int lineNumber = 0;
        foreach (string detailLine in _PageViewModel.ID_DetailsList)
        {
            if (_Log.IsEnabled(LogLevel.Information))
                _Log.LogInformation("Id detail line {LineNumber} has {Length} characters", lineNumber, detailLine.Length);

            lineNumber++;
        }

        if (30 == mrzLine2.Length)
        {
            confidenceFactor++;

            List<string> nameParts = new List<string>(mrzLine1.Split('<'));
            nameParts.RemoveAll(String.IsNullOrEmpty);

            // Splitting on '<' and dropping empty pieces leaves the tokens, e.g. "a<<x" gives
            // ["a","x"].
            if (nameParts.Count > 0 && (nameParts[0].CompareTo("a") == 0 || nameParts[0].CompareTo("c") == 0))
                confidenceFactor++;
        }

        _Log.LogInformation("Id check confidence level: " + confidenceFactor);

        if (confidenceFactor < 2)
        {
            _IdCardDataModel.Validity = IdCardDataModel.eValidity.not_valid;
            return false;
        }

        _IdCardDataModel.CountryCode = mrzLine1.Substring(2, 3).TrimEnd('<');

        _IdCardDataModel.ID_Number = mrzLine1.Substring(5, 9) + mrzLine1.Substring(15, 11);

        // Each insert counts from the end of the growing string, so for 20 characters they land at
        // 16, 12, 8 and 4, then 1, giving 25.
        _IdCardDataModel.ID_Number = _IdCardDataModel.ID_Number.Insert(_IdCardDataModel.ID_Number.Length - 4, " ");
        _IdCardDataModel.ID_Number = _IdCardDataModel.ID_Number.Insert(_IdCardDataModel.ID_Number.Length - 9, " ");
        _IdCardDataModel.ID_Number = _IdCardDataModel.ID_Number.Insert(_IdCardDataModel.ID_Number.Length - 14, "-");
        _IdCardDataModel.ID_Number = _IdCardDataModel.ID_Number.Insert(_IdCardDataModel.ID_Number.Length - 19, " ");

        _IdCardDataModel.ID_Number = _IdCardDataModel.ID_Number.Insert(1, " ");

        // A birth-date parse failure marks the card not valid before the view model is touched.
        if (!GetDateOfBirth(mrzLine2.Substring(0, 7), out DateTime birthDate))
        {
            _IdCardDataModel.Validity = IdCardDataModel.eValidity.not_valid;
            return false;
        }

        _IdCardDataModel.Dob = birthDate;
        _IdCardDataModel.Validity = IdCardDataModel.eValidity.valid;

        // These model fields are copied as they stand, because this method never sets them.
        _PageViewModel.Surname = _IdCardDataModel.Surname;
        _PageViewModel.Initials = _IdCardDataModel.Initials;
        _PageViewModel.FirstName = _IdCardDataModel.FirstName;
        _PageViewModel.IdNumber = _IdCardDataModel.ID_Number;
        _PageViewModel.DateOfBirth = _IdCardDataModel.Dob.ToString("dd-MM-yyyy");
        _PageViewModel.Gender = _IdCardDataModel.Sex;
        _PageViewModel.ValidUntil = _IdCardDataModel.ValidUntil.ToString("dd-MM-yyyy");

        return true;
    }

    #endregion
}   // End partial class
