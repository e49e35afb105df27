namespace PrinoVex.Services;

public static class TextHelpers
{
    /// <summary>
    /// A fresh value per member record (ShooterDataModel.IV); kept in memory, not as a column.
    /// </summary>
    public sealed class ByteIV
    {
    }
}
