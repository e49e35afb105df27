/*
 * Holds state shared by every part of the class: a logger, which defaults to a no-op logger, and
 * the iteration count.
 */
using System.Security.Cryptography;
using Microsoft.Extensions.Logging;

namespace PrinoVex.Helpers;

/// <summary>
/// Provides encryption and decryption functionality using password-based encryption
/// with CRC checksum verification for secure file handling.
/// </summary>
partial class BrivevioSecurity
{
    #region Fields

    private readonly ILogger<BrivevioSecurity> _Log;
    /// <summary>
    /// Every PBKDF2 call uses this count, so changing it breaks decryption of existing data.
    /// </summary>
    private readonly int myIterations = 310000;

    public BrivevioSecurity(ILogger<BrivevioSecurity>? log = null)
    {
        _Log = log ?? Microsoft.Extensions.Logging.Abstractions.NullLogger<BrivevioSecurity>.Instance;
    }

    #endregion
}
