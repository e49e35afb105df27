using System.Runtime.CompilerServices;

namespace PrinoVex.Database.Models;

/// <summary>
/// Guest register entry; the two dates and the reference Guid are kept alongside free-text fields.
/// </summary>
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
}
