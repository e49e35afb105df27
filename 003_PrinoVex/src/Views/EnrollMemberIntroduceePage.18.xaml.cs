using Azure;
using Azure.AI.Vision.ImageAnalysis;
using Camera.MAUI;
using Camera.MAUI.ZXingHelper;
using PrinoVex.Core;
using PrinoVex.ViewModels;
using Microsoft.Maui.Devices.Sensors;
using SQLite;
using System;

#if WINDOWS
using Windows.Devices.Enumeration;
using CameraInfo = Camera.MAUI.CameraInfo;
#endif

namespace PrinoVex.Views;

public partial class EnrollMemberIntroduceePage : ContentPage
{
    protected PageViewModel _PageViewModel { get; set; } = default!;
    private bool _IsCapturing = false;
    private bool _IsPhotoSaved = true;

    public async Task<string> AnalyzeImage()
    {
        string output = "";

        var credential = new AzureKeyCredential("<AZURE_VISION_KEY>");
        var endpoint = new Uri("https://westeurope.api.cognitive.microsoft.com/");

        var client = new ImageAnalysisClient(endpoint, credential);

        using Stream stream = MODVariables.BrivevioMemberIdPicture.GetStream();
        Response<ImageAnalysisResult> result = await client.AnalyzeAsync(BinaryData.FromStream(stream), VisualFeatures.Caption | VisualFeatures.DenseCaptions | VisualFeatures.Objects | VisualFeatures.People | VisualFeatures.Read | VisualFeatures.SmartCrops | VisualFeatures.Tags, new ImageAnalysisOptions { GenderNeutralCaption = true });

        output += $"Digitaaltekst: {result.Value.Caption.Text}";

        output += $"\r\nDe volgende namen heb ik gevonden in de maatschappij:";
        foreach (DenseCaption denseCaption in result.Value.DenseCaptions.Values)
        {
            output += $" '{denseCaption.Text}'";
        };

        output += $"\r\nDit zijn de voorwerpen die ik in de foto heb gevonden:";
        foreach (DetectedTag item in result.Value.Tags.Values)
        {
            output += $" '{item.Name}'";
        };

        output += $"\r\nDetectedObject, or a physical object that was detected in the image:";
        foreach (DetectedObject detectedObject in result.Value.Objects.Values)
        {
            output += $" '{detectedObject.Tags[0].Name}'";
        };

        output += $"\r\nRegion van belang heb gevonden:";
        foreach (CropRegion roi in result.Value.SmartCrops.Values)
        {
            output += $" '{roi.AspectRatio}'";
        };

        output += $"\r\nPersonen heb ik gevonden:";
        foreach (DetectedPerson person in result.Value.People.Values)
        {
            output += $" '{person.BoundingBox}'";
        };

        output += $"\r\nTekst heb ik ook kunnen lezen in de foto:";
        foreach (DetectedTextLine line in result.Value.Read.Blocks.Count > 0 ? result.Value.Read.Blocks[0].Lines : Array.Empty<DetectedTextLine>())
        {
            output += $" '{line.Words[0].Text}'";
        };

        foreach (var code in BarcodeQrReader.BarcodeTypes)
        {
            output += $"\r\nBarcodes heb ik dit als type kunnen vaststellen: '{code}'";
        }

        foreach (var tag in result.Value.Tags.Values)
        {
            var auxTag = $"=TAG=> {tag.Name} (confidence: {tag.Confidence.ToString("0.####")})";
            output += $"\r\n{auxTag}";
        }

        foreach (var caption in result.Value.DenseCaptions.Values)
        {
            output += $"\r\n'{caption.Text}'";
        }

        output += $"\r\nHoe goed hebben de woorden overeen kunnen komen:";

        foreach (DenseCaption denseCaption in result.Value.DenseCaptions.Values)
            output += $" '{denseCaption.Confidence.ToString("0.####")}'";

        output += $"\r\nDetectedObject, or a physical object that was detected in the image. Detection confidences:";
        foreach (DetectedObject detectedObject in result.Value.Objects.Values)
        {
            output += $"Er is een mate van overeenkomst gevonden van '{detectedObject.Tags[0].Confidence.ToString("0.####")}'";
        }

        using Stream stream2 = MODVariables.BrivevioMemberIdPicture.GetStream();

        var imageSource = ImageSource.FromStream(() => stream2);
        output += $"\r\nDit is de foto van Gast, die uit het optische bestand is gelezen";
        var formats5Strs = BarcodeQrReader.ZxLux;
        output += $"\r\nBarcodeSuppliedReaderOptions: '{formats5Strs}'";

        return (output);
    }

    public EnrollMemberIntroduceePage()
    {
        InitializeComponent();

        _PageViewModel = new PageViewModel
        {
            IdCardImage = ImageSource.FromFile("paspoortoverlay.png"),
            IdPhotoImage = Engine.NoPersonImage,
            GridIdPhotoIsVisible = false,
            GridGetGuestDetailsIsVisible = true,
            LabelPassportDataIsVisible = false,
            CapturedImageIsVisible = false
        };

        BindingContext = _PageViewModel;
    }

    protected override async void OnNavigatedTo(NavigatedToEventArgs args)
    {
        Engine.SetGreenLightHandController();
        base.OnNavigatedTo(args);

        MODVariables.FirstRunOfCreatePerson = true;

        _PageViewModel.IdCardImage = ImageSource.FromFile("paspoortoverlay.png");
        _PageViewModel.IdPhotoImage = Engine.NoPersonImage;
        _PageViewModel.GridIdPhotoIsVisible = false;
        _PageViewModel.GridGetGuestDetailsIsVisible = true;
        _PageViewModel.LabelPassportDataIsVisible = false;
        _PageViewModel.CapturedImageIsVisible = false;

        await CameraViewCtrl.StartCameraAsync();
    }

    protected override async void OnNavigatedFrom(NavigatedFromEventArgs args)
    {
        base.OnNavigatedFrom(args);

        await CameraViewCtrl.StopCameraAsync();
    }

    private async Task CaptureImageCompleted()
    {
        if (await DisplayAlertAsync("Bevestigen", "Deze opname gebruiken?", "Ja", "Nee"))
        {
            _PageViewModel.IdCardImage = ImageSource.FromFile("paspoortoverlay.png");
            _PageViewModel.IdPhotoImage = Engine.NoPersonImage;
            _PageViewModel.GridIdPhotoIsVisible = false;
            _PageViewModel.GridGetGuestDetailsIsVisible = true;
            _PageViewModel.LabelPassportDataIsVisible = false;
            _PageViewModel.CapturedImageIsVisible = false;

            CameraResult cameraResult = await CameraViewCtrl.StartCameraAsync();
            if (cameraResult == CameraResult.Success)
            {
                await DisplayAlertAsync("Foto...", "Klik hier als u er leuk opstaat...", "Maak foto...");
                _CaptureImageCompleted.SetDelay(10);
            }
        }
        else
        {
            await StopCameraAndGoBack();
        }
    }

    private async Task StopCameraAndGoBack()
    {
        await CameraViewCtrl.StopCameraAsync();
        await Navigation.PopAsync();
    }
}
//
// End of: EnrollMemberIntroduceePage.xaml.cs
//
