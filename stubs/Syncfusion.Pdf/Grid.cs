// Stand-in for Syncfusion.Pdf.Grid: a table of rows and cells with styles, laid out row by row on
// the page (going on to the next page when a row does not fit) and drawn through PdfGraphics.
using System.Collections;
using System.Data;
using System.Reflection;
using Syncfusion.Drawing;
using Syncfusion.Pdf.Graphics;

namespace Syncfusion.Pdf
{
    public partial class PdfPaddings
    {
        public PdfPaddings() { }
        public PdfPaddings(float left, float right, float top, float bottom) { Left = left; Right = right; Top = top; Bottom = bottom; }
        public float Left { get; set; }
        public float Right { get; set; }
        public float Top { get; set; }
        public float Bottom { get; set; }
        public float All { set { Left = Right = Top = Bottom = value; } }
    }

    public partial class PdfBorders
    {
        public PdfPen? Left { get; set; } = PdfPens.Black;
        public PdfPen? Right { get; set; } = PdfPens.Black;
        public PdfPen? Top { get; set; } = PdfPens.Black;
        public PdfPen? Bottom { get; set; } = PdfPens.Black;
        public PdfPen? All { set { Left = Right = Top = Bottom = value; } }
        public static PdfBorders Default => new();
    }
}

namespace Syncfusion.Pdf.Grid
{
    public enum PdfBorderOverlapStyle { Overlap, Inside }
    public enum PdfGridBuiltinStyle { TableGrid, PlainTable1, PlainTable2, PlainTable3, GridTable1Light }

    public abstract partial class PdfGridStyleBase
    {
        public PdfFont? Font { get; set; }
        public PdfBrush? BackgroundBrush { get; set; }
        public PdfBrush? TextBrush { get; set; }
        public PdfPen? TextPen { get; set; }
    }

    public partial class PdfGridStyle : PdfGridStyleBase
    {
        public PdfPaddings? CellPadding { get; set; }
        public float CellSpacing { get; set; }
        public PdfBorderOverlapStyle BorderOverlapStyle { get; set; }
        public bool AllowHorizontalOverflow { get; set; }
        /// <summary>The borders of cells that set none of their own.</summary>
        public PdfBorders? Borders { get; set; }
    }

    public partial class PdfGridRowStyle : PdfGridStyleBase
    {
        public PdfBorders? Border { get; set; }
    }

    public partial class PdfGridCellStyle : PdfGridRowStyle
    {
        private PdfBorders? _borders;
        public PdfBorders Borders { get => _borders ??= new PdfBorders(); set => _borders = value; }
        internal bool HasBorders => _borders is not null;
        public PdfPaddings? CellPadding { get; set; }
        public PdfStringFormat? StringFormat { get; set; }
    }

    public partial class PdfGridColumn
    {
        internal float? _width;
        public PdfGridColumn(PdfGrid grid) { Grid = grid; }
        public PdfGrid Grid { get; }
        public float Width { get => _width ?? 0; set => _width = value; }
        public PdfStringFormat? Format { get; set; }
    }

    public partial class PdfGridColumnCollection : IEnumerable<PdfGridColumn>
    {
        private readonly PdfGrid _grid;
        internal readonly List<PdfGridColumn> Items = [];
        internal PdfGridColumnCollection(PdfGrid grid) { _grid = grid; }
        public int Count => Items.Count;
        public PdfGridColumn this[int index] => Items[index];
        public PdfGridColumn Add()
        {
            PdfGridColumn column = new(_grid);
            Items.Add(column);
            foreach (PdfGridRow row in _grid.Headers.Concat(_grid.Rows)) row.Cells.Fill();
            return column;
        }
        public void Add(int count) { for (int i = 0; i < count; i++) Add(); }
        public void Add(PdfGridColumn column) { Items.Add(column); }
        /// <summary>The widths the columns take in the given total: set widths stay, the rest share what is left.</summary>
        public float[] GetWidth(float totalWidth)
        {
            float set = Items.Where(c => c._width.HasValue).Sum(c => c.Width);
            int auto = Items.Count(c => !c._width.HasValue);
            float share = auto == 0 ? 0 : Math.Max(0, totalWidth - set) / auto;
            return Items.Select(c => c._width ?? share).ToArray();
        }
        public IEnumerator<PdfGridColumn> GetEnumerator() => Items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public partial class PdfGridCell
    {
        private PdfGridCellStyle? _style;
        public PdfGridCell() { }
        internal PdfGridRow? Row { get; set; }
        public object? Value { get; set; }
        public int ColumnSpan { get; set; } = 1;
        public int RowSpan { get; set; } = 1;
        public PdfGridCellStyle Style { get => _style ??= new PdfGridCellStyle(); set => _style = value; }
        internal PdfGridCellStyle? StyleOrNull => _style;
        public PdfStringFormat? StringFormat { get => Style.StringFormat; set => Style.StringFormat = value; }
    }

