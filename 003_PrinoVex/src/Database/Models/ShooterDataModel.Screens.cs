namespace PrinoVex.Database.Models;

/// <summary>
/// The member's groups the e-mail lists select on (DatabaseEngine.57: the board, the committees,
/// recreational and junior members), stored with the member.
/// </summary>
public partial class ShooterDataModel
{
    public bool Bestuur { get; set; }
    public bool ContributieCommissie { get; set; }
    public bool Parasol { get; set; }
    public bool Jeugdcommissie { get; set; }
    public bool Wedstrijdcommissie { get; set; }
    public bool Trainingscommissie { get; set; }
    public bool Recreant { get; set; }
    public bool Aspirant14 { get; set; }
}
