namespace PrinoVex.Database.Models;

public partial class SalesData
{
    /// <summary>The day's cash skim booking (DatabaseEngine.GetCashSkimmed), as the gun cage report reads who took the cash.</summary>
    public static Task<SalesData> Get(DatabaseEngine database, DateTime date) => database.GetCashSkimmed(date);
}
