using Microsoft.Extensions.Logging;

namespace PrinoVex.Helpers;

/// <summary>
/// Mends what the text reading gets wrong in the second machine-readable row of an ID card: a letter
/// read where the row holds a digit (O as 0, I as 1, S as 5, B as 8, Z as 2, G as 6).
/// </summary>
public class OCRFixers
{
    private static readonly Dictionary<char, char> DigitLookalikes = new() { ['O'] = '0', ['o'] = '0', ['D'] = '0', ['Q'] = '0', ['I'] = '1', ['l'] = '1', ['S'] = '5', ['B'] = '8', ['Z'] = '2', ['G'] = '6' };

    private readonly ILogger _Log;

    public OCRFixers(ILogger log) => _Log = log;

    /// <summary>
    /// The row with digit look-alikes replaced where the row holds digits: the check digit after the
    /// document number (9), the birth date and its check digit (13-19) and the expiry date and its check
    /// digit (21-27). fixmade tells whether a character was replaced.
    /// </summary>
    public string OCRFixIDRow2(string idRow2, string countryCode, out bool fixmade)
    {
        char[] row = (idRow2 ?? string.Empty).Replace(" ", string.Empty).ToCharArray();
        fixmade = false;
        foreach (int i in Enumerable.Range(9, 1).Concat(Enumerable.Range(13, 7)).Concat(Enumerable.Range(21, 7)))
        {
            if (i < row.Length && DigitLookalikes.TryGetValue(row[i], out char digit))
            {
                row[i] = digit;
                fixmade = true;
            }
        }
        if (fixmade)
            _Log.LogInformation("ID row of {country} mended: {row}", countryCode, new string(row));
        return new string(row);
    }
}
