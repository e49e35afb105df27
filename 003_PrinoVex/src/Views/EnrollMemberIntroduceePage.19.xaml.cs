using Azure.AI.Vision.ImageAnalysis;
using PrinoVex.Enums;
using PrinoVex.Models;
using PrinoVex.Services;
using PrinoVex.ViewModels;
using Microsoft.Extensions.Logging;
using System.Diagnostics;

namespace PrinoVex.Views;

public partial class EnrollMemberIntroduceePage : ContentPage
{
#if WINDOWS && !MACCATALYST
    static public IntPtr ParentHWND { get; set; }
#endif

    public EnrollMemberIntroduceePage()
    {
        InitializeComponent();

        BindingContext = _PageViewModel = new EnrollMemberIntroduceePageViewModel(NavigationService);

        SettingsSaved.Read(String.Empty, out var enum_id_type);

        for (int i = 0; i < GlobalDefaults.Id_Types.Length; i++)
        {
            if (GlobalDefaults.Id_Types[i].Item1 == GlobalDefaults.Id_Types[(int)enum_id_type].Item1)
            {
                int index = i;
                Dispatcher.Dispatch(() =>       // Zet de radiogroep op de beschikbare id..
                {
                    var _selected_radio = new RadioButton();
                    switch (index)
                    {
                        case (int)GlobalDefaults.eIdTypes.drivers_license_front: _selected_radio = rb_idtype_rijbewijs; _PageViewModel.IdType = GlobalDefaults.eIdTypes.drivers_license_front; break;
                        case (int)GlobalDefaults.eIdTypes.passport_front: _selected_radio = rb_idtype_paspoort; _PageViewModel.IdType = GlobalDefaults.eIdTypes.passport_front; break;
                        case (int)GlobalDefaults.eIdTypes.id_card_front: _selected_radio = rb_idtype_id_kaart; _PageViewModel.IdType = GlobalDefaults.eIdTypes.id_card_front; break;
                        default: break;
                    }

                    RadioButtonGroup.SetSelectedValue(stackLayout, _selected_radio.Value);
                });
            }
        }
    }

    public EnrollMemberIntroduceePageViewModel _PageViewModel { get; init; }

    private CamApi_Services _camApi_Services = new CamApi_Services();

    private void OnClickOpenDrivers_License_Back(object? sender, System.EventArgs e)
    {
        (sender as RadioButton)!.IsChecked = false;
        _PageViewModel.IdType = GlobalDefaults.eIdTypes.drivers_license_back;
    }

    /// <summary>
    /// voor testen.
    /// </summary>
    public FileResult _testCapturedImageFile = null;

    private async Task OpenDrivers_License_BackAsync(string fileName)
    {
        try
        {
            // open een EnrollMemberOverviewPage en geef het resultaat mee.
            await Navigation.PushAsync(new EnrollMemberOverviewPage(Navigation, _PageViewModel.EenheidChoice, fileName, _PageViewModel.IdType));
        }
        catch (Exception error)
        {
            Services.ExceptionHandlingService.HandleException(error, e => NavigationService.LogErrorAsync("EnrollMemberIntroduceePage", "OpenDrivers_License_BackAsync", e.Message, e));
        }
    }

    private async void OnClickOpenDrivers_License_Front(object sender, EventArgs e)
    {
        (sender as RadioButton)!.IsChecked = false;

        _PageViewModel.IdType = GlobalDefaults.eIdTypes.drivers_license_front;

        await OpenDrivers_License_FrontAsync();
    }

