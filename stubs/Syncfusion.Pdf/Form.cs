// Stand-in for Syncfusion.Pdf.Parsing's form fields (the PDF viewer's side): every kind of loaded
// field, their values, flattening on save, and exchanging values as XFDF, JSON or XML.
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Xml.Linq;
using PdfSharp.Drawing;
using PdfSharp.Pdf.AcroForms;
using Syncfusion.Drawing;
using Syncfusion.Pdf.Primitives;
using X = PdfSharp.Pdf;

namespace Syncfusion.Pdf.Parsing;

public partial class PdfLoadedFormFieldCollection : IEnumerable<PdfLoadedField>
{
    private IEnumerable<PdfAcroField> All => _document.Document.AcroForm is { } form ? Enumerable.Range(0, form.Fields.Count).Select(i => form.Fields[i]) : [];

    public IEnumerator<PdfLoadedField> GetEnumerator() => All.Select(f => PdfLoadedField.Create(_document, f)).ToList().GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

    public int IndexOf(PdfLoadedField field) => All.ToList().FindIndex(f => ReferenceEquals(f, field.Field));
}

public partial class PdfLoadedField
{
    private static readonly ConditionalWeakTable<PdfAcroField, object> Flattened = new();

    internal static PdfLoadedField Create(PdfLoadedDocument document, PdfAcroField field) => field switch
    {
        PdfTextField text => new PdfLoadedTextBoxField(document, text),
        PdfComboBoxField => new PdfLoadedComboBoxField(document, field),
        PdfListBoxField => new PdfLoadedListBoxField(document, field),
        PdfCheckBoxField => new PdfLoadedCheckBoxField(document, field),
        PdfRadioButtonField => new PdfLoadedRadioButtonListField(document, field),
        PdfSignatureField => new PdfLoadedSignatureField(document, field),
        PdfPushButtonField => new PdfLoadedButtonField(document, field),
        _ => new PdfLoadedField(document, field),
    };

    public PdfDictionary Dictionary => new(Field);

    /// <summary>Marks the field to be drawn into its page and dropped from the form when the document is saved.</summary>
    public bool Flatten
    {
        get => Flattened.TryGetValue(Field, out _);
        set { if (value) Flattened.AddOrUpdate(Field, true); else Flattened.Remove(Field); }
    }

    public string GetValue(string key) => Field.Elements.GetValue("/" + key) switch { X.PdfString s => s.Value, null => string.Empty, var v => v.ToString() ?? string.Empty };

    /// <summary>The widgets of the field: its kids, or the field itself when it is its own widget.</summary>
    internal IEnumerable<X.PdfDictionary> Widgets => Field.HasKids ? Enumerable.Range(0, Field.Fields.Elements.Count).Select(i => Field.Fields[i]) : [Field];

    internal X.PdfPage PageOf(X.PdfDictionary widget) =>
        widget.Elements.GetReference("/P")?.Value as X.PdfPage
        ?? _document.Document.Pages.Cast<X.PdfPage>().FirstOrDefault(p => p.Elements.GetArray("/Annots")?.Elements.Any(a => (a as X.Advanced.PdfReference)?.Value == widget) == true)
        ?? _document.Document.Pages[0];

    /// <summary>The page of the field's first widget.</summary>
    public PdfPageBase Page => _document.Pages.Loaded.First(p => ReferenceEquals(p.Page, PageOf(Widgets.First())));

    /// <summary>Where a widget sits, from the top left of its page.</summary>
    internal RectangleF BoundsOf(X.PdfDictionary widget)
    {
        X.PdfRectangle r = widget.Elements.GetRectangle("/Rect");
        return new RectangleF((float)r.X1, (float)(PageOf(widget).Height.Point - r.Y2), (float)r.Width, (float)r.Height);
    }

    internal IReadOnlyList<RectangleF> WidgetBounds => Widgets.Select(BoundsOf).ToList();

    /// <summary>The field's value as text: the text, the chosen option, or the on-state name of a checked button.</summary>
    internal virtual string ValueText
    {
        get => Field.Elements.GetValue("/V") switch { X.PdfString s => s.Value, X.PdfName n => n.Value.TrimStart('/'), X.PdfArray a => string.Join(",", a.Elements.Select(e => (e as X.PdfString)?.Value)), _ => string.Empty };
        set => Field.Elements.SetString("/V", value);
    }

