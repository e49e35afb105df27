/*
 * Handles the ID card steps of member enrollment on the kiosk-style page. The front-side handler
 * takes an image path, either passed in or picked through GetFotoReaderFile, and checks it with
 * AnalyzeIdCardFront. It then captures a second photo, shows it on IdFrontPage and sends it to
 * Azure image analysis with a 30-second limit. Any failure or timeout on that path opens the
 * on-screen QWERTY keyboard so the birth place can be typed by hand. The back-side handler runs
 * AnalyzeIdCard and reports the outcome to New Relic, calling a follow-up step only on success.
 */
using Azure;
using Azure.AI.Vision.ImageAnalysis;
using Camera.MAUI;
using PrinoVex.Enums;
using PrinoVex.Interfaces;
using PrinoVex.Models;
using PrinoVex.ViewModels;
using Microsoft.Extensions.Logging;
using NewRelic.MAUI;
using Syncfusion.Maui.Buttons;
using Syncfusion.Maui.Inputs;
using System.Net.Http.Headers;
using System.Text.Json;

namespace PrinoVex.Views;

public partial class EnrollMemberIntroduceePage : ContentPage
{
    /// <summary>
    /// Unlike ShowBirthPlaceKeyboard, this empties BirthPlace first and leaves _CtsQwerty
    /// untouched.
    /// </summary>
    async Task ClearAndShowBirthPlaceKeyboard()
    {
        _PageViewModel.BirthPlace = "";
        _PageViewModel.KeyboardTitle = "Vul de geboorteplaats in:";
        _PageViewModel.QwertyKeyboardCtrlIsVisible = true;
        QwertyKeyboardCtrl.SetFocus();
    }
    private void ShowBirthPlaceKeyboard()
    {
        // Replaces _CtsQwerty with a fresh source each time the keyboard opens, so earlier
        // cancellation does not carry over.
        _CtsQwerty = new CancellationTokenSource();
        _PageViewModel.KeyboardTitle = "Vul de geboorteplaats in:";
        _PageViewModel.QwertyKeyboardCtrlIsVisible = true;
        QwertyKeyboardCtrl.SetFocus();
    }
    private void PrepareIdCardBackCapture()
    {
        // Hides the photo grid and marks the back side before capture; ProcessIdCardBack makes the
        // grid visible again.
        _PageViewModel.GridIdPhotoIsVisible = false;
        _PageViewModel.IdType = GlobalDefaults.eIdTypes.dod_card_back;
        _CaptureImageCompleted.SetDelay(1000);
    }