    public async Task<TextMember> OpenDrivers_License_FrontAsync()
    {
        var member = new TextMember();

        try
        {
            if (ImageCapture.IsCameraAvailable == Camera.MAUI.CameraAvailable.Yes)
            {
                GlobalDefaults.idKeuze = GlobalDefaults.eIdKeuze.id_front;

                var options = new MediaPickerOptions() { Title = nameof(CustomText.keuzeFoto) };

                var localFilePath = Services.QRCodeUIDManager.GetDefaultPathWithFile("camera.jpg");
                if (localFilePath is not null)
                {
                    var _data = new MemoryStream();

                    Microsoft.Maui.Media.ScreenshotResult _previousimageResult = null;
                    while (Microsoft.Maui.Media.Screenshot.Default.IsCaptureSupported)
                    {
                        var imageResult = await ImageCapture.CaptureFromWindow(ParentHWND, String.Empty, options: options);

                        if (imageResult != null)
                            _previousimageResult = imageResult;

                        if (imageResult == null || _previousimageResult == null || PrinoVex.IdentityDocument.CheckIdSeries.CheckIfSameDocument(imageResult, _previousimageResult, new int[] { 1680, 1024, 520, 240, 64 }, abandon_on_unknown_document: true))
                            break;
                        else
                        {
                            var picture_question = await Dispatcher.DispatchAsync(async () =>
                            {
                                return await DisplayAlertAsync(
                                    CustomText.id_new_foto,
                                    CustomText.wel_niet_opgeven,
                                    CustomText.fotographeer_opnieuw,
                                    CustomText.det_file_select);
                            });

                            if (picture_question == false)
                                break;
                        }
                    }

                    if (_previousimageResult == null || _previousimageResult.IsAvailable == false)
                    {
                        member.Existing = false;

                        if (_previousimageResult != null)
                        {
                            await logArgsAsync("EnrollMemberIntroduceePage", "OpenDrivers_License_FrontAsync", "A", "Widthx Height", "ScreenX", DPlatformSpecific.Displaying.Screen.Width.ToString() + "x" + DPlatformSpecific.Displaying.Screen.Height.ToString(), "ParentHWND", EnrollMemberIntroduceePage.ParentHWND.ToString("x"),
                                                                                  "A", "Format", "ImageX", _previousimageResult.ContentType,
                                                                                  "A", "Size", "ImageSizeX", _previousimageResult.Stream.Length.ToString());
                        }

                        ImageCapture.RunCameraCaptureUI(localFilePath);

                        return DExportImportPictureText.GetTextFromCapturedImageFile(_previousimageResult?.Stream ?? new MemoryStream(File.ReadAllBytes(localFilePath)), localFilePath, member, out bool SuccessfulParse);
                    }
                    else
                    {
                        _data = new MemoryStream();
                        _previousimageResult.Stream.CopyTo(_data);
                        member = DExportImportPictureText.GetTextFromCapturedImageFile(_previousimageResult.Stream, localFilePath, member, out bool SuccessfulParse);
                    }
                }
                else
                    member = await _camApi_Services.OpenDrivers_License_FrontAsync().ConfigureAwait(false);
            }
            else
                member = await _camApi_Services.OpenDrivers_License_FrontAsync().ConfigureAwait(false);
        }
        catch (Exception error)
        {
            Debug.Print(error.Message);
            Services.ExceptionHandlingService.HandleException(error, e => NavigationService.LogErrorAsync("EnrollMemberIntroduceePage", "OpenDrivers_License_FrontAsync", e.Message, e));
        }

        void Execute_HaveNewName()
        {
            if (_PageViewModel.IdType != GlobalDefaults.eIdTypes.none)
                SettingsSaved.Write(GlobalDefaults.Id_Types[(int)_PageViewModel.IdType].Item2, String.Empty);
        }

        void Execute_HaveNewData()
        {
            if (_PageViewModel.IdType != GlobalDefaults.eIdTypes.none)
                SettingsSaved.Write(GlobalDefaults.Id_Types[(int)_PageViewModel.IdType].Item1, String.Empty);
        }

        Execute_HaveNewName();

        Execute_HaveNewData();

        if (!member.Existing)
        {
            var picture_question = await Dispatcher.DispatchAsync(async () =>
            {
                return await DisplayAlertAsync(
                    CustomText.id_failure,
                    CustomText.scan_name_again,
                    CustomText.rescan_name,
                    CustomText.det_no_retry);
            });

            if (picture_question)
            {
                for (int i = 0; i < 2; i++)
                {
                    member = await OpenDrivers_License_FrontAsync();
                    if (member.Existing)
                        break;
                    else
                        await Task.Delay(500);
                }

                if (!member.Existing)
                {
                    picture_question = await Dispatcher.DispatchAsync(async () =>
                    {
                        return await DisplayAlertAsync(
                            CustomText.id_failure,
                            CustomText.scan_input,
                            CustomText.id_type_keyboard,
                            CustomText.SelectNone);
                    });

                    if (picture_question == true)
                    {
                        await ExtendedPopup.IsVisibleAsync(popupHandOperatedHandIn, show: true);
                        return member;
                    }
                }

                return member;
            }
            else
            {
                picture_question = await Dispatcher.DispatchAsync(async () =>
                {
                    return await DisplayAlertAsync(
                        CustomText.id_failure,
                        CustomText.scan_input,
                        CustomText.id_type_keyboard,
                        CustomText.SelectNone);
                });

                if (picture_question == true)
                {
                    await ExtendedPopup.IsVisibleAsync(popupHandOperatedHandIn, show: true);
                    return member;
                }
                else
                {
                    picture_question = await Dispatcher.DispatchAsync(async () =>
                    {
                        return await DisplayAlertAsync(
                            CustomText.id_failure,
                            CustomText.scan_name_again,
                            CustomText.rescan_name,
                            CustomText.det_no_retry);
                    });

                    if (picture_question)
                    {
                        for (int i = 0; i < 2; i++)
                        {
                            member = await OpenDrivers_License_FrontAsync();
                            if (member.Existing)
                                break;
                        }

                        if (!member.Existing)
                        {
                            picture_question = await Dispatcher.DispatchAsync(async () =>
                            {
                                return await DisplayAlertAsync(
                                    CustomText.id_failure,
                                    CustomText.scan_input,
                                    CustomText.id_type_keyboard,
                                    CustomText.SelectNone);
                            });

                            if (picture_question == true)
                            {
                                await ExtendedPopup.IsVisibleAsync(popupHandOperatedHandIn, show: true);
                                return member;
                            }
                        }

                        return member;
                    }
                }
            }
        }

        return member;
    }

