// Stand-in for Syncfusion.Pdf.Tables: a light table filled from a data source, laid out through
// the grid of this stand-in.
using Syncfusion.Drawing;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Grid;

namespace Syncfusion.Pdf.Tables;

public enum PdfLightTableDataSourceType { TableDirect, External }

public partial class PdfCellStyle
{
    public PdfFont? Font { get; set; }
    public PdfBrush? BackgroundBrush { get; set; }
    public PdfBrush? TextBrush { get; set; }
    public PdfPen? TextPen { get; set; }
    public PdfPen? BorderPen { get; set; }
    public PdfStringFormat? StringFormat { get; set; }
}

public partial class PdfLightTableStyle
{
    public float CellSpacing { get; set; }
    public float CellPadding { get; set; }
    public PdfPen? BorderPen { get; set; }
    public PdfCellStyle DefaultStyle { get; set; } = new();
    public PdfCellStyle HeaderStyle { get; set; } = new();
    /// <summary>How many of the first data rows are drawn in the header style.</summary>
    public int HeaderRowCount { get; set; }
    public bool ShowHeader { get; set; }
}

public partial class PdfColumn
{
    public float Width { get; set; }
    public PdfStringFormat? StringFormat { get; set; }
    public string ColumnName { get; set; } = "";
}

public partial class PdfLightTableLayoutResult : PdfLayoutResult
{
    internal PdfLightTableLayoutResult(PdfPage page, RectangleF bounds) : base(page, bounds) { }
}

public partial class PdfLightTable
{
    private object? _dataSource;
    private readonly List<PdfColumn> _columns = [];
    public PdfLightTableStyle Style { get; set; } = new();
    public PdfLightTableDataSourceType DataSourceType { get; set; }
    public IReadOnlyList<PdfColumn> Columns => _columns;
    public object? DataSource
    {
        get => _dataSource;
        set
        {
            _dataSource = value;
            _columns.Clear();
            _columns.AddRange(PdfGrid.Table(value).Item1.Select(n => new PdfColumn { ColumnName = n }));
        }
    }

    public PdfLightTableLayoutResult Draw(PdfPage page, PointF location) => Draw(page, location, new PdfLayoutFormat());
    public PdfLightTableLayoutResult Draw(PdfPage page, float x, float y) => Draw(page, new PointF(x, y), new PdfLayoutFormat());
    public PdfLightTableLayoutResult Draw(PdfPage page, PointF location, PdfLayoutFormat format)
    {
        PdfGridLayoutResult result = ToGrid().Draw(page, location, format);
        return new PdfLightTableLayoutResult(result.Page, result.Bounds);
    }

    private PdfGrid ToGrid()
    {
        (string[] names, IEnumerable<object?[]> values) = PdfGrid.Table(_dataSource);
        PdfGrid grid = new();
        grid.Columns.Add(names.Length);
        for (int i = 0; i < names.Length; i++)
        {
            if (_columns[i].Width > 0) grid.Columns[i].Width = _columns[i].Width;
            grid.Columns[i].Format = _columns[i].StringFormat;
        }
        grid.Style.CellPadding = new PdfPaddings(Style.CellPadding, Style.CellPadding, Style.CellPadding, Style.CellPadding);
        if (Style.ShowHeader)
        {
            PdfGridRow header = grid.Headers.Add(1)[0];
            for (int i = 0; i < names.Length; i++) header.Cells[i].Value = names[i];
            Apply(header, Style.HeaderStyle);
        }
        int n = 0;
        foreach (object?[] row in values)
        {
            PdfGridRow gridRow = grid.Rows.Add();
            for (int i = 0; i < names.Length; i++) gridRow.Cells[i].Value = row[i];
            Apply(gridRow, n++ < Style.HeaderRowCount ? Style.HeaderStyle : Style.DefaultStyle);
        }
        return grid;
    }

    private void Apply(PdfGridRow row, PdfCellStyle style)
    {
        foreach (PdfGridCell cell in row.Cells)
        {
            cell.Style.Font = style.Font ?? Style.DefaultStyle.Font;
            cell.Style.BackgroundBrush = style.BackgroundBrush ?? Style.DefaultStyle.BackgroundBrush;
            cell.Style.TextBrush = style.TextBrush ?? Style.DefaultStyle.TextBrush;
            cell.Style.TextPen = style.TextPen;
            cell.Style.StringFormat ??= style.StringFormat;
            cell.Style.Borders.All = style.BorderPen ?? Style.BorderPen ?? PdfPens.Black;
        }
    }
}
