using System.Text;

namespace PrinoVex.Helpers;

using System.Threading.Tasks;

/// <summary>
/// Supports encryption and decryption of application keys and texts.
/// </summary>
internal partial class BrivevioCrypto
{
    /// <summary>
    /// Gets the database encryption key.
    /// </summary>
    /// <returns>The decrypted key.</returns>
    public static async Task<string> GetDatabaseKey()
    {
        return await GetKey("Database");
    }

    /// <summary>
    /// Gets the communications encryption key.
    /// </summary>
    /// <returns>The decrypted key.</returns>
    public static async Task<string> GetCommunicationsKey()
    {
        return await GetKey("Communications");
    }

    /// <summary>
    /// Gets the license encryption key.
    /// </summary>
    /// <returns>The decrypted key.</returns>
    public static async Task<string> GetLicenseKey()
    {
        return await GetKey("License");
    }

    /// <summary>
    /// Reads a stored key: Documents/Brivevio/{name}.key, .enc and .dec (see FileDecryptedAsync).
    /// </summary>
    private static Task<string> GetKey(string name) => FileDecryptedAsync(name);

    /// <summary>
    /// Encrypts a text and returns the encryption response as JSON.
    /// </summary>
    /// <param name="plainText">The text to encrypt.</param>
    /// <param name="privateKey">The key used for encryption.</param>
    /// <param name="plainTextData">The value stored as plain text data in the response.</param>
    /// <returns>The serialized encryption response.</returns>
    public static string EncryptString(string plainText, string privateKey, string plainTextData)
    {
        var response = new BrivevioSecurity().EncryptString(plainText, privateKey);

        // This value is set after encryption and is not part of the encrypted data.
        response.PlainTextData = plainTextData;

        return Newtonsoft.Json.JsonConvert.SerializeObject(response);
    }

    /// <summary>
    /// Decrypts a serialized encryption response.
    /// </summary>
    /// <param name="encryptedJson">The serialized encryption response.</param>
    /// <param name="privateKey">The key used for decryption.</param>
    /// <returns>The decrypted text.</returns>
    public static string DecryptString(string encryptedJson, string privateKey)
    {
        var security = new BrivevioSecurity();
        // Null JSON input falls back to an empty response, so Decrypt receives its default field
        // values instead of this method failing.
        StringEncryptionResponse response = Newtonsoft.Json.JsonConvert.DeserializeObject<StringEncryptionResponse>(encryptedJson)
                                            ?? new StringEncryptionResponse();

        return security.LoadStringFromBase64(response.Base64IV, response.Base64Salt, response.Data, privateKey);
    }

    /// <summary>
    /// Checks that a text encrypted with the key decrypts back to the same text.
    /// </summary>
    /// <param name="plainText">The text to test with.</param>
    /// <param name="privateKey">The key to test.</param>
    /// <returns><c>true</c> when the round trip succeeds.</returns>
    public static bool VerifyEncryption(string plainText, string privateKey)
    {
        bool isValid;
        try
        {
            // The plain text data is irrelevant to the round trip, so an empty value is stored.
            string decryptedText = DecryptString(EncryptString(plainText, privateKey, ""), privateKey);
            isValid = plainText == decryptedText;
        }
        catch (System.Exception)
        {
            // Any failure in either direction counts as a failed check instead of propagating.
            isValid = false;
        }
        return isValid;
    }

    /// <summary>
    /// Static FileDecryptedAsync.
    /// </summary>
    /// <param name="fileName">Name of the file.</param>
    /// <returns>A task.</returns>
    public static async Task<string> FileDecryptedAsync(string fileName)
    {
        FileEncryptionResponse? fileResponse;

        string path = Path.Combine(Core.Engine.GetBrivevioPath, $"{fileName}.key");
        // A missing key file yields an empty string rather than an error, so callers must treat
        // empty as "no key".
        if (!File.Exists(path))
        {
            return string.Empty;
        }

        fileResponse = Newtonsoft.Json.JsonConvert.DeserializeObject<FileEncryptionResponse>(
                                File.ReadAllText(path));

        // A key file that deserializes to null (for example, the literal "null") throws, while a
        // missing ".dec" package returns empty below.
        if (fileResponse == null)
        {
            throw new ApplicationException("Unable to read license encryption keys");
        }

        string decryptedText = string.Empty;
        BrivevioSecurity security = new BrivevioSecurity();

        // Both keys are the ones every key file is written with (Licensing/License.cs and the
        // activation page).
        using (var memoryStream = new MemoryStream())
        {
            // The file named inside the ".key" package is decrypted into memory, with its CRC hash
            // passed along with the IV and salt.
            await security.DecryptFileToStreamAsync(
                Path.Combine(Core.Engine.GetBrivevioPath, fileResponse.FileName),
                memoryStream,
                "FILE_ENCRYPTION_KEY_PLACEHOLDER",
                fileResponse.Base64IV,
                fileResponse.Base64Salt,
                fileResponse.CrcHash);

            // The IV and salt for the second decryption come from the companion ".dec" file, while
            // the ciphertext is the content just decrypted from the ".key" file; both files must
            // belong to the same encryption.
            StringEncryptionResponse? stringResponse = Newtonsoft.Json.JsonConvert.DeserializeObject<StringEncryptionResponse>(
                                                File.ReadAllText(Path.Combine(Core.Engine.GetBrivevioPath, $"{fileName}.dec")));

            if (stringResponse == null)
            {
                return string.Empty;
            }

            var bytes = memoryStream.ToArray();
            // The decrypted file content is read as ASCII text and passed on as the ciphertext of
            // a second, string-level decryption.
            var bytesString = Encoding.ASCII.GetString(bytes);

            decryptedText = security.LoadStringFromBase64(
                stringResponse.Base64IV,
                stringResponse.Base64Salt,
                bytesString,
                "STRING_ENCRYPTION_KEY_PLACEHOLDER");
        }

        return decryptedText;
    }
}
