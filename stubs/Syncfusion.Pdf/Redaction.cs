// Stand-in for Syncfusion.Pdf.Redaction (the PDF viewer's side): redaction areas on a loaded page.
// Redact takes every glyph whose box meets an area out of the page's content stream (the glyphs
// after it keep their places), then paints the area's fill colour and overlay over it.
using PdfSharp.Drawing;
using PdfSharp.Pdf.Content;
using PdfSharp.Pdf.Content.Objects;
using Syncfusion.Drawing;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Redaction;
using X = PdfSharp.Pdf;

namespace Syncfusion.Pdf.Redaction
{
    public class PdfRedaction
    {
        public PdfRedaction(RectangleF bounds)
        {
            Bounds = bounds;
            Appearance = new PdfTemplate(bounds.Size);
        }

        /// <summary>The area, in points from the page's top left.</summary>
        public RectangleF Bounds { get; }
        public Color FillColor { get; set; } = Color.Black;
        /// <summary>What is drawn over the area once its content is gone.</summary>
        public PdfTemplate Appearance { get; }
    }

    public class PdfRedactionResult
    {
        internal PdfRedactionResult(int pageNumber, RectangleF bounds, bool success) { PageNumber = pageNumber; RedactionBounds = bounds; IsRedactionSuccess = success; }
        public int PageNumber { get; }
        public RectangleF RedactionBounds { get; }
        public bool IsRedactionSuccess { get; }
    }
}

namespace Syncfusion.Pdf.Parsing
{
    public partial class PdfLoadedPage
    {
        internal readonly List<PdfRedaction> Redactions = [];
        public void AddRedaction(PdfRedaction redaction) => Redactions.Add(redaction);
    }

    public partial class PdfLoadedDocument
    {
        /// <summary>Applies the redactions added to the pages and returns one result per area.</summary>
        public List<PdfRedactionResult> Redact()
        {
            List<PdfRedactionResult> results = [];
            for (int i = 0; i < Pages.Count; i++)
            {
                PdfLoadedPage page = Pages.Loaded[i];
                if (page.Redactions.Count == 0) continue;
                bool removed = TextRedactor.Redact(page.Page, page.Size.Height, page.Redactions.Select(r => r.Bounds).ToList());
                using (XGraphics g = XGraphics.FromPdfPage(page.Page, XGraphicsPdfPageOptions.Append))
                    foreach (PdfRedaction redaction in page.Redactions)
                    {
                        RectangleF r = redaction.Bounds;
                        if (redaction.FillColor.A > 0)
                            g.DrawRectangle(new XSolidBrush(XColor.FromArgb(redaction.FillColor.A, redaction.FillColor.R, redaction.FillColor.G, redaction.FillColor.B)), r.X, r.Y, r.Width, r.Height);
                        redaction.Appearance.Graphics.Replay(g, r.X, r.Y);
                        results.Add(new PdfRedactionResult(i + 1, r, removed));
                    }
                page.Redactions.Clear();
            }
            PdfSaving.TextChanged(Document);
            return results;
        }
    }

    /// <summary>Walks a page's content with the text state and drops the glyphs that fall in the areas.</summary>
    internal static class TextRedactor
    {
        private sealed class FontInfo
        {
            internal bool TwoByte;
            internal int FirstChar;
            internal double[] Widths = [];
            internal Dictionary<int, double> CidWidths = [];
            internal double DefaultWidth = 500;

            internal double Width(int code) =>
                TwoByte ? (CidWidths.TryGetValue(code, out double w) ? w : DefaultWidth)
                : code - FirstChar >= 0 && code - FirstChar < Widths.Length ? Widths[code - FirstChar] : DefaultWidth;
        }

        private sealed class State
        {
            internal XMatrix Ctm = XMatrix.Identity;
            internal FontInfo? Font;
            internal double FontSize = 1, CharSpacing, WordSpacing, Scale = 1, Leading, Rise;
            internal State Clone() => (State)MemberwiseClone();
        }

