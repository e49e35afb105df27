namespace PrinoVex.Models;

/// <summary>
/// The club's phone number and postal address, as the club details form edits them (Settings.json).
/// </summary>
public partial class Settings
{
    public string PhoneNumber { get => valueI; set => valueI = value; }

    public string PostboxName { get => valueJ; set => valueJ = value; }

    public string PostboxAddress { get => valueK; set => valueK = value; }

    public string PostboxZipCode { get => valueL; set => valueL = value; }

    public string PostboxCity { get => valueM; set => valueM = value; }
}
