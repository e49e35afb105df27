/*
 * Member record row holding contact details, licence and WAZ data, membership and payment fields,
 * emergency-contact fields and per-member role flags, each as its own column. An [Ignore] IV
 * object and three [Ignore] alias properties live only on the instance and add no columns. Some
 * DateTime columns start at the construction time, while others stay at DateTime.MinValue until
 * set, so what an unset date holds depends on the property.
 */
using PrinoVex.Database.Models.Abstraction;
using SQLite;

using PrinoVex.Services;

namespace PrinoVex.Database.Models;

#nullable disable

[Table(nameof(ShooterDataModel))]
public partial class ShooterDataModel : DatabaseModelBase,
    IMemberRelation
{
    /// <summary>
    /// [Ignore] keeps sqlite-net from mapping IV, so it is never saved or loaded; each instance
    /// gets its own ByteIV from new(), and only this class can replace it through the private
    /// setter.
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
    /// LicenceIssueDate, LicenceExpirationDate and WazExpirationDate default to local time when the
    /// object is built, so a new record that never sets them stores its creation time, not
    /// DateTime.MinValue.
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
    /// Like HasPersonalMembership, this starts true for new records; the other bool columns here
    /// start false.
    /// </summary>
    public bool ExportToAad { get; set; } = true;
    public bool IsDummyMemberData { get; set; }
    public string BankAccount { get; set; }
    public string ReferenceCode { get; set; }
    public double CoordinatesLatitude { get; set; }
    public double CoordinatesLongitude { get; set; }

    /// <summary>
    /// This int is separate from MemberCategoriesID; nothing in this class keeps the two equal.
    /// </summary>
    public int MemberCategorie { get; set; }
    public bool AutoNotificationMails { get; set; }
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
    /// The member administration and board roles, as MemberData takes them over.
    /// </summary>
    public string S_Lid { get; set; }
    public string Tussenvoegsel { get; set; }
    public string VL { get; set; }
    /// <summary>
    /// Geb_Dat, DBBO_geldig_tot and AED_valid_until have no initializer, so when unset they hold
    /// DateTime.MinValue.
    /// </summary>
    public DateTime Geb_Dat { get; set; }
    public string Geb_PL { get; set; }
    public string Adres { get; set; }
    public string PC { get; set; }
    public string Woonplaats { get; set; }
    public string Tel_Prive { get; set; }
    public string Mobiel { get; set; }
    public string Bank_NR { get; set; }
    public string Reg_Marine { get; set; }
    public string Pasnummer_DBBO { get; set; }
    public DateTime DBBO_geldig_tot { get; set; }
    public bool EHBO { get; set; }
    public bool AED { get; set; }
    public DateTime AED_valid_until { get; set; }
    public string Paspoort_ID_kaart_Rijbewijs { get; set; }
    public string Nummer_ID { get; set; }
    public int MemberCategoriesID { get; set; }
    public string KNSA_contributief { get; set; }
    public string Hoofdlid_KNSA_bij { get; set; }
    public string Club_Nr { get; set; }
    public string Verlof_NR { get; set; }
    public string Gem_v_Afgifte { get; set; }
    public string Datum_van_afgifte { get; set; }
    public string Bloedgroep { get; set; }
    public string Geslacht { get; set; }
    public string Relatie { get; set; }
    public string R_Naam { get; set; }
    public string R_Adres { get; set; }
    public string R_PC { get; set; }
    public string R_Woonplaats { get; set; }
    public string R_Telefoonnr { get; set; }
    public string R_Mobiel { get; set; }
    public bool Contributie_Betaald { get; set; }
    public string Bet_per { get; set; }
    public string Bet_Dat { get; set; }
    public string Datum_inschrijven { get; set; }
    public string D_A_Lid { get; set; }
    public string Dat_Lid { get; set; }
    public string Dat_Einde { get; set; }
    public string Functie_BRIVEVIO { get; set; }
    public string Opmerking { get; set; }
    public string Bijzonderheden { get; set; }
    public string Inschrijf { get; set; }
    public bool Geen_e_mail { get; set; }
    public string Afbeelding { get; set; }
    public bool Deelnemers_SYTAREX_wedstrijd { get; set; }
    public bool InternetPrivacy { get; set; }
    public bool Registered_For_SYTAREX { get; set; }
    public bool vrijwilligers { get; set; }
    public bool Ledenlijst { get; set; }
    public bool Eigen_Wapen { get; set; }
    public bool Ranking_KNSA_SYTAREX { get; set; }
    public string Contributie { get; set; }
    public bool CardAuthorization { get; set; }
    /// <summary>
    /// The role flags are independent bool columns; nothing here stops several of them being true
    /// at once.
    /// </summary>
    public bool Chairman { get; set; }
    public bool Treasurer { get; set; }
    public bool Secretary { get; set; }
    public bool WeaponsManager { get; set; }
    public bool CanteenManager { get; set; }
    public bool AmmunitionManager { get; set; }
    public bool IsGuestMatchShooter { get; set; }
    public DateTime LastMatchDate { get; set; }

    /// <summary>
    /// The member's name and change date under the names part of the code uses.
    /// </summary>
    [Ignore]
    public string Naam { get => Name; set => Name = value; }
    /// <summary>
    /// Email wraps E_Mail, not EmailAddress, so the two email columns can differ; [Ignore] keeps
    /// Email from becoming a third column.
    /// </summary>
    [Ignore]
    public string Email { get => E_Mail; set => E_Mail = value; }
    [Ignore]
    public DateTime LastChange { get => LastChangeDate; set => LastChangeDate = value; }

    /// <summary>
    /// Swaps the static methodOffsets for a new empty collection; because the field is static, the
    /// reset is shared by every ShooterDataModel.
    /// </summary>
    private static void InitializeMethodOffsets() => methodOffsets = [];
}
