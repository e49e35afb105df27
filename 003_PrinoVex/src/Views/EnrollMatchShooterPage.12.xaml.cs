using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Azure.AI.Vision.ImageAnalysis;
using Camera.MAUI;
using PrinoVex.Enums;
using PrinoVex.Helpers;
using PrinoVex.ViewModels;
using Microsoft.Maui.Controls;
using static PrinoVex.Enums.GlobalDefaults;
#if ANDROID
using Android.Media;
#endif
#if IOS
using Microsoft.Maui.Platform;
#endif

namespace PrinoVex.Views
{
    public partial class EnrollMatchShooterPage : ContentPage
    {
        async Task DoImageAnalysis()
        {
            try
            {
                // Create a client
                var imageAnalysisClient = new ImageAnalysisClient(new Uri(Global.selectedLicense.ApiEndpoint), new Azure.AzureKeyCredential(Global.selectedLicense.ApiKey));

                // Define visual features to analyze
                VisualFeatures features = VisualFeatures.Caption | VisualFeatures.DenseCaptions | VisualFeatures.Tags | VisualFeatures.Objects | VisualFeatures.People | VisualFeatures.SmartCrops | VisualFeatures.Read;

                if (string.IsNullOrEmpty(_PageViewModel.ID_ImagePath))
                    return;

                if (!File.Exists(_PageViewModel.ID_ImagePath))
                    return;

                // Analyze image
                var result = await imageAnalysisClient.AnalyzeAsync(BinaryData.FromStream(File.OpenRead(_PageViewModel.ID_ImagePath)), features);

                // Print caption results to the console
#if ANDROID
                // Use Android logging
                Android.Util.Log.Info("PrinoVex", "Image analysis results:");
                Android.Util.Log.Info("PrinoVex", $" Caption: '{result.Value.Caption.Text}'");
                Android.Util.Log.Info("PrinoVex", $" Dense Captions: ");
                foreach (DenseCaption denseCaption in result.Value.DenseCaptions.Values)
                {
                    Android.Util.Log.Info("PrinoVex", $"   Caption: '{denseCaption.Text}', Bounding box: {denseCaption.BoundingBox}");
                }
                Android.Util.Log.Info("PrinoVex", $" Tags: ");
                foreach (var tag in result.Value.Tags.Values)
                {
                    Android.Util.Log.Info("PrinoVex", $"   Tag: '{tag.Name}', Confidence: {tag.Confidence}");
                    _PageViewModel.ID_ImageDetailsList.Add(tag.Name.ToLower());
                }
                Android.Util.Log.Info("PrinoVex", $" Objects: ");
                foreach (DetectedObject detectedObject in result.Value.Objects.Values)
                {
                    foreach (DetectedTag objTag in detectedObject.Tags)
                    {
                        _PageViewModel.ID_ImageDetailsList.Add(objTag.Name.ToLower());
                        Android.Util.Log.Info("PrinoVex", $"   Object: '{objTag.Name}', Bounding box: {detectedObject.BoundingBox}");
                    }
                }
                Android.Util.Log.Info("PrinoVex", $" Crop Suggestions: ");
                foreach (CropRegion cropRegion in result.Value.SmartCrops.Values)
                {
                    Android.Util.Log.Info("PrinoVex", $"   Aspect ratio: {cropRegion.AspectRatio}, Bounding box: {cropRegion.BoundingBox}");
                }
                Android.Util.Log.Info("PrinoVex", $" People: ");
                foreach (DetectedPerson person in result.Value.People.Values)
                {
                    Android.Util.Log.Info("PrinoVex", $"   Person: Bounding box {person.BoundingBox}, Confidence: {person.Confidence:F4}");
                }
                Android.Util.Log.Info("PrinoVex", $" Text: ");
                foreach (DetectedTextLine line in result.Value.Read.Blocks.SelectMany(b => b.Lines))
                {
                    Android.Util.Log.Info("PrinoVex", $"   Line: '{line.Text}', Bounding Polygon: [{string.Join(" ", line.BoundingPolygon)}]");
                }
#elif IOS
                // Use console output for iOS
                Console.WriteLine("PrinoVex: Image analysis results:");
                Console.WriteLine($" Caption: '{result.Value.Caption.Text}'");
                Console.WriteLine($" Dense Captions: ");
                foreach (DenseCaption denseCaption in result.Value.DenseCaptions.Values)
                {
                    Console.WriteLine($"   Caption: '{denseCaption.Text}', Bounding box: {denseCaption.BoundingBox}");
                }
                Console.WriteLine($" Tags: ");
                foreach (var tag in result.Value.Tags.Values)
                {
                    Console.WriteLine($"   Tag: '{tag.Name}', Confidence: {tag.Confidence}");
                    _PageViewModel.ID_ImageDetailsList.Add(tag.Name.ToLower());
                }
                Console.WriteLine($" Objects: ");
                foreach (DetectedObject detectedObject in result.Value.Objects.Values)
                {
                    foreach (DetectedTag objTag in detectedObject.Tags)
                    {
                        _PageViewModel.ID_ImageDetailsList.Add(objTag.Name.ToLower());
                        Console.WriteLine($"   Object: '{objTag.Name}', Bounding box: {detectedObject.BoundingBox}");
                    }
                }
                Console.WriteLine($" Crop Suggestions: ");
                foreach (CropRegion cropRegion in result.Value.SmartCrops.Values)
                {
                    Console.WriteLine($"   Aspect ratio: {cropRegion.AspectRatio}, Bounding box: {cropRegion.BoundingBox}");
                }
                Console.WriteLine($" People: ");
                foreach (DetectedPerson person in result.Value.People.Values)
                {
                    Console.WriteLine($"   Person: Bounding box {person.BoundingBox}, Confidence: {person.Confidence:F4}");
                }
                Console.WriteLine($" Text: ");
                foreach (DetectedTextLine line in result.Value.Read.Blocks.SelectMany(b => b.Lines))
                {
                    Console.WriteLine($"   Line: '{line.Text}', Bounding Polygon: [{string.Join(" ", line.BoundingPolygon)}]");
                }
#elif WINDOWS
                // Use Trace.WriteLine
                Trace.WriteLine("PrinoVex: Image analysis results:");
                Trace.WriteLine($" Caption: '{result.Value.Caption.Text}'");
                Trace.WriteLine($" Dense Captions: ");
                foreach (DenseCaption denseCaption in result.Value.DenseCaptions.Values)
                {
                    Trace.WriteLine($"   Caption: '{denseCaption.Text}', Bounding box: {denseCaption.BoundingBox}");
                }
                Trace.WriteLine($" Tags: ");
                foreach (var tag in result.Value.Tags.Values)
                {
                    Trace.WriteLine($"   Tag: '{tag.Name}', Confidence: {tag.Confidence}");
                    _PageViewModel.ID_ImageDetailsList.Add(tag.Name.ToLower());
                }
                Trace.WriteLine($" Objects: ");
                foreach (DetectedObject detectedObject in result.Value.Objects.Values)
                {
                    foreach (DetectedTag objTag in detectedObject.Tags)
                    {
                        _PageViewModel.ID_ImageDetailsList.Add(objTag.Name.ToLower());
                        Trace.WriteLine($"   Object: '{objTag.Name}', Bounding box: {detectedObject.BoundingBox}");
                    }
                }
                Trace.WriteLine($" Crop Suggestions: ");
                foreach (CropRegion cropRegion in result.Value.SmartCrops.Values)
                {
                    Trace.WriteLine($"   Aspect ratio: {cropRegion.AspectRatio}, Bounding box: {cropRegion.BoundingBox}");
                }
                Trace.WriteLine($" People: ");
                foreach (DetectedPerson person in result.Value.People.Values)
                {
                    Trace.WriteLine($"   Person: Bounding box {person.BoundingBox}, Confidence: {person.Confidence:F4}");
                }
                Trace.WriteLine($" Text: ");
                foreach (DetectedTextLine line in result.Value.Read.Blocks.SelectMany(b => b.Lines))
                {
                    Trace.WriteLine($"   Line: '{line.Text}', Bounding Polygon: [{string.Join(" ", line.BoundingPolygon)}]");
                }
#else
                // Fallback for other platforms
                System.Diagnostics.Debug.WriteLine("PrinoVex: Image analysis results:");
                System.Diagnostics.Debug.WriteLine($" Caption: '{result.Value.Caption.Text}'");
                System.Diagnostics.Debug.WriteLine($" Dense Captions: ");
                foreach (DenseCaption denseCaption in result.Value.DenseCaptions.Values)
                {
                    System.Diagnostics.Debug.WriteLine($"   Caption: '{denseCaption.Text}', Bounding box: {denseCaption.BoundingBox}");
                }
                System.Diagnostics.Debug.WriteLine($" Tags: ");
                foreach (var tag in result.Value.Tags.Values)
                {
                    System.Diagnostics.Debug.WriteLine($"   Tag: '{tag.Name}', Confidence: {tag.Confidence}");
                    _PageViewModel.ID_ImageDetailsList.Add(tag.Name.ToLower());
                }
                System.Diagnostics.Debug.WriteLine($" Objects: ");
                foreach (DetectedObject detectedObject in result.Value.Objects.Values)
                {
                    foreach (DetectedTag objTag in detectedObject.Tags)
                    {
                        _PageViewModel.ID_ImageDetailsList.Add(objTag.Name.ToLower());
                        System.Diagnostics.Debug.WriteLine($"   Object: '{objTag.Name}', Bounding box: {detectedObject.BoundingBox}");
                    }
                }
                System.Diagnostics.Debug.WriteLine($" Crop Suggestions: ");
                foreach (CropRegion cropRegion in result.Value.SmartCrops.Values)
                {
                    System.Diagnostics.Debug.WriteLine($"   Aspect ratio: {cropRegion.AspectRatio}, Bounding box: {cropRegion.BoundingBox}");
                }
                System.Diagnostics.Debug.WriteLine($" People: ");
                foreach (DetectedPerson person in result.Value.People.Values)
                {
                    System.Diagnostics.Debug.WriteLine($"   Person: Bounding box {person.BoundingBox}, Confidence: {person.Confidence:F4}");
                }
                System.Diagnostics.Debug.WriteLine($" Text: ");
                foreach (DetectedTextLine line in result.Value.Read.Blocks.SelectMany(b => b.Lines))
                {
                    System.Diagnostics.Debug.WriteLine($"   Line: '{line.Text}', Bounding Polygon: [{string.Join(" ", line.BoundingPolygon)}]");
                }
#endif

                if (_PageViewModel.IdType == eIdTypes.id_card_back)
                {
                    _PageViewModel.ID_ImageDetailsList.Add("achterzijde");
                }
                else
                {
                    _PageViewModel.ID_ImageDetailsList.Add("voorzijde");
                }

                await _PageViewModel.CreatePersonFromBase64_01Async(Global.TrialLicenseGroup.TrialGroupId, _PageViewModel, _PageViewModel.ID_ImagePath);



                if (_PageViewModel.IdType == eIdTypes.id_card_front)
                {
                    _PageViewModel.IdType = eIdTypes.id_card_back;
                    _PageViewModel.ShowIdFrontImageState = false;
                    if (((Label)MainIdTitleFrame.FindByName("MainIdTitleLabel")) != null)
                        ((Label)MainIdTitleFrame.FindByName("MainIdTitleLabel")).Text = strGlobal.str_Back_Side;
                    ImagesHelper.PlayRingtoneFile("Applause.mp3");

                    // The Azure AI Vision is ignoring the front and back of the ID card and is simply detecting the face.
                    // So we need to manually clear the ResultDetails list for the back side of the ID card.
                    _PageViewModel.ID_ImageDetailsList.Clear();

                    // We clear the file path for the back ID image.
                    _PageViewModel.ID_ImagePath = "";
                }
                else
                {
                    _PageViewModel.IdType = eIdTypes.id_card_front;
                }
            }
            catch (Exception exAnalysis)
            {
                string strAnalysisEx = exAnalysis.Message;
                await Navigation.PopAsync();

                return;
            }
        }

        private async Task TakePictureAsync()
        {
            try
            {
                await CapturedIdCameraView.StopCameraAsync();

                // RETURN TO THE PREVIOUS SCREEN
                await Navigation.PopAsync();
            }
            catch (Exception)
            {
            }
        }
    }

}