    public partial class PdfGridCellCollection : IEnumerable<PdfGridCell>
    {
        private readonly PdfGridRow _row;
        internal readonly List<PdfGridCell> Items = [];
        internal PdfGridCellCollection(PdfGridRow row) { _row = row; Fill(); }
        internal void Fill() { while (Items.Count < _row.Grid.Columns.Count) Items.Add(new PdfGridCell { Row = _row }); }
        public int Count => Items.Count;
        public PdfGridCell this[int index] => Items[index];
        public PdfGridCell Add() { PdfGridCell cell = new() { Row = _row }; Items.Add(cell); return cell; }
        public void Add(PdfGridCell cell) { cell.Row = _row; Items.Add(cell); }
        public IEnumerator<PdfGridCell> GetEnumerator() => Items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public partial class PdfGridRow
    {
        private PdfGridRowStyle? _style;
        public PdfGridRow(PdfGrid grid) { Grid = grid; Cells = new PdfGridCellCollection(this); }
        public PdfGrid Grid { get; }
        public PdfGridCellCollection Cells { get; }
        public PdfGridRowStyle Style { get => _style ??= new PdfGridRowStyle(); set => _style = value; }
        internal PdfGridRowStyle? StyleOrNull => _style;
        /// <summary>A set height; 0 lets the row take the height of its text.</summary>
        public float Height { get; set; }
    }

    public partial class PdfGridRowCollection : IEnumerable<PdfGridRow>
    {
        private readonly PdfGrid _grid;
        internal readonly List<PdfGridRow> Items = [];
        internal PdfGridRowCollection(PdfGrid grid) { _grid = grid; }
        public int Count => Items.Count;
        public PdfGridRow this[int index] => Items[index];
        public PdfGridRow Add() { PdfGridRow row = new(_grid); Items.Add(row); return row; }
        public void Add(PdfGridRow row) => Items.Add(row);
        public void Clear() => Items.Clear();
        public IEnumerator<PdfGridRow> GetEnumerator() => Items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public partial class PdfGridHeaderCollection : IEnumerable<PdfGridRow>
    {
        private readonly PdfGrid _grid;
        internal readonly List<PdfGridRow> Items = [];
        internal PdfGridHeaderCollection(PdfGrid grid) { _grid = grid; }
        public int Count => Items.Count;
        public PdfGridRow this[int index] => Items[index];
        public PdfGridRow[] Add(int count)
        {
            PdfGridRow[] rows = Enumerable.Range(0, count).Select(_ => new PdfGridRow(_grid)).ToArray();
            Items.AddRange(rows);
            return rows;
        }
        public void Clear() => Items.Clear();
        public IEnumerator<PdfGridRow> GetEnumerator() => Items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public partial class PdfGridLayoutFormat : PdfLayoutFormat
    {
        public PdfGridLayoutFormat() { }
        public PdfGridLayoutFormat(PdfLayoutFormat baseFormat) : base(baseFormat) { }
    }

    public partial class PdfGridLayoutResult : PdfLayoutResult
    {
        public PdfGridLayoutResult(PdfPage page, RectangleF bounds) : base(page, bounds) { }
    }

    public partial class PdfGridBeginCellLayoutEventArgs : EventArgs
    {
        internal PdfGridBeginCellLayoutEventArgs(PdfGraphics graphics, int rowIndex, int cellIndex, RectangleF bounds, string value, PdfGridCellStyle style, bool isHeaderRow)
        {
            Graphics = graphics; RowIndex = rowIndex; CellIndex = cellIndex; Bounds = bounds; Value = value; Style = style; IsHeaderRow = isHeaderRow;
        }
        public PdfGraphics Graphics { get; }
        public int RowIndex { get; }
        public int CellIndex { get; }
        public RectangleF Bounds { get; }
        public string Value { get; }
        public PdfGridCellStyle Style { get; set; }
        public bool IsHeaderRow { get; }
        /// <summary>Set to leave the cell's own drawing out.</summary>
        public bool Skip { get; set; }
    }

    public delegate void PdfGridBeginCellLayoutEventHandler(object sender, PdfGridBeginCellLayoutEventArgs args);

    public partial class PdfGrid
    {
        private object? _dataSource;
        private PdfGridStyle? _style;

        public PdfGrid()
        {
            Columns = new PdfGridColumnCollection(this);
            Rows = new PdfGridRowCollection(this);
            Headers = new PdfGridHeaderCollection(this);
        }

        public PdfGridColumnCollection Columns { get; }
        public PdfGridRowCollection Rows { get; }
        public PdfGridHeaderCollection Headers { get; }
        public PdfGridStyle Style { get => _style ??= new PdfGridStyle(); set => _style = value; }
        public bool RepeatHeader { get; set; }
        public bool AllowRowBreakAcrossPages { get; set; } = true;
        public bool AllowHorizontalOverflow { get; set; }
        public event PdfGridBeginCellLayoutEventHandler? BeginCellLayout;

        /// <summary>A DataTable or a list of objects: one column per data column or public property, a header row with their names, one row per item.</summary>
        public object? DataSource
        {
            get => _dataSource;
            set
            {
                _dataSource = value;
                Headers.Clear();
                Rows.Clear();
                Columns.Items.Clear();
                (string[] names, IEnumerable<object?[]> rows) = Table(value);
                Columns.Add(names.Length);
                PdfGridRow header = Headers.Add(1)[0];
                for (int i = 0; i < names.Length; i++) header.Cells[i].Value = names[i];
                foreach (object?[] values in rows)
                {
                    PdfGridRow row = Rows.Add();
                    for (int i = 0; i < names.Length; i++) row.Cells[i].Value = values[i];
                }
            }
        }

        internal static (string[], IEnumerable<object?[]>) Table(object? source)
        {
            if (source is DataTable table)
                return (table.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToArray(), table.Rows.Cast<DataRow>().Select(r => r.ItemArray));
            List<object> items = source is IEnumerable e and not string ? e.Cast<object>().ToList() : source is null ? [] : [source];
            Type? type = source?.GetType().GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>))?.GetGenericArguments()[0];
            if (type is null || type == typeof(object)) type = items.FirstOrDefault()?.GetType() ?? typeof(object);
            PropertyInfo[] props = type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.GetIndexParameters().Length == 0).ToArray();
            // Rows of another type read the columns by name (e.g. a totals row of its own anonymous type).
            return (props.Select(p => p.Name).ToArray(), items.Select(i => props.Select(p => (p.DeclaringType!.IsInstanceOfType(i) ? p : i.GetType().GetProperty(p.Name))?.GetValue(i)).ToArray()));
        }

