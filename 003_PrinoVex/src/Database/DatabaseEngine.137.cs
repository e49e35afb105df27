using System.Diagnostics;
using PrinoVex.Database.Models;

namespace PrinoVex.Database;

public partial class DatabaseEngine : IDisposable
{
    /// <summary>
    /// Deletes old backup files and reports failures only through Debug output; it has no await, so
    /// it runs synchronously to the end.
    /// </summary>
    private async void CleanupBackups(string backupPath)
    {
        try
        {
            Directory.CreateDirectory(backupPath);
            var backupFiles = Directory.EnumerateFiles(backupPath);

            // If the folder holds fewer than 31 entries of any kind, nothing is pruned.
            if (backupFiles.Count() < 31)
            {
                return;
            }

            foreach (var file in backupFiles)
            {
                var filename = Path.GetFileName(file);
                if (!filename.EndsWith(".bak") && !filename.EndsWith(".zip"))
                {
                    continue;
                }

                if (filename.Contains(DatabaseConstants.FilenamePart) == false)
                {
                    continue;
                }
                // Name segments 1 to 3 are read as year, month and day; a bad segment throws
                // outside the inner try, ending the whole loop.
                var parts = filename.Split('.');
                var year = parts[1];
                var month = parts[2];
                var day = parts[3];
                var date = new DateTime(int.Parse(year), int.Parse(month), int.Parse(day));
                try
                {
                    // Only the delete is guarded per file, so one failed delete doesn't stop the
                    // rest.
                    if (date < DateTime.Today.AddDays(-31) && File.Exists(file))
                    {
                        File.Delete(file);
                    }
                }
                catch (Exception e)
                {
                    // Ignored
                }
            }
        }
        catch (Exception e)
        {
            Debug.WriteLine(e);
        }
    }

    public async Task<bool> UpdateMemberRowGuid(Guid memberRowGuid)
    {
        // Each matching row has IsDeleted cleared and is saved; true is returned even when no row
        // matches.
        var allOwnedRanks = await _database.Table<ShooterDataModel>().Where(x => x.RowGuid == memberRowGuid).ToListAsync();
        foreach (var ownedRank in allOwnedRanks)
        {
            ownedRank.IsDeleted = false;
            await SaveMember(ownedRank, false);
        }

        return true;
    }
}
