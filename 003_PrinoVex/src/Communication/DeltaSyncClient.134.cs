/*
 * Downloads a delta file that the server response points to, checks it, and merges the user
 * settings it contains into local data. The file must have a .json extension and must be fetched
 * and saved without error. A CRC32 check must then succeed before anything is parsed. The JSON is
 * then streamed token by token from a reader supplied by PartialImportService, and only arrays
 * under "Response_GetUserSettings" are deserialized. Each entry is either applied or only has its
 * change date updated, depending on whether it is newer than Response.LastSynchronisation. The
 * translator dictionary is reloaded only if at least one entry was applied.
 */
using PrinoVex.Communication.Models;
using PrinoVex.Database;
using PrinoVex.Database.Models;
using PrinoVex.Exceptions;
using Newtonsoft.Json;

namespace PrinoVex.Communication;

internal partial class DeltaSyncClient : SyncClient, IClient
{
    public async Task PushData(ExchangeLatestDataToServerResponse Response)
    {
        await LogService.HighLevelSatelliteSyncing($"Request Delta: Command {Response.MessageType} | Filename: {Path.GetFileName(Response.MessageFileUrl)} | Size: {Response.MessageFileSize} | CRC32: {Response.MessageFileCrc32}");
        // The comparison is exact and case-sensitive, so a URL ending in ".JSON" is rejected too;
        // rejection is logged and nothing is downloaded.
        if(Path.GetExtension(Response.MessageFileUrl) != ".json")
        {
            await LogService.TraceLog("Invalid file extension", $"Only .json files are allowed. Supplied file extension: {Path.GetExtension(Response.MessageFileUrl)}", null);
            return;
        }
        try
        {
            await FetchRemoteFileAndSave(Response);
        }
        catch (Exception ex)
        {
            // A failed download ends the method here, so no parsing happens on a missing or
            // partial file.
            await LogService.LogError("Pushdata error: ", ex);
            return;
        }

        // A failed CRC check returns without logging anything at this level.
        if(!await CRC32.CompareCrc(Response.MessageFileCrc32))
            return;

        IsNewerRecordResponse RecordResponse;
        bool isApplied = false;
        try
        {
            StreamReader reader = await PartialImportService.CreateStreamReader();
            using (JsonTextReader jsonReader = new(reader))
            {
                JsonSerializer serializer = new();
                string? currentProperty = null;

                while(await jsonReader.ReadAsync())
                {
                    if(jsonReader.TokenType == JsonToken.PropertyName)
                    {
                        // The last property name seen decides how the next array is handled;
                        // arrays under other names are not consumed, so the reader steps into them
                        // token by token.
                        currentProperty = jsonReader.Value?.ToString();
                        continue;
                    }

                    if(jsonReader.TokenType != JsonToken.StartArray)
                        continue;

                    if(currentProperty == null)
                        continue;

                    switch (currentProperty)
                    {
                        case "Response_GetUserSettings":
                        {
                            // Deserialize consumes the whole array from its StartArray token, so
                            // the loop resumes after the array.
                            List<UserSettings> Data = serializer.Deserialize<List<UserSettings>>(jsonReader);
                            if (Data != null)
                            {
                                foreach (UserSettings item in Data)
                                {
                                    if(item == null)
                                        continue;

                                    // Entries without a ChangedDate are skipped entirely, neither
                                    // applied nor re-dated.
                                    if(item.ChangedDate == null)
                                        continue;

                                    RecordResponse = await CachedDataService.IsNewerRecordThen(Response.LastSynchronisation, (DateTime)item.ChangedDate);
                                    if(RecordResponse.IsNewer)
                                    {
                                        try
                                        {
                                            bool response = await PartialImportService.TryUpdateUserSettingsAtomicLocalToCloud(item);
                                            if(response)
                                                isApplied = true;
                                        }
                                        catch(Exception ex)
                                        {
                                            // A failure on one entry is logged and the loop
                                            // continues with the next entry.
                                            await LogService.LogError(ex);
                                        }
                                    }
                                    else 
                                    {
                                        // Entries not judged newer are not applied; only their
                                        // change date is updated by id.
                                        await PartialImportService.TryUpdateChangeDateUserSettingsAtomicCloudToLocal(item.Id);
                                    }
                                }
                            }
                            break;
                        }
                    }
                }
            }

            reader.Dispose();
            // isApplied becomes true only when an update call returned true, so skipped or failed
            // entries do not trigger a reload.
            if(isApplied)
                await Translator.ReloadDictionaryAsync();

             await LogService.LowLevelSatelliteSyncing($"Partial sync response:{Response.MessageType}");
            return;
        }
        catch (Exception ex)
        {
            // Errors while reading or applying are logged and not rethrown, so the caller always
            // sees the call complete normally.
            await LogService.LogError(ex);
        }
    }
}
