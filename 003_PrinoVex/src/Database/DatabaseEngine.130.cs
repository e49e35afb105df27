/*
 * Resets the UserTagTypes table to a fixed list of ten entries. It deletes every existing row
 * through the shared _database connection, then hands each entry to SaveUserTagType along with the
 * caller's newInstall flag. Each call is awaited before the next starts, so entries are saved in
 * DisplayOrder sequence from 1 to 10.
 */
using PrinoVex.Database.Models;
using SQLite;

namespace PrinoVex.Database;

public partial class DatabaseEngine
{
    /// <summary>
    /// newInstall is not read here; it is only passed unchanged to every SaveUserTagType call.
    /// </summary>
    private async global::System.Threading.Tasks.Task SeedUserTagTypes(bool newInstall)
    {
        // Clearing first removes rows from any earlier run before the new list is saved, so old
        // entries cannot remain alongside it.
        await _database.DeleteAllAsync<UserTagTypes>();

        // DisplayOrder rises by one per entry and sets where each tag appears in the list.
        await SaveUserTagType(new UserTagTypes() {Abbreviation = "LP"               , Description = "Deze gebruiker is geauthoriseerd voor: LP"               , DisplayOrder = 1 }, newInstall);
        await SaveUserTagType(new UserTagTypes() {Abbreviation = "LG"               , Description = "Deze gebruiker is geauthoriseerd voor: LG"               , DisplayOrder = 2 }, newInstall);
        await SaveUserTagType(new UserTagTypes() {Abbreviation = "KKR"              , Description = "Deze gebruiker is geauthoriseerd voor: Klein Kaliber Revolver"  , DisplayOrder = 3 }, newInstall);
        await SaveUserTagType(new UserTagTypes() {Abbreviation = "KKP"              , Description = "Deze gebruiker is geauthoriseerd voor: Klein Kaliber Pistool"    , DisplayOrder = 4 }, newInstall);
        await SaveUserTagType(new UserTagTypes() {Abbreviation = "KKG"              , Description = "Deze gebruiker is geauthoriseerd voor: Klein Kaliber Geweer"     , DisplayOrder = 5 }, newInstall);
        await SaveUserTagType(new UserTagTypes() {Abbreviation = "KKK"              , Description = "Deze gebruiker is geauthoriseerd voor: Klein Kaliber Karabijn"   , DisplayOrder = 6 }, newInstall);
        await SaveUserTagType(new UserTagTypes() {Abbreviation = "GKP"              , Description = "Deze gebruiker is geauthoriseerd voor: Groot Kaliber Pistool"    , DisplayOrder = 7 }, newInstall);
        await SaveUserTagType(new UserTagTypes() {Abbreviation = "GKR"              , Description = "Deze gebruiker is geauthoriseerd voor: Groot Kaliber Revolver"    , DisplayOrder = 8 }, newInstall);
        await SaveUserTagType(new UserTagTypes() {Abbreviation = "M1"               , Description = "Deze gebruiker is geauthoriseerd voor: M1 karabijn"               , DisplayOrder = 9 }, newInstall);
        // A new entry would be appended after this one with DisplayOrder 11.
        await SaveUserTagType(new UserTagTypes() {Abbreviation = "ZWKP"             , Description = "Deze gebruiker is geauthoriseerd voor: Zwart Kruit Pistool"      , DisplayOrder = 10 }, newInstall);

    }
}
