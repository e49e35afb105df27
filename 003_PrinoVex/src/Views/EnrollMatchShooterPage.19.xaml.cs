/*
 * Part of the shooter enrollment page that reads dates out of an ID's text line and collects
 * labels for an ID photo. The two date methods each take a fixed seven-character slice at an
 * offset from where the country code first occurs. They pass that slice through
 * IDCheckHelper.GetCheckDigit and parse the returned string as yyMMdd. AnalyzeIDInputImage sends
 * an image file to the vision client and refills the view model's ID_ImageDetailsList with the
 * lowercase tag names of each detected object.
 */
using Azure.AI.Vision.ImageAnalysis;
using Azure;
using PrinoVex.Common;
using PrinoVex.Helpers;
using PrinoVex.Models;
using PrinoVex.ViewModels;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System.Diagnostics;
using System.Threading.Tasks;
using Syncfusion.Maui.Inputs;
using System;
using PrinoVex.GunCage.Controls;
using Plugin.Maui.Audio;
using PrinoVex.GunCage.Models;
using Camera.MAUI;

namespace PrinoVex.Views;

public partial class EnrollMatchShooterPage : ContentPage
{
    private async Task<string> GetCheckLocationData(string idRow2, string countryCode)
    {
        string CheckLoc = string.Empty;
        string result = string.Empty;
        try
        {
            // The slice starts three characters after the country code's position, so a code found
            // at index 10 gives characters 13 to 19; a row too short for this throws, and the
            // method then returns an empty string.
            string idRowCheckLoc1 = idRow2.Substring(idRow2.IndexOf(countryCode) + 3, 7);
		    bool CheckLoc_Ok;
		    CheckLoc = IDCheckHelper.GetCheckDigit(idRowCheckLoc1, out CheckLoc_Ok);
            if (CheckLoc_Ok)
            {
                DateTime birthDate = DateTime.ParseExact(CheckLoc, "yyMMdd", null);
                // A parsed date later than today is moved back one century, since a two-digit year
                // cannot tell which century is meant.
                if (birthDate > DateTime.Today)
                    birthDate = birthDate.AddYears(-100);
                result = birthDate.ToString("dd-MM-yyyy");
            }
            else
            {
                // A failed check is reported as the formatted default date, 01-01-0001, rather
                // than as an empty string.
                DateTime emptyDate = default(DateTime);
                result = emptyDate.ToString("dd-MM-yyyy");
            }
        }
        catch (Exception ex)
        {
            _Log.LogInformation($"Error converting birth date {CheckLoc}. (Exception: {ex.Message})");
        }

        return result;
    }
    private async Task<DateParseResponse> GetCheckBirthData(string idRow2, string countryCode)
    {
		DateParseResponse result = new DateParseResponse();
        string CheckBirth = string.Empty;
        try
        {
            // Same slicing as GetCheckLocationData, but eight characters further along, with no
            // century adjustment applied.
            string idRowBirth = idRow2.Substring(idRow2.IndexOf(countryCode) + 11, 7);
		    bool CheckBirthd_Ok;
		    CheckBirth = IDCheckHelper.GetCheckDigit(idRowBirth, out CheckBirthd_Ok);
            if (CheckBirthd_Ok)
            {
			    result.dt = DateTime.ParseExact(CheckBirth, "yyMMdd", null);
            }
		    // When the check fails, dt is left unset and the caller receives the new response as
		    // it is.
		    return result;
        }
        catch (Exception ex)
        {
            if (_Log.IsEnabled(LogLevel.Information))
                _Log.LogInformation($"Error converting pasport valid date {CheckBirth}. (Exception: {ex.Message})");
        }
        return result;
    }

    private async Task AnalyzeIDInputImage(string localFilePath)
    {
        try
        {
            // Get analysed tags and object bounding boxes
            using FileStream stream = File.OpenRead(localFilePath);
            Response<ImageAnalysisResult> result = await AI_Vision.VisionClient.AnalyzeAsync(BinaryData.FromStream(stream), VisualFeatures.Tags | VisualFeatures.Objects);

            // Display them in debugger
            List<ImageBoundingBox> foregroundBoxes = new List<ImageBoundingBox>();

            // Clearing first keeps tags from an earlier image out of the list.
            _PageViewModel.ID_ImageDetailsList.Clear();
			foreach (DetectedObject detectedObject in result.Value!.Objects.Values)
            {
                foreach (DetectedTag tag in detectedObject.Tags)
                {                    
					_PageViewModel.ID_ImageDetailsList.Add(tag.Name.ToLower());
                    System.Diagnostics.Trace.WriteLine($"   Object: '{tag.Name}', Bounding box: {detectedObject.BoundingBox}");
                    // foregroundBoxes keeps at most one entry, the box of the last tag seen.
                    if (foregroundBoxes.Count > 0)
                        foregroundBoxes.Clear();
                    foregroundBoxes.Add(detectedObject.BoundingBox);
                }
            }
        }
        catch (Exception ex)
        {
            _Log.LogError("Could not crop ID photo from image.");
            // The image path is reset on the main thread, so the page drops the image it could not
            // analyse.
            await MainThread.InvokeOnMainThreadAsync(() => { _PageViewModel.IDInputImage = string.Empty; });
        }
    }
}