    public async Task<TextMember> OpenPassportFront()
    {
        var member = new TextMember();

        try
        {
            if (ImageCapture.IsCameraAvailable == Camera.MAUI.CameraAvailable.Yes)
            {
                GlobalDefaults.idKeuze = GlobalDefaults.eIdKeuze.paspoort;

                var options = new MediaPickerOptions() { Title = nameof(CustomText.keuzeFoto) };

                var localFilePath = Services.QRCodeUIDManager.GetDefaultPathWithFile("camera.jpg");
                if (localFilePath is not null)
                {
                    var _data = new MemoryStream();

                    Microsoft.Maui.Media.ScreenshotResult _previousimageResult = null;
                    while (Microsoft.Maui.Media.Screenshot.Default.IsCaptureSupported)
                    {
                        var imageResult = await ImageCapture.CaptureFromWindow(ParentHWND, "passport.png", options: options);

                        if (imageResult != null)
                            _previousimageResult = imageResult;

                        if (imageResult == null || _previousimageResult == null || PrinoVex.IdentityDocument.CheckIdSeries.CheckIfSameDocument(imageResult, _previousimageResult, new int[] { 1680, 1024, 520, 240, 64 }, abandon_on_unknown_document: true))
                            break;
                        else
                        {
                            var picture_question = await Dispatcher.DispatchAsync(async () =>
                            {
                                return await DisplayAlertAsync(
                                    CustomText.id_new_foto,
                                    CustomText.wel_niet_opgeven,
                                    CustomText.fotographeer_opnieuw,
                                    CustomText.det_file_select);
                            });

                            if (picture_question == false)
                                break;
                        }
                    }

                    if (_previousimageResult == null || _previousimageResult.IsAvailable == false)
                    {
                        member.Existing = false;

                        if (_previousimageResult != null)
                        {
                            await logArgsAsync("EnrollMemberIntroduceePage", "OpenPassportFront", "A", "Widthx Height", "ScreenX", DPlatformSpecific.Displaying.Screen.Width.ToString() + "x" + DPlatformSpecific.Displaying.Screen.Height.ToString(), "ParentHWND", EnrollMemberIntroduceePage.ParentHWND.ToString("x"),
                                                                                  "A", "Format", "ImageX", _previousimageResult.ContentType,
                                                                                  "A", "Size", "ImageSizeX", _previousimageResult.Stream.Length.ToString());
                        }

                        ImageCapture.RunCameraCaptureUI(localFilePath);

                        return DExportImportPictureText.GetTextFromCapturedImageFile(_previousimageResult?.Stream ?? new MemoryStream(File.ReadAllBytes(localFilePath)), localFilePath, member, out _);
                    }
                    else
                    {
                        var _data_copy = new MemoryStream();

                        _previousimageResult.Stream.CopyTo(_data_copy);

                        member = DExportImportPictureText.GetTextFromCapturedImageFile(_previousimageResult.Stream, localFilePath, member, out bool SuccessfulParse);
                    }
                }
                else
                    member = await _camApi_Services.OpenPassportFrontAsync().ConfigureAwait(false);
            }
            else
                member = await _camApi_Services.OpenPassportFrontAsync().ConfigureAwait(false);
        }
        catch (Exception error)
        {
            Debug.Print(error.Message);
            Services.ExceptionHandlingService.HandleException(error, e => NavigationService.LogErrorAsync("EnrollMemberIntroduceePage", "OpenPassportFront", e.Message, e));
        }

        void Execute_HaveNewName()
        {
            if (_PageViewModel.IdType != GlobalDefaults.eIdTypes.none)
                SettingsSaved.Write(GlobalDefaults.Id_Types[(int)_PageViewModel.IdType].Item2, String.Empty);
        }

        void Execute_HaveNewData()
        {
            if (_PageViewModel.IdType != GlobalDefaults.eIdTypes.none)
                SettingsSaved.Write(GlobalDefaults.Id_Types[(int)_PageViewModel.IdType].Item1, String.Empty);
        }

        Execute_HaveNewName();

        Execute_HaveNewData();

        if (!member.Existing)
        {
            var picture_question = await Dispatcher.DispatchAsync(async () =>
            {
                return await DisplayAlertAsync(
                    CustomText.id_failure,
                    CustomText.scan_name_again,
                    CustomText.rescan_name,
                    CustomText.det_no_retry);
            });

            if (picture_question)
            {
                for (int i = 0; i < 2; i++)
                {
                    member = await OpenPassportFront();
                    if (member.Existing)
                        break;
                    else
                        await Task.Delay(250);
                }

                if (!member.Existing)
                {
                    picture_question = await Dispatcher.DispatchAsync(async () =>
                    {
                        return await DisplayAlertAsync(
                            CustomText.id_failure,
                            CustomText.scan_input,
                            CustomText.id_type_keyboard,
                            CustomText.SelectNone);
                    });

                    if (picture_question == true)
                    {
                        await ExtendedPopup.IsVisibleAsync(popupHandOperatedHandIn, show: true);
                        return member;
                    }
                }

                return member;
            }
            else
            {
                picture_question = await Dispatcher.DispatchAsync(async () =>
                {
                    return await DisplayAlertAsync(
                        CustomText.id_failure,
                        CustomText.scan_input,
                        CustomText.id_type_keyboard,
                        CustomText.SelectNone);
                });

                if (picture_question == true)
                {
                    await ExtendedPopup.IsVisibleAsync(popupHandOperatedHandIn, show: true);
                    return member;
                }
                else
                {
                    picture_question = await Dispatcher.DispatchAsync(async () =>
                    {
                        return await DisplayAlertAsync(
                            CustomText.id_failure,
                            CustomText.scan_name_again,
                            CustomText.rescan_name,
                            CustomText.det_no_retry);
                    });

                    if (picture_question)
                    {
                        for (int i = 0; i < 3; i++)
                        {
                            member = await OpenPassportFront();
                            if (member.Existing)
                                break;
                        }

                        if (!member.Existing)
                        {
                            picture_question = await Dispatcher.DispatchAsync(async () =>
                            {
                                return await DisplayAlertAsync(
                                    CustomText.id_failure,
                                    CustomText.scan_input,
                                    CustomText.id_type_keyboard,
                                    CustomText.SelectNone);
                            });

                            if (picture_question == true)
                            {
                                await ExtendedPopup.IsVisibleAsync(popupHandOperatedHandIn, show: true);
                                return member;
                            }
                        }

                        return member;
                    }
                }
            }

        }

        return member;
    }

