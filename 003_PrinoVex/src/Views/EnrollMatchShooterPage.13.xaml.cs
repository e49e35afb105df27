/*
 * Sends a local image to the Azure AI Vision image analysis service and writes each returned
 * result category to diagnostic trace output. AnalyzeImageAsync builds a client from an endpoint
 * and key held on Scan, reads the image bytes, awaits one analysis call requesting all visual
 * features, then prints tags, detected objects, dense captions, people, smart crops and recognized
 * text. Dense captions go through the page's _Log logger instead of Trace.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Azure;
using Azure.AI.Vision.ImageAnalysis;
using Microsoft.Extensions.Logging;

namespace PrinoVex.Views;

public partial class EnrollMatchShooterPage : ContentPage
{
    async Task AnalyzeImageAsync()
    {
        string endpoint = Scan.TV_AI_ImageAnalysis_Endpoint;
        string key      = Scan.TV_AI_ImageAnalysis_1;

        var client = new ImageAnalysisClient(
            endpoint: new Uri(endpoint),
            credential: new AzureKeyCredential(key));

        // The relative path "sample.png" resolves against the process working directory, and the
        // whole file is read into memory before the request is sent.
        Response<ImageAnalysisResult> result = await client.AnalyzeAsync(
            image: BinaryData.FromBytes(await File.ReadAllBytesAsync("sample.png")),
            visualFeatures: VisualFeatures.All);

        System.Diagnostics.Trace.WriteLine(" Tags:");
        // F4 prints confidences to four decimals, so 0.98765 appears as 0.9877.
        foreach (var tag in result.Value.Tags.Values)
            System.Diagnostics.Trace.WriteLine($"   [{tag.Confidence:F4}] '{tag.Name}'");

        System.Diagnostics.Trace.WriteLine(" Objects:");
        // A detected object can carry several tags, but only the first one is printed.
        foreach (var detect in result.Value.Objects.Values)
            System.Diagnostics.Trace.WriteLine($"   [{detect.Tags.First().Confidence:F4}] {detect.Tags.First().Name}");

        System.Diagnostics.Trace.WriteLine(" DenseCaptions:");
        foreach (var densecaption in result.Value.DenseCaptions.Values)
            _Log.LogInformation($"   Region: '{densecaption.Text}', Confidence: {densecaption.Confidence:F4}, Bounding box: {densecaption.BoundingBox}");

        System.Diagnostics.Trace.WriteLine(" People:");
        foreach (var person in result.Value.People.Values)
            System.Diagnostics.Trace.WriteLine($"   [{person.Confidence:F4}] {person.BoundingBox}");

        System.Diagnostics.Trace.WriteLine(" SmartCrops:");
        foreach (var smartCrop in result.Value.SmartCrops.Values)
            System.Diagnostics.Trace.WriteLine($"   [{smartCrop.Confidence:F4}] {smartCrop.BoundingBox}");

        System.Diagnostics.Trace.WriteLine(" Text:");
        // SelectMany flattens the blocks, so lines print in block order, each followed by its
        // words.
        foreach (var line in result.Value.Read.Blocks.SelectMany(block => block.Lines))
        {
            System.Diagnostics.Trace.WriteLine($"   Line: '{line.Text}', Bounding Polygon: [{string.Join(" ", line.BoundingPolygon)}]");
            foreach (var word in line.Words)
                System.Diagnostics.Trace.WriteLine($"     Word: '{word.Text}', Bounding Polygon: [{string.Join(" ", word.BoundingPolygon)}], Confidence {word.Confidence:F4}");
        }
    }
}
