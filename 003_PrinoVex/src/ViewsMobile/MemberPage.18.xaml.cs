/*
 * Code-behind for a member page: it loads the XAML view, lets the user pick a photo file, and
 * stores its path on a fresh member record in the page view model. It also asks a generator for a
 * workbook built from the view model's selected attributes, and hands delete, new and save clicks
 * to awaited helper methods.
 */
namespace PrinoVex.ViewsMobile;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class MemberPage : ContentPage
{
    
	public MemberPage()
	{
		InitializeComponent();
        // BackFlyout is set by InitializeComponent, so this copy must come after that call or it
        // would hold null.
        backFlyout = BackFlyout;
    }

    //===================================================

    private async Task ToolbarItem_Clicked(object sender, EventArgs e)
    {
        // The member is replaced before the picker opens, so cancelling still leaves a new empty
        // member rather than the previous one.
        _PageViewModel.MemberData = new Models.Member();
        // Only WinUI limits choices to the listed raw and image extensions; the other platforms
        // accept any file.
        var result = await FilePicker.Default.PickAsync(new PickOptions
        {
            PickerTitle = "Selecteer de foto van de schutter.",
            FileTypes = new FilePickerFileType(new Dictionary<DevicePlatform, IEnumerable<string>>
                                               {
                                                    { DevicePlatform.iOS, new[] { "application/octet-stream" } },
                                                    { DevicePlatform.Android, new[] { "*/*" } },
                                                    { DevicePlatform.WinUI, new[]
                                                        {
                                                            ".nef", ".arw", ".cr2", ".cr3", ".orf",
                                                            ".jpeg", ".jpg", ".bmp", ".png", ".heic", ".ico"
                                                        }
                                                    },
                                                    { DevicePlatform.Tizen, new[] { "*/*" } },
                                                    { DevicePlatform.macOS, new[] { "*/*" } },
                                               })
        });
        // PickAsync returns null when the user cancels, which leaves FileName unset.
        if (result != null)
        {
            _PageViewModel.MemberData.FileName = result.FullPath;
        }
        else
            result = new FileResult(string.Empty);
    }

    private async void CreateXlsWorkbook(object sender, EventArgs e)
    {
        // Uses whichever attributes are selected in the view model when the click happens.
        var result = await dynamicXlsGenerator.Generate(_PageViewModel.XlsSelectedAttributes);
    }

    private async void DeleteUser_Clicked(object sender, EventArgs e)
    {
        await DeleteUser();
    }

    private async void NewUser_Clicked(object sender, EventArgs e)
    {
        await NewUser();
    }

    private async void SaveUser_Clicked(object sender, EventArgs e)
    {
        await SaveUser();
    }
}
