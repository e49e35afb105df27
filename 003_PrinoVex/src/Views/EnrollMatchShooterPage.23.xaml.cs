/*
 * Sends captured ID images to Azure AI Vision and moves the enrollment page through the capture
 * states held in the view model's IdType. AnalyzeCapturedIdImage takes a new file, shows it, and
 * either analyzes a passport front directly or hands off to AnalyzeIdCard, which advances IdType
 * through AnalyzeIdCardFront. The methods share one static Mutex, the view model and the
 * memoryStreamImageSource field that feeds the preview control. Failures are appended to
 * EnrollApplicationResult and reset IdType to pasport.
 */
using Azure;
using Azure.AI.Vision.ImageAnalysis;
using Camera.MAUI;
using PrinoVex.Views;
using PrinoVex.Enums;
using PrinoVex.ViewModels;
using Microsoft.VisualBasic;
using Syncfusion.Maui.Inputs;
using System;
using System.Security.Cryptography;
using System.Security.Policy;
using System.Threading.Tasks;
using static PrinoVex.Enums.GlobalDefaults;
using static Microsoft.Maui.ApplicationModel.Permissions;

namespace PrinoVex.Views;

public partial class EnrollMatchShooterPage : ContentPage
{

    /// <summary>
    /// Static, so one lock covers every page instance. A Mutex can be taken again by the thread
    /// that already owns it, which lets AnalyzeIdCard hold it while calling AnalyzeIdCardFront;
    /// each WaitOne needs its own ReleaseMutex.
    /// </summary>
    private static Mutex mutex = new Mutex();
    #region Idfront

    /// <summary>
    /// Previews and analyzes the image at IdImageToProcess, then extracts the ID photo; returns
    /// true only if both finish without an exception.
    /// </summary>
    async Task<bool> AnalyzeIdCardFront()
    {
        mutex.WaitOne();
        try
        {
            _PageViewModel.EnrollApplicationResult = "";

            if (String.IsNullOrEmpty(_PageViewModel.IdImageToProcess))
            {
                // This early return skips the release at the end of the method, so it has to
                // release here.
                mutex.ReleaseMutex();
                return false;
            }

            using FileStream stream = new FileStream(_PageViewModel.IdImageToProcess, FileMode.Open, FileAccess.Read, FileShare.Read);
            using var memoryStream = new MemoryStream();
            memoryStream.Seek(0, SeekOrigin.Begin);
            // memoryStream holds the bytes sent for analysis; the file stream is read again below
            // for the preview.
            await stream.CopyToAsync(memoryStream);

            bool IsFileAccessible = false;
            int ReadImageFile = 0;
            // Retries the preview copy on IOException: on the third failure the exception goes to
            // the outer catch, otherwise the thread blocks for two seconds first.
            while (!IsFileAccessible)
            {
                try
                {
                    stream.Seek(0, SeekOrigin.Begin);
                    // A new stream per attempt, not disposed here, because the preview's stream
                    // factory reads it later.
                    memoryStreamImageSource = new MemoryStream();
                    await stream.CopyToAsync(memoryStreamImageSource);

                    // Control properties are set on the UI thread; the stream is rewound there
                    // because the copy left it at its end.
                    MainThread.BeginInvokeOnMainThread(() =>
                    {

                        memoryStreamImageSource.Seek(0, SeekOrigin.Begin);
                        CameraViewCtrl.Source = ImageSource.FromStream(() => memoryStreamImageSource);
                        CameraViewCtrl.IsVisible = true;
                        HeaderPicture.IsVisible = false;

                    });
                    IsFileAccessible = true;
                }
                catch (System.IO.IOException e)
                {
                    if (++ReadImageFile >= 3)
                        throw;
                    Thread.Sleep(2000);
                }
            }


            memoryStream.Seek(0, SeekOrigin.Begin);
            BinaryData imageData = BinaryData.FromStream(memoryStream);

            ImageAnalysisResult imageresult = (await vision.AnalyzeAsync(imageData
                        , VisualFeatures.Read | VisualFeatures.Caption | VisualFeatures.DenseCaptions | VisualFeatures.Objects | VisualFeatures.Tags | VisualFeatures.People | VisualFeatures.SmartCrops)).Value;

            await DumpResultData(imageresult);

            await GetPhotoFromID(imageresult);
            mutex.ReleaseMutex();
            return true;
        }
        catch (Exception Ex)
        {
            _PageViewModel.EnrollApplicationResult = _PageViewModel.EnrollApplicationResult + "  --  " + Ex.Message + " !!!";

            _PageViewModel.IdType = eIdTypes.pasport;
            _PageViewModel.IdNumber = "";

        }
        mutex.ReleaseMutex();
        return false;

    }

    #endregion



