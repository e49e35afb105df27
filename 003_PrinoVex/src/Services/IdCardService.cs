using Newtonsoft.Json;
using PrinoVex.Models;

namespace PrinoVex.Services;

/// <summary>The ID card templates of this installation: IdCards.json in the data folder (none when it is missing).</summary>
public class IdCardService
{
    public async Task<List<IdCardDataModel>> GetIDCardsAsync()
    {
        string path = Path.Combine(Core.Engine.GetBrivevioPath, "IdCards.json");
        if (!File.Exists(path))
            return [];
        return JsonConvert.DeserializeObject<List<IdCardDataModel>>(await File.ReadAllTextAsync(path)) ?? [];
    }
}
