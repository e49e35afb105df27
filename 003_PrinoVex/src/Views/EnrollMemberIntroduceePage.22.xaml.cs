/*
 * Analyses a bundled ID image with the Azure image analysis service, collects the results as
 * lowercase strings in two view model lists, then passes each entry to the page's web view through
 * EvaluateJavaScriptAsync, followed by one SetTestFormValue call built from the view model's ID
 * fields. The view model's status flags and lists are reset before each run. Timings for the
 * analysis and the web view steps are written to Text_DetailInfo. A RequestFailedException from
 * the service leaves only ID_Denied set and appends the error code and message.
 */
using CommunityToolkit.Mvvm.Input;
using PrinoVex.Controls;
using PrinoVex.Enums;
using PrinoVex.Models;
using PrinoVex.ViewModels;
using Microsoft.Maui.Controls;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Threading.Tasks;
using Azure;
using Azure.AI.Vision.ImageAnalysis;
using PrinoVex.Helpers;
using Plugin.Maui.Audio;
using static PrinoVex.Enums.GlobalDefaults;
using IImage = Microsoft.Maui.Graphics.IImage;
namespace PrinoVex.Views;

public partial class EnrollMemberIntroduceePage : ContentPage
{
    async Task OnAnalyzeImageTapped()
    {
        endpoint = ExternalServicesHelper.ApiValues("VisualAnalyzeEndpoint");
        apiKey = ExternalServicesHelper.ApiValues("VisualAnalyzeApiKey");
        // After this line the flags end with ID_NoSet true and ID_Valid and ID_Denied false,
        // whatever the previous run left.
        _PageViewModel.ID_NoSet = false; _PageViewModel.ID_Valid = false; _PageViewModel.ID_Denied = false; _PageViewModel.ID_NoSet = true;
        // Clearing both lists first means entries from an earlier analysis are never replayed into
        // the web view below.
        _PageViewModel.ID_DetailsList.Clear(); _PageViewModel.ID_ImageDetailsList.Clear(); _PageViewModel.ID_Value = string.Empty; _PageViewModel.ID_Additional = string.Empty;
        _PageViewModel.DataID_Chng = _PageViewModel.PassportID_Chng = _PageViewModel.AdditionalID_Chng = _PageViewModel.IssueDateID_Chng = _PageViewModel.ExpiryDateID_Chng = true;

        DateTime start;
        DateTime stop;

        // Set & Validate the endpoint and key
        _ = (ImageAnalysisClient)ExternalServicesHelper.ValidateVisionClient(endpoint, apiKey);

        // A null image skips all analysis and only shows the message in the else branch.
        var image = await ExternalServicesHelper.TitelsImageFromResource("image1.png");

        if (image != null)
        {
            try
            {
                // This first timing covers the service call and the collection of every result
                // group.
                start = DateTime.Now;

                Response<ImageAnalysisResult> result = await ExternalServicesHelper.ExtractTextFromCapturedIdAsync(image);

                var CaptionsValues = result.Value.DenseCaptions.Values.ToList();

                if (CaptionsValues != null)
                {
                    foreach (DenseCaption denseCaption in result.Value.DenseCaptions.Values)
                    {
                        // Each caption is stored lowercased, followed by a space and the
                        // characters "');", the same format used for read words further down.
                        _PageViewModel.ID_DetailsList.Add($"{denseCaption.Text.ToLower()} ');");

                        System.Diagnostics.Trace.WriteLine(
                            $"   Caption: '{denseCaption.Text}', Bounding box {denseCaption.BoundingBox}, Confidence: {denseCaption.Confidence:F4}");
                    }
                }

                if (result.Value.Tags.Values.Count > 0)
                {
                    // When any tags exist, one fixed entry is added; the tag names themselves are
                    // never stored.
                    _PageViewModel.ID_ImageDetailsList.Add($"LabelList(');");
                }

                if (result.Value.Objects.Values.Count > 0)
                {
                     foreach (DetectedObject detectedObject in result.Value.Objects.Values)
                    {
                        foreach (DetectedTag tag in detectedObject.Tags)
                        {
                            // Object tag names are stored lowercased and without the suffix used
                            // in ID_DetailsList.
                            _PageViewModel.ID_ImageDetailsList.Add(tag.Name.ToLower());

                            System.Diagnostics.Trace.WriteLine(
                                $"   Object: '{tag.Name}', Bounding box: {detectedObject.BoundingBox}");
                        }
                    }
                }

                // Crop regions and people, in the next block, are only traced and never reach the
                // view model.
                if (result.Value.SmartCrops.Values.Count > 0)
                {
                    foreach (CropRegion cropRegion in result.Value.SmartCrops.Values)
                    {
                        System.Diagnostics.Trace.WriteLine(
                            $"   CropRegion: Bounding box {cropRegion.BoundingBox}, Aspect ratio: {cropRegion.AspectRatio:F4}");
                    }
                }

                if (result.Value.People.Values.Count > 0)
                {
                    foreach (DetectedPerson detectedPerson in result.Value.People.Values)
                    {
                        System.Diagnostics.Trace.WriteLine(
                            $"   Person: Bounding box {detectedPerson.BoundingBox}, Confidence: {detectedPerson.Confidence:F4}");
                    }
                }

                // Words are appended after the captions, so ID_DetailsList holds all captions
                // first and then the words in reading order.
                if (result.Value.Read != null)
                {
                    foreach (var line in result.Value.Read.Blocks.SelectMany(block => block.Lines))
                    {
                        System.Diagnostics.Trace.WriteLine($"   Line reading order: {line.BoundingPolygon}");

                        foreach (var word in line.Words)
                        {
                            _PageViewModel.ID_DetailsList.Add($"{word.Text.ToLower()} ');");

                            System.Diagnostics.Trace.WriteLine($"     Word: '{word.Text}', Bounding polygon {string.Join(", ", word.BoundingPolygon)}, Confidence {word.Confidence:F4}");
                        }
                    }           
                }
                else
                {
                    Text_DetailInfo.Text = "Java Script for filling in ID details not complete!!!";
                }

                stop = DateTime.Now;

                // This assignment replaces whatever Text_DetailInfo held; the later status lines
                // append to it.
                Text_DetailInfo.Text = $"\nExtracting information from captured ID with Ai, elapsed milliseconds = {(stop - start).TotalMilliseconds.ToString()}";

                // The second timing measures handing the lists and the form call to the web view.
                start = DateTime.Now;

                // Entries are evaluated in list order. The calls are not awaited, so stop records
                // when they were issued, not when the scripts finished.
                foreach (string javascript in _PageViewModel.ID_DetailsList)
                {
                    if (javascript.ToLower().Contains("rijbewijs"))
                    {
                        IdentityCameraView.EvaluateJavaScriptAsync(javascript);
                    }
                    else
                    {
                        IdentityCameraView.EvaluateJavaScriptAsync(javascript);
                    }
                }

                foreach (string javascript in _PageViewModel.ID_ImageDetailsList)
                {
                    IdentityCameraView.EvaluateJavaScriptAsync(javascript);
                }

                // JsonSerializer.Serialize turns the upper-cased ID_Value and ID_Authority into
                // quoted, escaped script string literals, for example "ab12" becoming "AB12" with
                // its double quotes. The three dates are placed between single quotes as they are,
                // and the last argument is 1 only for drivers_license_back and 0 for any other
                // IdType.
                IdentityCameraView.EvaluateJavaScriptAsync($"SetTestFormValue(" +
                                                           $"{JsonSerializer.Serialize(_PageViewModel.ID_Value.ToUpper())}, " +
                                                           $"{JsonSerializer.Serialize(_PageViewModel.ID_Authority.ToUpper())}, " +
                                                           $"'{_PageViewModel.ID_ExpiryDate}', " +
                                                           $"'{_PageViewModel.ID_IssueDate}', " +
                                                           $"'{_PageViewModel.ID_BirthDate}', " +
                                                           $"{(_PageViewModel.IdType == eIdTypes.drivers_license_back ? 1 : 0)}" +
                                                           $");");

                stop = DateTime.Now;

                Text_DetailInfo.Text = $"{Text_DetailInfo.Text}\n ID-Details filled in, elapsed milliseconds = {(stop - start).TotalMilliseconds.ToString()}";
                // The item count reported here and in the trace covers ID_DetailsList only, not
                // ID_ImageDetailsList.
                Text_DetailInfo.Text =
                    $"{Text_DetailInfo.Text}\n Elapsed milliseconds = {(stop - start).TotalMilliseconds.ToString()} for {_PageViewModel.ID_DetailsList.Count} items.";

                System.Diagnostics.Trace.WriteLine($"running time {(stop - start).TotalMilliseconds.ToString()}, for {_PageViewModel.ID_DetailsList.Count} steps.");
                    }
            catch (RequestFailedException exception)
            {
                // On a service failure the flags end with only ID_Denied true, so the page can
                // show the ID as denied.
                _PageViewModel.ID_NoSet = false; _PageViewModel.ID_Valid = false; _PageViewModel.ID_Denied = true; _PageViewModel.ID_NoSet = false;

                // The error details are appended, so any timing text already written stays visible
                // above them.
                Text_DetailInfo.Text = $"{Text_DetailInfo.Text}\nError Code: {exception.ErrorCode}\nMessage: {exception.Message}";
            }
        }
        else
        {
            // The shown message starts with the first entry of AppSettingsHelper.Greetings.
            await DesktopAndMobiHelpers.DisplayMessagePage(Text_DetailInfo, $"{AppSettingsHelper.Greetings[0]} Geen identiteithouder image gevonden, gebruik de camera om een foto te maken.");
        }
    }
}
