/*
 * Extracts dates from the second row of a scanned ID's machine-readable text, and sends a base64
 * image to Azure AI Vision for analysis. Both date methods find the country code in the row, take
 * the digits after it, parse them as yyMMdd, move the year back a century if it would fall after
 * the current year, and return dd-MM-yyyy text. The image method builds its client from shared
 * preferences on each call, traces what comes back, appends lowercase tag and object names to the
 * view model's ID_ImageDetailsList, and wraps the result in a Response.
 */
using System.Diagnostics;
using Azure.AI.Vision.ImageAnalysis;
using Camera.MAUI;
using Microsoft.Extensions.Logging;
using Plugin.Maui.Audio;
using PrinoVex.Helpers;
using PrinoVex.Models;
using PrinoVex.Services;
using PrinoVex.ViewModels;
using Syncfusion.Pdf.Parsing;
using Syncfusion.Pdf;

namespace PrinoVex.Views;

public partial class EnrollMemberIntroduceePage : ContentPage
{
    async Task<string> ComputeBirthdateForFbaIDCardFromScannerResult(string idRow2, string countryCode)
    {
        string birthdate = "";

        try
        {
            // Skips the three-character country code and takes seven characters: six date digits
            // and a check digit. For example, with "NLD" at index 10, characters 13 to 19 such as
            // "8501153" are taken. If the code is not found, IndexOf gives -1 and the start
            // becomes 2. If fewer than seven characters remain, Substring throws and the catch
            // below runs.
            birthdate = idRow2.Substring(idRow2.IndexOf(countryCode) + 3, 7);
            bool isValid = true;
            // The helper's returned string is what gets parsed next, and its isValid result
            // decides the outcome. A failed check returns an empty string, not the fallback date
            // further down.
            birthdate = IDCheckHelper.GetCheckDigit(birthdate, out isValid);
            if (!isValid) return "";

            // A null format provider means the current culture is used for parsing.
            DateTime formRegisterDate = DateTime.ParseExact(birthdate, "yyMMdd", null);

            var year = formRegisterDate.Year;

            var today = DateTime.Now;

            // A two-digit year can parse into the future. For example, if "45" becomes 2045 and
            // that is after the current year, the date is moved back 100 years to 1945.
            if (today.Year < year)
            {
                formRegisterDate = formRegisterDate.AddYears(-100);
                return formRegisterDate.ToString("dd-MM-yyyy");
            }

            return formRegisterDate.ToString("dd-MM-yyyy");
        }
        catch (Exception e)
        {
            if (_Log.IsEnabled(LogLevel.Information))
            {
                _Log.LogInformation("Error converting pasport valid date " + birthdate + ". (Exception: " + e.Message + ")");
            }
        }
        // Any exception gives the default DateTime, "01-01-0001". Callers can tell this apart from
        // the empty string returned for a bad check digit.
        return new DateTime().ToString("dd-MM-yyyy");
    }

    /// <summary>
    /// Takes six characters after the country code with no check digit. GotDateCorrected records
    /// whether the century shift was applied.
    /// </summary>
    async Task<DateParseResponse> ComputeDateOfBirthYear_UsingNameAndGiven(string idRow2, string countryCode)
    {
        string yearBirth = "";
        var response = new DateParseResponse();

        try
        {
            yearBirth = idRow2.Substring(idRow2.IndexOf(countryCode) + 3, 6);
        }
        catch
        {
            // If the substring cannot be taken, the response is returned without any fields set.
            return response;
        }

        try
        {
            DateTime formRegisterDate = DateTime.ParseExact(yearBirth, "yyMMdd", null);

            var year = formRegisterDate.Year;

            var todayYear = DateTime.Now.Year;

            if (todayYear < year)
            {
                var correctedDate = formRegisterDate.AddYears(-100);
                response.GotDateCorrected = true;
                response.Date = correctedDate.ToString("dd-MM-yyyy");
            }
            else
            {
                response.Date = formRegisterDate.ToString("dd-MM-yyyy");
            }

        }
        catch (Exception e)
        {
            _Log.LogInformation("Error converting pasport valid date " + yearBirth + ". (Exception: " + e.Message + ")");
            // A parse failure leaves an empty Date, and GotDateCorrected stays unset.
            response.Date = "";
        }
        return response;
    }

