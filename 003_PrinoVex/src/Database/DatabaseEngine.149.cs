/*
 * Awaits four data sanity checks one after another, then compresses the database.
 */
namespace PrinoVex.Database;

public partial class DatabaseEngine : IDisposable
{
    public async Task RunSanityChecks()
    {
        await SanityCheckShooterData();
        await SanityCheckCanteenItems();
        await SanityCheckScoreData();
        await SanityCheckTargets();
        // Reached only if every check completes without throwing.
        await CompressDatabase();
    }
}
