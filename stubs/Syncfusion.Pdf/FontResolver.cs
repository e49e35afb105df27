// Part of the Syncfusion.Pdf stand-in: hands PDFsharp the font files. The standard PDF fonts come from
// the DejaVu fonts of the system (Debian's fonts-dejavu-core); TrueType fonts from the caller's stream.
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using Syncfusion.Pdf.Graphics;

namespace Syncfusion.Pdf;

internal sealed class FontResolver : IFontResolver
{
    private static readonly Dictionary<string, byte[]> Faces = [];
    private static readonly string[] Dirs = ["/usr/share/fonts/truetype/dejavu", "/usr/share/fonts/dejavu", "/usr/local/share/fonts", @"C:\Windows\Fonts"];

    static FontResolver() => GlobalFontSettings.FontResolver = new FontResolver();

    internal static XFont Font(string family, float size, XFontStyleEx style) => new(family, size, style);

    internal static string Standard(PdfFontFamily family) => family switch
    {
        PdfFontFamily.TimesRoman => "DejaVuSerif",
        PdfFontFamily.Courier => "DejaVuSansMono",
        _ => "DejaVuSans",
    };

    internal static string Register(byte[] data)
    {
        string key = "ttf" + Convert.ToHexString(System.Security.Cryptography.SHA1.HashData(data));
        lock (Faces) Faces[key] = data;
        return key;
    }

    public FontResolverInfo? ResolveTypeface(string familyName, bool isBold, bool isItalic)
    {
        lock (Faces)
            if (Faces.ContainsKey(familyName)) return new FontResolverInfo(familyName, isBold, isItalic);
        // Any other family (a form field's font, say) is drawn in DejaVu Sans.
        if (familyName is not ("DejaVuSerif" or "DejaVuSansMono")) familyName = "DejaVuSans";
        string style = (isBold, isItalic) switch
        {
            (true, true) => familyName == "DejaVuSerif" ? "-BoldItalic" : "-BoldOblique",
            (true, false) => "-Bold",
            (false, true) => familyName == "DejaVuSerif" ? "-Italic" : "-Oblique",
            _ => "",
        };
        return new FontResolverInfo(familyName + style);
    }

    public byte[]? GetFont(string faceName)
    {
        lock (Faces)
        {
            if (Faces.TryGetValue(faceName, out byte[]? data)) return data;
            string? path = Dirs.Select(d => Path.Combine(d, faceName + ".ttf")).FirstOrDefault(File.Exists)
                ?? throw new FileNotFoundException($"Font {faceName}.ttf not found (install fonts-dejavu-core)");
            return Faces[faceName] = File.ReadAllBytes(path);
        }
    }
}
