/*
 * Encrypts the full contents of a MemoryStream into a file with AES and records a CRC64 of the
 * resulting ciphertext. Salt, key derivation and IV handling follow EncryptFile, and the returned
 * salt, IV and CrcHash are exactly what DecryptFileAsync and DecryptFileToStreamAsync expect. The
 * checksum is computed only after the CryptoStream has been closed, so it covers the complete
 * file.
 */
using System.IO.Hashing;
using System.Security.Cryptography;
using Microsoft.Extensions.Logging;

using Crc64 = System.IO.Hashing.Crc64;

namespace PrinoVex.Helpers;

partial class BrivevioSecurity
{
    /// <summary>
    /// Encrypts the contents of a memory stream and writes them to a file using AES encryption.
    /// Computes a CRC64 hash over the encrypted file for integrity verification.
    /// </summary>
    /// <param name="stream">The stream whose contents are encrypted.</param>
    /// <param name="destinationFilePath">Path where the encrypted file will be created.</param>
    /// <param name="password">Password used to derive the encryption key.</param>
    /// <returns>A <see cref="FileEncryptionResponse"/> with encryption metadata including CRC hash.</returns>
    public async Task<FileEncryptionResponse> EncryptStreamToFileAsync(MemoryStream stream, string destinationFilePath, string password)
    {
        FileEncryptionResponse output = new()
        {
            Completed = false
        };

        // The stream is not checked; a null stream throws at Seek and ends as a failed response.
        if (string.IsNullOrWhiteSpace(destinationFilePath) || string.IsNullOrWhiteSpace(password))
        {
            return output;
        }

        if (File.Exists(destinationFilePath))
        {
            File.Delete(destinationFilePath);
        }

        // Generate 32-byte salt
        var salt = new byte[32];
        // A new random 32-byte salt per call means encrypting the same data twice gives different
        // files.
        using (var rng = RandomNumberGenerator.Create())
        {
            rng.GetBytes(salt);
        }
        output.Base64Salt = Convert.ToBase64String(salt);

        // Derive AES key with PBKDF2
        byte[] aesKey = Rfc2898DeriveBytes.Pbkdf2(password, salt, myIterations, HashAlgorithmName.SHA512, 32);
        using Aes aes = Aes.Create();

        try
        {
            // Set up AES encryption
            aes.Key = aesKey;

            using var destinationStream = File.Open(destinationFilePath, FileMode.OpenOrCreate, FileAccess.ReadWrite);

            // Reading IV creates a random 16-byte IV that the encryptor then uses; it must be
            // returned for decryption.
            output.Base64IV = Convert.ToBase64String(aes.IV);

            // Copy the stream contents to the encrypted destination file:
            using var cryptoStream = new CryptoStream(destinationStream, aes.CreateEncryptor(), CryptoStreamMode.Write);
            int bytesRead;
            var buffer = new byte[1024];
            // Rewinding means the whole stream is encrypted whatever its current position;
            // afterwards the stream is left at its end.
            stream.Seek(0, SeekOrigin.Begin);

            while ((bytesRead = stream.Read(buffer, 0, 1024)) > 0)
            {
                cryptoStream.Write(buffer, 0, bytesRead);
            }
            cryptoStream.FlushFinalBlock();
            // Closing the CryptoStream also closes the file stream, releasing the file so it can
            // be reopened for the checksum.
            cryptoStream.Close();

            // Compute CRC64 over the encrypted output file
            var crc64 = new Crc64();
            using (var outputCrcStream = File.Open(destinationFilePath, FileMode.Open))
            {
                await crc64.AppendAsync(outputCrcStream);
            }

            output.Completed = true;
            output.FileName = destinationFilePath;
            // The hash covers the encrypted bytes, so it detects corruption of the file but says
            // nothing about the password.
            output.CrcHash = Convert.ToBase64String(crc64.GetCurrentHash());

            return output;
        }
        catch (Exception e)
        {
            _Log.LogInformation("Error: " + e.Message);
            // A failure discards the salt and IV already recorded and returns only Completed
            // false.
            return new FileEncryptionResponse() { Completed = false };
        }
    }
}