    #region IdBack
    /// <summary>
    /// Same read, preview and analysis steps as AnalyzeIdCardFront, but the BinaryData is built
    /// before the preview loop and no photo is extracted; every path, success included, returns
    /// false.
    /// </summary>
    async Task<bool> AnalyzeIdCardBack()
    {
        mutex.WaitOne();
        try
        {

            if (String.IsNullOrEmpty(_PageViewModel.IdImageToProcess))
            {
                mutex.ReleaseMutex();
                return false;
            }

            using (FileStream stream = new FileStream(_PageViewModel.IdImageToProcess, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                using var memoryStream = new MemoryStream();
                memoryStream.Seek(0, SeekOrigin.Begin);
                await stream.CopyToAsync(memoryStream);

                memoryStream.Seek(0, SeekOrigin.Begin);
                BinaryData imageData = BinaryData.FromStream(memoryStream);
                bool IsFileAccessible = false;
                int ReadImageFile = 0;
                while (!IsFileAccessible)
                {
                    try
                    {
                        stream.Seek(0, SeekOrigin.Begin);
                        memoryStreamImageSource = new MemoryStream();
                        await stream.CopyToAsync(memoryStreamImageSource);

                        MainThread.BeginInvokeOnMainThread(() =>
                        {

                            memoryStreamImageSource.Seek(0, SeekOrigin.Begin);
                            CameraViewCtrl.Source = ImageSource.FromStream(() => memoryStreamImageSource);
                            CameraViewCtrl.IsVisible = true;
                            HeaderPicture.IsVisible = false;

                        });
                        IsFileAccessible = true;
                    }
                    catch (System.IO.IOException e)
                    {
                        if (++ReadImageFile >= 3)
                            throw;
                        Thread.Sleep(2000);
                    }
                }


                ImageAnalysisResult imageresult = (await vision.AnalyzeAsync(imageData
                    , VisualFeatures.Read | VisualFeatures.Caption | VisualFeatures.DenseCaptions | VisualFeatures.Objects | VisualFeatures.Tags | VisualFeatures.People | VisualFeatures.SmartCrops)).Value;
                await DumpResultData(imageresult);
            }
        }
        catch (Exception Ex)
        {
            _PageViewModel.EnrollApplicationResult = _PageViewModel.EnrollApplicationResult + "  --  " + Ex.Message + " !!!";

            _PageViewModel.IdType = eIdTypes.pasport;
            _PageViewModel.IdNumber = "";

        }
        mutex.ReleaseMutex();
        return false;
    }
    #endregion
    #region CAPTURE

    /// <summary>
    /// Entry point for a newly captured file. For pasport it records the file as the front page,
    /// analyzes it again through AnalyzeIdCardFront and marks the capture completed; other states
    /// go to AnalyzeIdCard, which uses whatever IdImageToProcess already holds.
    /// </summary>
    async Task AnalyzeCapturedIdImage(string filePath)
    {
        // Hides the field of the same name, so this preview stream is separate from the one the
        // analysis methods replace.
        MemoryStream memoryStreamImageSource = null;
        // A missing file ends the call silently with the camera still running.
        if (!File.Exists(filePath))
            return;

        using FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
        using var memoryStream = new MemoryStream();
        await stream.CopyToAsync(memoryStream);

        stream.Seek(0, SeekOrigin.Begin);
        memoryStreamImageSource = new MemoryStream();
        await stream.CopyToAsync(memoryStreamImageSource);

        memoryStreamImageSource.Seek(0, SeekOrigin.Begin);
        MainThread.BeginInvokeOnMainThread(() =>
        {
            CameraViewCtrl.Source = ImageSource.FromStream(() => memoryStreamImageSource);
            CameraViewCtrl.IsVisible = true;
            HeaderPicture.IsVisible = false;
        });

        memoryStream.Seek(0, SeekOrigin.Begin);
        Response<ImageAnalysisResult> imageresponse = await vision.AnalyzeAsync(BinaryData.FromStream(memoryStream)
            , VisualFeatures.Read | VisualFeatures.Caption | VisualFeatures.Objects | VisualFeatures.Tags | VisualFeatures.People | VisualFeatures.SmartCrops);
        await DumpResultData(imageresponse);

        if (_PageViewModel.IdType == eIdTypes.pasport)
        {
            _PageViewModel.IdFrontPageFilePath = filePath;
            _PageViewModel.IdImageToProcess = filePath;
            if (!await AnalyzeIdCardFront())
                return;

            await GetPhotoFromID(imageresponse);
            _PageViewModel.IdType = eIdTypes.completed;
            return;
        }

        await AnalyzeIdCard();
        // Still waiting for the licence back side, so the camera stays on for another capture.
        if (_PageViewModel.IdType == eIdTypes.drivers_license_back)
            return;

        _CaptureImageCompleted.Cancel();
        await CameraViewCtrl.StopCameraAsync();
    }
    #endregion
    #region ANALYZE

    /// <summary>
    /// The state checks are separate ifs, so a state set by one block is tested by the next.
    /// Example: starting at pasport with two successful analyses, IdType goes to
    /// drivers_license_back, then completed, in one call. A failed AnalyzeIdCardFront resets IdType
    /// to pasport, so a failure in the drivers_license_front block falls into the pasport block and
    /// is tried again at once. Always returns true.
    /// </summary>
    async Task<bool> AnalyzeIdCard()
    {
        mutex.WaitOne();
        bool bResult = false;
        if (_PageViewModel.IdType == eIdTypes.drivers_license_front)
        {
            _PageViewModel.PassportPage1FilePath = _PageViewModel.IdFrontPageFilePath;
            bResult = await AnalyzeIdCardFront();
            if (bResult)
                _PageViewModel.IdType = eIdTypes.completed;
        }
        if (_PageViewModel.IdType == eIdTypes.pasport)
        {
            _PageViewModel.PassportPage1FilePath = _PageViewModel.IdFrontPageFilePath;

            bResult = await AnalyzeIdCardFront();
            if (bResult)
                _PageViewModel.IdType = eIdTypes.drivers_license_back;
        }
        if (_PageViewModel.IdType == eIdTypes.drivers_license_back)
        {
            bResult = await AnalyzeIdCardFront();
            if (bResult)
                _PageViewModel.IdType = eIdTypes.completed;
        }

        mutex.ReleaseMutex();
        return true;
    }
    #endregion
}
