/*
 * Handles leaving the member page's filter view, starting a report and picking a member photo.
 * Leaving while the title is "filter" first awaits CheckForSave, then clears the view model's
 * filter and resets the header bar. The photo handler stores the picked file's path on the member
 * data and then may replace it with a resized copy of the member's stored image.
 */
using PrinoVex.Core;
using PrinoVex.Helpers;
using PrinoVex.XlsReports;
using Microsoft.Extensions.Logging;

namespace PrinoVex.Views;

public partial class MemberPage : ContentPage
{
    protected override async void OnNavigatedFrom(NavigatedFromEventArgs args)
    {
        base.OnNavigatedFrom(args);
        {
            // Only the exact, case-sensitive title "filter" triggers this cleanup.
            if (Title.CompareTo("filter") == 0)
            {
                // The save check runs before ClearFilter, so it still sees the filtered state.
                await CheckForSave();
                await _PageViewModel.ClearFilter();
                if (headerBarViewModel != null)
                {
                    headerBarViewModel.HeaderTitle = string.Empty;
                    headerBarViewModel.TitleBackground = Color.FromRgba("dddddd");
                }
            }
        }
    }

    private async void OnSytarexButtonClicked(object sender, EventArgs e)
    {
        await PrinoVex.XlsReports.SytarexReport.Generate();
    }

    private async void OnExampleLabelTapped(object sender, TappedEventArgs e)
    {
        try
        {
            _fileResult = await PickImage(new PickOptions
            {
                PickerTitle = "Selecteer de foto van de schutter.",
                // Android prefers wildcard mime types; WinUI requires concrete extensions
                FileTypes = new FilePickerFileType(
                    new Dictionary<DevicePlatform, IEnumerable<string>>
                    {
                        { DevicePlatform.iOS, new List<string> { "public.image" } },
                        { DevicePlatform.Android, new List<string> { "*/*" } },
                        { DevicePlatform.WinUI, new List<string> { ".jpg", ".jpeg", ".png", ".bmp", ".heic" } },
                        { DevicePlatform.Tizen, new List<string> { ".jpg" } },
                        { DevicePlatform.macOS, new List<string> { "*/*" } }
                    })
            });

            // A cancelled pick yields null, so _fileResult becomes an empty FileResult and the
            // member data stays unchanged.
            if (_fileResult is null)
            {
                _fileResult = new FileResult(string.Empty);
                return;
            }

            _PageViewModel.MemberData.FileName = _fileResult.FullPath;

            // The image converted is MemberData.Base64Image, not the picked file; on success its
            // saved path overwrites the file name set above.
            if (ConversionHelper.ConvertBase64ToPlatformImage(_PageViewModel.MemberData.Base64Image) is { } resized)
            {
                resized = resized.Resize(600f, 800f);
                // The fixed file name means each save replaces the previous snapped photo.
                string path = Path.Combine(Core.Engine.GetBrivevioPath, "images", "snappedfoto");
                System.IO.File.WriteAllBytes(path, resized.AsBytes());
                _PageViewModel.MemberData.FileName = path;
            }
            else
            {
                _Log.LogError("Could not convert base64 image to platform image.");
            }
        }
        catch (Exception ex)
        {
            // The exception is swallowed here, so a failure never escapes this async void handler.
            if (_Log.IsEnabled(LogLevel.Information))
                _Log.LogInformation("Error picking a file: " + ex.Message);
        }
    }
}
