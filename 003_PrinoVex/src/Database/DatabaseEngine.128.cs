/*
 * Seeds the database with a fixed set of user roles and a fixed set of priced items called
 * targets, through the class's SaveUserRole and SaveTarget methods, each given one record plus a
 * flag set to true. CreateStandardUserRoles first empties the UserRoles table and then adds twelve
 * roles in ascending RoleLevel order. CreateStandardTargets adds seven targets without clearing
 * anything first. Every record gets a fresh RowGuid, so repeated runs give otherwise identical
 * rows different identifiers. Both methods await each save in turn and return true once all have
 * finished.
 */
using System;
using System.Threading.Tasks;
using SQLite;
using PrinoVex.Database.Models;

namespace PrinoVex.Database
{
    public partial class DatabaseEngine
    {
        /// <summary>
        /// Rebuilds the role table from scratch: the delete runs first, so the table ends up
        /// holding only the twelve roles below, and each save is awaited before the next starts, so
        /// inserts happen in RoleLevel order. If any call throws, the exception propagates through
        /// the returned task, and the table can be left with only some of the roles.
        /// </summary>
        private async Task<bool> CreateStandardUserRoles()
        {
            // DeleteAllAsync returns the number of rows removed; on an empty table that is 0, and
            // the seeding continues the same way.
            int total_user_roles = await _database.DeleteAllAsync<UserRoles>();

            // RoleLevel rises in steps of 100 from 0 to 1000. Level 0 is the fallback role; its
            // Dutch description says it is a safety net and that seeing it means something is
            // wrong in the software.
            await SaveUserRole(new UserRoles()
            {
                RoleLevel = 0,
                RoleName = "no_access",
                RoleDescription = "Geen toegang",
                Description = "Dit is een gebruikersrol dieis aangemaakt als vangnet. Wanneer deze rol zichtbaar is dan is er iets fout in de software.",
                RowGuid = Guid.NewGuid()
            }, true);
            await SaveUserRole(new UserRoles()
            {
                RoleLevel = 100,
                RoleName = "automation_registration",
                RoleDescription = "Registratie systeem account",
                RowGuid = Guid.NewGuid()
            }, true);
            await SaveUserRole(new UserRoles()
            {
                RoleLevel = 200,
                RoleName = "visitor",
                RoleDescription = "Bezoeker",
                RowGuid = Guid.NewGuid()
            }, true);
            await SaveUserRole(new UserRoles()
            {
                RoleLevel = 300,
                RoleName = "trainee",
                RoleDescription = "Aspirantlid",
                RowGuid = Guid.NewGuid()
            }, true);
            await SaveUserRole(new UserRoles()
            {
                RoleLevel = 400,
                RoleName = "guestmember",
                RoleDescription = "Gastlid",
                RowGuid = Guid.NewGuid()
            }, true);
            await SaveUserRole(new UserRoles()
            {
                RoleLevel = 500,
                RoleName = "member",
                RoleDescription = "Hoofdlid",
                RowGuid = Guid.NewGuid()
            }, true);
            await SaveUserRole(new UserRoles()
            {
                RoleLevel = 600,
                RoleName = "weapons_manager",
                RoleDescription = "Beheerder",
                RowGuid = Guid.NewGuid()
            }, true);
            await SaveUserRole(new UserRoles()
            {
                RoleLevel = 700,
                RoleName = "ammunition_manager",
                RoleDescription = "Wapen beheerder",
                RowGuid = Guid.NewGuid()
            }, true);
            await SaveUserRole(new UserRoles()
            {
                RoleLevel = 800,
                RoleName = "secratery",
                RoleDescription = "Secretaris",
                RowGuid = Guid.NewGuid()
            }, true);
            await SaveUserRole(new UserRoles()
            {
                RoleLevel = 900,
                RoleName = "treasurer",
                RoleDescription = "Penningmeester",
                RowGuid = Guid.NewGuid()
            }, true);
            await SaveUserRole(new UserRoles()
            {
                RoleLevel = 1000,
                RoleName = "chairman",
                RoleDescription = "Voorzitter",
                RowGuid = Guid.NewGuid()
            }, true);
            // The sysadmin level of 987123 sits above every other level seeded here, including
            // chairman at 1000.
            await SaveUserRole(new UserRoles()
            {
                RoleLevel = 987123,
                RoleName = "sysadmin",
                RoleDescription = "Systeembeheerder",
                RowGuid = Guid.NewGuid()
            }, true);
            // This line is reached only after every save has completed; no path returns false, so
            // failures surface as exceptions instead.
            return true;
        }
        /// <summary>
        /// Unlike the role seeding, nothing is deleted first. Whether calling this on a populated
        /// table adds these seven targets alongside existing rows depends on SaveTarget.
        /// </summary>
        private async Task<bool> CreateStandardTargets()
        {
            // The first four targets are visible, editable and unprotected, each with an Amount of
            // 1000. Price is a double, so values such as 0.20 and 0.35 are stored as binary
            // approximations.
            await SaveTarget(new Target()
            {
                TargetName = "25 MTR   PISTOOL",
                Description = "25-m-schijf",
                Amount = 1000,
                Barcode = "02230002",
                Price = 0.20,
                IsProtected = false,
                IsReadOnly = false,
                IsVisible = true,
                RowGuid = Guid.NewGuid()
            }, true);
            await SaveTarget(new Target()
            {
                TargetName = "50 MTR   KKG",
                Description = "50-m-schijf",
                Amount = 1000,
                Barcode = "02230004",
                Price = 0.20,
                IsProtected = false,
                IsReadOnly = false,
                IsVisible = true,
                RowGuid = Guid.NewGuid()
            }, true);
            await SaveTarget(new Target()
            {
                TargetName = "100 MTR   GKG",
                Description = "100-m-schijf",
                Amount = 1000,
                Barcode = "02230005",
                Price = 0.35,
                IsProtected = false,
                IsReadOnly = false,
                IsVisible = true,
                RowGuid = Guid.NewGuid()
            }, true);
            await SaveTarget(new Target()
            {
                TargetName = "Vlaggetje",
                Description = "Veiligheidsvlag voor in het wapen",
                Amount = 1000,
                Barcode = "02230009",
                Price = 4.50,
                IsProtected = false,
                IsReadOnly = false,
                IsVisible = true,
                RowGuid = Guid.NewGuid()
            }, true);
            // Both competition-card targets are protected, read-only and hidden (IsVisible false),
            // unlike the four items above.
            await SaveTarget(new Target()
            {
                TargetName = "Extra competitiekaart",
                Description = "Extra competitiekaart voor het verbeteren van de score.",
                Amount = 1000,
                Barcode = "02230010",
                Price = 0.50,
                IsProtected = true,
                IsReadOnly = true,
                IsVisible = false,
                RowGuid = Guid.NewGuid()
            }, true);
            // Price is 0.00, Amount is 9999999 and Photo is set explicitly to empty. Its
            // Description text says the first five cards belong to the SYTAREX and are free.
            await SaveTarget(new Target()
            {
                Amount = 9999999,
                Barcode = "02230011",
                TargetName = "SYTAREX competitiekaart",
                Description = "Eerste 5 kaarten zijn onderdeel van de SYTAREX en zijn gratis.",
                Price = 0.00,
                Photo = string.Empty,
                IsReadOnly = true,
                IsProtected = true,
                IsVisible = false,
                RowGuid = Guid.NewGuid()
            }, true);
            // This target is protected and read-only like the cards above but left visible, with a
            // Price of 6.50.
            await SaveTarget(new Target()
            {
                Amount = 9999999,
                Barcode = "02230013",
                TargetName = "Competitie starten",
                Description = "Competitie starten.",
                Price = 6.50,
                Photo = string.Empty,
                IsReadOnly = true,
                IsProtected = true,
                IsVisible = true,
                RowGuid = Guid.NewGuid()
            }, true);
            // This line is reached only after all seven saves have completed; an exception from
            // SaveTarget ends the task before it.
            return true;
        }
    }
}
