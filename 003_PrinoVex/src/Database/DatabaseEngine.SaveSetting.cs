/*
 * Encrypts a setting's value and stores the serialized result, updating the key's existing row or
 * inserting a new one under the database lock. It then restores the plaintext, forwards the
 * setting to the message queue and raises OnSettingsChanged.
 */
using PrinoVex.Database.Models;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
namespace PrinoVex.Database;
public partial class DatabaseEngine
{
    public async Task<Setting?> SaveSetting(Setting source, bool FromNetMQ = false)
    {
        Setting? setting = null;
        try
        {
            setting = await LoadSetting(source.Key);
            if (Guid.Empty == setting.RowGuid)
                setting.RowGuid = Guid.NewGuid();
            EncryptionResponse encryptionResponse = DbSecurity.Encrypt("SETTINGS_DECRYPTION_KEY_PLACEHOLDER", source.Value);
            setting.Value = JsonConvert.SerializeObject(encryptionResponse);
            // A nonzero ID means the key already has a stored row, so it is updated in place.
            if (setting.ID != 0)
            {
                await LockDb("SaveSetting");
                try
                {
                    await _database.UpdateAsync(setting);
                }
                finally
                {
                    UnlockDb("SaveSetting");
                }
                // Restores the plaintext so callers and listeners never see the encrypted JSON.
                setting.Value = source.Value;
                // Calls that came from the queue are not sent back out to it.
                if (!FromNetMQ)
                    App.Engine.MessageQueue.UpdateSetting(setting);
                OnSettingsChanged?.Invoke(this, setting);
                return setting;
            }
            setting.Key = source.Key;
            setting.LastChangeDate = DateTime.Now;
            // Clears any row under this key so the insert leaves one row for it.
            await DeleteSetting(setting.Key);
            await LockDb("SaveSetting");
            try
            {
                await _database.InsertAsync(setting);
            }
            finally
            {
                UnlockDb("SaveSetting");
            }
        }
        catch (Exception ex)
        {
            _Log.LogError(ex, "");
        }
        // Null when LoadSetting threw or returned null; errors after loading are logged, and the
        // setting is still broadcast below.
        if (setting == null)
            return null;
        setting.Value = source.Value;
        if (!FromNetMQ)
            App.Engine.MessageQueue.UpdateSetting(setting);
        OnSettingsChanged?.Invoke(this, setting);
        return setting;
    }
}
