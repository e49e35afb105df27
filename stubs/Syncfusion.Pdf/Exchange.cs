// Stand-in for Syncfusion.Pdf.Parsing's annotation exchange (the PDF viewer's side): the markup
// annotations of every page written to, and read back from, an XFDF-style XML file or JSON. Each
// annotation keeps its page and its dictionary's plain entries (names, text, numbers and arrays).
using System.Globalization;
using System.Text.Json;
using System.Xml.Linq;
using X = PdfSharp.Pdf;

namespace Syncfusion.Pdf.Parsing;

public partial class PdfLoadedDocument
{
    private static readonly string[] Exchanged = ["/Square", "/Circle", "/Line", "/PolyLine", "/Polygon", "/Ink", "/Highlight", "/Underline", "/StrikeOut", "/Squiggly", "/FreeText", "/Stamp", "/Text"];

    public void ExportAnnotations(Stream stream, AnnotationDataFormat format)
    {
        List<Dictionary<string, string>> items = [];
        for (int i = 0; i < Pages.Count; i++)
            foreach (var annotation in Pages.Loaded[i].Annotations.Where(a => Exchanged.Contains(a.Subtype) && !a.Dict.Elements.ContainsKey("/IRT")))
            {
                Dictionary<string, string> entries = new() { ["page"] = i.ToString(CultureInfo.InvariantCulture) };
                foreach (var (key, item) in annotation.Dict.Elements)
                    if (Encode(item) is { } text) entries[key.TrimStart('/')] = text;
                items.Add(entries);
            }
        if (format == AnnotationDataFormat.Json) JsonSerializer.Serialize(stream, items);
        else new XDocument(new XElement("xfdf", new XElement("annots", items.Select(e => new XElement("annot", e.Select(p => new XAttribute(p.Key, p.Value))))))).Save(stream);
    }

    public void ImportAnnotations(Stream stream, AnnotationDataFormat format)
    {
        List<Dictionary<string, string>> items = format == AnnotationDataFormat.Json
            ? JsonSerializer.Deserialize<List<Dictionary<string, string>>>(stream) ?? []
            : XDocument.Load(stream).Descendants("annot").Select(e => e.Attributes().ToDictionary(a => a.Name.LocalName, a => a.Value)).ToList();
        foreach (Dictionary<string, string> entries in items)
        {
            if (!entries.TryGetValue("page", out string? page) || !int.TryParse(page, out int index) || index < 0 || index >= Pages.Count) continue;
            X.PdfDictionary dict = new(Document);
            foreach (var (key, value) in entries.Where(e => e.Key != "page")) dict.Elements["/" + key] = Decode(value);
            Document.Internals.AddObject(dict);
            PdfLoadedPage target = Pages.Loaded[index];
            dict.Elements.SetReference("/P", target.Page);
            X.PdfArray annots = target.Page.Elements.GetArray("/Annots") ?? new X.PdfArray(Document);
            annots.Elements.Add(dict.Reference!);
            target.Page.Elements["/Annots"] = annots;
            target.ResetAnnotations();
        }
    }

    // s: text, n: name, r: number, b: boolean, a: numbers, aa: lists of numbers.
    private static string? Encode(X.PdfItem item) => item switch
    {
        X.PdfString s => "s:" + s.Value,
        X.PdfName n => "n:" + n.Value,
        X.PdfBoolean b => "b:" + b.Value,
        X.PdfInteger or X.PdfReal => "r:" + Number(item),
        X.PdfArray a when a.Elements.All(e => e is X.PdfArray) => "aa:" + string.Join(";", a.Elements.Cast<X.PdfArray>().Select(Numbers)),
        X.PdfArray a when a.Elements.All(e => e is X.PdfInteger or X.PdfReal) => "a:" + Numbers(a),
        _ => null,
    };

    private static string Number(X.PdfItem item) => item is X.PdfInteger i ? i.Value.ToString(CultureInfo.InvariantCulture) : ((X.PdfReal)item).Value.ToString(CultureInfo.InvariantCulture);
    private static string Numbers(X.PdfArray a) => string.Join(" ", a.Elements.Select(Number));

    private static X.PdfItem Decode(string value)
    {
        string body = value[(value.IndexOf(':') + 1)..];
        X.PdfArray Reals(string list) => new(null!, list.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(v => (X.PdfItem)new X.PdfReal(double.Parse(v, CultureInfo.InvariantCulture))).ToArray());
        return value[..Math.Max(0, value.IndexOf(':'))] switch
        {
            "n" => new X.PdfName(body),
            "b" => new X.PdfBoolean(bool.Parse(body)),
            "r" => new X.PdfReal(double.Parse(body, CultureInfo.InvariantCulture)),
            "a" => Reals(body),
            "aa" => new X.PdfArray(null!, body.Split(';').Select(l => (X.PdfItem)Reals(l)).ToArray()),
            _ => new X.PdfString(body),
        };
    }
}

public partial class PdfLoadedPage
{
    /// <summary>Reads the page's /Annots array again after it was changed from outside the collection.</summary>
    internal void ResetAnnotations() => annotations = null;
}
