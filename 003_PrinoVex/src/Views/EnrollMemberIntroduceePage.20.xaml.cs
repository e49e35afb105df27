/*
 * Sends one image to the Azure AI Vision client, either as the bytes of a stream or as a URL,
 * using the analysis options from GlobalDefaults. It then clears the page view model's two detail
 * lists and writes the caption, dense captions, smart crops and detected people to the trace
 * output or the logger.
 */
using Azure.AI.Vision.ImageAnalysis;
using Azure;
using PrinoVex.Enums;
using Mollie.Api.Models.Payment.Response;
using static PrinoVex.Enums.GlobalDefaults;
using PrinoVex.Controls;
using Microsoft.Extensions.Logging;

namespace PrinoVex.Views;

public partial class EnrollMemberIntroduceePage : ContentPage
{
    // https://eastus.dev.cognitive.microsoft.com/docs/services/Cognitive_Services_Unified_Vision_API_2024-02-01/operations/61d65934cd35050c20f73ab6
    public async Task AnalyzeImageAsync(Stream image, string imageURL = null)
    {
        Response<ImageAnalysisResult> result;
        // A null imageURL means the stream is read into BinaryData and sent; otherwise the stream
        // argument is ignored and the image is fetched from the URL.
        if (imageURL == null)
            result = _Client.Analyze(BinaryData.FromStream(image),
 GlobalDefaults._imageAnalysisOptions);
            
        else
            result = _Client.Analyze(new Uri(imageURL), GlobalDefaults._imageAnalysisOptions);

        _Log.LogInformation($"Image analyzed.");
        // The lists are cleared only after Analyze returns, so if Analyze throws, earlier entries
        // stay.
        _PageViewModel.ID_DetailsList.Clear();
        _PageViewModel.ID_ImageDetailsList.Clear();
        // Analyze result
        int imagewidth = result.Value.Metadata.Width;
        int imageheight = result.Value.Metadata.Height;


        System.Diagnostics.Trace.WriteLine("Image analysis results:");
        System.Diagnostics.Trace.WriteLine(
            $" Metadata: Model: {result.Value.ModelVersion} Image dimensions: {result.Value.Metadata.Width} x {result.Value.Metadata.Height}");
        // F4 prints four decimals, so a confidence of 0.87654 appears as 0.8765.
        System.Diagnostics.Trace.WriteLine($" Caption: {result.Value.Caption.Text}, Confidence: {result.Value.Caption.Confidence:F4}");

        System.Diagnostics.Trace.WriteLine($" Dense Captions:");
        // Dense captions are skipped when the result holds none.
        if (result.Value.DenseCaptions != null)
        {
            foreach (DenseCaption denseCaption in result.Value.DenseCaptions.Values)
            {
                // Dense caption lines go to the logger, while the other sections go to Trace.
                _Log.LogInformation($"   Region: '{denseCaption.Text}', Confidence: {denseCaption.Confidence:F4}, Bounding box: {denseCaption.BoundingBox}");
            }
        }

        System.Diagnostics.Trace.WriteLine($" SmartCrops:");
        foreach (CropRegion cropRegion in result.Value.SmartCrops.Values)
        {
            System.Diagnostics.Trace.WriteLine($"   Aspect ratio: {cropRegion.AspectRatio}, Bounding box: {cropRegion.BoundingBox}");
        }

        System.Diagnostics.Trace.WriteLine($" People:");
        foreach (DetectedPerson person in result.Value.People.Values)
            System.Diagnostics.Trace.WriteLine($"   Bounding box {person.BoundingBox}, Confidence {person.Confidence:F4}");
    }
}