    internal string[] Options =>
        Field.Elements.GetArray("/Opt") is { } opt
            ? opt.Elements.Select(e => e switch { X.PdfString s => s.Value, X.PdfArray pair when pair.Elements.Count > 1 => (pair.Elements[1] as X.PdfString)?.Value ?? string.Empty, _ => e.ToString() ?? string.Empty }).ToArray()
            : [];

    internal void DrawValue(XGraphics g, X.PdfDictionary widget)
    {
        RectangleF r = BoundsOf(widget);
        string text = this switch
        {
            PdfLoadedCheckBoxField box => box.Checked ? "X" : string.Empty,
            PdfLoadedRadioButtonListField radio => radio.SelectedWidget == widget ? "●" : string.Empty,
            _ => ValueText,
        };
        if (text.Length == 0) return;
        XFont font = new("DejaVu Sans", Math.Clamp(r.Height * 0.6, 4, 12));
        XStringFormat format = this is PdfLoadedCheckBoxField or PdfLoadedRadioButtonListField ? XStringFormats.Center : XStringFormats.CenterLeft;
        g.DrawString(text, font, XBrushes.Black, new XRect(r.X + 2, r.Y, Math.Max(1, r.Width - 4), r.Height), format);
    }
}

public partial class PdfLoadedTextBoxField
{
    internal override string ValueText { get => Text; set => Text = value; }
    public int MaxLength => Field.Elements.GetInteger("/MaxLen");
    public bool Multiline => ((int)Field.Flags & (1 << 12)) != 0;
    public bool Password => ((int)Field.Flags & (1 << 13)) != 0;
}

public class PdfLoadedComboBoxField : PdfLoadedField
{
    internal PdfLoadedComboBoxField(PdfLoadedDocument document, PdfAcroField field) : base(document, field) { }
    public string[] Values => Options;
    public string SelectedValue { get => ValueText; set => ValueText = value; }
    public int SelectedIndex { get => Array.IndexOf(Values, SelectedValue); set => SelectedValue = value >= 0 && value < Values.Length ? Values[value] : string.Empty; }
    public bool Editable => ((int)Field.Flags & (1 << 18)) != 0;
}

public class PdfLoadedListBoxField : PdfLoadedField
{
    internal PdfLoadedListBoxField(PdfLoadedDocument document, PdfAcroField field) : base(document, field) { }
    public string[] Values => Options;
    public bool MultiSelect => ((int)Field.Flags & (1 << 21)) != 0;

    public int[] SelectedIndex
    {
        get => ValueText.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(v => Array.IndexOf(Values, v)).Where(i => i >= 0).ToArray();
        set
        {
            string[] chosen = value.Where(i => i >= 0 && i < Values.Length).Select(i => Values[i]).ToArray();
            if (chosen.Length == 1) Field.Elements.SetString("/V", chosen[0]);
            else Field.Elements["/V"] = new X.PdfArray(null!, chosen.Select(c => (X.PdfItem)new X.PdfString(c)).ToArray());
        }
    }
}

public class PdfLoadedCheckBoxField : PdfLoadedField
{
    internal PdfLoadedCheckBoxField(PdfLoadedDocument document, PdfAcroField field) : base(document, field) { }

    public bool Checked
    {
        get => ValueText is { Length: > 0 } v && v != "Off";
        set
        {
            string on = OnName(Widgets.First());
            Field.Elements.SetName("/V", value ? "/" + on : "/Off");
            foreach (X.PdfDictionary widget in Widgets) widget.Elements.SetName("/AS", value ? "/" + OnName(widget) : "/Off");
        }
    }

    internal override string ValueText
    {
        get => base.ValueText;
        set => Checked = value.Length > 0 && value != "Off" && !value.Equals("false", StringComparison.OrdinalIgnoreCase);
    }

    internal static string OnName(X.PdfDictionary widget) =>
        widget.Elements.GetDictionary("/AP")?.Elements.GetDictionary("/N")?.Elements.Keys.Select(k => k.TrimStart('/')).FirstOrDefault(k => k != "Off") ?? "Yes";
}

public class PdfLoadedRadioButtonListField : PdfLoadedField
{
    internal PdfLoadedRadioButtonListField(PdfLoadedDocument document, PdfAcroField field) : base(document, field) { }

    /// <summary>The on-state name of each button, in widget order.</summary>
    public string[] Items => Widgets.Select(PdfLoadedCheckBoxField.OnName).ToArray();
    public string SelectedValue { get => ValueText; set => SelectedIndex = Array.IndexOf(Items, value); }

