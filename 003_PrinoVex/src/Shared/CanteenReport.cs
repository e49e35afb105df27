namespace PrinoVex.Shared;

/// <summary>The VAT rates a canteen sale can carry; the value is the percentage.</summary>
public enum VatRate
{
    Geen = 0,
    Laag = 9,
    Hoog = 21
}

/// <summary>The font sizes the canteen report writes with.</summary>
public static class FontHelper
{
    public const float NormalFont = 10f;
    public const float SmallFont = 8f;
}

/// <summary>
/// The keys the canteen report stores its calculated day balances under (DatabaseEngine
/// SaveCalculatedBalance) and reads them back with (GetBalance, whose rate picks the Hoog/Laag key).
/// </summary>
public static class Extensions
{
    public const string CALCULATED_CASH = "InCash";
    public const string CALCULATED_LOH = "FreeVatHoog";
    public const string CALCULATED_LOL = "FreeVatLaag";
    public const string CALCULATED_VAH = "EndBalanceHoog";
    public const string CALCULATED_VAL = "EndBalanceLaag";
    public const string CALCULATED_WAH = "BarHoog";
    public const string CALCULATED_WAL = "BarLaag";
    public const string CALCULATED_WAP = "InWithdrawn";
    public const string CALCULATED_RED = "CashReturned";
}
