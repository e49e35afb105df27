/*
 * Encrypts a file on disk with AES and returns what is needed to decrypt it. A fresh random
 * 32-byte salt feeds PBKDF2 over SHA-512 to give a 32-byte key, the IV comes from the AES object,
 * and the file is streamed through an encryptor in 1024-byte chunks. The returned Base64 salt and
 * IV must be stored alongside the file; no CRC64 hash is filled in here, unlike
 * EncryptStreamToFileAsync.
 */
using System.Security.Cryptography;
using Microsoft.Extensions.Logging;

namespace PrinoVex.Helpers;

partial class BrivevioSecurity
{
    /// <summary>
    /// Encrypts a file using AES CBC mode with password-based key derivation.
    /// An existing destination file is replaced.
    /// </summary>
    /// <param name="sourceFilePath">Path to the source file to encrypt.</param>
    /// <param name="destinationFilePath">Path where the encrypted file will be created.</param>
    /// <param name="password">Password used to derive the encryption key.</param>
    /// <returns>A <see cref="FileEncryptionResponse"/> containing encryption metadata (Base64-encoded salt and IV).</returns>
    public FileEncryptionResponse EncryptFile(string sourceFilePath, string destinationFilePath, string password)
    {
        FileEncryptionResponse output = new();

        // Invalid input returns the freshly created response untouched, with no error text.
        if (string.IsNullOrWhiteSpace(sourceFilePath) || string.IsNullOrWhiteSpace(destinationFilePath) || string.IsNullOrWhiteSpace(password))
        {
            return output;
        }

        if (!File.Exists(sourceFilePath))
        {
            return output;
        }

        // The old destination is removed first so the encrypted output never mixes with earlier
        // bytes.
        if (File.Exists(destinationFilePath))
        {
            File.Delete(destinationFilePath);
        }

        // Generate 32-byte salt
        var salt = new byte[32];
        using (var rng = RandomNumberGenerator.Create())
        {
            rng.GetBytes(salt);
        }
        // The salt is recorded before the try block, but a failure returns a new response without
        // it.
        output.Base64Salt = Convert.ToBase64String(salt);

        // Derive AES key with PBKDF2
        byte[] aesKey = Rfc2898DeriveBytes.Pbkdf2(password, salt, myIterations, HashAlgorithmName.SHA512, 32);
        using Aes aes = Aes.Create();

        try
        {
            // Set up AES encryption
            aes.Key = aesKey;

            using var destinationStream = File.Open(destinationFilePath, FileMode.OpenOrCreate, FileAccess.ReadWrite);
            using var sourceStream = File.Open(sourceFilePath, FileMode.Open, FileAccess.Read);

            // Reading IV generates a random 16-byte IV when none is set, and CreateEncryptor below
            // uses that same value.
            output.Base64IV = Convert.ToBase64String(aes.IV);

            // Copy the source file contents to the encrypted destination file:
            using var cryptoStream = new CryptoStream(destinationStream, aes.CreateEncryptor(), CryptoStreamMode.Write);
            int bytesRead;
            var buffer = new byte[1024];

            while ((bytesRead = sourceStream.Read(buffer, 0, 1024)) > 0)
            {
                cryptoStream.Write(buffer, 0, bytesRead);
            }
            // FlushFinalBlock pads and writes the last block; without it a file whose length is
            // not a multiple of 16 would be cut short.
            cryptoStream.FlushFinalBlock();
            cryptoStream.Close();

            output.FileName = destinationFilePath;
            output.Completed = true;

            return output;
        }
        catch (Exception e)
        {
            // Only the exception message is logged, at Information level, and the caller receives
            // Completed false.
            _Log.LogInformation("Error: " + e.Message);
            return new FileEncryptionResponse() { Completed = false };
        }
    }
}
