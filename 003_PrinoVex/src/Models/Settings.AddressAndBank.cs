namespace PrinoVex.Models;

/// <summary>
/// The club's address, bank and registration numbers, as the letters' footers print them
/// (Settings.json).
/// </summary>
public partial class Settings
{
    public string Address { get => valueB; set => valueB = value; }

    public string ZipCode { get => valueC; set => valueC = value; }

    public string City { get => valueD; set => valueD = value; }

    public string BankAccountNumber { get => valueE; set => valueE = value; }

    public string BankAccountName { get => valueF; set => valueF = value; }

    public string ChamberOfCommerceNumber { get => valueG; set => valueG = value; }

    public string KnsaNumber { get => valueH; set => valueH = value; }
}
