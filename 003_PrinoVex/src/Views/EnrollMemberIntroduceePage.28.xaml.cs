/*
 * Loads a captured image file, shows it as the page's avatar and sends a copy to the Azure image
 * analysis client, then passes the response to DumpResultData and navigates to the guest details
 * route. The page view model's GridGetGuestDetailsIsVisible flag is set while the work runs, and
 * _CaptureImageCompleted.SetDelay is called at the end whether or not the work succeeded.
 */
using Azure;
using Azure.AI.Vision.ImageAnalysis;
using PrinoVex.Services;
using System;
using System.Threading.Tasks;
using Microsoft.Maui.Graphics;
using PrinoVex.Models;
using System.IO;
using PrinoVex.ViewModels;
using Syncfusion.Maui.ListView;
using Plugin.Maui.Audio;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Media;
using Microsoft.Maui.Storage;
using Microsoft.Extensions.Logging;
using System.Threading;

namespace PrinoVex.Views;

public partial class EnrollMemberIntroduceePage : ContentPage
{

    private async Task ProcessAvatar(string filePath)
	{
        MemoryStream memoryStreamImageSource;
        MemoryStream memoryStreamVision;
        System.Threading.CancellationTokenSource cancellationTokenSource;
        ImageAnalysisOptions imageAnalysisOptions;
        try
        {
            // A missing file skips all the work, so only the finally step runs.
            if (File.Exists(filePath))
            {
                using (FileStream fileStream = new FileStream(filePath,
                                                              FileMode.Open,
                                                              FileAccess.Read,
                                                              FileShare.Read))
                {
                    _PageViewModel.GridGetGuestDetailsIsVisible = true;
                    // Two separate copies are made so the avatar image and the analysis call each
                    // read their own stream from the start.
                    memoryStreamVision = new MemoryStream();
                    await fileStream.CopyToAsync(memoryStreamVision);
                    // The first copy leaves the file position at the end, and without this rewind
                    // the second copy would get zero bytes.
                    fileStream.Seek(0, SeekOrigin.Begin);
                    memoryStreamImageSource = new MemoryStream();
                    await fileStream.CopyToAsync(memoryStreamImageSource);
                    // CopyToAsync leaves the stream at its end, so it is rewound before the image
                    // source reads it.
                    memoryStreamImageSource.Seek(0, SeekOrigin.Begin);
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        ImageAvatar.Source = ImageSource.FromStream(() => memoryStreamImageSource);
                    });
                    // BinaryData.FromStream reads from the current position, so the stream is
                    // rewound after the earlier copy.
                    memoryStreamVision.Seek(0, SeekOrigin.Begin);

                    cancellationTokenSource = new CancellationTokenSource();
                    // If the analysis call passes 30 seconds, the token is cancelled and the
                    // resulting exception is caught below.
                    cancellationTokenSource.CancelAfter(TimeSpan.FromSeconds(30));
                    imageAnalysisOptions = default(ImageAnalysisOptions);
                    Response<ImageAnalysisResult> response;
                    response = await vision.AnalyzeAsync(BinaryData.FromStream(memoryStreamVision),
                                                                         VisualFeatures.Tags |
                                                                         VisualFeatures.Caption |
                                                                         VisualFeatures.Objects |
                                                                         VisualFeatures.SmartCrops |
                                                                         VisualFeatures.Read |
                                                                         VisualFeatures.People,
                                                                         imageAnalysisOptions,
                                                                         cancellationTokenSource.Token);
                    await DumpResultData(response);
                    _PageViewModel.GridGetGuestDetailsIsVisible = false;
                    await Shell.Current.GoToAsync("//ProcessGuestDetails");
                }
            }
        }

        catch (Exception Ex)
        {
            // Any exception from file access, analysis, result dumping or navigation is logged
            // here rather than rethrown.
            _Log.LogError(Ex, "Enroll member page ProcessAvatar; Camera threw and error");
        }
        finally
        {
            // Runs on every path, including a missing file and a failed analysis.
            _CaptureImageCompleted.SetDelay(100);
        }

    }
}