    private async void ProcessIdCardFront(string? optionalFilePath)
    {
        // The logger is resolved on every call, under the MainWindow category.
        _Log = MAUIApp.ServiceProvider.GetService<ILogger<MainWindow>>();

        // The metric, custom event and log entry are all skipped unless Information logging is
        // enabled.
        if (_Log.IsEnabled(LogLevel.Information))
        {
            var message = new NewRelicLogMessageModel(
                NewRelicLogMessageModel.eMessageTypes.information,
                "Start ID Card Analysis"
            );

            NewRelic.Api.Agent.NewRelic.RecordMetric(
                "com.prinovex/EnrollMemberIntroduceePage/AnalyzeIdCard",
                1
            );

            var evt = new NewRelicEvent("Start ID Card Analysis", message);
            NewRelic.Api.Agent.NewRelic.GetAgent().CurrentTransaction.RecordCustomEvent(evt);

            _Log.LogInformation(message.ToString());
        }

        // Clears the ID type before analysis, so a failed front check leaves it at na.
        _PageViewModel.IdType = GlobalDefaults.eIdTypes.na;

        string filePath;
        // A null argument means no image was supplied, so one is fetched through
        // GetFotoReaderFile.
        if (optionalFilePath == null)
        {
            FileResult result = await GetFotoReaderFile();
            filePath = result.FullPath;
        }
        else
        {
            filePath = optionalFilePath;
        }

        // Both properties are set before AnalyzeIdCardFront is awaited.
        _PageViewModel.IdFrontPageFilePath = filePath;
        _PageViewModel.IdImageToProcess = filePath;

        if (await AnalyzeIdCardFront())
        {
            var imageFile = await TransparantCaptureImage2.ReLaunchCaptureImage();


            if (imageFile == null)
            { MessageWarning("Photo did not record successfully. Please try it again."); }
            else
            {
                _PageViewModel.IdPhotoFilePath = imageFile.FullPath;

                // The file is read once into two separate memory streams: one feeds the displayed
                // image, the other is uploaded.
                using var fileStream = File.OpenRead(imageFile.FullPath);

                MemoryStream memoryStream = new MemoryStream();
                await fileStream.CopyToAsync(memoryStream);

                // CopyToAsync leaves the file at its end, so it is rewound before the second copy
                // reads the whole image again.
                fileStream.Seek(0, SeekOrigin.Begin);
                MemoryStream memoryStreamImageSource = new MemoryStream();
                await fileStream.CopyToAsync(memoryStreamImageSource);
                memoryStreamImageSource.Seek(0, SeekOrigin.Begin);

                // The UI image is set on the main thread, because this handler may continue on a
                // background thread after the awaits.
                MainThread.BeginInvokeOnMainThread(() => IdFrontPage.IcImageSource = ImageSource.FromStream(() => memoryStreamImageSource));

                // Rewinds the upload stream, which the first copy left at its end, so BinaryData
                // reads every byte.
                memoryStream.Seek(0, SeekOrigin.Begin);

                var cts = new CancellationTokenSource();
                // A call running longer than 30 seconds throws OperationCanceledException. That
                // case opens the keyboard and returns before the validity check.
                cts.CancelAfter(TimeSpan.FromSeconds(30));

                try
                {
                    var result = await vision.AnalyzeAsync(
                        BinaryData.FromStream(memoryStream),
                        VisualFeatures.Tags | VisualFeatures.Caption | VisualFeatures.Objects | VisualFeatures.Read | VisualFeatures.SmartCrops | VisualFeatures.People,
                        cancellationToken: cts.Token
                    );
                    await DumpResultData(result);
                }
                catch (OperationCanceledException)
                {
                    ShowBirthPlaceKeyboard();
                    return;
                }

                // The result of IdFrontPage.IsValid decides between the follow-up step and manual
                // entry.
                if (IdFrontPage.IsValid)
                {
                    setReturnXmlElementNamehandleRoleJunctionQwertyKeyboardCtrlcomputeLongitude();
                }
                else
                {
                    ShowBirthPlaceKeyboard();
                }
            }
        }
        else
        {
            ShowBirthPlaceKeyboard();
        }
    }

    private async void ProcessIdCardBack() // Handler Van IdCard foto Achterkant
    {
        _Log = MAUIApp.ServiceProvider.GetService<ILogger<MainWindow>>();
        // Reverses the grid hiding done in PrepareIdCardBackCapture.
        _PageViewModel.GridIdPhotoIsVisible = true;

        if (await AnalyzeIdCard())
        {
            if (_Log.IsEnabled(LogLevel.Information))
            {
                var message = new NewRelicLogMessageModel(
                    NewRelicLogMessageModel.eMessageTypes.information,
                    "AnalyzeIdCard - true"
                );

                // Both outcomes record the same metric name; only the event and message text tell
                // success from failure.
                NewRelic.Api.Agent.NewRelic.RecordMetric(
                    "com.prinovex/EnrollMemberIntroduceePage/AnalyzeIdCard",
                    1
                );

                var evt = new NewRelicEvent("AnalyzeIdCard - true", message);
                NewRelic.Api.Agent.NewRelic.GetAgent().CurrentTransaction.RecordCustomEvent(evt);

                _Log.LogInformation(message.ToString());
            }

            setReturnXmlElementNamesetPercentNegativePattern();
        }
        else
        {
            // A failed back-side analysis is only logged. Unlike the front side, it opens no
            // keyboard and calls no follow-up step.
            if (_Log.IsEnabled(LogLevel.Information))
            {
                var message = new NewRelicLogMessageModel(
                    NewRelicLogMessageModel.eMessageTypes.information,
                    "AnalyzeIdCard - false"
                );

                NewRelic.Api.Agent.NewRelic.RecordMetric(
                    "com.prinovex/EnrollMemberIntroduceePage/AnalyzeIdCard",
                    1
                );

                var evt = new NewRelicEvent("AnalyzeIdCard - false", message);
                NewRelic.Api.Agent.NewRelic.GetAgent().CurrentTransaction.RecordCustomEvent(evt);

                _Log.LogInformation(message.ToString());
            }
        }
    }
}
