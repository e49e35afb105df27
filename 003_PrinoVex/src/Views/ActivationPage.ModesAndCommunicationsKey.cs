using PrinoVex.Database.Models;
using PrinoVex.Helpers;
using PrinoVex.ViewModels;
using Microsoft.Maui.Controls;
using Newtonsoft.Json;

namespace PrinoVex.Views;

/// <summary>
/// Initial configuration page that stores the chosen operating mode
/// and the Communications password.
/// </summary>
public partial class ActivationPage : ContentPage
{
    public ActivationPage()
    {
        InitializeComponent();

        pageViewModel = new ActivationPageViewModel();
        BindingContext = pageViewModel;
    }

    /// <summary>
    /// Persists the chosen operating mode flags.
    /// </summary>
    private async Task NavButton_Clicked(object sender, EventArgs e)
    {
        // Persist mode flags
        await App.Engine.Database.SaveSetting(new Setting
        {
            Key = "StandAloneMode",
            Value = pageViewModel.IsStandAlone ? "1" : "0"
        }, false);
        // All three flags are always written, each as "1" or "0", so a mode left unticked is
        // stored as an explicit "0".
        await App.Engine.Database.SaveSetting(new Setting
        {
            Key = "IsGunCage",
            Value = pageViewModel.IsGunCage ? "1" : "0"
        }, false);
        await App.Engine.Database.SaveSetting(new Setting
        {
            Key = "IsAttendanceKiosk",
            Value = pageViewModel.IsAttendanceKiosk ? "1" : "0"
        }, false);
    }

    /// <summary>
    /// Encrypts the Communications password, stores the encryption result
    /// and the encrypted file together with its key description locally.
    /// Returns whether the configuration was saved successfully.
    /// </summary>
    private async Task<bool> SetCommunicationsEncryption(string commsPassword)
    {
        BrivevioSecurity security = new BrivevioSecurity();
        StringEncryptionResponse stringEncryptionResponse = security.EncryptString(commsPassword, "STRING_ENCRYPTION_KEY_PLACEHOLDER");

        using (MemoryStream memoryStream = new MemoryStream())
        using (StreamWriter dataWriter = new StreamWriter(memoryStream))
        {
            dataWriter.Write(stringEncryptionResponse.Data);
            dataWriter.Flush();

            // The writer has been flushed, so the stream already holds the encrypted data;
            // rewinding to the start lets EncryptFile read it from the beginning instead of from
            // the end.
            memoryStream.Seek(0, SeekOrigin.Begin);

            // The whole encryption response is serialized, so Communications.dec holds the
            // ciphertext together with the values needed to decrypt it.
            string encryptionJson = JsonConvert.SerializeObject(stringEncryptionResponse);

            using (StreamWriter encryptionWriter = new StreamWriter(Path.Combine(Core.Engine.GetBrivevioPath, "Communications.dec")))
            {
                encryptionWriter.Write(encryptionJson);
                encryptionWriter.Flush();
            }

            // The file is encrypted with a different key from the one used for the password, and
            // its description goes separately to Communications.key.
            FileEncryptionResponse fileEncryptionResponse = await security.EncryptStreamToFileAsync(memoryStream, Path.Combine(Core.Engine.GetBrivevioPath, "Communications.enc"), "FILE_ENCRYPTION_KEY_PLACEHOLDER");

            // Trims the data-folder prefix and the following separator, so the key file records a
            // name relative to that folder. For example, "<brivevio>/Communications.enc" becomes
            // "Communications.enc".
            fileEncryptionResponse.FileName = fileEncryptionResponse.FileName.Substring(Core.Engine.GetBrivevioPath.Length + 1);
            string jsonString = JsonConvert.SerializeObject(fileEncryptionResponse);

            using (StreamWriter keyFileWriter = new StreamWriter(Path.Combine(Core.Engine.GetBrivevioPath, "Communications.key")))
            {
                keyFileWriter.Write(jsonString);
                keyFileWriter.Flush();
            }

            // This only returns once every write has finished without throwing; a failure is
            // raised as an exception rather than returned as false.
            return true;
        }
    }
}