        public void ApplyBuiltinStyle(PdfGridBuiltinStyle style)
        {
            foreach (PdfGridRow header in Headers) header.Style.Font ??= new PdfStandardFont(PdfFontFamily.Helvetica, 8, PdfFontStyle.Bold);
        }

        public PdfGridLayoutResult Draw(PdfPage page, PointF location) => Draw(page, location.X, location.Y, 0, new PdfGridLayoutFormat());
        public PdfGridLayoutResult Draw(PdfPage page, float x, float y) => Draw(page, x, y, 0, new PdfGridLayoutFormat());
        public PdfGridLayoutResult Draw(PdfPage page, PointF location, PdfLayoutFormat format) => Draw(page, location.X, location.Y, 0, format);
        public PdfGridLayoutResult Draw(PdfPage page, RectangleF bounds) => Draw(page, bounds.X, bounds.Y, bounds.Width, new PdfGridLayoutFormat());
        public PdfGridLayoutResult Draw(PdfPage page, RectangleF bounds, PdfLayoutFormat format) => Draw(page, bounds.X, bounds.Y, bounds.Width, format);
        public PdfGridLayoutResult Draw(PdfPage page, float x, float y, PdfLayoutFormat format) => Draw(page, x, y, 0, format);
        public PdfGridLayoutResult Draw(PdfPage page, float x, float y, float width) => Draw(page, x, y, width, new PdfGridLayoutFormat());
        public void Draw(PdfGraphics graphics, PointF location) => Layout(graphics, null, location.X, location.Y, 0, null);
        public void Draw(PdfGraphics graphics, float x, float y) => Layout(graphics, null, x, y, 0, null);
        public void Draw(PdfGraphics graphics, RectangleF bounds) => Layout(graphics, null, bounds.X, bounds.Y, bounds.Width, null);

        private PdfGridLayoutResult Draw(PdfPage page, float x, float y, float width, PdfLayoutFormat format)
        {
            (PdfPage last, RectangleF bounds) = Layout(page.Graphics, page, x, y, width, format);
            return new PdfGridLayoutResult(last, bounds);
        }

