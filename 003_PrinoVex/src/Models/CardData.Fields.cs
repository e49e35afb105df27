namespace PrinoVex.Models;

// The names the card and checklist reports and the member screens read and set, over the fields
// each model keeps.

public partial class MembershipCardData
{
    public string? Date_of_trainee_membership { get => _dateOfTraineeMembership; set => _dateOfTraineeMembership = value; }
    public string? Date_of_membership { get => _dateOfMembership; set => _dateOfMembership = value; }
    public string? Bloodtype { get => _bloodtype; set => _bloodtype = value; }
    public string? PermitNumber { get => _permitNumber; set => _permitNumber = value; }
    public string? Date_of_issue { get => _dateOfIssue; set => _dateOfIssue = value; }
    public string? Surname { get => _surname; set => _surname = value; }
    public string? Membership_number { get => _membershipNumber; set => _membershipNumber = value; }
    public string? KNSA_number { get => _knsaNumber; set => _knsaNumber = value; }
    public string? Dob { get => _dob; set => _dob = value; }
    /// <summary>The member's photo, Base64.</summary>
    public string? Member_foto { get => _memberFoto; set => _memberFoto = value; }

    private static void InitializeStatics() { }
}

public partial class GuestMembershipCardDataModel
{
    public string Surname { get => _surname; set => _surname = value; }
    public string Firstname { get => _firstname; set => _firstname = value; }
    public string DobAndPlace { get => _dobAndPlace; set => _dobAndPlace = value; }
    public string Adres { get => _adres; set => _adres = value; }
    public string Zipcode_City { get => _zipcodeCity; set => _zipcodeCity = value; }
    public string Membership_number { get => _membershipNumber; set => _membershipNumber = value; }
    public string KNSA_number { get => _knsaNumber; set => _knsaNumber = value; }
    /// <summary>The member's photo, Base64.</summary>
    public string Member_foto { get => _memberFoto; set => _memberFoto = value; }

    private static void InitializeStatics() => staticMethodTable = [];
}

public partial class TraineeMembershipCardDataModel
{
    public string Surname { get => _surname; set => _surname = value; }
    public string Firstname { get => _firstname; set => _firstname = value; }
    public string DobAndPlace { get => _dobAndPlace; set => _dobAndPlace = value; }
    public string Adres { get => _adres; set => _adres = value; }
    public string Zipcode_City { get => _zipcodeCity; set => _zipcodeCity = value; }
    public string Membership_number { get => _membershipNumber; set => _membershipNumber = value; }
    public string KNSA_number { get => _knsaNumber; set => _knsaNumber = value; }
    public string Date_of_membership { get => _dateOfMembership; set => _dateOfMembership = value; }
    /// <summary>The member's photo, Base64.</summary>
    public string Member_foto { get => _memberFoto; set => _memberFoto = value; }

    private static void InitializeMethodTable() => methodTable = [];
}

internal partial class NewMemberChecklistDataModel
{
    public string? Surname { get => _surname; set => _surname = value; }
    /// <summary>The member's photo, Base64.</summary>
    public string? Member_foto { get => _memberFoto; set => _memberFoto = value; }
    public int MemberID { get => _memberID; set => _memberID = value; }

    private static void InitializeStatics() { }
}

internal partial class NewGuestMemberChecklistDataModel
{
    public string? Surname { get => _surname; set => _surname = value; }
    /// <summary>The member's photo, Base64.</summary>
    public string? Member_foto { get => _memberFoto; set => _memberFoto = value; }
    public int MemberID { get => _memberID; set => _memberID = value; }

    private static void InitializeStatics() { }
}

public partial class CandidateTraineeCardDataModel
{
    public string Surname { get => Name; set => Name = value; }
    public string Membership_number { get => CandidateNumber; set => CandidateNumber = value; }
    public string Dob { get => DateOfBirth; set => DateOfBirth = value; }
    public string FirstName { get; set; }
    public string Date_of_membership { get; set; }
    /// <summary>The member's photo, Base64.</summary>
    public string Member_foto { get; set; }
}
