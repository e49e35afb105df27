/*
 * Loads a bundled image, sends its bytes to Azure AI Vision image analysis and writes the results
 * to the debug output. Tags, objects, dense captions and read lines are printed only when their
 * lowercased text contains "paspoort" or "driver", while the caption, people and crop regions are
 * printed without filtering. The analyzer is rebuilt by CreateImageAnalyzer and stored in
 * _imageAnalysis on every run, and nothing is returned.
 */
using System.Diagnostics;
using System.Text;
using Azure.AI.Vision.ImageAnalysis;
using PrinoVex.Models;

namespace PrinoVex.Views;

public partial class EnrollMemberIntroduceePage : ContentPage
{
	//--- Methoden ---
	private async Task AnalyzeLocalFileAsync()
	{
		ImageSource imageS = ImageSource.FromFile("id_kaart_1.png");
		// ReadFileBytesAsync turns the ImageSource into a raw byte array, which
		// BinaryData.FromBytes wraps for the request.
		byte[] bytes = await ReadFileBytesAsync(imageS);

		_imageAnalysis = CreateImageAnalyzer();

		// GenderNeutralCaption changes the wording of the caption and dense caption texts.
		ImageAnalysisOptions opt = new()
		{
			GenderNeutralCaption = true
		};

		// Each VisualFeatures flag combined with | requests one result section, and the loops
		// below read every one of them.
		ImageAnalysisResult result = await _imageAnalysis.AnalyzeAsync(BinaryData.FromBytes(bytes),
														VisualFeatures.Caption | VisualFeatures.Read | VisualFeatures.Tags | VisualFeatures.Objects | VisualFeatures.DenseCaptions | VisualFeatures.People | VisualFeatures.SmartCrops, opt);

		Debug.WriteLine("		");
		Debug.WriteLine($" Image analysis results for: '{imageS}'");
		Debug.WriteLine("		");
		
		Debug.WriteLine($" Analysis Results:");
		Debug.WriteLine($"  Captions:");   // één caption per afbeelding
		Debug.WriteLine(result.Caption.Text);

		Debug.WriteLine($"  Tags:");
		foreach (DetectedTag? gg in result.Tags.Values)
		{
            // Lowercasing makes the match case-insensitive, so a tag named "Driver" is printed
            // too.
            string? str = gg.Name.ToLower();
			if (str.Contains("paspoort") || str.Contains("driver"))
            {
				Debug.WriteLine($"   Tag: '{gg.Name}', Confidence: {gg.Confidence:F4}");
            }
			
		}

		Debug.WriteLine("  Objects:");
		foreach (DetectedObject detectedObject in result.Objects.Values)
		{
			// Only the first tag of each object is checked, so a matching label in a later tag is
			// not printed.
			string caps = detectedObject.Tags.FirstOrDefault().Name.ToLower();
			if (caps.Contains("paspoort") || caps.Contains("driver"))
			{
                Debug.WriteLine($"   Object:   {detectedObject.Tags.FirstOrDefault().Name}");
                Debug.WriteLine($"     BoundingBox: [{detectedObject.BoundingBox}]");
            }			
        }

		Debug.WriteLine("  Dense Captions:");
		foreach (DenseCaption denseCaption in result.DenseCaptions.Values)
		{
			string caps = denseCaption.Text.ToString().ToLower();
			if (caps.Contains("paspoort") || caps.Contains("driver"))
			{
                Debug.WriteLine($"   Caption: '{denseCaption.Text}', Confidence: {denseCaption.Confidence:F4}");
                Debug.WriteLine($"     BoundingBox: [{denseCaption.BoundingBox}]");
            }			
        }

		Debug.WriteLine("  Read lines:");
		foreach (DetectedTextLine line in result.Read.Blocks.SelectMany(block => block.Lines))
		{
			string caps = line.Text.ToString().ToLower();
			if (caps.Contains("paspoort") || caps.Contains("driver"))
			{
                Debug.WriteLine($"   Read: '{line.Text}'");

                Debug.WriteLine("  Bounding polygon points:");
                StringBuilder sb = new();

                // Each polygon point is appended as "[x,y] " so the whole outline prints on one
                // line.
                foreach (ImagePoint point in line.BoundingPolygon)
                {
                    sb.Append($"[{point.X},{point.Y}] ");
                }
                Debug.WriteLine("  " + sb.ToString());
            }
							
        }

		Debug.WriteLine("  People:");
		foreach (DetectedPerson person in result.People.Values)
		{
			if (person != null)
			{
                Debug.WriteLine($"   Person: Confidence: {person.Confidence}, Bounding box [{person.BoundingBox}]");
            }
			
        }

		Debug.WriteLine("  Crop regions:");
		foreach (CropRegion cropRegion in result.SmartCrops.Values)
		{
            // Trace.WriteLine, unlike Debug.WriteLine, also writes in builds that define TRACE but
            // not DEBUG.
            Trace.WriteLine($"   Aspect ratio: {cropRegion.AspectRatio}, Bounding box: {cropRegion.BoundingBox}");
        }
    }
}
