/*
 * Holds one introducee registration row: surname, first name, initials, city of residence,
 * identity type and number, and strings for the ID front page, back page and photo. It is tied to
 * a member row and an introducee row by GUID, plus an integer introducee id.
 */
using System.Runtime.CompilerServices;

namespace PrinoVex.Database.Models;

public class IntroduceeRegister : DatabaseModelBase
{
    private DateTime _firstDate;
    private DateTime _secondDate;
    private string _text1;
    private string _text2;
    private string _text3;
    private string _text4;
    private string _text5;
    private string _text6;
    private Guid _referenceGuid;
    private string _text7;
    private string _text8;
    private string _text9;
    public Guid MemberRowGuid { get; set; }
    public DateTime EntryDate { get; set; }
    public string SurName { get => _text1; set => _text1 = value; }
    public string FirstName { get => _text2; set => _text2 = value; }
    public string Initials { get => _text3; set => _text3 = value; }
    public string CityOfResidence { get => _text4; set => _text4 = value; }
    public string IdType { get => _text5; set => _text5 = value; }
    public string IdNumber { get => _text6; set => _text6 = value; }
    public string IdFrontPage { get => _text7; set => _text7 = value; }
    public string IdBackPage { get => _text8; set => _text8 = value; }
    public string PhotoID { get => _text9; set => _text9 = value; }
    /// <summary>
    /// The introducee GUID is kept in _referenceGuid, while MemberRowGuid and EntryDate are
    /// auto-properties with compiler-made backing.
    /// </summary>
    public Guid IntroduceeRowGuid { get => _referenceGuid; set => _referenceGuid = value; }
    public int IntroduceeId { get; set; }
}
