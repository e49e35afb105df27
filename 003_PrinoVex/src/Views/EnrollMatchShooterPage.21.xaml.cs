/*
 * Sends a captured ID image to the Azure image analysis client for text and people, passes the
 * result to the dump and photo-extraction steps, then routes by the view model's IdType. Card
 * front and back images record the file path and run passport analysis, while a DoD card back runs
 * DoD analysis. Any exception is logged and swallowed, and the file stream is disposed in every
 * case.
 */
using Azure.AI.Vision.ImageAnalysis;
using Camera.MAUI;
using PrinoVex.Enums;
using PrinoVex.ViewModels;
using Microsoft.Extensions.Logging;
using Syncfusion.Maui.Core;
using Syncfusion.Maui.Inputs;
using System.IO;

namespace PrinoVex.Views;

public partial class EnrollMatchShooterPage : ContentPage
{
    private async Task AnalyzeID(string filePath)
    {
        _CaptureImageCompleted.Cancel();

        FileStream stream = null;
        MemoryStream memoryStreamImageSource = null;
        try
        {
            stream = File.OpenRead(filePath);
            ImageAnalysisOptions analysisOptions = new ImageAnalysisOptions();
            CancellationToken cancellationToken = CancellationToken.None;

            var analysisResult = await _imageAnalysisClient.AnalyzeAsync(
                BinaryData.FromStream(stream),
                VisualFeatures.Read | VisualFeatures.People,
                analysisOptions,
                cancellationToken);

            await DumpResultData(analysisResult);
            await GetPhotoFromID(analysisResult);

            // BinaryData.FromStream reads the stream to its end, so without rewinding, the copy
            // below would get no bytes.
            stream.Seek(0L, SeekOrigin.Begin);
            memoryStreamImageSource = new MemoryStream();
            await stream.CopyToAsync(memoryStreamImageSource);

            if (_PageViewModel.IdType == GlobalDefaults.eIdTypes.id_card_front)
            {
                _PageViewModel.IdFrontPageFilePath = filePath;
                _PageViewModel.IdImageToProcess = filePath;
                // A false result returns at once and skips the completed check below.
                if (!await AnalyzePassport())
                    return;
            }
            else if (_PageViewModel.IdType == GlobalDefaults.eIdTypes.id_card_back)
            {
                _PageViewModel.IdBackPageFilePath = filePath;
                _PageViewModel.IdImageToProcess = filePath;
                if (!await AnalyzePassport())
                    return;
            }
            else if (_PageViewModel.IdType == GlobalDefaults.eIdTypes.dod_card_back)
            {
                if (!await AnalyzeDodCard())
                    return;
            }

            // This is tested apart from the branches above, so it also applies when IdType was
            // already completed on entry.
            if (_PageViewModel.IdType == GlobalDefaults.eIdTypes.completed)
                _CaptureImageCompleted.SetDelay(100);
        }
        catch (Exception exc)
        {
            // The exception is logged here and not rethrown to the caller.
            _Log.LogError(exc, "This can be ignored as the user aborted the ID check.");
        }
        finally
        {
            if (stream != null)
                stream.Dispose();
        }
    }
}