        /// <returns>Whether any glyph was taken out.</returns>
        internal static bool Redact(X.PdfPage page, double pageHeight, List<RectangleF> areas)
        {
            CSequence content = ContentReader.ReadContent(page);
            Dictionary<string, FontInfo> fonts = [];
            X.PdfDictionary? fontResources = page.Elements.GetDictionary("/Resources")?.Elements.GetDictionary("/Font");
            Stack<State> saved = new();
            State state = new();
            XMatrix tm = XMatrix.Identity, tlm = XMatrix.Identity;
            bool changed = false;
            CSequence result = new();

            bool Hit(double x0, double x1)
            {
                // The glyph's box in text space: its advance across, from a fifth of the size below the baseline to its top.
                XMatrix m = new(state.FontSize * state.Scale, 0, 0, state.FontSize, 0, state.Rise);
                m.Multiply(tm, XMatrixOrder.Append);
                m.Multiply(state.Ctm, XMatrixOrder.Append);
                XPoint[] corners = [new(x0 / state.FontSize / state.Scale, -0.2), new(x1 / state.FontSize / state.Scale, -0.2), new(x0 / state.FontSize / state.Scale, 0.8), new(x1 / state.FontSize / state.Scale, 0.8)];
                m.TransformPoints(corners);
                double left = corners.Min(c => c.X), right = corners.Max(c => c.X);
                double top = pageHeight - corners.Max(c => c.Y), bottom = pageHeight - corners.Min(c => c.Y);
                double cx = (left + right) / 2, cy = (top + bottom) / 2;
                return areas.Any(a => cx >= a.X && cx <= a.Right && cy >= a.Y && cy <= a.Bottom);
            }

            // Shows a string: returns the kept parts as a TJ array and moves the text matrix on.
            void Show(CString text, CArray output)
            {
                FontInfo font = state.Font ?? new FontInfo();
                string value = text.Value;
                int step = font.TwoByte ? 2 : 1;
                string kept = string.Empty;
                double skipped = 0;
                for (int i = 0; i + step <= value.Length; i += step)
                {
                    int code = font.TwoByte ? (value[i] & 0xFF) << 8 | (value[i + 1] & 0xFF) : value[i] & 0xFF;
                    double advance = (font.Width(code) / 1000 * state.FontSize + state.CharSpacing + (code == 32 && !font.TwoByte ? state.WordSpacing : 0)) * state.Scale;
                    if (Hit(0, advance))
                    {
                        changed = true;
                        if (kept.Length > 0) { output.Add(new CString { Value = kept, CStringType = text.CStringType }); kept = string.Empty; }
                        skipped += advance;
                    }
                    else
                    {
                        if (skipped != 0) { output.Add(new CReal { Value = -skipped * 1000 / state.FontSize / state.Scale }); skipped = 0; }
                        kept += value.Substring(i, step);
                    }
                    tm = new XMatrix(1, 0, 0, 1, advance, 0) * tm;
                }
                if (kept.Length > 0) output.Add(new CString { Value = kept, CStringType = text.CStringType });
                if (skipped != 0) output.Add(new CReal { Value = -skipped * 1000 / state.FontSize / state.Scale });
            }

            void NextLine(double tx, double ty)
            {
                tlm = new XMatrix(1, 0, 0, 1, tx, ty) * tlm;
                tm = tlm;
            }

            foreach (CObject item in content)
            {
                if (item is not COperator op) { result.Add(item); continue; }
                double N(int i) => op.Operands[i] switch { CInteger n => n.Value, CReal r => r.Value, _ => 0 };
                CArray? shown = null;
                switch (op.Name)
                {
                    case "q": saved.Push(state.Clone()); break;
                    case "Q": if (saved.Count > 0) state = saved.Pop(); break;
                    case "cm": state.Ctm = new XMatrix(N(0), N(1), N(2), N(3), N(4), N(5)) * state.Ctm; break;
                    case "BT": tm = tlm = XMatrix.Identity; break;
                    case "Tf":
                        string name = ((CName)op.Operands[0]).Name;
                        state.Font = fonts.TryGetValue(name, out FontInfo? known) ? known : fonts[name] = Read(fontResources?.Elements.GetDictionary(name));
                        state.FontSize = N(1) == 0 ? 1 : N(1);
                        break;
                    case "Tc": state.CharSpacing = N(0); break;
                    case "Tw": state.WordSpacing = N(0); break;
                    case "Tz": state.Scale = N(0) / 100; break;
                    case "TL": state.Leading = N(0); break;
                    case "Ts": state.Rise = N(0); break;
                    case "Td": NextLine(N(0), N(1)); break;
                    case "TD": state.Leading = -N(1); NextLine(N(0), N(1)); break;
                    case "T*": NextLine(0, -state.Leading); break;
                    case "Tm": tm = tlm = new XMatrix(N(0), N(1), N(2), N(3), N(4), N(5)); break;
                    case "Tj":
                        Show((CString)op.Operands[0], shown = new CArray());
                        break;
                    case "'":
                        NextLine(0, -state.Leading);
                        result.Add(OpCodes.OperatorFromName("T*"));
                        Show((CString)op.Operands[0], shown = new CArray());
                        break;
                    case "\"":
                        state.WordSpacing = N(0);
                        state.CharSpacing = N(1);
                        NextLine(0, -state.Leading);
                        result.Add(Operator("Tw", op.Operands[0]));
                        result.Add(Operator("Tc", op.Operands[1]));
                        result.Add(OpCodes.OperatorFromName("T*"));
                        Show((CString)op.Operands[2], shown = new CArray());
                        break;
                    case "TJ":
                        shown = new CArray();
                        foreach (CObject part in (CArray)op.Operands[0])
                        {
                            if (part is CString s) Show(s, shown);
                            else
                            {
                                double adjust = part is CInteger i ? i.Value : part is CReal r ? r.Value : 0;
                                tm = new XMatrix(1, 0, 0, 1, -adjust / 1000 * state.FontSize * state.Scale, 0) * tm;
                                shown.Add(part);
                            }
                        }
                        break;
                }
                result.Add(shown is null ? op : Operator("TJ", shown));
            }
            if (changed) page.Contents.ReplaceContent(result);
            return changed;
        }

