namespace PrinoVex.Models;

// The names the card and checklist reports and the member screens read and set, over the fields
// each model keeps.

public partial class MembershipCardData
{
    public string? Date_of_trainee_membership { get => text1; set => text1 = value; }
    public string? Date_of_membership { get => text2; set => text2 = value; }
    public string? Bloodtype { get => text3; set => text3 = value; }
    public string? PermitNumber { get => text4; set => text4 = value; }
    public string? Date_of_issue { get => text5; set => text5 = value; }
    public string? Surname { get => text6; set => text6 = value; }
    public string? Membership_number { get => text7; set => text7 = value; }
    public string? KNSA_number { get => text8; set => text8 = value; }
    public string? Dob { get => text9; set => text9 = value; }
    /// <summary>The member's photo, Base64.</summary>
    public string? Member_foto { get => text10; set => text10 = value; }

    private static void InitializeStatics() { }
}

public partial class GuestMembershipCardDataModel
{
    public string Surname { get => value1; set => value1 = value; }
    public string Firstname { get => value2; set => value2 = value; }
    public string DobAndPlace { get => value3; set => value3 = value; }
    public string Adres { get => value4; set => value4 = value; }
    public string Zipcode_City { get => value5; set => value5 = value; }
    public string Membership_number { get => value6; set => value6 = value; }
    public string KNSA_number { get => value7; set => value7 = value; }
    /// <summary>The member's photo, Base64.</summary>
    public string Member_foto { get => value8; set => value8 = value; }

    private static void InitializeStatics() => staticMethodTable = [];
}

public partial class TraineeMembershipCardDataModel
{
    public string Surname { get => valueA; set => valueA = value; }
    public string Firstname { get => valueB; set => valueB = value; }
    public string DobAndPlace { get => valueC; set => valueC = value; }
    public string Adres { get => valueD; set => valueD = value; }
    public string Zipcode_City { get => valueE; set => valueE = value; }
    public string Membership_number { get => valueF; set => valueF = value; }
    public string KNSA_number { get => valueG; set => valueG = value; }
    public string Date_of_membership { get => valueH; set => valueH = value; }
    /// <summary>The member's photo, Base64.</summary>
    public string Member_foto { get => valueI; set => valueI = value; }

    private static void InitializeMethodTable() => methodTable = [];
}

internal partial class NewMemberChecklistDataModel
{
    public string? Surname { get => text1; set => text1 = value; }
    /// <summary>The member's photo, Base64.</summary>
    public string? Member_foto { get => text2; set => text2 = value; }
    public int MemberID { get => number1; set => number1 = value; }

    private static void InitializeStatics() { }
}

internal partial class NewGuestMemberChecklistDataModel
{
    public string? Surname { get => text1; set => text1 = value; }
    /// <summary>The member's photo, Base64.</summary>
    public string? Member_foto { get => text2; set => text2 = value; }
    public int MemberID { get => number1; set => number1 = value; }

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
