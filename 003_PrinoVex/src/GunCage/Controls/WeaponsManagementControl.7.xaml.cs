using System.Text.Json;
using PrinoVex.Database.Models;
using PrinoVex.Features.Views.Badges;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;


namespace PrinoVex.GunCage.Controls;

/// <summary>
/// Represents a UI control responsible for managing weapon handin, filtering, loading, and displaying weapon and
/// caliber data.
/// </summary>
/// <remarks>WeaponsManagementControl enables users to filter, search, and manage a collection of weapons and
/// calibers within the application. It supports asynchronous loading of all available weapons and calibers, as well as
/// image acquisition via a file picker.</remarks>
public partial class WeaponsManagementControl : ContentView
{
    private async Task PopulateAssistantLoadingGunCabinetData()
    {
        // The five queries run one after another, each awaited before the next starts.
        List<Weapons> weapons = await App.Engine.Database.GetWeaponsUnFiltered(true);      

        List<Caliber> calibers = await App.Engine.Database.GetCalibers();

        List<WeaponCategory> categories = await App.Engine.Database.GetWeaponCategories();

        List<WeaponTypes> types = await App.Engine.Database.GetWeaponTypes();
        
        List<CaliberTypes> caliberTypes = await App.Engine.Database.GetCaliberTypes();
        // Fields are assigned and the lists refilled on the UI thread, because the list controls
        // may only be touched there; the database reads above run first so the UI thread never
        // waits on them.
        await MainThread.InvokeOnMainThreadAsync(async () =>
        {
            this.weapons = weapons;
            this.calibers = calibers;
            this.categories = categories;
            this.types = types;
            this.caliberTypes = caliberTypes;
            PopulateComboBoxes();
        });
    }
    
    
    /// <summary>
    /// Opens the file picker with the given options so the user can pick an image. 
    /// </summary>
    /// <returns>The image the user has picked</returns>
    private async Task<FileResult> PickImage(PickOptions options)
    {
        FileResult? ret = null;
        try
        {
            ret = await FilePicker.PickAsync(options);
            if (ret == null)
            {
                // A cancelled pick returns a FileResult with an empty path instead of null, so
                // callers get a non-null result on every path.
                return new FileResult("");
            }
            // Only names not ending in "bmp", any case, are logged.
            if (!ret.FileName.EndsWith("bmp", StringComparison.OrdinalIgnoreCase))
            {
                // The name goes into an array, so it fills the single {file_name} placeholder.
                string[] wiggles = [ret.FileName];
                this._Log.LogInformation("File Name: {file_name}", wiggles);
            }
        }
        catch (Exception e)
        {
            this._Log.LogError(e, "");
            return new FileResult("");
        }
        return ret;
    }
}
