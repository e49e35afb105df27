namespace PrinoVex.Database.Models;

public partial class Setting
{
    /// <summary>
    /// The value as a number, as the station type control reads its upgrade marker; 0 when the
    /// setting was never saved or holds no number.
    /// </summary>
    public int ToInt() => int.TryParse(Value, out int number) ? number : 0;
}
