using Newtonsoft.Json;
using PrinoVex.Models;

namespace PrinoVex.Services;

/// <summary>The ID card templates: the app package file IdCards.json.</summary>
public class IdCardService
{
    public async Task<List<IdCardDataModel>> GetIDCardsAsync()
    {
        using var reader = new StreamReader(await FileSystem.OpenAppPackageFileAsync("IdCards.json"));
        return JsonConvert.DeserializeObject<List<IdCardDataModel>>(await reader.ReadToEndAsync()) ?? [];
    }
}
