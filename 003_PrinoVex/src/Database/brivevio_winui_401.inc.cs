/*
 * Encrypts a string with AES under a key derived from a password by PBKDF2-SHA512 and a fresh
 * random salt, returning the ciphertext, IV and salt as base64 in an EncryptionResponse.
 * Decryption takes that response and the same password, derives the key again from the stored salt
 * and reverses the transform. Decryptions run one at a time behind a semaphore that LockLoad takes
 * and UnlockLoad releases in a finally block. Failures are logged and returned as Completed =
 * false rather than thrown.
 */
using PrinoVex.Database;


using PrinoVex.Helpers;

using PrinoVex.ViewModels;

using Microsoft.Extensions.Logging;

using Microsoft.Maui.ApplicationModel.Communication;

using Microsoft.Maui.ApplicationModel.DataTransfer;

using Microsoft.Maui.Controls;

using Microsoft.Maui.Graphics;



using System;

using System.IO;

using System.Security.Cryptography;

using System.Text;

using System.Threading;

using System.Threading.Tasks;



namespace PrinoVex.Database
{
internal class DbSecurity
{
    private readonly Microsoft.Extensions.Logging.ILogger<DbSecurity> _Log;
    private static string? _base64k1IV = string.Empty;
    private static string? _base64Salt = string.Empty;
    /// <summary>
    /// Encrypt and DecryptAsync must use the same count, because a different count derives a
    /// different key and stored data would no longer decrypt.
    /// </summary>
    private static readonly int myIterations = 1000;
    /// <summary>
    /// The initial and maximum count of 1 lets only one holder of the lock through at a time on
    /// each instance.
    /// </summary>
    private readonly System.Threading.SemaphoreSlim _SempaphoreSlim_Load = new(1, 1);

    public EncryptionResponse Encrypt(string password, string data)
    {
        try
        {
            // A new salt on every call means the same password and data give a different key and
            // ciphertext each time.
            byte[] salt = new byte[32];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(salt);
            }

            _base64Salt = Convert.ToBase64String(salt);
            // A 32-byte key makes the algorithm AES-256 once it is assigned to aes.Key.
            byte[] key = Rfc2898DeriveBytes.Pbkdf2(password, salt, myIterations, HashAlgorithmName.SHA512, 32);
            byte[] encrypted;
            string iv;

            using (Aes aes = Aes.Create())
            {
                aes.Key = key;
                MemoryStream memoryStream = new MemoryStream();
                CryptoStream cryptoStream = new CryptoStream(memoryStream, aes.CreateEncryptor(), CryptoStreamMode.Write);
                byte[] plain = new UTF8Encoding(false).GetBytes(data);
                cryptoStream.Write(plain, 0, plain.Length);
                // This writes the final padded block; ToArray would lose it otherwise. With the
                // default PKCS7 padding, 20 plaintext bytes become 32 ciphertext bytes.
                cryptoStream.FlushFinalBlock();
                cryptoStream.Close();
                encrypted = memoryStream.ToArray();
                // Aes.Create generates a random IV, and the caller must keep it to decrypt.
                iv = _base64k1IV = Convert.ToBase64String(aes.IV);
            }

            return new EncryptionResponse
            {
                Completed = true,
                // This call's own IV and salt: another encryption at the same time sets the shared fields.
                Base64IV = iv,
                Base64Salt = Convert.ToBase64String(salt),
                Data = Convert.ToBase64String(encrypted)
            };
        }
        catch (Exception ex)
        {
            App.Engine.Logger.LogInformation($"Error: {ex.Message}");

            EncryptionResponse failed = new EncryptionResponse
            {
                Completed = false
            };

            return failed;
        }
    }

    /// <summary>
    /// Null fields or bad base64 in the response throw, and so does a wrong password, usually
    /// through a padding error, so each of these returns Completed = false.
    /// </summary>
    public async Task<DecryptionResponse> DecryptAsync(EncryptionResponse response, string password)
    {
        DecryptionResponse result;
        string decrypted = string.Empty;
        await LockLoad();
        try
        {
            byte[] cipher = Convert.FromBase64String(response.Data!);
            byte[] salt = Convert.FromBase64String(response.Base64Salt!);
            byte[] iv = Convert.FromBase64String(response.Base64IV!);
            byte[] key = Rfc2898DeriveBytes.Pbkdf2(password, salt, myIterations, HashAlgorithmName.SHA512, 32);

            using (Aes aes = Aes.Create())
            {
                aes.Key = key;
                aes.IV = iv;
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    using (ICryptoTransform decryptor = aes.CreateDecryptor())
                    {
                        using (CryptoStream cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Write))
                        {
                            // Disposing the stream here flushes the last block and strips the
                            // padding before the buffer is read. ToArray still works after the
                            // MemoryStream is closed.
                            cryptoStream.Write(cipher, 0, cipher.Length);
                        }
                    }

                    byte[] plain = memoryStream.ToArray();
                    decrypted = new UTF8Encoding(false).GetString(plain);
                }
            }

            result = new DecryptionResponse
            {
                Completed = true,
                Data = decrypted
            };
        }
        catch (Exception ex)
        {
            App.Engine.Logger.LogError(ex, "");
            System.Diagnostics.Debugger.Break();
            result = new DecryptionResponse
            {
                Completed = false
            };
        }
        finally
        {
            // This runs on failure as well, so a failed decrypt does not block later callers.
            UnlockLoad();
        }

        return result;
    }

    public async Task LockLoad()
    {
        // The semaphore is tried for 1 ms and then the method waits 100 ms, repeating until it
        // gets the lock. Each caller must pair it with exactly one UnlockLoad.
        while (!_SempaphoreSlim_Load.Wait(1))
        {
            await Task.Delay(100);
        }
    }

    /// <summary>
    /// The decrypt call under the name its callers use.
    /// </summary>
    public Task<DecryptionResponse> Decrypt(EncryptionResponse response, string password) => DecryptAsync(response, password);

    /// <summary>
    /// The database file the app engine opens.
    /// </summary>
    public string GetDbUserFile() => Path.Combine(PrinoVex.Core.Engine.GetBrivevioPath, "BrivevioAdmin.db3");

    public void UnlockLoad()
    {
        // Because the maximum count is 1, releasing without holding the lock throws
        // SemaphoreFullException.
        _SempaphoreSlim_Load.Release();
    }
}
}
