/*
 * Parses an ID card's machine-readable row for the current country and copies its country code and
 * ID number into the card model and page view model. The row must have 30 characters and pass a
 * check-digit test, and each test adjusts a shared confidence factor. It logs the view model's
 * detail lines and dumps the raw analysis result before extracting fields.
 */
using Azure;
using Azure.AI.Vision.ImageAnalysis;
using Camera.MAUI;
using PrinoVex.ControlsMobile;
using Camera.MAUI.ZXingHelper;
using CommunityToolkit.Mvvm.Input;
using PrinoVex.Helpers;
using PrinoVex.Models;
using PrinoVex.Services;
using PrinoVex.ViewModels;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Graphics.Platform;
using Microsoft.Maui.Media;
using Microsoft.Maui.Storage;
using NewRelic.MAUI.Plugin;
using Newtonsoft.Json;
using Syncfusion.Maui.Inputs;
using System;
using System.Collections.Concurrent;
using System.IO.Compression;
using System.Threading.Tasks;
using Syncfusion.Maui.Core;
using ZXing.Datamatrix;
using static Microsoft.Maui.ApplicationModel.Permissions;
using static SQLite.SQLite3;
using MessagingCenter = Microsoft.Maui.Controls.MessagingCenter;
namespace PrinoVex.Views;
public partial class EnrollMatchShooterPage : ContentPage
{
    private async Task<Boolean> ParseResult(Azure.Response<ImageAnalysisResult> result)
    {
        string driversLicenseMcrRow1 = GetDriversLicenseMcrRow(_countryCode, 1);

        // Rows of any other length are rejected before confidenceFactor or the card model change.
        if (driversLicenseMcrRow1.Length != 30)
            return false;

        confidenceFactor++;
        // The row returned here, not the original, feeds every substring below.
        driversLicenseMcrRow1 = IDCheckHelper.GetCheckDigit(driversLicenseMcrRow1, out bool checkDigitValid);

        if (!checkDigitValid)
        {
            // The earlier confidenceFactor increment stays in place when this path returns.
            _IdCardDataModel.Validity = IdCardDataModel.eValidity.not_valid;
            return false;
        }

        int rowNumber = 0;

        foreach (string driversLicenseMcrLine1 in _PageViewModel.ID_DetailsList)
        {
            _Log.LogInformation("Line " + rowNumber + ": " + driversLicenseMcrLine1);
            rowNumber++;
        }

        // A leading "d" raises confidence, while any other first character lowers it, without
        // rejecting the row.
        if (driversLicenseMcrRow1.Substring(0, 1).CompareTo("d") == 0)
            confidenceFactor++;
        else
            confidenceFactor--;

        await DumpResultData(result);

        // Characters 2–4 hold the country code, so "UT<" is stored as "UT". Characters 6–15 hold
        // the ID number.
        _IdCardDataModel.CountryCode = driversLicenseMcrRow1.Substring(2, 3).TrimEnd('<');
        _IdCardDataModel.ID_Number = driversLicenseMcrRow1.Substring(6, 10);
        _PageViewModel.IdNumber = _IdCardDataModel.ID_Number;

        return true;

    } //private async Task<Boolean> ParseResult(Azure.Response<ImageAnalysisResult> result)

    private async Task<Boolean> DetectMrzLines(Azure.Response<ImageAnalysisResult> result)
    {
        return false;
    }
}
