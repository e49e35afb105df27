/*
 * Reads an ID image from disk, sends it to Azure image analysis for text and people, and uses the
 * result to move the view model's IdType to the next ID side or to completed. A separate keyboard
 * callback stores the entered text in the view model and then goes on to avatar capture.
 */
using Azure;
using Azure.AI.Vision.ImageAnalysis;
using Camera.MAUI;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.Logging;

using PrinoVex.Enums;
using PrinoVex.Models;
using PrinoVex.ViewModels;
using PrinoVex.Views;
using PrinoVex.Services;
using PrinoVex.Controls;
using static PrinoVex.Enums.GlobalDefaults;


namespace PrinoVex.Views;

public partial class EnrollMemberIntroduceePage : ContentPage
{
    private async Task AnalyzeDocumentPage(string filePath)
    {
        if (_ImportAnalysisClient == null)
            throw new InvalidOperationException("_ImportAnalysisClient must not be null");

        if (string.IsNullOrWhiteSpace(filePath))
            throw new InvalidOperationException("filePath must be set");

        try
        {
            CancellationToken cancellationToken = _CancelTokenSource.Token;

            using var stream = File.OpenRead(filePath);
            using var memoryStream = new MemoryStream();
            await stream.CopyToAsync(memoryStream);
            // Rewinds the copy to position 0 so BinaryData.FromStream reads the whole image rather
            // than nothing.
            memoryStream.Position = 0;

            var result = await _ImportAnalysisClient.AnalyzeAsync(BinaryData.FromStream(memoryStream), VisualFeatures.Read | VisualFeatures.People, _ImageAnalysisOptions, cancellationToken);

            await DumpResultData(result);

            // Once cancellation is requested, IdType and the view model are left unchanged.
            if (cancellationToken.IsCancellationRequested)
                return;

            switch (_PageViewModel.IdType)
            {
                case eIdTypes.driver_license_front_page:
                    _PageViewModel.IdFrontPageFilePath = filePath;
                    _PageViewModel.IdImageToProcess = filePath;

                    // When this returns false, IdType keeps its value; otherwise the break leads
                    // to completed.
                    if (!await AnalyzeDriversLicenseFront(result))
                        return;
                    break;
                // An ID card front leads on to its back: IdType becomes id_card_back and the
                // method returns before completed is set.
                case eIdTypes.id_card_front:
                    await GetPhotoFromID(result);

                    if (cancellationToken.IsCancellationRequested)
                        return;

                    _PageViewModel.GridIdPhotoIsVisible = false;
                    _PageViewModel.IdType = eIdTypes.id_card_back;
                    _CaptureImageCompleted.SetDelay(1000);
                    return;
            }

            _PageViewModel.IdType = eIdTypes.completed;
        }
        catch (TaskCanceledException tce)
        {
            _Log.LogError(tce, "Vision analysis is not fast enought to process within 30 seconds. This need to be investigated.");
            _CaptureImageCompleted.SetDelay(100);
        }
    }


    public async void AddIdentity(QwertyKeyboardControl source)
    {
        // Only this exact prompt title is handled, compared under the current culture; any other
        // title does nothing.
        if (source.Title.CompareTo("Vul de geboorteplaats in:") == 0)
        {
            _PageViewModel.CityOfResidence = source.Text;
            source.Text = string.Empty;
            _PageViewModel.QwertyKeyboardCtrlIsVisible = false;
            EntryCityOfResidence.Focus();

            await CaptureAvatar();
        }
    }


} // class EnrollMemberIntroduceePage
