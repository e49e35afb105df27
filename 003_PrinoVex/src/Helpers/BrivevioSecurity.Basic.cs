/*
 * Reverses the AES file encryption of this class. Each method checks its text inputs, rebuilds the
 * 32-byte key from the password, Base64 salt and shared iteration count with PBKDF2 over SHA-512,
 * then streams the encrypted file through a decryptor in 1024-byte chunks. The CRC64 is taken over
 * the encrypted file bytes, matching the CrcHash that EncryptStreamToFileAsync computes over its
 * output, so callers must pass on that response's salt, IV and checksum. DecryptFileAsync checks
 * the checksum before writing a file, while DecryptFileToStreamAsync fills a MemoryStream first
 * and checks afterwards.
 */
using System.IO.Hashing;
using System.Security.Cryptography;
using Microsoft.Extensions.Logging;

using Crc64 = System.IO.Hashing.Crc64;

namespace PrinoVex.Helpers;

partial class BrivevioSecurity
{
    /// <summary>
    /// Asynchronously decrypts a file using AES CBC mode with password-based key derivation.
    /// Verifies data integrity using CRC64 checksum before decryption.
    /// </summary>
    /// <param name="sourceFilePath">Path to the encrypted source file.</param>
    /// <param name="destinationFilePath">Path where the decrypted file will be created.</param>
    /// <param name="password">Password used to decrypt the file (required).</param>
    /// <param name="base64k1IV">Base64-encoded initialization vector.</param>
    /// <param name="base64Salt">Base64-encoded salt for key derivation.</param>
    /// <param name="crcHash">Base64-encoded CRC64 hash for integrity verification.</param>
    /// <returns>A <see cref="FileDecryptionResponse"/> indicating success or failure with error details.</returns>
    public async Task<FileDecryptionResponse> DecryptFileAsync(string sourceFilePath, string destinationFilePath, string password, string base64k1IV, string base64Salt, string crcHash)
    {
        // Blank or null inputs return Completed false with no ErrorMessage; crcHash is not checked
        // here and is first used in the comparison below.
        if (string.IsNullOrWhiteSpace(sourceFilePath))
        {
            return new FileDecryptionResponse() { Completed = false };
        }

        if (string.IsNullOrWhiteSpace(destinationFilePath))
        {
            return new FileDecryptionResponse() { Completed = false };
        }

        if (string.IsNullOrWhiteSpace(password))
        {
            return new FileDecryptionResponse() { Completed = false };
        }

        if (string.IsNullOrWhiteSpace(base64k1IV))
        {
            return new FileDecryptionResponse() { Completed = false };
        }

        if (string.IsNullOrWhiteSpace(base64Salt))
        {
            return new FileDecryptionResponse() { Completed = false };
        }

        if (!File.Exists(sourceFilePath))
        {
            return new FileDecryptionResponse() { Completed = false, ErrorMessage = "File does not exist at: " + sourceFilePath };
        }

        // An existing destination is removed before the checksum is checked, so it is gone even
        // when the check fails.
        if (File.Exists(destinationFilePath))
        {
            File.Delete(destinationFilePath);
        }

        // Read the file's CRC
        Crc64 crc64 = new Crc64();
        // The whole encrypted file is hashed, so a single changed byte gives a different 8-byte
        // CRC64, whose Base64 form is 12 characters.
        using (var Crc64Stream = File.Open(sourceFilePath, FileMode.Open))
        {
            await crc64.AppendAsync(Crc64Stream);
        }

        //Verify the CRC64
        if (crcHash.CompareTo(Convert.ToBase64String(crc64.GetCurrentHash())) != 0)
        {
            return new FileDecryptionResponse() { Completed = false, ErrorMessage = "File is corrupt or the passwords are not entered correcty." };
        }

        // Derive AES key with PBKDF2
        var salt = Convert.FromBase64String(base64Salt);
        // These conversions run outside the try block, so malformed Base64 reaches the caller as a
        // FormatException instead of a failed response.
        var k1IV = Convert.FromBase64String(base64k1IV);

        // Salt, iteration count, SHA-512 and the 32-byte length must match the encrypting methods
        // exactly, or a different AES-256 key results.
        var aesKey = Rfc2898DeriveBytes.Pbkdf2(password, salt, myIterations, HashAlgorithmName.SHA512, 32);

        using var aes = Aes.Create();

        try
        {
            // Set up AES decryption
            aes.Key = aesKey;
            // The IV must decode to 16 bytes, the AES block size; another length throws inside the
            // try and is returned as a failed response.
            aes.IV = k1IV;

            // OpenOrCreate always creates a new file here, because any existing destination was
            // deleted above.
            using var destinationStream = File.Open(destinationFilePath, FileMode.OpenOrCreate, FileAccess.ReadWrite);
            using var sourceStream = File.Open(sourceFilePath, FileMode.Open, FileAccess.Read);

            // Decrypt the source file into the destination file:
            using var cryptoStream = new CryptoStream(destinationStream, aes.CreateDecryptor(), CryptoStreamMode.Write);
            int bytesRead;
            // Data is processed in 1024-byte chunks; a 2500-byte file is read as 1024, 1024 and
            // 452 bytes.
            var buffer = new byte[1024];

            while ((bytesRead = sourceStream.Read(buffer, 0, 1024)) > 0)
            {
                cryptoStream.Write(buffer, 0, bytesRead);
            }
            // FlushFinalBlock decrypts the last block and strips its padding; invalid padding, as
            // a wrong key usually produces, throws here and goes to the catch.
            cryptoStream.FlushFinalBlock();
            cryptoStream.Close();

            return new FileDecryptionResponse()
            {
                Completed = true
            };
        }
        catch (Exception e)
        {
            // The exception is logged with an empty message template, and its message is returned
            // to the caller.
            _Log.LogError(e, "");
            return new FileDecryptionResponse() { Completed = false, ErrorMessage = e.Message };
        }
    }

