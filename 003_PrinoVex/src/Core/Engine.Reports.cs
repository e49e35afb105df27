namespace PrinoVex.Core
{
  /// <summary>
  /// Where the reports are written.
  /// </summary>
  internal partial class Engine
  {
    /// <summary>The folder the PDF reports are written to (Documents/Brivevio/Pdf), made when missing.</summary>
    public static string GetPdfPath => Directory.CreateDirectory(Path.Combine(GetBrivevioPath, "Pdf")).FullName;

    /// <summary>The folder the spreadsheet exports are written to (Documents/Brivevio/Xls), made when missing.</summary>
    public static string GetXlsPath => Directory.CreateDirectory(Path.Combine(GetBrivevioPath, "Xls")).FullName;
  }
}
