/*
 * Builds e-mail lists for club groups from the shooter table in the SQLite database. Each public
 * method passes the name of one boolean group property on ShooterDataModel to GetEmailByType. That
 * method loads every shooter that is not deleted, sorted by address, and keeps the addresses of
 * those whose matching flag is set. Because nameof links each method's string to its switch case,
 * renaming a property keeps the two in step.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using PrinoVex.Database.Models;
using SQLite;

namespace PrinoVex.Database;

public partial class DatabaseEngine
{

    /// <summary>
    /// Returns the addresses of shooters with the Bestuur flag; the wrappers below work the same
    /// way, each with its own flag.
    /// </summary>
    public async Task<List<string>> GetBestuurEmail()
    {
        return await GetEmailByType(nameof(ShooterDataModel.Bestuur));
    }

    public async Task<List<string>> GetContributieCommissieEmail()
    {
        return await GetEmailByType(nameof(ShooterDataModel.ContributieCommissie));
    }

    public async Task<List<string>> GetParasolEmail()
    {
        return await GetEmailByType(nameof(ShooterDataModel.Parasol));
    }


    public async Task<List<string>> GetJeugdcommissieEmail()
    {
        return await GetEmailByType(nameof(ShooterDataModel.Jeugdcommissie));
    }

    public async Task<List<string>> GetWedstrijdcommissieEmail()
    {
        return await GetEmailByType(nameof(ShooterDataModel.Wedstrijdcommissie));
    }

    public async Task<List<string>> GetTrainingscommissieEmail()
    {
        return await GetEmailByType(nameof(ShooterDataModel.Trainingscommissie));
    }

    public async Task<List<string>> GetRecreantenEmail()
    {
        return await GetEmailByType(nameof(ShooterDataModel.Recreant));
    }

    public async Task<List<string>> GetAspirantLeden_14jr14jrEmail()
    {
        return await GetEmailByType(nameof(ShooterDataModel.Aspirant14));
    }

    /// <summary>
    /// Passes the same Aspirant14 name as the method above, so the two methods return identical
    /// lists.
    /// </summary>
    public async Task<List<string>> GetAspirantLeden_14jrEmail()
    {
        return await GetEmailByType(nameof(ShooterDataModel.Aspirant14));
    }


    /// <summary>
    /// The type string must equal one of the property names in the switch; any other value matches
    /// no case, adds nothing and gives an empty list. Filtering by group happens in memory after
    /// every row that is not deleted has been loaded, so the cost grows with the whole table, not
    /// the group.
    /// </summary>
    private async Task<List<string>> GetEmailByType(string type)
    {
        // The IsDeleted filter and the ordering run inside the query, so deleted members never
        // appear and the addresses come back in ascending E_Mail order.
        List<ShooterDataModel> tempList = await _database.Table<ShooterDataModel>().Where(i => !i.IsDeleted)
            .OrderBy(i => i.E_Mail).ToListAsync();

        List<string> tempListEmail = new();

        foreach (var shooter in tempList)
        {
            switch (type)
            {
                case nameof(ShooterDataModel.Bestuur):

                    if (shooter.Bestuur)
                    {
                        // Addresses are added as stored, so two shooters sharing one address give
                        // two entries.
                        tempListEmail.Add(shooter.E_Mail);
                    }

                    break;

                case nameof(ShooterDataModel.ContributieCommissie):

                    if (shooter.ContributieCommissie)
                    {
                        tempListEmail.Add(shooter.E_Mail);
                    }

                    break;


                case nameof(ShooterDataModel.Parasol):

                    if (shooter.Parasol)
                    {
                        tempListEmail.Add(shooter.E_Mail);
                    }

                    break;

                case nameof(ShooterDataModel.CanteenManager):

                    if (shooter.CanteenManager)
                    {
                        tempListEmail.Add(shooter.E_Mail);
                    }

                    break;


                case nameof(ShooterDataModel.Jeugdcommissie):

                    if (shooter.Jeugdcommissie)
                    {
                        tempListEmail.Add(shooter.E_Mail);
                    }

                    break;

                case nameof(ShooterDataModel.Wedstrijdcommissie):

                    if (shooter.Wedstrijdcommissie)
                    {
                        tempListEmail.Add(shooter.E_Mail);
                    }

                    break;


                case nameof(ShooterDataModel.Trainingscommissie):

                    if (shooter.Trainingscommissie)
                    {
                        tempListEmail.Add(shooter.E_Mail);
                    }

                    break;

                case nameof(ShooterDataModel.Recreant):

                    if (shooter.Recreant)
                    {
                        tempListEmail.Add(shooter.E_Mail);
                    }

                    break;

                case nameof(ShooterDataModel.Aspirant14):

                    if (shooter.Aspirant14)
                    {
                        tempListEmail.Add(shooter.E_Mail);
                    }

                    break;
            }
        }

        // When no shooter matches, the result is an empty list, not null.
        return tempListEmail;
    }
}