    async Task<Response<ImageAnalysisResult>> ComputeFaceNames(string imageInBase64)
    {
        var responseService = new Response<ImageAnalysisResult>();
        try
        {
            // The endpoint and key are read from shared preferences on every call. A malformed
            // endpoint makes the Uri constructor throw, which goes to the catch block.
            ImageAnalysisClient client = new ImageAnalysisClient(
                new Uri(_AzureVisionService.GetEndPoint(_AppHelpers.GetSharedPreferences())),
                new Azure.AzureKeyCredential(_AzureVisionService.GetSubscriptionKey(_AppHelpers.GetSharedPreferences())));

            var visualFeatures = new List<VisualFeatures>
            {
                VisualFeatures.Caption,
                VisualFeatures.DenseCaptions,
                VisualFeatures.Objects,
                VisualFeatures.Tags,
                VisualFeatures.Modifications,
                VisualFeatures.People,
            };

            Azure.Response<ImageAnalysisResult> result = await client.AnalyzeAsync(
                BinaryData.FromBytes(Convert.FromBase64String(imageInBase64)),
                visualFeatures,
                new ImageAnalysisOptions { GenderNeutralCaption = true });

            if (result.Value.People != null)
            {
                Trace.WriteLine($" People:");
                foreach (DetectedPerson person in result.Value.People.Values)
                {
                    if (person == null) continue;

                    Trace.WriteLine($"   Confidence: {person.Confidence:F4}");
                }
            }

            if (result.Value.DenseCaptions != null)
            {
                Trace.WriteLine($" Dense Captions:");
                foreach (DenseCaption caption in result.Value.DenseCaptions.Values)
                {
                    Trace.WriteLine($"   '{caption.Text}', Confidence {caption.Confidence:F4}");
                }
            }

            if (result.Value.Tags != null)
            {
                Trace.WriteLine($" Tags:");
                foreach (DetectedTag tag in result.Value.Tags.Values)
                {
                    // Tags are added in the order the service returns them. Object names are added
                    // after them without removing duplicates, so the same word can appear more
                    // than once.
                    _PageViewModel.ID_ImageDetailsList.Add(tag.Name.ToLower());
                    Trace.WriteLine($"   '{tag.Name}', Confidence: {tag.Confidence:F4}");
                }
            }

            if (result.Value.Objects != null)
            {
                Trace.WriteLine($" Objects:");

                foreach (DetectedObject detectedObject in result.Value.Objects.Values)
                {
                    var tag = detectedObject.Tags.FirstOrDefault();
                    _PageViewModel.ID_ImageDetailsList.Add(tag.Name.ToLower());
                }
            }

            if (result.Value.CropRegions != null)
            {
                Trace.WriteLine($" Crop Regions:");
                foreach (CropRegion cropRegion in result.Value.CropRegions.Values)
                {
                    Trace.WriteLine($"   {cropRegion}");
                }
            }

            if (result.Value.SmartCrops != null)
            {
                Trace.WriteLine($" Smart Crops:");
                foreach (CropRegion cropRegion in result.Value.SmartCrops.Values)
                {
                    Trace.WriteLine($"   {cropRegion}");
                }
            }

            if (result.Value.Read != null)
            {
                Trace.WriteLine($" Read:");
                foreach (DetectedTextBlock block in result.Value.Read.Blocks)
                    foreach (DetectedTextLine line in block.Lines)
                    {
                        Trace.WriteLine($"   Line: '{line.Text}', Bounding Polygon: [{string.Join(", ", line.BoundingPolygon)}]");
                        foreach (DetectedTextWord word in line.Words)
                        {
                            Trace.WriteLine($"     Word: '{word.Text}', Confidence {word.Confidence.ToString("F4") ?? "N/A"}, Bounding Polygon: [{string.Join(", ", word.BoundingPolygon)}]");
                        }
                    }
            }

            // On success, the whole Azure response is passed back, not only the traced parts.
            responseService.Success = true;
            responseService.Single = result;
            return responseService;
        }
        catch (Exception ex)
        {
            // The error is recorded in New Relic before the message is copied. Success keeps its
            // default value, so callers should check it before reading Single.
            await NewRelic.Analytics.RecordError(ex);
            responseService.Message = ex.Message;
            responseService.Detail = "";
            Debug.WriteLine("Error getting the description for the current image" + ex.Message);
            return responseService;
        }
    }

}
