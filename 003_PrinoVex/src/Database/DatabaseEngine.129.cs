/*
 * Seeds the local database with built-in user roles and user tag types. SeedUserRole first makes
 * sure a connection exists by calling InitializeAsync when _connection is null. It then awaits
 * SaveUserRole once per role, with each save finishing before the next one starts. SeedUserTags
 * saves five tag types through SaveUserTagType and hands its newInstall argument on to every call.
 * Both methods build fresh model objects on every run, so what happens to rows that already exist
 * is up to the two save methods.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using PrinoVex.Database.Models;
using SQLite;

namespace PrinoVex.Database;

public partial class DatabaseEngine : IDisposable
{
    /// <summary>
    /// Ensures the default set of user roles exists, saving each built-in role
    /// in order of its role level.
    /// </summary>
    internal async Task<bool> SeedUserRole(bool newInstall = true)
    {
        // Opening the connection on demand lets seeding run before anything else has set up the
        // engine, so the saves below have a connection to write to.
        if (_connection is null)
        {
            await InitializeAsync();
        }

        // Each role gets a new Guid from Guid.NewGuid, so seeding twice produces different RowGuid
        // values for the same RoleName. Every call here passes true as the second argument to
        // SaveUserRole.
        await SaveUserRole(new UserRoles
            {
                RoleLevel = 0,
                RoleName = "no_access",
                RoleDescription = "Geen toegang",
                Description = "Dit is een gebruikersrol dieis aangemaakt als vangnet. Wanneer deze rol zichtbaar is dan is er iets fout in de software.",
                RowGuid = Guid.NewGuid()
            },
            true);

        // The role levels step by 100 from 0 to 800. This leaves room for further levels between
        // the built-in ones.
        await SaveUserRole(new UserRoles
            {
                RoleLevel = 100, RoleName = "automation_registration", RoleDescription = "Registratie systeem account",
                RowGuid = Guid.NewGuid()
            },
            true);

        await SaveUserRole(new UserRoles
            {
                RoleLevel = 200,
                RoleName = "visitor",
                RoleDescription = "Bezoeker",
                RowGuid = Guid.NewGuid()
            }, true);

        await SaveUserRole(new UserRoles
            {
                RoleLevel = 300,
                RoleName = "trainee",
                RoleDescription = "Aspirantlid",
                RowGuid = Guid.NewGuid()
            }, true);

        await SaveUserRole(new UserRoles
            {
                RoleLevel = 400,
                RoleName = "guestmember",
                RoleDescription = "Gastlid",
                RowGuid = Guid.NewGuid()
            }, true);

        await SaveUserRole(new UserRoles
            {
                RoleLevel = 500,
                RoleName = "member",
                RoleDescription = "Hoofdlid",
                RowGuid = Guid.NewGuid()
            }, true);

        await SaveUserRole(new UserRoles
            {
                RoleLevel = 600,
                RoleName = "weapons_manager",
                RoleDescription = "Beheerder",
                RowGuid = Guid.NewGuid()
            }, true);

        await SaveUserRole(new UserRoles
            {
                RoleLevel = 700,
                RoleName = "ammunition_manager",
                RoleDescription = "Wapen beheerder",
                RowGuid = Guid.NewGuid()
            }, true);

        await SaveUserRole(new UserRoles
            {
                RoleLevel = 800,
                RoleName = "secratery",
                RoleDescription = "Secretaris",
                RowGuid = Guid.NewGuid()
            }, true);

        // At 987123, sysadmin sits far above the 800 of the next-highest role, so it is the
        // highest level of the ten.
        await SaveUserRole(new UserRoles
            {
                RoleLevel = 987123,
                RoleName = "sysadmin",
                RoleDescription = "Systeembeheerder",
                RowGuid = Guid.NewGuid()
            }, true);

        // Returns true once all ten saves have completed. An exception thrown by any save
        // propagates instead, and the roles after it are not saved.
        return true;
    }

    /// <summary>
    /// Seeds the default user tag types into the local database, in order of their display order.
    /// </summary>
    /// <param name="newInstall">Passed on to <see cref="SaveUserTagType"/> for every tag type.</param>
    public async Task SeedUserTags(bool newInstall)
    {
        // Display orders are set explicitly rather than taken from call order. Here they are 3, 4,
        // 6, 7 and 9, so 1, 2, 5 and 8 are not used by these five tags.
        await SaveUserTagType(new UserTagTypes
        {
            Abbreviation = "KKR",
            Description = "Deze gebruiker is geauthoriseerd voor: Klein Kaliber Revolver",
            DisplayOrder = 3
        }, newInstall);

        await SaveUserTagType(new UserTagTypes
        {
            Abbreviation = "KKP", Description = "Deze gebruiker is geauthoriseerd voor: Klein Kaliber Pistool",
            DisplayOrder = 4
        }, newInstall);

        await SaveUserTagType(new UserTagTypes
        {
            Abbreviation = "KKK",
            Description = "Deze gebruiker is geauthoriseerd voor: Klein Kaliber Karabijn",
            DisplayOrder = 6
        }, newInstall);

        await SaveUserTagType(new UserTagTypes
        {
            Abbreviation = "MGK",
            Description = "Deze gebruiker is geauthoriseerd voor: Malossol Geweer Korte Loop",
            DisplayOrder = 7
        }, newInstall);

        // ZWKG has the highest display order, 9, of the five tags seeded.
        await SaveUserTagType(new UserTagTypes
        {
            Abbreviation = "ZWKG",
            Description = "Deze gebruiker is geauthoriseerd voor: Zwart Kruit Geweer",
            DisplayOrder = 9
        }, newInstall);
    }
}
