/*
 * Encrypts a database password in two layers. The string-encrypted password is encrypted again
 * into Database.enc. The JSON results of both steps are saved as Database.dec and Database.key in
 * the Brivevio folder.
 */
using PrinoVex.Core;
using PrinoVex.Helpers;
using Microsoft.Maui.Controls;
using Newtonsoft.Json;

namespace PrinoVex.Views;

public partial class ActivationPage : ContentPage
{
    private async Task<bool> SetDatabaseEncryption(string dbPassword)
    {
        var security = new BrivevioSecurity();
        var stringEncryptionResponse = security.EncryptString(dbPassword, "STRING_ENCRYPTION_KEY_PLACEHOLDER");
		using var msEncrypted = new MemoryStream();
		// The writer stays open until the method ends, so the memory stream is not disposed before
		// the file encryption reads it.
		using var sw = new StreamWriter(msEncrypted);
		sw.Write(stringEncryptionResponse.Data);
		sw.Flush();
		// Without the flush and this rewind, the file encryption would read from the stream's end
		// and find nothing.
		msEncrypted.Seek(0, SeekOrigin.Begin);

		var jsonEncryption = JsonConvert.SerializeObject(stringEncryptionResponse);
		using (var swEncryption = new StreamWriter(Path.Combine(Engine.GetBrivevioPath, "Database.dec")))
		{
			swEncryption.Write(jsonEncryption);
			swEncryption.Flush();
		}
		
		var fileEncryptionResponse = await security.EncryptStreamToFileAsync(msEncrypted, Path.Combine(Engine.GetBrivevioPath, "Database.enc"), "FILE_ENCRYPTION_KEY_PLACEHOLDER");
        
        // Store the name relative to the Brivevio folder. The extra 1 drops the separator, so this
        // assumes FileName begins with that path.
        fileEncryptionResponse.FileName = fileEncryptionResponse.FileName.Substring(Engine.GetBrivevioPath.Length + 1);
        
        var jsonString = JsonConvert.SerializeObject(fileEncryptionResponse);
        using (var sw2 = new StreamWriter(Path.Combine(Engine.GetBrivevioPath, "Database.key")))
        {
            sw2.Write(jsonString);
            sw2.Flush();
        }
        // The method reaches this line only if no step threw, so it never returns false.
        return true;
}
}
