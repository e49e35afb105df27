/*
 * Reads the first two OCR text rows of a passport machine-readable zone and checks that the first
 * row has the 44-character passport line length. It then picks a country-specific confidence check
 * from the issuing-country code. On success it fills date of birth, gender and expiry on the view
 * models. An expired document is flagged on the identity model but still returns true.
 */
using System.Collections.Concurrent;
using Camera.MAUI;
using Camera.MAUI.ZXingHelper;
using PrinoVex.Shared;
using PrinoVex.Models;
using PrinoVex.ViewModels;
using static PrinoVex.GunCage.Controls.WeaponHandInControl;
using Microsoft.Extensions.Logging;

namespace PrinoVex.Views;

public partial class EnrollMemberIntroduceePage 
{
    public async Task<bool> ProcessMRZBarcode(string barcode, IDScanPageViewModel pageViewModel)
    {
        int rowIndex = 0;
        // With fewer than two rows the method returns false without setting any validity state.
        if (_PageViewModel.ID_DetailsList.Count < 2)
        {
            return false;
        }

        string row1 = null;
        string row2 = null;
        int lineNumber = 0;
        // Only the first two entries are kept, as row1 and row2. Later entries are counted but not
        // stored.
        foreach (string line in _PageViewModel.ID_DetailsList.Select(detail => detail.Text))
        {
            lineNumber++;
            if (lineNumber == 1)
            {
                row1 = line;
            }
            else if (lineNumber == 2)
            {
                row2 = line;
            }
        }

        rowIndex++;
        // A missing first row or one of any other length is recorded as an image-processing error.
        if (row1 == null || row1.Length != 44)
        {
            _IdentityDataModel.SetValidity(IdentityDataModel.eValidity.image_processing_error, "MRC invalid row 1");
            return false;
        }
        rowIndex++;

        // Characters 2–4 hold the issuing-state code, so "P<NLD..." gives "nld". Lowercasing makes
        // the comparison case-insensitive.
        string country = row1.Substring(2, 3).ToLower();
        int confidence;
        bool confident;
        if (country == "nld")
        {
            confident = ConfidenceFactorDutchPassport(out confidence);
        }
        else if (country == "ita")
        {
            confident = ConfidenceFactorItalianPassport(out confidence);
        }
        else if (country == "prt")
        {
            confident = ConfidenceFactorPortugalPassport(out confidence);
        }
        else if (country == "svn")
        {
            confident = ConfidenceFactorSloveniaPassport(out confidence);
        }
        else
        {
            // Unsupported countries return false without marking validity.
            return false;
        }

        if (!confident)
        {
            return false;
        }

        // Index 1 is the same text as row2, which carries the birth date.
        pageViewModel.DateOfBirth = await DutchPassportDateOfBirth(_PageViewModel.ID_DetailsList[1].Text);
        
        if (GetGender(row1, row2, out string gender))
        {
            pageViewModel.Gender = gender;
        }

        DateParseResponse validUntil = await DutchPassportValidUntil(row2);
        _PageViewModel.ValidUntil = validUntil.ToDateString();
        // Expiry only sets the validity state; the method still reports success.
        if (validUntil.dt < DateTime.Now)
        {
            _IdentityDataModel.SetValidity(IdentityDataModel.eValidity.expired, "Document expired");
        }

        if (_Log.IsEnabled(LogLevel.Information))
        {
            _Log.LogInformation("MRZ barcode processed");
        }
        return true;
    }
}
