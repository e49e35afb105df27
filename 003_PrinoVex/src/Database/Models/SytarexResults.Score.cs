namespace PrinoVex.Database.Models;

/// <summary>
/// The score of a SYTAREX card target and the date the card was handed out (DateTime.MinValue
/// while it has not been): the score models (SYTAREX/Models) read and save them.
/// </summary>
public partial class SytarexResults
{
    public uint Score { get; set; }
    public DateTime CardHandOutDate { get; set; }
}
