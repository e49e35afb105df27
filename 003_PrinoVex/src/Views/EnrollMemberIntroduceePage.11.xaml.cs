/*
 * Reads machine-readable rows from a scanned identity document and fills the shared
 * _IdCardDataModel and _PageViewModel from fixed character positions. Each reader returns false
 * and, where the rows fail a check, marks the document not valid. Matches between the rows and
 * expected markers raise a confidence score and mismatches lower it. The ID-card and plain-line
 * paths start another recognition pass on the main thread without waiting for it.
 */
using PrinoVex.ViewModels;
using SQLite;
using Microsoft.Maui.Graphics;
using PrinoVex.Models;
using PrinoVex.Views;
using Syncfusion.Maui.Core;
using PrinoVex.Helpers;
using static PrinoVex.Models.IdCardDataModel;
using System.ComponentModel.Design;
using PrinoVex.Enums;
using System.Data.Common;
using NewRelic.MAUI.Plugin;
using System.Collections.Generic;
using Azure.AI.Vision.ImageAnalysis;
using System.Linq;
using static PrinoVex.Enums.GlobalDefaults;
using Plugin.Maui.Biometric;
using Microsoft.Maui.Accessibility;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Logging;
using System.Runtime.CompilerServices;


namespace PrinoVex.Views;

public partial class EnrollMemberIntroduceePage : ContentPage
{
    private async Task<bool> ReadLinesAsync()
    {
        // RecognizeTextAsync is discarded rather than awaited, so IdType is set and true returned
        // without waiting for recognition to finish.
        await MainThread.InvokeOnMainThreadAsync(async () =>
        {
            _ = RecognizeTextAsync(this);
        });

        _PageViewModel.IdType = eIdTypes.dod_card_back;

        return true;
    }

    private async Task<bool> ProcessUnsupportedDocumentAsync()
    {
        // Any document routed here is always reported as not read.
        return false;
    }

    private async Task<bool> ProcessDriversLicenseAsync(Azure.Response<ImageAnalysisResult> result)
    {
        string mcrRow = GetDriversLicenseMcrRow(_countryCode, 1);
        // Driver's-licence rows must be exactly 30 characters long; any other length is rejected
        // before the check digit is tested.
        if (mcrRow.Length != 30)
        {
            return false;
        }

        confidenceFactor++;
        // GetCheckDigit hands back the row to use from here on and reports through isValid whether
        // its check digit matched.
        mcrRow = IDCheckHelper.GetCheckDigit(mcrRow, out bool isValid);
        if (!isValid)
        {
            _IdCardDataModel.Validity = eValidity.not_valid;
            return false;
        }

        var tokens = new List<string>(mcrRow.Split('<'));
        tokens.RemoveAll(token => string.IsNullOrEmpty(token));

        int lineNumber = 0;
        foreach (var line in _PageViewModel.ID_DetailsList)
        {
            // The level check skips building each interpolated message when information logging is
            // off.
            if (_Log.IsEnabled(LogLevel.Information))
            {
                _Log.LogInformation($"Line {lineNumber}: {line}");
            }
            lineNumber++;
        }

        // A row whose first character is "d" raises the confidence score; any other first
        // character lowers it.
        if (mcrRow.Substring(0, 1).CompareTo("d") == 0)
        {
            confidenceFactor++;
        }
        else
        {
            confidenceFactor--;
        }

        await DumpResultData(result);

        // Characters at indexes 2 to 4 give the country with padding removed, so "AB<" becomes
        // "AB"; indexes 6 to 15 give the ten-character ID number.
        _IdCardDataModel.CountryCode = mcrRow.Substring(2, 3).TrimEnd('<');
        _IdCardDataModel.ID_Number = mcrRow.Substring(6, 10);
        _PageViewModel.IdNumber = _IdCardDataModel.ID_Number;

        return true;
    }

    private async Task<bool> ReadIdCardAsync()
    {
        // This local score is separate from the confidenceFactor field that the driver's-licence
        // path updates.
        int confidenceFactor = 0;
        double expectedRatio;
        int counter;
        string line1;
        string line2;
        string line3;
        List<string> line1Tokens;
        DateTime dateOfExpiry;
        int documentDelimiter;
        List<string> personalData;
        List<string> documentData;

        var imageRatio = _PageViewModel.ImageWidth / _PageViewModel.ImageHeight;
        expectedRatio = 1.5771689497716894;
        // Width over height counts toward confidence when it lies within 0.2 of expectedRatio, so
        // 1.6 passes and 1.9 does not.
        if (Math.Abs(imageRatio - expectedRatio) <= 0.2)
        {
            confidenceFactor++;
        }

        line1 = GetMcrRow(_countryCode, 1);
        line2 = GetMcrRow(_countryCode, 2);
        line3 = GetMcrRow(_countryCode, 3);

        // Only the first row's length is checked here.
        if (line1.Length != 30)
        {
            _IdCardDataModel.Validity = eValidity.not_valid;
            return false;
        }

        counter = 0;
        foreach (var line in _PageViewModel.ID_DetailsList)
        {
            _Log.LogInformation($"Line {counter}: {line}");
            counter++;
        }

        line1Tokens = new List<string>(line1.Split('<'));
        line1Tokens.RemoveAll(token => string.IsNullOrEmpty(token));
        if (line1Tokens.ElementAt(0).CompareTo("c") == 0)
        {
            confidenceFactor++;
        }
        else
        {
            confidenceFactor--;
        }

        // The seven characters at indexes 8 to 14 of the second row hold the expiry date; a value
        // GetDoE cannot parse marks the card not valid.
        if (!GetDoE(line2.Substring(8, 7), out dateOfExpiry))
        {
            _IdCardDataModel.Validity = eValidity.not_valid;
            return false;
        }

        _IdCardDataModel.ValidUntil = dateOfExpiry;
        _IdCardDataModel.Nationality = line2.Substring(15, 3);
        // The third row is split at the first "<<", with name tokens before it and the remaining
        // tokens from it onward.
        documentDelimiter = line3.IndexOf("<<");
        personalData = new List<string>(line3.Substring(0, documentDelimiter).Split('<'));
        personalData.RemoveAll(token => string.IsNullOrEmpty(token));
        documentData = new List<string>(line3.Substring(documentDelimiter).Split('<'));
        documentData.RemoveAll(token => string.IsNullOrEmpty(token));

        await MainThread.InvokeOnMainThreadAsync(async () =>
        {
            _ = RecognizeTextAsync(this);
        });

        return true;
    }
}
