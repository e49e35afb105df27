namespace PrinoVex.Helpers;

/// <summary>
/// Writes umlauts and the sharp s out the way machine-readable ID lines do (ä as ae, ß as ss), before
/// IDCheckHelper drops what accents remain.
/// </summary>
public class UmlautConverter
{
    private static readonly (string umlaut, string written)[] Replacements =
    [
        ("ä", "ae"), ("ö", "oe"), ("ü", "ue"), ("Ä", "Ae"), ("Ö", "Oe"), ("Ü", "Ue"), ("ß", "ss"),
    ];

    private readonly string _text;

    public UmlautConverter(string text) => _text = text ?? string.Empty;

    public string RemoveDiacritics()
    {
        string text = _text;
        foreach ((string umlaut, string written) in Replacements)
            text = text.Replace(umlaut, written);
        return text;
    }
}
