namespace PrinoVex.Models;

/// <summary>
/// The club's phone number and postal address, as the club details form edits them (Settings.json).
/// </summary>
public partial class Settings
{
    public string PhoneNumber { get => _phoneNumber; set => _phoneNumber = value; }

    public string PostboxName { get => _postboxName; set => _postboxName = value; }

    public string PostboxAddress { get => _postboxAddress; set => _postboxAddress = value; }

    public string PostboxZipCode { get => _postboxZipCode; set => _postboxZipCode = value; }

    public string PostboxCity { get => _postboxCity; set => _postboxCity = value; }
}
