using PrinoVex.Helpers;
using Microsoft.Extensions.Logging;
using PrinoVex.Models;
using PrinoVex.ViewModels;

namespace PrinoVex.Views;

public partial class MemberPage : ContentPage
{
    /// <summary>
    /// Returns the picked file only when its name ends in jpg or bmp, in any letter case; every
    /// other outcome gives null.
    /// </summary>
    private async Task<FileResult> PickImage(PickOptions options)
    {

        try
        {
            FileResult result = await FilePicker.PickAsync(options);

            _Log.LogInformation("{FileName}", result.FileName);

            // Ook al filteren we de filepicker onderaan op ".jpg", op androids
            // lijkt de filter compleet genegeerd te worden, vandaar deze extra validatie
            if (result.FileName.EndsWith("jpg", StringComparison.OrdinalIgnoreCase) ||
                result.FileName.EndsWith("bmp", StringComparison.OrdinalIgnoreCase))
            {
                return result;
            }

            return null;
        }
        catch (Exception ex)
        {
            // Any failure is logged and swallowed, so callers cannot tell an error apart from a
            // rejected file.
            _Log.LogError(ex, "");
            return null;
        }
    }

    private async void OnXlsxExportClick(object sender, EventArgs e)
    {
        // Only the attributes currently selected in the view model are exported.
        await dynamicXlsGenerator.CreateReport(_PageViewModel.XlsSelectedAttributes);
    }
}
