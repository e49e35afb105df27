/*
 * Looks up one setting row by key and decrypts its stored value, which is a JSON-serialized
 * encrypted payload, through the app's database security service. A missing row, a failed
 * deserialization or decryption, or a value containing a fixed marker each yields a fresh empty
 * Setting.
 */
using System;
using System.Threading.Tasks;
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine : IDisposable
    {
         private async Task<Setting> LoadSettingAsync(string key)
         {
             var setting = await _database.Table<Setting>()
                .Where(i => i.Key == key)
                .FirstOrDefaultAsync();

             var result = setting ?? new Setting();

             // An ID of 0 means no row matched, so the empty Setting is returned without any
             // decryption.
             if (result.ID == 0)
             {
                 return result;
             }

             try
             {
                 var jsonObject = JsonConvert.DeserializeObject<EncryptionResponse>(result.Value);

                 if (jsonObject != null)
                 {
                     var decryptResult = await App.Engine.DbSecurity.Decrypt(jsonObject, "SETTINGS_DECRYPTION_KEY_PLACEHOLDER");

                     // If decryption reports it did not complete, the stored value is kept
                     // unchanged rather than discarded.
                     if(decryptResult.Completed)
                     {
                         result.Value = decryptResult.Data;
                     }
                 }
             }
             catch (Exception error)
             {
                 if (_Log.IsEnabled(LogLevel.Information))
                 {
                     _Log.LogInformation("(LoadSetting)Error loading settings for: {key}", key);
                 }

                 if (_Log.IsEnabled(LogLevel.Error))
                 {
                     _Log.LogError(error, $"Error at deserializion secure settings.");
                 }

                 // Any exception from deserializing or decrypting returns an empty Setting, never
                 // the raw stored value.
                 return new Setting();
             }

             // This check runs on the value whether or not it was decrypted.
             if (result.Value.Contains("123ABC456DEF"))
             {
                 return new Setting();
             }

             return result;
         }
    }
}