        /// <summary>Draws the header rows and then the rows; on a page the rows that do not fit go on to the next page.</summary>
        private (PdfPage, RectangleF) Layout(PdfGraphics graphics, PdfPage? page, float x, float y, float width, PdfLayoutFormat? format)
        {
            if (width <= 0) width = graphics.ClientSize.Width - x;
            float[] widths = Columns.GetWidth(width);
            float top = y;
            bool paginate = page is not null && format?.Layout != PdfLayoutType.OnePage;
            List<(PdfGridRow row, bool header, int index)> rows = [.. Headers.Select((r, i) => (r, true, i)), .. Rows.Select((r, i) => (r, false, i))];
            foreach ((PdfGridRow row, bool header, int index) in rows)
            {
                float height = RowHeight(row, widths);
                if (paginate && y > top && y + height > graphics.ClientSize.Height)
                {
                    page = page!.NextPage();
                    graphics = page.Graphics;
                    y = top = format!.PaginateBounds.Y;
                    if (RepeatHeader && !header)
                        foreach (PdfGridRow h in Headers) y += DrawRow(graphics, h, true, Headers.Items.IndexOf(h), x, y, widths, RowHeight(h, widths));
                }
                y += DrawRow(graphics, row, header, index, x, y, widths, height);
            }
            return (page!, new RectangleF(x, top, widths.Sum(), y - top));
        }

        private PdfGridCellStyle Resolve(PdfGridRow row, PdfGridCell cell, int column)
        {
            PdfGridCellStyle? c = cell.StyleOrNull;
            PdfGridRowStyle? r = row.StyleOrNull;
            PdfGridStyle g = Style;
            PdfGridCellStyle style = new()
            {
                Font = c?.Font ?? r?.Font ?? g.Font ?? new PdfStandardFont(PdfFontFamily.Helvetica, 8),
                BackgroundBrush = c?.BackgroundBrush ?? r?.BackgroundBrush ?? g.BackgroundBrush,
                TextBrush = c?.TextBrush ?? r?.TextBrush ?? g.TextBrush ?? PdfBrushes.Black,
                TextPen = c?.TextPen ?? r?.TextPen ?? g.TextPen,
                CellPadding = c?.CellPadding ?? g.CellPadding ?? new PdfPaddings(0.5f, 0.5f, 0.5f, 0.5f),
                StringFormat = c?.StringFormat ?? (column < Columns.Count ? Columns[column].Format : null),
            };
            style.Borders = c is { HasBorders: true } ? c.Borders : r?.Border ?? g.Borders ?? new PdfBorders();
            return style;
        }

        private static float SpanWidth(float[] widths, int column, int span) => widths.Skip(column).Take(Math.Max(1, span)).Sum();

        private float RowHeight(PdfGridRow row, float[] widths)
        {
            float height = row.Height;
            for (int i = 0; i < row.Cells.Count && i < widths.Length; i += Math.Max(1, row.Cells[i].ColumnSpan))
            {
                PdfGridCell cell = row.Cells[i];
                PdfGridCellStyle style = Resolve(row, cell, i);
                PdfPaddings p = style.CellPadding!;
                float inner = SpanWidth(widths, i, cell.ColumnSpan) - p.Left - p.Right;
                float text = cell.Value is PdfImage image ? image.Height : TextLayout.Measure(Text(cell.Value), style.Font!, inner).Height;
                height = Math.Max(height, text + p.Top + p.Bottom);
            }
            return height;
        }

        private static string Text(object? value) => value?.ToString() ?? "";

        private float DrawRow(PdfGraphics graphics, PdfGridRow row, bool header, int index, float x, float y, float[] widths, float height)
        {
            float cx = x;
            for (int i = 0; i < row.Cells.Count && i < widths.Length; i += Math.Max(1, row.Cells[i].ColumnSpan))
            {
                PdfGridCell cell = row.Cells[i];
                float w = SpanWidth(widths, i, cell.ColumnSpan);
                RectangleF bounds = new(cx, y, w, height);
                PdfGridCellStyle style = Resolve(row, cell, i);
                PdfGridBeginCellLayoutEventArgs args = new(graphics, index, i, bounds, Text(cell.Value), style, header);
                BeginCellLayout?.Invoke(this, args);
                if (!args.Skip)
                {
                    if (style.BackgroundBrush is not null) graphics.DrawRectangle(style.BackgroundBrush, bounds);
                    PdfPaddings p = style.CellPadding!;
                    RectangleF inner = new(cx + p.Left, y + p.Top, w - p.Left - p.Right, height - p.Top - p.Bottom);
                    if (cell.Value is PdfImage image) graphics.DrawImage(image, inner);
                    else graphics.DrawString(Text(cell.Value), style.Font!, style.TextPen, style.TextBrush, inner, style.StringFormat);
                    PdfBorders b = style.Borders;
                    if (b.Top is not null) graphics.DrawLine(b.Top, cx, y, cx + w, y);
                    if (b.Bottom is not null) graphics.DrawLine(b.Bottom, cx, y + height, cx + w, y + height);
                    if (b.Left is not null) graphics.DrawLine(b.Left, cx, y, cx, y + height);
                    if (b.Right is not null) graphics.DrawLine(b.Right, cx + w, y, cx + w, y + height);
                }
                cx += w;
            }
            return height;
        }
    }
}
