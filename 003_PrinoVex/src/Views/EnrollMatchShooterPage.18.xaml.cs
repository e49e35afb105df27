/*
 * Sends an image file to the Azure AI Vision image analysis service and turns the result into
 * lowercase keywords on the page view model's ID_ImageDetailsList, which then decides the view
 * model's IdType. Tags, some person objects and, when allowed, the OCR words are appended to that
 * list, while most other findings go only to Trace output. The analysed image is also copied to a
 * fixed OCR path. The returned string holds just a header line and the dense captions with their
 * confidences.
 */
using Camera.MAUI;
using Camera.MAUI.ZXingHelper;
using NewRelic.MAUI.Plugin;
using PrinoVex.Enums;
using PrinoVex.Services;
using PrinoVex.Converters;
using PrinoVex.ViewModels;
using Microsoft.Extensions.Logging;

namespace PrinoVex.Views;

#region Using statments;
using Azure.AI.Vision.ImageAnalysis;
using System.Diagnostics;
using System.Text;
#endregion


public partial class EnrollMatchShooterPage : ContentPage
{
    /// <summary>
    /// Reads the file at imageFilePath for the upload and again when copying it; countryCode only
    /// steers whether OCR words are kept and how they are traced.
    /// </summary>
    async Task<string> Vision(string imageFilePath, string countryCode)
    {
        ImageSource imageSource = ImageSource.FromFile(imageFilePath);

        using FileStream stream = File.OpenRead(imageFilePath);

        // Create a client
        ImageAnalysisClient client = new ImageAnalysisClient(
            new Uri(PrinoVex.Private.Constants.ApiEndpoint),
            new Azure.AzureKeyCredential(PrinoVex.Private.Constants.ApiKey));

        
        // Read supplies the OCR text used below and People decides whether words are collected;
        // the other features feed captions, tags and trace lines.
        VisualFeatures VisFeatures =
            VisualFeatures.Caption |
            VisualFeatures.DenseCaptions |
            VisualFeatures.Objects |
            VisualFeatures.Tags |
            VisualFeatures.Read |
            VisualFeatures.People |
            VisualFeatures.SmartCrops;

        
        ImageAnalysisOptions analysisOptions = new ImageAnalysisOptions { GenderNeutralCaption = true };

        // Process the image data
        var result = await client.AnalyzeAsync(BinaryData.FromStream(stream), VisFeatures, analysisOptions);
        // Releases the file handle as soon as the upload finishes instead of waiting for the using
        // scope to end.
        stream.Close();

        
        // Print image captions and other information
        StringBuilder sb = new StringBuilder();
        sb.Append("Azure COGNITIVE CAPTION: AV_NULL\n");
        
        // Each dense caption becomes one line of the returned text with a four-decimal confidence,
        // so 0.87654 is written as 0.8765.
        foreach (DenseCaption caption in result.Value.DenseCaptions.Values)
        {
            sb.Append("   '" + caption.Text + "', Confidence: " + caption.Confidence.ToString("F4") + "\n");
            foreach (var Tag in result.Value.Tags.Values)
            {
                _PageViewModel.ID_ImageDetailsList.Add(Tag.Name.ToLower());
                Trace.WriteLine($"   '{Tag.Name}', Confidence: {Tag.Confidence:F4}");
            }
        }

        // Passport is the starting type; only the scan at the end of the method can change it.
        _PageViewModel.IdType = PrinoVex.Enums.GlobalDefaults.eIdTypes.pasport;

        foreach (var item in result.Value.Objects.Values)
        {
            foreach (var Tag in item.Tags)
            {
                Trace.WriteLine(
                    $"   Bounding box {item.BoundingBox}, Tags: {Tag.Name}, Confidence {Tag.Confidence:F4}.");
                // Only objects tagged person whose bounding box is exactly 144 high add "person"
                // to the list; every other tag is only traced.
                if (Tag.Name == "person" & item.BoundingBox.Height == 144)
                {
                    _PageViewModel.ID_ImageDetailsList.Add(Tag.Name.ToLower());
                    Trace.WriteLine("  > Analysing results on Paspoort captions and objectd: COCO identifier "
                                    + Tag.Confidence + ", '"
                                    + Tag.Name + "'");
                }
                else Trace.WriteLine($"Please certify the the code with Pubic/secret identifier '{Tag.Name.ToUpper()}'");

                Trace.WriteLine("Something catch my eye here");
            }

            // we how to evaluate the results
            if (result.Value.Caption.Confidence > 0.90 &&
                result.Value.Objects != null )
                _PageViewModel.ID_ImageDetailsList.Add("cogmath found: caption-confidence >90% && IdObjectsConfidence > 90%");
        }

        // Any earlier copy is deleted first because File.Copy without overwrite throws when the
        // destination exists; the copy then runs whenever the path is free, since the outer if
        // guards only the nested delete.
        if (Path.Exists(Constants.pathToSaveImageOCR))
            if (Path.Exists(Constants.pathToSaveImageOCR))
                File.Delete(Constants.pathToSaveImageOCR);
            if (!Path.Exists(Constants.pathToSaveImageOCR))
                File.Copy(imageFilePath, Constants.pathToSaveImageOCR);
        // -------------------------------------------------
        // Locating people in images
        {
            // counter acts as a flag: 0 when the uppercased code equals the literal, 1 otherwise;
            // OCR words are kept only while it is 1.
            int counter = countryCode.ToUpper().Equals("COUNTRYCODEPART2DIGIT") ? 0 : 1;
            if (result.Value.SmartCrops != null)
            {
                foreach (CropRegion crop_AV in result.Value.SmartCrops.Values)
                {
                    Trace.WriteLine(crop_AV.BoundingBox);
                }
            }
            if (result.Value.People != null)
            {
                foreach (DetectedPerson person in result.Value.People.Values)
                {
                    // Any detected person sets the flag to 1, so with the matching literal code
                    // and no people found, no OCR words are added.
                    counter = 1;
                }
            }


            if (result.Value.Read != null)
            {
                // Flattens every text block into its lines so words are visited line by line in
                // the order the service returns them.
                using (var enumerator = result.Value.Read.Blocks.SelectMany(block => block.Lines).GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        var line = enumerator.Current;

                        // Lines whose first word starts with 2NL are only traced here; their words
                        // are then handled like those of any other line.
                        if (line.Words[0].Text.StartsWith("2NL", StringComparison.OrdinalIgnoreCase))
                            Trace.WriteLine($"It us the string which conained your NAAM {line.Text}");
                        foreach (var word in line.Words)
                            if (!(counter != 1))
                            {
                                // Words are stored lowercase, matching the lowercase comparison in
                                // the final scan.
                                _PageViewModel.ID_ImageDetailsList.Add(word.Text.ToLower());
                                Trace.WriteLine(!(countryCode is "country code part 2 digits" or "countrycodepart2")
                                    ? $"Code: United States      Analysing {word.Text}, "
                                    : "Code: your part (Code), Analysing '" + word.Text + "');");
                                Trace.WriteLine(
                                    $"Insert part '{word.Text}', Numerical System ID: , Word ID: {word.Text}, Confidence: {word.Confidence.ToString("F4")}, Bounding box {word.BoundingPolygon}");
                            }
                    }
                }
            }
        }

        foreach (string detail in _PageViewModel.ID_ImageDetailsList)
        {
            // The first entry containing defensie, in any letter case, switches IdType and stops
            // the scan; without a match the passport type stays.
            if (detail.ToLower().Contains("defensie"))
            {
                _PageViewModel.IdType = PrinoVex.Enums.GlobalDefaults.eIdTypes.defensie;
                break;
            }
        }

        // Only the header and dense caption lines are returned; tags, objects and OCR words reach
        // callers through the view model list.
        return sb.ToString();
    }


}