    private async void OnClickOpenPassportFront(object sender, EventArgs e)
    {
        (sender as RadioButton)!.IsChecked = false;

        _PageViewModel.IdType = GlobalDefaults.eIdTypes.passport_front;

        await OpenPassportFront();
    }

    public async Task<TextMember> OpenIdCardFront()
    {
        var members = new TextMember();

        try
        {
            if (ImageCapture.IsCameraAvailable == Camera.MAUI.CameraAvailable.Yes)

            {
                GlobalDefaults.idKeuze = GlobalDefaults.eIdKeuze.id_front;

                var options = new MediaPickerOptions() { Title = nameof(CustomText.keuzeFoto) };

                var localFilePath = Services.QRCodeUIDManager.GetDefaultPathWithFile("camera.jpg");
                if (localFilePath is not null)
                {
                    var _data = new MemoryStream();

                    Microsoft.Maui.Media.ScreenshotResult _previousimageResult = null;
                    while (Microsoft.Maui.Media.Screenshot.Default.IsCaptureSupported)
                    {
                        var imageResult = await ImageCapture.CaptureFromWindow(ParentHWND, options: options);

                        if (imageResult != null)
                            _previousimageResult = imageResult;

                        if (imageResult == null || _previousimageResult == null || PrinoVex.IdentityDocument.CheckIdSeries.CheckIfSameDocument(imageResult, _previousimageResult, new int[] { 1680, 1024, 520, 240, 64 }, abandon_on_unknown_document: true))
                            break;
                        else
                        {
                            var picture_question = await Dispatcher.DispatchAsync(async () =>
                            {
                                return await DisplayAlertAsync(
                                    CustomText.id_new_foto,
                                    CustomText.wel_niet_opgeven,
                                    CustomText.fotographeer_opnieuw,
                                    CustomText.det_file_select);
                            });

                            if (picture_question == false)
                                break;
                        }
                    }

                    if (_previousimageResult == null || _previousimageResult.IsAvailable == false)
                    {
                        members.Existing = false;

                        if (_previousimageResult != null)
                        {
                            await logArgsAsync("EnrollMemberIntroduceePage", "OpenIdCardFront", "A", "Widthx Height", "ScreenX", DPlatformSpecific.Displaying.Screen.Width.ToString() + "x" + DPlatformSpecific.Displaying.Screen.Height.ToString(), "ParentHWND", EnrollMemberIntroduceePage.ParentHWND.ToString("x"),
                                                                  "A", "Format", "ImageX", _previousimageResult.ContentType,
                                                                  "A", "Size", "ImageSizeX", _previousimageResult.Stream.Length.ToString());
                        }

                        ImageCapture.RunCameraCaptureUI(localFilePath);

                        return DExportImportPictureText.GetTextFromCapturedImageFile(_previousimageResult?.Stream ?? new MemoryStream(File.ReadAllBytes(localFilePath)), localFilePath, members, out _);
                    }
                    else
                    {
                        _data = new MemoryStream();
                        _previousimageResult.Stream.CopyTo(_data);
                        members = DExportImportPictureText.GetTextFromCapturedImageFile(_previousimageResult.Stream, localFilePath, members, out bool SuccessfulParse);
                    }
                }
                else
                    members = await _camApi_Services.OpenIdCardFrontAsync().ConfigureAwait(false);
            }
            else
                members = await _camApi_Services.OpenIdCardFrontAsync().ConfigureAwait(false);
        }
        catch (Exception error)
        {
            Debug.Print(error.Message);
            Services.ExceptionHandlingService.HandleException(error, e => Debug.WriteLine($"Exception {e.Message}"));
        }

        void Execute_HaveNewName()
        {
            if (_PageViewModel.IdType != GlobalDefaults.eIdTypes.none)
                SettingsSaved.Write(GlobalDefaults.Id_Types[(int)_PageViewModel.IdType].Item2, String.Empty);
        }

        void Execute_HaveNewData()
        {
            if (_PageViewModel.IdType != GlobalDefaults.eIdTypes.none)
                SettingsSaved.Write(GlobalDefaults.Id_Types[(int)_PageViewModel.IdType].Item1, String.Empty);
        }

        Execute_HaveNewName();

        Execute_HaveNewData();

        if (!members.Existing)
        {
            var picture_question = await Dispatcher.DispatchAsync(async () =>
            {
                return await DisplayAlertAsync(
                    CustomText.id_failure,
                    CustomText.scan_name_again,
                    CustomText.rescan_name,
                    CustomText.det_no_retry);
            });

            if (picture_question)
            {
                for (int i = 0; i < 2; i++)
                {
                    members = await OpenIdCardFront();
                    if (members.Existing)
                        break;
                    else
                        await Task.Delay(500);
                }

                if (!members.Existing)
                {
                    picture_question = await Dispatcher.DispatchAsync(async () =>
                    {
                        return await DisplayAlertAsync(
                            CustomText.id_failure,
                            CustomText.scan_input,
                            CustomText.id_type_keyboard,
                            CustomText.SelectNone);
                    });

                    if (picture_question == true)
                    {
                        await ExtendedPopup.IsVisibleAsync(popupHandOperatedHandIn, show: true);
                        return members;
                    }
                }

                return members;
            }
            else
            {
                picture_question = await Dispatcher.DispatchAsync(async () =>
                {
                    return await DisplayAlertAsync(
                        CustomText.id_failure,
                        CustomText.scan_input,
                        CustomText.id_type_keyboard,
                        CustomText.SelectNone);
                });

                if (picture_question == true)
                {
                    await ExtendedPopup.IsVisibleAsync(popupHandOperatedHandIn, show: true);
                    return members;
                }
                else
                {
                    picture_question = await Dispatcher.DispatchAsync(async () =>
                    {
                        return await DisplayAlertAsync(
                            CustomText.id_failure,
                            CustomText.scan_name_again,
                            CustomText.rescan_name,
                            CustomText.det_no_retry);
                    });

                    if (picture_question)
                    {
                        for (int i = 0; i < 2; i++)
                        {
                            members = await OpenIdCardFront();
                            if (members.Existing)
                                break;
                        }

                        if (!members.Existing)
                        {
                            picture_question = await Dispatcher.DispatchAsync(async () =>
                            {
                                return await DisplayAlertAsync(
                                    CustomText.id_failure,
                                    CustomText.scan_input,
                                    CustomText.id_type_keyboard,
                                    CustomText.SelectNone);
                            });

                            if (picture_question == true)
                            {
                                await ExtendedPopup.IsVisibleAsync(popupHandOperatedHandIn, show: true);
                                return members;
                            }
                        }

                        return members;
                    }
                }
            }
        }

        return members;
    }