        private static COperator Operator(string name, CObject operand)
        {
            COperator op = OpCodes.OperatorFromName(name);
            op.Operands.Add(operand);
            return op;
        }

        private static FontInfo Read(X.PdfDictionary? font)
        {
            FontInfo info = new();
            if (font is null) return info;
            if (font.Elements.GetName("/Subtype") == "/Type0")
            {
                info.TwoByte = true;
                X.PdfArray? descendants = font.Elements.GetArray("/DescendantFonts");
                X.PdfDictionary? cid = descendants?.Elements.Count > 0 ? (descendants.Elements[0] as X.Advanced.PdfReference)?.Value as X.PdfDictionary ?? descendants.Elements[0] as X.PdfDictionary : null;
                if (cid is null) return info;
                info.DefaultWidth = cid.Elements.ContainsKey("/DW") ? cid.Elements.GetReal("/DW") : 1000;
                X.PdfArray? w = cid.Elements.GetArray("/W");
                for (int i = 0; w is not null && i + 1 < w.Elements.Count;)
                {
                    int first = (int)w.Elements.GetReal(i);
                    if (((w.Elements[i + 1] as X.Advanced.PdfReference)?.Value ?? w.Elements[i + 1]) is X.PdfArray list)
                    {
                        for (int k = 0; k < list.Elements.Count; k++) info.CidWidths[first + k] = list.Elements.GetReal(k);
                        i += 2;
                    }
                    else if (i + 2 < w.Elements.Count)
                    {
                        for (int c = first; c <= (int)w.Elements.GetReal(i + 1); c++) info.CidWidths[c] = w.Elements.GetReal(i + 2);
                        i += 3;
                    }
                    else break;
                }
                return info;
            }
            info.FirstChar = font.Elements.GetInteger("/FirstChar");
            X.PdfArray? widths = font.Elements.GetArray("/Widths");
            if (widths is not null) info.Widths = Enumerable.Range(0, widths.Elements.Count).Select(widths.Elements.GetReal).ToArray();
            if (font.Elements.GetDictionary("/FontDescriptor") is { } descriptor && descriptor.Elements.ContainsKey("/MissingWidth"))
                info.DefaultWidth = descriptor.Elements.GetReal("/MissingWidth");
            return info;
        }
    }
}
