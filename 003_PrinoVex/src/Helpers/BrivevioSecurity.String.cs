/*
 * Encrypts text for LoadStringFromBase64: the UTF-8 bytes, without a BOM, pass through two-key
 * Triple DES with a key derived by PBKDF2 over SHA-512 from the password and a random 8-byte salt.
 * Ciphertext, salt and IV are returned as Base64 strings in one response.
 */
using System.Security.Cryptography;
using System.Text;
using Microsoft.Extensions.Logging;

namespace PrinoVex.Helpers;

partial class BrivevioSecurity
{
    /// <summary>
    /// Encrypts a string using 3DES (Triple DES) CBC mode with password-based key derivation.
    /// Uses PBKDF2 to derive a 16-byte key from the provided password.
    /// </summary>
    /// <param name="input">The plain text string to encrypt.</param>
    /// <param name="password">The password used for key derivation.</param>
    /// <returns>A <see cref="StringEncryptionResponse"/> containing the Base64-encoded encrypted data, salt and IV, along with success status.</returns>
    public StringEncryptionResponse EncryptString(string input, string password)
    {
        StringEncryptionResponse output = new();

        // Generate 8-byte salt
        byte[] saltBytes = new byte[8];
        using (var rng = RandomNumberGenerator.Create())
        {
            // The salt is stored before the try block, so a failed call still returns it, with
            // Completed left unset.
            rng.GetBytes(saltBytes);
        }
        output.Base64Salt = Convert.ToBase64String(saltBytes);

        try
        {
            // Key derivation
            var key = Rfc2898DeriveBytes.Pbkdf2(password, saltBytes, myIterations, HashAlgorithmName.SHA512, 16);

            using var des3 = TripleDES.Create();
            // Sixteen bytes select two-key Triple DES; LoadStringFromBase64 derives the same
            // length.
            des3.Key = key;

            using var encryptor = des3.CreateEncryptor();
            using var memStream = new MemoryStream();
            using var cryptoStream = new CryptoStream(memStream, encryptor, CryptoStreamMode.Write);

            var inputBytes = new UTF8Encoding(false).GetBytes(input);

            cryptoStream.Write(inputBytes, 0, inputBytes.Length);
            cryptoStream.FlushFinalBlock();
            cryptoStream.Close();

            var encryptedBytes = memStream.ToArray();

            // The 8-byte IV was generated when CreateEncryptor read it, so reading it afterwards
            // gives the value actually used.
            output.Base64IV = Convert.ToBase64String(des3.IV);
            output.Data = Convert.ToBase64String(encryptedBytes);
            output.Completed = true;

            return output;
        }
        catch (Exception e)
        {
            // A null input or password throws inside the try and ends here, returning the partly
            // filled response.
            _Log.LogInformation("Error: " + e);
            return output;
        }
    }
}
