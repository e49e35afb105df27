/*
 * Turns an Azure image analysis response into entries for the page's view model and writes the
 * whole result to the trace log. ExecuteFileHelp empties both detail lists, then fills
 * ID_ImageDetailsList with dense caption texts and ID_DetailsList with the first tag name of each
 * detected object. Tags, crop regions, people and read text are only traced, not stored.
 */
using Azure;
using Azure.AI.Vision.ImageAnalysis;
using PrinoVex.Common;
using PrinoVex.Enums;
using PrinoVex.GunCage.Controls;
using PrinoVex.Models;
using PrinoVex.Services;
using PrinoVex.ViewModels;
using PrinoVex.Views;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace PrinoVex.Views
{
    public partial class EnrollMatchShooterPage : ContentPage
    {
        private async Task ExecuteFileHelp(Response<ImageAnalysisResult> result)
        {
            // Both lists are cleared first so they hold only this image's results instead of
            // adding to those of an earlier analysis.
            _PageViewModel.ID_DetailsList.Clear();
            _PageViewModel.ID_ImageDetailsList.Clear();
            // Get the image and image resolution in pixels.
            int imageWidth = result.Value.Metadata.Width;
            int imageHeight = result.Value.Metadata.Height;
            Trace.WriteLine("Image analysis results:");
            Trace.WriteLine($" Metadata: Model: {result.Value.ModelVersion} Image dimensions: {result.Value.Metadata.Width} x {result.Value.Metadata.Height}");
            Trace.WriteLine($" Caption: {result.Value.Caption.Text}, Confidence: {result.Value.Caption.Confidence:F4}");
            Trace.WriteLine(" Dense Captions:");
            if (result.Value.DenseCaptions != null)
            {
                // Each dense caption becomes one ID_ImageDetails holding only its text, so three
                // captions give three entries.
                foreach (var caption in result.Value.DenseCaptions.Values)
                {
                    ID_ImageDetails l_ImageDetails_OBJ = null;
                    l_ImageDetails_OBJ = new ID_ImageDetails();
                    l_ImageDetails_OBJ.ID = caption.Text;
                    _PageViewModel.ID_ImageDetailsList.Add(l_ImageDetails_OBJ);
                }
            }
            Trace.WriteLine($" Tags: {result.Value.Tags.Values.Count}");
            foreach (DetectedTag tag in result.Value.Tags.Values)
            {
                Trace.WriteLine($"   '{tag.Name}', Confidence: {tag.Confidence:F4}");
            }
            Trace.WriteLine($" Objects: {result.Value.Objects.Values.Count}");
            foreach (DetectedObject detectedObject in result.Value.Objects.Values)
            {
                Trace.WriteLine($"   '{detectedObject.Tags.First().Name}', Bounding box {detectedObject.BoundingBox}, Confidence: {detectedObject.Tags.First().Confidence:F4}");

                // Only the first tag of each object is kept: an object tagged "person" then "man"
                // adds one entry with ID "person".
                string tagName = detectedObject.Tags.First().Name;
                string boundingBox = detectedObject.BoundingBox.ToString();
                ID_Details l_ID_Details_OBJ = new ID_Details();
                l_ID_Details_OBJ.ID = tagName;
                _PageViewModel.ID_DetailsList.Add(l_ID_Details_OBJ);
            }
            Trace.WriteLine($" Crop regions suggested: {result.Value.CropRegions.Values.Count}");
            // Crop regions, like the people below, are written to the trace and not passed to the
            // view model.
            foreach (CropRegion cropRegion in result.Value.CropRegions.Values)
            {
                Trace.WriteLine($"   {cropRegion.AspectRatio}, Bounding box {cropRegion.BoundingBox}");
            }
            Trace.WriteLine($" People: {result.Value.People.Values.Count}");
            foreach (DetectedPerson person in result.Value.People.Values)
            {
                Trace.WriteLine($"   Person: Bounding box {person.BoundingBox.ToString()}, Confidence: {person.Confidence:F4}");
            }
            Trace.WriteLine($" Text:");
            if (result.Value.Read != null)
            {
                // SelectMany flattens every block into its lines, so lines from all blocks are
                // traced in block order.
                foreach (DetectedTextLine line in result.Value.Read.Blocks.SelectMany(b => b.Lines))
                {
                    Trace.WriteLine($"   Line: '{line.Text}', Bounding Polygon: [{string.Join(" ", line.BoundingPolygon)}]");
                }
            }
        }
    }
}