    private async void OnClickOpenIdCardFront(object? sender, System.EventArgs e)
    {
        (sender as RadioButton)!.IsChecked = false;
        
        _PageViewModel.IdType = GlobalDefaults.eIdTypes.id_card_front;

        await OpenIdCardFront();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();

        _ = Task.Run(async () =>
        {
            System.Diagnostics.Debug.Print(nameof(EnrollMemberIntroduceePage) + nameof(OnAppearing));

            const string scan_document_prompt = nameof(CustomText.scan_input_prompt);            

            FileInfo editorFile;
#if MACCATALYST
            editorFile = new FileInfo(Path.Combine(FileSystem.AppDataDirectory, scan_document_prompt));
            if (!editorFile.Exists)
            {
                using (var in_streamed = await FileSystem.OpenAppPackageFileAsync(scan_document_prompt))
                {
                    //Save the file into local storage
                    using (FileStream outStream = new FileStream(Path.Combine(FileSystem.AppDataDirectory, scan_document_prompt), FileMode.Create))
                        in_streamed.CopyTo(outStream);
                }
            }
            editorFile = new FileInfo(Path.Combine(FileSystem.AppDataDirectory, scan_document_prompt + GlobalDefaults.languageChoice + ".wav"));
            if (!editorFile.Exists)
            {
                using (var in_streamed = await FileSystem.OpenAppPackageFileAsync($"{scan_document_prompt}{GlobalDefaults.languageChoice}.wav"))
                {
                    //Save the file into local storage
                    using (FileStream outStream = new FileStream(Path.Combine(FileSystem.AppDataDirectory, $"{scan_document_prompt}{GlobalDefaults.languageChoice}.wav"), FileMode.Create))
                        in_streamed.CopyTo(outStream);
                }
            }
#else
            string myPath = FileSystem.AppDataDirectory + @"\Resources\Raw\" + GlobalDefaults.languageChoice + @"\" + scan_document_prompt + ".wav";

            editorFile = new FileInfo(myPath);
            if (!editorFile.Exists)
                _ = CopyToAppDataDirAsync(myPath, scan_document_prompt + ".wav");

            myPath = FileSystem.AppDataDirectory + @"\Resources\Raw\" + GlobalDefaults.languageChoice + @"\" + scan_document_prompt + GlobalDefaults.languageChoice + ".wav";
            editorFile = new FileInfo(myPath);
            if (!editorFile.Exists)
                _ = CopyToAppDataDirAsync(myPath, $"{scan_document_prompt}{GlobalDefaults.languageChoice}.wav");

#endif
        });

    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
    }


