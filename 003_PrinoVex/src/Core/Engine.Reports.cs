namespace PrinoVex.Core
{
  /// <summary>
  /// Where the reports are written, and what the letters name.
  /// </summary>
  internal partial class Engine
  {
    /// <summary>The folder the PDF reports are written to (Documents/Brivevio/Pdf), made when missing.</summary>
    public static string GetPdfPath => Directory.CreateDirectory(Path.Combine(GetBrivevioPath, "Pdf")).FullName;

    /// <summary>The folder the spreadsheet exports are written to (Documents/Brivevio/Xls), made when missing.</summary>
    public static string GetXlsPath => Directory.CreateDirectory(Path.Combine(GetBrivevioPath, "Xls")).FullName;

    /// <summary>The app's cache folder (the membership card reminders are kept there).</summary>
    public static string GetCachePath => FileSystem.CacheDirectory;

    /// <summary>Prints the SYTAREX result's tag on the label printer, as the score screens and the shopping basket ask.</summary>
    public Task Print(Database.Models.SytarexResults sytarexResult) => PrintSytarexTag(sytarexResult);

    /// <summary>Whether the last connectivity check found the internet.</summary>
    public bool InternetAvailable => _isInternetAvailable;

    /// <summary>Where a member sends a cancellation: the members administration's addresses.</summary>
    public Task<string[]> GetMembersAdminEmailAddresses() => GetDefaultMessageTargetForMembersAdmin();

    /// <summary>The club's correspondence address, the secretary's, as the letters' footers name it.</summary>
    public Task<string[]> GetClubEmailAddresses() => GetSecretaryEmailAddresses();

    /// <summary>The name the fee letters are signed with: the first treasurer's.</summary>
    public async Task<string> GetTreasurerName() => (await Database.GetTreasurerNames()).FirstOrDefault() ?? string.Empty;

    /// <summary>The day's canteen sales lines, as the canteen sales report totals them.</summary>
    public async Task<List<Models.CanteenSalesModel>> GetSoldItems(DateTime date) =>
        [.. (await Database.GetSalesDataByDateAsync(date.Date, false)).Where(s => s.ItemType == Models.ReceiptItem.eItemType.canteen_sales)
            .Select(s => new Models.CanteenSalesModel { Name = s.LineItemName, Quantity = s.Quantity, Price = s.PricePerItem, Total = s.TotalPrice, PaymentType = s.PaymentType })];
  }
}
