// A member of the page converter stand-in that the PDF viewer calls when a document is reloaded
// (after a save or a redaction): Load takes the new document in place of the one kept.
namespace Syncfusion.Maui.PdfToImageConverter;

public partial class PdfToImageConverter
{
    /// <summary>Keeps the document in the stream in place of the one loaded before (same password).</summary>
    public void Load(Stream document)
    {
        using var copy = new MemoryStream();
        document.CopyTo(copy);
        _document = copy.ToArray();
    }
}
