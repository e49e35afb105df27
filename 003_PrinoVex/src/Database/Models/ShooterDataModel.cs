using PrinoVex.Database.Models.Abstraction;
using SQLite;

using PrinoVex.Services;

namespace PrinoVex.Database.Models;

#nullable disable

/// <summary>
/// Member record; it also describes clubs through the IsClub flags.
/// </summary>
[Table(nameof(ShooterDataModel))]
public partial class ShooterDataModel : DatabaseModelBase,
    IMemberRelation
{
    /// <summary>
    /// The private setter means IV can only be replaced from inside this class; each new instance
    /// gets a fresh value.
    /// </summary>
    [Ignore]
    public TextHelpers.ByteIV IV { get; private set; } = new();
    public string Name { get; set; }
    public string Address { get; set; }
    public string ZipCode { get; set; }
    public string City { get; set; }
    public string PhoneNumber { get; set; }
    public string MobileNumber { get; set; }
    public string SytarexLicenceNumber { get; set; }
    public string EmailAddress { get; set; }
    public string CompanyName { get; set; }
    /// <summary>
    /// These dates default to the time the object is created, so a new member never starts with
    /// DateTime.MinValue here.
    /// </summary>
    public DateTime LicenceIssueDate { get; set; } = DateTime.Now;
    public DateTime LicenceExpirationDate { get; set; } = DateTime.Now;
    public string WazNumber { get; set; }
    public DateTime WazExpirationDate { get; set; } = DateTime.Now;
    public decimal MonthlyContribution { get; set; }
    public bool QualifiedForWaz { get; set; }
    public bool IsClub { get; set; }
    public bool IsViewOnlyClub { get; set; }
    public bool IsSopOnlyClub { get; set; }
    public bool AcceptedTermsUsage { get; set; }
    public bool IsDeleted { get; set; }
    /// <summary>
    /// New members are included in that export unless this is cleared.
    /// </summary>
    public bool ExportToAad { get; set; } = true;
    public bool IsDummyMemberData { get; set; }
    public string BankAccount { get; set; }
    public string ReferenceCode { get; set; }
    public double CoordinatesLatitude { get; set; }
    public double CoordinatesLongitude { get; set; }

    /// <summary>
    /// MemberCategorie holds the integer key of a MemberCategories row.
    /// </summary>
    public int MemberCategorie { get; set; }
    public bool AutoNotificationMails { get; set; }
    /// <summary>
    /// New members default to having a personal membership.
    /// </summary>
    public bool HasPersonalMembership { get; set; } = true;
    public string MarketPlaceCode { get; set; }
    public string ExtraInformation { get; set; }
    public bool MlaLicensed { get; set; } = false;
    public int Lid_NR { get; set; }
    public uint KNSA_NR { get; set; }
    public string Voornamen { get; set; }
    public string Roepnaam { get; set; }
    public string E_Mail { get; set; }
    public bool SystemAdministrator { get; set; }

    /// <summary>
    /// The member's name and change date under the names part of the code uses.
    /// </summary>
    [Ignore]
    public string Naam { get => Name; set => Name = value; }
    [Ignore]
    public DateTime LastChange { get => LastChangeDate; set => LastChangeDate = value; }

    private static void ResourceSetPacket() => methodOffsets = [];
}