    /// <summary>
    /// Asynchronously decrypts a file into a memory stream using AES CBC mode with password-based key derivation.
    /// Verifies data integrity using CRC64 checksum after decryption.
    /// </summary>
    /// <param name="sourceFilePath">Path to the encrypted source file.</param>
    /// <param name="stream">Stream that receives the decrypted data.</param>
    /// <param name="password">Password used to decrypt the file (required).</param>
    /// <param name="base64k1IV">Base64-encoded initialization vector.</param>
    /// <param name="base64Salt">Base64-encoded salt for key derivation.</param>
    /// <param name="crcHash">Base64-encoded CRC64 hash for integrity verification.</param>
    /// <returns>A <see cref="FileDecryptionResponse"/> indicating success or failure with error details.</returns>
    public async Task<FileDecryptionResponse> DecryptFileToStreamAsync(string sourceFilePath, MemoryStream stream, string password, string base64k1IV, string base64Salt, string crcHash)
    {
        // No destination is checked, because the output goes into the caller's MemoryStream.
        if (string.IsNullOrWhiteSpace(sourceFilePath))
        {
            return new FileDecryptionResponse() { Completed = false };
        }

        if (string.IsNullOrWhiteSpace(password))
        {
            return new FileDecryptionResponse() { Completed = false };
        }

        if (string.IsNullOrWhiteSpace(base64k1IV))
        {
            return new FileDecryptionResponse() { Completed = false };
        }

        if (string.IsNullOrWhiteSpace(base64Salt))
        {
            return new FileDecryptionResponse() { Completed = false };
        }

        if (!File.Exists(sourceFilePath))
        {
            return new FileDecryptionResponse() { Completed = false, ErrorMessage = "File does not exist at: " + sourceFilePath };
        }

        // Derive AES key with PBKDF2
        var salt = Convert.FromBase64String(base64Salt);
        var k1IV = Convert.FromBase64String(base64k1IV);

        // The same derivation as DecryptFileAsync, so both accept files written with identical
        // parameters.
        var aesKey = Rfc2898DeriveBytes.Pbkdf2(password, salt, myIterations, HashAlgorithmName.SHA512, 32);

        using var aes = Aes.Create();

        try
        {
            // Set up AES decryption
            aes.Key = aesKey;
            aes.IV = k1IV;

            using var sourceStream = File.Open(sourceFilePath, FileMode.Open, FileAccess.Read);

            // Decrypt the source file into the stream:
            using var cryptoStream = new CryptoStream(stream, aes.CreateDecryptor(), CryptoStreamMode.Write);
            // The CryptoStream takes no leaveOpen argument, so closing it also closes the caller's
            // MemoryStream; ToArray still works on it afterwards, Read and Seek do not.
            int bytesRead;
            var buffer = new byte[1024];

            while ((bytesRead = sourceStream.Read(buffer, 0, 1024)) > 0)
            {
                cryptoStream.Write(buffer, 0, bytesRead);
            }
            cryptoStream.FlushFinalBlock();
            cryptoStream.Close();

            // The source handle is released before the file is opened again for the checksum.
            sourceStream.Close();
            sourceStream.Dispose();

            // Read the file's CRC
            Crc64 crc64 = new Crc64();
            // The checksum runs after decryption, so on a mismatch the caller's stream already
            // holds the decrypted bytes.
            using (var Crc64Stream = File.Open(sourceFilePath, FileMode.Open))
            {
                crc64.Append(Crc64Stream);
            }

            //Verify the CRC64
            if (crcHash.CompareTo(Convert.ToBase64String(crc64.GetCurrentHash())) != 0)
            {
                return new FileDecryptionResponse() { Completed = false, ErrorMessage = "File is corrupt or the passwords are not entered correcty." };
            }

            return new FileDecryptionResponse()
            {
                Completed = true
            };
        }
        catch (Exception e)
        {
            // Exceptions raised during decryption, including padding errors, become a failed
            // response with the exception message.
            _Log.LogError(e, "");
            return new FileDecryptionResponse() { Completed = false, ErrorMessage = e.Message };
        }
    }
}
