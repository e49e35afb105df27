namespace PrinoVex.Controls;

// What the introducee enrolment shows of the guest's ID document in the overview.
public partial class MemberOverviewControl
{
    public string IDTitle { get; set; } = string.Empty;
    public string Passport { get; set; } = string.Empty;
    public string PassportCountry { get; set; } = string.Empty;
    public bool DateBirthIsValid { get; set; }
    public string ID_Number { get; set; } = string.Empty;
    public string DateOfBirth { get; set; } = string.Empty;
    public string MemberName { get; set; } = string.Empty;
    public string Nationality { get; set; } = string.Empty;
    public string City { get; set; } = string.Empty;
}
