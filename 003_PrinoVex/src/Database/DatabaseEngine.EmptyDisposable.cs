namespace PrinoVex.Database
{
    public partial class DatabaseEngine : IDisposable
    {

    }
}
