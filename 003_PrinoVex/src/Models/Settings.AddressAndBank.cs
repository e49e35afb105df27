namespace PrinoVex.Models;

/// <summary>
/// The club's address, bank and registration numbers, as the letters' footers print them
/// (Settings.json).
/// </summary>
public partial class Settings
{
    public string Address { get => _address; set => _address = value; }

    public string ZipCode { get => _zipCode; set => _zipCode = value; }

    public string City { get => _city; set => _city = value; }

    public string BankAccountNumber { get => _bankAccountNumber; set => _bankAccountNumber = value; }

    public string BankAccountName { get => _bankAccountName; set => _bankAccountName = value; }

    public string ChamberOfCommerceNumber { get => _chamberOfCommerceNumber; set => _chamberOfCommerceNumber = value; }

    public string KnsaNumber { get => _knsaNumber; set => _knsaNumber = value; }
}
