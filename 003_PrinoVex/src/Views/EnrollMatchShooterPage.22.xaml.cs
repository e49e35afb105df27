/*
 * Runs image analysis on an uploaded ID image and branches on the view model's ID type. For a DoD
 * card front it extracts the photo, then looks for the first "Name" region in
 * LastKnownCoordinates, splits it into last, first and middle names, saves the person and shows
 * the single-person layout. A driver's license front records the file path before front analysis.
 * Any other type goes to back-side analysis.
 */
using Azure;
using Azure.AI.Vision.ImageAnalysis;

using PrinoVex.Enums;
using PrinoVex.Helpers;
using PrinoVex.Shared;
using PrinoVex.ViewModels;

using EASendMail;

using ICSharpCode.SharpZipLib.Zip;

using Microsoft.Maui.Layouts;
using Microsoft.VisualBasic.FileIO;

using Newtonsoft.Json;

using Microsoft.Maui.Controls;

using Point = Microsoft.Maui.Graphics.Point;
using Rect = Microsoft.Maui.Graphics.Rect;
using IoPath = System.IO.Path;

using Camera.MAUI;

namespace PrinoVex.Views;

public partial class EnrollMatchShooterPage : ContentPage
{
    private async Task AnalyzeUploadedFrontID(string filePath)

    {
        // The same analysis result feeds both the photo extraction and the license-front parsing
        // below.
        Response<ImageAnalysisResult> result = await GetAzureVisionFromID(filePath);

        if (_PageViewModel.IdType == Enums.GlobalDefaults.eIdTypes.dod_card_front)
        {
            await GetPhotoFromID(result);

            if (_PageViewModel.LastKnownCoordinates.Count > 0)
            {
                // ToList iterates a snapshot, so changes to LastKnownCoordinates during the
                // awaited saves cannot break the enumeration.
                foreach (var Rectangle in _PageViewModel.LastKnownCoordinates.ToList())
                {
                    if (Rectangle.Label!.Equals("Name"))
                    {
                        string text;
                        // ExpandedText wins over Text; a Name region with neither is skipped and
                        // no delay is set for it.
                        if (Rectangle.ExpandedText != null)
                            text = Rectangle.ExpandedText;
                        else if (Rectangle.Text != null)
                            text = Rectangle.Text;
                        else
                            continue;

                        if (text.Contains(','))
                        {
                            // For "DOE, JOHN A" the parts are "DOE" and " JOHN A", giving last
                            // "DOE", first "JOHN", middle "A"; text after a second comma is
                            // ignored.
                            string[] stringHelper = text.Trim().Split(',');
                            _PageViewModel.PersonLastName = stringHelper[0].Trim();
                            await _PageViewModel.PersonSave();

                            // Without a space after the comma, first and middle names keep their
                            // previous values.
                            if (stringHelper[1].Trim().Contains(' '))
                            {
                                _PageViewModel.PersonFirstName = stringHelper[1].Trim().Split(' ')[0].Trim();
                                _PageViewModel.PersonMiddleName = stringHelper[1].Trim().Split(' ')[1].Trim();
                            }
                            _PageViewModel.PersonLastName = stringHelper[0].Trim();
                            await _PageViewModel.PersonSave();
                            RootStackLayout.Children.Clear();
                            RootStackLayout.Children.Add(SinglePersonStackLayout);

                            _CaptureImageCompleted.SetDelay(500);
                        }
                        else
                        {
                            _CaptureImageCompleted.SetDelay(100);
                        }

                        // Only the first usable Name region is processed.
                        break;
                    }
                    else
                    {
                        // Each non-Name region before the Name one sets the short delay again.
                        _CaptureImageCompleted.SetDelay(100);
                    }
                }
            }
            else
            {
                _CaptureImageCompleted.SetDelay(100);
            }
        }
        else if (_PageViewModel.IdType == Enums.GlobalDefaults.eIdTypes.drivers_license_front)
        {
            _PageViewModel.IdFrontPageFilePath = filePath;
            _PageViewModel.IdImageToProcess = filePath;

            // The photo is extracted only when front analysis reports success.
            if (await AnalyzeDriversLicenseFront(result))
            {
                await GetPhotoFromID(result);
            }
        }
        else
        {
            await AnalyzeDriversLicenseBack();
        }

        return;
    }
}
