// Stand-in for Syncfusion.XlsIO: an engine, workbooks, worksheets, cell ranges and pictures, each
// handing the work on to a ClosedXML workbook.
using ClosedXML.Excel;
using ClosedXML.Excel.Drawings;

namespace Syncfusion.XlsIO;

public enum ExcelVersion { Excel97to2003, Excel2007, Excel2010, Excel2013, Excel2016, Xlsx }

public partial class ExcelEngine : IDisposable
{
    public IApplication Excel { get; } = new Application();
    public void Dispose() { }
}

public partial interface IApplication
{
    ExcelVersion DefaultVersion { get; set; }
    IWorkbooks Workbooks { get; }
}

internal sealed class Application : IApplication
{
    public ExcelVersion DefaultVersion { get; set; } = ExcelVersion.Xlsx;
    public IWorkbooks Workbooks { get; } = new Workbooks();
}

public partial interface IWorkbooks
{
    IWorkbook Create(int worksheets);
    IWorkbook Open(Stream stream);
}

internal sealed class Workbooks : IWorkbooks
{
    public IWorkbook Create(int worksheets)
    {
        XLWorkbook book = new();
        for (int i = 1; i <= worksheets; i++) book.AddWorksheet("Sheet" + i);
        return new Workbook(book);
    }
    public IWorkbook Open(Stream stream) => new Workbook(new XLWorkbook(stream));
}

public partial interface IWorkbook
{
    IWorksheets Worksheets { get; }
    void SaveAs(Stream stream);
    void SaveAs(string fileName);
    void Close();
}

internal sealed class Workbook(XLWorkbook book) : IWorkbook
{
    public IWorksheets Worksheets { get; } = new Worksheets(book);
    public void SaveAs(Stream stream) => book.SaveAs(stream);
    public void SaveAs(string fileName) => book.SaveAs(fileName);
    public void Close() => book.Dispose();
}

public partial interface IWorksheets
{
    IWorksheet this[int index] { get; }
    IWorksheet this[string name] { get; }
    int Count { get; }
}

internal sealed class Worksheets(XLWorkbook book) : IWorksheets
{
    public IWorksheet this[int index] => new Worksheet(book.Worksheet(index + 1));
    public IWorksheet this[string name] => new Worksheet(book.Worksheet(name));
    public int Count => book.Worksheets.Count;
}

public partial interface IWorksheet
{
    string Name { get; set; }
    IRanges Range { get; }
    IPictures Pictures { get; }
    bool IsGridLinesVisible { get; set; }
    IAutoFilters AutoFilters { get; }
    /// <summary>Writes one row per item from the given cell on, one column per public property.</summary>
    int ImportData(System.Collections.IEnumerable items, int firstRow, int firstColumn, bool includeHeader);
}

public partial interface IAutoFilters
{
    IRange FilterRange { get; set; }
}

public partial interface IRanges
{
    IRange this[string address] { get; }
    IRange this[int row, int column] { get; }
}

internal sealed class Worksheet(IXLWorksheet sheet) : IWorksheet, IRanges
{
    public string Name { get => sheet.Name; set => sheet.Name = value; }
    public IRange this[string address] => new Range(sheet.Range(address));
    public IRange this[int row, int column] => new Range(sheet.Cell(row, column).AsRange());
    public IRanges Range => this;
    public IPictures Pictures => new Pictures(sheet);
    public bool IsGridLinesVisible { get => sheet.ShowGridLines; set => sheet.ShowGridLines = value; }
    public IAutoFilters AutoFilters => new AutoFilters(sheet);

    public int ImportData(System.Collections.IEnumerable items, int firstRow, int firstColumn, bool includeHeader)
    {
        List<object> rows = items.Cast<object>().ToList();
        System.Reflection.PropertyInfo[] props = rows.FirstOrDefault()?.GetType().GetProperties() ?? [];
        int row = firstRow;
        if (includeHeader)
        {
            for (int c = 0; c < props.Length; c++) sheet.Cell(row, firstColumn + c).Value = props[c].Name;
            row++;
        }
        foreach (object item in rows)
        {
            for (int c = 0; c < props.Length; c++) sheet.Cell(row, firstColumn + c).Value = XLCellValue.FromObject(props[c].GetValue(item));
            row++;
        }
        return row - firstRow;
    }
}

internal sealed class AutoFilters(IXLWorksheet sheet) : IAutoFilters
{
    public IRange FilterRange
    {
        get => new Range(sheet.AutoFilter.Range);
        set { sheet.Range(((Range)value).Address).SetAutoFilter(); }
    }
}

public partial interface IRange
{
    string Text { get; set; }
    double Number { get; set; }
    DateTime DateTime { get; set; }
    string Value { get; set; }
}

internal sealed class Range(IXLRange range) : IRange
{
    internal string Address => range.RangeAddress.ToString()!;
    public string Text { get => range.FirstCell().GetString(); set => range.Value = value ?? ""; }
    public double Number { get => range.FirstCell().GetDouble(); set => range.Value = value; }
    public DateTime DateTime { get => range.FirstCell().GetDateTime(); set => range.Value = value; }
    public string Value { get => range.FirstCell().GetString(); set => range.Value = value ?? ""; }
}

public partial interface IPictures
{
    IPictureShape AddPicture(int topRow, int leftColumn, Stream stream, int scaleWidth, int scaleHeight);
    IPictureShape AddPicture(int topRow, int leftColumn, Stream stream);
}

public partial interface IPictureShape
{
    string Name { get; }
}

internal sealed class Pictures(IXLWorksheet sheet) : IPictures
{
    /// <summary>The scales are percentages of the picture's own size.</summary>
    public IPictureShape AddPicture(int topRow, int leftColumn, Stream stream, int scaleWidth, int scaleHeight)
    {
        IXLPicture picture = sheet.AddPicture(stream).MoveTo(sheet.Cell(topRow, leftColumn));
        picture.ScaleWidth(scaleWidth / 100.0).ScaleHeight(scaleHeight / 100.0);
        return new Picture(picture);
    }
    public IPictureShape AddPicture(int topRow, int leftColumn, Stream stream) => AddPicture(topRow, leftColumn, stream, 100, 100);
}

internal sealed class Picture(IXLPicture picture) : IPictureShape
{
    public string Name => picture.Name;
}