    public int SelectedIndex
    {
        get => Array.IndexOf(Items, ValueText);
        set
        {
            string[] items = Items;
            Field.Elements.SetName("/V", value >= 0 && value < items.Length ? "/" + items[value] : "/Off");
            int i = 0;
            foreach (X.PdfDictionary widget in Widgets) widget.Elements.SetName("/AS", i++ == value ? "/" + items[value] : "/Off");
        }
    }

    internal override string ValueText { get => base.ValueText; set => SelectedValue = value; }
    internal X.PdfDictionary? SelectedWidget => SelectedIndex < 0 ? null : Widgets.ElementAt(SelectedIndex);
}

public class PdfLoadedSignatureField : PdfLoadedField
{
    internal PdfLoadedSignatureField(PdfLoadedDocument document, PdfAcroField field) : base(document, field) { }
    public bool IsSigned => Field.Elements.GetValue("/V") is not null;
}

public partial class PdfLoadedForm
{
    private bool flattenAll;

    /// <summary>Draws every field into its page when the document is next saved.</summary>
    public void FlattenFields() => flattenAll = true;

    public void SetDefaultAppearance(bool applyDefault) => _document.Document.AcroForm?.Elements.SetBoolean("/NeedAppearances", !applyDefault);

    internal void FlattenMarked(PdfLoadedDocument document)
    {
        List<PdfLoadedField> flat = Fields.Where(f => flattenAll || f.Flatten).ToList();
        foreach (PdfLoadedField field in flat)
        {
            foreach (X.PdfDictionary widget in field.Widgets.ToList())
            {
                X.PdfPage page = field.PageOf(widget);
                using (XGraphics g = XGraphics.FromPdfPage(page, XGraphicsPdfPageOptions.Append)) field.DrawValue(g, widget);
                if (page.Elements.GetArray("/Annots") is { } annots)
                    foreach (X.PdfItem item in annots.Elements.Where(a => (a as X.Advanced.PdfReference)?.Value == widget).ToList()) annots.Elements.Remove(item);
            }
            X.PdfArray? all = document.Document.AcroForm?.Elements.GetArray("/Fields");
            if (all is not null)
                foreach (X.PdfItem item in all.Elements.Where(a => (a as X.Advanced.PdfReference)?.Value == field.Field).ToList()) all.Elements.Remove(item);
            field.Flatten = false;
        }
        flattenAll = false;
    }

    /// <summary>Writes each field's name and value.</summary>
    public void ExportData(Stream stream, DataFormat format, string formName)
    {
        var values = Fields.Select(f => (f.Name, Value: f.ValueText)).ToList();
        switch (format)
        {
            case DataFormat.Json:
                JsonSerializer.Serialize(stream, values.ToDictionary(v => v.Name, v => v.Value));
                break;
            case DataFormat.XFdf:
                XNamespace ns = "http://ns.adobe.com/xfdf/";
                new XDocument(new XElement(ns + "xfdf", new XElement(ns + "fields", values.Select(v => new XElement(ns + "field", new XAttribute("name", v.Name), new XElement(ns + "value", v.Value)))),
                    new XElement(ns + "f", new XAttribute("href", formName)))).Save(stream);
                break;
            default:
                new XDocument(new XElement("Fields", values.Select(v => new XElement("Field", new XAttribute("Name", v.Name), v.Value)))).Save(stream);
                break;
        }
    }

    /// <summary>Sets the fields named in the data; an unknown name stops the import unless errors are ignored.</summary>
    public void ImportData(Stream stream, ImportFormSettings settings)
    {
        Dictionary<string, string> values = settings.DataFormat switch
        {
            DataFormat.Json => JsonSerializer.Deserialize<Dictionary<string, string>>(stream) ?? [],
            DataFormat.XFdf => XDocument.Load(stream).Descendants().Where(e => e.Name.LocalName == "field")
                .ToDictionary(e => (string?)e.Attribute("name") ?? string.Empty, e => e.Elements().FirstOrDefault(v => v.Name.LocalName == "value")?.Value ?? string.Empty),
            _ => XDocument.Load(stream).Descendants("Field").ToDictionary(e => (string?)e.Attribute("Name") ?? string.Empty, e => e.Value),
        };
        List<PdfLoadedField> fields = Fields.ToList();
        foreach ((string name, string value) in values)
        {
            PdfLoadedField? field = fields.FirstOrDefault(f => f.Name == name);
            if (field is null)
            {
                if (settings.IgnoreErrors) continue;
                throw new InvalidOperationException($"The form has no field named {name}");
            }
            field.ValueText = value;
        }
    }
}
