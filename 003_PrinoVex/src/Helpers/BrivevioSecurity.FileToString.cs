/*
 * Turns Base64 IV, salt and ciphertext, as produced by EncryptString, back into text. The password
 * and salt give a 16-byte Triple DES key by PBKDF2 over SHA-512 with the shared iteration count,
 * and the decrypted bytes are read as UTF-8 without a BOM. Missing inputs and any failure both
 * give an empty string, so callers cannot tell them apart from empty plaintext.
 */
using System.Security.Cryptography;
using System.Text;
using Microsoft.Extensions.Logging;

namespace PrinoVex.Helpers;

partial class BrivevioSecurity
{
    /// <summary>
    /// Decrypts a Base64-encoded encrypted string using 3DES CBC mode with PBKDF2 key derivation.
    /// Used when loading encrypted data from files or databases.
    /// </summary>
    /// <param name="base64k1IV">The Base64-encoded initialization vector.</param>
    /// <param name="base64Salt">The Base64-encoded salt for password-based key derivation.</param>
    /// <param name="base64Data">The Base64-encoded encrypted data.</param>
    /// <param name="password">The password used to derive the decryption key.</param>
    /// <returns>The decrypted plain text string, or an empty string if an input is missing or an error occurs.</returns>
    public string LoadStringFromBase64(string base64k1IV, string base64Salt, string base64Data, string password)
    {
        // IsNullOrEmpty lets whitespace-only values through; they fail in Base64 decoding and come
        // back empty through the catch.
        if (string.IsNullOrEmpty(password) || string.IsNullOrEmpty(base64Data) || string.IsNullOrEmpty(base64k1IV) || string.IsNullOrEmpty(base64Salt))
        {
            return string.Empty;
        }

        var outputString = string.Empty;

        try
        {
            var encryptedBytes = Convert.FromBase64String(base64Data);

            byte[] initVector = Convert.FromBase64String(base64k1IV);

            byte[] saltBytes = Convert.FromBase64String(base64Salt);

            // Key derivation
            var key = Rfc2898DeriveBytes.Pbkdf2(password, saltBytes, myIterations, HashAlgorithmName.SHA512, 16);

            // A 16-byte key makes two-key Triple DES; EncryptString must use the same length and
            // iteration count.
            using var des3 = TripleDES.Create();
            des3.Key = key;
            des3.IV = initVector;

            using var decryptor = des3.CreateDecryptor();
            using var memStream = new MemoryStream();
            using var cryptoStream = new CryptoStream(memStream, decryptor, CryptoStreamMode.Write);
            cryptoStream.Write(encryptedBytes, 0, encryptedBytes.Length);
            cryptoStream.Flush();
            // Close finishes the final block and removes the padding before the MemoryStream is
            // read; a wrong key usually makes this throw.
            cryptoStream.Close();

            // ToArray still works after the MemoryStream has been closed by the CryptoStream.
            outputString = new UTF8Encoding(false).GetString(memStream.ToArray());
        }
        catch (Exception e)
        {
            _Log.LogError(e, "");
            return string.Empty;
        }

        return outputString;
    }
}