    public async Task CopyToAppDataDirAsync(string targetPath, string fileName)
    {
        await using var inputStream = await FileSystem.OpenAppPackageFileAsync(fileName);
        var targetDirectory = Path.GetDirectoryName(targetPath);
        if (!string.IsNullOrEmpty(targetDirectory))
            Directory.CreateDirectory(targetDirectory);
        await using var outputStream = File.Create(targetPath);
        await inputStream.CopyToAsync(outputStream);
    }
}

#region Worker!



#if WINDOWS && !MACCATALYST

public class DigitizerBackground
{    
    static public System.Action ActionService { get; set; }

    public async Task<int> DoBackground()
    {
        if (OperatingSystem.IsBrowser() || OperatingSystem.IsIOS() || OperatingSystem.IsTvOS() || OperatingSystem.IsMacCatalyst() || OperatingSystem.IsMacOSVersionAtLeast(10) || false)
        {
            // Do nothing ..
        }
        else
        {
            try
            {
                var backTask = Task.Run(
                async () =>
                {
                    if (OperatingSystem.IsBrowser() || OperatingSystem.IsIOS() || OperatingSystem.IsTvOS() || OperatingSystem.IsMacCatalyst() || OperatingSystem.IsMacOSVersionAtLeast(10) || false)
                    {
                        // Do nothing ..
                        return 1;
                    }
                    return 0;
                }
                );
                await backTask;
                return await backTask;
            }
            catch (Exception errorOns)
            {
                Debug.WriteLine($"Exception {errorOns.Message}");
            }
        }
        return 0;
    }
}
#else
public class DigitizerBackground
{
    static public System.Action ActionService { get; set; }

    public async Task<int> DoBackground()
    {
        await Task.Delay(0);
        return 0;
    }
}

#endif

#endregion
