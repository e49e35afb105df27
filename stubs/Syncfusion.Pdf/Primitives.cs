// Stand-in for Syncfusion.Pdf.Primitives (the PDF viewer's side): names, strings, references and
// dictionaries of a loaded document, as views on PDFsharp's objects.
using X = PdfSharp.Pdf;

namespace Syncfusion.Pdf.Primitives
{
    public interface IPdfPrimitive
    {
    }

    public class PdfName : IPdfPrimitive
    {
        public PdfName(string value) => Value = value.TrimStart('/');
        public string Value { get; }
        public override bool Equals(object? obj) => obj is PdfName other && other.Value == Value;
        public override int GetHashCode() => Value.GetHashCode();
        public override string ToString() => "/" + Value;
    }

    public class PdfString : IPdfPrimitive
    {
        public PdfString(string value) => Value = value;
        public string Value { get; }
        public override string ToString() => Value;
    }

    /// <summary>An indirect object: one already in a document, or a new value that becomes one when stored.</summary>
    public class PdfReferenceHolder : IPdfPrimitive
    {
        internal readonly X.Advanced.PdfReference? Reference;
        private readonly IPdfPrimitive? value;
        public PdfReferenceHolder(IPdfPrimitive value) => this.value = value;
        internal PdfReferenceHolder(X.Advanced.PdfReference reference) => Reference = reference;
        public IPdfPrimitive? Object => Reference is null ? value : PdfPrimitives.Wrap(Reference.Value);
    }

    /// <summary>Any other PDF value (number, array, boolean), shown as PDF text.</summary>
    internal class PdfItemPrimitive : IPdfPrimitive
    {
        internal readonly X.PdfItem Item;
        internal PdfItemPrimitive(X.PdfItem item) => Item = item;
        public override string ToString() => Item.ToString() ?? string.Empty;
    }

    public class PdfDictionary : IPdfPrimitive
    {
        internal readonly X.PdfDictionary Inner;
        internal PdfDictionary(X.PdfDictionary inner) => Inner = inner;

        public bool ContainsKey(string key) => Inner.Elements.ContainsKey("/" + key.TrimStart('/'));

        public IPdfPrimitive? this[string key]
        {
            get => Inner.Elements.TryGetValue("/" + key.TrimStart('/'), out X.PdfItem? item) ? PdfPrimitives.Wrap(item) : null;
            set
            {
                if (value is null) Inner.Elements.Remove("/" + key.TrimStart('/'));
                else Inner.Elements["/" + key.TrimStart('/')] = PdfPrimitives.Unwrap(value, Inner.Owner);
            }
        }

        public Dictionary<PdfName, IPdfPrimitive> Items =>
            Inner.Elements.ToDictionary(e => new PdfName(e.Key), e => PdfPrimitives.Wrap(e.Value));

        public void SetBoolean(string key, bool value) => Inner.Elements.SetBoolean("/" + key, value);

        public override bool Equals(object? obj) => obj is PdfDictionary other && ReferenceEquals(other.Inner, Inner);
        public override int GetHashCode() => Inner.GetHashCode();
        public static bool operator ==(PdfDictionary? a, PdfDictionary? b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(PdfDictionary? a, PdfDictionary? b) => !(a == b);
    }

    internal static class PdfPrimitives
    {
        internal static IPdfPrimitive Wrap(X.PdfItem item) => item switch
        {
            X.PdfName name => new PdfName(name.Value),
            X.PdfString text => new PdfString(text.Value),
            X.PdfStringObject text => new PdfString(text.Value),
            X.Advanced.PdfReference reference => new PdfReferenceHolder(reference),
            X.PdfDictionary dictionary => new PdfDictionary(dictionary),
            _ => new PdfItemPrimitive(item),
        };

        internal static X.PdfItem Unwrap(IPdfPrimitive primitive, X.PdfDocument? owner) => primitive switch
        {
            PdfName name => new X.PdfName("/" + name.Value),
            PdfString text => new X.PdfString(text.Value),
            PdfReferenceHolder { Reference: { } reference } => reference,
            PdfReferenceHolder holder => Indirect(holder.Object!, owner),
            PdfDictionary dictionary => (X.PdfItem?)dictionary.Inner.Reference ?? dictionary.Inner,
            PdfItemPrimitive item => item.Item,
            _ => throw new ArgumentException("Unknown PDF value", nameof(primitive)),
        };

        private static X.PdfItem Indirect(IPdfPrimitive value, X.PdfDocument? owner)
        {
            X.PdfObject obj = value switch
            {
                PdfString text when owner is not null => new X.PdfStringObject(owner, text.Value),
                PdfDictionary dictionary => dictionary.Inner,
                _ => throw new InvalidOperationException("An indirect object needs a document"),
            };
            if (obj.Reference is null) owner!.Internals.AddObject(obj);
            return obj.Reference!;
        }
    }
}

namespace Syncfusion.Pdf.IO
{
    using Syncfusion.Pdf.Primitives;

    public static class PdfCrossTable
    {
        /// <summary>The object a reference points to; any other value as it is.</summary>
        public static IPdfPrimitive? Dereference(IPdfPrimitive? primitive) => primitive is PdfReferenceHolder holder ? holder.Object : primitive;
    }
}

namespace Syncfusion.Pdf
{
    using Syncfusion.Pdf.Primitives;

    public static class PdfCloneUtility
    {
        public static IPdfPrimitive? ClonePrimitive(IPdfPrimitive? primitive) => primitive switch
        {
            PdfDictionary dictionary => new PdfDictionary(dictionary.Inner.Clone()),
            _ => primitive,
        };
    }
}
