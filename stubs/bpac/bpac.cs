// Stand-in for Brother's b-PAC SDK, a label printer device: a document opens a label template,
// takes the text of its named objects and "prints" by keeping a copy of that text in
// Printer.Printed. One printer stands in for the installed ones.
namespace bpac
{
    [Flags]
    public enum PrintOptionConstants { bpoDefault = 0, bpoAutoCut = 1, bpoCutPause = 2, bpoCutMark = 4, bpoHalfCut = 0x200, bpoChainPrint = 0x400, bpoNone = 0x1000, bpoOverwrite = 0x2000 }

    /// <summary>A label that went to the printer: the template, the text of each object and the copies.</summary>
    public sealed record PrintedLabel(string Printer, string Template, IReadOnlyDictionary<string, string> Objects, int Copies);

    public partial interface IObject
    {
        string Name { get; }
        string Text { get; set; }
    }

    internal sealed class LabelObject(string name) : IObject
    {
        public string Name { get; } = name;
        public string Text { get; set; } = "";
    }

    public partial class Printer
    {
        /// <summary>The printers this stand-in reports as installed.</summary>
        public static List<string> Installed { get; } = ["Brother QL-820NWB"];
        /// <summary>Every label printed, in order.</summary>
        public static List<PrintedLabel> Printed { get; } = [];

        public string Name { get; internal set; } = Installed.FirstOrDefault() ?? "";
        public string BaseName => Name;
        public string ErrorString { get; internal set; } = "";
        public object GetInstalledPrinters() => Installed.Cast<object>().ToArray();
        public string GetMediaName() => "62mm";
        public bool IsPrinterOnline(string name) => Installed.Contains(name);
    }

    public partial class Document : Interfaces.IDocument
    {
        private readonly Dictionary<string, IObject> _objects = [];
        private string? _template;
        private int _copies;

        public Printer Printer { get; } = new();
        public int ErrorCode { get; private set; }

        public bool Open(string fileName)
        {
            _template = File.Exists(fileName) ? fileName : null;
            _objects.Clear();
            ErrorCode = _template is null ? 2 : 0;
            return _template is not null;
        }

        public bool Close() { _template = null; return true; }
        public IObject GetObject(string name) => _objects.TryGetValue(name, out IObject? o) ? o : _objects[name] = new LabelObject(name);
        public IEnumerable<IObject> Objects => _objects.Values;
        public string GetMediaName() => Printer.GetMediaName();
        public string[] GetInformation() => [Printer.Name, _template ?? ""];
        public bool SetMediaByName(string mediaName, bool fit) => true;
        public bool SetPrinter(string printerName, bool fitPage)
        {
            if (!Printer.Installed.Contains(printerName)) return false;
            Printer.Name = printerName;
            return true;
        }

        public bool StartPrint(string documentName, PrintOptionConstants options) { _copies = 0; return _template is not null; }
        public bool PrintOut(int copyCount, PrintOptionConstants options)
        {
            if (_template is null) return false;
            _copies += copyCount;
            return true;
        }
        public bool EndPrint()
        {
            if (_template is null || _copies == 0) return false;
            lock (Printer.Printed)
                Printer.Printed.Add(new PrintedLabel(Printer.Name, _template, _objects.ToDictionary(o => o.Key, o => o.Value.Text), _copies));
            return true;
        }

        /// <summary>Prints one copy; answers 1 when printed and 0 when not.</summary>
        public int Print() => StartPrint("", PrintOptionConstants.bpoDefault) && PrintOut(1, PrintOptionConstants.bpoDefault) && EndPrint() ? 1 : 0;
    }

    public partial class DocumentClass : Document { }
}

namespace bpac.Interfaces
{
    public partial interface IDocument
    {
        bool SetPrinter(string printerName, bool fitPage);
    }
}
