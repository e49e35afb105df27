
namespace PrinoVex.Database.Models;

/// <summary>
/// Mail queue entry with an address, a count and the content.
/// </summary>
public class MailboxQueue : DatabaseModelBase
{
    private string _address;
    private int _count;
    private string _content;

    public string Data { get => _content; set => _content = value; }
}
